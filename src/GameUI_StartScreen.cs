/*
 * Drives the start screen: Show sets button visibility, badge counts and the open-door state from
 * the CLsaveData singleton, and Hide sends the animated parts offscreen. _Update is called each
 * frame by the owner; it brings the logo and buttons on once splash images finish and keeps the
 * coin-multiplier and sale displays current. The open-door state is a cooldown measured in Unix
 * seconds from saveData.preOpenTime, and while it runs a coroutine counts down in the cd label.
 * Two tutorial dialogs are chained through their dismiss callbacks and pause time until both have
 * been seen. Navigation handlers check the game state and CanStartGame before switching state.
 */
using UnityEngine;
using SmartLocalization;
using System.Collections;
using System;
public class GameUI_StartScreen : MonoBehaviour
{

    /// <summary>
    /// Cooldown length in seconds; this initial value is replaced by setOpenDoorCd before any
    /// comparison uses it.
    /// </summary>
    private int cdTime = 30;
    /// <summary>
    /// Tip IDs recorded through SetSeenTip; while the bottom buttons are visible,
    /// shouldShowButtonsTutorial returns true until both are seen.
    /// </summary>
    private const int tipID_groundTypesScreen = 202;
    private const int tipID_trainScreen = 203;

    public GameObject startScreenUI;
    public Animator logoAnimator;
    public Animator buttonsAnimator;

    public GameObject debugMenuButtonUI;
    public UnityEngine.UI.Button debugMenuButton;
    public UnityEngine.UI.Button groundTypesButton;
    public Sprite tutorialSprite;

    public Animator saleButtonAnimator;
    public UnityEngine.UI.Text saleButtonText;

    public GameObject bottomButtonsUI;
    public GameObject leftButtonsUI;
    public GameObject rightButtonsUI;

    public GameObject skipTutorialButtonUI;

    public GameObject trainButtonNumberOverlay;
    public UnityEngine.UI.Text trainButtonNumberOverlayText;

    public GameObject albumNumberOverlay;
    public UnityEngine.UI.Text albumNumberOverlayText;

    public GameObject coinMultiplierStatusUI;
    public UnityEngine.UI.Text coinMultiplierStatusText;

    public AudioClip tipDialogSound;

    public GameObject tutorialHighlightUI;
    public RectTransform trainTutorialHighlightLocator;
    public RectTransform groundTypeTutorialHighlightLocator;

    public GameObject cdPanel;
    public UnityEngine.UI.Text cd; 

    /// <summary>
    /// Set false by _Start and true by OnSplashImagesDone; it gates both the logo animation in
    /// _Update and CanStartGame.
    /// </summary>
    public bool splashImagesDone { get; private set; }

    public UnityEngine.UI.Text openText;

