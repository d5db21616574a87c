/*
 * Starts TalkingData analytics with a fixed app id and channel id, then registers an account keyed
 * by the device id and keeps it in one static field.
 */
using UnityEngine;

public class TdInterface : MonoBehaviour {

    /// <summary>
    /// 声明账户类
    /// </summary>
    private static TDGAAccount account;


    //初始化 talkingdata
    private static string appId = "YOUR_TALKINGDATA_APP_ID";
    private static string channelId = "android_1";

    /// <summary>
    /// 初始化数据
    /// </summary>
    public static void init()
    {
        print("talk data 数据初始化 appId = " + appId + ",channelId = " + channelId);
        TalkingDataGA.OnStart(appId, channelId);

    }



    public static void CreateAccount()
    {
        print("CreateAccount  userid = " + TalkingDataGA.GetDeviceId());
        // The device id is read again here, and this account replaces any earlier one.
        account = TDGAAccount.SetAccount(TalkingDataGA.GetDeviceId());
    }

}
