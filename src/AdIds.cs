/// <summary>
/// Holds the string constants for the application identifier and for the video, banner and
/// interstitial ad units, plus an interstitial and a rewarded placement of a second ad network.
/// </summary>
public class AdIds
{
    public const string APP_ID = "YOUR_ADMOB_APP_ID";

    public const string ID_VIDEO_AD = "YOUR_ADMOB_VIDEO_AD_UNIT_ID";

    public const string ID_BANNER_AD = "YOUR_ADMOB_BANNER_AD_UNIT_ID";

    public const string ID_INTERSTITIAL_AD = "YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID";

    public const string ID_PLACEMENT_INTERSTITIAL_VUNGLE = "YOUR_VUNGLE_INTERSTITIAL_PLACEMENT_ID";

    public const string ID_PLACEMENT_REWARDED_VUNGLE = "YOUR_VUNGLE_REWARDED_PLACEMENT_ID";
}
