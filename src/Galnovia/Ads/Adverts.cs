/*
 * Wraps the Google Mobile Ads SDK in one Unity object that survives scene loads. It loads and
 * shows interstitial, rewarded video and banner adverts, and reports each stage through static
 * events and per-call callbacks. Interstitials are kept per ad unit ID in a nested cache that also
 * counts failed loads, so automatic reloads stop after repeated failures. Rewarded ads use the
 * SDK's single RewardBasedVideoAd instance and can be preloaded, then shown from that load. A
 * shared _adDisplayed flag makes both show methods return early while an ad is pending. Timeout
 * coroutines turn loads or shows that never report back into failures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GoogleMobileAds.Api;
using GoogleMobileAds.Api.Mediation;
using GoogleMobileAds.Api.Mediation.Vungle;
using Galnovia.Helpers;

namespace Galnovia.Ads
{
	/// <summary>
	/// Unity singleton component. The interstitial and rewarded flows share _adDisplayed, so only
	/// one of the two can be pending at a time.
	/// </summary>
	public class Adverts : MonoSingleton<Adverts>
	{
		#region private const fields...

		/// <summary>
		/// Seconds a rewarded load may run before RewardedTimeout reports a failure. ShowRewarded
		/// and PreloadRewarded each start that timeout.
		/// </summary>
		private const float REWARDED_TIMEOUT = 60f;
		/// <summary>
		/// Seconds after an interstitial Show call before InterstitialTimeout reports a failure,
		/// unless the opened handler stops the coroutine first.
		/// </summary>
		private const float INTERSTITIAL_TIMEOUT = 4f;
		/// <summary>
		/// A failed interstitial is reloaded while its failure count is at most this. Counts 1, 2
		/// and 3 trigger a reload; count 4 does not.
		/// </summary>
		private const int INTERSTITIAL_MAX_LOAD_ON_FAIL = 3;
		private const string DEBUG_LOG_TAG = "Ads"; 

		#endregion

		#region public static event fields...

		/// <summary>
		/// Static events are raised directly inside the SDK handlers. The per-call callbacks, by
		/// contrast, are handed to Loom.QueueOnMainThread.
		/// </summary>
		public static event Action OnInterstitialStartedEvent;
		public static event Action OnInterstitialRequestEvent;
		public static event Action OnInterstitialLoadedEvent;
		public static event Action OnInterstitialFinishedEvent;
		public static event Action OnInterstitialClickedEvent;
		/// <summary>
		/// Receives the prefixed reason text built in OnInterstitialFailed.
		/// </summary>
		public static event Action<string> OnInterstitialFailedEvent;
		public static event Action OnInterstitialOpenedEvent;

		public static event Action OnRewardedStartedEvent;
		public static event Action OnRewardedRequestEvent;
		public static event Action OnRewardedLoadedEvent;
		public static event Action OnRewardedFinishedEvent;
		public static event Action OnRewardedClickedEvent;
		/// <summary>
		/// Receives the raw args.Message, without the prefix that the interstitial event gets.
		/// </summary>
		public static event Action<string> OnRewardedFailedEvent;
		public static event Action OnRewardedOpenedEvent;

		#endregion

		#region private fields...

		/// <summary>
		/// True while an interstitial or rewarded ad is shown or awaited; both Show methods return
		/// early while it is set. ClearInterstitial, ClearRewarded and NullRewarded reset it.
		/// </summary>
		private bool _adDisplayed;

		// Interstitial
		private bool _isInterstitialLoading;
		/// <summary>
		/// The interstitial of the current show. Open, close and click listeners are attached only
		/// to this ad, and ClearInterstitial drops the reference.
		/// </summary>
		private InterstitialAd _interstitialAd;
		private Coroutine _interstitialTimeoutCoroutine;
		/// <summary>
		/// Per-unit interstitial cache created in Init. Every interstitial method reads it, so Init
		/// must run before any of them.
		/// </summary>
		private CachedInterstitials _cachedInterstitials;

		// Normal advert
		private RewardBasedVideoAd _rewardedAd;
		/// <summary>
		/// Set from the first non-empty unit ID given to ShowRewarded or PreloadRewarded. A later,
		/// different ID is only logged. Automatic preloads after a reward or close reuse this
		/// value.
		/// </summary>
		private string _rewardedUnitId = string.Empty;
		private Coroutine _rewardedTimeoutCoroutine;

		// Standard - rewarded and interstitial adverts
		private MediationExtras _extrasInterstitial;
		/// <summary>
		/// Vungle extras built by CreateMediationExtras. Banner requests and the default case reuse
		/// the interstitial extras.
		/// </summary>
		private MediationExtras _extrasRewarded;


		// Rewarded
		private bool _isRewardedLoading;
		/// <summary>
		/// _isRewardedPreloading is true from PreloadRewarded until that load finishes or fails.
		/// _isRewardedLoading covers ShowRewarded's own load. _isRewardedLoaded marks a preload
		/// that finished with no show waiting.
		/// </summary>
		private bool _isRewardedPreloading;
		private bool _isRewardedLoaded;
		/// <summary>
		/// These flags record which handler sets are attached to the shared RewardBasedVideoAd, so
		/// that none is added twice. NullRewarded clears _rewardedEventsAdded and
		/// RemovePreloadingEvents clears the preloading flag. Nothing resets
		/// _rewardedBonusEventAdded, so OnRewardedFinished is added at most once.
		/// </summary>
		private bool _rewardedEventsAdded;
		private bool _rewardedBonusEventAdded;
		private bool _rewardedPreloadingEventsAdded;
		/// <summary>
		/// Set when ShowRewarded arrives during a preload. It tells the preload handlers to leave
		/// the outcome to the show handlers attached to the same ad.
		/// </summary>
		private bool _displayAdAfterPreloading;



		// Banner
		private BannerView _bannerView;
		/// <summary>
		/// Starts true, so the first LoadBanner call passes its guard. A loaded banner stays hidden
		/// until ShowBannerAdvert shows it.
		/// </summary>
		private bool _bannerHidden = true;
		private bool _bannerLoading;
		private bool _bannerLoaded;
		private bool _bannerEventsAdded;

		/// <summary>
		/// Stored by ShowInterstitial and nulled by ClearInterstitial after a finish or failure has
		/// been handled.
		/// </summary>
		private Action _onInterstitialFinished;
		private Action _onInterstitialFailed;
		private Action _onInterstitialOpened;


		/// <summary>
		/// Stored by ShowRewarded. ClearRewarded nulls the failed, opened and loaded callbacks;
		/// complete and closed are nulled only in their own main-thread handlers.
		/// </summary>
		private Action _onRewardedComplete;
		private Action _onRewardedClosed;
		private Action _onRewardedFailed;
		private Action _onRewardedLoaded;
		private Action _onRewardedOpened;

		
		#endregion

		/// <summary>
		/// Picks the mediation extras in CreateAdRequest.
		/// </summary>
		public enum Type { rewarded, interstitial, banner }

		#region MonoBehaviour Methods

		/// <summary>
		/// Builds the mediation extras and the interstitial cache before anything loads. It then
		/// starts a hidden banner load and keeps the object across scene loads.
		/// </summary>
		public override void Init()
		{
			CreateMediationExtras();
			_cachedInterstitials = new CachedInterstitials();

			// LoadBanner hides the view right after requesting it, so this call only prepares a
			// banner for a later ShowBannerAdvert.
			LoadBanner("YOUR_BANNER_AD_UNIT_ID");
			DontDestroyOnLoad(gameObject);
		}

		#endregion

		#region Interstitial Methods

		/// <summary>
		/// Answers whether the unit's interstitial can be shown now. A unit seen for the first time
		/// is created and cached by GetInterstitial. While another ad is displayed the answer is
		/// false, even for a loaded ad.
		/// </summary>
		public bool IsInterstitialAvailable(string adUnitID)
		{
			InterstitialAd interstitial = GetInterstitial(adUnitID);

			// The load starts even when the answer will be false, so a later call can succeed.
			// LoadInterstitial ignores it while any other interstitial load is running.
			if (!interstitial.IsLoaded()) {
				LoadInterstitial(interstitial);
			}

			if (_adDisplayed) {
				return false;
			}

			return interstitial.IsLoaded();
		}

		public void PreloadInterstitial(string adUnitID)
		{
			LoadInterstitial(adUnitID);
		}

		/// <summary>
		/// Callbacks and _interstitialAd are assigned before the _adDisplayed check. A call that is
		/// turned away because an ad is already showing still replaces the pending callbacks and
		/// current ad.
		/// </summary>
		public void ShowInterstitial(string adUnitID,
			Action onFinished, Action onFailed, Action onOpened)
		{
			_onInterstitialFinished = onFinished;
			_onInterstitialFailed = onFailed;
			_onInterstitialOpened = onOpened;
			_interstitialAd = GetInterstitial(adUnitID);

			if (_adDisplayed) {
				return;
			}

			// Listeners are removed before they are added, so repeated calls on the same cached ad
			// leave exactly one subscription per event.
			RemoveInterstitialListeners();

			_interstitialAd.OnAdOpening += OnInterstitialOpened;
			_interstitialAd.OnAdClosed += OnInterstitialClosed;
			_interstitialAd.OnAdFailedToLoad += OnInterstitialFailed;
			_interstitialAd.OnAdLoaded += OnInterstitialLoaded;
			_interstitialAd.OnAdLeavingApplication += OnInterstitialClicked;

			// An unloaded ad only starts loading here. The listeners and callbacks stay pending,
			// but OnInterstitialLoaded never shows the ad, so the caller must call
			// ShowInterstitial again.
			if (!_interstitialAd.IsLoaded())
			{
				LoadInterstitial(_interstitialAd);
				
				return;
			}

			// The ad is marked displayed before Show so that a second show is refused. The timeout
			// coroutine, started through Loom.QueueOnMainThread, replaces any earlier one.
			_adDisplayed = true;
			Loom.QueueOnMainThread(() => {
				KillInterstitialTimeout();
				_interstitialTimeoutCoroutine = StartCoroutine(InterstitialTimeout());
			});
			_interstitialAd.Show();

			if (OnInterstitialStartedEvent != null) {
				OnInterstitialStartedEvent();
			}
		}

		/////////////// HELPERS ///////////////

		public void KillInterstitialTimeout()
		{
			// Stops the running interstitial timeout if there is one. The handle is cleared so
			// that a later kill does nothing.
			if (_interstitialTimeoutCoroutine != null) {
				StopCoroutine(_interstitialTimeoutCoroutine);
			}
			_interstitialTimeoutCoroutine = null;
		}

		/// <summary>
		/// Waits INTERSTITIAL_TIMEOUT seconds and, unless the opened handler stopped it, reports a
		/// failure through the normal failure path. It then drops the current ad with
		/// NullInterstitial if that path has not already cleared it.
		/// </summary>
		private IEnumerator InterstitialTimeout()
		{
			yield return new WaitForSeconds(INTERSTITIAL_TIMEOUT);

			// Passing _interstitialAd as sender makes the failure count against that ad. A null
			// sender sends the failure path to ExterminateInterstitial instead.
			ShowInterstitialFailed("Interstitial ad killed after timeout",
				_interstitialAd);

			if (_interstitialAd != null) {
				NullInterstitial();
			}
			KillInterstitialTimeout();
		}

		/// <summary>
		/// Detaches the current ad's listeners, then destroys it and removes it from the cache,
		/// which discards its failure count. GetInterstitial will create a new ad for that unit.
		/// Clearing the loading flag lets a new load start.
		/// </summary>
		private void NullInterstitial()
		{
			_isInterstitialLoading = false;
			
			if (_interstitialAd != null) {
				RemoveInterstitialListeners();
				_cachedInterstitials.Remove(_interstitialAd);
				_interstitialAd = null;
			}
		}

		/// <summary>
		/// Needs a non-null _interstitialAd. ShowInterstitial sets it from GetInterstitial, and
		/// NullInterstitial checks it before calling.
		/// </summary>
		private void RemoveInterstitialListeners()
		{
			_interstitialAd.OnAdOpening -= OnInterstitialOpened;
			_interstitialAd.OnAdClosed -= OnInterstitialClosed;
			_interstitialAd.OnAdFailedToLoad -= OnInterstitialFailed;
			_interstitialAd.OnAdLoaded -= OnInterstitialLoaded;
			_interstitialAd.OnAdLeavingApplication -= OnInterstitialClicked;
		}

		// Handler for DidReceiveAdEvent event
		private void OnInterstitialLoaded(object sender, EventArgs args)
		{
			// Any finished load frees the single loading slot that all units share.
			_isInterstitialLoading = false;

			if (sender != null) {
				if (OnInterstitialLoadedEvent != null) {
					OnInterstitialLoadedEvent();
				}
				// A successful load resets this ad's failure count to 0, which restores its full
				// reload budget.
				_cachedInterstitials.ResetNumFailedLoads(sender as InterstitialAd);
			} else {
				// A null sender cannot be matched to a cached ad, so the current ad is discarded
				// instead.
				ExterminateInterstitial();
			}
		}

		// Handler for OnAdLeavingEvent
		private void OnInterstitialClicked(object sender, EventArgs args)
		{
			if (OnInterstitialClickedEvent != null) {
				OnInterstitialClickedEvent();
			}
		}

		/// <summary>
		/// Returns the cached ad for the unit, or creates and caches one. Get runs only after
		/// Contain confirms the ID, so the result is never null.
		/// </summary>
		private InterstitialAd GetInterstitial(string adUnitID)
		{
			InterstitialAd ad;
			if (_cachedInterstitials.Contain(adUnitID)) {
				ad = _cachedInterstitials.Get(adUnitID);
			} else {
				ad = new InterstitialAd(adUnitID);
				_cachedInterstitials.Add(adUnitID, ad);
			}
			return ad;
		}

		private void LoadInterstitial(string adUnitID)
		{
			InterstitialAd interstitial = GetInterstitial(adUnitID);
			LoadInterstitial(interstitial);
		}

		/// <summary>
		/// Only one interstitial load runs at a time across all units. A request for another unit
		/// during a load is dropped, not queued.
		/// </summary>
		private void LoadInterstitial(InterstitialAd interstitial)
		{
			if (_isInterstitialLoading) {
				return;
			}
			if (OnInterstitialRequestEvent != null) {
				OnInterstitialRequestEvent();
			}
			_isInterstitialLoading = true;
		
			// Removing before adding keeps exactly one load handler per ad, even across repeated
			// loads or after ShowInterstitial attached its own handlers.
			interstitial.OnAdFailedToLoad -= OnInterstitialFailed;
			interstitial.OnAdLoaded -= OnInterstitialLoaded;
			interstitial.OnAdFailedToLoad += OnInterstitialFailed;
			interstitial.OnAdLoaded += OnInterstitialLoaded;

			interstitial.LoadAd(CreateAdRequest(Type.interstitial));
		}

		/// <summary>
		/// Routes a failure found here through the same handler as an SDK failure, using a new args
		/// object that carries the reason.
		/// </summary>
		private void ShowInterstitialFailed(string reason, InterstitialAd interstitial)
		{
			var args = new AdFailedToLoadEventArgs();
			args.Message = reason;
			OnInterstitialFailed(interstitial, args);
		}

		// Handler for AdFailedEvent
		private void OnInterstitialFailed(object sender, AdFailedToLoadEventArgs args)
		{
			// Clearing the flag first ensures the reload further down is not blocked by the
			// in-flight check.
			_isInterstitialLoading = false;
			string reason = args != null
				? "Interstitial failed because:\n" + args.Message
				: "No feedback on the reason"
			;
			if (OnInterstitialFailedEvent != null) {
				OnInterstitialFailedEvent(reason);
			}
			DDebug.LogWarning(reason, DEBUG_LOG_TAG);

			// When a failure callback is pending, the state is cleared only after
			// InterstitialFailedMainThread has run it. Otherwise it is cleared at once.
			if (_onInterstitialFailed != null) {
				Loom.QueueOnMainThread(InterstitialFailedMainThread);
			} else {
				ClearInterstitial();
			}

			// The count is read after the increment. With a limit of 3, failures one to three each
			// start a fresh load. The fourth stops retries until a load succeeds or the ad leaves
			// the cache.
			if (sender != null) {
				InterstitialAd interstitial = sender as InterstitialAd;

				_cachedInterstitials.IncrementNumFailedLoads(interstitial);
				int numFails = _cachedInterstitials.GetNumFailedLoads(interstitial);
				if (numFails <= INTERSTITIAL_MAX_LOAD_ON_FAIL) {
					PreloadFreshInterstitial(interstitial);
				}
			} else {
				ExterminateInterstitial();
			}
		}

		/// <summary>
		/// Runs the stored failure callback, then resets the per-show state, including
		/// _adDisplayed.
		/// </summary>
		private void InterstitialFailedMainThread()
		{
			if (_onInterstitialFailed != null) {
				_onInterstitialFailed();
			}
			ClearInterstitial();
		}

		// Handler for DidDismissEvent
		private void OnInterstitialClosed(object sender, EventArgs args)
		{
			// A close ends the show. The finish callback is queued, or the state is cleared at
			// once, and the closed ad is then loaded again for its next show.
			if (OnInterstitialFinishedEvent != null) {
				OnInterstitialFinishedEvent();
			}

			if (_onInterstitialFinished != null) {
				Loom.QueueOnMainThread(InterstitialClosedMainThread);
			} else {
				ClearInterstitial();
			}

			if (sender != null) {
				InterstitialAd interstitial = sender as InterstitialAd;
				// Reloads the same cached ad. LoadInterstitial skips the request if another load
				// is already running.
				LoadInterstitial(interstitial);
			} else {
				ExterminateInterstitial();
			}
		}

		/// <summary>
		/// The ID is read before NullInterstitial runs. That call removes the ad from the cache,
		/// and afterwards GetIDOf would return an empty string. NullInterstitial acts on the current
		/// ad, so it runs only when the failed ad is that one; any other failed ad is loaded again
		/// as it is and keeps its failure count.
		/// </summary>
		private void PreloadFreshInterstitial(InterstitialAd interstitial)
		{
			string adID = _cachedInterstitials.GetIDOf(interstitial);
			if (interstitial == _interstitialAd) {
				NullInterstitial();
			}

			LoadInterstitial(adID);
		}

		/// <summary>
		/// Runs the finish callback before ClearInterstitial so that the callback can still see the
		/// per-show state.
		/// </summary>
		private void InterstitialClosedMainThread()
		{
			if (_onInterstitialFinished != null) {
				_onInterstitialFinished();
			}
			ClearInterstitial();
		}

		/// <summary>
		/// An open means Show succeeded. InterstitialOpenedMainThread therefore stops the timeout
		/// that would otherwise report a failure.
		/// </summary>
		private void OnInterstitialOpened(object sender, EventArgs args)
		{
			if (OnInterstitialOpenedEvent != null) {
				OnInterstitialOpenedEvent();
			}

			Loom.QueueOnMainThread(InterstitialOpenedMainThread);
		}

		private void InterstitialOpenedMainThread()
		{
			KillInterstitialTimeout();

			if (_onInterstitialOpened != null) {
				_onInterstitialOpened();
			}
		}

		/// <summary>
		/// Resets only the per-show state. The ad stays cached with its listeners, so it can still
		/// be loaded.
		/// </summary>
		private void ClearInterstitial()
		{
			_onInterstitialFinished = null;
			_onInterstitialFailed = null;
			_onInterstitialOpened = null;
			_interstitialAd = null;
			_adDisplayed = false;
		}

		/// <summary>
		/// ClearInterstitial nulls _interstitialAd, so the ad is saved and restored first. That
		/// lets NullInterstitial detach, destroy and uncache it.
		/// </summary>
		private void ExterminateInterstitial()
		{
			InterstitialAd ad = _interstitialAd;
			ClearInterstitial();
			_interstitialAd = ad;
			NullInterstitial();
		}

		#endregion

		#region Banner Methods

		/// <summary>
		/// Starts a load only when the banner is hidden and neither loading nor loaded. The view is
		/// hidden right after the request, and HandleBannerLoaded shows it only if _bannerHidden is
		/// false by then.
		/// </summary>
		public void LoadBanner(string unitID)
		{
			if (!_bannerHidden || _bannerLoading || _bannerLoaded) {
				return;
			}
			// An existing view is detached from both handlers. A new one is then created for the
			// given unit, with the standard banner size at the top of the screen.
			if (_bannerView != null) {
				_bannerView.OnAdLoaded -= HandleBannerLoaded;
				_bannerView.OnAdFailedToLoad -= HandleBannerFailedToLoad;
				_bannerView = null;
			}
			if (_bannerView == null) {
				_bannerView = new BannerView(unitID, AdSize.Banner, AdPosition.Top);
			}

			_bannerView.OnAdLoaded += HandleBannerLoaded;
			_bannerView.OnAdFailedToLoad += HandleBannerFailedToLoad;
		
			_bannerView.LoadAd(CreateAdRequest(Type.banner));
			_bannerView.Hide();
			_bannerHidden = true;
			_bannerLoading = true;
		
			if (!_bannerEventsAdded) {
				_bannerView.OnAdLoaded += HandleBannerLoaded;
				_bannerView.OnAdFailedToLoad += HandleBannerFailedToLoad;
			}
		}

		public bool IsBannerLoaded()
		{
			return _bannerLoaded;
		}

		/// <summary>
		/// Marks the banner ready, so a later ShowBannerAdvert call can show it.
		/// </summary>
		public void HandleBannerLoaded(object sender, EventArgs args)
		{
			_bannerLoaded = true;
			_bannerLoading = false;
			if (!_bannerHidden) {
				_bannerView.Show(); 
			}
		}

		/// <summary>
		/// A failed view is destroyed and nulled, so the next Show or Hide call starts a fresh load
		/// through LoadBanner.
		/// </summary>
		public void HandleBannerFailedToLoad(object sender, AdFailedToLoadEventArgs args)
		{
			_bannerLoading = false;
			_bannerLoaded = false;
			// destroy the banner if it fails to load
			if (_bannerView != null) {
				_bannerView.OnAdLoaded -= HandleBannerLoaded;
				_bannerView.OnAdFailedToLoad -= HandleBannerFailedToLoad;
				_bannerView.Destroy();
				_bannerView = null;
			}
		}

		/// <summary>
		/// With no view, this starts a load and returns. With a view that is still loading, it does
		/// nothing, so the caller has to call again once the banner has loaded.
		/// </summary>
		public void ShowBannerAdvert(string unitID)
		{
			// if banner doesn't exist load the banner again
			if (_bannerView == null) {
				LoadBanner(unitID);
				return;
			}
			
			if (_bannerLoaded) {
				_bannerView.Show();
				_bannerHidden = false;
			}
		}

		/// <summary>
		/// Hides an existing view. With no view, it starts a hidden load so a banner is ready for a
		/// later show.
		/// </summary>
		public void HideBannerAdvert(string unitID)
		{
			if (_bannerView != null)
			{
				_bannerView.Hide();
				_bannerHidden = true;
			}
			else
			{
				LoadBanner(unitID);
			}
		}

		public bool IsBannerHidden()
		{
			return _bannerHidden;
		}

		#endregion

		#region Rewarded Advert Methods

		/// <summary>
		/// Plays a preloaded ad at once, waits for a running preload, or starts a load whose
		/// completion plays the ad. Callbacks are stored and handlers attached before any early
		/// return.
		/// </summary>
		public void ShowRewarded(string unitID,
			Action onComplete, Action onClosed, Action onFailed, Action onLoaded, Action onOpened = null)
		{
			_onRewardedComplete = onComplete;
			_onRewardedClosed = onClosed;
			_onRewardedFailed = onFailed;
			_onRewardedOpened = onOpened;
			_onRewardedLoaded = onLoaded;

			// Get singleton reward based video ad reference.
			if (_rewardedAd == null) {
				// The SDK shares one RewardBasedVideoAd instance. Handlers are therefore attached
				// to it once and tracked by flags.
				_rewardedAd = RewardBasedVideoAd.Instance;
			}

			if (!_rewardedEventsAdded) {

				_rewardedAd.OnAdLoaded += OnRewardedLoaded;
				_rewardedAd.OnAdFailedToLoad += OnRewardedFailed;
				_rewardedAd.OnAdStarted += OnRewardedOpened;
				_rewardedAd.OnAdClosed += OnRewardedClosed;
				_rewardedAd.OnAdLeavingApplication += OnRewardedClicked;

				if (!_rewardedBonusEventAdded) {
					_rewardedAd.OnAdRewarded += OnRewardedFinished;
					_rewardedBonusEventAdded = true;
				}

				_rewardedEventsAdded = true;
			}
			
			// While an ad is pending, the call does nothing beyond replacing the stored callbacks.
			if (_adDisplayed) {
				DDebug.Log("Show rewarded ad already displayed", DEBUG_LOG_TAG);
				return;
			}

			// With no network, the request event still fires and the call fails at once through
			// OnRewardedFailed. That path runs onFailed and resets the state.
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				DDebug.Log("Show rewarded failed - no internet", DEBUG_LOG_TAG);
				if (OnRewardedRequestEvent != null) {
					OnRewardedRequestEvent();
				}
				ShowRewardedFailed("No internet connection", _rewardedAd);
				return;
			}

			// A different ID is only logged. LoadAd below still uses the unitID passed to this
			// call.
			if (!string.IsNullOrEmpty(_rewardedUnitId) && _rewardedUnitId != unitID) {
				DDebug.LogError("Rewarded ad ID was already set to \"" + _rewardedUnitId +
					"\". Its not possible to replace it with: \"" + unitID + "\"", DEBUG_LOG_TAG);
			} else {
				_rewardedUnitId = unitID;
			}

			_adDisplayed = true;

			// _adDisplayed is set before this return, so OnRewardedLoaded can show the ad as soon as
			// the running preload completes.
			if (_isRewardedPreloading) {
				DDebug.Log("Show rewarded ad - already preloading", DEBUG_LOG_TAG);

				_displayAdAfterPreloading = true;
				return;
			}

			// A finished preload is shown directly. ProcessRewardedLoaded ignores the null sender
			// and args.
			if (_isRewardedLoaded) {
				DDebug.Log("Show rewarded ad already loaded " + _rewardedAd, DEBUG_LOG_TAG);
				ProcessRewardedLoaded(null, null);
				return;
			}

			// Replaces the timeout for this load. If no result arrives within REWARDED_TIMEOUT
			// seconds, the load is reported as failed.
			_isRewardedLoading = true;

			////////////////////////

			Loom.QueueOnMainThread(() => {
				KillRewardedTimeout();
				_rewardedTimeoutCoroutine = StartCoroutine(RewardedTimeout());
			});

			////////////////////////

			DDebug.Log("Show rewarded - loading started", DEBUG_LOG_TAG);
			_rewardedAd.LoadAd(CreateAdRequest(Type.rewarded), unitID);

			if (OnRewardedRequestEvent != null) {
				OnRewardedRequestEvent();
			}
		}

		/// <summary>
		/// Loads a rewarded ad ahead of time without showing it. It is skipped while any rewarded
		/// load runs, a load is ready, an ad is displayed or there is no network. NullRewarded
		/// detaches the show handlers first, so only the next ShowRewarded reattaches them.
		/// </summary>
		public void PreloadRewarded(string unitID)
		{
			if (_isRewardedLoading || _isRewardedPreloading || _isRewardedLoaded) {
				return;
			}

			if (_adDisplayed || Application.internetReachability == NetworkReachability.NotReachable) {
				return;
			}
			
			NullRewarded();

			_rewardedAd = RewardBasedVideoAd.Instance;

			if (!string.IsNullOrEmpty(_rewardedUnitId) && _rewardedUnitId != unitID) {
				DDebug.LogError("Rewarded ad ID was already set to \"" + _rewardedUnitId +
					"\". Its not possible to replace it with: \"" + unitID + "\"", DEBUG_LOG_TAG);
			} else {
				_rewardedUnitId = unitID;
			}

			// A preload attaches only load and fail handlers. A preload that completes with no
			// show waiting therefore marks the ad loaded rather than playing it.
			if (!_rewardedPreloadingEventsAdded) {
				_rewardedAd.OnAdLoaded += OnRewardedPreloadingFinished;
				_rewardedAd.OnAdFailedToLoad += OnRewardedPreloadingFailed;
				_rewardedPreloadingEventsAdded = true;
			}
			
			_isRewardedPreloading = true;

			////////////////////////

			Loom.QueueOnMainThread(() => {
				KillRewardedTimeout();
				_rewardedTimeoutCoroutine = StartCoroutine(RewardedTimeout());
			});

			////////////////////////

			_rewardedAd.LoadAd(CreateAdRequest(Type.rewarded), unitID);

			if (OnRewardedRequestEvent != null) {
				OnRewardedRequestEvent();
			}
		}

		/// <summary>
		/// Cancels rewarded work without running any callback. It detaches handlers, resets the
		/// loading flags and timeout, and drops the failed, opened and loaded callbacks.
		/// </summary>
		public void StopRewardedLoading()
		{
			if (_rewardedAd != null) {
				NullRewarded();
			}
			_isRewardedLoading = _isRewardedPreloading = false;
			_displayAdAfterPreloading = false;
			KillRewardedTimeout();

			ClearRewarded();
		}

		/// <summary>
		/// Acts only while a load or preload runs. When an ad is held, RewardClosedMainThread is
		/// called directly, so the closed callback fires before the handlers are detached.
		/// </summary>
		public void KillRewardedLoading()
		{
			if (_isRewardedLoading || _isRewardedPreloading) {
				if (_rewardedAd != null) {
					RewardClosedMainThread();
					NullRewarded();
				}
				_isRewardedLoading = _isRewardedPreloading = false;
				_displayAdAfterPreloading = false;
				KillRewardedTimeout();
			}
		}

		/// <summary>
		/// Used after a reward or close. It relies on _rewardedUnitId having been set by an earlier
		/// show or preload.
		/// </summary>
		private void PreloadRewardedWithCachedID()
		{
			if (string.IsNullOrEmpty(_rewardedUnitId)) {
				DDebug.LogError("Rewarded ad unit ID not set for auto preloading. Should never happen", DEBUG_LOG_TAG);
				return;
			}
			PreloadRewarded(_rewardedUnitId);
		}

		/////////////// HELPERS ///////////////

		private void KillRewardedTimeout()
		{
			if (_rewardedTimeoutCoroutine != null) {
				StopCoroutine(_rewardedTimeoutCoroutine);
			}
			_rewardedTimeoutCoroutine = null;
		}

		/// <summary>
		/// Cancels the ad loading after a timeout
		/// </summary>
		private IEnumerator RewardedTimeout()
		{
			// On expiry, OnRewardedFailed reports the failure and calls NullRewarded. The lines
			// after it reset the loading flags and the timeout handle once more.
			yield return new WaitForSeconds(REWARDED_TIMEOUT);

			ShowRewardedFailed("Rewarded ad loading killed after timeout", _rewardedAd);

			if (_rewardedAd != null) {
				NullRewarded();
			}

			_isRewardedLoading = _isRewardedPreloading = false;
			_displayAdAfterPreloading = false;
			KillRewardedTimeout();
		}

		/// <summary>
		/// Detaches the show and preload handlers and drops the reference, so the next show or
		/// preload fetches the instance again. The display slot is freed even when no ad was held.
		/// </summary>
		private void NullRewarded()
		{
			if (_rewardedAd != null) {
				if (_rewardedEventsAdded) {
					_rewardedAd.OnAdLoaded -= OnRewardedLoaded;
					_rewardedAd.OnAdFailedToLoad -= OnRewardedFailed;
					_rewardedAd.OnAdStarted -= OnRewardedOpened;
					_rewardedAd.OnAdClosed -= OnRewardedClosed;
					_rewardedAd.OnAdLeavingApplication -= OnRewardedClicked;
					_rewardedEventsAdded = false;
				}

				RemovePreloadingEvents();

				_rewardedAd = null;
			}
			_adDisplayed = false;
			_displayAdAfterPreloading = false;
		}

		// Handler for OnAdLoaded event
		private void OnRewardedLoaded(object sender, EventArgs args)
		{
			// The static loaded event fires only while an ad reference is held.
			if (_rewardedAd != null && OnRewardedLoadedEvent != null) {
				OnRewardedLoadedEvent();
			}

			ProcessRewardedLoaded(sender, args);
		}

		// Process loaded ad
		private void ProcessRewardedLoaded(object sender, EventArgs args)
		{
			// Both loading flags drop here, whether the call came from the SDK or from
			// ShowRewarded with a preloaded ad.
			_isRewardedLoading = _isRewardedPreloading = false;
			DDebug.Log("Rewarded loaded " + _rewardedAd, DEBUG_LOG_TAG);

			if (_rewardedAd != null) {
				if (OnRewardedStartedEvent != null) {
					OnRewardedStartedEvent();
				}

				if (_onRewardedLoaded != null) {
					Loom.QueueOnMainThread(_onRewardedLoaded);
				}

				// Clearing the loaded flag before Show means a later ShowRewarded will not reuse
				// this consumed load.
				_isRewardedLoaded = false; // to preload again
				_rewardedAd.Show();
			} else {
				// A load that arrives after the reference was dropped is reported as a failure.
				ShowRewardedFailed("Rewarded ad nulled before loaded", _rewardedAd);
			}
		}

		// Handler for OnAdLeavingEvent
		private void OnRewardedClicked(object sender, EventArgs args)
		{
			if (OnRewardedClickedEvent != null) {
				OnRewardedClickedEvent();
			}
		}

		// Handler for OnAdLoaded event
		private void OnRewardedPreloadingFinished(object sender, EventArgs args)
		{
			DDebug.Log("Rewarded preloading finished", DEBUG_LOG_TAG);
			// ShowRewarded added OnRewardedLoaded to this same ad, so that handler plays it.
			if (_displayAdAfterPreloading) {
				DDebug.Log("Play after preloading", DEBUG_LOG_TAG);
				_displayAdAfterPreloading = false;
			} else {
				if (OnRewardedLoadedEvent != null) {
					OnRewardedLoadedEvent();
				}

				// With no show waiting, the load is kept as ready for ShowRewarded and the preload
				// handlers are removed.
				_isRewardedPreloading = false;
				_isRewardedLoaded = true;
				RemovePreloadingEvents();
			}
			// The timeout is stopped in both branches, because the preload has produced a result
			// either way.
			Loom.QueueOnMainThread(KillRewardedTimeout);
		}

		/// <summary>
		/// Routes a failure found here through the same handler as an SDK failure, using a new args
		/// object.
		/// </summary>
		private void ShowRewardedFailed(string reason, RewardBasedVideoAd rewarded)
		{
			var args = new AdFailedToLoadEventArgs();
			args.Message = reason;
			OnRewardedFailed(rewarded, args);
		}

		// Handler for AdFailedEvent
		private void OnRewardedFailed(object sender, AdFailedToLoadEventArgs args)
		{
			if (OnRewardedFailedEvent != null) {
				OnRewardedFailedEvent(args.Message);
			}
			string reason = args != null
				? "Rewarded failed because:\n" + args.Message
				: "Rewarded failed but no AdFailedToLoadEventArgs object supplied"
			;
			DDebug.LogWarning(reason, DEBUG_LOG_TAG);
			// Resets all load state and queues the timeout stop. NullRewarded then detaches the
			// handlers and frees _adDisplayed, so a new show or preload may start.
			_isRewardedLoading = false;
			_isRewardedPreloading = false;
			_isRewardedLoaded = false;

			Loom.QueueOnMainThread(KillRewardedTimeout);

			// A set failure callback runs through RewardedFailedMainThread, which clears the
			// remaining callbacks after it.
			if (_onRewardedFailed != null) {
				Loom.QueueOnMainThread(RewardedFailedMainThread);
			} else {
				ClearRewarded();
			}

			NullRewarded();
		}

		private void RewardedFailedMainThread()
		{
			if (_onRewardedFailed != null) {
				_onRewardedFailed();
			}
			ClearRewarded();
		}

		private void OnRewardedPreloadingFailed(object sender, AdFailedToLoadEventArgs args)
		{
			// If a show is waiting on this preload, OnRewardedFailed, which ShowRewarded added to this
			// same ad, handles it as a normal show failure. Otherwise only the preload state is reset
			// and listeners are notified.
			if (_displayAdAfterPreloading) {
				_displayAdAfterPreloading = false;
			} else {
				_isRewardedPreloading = false;
				_isRewardedLoaded = false;
				RemovePreloadingEvents();

				if (OnRewardedFailedEvent != null) {
					OnRewardedFailedEvent(args.Message);
				}
			}
			Loom.QueueOnMainThread(KillRewardedTimeout);
		}

		/// <summary>
		/// Playback has started. The main-thread step stops the load timeout so that a long video
		/// is not reported as failed.
		/// </summary>
		private void OnRewardedOpened(object sender, EventArgs e)
		{
			_isRewardedLoaded = false;

			if (OnRewardedOpenedEvent != null) {
				OnRewardedOpenedEvent();
			}

			Loom.QueueOnMainThread(RewardedOpenedMainThread);
		}

		private void RewardedOpenedMainThread()
		{
			KillRewardedTimeout();

			if (_onRewardedOpened != null) {
				_onRewardedOpened();
			}
		}

		/// <summary>
		/// Runs onComplete through RewardedCompleteMainThread when one is set. It then queues
		/// PreloadRewardedWithCachedID, which PreloadRewarded skips while an ad is still marked
		/// displayed or loading.
		/// </summary>
		private void OnRewardedFinished(object sender, Reward e) 
		{
			if (OnRewardedFinishedEvent != null) {
				OnRewardedFinishedEvent();
			}
			_isRewardedLoaded = false;

			if (_onRewardedComplete != null) {
				Loom.QueueOnMainThread(RewardedCompleteMainThread);
			} else {
				ClearRewarded();
			}
		
			Loom.QueueOnMainThread(PreloadRewardedWithCachedID);
		}

		private void RewardedCompleteMainThread()
		{
			if (_onRewardedComplete != null) {
				_onRewardedComplete();
				// Nulled here because ClearRewarded leaves _onRewardedComplete untouched.
				_onRewardedComplete = null;
			}
			ClearRewarded();
		}

		/// <summary>
		/// A close ends the show. The closed callback is queued, NullRewarded detaches the
		/// handlers, and a preload of the same unit is queued.
		/// </summary>
		private void OnRewardedClosed(object sender, EventArgs e)
		{
			_isRewardedLoaded = false;
			DDebug.Log("Rewarded closed", DEBUG_LOG_TAG);

			if (_onRewardedClosed != null) {
				Loom.QueueOnMainThread(RewardClosedMainThread);
			} else {
				ClearRewarded();
			}

			NullRewarded();

			Loom.QueueOnMainThread(PreloadRewardedWithCachedID);
		}

		/// <summary>
		/// Also called directly by KillRewardedLoading, not only through the queue.
		/// </summary>
		private void RewardClosedMainThread()
		{
			if (_onRewardedClosed != null) {
				_onRewardedClosed();
				_onRewardedClosed = null;
			}
			ClearRewarded();
		}

		/// <summary>
		/// Complete and closed are cleared by their own handlers instead. A reward followed by a
		/// close from one show therefore reports both.
		/// </summary>
		private void ClearRewarded()
		{
			_onRewardedFailed = null;
			_onRewardedOpened = null;
			_onRewardedLoaded = null;
			_adDisplayed = false;
		}

		/// <summary>
		/// The flag check ensures the preload handlers are removed at most once per attach.
		/// </summary>
		private void RemovePreloadingEvents()
		{
			if (_rewardedAd != null && _rewardedPreloadingEventsAdded) {
				_rewardedAd.OnAdLoaded -= OnRewardedPreloadingFinished;
				_rewardedAd.OnAdFailedToLoad -= OnRewardedPreloadingFailed;
				_rewardedPreloadingEventsAdded = false;
			}
		}

		#endregion

		#region Ad requests

		/// <summary>
		/// Builds the two Vungle extras once, in Init. CreateAdRequest picks one of them for each
		/// request.
		/// </summary>
		private void CreateMediationExtras()
		{
			VungleInterstitialMediationExtras vungleInter = new VungleInterstitialMediationExtras();
			VungleRewardedVideoMediationExtras vungleReward = new VungleRewardedVideoMediationExtras();

			// Vungle ad placement ID for replacement interstitial ads.
			vungleInter.SetAllPlacements(new string[] { "YOUR_VUNGLE_INTERSTITIAL_PLACEMENT_ID" });
			vungleReward.SetAllPlacements(new string[] { "YOUR_VUNGLE_REWARDED_PLACEMENT_ID" });

			_extrasInterstitial = vungleInter;
			_extrasRewarded = vungleReward;
		}

		/// <summary>
		/// Builds a fresh AdRequest for each load with the extras for its ad type. Banner and any
		/// other value fall back to the interstitial extras.
		/// </summary>
		private AdRequest CreateAdRequest(Type extrasType)
		{
			MediationExtras extras;
			switch (extrasType)
			{
			case Type.rewarded:
				extras = _extrasRewarded;
				break;
			case Type.interstitial:
				extras = _extrasInterstitial;
				break;
			case Type.banner:
				extras = _extrasInterstitial;
				break;
			default:
				extras = _extrasInterstitial;
				break;
			}
			
			return new AdRequest.Builder().AddMediationExtras(extras).Build();
		}

		#endregion

		/////////////// INTERNAL STUFF ///////////////

		internal class CachedInterstitials
		{
			/// <summary>
			/// Three parallel lists in which index i of each belongs to the same ad. Every add and
			/// remove must therefore touch all three at the same index.
			/// </summary>
			private List<InterstitialAd> _interstitials;
			private List<string> _ids;
			private List<int> _numFailedLoads;


			public CachedInterstitials()
			{
				_interstitials = new List<InterstitialAd>();
				_ids = new List<string>();
				_numFailedLoads = new List<int>();
			}

			/// <summary>
			/// Does not check for an existing ID. GetInterstitial calls Contain first, so each unit
			/// is added once.
			/// </summary>
			public void Add(string id, InterstitialAd interstitial)
			{
				_ids.Add(id);
				_interstitials.Add(interstitial);
				_numFailedLoads.Add(0);
			}

			public bool Contain(string id)
			{
				return _ids.Contains(id);
			}

			/// <summary>
			/// Returns string.Empty for an ad that is not cached, such as one NullInterstitial has
			/// already removed.
			/// </summary>
			public string GetIDOf(InterstitialAd interstitial)
			{
				int index = _interstitials.IndexOf(interstitial);
				if (index > -1) {
					return _ids[index];
				}
				return string.Empty;
			}

			public InterstitialAd Get(string id)
			{
				int index = _ids.IndexOf(id);
				if (index > -1) {
					return _interstitials[index];
				}
				return null;
			}

			/// <summary>
			/// Destroys the SDK ad before removing its entries. An ad that is not in the cache is
			/// left alone.
			/// </summary>
			public void Remove(InterstitialAd ad)
			{
				int index = _interstitials.IndexOf(ad);
				if (index > -1) {
					_interstitials[index].Destroy();
					_ids.RemoveAt(index);
					_interstitials.RemoveAt(index);
					_numFailedLoads.RemoveAt(index);
				}
			}

			/// <summary>
			/// An ad that is not cached is ignored here, and GetNumFailedLoads reports 0 for it.
			/// </summary>
			public void IncrementNumFailedLoads(InterstitialAd forAd)
			{
				int index = _interstitials.IndexOf(forAd);
				if (index > -1) {
					_numFailedLoads[index]++;
				}
			}

			public void ResetNumFailedLoads(InterstitialAd forAd)
			{
				int index = _interstitials.IndexOf(forAd);
				if (index > -1) {
					_numFailedLoads[index] = 0;
				}
			}

			public int GetNumFailedLoads(InterstitialAd forAd)
			{
				int index = _interstitials.IndexOf(forAd);
				if (index > -1) {
					return _numFailedLoads[index];
				}
				return 0;
			}
		}
	}
}
