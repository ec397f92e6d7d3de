using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Opening models from tiles, the daily premium model, the calendar, the ad-unlockable model.
public class UnlockingTests
{
    internal static string TextOf(string name) =>
        Object.FindObjectsOfType<Text>().LastOrDefault(t => t.name == name && t.isActiveAndEnabled)?.text;
    internal static bool Shown(string button) =>
        Object.FindObjectsOfType<Button>().Any(b => b.name == button && b.isActiveAndEnabled);
    internal static UI.ScreenType Current => UI.Instance.CurrentOpenedScreen;

    // The next launch of the app on the same data folder.
    static void Relaunch()
    {
        string dir = Application.persistentDataPath;
        Fresh.World();
        Program.Start(dir);
    }

    static VoxelImageScriptable Daily => PremiumModelUnlocker.GetReleasedTodayNotUnlockedModel() == "Dog" ? Scenes.Dog : Scenes.Owl;
    static VoxelImageScriptable NotDaily => Daily == Scenes.Dog ? Scenes.Owl : Scenes.Dog;
    static bool Painting(VoxelImageScriptable m) => Current == UI.ScreenType.Ingame && UI.SceneToLoad == m.MainScene && Shown("ResetButton");

    static bool Locked(CalendarImageEntry tile) => tile.GetComponentsInChildren<Image>().Any(i => i.name == "Status");

    static void SetDate(string key, DateTime day)
    {
        ObscuredPrefs.SetString(key, day.ToBinary().ToString());
        ObscuredPrefs.Save();
    }

    // Free opens; the paid model that is not today's ends in the shop; today's offers a rewarded ad.
    [Fact]
    public void FreeOpens_PaidGoesToTheShop_TodaysModelOpensAfterAnAd()
    {
        Fresh.Game();
        Fresh.Open(Scenes.Cat);
        Assert.True(Painting(Scenes.Cat));
        Program.Key(KeyCode.Escape);

        VoxelImageScriptable daily = Daily, other = NotDaily;
        Fresh.Open(other);
        Assert.Equal(UI.ScreenType.ShopScreen, Current);
        Assert.Equal(("Model", other.ImageName), (UI.ShopOpenedBy, UI.ShopModelClicked));
        Program.Key(KeyCode.Escape);
        Program.Key(KeyCode.Escape);

        Fresh.Open(daily);
        Assert.Equal("Watch video to unlock this model", TextOf("PanelMessage"));
        Assert.Equal(UI.ScreenType.MainMenu, Current);
        Program.Click("OkButton");
        Assert.Equal("Model unlocked", TextOf("PanelMessage"));
        Program.Click("OkButton");
        Program.Wait(2f);
        Assert.True(Painting(daily));
    }

    // Buying the subscription in the shop that a locked model opened shows that model's painting controls.
    [Fact]
    public void LockedModel_SubscribingInItsShopShowsThePaintingControls()
    {
        Fresh.Game();
        VoxelImageScriptable other = NotDaily;
        Fresh.Open(other);
        StandInStore.ApproveNextPurchase();
        Program.Click("BuyButton");

        Assert.True(Painting(other));
        Assert.Contains(Object.FindObjectsOfType<ColorButton>(), b => b.isActiveAndEnabled);
    }

    // Eligibility order: a subscriber opens every paid model; an ad unlock opens it too; a failed ad leaves it locked.
    [Fact]
    public void Eligibility_SubscriptionOrAdUnlockOpens_FailedDailyAdKeepsItLocked()
    {
        Fresh.Game();
        VoxelImageScriptable daily = Daily, other = NotDaily;
        AdsStandIn.FailLoads = true;
        Fresh.Open(daily);
        Program.Click("OkButton");
        Assert.Equal("We can't show You advert right now. Try again later", TextOf("PanelMessage"));
        Assert.Equal(UI.ScreenType.MainMenu, Current);
        Assert.False(UnlockableController.IsThisModelUnlocked(daily.MainScene));
        Program.Click("OkButton");

        UnlockableController.UnlockModel(other.MainScene);
        Fresh.Open(other);
        Assert.True(Painting(other));
        Program.Key(KeyCode.Escape);

        StandInStore.ApproveNextPurchase();
        Program.Click("ShopButton");
        Program.Click("BuyButton");
        Assert.Equal(VoxelPainterIAPs.SubscriptionState.active, VoxelPainterIAPs.GetSubscriptionState());
        Assert.False(Shown("BannerButton"));
        Program.Click("OkButton");
        Fresh.Open(daily);
        Assert.True(Painting(daily));
        Assert.True(UnlockableController.IsThisModelUnlocked("Day5"));
    }

