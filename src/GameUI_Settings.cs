/*
 * Runs the settings menu, whose buttons toggle values in the CLsaveData instance, save them and
 * relabel themselves from localized format strings. Leaving takes two steps: a button queues the
 * next state with SetNextGameState and clears the animator's "onscreen" flag, and
 * onDisappearAnimationCompleted then calls SwitchToNextState. SetCloseGameState must be called
 * before the close button is used, since that button queues whatever state was stored.
 */
using UnityEngine;
using UnityEngine.UI;

using SmartLocalization;

public class GameUI_Settings : MonoBehaviour
{

	public GameObject settingsUI;
	public Animator settingsAnimator;
	public GameObject settingsRestorePurchasesButton;
	public Text settingsControlsButtonText;
	public Text settingsBatterySaverButtonText;
	public Text settingsMuteButtonText;
	public GameObject settingsNotificationsButton;
	public Text settingsNotificationsButtonText;

	/// <summary>
	/// State queued by the close button; it keeps its default value until SetCloseGameState is
	/// called.
	/// </summary>
	private Game.e_gameState closeGameState;

	public void _Start()
	{
		Hide();
	}



	public void Show()
	{
		// Labels are rebuilt on every Show so they match the saved values and the current
		// language.
		setControlsButtonText();
		SetBatterySaverButtonText();
		SetMuteButtonText();

		// Update notifications button
		settingsNotificationsButton.SetActive(true);
		SetNotificationsButtonText();

		// The restore button appears only when the purchase manager reports that restoring is
		// supported.
		settingsRestorePurchasesButton.SetActive( Game.GetInstance().purchaseManager.IsRestorePurchasesSupported() );

		settingsUI.SetActive( true );
		settingsAnimator.SetBool( "onscreen" , true );

	}

	public void Hide()
	{
		// Hiding skips the animation and just deactivates the panel.
		settingsUI.SetActive( false );
	}

	public void SetCloseGameState( Game.e_gameState _closeGameState )
	{
		closeGameState = _closeGameState;
	}

	private void onDisappearAnimationCompleted()
	{
		if( Game.GetInstance().gameState == Game.e_gameState.Settings ) 
		{
			// Goes to whichever state the pressed button queued: closeGameState, Credits, Language
			// or Store.
			Game.GetInstance().SwitchToNextState();
		}
		else
		{
			Debug.LogError( "This shouldn't happen" );
		}

	}

	public void _Update()
	{
	


	}

	public void HandleBackButton()
	{

		// Ignores back presses in the first half second of the state.
		if( Game.GetInstance().gameStateAge > 0.5f )
		{
			OnSettingsCloseButtonPressed();
		}


	}

	public void OnSettingsCloseButtonPressed()
	{
		// The flag check makes repeat presses do nothing once the close animation has started; the
		// controls, notifications, credits and language buttons use the same guard.
		if( settingsAnimator.GetBool( "onscreen" ) )
		{
			Game.GetInstance().PlayDefaultButtonSound();
			Game.GetInstance().SetNextGameState( closeGameState );
			settingsAnimator.SetBool( "onscreen" , false );
		}


	}

	private void setControlsButtonText()
	{
		// With no default case, a control method outside these three leaves the label unchanged.
		switch( CLsaveData.GetInstance().controlMethod )
		{
			case CLsaveData.e_controlMethod.Swipe:
			settingsControlsButtonText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Settings.ControlButtonSwipeText");
				break;
			case CLsaveData.e_controlMethod.TurnButtons:
				settingsControlsButtonText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Settings.ControlButtonTurnButtonsText");
				break;
			case CLsaveData.e_controlMethod.ArrowButtons:
				settingsControlsButtonText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Settings.ControlButtonArrowButtonsText");
				break;
		}
	}

	public void SetBatterySaverButtonText()
	{
		// The format string takes the localized On or Off word as its {0} argument.
		string batterySaverButtonTextFormat = SmartLocalization.LanguageManager.Instance.GetTextValue("Settings.BatterySaverButtonTextFormat");

		string onOff = SmartLocalization.LanguageManager.Instance.GetTextValue( CLsaveData.GetInstance().batterySaverEnabled ? "Settings.On" : "Settings.Off" );
		
		settingsBatterySaverButtonText.text = string.Format( batterySaverButtonTextFormat , onOff );
	}

	public void SetMuteButtonText()
	{
		string muteButtonTextFormat = SmartLocalization.LanguageManager.Instance.GetTextValue("Settings.MuteButtonTextFormat");

		// NOTE: We are doing the opposite, here, Because if the sound is enable, then the text asks: do you want to mute the sound, with "yes" & "no" text options.
		string yesNo = SmartLocalization.LanguageManager.Instance.GetTextValue( CLsaveData.GetInstance().soundEnabled ? "Settings.No" : "Settings.Yes" );

		settingsMuteButtonText.text = string.Format( muteButtonTextFormat , yesNo );
	}

