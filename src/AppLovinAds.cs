/*
 * Wraps three native AppLovin functions for the iOS player. Each public method calls its native
 * counterpart only on RuntimePlatform.IPhonePlayer. On other platforms Init does nothing, and the
 * show methods only log.
 */
using System.Runtime.InteropServices;

using UnityEngine;


public class AppLovinAds : BaseAds
{
	/// <summary>
	/// "__Internal" binds to code linked into the iOS player itself, which is why every call is
	/// behind a platform check.
	/// </summary>
	[DllImport("__Internal")]
	private static extern void _InitAL();

	[DllImport("__Internal")]
	private static extern void _showALVideoAd();

	[DllImport("__Internal")]
	private static extern void _showALInterstitial();
	

	public AppLovinAds()
	{
	}

	public void Init()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Debug.LogError("Unity  AppLovin Init");
			_InitAL();	
		}
	}

	public void ShowVideoAds()
	{
		Debug.Log("ShowVideoAds====>AppLovin视频广告接口的调用");
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Debug.LogError("Unity Show  AppLovin Video");
			_showALVideoAd();
		}
	}

	public void ShowInterstitial()
	{
		Debug.Log("ShowVideoAds====>AppLovin插屏广告接口的调用");
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Debug.LogError("Unity Show  AppLovin Interstitial");
			_showALInterstitial();
		}
	}	
}
