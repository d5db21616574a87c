using UnityEngine;
using UnityEngine.UI;


public class GameUI_Risers : MonoBehaviour
{
	public GameObject risersContainer;
	public GameObject prefab_text_riser;

	public void _Start()
	{
		Hide();
	}

	public void Show()
	{
		risersContainer.SetActive( true );
	}

	public void Hide()
	{
		// Hiding also destroys every riser, so none carry over to the next Show.
		risersContainer.SetActive( false );
		// Delete any existing riser objects
		int numChildren = risersContainer.transform.childCount;
		for( int childCounter = numChildren - 1; childCounter >= 0; childCounter-- )
		{
			// Destroy risers
			Destroy( risersContainer.transform.GetChild( childCounter ).gameObject );
		}

	}

	/// <summary>
	/// Add a riser to the screen
	/// </summary>
	/// <param name="pos">Position of riser (in world coordinates)</param>
	/// <param name="text">Text to display in the riser (string)</param>
	/// <param name="color">Colour of the riser text</param>
	/// <param name="fromY">Y delta from heuristic position, to start the riser at</param>
	/// <param name="toY">Y delta from heuristic position, to end the riser at</param>
	/// <param name="duration">How long it lasts</param>
	public void AddRiser( Vector3 pos , string text , Color color , float fromY , float toY , float duration )
	{
		// Create riser
		GameObject newRiser = Instantiate( prefab_text_riser );
		// Passing false keeps the prefab's local layout instead of its world position.
		newRiser.transform.SetParent( risersContainer.transform , false );
		// The riser itself handles placement, motion and lifetime from these values.
		newRiser.GetComponent<CLtextRiser>().Setup( pos , text , color , fromY , toY , duration );
	}


}
