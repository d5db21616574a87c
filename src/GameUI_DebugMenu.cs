/*
 * Debug screen whose buttons change save data, input, render quality and unlock progress directly
 * through the singletons, mostly saving straight afterward. Show refreshes the button labels and
 * the stats text before activating the root, and handlers that change displayed values call the
 * same refresh methods. Update keeps the text's parent mask as tall as the text's preferred
 * height. Closing returns the game to the Loading state.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class GameUI_DebugMenu : MonoBehaviour {

	public GameObject debugMenuUI;
	public Text leadTypeButtonText;
	public Text touchDebugButtonText;
	public Text qualityButtonText;
	public Button nearlyUnlockNextButton;
	public Button unlockNextButton;
	public Text unlockNextButtonText;
	public Image unlockNextButtonImage;
	public Text infoText;
	public GameObject fpsUI;

	public void _Start() {
		Hide();
	}

	public void Show() {
		setDebugMenuButtonText();
		setInfoText();
		debugMenuUI.SetActive(true);
	}

	public void Hide() {
		debugMenuUI.SetActive(false);
	}

	public void Update() {
		// Both heights are rounded up so that sub-pixel differences cause no resize; for example,
		// a preferred 301.2 and a current 302 both give 302.
		int preferredHeight = Mathf.CeilToInt(LayoutUtility.GetPreferredHeight(infoText.rectTransform));
		RectTransform mask = infoText.rectTransform.parent.GetComponent<RectTransform>();
		Vector2 size = mask.sizeDelta;
		int currentHeight = Mathf.CeilToInt(size.y);
		if (currentHeight != preferredHeight) {
			size.y = preferredHeight;
			mask.sizeDelta = size;
		}
	}

	private void setDebugMenuButtonText() {
		leadTypeButtonText.text = "Lead type: " + (Game.GetInstance().trackList.useHandcar ? "Handcar" : "Train");
		touchDebugButtonText.text = "Touch Debug: " + (GameManager.GetInstance().GetComponent<CLgameInput>().enableTouchDebug ? "On" : "Off");
		
		qualityButtonText.text = "Unity Render Quality: " + QualitySettings.names[QualitySettings.GetQualityLevel()];

		// Select next LTO to unlock.
		int ltoID = CLsaveData.GetInstance().currentLongTermUnlockID;
		// An ID above zero means an unlock remains; zero or less disables both unlock buttons and
		// hides the image.
		if (ltoID > 0) {
			Debug.Log("Current LTO = " + ltoID);
			CLlongTermObjectives.LongTermObjective lto = GameManager.GetInstance().longTermObjectives.GetObjectiveFromUnlockID(ltoID);
			nearlyUnlockNextButton.interactable = true;
			unlockNextButton.interactable = true;
			unlockNextButtonText.text = "Unlock Now: " + LanguageManager.Instance.GetTextValue(lto.rewardNameKey);
			unlockNextButtonImage.enabled = true;
			unlockNextButtonImage.sprite = lto.sprite;
		} else {
			nearlyUnlockNextButton.interactable = false;
			unlockNextButton.interactable = false;
			unlockNextButtonText.text = "All Unlocks Unlocked";
			unlockNextButtonImage.enabled = false;
		}
	}

	private void setInfoText() {
		// Rebuilds the stats text from device info and save data; the real-time values are
		// differences between CLutil timestamps.
		int currentRealTime = CLutil.GetCurrentTimestamp();
		CLsaveData saveData = CLsaveData.GetInstance();

		string s = string.Empty;
		
		// Device details
		s += "Device model: " + SystemInfo.deviceModel + " Mem: " + SystemInfo.systemMemorySize + "Mb Gfx: " + SystemInfo.graphicsMemorySize + "Mb\n";
		s += "Proc type: " + SystemInfo.processorType + " Count: " + SystemInfo.processorCount + "\n";
		s += "\n";

		// Basic Stats
		s += "Total Games Played: " + saveData.totalGamesPlayed + ", total tutorial completions: " + saveData.totalTutorialCompletions + ", current tutorial fails: " + saveData.currentTutorialFails + ", tutorial skipped: " + saveData.tutorialSkipped + "\n";
		s += "Total Distance Travelled: " + saveData.totalDistanceTravelledForward + " forward, " + saveData.totalDistanceTravelledReverse + " reverse\n";
		s += "Total Passengers: " + saveData.totalPassengersDroppedOff + " dropped off, " + saveData.totalPassengersDisappointed + " disappointed\n";
		s += "Total Money: " + saveData.totalMoneyAddedFree + " collected, " + saveData.totalMoneyAddedFP + " fullprice, " + saveData.totalMoneyAddedSale + " sale, " + saveData.totalMoneyRemoved + " removed\n";
		s += "Total Spins: " + saveData.spinsUsed + " used, " + saveData.spinsRemaining + " remaining\n"; 
		s += "Total Gifts: " + saveData.numFreeGiftsCollected + "\n";

		// Time since install
		s += "Real Time Since Install: " + (currentRealTime - saveData.installTime) + "\n";
		s += "Game Time Since Install: " + saveData.totalGameTime + "\n";
		s += "Scheduled sales: " + saveData.GetNumSales();
		// The next sale start is appended only when sales are scheduled.
		if (saveData.GetNumSales() > 0) {
			s += ", next in " + saveData.GetNextSaleStartTime();
		}
		s += "\n";

		// Purchasing
		s += "FP Purchases: " + saveData.numPurchases_FP;
		if (saveData.numPurchases_FP > 0) {
			s += " last: " + (currentRealTime - saveData.lastPurchaseTime_FP) + " ago (real time)";
		}
		s += "\n";
		s += "Sale Purchases: " + saveData.numPurchases_sale;
		if (saveData.numPurchases_sale > 0) {
			s += " last: " + (currentRealTime - saveData.lastPurchaseTime_sale) + " ago (real time)";
		}
		s += "\n";

		// The last-purchase line appears only after at least one purchase of either kind.
		if ((saveData.numPurchases_FP + saveData.numPurchases_sale) > 0) {
			s += "Last Purchase was: " + (saveData.lastPurchaseWasSale ? "SALE" : "FP") + ", " + (saveData.totalGameTime - saveData.lastPurchaseGameTime) + " ago (game time)\n";
		}

		// Flash Sale
		s += "Flash sales seen: " + saveData.numFlashSalesSeen + "\n";
		s += "Sales seen: " + saveData.numSalesSeen + "\n";

		infoText.text = s;
	}

	public void HandleBackButton() {
		// Ignores back presses during the state's first half second.
		if (Game.GetInstance().gameStateAge > 0.5f)
			OnDebugMenuCloseButtonPressed();
	}

	public void OnDebugMenuCloseButtonPressed() {
		// Closing from DebugMenu goes to Loading; any other state only logs an error.
		if (Game.GetInstance().gameState == Game.e_gameState.DebugMenu) {
			Game.GetInstance().PlayDefaultButtonSound();
			Game.GetInstance().SetGameState(Game.e_gameState.Loading);
		}
		else {
			// Shouldn't get here.
			Debug.LogError("This shouldn't happen");
		}
	}

	public void OnToggleFpsButtonPressed() {
		Game.GetInstance().PlayDefaultButtonSound();
		if (fpsUI != null) {
			fpsUI.SetActive(!fpsUI.activeSelf);
		}
	}

	public void OnSkipTutorialButtonPressed() {
		Game.GetInstance().PlayDefaultButtonSound();
		CLsaveData saveData = CLsaveData.GetInstance();
		
		saveData.RecordTutorialCompletion();

		// Record other end results as necessary to get past first three games.
		for (int i = 3; saveData.totalGamesPlayed < 3 && i > 0; --i) {
			// Adds zero results while totalGamesPlayed is under 3, with at most three calls; for
			// example, after one game it makes up to two calls.
			saveData.RecordEndResult(0, 0, 0, 0);
		}
	}

	public void OnLeadTypeButtonPressed() {
		Game.GetInstance().PlayDefaultButtonSound();
		Game.GetInstance().trackList.ToggleHandcar();
		setDebugMenuButtonText();
	}

	public void OnTouchDebugButtonPressed() {
		Game.GetInstance().PlayDefaultButtonSound();
		GameManager.GetInstance().GetComponent<CLgameInput>().enableTouchDebug = !GameManager.GetInstance().GetComponent<CLgameInput>().enableTouchDebug;
		setDebugMenuButtonText();
	}

	public void OnQualityButtonPressed() {
		Game.GetInstance().PlayDefaultButtonSound();
		// Steps to the next quality level and wraps to 0 after the last; the true argument also
		// applies expensive changes.
		QualitySettings.SetQualityLevel((QualitySettings.GetQualityLevel() + 1) % QualitySettings.names.Length, true);
		setDebugMenuButtonText();
	}

	public void OnUnlockAllPassengersButtonPressed() {
		Game.GetInstance().PlayDefaultButtonSound();
		CLsaveData saveData = CLsaveData.GetInstance();
		int numTypes = GameManager.GetInstance().characterTypes.characterTypes.Length;
		for (int i = 0; i < numTypes; ++i) {
			// current ID = i, so just use this to increment for now.
			saveData.IncrementPassengerTimesPickedUp(i);
			// The loop index is used as the passenger ID, and each type gets one pickup and one
			// drop-off.
			saveData.IncrementPassengerTimesDroppedOff(i);
		}
		saveData.Save();
		setInfoText();
	}

	public void OnResetCoinsButtonPressed() {
		Game.GetInstance().PlayDefaultButtonSound();
		// Removes exactly the current balance.
		CLsaveData.GetInstance().RemoveMoney(CLsaveData.GetInstance().money);
		CLsaveData.GetInstance().Save();
		setInfoText();
	}

	public void OnAddCoinsButtonPressed(int amount) {
		Game.GetInstance().PlayDefaultButtonSound();
		Game.GetInstance().uiAudioSource.PlayOneShot(Game.GetInstance().gameUI_freeGift.freeGiftMoneySound);
		CLsaveData.GetInstance().AddMoney(amount, true, false);
		CLsaveData.GetInstance().Save();
		setInfoText();
	}

	public void OnClearSalesButtonPressed() {
		Game.GetInstance().PlayDefaultButtonSound();
		CLsaveData.GetInstance().ClearAllSales();
		CLsaveData.GetInstance().Save();
	}

	public void OnStartSaleButtonPressed() {
		Game.GetInstance().PlayDefaultButtonSound();
		int currentTime = CLutil.GetCurrentTimestamp();
		CLsaveData.GetInstance().ClearAllSales();
		// Replaces all sales with one flash sale that starts now and ends 120 timestamp units
		// later; the coin store's countdown then picks it up.
		CLsaveData.GetInstance().AddSale(currentTime, currentTime + 120, /* flashSale */ true);
		CLsaveData.GetInstance().Save();
	}

	public void OnShowAdButtonPressed() {
		// Runs only when no ad is already in progress.
		if (!GameManager.GetInstance().GetComponent<CLadManager>().IsAdInProgress()) {
			Game.GetInstance().PlayDefaultButtonSound();
			GameManager.GetInstance().GetComponent<CLadManager>().ShowAd(CLadManager.e_adLocation.EndGame, null, null, null);
		}
	}

	/// <summary>
	/// Unlocks an item shortly before the next unlocks.
	/// </summary>
	public void OnNearlyUnlockNextButtonPressed() {
		Game.GetInstance().PlayDefaultButtonSound();
		CLsaveData saveData = CLsaveData.GetInstance();

		CLlongTermObjectives.LongTermObjective lto = GameManager.GetInstance().longTermObjectives.GetObjectiveFromUnlockID(saveData.currentLongTermUnlockID);
		if (lto != null) {
			// numWaitedFor is the number of passengers still needed; for example, 20 required with
			// 12 progress leaves 8, so 3 are processed and 5 remain. With 5 or fewer left, the
			// count passed is zero or negative.
			int numWaitedFor = lto.passengersRequired - saveData.currentLongTermUnlockProgress;
			if (numWaitedFor > 0) {

				int idUnlocked;
				if (saveData.ProcessUnlocks(numWaitedFor - 5, out idUnlocked)) {
					// handleUnlocked runs only when ProcessUnlocks reports an unlock.
					GameManager.GetInstance().handleUnlocked(idUnlocked);
				}
				saveData.Save();
				setDebugMenuButtonText();
				setInfoText();
			}
		}
	}

	/// <summary>
	/// Unlocks an item for the purposes of seeing the effect the the unlock has on the visual scene. 
	/// This ignores the actual number of passengers required and just passes the item as normal.
	/// </summary>
	public void OnUnlockNextButtonPressed() {
		Game.GetInstance().PlayDefaultButtonSound();
		CLsaveData saveData = CLsaveData.GetInstance();

		CLlongTermObjectives.LongTermObjective lto = GameManager.GetInstance().longTermObjectives.GetObjectiveFromUnlockID(saveData.currentLongTermUnlockID);
		if (lto != null) {
			int numWaitedFor = lto.passengersRequired - saveData.currentLongTermUnlockProgress;
			if (numWaitedFor > 0) {

				int idUnlocked;
				// Passes the full remaining count so that the current unlock completes.
				if (saveData.ProcessUnlocks(numWaitedFor, out idUnlocked)) {
					GameManager.GetInstance().handleUnlocked(idUnlocked);
				}
				saveData.Save();
				setDebugMenuButtonText();
				setInfoText();
			}
		}
	}

	public void OnSetFuelLevelButtonPressed(int val) {
		Game.GetInstance().PlayDefaultButtonSound();
		// Forces the fuel level to the button's value and saves.
		CLsaveData.GetInstance().Debug_ForceSetFuelLevel(val);
		CLsaveData.GetInstance().Save();
	}

	public void OnSetRepairLevelButtonPressed(int val) {
		Game.GetInstance().PlayDefaultButtonSound();
		// Forces the repair level to the button's value and saves.
		CLsaveData.GetInstance().Debug_ForceSetRepairLevel(val);
		CLsaveData.GetInstance().Save();
	}

	public void OnResetButtonPressed() {
		Game.GetInstance().PlayDefaultButtonSound();
		// The reset data is saved at once, and the stats text is rebuilt from it.
		CLsaveData.GetInstance().Reset();
		CLsaveData.GetInstance().Save();
		setInfoText();
	}
}
