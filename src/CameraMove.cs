/*
 * Requests the side camera when a collider enters this trigger and releases it on exit.
 */
using UnityEngine;

public class CameraMove : MonoBehaviour {
	
	void OnTriggerEnter( Collider co ) {
		Game.GetInstance().SetWantSideCamera( true );
	}
	
	void OnTriggerExit( Collider co ) {
		Game.GetInstance().SetWantSideCamera( false );
		
	}
}
