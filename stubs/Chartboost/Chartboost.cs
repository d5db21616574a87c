// Stands in for the Chartboost SDK (ChartboostSDK): it is initialised with its prefab, which the game instantiates just
// before it subscribes, so each didInitialize subscriber hears success at once; a rewarded video asked to be cached is
// ready; one asked to be shown is shown at once, with nothing to see, and watched to the end: its events report it
// completed, then dismissed and closed.
using System;
using UnityEngine;

namespace ChartboostSDK
{
	public class CBLocation
	{
		public static readonly CBLocation Default = new CBLocation();

		public override string ToString()
		{
			return "Default";
		}
	}

	public enum CBImpressionError { }

	public static class Chartboost
	{
		private static bool cached;

		public static event Action<bool> didInitialize
		{
			add { value(true); }
			remove { }
		}
		public static event Action<CBLocation> didCloseRewardedVideo;
		public static event Action<CBLocation, int> didCompleteRewardedVideo;
		public static event Action<CBLocation> didDismissRewardedVideo;
#pragma warning disable 0067
		public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
#pragma warning restore 0067

		public static bool hasRewardedVideo(CBLocation location)
		{
			return cached;
		}

		public static void showRewardedVideo(CBLocation location)
		{
			Debug.Log("Chartboost: show rewarded video at " + location + ", watched to the end");
			if (didCompleteRewardedVideo != null) didCompleteRewardedVideo(location, 0);
			if (didDismissRewardedVideo != null) didDismissRewardedVideo(location);
			if (didCloseRewardedVideo != null) didCloseRewardedVideo(location);
		}

		public static void setShouldRequestInterstitialsInFirstSession(bool shouldRequest)
		{
		}

		public static void setShouldPrefetchVideoContent(bool shouldPrefetch)
		{
		}

		public static void cacheRewardedVideo(CBLocation location)
		{
			Debug.Log("Chartboost: cache rewarded video at " + location);
			cached = true;
		}
	}
}
