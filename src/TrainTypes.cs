/*
 * Loads train definitions from game data and answers lookups over them. Awake pairs the i-th JSON
 * entry with the i-th inspector-assigned TrainType. It fills that entry's fields via
 * DeserializeData, registers it as a Train item and indexes it by unlockID in trainTypesDic, so
 * the array needs at least as many entries as the data list. The lookup methods scan the array
 * linearly. TrainType combines its own fields with save data to derive passenger limits, refuel
 * and repair prices, unlock state and level.
 */
using UnityEngine;
using System.Collections.Generic;
using SmartLocalization;

public class TrainTypes : MonoBehaviour
{
    public TrainTypes.TrainType[] trainTypes;
    /// <summary>
    /// Keyed by unlockID; Dictionary.Add throws if two loaded entries share an unlockID.
    /// </summary>
    public Dictionary<int, TrainTypes.TrainType> trainTypesDic = new Dictionary<int, TrainTypes.TrainType>();

    private void Awake()
    {
        JSONObject gamedata = LoadManager.GetGamedata(DataType.train);
        List<JSONObject> listValue = gamedata.GetListValue();
        for(int i = 0; i < listValue.Count; i++)
        {
            trainTypes[i].DeserializeData(listValue[i]);
            // Runs after DeserializeData so unlockID holds the loaded value, not the inspector
            // one.
            trainTypes[i].InitItem(ItemsType.Train, trainTypes[i].unlockID, 1);
            trainTypesDic.Add(trainTypes[i].unlockID, trainTypes[i]);
        }
    }

    public TrainTypes.TrainType GetTrainType(int trainID)
    {
        for(int index = 0; index < trainTypes.Length; ++index)
        {
            if (trainTypes[index].trainID == trainID)
                return trainTypes[index];
        }
        // Null when no entry has that trainID, so callers must check the result.
        return null;
    }

    public TrainTypes.TrainType GetTrainTypeByItemId(int itemId)
    {
        for (int index = 0; index < trainTypes.Length; ++index)
        {
            if (trainTypes[index].ItemID == itemId)
                return trainTypes[index];
        }
        return null;
    }

    public int GetTrainIDFromUnlockID(int unlockID)
    {
        for(int index = 0; index < trainTypes.Length; ++index)
        {
            if (trainTypes[index].unlockID == unlockID)
                return trainTypes[index].trainID;
        }
        // -1 signals that no train has this unlockID.
        return -1;
    }

    [System.Serializable]
    public class TrainType : Item
    {
        public string editorLabel;
        public string trainNameKey;
        public int trainID;
        public int unlockID;
        [Header("Prefabs")]
        public GameObject prefab_engine;
        public GameObject prefab_coal_car;
        public GameObject prefab_carriage;
        public GameObject prefab_sprite_engine;
        public GameObject prefab_sprite_coal_car;
        public GameObject prefab_sprite_carriage;
        [Header("Costs & Carriages")]
        public bool emitsSteam;
        public Vector2 steamEmitOffset;
        public int trainCost;
        public int startCoalCars;
        public int startCarriages;
        public int maxCarriages;
        public int[] extraCarriageCost;
        public int distanceBeforeRefuel;
        public int distanceBeforeRepair;
        public int minutesToRefuel;
        public int minutesToRepair;
        public byte quality;
        public PriceType trainCostType;
        public int unlockmap;
        public int downloadCoin;
        private int itemAmount = 1;

        public int GetMinPassengers()
        {
            // Two passengers per carriage: startCarriages 3 gives 6.
            return this.startCarriages * 2;
        }

        public int GetMaxPassengers()
        {
            return this.maxCarriages * 2;
        }

        public int GetRefuelCost(int fuelPercentage)
        {
            // While disableAdsOwned is set, refuelling costs nothing.
            if (CLsaveData.GetInstance().disableAdsOwned)
            {
                return 0;
            }
            int distance = distanceBeforeRefuel;
            // The float divisions keep the fraction for rounding up, and the cost is ceil(distance
            // / 400) times 10: distanceBeforeRefuel 1000 gives ceil(2.5) = 3, so 30.
            return 10 * Mathf.CeilToInt(distance / 40f / 10f);
        }

