/*
 * On start, can schedule its own destruction and sets an Animator integer to a random value from
 * minValue to maxValue, such as 1, 2 or 3.
 */
using UnityEngine;

public class RandomAnimation : MonoBehaviour
{
	[Header("Animation")]
	public string animParameterName = "anim";
	public int minValue = 1, maxValue = 3; // inclusive

	[Header("Autodestruct")]
	public bool shouldDestroy = true;
	public float destroyAfterTime = 2.5f;

	void Start()
	{
		if( shouldDestroy )
			Destroy( gameObject, destroyAfterTime );

		Animator anim = GetComponent<Animator>();
		// Without an Animator only the scheduled destruction happens.
		if( anim != null )
			anim.SetInteger( animParameterName, Random.Range( minValue, maxValue + 1 ) );	// use max+1 because end range of Random.Range is exclusive
	}
}
