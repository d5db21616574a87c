/*
 * Keeps the player's active missions (at most three) and the per-map missions. Progress is stored
 * in CLsaveData_tw dictionaries keyed by mission id, where the value -100 marks a completed
 * mission. _activeMission is a cached list that OnRefreshData rebuilds from the saved dictionary
 * after each change, and the UI classes read it directly. OnAddActiveMission draws a random
 * mission whose type is not already active and whose condition is met. The MissionGather overloads
 * add progress and set an entry to -100 when its target is reached, and OnMissionsComplete pays
 * completed entries and optionally removes them. A new slot opens every addMissionTime seconds,
 * counted from missionRefreshTime.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionsManager : MonoBehaviour
{
    private static MissionsManager _instance;

    [Header("mission audio")]
    public AudioClip addAudio;

    public AudioClip replaceIdAudio;

    private MissionsData _missionsData;

    private MapMissionData _mapMissionData;

    private MapUnlockData _mapUnlockData;

    /// <summary>
    /// The order follows enumeration of the saved dictionary, and the UI assigns mission bars by
    /// this index.
    /// </summary>
    public List<MissionsData.Mission> _activeMission = new List<MissionsData.Mission> ();

    /// <summary>
    /// Seconds per automatic mission slot: 7200, two hours.
    /// </summary>
    private int addMissionTime = 7200;

    private int _curMissionLv;

    /// <summary>
    /// Baseline for the cumulative distance mission; MissionGather sets that mission's progress to
    /// this run's distance plus the baseline.
    /// </summary>
    private float lastTotalDistanceNum;

    public static MissionsManager Instance
    {
      get
      {
        // Falls back to looking up the "Game Manager" object when Awake has not yet stored the
        // instance.
        if (_instance == null)
          _instance = GameObject.Find ("Game Manager").GetComponent<MissionsManager> ();
        return _instance;
      }
    }

    private void Awake ()
    {
      _instance = this;
      _missionsData = GameManager.GetInstance ().missionData;
      _mapMissionData = GameManager.GetInstance ().mapMissionData;
      _mapUnlockData = GameManager.GetInstance ().mapUnlockData;
    }

    public void _Start ()
    {
      OnRefreshData ();
      var missionProgress = new Dictionary<int, float> (CLsaveData_tw.Instance.activeMissions);
      lastTotalDistanceNum = 0f;
      // The baseline takes the saved value of a Total-type DistanceNum mission; if several match,
      // the last one enumerated wins, and with none it stays 0.
      foreach (var entry in missionProgress)
        if (_missionsData.GetMissionById (entry.Key).missionType == MissionsData.MissionsType.DistanceNum && _missionsData.GetMissionById (entry.Key).statisticsType == MissionsData.StatisticsType.Total)
          lastTotalDistanceNum = entry.Value;
    }

    private void Update ()
    {
    }

    public void OnRefreshData ()
    {
      _activeMission.Clear ();
      _curMissionLv = CLsaveData_tw.Instance.curMissionLv;
      Dictionary<int, float> missionProgress = CLsaveData_tw.Instance.activeMissions;
      foreach (var entry in missionProgress)
        _activeMission.Add (_missionsData.GetMissionById (entry.Key));
    }

    public bool OnAddActiveMission (bool autoAdd = true, int ReplaceId = -1)
    {
      // Without a replace id, nothing is added once three missions are saved; replacing bypasses
      // this limit because it frees a slot first.
      if (ReplaceId == -1 && CLsaveData_tw.Instance.activeMissions.Count >= 3)
        return false;
      bool loop = true;
      MissionsData.Mission m = null;
      while (loop) {
        m = _missionsData.RandomMission ();
        // A draw is rejected when any active mission has the same type. During a replace the old
        // mission is still in _activeMission, so its type is excluded too. This also keeps m.id
        // from already being a key for the Add below.
        loop = GetSelectTypeMission (m.missionType).Count > 0;
        if (!loop && m.condition.condition != MissionsData.MissionsCondition.None)
          switch (m.condition.condition) {
          case MissionsData.MissionsCondition.Train:
            TrainTypes.TrainType trainType = GameManager.GetInstance ().trainTypes.trainTypesDic [m.condition.target];
            loop = !trainType.UnlockState ();
            break;
          case MissionsData.MissionsCondition.Ground:
            GroundData.GroundType groundType = GameManager.GetInstance ().groundData.groundTypesDic [m.condition.target];
            loop = !groundType.IsUnlocked ();
            break;
          case MissionsData.MissionsCondition.Character:
            // A Character condition passes only when the target's character pair matches the pair
            // of the currently tried character.
            loop = !(GameManager.GetInstance ().characterTypes.GetCharcterIdToCharacterPair (m.condition.target) == GameManager.GetInstance ().characterTypes.GetCharcterIdToCharacterPair (CLsaveData.GetInstance ().trySelectCharaterId));
            break;
          default:
            break;
          }
      }
      // A replace removes the old entry. An automatic add instead restarts the slot timer, which
      // brings GetAutoAddMissionNum back to 0. A manual add (autoAdd false) leaves the timer
      // running.
      if (ReplaceId != -1 && CLsaveData_tw.Instance.activeMissions.ContainsKey (ReplaceId))
        CLsaveData_tw.Instance.activeMissions.Remove (ReplaceId);
      else if (autoAdd) {
        CLsaveData_tw.Instance.missionRefreshTime = CLutil.GetCurrentTimestamp ();
      }
      if (ReplaceId != -1) {
        Game.GetInstance ().PlaySound (replaceIdAudio);
      } else {
        Game.GetInstance ().PlaySound (addAudio);
      }
      // The new mission starts at 0 progress; the cache is rebuilt and the save is written right
      // away.
      CLsaveData_tw.Instance.activeMissions.Add (m.id, 0);
      OnRefreshData ();
      CLsaveData_tw.Instance.SaveToPlayerPrefs ();
      return true;
    }

    public int GetRefreshTime ()
    {
      int elapsed = CLutil.GetCurrentTimestamp () - CLsaveData_tw.Instance.missionRefreshTime;
      // Example: refreshed at T and now T+3000 gives 7200-3000 = 4200 seconds left; after 7200
      // seconds it stays at 0, and the result never exceeds 86340.
      return Mathf.Clamp (addMissionTime - elapsed, 0, 24 * 60 * 60 - 60);
    }

    public int GetAutoAddMissionNum ()
    {
      // Example: 15000 elapsed seconds gives 15000/7200 = 2 slots due; under 7200 gives 0.
      int elapsed = CLutil.GetCurrentTimestamp () - CLsaveData_tw.Instance.missionRefreshTime;
      if (addMissionTime > elapsed)
        return 0;
      return elapsed / addMissionTime;
    }

    /// <summary>
    /// 游戏结束时调用
    /// </summary>
    public void OnGameOver ()
    {
      // Single-run missions that are not complete go back to 0 for the next run, and completed
      // ones keep -100. The distance baseline is recomputed from the saved values.
      Dictionary<int, float> missionProgress = new Dictionary<int, float> (CLsaveData_tw.Instance.activeMissions);
      lastTotalDistanceNum = 0f;
      foreach (var entry in missionProgress) {
        if (entry.Value != -100 && _missionsData.GetMissionById (entry.Key).statisticsType == MissionsData.StatisticsType.Single) {
          CLsaveData_tw.Instance.activeMissions [entry.Key] = 0;
        }
        if (_missionsData.GetMissionById (entry.Key).missionType == MissionsData.MissionsType.DistanceNum && _missionsData.GetMissionById (entry.Key).statisticsType == MissionsData.StatisticsType.Total)
          lastTotalDistanceNum = entry.Value;
      }
    }

    private List<MissionsData.Mission> GetSelectTypeMission (MissionsData.MissionsType mType)
    {
      return _activeMission.FindAll (f => f.missionType == mType);
    }

    /// <summary>
    /// MapMissionsType.None returns every saved map mission; any other type filters by mmType.
    /// </summary>
    private List<MapMissionData.MapMission> GetSelectTypeMission (MapMissionData.MapMissionsType mType)
    {
      Dictionary<int, float> mapMissions = CLsaveData_tw.Instance.mapMissions;
      List<MapMissionData.MapMission> missions = new List<MapMissionData.MapMission> ();
      if (mType == MapMissionData.MapMissionsType.None) {
        foreach (var entry in mapMissions)
          missions.Add (_mapMissionData.mapMissionaTypesDic [entry.Key]);
        return missions;
      } else {
        foreach (var entry in mapMissions)
          if (_mapMissionData.mapMissionaTypesDic [entry.Key].mmType == mType)
            missions.Add (_mapMissionData.mapMissionaTypesDic [entry.Key]);
      }
      return missions;
    }

    public bool IsMisssionComplete (int id = -1)
    {
      // With an id, only that mission is checked, and an id that is not active counts as
      // incomplete. Without one, the result is true if any active mission is complete.
      Dictionary<int, float> missionProgress = CLsaveData_tw.Instance.activeMissions;
      if (id != -1) {
        if (missionProgress.ContainsKey (id))
          return missionProgress [id] == -100;
        else
          return false;
      } else {
        foreach (var entry in missionProgress)
          if (entry.Value == -100)
            return true;
      }
      return false;
    }

    public void OnMissionsComplete (bool isGetReward = true, bool isCompleteRemove = false)
    {
      // Iterates a copy so completed entries can be removed from the saved dictionary inside the
      // loop. The reward is rewardList indexed by the saved mission level.
      Dictionary<int, float> missionProgress = new Dictionary<int, float> (CLsaveData_tw.Instance.activeMissions);
      _curMissionLv = CLsaveData_tw.Instance.curMissionLv;
      foreach (var entry in missionProgress)
        if (entry.Value == -100) {
          if (isGetReward) {
            CLsaveData.GetInstance ().AddMoney (_missionsData.GetMissionById (entry.Key).rewardList [_curMissionLv], true, false);
          }
          if (isCompleteRemove) {
            // The slot timer restarts only when removing from a full set of three. For example,
            // with two of three complete, the first removal restarts it and the second, at count
            // 2, does not.
            if (CLsaveData_tw.Instance.activeMissions.Count == 3)
              CLsaveData_tw.Instance.missionRefreshTime = CLutil.GetCurrentTimestamp ();
            CLsaveData_tw.Instance.activeMissions.Remove (entry.Key);
            CLsaveData_tw.Instance.SaveToPlayerPrefs ();
            MissionGather (MapMissionData.MapMissionsType.DoneMissions, 1);
          }
        }
      var leftSpaceNum = 3 - CLsaveData_tw.Instance.activeMissions.Count;
      // With missionWuxian, free slots are refilled at once through automatic adds, which also
      // restart missionRefreshTime.
      if (leftSpaceNum > 0 && CLsaveData.GetInstance ().missionWuxian) {
        for (int i = 0; i < leftSpaceNum; i++)
          OnAddActiveMission (true);
      }
      OnRefreshData ();
    }

    /// <summary>
    /// Replaces all map missions with the mission ids of the unlock entry for the highest unlocked
    /// ground, each starting at 0 progress.
    /// </summary>
    public void ClearProgressAndGetMapMissions ()
    {
      CLsaveData_tw.Instance.mapMissions.Clear ();
      var unlockData = _mapUnlockData.mapunlockDatasDic [CLsaveData_tw.Instance.unLockMaxGroundId];
      for (int i = 0; i < unlockData.missionIds.Length; i++) {
        CLsaveData_tw.Instance.mapMissions.Add (unlockData.missionIds [i], 0f);
      }
    }

    /// <summary>
    /// Passes totals from the save data; for InXXXGroundGatherPassenger and LevelUpXXXTrainLevel,
    /// the count passed here is replaced inside MissionGather.
    /// </summary>
    public void MapMissionsGather ()
    {
      MissionGather (MapMissionData.MapMissionsType.InAlbumPassenger, CLsaveData.GetInstance ().GetNumDroppedOffPassengers ());
      MissionGather (MapMissionData.MapMissionsType.InXXXGroundGatherPassenger, 1);
      MissionGather (MapMissionData.MapMissionsType.LevelUpXXXTrainLevel, 1);
      MissionGather (MapMissionData.MapMissionsType.OwnerTrain, CLsaveData.GetInstance ().GetNumOwnedTrain ());
      MissionGather (MapMissionData.MapMissionsType.LevelUpTrain, CLsaveData.GetInstance ().GetLevelUpNumAllTrain ());
    }

    public void MissionGather (MissionsData.MissionsType mt, int num = 1)
    {
      // No progress is recorded at all while ShouldShowStartScreenButtons is false.
      if (!CLsaveData.GetInstance ().ShouldShowStartScreenButtons ())
        return;
      List<MissionsData.Mission> missions = GetSelectTypeMission (mt);
      foreach (var m in missions) {
        // A completed mission or an unmet condition returns from the whole call, not just from the
        // current mission.
        if (CLsaveData_tw.Instance.activeMissions [m.id] == -100f)
          return;
        if (m.condition.condition != MissionsData.MissionsCondition.None)
          switch (m.condition.condition) {
          case MissionsData.MissionsCondition.Train:
            if (CLsaveData.GetInstance ().currentTrain.trainType.unlockID != m.condition.target)
              return;
            break;
          case MissionsData.MissionsCondition.Ground:
            if (Game.GetInstance ().GetCurrentGroundType ().unlockID != m.condition.target)
              return;
            break;
          case MissionsData.MissionsCondition.Character:
            if (GameManager.GetInstance ().characterTypes.GetCharcterIdToCharacterPair (m.condition.target) != GameManager.GetInstance ().characterTypes.GetCharcterIdToCharacterPair (CLsaveData.GetInstance ().trySelectCharaterId))
              return;
            break;
          default:
            break;
          }
        if (mt != MissionsData.MissionsType.DistanceNum) {
          // Most types accumulate. DistanceNum is absolute: with a baseline of 500 and a run
          // distance of 120, progress becomes 620.
          CLsaveData_tw.Instance.activeMissions [m.id] += num;
        } else {
          CLsaveData_tw.Instance.activeMissions [m.id] = num + lastTotalDistanceNum;
        }
        Game.GetInstance ().gameUI_game.ShowMissionProgress (m, CLsaveData_tw.Instance.activeMissions [m.id], mt != MissionsData.MissionsType.DistanceNum);
        // The target depends on the current mission level; reaching it sets the entry to -100
        // after the progress has been shown.
        if (CLsaveData_tw.Instance.activeMissions [m.id] >= m.targeList [_curMissionLv])
          CLsaveData_tw.Instance.activeMissions [m.id] = -100;
      }
    }

    /// <summary>
    /// 地图推进的任务
    /// </summary>
    /// <param name="mt">任务类型.</param>
    /// <param name="num">Number.</param>
    public void MissionGather (MapMissionData.MapMissionsType mt = MapMissionData.MapMissionsType.None, int num = 1)
    {
      Dictionary<int, float> mapMissions = CLsaveData_tw.Instance.mapMissions;
      List<MapMissionData.MapMission> listbyType = GetSelectTypeMission (mt);
      foreach (var m in listbyType) {
        var currentMapUnlockData = _mapUnlockData.mapunlockDatasDic [CLsaveData_tw.Instance.unLockMaxGroundId];
        // A finished mission is skipped; the others still gain progress.
        if (CLsaveData_tw.Instance.GetMapMissionsProgress (m.id) == -100)
          continue;
        // These two types ignore the num argument and take the current train level or the
        // passenger count for the ground that the unlock data links to this mission.
        switch (m.mmType) {
        case MapMissionData.MapMissionsType.LevelUpXXXTrainLevel:
          num = GameManager.GetInstance ().trainTypes.GetTrainTypeByItemId (currentMapUnlockData.GetMissionConditionByMissionId (m.id)).GetTrainLevel ();
          break;
        case MapMissionData.MapMissionsType.InXXXGroundGatherPassenger:
          num = CLsaveData.GetInstance ().GetDroppedOffPassengerInGround (currentMapUnlockData.GetMissionConditionByMissionId (m.id));
          break;
        default:
          break;                                                                                 
        }
        // DoneMissions adds up completions; every other type overwrites progress with the latest
        // total.
        if (m.mmType == MapMissionData.MapMissionsType.DoneMissions) {
          CLsaveData_tw.Instance.mapMissions [m.id] += num;
        } else {
          CLsaveData_tw.Instance.mapMissions [m.id] = num;
        }
        // The target comes from the unlock data for the highest unlocked ground; reaching it
        // stores -100, so later calls skip this mission.
        if (CLsaveData_tw.Instance.GetMapMissionsProgress (m.id) >= currentMapUnlockData.GetMissionTargetByMissionId (m.id))
          CLsaveData_tw.Instance.mapMissions [m.id] = -100f;
      }
    }
}