    /// <summary>
    /// Whole seconds since the Unix epoch in UTC, the same unit as saveData.preOpenTime, so the
    /// difference between the two is elapsed seconds.
    /// </summary>
    private int CurTimeSpan()
    {
        int timeSpan = (int)Convert.ToInt64((DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
        return timeSpan;
    }

    public GameObject startOpenParent;
    /// <summary>
    /// Cached singleton assigned in OpenProcess; Show reads it for the gift buttons after calling
    /// OpenProcess, so that call order matters.
    /// </summary>
    CLsaveData saveData;
    /// <summary>
    /// Mirrors Game.canOpen; kaiMenYingye returns early while it is false.
    /// </summary>
    bool isOpen = false;
    /// <summary>
    /// Picks the cooldown from openCount: 600 seconds when it equals 1, otherwise 14400 seconds, so
    /// any other count, including 0, gets the longer wait.
    /// </summary>
    private void setOpenDoorCd()
    {
        if (CLsaveData.GetInstance().openCount == 1)
        {
            cdTime = 600;
        }
        else
        {
            cdTime = 14400;
        }

    }
    /// <summary>
    /// Decides whether the open control is shown, and writes the result to both isOpen and
    /// Game.canOpen on every path.
    /// </summary>
    private void OpenProcess()
    {
        openText.text = LanguageManager.Instance.GetTextValue("Station.StartOpen");
        saveData = CLsaveData.GetInstance();
        int preOpenTime = saveData.preOpenTime;
        // A zero preOpenTime skips the cooldown entirely; the control then appears only if there
        // are unseen dropped-off passengers.
        if (preOpenTime == 0)
        {
            print("第一次进来，可以进行开门");
            cdPanel.SetActive(false);
            if (saveData.GetNumUnseenDroppedOffPassengers() > 0)
            {
                isOpen = true;
                startOpenParent.SetActive(true);
            }
            else
            {
                isOpen = false;
                startOpenParent.SetActive(false);
            }
            Game.GetInstance().canOpen = this.isOpen;
        }
        else
        {
            // Example: openCount 1 gives cdTime 600; with preOpenTime 1000, a current time of 1700
            // passes the check, while 1300 falls to the else branch and starts the countdown.
            int curTime = CurTimeSpan();
            setOpenDoorCd();
            if (curTime - preOpenTime >= cdTime)
            {
                print("时间到了，可以开门");
                cdPanel.SetActive(false);
                // This branch counts all dropped-off passengers, while the other two branches
                // count only unseen ones.
                if (saveData.GetNumDroppedOffPassengers() > 0)
                {
                    print("有人，确实可以开了");
                    isOpen = true;
                    startOpenParent.SetActive(true);
                }
                else
                {
                    print("没有乘客，等到有乘客了再说吧");
                    isOpen = false;
                    startOpenParent.SetActive(false);
                }
                Game.GetInstance().canOpen = this.isOpen;
            }
            else
            {
                print("时间没到");
                isOpen = false;
                Game.GetInstance().canOpen = this.isOpen;
                cdPanel.SetActive(true);
                startOpenParent.SetActive(false);
                StartCoroutine(CdProcess());
            }
        }
    }

    /// <summary>
    /// Reads preOpenTime once, then recomputes the remaining seconds on each pass; cdTime is
    /// recomputed too, so a change in openCount is picked up.
    /// </summary>
    private IEnumerator CdProcess()
    {
        int preOpenTime =  saveData.preOpenTime;
        while (true)
        {
            setOpenDoorCd();
            // Example: cdTime 600, preOpenTime 1000 and a current time of 1300 leave 300 seconds,
            // shown as 0 hours, 5 minutes, 0 seconds.
            int lastTime = cdTime - (CurTimeSpan() - preOpenTime);
            // The loop ends only when the remaining time goes negative, so exactly 0 is displayed
            // for one more pass before the control appears.
            if (lastTime <0)
            {
                lastTime = 0;
                cdPanel.SetActive(false);
                if (saveData.GetNumUnseenDroppedOffPassengers() > 0)
                {
                    isOpen = true;
                    startOpenParent.SetActive(true);
                }
                else
                {
                    isOpen = false;
                    startOpenParent.SetActive(false);
                }
                Game.GetInstance().canOpen = this.isOpen;
                break;
            }          
            else
            {
                // A plain integer is not a wait instruction, so Unity resumes the coroutine on the
                // next frame; the label is written after the yield.
                yield return 2;
                // TimeSpan splits the seconds into parts; the longest cooldown set here is 14400
                // seconds, which is 4 hours, so no days component is needed.
                TimeSpan ts = new TimeSpan(0, 0, lastTime);
                // The Station.Time text is used as a format pattern that takes hours, minutes and
                // seconds as arguments 0 to 2.
                cd.text = LanguageManager.Instance.GetTextValue("station.nextopen") +  string.Format(LanguageManager.Instance.GetTextValue("Station.Time"),
                                                  System.Convert.ToInt32(ts.Hours).ToString(),ts.Minutes, ts.Seconds);     
            }
        }
    }

    /// <summary>
    /// Unity Start: for the zunguitequanGift owner, grants the daily reward at most once per UTC
    /// day, stamping the day before granting and saving at the end.
    /// </summary>
    private void Start()
    {
        if (CLsaveData.GetInstance().zunguitequanGift)
        {
            // Example: stamp 19000 and today 19001 give a difference of 1, so the grant runs and
            // the stamp becomes 19001; a second launch that day gives 0 and grants nothing.
            if (CurTimeDays() - CLsaveData.GetInstance().zunguitequanGiftBuyDayTime >= 1)
            {
                CLsaveData.GetInstance().zunguitequanGiftBuyDayTime = CurTimeDays();

                CLsaveData.GetInstance().AddMoney(1000, false, true);
                // These counters are assigned rather than added to, so unused counts from the
                // previous day do not carry over.
                CLsaveData.GetInstance().fuhuoRemainCount = 2; 
                CLsaveData.GetInstance().openDoorDoubleRewardRemainCount = 3;
                CLsaveData.GetInstance().Save();
            }
        }
    }

    /// <summary>
    /// Entry point called by the owner rather than by Unity: it shows the root object, resets the
    /// splash flag so the logo waits for OnSplashImagesDone, and puts the animated parts in their
    /// off state.
    /// </summary>
    public void _Start()
    {
        this.startScreenUI.SetActive(true);
        this.splashImagesDone = false;
        this.Hide();
    }

    /// <summary>
    /// Whole UTC days since the Unix epoch, used as the day stamp for the daily gifts.
    /// </summary>
    private int CurTimeDays()
    {
        int timeSpan = Convert.ToInt32((DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, 0)).Days);
        return timeSpan;
    }
    public void Show()
    {
        // Must run first: it assigns saveData, which the gift-button lines below dereference.
        OpenProcess();

        bool shouldShowButtons = CLsaveData.GetInstance().ShouldShowStartScreenButtons();
        int startGroundType = Game.GetInstance().startGroundType;
        bool shouldShowSkipTutorialButton = CLsaveData.GetInstance().ShouldShowSkipTutorialButton();

        // startGroundType indexes groundTypes directly, so it must be a valid index even in the
        // tutorial, where the sprite picked here goes unused.
        GroundData.GroundType groundType = Game.GetInstance().groundData.groundTypes[startGroundType];

        if (Game.GetInstance().isTutorial)
        {
            this.groundTypesButton.image.sprite = this.tutorialSprite;
        }
        else
        {
            // Prefers the outline sprite and falls back to the plain one when it is missing.
            this.groundTypesButton.image.sprite = (groundType.sprite_outline != null) ? groundType.sprite_outline : groundType.sprite;
        }

        // The badge is 0 to 2, not a count of items; see getNumPurchasesAvailable.
        int purchasesAvailable = this.getNumPurchasesAvailable();
        if (purchasesAvailable > 0)
        {
            this.trainButtonNumberOverlayText.text = "" + purchasesAvailable;
            this.trainButtonNumberOverlay.SetActive(true);
        }
        else
        {
            this.trainButtonNumberOverlay.SetActive(false);
        }

        int numUnseenDroppedOffPassengers = CLsaveData.GetInstance().GetNumUnseenDroppedOffPassengers();
        if (numUnseenDroppedOffPassengers > 0)
        {
            this.albumNumberOverlayText.text = "" + numUnseenDroppedOffPassengers;
            this.albumNumberOverlay.SetActive(true);
        }
        else
        {
            this.albumNumberOverlay.SetActive(false);
        }

        this.skipTutorialButtonUI.SetActive(shouldShowSkipTutorialButton);

        this.bottomButtonsUI.SetActive(shouldShowButtons);
        this.leftButtonsUI.SetActive(shouldShowButtons);
        this.rightButtonsUI.SetActive(shouldShowButtons);

        // Each gift button is hidden once its save flag is set; giftButton_cz is always hidden
        // here.
        giftButton_xs.gameObject.SetActive(!saveData.xinshouGigt);
        giftButton_haohua.gameObject.SetActive(!saveData.haohuaGigt);
        giftButton_zungui.gameObject.SetActive(!saveData.zunguitequanGift);
        giftButton_cz.gameObject.SetActive(false);
        giftButton_ganen.gameObject.SetActive(!saveData.ganenGigt);
        // The meiri gift is daily: once a UTC day has passed since its purchase stamp, the flag is
        // cleared and saved so the button returns; within the same day it stays hidden.
        if (saveData.meiriGigt)
        {
            if (CurTimeDays() - saveData.meiriGiftBuyDayTime >= 1)
            {
                saveData.meiriGigt = false;
                giftButton_meiri.gameObject.SetActive(true);
                saveData.Save();
            }
            else
            {
                giftButton_meiri.gameObject.SetActive(false);
            }
        }
        else
        {
            giftButton_meiri.gameObject.SetActive(true);
        }

        // The debug button object is optional, so every use is null-checked.
        if (this.debugMenuButtonUI != null)
        {
            this.debugMenuButtonUI.SetActive(true);
        }
        
        this.autoAuthenticateCountdown = 0;
    }

    /// <summary>
    /// Sets the animators' onscreen flags to false rather than deactivating them, so the slide-out
    /// can play; the sale button object is activated first so its animator receives the flag.
    /// </summary>
    public void Hide()
    {
        this.saleButtonAnimator.gameObject.SetActive(true);
        this.saleButtonAnimator.SetBool("onscreen", false);
        this.logoAnimator.SetBool("onscreen", false);
        
        this.skipTutorialButtonUI.SetActive(false);
        buttonsAnimator.SetBool("onscreen", false);

        if (debugMenuButtonUI != null)
        {
            this.debugMenuButtonUI.SetActive(false);
        }

        this.coinMultiplierStatusUI.SetActive(false);
        cdPanel.SetActive(false);
    }

    private bool haveAutoAuthenticated = false;
    private float autoAuthenticateCountdown = 0;
    /// <summary>
    /// Per-frame update driven by the owner; the deltaTime argument is not read here.
    /// </summary>
    public void _Update(float deltaTime)
    {
        // Checking the onscreen flag makes this show step run once per transition instead of every
        // frame.
        if (Game.GetInstance().gameState == Game.e_gameState.StartScreen && this.splashImagesDone && !this.logoAnimator.GetBool("onscreen"))//显示Logo界面
        {
            this.logoAnimator.SetBool("onscreen", true);
            this.buttonsAnimator.SetBool("onscreen", true);

            if (!this.haveAutoAuthenticated)
            {
                this.haveAutoAuthenticated = true;
            }
        }

        // Priority order: an owned doubler at x2, then an owned tripler at x3, then a timed
        // multiplier with its time left; owning one without the matching current multiplier falls
        // through to the next case.
        int coinMultiplier = CLsaveData.GetInstance().GetCoinMultiplier();
        if (CLsaveData.GetInstance().coinDoublerOwned && coinMultiplier == 2)
        {
            this.coinMultiplierStatusText.text = LanguageManager.Instance.GetTextValue("FrontEnd.CoinMultiplier_x2");
            this.coinMultiplierStatusUI.SetActive(true);
        }
        else if (CLsaveData.GetInstance().coinTriplerOwned && coinMultiplier == 3)
        {
            this.coinMultiplierStatusText.text = LanguageManager.Instance.GetTextValue("FrontEnd.CoinMultiplier_x3");
            this.coinMultiplierStatusUI.SetActive(true);
        }
        else if (CLsaveData.GetInstance().temporaryCoinMultiplierActive)
        {
            int multiple = CLsaveData.GetInstance().temporaryCoinMultiplierMultiple;
            string timedurationFormat = LanguageManager.Instance.GetTextValue("FrontEnd.CoinMultiplier_variableFormat");
            this.coinMultiplierStatusText.text = string.Format(timedurationFormat, multiple, CLutil.Format_HHMMSS(CLsaveData.GetInstance().GetTemporaryCoinMultiplierTimeLeft()));
            this.coinMultiplierStatusUI.SetActive(true);
        }
        else
        {
            this.coinMultiplierStatusUI.SetActive(false);
        }

        CLsaveData.SaleDetails saleDetails;
        // While the remaining time is positive, the button stays onscreen with an HH:MM:SS
        // countdown.
        int saleTimeRemaining = CLsaveData.GetInstance().GetSaleTimeRemaining(out saleDetails);
        if (saleTimeRemaining > 0)
        {
            if (!this.saleButtonAnimator.GetBool("onscreen"))
            {
                this.saleButtonAnimator.SetBool("onscreen", true);
            }
            this.saleButtonText.text = CLutil.Format_HHMMSS(saleTimeRemaining);

            // Saves only when RecordSaleSeen returns true, which avoids a save on every frame the
            // sale is showing.
            if (CLsaveData.GetInstance().RecordSaleSeen(saleDetails.startTime, saleDetails.flashSale))
            {
                CLsaveData.GetInstance().Save();
            }
        }
        else if (this.saleButtonAnimator.GetBool("onscreen"))
        {
            // Runs once when a sale ends: the label is zeroed and the animator is sent offscreen,
            // after which the flag check keeps this branch from repeating.
            this.saleButtonText.text = "00:00";
            this.saleButtonAnimator.SetBool("onscreen", false);
        }

        if (this.autoAuthenticateCountdown > 0)
        {
            this.autoAuthenticateCountdown -= GameManager.GetInstance().GetUIDeltaTime();
            if (this.autoAuthenticateCountdown <= 0)
            {
            }
        }
    }
    
    /// <summary>
    /// Walks up from the highlight's parent to the first ancestor with a Canvas, then divides the
    /// locator's world position by that canvas's scale to get an anchored position over the ground
    /// types button.
    /// </summary>
    private void showTutorial1()
    {
        RectTransform dialogParentRectTransform = this.tutorialHighlightUI.transform.parent.GetComponent<RectTransform>();
        // The loop's only stop is an ancestor that has a Canvas, so one must exist above the
        // highlight.
        while (dialogParentRectTransform.GetComponent<Canvas>() == null)
        {
            dialogParentRectTransform = dialogParentRectTransform.parent.GetComponent<RectTransform>();
        }

        Vector2 pos = this.groundTypeTutorialHighlightLocator.position;
        // Example: a locator at world (540, 960) under a canvas scaled 0.5 gives anchored (1080,
        // 1920).
        pos.x /= dialogParentRectTransform.localScale.x;
        pos.y /= dialogParentRectTransform.localScale.y;
        RectTransform rectTransform = this.tutorialHighlightUI.transform as RectTransform;
        rectTransform.anchoredPosition = pos;

        this.tutorialHighlightUI.SetActive(true);

        if (this.tipDialogSound != null)
        {
            Game.GetInstance().uiAudioSource.PlayOneShot(this.tipDialogSound);
        }

        Game.GetInstance().gameUI_dialogManager.ShowTutorialDialog(LanguageManager.Instance.GetTextValue("Dialog.Tutorial.GroundTypesButton"),
                                                                   LanguageManager.Instance.GetTextValue("Dialog.GotIt"),
                                                                   this.onTutorialDialogDismissed1, false, true);

        // Time stays frozen through both dialogs and is restored only in
        // onTutorialDialogDismissed2.
        Time.timeScale = 0;
    }

    /// <summary>
    /// Records the first tip without saving here; the Save in onTutorialDialogDismissed2 follows
    /// after the second dialog.
    /// </summary>
    private void onTutorialDialogDismissed1()
    {
        CLsaveData.GetInstance().SetSeenTip(GameUI_StartScreen.tipID_groundTypesScreen);

        Game.GetInstance().PlayDefaultButtonSound();

        this.showTutorial2();
    }

    /// <summary>
    /// Same placement steps as showTutorial1, but over the train screen button and without the tip
    /// sound.
    /// </summary>
    private void showTutorial2()
    {
        RectTransform dialogParentRectTransform = this.tutorialHighlightUI.transform.parent.GetComponent<RectTransform>();
        while (dialogParentRectTransform.GetComponent<Canvas>() == null)
        {
            dialogParentRectTransform = dialogParentRectTransform.parent.GetComponent<RectTransform>();
        }

        Vector2 pos = this.trainTutorialHighlightLocator.position;
        pos.x /= dialogParentRectTransform.localScale.x;
        pos.y /= dialogParentRectTransform.localScale.y;
        RectTransform rectTransform = this.tutorialHighlightUI.transform as RectTransform;
        rectTransform.anchoredPosition = pos;

        this.tutorialHighlightUI.SetActive(true);

        Game.GetInstance().gameUI_dialogManager.ShowTutorialDialog(LanguageManager.Instance.GetTextValue("Dialog.Tutorial.TrainScreenButton"),
                                                                   LanguageManager.Instance.GetTextValue("Dialog.GotIt"),
                                                                   this.onTutorialDialogDismissed2, false, true);

        Time.timeScale = 0;
    }

    /// <summary>
    /// Ends the chain: records and saves the second tip, hides the highlight, unpauses time and
    /// notifies Game.
    /// </summary>
    private void onTutorialDialogDismissed2()
    {
        CLsaveData.GetInstance().SetSeenTip(GameUI_StartScreen.tipID_trainScreen);
        CLsaveData.GetInstance().Save();

        Game.GetInstance().PlayDefaultButtonSound();

        this.tutorialHighlightUI.SetActive(false);

        Time.timeScale = 1;

        Game.GetInstance().OnStartScreenTutorialFinished();
    }

    public void OnSplashImagesDone()
    {
        this.splashImagesDone = true;
    }

    /// <summary>
    /// True only while the bottom buttons are visible and at least one of the two tips is unseen,
    /// so hidden buttons never trigger the tutorial.
    /// </summary>
    private bool shouldShowButtonsTutorial()
    {
        if (this.bottomButtonsUI.activeSelf)
        {
            if (!CLsaveData.GetInstance().HaveSeenTip(GameUI_StartScreen.tipID_trainScreen) ||
                !CLsaveData.GetInstance().HaveSeenTip(GameUI_StartScreen.tipID_groundTypesScreen))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The navigation handlers return early when this is false, so their buttons do nothing until
    /// the splash is done and the tutorial is finished.
    /// </summary>
    public bool CanStartGame()
    {
        return this.splashImagesDone && !this.shouldShowButtonsTutorial();
    }

    /// <summary>
    /// Starts the tutorial chain when the buttons come onscreen and the tips are still needed.
    /// </summary>
    public void OnButtonsAppear()
    {
        if (this.shouldShowButtonsTutorial())
        {
            this.showTutorial1();
        }
    }

    #region User interaction events
    public void OnDebugMenuButtonPressed()
    {
        if (Game.GetInstance().gameState == Game.e_gameState.StartScreen)
        {
            Game.GetInstance().PlayDefaultButtonSound();
            Game.GetInstance().SetGameState(Game.e_gameState.DebugMenu);
        }
        else
        {
            Debug.LogError("This shouldn't happen");
        }
    }

    public void OnSaleButtonPressed()
    {
        if (Game.GetInstance().gameState == Game.e_gameState.StartScreen)
        {
            if (!this.CanStartGame()) { return; }
            Game.GetInstance().PlayDefaultButtonSound();
            // Opens the store panel directly with argument 1 instead of changing the game state as
            // the store button does.
            Game.GetInstance().gameUI_store.Show(1);
        }
        else
        {
            Debug.LogError("This shouldn't happen");
        }
    }

    public void OnSettingsButtonPressed()
    {
        if (Game.GetInstance().gameState == Game.e_gameState.StartScreen)
        {
            if (!this.CanStartGame()) { return; }
            Game.GetInstance().PlayDefaultButtonSound();
            Game.GetInstance().gameUI_settings.SetCloseGameState(Game.e_gameState.StartScreen);
            Game.GetInstance().SetGameState(Game.e_gameState.Settings);
        }
        else
        {
            Debug.LogError("This shouldn't happen");
        }
    }

    public void OnMissionButtonPressed()
    {
        if (Game.GetInstance().gameState == Game.e_gameState.StartScreen)
        {
            if (!this.CanStartGame()) { return; }
            Game.GetInstance().PlayDefaultButtonSound();
            Game.GetInstance().gameui_mission.SetCloseGameState(Game.e_gameState.StartScreen);
            Game.GetInstance().SetGameState(Game.e_gameState.Missions);
        }
        else
        {
            Debug.LogError("This shouldn't happen");
        }
    }

    public void OnAlbumButtonPressed()
    {
        if (Game.GetInstance().gameState == Game.e_gameState.StartScreen)
        {
            if (!this.CanStartGame()) { return; }
            Game.GetInstance().PlayDefaultButtonSound();
            // Passes the current state, which inside this branch is always StartScreen.
            Game.GetInstance().gameUI_album.SetCloseGameState(Game.GetInstance().gameState);
            Game.GetInstance().SetGameState(Game.e_gameState.Album);
        }
        else
        {
            Debug.LogError("This shouldn't happen");
        }
    }

    public void OnStoreButtonPressed()
    {
        if (Game.GetInstance().gameState == Game.e_gameState.StartScreen)
        {
            if (!this.CanStartGame()) { return; }
            Game.GetInstance().PlayDefaultButtonSound();
            Game.GetInstance().gameUI_store.SetCloseGameState(Game.e_gameState.StartScreen);
            Game.GetInstance().SetGameState(Game.e_gameState.Store);
        }
        else
        {
            Debug.LogError("This shouldn't happen");
        }
    }

    /// <summary>
    /// Gift buttons toggled in Show from save flags; serialized so they can be assigned in the
    /// inspector.
    /// </summary>
    [SerializeField]
    GameObject giftButton_xs;
    [SerializeField]
    GameObject giftButton_cz;
    [SerializeField]
    GameObject giftButton_haohua;
    [SerializeField]
    GameObject giftButton_zungui;
    [SerializeField]
    GameObject giftButton_ganen;
    [SerializeField]
    GameObject giftButton_meiri;

    /// <summary>
    /// Checks isOpen before the game state, so a closed door returns with only a log print, even
    /// outside the start screen.
    /// </summary>
    public void kaiMenYingye()
    {
        print("点击了开门营业");
        if (!isOpen)
        {
            print("时间没到，不能开门");
            return;
        }
        if (Game.GetInstance().gameState == Game.e_gameState.StartScreen)
        {
            if (!this.CanStartGame()) { return; }
            Game.GetInstance().PlayDefaultButtonSound();
            Game.GetInstance().gameUI_startOpen.SetCloseGameState(Game.e_gameState.StartScreen);
            Game.GetInstance().SetGameState(Game.e_gameState.StartOpen);
        }
        else
        {
            Debug.LogError("This shouldn't happen");
        }
    }
    public void MapButtonOnclick()
    {
        print("点击了地图");
        if (Game.GetInstance().gameState == Game.e_gameState.StartScreen)
        {
            if (!this.CanStartGame()) { return; }
            // Mission data for the map is gathered before the state changes.
            MissionsManager.Instance.MapMissionsGather();
            Game.GetInstance().PlayDefaultButtonSound();
            Game.GetInstance().gameUI_map.SetCloseGameState(Game.e_gameState.StartScreen);
            Game.GetInstance().SetGameState(Game.e_gameState.Map);
        }
        else
        {
            Debug.LogError("This shouldn't happen");
        }
    }

    public void OnGroundTypesButtonPressed()
    {
        if (Game.GetInstance().gameState == Game.e_gameState.StartScreen)
        {
            if (!this.CanStartGame()) { return; }
            Game.GetInstance().PlayDefaultButtonSound();
            Game.GetInstance().SetGameState(Game.e_gameState.GroundTypesScreen);
        }
        else
        {
            Debug.LogError("This shouldn't happen");
        }
    }

    /// <summary>
    /// Unlike the navigation handlers, this one is gated by neither CanStartGame nor the game
    /// state.
    /// </summary>
    public void OnSkipTutorialButtonPressed()
    {
        Game.GetInstance().PlayDefaultButtonSound();

        CLsaveData saveData = CLsaveData.GetInstance();

        saveData.RecordTutorialCompletion();

        // Makes at most three calls and stops early once totalGamesPlayed reaches 3; it makes none
        // when the count is already 3 or more.
        for (int i = 3; saveData.totalGamesPlayed < 3 && i > 0; --i)
        {
            saveData.RecordEndResult(0, 0, 0, 0);
        }
    }

    public void OnTrainScreenButtonPressed()
    {
        if (Game.GetInstance().gameState == Game.e_gameState.StartScreen)
        {
            if (!this.CanStartGame()) { return; }
            Game.GetInstance().PlayDefaultButtonSound();
            Game.GetInstance().gameUI_trainScreen.SetCloseGameState(Game.e_gameState.StartScreen);
            Game.GetInstance().SetGameState(Game.e_gameState.TrainScreen);
        }
        else
        {
            Debug.LogError("This shouldn't happen");
        }
    }
    #endregion

    /// <summary>
    /// Returns 0, 1 or 2: one for affording a carriage on the current train and one for affording
    /// any unlocked unowned train, however many trains qualify.
    /// </summary>
    private int getNumPurchasesAvailable()
    {
        TrainTypes trainTypes = GameManager.GetInstance().trainTypes;
        int coins = CLsaveData.GetInstance().money;
        bool canAffordSomeUpgrade = false;
        bool canAffordSomethingNew = false;

        foreach (var trainType in trainTypes.trainTypes)
        {
            CLsaveData.OwnedTrain ownedTrain = CLsaveData.GetInstance().GetOwnedTrain(trainType);
            if (ownedTrain != null)
            {
                // Only the current train counts for upgrades; other owned trains are ignored even
                // when affordable.
                if (ownedTrain.CanAddCarriage() && ownedTrain == CLsaveData.GetInstance().currentTrain)
                {
                    if (coins >= ownedTrain.GetCurExtraCarriageCost())
                    {
                        canAffordSomeUpgrade = true;
                    }
                }
            }
            else
            {
                if (coins >= trainType.trainCost && trainType.UnlockState())
                {
                    canAffordSomethingNew = true;
                }
            }
        }

        // Example: with 500 coins, a next carriage on the current train costing 400 and an
        // unlocked unowned train costing 600, the result is 1 + 0 = 1.
        return (canAffordSomeUpgrade ? 1 : 0) + (canAffordSomethingNew ? 1 : 0);
    }
}
