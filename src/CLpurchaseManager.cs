/*
 * Loads IAP definitions from game data, registers the enabled ones with Unity IAP, and grants the
 * configured items when a purchase completes. Awake deserializes each entry into iaps and groups
 * them by style in iapsDic. Start then calls Initialise, which builds the product catalogue and
 * hands a nested StoreListener to UnityPurchasing. When the store reports initialisation, each
 * available store product is attached to the IAPinfo whose ID matches, and only then does
 * initialised become true, which StartPurchase and StartRestorePurchases require. Purchase
 * callbacks come back through the listener: success credits items via the save data and raises
 * OnPurchaseSucceeded, while failure records the reason, and both hide the wait UI that
 * StartPurchase shows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class CLpurchaseManager : MonoBehaviour
{
	//------------------------------------------------------------
	// Types

	// Billing provider

	public enum e_billingProvider
	{
		Apple,
		Google,
		Amazon,
	}

	// IAPinfo internal item type

	public enum e_itemType
	{
		Coins,
		CoinDoubler,
		CoinTripler,
		DisableAds,
	}

	/// <summary>
	/// One purchasable offer: store IDs for the normal and sale variants, the items it grants, and
	/// the store products attached after initialisation, which stay null until then or if the store
	/// reports them unavailable.
	/// </summary>
	[System.Serializable]
	public class IAPinfo
	{
		public string editorName;
        public string describe;
        public int iconIdx;
		/// <summary>
		/// Store product ID. On Google it is lowercased before being registered or matched, so the
		/// store-side ID must be the lowercase form.
		/// </summary>
		public string productID_suffix;
		/// <summary>
		/// Optional sale variant ID. It is registered only when its length is above zero, and a
		/// purchase of it is credited with sale=true.
		/// </summary>
		public string productID_suffix_sale;

		public ProductType type;

		public e_itemType itemType;
		public int itemParam;

		public bool enabled;

        /// <summary>
        /// Set only by OnInitialized_Unity when the matching store product is available to
        /// purchase; GetIAPWithType and ProcessPurchase skip an IAP whose product is null.
        /// </summary>
        public CLproduct product;
		public CLproduct product_sale;

        public Item[] items;

        public IapStyle iapStyle;

        /// <summary>
        /// Fields are read by fixed keys. icon, Type, IapStyle and Enabled must be present and hold
        /// integers, because int.Parse throws otherwise. Enabled is true only for the value 1, e.g.
        /// "1" enables while "0" or "2" disable. Items must be a list, and each entry becomes an
        /// Item.
        /// </summary>
        public void DeserializeData(JSONObject json)
        {
            editorName = json.GetString("Editor Name", string.Empty);
            describe = json.GetString("Iap_describe", string.Empty);
            iconIdx = int.Parse(json.GetString("icon", string.Empty));
            productID_suffix = json.GetString("Product ID_sffix", string.Empty);
            productID_suffix_sale = json.GetString("Product ID_sffix_sale", string.Empty);
            // Type and IapStyle are stored as enum ordinals and cast without a range check.
            type = (ProductType)int.Parse(json.GetString("Type", string.Empty));
            iapStyle = (IapStyle)int.Parse(json.GetString("IapStyle", string.Empty));
            enabled = int.Parse(json.GetString("Enabled", string.Empty)) == 1;

            var itemsJson = json.GetValue("Items").GetListValue();
            items = new Item[itemsJson.Count];

            for (int i = 0; i < itemsJson.Count; i++)
            {
                items[i] = new Item(itemsJson[i]);
            }
        }
	}

	//------------------------------------------------------------
	// Purchase succeeded delegate

	public System.Action<IAPinfo> OnPurchaseSucceeded;

	//------------------------------------------------------------
	// IAP data file

	public e_billingProvider billingProvider;

	/// <summary>
	/// Filled in Awake in data order; the lookups below return the first match in this order.
	/// </summary>
	public IAPinfo[] iaps;

    public List<IAPinfo> iaps_fp;
    public List<IAPinfo> iaps_sale;
    public List<IAPinfo> iaps_gift;
    /// <summary>
    /// Groups iaps by IapStyle; built in Awake and read by GetIapInfoByItem.
    /// </summary>
    public Dictionary<IapStyle, List<IAPinfo>> iapsDic = new Dictionary<IapStyle, List<IAPinfo>>();
    /// <summary>
    /// Scratch list reused by GetIapInfoByItem; it holds either a fresh copy of iaps or a list
    /// owned by iapsDic.
    /// </summary>
    private List<IAPinfo> curList;

	//------------------------------------------------------------
	// Unity IAP

    private StoreListener storeListener;
	/// <summary>
	/// Set in OnInitialized_Unity and null before the store finishes initialising, so the purchase
	/// path relies on the initialised check in StartPurchase.
	/// </summary>
	private IStoreController unityController;
	/// <summary>
	/// Used to reach the Apple restore extension.
	/// </summary>
	private IExtensionProvider unityExtensions;

    /// <summary>
    /// Returns the first IAP, in list order, that contains an item with the same ItemType and
    /// ItemID as item; amounts are not compared. With IapStyle.None all iaps are searched,
    /// otherwise only that style's group, and a style with no entry in iapsDic makes the lookup
    /// throw KeyNotFoundException. Returns null when nothing matches.
    /// </summary>
    public IAPinfo GetIapInfoByItem(Item item, IapStyle iapStyle = IapStyle.None)
    {
        if (iapStyle == IapStyle.None)
        {
            curList = new List<IAPinfo>(iaps);
        }
        else
        {
            curList = iapsDic[iapStyle];
        }

        for (int i = 0; i < curList.Count; i++)
        {
            for (int j = 0; j < curList[i].items.Length; j++)
            {
                if (curList[i].items[j].ItemType == item.ItemType && curList[i].items[j].ItemID == item.ItemID)
                {
                    return curList[i];
                }
            }
        }

        return null;
    }

	/// <summary>
	/// Returns the first IAP that has a store product attached and grants any item of the given
	/// type, so IAPs the store did not report as available are skipped; null if none.
	/// </summary>
	public IAPinfo GetIAPWithType(ItemsType type)
	{
		for (int i = 0; i < iaps.Length; i++)
		{
			if (iaps[i].product != null
				&& (iaps[i].product.unityProduct != null || iaps[i].product.amazonProduct != null))
			{
                for (int j = 0; j < iaps[i].items.Length; j++)
                {
                    if (iaps[i].items[j].ItemType == type)
                    {
                        return iaps[i];
                    }
                }
			}
		}

		return null;
	}

    /// <summary>
    /// Matches the configured ID exactly, without the Google lowercasing and without checking the
    /// sale ID; null if no IAP has it.
    /// </summary>
    public IAPinfo GetIAPInfoByProductID(string productID)
    {
        for (int i = 0; i < iaps.Length; i++)
        {
            if (iaps[i].productID_suffix == productID)
            {
                return iaps[i];
            }
        }

        return null;
    }

	/// <summary>
	/// Becomes true only after the store reports successful initialisation; it gates purchases and
	/// restores.
	/// </summary>
	private bool initialised;
	public bool IsInitialised()
	{
		return initialised;
	}

	/// <summary>
	/// Set when a Unity purchase is started and cleared by either the success or the failure
	/// callback.
	/// </summary>
	private bool purchaseInProgress;
	public bool IsPurchaseInProgress()
	{
		return purchaseInProgress;
	}

	private bool restoreInProgress;
	public bool IsRestoreInProgress()
	{
		return restoreInProgress;
	}

	/// <summary>
	/// Set true whenever ProcessPurchase runs and false on failure, so it reflects the latest
	/// callback rather than a specific product.
	/// </summary>
	private bool lastPurchaseSucceeded;
	public bool DidLastPurchaseSucceed()
	{
		return lastPurchaseSucceeded;
	}

	private PurchaseFailureReason lastPurchaseFailureReason;
	public PurchaseFailureReason GetLastPurchaseFailureReason()
	{
		return lastPurchaseFailureReason;
	}

	//------------------------------------------------------------

	private void Awake()
    {
        // Rebuilds the IAP table from game data. Awake runs before Start, so the table exists
        // before Initialise registers products.
        JSONObject json = LoadManager.GetGamedata(DataType.iaps);
        List<JSONObject> jsonList = json.GetListValue();
        iaps = null;
        iaps = new IAPinfo[jsonList.Count];

        for (int i = 0; i < jsonList.Count; i++)
        {
            iaps[i] = new IAPinfo();
            iaps[i].DeserializeData(jsonList[i]);

            // Groups by style, creating the list the first time a style appears, e.g. two Gift
            // entries end up in one list in data order.
            if (iapsDic.ContainsKey(iaps[i].iapStyle))
            {
                iapsDic[iaps[i].iapStyle].Add(iaps[i]);
            }
            else
            {
                iapsDic.Add(iaps[i].iapStyle, new List<IAPinfo> { iaps[i] });
            }
        }
    }

	void Start()
	{
		Initialise ();
	}

	//------------------------------------------------------------
	// Initialisation

	void Initialise()
	{
		// Reset the flags so nothing is treated as ready until the store answers.
		initialised = false;
		purchaseInProgress = false;
		restoreInProgress = false;

		switch (billingProvider)
		{
			case e_billingProvider.Apple :
			case e_billingProvider.Google :
				requestProductData_Unity ();
				break;
			case e_billingProvider.Amazon :
				requestProductData_Amazon ();
				break;
		}
	}

	//------------------------------------------------------------
	// Request product data using Unity

	private void requestProductData_Unity()
	{
		var builder1 = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		foreach (IAPinfo proto in iaps)
		{
            // Only enabled IAPs are registered, so disabled ones never receive a store product and
            // cannot be bought.
            if (proto.enabled)
            {
                string productID = proto.productID_suffix;
                if (billingProvider == e_billingProvider.Google)
                {
                    // Google IDs are lowercased here and again when matching in
                    // OnInitialized_Unity; the two steps must stay in step or products will not be
                    // attached.
                    productID = productID.ToLower();
                }

                builder1.AddProduct(productID, proto.type);

                // The sale variant is registered under the same product type as the normal one.
                if (proto.productID_suffix_sale.Length > 0)
                {
                    productID = proto.productID_suffix_sale;
                    if (billingProvider == e_billingProvider.Google)
                    {
                        productID = productID.ToLower();
                    }

                    builder1.AddProduct(productID, proto.type);
                }
            }
		}

        // The listener forwards store callbacks to this component, so parent must be set before
        // Initialize.
        storeListener = new StoreListener();
        storeListener.parent = this;

		UnityPurchasing.Initialize (storeListener, builder1);
	}

	//------------------------------------------------------------
	// Unity IAP listener: onInitialised

	public void OnInitialized_Unity (IStoreController controller, IExtensionProvider extensions)
	{
		// Overall Purchasing system, configured with products for this application.

		unityController = controller;

		// Store specific subsystem, for accessing device-specific store features.

		unityExtensions = extensions;

		// Each store product is compared with every IAP's normal ID first and then its sale ID; a
		// match replaces any earlier CLproduct on that IAP.
		foreach (var item in unityController.products.all)
		{
			Debug.Log("Got IAP: title '" + item.metadata.localizedTitle + "' desc '" + item.metadata.localizedDescription + "' price '" + item.metadata.localizedPriceString + "'");

			// Unavailable products are logged and left unattached, so their IAP keeps a null
			// product.
			if (item.availableToPurchase)
			{
				for (int i = 0; i < iaps.Length; i++)
				{
					IAPinfo iap = iaps[i];

					string productID = iap.productID_suffix;
					if (billingProvider == e_billingProvider.Google)
					{
						productID = productID.ToLower();
					}
					if (item.definition.id.Equals (productID))
					{
						iap.product = new CLproduct();
						iap.product.unityProduct = item;
					}
					else
					{
						productID = iap.productID_suffix_sale;
						if (billingProvider == e_billingProvider.Google)
						{
							productID = productID.ToLower();
						}
						if (item.definition.id.Equals (productID))
						{
							iap.product_sale = new CLproduct();
							iap.product_sale.unityProduct = item;
						}
					}
				}
			}
			else
			{
				Debug.Log("Ignoring (not available to purchase)");
			}
		}

		// Set only after all products are attached, so callers never see a partly filled catalogue
		// as ready.
		initialised = true;
	}

	//------------------------------------------------------------
	// Unity IAP listener: onInitializeFailed

	public void OnInitializeFailed_Unity(InitializationFailureReason error)
	{
		Debug.Log("CLpurchaseManager: OnInitializeFailed (" + error + ")");
		initialised = false;
	}

	//------------------------------------------------------------
	// Request product data using Amazon

	private void requestProductData_Amazon()
	{
	}

	//------------------------------------------------------------
	// StartPurchase (wrapper)

	/// <summary>
	/// Starts the payment process for an IAP product
	/// </summary>
	public void StartPurchase(CLproduct p)
	{
		// Without initialisation there is no controller to call, so the request is dropped and no
		// wait UI is shown.
		if (!IsInitialised())
		{
			Debug.LogWarning("StartPurchase: not initialised");
			return;
		}

		switch (billingProvider)
		{
			case e_billingProvider.Apple :
			case e_billingProvider.Google :
				startPurchase_Unity(p);
				break;
			case e_billingProvider.Amazon :
				startPurchase_Amazon(p);
				break;
		}

        // The wait UI stays up until the success or failure callback hides it.
        Game.GetInstance().ShowWaitUI();
	}

	//------------------------------------------------------------
	// Use Unity to start a purchase

	private void startPurchase_Unity(CLproduct p)
	{
		purchaseInProgress = true;
        // p.unityProduct must be non-null. The result arrives later through ProcessPurchase_Unity
        // or OnPurchaseFailed_Unity.
        unityController.InitiatePurchase(p.unityProduct);
	}

	//------------------------------------------------------------
	// Unity IAP listener: processPurchase

	public PurchaseProcessingResult ProcessPurchase_Unity(PurchaseEventArgs e)
	{
		// Marks the purchase finished and successful before looking for the IAP, so these flags
		// change even when no IAP matches.
		purchaseInProgress = false;
		lastPurchaseSucceeded = true;

		for (int i = 0; i < iaps.Length; i++)
		{
            // Products are matched by reference to the objects attached in OnInitialized_Unity,
            // and for each IAP the normal product is tried before the sale one.
            if (iaps[i].product != null && iaps[i].product.unityProduct == e.purchasedProduct)
            {
                onPurchaseSucceeded(iaps[i], false);
                // Complete tells Unity IAP the items were granted and the transaction can be
                // finished.
                return PurchaseProcessingResult.Complete;
            }
            if (iaps[i].product_sale != null && iaps[i].product_sale.unityProduct == e.purchasedProduct)
            {
                onPurchaseSucceeded(iaps[i], true);
                return PurchaseProcessingResult.Complete;
            }
		}

		// No IAP owns this product, so nothing is granted and the transaction is left unconfirmed
		// with the store.
		return PurchaseProcessingResult.Pending;
	}

	//------------------------------------------------------------
	// Unity IAP listener: onPurchaseFailed

	public void OnPurchaseFailed_Unity(Product unityProduct, PurchaseFailureReason purchaseFailureReason)
	{
		Debug.Log("CLpurchaseManager: OnPurchaseFailed_Unity (" + purchaseFailureReason + ")");
		purchaseInProgress = false;
		lastPurchaseSucceeded = false;
		lastPurchaseFailureReason = purchaseFailureReason;
        // Closes the wait UI opened by StartPurchase.
        Game.GetInstance().HideWaitUI();
	}

    /// <summary>
    /// Implements IStoreListener by forwarding each of its four callbacks to the parent component's
    /// matching method.
    /// </summary>
    class StoreListener : IStoreListener
    {
        public CLpurchaseManager parent;

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            parent.OnInitialized_Unity(controller, extensions);
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            parent.OnInitializeFailed_Unity(error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            return parent.ProcessPurchase_Unity(e);
        }

        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            parent.OnPurchaseFailed_Unity(i, p);
        }
    }

	//------------------------------------------------------------
	// If productpurchase is from Amazon, AmazonProduct contains these fields

	public class AmazonProduct
	{
		public string sku;			// productid
		public string productType;	// consumable, subscription etc.

		public string price;		// e.g. "$1.99" from Amazon
		public string title;		// app title name
		public string description;
		public string smallIconUrl;
	}

	//------------------------------------------------------------
	// CLproduct

	public class CLproduct
	{
		/// <summary>
		/// Which field is set depends on the provider; the getters below check unityProduct first.
		/// </summary>
		public AmazonProduct amazonProduct;
		public Product unityProduct;

		//------------------------------------------------------------
		// Get title

		public string GetLocalizedTitle()
		{
			if (unityProduct != null)
			{
				return unityProduct.metadata.localizedTitle;
			}
			if (amazonProduct != null)
			{
				return "lt";
			}

			return "?";
		}

		//------------------------------------------------------------
		// Get localized price as a decimal value

		public decimal GetLocalizedPrice()
		{
			if (unityProduct != null)
			{
				// Uses the store's localized price when a Unity product is attached; otherwise
				// fixed values are returned.
				return unityProduct.metadata.localizedPrice;
			}
			if (amazonProduct != null)
			{
				return 1.5m;
			}

			return 999.99m;
		}

		//------------------------------------------------------------
		// Get localized price as a string

		public string GetLocalizedPriceString()
		{
			if (unityProduct != null)
			{
				return unityProduct.metadata.localizedPriceString;
			}
			if (amazonProduct != null)
			{
				// For Amazon the raw price string from the store is returned as is.
				return amazonProduct.price;
			}

			return "???";
		}
	}

	//------------------------------------------------------------

	public bool IsRestorePurchasesSupported()
	{
		// Restore is offered for Apple and Amazon; Google falls through and returns false.
		switch (billingProvider)
		{
			case e_billingProvider.Apple	:
			case e_billingProvider.Amazon	:
				return true;
		}
		return false;
	}

	/// <summary>
	/// Starts the purchase restore process.
	/// </summary>
	public void StartRestorePurchases()
	{
		if (!IsInitialised())
		{
			Debug.LogWarning("StartRestorePurchases: not initialised");
			return;
		}

		if (IsRestorePurchasesSupported())
		{
			Debug.Log("StartRestorePurchases");

			// A second request while one is running is only logged, so at most one restore runs at
			// a time.
			if (!restoreInProgress)
			{
				// Set before the provider call and cleared by the restore callback.
				restoreInProgress = true;

				switch (billingProvider)
				{
					case e_billingProvider.Apple:
						startRestorePurchases_Apple ();
						break;
					case e_billingProvider.Amazon:
						startRestorePurchases_Amazon (true);
						break;
				}
			}
			else
			{
				Debug.Log("StartRestorePurchases: restore already in progress");
			}
		}
		else
		{
			Debug.LogWarning("StartRestorePurchases: restore not supported on this platform (" + Application.platform + ")");
		}
	}

	private void startRestorePurchases_Apple()
	{
		// Restored transactions reach the game through ProcessPurchase, which grants their items;
		// this callback only clears the in-progress flag, whatever the result.
		unityExtensions.GetExtension<IAppleExtensions>().RestoreTransactions((result) => {
			// Result is true if successfully restored
		    if (result)
		    {
		        Debug.Log("startRestorePurchases_Apple: success");
		        restoreInProgress = false;
		    }
		    else
		    {
		        Debug.Log("startRestorePurchases_Apple: fail");
		        restoreInProgress = false;
		    }
		});
	}

	private void startRestorePurchases_Amazon(bool reset)
	{

	}

	//------------------------------------------------------------
	// onPurchaseSucceeded

	private void onPurchaseSucceeded(IAPinfo iapInfo, bool sale)
	{
        Debug.Log("Purchased iap: " + iapInfo.editorName + " (sale=" + sale + ")");

        var ins = CLsaveData.GetInstance();
        var instw = CLsaveData_tw.Instance;

        // Any successful purchase, whatever it grants, also marks ad removal as owned and turns
        // ads off; the block is skipped once ad removal is already owned.
        if (!ins.disableAdsOwned)
        {
            ins.SetDisableAdsOwned(true);
            ins.SetAdsEnabled(false);
        }

        // Each item is granted by its type; types not listed here are ignored.
        foreach (var item in iapInfo.items)
        {
            switch (item.ItemType)
            {
                case ItemsType.Coin:
					// Coin amounts pass the sale flag on to AddMoney.
					ins.AddMoney(item.ItemAmount, false, sale);
                    break;
                case ItemsType.Character:
                    ins.AddCharacter(item.ItemID);
                    break;
                case ItemsType.Train:
                    ins.AddOwnedTrain(item.ItemID);
                    break;
                case ItemsType.Ground:
                    ins.Unlock(item.ItemID);
                    break;
                case ItemsType.Feature:
                    // Feature items are keyed by ItemID: 1 sets missionWuxian and 2 sets
                    // openDoorDouble; other IDs grant nothing.
                    if (item.ItemID == 1)
                    {
                        ins.missionWuxian = true;
                    }
                    else if (item.ItemID == 2)
                    {
                        instw.openDoorDouble = 1;
                    }
                    break;
            }

            // For gift IAPs the normal product ID is recorded as bought with value 1; a repeat
            // purchase overwrites the entry instead of adding a duplicate key.
            if (iapInfo.iapStyle == IapStyle.Gift)
            {
                if (instw.giftBuyState.ContainsKey(iapInfo.productID_suffix))
                {
                    instw.giftBuyState[iapInfo.productID_suffix] = 1;
                }
                else
                {
                    instw.giftBuyState.Add(iapInfo.productID_suffix, 1);
                }
            }
        }

		// Save is called before OnPurchaseSucceeded is raised, so listeners run after the granted
		// items have been saved.
		ins.Save ();
		OnPurchaseSucceeded (iapInfo);

        Game.GetInstance().HideWaitUI();
	}

	//------------------------------------------------------------
	// startPurchase_Amazon

	private void startPurchase_Amazon(CLproduct p)
	{
	}
}
