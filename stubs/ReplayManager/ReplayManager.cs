// Stands in for the ReplayManager screen-recording plugin: each call is logged.
using UnityEngine;

public static class ReplayManager
{
	public static void StartRecording()
	{
		Debug.Log("ReplayManager: start recording");
	}

	public static void StopRecording()
	{
		Debug.Log("ReplayManager: stop recording");
	}

	public static void DisplayRecordingContent()
	{
		Debug.Log("ReplayManager: display recording");
	}
}
