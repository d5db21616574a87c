/*
 * Fills a payout description row. Three copies of the given prefab go into the three sprite
 * containers, the first caption gets an "= " prefix, and the second caption is set as given.
 */
using UnityEngine;
using UnityEngine.UI;

public class CLfruityPayoutDescription : MonoBehaviour
{
	public GameObject spriteContainer1;
	public GameObject spriteContainer2;
	public GameObject spriteContainer3;

	public Text text1;
	public Text text2;

	public void Setup( GameObject prefab, string _text1, string _text2 )
	{
		GameObject sprite = Instantiate(prefab);
		RectTransform rt = sprite.GetComponent<RectTransform>();
		// Passing false for worldPositionStays keeps the prefab's own local layout relative to the
		// container instead of its world position.
		rt.SetParent( spriteContainer1.transform, false );

		sprite = Instantiate(prefab);
		rt = sprite.GetComponent<RectTransform>();
		rt.SetParent( spriteContainer2.transform, false );

		sprite = Instantiate(prefab);
		rt = sprite.GetComponent<RectTransform>();
		rt.SetParent( spriteContainer3.transform, false );

		text1.text = "= " + _text1;
		text2.text = _text2;
	}
}
