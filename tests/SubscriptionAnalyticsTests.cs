using System;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// The subscription and analytics.
public class SubscriptionAnalyticsTests
{
    static bool Logged(string entry) => StandInLog.Entries.Contains(entry);
    static int Count(string prefix) => StandInLog.Entries.Count(e => e.StartsWith(prefix));
    static bool Shown(string name) => GameObject.Find(name) != null;
    static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;
    static VoxelPainterIAPs.SubscriptionState State => VoxelPainterIAPs.GetSubscriptionState();

    // The shop opens in its default look; buying goes to the store, which declines; the terms show the price.
    [Fact]
    public void Shop_BuyingIsDeclinedByTheStore()
    {
        Fresh.Game();
        Assert.Contains("$4.99 per month", Text("InfoText"));

        Program.Click("ShopButton");
        Assert.Equal(UI.ScreenType.ShopScreen, UI.Instance.CurrentOpenedScreen);
        Assert.True(Shown("brush_white_purple") && !Shown("brush_blue"));
        Assert.Equal("FREE TRIAL", Text("BuyLabel"));
        Assert.False(Shown("BuyTextPrice"));
        Program.Click("BuyButton");

        Assert.Equal("Purchase Failed", Text("PanelTitle"));
        Assert.Equal(VoxelPainterIAPs.SubscriptionState.none, State);
        Assert.True(Shown("BuyButton"));
        Assert.Contains(StandInLog.Entries, e => e.StartsWith("Firebase: LogEvent begin_checkout(") && e.EndsWith("item_category=Menu, item_variant=none)"));
    }

    // The screen variant, the price on the button, its text and the close variant come from remote config.
    [Fact]
    public void Shop_ConfiguredByRemoteConfig()
    {
        try
        {
            Launcher.Launch("{\"subscription_screen\":\"brush_blue\",\"show_price_on_trial\":\"true\",\"button_text\":\"TRY\",\"subscription_close_variant\":\"timed\"}");
            Program.Click("ShopButton");

            Assert.True(Shown("brush_blue") && !Shown("brush_white_purple"));
            Assert.True(Shown("BuyTextPrice"));
            Assert.Equal("TRY", Text("BuyLabel"));
            Assert.False(Shown("CloseShopButton"));
            Program.Wait(3f);
            Program.Click("CloseShopButton");
            Assert.Equal(UI.ScreenType.MainMenu, UI.Instance.CurrentOpenedScreen);
        }
        finally { Firebase.RemoteConfig.RemoteConfigStandIn.FilePath = null; }
    }

    // An approved purchase makes the player a subscriber: the buy button hides, paid badges go, and it is reported.
    [Fact]
    public void Shop_ApprovedPurchaseSubscribes()
    {
        Fresh.Game();
        StandInStore.ApproveNextPurchase();
        Program.Click("ShopButton");
        Program.Click("BuyButton");

        Assert.Equal(VoxelPainterIAPs.SubscriptionState.active, State);
        Assert.Equal("Success", Text("PanelTitle"));
        Assert.Equal(UI.ScreenType.MainMenu, UI.Instance.CurrentOpenedScreen);
        Assert.DoesNotContain(Object.FindObjectsOfType<VoxelPaintingImage>().Single(t => t.Scriptable == Scenes.Dog)
            .GetComponentsInChildren<Image>(), i => i.name == "PayIcon");
        Assert.Equal(1, Count("Firebase: LogEvent SubscriptionPurchase("));
        Assert.True(Logged("AppsFlyer: trackRichEvent af_start_trial"));

        Program.Click("ShopButton");
        Assert.False(Shown("BuyButton"));
        Assert.True(Logged("Firebase: LogEvent ShowInfoScreen"));
    }

    // The state comes from the stored expiry; once the store initializes it is checked, and a subscription the store
    // does not know is cleared.
    [Theory]
    [InlineData(10, VoxelPainterIAPs.SubscriptionState.active)]
    [InlineData(-1, VoxelPainterIAPs.SubscriptionState.expired)]
    [InlineData(null, VoxelPainterIAPs.SubscriptionState.none)]
    public void Subscription_StateFromStoredExpiry_VerifiedByTheStore(int? days, VoxelPainterIAPs.SubscriptionState stored)
    {
        string dir = Fresh.World();
        if (days.HasValue)
        {
            ObscuredPrefs.SetString("VoxelPainterIAPs.subscriptionID", VoxelPainterIAPs.SubscriptionID);
            ObscuredPrefs.SetString("VoxelPainterIAPs.subscriptionExpiationDate", DateTime.UtcNow.AddDays(days.Value).ToBinary().ToString());
        }
        Assert.Equal(stored, State);

        Program.Start(dir);
        Assert.Equal(VoxelPainterIAPs.SubscriptionState.none, State);
        Assert.True(VoxelPainterIAPs.IsSubscriptionVerified);
    }

