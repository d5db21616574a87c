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
		Transform nextLocator = base.GetComponent<BannerLocator>().NextLocator;
		string text = number.ToString();
		for (int i = 0; i < text.Length; i++)
		{
			GameObject prefab_ = this.prefab_0;
			switch (text[i])
			{
			case '0':
				prefab_ = this.prefab_0;
				break;
			case '1':
				prefab_ = this.prefab_1;
				break;
			case '2':
				prefab_ = this.prefab_2;
				break;
			case '3':
				prefab_ = this.prefab_3;
				break;
			case '4':
				prefab_ = this.prefab_4;
				break;
			case '5':
				prefab_ = this.prefab_5;
				break;
			case '6':
				prefab_ = this.prefab_6;
				break;
			case '7':
				prefab_ = this.prefab_7;
				break;
			case '8':
				prefab_ = this.prefab_8;
				break;
			case '9':
				prefab_ = this.prefab_9;
				break;
			}
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(prefab_);
			gameObject.transform.SetParent(nextLocator, false);
			nextLocator = gameObject.GetComponent<BannerLocator>().NextLocator;
		}
		GameObject gameObject2 = UnityEngine.Object.Instantiate<GameObject>(this.prefab_end);
		gameObject2.transform.SetParent(nextLocator, false);
	}
}
