/*
 * Runs the coin purchase screen as a small state machine driven from Update, which polls network
 * reachability, the purchase manager and the sale timer each frame. Entering Active rebuilds the
 * price buttons from either the sale or the full-price IAP list, sizes the panel and shows the
 * active view; each other state shows its own status view and hides the rest. OnButtonPress and
 * OnRestorePurchasesButtonPressed switch to Purchasing or Restoring before starting the request,
 * and Update returns to Active or offline once the manager reports it finished. _Start must run
 * before Update, since it sets the first state and the visible view.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using SmartLocalization;

public class GameUI_CoinStore : MonoBehaviour {

	public GameObject coinStoreUI;
	public Animator coinStoreAnimator;
	public RectTransform coinStorePanel;

	[System.Serializable]
	public class CoinStoreButton {
		public Button button;
		public Text descriptionText;
		public Text extraText;
		public Text priceText;

		public Text saleOldPriceText;
		public Text saleNewPriceText;

		public bool onSale { get; private set; }

		public CLpurchaseManager.CLproduct product;

		public void Initialise(CLpurchaseManager.IAPinfo iapInfo, int baseAmount, decimal baseCost, bool useSaleIfAvailable) {
			// A sale is shown only when a sale product exists, both sale texts are assigned and
			// the caller allows sales; otherwise the regular product is the one bought.
			onSale = iapInfo.product_sale != null && saleOldPriceText != null && saleNewPriceText != null && useSaleIfAvailable;
			product = onSale ? iapInfo.product_sale : iapInfo.product;

			// The bonus is measured against the per-coin price of the base item. Example: base 100
			// coins at 0.99 gives 0.0099 per coin; a 4.99 product is worth floor(4.99 / 0.0099) =
			// 504 coins at that rate, so 550 coins gives (550 - 504) * 100 / 504, rounded to 9
			// percent. The base item itself scores 0.
			float costPerCoin = (float)baseCost / baseAmount;
			int baseCoinCost = Mathf.FloorToInt((float)product.GetLocalizedPrice() / costPerCoin);

			int itemAmount = iapInfo.itemParam;
			int amountDiff = itemAmount - baseCoinCost;
			int percentBonus = Mathf.RoundToInt((amountDiff * 100f) / baseCoinCost);

			string textFormat = LanguageManager.Instance.GetTextValue("CoinStore.ButtonTitleTextFormat");
			descriptionText.text = string.Format(textFormat, CLutil.FormatInteger(itemAmount));

			// The extra text is written only for a positive bonus.
			if (percentBonus > 0) {
				textFormat = LanguageManager.Instance.GetTextValue("CoinStore.ButtonExtraTextFormat");
				extraText.text = string.Format(textFormat, CLutil.FormatInteger(percentBonus));
			}

			if (onSale) {
				// The old price comes from the regular product and the new price from the sale
				// product, while the plain price text is hidden.
				saleOldPriceText.text = string.Format(LanguageManager.Instance.GetTextValue("CoinStore.PreviousPriceFormat"), iapInfo.product.GetLocalizedPriceString());
				saleOldPriceText.enabled = true;
				
				saleNewPriceText.text = product.GetLocalizedPriceString();
				saleNewPriceText.enabled = true;
				priceText.enabled = false;
			}
			else {
				// The null checks are needed because the sale texts are optional.
				if (saleOldPriceText != null)
					saleOldPriceText.enabled = false;
				if (saleNewPriceText != null)
					saleNewPriceText.enabled = false;

				priceText.text = product.GetLocalizedPriceString();
				priceText.enabled = true;
			}
		}
	}
	public CoinStoreButton[] coinStoreButtons;

	public Text saleCountdownText;

	public GameObject refreshingUI;
	public GameObject offlineUI;
	public GameObject activeUI;
	public GameObject purchasingUI;
	public GameObject restoringUI;

	public AudioClip buyCoinsSound;

	public enum State { NotInitialised, Offline_NotInitialised, Offline_Initialised, Active, Purchasing, Restoring };
	private State state;
	/// <summary>
	/// Zeroed only in _Start; setState leaves it unchanged, so the delay checks in Update compare
	/// against the time since _Start.
	/// </summary>
	private float stateAge;

	/// <summary>
	/// Set during the Active rebuild and adds 80 to the panel height when any button shows a sale.
	/// </summary>
	private bool anyItemsOnSale;

	public void _Start() {
		state = State.NotInitialised;
		stateAge = 0f;
		refreshingUI.SetActive(true);
		offlineUI.SetActive(false);
		activeUI.SetActive(false);
		purchasingUI.SetActive(false);
		restoringUI.SetActive(false);
		saleCountdownText.text = string.Empty;
		saleCountdownText.enabled = false;
		Hide();
	}

	public void Show(int cost) {
		// Sets the animator flag that IsOnscreen reads and the close button clears.
		coinStoreUI.SetActive(true);
		coinStoreAnimator.SetBool("onscreen", true);
	}

	public void Hide() {
		coinStoreUI.SetActive(false);
	}

	/// <summary>
	/// Deactivates the root; the close path only clears the animator flag, so the root stays active
	/// until this or Hide runs.
	/// </summary>
	private void onDisappearAnimationCompleted() {
		Hide();
	}

	void Update() {
		if (!enabled)
			return;

		stateAge += GameManager.GetInstance().GetUIDeltaTime();

		bool isInternetReachable = (Application.internetReachability != NetworkReachability.NotReachable);
		bool isPurchaseInProgress = Game.GetInstance().purchaseManager.IsPurchaseInProgress();
		bool isRestorePurchasesInProgress = Game.GetInstance().purchaseManager.IsRestoreInProgress();
		CLsaveData.SaleDetails activeSale;
		int saleTimeRemaining = CLsaveData.GetInstance().GetSaleTimeRemaining(out activeSale);
		// The countdown turning on or off marks a sale starting or ending; dropping to
		// NotInitialised makes the store rebuild its buttons from the matching IAP list once the
		// purchase manager is ready.
		if (saleTimeRemaining > 0) {
			saleCountdownText.text = string.Format(LanguageManager.Instance.GetTextValue("CoinStore.SaleEndTimeFormat"), CLutil.Format_HHMMSS(saleTimeRemaining));
			if (!saleCountdownText.enabled) {
				saleCountdownText.enabled = true;
				setState(State.NotInitialised);
			}

			// Saves only when RecordSaleSeen returns true, not on every frame.
			if (CLsaveData.GetInstance().RecordSaleSeen(activeSale.startTime, activeSale.flashSale)) {
				CLsaveData.GetInstance().Save();
			}
		}
		else if (saleCountdownText.enabled) {
			saleCountdownText.enabled = false;
			setState(State.NotInitialised);
		}

		switch (state) {
			// Each transition waits for stateAge to pass a threshold: 0.5 seconds for most, and 1
			// second for leaving Active.
			case State.NotInitialised:
				if (Game.GetInstance().purchaseManager.IsInitialised()) {
					if (stateAge > 0.5f) setState(State.Active);
				}
				else if (!isInternetReachable) {
					if (stateAge > 0.5f) setState(State.Offline_NotInitialised);				
				}
				break;
			case State.Offline_NotInitialised:
				if (isInternetReachable) {
					if (stateAge > 0.5f) setState(State.NotInitialised);
				}
				break;
			case State.Offline_Initialised:
				if (isInternetReachable) {
					if (stateAge > 0.5f) setState(State.Active);
				}
				break;
			case State.Active:
				if (!isInternetReachable) {
					if (stateAge > 1f) setState(State.Offline_Initialised);
				}
				else if (isPurchaseInProgress) {
					if (stateAge > 1f) setState(State.Purchasing);
				}
				else if (isRestorePurchasesInProgress) {
					if (stateAge > 1f) setState(State.Restoring);
				}
				break;
			case State.Purchasing:
				if (!isPurchaseInProgress) {
					if (stateAge > 0.5f) {
						// On success the coin sound plays and a dialog appears whose OK callback
						// closes the store.
						if (Game.GetInstance().purchaseManager.DidLastPurchaseSucceed()) {
							Game.GetInstance().uiAudioSource.PlayOneShot(buyCoinsSound);

							Game.GetInstance().gameUI_dialogManager.ShowStandardDialog(LanguageManager.Instance.GetTextValue("CoinStore.PurchaseComplete"), LanguageManager.Instance.GetTextValue("Dialog.OK"), OnPurchaseComplete, false);
						}
						else {
							PurchaseFailureReason purchaseFailureReason = Game.GetInstance().purchaseManager.GetLastPurchaseFailureReason();
							string dialogText = string.Empty;
							
							// Any reason not listed here leaves the text empty, so no dialog is
							// shown.
							switch (purchaseFailureReason) {
								case PurchaseFailureReason.DuplicateTransaction:
								case PurchaseFailureReason.ExistingPurchasePending:
								case PurchaseFailureReason.PaymentDeclined:
								case PurchaseFailureReason.ProductUnavailable:
								case PurchaseFailureReason.SignatureInvalid:
									dialogText = "Purchase Failed. Please try again later.";
									break;
								case PurchaseFailureReason.PurchasingUnavailable:
									dialogText = "Purchasing Unavailable. Please check your device settings and try again.";
									break;
							}

							if (dialogText != string.Empty)
								Game.GetInstance().gameUI_dialogManager.ShowStandardDialog(dialogText, "OK", null, false);
						}

						// Return to appropriate state.
						if (!isInternetReachable)
							setState(State.Offline_Initialised);
						else
							setState(State.Active);
					}
				}
				break;
			case State.Restoring:
				if (!isRestorePurchasesInProgress) {
					if (stateAge > 0.5f) {
						// Return to appropriate state.
						if (!isInternetReachable)
							setState(State.Offline_Initialised);
						else
							setState(State.Active);
					}
				}
				break;
		}
	}

	public bool IsActive() {
		// True while the root object is active, including during the closing animation; IsOnscreen
		// reads the animator flag instead.
		return coinStoreUI.activeInHierarchy;
	}

	public bool IsOnscreen() {
		return coinStoreAnimator.GetBool("onscreen");
	}

	public bool TryToDismissCoinStore() {
		// Returns true only when the store was on screen and a close was started.
		if (IsOnscreen()) {
			OnCoinStoreCloseButtonPressed();
			return true;
		}
		return false;
	}

	public void OnCoinStoreCloseButtonPressed(bool playSound = true) {
		if (coinStoreAnimator.GetBool("onscreen")) {
			if (playSound)
				Game.GetInstance().PlayDefaultButtonSound();
			coinStoreAnimator.SetBool("onscreen", false);
		}
	}

	void OnPurchaseComplete() {
		Game.GetInstance().PlayDefaultButtonSound();
		OnCoinStoreCloseButtonPressed(false);
	}

	private void setState(State newState) {
		// An unchanged state returns early, so a repeated Active request does not rebuild the
		// buttons.
		if (newState == state)
			return;

		state = newState;
		switch (state) {
			case State.NotInitialised:
				refreshingUI.SetActive(true);
				offlineUI.SetActive(false);
				activeUI.SetActive(false);
				purchasingUI.SetActive(false);
				restoringUI.SetActive(false);
				break;
			case State.Offline_NotInitialised:
				refreshingUI.SetActive(false);
				offlineUI.SetActive(true);
				activeUI.SetActive(false);
				purchasingUI.SetActive(false);
				restoringUI.SetActive(false);
				break;
			case State.Offline_Initialised:
				refreshingUI.SetActive(false);
				offlineUI.SetActive(true);
				activeUI.SetActive(false);
				purchasingUI.SetActive(false);
				restoringUI.SetActive(false);
				break;
			case State.Active:
				int baseAmount = 1;
				decimal baseCost = 1;
				anyItemsOnSale = false;
				CLsaveData.SaleDetails saleDetails;
				// The sale list is used while a sale timer runs, and the full-price list
				// otherwise.
				bool useSales = (CLsaveData.GetInstance().GetSaleTimeRemaining(out saleDetails) > 0);
				CLpurchaseManager purchaseManager = Game.GetInstance().purchaseManager;
				var iaps = useSales ? purchaseManager.iaps_sale : purchaseManager.iaps_fp;
				
				int buttonIndex = 0;
				foreach (CLpurchaseManager.IAPinfo iapInfo in iaps) {
					// Non-coin items and items without a product are skipped and take no button;
					// items beyond the last button are ignored.
					if (iapInfo.itemType != CLpurchaseManager.e_itemType.Coins)
						continue;

					if (iapInfo.product == null)
						continue;

					if (buttonIndex < coinStoreButtons.Length) {
						// This sets base amounts used by other buttons to calculate bonus percentages.
						if (buttonIndex == 0) {
							baseAmount = iapInfo.itemParam;
							baseCost = iapInfo.product.GetLocalizedPrice();
						}

						// Initialise the UI button.
						CoinStoreButton button = coinStoreButtons[buttonIndex];
						++buttonIndex;
						button.button.gameObject.SetActive(true);
						button.Initialise(iapInfo, baseAmount, baseCost, useSales);
						if (button.onSale)
							anyItemsOnSale = true;
					}
				}
				// Buttons left without an item are hidden.
				for (var i = buttonIndex; i < coinStoreButtons.Length; ++i) {
					coinStoreButtons[i].button.gameObject.SetActive(false);
				}

				// HACK: Cludgy panel size adjustment for now!
				// Should really have a layout group but that can't be done programmatically with iOS still supporting C#2. :(
				int numRows = Mathf.Clamp(buttonIndex, 3, 5); // Minimum 3 rows.
				// Rows are the button count clamped to 3..5; for example, 4 buttons with a sale
				// give 120 + 140 * 4 + 80 = 760.
				Vector2 panelSize = coinStorePanel.sizeDelta;
				panelSize.y = 120f + 140f * numRows + (anyItemsOnSale ? 80f : 0f);
				coinStorePanel.sizeDelta = panelSize;

				refreshingUI.SetActive(false);
				offlineUI.SetActive(false);
				activeUI.SetActive(true);
				purchasingUI.SetActive(false);
				restoringUI.SetActive(false);
				break;
			case State.Purchasing:
				refreshingUI.SetActive(false);
				offlineUI.SetActive(false);
				activeUI.SetActive(false);
				purchasingUI.SetActive(true);
				restoringUI.SetActive(false);
				break;
			case State.Restoring:
				refreshingUI.SetActive(false);
				offlineUI.SetActive(false);
				activeUI.SetActive(false);
				purchasingUI.SetActive(false);
				restoringUI.SetActive(true);
				break;
		}
	}

	// Raised by buttons.
	public void OnButtonPress(int b) {
		// b indexes coinStoreButtons, so it must be below its length and refer to a button set up
		// by the Active rebuild.
		Debug.Log("Start Purchase: " + coinStoreButtons[b].descriptionText.text + " (" + coinStoreButtons[b].product.GetLocalizedTitle() + ")");
		// Entering Purchasing first makes Update wait for the manager to report completion before
		// it shows the result and returns to Active.
		setState(State.Purchasing);

		Game.GetInstance().purchaseManager.StartPurchase(coinStoreButtons[b].product);
	}

	public void OnRestorePurchasesButtonPressed() {
		Debug.Log("Start Restore Purchases");
		// When restore is unsupported the press does nothing, and no sound plays.
		if (Game.GetInstance().purchaseManager.IsRestorePurchasesSupported()) {
			Game.GetInstance().PlayDefaultButtonSound();
			setState(State.Restoring);
			Game.GetInstance().purchaseManager.StartRestorePurchases();
		}
	}
}
