using System;
using System.Collections.Generic;
using Galnovia.Ads;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

// Adverts (interstitial cache and retries, timeouts, rewarded preload and show, banner).
public class AdvertsTests
{
    const string INTER = "inter-unit", REWARD = "reward-unit", BANNER = "YOUR_BANNER_AD_UNIT_ID";

    // A fresh world with Loom and an Adverts; exceptions the engine logs are collected in Errors, the
    // reasons of both static failure events in Failures (Fresh.World drops these handlers again).
    readonly List<string> Errors = new List<string>(), Failures = new List<string>();

    Adverts NewAdverts(bool failLoads = false)
    {
        Fresh.World();
        AdsStandIn.FailLoads = failLoads;
        Application.logMessageReceived += (m, s, t) => { if (t == LogType.Exception) Errors.Add(m); };
        Adverts.OnInterstitialFailedEvent += Failures.Add;
        Adverts.OnRewardedFailedEvent += Failures.Add;
        Loom.Initialize();
        return new GameObject("Adverts").AddComponent<Adverts>();
    }

    static int Count(string entry) => StandInLog.Entries.FindAll(e => e == "Ads: " + entry).Count;

    static void Frames(int n = 3) { for (int i = 0; i < n; i++) EngineHost.Step(1 / 30f); }

    // As UI.ActivateAd does: ask, then show; the finish callback runs once, the 4 s timeout is
    // cancelled by the opening, and the ad is loaded again for the next time.
    [Fact]
    public void Interstitial_AvailableThenShown_FinishesOnceAndReloads()
    {
        var ads = NewAdverts();
        ads.IsInterstitialAvailable(INTER);
        Frames();
        Assert.True(ads.IsInterstitialAvailable(INTER));
        var calls = new List<string>();

        ads.ShowInterstitial(INTER, () => calls.Add("finished"), () => calls.Add("failed"), () => calls.Add("opened"));
        Assert.Empty(calls);
        Assert.False(ads.IsInterstitialAvailable(INTER)); // not while one is on screen
        EngineHost.Run(5f);

        Assert.Equal(new[] { "opened", "finished" }, calls);
        Assert.Equal(1, Count("interstitial " + INTER + " shown"));
        Assert.Equal(2, Count("interstitial " + INTER + " loaded"));
        Assert.True(ads.IsInterstitialAvailable(INTER));
        Assert.Equal(2, Count("interstitial " + INTER + " loaded"));
        Assert.Empty(Failures);
    }

    // A failing ad is retried three times, then left; a good load resets that budget.
    [Fact]
    public void Interstitial_FailedLoads_RetriedThreeTimes_BudgetResetByALoad()
    {
        var ads = NewAdverts();
        AdsStandIn.FailLoads = true;
        ads.IsInterstitialAvailable(INTER);
        Frames(10);
        Assert.Equal(4, Count("interstitial " + INTER + " failed to load"));
        Assert.False(ads.IsInterstitialAvailable(INTER));
        Frames(10);
        int streak = Count("interstitial " + INTER + " failed to load");
        Assert.Equal(5, streak);
        Assert.Equal(streak, Failures.Count);

        AdsStandIn.FailLoads = false;
        ads.PreloadInterstitial(INTER);
        Frames();
        Assert.True(ads.IsInterstitialAvailable(INTER));

        AdsStandIn.FailLoads = true;
        ads.PreloadInterstitial(INTER);
        Frames(10);
        Assert.Equal(streak + 4, Count("interstitial " + INTER + " failed to load"));
    }

    // A failed load of one unit leaves another unit's current ad alone: here a loaded one that a show named while
    // a video was loading.
    [Fact]
    public void Interstitial_FailedLoadOfAnotherUnit_KeepsTheCurrentAd()
    {
        var ads = NewAdverts();
        ads.IsInterstitialAvailable("other-unit");
        Frames();
        AdsStandIn.FailLoads = true;
        ads.IsInterstitialAvailable(INTER);
        ads.ShowRewarded(REWARD, null, null, null, null);
        ads.ShowInterstitial("other-unit", null, () => { }, null);
        Frames(1);
        AdsStandIn.FailLoads = false;

        Assert.True(ads.IsInterstitialAvailable("other-unit"));
    }

    // Showing an ad that cannot load reports the failure on the main thread and shows nothing.
    [Fact]
    public void Interstitial_ShowUnloadable_CallsOnFailedOnce()
    {
        var ads = NewAdverts();
        AdsStandIn.FailLoads = true;
        var calls = new List<string>();

        ads.ShowInterstitial(INTER, () => calls.Add("finished"), () => calls.Add("failed"), null);
        EngineHost.Run(5f);

        Assert.Equal(new[] { "failed" }, calls);
        Assert.Equal(0, Count("interstitial " + INTER + " shown"));
    }