	public void SetNotificationsButtonText()
	{
		// Same pattern as the battery saver label: the localized On or Off word fills {0}.
		string notificationsButtonTextFormat = SmartLocalization.LanguageManager.Instance.GetTextValue("Settings.NotificationsButtonTextFormat");

		string onOff = SmartLocalization.LanguageManager.Instance.GetTextValue( CLsaveData.GetInstance().notificationsEnabled ? "Settings.On" : "Settings.Off" );

		settingsNotificationsButtonText.text = string.Format( notificationsButtonTextFormat , onOff );
	}

	public void OnControlsButtonPressed()
	{
		if( settingsAnimator.GetBool( "onscreen" ) )
		{
			Game.GetInstance().PlayDefaultButtonSound();

			CLsaveData sd = CLsaveData.GetInstance();

			// Cycles Swipe to TurnButtons to ArrowButtons and back to Swipe.
			switch( sd.controlMethod )
			{
				case CLsaveData.e_controlMethod.Swipe:
					sd.SetControlMethod( CLsaveData.e_controlMethod.TurnButtons );
					break;

				case CLsaveData.e_controlMethod.TurnButtons:
					sd.SetControlMethod( CLsaveData.e_controlMethod.ArrowButtons );
					break;

				case CLsaveData.e_controlMethod.ArrowButtons:
					sd.SetControlMethod( CLsaveData.e_controlMethod.Swipe );
					break;
			}
		
		
			// The choice is saved at once, then the label is refreshed from the new value.
			sd.Save();
			setControlsButtonText();
		}

	}

	public void OnRestorePurchasesButtonPressed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
		Game.GetInstance().purchaseManager.StartRestorePurchases();
	}

	private void OnDisableAdsPurchaseConfirm()
	{
		Game.GetInstance().PlayDefaultButtonSound();
		// Sets the store to come back to Settings when it closes, then queues Store and starts the
		// close animation.
		Game.GetInstance().gameUI_store.SetCloseGameState( Game.e_gameState.Settings );
		Game.GetInstance().SetNextGameState( Game.e_gameState.Store );

		settingsAnimator.SetBool( "onscreen" , false );
	}

	public void OnNotificationsButtonPressed()
	{
		if( settingsAnimator.GetBool( "onscreen" ) )
		{
			Game.GetInstance().PlayDefaultButtonSound();
				// Toggles and saves the flag before relabelling, so the label shows the new value.
				CLsaveData.GetInstance().SetNotificationsEnabled( !CLsaveData.GetInstance().notificationsEnabled );
				CLsaveData.GetInstance().Save();

				SetNotificationsButtonText();

			// Only the switch to off acts on scheduled notifications; switching on schedules
			// nothing here.
			if( CLsaveData.GetInstance().notificationsEnabled == false )
			{
				// Cancel out all pending notifications
				GameManager.GetInstance().GetComponent<CLnotificationsManager>().CancelAllNotifications();
			}



		}
	}

	public void OnCreditsButtonPressed()
	{
		if( settingsAnimator.GetBool( "onscreen" ) )
		{
			Game.GetInstance().PlayDefaultButtonSound();
			Game.GetInstance().SetNextGameState( Game.e_gameState.Credits );
			settingsAnimator.SetBool( "onscreen" , false );
		}
	}

	public void OnLanguageButtonPressed()
	{
		if( settingsAnimator.GetBool( "onscreen" ) )
		{
			Game.GetInstance().PlayDefaultButtonSound();
			Game.GetInstance().SetNextGameState( Game.e_gameState.Language );
			settingsAnimator.SetBool( "onscreen" , false );
		}
	}

	public void OnBatterySaverButtonPressed()
	{
		// Unlike the guarded buttons, this works even during the close animation; the performance
		// settings are reapplied from save data after the new value is saved.
		Game.GetInstance().PlayDefaultButtonSound();
		CLsaveData.GetInstance().SetBatterySaverEnabled( !CLsaveData.GetInstance().batterySaverEnabled );
		CLsaveData.GetInstance().Save();
		SetBatterySaverButtonText();
		Game.GetInstance().PerfSettingsSetFromSaveData();
	}

	public void OnMuteButtonPressed()
	{
		// The sound setting flips before the button sound is played, whereas the other buttons
		// play it first.
		CLsaveData.GetInstance().SetSoundEnabled( !CLsaveData.GetInstance().soundEnabled );
		CLsaveData.GetInstance().Save();
		SetMuteButtonText();
		Game.GetInstance().PlayDefaultButtonSound();
	}


}
