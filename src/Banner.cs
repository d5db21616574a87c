/*
 * Builds a number out of digit prefabs. SetNumber instantiates one prefab per character of the
 * number's decimal text, and attaches each to the previous piece's NextLocator so they chain end
 * to end. The chain is closed with prefab_end.
 */
using System;
using UnityEngine;
public class Banner : MonoBehaviour
{
	public GameObject prefab_0;

	public GameObject prefab_1;

	public GameObject prefab_2;

	public GameObject prefab_3;

	public GameObject prefab_4;

	public GameObject prefab_5;

	public GameObject prefab_6;

	public GameObject prefab_7;

	public GameObject prefab_8;

	public GameObject prefab_9;

	public GameObject prefab_end;

	public void SetNumber(int number)
	{
		// The chain starts at this object's own BannerLocator. Every digit prefab must carry one
		// too, or the lookup for the next piece fails.
		Transform nextLocator = base.GetComponent<BannerLocator>().NextLocator;
		string digits = number.ToString();
		for (int i = 0; i < digits.Length; i++)
		{
			GameObject digitPrefab = this.prefab_0;
			// A character with no case, such as a minus sign, keeps prefab_0. For 305 the chain is
			// 3, 0, 5, then the end piece.
			switch (digits[i])
			{
			case '0':
				digitPrefab = this.prefab_0;
				break;
			case '1':
				digitPrefab = this.prefab_1;
				break;
			case '2':
				digitPrefab = this.prefab_2;
				break;
			case '3':
				digitPrefab = this.prefab_3;
				break;
			case '4':
				digitPrefab = this.prefab_4;
				break;
			case '5':
				digitPrefab = this.prefab_5;
				break;
			case '6':
				digitPrefab = this.prefab_6;
				break;
			case '7':
				digitPrefab = this.prefab_7;
				break;
			case '8':
				digitPrefab = this.prefab_8;
				break;
			case '9':
				digitPrefab = this.prefab_9;
				break;
			}
			GameObject digit = UnityEngine.Object.Instantiate<GameObject>(digitPrefab);
			digit.transform.SetParent(nextLocator, false);
			nextLocator = digit.GetComponent<BannerLocator>().NextLocator;
		}
		GameObject end = UnityEngine.Object.Instantiate<GameObject>(this.prefab_end);
		end.transform.SetParent(nextLocator, false);
	}
}
