/*
 * Shows the train selection screen. Show rebuilds the panels for the trains that may be displayed,
 * sorts them, lays them out, scrolls to the top and slides the screen in through the "onscreen"
 * flag. populate and layout share trainScreenPanels, indexed by sorted position, with null for
 * trains that are not shown. Every close path goes through closeScreen, which clears "onscreen"
 * and sets closing. OnDisappearAnimationCompleted then resets closing and switches to
 * closeGameState, which callers supply through SetCloseGameState.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using SmartLocalization;

public class GameUI_TrainScreen : MonoBehaviour
{
	/// <summary>
	/// Tip id for the fuel-empty tutorial. Refuelling marks it seen, and OnAppearAnimationCompleted
	/// checks it.
	/// </summary>
	private const int tipID_FuelEmpty = 201;
	
	public GameObject trainScreenUI;
	public Animator trainScreenAnimator;
	public GameObject trainScreenTopSection;
	public UnityEngine.UI.ScrollRect trainScreenScrollView;
	public GameObject trainScreenScrollViewContent;
	
	[Header ("Prefabs")]
	public GameObject prefab_train_screen_panel_1;
	
	/// <summary>
	/// Allocated on the first populate with one slot per train type and reused afterwards. Slots
	/// follow sorted order, not the original array order.
	/// </summary>
	private GameObject[] trainScreenPanels = null;
	
	private bool closing = false;
	private Game.e_gameState closeGameState;
	
	public void _Start()
	{
		trainScreenUI.SetActive(true);
		Hide();
	}
	
	public void Show()
	{
		populate();
		layout();

		trainScreenScrollView.verticalNormalizedPosition = 1f;
		
		trainScreenAnimator.SetBool("onscreen", true);
	}
	
	public void Hide()
	{
		clear();
	}
	
	/// <summary>
	/// Destroys every panel and nulls its slot but keeps the array, so populate can refill it.
	/// </summary>
	private void clear()
	{
		if(trainScreenPanels == null)
			return;
		
		for(int i = trainScreenPanels.Length - 1; i >= 0; i--)
		{
			if(trainScreenPanels[i] != null)
			{
				GameObject.DestroyObject(trainScreenPanels[i]);
				trainScreenPanels[i] = null;
			}
		}
	}
	
	private void populate()
	{
		clear();

		TrainTypes trainTypes = GameManager.GetInstance().trainTypes;
		if (trainScreenPanels == null)
		{
			trainScreenPanels = new GameObject[trainTypes.trainTypes.Length];
		}
		
		// Sort trains
		List<TrainTypes.TrainType> trainTypeList = new List<TrainTypes.TrainType>(trainTypes.trainTypes);
		// Ownership is weighted 3 and RMB pricing 2, so ownership always dominates. Example: a
		// owned and priced in RMB against b unowned and not in RMB gives -3 + 2 = -1, so a comes
		// first. Ties are broken by maxCarriages, in descending order for owned trains and
		// ascending for unowned ones.
		trainTypeList.Sort(delegate(TrainTypes.TrainType a, TrainTypes.TrainType b)
		{
			int sortMethod = 0;
			
			// distinguish by trains we own
			int aOwned = (CLsaveData.GetInstance().GetOwnedTrain(a) != null) ? 0 : 1;
			int bOwned = (CLsaveData.GetInstance().GetOwnedTrain(b) != null) ? 0 : 1;
			
			// distinguish by unlock state
			int aUnlockState = a.UnlockState() ? 0 : 1;
			int bUnlockState = b.UnlockState() ? 0 : 1;
			
			// distinguish by key train
			int aKey = (a.trainCostType == PriceType.RMB) ? 1 : 0;
			int bKey = (b.trainCostType == PriceType.RMB) ? 1 : 0;
			
			sortMethod = aOwned.CompareTo(bOwned) * 3 + aKey.CompareTo(bKey) * 2;
			if (sortMethod == 0)
			{
				if (aOwned == 0)
				{
						sortMethod = - a.maxCarriages.CompareTo(b.maxCarriages);
				}
				else
				{
					sortMethod = a.maxCarriages.CompareTo(b.maxCarriages);
				}
			}
			return sortMethod;
		}
		);
		
		int lockedTrainCount = 0;
		for (int i = 0; i < trainTypeList.Count; ++i)
		{
			TrainTypes.TrainType trainType = trainTypeList[i];
			
			CLsaveData.OwnedTrain ownedTrain = CLsaveData.GetInstance().GetOwnedTrain(trainType);
			
			// Shows owned or unlocked trains, plus only the first locked train in sorted order.
			// Every later locked train leaves a null slot.
			if (ownedTrain != null || trainType.UnlockState() || (!trainType.UnlockState() && lockedTrainCount == 0))
			{
				GameObject panelGameObject = GameObject.Instantiate(prefab_train_screen_panel_1);
				trainScreenPanels[i] = panelGameObject;
				
				TrainPanel tp = panelGameObject.GetComponent<TrainPanel>();
				tp.Populate(trainType, ownedTrain);
				
				// expand the current train
				if (trainType == CLsaveData.GetInstance().currentTrain.trainType)
				{
					tp.Expand();
				}
				else
				{
					tp.Collapse();
				}
				
				//disable extra locked trains
				if (!trainType.UnlockState())
				{
					lockedTrainCount++;
				}
			}
			else
				trainScreenPanels[i] = null;
		}
	}
	
	/// <summary>
	/// Must follow populate, which allocates trainScreenPanels. Each non-current panel is placed at
	/// -(offsetY + 10), and offsetY grows by its height minus 9. Example: two panels of height 200
	/// sit at -10 and -201, and the content height ends at 382.
	/// </summary>
	private void layout()
	{
		float offsetY = 0.0f;
		
		for(int i = 0; i < trainScreenPanels.Length; i++)
		{
			GameObject panelGameObject = trainScreenPanels[i];
			
			if(panelGameObject != null)
			{
				RectTransform rectTransform = panelGameObject.GetComponent<RectTransform>();
				
				// check for current train
				if (CLsaveData.GetInstance().currentTrain.trainType == panelGameObject.GetComponent<TrainPanel>().trainType)
				{
					rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
					
					// Passing false to SetParent keeps the anchored position just set as a local
					// value under the new parent.
					panelGameObject.transform.SetParent(trainScreenTopSection.transform, false);
				}
				else
				{
					rectTransform.anchoredPosition = new Vector2(0.0f, -(offsetY + 10.0f));

                    print("rectTransform.sizeDelta.y = " +rectTransform.sizeDelta.y);

					offsetY += rectTransform.sizeDelta.y - 9;

					panelGameObject.transform.SetParent(trainScreenScrollViewContent.transform, false);
				}
			}
		}

		print("y == " +offsetY);

		trainScreenScrollViewContent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, offsetY);
	}
	
	public void HandleBackButton()
	{	
		// Back presses are ignored during the first second of the current game state.
		if(Game.GetInstance().gameStateAge > 1.0f)
		{
			OnTrainScreenCloseButtonPressed();
		}
	}

	public void OnTrainScreenCloseButtonPressed()
	{
		// closing stays set until the disappear animation completes, which blocks a second close
		// while the screen is sliding out.
		if (closing)
		{
			return;
		}
		
		if(Game.GetInstance().gameState == Game.e_gameState.TrainScreen)
		{
			Game.GetInstance().PlayDefaultButtonSound();
			
			closeScreen();
		}
		else
		{
			Debug.LogError("This shouldn't happen");
		}
	}

#region TrainPanel callback
	
	public void OnTrainPanelDidBuy(TrainPanel _tp)
	{
		closeScreen();
	}
	
	private void closeScreen()
	{
		// The train is recreated only when returning to the start screen.
		if (closeGameState == Game.e_gameState.StartScreen)
		{
			Game.GetInstance().RecreateTrain();
		}
		trainScreenAnimator.SetBool("onscreen", false);
		closing = true;
	}
	
	public void OnTrainPanelDidSelect(TrainPanel _tp)
	{
		// already switch train in the screen, close it
		closeScreen();
	}
	
	public void OnTrainPanelDidRefuel(TrainPanel _tp)
	{
		CLsaveData.GetInstance().SetSeenTip(tipID_FuelEmpty);
	}
	
#endregion
	
#region Tutorial

	private void OnAppearAnimationCompleted()
	{
		CLsaveData saveData = CLsaveData.GetInstance();
		
		// If fuel is zero, show tutorial 
		if(saveData.currentTrain.GetFuelPercentage() <= 0 && !saveData.HaveSeenTip(tipID_FuelEmpty) && !saveData.disableAdsOwned)
		{			
			Game game = Game.GetInstance();
			
			if(game.tipDialogSound != null)
			{
				game.uiAudioSource.PlayOneShot(game.tipDialogSound);
			}
			
			game.gameUI_dialogManager.ShowTutorialDialog(LanguageManager.Instance.GetTextValue("Dialog.Tutorial.FuelEmpty"), LanguageManager.Instance.GetTextValue("Dialog.GotIt"), onTutorialDialogDismissed, false, false);
		}
	}
	
	private void onTutorialDialogDismissed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
	}
	
#endregion
	
	public void SetCloseGameState(Game.e_gameState _closeGameState)
	{
		closeGameState = _closeGameState;
	}
	
	private void OnDisappearAnimationCompleted()
	{
		closing = false;
		Game.GetInstance().SetGameState(closeGameState);
	}
	
}
