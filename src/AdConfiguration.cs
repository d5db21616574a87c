using Dratavex.Ads;

public class AdConfiguration
{
    public static string unityAdGameId = "YOUR_UNITY_ADS_GAME_ID";

    /// <summary>
    /// The name an ad bundle of this currency is shown with.
    /// </summary>
    public static string ChangeCurrency(AdCurrencyType type)
    {
        return type.ToString();
    }
}
