/// <summary>
/// The game's data files; each member name is the file name under Resources/gameData.
/// </summary>
public enum DataType
{
    ground,
    mapunlock,
    mapmission,
    iaps,
    characterTypes,
    characterPairs,
    IapAndroid,
    opendoor,
    train,
    mission,
    gameovergo,
}
