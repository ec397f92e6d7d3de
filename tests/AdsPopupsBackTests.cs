using System.Collections.Generic;
using System.Linq;
using Firebase.RemoteConfig;
using Galnovia.Ads;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;
using static UnlockingTests;

// Interstitials on the remote-config timer, rewarded ads, the banner; popups and the back key.
public class AdsPopupsBackTests
{
    static int Interstitials => StandInLog.Entries.Count(e => e == "Ads: interstitial " + AdIds.ID_INTERSTITIAL_AD + " shown");

    // Opens the Cat, picks red and taps a red voxel: the player's first stroke.
    static void StartPainting()
    {
        Fresh.Open(Scenes.Cat);
        Program.Click("0");
        Program.Tap(Program.VoxelOnScreen(0, 2, 0));
    }

    // 30 s of painting after the first stroke, the next stroke gets an interstitial; then every 120 s.
    [Fact]
    public void InterstitialOnAStrokeAfterTheStartTime_ThenAfterEachInterval()
    {
        Fresh.Game();
        StartPainting();
        Program.Wait(29f);
        Assert.False(UI._AdTimerFinished);
        Program.Wait(2f);
        Assert.True(UI._AdTimerFinished);

        Program.Voxel(1, 2, 0, 40);
        Assert.Equal(1, Interstitials);
        Assert.False(UI._AdTimerFinished);
        Assert.True(Adverts.instance.IsBannerLoaded() && Adverts.instance.IsBannerHidden());

        Program.Wait(117f);
        Assert.False(UI._AdTimerFinished);
        Program.Wait(4f);
        Assert.True(UI._AdTimerFinished);
        Program.Voxel(0, 1, 0, 40);
        Assert.Equal(2, Interstitials);
    }

    // The remote config sets start and interval; the timer runs only on the painting screen; an interstitial
    // that cannot load lets the stroke paint and is asked for again on the next stroke.
    [Fact]
    public void InterstitialTimer_FromRemoteConfig_OnlyWhilePainting_FailedLoadTriedNextStroke()
    {
        try { Launcher.Launch("{\"interstitial_start_time\": 5, \"interstitial_interval\": 10}"); }
        finally { RemoteConfigStandIn.FilePath = null; }

        StartPainting();
        Program.Wait(3f);
        Program.Key(KeyCode.Escape);
        Program.Wait(20f);
        Assert.False(UI._AdTimerFinished);
        Fresh.Open(Scenes.Cat);
        Assert.True(UI._AdTimerFinished);

        AdsStandIn.FailLoads = true;
        Program.Click("0");
        Program.Voxel(1, 2, 0, 40);
        Assert.Equal(0, Interstitials);
        Assert.True(UI._AdTimerFinished);
        Assert.Equal(Scenes.Colors['r'], (Color32)VoxelColorController.Instance.ObjectVolume.GetVoxelAtArrayPosition(1, 2, 0).Value.Color);

        AdsStandIn.FailLoads = false;
        Program.Voxel(0, 1, 0, 40);
        Assert.Equal(1, Interstitials);
        Program.Wait(8f);
        Assert.False(UI._AdTimerFinished);
        Program.Wait(3f);
        Assert.True(UI._AdTimerFinished);
    }

    // Subscribers get no timer, and a due interstitial is dropped instead of shown.
    [Fact]
    public void Subscriber_NoTimerAndNoInterstitial()
    {
        Fresh.Game();
        StandInStore.ApproveNextPurchase();
        Program.Click("ShopButton");
        Program.Click("BuyButton");
        Program.Click("OkButton");
        StartPainting();
        Program.Wait(200f);
        Assert.False(UI._AdTimerFinished);

        UI._AdTimerFinished = true;
        Program.Voxel(1, 2, 0, 40);
        Assert.Equal(0, Interstitials);
        Assert.False(UI._AdTimerFinished);
    }