    // Android restores at initialization, so an asked-for restore is refused and reported as an unnamed failure.
    [Fact]
    public void Restore_IsRefusedOnAndroid()
    {
        Fresh.Game();
        var failures = new List<string>();
        VoxelPainterIAPs.Instance.RestoreSubscription((t, m) => failures.Add("ok"), (t, m) => failures.Add(m));

        Assert.Equal(new[] { "All products will be restored during next initialization" }, failures);
        Assert.True(Logged("Answers: LogCustom RestoreFail_NotDefined"));
    }

    // Opening and painting a model reports the view to each service and counts the model once as started.
    [Fact]
    public void Analytics_ModelViewAndStartedCountReachEachService()
    {
        Fresh.Game();
        Assert.True(Logged("Firebase: LogEvent AppStart") && Logged("Answers: LogCustom AppOpened"));
        for (int i = 0; i < 2; i++)
        {
            Fresh.Open(Scenes.Cat);
            Program.Click("0");
            Program.Tap(Program.VoxelOnScreen(i, 2, 0));
            Program.Click("BackButton");
        }

        Assert.Equal(2, Count("Firebase: LogEvent select_content(item_category=UNKNOWN, item_id=Cat)"));
        Assert.Equal(2, Count("Answers: LogContentView Cat"));
        Assert.Equal(2, Count("AppsFlyer: trackRichEvent af_content_view {af_content_id=Cat"));
        Assert.Equal(1, Count("Firebase: SetUserProperty modelsStarted=1"));
        Assert.Equal(0, Count("Firebase: SetUserProperty modelsStarted=2"));
    }

    // Events for Firebase wait until it is ready and are then sent once; Fabric gets them at once.
    [Fact]
    public void Analytics_FirebaseEventsWaitUntilFirebaseIsReady()
    {
        Fresh.World();
        new GameObject("Analytics").AddComponent<GameAnalytics>();
        Program.Wait(0.5f);
        Assert.True(Logged("Answers: LogCustom AppStart"));
        Assert.Equal(0, Count("Firebase:"));

        var firebase = new GameObject("Firebase");
        var remote = firebase.AddComponent<FirebaseRemoteConfig>();
        EngineHost.SetField(firebase.AddComponent<FirebaseStartup>(), "_FirebaseRemoteConfig", remote);
        for (int i = 0; i < 300 && !FirebaseStartup.IsFirebaseInitialized(); i++) { System.Threading.Thread.Sleep(10); Program.Wait(0.1f); }
        Assert.True(FirebaseStartup.IsFirebaseInitialized());

        Assert.Equal(1, Count("Firebase: LogEvent AppStart"));
        Assert.Equal(1, Count("Firebase: SetUserProperty appsflyerID="));
    }

    // A new calendar day counts the next retention day, on start and on resume, to every service; after day 14 only
    // the date moves.
    [Theory]
    [InlineData(1, 2)]
    [InlineData(14, 0)]
    public void Analytics_RetentionDays(int day, int expected)
    {
        string dir = Fresh.World();
        string yesterday = DateTime.Now.AddDays(-1).ToString("dd-MM-yyyy");
        PlayerPrefs.SetString("GameAnalytics.RetentionLastDate", yesterday);
        PlayerPrefs.SetInt("GameAnalytics.RetentionDay", day);
        Program.Start(dir);
        PlayerPrefs.SetString("GameAnalytics.RetentionLastDate", yesterday);
        EngineHost.SendPause(true);
        EngineHost.SendPause(false);

        Assert.Equal(DateTime.Now.ToString("dd-MM-yyyy"), PlayerPrefs.GetString("GameAnalytics.RetentionLastDate"));
        foreach (string service in new[] { "Firebase: LogEvent ", "Answers: LogCustom ", "AppsFlyer: trackRichEvent " })
        {
            Assert.Equal(expected > 0, Logged(service + $"day_{day + 1}_opened"));
            Assert.Equal(expected > 0, Logged(service + $"day_{day + 2}_opened"));
        }
        Assert.Equal(expected, StandInLog.Entries.Count(e => e.StartsWith("Firebase: LogEvent day_")));
    }

    // Failed purchases are reported to Fabric by the name of their reason.
    [Fact]
    public void Analytics_PurchaseFailuresByName()
    {
        Fresh.Game();
        var product = PurchaseController.Instance.GetSubscriptionList()[0];
        VoxelPainterIAPs.Instance.BuySubscription(null, null);
        PurchaseController.Instance.PurchaseProduct(product, "test");
        PurchaseController.Instance.PurchaseProduct(null, "test");
        Program.Wait(0.5f);

        foreach (string name in new[] { "AnotherPurchaseInProgress", "NoProduct", "UserCanceled" })
            Assert.Equal(1, Count("Answers: LogCustom PurchaseFail_" + name));
    }
}
