using UnityEngine;

public class LogoTrainSteamCtrl : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Drifts one local unit per second along x, independent of the frame rate.
		gameObject.transform.localPosition+=new Vector3(1,0,0)*(Time.deltaTime);
	}
}
