/*
 * Runs the language picker. Show activates the panel and sets the animator's "onscreen" flag, each
 * language button passes its string to the LanguageSetter on the GameManager, and closing clears
 * the flag. onDisappearAnimationCompleted then returns the game from the Language state to
 * Settings.
 */
using UnityEngine;
using SmartLocalization;

public class GameUI_Language : MonoBehaviour
{
	public GameObject languageUI;

	public Animator languageAnimator;

	public void _Start()
	{
		Hide();
	}

	public void Show()
	{
		languageUI.SetActive( true );

		languageAnimator.SetBool( "onscreen" , true );

	}

	public void Hide()
	{
		languageUI.SetActive( false );
	}


	private void onDisappearAnimationCompleted()
	{
		if( Game.GetInstance().gameState == Game.e_gameState.Language ) 
		{
			Game.GetInstance().SetGameState( Game.e_gameState.Settings );
		}
		else
		{
			Debug.LogError( "This shouldn't happen" );
		}

	}

	public void OnLanguageSelectButtonPressed( string language )
	{
		Game.GetInstance().PlayDefaultButtonSound();
		Debug.Log( "Select language: " + language );
		GameManager.GetInstance().GetComponent<LanguageSetter>().SelectLanguage( language );
	}

	public void HandleBackButton()
	{
		// Back presses in the first half second of the state are ignored.
		if( Game.GetInstance().gameStateAge > 0.5f )
		{
			OnLanguageCloseButtonPressed();
		}
	}


	public void OnLanguageCloseButtonPressed()
	{
		if( languageAnimator.GetBool( "onscreen" ) )
		{
			Game.GetInstance().PlayDefaultButtonSound();
			languageAnimator.SetBool( "onscreen" , false );
		}
	}
}
