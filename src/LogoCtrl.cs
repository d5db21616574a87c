/*
 * Spawns a steam puff at steamPos on every other frame while the logo animator's "onscreen" bool
 * is true; each puff is parented to the logo train and drifts by way of LogoTrainSteamCtrl.
 */
using UnityEngine;

public class LogoCtrl : MonoBehaviour {
    public Animator logoAnimator;
	public Transform steamPos;
    public Transform logoTrain;
	int i = 0;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	if(i % 2 == 0)
		{
			if (logoAnimator.GetBool ("onscreen")) {
				GameObject steamObj = Instantiate (Game.GetInstance().train.prefab_steam, steamPos.position, Quaternion.identity) as GameObject;

				steamObj.transform.parent= logoTrain;
				steamObj.AddComponent<LogoTrainSteamCtrl>();
							
			}
			i=0;
		}
		i++;
	}
}
