/*
 * On start, picks how many items to spawn between the min and max counts, and chooses that many
 * distinct spawn locations with one prefab for each. It then instantiates the items as children of
 * this object. A configuration that fails a check is logged and spawns nothing. With
 * allItemsMustBeDifferent the prefabs are distinct too. In the editor, gizmos mark the spawn
 * locations: gray normally and yellow when selected.
 */
using UnityEngine;
using System.Linq;

public class RandomSpawner : MonoBehaviour
{
	public int minItemsToSpawn, maxItemsToSpawn; // inclusive
	public bool allItemsMustBeDifferent;
	public bool editorWireframeOriginCentered = true;
	public Transform[] spawnLocations;
	public GameObject[] prefabs;

	void Start()
	{
		if( minItemsToSpawn <= 0 && maxItemsToSpawn <= 0 )
		{
			Debug.LogError( name + " is enabled but doesn't want to spawn any items" );
			return;
		}

		if( maxItemsToSpawn > spawnLocations.Length )
		{
			Debug.LogError( name + " wants to spawn " + minItemsToSpawn + "-" + maxItemsToSpawn + " items, but only " + spawnLocations.Length + " spawn locations are configured" );
			return;
		}

		if( allItemsMustBeDifferent && maxItemsToSpawn > prefabs.Length )
		{
			Debug.LogError( name + " wants to spawn " + minItemsToSpawn + "-" + maxItemsToSpawn + " different items, but only " + prefabs.Length + " prefabs are configured" );
			return;
		}

		if( prefabs.Length == 0 )
		{
			Debug.LogError( name + " wants to spawn " + minItemsToSpawn + "-" + maxItemsToSpawn + " items, but no prefabs are configured" );
			return;
		}

		// The int max of Random.Range is exclusive, hence the +1. A negative result is clamped to
		// 0, so min -1 and max 2 spawn nothing with chance 2 in 4.
		int numToSpawn = Mathf.Max( 0, Random.Range( minItemsToSpawn, maxItemsToSpawn + 1 ) );

		int[] prefabIndices;
		if( allItemsMustBeDifferent )
		{
			// Shuffles the indices by sorting on a random key and keeps the first numToSpawn; the
			// earlier check ensures there are that many prefabs.
			prefabIndices = Enumerable.Range( 0, prefabs.Length ).OrderBy( x => Random.value ).Take( numToSpawn ).ToArray();
		}
		else
		{
			prefabIndices = new int[ numToSpawn ];
			for( int n = 0; n < numToSpawn; n++ )
				prefabIndices[ n ] = Random.Range( 0, prefabs.Length );
		}

		// The earlier check keeps numToSpawn within the location count, so both index arrays have
		// numToSpawn entries.
		int[] locationIndices = Enumerable.Range( 0, spawnLocations.Length ).OrderBy( x => Random.value ).Take( numToSpawn ).ToArray();
		
		for( int n = 0; n < locationIndices.Length; n++ )
		{
			Transform location = spawnLocations[ locationIndices[ n ] ];
			
			GameObject spawn = Instantiate( prefabs[ prefabIndices[ n ] ], location.position, location.rotation );
			// true keeps the spawned object's world position and rotation when it is parented.
			spawn.transform.SetParent( transform, true );
		}
	}

	void draw( Color c )
	{
		Gizmos.color = c;

		// Gizmos draw in each location's local space. A non-centred origin lifts the sphere half a
		// unit and doubles its radius from 0.25 to 0.5.
		Vector3 pos = new Vector3( 0f, editorWireframeOriginCentered ? 0f : 0.5f, 0f );
		float scale = editorWireframeOriginCentered ? 0.25f : 0.5f;

		foreach( Transform t in spawnLocations )
		{
			if( t == null )
				continue;

			Gizmos.matrix = t.localToWorldMatrix;
			Gizmos.DrawWireSphere( pos, scale );
		}
	}
	
	void OnDrawGizmos()
	{
		draw( Color.gray );
	}

	void OnDrawGizmosSelected()
	{
		draw( Color.yellow );
	}
}
