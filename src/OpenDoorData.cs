/*
 * Loads the door item table in Awake into an array kept in file order, with each row giving an id
 * and a cost. No dictionary is built, so callers index or scan the array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//==================================================
//开门道具物理表
//==================================================
public class OpenDoorData : MonoBehaviour
{
    public OpenDoorData.OpenDoor[] openDoorDatas;

    private void Awake()
    {
        JSONObject json = LoadManager.GetGamedata(DataType.opendoor);
        List<JSONObject> rows = json.GetListValue();
        openDoorDatas = new OpenDoor[rows.Count];

        for (int i = 0; i < rows.Count; ++i)
        {
            openDoorDatas[i] = new OpenDoor();
            openDoorDatas[i].DeserializeData(rows[i]);
        }
    }

    /// <summary>
    /// 开门道具
    /// </summary>
    [System.Serializable]
    public class OpenDoor : System.Object
    {
        //开门道具id
        public int id;

        //开门道具的cost
        public int cost;

        public void DeserializeData(JSONObject json)
        {
            // Both keys are required: a missing one gives an empty string, and int.Parse throws
            // FormatException.
            id = int.Parse(json.GetString("id", string.Empty));
            cost = int.Parse(json.GetString("cost", string.Empty));
        }

    }

    public enum OpenDoorDataTyp
    {
        map = 0,
        train = 1,
        raretrain = 2,
        carriages = 3,
        character = 4,
        rarecharacter = 5,
    }
}
