using UnityEngine;

//==========================================================================
// Locators and waypoints of a single track prefab.
//==========================================================================

// Used for each track prefab, gives the various locators that can be used to add cloned items like buildings, trees, carriages, bridges.
public class TrackLocators : MonoBehaviour
{
	// Loacators within the prefab
	public GameObject pathStart;										// Where this prefab's track begins
	/// <summary>
	/// Only this end is snapped by TrackList. pathStart and the waypoints keep their prefab
	/// positions.
	/// </summary>
	public GameObject pathEnd;											// Where this prefab's track finishes (snapped to nearest unit grid within the TrackList class)

	// Waypoints within this prefab
	public Transform[] waypoints;

	// Query length of total track for this prefab (distance between waypoints)
	public float GetTrackLength()
	{
		float trackLength = 0.0f;
		// Length is the sum of the straight chords between consecutive waypoints, matching how
		// TrackList moves along them. Fewer than two waypoints give zero.
		for (int pathIndex = 1; pathIndex < waypoints.Length; pathIndex++)
		{
			trackLength += (waypoints[pathIndex].transform.position - waypoints[pathIndex-1].transform.position).magnitude;
		}
		return trackLength;
	}
}
