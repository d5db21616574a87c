/*
 * Fills one shop entry with a product and wires up its buy buttons. Each Show method turns its own
 * panel on and some of the others off, writes the price, name and icon, and adds click listeners.
 * Those listeners either start a store purchase through Game's purchaseManager or pay through
 * TalkwebSdkCtrl and then report to AndroidPurchaseCtrl.AndroidPaySuc. Awake builds spriteDic for
 * ShowGiftItem(IpaAndroidItem). Start subscribes to OnPurchaseSucceeded, which compares the bought
 * label with curItem, set by the four Android gift methods, to lock that item's buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class ShopItem : MonoBehaviour {
	/// <summary>
	/// Read by fixed position in initSpriteDic, which goes up to index 13, so at least 14 sprites
	/// are needed before Awake. The coin and store-gift views also index it with the caller's index
	/// or iconIdx.
	/// </summary>
	[SerializeField] Sprite[] imageArr;
	[Header("Coin items")]
	[SerializeField] GameObject coinsItemObj;
	[SerializeField] Image coinIcon;
	[SerializeField] Text coinNum;
	[SerializeField] Button buyButton_coin;
	[SerializeField] Text priceText_coin;
	[SerializeField] GameObject saleObj;
	/// <summary>
	/// Set by ShowCoinItem(IAPinfo). The buy listener reads this field at click time, so it buys
	/// whichever product was assigned last.
	/// </summary>
	[NonSerialized]public CLpurchaseManager.CLproduct productCoin;
	[Header("Gift items")]
	[SerializeField] GameObject giftsItemObj;
	[SerializeField] Image giftIcon;
	[SerializeField] Text giftName;
	[SerializeField] Text giftDescribe;
	[SerializeField] Button buyButton_gift;
	[SerializeField] Text priceText_gift;

    [Header("ElseGift items")]
    [SerializeField] GameObject giftsItemObj_Android;
    [SerializeField] Image giftIcon_Android;
    [SerializeField] Text giftName_Android;
    [SerializeField] Text giftDescribe_Android;
    [SerializeField] Button messageBuyButton_elseGift_Android;
    [SerializeField] Button elseBuyButton_elseGift_Android;
    [SerializeField] Text priceText_gift_Android;

    [Header("ChaozhiGift items")]
    [SerializeField] GameObject chaozhiGiftsItemObj_Android;
    [SerializeField] Button messageBuyButton_chaozhiGift_Android;
    [SerializeField] Button elseBuyButton_chaozhiGift_Android;

    [Header("WangzheGift items")]
    [SerializeField] GameObject wangzheGiftsItemObj_Android;
    [SerializeField] Button messageBuyButton_wangzheGift_Android;
    [SerializeField] Button elseBuyButton_wangzheGift_Android;

    [Header("ZhizunGift items")]
    [SerializeField] GameObject zhizunGiftsItemObj_Android;
    [SerializeField] Button messageBuyButton_zhizunGift_Android;
    [SerializeField] Button elseBuyButton_zhizunGift_Android;

	/// <summary>
	/// Set by ShowGiftItem(IAPinfo) and read by its buy listener when clicked, not when the
	/// listener is added.
	/// </summary>
	[NonSerialized]public CLpurchaseManager.CLproduct productGift;
    Dictionary<string, Sprite> spriteDic;
	/// <summary>
	/// Returns the serialized store-gift button itself, so callers share its listeners and
	/// interactable state.
	/// </summary>
	public Button getBuyButton_gift () {
		return buyButton_gift;
	}

    /// <summary>
    /// The Android gift last passed to one of the four Android gift methods. It is null until one
    /// of them runs, and until then the purchase handler in Start matches nothing.
    /// </summary>
    IapAndroidData.IpaAndroidItem curItem;
    CLsaveData.SaleDetails saleDetails;

    /// <summary>
    /// Maps Android item labels to sprites. Several labels share a sprite; for example chaozhiGift
    /// and haohuaGift both use index 8. Dictionary.Add throws on a repeated key, so each label may
    /// appear only once.
    /// </summary>
    void initSpriteDic()
    {
        spriteDic = new Dictionary<string, Sprite>();
        spriteDic.Add("xinshouGift", imageArr[7]);
        spriteDic.Add("chaozhiGift", imageArr[8]);
        spriteDic.Add("ganenGift", imageArr[11]);
        spriteDic.Add("zhizunGift", imageArr[9]);
        spriteDic.Add("haohuaGift", imageArr[8]);
        spriteDic.Add("wangzheGift", imageArr[10]);
        spriteDic.Add("meiriGift", imageArr[12]);

        spriteDic.Add("coin_2000", imageArr[0]);
        spriteDic.Add("coin_6000", imageArr[1]);
        spriteDic.Add("coin_30000", imageArr[3]);
        spriteDic.Add("coin_60000", imageArr[4]);

        spriteDic.Add("yongjiukaimenfanbei", imageArr[13]);
        spriteDic.Add("yongjiurenwufabei", imageArr[5]);
        spriteDic.Add("renwuwuxian", imageArr[5]);
        spriteDic.Add("zunguitequan", imageArr[10]);
    }
	/// <summary>
	/// Builds the sprite map here, ahead of Start, so ShowGiftItem(IpaAndroidItem) can look up
	/// labels.
	/// </summary>
	void Awake () {
        initSpriteDic();
	}

	// Use this for initialization
	void Start () {
		// The sale marker starts hidden on every entry.
		saleObj.SetActive (false);


        // Subscribes once per entry, with no unsubscribe here. When the succeeded item's label
        // equals curItem's, the handler locks the buttons of all four Android panels, not only the
        // visible one.
        AndroidPurchaseCtrl.getInstance().OnPurchaseSucceeded += delegate(IapAndroidData.IpaAndroidItem item) {
            // The null check covers an entry that has shown no Android gift yet.
            if(curItem!=null && curItem.label==item.label)
            {
                messageBuyButton_elseGift_Android.interactable = false;
                elseBuyButton_elseGift_Android.interactable = false;

                messageBuyButton_chaozhiGift_Android.interactable = false;
                elseBuyButton_chaozhiGift_Android.interactable = false;

                messageBuyButton_wangzheGift_Android.interactable = false;
                elseBuyButton_wangzheGift_Android.interactable = false;

                messageBuyButton_zhizunGift_Android.interactable = false;
                elseBuyButton_zhizunGift_Android.interactable = false;

            }
        };
    }

    /// <summary>
    /// Android coin entry. index picks the icon from imageArr directly, and the price text is the
    /// item's price followed by 元.
    /// </summary>
    public void ShowCoinItem(IapAndroidData.IpaAndroidItem item,int index)
    {
        coinsItemObj.SetActive(true);
        giftsItemObj.SetActive(false);

        coinIcon.sprite = imageArr[index];

        coinNum.text = "x" + item.coin;
        priceText_coin.text = item.price + "元";

        // Listeners accumulate: each call to this method adds one more and none are removed, so
        // showing twice on the same entry makes one click start two payments. The same holds for
        // every Show method below.
        buyButton_coin.onClick.AddListener(() =>
        {
            // Payment is asynchronous, and only a true result reports the purchase, with false as
            // the second AndroidPaySuc argument. The button sound plays at once, not after the
            // callback.
            TalkwebSdkCtrl.getInstance().talkWebSdkPay(item.payCode, (bool ret) =>{

                if (ret)
                {
                    AndroidPurchaseCtrl.getInstance().AndroidPaySuc(item.label, false);
                }

            });
            Game.GetInstance().PlayDefaultButtonSound();
        });
    }

	/// <summary>
	/// Store coin entry. The amount comes from the first element of iapInfo.items, so an empty
	/// items list throws. The price text is the store's localized price string.
	/// </summary>
	public void ShowCoinItem (CLpurchaseManager.IAPinfo iapInfo) {

        productCoin = iapInfo.product;
		coinsItemObj.SetActive (true);
		giftsItemObj.SetActive (false);
        giftsItemObj_Android.SetActive(false);

        coinIcon.sprite = imageArr [iapInfo.iconIdx];

        coinNum.text = "x" + iapInfo.items[0].ItemAmount;
        priceText_coin.text = productCoin.GetLocalizedPriceString ();

        buyButton_coin.onClick.AddListener(()=>{
            Game.GetInstance().purchaseManager.StartPurchase (productCoin);
            Game.GetInstance().PlayDefaultButtonSound();
        });
	}



    /// <summary>
    /// Android generic gift. spriteDic[item.label] throws KeyNotFoundException for a label not
    /// added in initSpriteDic. This method turns its own panel on but leaves the chaozhi, wangzhe
    /// and zhizun panels untouched.
    /// </summary>
    public void ShowGiftItem(IapAndroidData.IpaAndroidItem item)
    {
        curItem = item;
        coinsItemObj.SetActive(false);
        giftsItemObj.SetActive(false);

        giftsItemObj_Android.SetActive(true);


        priceText_gift_Android.text = "" + item.price;
        giftName_Android.text = item.name;
        giftDescribe_Android.text = item.description;
        giftIcon_Android.sprite = spriteDic[item.label];

        // Both buttons start disabled when AndroidGiftIsBuy reports the label as already bought.
        messageBuyButton_elseGift_Android.interactable = !AndroidPurchaseCtrl.getInstance().AndroidGiftIsBuy(item.label);
        elseBuyButton_elseGift_Android.interactable = !AndroidPurchaseCtrl.getInstance().AndroidGiftIsBuy(item.label);
           

        // SDK route: the buttons lock only after a successful payment callback.
        messageBuyButton_elseGift_Android.onClick.AddListener(() =>
        {
            TalkwebSdkCtrl.getInstance().talkWebSdkPay(item.payCode, (bool ret) =>
               {

                   if (ret)
                   {
                       AndroidPurchaseCtrl.getInstance().AndroidPaySuc(item.label, false);
                       messageBuyButton_elseGift_Android.interactable = false;
                       elseBuyButton_elseGift_Android.interactable = false;
                   }

               });
            Game.GetInstance().PlayDefaultButtonSound();
        });

        // Other route: reports success at once with true as the second argument, without calling
        // the SDK, and locks both buttons immediately.
        elseBuyButton_elseGift_Android.onClick.AddListener(() =>
        {
            AndroidPurchaseCtrl.getInstance().AndroidPaySuc(item.label,true);

            messageBuyButton_elseGift_Android.interactable = false;
            elseBuyButton_elseGift_Android.interactable = false;

            Game.GetInstance().PlayDefaultButtonSound();
        });
    }

    /// <summary>
    /// Same flow as ShowGiftItem(IpaAndroidItem), but on the chaozhi panel, which has no text or
    /// icon fields to fill; every other panel is switched off.
    /// </summary>
    public void ShowChaoZhiGiftItem(IapAndroidData.IpaAndroidItem item)
    {
        curItem = item;
        coinsItemObj.SetActive(false);
        giftsItemObj.SetActive(false);
        giftsItemObj_Android.SetActive(false);
        chaozhiGiftsItemObj_Android.SetActive(true);
        wangzheGiftsItemObj_Android.SetActive(false);
        zhizunGiftsItemObj_Android.SetActive(false);

        messageBuyButton_chaozhiGift_Android.interactable = !AndroidPurchaseCtrl.getInstance().AndroidGiftIsBuy(item.label);
        elseBuyButton_chaozhiGift_Android.interactable = !AndroidPurchaseCtrl.getInstance().AndroidGiftIsBuy(item.label);


        messageBuyButton_chaozhiGift_Android.onClick.AddListener(() =>
        {
            TalkwebSdkCtrl.getInstance().talkWebSdkPay(item.payCode, (bool ret) =>
            {

                if (ret)
                {
                    AndroidPurchaseCtrl.getInstance().AndroidPaySuc(item.label, false);

                    messageBuyButton_chaozhiGift_Android.interactable = false;
                    elseBuyButton_chaozhiGift_Android.interactable = false;
                }
            });
            Game.GetInstance().PlayDefaultButtonSound();
        });

        elseBuyButton_chaozhiGift_Android.onClick.AddListener(() =>
        {
            AndroidPurchaseCtrl.getInstance().AndroidPaySuc(item.label, true);

            messageBuyButton_chaozhiGift_Android.interactable = false;
            elseBuyButton_chaozhiGift_Android.interactable = false;

            Game.GetInstance().PlayDefaultButtonSound();
        });
    }

    /// <summary>
    /// Same two-button pattern, on the wangzhe panel.
    /// </summary>
    public void ShowWangzheGiftItem(IapAndroidData.IpaAndroidItem item)
    {
        curItem = item;
        coinsItemObj.SetActive(false);
        giftsItemObj.SetActive(false);
        giftsItemObj_Android.SetActive(false);
        chaozhiGiftsItemObj_Android.SetActive(false);
        wangzheGiftsItemObj_Android.SetActive(true);
        zhizunGiftsItemObj_Android.SetActive(false);


        messageBuyButton_wangzheGift_Android.interactable = !AndroidPurchaseCtrl.getInstance().AndroidGiftIsBuy(item.label);
        elseBuyButton_wangzheGift_Android.interactable = !AndroidPurchaseCtrl.getInstance().AndroidGiftIsBuy(item.label);

        messageBuyButton_wangzheGift_Android.onClick.AddListener(() =>
        {
            TalkwebSdkCtrl.getInstance().talkWebSdkPay(item.payCode, (bool ret) =>
            {

                if (ret)
                {
                    AndroidPurchaseCtrl.getInstance().AndroidPaySuc(item.label, false);

                    messageBuyButton_wangzheGift_Android.interactable = false;
                    elseBuyButton_wangzheGift_Android.interactable = false;
                }
            });

            Game.GetInstance().PlayDefaultButtonSound();
        });

        elseBuyButton_wangzheGift_Android.onClick.AddListener(() =>
        {
            AndroidPurchaseCtrl.getInstance().AndroidPaySuc(item.label, true);

            messageBuyButton_wangzheGift_Android.interactable = false;
            elseBuyButton_wangzheGift_Android.interactable = false;

            Game.GetInstance().PlayDefaultButtonSound();
        });
    }

    /// <summary>
    /// Same two-button pattern, on the zhizun panel.
    /// </summary>
    public void ShowZhizunGiftItem(IapAndroidData.IpaAndroidItem item)
    {
        curItem = item;
        coinsItemObj.SetActive(false);
        giftsItemObj.SetActive(false);
        giftsItemObj_Android.SetActive(false);
        chaozhiGiftsItemObj_Android.SetActive(false);
        wangzheGiftsItemObj_Android.SetActive(false);
        zhizunGiftsItemObj_Android.SetActive(true);

        messageBuyButton_zhizunGift_Android.interactable = !AndroidPurchaseCtrl.getInstance().AndroidGiftIsBuy(item.label);
        elseBuyButton_zhizunGift_Android.interactable = !AndroidPurchaseCtrl.getInstance().AndroidGiftIsBuy(item.label);


        messageBuyButton_zhizunGift_Android.onClick.AddListener(() =>
        {
            TalkwebSdkCtrl.getInstance().talkWebSdkPay(item.payCode, (bool ret) =>
            {

                if (ret)
                {
                    AndroidPurchaseCtrl.getInstance().AndroidPaySuc(item.label, false);
                    messageBuyButton_zhizunGift_Android.interactable = false;
                    elseBuyButton_zhizunGift_Android.interactable = false;
                }
            });

            Game.GetInstance().PlayDefaultButtonSound();
        });

        elseBuyButton_zhizunGift_Android.onClick.AddListener(() =>
        {
            AndroidPurchaseCtrl.getInstance().AndroidPaySuc(item.label, true);
            messageBuyButton_zhizunGift_Android.interactable = false;
            elseBuyButton_zhizunGift_Android.interactable = false;

            Game.GetInstance().PlayDefaultButtonSound();
        });

    }





	/// <summary>
	/// Store gift entry. The name and description are localization keys resolved through
	/// LanguageManager.
	/// </summary>
	public void ShowGiftItem (CLpurchaseManager.IAPinfo iapInfo) {
        productGift = iapInfo.product;
		giftsItemObj.SetActive (true);
		coinsItemObj.SetActive (false);

		giftIcon.sprite = imageArr [iapInfo.iconIdx];
		// The icon's parent Image stays enabled only for the three listed product suffixes. For
		// any other suffix it is turned off, and nothing here turns it back on, which matters if
		// an entry is reused.
		if(iapInfo.productID_suffix!="connect_package1_6" && iapInfo.productID_suffix!="connect_package2_40" && iapInfo.productID_suffix!="connect_package3_128"){
			giftIcon.transform.parent.GetComponent<Image> ().enabled = false;
		}
		giftName.text = LanguageManager.Instance.GetTextValue(iapInfo.editorName);
		giftDescribe.text = LanguageManager.Instance.GetTextValue(iapInfo.describe);
		priceText_gift.text = productGift.GetLocalizedPriceString ();

        // A gift counts as bought when giftBuyState holds its suffix, and the button is then
        // disabled.
        buyButton_gift.interactable = !CLsaveData_tw.Instance.giftBuyState.ContainsKey (iapInfo.productID_suffix);

        // Reads productGift at click time, so the most recently shown gift is the one purchased.
        buyButton_gift.onClick.AddListener(()=>{
            Game.GetInstance().purchaseManager.StartPurchase (productGift);
            Game.GetInstance().PlayDefaultButtonSound();
        });
	}



	// Update is called once per frame
	void Update () {
		
	}
}