    // As AdController does: a preloaded video plays at once, rewards and closes (callbacks once, on the
    // main thread), the 60 s timeout is cancelled, and the next video is preloaded.
    [Fact]
    public void Rewarded_PreloadedThenShown_RewardsOnceAndPreloadsTheNext()
    {
        var ads = NewAdverts();
        ads.PreloadRewarded(REWARD);
        Frames();
        ads.PreloadRewarded(REWARD);
        Frames();
        Assert.Equal(1, Count("rewarded " + REWARD + " loaded"));
        var calls = new List<string>();

        ads.ShowRewarded(REWARD, () => calls.Add("complete"), () => calls.Add("closed"), () => calls.Add("failed"),
            () => calls.Add("loaded"), () => calls.Add("opened"));
        Assert.Empty(calls);
        EngineHost.Run(61f);

        Assert.Equal(new[] { "loaded", "opened", "complete", "closed" }, calls);
        Assert.Equal(1, Count("rewarded " + REWARD + " shown and rewarded"));
        Assert.Equal(2, Count("rewarded " + REWARD + " loaded"));
        Assert.Empty(Failures);
    }

    // A show made while a preload runs is answered once by that preload: played, or failed.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Rewarded_ShownWhilePreloading_IsAnsweredOnce(bool failLoads)
    {
        var ads = NewAdverts(failLoads);
        var calls = new List<string>();
        ads.PreloadRewarded(REWARD);
        ads.ShowRewarded(REWARD, () => calls.Add("complete"), () => calls.Add("closed"), () => calls.Add("failed"), () => calls.Add("loaded"));
        EngineHost.Run(61f);

        Assert.Equal(failLoads ? new[] { "failed" } : new[] { "loaded", "complete", "closed" }, calls);
        Assert.Equal(failLoads ? 0 : 1, Count("rewarded " + REWARD + " shown and rewarded"));
        Assert.Equal(failLoads ? 1 : 0, Failures.Count);
    }

    // Offline or unfilled, a rewarded show fails once and does not block the next show, whose timeout
    // is cancelled once it opens.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Rewarded_OfflineOrUnfilled_FailsOnceThenNextShowWorks(bool offline)
    {
        var ads = NewAdverts();
        if (offline) Application.internetReachability = NetworkReachability.NotReachable;
        else AdsStandIn.FailLoads = true;
        var calls = new List<string>();

        ads.ShowRewarded(REWARD, () => calls.Add("complete"), null, () => calls.Add("failed"), null);
        Frames();
        Assert.Equal(new[] { "failed" }, calls);
        Assert.Equal(offline ? 0 : 1, Count("rewarded " + REWARD + " failed to load"));

        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        AdsStandIn.FailLoads = false;
        ads.ShowRewarded(REWARD, () => calls.Add("complete"), null, () => calls.Add("failed"), null);
        EngineHost.Run(61f);
        Assert.Equal(new[] { "failed", "complete" }, calls);
        Assert.Single(Failures); // the second show's 60 s timeout was cancelled
    }

    // A load that is never answered is given up when the 60 s timeout fires: the show fails once with
    // the timeout's reason, and the next show is no longer blocked.
    [Fact]
    public void Rewarded_LoadNeverAnswered_FailsWhenTheTimeoutFires()
    {
        var ads = NewAdverts();
        AdsStandIn.LeaveLoadsUnanswered = true;
        var calls = new List<string>();

        ads.ShowRewarded(REWARD, () => calls.Add("complete"), null, () => calls.Add("failed"), null);
        EngineHost.Run(59f);
        Assert.Empty(calls);
        EngineHost.Run(2f);
        Assert.Equal(new[] { "failed" }, calls);
        Assert.Equal(new[] { "Rewarded ad loading killed after timeout" }, Failures);

        AdsStandIn.LeaveLoadsUnanswered = false;
        ads.ShowRewarded(REWARD, () => calls.Add("complete"), null, () => calls.Add("failed"), null);
        Frames();
        Assert.Equal(new[] { "failed", "complete" }, calls);
    }

    // The banner loads hidden at start; show and hide toggle it.
    [Fact]
    public void Banner_LoadsHidden_ShowAndHideToggleIt()
    {
        var ads = NewAdverts();
        Frames();
        Assert.True(ads.IsBannerLoaded());
        Assert.True(ads.IsBannerHidden());
        Assert.Equal(0, Count("banner " + BANNER + " shown"));

        ads.ShowBannerAdvert(BANNER);
        Assert.False(ads.IsBannerHidden());
        ads.HideBannerAdvert(BANNER);
        Assert.True(ads.IsBannerHidden());
        ads.ShowBannerAdvert(BANNER);

        Assert.Equal(2, Count("banner " + BANNER + " shown"));
    }

    // A banner that fails to load is dropped; the next show loads a new one (still hidden), and a
    // later show displays it.
    [Fact]
    public void Banner_FailedLoad_IsReloadedByTheNextShow()
    {
        var ads = NewAdverts(failLoads: true);
        Frames();
        Assert.False(ads.IsBannerLoaded());

        AdsStandIn.FailLoads = false;
        ads.ShowBannerAdvert(BANNER);
        Frames();
        Assert.True(ads.IsBannerLoaded());
        Assert.True(ads.IsBannerHidden());
        ads.ShowBannerAdvert(BANNER);

        Assert.False(ads.IsBannerHidden());
        Assert.Equal(2, Count("banner " + BANNER + " loaded") + Count("banner " + BANNER + " failed to load"));
        Assert.Empty(Errors);
    }
}
