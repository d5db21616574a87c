// Stands in for the TalkingData game analytics SDK (TalkingDataGA, TDGAAccount): each call is written with
// Debug.Log; the device id is made once per run.
using System;
using UnityEngine;

public static class TalkingDataGA
{
	static readonly string deviceId = Guid.NewGuid().ToString("N");

	public static void OnStart(string appId, string channelId)
	{
		Debug.Log("TalkingData: start " + appId + " " + channelId);
	}

	public static string GetDeviceId()
	{
		return deviceId;
	}

	public static void OnEnd()
	{
		Debug.Log("TalkingData: end");
	}
}

public class TDGAAccount
{
	public static TDGAAccount SetAccount(string accountId)
	{
		Debug.Log("TalkingData: account " + accountId);
		return new TDGAAccount();
	}
}
