/*
 * Shows rewarded video ads from Unity Ads and Chartboost, rotating between them and pausing the
 * game while one plays. Start registers the enabled providers and shuffles them. ShowAd walks the
 * list from where the last call stopped, shows the first ready ad and stores the caller's success,
 * skip and fail callbacks. Each provider's result handler restores the time scale and runs the
 * matching callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
public class CLadManager : MonoBehaviour
{
	public delegate void AdResultAction();

	public enum e_adLocation
	{
		EndGame,
		Continue,
		Refuel,
		Repair
	}

	private enum e_adProvider
	{
		UnityAds,
		Chartboost
	}

	private bool unityAdsEnabled = true;

	private bool chartboostEnabled = true;

	/// <summary>
	/// Unity Ads is added twice, so when both providers are enabled it takes two of every three
	/// turns in the rotation.
	/// </summary>
	private List<CLadManager.e_adProvider> adProviders;

	/// <summary>
	/// Kept across ShowAd calls so each call resumes the rotation after the provider last tried.
	/// </summary>
	private int nextAdProviderIndex;

	public GameObject prefab_chartBoost;

	private CLadManager.AdResultAction successCallback;

	private CLadManager.AdResultAction skipCallback;

	private CLadManager.AdResultAction failCallback;

	private GameObject chartBoost;

	/// <summary>
	/// True from ShowAd until a result handler runs; setAdInProgress uses it to act only on
	/// changes.
	/// </summary>
	private bool adInProgress;

	private float oldTimeScale;

	public void Start()
	{
		this.adProviders = new List<CLadManager.e_adProvider>(5);
		if (this.chartboostEnabled)
		{
			Debug.Log("Instantiating ChartBoost Prefab");
			this.chartBoost = UnityEngine.Object.Instantiate<GameObject>(this.prefab_chartBoost);
			// Chartboost reports results through these static events rather than a per-show
			// callback, so the stored callbacks decide what each event triggers.
			ChartboostSDK.Chartboost.didInitialize += new Action<bool>(this.didInitialise_ChartBoost);
			ChartboostSDK.Chartboost.didCloseRewardedVideo += new Action<ChartboostSDK.CBLocation>(this.didCloseRewardedVideo_ChartBoost);
			ChartboostSDK.Chartboost.didCompleteRewardedVideo += new Action<ChartboostSDK.CBLocation, int>(this.didCompleteRewardedVideo_ChartBoost);
			ChartboostSDK.Chartboost.didDismissRewardedVideo += new Action<ChartboostSDK.CBLocation>(this.didDismissRewardedVideo_ChartBoost);
			ChartboostSDK.Chartboost.didFailToLoadRewardedVideo += new Action<ChartboostSDK.CBLocation, ChartboostSDK.CBImpressionError>(this.didFailToLoadRewardedVideo_ChartBoost);
			this.adProviders.Add(CLadManager.e_adProvider.Chartboost);
		}
		if (this.unityAdsEnabled && Advertisement.isSupported && !Advertisement.isInitialized)
		{
			string gameId = "YOUR_UNITY_ADS_GAME_ID";
			Debug.Log("Initialising Unity Ads");
			Advertisement.Initialize(gameId, false);
			this.adProviders.Add(CLadManager.e_adProvider.UnityAds);
			this.adProviders.Add(CLadManager.e_adProvider.UnityAds);
		}
		// Sorting on a random key shuffles the list, so the starting provider varies between
		// sessions.
		if (this.adProviders.Count > 1)
		{
			this.adProviders = (from x in this.adProviders
			orderby UnityEngine.Random.value
			select x).ToList<CLadManager.e_adProvider>();
		}
		this.adInProgress = false;
	}

	private void setAdInProgress(bool _adInProgress)
	{
		// The time scale is saved only on the false-to-true change, so a repeated true call cannot
		// overwrite the saved value with 0.
		if (_adInProgress && !this.adInProgress)
		{
			this.oldTimeScale = Time.timeScale;
			Time.timeScale = 0f;
		}
		else if (!_adInProgress && this.adInProgress)
		{
			Time.timeScale = this.oldTimeScale;
		}
		this.adInProgress = _adInProgress;
	}

	public bool IsAdInProgress()
	{
		return this.adInProgress;
	}

	private string stringForLocation(CLadManager.e_adLocation adLocation)
	{
		// Each location has its own placement name; a value outside the enum falls back to
		// "rewardedVideo".
		switch (adLocation)
		{
		case CLadManager.e_adLocation.EndGame:
			return "endGame";
		case CLadManager.e_adLocation.Continue:
			return "continue";
		case CLadManager.e_adLocation.Refuel:
			return "refuel";
		case CLadManager.e_adLocation.Repair:
			return "repair";
		}
		return "rewardedVideo";
	}

	private bool isAdReady(CLadManager.e_adProvider adProvider, CLadManager.e_adLocation location)
	{
		// Returns false while this component is disabled. The Chartboost check ignores the
		// location and always queries the default location.
		if (!base.enabled)
		{
			return false;
		}
		switch (adProvider)
		{
		case CLadManager.e_adProvider.UnityAds:
			return Advertisement.IsReady(this.stringForLocation(location));
		case CLadManager.e_adProvider.Chartboost:
			Debug.Log("ChartBoost: hasRewardedVideo=" + ChartboostSDK.Chartboost.hasRewardedVideo(ChartboostSDK.CBLocation.Default));
			return ChartboostSDK.Chartboost.hasRewardedVideo(ChartboostSDK.CBLocation.Default);
		default:
			return false;
		}
	}

	public bool ShowAd(CLadManager.e_adLocation location, CLadManager.AdResultAction _successCallback, CLadManager.AdResultAction _skipCallback, CLadManager.AdResultAction _failCallback)
	{
		bool adShown = false;
		// Tries each provider at most once, advancing the index even past providers that are not
		// ready. For example, with [Unity, Chartboost, Unity] and index 1, a call checks
		// Chartboost, then index 2, then index 0. It returns false with the game unpaused when
		// none is ready or the list is empty.
		for (int i = 0; i < this.adProviders.Count && !adShown; i++)
		{
			CLadManager.e_adProvider adProvider = this.adProviders[this.nextAdProviderIndex];
			this.nextAdProviderIndex = (this.nextAdProviderIndex + 1) % this.adProviders.Count;
			if (this.isAdReady(adProvider, location))
			{
				adShown = true;
				this.successCallback = _successCallback;
				this.skipCallback = _skipCallback;
				this.failCallback = _failCallback;
				// Time is paused before the ad starts and restored by whichever result handler
				// runs.
				this.setAdInProgress(true);
				switch (adProvider)
				{
				case CLadManager.e_adProvider.UnityAds:
					Advertisement.Show(this.stringForLocation(location), new ShowOptions
					{
						resultCallback = new Action<ShowResult>(this.handleAdResult_UnityAds)
					});
					break;
				case CLadManager.e_adProvider.Chartboost:
					ChartboostSDK.Chartboost.showRewardedVideo(ChartboostSDK.CBLocation.Default);
					break;
				}
			}
		}
		return adShown;
	}

	private void clearCallbacks()
	{
		this.successCallback = null;
		this.skipCallback = null;
		this.failCallback = null;
	}

	private void handleAdResult_UnityAds(ShowResult result)
	{
		this.setAdInProgress(false);
		// Finished runs success, Skipped runs skip, and Failed or any other value runs fail; the
		// callbacks are cleared in every case.
		switch (result)
		{
		case ShowResult.Finished:
			if (this.successCallback != null)
			{
				this.successCallback();
			}
			this.clearCallbacks();
			break;
		case ShowResult.Skipped:
			if (this.skipCallback != null)
			{
				this.skipCallback();
			}
			this.clearCallbacks();
			break;
		case ShowResult.Failed:
		default:
			if (this.failCallback != null)
			{
				this.failCallback();
			}
			this.clearCallbacks();
			break;
		}
	}

	private void didInitialise_ChartBoost(bool status)
	{
		Debug.Log("didInitialise_ChartBoost: " + status);
		// Requests prefetching and caches a rewarded video at the default location, so
		// hasRewardedVideo can become true.
		ChartboostSDK.Chartboost.setShouldRequestInterstitialsInFirstSession(true);
		ChartboostSDK.Chartboost.setShouldPrefetchVideoContent(true);
		ChartboostSDK.Chartboost.cacheRewardedVideo(ChartboostSDK.CBLocation.Default);
	}

	/// <summary>
	/// A close counts as a skip. Callbacks are cleared only when a skip callback was set.
	/// </summary>
	private void didCloseRewardedVideo_ChartBoost(ChartboostSDK.CBLocation location)
	{
		Debug.Log("didCloseRewardedVideo_ChartBoost: " + location);
		this.setAdInProgress(false);
		if (this.skipCallback != null)
		{
			Debug.Log("Calling SKIP callback");
			this.skipCallback();
			this.clearCallbacks();
		}
	}

	/// <summary>
	/// Only logs; success is signalled from the dismiss event instead.
	/// </summary>
	private void didCompleteRewardedVideo_ChartBoost(ChartboostSDK.CBLocation location, int reward)
	{
		Debug.Log("didCompleteRewardedVideo_ChartBoost: " + location + " reward=" + reward);
	}

	/// <summary>
	/// A dismissal counts as success, and clears the callbacks when a success callback was set.
	/// </summary>
	private void didDismissRewardedVideo_ChartBoost(ChartboostSDK.CBLocation location)
	{
		Debug.Log("didDismissRewardedVideo_ChartBoost: " + location);
		this.setAdInProgress(false);
		if (this.successCallback != null)
		{
			Debug.Log("Calling SUCCESS callback");
			this.successCallback();
			this.clearCallbacks();
		}
	}

	private void didFailToLoadRewardedVideo_ChartBoost(ChartboostSDK.CBLocation location, ChartboostSDK.CBImpressionError error)
	{
		Debug.Log("didFailToLoadRewardedVideo_ChartBoost: " + location + " error=" + error);
		// A load failure also runs setAdInProgress(false). This changes nothing if no ad was
		// showing, because the time scale is restored only on a true-to-false change.
		this.setAdInProgress(false);
		if (this.failCallback != null)
		{
			Debug.Log("Calling FAIL callback");
			this.failCallback();
			this.clearCallbacks();
		}
	}
}
