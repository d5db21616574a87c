// Stands in for the Android activity's Talkweb SDK (the Java side reached through UnityPlayer.currentActivity):
// it answers each call at once by UnitySendMessage to the object that holds TalkwebSdkCtrl. Init and login
// succeed ("1"); every payment is unpaid ("0") unless a test has called TestPayNext.
using System;
using System.Reflection;
using UnityEngine;

namespace Talkweb
{
	public static class TalkwebActivity
	{
		static bool payNext, initFailsNext;

		// Test hook, called only by a test: the next talkWebSdkInit answers "0" (failed).
		public static void TestInitFailsNext()
		{
			initFailsNext = true;
		}

		// Test hook, called only by a test: the next talkWebSdkPay answers "1" (paid).
		public static void TestPayNext()
		{
			payNext = true;
		}

		public static object Call(string method, object[] args)
		{
			Debug.Log("Talkweb: " + method + "(" + string.Join(", ", args) + ")");
			switch (method)
			{
				case "talkWebSdkInit":
					UnitySendMessage("initCb", initFailsNext ? "0" : "1");
					initFailsNext = false;
					return null;
				case "talkWebSdkLogin":
					UnitySendMessage("loginCb", "1");
					return null;
				case "talkWebSdkPay":
					string ret = payNext ? "1" : "0";
					payNext = false;
					UnitySendMessage("payCb", ret);
					return null;
				case "isPayWayOpened":
					return false;
			}
			throw new NotSupportedException("Talkweb activity has no method " + method);
		}

		static void UnitySendMessage(string method, string arg)
		{
			Debug.Log("Talkweb answers: " + method + "(\"" + arg + "\")");
			GameObject.Find(ReceiverName()).SendMessage(method, arg);
		}

		// The name of the object that holds TalkwebSdkCtrl (the game's own type, found by name).
		static string ReceiverName()
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType("TalkwebSdkCtrl");
				if (type != null)
				{
					Component ctrl = (Component)type.GetMethod("getInstance").Invoke(null, null);
					return ctrl.gameObject.name;
				}
			}
			throw new InvalidOperationException("no TalkwebSdkCtrl");
		}
	}
}