    // Today's model is on the carousel banner; its ad unlocks it, and it stays unlocked at the next launch.
    [Fact]
    public void BannerOffersTodaysModel_ItsAdUnlocksItForGood()
    {
        Fresh.Game();
        VoxelImageScriptable daily = Daily;
        Assert.Equal(("TODAY'S PREMIUM MODEL", "WATCH"), (TextOf("Text"), TextOf("Label")));

        Program.Click("BannerButton");
        Assert.Equal(("COLOR ME!", "GO!"), (TextOf("Text"), TextOf("Label")));
        Assert.True(PremiumModelUnlocker.IsModelUnlocked(daily.name));
        Assert.Equal("", PremiumModelUnlocker.GetReleasedTodayNotUnlockedModel());

        Relaunch();
        Assert.Equal(("COLOR ME!", "GO!"), (TextOf("Text"), TextOf("Label")));
        Fresh.Open(daily);
        Assert.True(Painting(daily));
        Program.Key(KeyCode.Escape);
        Program.Click("BannerButton");
        Program.Wait(2f);
        Assert.True(Painting(daily));
    }

    // The draw takes only visible paid models that ads cannot unlock and no calendar holds, never one released
    // before; once none is left there is no banner. A failed banner ad leaves the model locked.
    [Fact]
    public void DailyDraw_OnePaidModelADay_NeverTheSameTwice_NoneLeftNoBanner()
    {
        Fresh.Game();
        VoxelImageScriptable first = Daily, second = NotDaily;
        AdsStandIn.FailLoads = true;
        Program.Click("BannerButton");
        Assert.Equal("We can't show You advert right now. Try again later", TextOf("PanelMessage"));
        Assert.Equal(first.ImageName, PremiumModelUnlocker.GetReleasedTodayNotUnlockedModel());

        SetDate("PremiumModelUnlocker_releaseDate", DateTime.UtcNow.Date.AddDays(-1));
        Relaunch();
        Assert.Equal(second.ImageName, PremiumModelUnlocker.GetReleasedTodayNotUnlockedModel());
        Assert.True(PremiumModelUnlocker.IsModelReleased(first.ImageName));
        Assert.Equal("TODAY'S PREMIUM MODEL", TextOf("Text"));

        SetDate("PremiumModelUnlocker_releaseDate", DateTime.UtcNow.Date.AddDays(-1));
        Relaunch();
        Assert.Equal("", PremiumModelUnlocker.GetReleasedTodayNotUnlockedModel());
        Assert.False(Shown("BannerButton"));
    }

    // The Advent calendar began two days ago: two missed days, today, two to come; a video unlocks today's.
    [Fact]
    public void CalendarShowsItsDays_AVideoUnlocksTodaysPictureWhichThenOpens()
    {
        Fresh.Game();
        Program.Click("CalendarButton");
        DateTime begin = DateTime.Today.AddDays(-2);
        var days = Enumerable.Range(0, 5).Select(i => i == 2 ? "TODAY" : begin.AddDays(i).Day.ToString());
        Assert.Equal(days, Object.FindObjectsOfType<CalendarImageEntry>().Select(e => e.GetComponentInChildren<Text>().text));
        Assert.Equal("A picture a day", TextOf("Info"));

        Program.Click("TODAY");
        Assert.Equal(("Unlock this picture with premium or watch a video.", "WATCH VIDEO"), (TextOf("Content"), TextOf("OtherText")));
        Program.Click("OtherChoiceButton");
        Assert.True(UnlockableController.IsThisModelUnlocked("Day3"));

        Program.Click("TODAY");
        Program.Wait(2f);
        Assert.True(Painting(Scenes.Advent.GetScriptables()[2]));
        Assert.False(PopupsController.Instance.IsCalendarActive());
    }

