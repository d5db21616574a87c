/*
 * A ground segment that, in Awake, fits its safe-height table to its walkable rows. It then spawns
 * its character groups and pickups, with Game deciding how many, and reports each spawn back to
 * Game. Afterwards it answers grid queries: positions map to 2-unit cells, with z measured from
 * the segment's origin and x offset by 12. walkableCells rows are read from the end, so higher z
 * maps to earlier rows.
 */
using UnityEngine;
using System.Linq;

public class Ground : MonoBehaviour
{
	[System.Serializable]
	public class WalkableCells
	{
		public bool[] isWalkable;
	}
	
	[System.Serializable]
	public class Fence
	{
		public int x;
		public int z;
	}
	
	public Transform nextGroundLocator;

	[Header("Characters")]
	public CharacterGroup[] characterGroups;

	[Header("Pickups")]
	public int minPickups = 0;
	public int maxPickups = 2;
	public Transform[] pickupSpawnLocations;
	
	[Header("Navigation")]
	public WalkableCells[] walkableCells;
	public Fence[] horizontalFences;
	public Fence[] verticalFences;

	[Header("Safe heights")]
	public float[] minSafeHeights;


	private void Awake()
	{
		int horizontalCells = Mathf.RoundToInt(nextGroundLocator.transform.localPosition.z / 2.0f);
		
		int cellRows = walkableCells.Length - 2;
		
		// minSafeHeights holds one entry per walkableCells row minus one. Missing entries default
		// to 1.5 and extra ones are dropped; for example, 6 rows and 3 heights give [h0, h1, h2,
		// 1.5, 1.5].
		if(minSafeHeights == null)
		{
			minSafeHeights = new float[walkableCells.Length - 1];
			for(int i = 0; i < minSafeHeights.Length; i++)
			{
				minSafeHeights[i] = 1.5f;
			}
		}
		else if(minSafeHeights.Length != walkableCells.Length - 1)
		{
			float[] oldSafeHeights = minSafeHeights;
			
			minSafeHeights = new float[walkableCells.Length - 1];
			for(int i = 0; i < minSafeHeights.Length; i++)
			{
				minSafeHeights[i] = (i < oldSafeHeights.Length) ? oldSafeHeights[i] : 1.5f;
			}
		}
		
		// Shuffle the array of IDs
		int[] shuffledSpawnLocationIDs = Enumerable.Range(0, characterGroups.Length).OrderBy(x => UnityEngine.Random.value).ToArray();
		
		for(int i = 0; i < shuffledSpawnLocationIDs.Length; i++)
		{
			CharacterGroup cg = characterGroups[shuffledSpawnLocationIDs[i]];
			
			float z = cg.transform.position.z;
			
			// shouldAlwaysSpawn skips Game's check, but the spawn is still reported through
			// DidSpawnCharacterGroupAtZ.
			if(cg.shouldAlwaysSpawn || Game.GetInstance().ShouldSpawnCharacterGroupAtZ(z))
			{
				int spawningCharacterCount = cg.characterSpawnLocations.Length;
				
				cg.Initialise(true);
				
				Game.GetInstance().DidSpawnCharacterGroupAtZ(z, spawningCharacterCount);
			}
			else
			{
				cg.Initialise(false);
			}
		}
		
		if(pickupSpawnLocations.Length > 0 && maxPickups > 0)
		{
			float z = base.transform.position.z;
			
			int maxPickupsLimit = Game.GetInstance().GetMaxPickupsToSpawnAtZ(z);
			// The tutorial forces zero pickups. Otherwise Game's limit is clamped to this
			// segment's range; for example, a limit of 5 with a range of 0 to 2 gives 2.
			if(Game.GetInstance().isTutorial)
				maxPickupsLimit = 0;
			else
				maxPickupsLimit = Mathf.Clamp(maxPickupsLimit, minPickups, maxPickups);
			
			if(maxPickupsLimit > 0)
			{
				// Shuffle the array of IDs
				int[] shuffledPickupLocationIDs = Enumerable.Range(0, pickupSpawnLocations.Length).OrderBy(x => UnityEngine.Random.value).Take(maxPickupsLimit).ToArray();
				
				int pickupsSpawned = 0;
				
				for(int i = 0; i < shuffledPickupLocationIDs.Length; i++)
				{
					// Grab spawn location from shuffled list
					Transform spawnLocation = pickupSpawnLocations[shuffledPickupLocationIDs[i]];
					
					GameObject pickupPrefab = Game.GetInstance().GetRandomPickupPrefab();
					
					// A null location or prefab is skipped and not counted in pickupsSpawned.
					if(spawnLocation != null && pickupPrefab != null)
					{
						GameObject pickup = GameObject.Instantiate(pickupPrefab, spawnLocation.position, Quaternion.identity);
						
						pickup.transform.parent = base.transform;
						
						pickupsSpawned++;
					}
				}
				
				Game.GetInstance().DidSpawnPickupsAtZ(z, pickupsSpawned);
			}
		}
	}
	
	public float GetMinSafeHeightAt(float _z)
	{
		// Example: an offset of 5.2 rounds to 5, and 5 >> 1 gives row 2. A negative offset shifts
		// to a negative row, so any row outside the table returns 20.
		int row = Mathf.RoundToInt(_z - base.transform.position.z) >> 1;
		
		if (row >= 0 && row < minSafeHeights.Length)
		{
			return minSafeHeights[row];
		}
		
		return 20.0f;
	}
	
	public void MakeGroundUnwalkableAt(float _x, float _z)
	{
		// Example: _x = 3 gives 15 >> 1 = 7. The row index is walkableCells.Length - (z + 2); with
		// 10 rows, z = 0 maps to row 8 and z = 8 to row 0. Any cell outside the grid is ignored.
		int x = Mathf.RoundToInt(_x + 12.0f) >> 1;
		
			int z = Mathf.RoundToInt(_z - base.transform.position.z) >> 1;
			
			if (walkableCells.Length - (z + 2) >= 0 && walkableCells.Length - (z + 2) < walkableCells.Length && x >= 0 && x < walkableCells[walkableCells.Length - (z + 2)].isWalkable.Length)
			{
				walkableCells[walkableCells.Length - (z + 2)].isWalkable[x] = false;
			}
	}
	
	public void MakeGroundWalkableAt(float _x, float _z)
	{
		// Uses the same cell mapping and bounds check as MakeGroundUnwalkableAt, setting the cell
		// back to walkable.
		int x = Mathf.RoundToInt(_x + 12.0f) >> 1;
		
			int z = Mathf.RoundToInt(_z - base.transform.position.z) >> 1;
			
			if (walkableCells.Length - (z + 2) >= 0 && walkableCells.Length - (z + 2) < walkableCells.Length && x >= 0 && x < walkableCells[walkableCells.Length - (z + 2)].isWalkable.Length)
			{
				walkableCells[walkableCells.Length - (z + 2)].isWalkable[x] = true;
			}
	}
}
