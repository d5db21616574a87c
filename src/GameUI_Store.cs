/*
 * Drives the store screen. Show puts the game into the Store state and remembers the state it
 * left. onDisappearAnimationCompleted restores that state once the animator's "onscreen" flag has
 * been cleared. _Start must run first: it resets the state machine and leaves only the refreshing
 * panel active. After that, _Update moves between states by timing stateAge, and setState switches
 * which of the five status panels is active. On the first entry into Active, setState also builds
 * the coin and gift shop rows from the Android IAP data, stacking them at fixed pixel offsets.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System.Collections.Generic;

using SmartLocalization;


public class GameUI_Store : MonoBehaviour
{
	/// <summary>
	/// setState activates exactly one panel per state, and both Offline states use offlineUI.
	/// </summary>
	public enum State
	{
		NotInitialised,
		Offline_NotInitialised,
		Offline_Initialised,
		Active,
		Purchasing,
		Restoring
	}
	
	public GameObject storeUI;
	public Animator storeAnimator;
	
	[SerializeField]
	private ShopItem shopItemPrefab;
	[SerializeField]
	private ShopItem shopItemPrefab_Android;

	[SerializeField]
	private Transform coinItemParent;
	[SerializeField]
	private Transform giftItemParent;

	[SerializeField]
	private Transform giftItemParent_Android;

	[SerializeField]
	private Toggle coinToggle;
	[SerializeField]
	private Toggle giftToggle;
	[SerializeField]
	private AudioClip clickTabAudio;
	[SerializeField]
	private GameObject noteText;

	public GameObject refreshingUI, offlineUI, activeUI, purchasingUI, restoringUI;
	
	private State state;
	/// <summary>
	/// Seconds of UI time since the last state change; only setState and _Start reset it.
	/// </summary>
	private float stateAge;

	private CLpurchaseManager.IAPinfo coinMultiplierIAP;
	// disableAds
	private CLpurchaseManager.IAPinfo disableAdsIAP;

	/// <summary>
	/// Target state for closing the store. Show records it only when entering from another state;
	/// callers can also set it through SetCloseGameState.
	/// </summary>
	private Game.e_gameState closeGameState;
	
	private bool _isInit;
	/// <summary>
	/// Guards the one-time creation of shop rows. It is never cleared, so rows built on the first
	/// Active entry persist for the component's lifetime.
	/// </summary>
	private bool _isInitShopItem;
	
	/// <summary>
	/// Assigns the state field directly instead of calling setState, so the panels are set by hand
	/// to match NotInitialised. The shop rows are not built here.
	/// </summary>
	public void _Start()
	{
		_isInit = true;
		
		state = State.NotInitialised;
		stateAge = 0.0f;
		
		refreshingUI.SetActive(true);
		offlineUI.SetActive(false);
		activeUI.SetActive(false);
		purchasingUI.SetActive(false);
		restoringUI.SetActive(false);
		noteText.SetActive (false);

		
		Hide();
	}
	
	/// <summary>
	/// openIdx 0 selects the gift tab and 1 the coin tab; any other value assigns false to both
	/// toggles. Calling Show while already in Store keeps the previously saved close state.
	/// </summary>
	public void Show( int openIdx = 0 )
	{
		if (Game.GetInstance().gameState != Game.e_gameState.Store)
		{
			SetCloseGameState(Game.GetInstance().gameState);
			Game.GetInstance().SetGameState(Game.e_gameState.Store);
		}
		
		storeUI.SetActive(true);
		storeAnimator.SetBool("onscreen", true);
		coinToggle.isOn = openIdx == 1;
		giftToggle.isOn = openIdx == 0;
	}

	public void ClickTabPlaySound()
	{
		Game.GetInstance().PlaySound (clickTabAudio);
	}
	public void Hide()
	{
		storeUI.SetActive(false);
	}
	
	public void SetCloseGameState(Game.e_gameState _closeGameState)
	{
		closeGameState = _closeGameState;
	}
	
	/// <summary>
	/// Restores the saved state only if the game is still in Store, so a state change made
	/// elsewhere during the closing animation is not overwritten.
	/// </summary>
	private void onDisappearAnimationCompleted()
	{
		if (Game.GetInstance().gameState == Game.e_gameState.Store)
		{
			Game.GetInstance().SetGameState(closeGameState);
		}
	}
	
	/// <summary>
	/// Returns without ticking while the component is disabled, so stateAge does not advance then.
	/// </summary>
	public void _Update()
	{
		if(!this.enabled)
			return;
		
		// stateAge grows every call and setState resets it, so each delay check counts from the
		// state's start.
		stateAge += GameManager.GetInstance().GetUIDeltaTime();

		// These flags are locals with fixed values. In practice NotInitialised reaches Active once
		// stateAge passes 0.5, and Restoring returns to Active 0.5 seconds after it starts.
		bool isAvailable		= true;
		bool isPurchasing		= false;
		bool isRestoring		= false;

		switch(state)
		{
		case State.NotInitialised:		
			if(stateAge > 0.5f) {
				setState(State.Active);
			}			
			break;
			
		case State.Offline_NotInitialised:		
			if(isAvailable) {
				if(stateAge > 0.5f) {
					setState(State.NotInitialised);
				}	
			}
			break;

		case State.Offline_Initialised:		
			if(isAvailable) {
				if(stateAge > 0.5f) {
					setState(State.Active);
				}	
			}
			break;
			
		case State.Active:		
			if(!isAvailable) {
				if(stateAge > 1f) {
					setState(State.Offline_Initialised);
				}	
			}
			else if(isPurchasing) {
				if(stateAge > 1f) {
					setState(State.Purchasing);
				}
			}
			else if(isRestoring) {
				if(stateAge > 1f) {
					setState(State.Restoring);
				}
			}
			break;
		
		case State.Purchasing:			
			break;
			
		case State.Restoring:		
			if(!isRestoring) {
				if(stateAge > 0.5f) {
					if(!isAvailable) {
						setState(State.Offline_Initialised);
					}
					else {						
						setState(State.Active);
					}
				}
			}
			break;
		}
	}
	
	void OnPurchaseComplete()
	{
	}
	
	/// <summary>
	/// The early return on an unchanged state keeps stateAge counting and avoids reapplying the
	/// panels. Without it, repeated setState(Active) calls would restart the timers.
	/// </summary>
	private void setState(State newState)
	{
		print (" 1 come here setState state = " + state);
		print (" ２ come here setState newState = " + newState);

		if(newState == state)
			return;
		
		state = newState;
		stateAge = 0.0f;
		
		switch(state)
		{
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
			if(!_isInitShopItem)
			{
				_isInitShopItem = true;

				print("active 1");

				CLsaveData saveData = CLsaveData.GetInstance();
				
				CLsaveData.SaleDetails saleDetails;
				bool hasSales = saveData.GetSaleTimeRemaining(out saleDetails) > 0;
				
				CLpurchaseManager purchaseManager = Game.GetInstance().purchaseManager;
				
				List<CLpurchaseManager.IAPinfo> tmpInfo = hasSales ? purchaseManager.iapsDic[IapStyle.CoinSale] : purchaseManager.iapsDic[IapStyle.CoinNoSale];
				int _index = 0;
				
				print("active 2");

				// Each coin row is created from shopItemPrefab with its position index and
				// parented to coinItemParent. The scale is reset afterwards because assigning
				// transform.parent keeps the world scale.
				foreach (IapAndroidData.IpaAndroidItem data in GameManager.GetInstance().iapAndroidData.ipaInfos[IapAndroidData.pageTypeEnum.coinPage])
				{
					print("active 3");

					ShopItem tmpShopItem = GameObject.Instantiate(shopItemPrefab) as ShopItem;
					tmpShopItem.ShowCoinItem(data, _index);
					tmpShopItem.transform.parent = coinItemParent;
					tmpShopItem.transform.localScale = Vector3.one;
					
					_index++;

					print("active 33");
				}
				// Each coin row takes 180 pixels plus 10 of padding. For example, 4 rows give a
				// content height of 730.
				coinItemParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, _index * 180 + 10);

				print("active 4");
				int _index_a = 0;
				// Gift rows are 332 pixels apart, anchored at -_index_a * 332, so the third row
				// (index 2) sits at y = -664. The content height is refreshed after every row;
				// after 3 rows it is 1006.
				foreach (IapAndroidData.IpaAndroidItem data in GameManager.GetInstance().iapAndroidData.ipaInfos[IapAndroidData.pageTypeEnum.giftPackagePage])
				{
					print("active 5");

					ShopItem tmpShopItem = GameObject.Instantiate(shopItemPrefab_Android) as ShopItem;
					tmpShopItem.ShowGiftItem(data);
					tmpShopItem.transform.parent = giftItemParent_Android;
					
					tmpShopItem.GetComponent<RectTransform>().offsetMin = new Vector2(5, 0);
					tmpShopItem.GetComponent<RectTransform>().offsetMax = new Vector2(5, 0);
					tmpShopItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -_index_a * 332);
					tmpShopItem.transform.localScale = Vector3.one;
					
					_index_a++;

					giftItemParent_Android.GetComponent<RectTransform>().sizeDelta = new Vector2(0, _index_a * 332 + 10);
						
					print("active 55");

				}

				int _index_b = 0;
				// These rows are anchored at -_index_a * 332, the bottom edge of the gift rows
				// counted above. The content height becomes that edge plus 755.
				foreach (IapAndroidData.IpaAndroidItem data in GameManager.GetInstance().iapAndroidData.ipaInfos[IapAndroidData.pageTypeEnum.chaozhiPage])
				{
					ShopItem tmpShopItem = GameObject.Instantiate(shopItemPrefab_Android) as ShopItem;
					tmpShopItem.ShowChaoZhiGiftItem(data);
					tmpShopItem.transform.parent = giftItemParent_Android;
					
					tmpShopItem.GetComponent<RectTransform>().offsetMin = new Vector2(5, 0);
					tmpShopItem.GetComponent<RectTransform>().offsetMax = new Vector2(5, 0);
					tmpShopItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -_index_a * 332);
					tmpShopItem.transform.localScale = Vector3.one;
					
					_index_b++;
					
					giftItemParent_Android.GetComponent<RectTransform>().sizeDelta = new Vector2(0, _index_a * 332 + 745 + 10);
					
				}

				int _index_c = 0;
				// These rows sit 765 pixels below the gift rows' bottom edge. The content height
				// becomes that edge plus 1465; for example, with 2 gift rows, 664 + 1465 = 2129.
				foreach (IapAndroidData.IpaAndroidItem data in GameManager.GetInstance().iapAndroidData.ipaInfos[IapAndroidData.pageTypeEnum.wangzhePage])
				{
					ShopItem tmpShopItem = GameObject.Instantiate(shopItemPrefab_Android) as ShopItem;
					tmpShopItem.ShowWangzheGiftItem(data);
					tmpShopItem.transform.parent = giftItemParent_Android;
					
					tmpShopItem.GetComponent<RectTransform>().offsetMin = new Vector2(5, 0);
					tmpShopItem.GetComponent<RectTransform>().offsetMax = new Vector2(5, 0);
					tmpShopItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -_index_a * 332-745-20);
					tmpShopItem.transform.localScale = Vector3.one;
					
					_index_c++;
					
					giftItemParent_Android.GetComponent<RectTransform>().sizeDelta = new Vector2(0, _index_a * 332 + 745+700 + 20);
					
				}

				int _index_d = 0;
				// These rows sit 1475 pixels below the gift rows' bottom edge. The content height
				// becomes that edge plus 3125.
				foreach (IapAndroidData.IpaAndroidItem data in GameManager.GetInstance().iapAndroidData.ipaInfos[IapAndroidData.pageTypeEnum.zhizunPage])
				{
					ShopItem tmpShopItem = GameObject.Instantiate(shopItemPrefab_Android) as ShopItem;
					tmpShopItem.ShowZhizunGiftItem(data);
					tmpShopItem.transform.parent = giftItemParent_Android;
					
					tmpShopItem.GetComponent<RectTransform>().offsetMin = new Vector2(5, 0);
					tmpShopItem.GetComponent<RectTransform>().offsetMax = new Vector2(5, 0);
					tmpShopItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -_index_a * 332-745-700-30);
					tmpShopItem.transform.localScale = Vector3.one;
					
					_index_d++;
					
					giftItemParent_Android.GetComponent<RectTransform>().sizeDelta = new Vector2(0, _index_a * 332 + (745+700+1650) + 30);
					
				}
			}
			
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

	/// <summary>
	/// Back presses are ignored until the game has been in its current state for more than 0.5
	/// seconds.
	/// </summary>
	public void HandleBackButton()
	{	
		if(Game.GetInstance().gameStateAge > 0.5f)
		{
			OnStoreCloseButtonPressed();
		}
	}

	
	/// <summary>
	/// Acts only while "onscreen" is set, so repeated presses during the closing animation neither
	/// replay the sound nor re-trigger anything.
	/// </summary>
	public void OnStoreCloseButtonPressed(bool playSound = true)
	{
		if(storeAnimator.GetBool("onscreen"))
		{
			if (playSound)
			{
				Game.GetInstance().PlayDefaultButtonSound();
			}
			storeAnimator.SetBool("onscreen", false);
		
		}
	}
	
	/// <summary>
	/// setState runs before StartRestorePurchases so the restoring panel is already active when the
	/// restore begins. Unsupported platforms get no sound and no state change.
	/// </summary>
	public void OnRestorePurchasesButtonPressed()
	{
		Debug.Log("Start Restore Purchases");
		if (Game.GetInstance().purchaseManager.IsRestorePurchasesSupported())
		{
			Game.GetInstance().PlayDefaultButtonSound();
			
			setState(State.Restoring);
			Game.GetInstance().purchaseManager.StartRestorePurchases();
		}
	}
}
