using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// Bucket fill, completion, reset and camera, played on the Cat: rows top first "rrb",
// "rbb", "yyb"; palette 0=r 1=b 2=y.
public class BucketCompletionCameraTests
{
    static Color32 At(int x, int y) => VoxelColorController.Instance.ObjectVolume.GetVoxelAtArrayPosition(x, y, 0).Value.Color;
    static bool Grey(Color32 c) => c.r == c.g && c.g == c.b;
    static int Coloured() => VoxelColorController.Instance.ObjectVolume.Frames[0].Voxels.Count(v => v.Active && !Grey(v.Color));
    static void Voxel(int x, int y) => Program.Tap(Program.VoxelOnScreen(x, y, 0));
    static bool Active(string name) => GameObject.Find(name) is GameObject go && go.activeInHierarchy;
    static int Fireworks() => Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name.StartsWith("Firework"));
    static ManualOrthoCameraController Controller => Object.FindObjectOfType<ManualOrthoCameraController>();
    static Vector3 Pivot => Camera.main.transform.parent.position;

    static void PaintCat()
    {
        foreach (var (colour, voxels) in new[] { ("0", "0212 01"), ("1", "22112120"), ("2", "0010") })
        {
            Program.Click(colour);
            string v = voxels.Replace(" ", "");
            for (int i = 0; i < v.Length; i += 2) Voxel(v[i] - '0', v[i + 1] - '0');
        }
    }

    static void Bucket(int x, int y)
    {
        Voxel(x, y);
        Program.Wait(0.5f);
    }

    // The bucket fills the touched blue region (4 voxels) for one of the free player's fills, as many as
    // the remote config's bucket_use_count.
    [Fact]
    public void BucketFillsTheTouchedRegionForOneFill()
    {
        try { Launcher.Launch("{\"bucket_use_count\":3}"); }
        finally { Firebase.RemoteConfig.RemoteConfigStandIn.FilePath = null; }
        Fresh.Open(Scenes.Cat);

        Program.Click("BucketToggle");
        Bucket(2, 2);

        Assert.Equal(Scenes.Colors['b'], At(2, 0));
        Assert.Equal(Scenes.Colors['b'], At(1, 1));
        Assert.Equal(4, Coloured());
        Assert.Equal(2, BucketFill.CurrentFills);
        Assert.Equal("2", UI.Instance.BucketCounter.text);
    }

    // A colour chosen before the bucket does not change what the bucket fills.
    [Fact]
    public void BucketFillsTheTouchedColourWhateverColourWasChosen()
    {
        Fresh.Game();
        Fresh.Open(Scenes.Cat);

        Program.Click("0");
        Program.Click("BucketToggle");
        Bucket(0, 0);

        Assert.Equal(Scenes.Colors['y'], At(1, 0));
        Assert.Equal(2, Coloured());
        Assert.True(Grey(At(0, 2)));
    }

    // A coloured voxel starts no fill and costs nothing; the fill that finishes the model completes it.
    [Fact]
    public void BucketIgnoresColouredVoxelsAndCanFinishTheModel()
    {
        Fresh.Game();
        Fresh.Open(Scenes.Cat);
        Program.Click("BucketToggle");
        Bucket(0, 2);
        Bucket(0, 2);
        Assert.Equal(3, Coloured());
        Assert.Equal(4, BucketFill.CurrentFills);

        Bucket(2, 2);
        Bucket(0, 0);

        Assert.True(ReplayManager.Instance.ImageColored);
        Assert.Equal(2, BucketFill.CurrentFills);
    }

    // The last fill shows the out-of-colours popup and turns the bucket off; pressing it again shows the
    // popup again; a rewarded ad refills 5 and turns the bucket on.
    [Fact]
    public void LastFillShowsThePopupAndARewardedAdRefills()
    {
        Fresh.Game();
        BucketFill.CurrentFills = 1;
        Fresh.Open(Scenes.Cat);
        Program.Click("BucketToggle");
        Bucket(0, 2);

        Assert.Equal(0, BucketFill.CurrentFills);
        Assert.True(Active("OutOfColorsPopup"));
        Assert.False(UI.Instance._BucketToggle.isOn);
        Assert.True(UI.Instance.BucketPlus.gameObject.activeSelf);
        Assert.False(UI.Instance.BucketCounter.gameObject.activeInHierarchy);

        Program.Click("ClosePopupButton");
        Assert.False(Active("OutOfColorsPopup"));
        Program.Click("BucketToggle");
        Assert.True(Active("OutOfColorsPopup"));
        Assert.False(UI.Instance._BucketToggle.isOn);

        Program.Click("WatchAdButton");
        Assert.Equal(5, BucketFill.CurrentFills);
        Assert.Equal("5", UI.Instance.BucketCounter.text);
        Assert.True(UI.Instance._BucketToggle.isOn);
        Bucket(2, 2);
        Assert.Equal(7, Coloured());
    }

    // From the popup: an ad that fails to load tells so and refills nothing; the other button opens the shop.
    [Fact]
    public void OutOfColoursPopupReportsAFailedAdAndOpensTheShop()
    {
        Fresh.Game();
        BucketFill.CurrentFills = 0;
        Fresh.Open(Scenes.Cat);
        AdsStandIn.FailLoads = true;

        Program.Click("BucketToggle");
        Program.Click("WatchAdButton");
        Assert.Equal(0, BucketFill.CurrentFills);
        Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.name == "PanelTitle" && t.text == "Failure" && t.isActiveAndEnabled);

        Program.Click("OkButton");
        Program.Click("BucketToggle");
        Program.Click("PremiumButton");
        Assert.Equal(UI.ScreenType.ShopScreen, UI.Instance.CurrentOpenedScreen);
        Assert.Equal("Bucket", UI.ShopOpenedBy);
        Assert.False(Active("OutOfColorsPopup"));
    }

    // Subscribers see no counter and fill with no fills left, without the popup.
    [Fact]
    public void SubscribersFillFreely()
    {
        Fresh.Game();
        StandInStore.ApproveNextPurchase();
        Program.Click("ShopButton");
        Program.Click("BuyButton");
        Program.Wait(1f);
        BucketFill.CurrentFills = 0;
        Fresh.Open(Scenes.Cat);

        Assert.False(UI.Instance.BucketCounter.gameObject.activeInHierarchy);
        Assert.False(UI.Instance.BucketPlus.gameObject.activeSelf);
        Program.Click("BucketToggle");
        Assert.True(UI.Instance._BucketToggle.isOn);
        Bucket(2, 2);
        Bucket(0, 2);

        Assert.Equal(7, Coloured());
        Assert.Equal(0, BucketFill.CurrentFills);
        Assert.False(Active("OutOfColorsPopup"));
    }

    // The last voxel reveals the model, fades the background to its colour, sets off fireworks, shows
    // the share section, and then a drag rotates the model.
    [Fact]
    public void FinishingCelebratesAndLetsTheModelRotate()
    {
        Fresh.Game();
        Fresh.Open(Scenes.Cat);
        PaintCat();

        Assert.True(ReplayManager.Instance.ImageColored);
        Assert.Equal(9, Coloured());
        Assert.False(Active("PaintingControls"));
        int fireworks = 0;
        for (int i = 0; i < 40 && !Active("ShareSection"); i++) { Program.Wait(0.25f); fireworks = System.Math.Max(fireworks, Fireworks()); }
        Assert.True(fireworks > 0);
        Assert.True(Active("ShareSection"));
        Assert.Equal(new Color(0.55f, 0.75f, 0.95f), Camera.main.backgroundColor);
        Assert.Equal(Controller.StartingSize, Camera.main.orthographicSize, 1);

        var volume = VoxelColorController.Instance.ObjectVolume.transform;
        Program.Drag(new Vector2(400, 1000), new Vector2(700, 1000), 30);
        Assert.Equal(285f, volume.rotation.eulerAngles.y, 0);
        Assert.Equal(9, Coloured());
        Assert.Equal(9, ReplayManager.MoveCount);

        // A vertical drag after the yaw tilts the model about the camera's right axis.
        Vector3 right = Camera.main.transform.right;
        float along = Vector3.Dot(volume.rotation * Vector3.up, right);
        Program.Drag(new Vector2(540, 900), new Vector2(540, 1100), 30);
        Assert.Equal(50f, Quaternion.Angle(volume.rotation, Quaternion.Euler(0, 285, 0)), 0);
        Assert.Equal(along, Vector3.Dot(volume.rotation * Vector3.up, right), 3);
    }

    // The finished model tilts at most 115 degrees up and 55 down; drags at the screen's edge do not turn it.
    [Fact]
    public void FinishedModelTiltStopsAtItsLimits()
    {
        Fresh.Game();
        Fresh.Open(Scenes.Cat);
        PaintCat();
        Program.Wait(6f);
        var volume = VoxelColorController.Instance.ObjectVolume.transform;

        Program.Drag(new Vector2(540, 400), new Vector2(540, 1600), 60);
        Assert.Equal(115f, Quaternion.Angle(volume.rotation, Quaternion.identity), 0);
        Program.Drag(new Vector2(540, 1600), new Vector2(540, 400), 60);
        Assert.Equal(55f, Quaternion.Angle(volume.rotation, Quaternion.identity), 0);
        Quaternion tilted = volume.rotation;
        Program.Drag(new Vector2(300, 100), new Vector2(900, 100), 60);
        Assert.Equal(tilted, volume.rotation);
    }

    // Fireworks run once per model: reopening a finished model shows only the share section.
    [Fact]
    public void FinishedModelIsCelebratedOnce()
    {
        Fresh.Game();
        Fresh.Open(Scenes.Cat);
        PaintCat();
        Program.Wait(6f);
        Program.Click("BackButton");

        Fresh.Open(Scenes.Cat);
        int fireworks = 0;
        for (int i = 0; i < 16; i++) { Program.Wait(0.25f); fireworks = System.Math.Max(fireworks, Fireworks()); }

        Assert.True(ReplayManager.Instance.ImageColored);
        Assert.Equal(0, fireworks);
        Assert.True(Active("ShareSection"));
        Assert.Contains("Cat", SaveLoadManager.GetAllFinishedMaps());
    }

    // Reset clears the saved history and the started entry and greys the model.
    [Fact]
    public void ResetClearsTheHistoryAndStartsAgain()
    {
        Fresh.Game();
        Fresh.Open(Scenes.Cat);
        Program.Click("0");
        Voxel(0, 2);
        Program.Click("BackButton");
        Fresh.Open(Scenes.Cat);
        Program.Wait(2f);
        Assert.Equal(1, Coloured());

        Program.Click("ResetButton");

        Assert.Equal(0, Coloured());
        Assert.Equal(0, ReplayManager.MoveCount);
        Assert.False(SaveLoadManager.HistoryFileExist("Cat"));
        Assert.DoesNotContain("Cat", SaveLoadManager.GetAllStartedMaps());
        Assert.True(Active("PaintingControls"));
    }

    // A reset of a finished model restarts the palette counts, the rotation and the celebration.
    [Fact]
    public void ResetOfAFinishedModelRestartsCountsAndCelebration()
    {
        Fresh.Game();
        Fresh.Open(Scenes.Cat);
        PaintCat();
        Program.Wait(6f);
        Program.Drag(new Vector2(400, 1000), new Vector2(700, 1000), 30);

        Program.Click("ResetFinishedButton");
        Assert.False(ReplayManager.Instance.ImageColored);
        Assert.False(Active("ShareSection"));
        Assert.Equal(Quaternion.identity, VoxelColorController.Instance.ObjectVolume.transform.rotation);
        Assert.False(PlayerPrefs.HasKey("HasBeenCelebrated.Cat"));
        var red = Object.FindObjectsOfType<ColorButton>().First(b => b.GetComponentInChildren<Text>(true).text == "0");
        Assert.False(red.IsColorDone);

        Program.Click("0");
        Voxel(0, 2);
        Assert.False(red.IsColorDone);
        Assert.Equal(1, ReplayManager.MoveCount);
    }

    // A tap zooms in from the whole model, a fast drag pans, a pinch zooms, a pause saves and
    // restores the view, and the eraser takes the camera back to the start.
    [Fact]
    public void CameraPansZoomsRestoresAndResets()
    {
        Fresh.Game();
        Fresh.Open(Scenes.Cat);
        var controller = Controller;
        Assert.Equal(controller.MaxOrthoSize, controller.LerpOrthoSize);

        Program.Tap(new Vector2(540, 1000));
        Program.Wait(0.5f);
        Assert.True(controller.LerpOrthoSize <= controller.MaxOrthoSize / 2);

        Program.Drag(new Vector2(300, 1000), new Vector2(700, 1200), 5);
        Vector3 panned = Pivot;
        Assert.True(panned.x > 0.1f && panned.y > 0.05f);
        Program.Pinch(new Vector2(540, 1000), 200, 220);
        float zoom = controller.LerpOrthoSize;
        Assert.True(zoom < 1.97f && zoom > 1f);

        EngineHost.SendPause(true);
        EngineHost.SendPause(false);
        Program.Wait(1f);
        Assert.Equal(panned, Pivot);
        Assert.Equal(zoom, controller.LerpOrthoSize);
        Assert.Equal(zoom, Camera.main.orthographicSize, 1);
        Assert.True(SaveLoadManager.HasScreenshot("Cat"));

        Program.Click("Eraser(Clone)");
        Program.Wait(30f);
        Assert.Equal(controller.StartingSize, Camera.main.orthographicSize, 0.1f);
        Assert.Equal(controller.StartingPosition.x, Camera.main.transform.position.x, 1);
        Assert.Equal(controller.StartingPosition.y, Camera.main.transform.position.y, 1);
        EngineHost.SendPause(true);
        EngineHost.SendPause(false);
        Program.Wait(1f);
        Assert.Equal(controller.StartingPosition.x, Camera.main.transform.position.x, 1);
    }

    // Pinches stop at the smallest and largest sizes; the bottom of the screen and slow (painting) drags do
    // not pan; the tap zoom comes once per chosen colour, and only from the whole model.
    [Fact]
    public void CameraLimits()
    {
        Fresh.Game();
        Fresh.Open(Scenes.Cat);
        var controller = Controller;

        Program.Pinch(new Vector2(540, 1000), 100, 1000);
        Assert.Equal(1f, controller.LerpOrthoSize);
        Program.Pinch(new Vector2(540, 1000), 1000, 100);
        Assert.Equal(controller.MaxOrthoSize, controller.LerpOrthoSize);

        Program.Drag(new Vector2(300, 200), new Vector2(700, 300), 5);
        Program.Drag(new Vector2(300, 1000), new Vector2(400, 1000), 60);
        Assert.Equal(Vector3.zero, Pivot);

        Program.Tap(new Vector2(540, 1000));
        Program.Wait(0.5f);
        float zoomed = controller.LerpOrthoSize;
        Assert.True(zoomed < controller.MaxOrthoSize);
        Program.Pinch(new Vector2(540, 1000), 1000, 100);
        Program.Tap(new Vector2(540, 1000));
        Program.Wait(0.5f);
        Assert.Equal(controller.MaxOrthoSize, controller.LerpOrthoSize);

        Program.Click("Eraser(Clone)");
        Program.Wait(30f);
        Program.Pinch(new Vector2(540, 1000), 1000, 100);
        Program.Click("1");
        Program.Wait(0.5f);
        Assert.Equal(zoomed, controller.LerpOrthoSize, 1);
    }
}