    // Tiles: colour by missed/today/future, a lock until unlocked; missed and future days offer only premium (no
    // video); premium opens the shop for the calendar; the first unlockable calendar is gone once today's is unlocked.
    [Fact]
    public void CalendarTiles_StatesAndChoices_TodaysUnlockEndsTheUnlockableCalendar()
    {
        Fresh.Game();
        CalendarScriptable calendars = CalendarContainer.Instance.Calendar;
        Assert.Equal(new[] { Scenes.Advent }, calendars.ActiveCalendars);
        Assert.Same(Scenes.Advent, calendars.GetFirstUnlockableCalendar());
        Program.Click("CalendarButton");
        var tiles = Object.FindObjectsOfType<CalendarImageEntry>();
        CalendarTheme theme = Scenes.Advent.theme;
        Assert.Equal(new[] { theme.missedTileColor, theme.missedTileColor, theme.currentTileColor, theme.futureTileColor, theme.futureTileColor },
            tiles.Select(t => t.GetComponent<Image>().color));
        Assert.All(tiles, t => Assert.True(Locked(t)));

        Program.Click(DateTime.Today.AddDays(-2).Day.ToString());
        Assert.Equal("CLOSE", TextOf("OtherText"));
        Assert.Equal(Color.red, Object.FindObjectsOfType<ImageShaderColor>().First(i => i.name == "OtherShader").color);
        Program.Click("OtherChoiceButton");
        Assert.Equal(0, StandInLog.Entries.Count(e => e.Contains("rewarded")));
        Assert.False(UnlockableController.IsThisModelUnlocked("Day1"));

        Program.Click(DateTime.Today.AddDays(2).Day.ToString());
        Program.Click("PremiumChoiceButton");
        Assert.Equal(UI.ScreenType.ShopScreen, Current);
        Assert.Equal(("Calendar", "Day5"), (UI.ShopOpenedBy, UI.ShopModelClicked));
        Program.Key(KeyCode.Escape);

        Program.Click("TODAY");
        Program.Click("OtherChoiceButton");
        Assert.False(Locked(tiles[2]));
        Assert.Null(calendars.GetFirstUnlockableCalendar());
    }

    // The locked Fox shows its popup a second after it opens; the ad unlocks it, kept at the next launch.
    [Fact]
    public void LockedAdModelShowsThePopupAfterASecond_TheAdUnlocksItForGood()
    {
        Fresh.Game();
        Program.Click("Fox");
        Program.Wait(0.5f);
        Assert.False(Shown("WatchAdButton"));
        Assert.False(Shown("ResetButton"));
        Program.Wait(0.5f);
        Assert.True(Shown("WatchAdButton"));
        Assert.Equal(UI.ScreenType.Popup, Current);

        Program.Click("WatchAdButton");
        Assert.False(Shown("WatchAdButton"));
        Assert.True(Painting(Scenes.Fox));

        Relaunch();
        Fresh.Open(Scenes.Fox);
        Assert.True(Painting(Scenes.Fox));
        Assert.False(Shown("WatchAdButton"));
    }

    // The popup's other ways: a failed ad brings it back (still locked), premium opens the shop, close leaves.
    [Fact]
    public void AdModelPopup_FailedAdShowsItAgain_ShopAndCloseButtons()
    {
        Fresh.Game();
        Fresh.Open(Scenes.Fox);
        AdsStandIn.FailLoads = true;
        Program.Click("WatchAdButton");
        Assert.Equal("Failure", TextOf("PanelTitle"));
        Program.Click("OkButton");
        Assert.True(Shown("WatchAdButton"));
        Assert.False(UnlockableController.IsCurrentModelUnlocked());

        Program.Click("PremiumButton");
        Assert.Equal(UI.ScreenType.ShopScreen, Current);
        Assert.Equal(("Model", "Fox"), (UI.ShopOpenedBy, UI.ShopModelClicked));
        Program.Click("CloseShopButton");
        Assert.Equal(UI.ScreenType.Ingame, Current);

        Program.Key(KeyCode.Escape);
        Fresh.Open(Scenes.Fox);
        Program.Click("ClosePopupButton");
        Assert.Equal(UI.ScreenType.MainMenu, Current);
        Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.sceneCount);
    }
}
