/*
 * Loads the map unlock table in Awake and answers lookups over it. Each row ties an unlock id to a
 * base map id and carries unlock results, opening requirements, a cost, and a list of mission ids
 * with matching requirement arrays. The outer methods scan the rows in file order by map id or by
 * unlock id, while MapUnlock decodes its own row and reads the targets and conditions for its
 * missions. Several rows can share one map id.
 */
using UnityEngine;
using System.Collections.Generic;
using SmartLocalization;

//==================================================
//地图解锁条件
//==================================================
public class MapUnlockData : MonoBehaviour
{
    /// <summary>
    /// 地图解锁条件总list
    /// </summary>
    public MapUnlock[] mapunlockDatas;
    public Dictionary<int, MapUnlock> mapunlockDatasDic = new Dictionary<int, MapUnlock>();

    private void Awake()
    {
        JSONObject json = LoadManager.GetGamedata(DataType.mapunlock);
        List<JSONObject> jsonList = json.GetListValue();
        mapunlockDatas = new MapUnlock[jsonList.Count];
        for (int i = 0; i < jsonList.Count; ++i)
        {
            mapunlockDatas[i] = new MapUnlock();
            mapunlockDatas[i].DeserializeData(jsonList[i]);
            mapunlockDatasDic.Add(mapunlockDatas[i].id, mapunlockDatas[i]);
        }
    }

    /// <summary>
    /// 获取地图所有乘客
    /// </summary>
    /// <param name="mapId"></param>
    /// <returns></returns>
    public int[] GetMapAllPassengers(int mapId, bool onlyShowUnlock = false)
    {
        //地图解锁中，去包含这个mapId的数组
        List<int> passengers = new List<int>();
        // Concatenates the passenger arrays of every row on the map. With onlyShowUnlock, only
        // rows whose id is at most unLockMaxGroundId count: with rows 3, 4 and 5 on map 1 and a
        // maximum of 4, rows 3 and 4 contribute.
        for (int i = 0; i < mapunlockDatas.Length; ++i)
        {
            if (mapunlockDatas[i].mapId == mapId)
            {
                if (!onlyShowUnlock)
                {
                    passengers.AddRange(mapunlockDatas[i].GetNextUnlockLocalPassengers());
                }
                else
                {
                    if (mapunlockDatas[i].id <= CLsaveData_tw.Instance.unLockMaxGroundId)
                    {
                        passengers.AddRange(mapunlockDatas[i].GetNextUnlockLocalPassengers());
                    }
                }
            }
        }
        return passengers.ToArray();
    }
    /// <summary>
    /// Returns the map id of the first row whose unlock id equals index, or -1 when no row matches.
    /// </summary>
    public int GetMapIdFromIndex(int index)
    {
        for (int i = 0; i < mapunlockDatas.Length; ++i)
        {
            if (mapunlockDatas[i].id == index)
            {
                return mapunlockDatas[i].mapId;
            }
        }
        return -1;
    }

    //得到最低下标
    public int GetMinIndexFromMapId(int mapid)
    {
        // Returns the first matching row in file order, which is the lowest id only while rows are
        // listed in ascending id order; returns -1 when the map has no row.
        for (int i = 0; i < mapunlockDatas.Length; ++i)
        {
            if (mapunlockDatas[i].mapId == mapid)
            {
                return mapunlockDatas[i].id;
            }
        }
        return -1;
    }

    /// <summary>
    /// 地图解锁
    /// </summary>
    [System.Serializable]
    public class MapUnlock
    {
        //解锁id
        public int id;

        //基础地图id
        public int mapId;

        //解锁的结果
        //0：下一个解锁的地图id
        //1：下一个解锁的火车
        //2：下一个解锁的乘客
        private int[][] unLock;

        //控制开业条件
        public int businessCd;
        public int scoreXi;
        public int unlockCost;

        //任务
        public int[] missionIds;

        /// <summary>
        /// Parallel to missionIds: entry i holds the requirement array for missionIds[i].
        /// </summary>
        private int[][] missionRequirements;


