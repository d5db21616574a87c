/*
 * Runs the game-over continue screen: after the game-over text, it slides in the continue offers
 * one after another, then counts down from nine seconds and ends the run if no offer is taken.
 * _Update receives the frame delta and uses Game's state-age threshold checks to time each step. A
 * second timeline of exit thresholds hides the panels in order and then switches to the next game
 * state. The countdown pauses while the coin store, the confirm dialog or the ad error dialog is
 * open, and the skip and back buttons shorten it. The continue offers spend coins, use a stored
 * revive count or go through a purchase confirmation, each ending in Game.DoContinue.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using SmartLocalization;

public class GameUI_GameOverContinue : MonoBehaviour
{
	public GameObject gameOverContinueUI;
	public GameObject continueSkipButton;
	public Text continueCountdownText;
	public Animator continueTextAnimator;
	public Animator continueAdAnimator;
	public Animator continueCoinsAnimator;
	public Animator continueAdsDisabledAnimator;
	public Text continueCoinsText;
	public Text continueCoinsButtonText;
	public AudioClip countdownSoundOdd;
	public AudioClip countdownSoundEven;
	public AudioClip appearSound;
	public AudioClip disappearSound;
	public Text fuhuoText;
	public Text fuhuoBuyButtonText;

	/// <summary>
	/// Seconds left. It is held at 9 until the countdown starts, then counts down only while no
	/// blocking dialog is open.
	/// </summary>
	private float continueCountdown = 0.0f;
	/// <summary>
	/// Set while the ad-skipped dialog is up; it freezes the countdown until a dismiss callback
	/// clears it.
	/// </summary>
	private bool continueAdErrorDialogVisible = false;
	/// <summary>
	/// When true, _Update returns before showing the skip button or counting down.
	/// </summary>
	private bool isPlayAding = false;

	public void _Start()
	{
		Hide();
	}
	public void Show()
	{
		// The price for the purchase prompt comes from the fuhuo item in the Android IAP data.
		IapAndroidData.IpaAndroidItem ipaPriceData = GameManager.GetInstance().iapAndroidData.getIpaAndroidItem(IapAndroidData.IapAndroidLabel.fuhuo);

		// With no stored revives left, the label offers a purchase at that price; otherwise it
		// shows how many remain and a use button.
		if (CLsaveData.GetInstance().fuhuoRemainCount == 0)
		{
			fuhuoText.text = string.Format(LanguageManager.Instance.GetTextValue("GameOverContinue.fuhuo"), ipaPriceData.price);
			fuhuoBuyButtonText.text = LanguageManager.Instance.GetTextValue("GameOverContinue.buy");
		}
		else {
			fuhuoText.text = string.Format(LanguageManager.Instance.GetTextValue("GameOverContinue.fuhuoRemainCount"), CLsaveData.GetInstance().fuhuoRemainCount);
			fuhuoBuyButtonText.text = LanguageManager.Instance.GetTextValue("GameOverContinue.fuhuo2");
		}
	}

	public void Hide()
	{
		gameOverContinueUI.SetActive(true);
		continueSkipButton.SetActive(false);
		continueCountdownText.text = string.Empty;
		continueTextAnimator.SetBool("onscreen", false);
		continueAdAnimator.SetBool("onscreen", false);
		continueCoinsAnimator.SetBool("onscreen", false);
		continueAdsDisabledAnimator.SetBool("onscreen", false);
	}

	public void _Update(float deltaTime)
	{
		if (Game.GetInstance().currentStateIsExiting == false)
		{
			// The thresholds are seconds of state age and build on each other: game-over text in
			// at 0.1 and out at 1.6, continue text at 1.9, ad offer at 2.0, coin offer at 2.1,
			// countdown from 2.6.
			float t_gameOverText = 0.1f;
			float t_gameOverText_exit = t_gameOverText + 1.5f;
			float t_continueText = t_gameOverText_exit + 0.3f;
			float t_continueAd = t_continueText + 0.1f;
			float t_continueCoins = t_continueAd + 0.1f;
			float t_countdownStart = t_continueCoins + 0.5f;
			if (Game.GetInstance().gameStateAgeCrossedThreshold(t_gameOverText))
			{
				Game.GetInstance().gameUI_gameOverText.Show();
				Game.GetInstance().gameOverHaveSeenGameOverText = true;
			}
			if (Game.GetInstance().gameStateAgeCrossedThreshold(t_gameOverText_exit))
			{
				Game.GetInstance().gameUI_gameOverText.Hide();
			}
			if (Game.GetInstance().gameStateAgeCrossedThreshold(t_continueText))
			{
				Game.GetInstance().uiAudioSource.PlayOneShot(appearSound);
				continueTextAnimator.SetBool("onscreen", true);
			}
			if (Game.GetInstance().gameStateAgeCrossedThreshold(t_continueAd))
			{
				Game.GetInstance().uiAudioSource.PlayOneShot(appearSound);
				continueAdAnimator.SetBool("onscreen", true);
			}
			if (Game.GetInstance().gameStateAgeCrossedThreshold(t_continueCoins))
			{
				Game.GetInstance().uiAudioSource.PlayOneShot(appearSound);

				var formatString = LanguageManager.Instance.GetTextValue("GameOverContinue.ContinueCoinsTextFormat");
				var continueCost = Game.GetInstance().GetContinueCost();
				// The cost is read when the coin panel appears, so its text and button label show
				// the same figure.
				continueCoinsText.text = string.Format(formatString, continueCost);
				continueCoinsButtonText.text = CLutil.FormatCost(continueCost);

				continueCoinsAnimator.SetBool("onscreen", true);
			}

			if (Game.GetInstance().gameStateAge > t_countdownStart)
			{
				if (isPlayAding)
				{
					return;
				}
				continueSkipButton.SetActive(true);
				// Counting stops while the coin store, the ad error dialog or the second confirm
				// is up, so the player loses no time there.
				if (!Game.GetInstance().gameUI_coinStore.IsActive() && !continueAdErrorDialogVisible && !Game.GetInstance().sencondComfirm.IsActive())
				{
					// Compares whole seconds before and after the step to detect a tick: going
					// from 9.0 to 8.98 floors 9 to 8 and plays a sound.
					int lastIntegerSeconds = Mathf.FloorToInt(continueCountdown);
					continueCountdown -= deltaTime;
					int integerSeconds = Mathf.FloorToInt(continueCountdown);
					if (integerSeconds != lastIntegerSeconds)
					{
						// Reaching 0 plays no tick sound. Odd seconds use one clip and even
						// seconds the other, so 8 plays the even clip and 7 the odd one.
						if (integerSeconds >= 1)
						{
							Game.GetInstance().uiAudioSource.PlayOneShot(((integerSeconds & 1) == 1) ? countdownSoundOdd : countdownSoundEven);
						}
					}
				}
				if (continueCountdown >= 1.0f)
				{
					continueCountdownText.text =  (string.Empty + Mathf.FloorToInt(continueCountdown));

					// The scale follows the fraction of the current second: at 8.99 it is near 1.0
					// and shrinks toward 0.5 as the count nears 8, giving one pulse per second.
					float remainder = continueCountdown - Mathf.Floor(continueCountdown);
					float s = CLutil.MapRange_clamp(remainder, 0.0f, 1.0f, 0.5f, 1.0f);
					continueCountdownText.rectTransform.localScale = Vector3.one * s;
				}
				else
				{
					// Below one second, the continue is recorded as a quit, an ad skip is recorded
					// and the missions game-over state is queued.
					GameManager.GetInstance().GetComponent<CLanalytics>().RecordContinueOutcome(Game.GetInstance().GetContinueNum(), CLanalytics.ContinueOutcome.Quit);
					CLsaveData.GetInstance().RecordAdSkipped();
					Game.GetInstance().SetNextGameState(Game.e_gameState.GameOver_Missions);
				}
			}
			else
			{
				// Held at nine on every frame before the countdown starts, so each continue screen
				// starts a fresh nine seconds.
				continueCountdown = 9.0f;
			}
		}
		else
		{
			// Exit timeline in exit age: game-over text at 0.1, continue text at 0.2, ad panels at
			// 0.3, coin panel at 0.4, state switch at 0.5.
			float t_continueText_exit = 0.1f;
			float t_continueAd_exit = t_continueText_exit + 0.1f;
			float t_continue_bg_exit = t_continueAd_exit + 0.1f;
			float t_continueCoins_exit = t_continue_bg_exit + 0.1f;
			float t_nextState = t_continueCoins_exit + 0.1f;
			continueSkipButton.SetActive(false);
			continueCountdownText.text = string.Empty;
			if (Game.GetInstance().exitAgeCrossedThreshold(t_continueText_exit))
			{
				Game.GetInstance().gameUI_gameOverText.Hide();
			}
			if (Game.GetInstance().exitAgeCrossedThreshold(t_continueAd_exit))
			{
				// The disappear sound plays only for panels that are actually on screen, so hidden
				// panels stay silent.
				if (continueTextAnimator.GetBool("onscreen") == true)
				{
					Game.GetInstance().uiAudioSource.PlayOneShot(disappearSound);
					continueTextAnimator.SetBool("onscreen", false);
				}
			}
			if (Game.GetInstance().exitAgeCrossedThreshold(t_continue_bg_exit))
			{
				if (continueAdAnimator.GetBool("onscreen") == true)
				{
					Game.GetInstance().uiAudioSource.PlayOneShot(disappearSound);
					continueAdAnimator.SetBool("onscreen", false);
				}
				if (continueAdsDisabledAnimator.GetBool("onscreen") == true)
				{
					Game.GetInstance().uiAudioSource.PlayOneShot(disappearSound);
					continueAdsDisabledAnimator.SetBool("onscreen", false);
				}
			}
			if (Game.GetInstance().exitAgeCrossedThreshold(t_continueCoins_exit))
			{
				if (continueCoinsAnimator.GetBool("onscreen") == true)
				{
					Game.GetInstance().uiAudioSource.PlayOneShot(disappearSound);
					continueCoinsAnimator.SetBool("onscreen", false);
				}
			}
			if (Game.GetInstance().exitAgeCrossedThreshold(t_nextState))
			{
				Game.GetInstance().SwitchToNextState();
				print("Game.GetInstance().nextGameState == " + Game.GetInstance().nextGameState);
				// Reaching the missions game-over state from here also runs the game-over
				// handling.
				if (Game.GetInstance().nextGameState == Game.e_gameState.GameOver_Missions)
				{
					Game.GetInstance().HandleGameOver();
				}
			}
		}
	}

	public void HandleBackButton()
	{
		// The back key acts as the skip button only while that button is interactable and the
		// state is not exiting.
		if (continueSkipButton.GetComponent<Button>().interactable && continueCountdown < (9.0f + 1.5f) && !Game.GetInstance().currentStateIsExiting)
		{
			OnContinueSkipButtonPressed();
		}
	}

	public void OnContinueCoinsButtonPressed()
	{
		// Presses in the first second of the state are ignored.
		if (Game.GetInstance().gameStateAge < 1.0f)
		{
			return;
		}

		Game.GetInstance().PlayDefaultButtonSound();
		int continueCost = Game.GetInstance().GetContinueCost();
		if (CLsaveData.GetInstance().money >= continueCost)
		{
			int continueNum = Game.GetInstance().GetContinueNum();
			GameManager.GetInstance().GetComponent<CLanalytics>().RecordContinueOutcome(continueNum, CLanalytics.ContinueOutcome.Coins);
			// The spend record passes the lifetime total removed including this cost, because
			// RemoveMoney runs after it.
			GameManager.GetInstance().GetComponent<CLanalytics>().RecordSpend(continueCost, "Continue", "Continue " + continueNum, (CLsaveData.GetInstance().totalMoneyRemoved + continueCost));

			// Money is removed and saved before play continues.
			CLsaveData.GetInstance().RemoveMoney(continueCost);
			CLsaveData.GetInstance().Save();
			Game.GetInstance().DoContinue();
		}
		else
		{
			// Without enough coins, the countdown restarts at nine and the store opens.
			continueCountdown = 9.0f;
			Game.GetInstance().gameUI_store.Show(1);
		}
	}

	public void OnContinueAdsDisabledButtonPressed()
	{
		if (Game.GetInstance().gameStateAge < 1.0f)
		{
			return;
		}

		Game.GetInstance().PlayDefaultButtonSound();
		GameManager.GetInstance().GetComponent<CLanalytics>().RecordContinueOutcome(Game.GetInstance().GetContinueNum(), CLanalytics.ContinueOutcome.Free_AdsDisabled);
		Game.GetInstance().DoContinue();
	}

	public void OnContinueAdButtonPressed()
	{
		if (Game.GetInstance().gameStateAge < 1.0f)
		{
			return;
		}

		// A stored revive is used first and saved. Otherwise the player is asked to confirm buying
		// the fuhuo item, and play continues only if the callback reports true.
		if (CLsaveData.GetInstance().fuhuoRemainCount > 0)
		{
			CLsaveData.GetInstance().fuhuoRemainCount--;
			CLsaveData.GetInstance().Save();
			Game.GetInstance().DoContinue();
		}
		else
		{
			Game.GetInstance().sencondComfirm.ShowSencondComfirm(IapAndroidData.IapAndroidLabel.fuhuo, (bool ret) =>
			{
				if (ret)
				{
					Game.GetInstance().DoContinue();
				}
			});
		}
	}

	void OnContinueAdNoAdsDialogDismissed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
		GameManager.GetInstance().GetComponent<CLanalytics>().RecordContinueOutcome(Game.GetInstance().GetContinueNum(), CLanalytics.ContinueOutcome.WatchAd_NoAds);
		continueAdErrorDialogVisible = false;
		// The countdown restarts at nine after this dialog.
		continueCountdown = 9.0f;
	}

	void OnContinueAdErrorDialogDismissed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
		continueAdErrorDialogVisible = false;
		// Dismissing the error ends the run in the GameOver_End state instead of the missions
		// state.
		Game.GetInstance().SetNextGameState(Game.e_gameState.GameOver_End);
	}

	void OnContinueAdShown()
	{
		Debug.Log("The ad was successfully shown.");
		GameManager.GetInstance().GetComponent<CLanalytics>().RecordContinueOutcome(Game.GetInstance().GetContinueNum(), CLanalytics.ContinueOutcome.WatchAd);
		Game.GetInstance().DoContinue();
	}

	void OnContinueAdSkipped()
	{
		Debug.Log("The ad was skipped before reaching the end.");
		GameManager.GetInstance().GetComponent<CLanalytics>().RecordContinueOutcome(Game.GetInstance().GetContinueNum(), CLanalytics.ContinueOutcome.WatchAd_Skip);
		Game.GetInstance().gameUI_dialogManager.ShowStandardDialog(LanguageManager.Instance.GetTextValue("Dialog.VideoDidNotComplete"), LanguageManager.Instance.GetTextValue("Dialog.OK"), OnContinueAdErrorDialogDismissed, false);
		// Set after the dialog opens; it freezes the countdown until the dialog is dismissed.
		continueAdErrorDialogVisible = true;
	}

	void OnContinueAdFailed()
	{
		Debug.LogError("The ad failed to be shown.");
	}

	public void OnContinueSkipButtonPressed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
		// Each press cuts about two seconds and rounds up to a whole second, never going below 1.
		// For example, 7.4 becomes ceil(5.4) = 6, and 2.5 becomes 1. From 1, the next counting
		// frame drops below one and ends the screen.
		if (continueCountdown > 1.0f && continueCountdown < (9.0f + 1.5f))
		{
			continueCountdown = Mathf.Max(Mathf.Ceil(continueCountdown - 2.0f), 1.0f);
		}
	}
}
