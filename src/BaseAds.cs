/// <summary>
/// Base of the ad networks AdsManager shows through.
/// </summary>
public class BaseAds
{
}
