/*
 * Receives Unity's trigger-enter callback for this object's collider.
 */
using UnityEngine;

public class PassangersTrigger : MonoBehaviour {
    private int i= 0;
	void OnTriggerEnter(Collider other) {
			
		
		}
		
		
}
