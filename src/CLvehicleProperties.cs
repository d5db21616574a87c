/*
 * Holds a vehicle's length, which lane spacing reads, and draws it when selected as a wire box
 * extending forward along local z.
 */
using UnityEngine;

public class CLvehicleProperties : MonoBehaviour {

	[Range(0.5f, 5f)]
	public float length = 1f;

	void OnDrawGizmosSelected(){
		Vector3 center = new Vector3(0f, 0.4f, length/2f);
		Vector3 size = new Vector3(0.75f, 0.8f, length);

		Gizmos.color = Color.yellow;
		Gizmos.matrix = transform.localToWorldMatrix;
  		Gizmos.DrawWireCube (center, size);
	}
}
