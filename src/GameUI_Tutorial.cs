/*
 * Wraps the tutorial overlay: _Start shows it with the skip button hidden, and SetAnimState writes
 * the animator's "State" integer only when the value changes.
 */
using UnityEngine;

public class GameUI_Tutorial : MonoBehaviour
{
	public GameObject tutorialUI;
	public Animator animator;
	
	public GameObject skipButton;
	
	public void _Start()
	{
		Show();
		SkipState();
	}
	
	public void Show()
	{
		tutorialUI.SetActive(true);
	}
	
	public void Hide()
	{
		tutorialUI.SetActive(false);
	}
	
	public void SetAnimState(int state)
	{
		if(animator.GetInteger("State") != state)
		{
			animator.SetInteger("State", state);
		}
	}
	
	/// <summary>
	/// The argument becomes the skip button's active state, so the default false hides it.
	/// </summary>
	public void SkipState(bool off = false)
	{
		if (skipButton != null)
		{
			skipButton.SetActive(off);
		}
	}
}
