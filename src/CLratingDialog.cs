/*
 * Runs a two-stage rating prompt: the player picks a star count, then a follow-up panel for a low,
 * medium or high rating appears. Setup must be called first to reset the panels and store the
 * finish callback. Each final choice goes through dismiss, which records the rating with
 * analytics, saves the rating status, calls the finish callback and destroys the dialog.
 */
using UnityEngine;

public class CLratingDialog : MonoBehaviour
{
	public GameObject stage1UI;
	public GameObject stage2UI_12star;
	public GameObject stage2UI_3star;
	public GameObject stage2UI_45star;

	//------------------------------------------------------------

	private CLdialog.ButtonActionWithSender finishAction;
	/// <summary>
	/// Star count from the first stage, kept so dismiss can report it with the final status.
	/// </summary>
	private int numStars;

	//------------------------------------------------------------
	// Init

	public void Setup(CLdialog.ButtonActionWithSender _finishAction)
	{
		// Show only the first stage; the three follow-up panels start hidden.
		stage1UI.SetActive (true);
		stage2UI_12star.SetActive (false);
		stage2UI_3star.SetActive (false);
		stage2UI_45star.SetActive (false);
		finishAction = _finishAction;
	}

	//------------------------------------------------------------
	// OnRatingButtonPressed

	public void OnRatingButtonPressed(int _numStars)
	{
		numStars = _numStars;
		Debug.Log("Rated " + numStars + " stars");
		Game.GetInstance().PlayDefaultButtonSound();

		stage1UI.SetActive (false);

		// 4 or 5 stars show the rate panel and 1 or 2 the feedback panel. Exactly 3 closes itself,
		// e.g. 3 stars records Medium and destroys the dialog after 1 second.
		if (numStars > 3)
		{
			// High
			stage2UI_45star.SetActive (true);
		}
		else if (numStars < 3)
		{
			// Low
			stage2UI_12star.SetActive (true);
		}
		else
		{
			// Medium
			stage2UI_3star.SetActive (true);
			// Medium needs no further choice; the delay leaves its panel visible for a second.
			dismiss (CLsaveData.e_ratingStatus.Medium, 1f);
		}
	}

	//------------------------------------------------------------
	// OnRateAcceptButtonPressed

	public void OnRateAcceptButtonPressed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
		dismiss (CLsaveData.e_ratingStatus.High_Rated, 0f);
	}

	//------------------------------------------------------------
	// OnRateDeclineButtonPressed

	public void OnRateDeclineButtonPressed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
		dismiss (CLsaveData.e_ratingStatus.High_NotRated, 0f);
	}

	//------------------------------------------------------------
	// OnFeedbackAcceptButtonPressed

	public void OnFeedbackAcceptButtonPressed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
		// Opens the feedback page, then records Low_LeftFeedback and closes.
		Application.OpenURL("http://feedback.example/");
		dismiss (CLsaveData.e_ratingStatus.Low_LeftFeedback, 0f);
	}

	//------------------------------------------------------------
	// OnFeedbackDeclineButtonPressed

	public void OnFeedbackDeclineButtonPressed()
	{
		Game.GetInstance().PlayDefaultButtonSound();
		dismiss (CLsaveData.e_ratingStatus.Low_NoFeedback, 0f);
	}

	//------------------------------------------------------------
	// dismiss

	private void dismiss(CLsaveData.e_ratingStatus ratingStatus, float delay)
	{
		// Reports the star count together with the final status, then stores the status and saves.
		GameManager.GetInstance().GetComponent<CLanalytics>().RecordRating(numStars, ratingStatus);
		CLsaveData.GetInstance().SetRatingStatus (ratingStatus);
		CLsaveData.GetInstance().Save();

		// The finish callback is optional and receives the dialog object before it is destroyed.
		if (finishAction != null)
		{
			finishAction.Invoke(gameObject);
		}

		// A delay of 0 destroys the dialog at the end of the frame; only Medium passes 1 second.
		Destroy (gameObject, delay);
	}
}
