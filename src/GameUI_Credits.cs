/*
 * Shows and hides the credits panel; closing plays the button sound and sets the game state to
 * Settings.
 */
using UnityEngine;
using UnityEngine.UI;

using SmartLocalization;

public class GameUI_Credits : MonoBehaviour {

	public GameObject creditsUI;

	public void _Start() {
		Hide();
	}

	public void Show() {
		creditsUI.SetActive(true);
	}

	public void Hide() {
		creditsUI.SetActive(false);
	}

	public void HandleBackButton() {
		// Ignores back presses during the state's first half second.
		if (Game.GetInstance().gameStateAge > 0.5f)
			OnCreditsCloseButtonPressed();
	}

	public void OnCreditsCloseButtonPressed() {
		Game.GetInstance().PlayDefaultButtonSound();
		Game.GetInstance().SetGameState(Game.e_gameState.Settings);
	}
}
