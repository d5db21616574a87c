/// <summary>
/// An empty interface that declares no members for implementers to provide.
/// </summary>
public interface IItem
{
}