        public int GetRepairCost(int repairPercentage)
        {
            if (CLsaveData.GetInstance().disableAdsOwned)
            {
                return 0;
            }
            int distance = distanceBeforeRepair;
            // Same formula with divisor 300: distanceBeforeRepair 1000 gives ceil(3.33) = 4, so
            // 40.
            return 10 * Mathf.CeilToInt(distance / 30f / 10f);
        }
        
        public bool UnlockState()
        {
            // An owned train is unlocked regardless of map progress; otherwise unlockmap must not
            // exceed the highest unlocked ground id.
            if(CLsaveData.GetInstance().GetOwnedTrain(this) != null)
            {
                return true;
            }
            return unlockmap <= CLsaveData_tw.Instance.unLockMaxGroundId;
        }

        public string GetUnlockMapName()
        {
            int icoMapId = GameManager.GetInstance().mapUnlockData.GetMapIdFromIndex(unlockmap);
            // -1 means the index maps to no map id, so a placeholder name is returned.
            if (icoMapId == -1)
                return "????";
            // The suffix is unlockmap mod 3 plus 1: unlockmap 4 gives "2".
            return LanguageManager.Instance.GetTextValue(Game.GetInstance().groundData.GetGroundType(icoMapId).nameKey) + (unlockmap % 3 + 1).ToString();
        }

        public void DeserializeData(JSONObject json)
        {
            editorLabel = json.GetString("editorLabel", string.Empty);
            trainNameKey = json.GetString("trainNameKey", string.Empty);
            // int.Parse throws on an empty string, so a missing numeric key makes loading fail
            // rather than default to zero.
            trainID = int.Parse(json.GetString("trainID", string.Empty));
            unlockID = int.Parse(json.GetString("unlockID", string.Empty));
            emitsSteam = int.Parse(json.GetString("emitsSteam", string.Empty)) == 1;
            // The key includes the "Vector2 " prefix, and the list needs at least two floats, x
            // then y.
            List<float> steamemitvec2 = json.GetValue("Vector2 steamEmitOffset").GetListFloat();
            steamEmitOffset = new Vector2(steamemitvec2[0], steamemitvec2[1]);
            trainCost = int.Parse(json.GetString("trainCost", string.Empty));
            startCoalCars = int.Parse(json.GetString("startCoalCars", string.Empty));
            startCarriages = int.Parse(json.GetString("startCarriages", string.Empty));
            maxCarriages = int.Parse(json.GetString("maxCarriages", string.Empty));
            extraCarriageCost = json.GetValue("extraCarriageCost").GetListInt().ToArray();
            distanceBeforeRefuel = int.Parse(json.GetString("distanceBeforeRefuel", string.Empty));
            distanceBeforeRepair = int.Parse(json.GetString("distanceBeforeRepair", string.Empty));
            minutesToRefuel = int.Parse(json.GetString("minutesToRefuel", string.Empty));
            minutesToRepair = int.Parse(json.GetString("minutesToRepair", string.Empty));
            quality = byte.Parse(json.GetString("quality", string.Empty));
            trainCostType = (PriceType)int.Parse(json.GetString("trainCostType", string.Empty));
            unlockmap = int.Parse(json.GetString("unlockmap", string.Empty));
            // The data key is lowercase downloadcoin, unlike the field name.
            downloadCoin = int.Parse(json.GetString("downloadcoin", string.Empty));
        }

        public int GetTrainLevel()
        {
            // Owned trains have level extraCarriages plus 1: 2 extra carriages gives level 3;
            // unowned trains are level 1.
            if(CLsaveData.GetInstance().GetOwnedTrain(this) != null)
            {
                return CLsaveData.GetInstance().GetOwnedTrain(this).extraCarriages + 1;
            }
            return 1;
        }

        public int GetCarriage()
        {
            // Adds the level to startCarriages: level 3 with startCarriages 2 gives 5.
            return GetTrainLevel() + startCarriages;
        }
    }
}
