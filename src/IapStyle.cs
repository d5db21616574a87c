/// <summary>
/// Store listing of an IAP; the numbers are the "IapStyle" values in gameData/iaps.
/// </summary>
public enum IapStyle
{
    None = 0,
    CoinNoSale = 1,
    CoinSale = 2,
    Gift = 3,
    Character = 4,
}
