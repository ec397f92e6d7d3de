/*
 * End-to-end tests of saving, resuming and sharing, played through the UI on the Cat model.
 * Helpers paint by clicking a colour button and tapping voxel screen positions, and they simulate
 * pause, resume, back and relaunch through EngineHost. Results are read from SaveLoadManager's
 * files and from the StandInLog share entries. Relaunch keeps the persistent data folder, so the
 * next start sees the earlier launch's saves.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Save and resume, share, and the rules they rest on. The Cat's rows, top first: "rrb", "rbb", "yyb".
public class SaveShareTests
{
    const string Map = "Cat";
    /// <summary>
    /// From the rows top first, y=2 is "rrb": (0,2) and (1,2) red, (2,2) blue; y=1 "rbb" gives
    /// (0,1) red; y=0 "yyb" gives (0,0) and (1,0) yellow, (2,0) blue.
    /// </summary>
    static readonly (int, int)[] Red = { (0, 2), (1, 2), (0, 1) }, Blue = { (2, 2), (1, 1), (2, 1), (2, 0) }, Yellow = { (0, 0), (1, 0) };

    static string Data => Application.persistentDataPath;
    /// <summary>
    /// Reads the colour of voxel (x, y, 0) in the painted volume; .Value expects a voxel at that
    /// position.
    /// </summary>
    static Color32 At(int x, int y) => VoxelColorController.Instance.ObjectVolume.GetVoxelAtArrayPosition(x, y, 0).Value.Color;
    /// <summary>
    /// Equal channels tell an unpainted voxel from one shown in its target colour.
    /// </summary>
    static bool Grey(Color32 c) => c.r == c.g && c.g == c.b;
    /// <summary>
    /// Counts the moves in the Cat's saved history file.
    /// </summary>
    static int Saved => SaveLoadManager.LoadHistoryFromFile<Vector3>(Map).Count;
    static List<string> Shares => StandInLog.Entries.Where(e => e.StartsWith("NativeShare: share ")).ToList();
    /// <summary>
    /// Null when no active Text has that name, which is how the tests check that a panel is absent.
    /// </summary>
    static string Text(string name) => Object.FindObjectsOfType<Text>().FirstOrDefault(t => t.name == name && t.isActiveAndEnabled)?.text;
    static bool Shown(string button) => Object.FindObjectsOfType<Button>().Any(b => b.name == button && b.isActiveAndEnabled);
    static IEnumerable<Texture> Tiles(string model) =>
        Object.FindObjectsOfType<VoxelPaintingImage>().Where(t => t.name == model).Select(t => t.GetComponentInChildren<RawImage>().texture);

    /// <summary>
    /// The colour index is the button's name: Finish uses "0" for red, "1" for blue and "2" for
    /// yellow.
    /// </summary>
    static void Paint(int colour, params (int x, int y)[] voxels)
    {
        Program.Click(colour.ToString());
        foreach (var (x, y) in voxels) Program.Tap(Program.VoxelOnScreen(x, y, 0));
    }

    static void Finish()
    {
        // Paints every voxel in its colour, then waits 8 s so that what follows completion has
        // run.
        Paint(0, Red); Paint(1, Blue); Paint(2, Yellow);
        Program.Wait(8f);
    }

    /// <summary>
    /// Focus is lost before the pause, the order in which an app is backgrounded; one frame lets
    /// handlers run.
    /// </summary>
    static void Pause() { EngineHost.SendFocus(false); EngineHost.SendPause(true); Program.Wait(Scenes.FrameTime); }
    /// <summary>
    /// Resume undoes the two in reverse order.
    /// </summary>
    static void Resume() { EngineHost.SendPause(false); EngineHost.SendFocus(true); Program.Wait(0.5f); }
    static void Back() { Program.Key(KeyCode.Escape); Program.Wait(1f); }

    static void Launch(string data = null)
    {
        // A launch has no recorder listeners yet; the stand-in's static event outlives the last test's world.
        typeof(tw.com.championtek.VirtualCamera).GetField("OnSaved", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        // With no data folder this starts a fresh game; otherwise it starts in a new world on the
        // given folder.
        if (data == null) Fresh.Game();
        else { Fresh.World(); Program.Start(data); }
    }

    // The next launch of the app with the same data folder.
    static void Relaunch()
    {
        // The path is read before the quit so that the next launch reuses the same folder.
        string data = Data;
        EngineHost.SendQuit();
        Launch(data);
    }

    // Paint, pause, quit; the next launch lists the Cat as started, its tile shows the saved screenshot and
    // opening it replays the two moves.
    [Fact]
    public void ProgressSavedOnPause_IsReplayedAtTheNextLaunch()
    {
        Launch();
        Fresh.Open(Scenes.Cat);
        Paint(0, (0, 2), (1, 2));
        Pause();

        Relaunch();
        Assert.Equal("1", Text("StartedCount"));
        // A width of 64 marks the saved screenshot; untouched tiles keep the model's preview
        // texture (compare Fox below).
        Assert.All(Tiles("Cat"), t => Assert.Equal(64, t.width));
        Fresh.Open(Scenes.Cat);

        Assert.Equal(2, ReplayManager.MoveCount);
        Assert.Equal(Scenes.Colors['r'], At(0, 2));
        Assert.Equal(Scenes.Colors['r'], At(1, 2));
        // (0,1) is red in the model but was never painted, so after the replay it is still grey.
        Assert.True(Grey(At(0, 1)));
    }

    // The finished Cat's share asks for storage, records the replay and shares the recording.
    [Fact]
    public void Share_AsksForStorage_RecordsTheReplay_SharesTheFile()
    {
        Launch();
        Fresh.Open(Scenes.Cat);
        Finish();

        Program.Click("ShareButton");
        // The first share asks for storage on a panel; OK grants it and the 10 s wait covers
        // recording.
        Assert.Equal("Permission", Text("PanelTitle"));
        Program.Click("OkButton");
        Program.Wait(10f);

        string file = Path.Combine(Data, "Recordings", Map + ".gif");
        Assert.True(File.Exists(file));
        // Exactly one share, of the recording's path followed by further arguments.
        Assert.StartsWith("NativeShare: share " + file + " ", Assert.Single(Shares));
        // The share button stays hidden until the app resumes from the share sheet.
        Assert.False(Shown("ShareButton"));
        Resume();                        // back from the share sheet
        Assert.True(Shown("ShareButton"));
    }

    [Fact]
    public void Autosave_WritesTheHistoryEvery30Seconds_ButNeverAnEmptyOne()
    {
        Launch();
        Fresh.Open(Scenes.Cat);
        // 31 s covers one autosave with nothing to save, so no file is written.
        Program.Wait(31f);
        Assert.False(SaveLoadManager.HistoryFileExist(Map));

        Paint(0, (0, 2));
        Program.Wait(20f);
        // At 51 s, after one move, there is still no file; by 61 s the next autosave has written
        // that single move.
        Assert.False(SaveLoadManager.HistoryFileExist(Map));
        Program.Wait(10f);
        Assert.Equal(1, Saved);
        // The autosave writes the history only, never a screenshot.
        Assert.False(SaveLoadManager.HasScreenshot(Map));
    }

    [Fact]
    public void PauseAndLeaving_SaveHistoryAndScreenshot_ForTheTile_LeavingUntouchedSavesNothing()
    {
        Launch();
        Fresh.Open(Scenes.Cat);
        // Leaving without a move writes no screenshot, so the tile keeps the preview texture.
        Back();
        Assert.False(SaveLoadManager.HasScreenshot(Map));
        Assert.All(Tiles("Cat"), t => Assert.Same(Scenes.Cat.VoxelImagePreview.texture, t));

        Fresh.Open(Scenes.Cat);
        Paint(0, (0, 2));
        Pause();
        Assert.Equal(1, Saved);
        Assert.True(SaveLoadManager.HasScreenshot(Map));

        Resume();
        Paint(0, (1, 2));
        // The screenshot written by the pause is deleted so that the next check proves leaving
        // writes one too.
        File.Delete(SaveLoadManager.GetScreenshotDirectoryForSpecifiedMap(Map));
        Back();
        Assert.Equal(2, Saved);
        Assert.True(SaveLoadManager.HasScreenshot(Map));
        Assert.All(Tiles("Cat"), t => Assert.Equal(64, t.width));
        // Only the Cat's tile changes; the Fox's still shows its preview.
        Assert.All(Tiles("Fox"), t => Assert.Same(Scenes.Fox.VoxelImagePreview.texture, t));
    }

    [Fact]
    public void FirstMoveListsTheModelAsStarted_FinishingMovesItToFinished()
    {
        Launch();
        Fresh.Open(Scenes.Cat);
        Paint(0, (0, 2));
        // Painting the same voxel twice still lists the Cat only once.
        Paint(0, (0, 2));
        Assert.Equal(new[] { Map }, SaveLoadManager.GetAllStartedMaps());
        Assert.Empty(SaveLoadManager.GetAllFinishedMaps());

        Finish();
        Assert.Empty(SaveLoadManager.GetAllStartedMaps());
        Assert.Equal(new[] { Map }, SaveLoadManager.GetAllFinishedMaps());
        Back();
        // With no started model left, the started count is hidden.
        Assert.Null(Text("StartedCount"));
    }

    [Fact]
    public void Reopening_ReplaysTheSavedMovesAndCountsThem_PausingMidReplaySavesWithoutAScreenshot()
    {
        Launch();
        Fresh.Open(Scenes.Cat);
        Paint(0, (0, 2), (1, 2));
        Back();

        Program.Click("Cat");
        // Reopening replays the saved moves, so the voxel is grey at first and red 2 s later.
        Assert.True(Grey(At(0, 2)));
        Program.Wait(2f);
        Assert.Equal(Scenes.Colors['r'], At(0, 2));
        var red = Object.FindObjectsOfType<ColorButton>().First(b => b.GetComponentInChildren<Text>()?.text == "0");
        // Red has three voxels; it is done only after the third, (0,1), is painted.
        Assert.False(red.IsColorDone);
        Paint(0, (0, 1));
        Assert.True(red.IsColorDone);
        Back();
        // Three moves: the two replayed ones plus the new one.
        Assert.Equal(3, Saved);

        Program.Click("Cat");
        // Waits up to 120 frames for the replay to start.
        for (int i = 0; i < 120 && !Object.FindObjectOfType<ReplayManager>().isReplaying; i++) Program.Wait(Scenes.FrameTime);
        Assert.True(ReplayManager.Instance.isReplaying);
        // With the screenshot deleted, the check below shows that a pause during the replay writes
        // none.
        File.Delete(SaveLoadManager.GetScreenshotDirectoryForSpecifiedMap(Map));
        Pause();
        Resume();
        Program.Wait(2f);
        // The pause mid-replay leaves the loaded scenes as they were, with the model still open.
        Assert.Equal("Menu,Gamelogic,Cat", string.Join(",", Enumerable.Range(0, UnityEngine.SceneManagement.SceneManager.sceneCount)
            .Select(i => UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).name)));
        Assert.False(SaveLoadManager.HasScreenshot(Map));
        // The history keeps its three moves and the replay still finishes with (0,1) red.
        Assert.Equal(3, Saved);
        Assert.Equal(Scenes.Colors['r'], At(0, 1));
    }

    [Fact]
    public void ShareWithStorageRefusedOrDenied_ReplaysAndRevealsWithoutRecordingOrSharing()
    {
        Launch();
        Fresh.Open(Scenes.Cat);
        Finish();

        Program.Click("ShareButton");
        Program.Click("CancelButton");
        // Refusing still replays the model: (2,0) is grey just after, and blue once 8 s have
        // passed.
        Assert.True(Grey(At(2, 0)));
        Program.Wait(8f);

        Assert.Empty(Shares);
        // Without the permission, the Recordings folder is never created.
        Assert.False(Directory.Exists(Path.Combine(Data, "Recordings")));
        Assert.Equal(Scenes.Colors['b'], At(2, 0));
        Assert.True(Shown("ShareButton"));
        Program.Click("ShareButton");
        Assert.Equal("Permission", Text("PanelTitle"));

        AndroidPermissionsManager.DenyNextRequest = true;   // agreed on the panel, denied in the system dialog
        Program.Click("OkButton");
        // The replay still runs when the system dialog denies the permission.
        Assert.True(Grey(At(2, 0)));
        Program.Wait(8f);
        Assert.Empty(Shares);
        Assert.Equal(Scenes.Colors['b'], At(2, 0));
        Assert.True(Shown("ShareButton"));
    }

    // The granted permission is kept; each share, in the same visit or after reopening the model, shares once.
    [Fact]
    public void SharingAgain_RecordsAndSharesOnceEachTime_WithoutAskingAgain()
    {
        Launch();
        Fresh.Open(Scenes.Cat);
        Finish();
        Program.Click("ShareButton");
        Program.Click("OkButton");
        Program.Wait(10f);
        Resume();

        Program.Click("ShareButton");
        // Once granted, the permission panel does not open again.
        Assert.Null(Text("PanelTitle"));
        Program.Wait(10f);
        Resume();
        // Each share in the same visit adds exactly one share entry.
        Assert.Equal(2, Shares.Count);

        Back();
        Fresh.Open(Scenes.Cat);
        Program.Wait(6f);
        Program.Click("ShareButton");
        Program.Wait(10f);
        // After reopening the model, one more share adds exactly one entry.
        Assert.Equal(3, Shares.Count);
    }

    // Where the device cannot record video (API 19), a screenshot is written to the share folder and shared.
    [Fact]
    public void WithoutVideo_TheScreenshotInTheShareFolderIsShared()
    {
        Launch();
        Fresh.Open(Scenes.Cat);
        Finish();
        Pause();
        Resume();
        // Turning off this private field takes the share path used where video cannot be recorded.
        EngineHost.SetField(ReplayManager.Instance, "shallRecordVideo", false);

        Program.Click("ShareButton");
        Program.Click("OkButton");
        Program.Wait(10f);

        // The screenshot is shared from SharePath as the map's name with a .jpg extension.
        string file = SaveLoadManager.SharePath + Map + ".jpg";
        Assert.StartsWith("NativeShare: share " + file + " ", Assert.Single(Shares));
        Assert.True(File.Exists(file));
    }
}
