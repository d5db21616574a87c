/*
 * Loads the mission table in Awake into an array and a private id dictionary, then serves missions
 * at random or by id. Each Mission row keeps its type, statistics kind, target and reward lists,
 * and an optional condition that pairs a kind with a target id. GetConditionData resolves that id
 * against the train, ground or character tables, and GetConditionDescribe turns the result into
 * localized text through its name key.
 */
using UnityEngine;
using System.Collections.Generic;
using SmartLocalization;

//==================================================
//任务类型
//==================================================
public class MissionsData : MonoBehaviour
{
    /// <summary>
    /// 任务总list
    /// </summary>
    public Mission[] missionTypes;

    Dictionary<int, Mission> missionDic = new Dictionary<int, Mission>();

    private void Awake()
    {
        JSONObject json = LoadManager.GetGamedata(DataType.mission);
        List<JSONObject> jsonList = json.GetListValue();
        missionTypes = new Mission[jsonList.Count];
        for (int i = 0; i < jsonList.Count; ++i)
        {
            missionTypes[i] = new Mission();
            missionTypes[i].DeserializeData(jsonList[i]);
            // A duplicate mission id makes Add throw and stops the load.
            missionDic.Add(missionTypes[i].id, missionTypes[i]);
        }
    }

    /// <summary>
    /// 随机一个任务
    /// </summary>
    /// <returns></returns>
    public Mission RandomMission()
    {
        // The int overload of Random.Range excludes the upper bound, so any index from 0 to Length
        // - 1 can be drawn; an empty table throws.
        return missionTypes[Random.Range(0, missionTypes.Length)];
    }

    public Mission GetMissionById(int missionId)
    {
        // An unknown id throws KeyNotFoundException rather than returning null.
        return missionDic[missionId];
    }

    /// <summary>
    /// 任务
    /// </summary>
    [System.Serializable]
    public class Mission
    {
        //任务id
        public int id;

        //任务类型
        public MissionsType missionType;

        //数据统计
        public StatisticsType statisticsType;

        public Condition condition;

        //任务目标值 数组
        public int[] targeList;

        //任务奖励值 数组
        public int[] rewardList;

        //任务描述
        public string nameKey = string.Empty;

        public void DeserializeData(JSONObject json)
        {
            nameKey = json.GetString("nameKey", string.Empty);
            id = int.Parse(json.GetString("id", string.Empty));

            missionType = (MissionsType)(int.Parse(json.GetString("missionType", string.Empty)));

            statisticsType = (StatisticsType)(int.Parse(json.GetString("statisticsType", string.Empty)));

            // The condition array must hold at least two numbers, kind then target, so [1, 12]
            // becomes Train with target 12. Without the key, condition keeps the struct default,
            // which is None with target 0.
            if (json.HasValue("condition"))
            {
                List<int> conditionValues = json.GetValue("condition").GetListInt();

                condition = new Condition();
                condition.condition = (MissionsCondition)conditionValues[0];
                condition.target = conditionValues[1];
            }

            // targeList and rewardList are expected in every row, unlike condition.
            targeList = json.GetValue("targeList").GetListInt().ToArray();
            rewardList = json.GetValue("rewardList").GetListInt().ToArray();
        }

        /// <summary>
        /// 任务的目标值
        /// </summary>
        /// <returns></returns>
        public object GetConditionData()
        {
            object conditionData = null;
            switch (condition.condition)
            {
                case MissionsCondition.Train:
                    TrainTypes trainTypes = GameManager.GetInstance().trainTypes;
                    // Callers cast the result according to the condition kind, as
                    // GetConditionDescribe does; None leaves the result null.
                    conditionData = trainTypes.GetTrainTypeByItemId(condition.target);
                    break;
                case MissionsCondition.Ground:
                    conditionData = Game.GetInstance().groundData.GetGroundType(condition.target);
                    break;
                case MissionsCondition.Character:
                    // For Character, the target is used as an array index, so a target past the
                    // end throws IndexOutOfRangeException.
                    conditionData = GameManager.GetInstance().characterTypes.characterTypes[condition.target];
                    break;
            }
            return conditionData;
        }

        /// <summary>
        /// 获取任务描述的名字
        /// </summary>
        /// <returns></returns>
        public string GetConditionDescribe()
        {
            string conditionNameKey = string.Empty;
            object conditionData = GetConditionData();

            // For condition None, the key stays empty, and the text lookup gets an empty key. For
            // the other conditions, a null lookup result throws on member access.
            switch (condition.condition)
            {
                case MissionsCondition.Train:
                    conditionNameKey = (conditionData as TrainTypes.TrainType).trainNameKey;
                    break;
                case MissionsCondition.Ground:
                    conditionNameKey = (conditionData as GroundData.GroundType).nameKey;
                    break;
                case MissionsCondition.Character:
                    conditionNameKey = (conditionData as CharacterTypes.CharacterType).nameKey;
                    break;

            }

            return LanguageManager.Instance.GetTextValue(conditionNameKey);
        }
    }

    /// <summary>
    /// 任务类型
    /// </summary>
    public enum MissionsType
    {
        PickedUpPassenger       = 0,//接到一名乘客(志愿者乘客)
        DroppedOffPassenger     = 1,//乘客到达终点(志愿者乘客)

        PickedUpPassenger_New   = 2,//接到一名乘客(正式乘客)
        DroppedOffPassenger_New = 3,//乘客到达终点(正式乘客)

        DistanceNum = 4,//铁路行进里程为xxx米
        GoldNum = 5,//持有的人民币(钞票)为xxx张
        LuckDrawNum = 6,//车站抽取幸运券为xxx张
        StationNum = 7,//全线累计有xxx个人上下车
        GroundNum = 8,//累计在xxx个站点有人上下车
        RoadNum = 9,//全线的路口抢险任务完成
        FerryNum = 10,//乘坐ferry的次数
    }

    public struct Condition
    {
        public MissionsCondition condition;
        public int target;
    }

    public enum MissionsCondition
    {
        None = 0,
        Train = 1,
        Character = 2,
        Ground = 3,
    }
    public enum StatisticsType
    {
        Single = 0,
        Total = 1,
    }
}
