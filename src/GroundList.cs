/*
 * Keeps the ground pieces that make up the track and the ground-type asset bundles they come from.
 * A caller sets which ground type indices are wanted and calls LoadingTick regularly. A small
 * state machine then either unloads one unwanted type or starts loading one wanted type at a time
 * through coroutines, and a loaded bundle's main GameObject supplies the GroundTypeData stored in
 * groundTypeData. ChooseRandomGroundPrefabNum picks a weighted prefab among the loaded types that
 * fits the previous piece's end edge. AddGroundPrefabNum instantiates that prefab and records its
 * extent plus the last Z per prefab and per tag, which later choices read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GroundList : MonoBehaviour
{
	/// <summary>
	/// Only its groundTypes array is read, in Awake; the ground type numbers used throughout are
	/// indices into that array.
	/// </summary>
	public GroundData groundData;
	public bool debugLoading = false;
	public GameObject unloadingIndicator = null;
	public GameObject loadingIndicator = null;
	
	private GroundData.GroundType[] groundTypes;
    /// <summary>
    /// Keyed by ground type index; a type counts as loaded exactly when it has an entry here.
    /// </summary>
    public Dictionary<int, GroundTypeData> groundTypeData { get; private set; }
	/// <summary>
	/// Records each Z where the edge type changes; AddGroundPrefabNum writes it and Reset clears
	/// it.
	/// </summary>
	private List<GroundTypeListEntry> groundTypeList;
	/// <summary>
	/// Placed pieces in placement order. Entries stay after their piece is destroyed, with ground
	/// set to null.
	/// </summary>
	private List<GroundListEntry> groundList;
	/// <summary>
	/// Keyed by groundType*1000 + prefab index and holds the end Z of that prefab's latest
	/// placement; for example, type 2 with prefab 5 gives key 2005.
	/// </summary>
	private Dictionary<int, float> groundPrefabLastZ;
	/// <summary>
	/// Keyed by the int value of an e_groundTag and holds the end Z of the latest piece carrying
	/// that tag.
	/// </summary>
	private Dictionary<int, float> groundTagLastZ;
	
	/// <summary>
	/// Both are keyed by ground type index; the object array is a copy of the bundle's assets, kept
	/// so that unloading can destroy them.
	/// </summary>
	private Dictionary<int, AssetBundle> loadedAssetBundles;
	private Dictionary<int, UnityEngine.Object[]> loadedAssetBundleObjects;
	
	/// <summary>
	/// Set by a load coroutine, then consumed and cleared by processLoadedGroundType.
	/// </summary>
	private GameObject mainLoadedObject;

    /// <summary>
    /// Index of the type being loaded, or -1 when none is.
    /// </summary>
    private int loadGroundType = -1;
    /// <summary>
    /// Ground type indices the loader should keep loaded; their order decides which one is loaded
    /// first.
    /// </summary>
    private List<int> wantGroundTypes = new List<int>(10);
	
	private enum e_loadingState
	{
		Idle,
		Unloading,
		Loading,
		FinishedLoading,
	}
	
	private e_loadingState loadingState = e_loadingState.Idle;
	/// <summary>
	/// Seconds of unscaled time since the last state change and since start; both are only logged.
	/// </summary>
	private float loadingStateAge = 0;
	private float totalAge = 0;
	
	private AsyncOperation unloadAsyncOperation = null;
	
	

	
	private void Awake ()
	{
		groundTypes = groundData.groundTypes;
		groundTypeData = new Dictionary<int, GroundTypeData> (groundTypes.Length);
		groundTypeList = new List<GroundTypeListEntry> (100);
		groundList = new List<GroundListEntry> (100);
		
		groundPrefabLastZ = new Dictionary<int, float> (300);
		// Counts the e_groundTag names (21) and uses that as the initial size of the tag and
		// bundle dictionaries.
		int numTags = System.Enum.GetNames (typeof(GroundData.e_groundTag)).Length;
		groundTagLastZ = new Dictionary<int, float> (numTags);
		
		loadedAssetBundles = new Dictionary<int, AssetBundle> (numTags);
		loadedAssetBundleObjects = new Dictionary<int, UnityEngine.Object[]> (numTags);
	}
	
	
	/// <summary>
	/// The indicators show Unloading or Loading only when debugLoading is set; otherwise both are
	/// switched off. SetActive is called only when the wanted state differs from the current one.
	/// </summary>
	private void setLoadingState (e_loadingState newState)
	{
		Debug.Log ("Loading State changed to " + newState + " at time " + totalAge + " (" + loadingStateAge + " since last change)");
		
		loadingState = newState;
		loadingStateAge = 0;
		
		bool unloadingIndicatorState = false;
		bool loadingIndicatorState = false;
		
		if (debugLoading)
		{
			switch (loadingState)
			{
				case e_loadingState.Idle:
					unloadingIndicatorState = false;
					loadingIndicatorState = false;
					break;
				case e_loadingState.Unloading:
					unloadingIndicatorState = true;
					loadingIndicatorState = false;
					break;
				case e_loadingState.Loading:
					unloadingIndicatorState = false;
					loadingIndicatorState = true;
					break;
				case e_loadingState.FinishedLoading:
					unloadingIndicatorState = false;
					loadingIndicatorState = false;
					break;
			}
		}
		
		if (unloadingIndicator != null && unloadingIndicator.activeSelf != unloadingIndicatorState)
			unloadingIndicator.SetActive (unloadingIndicatorState);
		
		if (loadingIndicator != null && loadingIndicator.activeSelf != loadingIndicatorState)
			loadingIndicator.SetActive (loadingIndicatorState);
	}
	
	
	/// <summary>
	/// Replaces all previous wants with every enabled type, by array index.
	/// </summary>
	public void SetAllGroundTypesRequired ()
	{
		wantGroundTypes.Clear ();
		
		for (int i=0; i<groundTypes.Length; i++)
		{
			if (groundTypes[i].enabled)
				wantGroundTypes.Add (i);
		}
	}
	public void SetOnlyGroundTypeRequired (int groundType)
	{
		wantGroundTypes.Clear ();
		wantGroundTypes.Add (groundType);
	}
	public void SetGroundTypeRequired (int groundType)
	{
		if (wantGroundTypes.Contains (groundType))
			return;
		
		wantGroundTypes.Add (groundType);
	}
	
	/// <summary>
	/// Only the want is dropped; the type stays loaded until a later LoadingTick unloads it.
	/// </summary>
	public void SetGroundTypeNotRequired (int groundType)
	{
		wantGroundTypes.Remove (groundType);
	}
	
	public bool IsGroundTypeLoaded (int groundType)
	{
		return groundTypeData.ContainsKey (groundType);
	}
	
	public int GetNumLoadedGroundTypes ()
	{
		return groundTypeData.Count;
	}
	
	/// <summary>
	/// True only in Idle, so a finished load counts as complete only after the next LoadingTick
	/// processes it and finds nothing else to load.
	/// </summary>
	public bool IsLoadingComplete ()
	{
		return loadingState == e_loadingState.Idle;
	}

	public void TestTick ()
	{

	}
	/// <summary>
	/// Must be called regularly; the coroutines move the state out of Unloading and Loading
	/// themselves.
	/// </summary>
	public void LoadingTick ()
	{
		loadingStateAge += Time.unscaledDeltaTime;
		totalAge += Time.unscaledDeltaTime;
		
		switch (loadingState)
		{
			case e_loadingState.Idle:
				// Unloading is tried before loading, so memory is freed before another bundle is
				// read, and only one operation runs at a time.
				if (tryToStartUnloading ())
				{
					Debug.Log ("Started unloading");
				} else
				if (tryToStartLoading ())
				{
					Debug.Log ("Started loading");
				}
				break;
			case e_loadingState.Unloading:
				break;
			case e_loadingState.Loading:
				break;
			case e_loadingState.FinishedLoading:
				// Loads are chained: once one finishes, the next wanted type starts without going
				// through Idle, and Idle is reached only when nothing is left to load.
				processLoadedGroundType ();
                loadGroundType = -1;
				if (tryToStartLoading ())
				{
					Debug.Log ("Started loading");
				} else
				{
					setLoadingState (e_loadingState.Idle);
				}
				break;
		}
		
	}
	
	private bool tryToStartLoading ()
	{
		foreach (int i in wantGroundTypes)
		{
            // Besides being wanted and not loaded, a type must match the save's last ground unlock
            // ID, which the grounds screen and the map set to the chosen ground.
            if (!IsGroundTypeLoaded(i) && Game.GetInstance().groundData.groundTypes[i].unlockID == CLsaveData.GetInstance().lastGroundUnlockID)
			{
				Debug.Log ("Starting loading ground type "+i);
				loadGroundType = i;
				setLoadingState (e_loadingState.Loading);
				StartCoroutine (doLoad_AssetBundle ());
				return true;
			}
		}
		
		return false;
	}
	/// <summary>
	/// Checks ground type indices 0 through 9 in order and unloads the first loaded one that is no
	/// longer wanted.
	/// </summary>
	private bool tryToStartUnloading ()
	{
		for (int i=0; i<10; i++)
		{
			if (IsGroundTypeLoaded (i))
			{
				if (!wantGroundTypes.Contains (i))
				{
					Debug.Log ("Starting unloading ground type "+i);
					setLoadingState (e_loadingState.Unloading);
					StartCoroutine (doUnload_AssetBundle (i));
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Reads the bundle named by the type's assetBundleName from the streaming assets folder with
	/// WWW and keeps the bundle. It then loads all the bundle's assets asynchronously and takes as
	/// main object the GameObject whose asset name equals the bundle name. A missing file is only
	/// logged, and the load still goes ahead.
	/// </summary>
	private IEnumerator doLoad_AssetBundle ()
	{
		
		String bundlePath = System.IO.Path.Combine (Application.streamingAssetsPath, groundTypes[loadGroundType].assetBundleName);
		String bundleName = groundTypes[loadGroundType].assetBundleName;
		Debug.Log ("LOAD[1] "+bundlePath+" / "+bundleName);
		if (System.IO.File.Exists (bundlePath))
		{
			Debug.Log ("Asset Bundle file exists");
		} else
		{
			Debug.LogError ("Asset Bundle file doesn't exist!");
		}
		
		float loadStartTime = Time.realtimeSinceStartup;
		WWW www = new WWW (bundlePath);
		yield return www;
		float bundleLoadedTime = Time.realtimeSinceStartup;
		Debug.Log ("LOAD[2] " + (bundleLoadedTime-loadStartTime));
		
		AssetBundle bundle = www.assetBundle;
		www.Dispose ();
		if (bundle != null)
		{
			loadedAssetBundles[loadGroundType] = bundle;
		} else
		{
			Debug.LogError ("bundle is NULL");
			// Finishing with no main object lets the loader reset instead of staying in Loading.
			setLoadingState (e_loadingState.FinishedLoading);
			yield break;
		}
		
		AssetBundleRequest abr = bundle.LoadAllAssetsAsync ();
		yield return abr;
		float assetsLoadedTime = Time.realtimeSinceStartup;
		Debug.Log ("LOAD[3] " + (assetsLoadedTime-bundleLoadedTime));
		
		// Copied so that doUnload_AssetBundle can later destroy each asset.
		loadedAssetBundleObjects[loadGroundType] = (UnityEngine.Object[])abr.allAssets.Clone ();
		
		int i_ = 0;
		foreach (UnityEngine.Object o in abr.allAssets)
		{
			// If several assets share the bundle name, the last one wins. If none does,
			// mainLoadedObject stays null and processLoadedGroundType treats the type as not
			// loaded.
			if (o.name == bundleName)
			{
				mainLoadedObject = o as GameObject;
			}
			i_++;
		}
			
		setLoadingState (e_loadingState.FinishedLoading);
	}
	
	private IEnumerator doUnload_AssetBundle (int groundType)
	{
		
		// Removed first, so the type reads as not loaded straight away while its assets are still
		// being destroyed.
		groundTypeData.Remove (groundType);
		
		if (loadedAssetBundles.ContainsKey (groundType))
		{
			float destroyStartTime = Time.realtimeSinceStartup;			
			int destroyedCount = 0;
			foreach (UnityEngine.Object asset in loadedAssetBundleObjects[groundType])
			{
				Destroy (asset);
				destroyedCount++;
				// Destroys five assets and then waits 0.01 seconds, spreading the work over
				// frames; for example, 12 assets get two pauses here plus the one after the loop.
				if ((destroyedCount % 5) == 0)
				{
					yield return new WaitForSeconds (0.01f);
				}
			}
			yield return new WaitForSeconds (0.01f);
			float destroyEndTime = Time.realtimeSinceStartup;
			Debug.Log ("Unloaded Assets from AssetBundle "+groundType+" in "+(destroyEndTime-destroyStartTime)+" seconds");
			
			float unloadStartTime = Time.realtimeSinceStartup;			
			// Unload(true) also drops the objects already loaded from the bundle.
			loadedAssetBundles[groundType].Unload (true);
			float unloadEndTime = Time.realtimeSinceStartup;
			Debug.Log ("Unloaded AssetBundle "+groundType+" in "+(unloadEndTime-unloadStartTime)+" seconds");
			
			loadedAssetBundles.Remove (groundType);
			loadedAssetBundleObjects.Remove (groundType);
			
		}
		
		// Waits for Unity to release assets that are no longer referenced before the loader
		// returns to Idle.
		yield return Resources.UnloadUnusedAssets ();
		
		
		setLoadingState (e_loadingState.Idle);
	}
	
	/// <summary>
	/// Loads the type's dataPrefabPath from Resources as the main object, without a bundle; the
	/// result goes through the same FinishedLoading step.
	/// </summary>
	private IEnumerator doLoad_Resources ()
	{
		
		float requestStartTime = Time.realtimeSinceStartup;
		Debug.Log ("LOAD");
		ResourceRequest rr = Resources.LoadAsync<GameObject> (groundTypes[loadGroundType].dataPrefabPath);
		float requestStartedTime = Time.realtimeSinceStartup;
		Debug.Log ("LOAD STARTED "+(requestStartedTime-requestStartTime));
		yield return rr;
		float requestFinishedTime = Time.realtimeSinceStartup;
		Debug.Log ("LOAD FINISHED "+(requestFinishedTime-requestStartedTime));
		
		
		mainLoadedObject = rr.asset as GameObject;
		
		setLoadingState (e_loadingState.FinishedLoading);
	}
	
	/// <summary>
	/// Resources counterpart of doUnload_AssetBundle: it forgets the type and frees unused assets.
	/// </summary>
	private IEnumerator doUnload_Resources (int groundType)
	{
		
		groundTypeData.Remove (groundType);
		
		yield return Resources.UnloadUnusedAssets ();
		
		
		setLoadingState (e_loadingState.Idle);
	}
	
	/// <summary>
	/// A missing mainLoadedObject counts as one without GroundTypeData; it is cleared here so a
	/// later load cannot reuse it.
	/// </summary>
	private void processLoadedGroundType ()
	{
        int groundType = loadGroundType;
        GroundTypeData data = mainLoadedObject != null ? mainLoadedObject.GetComponent <GroundTypeData> () : null;
        mainLoadedObject = null;
		
		if (data != null)
		{
            
            // From here on IsGroundTypeLoaded is true and the type's prefabs take part in
            // ChooseRandomGroundPrefabNum.
            groundTypeData[groundType] = data;
		} else
		{
        	Debug.Log ("Resource didn't contain a GrondTypeData component");
			// The type stays unloaded and is loaded again, so its bundle is let go here.
			if (loadedAssetBundles.ContainsKey (groundType))
			{
				loadedAssetBundles[groundType].Unload (true);
				loadedAssetBundles.Remove (groundType);
				loadedAssetBundleObjects.Remove (groundType);
			}
        }
		
	}
	
	
	/// <summary>
	/// Destroys every placed piece, working from the end of the list, and clears the Z records;
	/// loaded types and wants are kept.
	/// </summary>
	public void Reset ()
	{
		groundTypeList.Clear ();
		
		while (groundList.Count > 0)
		{
			GroundListEntry item = groundList[groundList.Count-1];
			groundList.RemoveAt (groundList.Count-1);
			
			// item.ground is null for pieces already removed by RemoveGroundBeforeZ.
			if (item.ground != null && item.ground.gameObject != null)
				Destroy (item.ground.gameObject);
		}
		
		groundPrefabLastZ.Clear ();
		groundTagLastZ.Clear ();
	}
	
	/// <summary>
	/// Linear search by unlockID over all types, whether loaded or not.
	/// </summary>
	public bool ContainsGroundWithUnlockID (int unlockID)
	{
		for (int i=0; i<groundTypes.Length; i++)
		{
			if (groundTypes[i].unlockID == unlockID)
				return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Walks groundList in order and keeps the end Z of the last funnel that ends below trackZ. The
	/// first funnel ending at or past trackZ stops the walk by setting i past the end. Returns
	/// -99999 when no funnel qualifies.
	/// </summary>
	public float GetLastFunnelZBefore (float trackZ)
	{
		float closestZ = -99999f;
		
		for (int i=0; i<groundList.Count; i++)
		{
			if (groundList[i].isFunnel)
			{
				if (groundList[i].endPos.z < trackZ)
				{
					closestZ = groundList[i].endPos.z;
				} else
				{
					i = groundList.Count;
				}
			}
		}
		
		return closestZ;
	}

	/// <summary>
	/// Destroys pieces ending before beforeZ but keeps their entries, with ground set to null, so
	/// list positions stay the same. A type is marked not required only when the next entry has a
	/// different type and no later entry has this one. For example, with types 1,1,2, removing the
	/// second 1 drops the want for type 1. The last entry is never checked.
	/// </summary>
	public void RemoveGroundBeforeZ (float beforeZ)
	{
		
		
		for (int i=0; i<groundList.Count; i++)
		{
			GroundListEntry gle = groundList[i];
			
			if (gle.ground != null)
			if (gle.endPos.z < beforeZ)
			{
				Destroy (gle.ground.gameObject);
				gle.ground = null;
				// GroundListEntry is a struct, so the changed copy must be written back.
				groundList[i] = gle;
				

				if (i < groundList.Count-1)
				{
					bool foundAnother = false;
					if (gle.groundTypeNum != groundList[i+1].groundTypeNum)
					{
						for (int j=i+1; j<groundList.Count && (foundAnother == false); j++)
						{
							if (groundList[j].groundTypeNum == gle.groundTypeNum)
								foundAnother = true;
						}
						
						if (foundAnother == false)
							SetGroundTypeNotRequired (gle.groundTypeNum);
						
					}
				}
				
			}
			
		}
		
	}
	
	/// <summary>
	/// Checks a move against each piece whose Z span, widened by 2 on each side, holds both points,
	/// skipping pieces where both points lie beyond the same end. Positions map to 2-unit cells: cz
	/// = round((z - (startZ - 1)) / 2) and cx = round(x / 2) + 6. For example, startZ 10 and z 13
	/// give cz 2, and x -4 gives cx 4. Returns false when either cell is not walkable or a fence
	/// lies between them.
	/// </summary>
	public bool CanMoveFromGroundPosToGroundPos (float x1, float z1, float x2, float z2)
	{
		foreach (GroundListEntry gle in groundList)
		{
			if (z1 > gle.startPos.z - 2 && z1 < gle.endPos.z + 2 && z2 > gle.startPos.z - 2 && z2 < gle.endPos.z + 2)
			{
				if (z1 < gle.startPos.z && z2 < gle.startPos.z)
					continue;
				if (z1 > gle.endPos.z && z2 > gle.endPos.z)
					continue;
				
				int cz1 = Mathf.RoundToInt ((z1 - (gle.startPos.z - 1)) / 2);
				int cz2 = Mathf.RoundToInt ((z2 - (gle.startPos.z - 1)) / 2);
				int cx1 = Mathf.RoundToInt (x1 / 2) + 6;
				int cx2 = Mathf.RoundToInt (x2 / 2) + 6;
				
				// Rows are indexed from the end, so cell row cz is read at numRows - cz - 1; with
				// 10 rows, cz 2 reads row 7.
				int numRows = gle.ground.walkableCells.Length;
				if (! gle.ground.walkableCells[numRows-cz1-1].isWalkable[cx1]) return false;
				if (! gle.ground.walkableCells[numRows-cz2-1].isWalkable[cx2]) return false;
				
				// z distance isn't 1, so must cross i lines
				if (cz1 != cz2)
				{
					int minz = Mathf.Min (cz1, cz2);
					int maxz = Mathf.Max (cz1, cz2);
					
					// A horizontal fence blocks when it sits in the start column and its z lies in
					// [minz, maxz).
					foreach (Ground.Fence fence in gle.ground.horizontalFences)
					{
						if (cx1 == fence.x)
						if (minz <= fence.z && maxz > fence.z)
							return false;
					}
				}
				
				// x distance isn't 1, so must cross a face 
				if (cx1 != cx2)
				{
					int minx = Mathf.Min (cx1, cx2);
					int maxx = Mathf.Max (cx1, cx2);
					
					// A vertical fence blocks when its z equals cz1 - 1 and its x lies in [minx,
					// maxx).
					foreach (Ground.Fence fence in gle.ground.verticalFences)
					{
						if (cz1-1 == fence.z)
						if (minx <= fence.x && maxx > fence.x)
							return false;
					}
				}
			}
		}
		
		return true;
	}

	/// <summary>
	/// Returns the TrackLocators, in a piece that strictly contains pos.z, whose pathStart is
	/// within 0.1 units of pos and whose yaw is within 1 degree of rot. DeltaAngle handles
	/// wrap-around, so 359 and 1 differ by 2. Returns null when nothing matches.
	/// </summary>
	public TrackLocators GetFixedTrackAtPos (Vector3 pos, float rot)
	{
		foreach (GroundListEntry gle in groundList)
		{
			if (pos.z > gle.startPos.z && pos.z < gle.endPos.z)
			{
				TrackLocators[] tlo = gle.ground.gameObject.GetComponentsInChildren <TrackLocators> ();
				
				foreach (TrackLocators tl in tlo)
				{
					Transform tf = tl.pathStart.transform;
					Vector3 dif = tf.position - pos;
					if (dif.magnitude < 0.1f)
					{
						Vector3 eu = tf.eulerAngles;
						if (Mathf.Abs (Mathf.DeltaAngle (eu.y, rot)) < 1f)
						{
							return tl;
						}
					}
				}
			}
		}
		return null;
	}
	
	
	
	/// <summary>
	/// Returns the array position of the first type whose unlockID equals the save's
	/// lastGroundUnlockID, or the array length when none matches.
	/// </summary>
	public int GetGroundTypeAtZ (float z)
	{
		int index = 0;
		foreach (var item in Game.GetInstance().groundData.groundTypes)
		{
			if (item.unlockID == CLsaveData.GetInstance().lastGroundUnlockID)
				break;
			index++;
		}
		return index;
	}
	
	/// <summary>
	/// Takes the highest value reported by any piece covering z, with inclusive bounds; returns 0
	/// when no piece covers z.
	/// </summary>
	public float GetMinSafeHeightAtZ (float z)
	{
		float minSafeHeight = 0f;
		
		foreach (GroundListEntry gle in groundList)
		{
			if (z >= gle.startPos.z && z <= gle.endPos.z)
			{
				minSafeHeight = Mathf.Max (minSafeHeight, gle.ground.GetMinSafeHeightAt (z));
			}
		}
		
		return minSafeHeight;
	}
	
	/// <summary>
	/// groundList must hold at least one entry, since the previous end edge type comes from the
	/// last one. Each enabled prefab of a loaded, enabled type that passes the Z and edge checks
	/// has its probability multiplied by every rule whose condition holds, and those still above 0
	/// become candidates. Returns a key, groundType*1000 + prefab index, or 0 when nothing
	/// qualifies.
	/// </summary>
	public int ChooseRandomGroundPrefabNum (float z)
	{
		GroundData.e_edgeType prevEndEdgeType = groundList[groundList.Count-1].endEdgeType;
		// At most 100 candidates are kept; any further ones are left out of the draw.
		int[] prefabNum = new int[100];
		float[] prefabProbability = new float[100];
		float runningProbability = 0;
		int numAvailablePrefabs = 0;
		
		foreach (KeyValuePair <int, GroundTypeData> pair in groundTypeData)
		{
			int groundType = pair.Key;
			GroundTypeData gtd = pair.Value;
			
			if (! gtd.enabled)
				// Skip disabled ground types
				continue;
			
			for (int n=0; n<gtd.groundPrefabs.Length; n++)
			{
				GroundData.GroundPrefab gp = gtd.groundPrefabs[n];
				
				if (! gp.enabled)
					// Skip disabled prefabs
					continue;
				
				if (z < gp.minZfirst)
					// Skip prefabs that shouldn't appear a the start of a group
					continue;
				
				if (gp.startEdgeType != prevEndEdgeType)
					// Skip prefabs that don't match the type of terrain required at the end of the previous one
					continue;
				
				int prefabKey = groundType*1000 + n;
				if (groundPrefabLastZ.ContainsKey (prefabKey))
				{
					// The gap is measured from the end Z of the prefab's latest placement.
					if (z < groundPrefabLastZ[prefabKey] + gp.minZbetween)
						// Skip prefabs that haven't waited long enough since the last appeasrance
						continue;
				}
				
				float probability = gp.probability;
				
				foreach (GroundData.GroundRule grule in gp.groundRules)
				{
					switch (grule.ruleType)
					{
						case GroundData.e_groundRuleType.LessThanZDistanceFromStart:
							if (z < grule.ruleParam)
								probability *= grule.probabilityScale;
							break;
						
						case GroundData.e_groundRuleType.MoreThanZDistanceFromStart:
							if (z >= grule.ruleParam)
								probability *= grule.probabilityScale;
							break;
						
						case GroundData.e_groundRuleType.NextGroundTypeIsNotLoaded:
							// Rules on load state also apply while any load is still in progress.
							if (!IsLoadingComplete () || !IsGroundTypeLoaded (Game.GetInstance().nextGroundTypeNum))
								probability *= grule.probabilityScale;
							break;
							
						case GroundData.e_groundRuleType.GroundTypeIsNotLoaded:
							int groundTypeNum = grule.otherPrefabNum;
							if (!IsLoadingComplete () || !IsGroundTypeLoaded (groundTypeNum))
								probability *= grule.probabilityScale;
							break;
						
						case GroundData.e_groundRuleType.DEPRECATED_ShouldNotSpawnCharacters:
							break;
						
						case GroundData.e_groundRuleType.LessThanZDistanceFromTag:
							// If the tag has never appeared, this rule and
							// MoreThanZDistanceFromTag leave the probability unchanged.
							int op2 = grule.otherPrefabNum;
							if (groundTagLastZ.ContainsKey (op2))
							if (z < groundTagLastZ[op2] + grule.ruleParam)
								probability *= grule.probabilityScale;
							break;
						
						case GroundData.e_groundRuleType.MoreThanZDistanceFromTag:
							int op3 = grule.otherPrefabNum;
							if (groundTagLastZ.ContainsKey (op3))
							if (z >= groundTagLastZ[op3] + grule.ruleParam)
								probability *= grule.probabilityScale;
							break;
							
						case GroundData.e_groundRuleType.ShouldNotSpawnDropOffStation:
							if (! Game.GetInstance().ShouldSpawnDropoffStationAtZ (z))
								probability *= grule.probabilityScale;
							break;
							
						case GroundData.e_groundRuleType.GroundTypeIsNotUnlocked:
							int groundTypeToTest = grule.otherPrefabNum;
							int unlockIdToTest = groundTypes[groundTypeToTest].unlockID;
							// Types with unlockID 0 or less count as unlocked here.
							if (unlockIdToTest > 0)
							if (! CLsaveData.GetInstance().IsUnlocked(unlockIdToTest))
								probability *= grule.probabilityScale;
							break;
							
						case GroundData.e_groundRuleType.TagHasNotYetAppeared:
							int tagPrefabNum = grule.otherPrefabNum;
							if (! groundTagLastZ.ContainsKey (tagPrefabNum))
								probability *= grule.probabilityScale;
							break;
							
						case GroundData.e_groundRuleType.TagHasAppeared:
							int tagPrefabNum1 = grule.otherPrefabNum;
							if (groundTagLastZ.ContainsKey (tagPrefabNum1))
								probability *= grule.probabilityScale;
							break;
						
						case GroundData.e_groundRuleType.LessThanPassengersPickedUpSoFar:
							int ps1 = (int)grule.ruleParam;
							if (Game.GetInstance().passengersCollectedThisGame < ps1)
								probability *= grule.probabilityScale;
							break;
						
						case GroundData.e_groundRuleType.MoreThanPassengersPickedUpSoFar:
							int ps2 = (int)grule.ruleParam;
							if (Game.GetInstance().passengersCollectedThisGame > ps2)
								probability *= grule.probabilityScale;
							break;
						
						default:
							Debug.LogError ("Unknown rule type");
							break;
					}
				}
				
				if (probability > 0)
				{
					if (numAvailablePrefabs < prefabNum.Length)
					{
						prefabNum[numAvailablePrefabs] = prefabKey;
						prefabProbability[numAvailablePrefabs] = probability;
						runningProbability += probability;
						numAvailablePrefabs ++;
					}
				}
			
			}
		}
		
		
		// Weighted draw: the first candidate whose running total reaches the drawn value is
		// returned. For example, with weights 1 and 3 (total 4) and a draw of 2.5: 2.5 > 1, so the
		// total becomes 1; then 2.5 is not above 4, so the second candidate is returned.
		float probabilityTest = UnityEngine.Random.Range (0, runningProbability);
		float checkProbability = 0;
				
		for (int i=0; i<numAvailablePrefabs; i++)
		{
			float pr = prefabProbability[i];
			
			if (probabilityTest > checkProbability + pr)
				checkProbability += pr;
			else
				return prefabNum[i];
		}
				
		Debug.Log ("No valid ground available!");
		// With no candidates the total is 0 and the loop does not run, so 0 is returned, which is
		// also the key of type 0, prefab 0.
		return 0;
	}
	
	
	/// <summary>
	/// Reads the last piece's next ground locator, so groundList must not be empty.
	/// </summary>
	public Vector3 GetNextGroundPos ()
	{
		return groundList[groundList.Count-1].ground.nextGroundLocator.transform.position;
	}
	
	
	/// <summary>
	/// Instantiates the prefab at (x, 0, z) under the game's ground parent. It then appends an
	/// entry whose end is the piece's next ground locator, rounded per axis (for example 35.6
	/// becomes 36). prefabNum is an index into the type's groundPrefabs, not a combined key.
	/// </summary>
	public GameObject AddGroundPrefabNum (int groundTypeNum, int prefabNum, float x, float z)
	{	
		int prefabKey = groundTypeNum * 1000 + prefabNum;
		GroundData.GroundPrefab gp = groundTypeData[groundTypeNum].groundPrefabs[prefabNum];
		
		GroundListEntry gle;
		gle = new GroundListEntry();
		gle.groundTypeNum = groundTypeNum;
		gle.endEdgeType = gp.endEdgeType;
		gle.isFunnel = gp.isFunnel;
		
		gle.startPos = new Vector3 (x, 0, z);
		GameObject go = GameObject.Instantiate (gp.prefab, gle.startPos, Quaternion.identity);

		go.transform.parent = Game.GetInstance().groundParent;
		
		Ground gr = go.GetComponent <Ground> ();
		gle.ground = gr;
		
		Vector3 np = gr.nextGroundLocator.transform.position;
		gle.endPos = new Vector3 (Mathf.Round (np.x), Mathf.Round (np.y), Mathf.Round (np.z));
		
		groundList.Add (gle);
		
		int edgeType = (int) gp.endEdgeType;
		// The first piece always opens groundTypeList at Z 0. Later pieces add an entry only when
		// their end edge type is below AlpineForest1 and differs from the last one recorded. The
		// entry starts at the midpoint of the piece's start and end Z; for example, z 40 and end
		// 60 give 50.
		if (groundList.Count <= 1)
		{
			GroundTypeListEntry gtle;
			gtle = new GroundTypeListEntry();
			gtle.startZ = 0;
			gtle.groundType = edgeType;
			groundTypeList.Add (gtle);
		} else
		if (edgeType >= (int) GroundData.e_edgeType.AlpineForest1)
		{
			// Don't count these!
		} else
		if (edgeType != groundTypeList[groundTypeList.Count-1].groundType)
		{
			GroundTypeListEntry gtle;
			gtle = new GroundTypeListEntry();
			gtle.startZ = (z + gle.endPos.z) / 2f;
			gtle.groundType = edgeType;
			groundTypeList.Add (gtle);
		}
		
		// These end Z values feed the minZbetween check and the tag rules in
		// ChooseRandomGroundPrefabNum.
		groundPrefabLastZ[prefabKey] = gle.endPos.z;
		
		for (int i=0; i<gp.tags.Length; i++)
		{
			int tag = (int) gp.tags[i];
			groundTagLastZ[tag] = gle.endPos.z;
		}

		return go;
	}
	

	
	/// <summary>
	/// Copied by value, so changes made through a local copy must be stored back into groundList.
	/// </summary>
	private struct GroundListEntry
	{
		/// <summary>
		/// Set to null once RemoveGroundBeforeZ destroys the piece.
		/// </summary>
		public Ground ground;
		public int groundTypeNum;
		public GroundData.e_edgeType endEdgeType;
		public bool isFunnel;
		public Vector3 startPos, endPos;
	}
	
	/// <summary>
	/// groundType holds an e_edgeType value, not a ground type index.
	/// </summary>
	private struct GroundTypeListEntry
	{
		public float startZ;
		public int groundType;
	}
}
