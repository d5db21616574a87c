/// <summary>
/// An int flag in the save data.
/// </summary>
public enum FlagState
{
    No = 0,
    Yes = 1,
}
