/*
 * Holds the ground type table and the data types that describe ground prefabs and the rules that
 * weight how likely each one is to spawn. On Awake it reads one JSON row per ground type from the
 * game data and fills the matching entry of the inspector-set groundTypes array, in order. It then
 * registers each entry as an item and indexes it by unlockID in groundTypesDic. GroundList reads
 * groundTypes by array index, while GetGroundType and the dictionary look types up by unlockID.
 * GroundPrefab and GroundRule entries are held by GroundTypeData components and are evaluated when
 * the next ground piece is chosen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroundData : MonoBehaviour
{
	/// <summary>
	/// Each prefab stores tag values. GroundList records the end Z of the latest placed piece for
	/// each tag value, and rules refer to a tag through GroundRule.otherPrefabNum.
	/// </summary>
	public enum e_groundTag //for new code
	{
		//Edge Types
		T0_DropOffStation = 0,
		T1_Balloon = 1,
		T2_Clouds = 2,
		T3_MajorTransition = 3,
		T4_MinorTransition = 4,
		T5_MazeStart = 5,
		T6_MazeEnd = 6,
		T7_MechDoorsTutorial = 7,
		T8_CrossingOrBarge = 8,
		T9_IndividualDesertFence = 9,
		T10_MedievalSideTunnel = 10,
		T11_MedievalCrossSection = 11,
		T12_MilitaryFences = 12,
		T13_BeachBoardwalk = 13,

		T100_AlpineExit = 100,
		T101_DesertExit = 101,
		T102_IceExit = 102,
		T103_MechExit = 103,
		T104_MedievalExit = 104,
		T105_BeachExit = 105,
		T106_MilitaryExit = 106,


	}
	
	
	/// <summary>
	/// A prefab can follow another only when its startEdgeType equals the previous piece's
	/// endEdgeType. Values from AlpineForest1 upward are ignored when GroundList records where the
	/// ground type changes.
	/// </summary>
	public enum e_edgeType	//for old code
	{
		Alpine = 0,
		Desert = 1,
		Ice = 2,
		Mech = 3,
		Medieval = 4,
		Beach = 5,
		Military = 6,
		City = 7,
		Cave = 8,
		ToyTown = 9,
		EdgeType10_DO_NOT_USE = 10,
		EdgeType11_DO_NOT_USE = 11,
		EdgeType12_DO_NOT_USE = 12,
		EdgeType13_DO_NOT_USE = 13,
		EdgeType14_DO_NOT_USE = 14,
		EdgeType15_DO_NOT_USE = 15,
		EdgeType16_DO_NOT_USE = 16,
		EdgeType17_DO_NOT_USE = 17,
		EdgeType18_DO_NOT_USE = 18,
		TransitionMid = 19,

		// ---------
		// Alpine prefab types
		AlpineForest1 = 20,
		AlpineForest2 = 21,
		AlpineForest3 = 22,

		// ---------
		// Desert prefab types
		DesertPaths = 23,
		DesertFences1 = 24,
		DesertFences2 = 25,

		// ---------
		// Ice prefab tyesp
		IceMaze = 26,

		// ---------
		// Mech prefab types
		MechMaze = 27,
		MechDoors1 = 28,
		MechDoors2 = 29,

		// ---------
		// Military prefab types
		MilitaryBaseMaze = 30,

		// ---------
		//Medieval Prefab types
		MedievalMaze = 31,

		// ---------
		// More spares
		EdgeType32_SPARE = 32,
		EdgeType33_SPARE = 33,
		EdgeType34_SPARE = 34,
		EdgeType35_SPARE = 35,

		// ---------
		// Special types used by code but shouldn't be assigned
		EdgeType_UNDEFINED = 9999999,
	}
	[System.Serializable]
	public class LightSettings
	{
		public Color ambientColor;
		[Range(0, 8)]
		public float ambientIntensity;

		public Color lightColor;
		[Range(0, 8)]
		public float lightIntensity;
		[Range(0, 1)]
		public float shadowStrength;
	}

    [System.Serializable]
    public class GroundType : Item
    {
        public string editorLabel = string.Empty;
        public string nameKey = string.Empty;
        public Sprite sprite;
        public Sprite sprite_outline;
        public string assetBundleName = string.Empty;
        public string dataPrefabPath = string.Empty;
        public LightSettings normalLightSettings;
        public int unlockID = 0;
        public int unlockCost = 0;
        public bool enabled = true;

        /// <summary>
        /// Every field is read as a string. unlockID, unlockCost and enabled must parse as integers
        /// or int.Parse throws, and enabled is true only for the value 1, so "2" gives false.
        /// sprite, sprite_outline and normalLightSettings are not touched and keep their inspector
        /// values.
        /// </summary>
        public void DeserializeData(JSONObject json)
        {
            editorLabel = json.GetString("editorLabel");
            nameKey = json.GetString("nameKey");
            assetBundleName = json.GetString("assetBundleName");
            dataPrefabPath = json.GetString("dataPrefabPath");
            unlockID = int.Parse(json.GetString("unlockID"));
            unlockCost = int.Parse(json.GetString("unlockCost"));
            enabled = int.Parse(json.GetString("enabled")) == 1 ? true : false;
        }

        public bool IsUnlocked()
        {
            // A type is unlocked when it is enabled and the minimum index that mapUnlockData gives
            // for its unlockID is at most the save's unLockMaxGroundId. For example, index 3 with
            // a max of 4 is unlocked, and with a max of 2 it is not.
            return enabled && (GameManager.GetInstance().mapUnlockData.GetMinIndexFromMapId(unlockID) <= CLsaveData_tw.Instance.unLockMaxGroundId);
        }
    }
	
	/// <summary>
	/// A rule multiplies a prefab's probability by probabilityScale when its condition holds.
	/// ruleParam is a Z threshold or a passenger count, and otherPrefabNum is a ground type index
	/// or an e_groundTag value, depending on ruleType.
	/// </summary>
	[System.Serializable]
	public class GroundRule
	{
		public e_groundRuleType ruleType;
		public float ruleParam;
		public int otherPrefabNum;
		public float probabilityScale;

		
	}
	public enum e_groundRuleType
	{
		LessThanZDistanceFromStart,
		MoreThanZDistanceFromStart,
		NextGroundTypeIsNotLoaded,
		GroundTypeIsNotLoaded,
		/// <summary>
		/// This value is still accepted and has no effect on probability.
		/// </summary>
		DEPRECATED_ShouldNotSpawnCharacters,
		LessThanZDistanceFromTag,
		MoreThanZDistanceFromTag,
		ShouldNotSpawnDropOffStation,
		GroundTypeIsNotUnlocked,
		TagHasNotYetAppeared,
		TagHasAppeared,
		LessThanPassengersPickedUpSoFar,
		MoreThanPassengersPickedUpSoFar,
	}
	
	/// <summary>
	/// minZfirst is the smallest Z at which the prefab may be chosen at all. minZbetween is the gap
	/// required after the end of its previous instance, and probability is the base weight before
	/// rules are applied.
	/// </summary>
	[System.Serializable]
	public class GroundPrefab
	{
		public GameObject prefab;
		public bool enabled;
		public bool isFunnel;
		public e_groundTag[] tags;
		public e_edgeType startEdgeType;
		public e_edgeType endEdgeType;
		public float probability;
		public float minZfirst;
		public float minZbetween;
		public GroundRule[] groundRules;

		public bool expandInEditor;
	}
	public GroundType[] groundTypes;
	/// <summary>
	/// 按解锁ID存储地面类型
	/// </summary>
	public Dictionary<int, GroundType> groundTypesDic = new Dictionary<int, GroundType>();
	/// <summary>
	/// Rows are matched to groundTypes by position, so the array must have at least as many entries
	/// as there are rows. Dictionary.Add throws if two rows share an unlockID.
	/// </summary>
	private void Awake ()
	{
      
        JSONObject json = LoadManager.GetGamedata(DataType.ground);      
        List<JSONObject> groundRows = json.GetListValue();
        for (int i = 0; i < groundRows.Count; i++)
        {
            groundTypes[i].DeserializeData(groundRows[i]);
            groundTypes[i].InitItem(ItemsType.Ground, groundTypes[i].unlockID, 1);
            groundTypesDic.Add(groundTypes[i].unlockID, groundTypes[i]);
        }

	}
	

	
	/// <summary>
	/// Linear search that returns the first type with the given unlockID, or null when none has it.
	/// </summary>
	public GroundType GetGroundType (int unlockID)
	{
		for (int i=0; i<groundTypes.Length; i++)
		{
			if (groundTypes[i].unlockID == unlockID)
				return groundTypes[i];
		}
		
		return null;
	}

}
