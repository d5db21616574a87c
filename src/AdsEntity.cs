/*
 * Weighted item for AdsRandomHelper, with an integer Name beside its Weight.
 */
using UnityEngine;

public class AdsEntity : AdsRandomObject
{
	 
	public int Name{
		get;
		set;
	}
}
