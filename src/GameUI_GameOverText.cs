/*
 * Shows or hides the game-over text through the animator's "onscreen" flag, keeping its object
 * active in both cases.
 */
using UnityEngine;

public class GameUI_GameOverText : MonoBehaviour
{
	public GameObject gameOverTextUI;

	public Animator gameOverAnimator;

	public void _Start()
	{
		Hide();
	}

	public void Show()
	{
		gameOverTextUI.SetActive(true);

		gameOverAnimator.SetBool("onscreen", true);

	}

	public void Hide()
	{
		gameOverTextUI.SetActive(true);

		gameOverAnimator.SetBool("onscreen", false);

	}

}
