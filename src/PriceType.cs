/// <summary>
/// What a train is bought with; the numbers are the "trainCostType" values in gameData/train.
/// </summary>
public enum PriceType
{
    Coin = 0,
    RMB = 1,
}
