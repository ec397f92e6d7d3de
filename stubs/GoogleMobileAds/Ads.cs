// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): ads that always fill, unless a test
// sets AdsStandIn.FailLoads. Loads are answered on the next frame, to the listeners the ad has then; shows at once.
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api.Mediation;

namespace GoogleMobileAds.Api
{
	/// <summary>Test hooks for the ad stand-ins (not part of the SDK).</summary>
	public static class AdsStandIn
	{
		/// <summary>While set, every ad load fails with AdFailedToLoadEventArgs.</summary>
		public static bool FailLoads;

		/// <summary>While set, ad loads are never answered: neither loaded nor failed.</summary>
		public static bool LeaveLoadsUnanswered;

		/// <summary>Clears FailLoads and LeaveLoadsUnanswered and replaces the rewarded-video singleton and its listeners.</summary>
		public static void Reset()
		{
			FailLoads = false;
			LeaveLoadsUnanswered = false;
			RewardBasedVideoAd.s_instance = new RewardBasedVideoAd();
		}

		/// <summary>Whether a load fills; the ad marks itself loaded, then raises the event.</summary>
		internal static bool Fills(string kind, string unitId)
		{
			StandInLog.Record("Ads", kind + " " + unitId + (LeaveLoadsUnanswered ? " left unanswered" : FailLoads ? " failed to load" : " loaded"));
			return !FailLoads && !LeaveLoadsUnanswered;
		}

		/// <summary>Answers a load on the next frame, as the SDK answers later than the call.</summary>
		internal static void RaiseLoad(object ad, bool filled, Func<EventHandler<EventArgs>> loaded, Func<EventHandler<AdFailedToLoadEventArgs>> failed)
		{
			if (LeaveLoadsUnanswered)
			{
				return;
			}
			Loom.Initialize();
			Loom.QueueOnMainThread(() =>
			{
				if (filled) loaded()?.Invoke(ad, EventArgs.Empty);
				else failed()?.Invoke(ad, new AdFailedToLoadEventArgs { Message = "No fill (stand-in)" });
			});
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class Reward : EventArgs
	{
	}

	public enum AdPosition { Top }

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize();

		private AdSize()
		{
		}
	}

	public class AdRequest
	{
		private readonly List<MediationExtras> _mediationExtras;

		private AdRequest(List<MediationExtras> mediationExtras)
		{
			_mediationExtras = mediationExtras;
		}

		public class Builder
		{
			private readonly List<MediationExtras> _mediationExtras = new List<MediationExtras>();

			public Builder AddMediationExtras(MediationExtras extras)
			{
				_mediationExtras.Add(extras);
				return this;
			}

			public AdRequest Build()
			{
				return new AdRequest(new List<MediationExtras>(_mediationExtras));
			}
		}
	}

	public class InterstitialAd
	{
		private readonly string _adUnitId;
		private bool _loaded;
		private bool _destroyed;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		public InterstitialAd(string adUnitId)
		{
			_adUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request)
		{
			if (!_destroyed)
			{
				_loaded = AdsStandIn.Fills("interstitial", _adUnitId);
				AdsStandIn.RaiseLoad(this, _loaded, () => OnAdLoaded, () => OnAdFailedToLoad);
			}
		}

		public bool IsLoaded()
		{
			return _loaded;
		}

		/// <summary>Opens and closes the ad; nothing happens unless it is loaded.</summary>
		public void Show()
		{
			if (!_loaded || _destroyed)
			{
				return;
			}
			_loaded = false;
			StandInLog.Record("Ads", "interstitial " + _adUnitId + " shown");
			if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
			if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
		}

		public void Destroy()
		{
			_destroyed = true;
			_loaded = false;
		}
	}

	public class RewardBasedVideoAd
	{
		internal static RewardBasedVideoAd s_instance = new RewardBasedVideoAd();

		private string _adUnitId;
		private bool _loaded;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdStarted;
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		internal RewardBasedVideoAd()
		{
		}

		public static RewardBasedVideoAd Instance
		{
			get { return s_instance; }
		}

		public void LoadAd(AdRequest request, string adUnitId)
		{
			_adUnitId = adUnitId;
			_loaded = AdsStandIn.Fills("rewarded", adUnitId);
			AdsStandIn.RaiseLoad(this, _loaded, () => OnAdLoaded, () => OnAdFailedToLoad);
		}

		/// <summary>Plays the video to the end: started, rewarded, closed; nothing unless loaded.</summary>
		public void Show()
		{
			if (!_loaded)
			{
				return;
			}
			_loaded = false;
			StandInLog.Record("Ads", "rewarded " + _adUnitId + " shown and rewarded");
			if (OnAdStarted != null) OnAdStarted(this, EventArgs.Empty);
			if (OnAdRewarded != null) OnAdRewarded(this, new Reward());
			if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
		}
	}

	public class BannerView
	{
		private readonly string _adUnitId;
		private bool _visible = true;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			_adUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request)
		{
			AdsStandIn.RaiseLoad(this, AdsStandIn.Fills("banner", _adUnitId), () => OnAdLoaded, () => OnAdFailedToLoad);
		}

		public void Show()
		{
			if (!_visible) StandInLog.Record("Ads", "banner " + _adUnitId + " shown");
			_visible = true;
		}

		public void Hide()
		{
			_visible = false;
		}

		public void Destroy()
		{
			_visible = false;
		}
	}
}
