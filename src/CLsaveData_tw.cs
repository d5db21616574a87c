/*
 * Keeps the player's mission, map, gift-purchase and unlock progress and moves it to and from the
 * storage of the CLsaveData base class. Save writes each field under a short key, and the
 * dictionaries are encoded as strings by the helpers at the end of the class. Load reads the same
 * keys back and decodes the dictionaries with the matching helpers, so both methods must agree on
 * each field's key and encoding.
 */
using UnityEngine;
using System.Collections.Generic;

public class CLsaveData_tw : CLsaveData {
	/// <summary>
	/// Save and Load must use the same key for a field; renaming one leaves values stored under the
	/// old key unread.
	/// </summary>
	private const string KEY_activeMissions = "actMis";
	private const string KEY_curMissionLv = "mLv";
	private const string KEY_missionRefreshTime = "mrt";
	private const string KEY_curGroundId = "cgi";
	private const string KEY_unLockMaxGroundId = "ugi";
	private const string KEY_mapMissions = "mmp";
	private const string KEY_giftBuyState = "gbs";
	private const string KEY_boughtIap = "biap";
	private const string KEY_infiniteMission = "ifm";
	private const string KEY_openDoorDouble = "odd";

	public  Dictionary<int, float> activeMissions = new Dictionary<int, float>();
	public int curMissionLv = 0;
	public int missionRefreshTime = 0;

	public int curGroundId = 0;
	public int unLockMaxGroundId = 0;

	public  Dictionary<int, float> mapMissions = new Dictionary<int, float>();

	public  Dictionary<string, int> giftBuyState = new Dictionary<string, int>();

	public int boughtIap = 0;
	public int infiniteMission = 0;
	public int openDoorDouble = 0;

	private static CLsaveData_tw instance;
	/// <summary>
	/// Looked up lazily and cached. The scene must hold a GameObject named "Game Manager" that
	/// carries this component, and the search repeats on each access while the cache is still null.
	/// </summary>
	public static CLsaveData_tw Instance
	{
		get
		{
			if (instance == null)
			{
				instance = GameObject.Find("Game Manager").gameObject.GetComponent<CLsaveData_tw>();
			}
			return instance;
		}
	}

	void Awake () {
		
	}

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public bool Save(){
		setString (KEY_activeMissions, SerializeDic (activeMissions));
		setString (KEY_mapMissions, SerializeDic (mapMissions));
		setString (KEY_giftBuyState, SerializeDic_strInt (giftBuyState));
		setShort (KEY_curMissionLv, curMissionLv);
		setShort (KEY_curGroundId, curGroundId);
		setShort (KEY_unLockMaxGroundId, unLockMaxGroundId);
		setShort (KEY_boughtIap, boughtIap);
		setShort (KEY_infiniteMission, infiniteMission);
		setShort (KEY_openDoorDouble, openDoorDouble);
		// missionRefreshTime is an int but goes through the long setter, and Load narrows it back
		// with a cast.
		setLong (KEY_missionRefreshTime, missionRefreshTime);
		Debug.LogError ("----save-mission-data----" + getString (KEY_activeMissions, string.Empty));
		Debug.LogError ("----save-map-mission-data----" + getString (KEY_mapMissions, string.Empty));
		return true;
	}
	public void SaveToPlayerPrefs(){
		Save ();
		PlayerPrefs.Save ();
	}

	public bool Load(){
		// A missing key gives the empty string, which each deserializer turns into an empty
		// dictionary, and each numeric field defaults to 0.
		activeMissions = DeserializeDic (getString (KEY_activeMissions, string.Empty));
		mapMissions = DeserializeDic (getString (KEY_mapMissions, string.Empty));
		giftBuyState = DeserializeDic_strInt (getString (KEY_giftBuyState, string.Empty));
		curMissionLv = (int)getShort (KEY_curMissionLv, 0);
		curGroundId = (int)getShort (KEY_curGroundId, 0);
		unLockMaxGroundId = (int)getShort (KEY_unLockMaxGroundId, 0);
		boughtIap = (int)getShort (KEY_boughtIap, 0);
		infiniteMission = (int)getShort (KEY_infiniteMission, 0);
		openDoorDouble = (int)getShort (KEY_openDoorDouble, 0);
		missionRefreshTime = (int)getLong (KEY_missionRefreshTime, 0);
		Debug.LogError ("----load-mission-data----" + SerializeDic (activeMissions));
		return true;
	}

