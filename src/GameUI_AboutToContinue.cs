/*
 * Shows a 3-2-1 countdown, with a sound for each step, before play resumes. Show sets "3", and
 * each _Update checks one-second thresholds of the game state's age. At 3 seconds it plays the go
 * sound, clears the seen-game-over flag and switches to Playing.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameUI_AboutToContinue : MonoBehaviour {
	public GameObject aboutToContinueUI=null;
	public Text aboutToContinueText=null;
	public AudioClip countdownSound3=null;
	public AudioClip countdownSound2=null;
	public AudioClip countdownSound1=null;
	public AudioClip countdownSoundGo=null;
	
	// Use this for initialization
	public void _Start () {
		Hide ();
	}

	public void Show ()
	{
		aboutToContinueUI.SetActive(true);
		aboutToContinueText.text = "3";
		Game.GetInstance ().uiAudioSource.PlayOneShot (countdownSound3);
	}

	public void Hide ()
	{
		aboutToContinueUI.SetActive(false);
	}
	
	// Update is called once per frame
	public void _Update (float deltaTime) {
		// The else-if chain handles at most one countdown step per frame.
		if (Game.GetInstance ().gameStateAgeCrossedThreshold (1.0f)) {
			aboutToContinueText.text = "2";
			Game.GetInstance ().uiAudioSource.PlayOneShot (countdownSound2);
		} else if (Game.GetInstance ().gameStateAgeCrossedThreshold (2.0f)) {
			aboutToContinueText.text = "1";
			Game.GetInstance ().uiAudioSource.PlayOneShot (countdownSound1);
		} else if (Game.GetInstance ().gameStateAgeCrossedThreshold (3.0f)) {
			Game.GetInstance ().uiAudioSource.PlayOneShot (countdownSoundGo);
			Game.GetInstance ().gameOverHaveSeenGameOverText = false;
			Game.GetInstance ().SetGameState (Game.e_gameState.Playing);
		}
	}
}
