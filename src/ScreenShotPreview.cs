/*
 * Passes the end of the preview's disappear animation on to the game-over UI.
 */
using UnityEngine;

public class ScreenShotPreview : MonoBehaviour {
	void OnDisappearAnimCompleted()
	{
		Game.GetInstance().gameUI_gameOverEnd.OnScreenShotDisappearAnimCompleted();
	}
}
