using System;
using System.Collections.Generic;
using Dratavex.Ads;
using UnityEngine;

/// <summary>
/// Shows video ads and interstitials through an ad network picked by weight, and hands the
/// network's answer back to the caller. Networks answer through HandleShowVideoAdResult and
/// HandleInterstitialClose; native plugins do so by UnitySendMessage to this object.
/// </summary>
public class AdsManager : MonoBehaviour
{
    private const string KEY_adsGameStartCount = "adsGameStartCount";

    private static AdsManager _instance;

    // Weight of each network, indexed by AdsType.
    public int[] adsWeights = new int[] { 1, 1, 1 };

    // Interstitials are shown once this many games have been started.
    public int interstitialMinGameStarts = 3;

    // 广告礼包: currency name, amount, and random spread in percent.
    public string lbjl_type_1 = "Gold";
    public int lbjl_value_1 = 100;
    public int lbjl_probability_1 = 15;
    public string lbjl_type_2 = "Gold";
    public int lbjl_value_2 = 200;
    public int lbjl_probability_2 = 15;
    public string lbjl_type_3 = "Gold";
    public int lbjl_value_3 = 300;
    public int lbjl_probability_3 = 15;

    private UnityAds unityAds = new UnityAds();
    private ChanceAds chanceAds = new ChanceAds();
    private AppLovinAds appLovinAds = new AppLovinAds();

    private Action<bool> videoCallback;
    private Action<bool> interstitialCallback;

    public static AdsManager Instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;
        unityAds.Init();
        chanceAds.Init();
        appLovinAds.Init();
    }

    /// <summary>
    /// The callback gets true only when the video was watched to the end.
    /// </summary>
    public void ShowVideoAd(Action<bool> callback)
    {
        videoCallback = callback;
        switch (PickAds())
        {
            case AdsType.ChanceAds:
                chanceAds.ShowVideoAds();
                break;
            case AdsType.AppLovinAds:
                appLovinAds.ShowVideoAds();
                break;
            default:
                unityAds.ShowVideoAds();
                break;
        }
    }

    public void ShowGeneralInterstitial(Action<bool> callback, cpAdsMode mode)
    {
        interstitialCallback = callback;
        if (PlayerPrefs.GetInt(KEY_adsGameStartCount, 0) < interstitialMinGameStarts)
        {
            HandleInterstitialClose("Skipped");
            return;
        }
        Debug.Log("AdsManager interstitial on " + mode);
        switch (PickAds())
        {
            case AdsType.ChanceAds:
                chanceAds.ShowInterstitial();
                break;
            case AdsType.AppLovinAds:
                appLovinAds.ShowInterstitial();
                break;
            default:
                unityAds.ShowInterstitial();
                break;
        }
    }

    public void SaveAdsGameStartCout()
    {
        PlayerPrefs.SetInt(KEY_adsGameStartCount, PlayerPrefs.GetInt(KEY_adsGameStartCount, 0) + 1);
        PlayerPrefs.Save();
    }

    public void HandleShowVideoAdResult(string result)
    {
        Debug.Log("AdsManager video result " + result);
        Action<bool> callback = videoCallback;
        videoCallback = null;
        if (callback != null)
            callback(result == "Success");
    }

    public void HandleInterstitialClose(string result)
    {
        Action<bool> callback = interstitialCallback;
        interstitialCallback = null;
        if (callback != null)
            callback(result == "Success");
    }

    // Chance and AppLovin only call native iOS code, so elsewhere Unity Ads is the one network.
    private AdsType PickAds()
    {
        if (Application.platform != RuntimePlatform.IPhonePlayer)
            return AdsType.UnityAds;
        List<AdsEntity> networks = new List<AdsEntity>();
        for (int i = 0; i < adsWeights.Length; i++)
            networks.Add(new AdsEntity { Name = i, Weight = adsWeights[i] });
        return (AdsType)AdsRandomHelper.GetRandomList(networks, 1)[0].Name;
    }
}
