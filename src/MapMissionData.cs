/*
 * Loads the map mission table in Awake into an array in file order and a dictionary keyed by id; a
 * duplicate id makes Dictionary.Add throw.
 */
using UnityEngine;
using System.Collections.Generic;
using SmartLocalization;

public class MapMissionData : MonoBehaviour
{
    /// <summary>
    /// 地图任务总list
    /// </summary>
    public MapMission[] mapMissionaTypes;
    /// <summary>
    /// Empty until Awake fills it.
    /// </summary>
    public Dictionary<int, MapMission> mapMissionaTypesDic = new Dictionary<int, MapMission>();
   
    private void Awake()
    {
        JSONObject json = LoadManager.GetGamedata(DataType.mapmission);
        List<JSONObject> jsonList = json.GetListValue();
        mapMissionaTypes = new MapMission[jsonList.Count];
        for (int i = 0; i < jsonList.Count; ++i)
        {
            mapMissionaTypes[i] = new MapMission();
            mapMissionaTypes[i].DeserializeData(jsonList[i]);
            mapMissionaTypesDic.Add(mapMissionaTypes[i].id, mapMissionaTypes[i]);
        }
    }

    /// <summary>
    /// 地图任务
    /// </summary>
    [System.Serializable]
    public class MapMission
    {
        //地图任务id
        public int id;

        //编辑器备注标识
        public string editorLable;

        //任务类型	
        public MapMissionsType mmType;

        public void DeserializeData(JSONObject json)
        {
            id = int.Parse(json.GetString("id", string.Empty));
            editorLable = json.GetString("editorLable", string.Empty);
            // The type comes straight from the id, so id 80002 becomes OwnerTrain. An id with no
            // named member, such as 80009, still casts to an unnamed MapMissionsType value, and a
            // missing id key makes int.Parse throw.
            mmType = (MapMissionsType)id;
        }
    }

    //任务类型
    public enum MapMissionsType
    {
        None                        = 0,
        InAlbumPassenger            = 80000,
        InXXXGroundGatherPassenger  = 80001,
        OwnerTrain                  = 80002,
        LevelUpTrain                = 80003,
        DoneMissions                = 80004,
        LevelUpXXXTrainLevel        = 80005,
    }
}