    // Rewarded ads report their reward type around the reward; a failed load calls only the failure back, and
    // the next ads (loaded, then preloaded) play.
    [Fact]
    public void RewardedAds_ReportTheirType_FailureCallsBackOnly_NextOnesPlay()
    {
        Fresh.Game();
        var seen = new List<string>();
        AdController.OnRewardedOpenedEvent += t => seen.Add("opened " + t);
        AdController.OnRewardedCompleted += t => seen.Add("completed " + t);
        void Run(UI.RewardType type)
        {
            UI.Instance.RunRewardedAd(type, () => seen.Add("rewarded"), () => seen.Add("closed"), () => seen.Add("failed"), () => seen.Add("loaded"));
            Program.Wait(0.5f);
        }

        AdsStandIn.FailLoads = true;
        Run(UI.RewardType.Bucket);
        Assert.Equal(new[] { "failed" }, seen);

        AdsStandIn.FailLoads = false;
        seen.Clear();
        Run(UI.RewardType.Bucket);
        Run(UI.RewardType.Calendar);
        string[] Played(string type) => new[] { "loaded", "opened " + type, "completed " + type, "rewarded", "closed" };
        Assert.Equal(Played("Bucket").Concat(Played("Calendar")), seen);
    }

    // Back closes the popups one by one, newest first, then asks to exit; the prompt ignores back.
    [Fact]
    public void BackClosesPopupsNewestFirst_ThenAsksToExit()
    {
        Fresh.Game();
        Program.Click("CalendarButton");
        Program.Click("TODAY");
        Assert.Equal(UI.ScreenType.Popup, Current);

        Program.Key(KeyCode.Escape);
        Assert.False(Shown("OtherChoiceButton"));
        Assert.True(PopupsController.Instance.IsCalendarActive());
        Program.Key(KeyCode.Escape);
        Assert.False(PopupsController.Instance.IsCalendarActive());
        Assert.Null(PopupsController.Instance.GetCurrentPopup());
        Assert.Equal(UI.ScreenType.MainMenu, Current);

        Program.Key(KeyCode.Escape);
        Assert.Equal(("Do you wish to exit the app?", UI.ScreenType.ExitPopup), (TextOf("PanelMessage"), Current));
        Program.Key(KeyCode.Escape);
        Assert.Equal(UI.ScreenType.ExitPopup, Current);
        Program.Click("OkButton");
        Assert.True(EngineHost.QuitRequested);
    }

    // Each back branch: cancel the exit prompt, close the menu's shop, leave the drawings list, leave a model
    // (saving it) back to where it was opened, close the shop over a model, and the ad popup back to the gallery.
    [Fact]
    public void BackKey_EachScreensBranch()
    {
        Fresh.Game();
        Program.Key(KeyCode.Escape);
        Program.Click("CancelButton");
        Assert.Equal(UI.ScreenType.MainMenu, Current);
        Assert.False(Shown("OkButton"));

        Program.Click("ShopButton");
        Program.Key(KeyCode.Escape);
        Assert.Equal(UI.ScreenType.MainMenu, Current);

        Program.Click("SeeAllButton");
        Assert.Equal(UI.ScreenType.SubMenuAll, Current);
        StartPainting();
        Program.Key(KeyCode.Escape);
        Assert.Equal(UI.ScreenType.SubMenuAll, Current);
        Assert.Equal(1, SceneManager.sceneCount);
        Assert.Contains("Cat", SaveLoadManager.GetAllStartedMaps());
        Program.Key(KeyCode.Escape);
        Assert.Equal(UI.ScreenType.MainMenu, Current);
        Assert.False(Shown("CloseDrawingsButton"));

        Fresh.Open(Scenes.Fox);
        Program.Click("PremiumButton");
        Program.Key(KeyCode.Escape);
        Assert.Equal(UI.ScreenType.Ingame, Current);
        Program.Key(KeyCode.Escape);
        Fresh.Open(Scenes.Fox);
        Assert.Equal(UI.ScreenType.Popup, Current);
        Program.Key(KeyCode.Escape);
        Assert.Equal(UI.ScreenType.MainMenu, Current);
        Assert.Equal(1, SceneManager.sceneCount);
        Assert.Null(PopupsController.Instance.GetCurrentPopup());
    }
}
