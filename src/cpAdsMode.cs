/// <summary>
/// The screen an interstitial is asked for on.
/// </summary>
public enum cpAdsMode
{
    EndScreen,
    PauseScreen,
}
