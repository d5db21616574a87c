// Stands in for the KTPlay community and sign-in SDK (namespace kout). It is enabled; Show opens nothing;
// login answers with a user whose id is the one given. The reward and deep-link delegates are kept, and only
// a test's own call (KTPlay.TestDispatchRewards, KTPlay.TestDeepLink) dispatches through them.
using System;
using System.Collections;
using UnityEngine;

namespace kout
{
	public class KTPlay
	{
		public enum KTInterstialNotificationEvent { }

		static Action<KTPlayReward> didDispatchRewards;
		static Action<string> deepLink;

		public static bool IsEnabled()
		{
			return true;
		}

		public static void Show()
		{
			Debug.Log("KTPlay: show (nothing opens)");
		}

		public static void SetAvailabilityChangedDelegate(Action<bool> d) { }
		public static void SetActivityStatusChangedDelegate(Action<bool> d) { }
		public static void SetViewDidAppearDelegate(Action d) { }
		public static void SetViewDidDisappearDelegate(Action d) { }
		public static void SetSoundStartDelegate(Action d) { }
		public static void SetSoundStopDelegate(Action d) { }

		public static void SetDidDispatchRewardsDelegate(Action<KTPlayReward> d)
		{
			didDispatchRewards = d;
		}

		public static void SetDeepLinkDelegate(Action<string> d)
		{
			deepLink = d;
		}

		// Test hook, called only by a test: dispatches a reward through the kept delegate.
		public static void TestDispatchRewards(KTPlayReward reward)
		{
			if (didDispatchRewards != null) didDispatchRewards(reward);
		}

		// Test hook, called only by a test: sends a deep link through the kept delegate.
		public static void TestDeepLink(string linkScheme)
		{
			if (deepLink != null) deepLink(linkScheme);
		}
	}

	public class KTPlayReward
	{
		public ArrayList items = new ArrayList();
	}

	public class KTPlayRewardsItem
	{
		public string typeId;
		public long value;
	}

	public class KTUser
	{
		public string userId;
	}

	public class KTError
	{
		public string description;
	}

	public delegate void KTLoginCallback(KTUser user, KTError error);

	public static class KTAccountManager
	{
		// The login view, which opens nothing here, signs in a new user.
		public static void ShowLoginView(bool closeable, KTLoginCallback callback)
		{
			Login(Guid.NewGuid().ToString("N"), callback);
		}

		public static void LoginWithGameUser(string gameUserId, KTLoginCallback callback)
		{
			Login(gameUserId, callback);
		}

		static void Login(string userId, KTLoginCallback callback)
		{
			Debug.Log("KTPlay: login " + userId);
			callback(new KTUser { userId = userId }, null);
		}
	}
}
