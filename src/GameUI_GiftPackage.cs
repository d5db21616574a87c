/*
 * Runs the gift-package purchase panel. Each gift button stores one Android purchase label and
 * sprite, shows the Android panel and slides it on screen through the animator's onscreen flag.
 * The two Android buy buttons act on whatever label the last ShowGift_ call stored, so a ShowGift_
 * method must run before either button is pressed. Closing clears the onscreen flag and returns
 * the game state to the start screen, and deactivating the object is left to Hide. _Start hides
 * the panel and registers every listener, so it must be called before use.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameUI_GiftPackage : MonoBehaviour
{

    [Header("Iphone")]
    [SerializeField]
    Animator giftAnimator;
    [SerializeField]
    Button buyButton;
    [SerializeField]
    Text buyButtonText;
    [SerializeField]
    Image titleImage;
    [SerializeField]
    Image giftImage;
    [SerializeField]
    GameObject thirdPayTip;
    [SerializeField]
    Sprite[] giftSprArr;
    [SerializeField]
    Sprite[] titleSprArr;

    [SerializeField,Header("Andriond")]
    Button MessageBuyButton_android;
    [SerializeField]
    Button ElseBuyButton_android;
    [SerializeField]
    Text buyButtonText_andriond;
    [SerializeField]
    Image giftImage_andriond;
    [SerializeField]
    Sprite[] SprArr_androind;

	[Header("else")]
    [SerializeField]
    GameObject iosGiftPanel;
    [SerializeField]
    GameObject androindGiftPanel;
    [SerializeField]
    Button giftButton_xs;
    [SerializeField]
    Button giftButton_cz;
    [SerializeField]
    Button giftButton_zungui;
    [SerializeField]
    Button giftButton_haohua;
    [SerializeField]
    Button giftButton_ganen;
    [SerializeField]
    Button giftButton_meiri;

    CLpurchaseManager.IAPinfo curIapinfo;

    /// <summary>
    /// Label of the gift picked by the last ShowGift_ call. Both buy handlers read it when clicked,
    /// not when they were registered.
    /// </summary>
    IapAndroidData.IapAndroidLabel curIapAndroidLabel;

    string productID_xs = "connect_package1_6_2";
    string productID_cz = "connect_package2_40_2";

    /// <summary>
    /// Each call adds another copy of every listener, since listeners are only ever added here.
    /// </summary>
    public void _Start() {
        Hide();
        MessageBuyButton_android.onClick.AddListener(new UnityEngine.Events.UnityAction(() =>
        {
			// Looks up the pay code for the current label and starts the payment. Everything in
			// the success branch runs from the payment callback, so none of it happens when ret is
			// false.
			var tempIpaAndroidItem = GameManager.GetInstance().iapAndroidData.getIpaAndroidItem(curIapAndroidLabel);
			Game.GetInstance ().PlayDefaultButtonSound ();
			TalkwebSdkCtrl.getInstance().talkWebSdkPay(tempIpaAndroidItem.payCode,(bool ret)=>{
			    if(ret){
			        // Reports the purchase with false as the second argument and disables both buy
			        // buttons so this opening cannot buy again. It then closes without a second
			        // click sound, because one already played above.
			        AndroidPurchaseCtrl.getInstance().AndroidPaySuc(curIapAndroidLabel, false);
			        MessageBuyButton_android.interactable = false;
			        ElseBuyButton_android.interactable = false;
			        OnGiftPackageCloseButtonPressed(false);
			    }
			});
        }));

        ElseBuyButton_android.onClick.AddListener(new UnityEngine.Events.UnityAction(() => {
            // Calls AndroidPaySuc at once with true, with no payment call in between, and leaves
            // the panel open.
            AndroidPurchaseCtrl.getInstance().AndroidPaySuc(curIapAndroidLabel, true);
            Game.GetInstance().PlayDefaultButtonSound();
            MessageBuyButton_android.interactable = false;
            ElseBuyButton_android.interactable = false;
        }));

        giftButton_xs.onClick.AddListener(new UnityEngine.Events.UnityAction(() =>
        {
            ShowGift_xs();
        }));

        giftButton_zungui.onClick.AddListener(new UnityEngine.Events.UnityAction(() =>
        {
            ShowGift_zungui();
        }));

        giftButton_haohua.onClick.AddListener(new UnityEngine.Events.UnityAction(() =>
        {
            ShowGift_haohua();
        }));

        giftButton_ganen.onClick.AddListener(new UnityEngine.Events.UnityAction(() =>
        {
            ShowGift_ganen();
        }));

        giftButton_meiri.onClick.AddListener(new UnityEngine.Events.UnityAction(() =>
        {
            ShowGift_meiri();
        }));
    }


    /// <summary>
    /// Every ShowGift_ method uses the same order. It re-enables both buy buttons, which an earlier
    /// purchase may have disabled, and stores the label. It makes the start screen the close target
    /// and switches to the gift state. It then activates the object and sets the animator flag.
    /// </summary>
    public void ShowGift_xs()
    {
        MessageBuyButton_android.interactable =true;
        ElseBuyButton_android.interactable = true;

        curIapAndroidLabel = IapAndroidData.IapAndroidLabel.xinshouGift;
        Game.GetInstance().gameUI_settings.SetCloseGameState(Game.e_gameState.StartScreen);
        Game.GetInstance().SetGameState(Game.e_gameState.GiftPackage);
        Game.GetInstance().PlayDefaultButtonSound();

        gameObject.SetActive(true);
        iosGiftPanel.SetActive(false);
        androindGiftPanel.SetActive(true);
        giftAnimator.SetBool("onscreen", true);

        // The sprite index differs per gift: 3 here, 4 for zungui, 1 for haohua, 0 for ganen and 2
        // for meiri. SprArr_androind therefore needs at least five entries in that order.
        giftImage_andriond.sprite = SprArr_androind[3];
    }

    public void ShowGift_cz()
    {
        print("");
    }
    public void ShowGift_zungui()
    {
        MessageBuyButton_android.interactable = true;
        ElseBuyButton_android.interactable = true;

        curIapAndroidLabel = IapAndroidData.IapAndroidLabel.zunguitequan;
        Game.GetInstance().gameUI_settings.SetCloseGameState(Game.e_gameState.StartScreen);
        Game.GetInstance().SetGameState(Game.e_gameState.GiftPackage);
        Game.GetInstance().PlayDefaultButtonSound();

        gameObject.SetActive(true);
        iosGiftPanel.SetActive(false);
        androindGiftPanel.SetActive(true);
        giftAnimator.SetBool("onscreen", true);

        giftImage_andriond.sprite = SprArr_androind[4];
    }
    public void ShowGift_haohua()
    {
        MessageBuyButton_android.interactable = true;
        ElseBuyButton_android.interactable = true;

        curIapAndroidLabel = IapAndroidData.IapAndroidLabel.haohuaGift;
        Game.GetInstance().gameUI_settings.SetCloseGameState(Game.e_gameState.StartScreen);
        Game.GetInstance().SetGameState(Game.e_gameState.GiftPackage);
        Game.GetInstance().PlayDefaultButtonSound();

        gameObject.SetActive(true);
        iosGiftPanel.SetActive(false);
        androindGiftPanel.SetActive(true);
        giftAnimator.SetBool("onscreen", true);

        giftImage_andriond.sprite = SprArr_androind[1];
    }
    public void ShowGift_ganen()
    {
        MessageBuyButton_android.interactable = true;
        ElseBuyButton_android.interactable = true;

        curIapAndroidLabel = IapAndroidData.IapAndroidLabel.ganenGift;
        Game.GetInstance().gameUI_settings.SetCloseGameState(Game.e_gameState.StartScreen);
        Game.GetInstance().SetGameState(Game.e_gameState.GiftPackage);
        Game.GetInstance().PlayDefaultButtonSound();

        gameObject.SetActive(true);
        iosGiftPanel.SetActive(false);
        androindGiftPanel.SetActive(true);
        giftAnimator.SetBool("onscreen", true);

        giftImage_andriond.sprite = SprArr_androind[0];
    }
    public void ShowGift_meiri()
    {
        MessageBuyButton_android.interactable = true;
        ElseBuyButton_android.interactable = true;

        curIapAndroidLabel = IapAndroidData.IapAndroidLabel.meiriGift;
        Game.GetInstance().gameUI_settings.SetCloseGameState(Game.e_gameState.StartScreen);
        Game.GetInstance().SetGameState(Game.e_gameState.GiftPackage);
        Game.GetInstance().PlayDefaultButtonSound();

        gameObject.SetActive(true);
        iosGiftPanel.SetActive(false);
        androindGiftPanel.SetActive(true);
        giftAnimator.SetBool("onscreen", true);

        giftImage_andriond.sprite = SprArr_androind[2];
    }


    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Only forwards to Hide. The close handler below never deactivates the object itself; it only
    /// clears the onscreen flag.
    /// </summary>
    private void onDisappearAnimationCompleted()
    {
        Hide();
    }

    /// <summary>
    /// The sound and the animator change happen only while onscreen is set, so a repeated close is
    /// silent. The state still goes to the start screen on every call.
    /// </summary>
    public void OnGiftPackageCloseButtonPressed (bool playSound = true)
    {
        if (giftAnimator.GetBool ("onscreen")) {
			if (playSound) {
				Game.GetInstance ().PlayDefaultButtonSound ();
			}
            giftAnimator.SetBool("onscreen", false);
        }
        Game.GetInstance().SetGameState (Game.e_gameState.StartScreen);
    }
}
