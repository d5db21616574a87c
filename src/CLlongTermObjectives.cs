/*
 * Holds an inspector-set array of long-term objectives and answers lookups over it by linear
 * search. Each objective pairs a passenger target with a reward type, an unlock ID, a sprite and
 * an enabled flag. Every lookup returns the first match in array order, so a duplicate ID or
 * reward type resolves to the earliest entry.
 */
using UnityEngine;

public class CLlongTermObjectives : MonoBehaviour
{
    /// <summary>
    /// Unity stores enum fields by integer value, so new members belong at the end; inserting or
    /// reordering them would shift the rewards that configured objectives point to.
    /// </summary>
    public enum e_longTermRewardType
    {
        Unlock_Desert,
        Unlock_Ice,
        Unlock_Mech,
        Unlock_Train_Type_2,
        Unlock_Train_Type_3,
        Unlock_Train_Type_4,
        Unlock_Train_Type_5,
        Unlock_Train_Type_6,
        Unlock_Train_Type_7,
        Unlock_Train_Type_8,
        Unlock_Train_Type_9,
        Unlock_Train_Type_10,
        Unlock_Medieval,
        Unlock_Beach,
        Unlock_Military,
        Unlock_Train_Type_11,
        Unlock_Train_Type_12,
        Unlock_City,
        Unlock_Cave,
        Unlock_ToyTown,
        Unlock_Train_Type_1,
        Unlock_Train_Type_13,
        Unlock_Train_Type_14,
        Unlock_Train_Type_15,
        Unlock_Train_Type_16,
    }

    [System.Serializable]
    public class LongTermObjective
    {
        public string editorLabel;
        public string rewardNameKey;
        public e_longTermRewardType rewardType;
        public int passengersRequired;
        public int unlockID;
        public Sprite sprite;
        public bool enabled;
    }

    public LongTermObjective[] longTermObjectives;

    // Use this for initialization
	void Start()
    {

	}

    /// <summary>
    /// Returns null when no objective has the ID, so callers must check before use.
    /// </summary>
    public LongTermObjective GetObjectiveFromUnlockID(int unlockID)
    {
        for(int i=0; i<longTermObjectives.Length; i++)
        {
            if(longTermObjectives[i].unlockID == unlockID)
            {
                return longTermObjectives[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns -1 when no objective has this reward type.
    /// </summary>
    public int GetUnlockIDForRewardType(CLlongTermObjectives.e_longTermRewardType rewardType)
    {
        for(int i=0; i<longTermObjectives.Length; i++)
        {
            if(longTermObjectives[i].rewardType == rewardType)
            {
                return longTermObjectives[i].unlockID;
            }
        }

        return -1;
    }

    /// <summary>
    /// A reward type with no objective counts as disabled.
    /// </summary>
    public bool IsRewardTypeEnabled(CLlongTermObjectives.e_longTermRewardType rewardType)
    {
        for(int i=0; i<longTermObjectives.Length; i++)
        {
            if(longTermObjectives[i].rewardType == rewardType)
            {
                return longTermObjectives[i].enabled;
            }
        }

        return false;
    }
}
