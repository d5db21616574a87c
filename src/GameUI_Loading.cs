/*
 * Drives the loading screen. _Start caches this object's Animator and must run before Show, which
 * sets "onscreen" and resets age; age is the seconds _Update has counted since then.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loading UI
/// </summary>
public class GameUI_Loading : MonoBehaviour
{
	public GameObject loadingUI;

	Animator loadingAnimator;

	public void _Start()
	{
		loadingUI.SetActive( true );
		loadingAnimator = this.GetComponent<Animator>();

		Show();
	}
	float age = 0;

	public void Show()
	{
		loadingAnimator.SetBool( "onscreen" , true );
		age = 0;
	}

	public void Hide()
	{
		loadingAnimator.SetBool( "onscreen" , false );
	}

	public void _Update( float deltaTime )
	{
		age += deltaTime;
	}

}