        public void DeserializeData(JSONObject json)
        {
            // The JSON keys here, spaces and capitals included, must match the data exactly.
            // Because the fallback is an empty string, int.Parse throws when a key is missing.
            id = int.Parse(json.GetString("Id", string.Empty));
            mapId = int.Parse(json.GetString("map", string.Empty));
            businessCd = int.Parse(json.GetString("Business hours", string.Empty));
            scoreXi = int.Parse(json.GetString("Operating income", string.Empty));

            //任务id数组
            missionIds = json.GetValue("demand Number").GetListInt().ToArray();

            unlockCost = int.Parse(json.GetString("unlockCost", string.Empty));

            //任务条件数组      
            JSONObject requirementArry = json.GetValue("Requirement Number");
            List<JSONObject> requirementList = requirementArry.GetListValue();
            missionRequirements = new int[requirementList.Count][];
            for (int i = 0; i < requirementList.Count; ++i)
            {
                missionRequirements[i] = requirementList[i].GetListInt().ToArray();
            }

            // unLock keeps the inner arrays in data order, and the getters below index it by
            // NextUnlockLocalType. Each row therefore needs enough inner arrays for the index
            // being read, or the getter throws IndexOutOfRangeException.
            JSONObject unlockArry = json.GetValue("unlock");
            List<JSONObject> unlockList = unlockArry.GetListValue();
            unLock = new int[unlockList.Count][];
            for (int i = 0; i < unlockList.Count; ++i)
            {
                unLock[i] = unlockList[i].GetListInt().ToArray();
            }
        }

        /// <summary>
        /// 获得下个解锁的地图ID 如果没有则为-1
        /// </summary>
        /// <returns></returns>
        public int GetNextUnLockLocalMapId()
        {
            if (unLock != null)
            {
                //data规定为第一个为下一个地图解锁
                return unLock[(int)NextUnlockLocalType.NextUnlockLocalType_MapIds][0];
            }
            return -1;
        }

        /// <summary>
        /// 获得下个解锁的火车数组列表
        /// </summary>
        /// <returns></returns>
        public int[] GetNextUnlockLocalTrains()
        {
            if (unLock != null)
            {
                //data规定为第二个为下一个火车解锁
                return unLock[(int)NextUnlockLocalType.NextUnlockLocalType_TrainIds];
            }
            return null;
        }

        /// <summary>
        /// 获得下一个解锁的乘客（通过点击地图界面的解锁地图）
        /// </summary>
        /// <returns></returns>
        public int[] GetNextUnlockLocalPassengers()
        {
            if (unLock != null)
            {
                //data规定为第三个为下一个乘客
                return unLock[(int)NextUnlockLocalType.NextUnlockLocalType_PassengerIds];
            }
            return null;
        }

        public int GetMapMissionCount()
        {
            return missionIds.Length;
        }
        /// <summary>
        /// 找到地图解锁中某一位置的任务ID
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int GetMapMissionIdByIndex(int index)
        {
            return missionIds[index];
        }

        /// <summary>
        /// 找到地图解锁中指定任务的某任务的标识和条件
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int[] GetMapMissionRequirementByIndex(int index)
        {
            return missionRequirements[index];
        }

        /// <summary>
        /// 获取地图解锁中任务数据
        /// 标识和条件
        /// </summary>
        /// <param name="mId"></param>
        /// <returns></returns>
        private int[] GetMisssionRequireByMissionID(int mId)
        {
            // Returns the requirement at the first index where the mission id appears, or null
            // when the id is absent.
            for (int i = 0; i < missionIds.Length; ++i)
            {
                if (missionIds[i] == mId)
                {
                    return missionRequirements[i];
                }
            }
            return null;
        }
        /// <summary>
        /// 获取达到地图解锁任务目标值
        /// </summary>
        /// <param name="mId"></param>
        /// <returns></returns>
        public int GetMissionTargetByMissionId(int mId)
        {
            int[] requireData = GetMisssionRequireByMissionID(mId);
            if (requireData == null)
                return 0;
            else
            {
                // A one-element requirement is just the target; with two or more elements, the
                // second is the target. For [3, 50] this returns 50, for [50] it also returns 50,
                // and an unknown mission id gives 0.
                if (requireData.Length == 1)
                {
                    return requireData[0];
                }
                else
                {
                    return requireData[1];
                }
            }
        }

        /// <summary>
        /// 获取达到地图解锁任务的条件值
        /// </summary>
        /// <param name="mId"></param>
        /// <returns></returns>
        public int GetMissionConditionByMissionId(int mId)
        {
            int[] requireData = GetMisssionRequireByMissionID(mId);
            if (requireData == null)
            {
                return -1;
            }
            else
            {
                // Only a two-element requirement has a condition, which is its first element: [3,
                // 50] gives 3, while [50], a longer array or an unknown mission id gives -1.
                if (requireData.Length == 2)
                {
                    return requireData[0];
                }
                else
                {
                    return -1;
                }
            }
        }
    }
}
