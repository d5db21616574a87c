/*
 * Drives one train's panel in a train-selection list, showing its name, capacity, fuel and repair
 * state, and buttons to buy, select, add carriages, refuel or repair. Populate must run first: it
 * stores the train type and optional owned train, and every populate method, state change and
 * button handler reads those two. SetState resizes the panel between a collapsed and an expanded
 * height and toggles the buy, use and details containers. Each purchase or fix updates CLsaveData,
 * saves at once, redraws the affected sections, and for buying, selecting or refuelling tells the
 * train screen through its OnTrainPanelDid callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// A null ownedTrain means the player does not own this train type; most methods branch on that.
/// </summary>
public class TrainPanel : MonoBehaviour
{
	//
	// Header
	//

	[Header ("Header")]
	public Text trainTypeText;
	public Image headerFuelIcon;
	public Image headerRepairIcon;
	public Text maxPassengersText;
	public Text rewardNumText;

	//
	// Train
	//

	[Header ("Train")]
	public GameObject trainContainer;

	//
	// Details Container
	//

	[Header ("Details Container")]
	public GameObject detailsContainer;

	/// <summary>
	/// Carriage level and capacity texts, plus the add-carriage button, which both the carriage and
	/// fix sections show or hide.
	/// </summary>
	public Text carriagesText;
	public GameObject addCarriageButton;
	public Text addCarriageButtonText;

	public Text fuelLevelText;
	public Text repairLevelText;
	public Text autoFixTime;

	/// <summary>
	/// Coin-priced and ad-based fix buttons inside the details container.
	/// </summary>
	public Text fixButtonCoinText;
	public GameObject fixButtonAd;
	public GameObject fixButtonCoin;

	//
	// Buy Container
	//

	[Header ("Buy Container")]
	public GameObject buyContainer;
	public GameObject buyButton;
	public Text buyButtonText;

	//
	// Use Container
	//

	[Header ("Use Container")]
	public GameObject useContainer;
	
	//
	// Prefabs
	//

	[Header ("Prefabs")]
	public GameObject prefab_train_track;

	//
	// Sprites
	//

	[Header ("Sprites")]
	public Sprite trafficLightRed;
	public Sprite trafficLightYellow;
	public Sprite trafficLightGreen;

	public Sprite fuelRed;
	public Sprite fuelYellow;
	public Sprite repairRed;
	public Sprite repairYellow;

	//
	// Audio
	//
	
	[Header ("Audio")]
	public AudioClip addCarriageSound;

    [Header ("dalmero add")]
    public Image bg;//用于改变选中时面板的背景
    public Button adButton;
    public Text curTrainCarriages;
    public Text otherTrainCarriages;

    /// <summary>
    /// Buy button for the RMB price type, shown instead of buyButton when the train uses that price
    /// type.
    /// </summary>
    public GameObject rmbBuyButton;
    public Text rmbBuyButtonText;

    /// <summary>
    /// Shown instead of the buy buttons while the train type is still locked.
    /// </summary>
    public GameObject unlockButton;
    public Text unlockButtonText;

	/**
	 * Private
	 */

    private CLpurchaseManager purchaseMgr;
    /// <summary>
    /// Purchase info this panel answers to in the OnPurchaseSucceeded handler registered in Awake.
    /// </summary>
    private CLpurchaseManager.IAPinfo iapInfo;

	private CLsaveData saveData;
	private RectTransform rectTransform;

	/// <summary>
	/// Both sizes are taken once in Awake from the panel's layout at that moment.
	/// </summary>
	private Vector2 collapsedSize;
	private Vector2 expandedSize;

	/// <summary>
	/// Previous frame's percentages, used by Update to catch the moment a value crosses zero.
	/// </summary>
	private int lastFuelPercentage;
	private int lastRepairPercentage;

    /// <summary>
    /// Unset is only the starting value, so the first SetState call always applies its layout.
    /// </summary>
    public enum State { Unset, Collapsed_NotOwned, Collapsed_Owned_NotActive, Expanded };
	private State state = State.Unset;
	
	/**
	 * Public
	 */

	public TrainTypes.TrainType trainType { get; private set; }
	public CLsaveData.OwnedTrain ownedTrain { get; private set; }
	
	/**
	 * Init
	 */
	
	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();

        purchaseMgr = Game.GetInstance().purchaseManager;
		saveData = CLsaveData.GetInstance();

		// The collapsed height drops the details container's height but keeps 100 units back; for
		// example an expanded height of 600 with 400-unit details gives a collapsed height of 300.
		expandedSize = rectTransform.sizeDelta;
		collapsedSize = expandedSize;
		collapsedSize.y -= detailsContainer.GetComponent<RectTransform>().sizeDelta.y;
		collapsedSize.y += 100.0f;

		// Starting above zero means the first Update with an empty tank or broken train still
		// counts as a crossing and sets the animator flag.
		lastFuelPercentage = 999;
		lastRepairPercentage = 999;
		autoFixTime.text = string.Empty;

		print("expandedSize == " + expandedSize);
		print("collapsedSize == " + collapsedSize);

        adButton.gameObject.SetActive(true);
        // The ad refills both fuel and repair at once, so when the train is unowned (read as 100%)
        // or both values are full, a dialog is shown instead and no ad plays.
        adButton.onClick.AddListener(() => {
            int fuel = ownedTrain != null ? ownedTrain.GetFuelPercentage() : 100;
            int repair = ownedTrain != null ? ownedTrain.GetRepairPercentage() : 100;
            if (fuel == 100 && repair == 100)
            {
                Game.GetInstance().gameUI_dialogManager.ShowStandardDialog(LanguageManager.Instance.GetTextValue("train.free4s"),
                   LanguageManager.Instance.GetTextValue("Dialog.OK"), null, false);
                return;
            }
                // The callback's bool is the ad result, and only a true result fixes the train;
                // doRefuel and doRepair each save and redraw, then the fix section is drawn once
                // more.
                AdsManager.Instance.ShowVideoAd((res) => {
                    if (res)
                    {
                        doRefuel();
                        doRepair();
                        populateFixSection();
                    }
                });
        });

         // Each panel adds its own handler to the shared purchase manager, so every panel hears
         // every purchase and acts only when the event's info matches its own iapInfo.
         Game.GetInstance().purchaseManager.OnPurchaseSucceeded+= (_iapInfo) =>
        {
            if (iapInfo != null && iapInfo == _iapInfo)//判断这个事件是不是该绑定的TrainType
            {
                saveData.Unlock(trainType.unlockID);//类强行解锁 unlockID火车类的id
                ownedTrain = saveData.AddOwnedTrain(trainType);//拥有的火车里面增加这个火车
                saveData.SetCurrentTrain(ownedTrain);//当前火车设置成该火车
                // Same unlock, add, select and save order as the coin path in OnBuyButtonPressed.
                saveData.Save();           
           Game.GetInstance().gameUI_trainScreen.OnTrainPanelDidBuy(this);
            }
        };
	}
	
	public void Update()
	{
		// Unowned trains have no fuel or repair state, so nothing here runs for them.
		if (ownedTrain != null)
		{
			int fuel = ownedTrain.GetFuelPercentage();
			int repair = ownedTrain.GetRepairPercentage();

			// While either value is empty the timer text is cleared.
			if (fuel <= 0 || repair <= 0)
			{
				string unit = string.Empty;
				if (fuel <= 0)
				{
					unit = LanguageManager.Instance.GetTextValue("TrainPanel.FreeRefuelTimeTextFormat");
					autoFixTime.text = string.Empty;
				}
				else
				{
					unit = LanguageManager.Instance.GetTextValue("TrainPanel.FreeRepairTimeTextFormat");
					autoFixTime.text = string.Empty;
				}
			}
			else if (autoFixTime.enabled)
			{
				populateHeader();
				populateFixSection();
			}
			
			autoFixTime.enabled = fuel <= 0 || repair <= 0;

			// The animator flags change only on a crossing, not every frame; for example fuel
			// going from 5 to 0 sets NeedRefuel, and going from 0 to 100 clears it.
			if (lastFuelPercentage > 0 && fuel <= 0)
			{
				GetComponent<Animator>().SetBool("NeedRefuel", true);
			}
			else if (lastFuelPercentage <= 0 && fuel > 0)
			{
				GetComponent<Animator>().SetBool("NeedRefuel", false);
			}
			lastFuelPercentage = fuel;

			if (lastRepairPercentage > 0 && repair <= 0)
			{
				GetComponent<Animator>().SetBool("NeedRepair", true);
			}
			else if (lastRepairPercentage <= 0 && repair > 0)
			{
				GetComponent<Animator>().SetBool("NeedRepair", false);
			}
			lastRepairPercentage = repair;
		}
	}
	
	/**
	 * State-dependent rendering
	 */
	
	public void SetState(State newState)
	{
		// Repeated calls with the current state are ignored, so the layout is not rebuilt every
		// time.
		if (newState != state)
		{
			state = newState;

			switch (state)
			{
			case State.Collapsed_NotOwned:

				rectTransform.sizeDelta = collapsedSize;
				buyContainer.SetActive(true);
				useContainer.SetActive(false);
				detailsContainer.SetActive(false);
				
				headerFuelIcon.enabled = false;
				headerRepairIcon.enabled = false;
                bg.enabled = true;

                otherTrainCarriages.gameObject.SetActive(true);

                // For a locked train the unlock hint replaces both buy buttons; for an unlocked
                // train populateBuySection picks which buy button to show.
                if (!trainType.UnlockState())//没解锁状态
                {
                    unlockButtonText.text =string.Format(  "在({0})解锁",trainType.GetUnlockMapName());
                    unlockButton.SetActive(true);//显示（在。。关卡）解锁

                    buyButton.SetActive(false);
                    rmbBuyButton.SetActive(false);
                    
                }
                else
                {
                    unlockButton.SetActive(false);
                    populateBuySection();//只显示该火车类型的一个购买按钮
                }

                // Collapsed layouts move the train drawing to y = -100 while keeping its x.
                trainContainer.transform.localPosition = new Vector3(trainContainer.transform.localPosition.x, -100.0f, 0.0f);
				break;

			case State.Collapsed_Owned_NotActive:
				
				rectTransform.sizeDelta = collapsedSize;
				buyContainer.SetActive(false);
				useContainer.SetActive(true);
				detailsContainer.SetActive(false);
				
				headerFuelIcon.enabled = false;
				headerRepairIcon.enabled = false;
                bg.enabled = true;

                otherTrainCarriages.gameObject.SetActive(true);

                trainContainer.transform.localPosition = new Vector3(trainContainer.transform.localPosition.x, -100.0f, 0.0f);
				break;

			case State.Expanded:
				
				rectTransform.sizeDelta = expandedSize;
				buyContainer.SetActive(false);
				useContainer.SetActive(false);
				detailsContainer.SetActive(true);

				headerFuelIcon.enabled = true;
				headerRepairIcon.enabled = true;
				// The header icons are enabled here, but RepopulateHeader then shows or hides
				// their GameObjects by fuel and repair level.
				RepopulateHeader();
                bg.enabled = false;
                otherTrainCarriages.gameObject.SetActive(false);
				break;
			}
		}
	}

	/// <summary>
	/// Unowned trains collapse to the buy layout; owned trains collapse to the use layout whether
	/// or not they are the current train.
	/// </summary>
	public void Collapse()
	{
		if (ownedTrain == null)
		{
			SetState(State.Collapsed_NotOwned);
		}
		else if (CLsaveData.GetInstance().currentTrain != ownedTrain)
		{
			SetState(State.Collapsed_Owned_NotActive);
		}
		else
		{
			SetState(State.Collapsed_Owned_NotActive);
		}
	}

	public void Expand()
	{
		SetState(State.Expanded);
	}

	/**
	 * Population
	 */

	private void populateHeader()
	{
		// An icon sprite is picked only for low values: at or below 0 is red, 1 to 20 is yellow,
		// and above 20 leaves it null so the icon is hidden.
		Sprite fuel = null;
		Sprite repair = null;
        if (ownedTrain != null)
        {
            if (ownedTrain.GetFuelPercentage() <= 0)
            {
                fuel = this.fuelRed;
            }
            else if (ownedTrain.GetFuelPercentage() <= 20)
            {
                fuel = this.fuelYellow;
            }

            if (ownedTrain.GetRepairPercentage() <= 0)
            {
                repair = this.repairRed;
            }
            else if (ownedTrain.GetRepairPercentage() <= 20)
            {
                repair = this.repairYellow;
            }
        }

        // Unity objects convert to bool, so a null sprite takes the hide branch.
        if (fuel)
        {
            headerFuelIcon.gameObject.SetActive(true);
            headerFuelIcon.sprite = fuel;
        }
        else if (headerFuelIcon != null)
        {
            headerFuelIcon.gameObject.SetActive(false);
        }

        if (repair)
        {
            headerRepairIcon.gameObject.SetActive(true);
            headerRepairIcon.sprite = repair;
        }
        else if (headerRepairIcon != null)
        {
            headerRepairIcon.gameObject.SetActive(false);
        }

        trainTypeText.text = LanguageManager.Instance.GetTextValue(trainType.trainNameKey) + (trainType.quality == 1 ? "<color=#05E406FF>(稀有)</color>" : string.Empty);//文本修改
        rewardNumText.text = string.Format(LanguageManager.Instance.GetTextValue("iaps.body6"), trainType.downloadCoin);

        // Owned trains show the current maximum against the type's maximum; unowned ones show the
        // type's minimum to maximum range.
        if (ownedTrain != null)
		{
			string maximumPassengersTextFormat = LanguageManager.Instance.GetTextValue("TrainPanel.MaximumPassengersTextFormat_Owned");
			maxPassengersText.text = string.Format(maximumPassengersTextFormat, ownedTrain.GetCurrentMaxPassengers(), trainType.GetMaxPassengers());
		}
		else
		{
			string maximumPassengersTextFormat = LanguageManager.Instance.GetTextValue("TrainPanel.MaximumPassengersTextFormat_NotOwned");
			maxPassengersText.text = string.Format(maximumPassengersTextFormat, trainType.GetMinPassengers(), trainType.GetMaxPassengers());
		}

        // Capacity counts two passengers per carriage; for example 2 start carriages plus 3 extra
        // shows 10 against a maximum of maxCarriages * 2.
        int curTempCarriages = trainType.startCarriages;
        if (ownedTrain != null)
        {
            curTempCarriages += ownedTrain.extraCarriages;
        }

        otherTrainCarriages.text = string.Format("载客量：<color=#00FF00FF>{0}</color>(最大{1})", curTempCarriages*2, trainType.maxCarriages*2);
    }
	
	private void populateTrainSection()
	{
		RectTransform container = trainContainer.GetComponent<RectTransform>();
        // Children are removed from the last index down, so earlier indexes stay valid while the
        // loop runs.
        for (int i = container.childCount - 1; i >= 0; i--)
        {
            Transform child = container.GetChild(i);
            Destroy(child.gameObject);
        }

		int coalCarCount = trainType.startCoalCars;
		int carriageCount = trainType.startCarriages;
		if (ownedTrain != null)
		{
			carriageCount += ownedTrain.extraCarriages;
		}

		// Spacing is 1.1 times the container height, so each car gets a 10% gap.
		float itemHeight = container.sizeDelta.y;
		float itemSpacing = itemHeight * 1.1f;

		// Cars are placed right to left, carriages first, then coal cars, then the engine, ending
		// at x = 20; for example height 50 (spacing 55) with 1 coal car and 3 carriages puts
		// carriages at 240, 185 and 130, the coal car at 75 and the engine at 20.
		float x = (itemSpacing * (coalCarCount + carriageCount)) + 20.0f;
		float y = 0.0f;

		for (int i = 0; i < carriageCount; ++i)
		{
			GameObject carriage = Instantiate(trainType.prefab_sprite_carriage);

			RectTransform carriageRectTransform = carriage.GetComponent<RectTransform>();
			carriageRectTransform.anchoredPosition = new Vector2(x, y);
			// SetParent with false keeps the anchoredPosition just set relative to the new parent.
			carriageRectTransform.transform.SetParent(trainContainer.transform, false);

			x -= itemSpacing;
		}

		for (int i = 0; i < coalCarCount; ++i)
		{
			GameObject carriage = Instantiate(trainType.prefab_sprite_coal_car);
			RectTransform carriageRectTransform = carriage.GetComponent<RectTransform>();
			carriageRectTransform.anchoredPosition = new Vector2(x, y);
			carriageRectTransform.transform.SetParent(trainContainer.transform, false);

			x -= itemSpacing;
		}

		GameObject engine = Instantiate(trainType.prefab_sprite_engine);
		RectTransform engineRectTransform = engine.GetComponent<RectTransform>();
		engineRectTransform.anchoredPosition = new Vector2(x, y);
		engineRectTransform.transform.SetParent(trainContainer.transform, false);
	}
	
	private void populateBuySection()
	{
        if (trainType.trainCostType == PriceType.Coin)
        {
            buyButtonText.text = trainType.trainCost.ToString();
        }
        else if (trainType.trainCostType == PriceType.RMB)
        {
            IapAndroidData androidData = GameManager.GetInstance().iapAndroidData;
            this.rmbBuyButtonText.text = androidData.getIpaAndroidItem(IapAndroidData.IapAndroidLabel.fengwujiutian).price + "元";
            // Once the gift for this item has been bought, the RMB button stays visible but cannot
            // be pressed.
            if (AndroidPurchaseCtrl.getInstance().AndroidGiftIsBuy(IapAndroidData.IapAndroidLabel.fengwujiutian))//用了评论换火车功能
            {
                rmbBuyButton.GetComponent<Button>().interactable = false;
            }
        }

      
        // Only the button for the train's price type is shown; any other price type shows neither.
        rmbBuyButton.SetActive(trainType.trainCostType == PriceType.RMB);
        buyButton.SetActive(trainType.trainCostType == PriceType.Coin);


    }
	
	private void populateCarriageSection()
    {
        int carriageCount = trainType.startCarriages;
        if (ownedTrain != null)
        {
            carriageCount += ownedTrain.extraCarriages;
        }
        // The level is extra carriages plus one, so a train with no extra carriages shows level 1.
        carriagesText.text = string.Format("等级：<color=#00FF00FF>{0}</color>", carriageCount - trainType.startCarriages + 1);
        curTrainCarriages.text = string.Format("载客量：<color=#00FF00FF>{0}</color>(最大{1})", carriageCount*2, trainType.maxCarriages*2);
 
        if (ownedTrain != null)
        {
 

            addCarriageButtonText.text = ownedTrain.GetCurExtraCarriageCost().ToString();
            addCarriageButton.SetActive(ownedTrain.CanAddCarriage());
        }
		else
		{
			addCarriageButton.SetActive(false);
		}

    }
	
	private void populateFixSection()
	{
		// A missing owned train is treated as full, so unowned panels show 100% for both values.
		int fuel = ownedTrain != null ? ownedTrain.GetFuelPercentage() : 100;
		if (fuel > 0)
		{
			string fuelLevelTextFormat = LanguageManager.Instance.GetTextValue("TrainPanel.FuelLevelTextFormat");
			fuelLevelText.text = string.Format(fuelLevelTextFormat, fuel);
		}
		else
		{
			fuelLevelText.text = LanguageManager.Instance.GetTextValue("TrainPanel.FuelEmptyText");
		}

		int repair = ownedTrain != null ? ownedTrain.GetRepairPercentage() : 100;
		if (repair > 0)
		{
			string repairLevelTextFormat = LanguageManager.Instance.GetTextValue("TrainPanel.RepairLevelTextFormat");
			repairLevelText.text = string.Format(repairLevelTextFormat, repair);
		}
		else
		{
			repairLevelText.text = LanguageManager.Instance.GetTextValue("TrainPanel.NeedsRepairText");
		}

		if (ownedTrain != null)
		{
			// This overrides populateCarriageSection's choice by also hiding the add-carriage
			// button while fuel or repair is empty, so it must run after that section, as Populate
			// does.
			addCarriageButton.SetActive(fuel > 0 && repair > 0 && ownedTrain.CanAddCarriage());
		}
    }

    /**
	 * Actions
	 */
	
	public void Populate(TrainTypes.TrainType trainType, CLsaveData.OwnedTrain ownedTrain)
	{
		// Both values must be set before the populate calls, which read them.
		this.trainType = trainType;
		this.ownedTrain = ownedTrain;

		populateHeader();
		populateTrainSection();
		populateCarriageSection();
		populateFixSection();
	}
	
	public void RepopulateHeader()
	{
		populateHeader();
	}
	
	public void OnBuyButtonPressed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
		Debug.Log("BUY");

        // Coin purchases happen here and now; RMB purchases go through a confirmation dialog.
        int cost = trainType.trainCost;
        if (trainType.trainCostType == PriceType.Coin)
        {
            if (saveData.money >= cost)
            {
                // The analytics total passed in already includes this spend, since it is recorded
                // before RemoveMoney.
                GameManager.GetInstance().GetComponent<CLanalytics>().RecordSpend(cost, "Buy Train", "Buy " + trainType.editorLabel, CLsaveData.GetInstance().totalMoneyRemoved + cost);//记录花销行为
                saveData.RemoveMoney(cost);
                saveData.Unlock(trainType.unlockID);//解锁该辆火车
                ownedTrain = saveData.AddOwnedTrain(trainType);
                saveData.SetCurrentTrain(ownedTrain);
                saveData.Save();

                Game.GetInstance().gameUI_trainScreen.OnTrainPanelDidBuy(this);
            }
            else
            {
                // Not enough money opens the store on page 1 instead.
                Game.GetInstance().gameUI_store.Show(1);
            }
        }
        else if (trainType.trainCostType == PriceType.RMB)
        {
            Game.GetInstance().sencondComfirm.ShowSencondComfirm(IapAndroidData.IapAndroidLabel.fengwujiutian, (ret) =>
            {//二次确认

                // A confirmed purchase disables the RMB button and stores the fengwujiutian flag,
                // which populateBuySection also checks through the Android gift state.
                if (ret)
                {
                    rmbBuyButton.GetComponent<Button>().interactable = false;
                    CLsaveData.GetInstance().fengwujiutian = true;//设置购买，火车被评论解锁
                    CLsaveData.GetInstance().Save();
                }

            });
        }
       
    }

	public void OnUseButtonPressed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
		Debug.Log("USE");
		// Saved before the train screen is told, so it reads the new current train.
		CLsaveData.GetInstance().SetCurrentTrain(ownedTrain);
		CLsaveData.GetInstance().Save();
		Game.GetInstance().gameUI_trainScreen.OnTrainPanelDidSelect(this);
	}

	public void OnAddCarriageButtonPressed()
	{
		CLsaveData saveData = CLsaveData.GetInstance();
		
		Debug.Log("ADD CARRIAGE");
		// Unowned trains and trains at their carriage limit return without playing any sound.
		if (ownedTrain == null)
		{
			return;
		}

		if (!ownedTrain.CanAddCarriage())
		{
			return;
		}
		
		int cost = ownedTrain.GetCurExtraCarriageCost();
		if (saveData.money >= cost)
		{
			GameManager.GetInstance().GetComponent<CLanalytics>().RecordSpend(cost, "Add Carriage", "Add Carriage " + ownedTrain.trainType.editorLabel, CLsaveData.GetInstance().totalMoneyRemoved + cost);
			// On success the carriage sound plays instead of the default button sound, which only
			// the not-enough-money path uses.
			Game.GetInstance().uiAudioSource.PlayOneShot(addCarriageSound);
			saveData.RemoveMoney(cost);
			saveData.AddCarriage(ownedTrain);
			saveData.Save();
			// The header, train drawing and carriage section are redrawn because capacity, car
			// count, level and next cost all change.
			populateHeader();
			populateTrainSection();
			populateCarriageSection();
		}
		else
		{
			Game.GetInstance().PlayDefaultButtonSound();
			Game.GetInstance().gameUI_store.Show(1);
		}
	}
	
	public void OnRefuelButtonPressed()
	{
		Game.GetInstance().PlayDefaultButtonSound();

		CLsaveData saveData = CLsaveData.GetInstance();
		Debug.Log("REFUEL");
		if (ownedTrain == null)
		{
			return;
		}

		// The price depends on the current fuel percentage, passed to the train type.
		int cost = trainType.GetRefuelCost(ownedTrain.GetFuelPercentage());
		if (saveData.money >= cost)
		{
			GameManager.GetInstance().GetComponent<CLanalytics>().RecordSpend(cost, "Refuel", "Refuel " + ownedTrain.trainType.editorLabel, CLsaveData.GetInstance().totalMoneyRemoved + cost);
			saveData.RemoveMoney(cost);
			doRefuel();
		}
		else
		{
			Game.GetInstance().gameUI_store.Show(1);
		}
	}
	
	private void doRefuel()
	{
		// The train screen is told before the refuel is saved.
		Game.GetInstance().gameUI_trainScreen.OnTrainPanelDidRefuel(this);
		CLsaveData saveData = CLsaveData.GetInstance();
		saveData.Refuel(ownedTrain);
		saveData.Save();
		populateHeader();
		populateFixSection();
	}

	public void OnRefuelAdButtonPressed()
	{
	}
	
	private void OnRefuelAdNoAdsDialogDismissed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
	}
	
	private void OnRefuelAdErrorDialogDismissed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
	}
	
	/// <summary>
	/// Ad callbacks: a completed ad refuels for free, while a skipped or failed ad shows a dialog
	/// whose dismissal plays the button sound.
	/// </summary>
	private void OnRefuelAdShown()
	{
		Debug.Log("The ad was successfully shown.");
		doRefuel();
	}
	
	private void OnRefuelAdSkipped()
	{
		Debug.Log("The ad was skipped before reaching the end.");
		Game.GetInstance().gameUI_dialogManager.ShowStandardDialog(LanguageManager.Instance.GetTextValue("Dialog.VideoDidNotComplete"), LanguageManager.Instance.GetTextValue("Dialog.OK"), new CLdialog.ButtonAction(OnRefuelAdErrorDialogDismissed), false);
	}

	private void OnRefuelAdFailed()
	{
		Debug.LogError("The ad failed to be shown.");
		Game.GetInstance().gameUI_dialogManager.ShowStandardDialog(LanguageManager.Instance.GetTextValue("Dialog.VideoDidNotComplete"), LanguageManager.Instance.GetTextValue("Dialog.OK"), new CLdialog.ButtonAction(OnRefuelAdErrorDialogDismissed), false);
	}
	
	public void OnRepairButtonPressed()
	{
		Game.GetInstance().PlayDefaultButtonSound();

		CLsaveData saveData = CLsaveData.GetInstance();
		Debug.Log("REPAIR (COINS)");
		if (ownedTrain == null)
		{
			return;
		}

		// The price depends on the current repair percentage, passed to the train type.
		int cost = trainType.GetRepairCost(ownedTrain.GetRepairPercentage());
		if (saveData.money >= cost)
		{
			GameManager.GetInstance().GetComponent<CLanalytics>().RecordSpend(cost, "Repair", "Repair " + ownedTrain.trainType.editorLabel, CLsaveData.GetInstance().totalMoneyRemoved + cost);
			saveData.RemoveMoney(cost);
			doRepair();
		}
		else
		{
			Game.GetInstance().gameUI_store.Show(1);
		}
	}

	/// <summary>
	/// Unlike doRefuel, this does not notify the train screen.
	/// </summary>
	private void doRepair()
	{
		CLsaveData saveData = CLsaveData.GetInstance();
		saveData.Repair(ownedTrain);
		saveData.Save();
		populateHeader();
		populateFixSection();
	}

	public void OnRepairAdButtonPressed()
	{
	}
	
	private void OnRepairAdNoAdsDialogDismissed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
	}
	
	private void OnRepairAdErrorDialogDismissed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
	}
	
	/// <summary>
	/// Ad callbacks for repair, matching the refuel ones: completion repairs, and a skip or failure
	/// shows the same dialog.
	/// </summary>
	private void OnRepairAdShown()
	{
		Debug.Log("The ad was successfully shown.");
		doRepair();
	}
	
	private void OnRepairAdSkipped()
	{
		Debug.Log("The ad was skipped before reaching the end.");
		Game.GetInstance().gameUI_dialogManager.ShowStandardDialog(LanguageManager.Instance.GetTextValue("Dialog.VideoDidNotComplete"), LanguageManager.Instance.GetTextValue("Dialog.OK"), new CLdialog.ButtonAction(OnRepairAdErrorDialogDismissed), false);
	}
	
	private void OnRepairAdFailed()
	{
		Debug.LogError("The ad failed to be shown.");
		Game.GetInstance().gameUI_dialogManager.ShowStandardDialog(LanguageManager.Instance.GetTextValue("Dialog.VideoDidNotComplete"), LanguageManager.Instance.GetTextValue("Dialog.OK"), new CLdialog.ButtonAction(OnRepairAdErrorDialogDismissed), false);
	}
}
