/*
 * Holds a serialized table of achievement definitions on a MonoBehaviour, each entry pairing an
 * achievementID string with an e_achievement value and a targetValue. GetAchievementDef scans that
 * table in order and returns the first entry whose enum value matches.
 */
using UnityEngine;

public class AchievementTypes : MonoBehaviour {

  public enum e_achievement
  {
    TotalDistanceForward1000,
    TotalDistanceForward10000,
    TotalDistanceForward100000,
    TotalDistanceReverse1000,

    NewBackgroundsUnlocked1,
    NewBackgroundsUnlocked5,

    TrainsOwned2,
    TrainsOwned5,
    TrainsOwned10,

    FullyUpgradedTrains1,
    FullyUpgradedTrains5,
    FullyUpgradedTrains10,

    TotalPassengersDroppedOff50,
    TotalPassengersDroppedOff500,
    TotalPassengersDroppedOff5000,

    TotalPassengersDisappointed1000,

    TotalDifferentPassengersDroppedOff25,
    TotalDifferentPassengersDroppedOff50,

    GiftsOpened25,
    GiftsOpened250,

    PrizesWon50,
    PrizesWon500,
  }

  [System.Serializable]
  public class AchievementDef
  {
    public string achievementID;
    public e_achievement achievement;
    public int targetValue;
  }

  public AchievementDef[] achievements;

	public AchievementTypes.AchievementDef GetAchievementDef(AchievementTypes.e_achievement achievement) 
  {
    foreach(AchievementTypes.AchievementDef theAchievement in achievements) {
      if(theAchievement.achievement==achievement) {
        return theAchievement;
      }
    }
    // Reached when no entry matches, including an empty array, so callers receive null; if two
    // entries share an enum value, only the earlier one is ever returned.
    return null;
	}
}
