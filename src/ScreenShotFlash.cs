/*
 * Takes a capture through the ScreenShot component on the GameManager object while the game's 3D
 * UI object is inactive, then turns that object back on.
 */
using UnityEngine;

public class ScreenShotFlash : MonoBehaviour {

	private void DoScreenShot()
	{
		Game.GetInstance ().ui_3d.SetActive (false);
		GameManager.GetInstance().GetComponent<ScreenShot>().DoScreenShot();
		Game.GetInstance ().ui_3d.SetActive (true);
	}
}
