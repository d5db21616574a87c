/*
 * Once at start, fills the Text on this object with the device model, memory sizes in megabytes,
 * processor count, type and frequency, and shadow support.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugSystemInfo : MonoBehaviour {

	// Use this for initialization
	void Start () {
		GetComponent<Text>().text = "Device model: " + SystemInfo.deviceModel
			+ "\nMem: " + SystemInfo.systemMemorySize + "Mb Gfx: " + SystemInfo.graphicsMemorySize + "Mb"
				+ "\nProc: " + SystemInfo.processorCount + "x" + SystemInfo.processorType + "\nFreq: " + SystemInfo.processorFrequency
					+ "\nShadows: " + SystemInfo.supportsShadows + "\n"
				;
	}
}
