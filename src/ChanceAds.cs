/*
 * Wraps three native Chance functions linked into the iOS player. Each public method forwards to
 * its native counterpart only when running on RuntimePlatform.IPhonePlayer. Elsewhere Init does
 * nothing, and the show methods only log a message.
 */
using System.Runtime.InteropServices;

using UnityEngine;

public class ChanceAds : BaseAds
{

	/// <summary>
	/// "__Internal" resolves against the iOS player binary, hence the platform checks.
	/// </summary>
	[DllImport("__Internal")]
	private static extern void _InitChance();

	[DllImport("__Internal")]
	private static extern void _showChanceVideoAd();

	[DllImport("__Internal")]
	private static extern void _showChanceInterstitial();
	

	public ChanceAds()
	{
	}

	public void Init()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Debug.LogError("Unity  畅思插 Init");
			_InitChance();	
		}
	}

	public void ShowVideoAds()
	{
		Debug.Log("ShowVideoAds====>畅思视频广告接口的调用");
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Debug.LogError("Unity Show 畅思 Video Ad");
			_showChanceVideoAd();
		}
	}

	public void ShowInterstitial()
	{
		Debug.Log("ShowVideoAds====>畅思插屏广告接口的调用");
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Debug.LogError("Unity Show  畅思插 Interstitial");
			_showChanceInterstitial();
		}
	}	
}
