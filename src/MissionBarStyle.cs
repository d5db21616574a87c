/// <summary>
/// An enum of two members: Defual numbered 0, GameOverUI numbered 1.
/// </summary>
public enum MissionBarStyle
{
    Defual,
    GameOverUI,
}