	public void Reset()
	{
		activeMissions.Clear ();
		giftBuyState.Clear ();
		// Three active mission slots, keyed 0 to 2, each starting at progress 0.
		activeMissions.Add (0, 0);
		activeMissions.Add (1, 0);
		activeMissions.Add (2, 0);
		curMissionLv = 0;
		missionRefreshTime = CLutil.GetCurrentTimestamp ();
		curGroundId = 0;
		unLockMaxGroundId = 0;

		boughtIap = 0;
		infiniteMission = 0;
		openDoorDouble = 0;

		mapMissions.Clear ();
		mapMissions.Add (80000, 0);
		mapMissions.Add (80003, 0);
	}

	/// <summary>
	/// A missing id makes MissionsManager rebuild the map missions. The indexer below still
	/// requires the key, so an id the rebuild does not add raises KeyNotFoundException.
	/// </summary>
	public float GetMapMissionsProgress(int MissionId){
		if (!mapMissions.ContainsKey (MissionId)) {
			MissionsManager.Instance.ClearProgressAndGetMapMissions ();
		}
		return mapMissions [MissionId];
	}

	#region Public Tools

	/// <summary>
	/// Reads a '#'-separated list, so "3#5#7" gives {3, 5, 7}. The length check is needed because
	/// splitting an empty string yields one empty element, which int.Parse would reject.
	/// </summary>
	public static int[] DeserializeArray(string str)
	{
		string[] strs = str.Split('#');
		if (str.Length == 0)
		{
			return new int[0];
		}

		int[]Arr = new int[strs.Length];
		for (int i = 0; i < strs.Length; i++)
		{
			Arr[i] = int.Parse(strs[i]);
		}
		return Arr;
	}

	public static string SerializeArray(int[] arr)
	{
		string ret = string.Empty;
		for (int i = 0; i < arr.Length; i++)
		{
			ret += arr[i].ToString();
			if (i != arr.Length - 1)
			{
				ret += "#";
			}
		}
		return ret;
	}
	/// <summary>
	/// Reads key:value pairs separated by '#', so "0:0.5#1:2" gives {0 → 0.5, 1 → 2}. A repeated
	/// key makes Dictionary.Add throw.
	/// </summary>
	public static Dictionary<int,float> DeserializeDic(string str){
		string[] strs = str.Split('#');
		Dictionary<int,float> dic = new Dictionary<int, float>();
		if (str.Length == 0)
		{
			return dic;
		}

		for (int i = 0; i < strs.Length; i++)
		{
			string[] strkey = strs[i].Split(':');
			dic.Add(int.Parse(strkey[0]),float.Parse(strkey[1]));
		}
		return dic;
	}
	public static string SerializeDic(Dictionary<int,float> dic){
		string ret = string.Empty;
		foreach(KeyValuePair<int,float> kvp in dic){
			ret = ret + kvp.Key + ":" + kvp.Value + "#";
		}
		// Drops the trailing '#', so {0 → 0.5, 1 → 2} becomes "0:0.5#1:2", and an empty dictionary
		// stays empty.
		if (ret.Length > 1) {
			ret = ret.Remove(ret.Length - 1, 1);
		}
		return ret;
	}

	public static Dictionary<string,int> DeserializeDic_strInt(string str){
		string[] strs = str.Split('#');
		Dictionary<string,int> dic = new Dictionary<string, int>();
		if (str.Length == 0)
		{
			return dic;
		}

		for (int i = 0; i < strs.Length; i++)
		{
			string[] strkey = strs[i].Split(':');
			dic.Add(strkey[0],int.Parse(strkey[1]));
		}
		return dic;
	}
	public static string SerializeDic_strInt(Dictionary<string,int> dic){
		string ret = string.Empty;
		foreach(KeyValuePair<string,int> kvp in dic){
			ret = ret + kvp.Key + ":" + kvp.Value + "#";
		}
		if (ret.Length > 1) {
			ret = ret.Remove(ret.Length - 1, 1);
		}
		return ret;
	}


	#endregion
}
