// Stands in for the Chartboost SDK (ChartboostSDK): a rewarded video is always ready, since an ad asked for is
// shown at once and watched to the end; the game asks for none, so its result events never fire.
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
#pragma warning disable 0067
		public static event Action<bool> didInitialize;
		public static event Action<CBLocation> didCloseRewardedVideo;
		public static event Action<CBLocation, int> didCompleteRewardedVideo;
		public static event Action<CBLocation> didDismissRewardedVideo;
		public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
#pragma warning restore 0067

		public static bool hasRewardedVideo(CBLocation location)
		{
			return true;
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
		}
	}
}
