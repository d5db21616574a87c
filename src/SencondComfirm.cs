/*
 * Shows a purchase confirmation for one Android purchase label, with an image and price chosen for
 * that label, and reports the outcome through payCb. ShowSencondComfirm must run before the buy or
 * close button is used. Both invoke payCb without a null check, and the buy button pays for the
 * label stored there.
 */
using UnityEngine;
using UnityEngine.UI;

public class SencondComfirm : MonoBehaviour {

    [SerializeField]
    Animator animator;
    [SerializeField]
    Sprite shoucikaimenSpr;
    [SerializeField]
    Sprite yongjiukaimenSpr;
    [SerializeField]
    Sprite linshiMissionRewardSpr;
    [SerializeField]
    Sprite yongjiuMissionRewardSpr;
    [SerializeField]
    Sprite missionWuxianSpr;
    [SerializeField]
    Sprite fuhuoSpr;
    [SerializeField]
    Sprite fengwujiutianSpr;
    [SerializeField]
    Button buyButton;
    [SerializeField]
    Image image;
    [SerializeField]
    Text price;

    IapAndroidData.IapAndroidLabel curIapAndroidLabel;
    public System.Action<bool> payCb;

    Game.e_gameState closeGameState;
    public void SetCloseGameState(Game.e_gameState _closeGameState)
    {
        closeGameState = _closeGameState;
    }
    /// <summary>
    /// Hides the panel, then adds the buy listener; a second call would add a second listener.
    /// </summary>
    public void _Start()
    {
        Hide();
        buyButton.onClick.AddListener(new UnityEngine.Events.UnityAction(() =>
        {
            var tempIpaAndroidItem = GameManager.GetInstance().iapAndroidData.getIpaAndroidItem(curIapAndroidLabel);
            Game.GetInstance().PlayDefaultButtonSound();
            // On success the purchase is reported, the button is disabled and the panel closes.
            // The close method calls payCb(false) itself, so on success payCb runs first with
            // false and then with true.
            TalkwebSdkCtrl.getInstance().talkWebSdkPay(tempIpaAndroidItem.payCode, (bool ret) =>
            {
                if (ret)
                {
                    AndroidPurchaseCtrl.getInstance().AndroidPaySuc(curIapAndroidLabel, false);
                    buyButton.interactable = false;
                    OnGiftPackageCloseButtonPressed(false);
                }
                payCb(ret);
            });

        }));
    }

    public bool IsActive()
    {
        return gameObject.activeInHierarchy;
    }
    public void ShowSencondComfirm(IapAndroidData.IapAndroidLabel label, System.Action<bool> payCb)
    {
        this.payCb = payCb;
        curIapAndroidLabel = label;
        buyButton.interactable = true;
        Game.GetInstance().PlayDefaultButtonSound();

        gameObject.SetActive(true);
        animator.SetBool("onscreen", true);
        // A label not listed here keeps whatever sprite the previous call left.
        switch (label)
        {
            case IapAndroidData.IapAndroidLabel.shoucikaimenfanbei:
                image.sprite = shoucikaimenSpr;
                break;
            case IapAndroidData.IapAndroidLabel.yongjiukaimenfanbei:
                image.sprite = yongjiukaimenSpr;
                break;
            case IapAndroidData.IapAndroidLabel.linshirenwufanbei:
                image.sprite = linshiMissionRewardSpr;
                break;
            case IapAndroidData.IapAndroidLabel.yongjiurenwufabei:
                image.sprite = yongjiuMissionRewardSpr;
                break;
            case IapAndroidData.IapAndroidLabel.fuhuo:
                image.sprite = fuhuoSpr;
                break;
            case IapAndroidData.IapAndroidLabel.renwuwuxian:
                image.sprite = missionWuxianSpr;
                break;
            case IapAndroidData.IapAndroidLabel.fengwujiutian:
                image.sprite = fengwujiutianSpr;
                break;
            default:
                break;
        }

        var tempIpaAndroidItem = GameManager.GetInstance().iapAndroidData.getIpaAndroidItem(curIapAndroidLabel);
        // Concatenating with string.Empty turns the price into text.
        price.text = string.Empty + tempIpaAndroidItem.price;


    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void onDisappearAnimationCompleted()
    {
        Hide();
    }

    /// <summary>
    /// payCb(false) runs on every call, even when the panel is already off screen. The sound and
    /// the animator change happen only while onscreen is set.
    /// </summary>
    public void OnGiftPackageCloseButtonPressed(bool playSound = true)
    {
        payCb(false);
        if (animator.GetBool("onscreen"))
        {
            if (playSound)
            {
                Game.GetInstance().PlayDefaultButtonSound();
            }
            animator.SetBool("onscreen", false);
        }
    }
}
