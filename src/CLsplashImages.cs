/*
 * Reports the splash animation's end to the start screen, then destroys this object one second
 * later.
 */
using UnityEngine;

public class CLsplashImages : MonoBehaviour {

	public void OnAnimDone() {
		Game.GetInstance().gameUI_startScreen.OnSplashImagesDone();
        
		Destroy(gameObject, 1f);
	}
}
