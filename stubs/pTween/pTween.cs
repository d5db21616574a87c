// Stands in for pTween's Wait: a coroutine that calls back after its seconds of game time.
using System;
using System.Collections;
using UnityEngine;

public static class pTween
{
	public static IEnumerator Wait(float seconds, Action<float> onDone)
	{
		yield return new WaitForSeconds(seconds);
		onDone(seconds);
	}
}
