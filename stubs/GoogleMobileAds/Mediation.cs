// Stand-in for the Google Mobile Ads mediation extras (GoogleMobileAds.Api.Mediation) and the
// Vungle adapter's extras: they only hold their settings.
using System.Collections.Generic;

namespace GoogleMobileAds.Api.Mediation
{
	public abstract class MediationExtras
	{
		protected MediationExtras()
		{
			Extras = new Dictionary<string, string>();
		}

		protected Dictionary<string, string> Extras { get; private set; }
	}
}

namespace GoogleMobileAds.Api.Mediation.Vungle
{
	public class VungleInterstitialMediationExtras : MediationExtras
	{
		public void SetAllPlacements(string[] placements)
		{
			Extras["all_placements"] = string.Join(",", placements);
		}
	}

	public class VungleRewardedVideoMediationExtras : MediationExtras
	{
		public void SetAllPlacements(string[] placements)
		{
			Extras["all_placements"] = string.Join(",", placements);
		}
	}
}
