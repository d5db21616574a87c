/// <summary>
/// Index of each id list in a map unlock's lists.
/// </summary>
public enum NextUnlockLocalType
{
    NextUnlockLocalType_MapIds = 0,
    NextUnlockLocalType_TrainIds = 1,
    NextUnlockLocalType_PassengerIds = 2,
}
