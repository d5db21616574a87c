/*
 * Adapts Unity Ads to the BaseAds interface and reports outcomes to AdsManager. Init initializes
 * the SDK on iPhone and prepares the show options. ShowVideoAds plays the "rewardedVideo"
 * placement or reports "Failed". Interstitials are not offered here, so ShowInterstitial always
 * reports "Failed".
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAds : BaseAds
{
	ShowOptions options;

	public UnityAds()
	{
	}

	public void Init()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			string gameId = AdConfiguration.unityAdGameId;
			if (Advertisement.isSupported && !Advertisement.isInitialized) {
				Advertisement.Initialize(gameId, false);
			}
		}
		// The options are built on every platform, so the callback is wired for any later show.
		options = new ShowOptions { resultCallback = AdCallbackhanler };
	}

	/// <summary>
	/// "Finished" is reported as "Success"; any other ShowResult, such as Skipped or Failed, is
	/// passed on by its enum name.
	/// </summary>
	private static System.Action<ShowResult> AdCallbackhanler = delegate (ShowResult result) {
		if (result.ToString() == "Finished")
		{
			AdsManager.Instance.HandleShowVideoAdResult("Success");
			return;
		}
		AdsManager.Instance.HandleShowVideoAdResult(result.ToString());
	};

	public void ShowVideoAds()
	{
		if (Advertisement.isInitialized && Advertisement.IsReady("rewardedVideo"))
		{
			Debug.Log("Unity Ads======>播放视频");
			Advertisement.Show("rewardedVideo", options);
		}
		else 
		{
			Debug.Log("Unity Ads======>视频还没有准备好");
			AdsManager.Instance.HandleShowVideoAdResult("Failed");
		}
	}

	public void ShowInterstitial()
	{
		Debug.Log("Unity Ads No Interstitial");
		AdsManager.Instance.HandleInterstitialClose("Failed");
	}
}
