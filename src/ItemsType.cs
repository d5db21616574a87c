/// <summary>
/// Kind of an Item; the numbers are the first value of an item in the data files.
/// </summary>
public enum ItemsType
{
    Coin = 0,
    Character = 1,
    Train = 2,
    Ground = 3,
    Feature = 4,
}
