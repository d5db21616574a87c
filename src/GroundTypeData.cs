/*
 * Component on a loaded bundle's main object that lists one ground type's prefabs.
 */
using UnityEngine;

public class GroundTypeData : MonoBehaviour
{
	public int emptyPrefabNum;
	public int tutorialPrefabNum;
	public AudioClip ambienceClip;
	
	
	
	public GroundData.GroundPrefab[] groundPrefabs;
}
