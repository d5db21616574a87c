/*
 * Destroys its own game object when any collider enters its trigger.
 */
using UnityEngine;

public class DestroyTrigger : MonoBehaviour {

	void OnTriggerEnter (Collider other)
	{
		DestroyObject(gameObject);
	}
}
