/*
 * Drives the in-game HUD: it shows and hides panels for distance, best distance, passengers,
 * money, the go/reverse gauge, steering controls and pause buttons, and fills their texts from the
 * Game and CLsaveData singletons. _Start sets the panels to their starting state, and the Game
 * object then calls the Show, Hide and Set*Text methods as play proceeds. The money label is
 * cached through displayedMoney so it is rewritten only when the balance changes. A
 * mission-progress label is shown on a timer, and a newer call cancels that timer. Button handlers
 * forward presses to Game, and losing application focus during play triggers the pause handler.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class GameUI_Game : MonoBehaviour
{
	public Animator animator;
	public GameObject gameUI;
	public GameObject distanceUI;
	public Text distanceText;
	public GameObject bestDistanceUI;
	public Text bestDistanceText;
	public GameObject passengersUI;
	public Text passengersText;
	public GameObject reverseUI;
	public RectTransform reverseMarkerTransform;
	public GameObject goButtonUI;
	public GameObject pauseButton;
	public GameObject unpauseButton;
	public GameObject quitButton;
	public GameObject moneyUI;
	public Text moneyText;
	public GameObject addMoneyUI;
	public GameObject turnControlsUI;
	public GameObject arrowControlsUI;
	public UnityEngine.UI.Toggle recordToggle;
	[SerializeField] private Text _missionProgressTex;
	/// <summary>
	/// -1 means nothing has been shown yet; SetMoneyText rewrites the label only when the saved
	/// balance differs from this cached value.
	/// </summary>
	private int displayedMoney = -1;
	private int curMissionLv;
	private string proFormat = string.Empty;
	private float showTime;
	/// <summary>
	/// Holds the running auto-hide timer for the mission label so that a later ShowMissionProgress
	/// can stop it before it hides the new text.
	/// </summary>
	private IEnumerator waitCor;

	public void _Start()
	{
		HideDistance();
		HideBestDistance();
		HidePassengers();

		HideGo();
		HideControls();
		HidePause();
		ShowGameUI();

		// Passing false keeps the add-money button hidden whatever the start-screen setting is.
		ShowMoney(false);

		_missionProgressTex.gameObject.SetActive(false);
		recordToggle.isOn = false;
	}
	public void ShowMissionProgress(MissionsData.Mission mis, float pro, bool isAutoClose = true)
	{
		// Cancelling the old timer first stops an earlier call from hiding this newer message too
		// soon.
		if (waitCor != null)
		{
			StopCoroutine(waitCor);
		}
		_missionProgressTex.color = Color.yellow;
		showTime = 2;
		curMissionLv = CLsaveData_tw.Instance.curMissionLv;
		// The appended suffix reads format index 2 (progress) and index 3 (target); indices 0 and
		// 1 (target and condition description) serve any placeholders inside nameKey. With
		// progress 3 and target 5 the suffix reads (3/5).
		proFormat = mis.nameKey + "({2}/{3})";
		// The target for the current mission level comes from targeList. Reaching or passing it
		// switches to the completed label in green, adds one second (3 s in total) and forces
		// auto-close even if the caller asked to keep the label open.
		if (mis.targeList[curMissionLv] <= pro)
		{
			proFormat = mis.nameKey + "[ 完成√ ]";
			_missionProgressTex.color = Color.green;
			showTime += 1;
			isAutoClose = true;
		}
		_missionProgressTex.text = string.Format(proFormat, mis.targeList[curMissionLv], mis.GetConditionDescribe(), pro, mis.targeList[curMissionLv]);
		_missionProgressTex.gameObject.SetActive(true);
		if (isAutoClose)
		{
			waitCor = pTween.Wait(showTime, (float t) =>
			{
				_missionProgressTex.gameObject.SetActive(false);
			});
			StartCoroutine(waitCor);
		}
	}
	public void ShowGameUI()
	{
		gameUI.SetActive(true);
	}

	public void HideGameUI()
	{
		gameUI.SetActive(false);
	}

	public void ShowMoney(bool enableAddButton)
	{
		moneyUI.SetActive(true);
		// The add-money button appears only when the argument is true and the save data's
		// start-screen check also passes.
		addMoneyUI.SetActive(enableAddButton && CLsaveData.GetInstance().ShouldShowStartScreenButtons());
	}

	public void HideMoney()
	{
		moneyUI.SetActive(false);
		addMoneyUI.SetActive(false);
	}

	public void ResetMoneyText()
	{
		// Forces the next SetMoneyText to rewrite the label, since a non-negative balance never
		// equals -1.
		displayedMoney = -1;
	}

	public void SetMoneyText()
	{
		int money = CLsaveData.GetInstance().money;
		if (money != displayedMoney)
		{
			displayedMoney = money;
			moneyText.text = CLutil.FormatInteger(displayedMoney);
		}
	}

	public void ShowDistance()
	{
		distanceUI.SetActive(true);
	}

	public void HideDistance()
	{
		distanceUI.SetActive(false);
	}

	public void SetDistanceText()
	{
		distanceText.text = CLutil.FormatInteger(Game.GetInstance().distanceTravelledThisGame);
	}

	public void ShowBestDistance()
	{
		var formatString = LanguageManager.Instance.GetTextValue("Game.BestDistanceTextFormat");
		bestDistanceText.text = string.Format(formatString, CLutil.FormatInteger(CLsaveData.GetInstance().bestScore));

		bestDistanceUI.SetActive(true);
	}

	public void HideBestDistance()
	{
		bestDistanceUI.SetActive(false);
	}

	public void ShowPassengers()
	{
		passengersUI.SetActive(true);
	}

	public void HidePassengers()
	{
		passengersUI.SetActive(false);
		_missionProgressTex.gameObject.SetActive(false);
	}

	public void SetPassengersText()
	{
		// Shows current over maximum passengers, for example 12/40.
		passengersText.text = CLutil.FormatInteger(Game.GetInstance().train.GetNumPassengers()) + "/" + CLutil.FormatInteger(Game.GetInstance().train.GetMaxPassengers());
	}

	public void OnAddMoneyButtonPressed()
	{
		// Ignored while the coin store animator reports that it is on screen, so the store is not
		// opened over it.
		if (Game.GetInstance().gameUI_coinStore.coinStoreAnimator.GetBool("onscreen") == false)
		{
			Game.GetInstance().PlayDefaultButtonSound();
			Game.GetInstance().gameUI_store.Show(1);
		}
	}

	public void ShowGo()
	{
		// Places the marker at p = 0 before the gauge is shown.
		SetReversePercentage(0.0f);
		reverseUI.SetActive(true);
		goButtonUI.SetActive(true);
	}

	public void SetReversePercentage(float p)
	{
		var bgSize = reverseMarkerTransform.parent.GetComponent<RectTransform>().sizeDelta;
		var markerPos = reverseMarkerTransform.localPosition;
		// Maps p from 0..1 onto +half to -half of the parent's width, so 0 sits at the right end
		// and 1 at the left; for a 200-wide parent the ends are x = 100 and x = -100.
		markerPos.x = CLutil.MapRange_clamp(p, 0.0f, 1.0f, bgSize.x / 2.0f, -bgSize.x / 2.0f);
		reverseMarkerTransform.localPosition = markerPos;
	}

	public void HideGo()
	{
		reverseUI.SetActive(false);
		goButtonUI.SetActive(false);
	}

	public void OnGoButtonPressed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
		Game.GetInstance().HandleGoButton();
	}

	public void ShowControls()
	{
		turnControlsUI.SetActive(true);
		arrowControlsUI.SetActive(true);
		// Swipe, and any control method not listed, leaves both button sets hidden.
		switch (CLsaveData.GetInstance().controlMethod)
		{
			case CLsaveData.e_controlMethod.TurnButtons:
				turnControlsUI.SetActive(true);
				arrowControlsUI.SetActive(false);
				break;
			case CLsaveData.e_controlMethod.ArrowButtons:
				turnControlsUI.SetActive(false);
				arrowControlsUI.SetActive(true);
				break;
			case CLsaveData.e_controlMethod.Swipe:
			default:
				turnControlsUI.SetActive(false);
				arrowControlsUI.SetActive(false);
				break;
		}
	}

	public void HideControls()
	{
		turnControlsUI.SetActive(false);
		arrowControlsUI.SetActive(false);
	}

	public void ShowPause()
	{
		// Showing pause means the unpaused layout: pause button on, unpause and quit off.
		SetPauseState(false);
	}

	public void HidePause()
	{
		pauseButton.SetActive(false);
		unpauseButton.SetActive(false);
		// quitButton is optional and is null-checked here and in SetPauseState.
		if (quitButton != null) quitButton.SetActive(false);
	}

	public void SetPauseState(bool paused)
	{
		pauseButton.SetActive(!paused);
		unpauseButton.SetActive(paused);
		if (quitButton != null) quitButton.SetActive(paused);
	}

	public void OnPauseButtonPressed()
	{
		Game.GetInstance().HandlePauseButton();
	}

	public void OnPauseQuitButtonPressed()
	{
		Game.GetInstance().gameUI_pause.Hide();
		// Quitting from pause hides the pause overlay and goes straight to the missions game-over
		// state.
		Game.GetInstance().SetGameState(Game.e_gameState.GameOver_Missions);

		Game.GetInstance().PlayDefaultButtonSound();
	}

	public void OnApplicationFocus(bool focus)
	{
		// Unity sends this message when the app gains or loses focus; only the loss case is
		// handled.
		if (!focus)
		{
			if ((Game.GetInstance().gameState == Game.e_gameState.Playing) || (Game.GetInstance().gameState == Game.e_gameState.AboutToContinue))
			{
				// Skips the call when the time scale is zero, so the pause handler runs only while
				// game time is flowing.
				if (Time.timeScale > 0.0f)
				{
					OnPauseButtonPressed();
				}
			}
		}
	}
}
