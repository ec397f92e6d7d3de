using System.IO;
using System.Linq;
using Firebase.RemoteConfig;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Start-up and the gallery.
public class StartupGalleryTests
{
    static bool Logged(string entry) => StandInLog.Entries.Contains(entry);
    static string Config(string key) => FirebaseRemoteConfig.GetConfigValue(key).StringValue;
    static string Launch(string json, string data = null) => Launcher.Launch(json, data);

    static VoxelPaintingImage ListTile(VoxelImageScriptable model) => Object.FindObjectsOfType<VoxelPaintingImage>()
        .Single(t => t.Scriptable == model && t.GetComponentInParent<NestedLoopVerticalScrollRect>());

    static bool Badge(VoxelPaintingImage tile, string name) => tile.GetComponentsInChildren<Transform>(true).Single(t => t.name == name).gameObject.activeSelf;

    // The splash starts Firebase (defaults in place), the store and analytics, then opens the menu.
    [Fact]
    public void Splash_StartsServicesThenOpensTheMenu()
    {
        Fresh.Game();

        Assert.Equal(new[] { "Menu" }, Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name));
        Assert.Equal(UI.ScreenType.MainMenu, UI.Instance.CurrentOpenedScreen);
        Assert.True(FirebaseStartup.IsFirebaseInitialized() && SplashLoader.IsAppLoadingFinished());
        Assert.True(PurchaseController.Instance.IsInitialized());
        Assert.Equal("scroll", Config(RemoteConfigVariables.PROPERTY_CATEGORIES_UI_VERSION));
        Assert.True(Logged("Firebase: LogEvent AppStart") && Logged("Answers: LogCustom AppStart"));
    }

    // The fetch's end is handled on the main thread, where Unity's calls (PlayerPrefs, listeners) belong.
    [Fact]
    public void RemoteConfig_FetchIsFinishedOnTheMainThread()
    {
        string dir = Fresh.World();
        int thread = 0;
        FirebaseRemoteConfig.OnConfigActivatedImmadiately += () => thread = System.Environment.CurrentManagedThreadId;
        Program.Start(dir);
        Assert.Equal(System.Environment.CurrentManagedThreadId, thread);
    }

    // A fetch that ends before the app has loaded is used at once; one that ends later waits for the next launch,
    // which activates it before its own fetch.
    [Fact]
    public void RemoteConfig_FetchBeforeLoadingActivatesNow_FetchAfterLoadingAtNextLaunch()
    {
        try
        {
            string dir = Launch("{\"bucket_use_count\":3}");
            Assert.Equal("3", Config(RemoteConfigVariables.PROPERTY_BUCKET_USE_COUNT));

            File.WriteAllText(RemoteConfigStandIn.FilePath, "{\"bucket_use_count\":7}");
            // The fetch ends on a pool thread and is finished in a later frame, which flags the values, reports to
            // the splash and then logs the properties: a report still to come would count towards the next launch's
            // splash, so the test runs frames until then.
            bool logged = false;
            Application.logMessageReceived += (message, stack, type) => logged |= message.Contains(RemoteConfigVariables.PROPERTY_BUCKET_USE_COUNT + ": ");
            Object.FindObjectOfType<FirebaseRemoteConfig>().Initialize();
            Assert.True(System.Threading.SpinWait.SpinUntil(() => { EngineHost.Step(Scenes.FrameTime); return logged; }, 3000));
            Assert.Equal("3", Config(RemoteConfigVariables.PROPERTY_BUCKET_USE_COUNT));
            Assert.Equal(1, PlayerPrefs.GetInt("ActivateRemoteConfig"));

            Launch(null, dir);
            Assert.Equal("7", Config(RemoteConfigVariables.PROPERTY_BUCKET_USE_COUNT));
            Assert.Equal(-1, PlayerPrefs.GetInt("ActivateRemoteConfig"));
        }
        finally { RemoteConfigStandIn.FilePath = null; }
    }

    // The default layout is one plain list of every model; tiles show the preview and badge paid and ad models.
    [Fact]
    public void Gallery_PlainListOfTilesWithPreviewsAndBadges()
    {
        Fresh.Game();

        var list = Object.FindObjectOfType<NestedLoopVerticalScrollRect>();
        Assert.Equal(9, list.content.GetComponentsInChildren<VoxelPaintingImage>().Length);
        Assert.Null(Object.FindObjectOfType<CategoryView>());
        var cat = ListTile(Scenes.Cat);
        Assert.Same(Scenes.Cat.VoxelImagePreview.texture, cat.GetComponentInChildren<RawImage>().texture);
        Assert.False(Badge(cat, "PayIcon") || Badge(cat, "AdsIcon"));
        Assert.True(Badge(ListTile(Scenes.Dog), "PayIcon"));
        Assert.True(Badge(ListTile(Scenes.Fox), "AdsIcon") && !Badge(ListTile(Scenes.Fox), "PayIcon"));
    }

    // ui_version "categories" shows one row per category instead; sticky banners move the carousel into the
    // scrolling content.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Gallery_CategoriesVersionShowsRows(bool sticky)
    {
        try
        {
            Launch("{\"ui_version\":\"categories\",\"ui_banners_sticky\":" + (sticky ? "true" : "false") + "}");

            Assert.Null(Object.FindObjectOfType<NestedLoopVerticalScrollRect>());
            var rows = Object.FindObjectsOfType<Category>();
            Assert.Equal(new[] { "Advent", "Animals" }, rows.Select(r => r.CategoryName).OrderBy(n => n));
            var animals = rows.Single(r => r.CategoryName == "Animals").GetComponentsInChildren<VoxelPaintingImage>();
            Assert.Equal(new[] { "Cat", "Dog", "Owl", "Fox" }, animals.Select(t => t.Scriptable.ImageName));
            Assert.Equal(sticky, GameObject.Find("CarouselScroll") != null);
            Assert.Equal(sticky ? "CarouselContent" : "MenuCanvas", Object.FindObjectOfType<Carousel>().transform.parent.name);
        }
        finally { RemoteConfigStandIn.FilePath = null; }
    }
}

// Start-up through the example, with an optional remote config file and the data of an earlier launch.
static class Launcher
{
    public static string Launch(string json, string data = null)
    {
        string dir = Fresh.World();
        if (data != null)
            foreach (string file in Directory.GetFiles(data)) File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
        RemoteConfigStandIn.FilePath = json == null ? null : Path.Combine(dir, "remote.json");
        if (json != null) File.WriteAllText(RemoteConfigStandIn.FilePath, json);
        Program.Start(dir);
        return dir;
    }
}
