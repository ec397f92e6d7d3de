/*
 * Tests SaveLoadManager's static file API: move histories (Vector3 or ColoredPixels) saved and
 * loaded by map name, the started and finished name lists, and screenshots. Each test starts with
 * Fresh.World() so files left by an earlier test cannot leak in. Screenshot loads are only queued
 * by LoadScreenshot and finish once a SaveLoadManager component runs LoadScreenshotsOneByOne as a
 * coroutine and engine frames pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

// SaveLoadManager files (history round trips, started/finished lists, screenshots).
public class SaveLoadManagerTests
{
    [Fact]
    public void History3D_RoundTrips_EvenUnderACommaDecimalCulture()
    {
        Fresh.World();
        // Keeps the caller's culture so the finally block can restore it; without that, every
        // later test would run under de-DE.
        CultureInfo culture = CultureInfo.CurrentCulture;
        var moves = new List<Vector3> { new Vector3(1.5f, -2.25f, 3f), new Vector3(0.125f, 10f, -7.75f) };
        List<Vector3> loaded;
        try
        {
            // de-DE writes 1.5 as "1,5", so a save or load that used the current culture would
            // lose or misread the fractional parts.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            SaveLoadManager.SaveHistoryToFile("castle", moves);
            loaded = SaveLoadManager.LoadHistoryFromFile<Vector3>("castle");
        }
        finally { CultureInfo.CurrentCulture = culture; }

        Assert.True(SaveLoadManager.HistoryFileExist("castle"));
        // List equality compares element by element in order, so any reordering or rounding of a
        // component fails here.
        Assert.Equal(moves, loaded);
    }

    [Fact]
    public void History2D_RoundTripsPositionColourAndFlag()
    {
        Fresh.World();
        // The second pixel has alpha 40 and a false flag, so a round trip that dropped alpha or
        // defaulted the flag would show up.
        var pixels = new List<ColoredPixels>
        {
            new ColoredPixels(new Vector2Int(3, 14), new Color32(255, 128, 0, 255), true),
            new ColoredPixels(new Vector2Int(0, 7), new Color32(10, 20, 30, 40), false),
        };
        SaveLoadManager.SaveHistoryToFile("flower", pixels);

        List<ColoredPixels> loaded = SaveLoadManager.LoadHistoryFromFile<ColoredPixels>("flower");

        Assert.Equal(2, loaded.Count);
        for (int i = 0; i < pixels.Count; i++)
        {
            Assert.Equal(pixels[i].position, loaded[i].position);
            // Both sides are cast to Color32 so the comparison is made on byte channels.
            Assert.Equal((Color32)pixels[i].color, (Color32)loaded[i].color);
            Assert.Equal(pixels[i].isGoodColor, loaded[i].isGoodColor);
        }
    }

    [Fact]
    public void History_MissingEmptyClearedOrUnknownType_LoadsEmpty()
    {
        Fresh.World();
        Assert.False(SaveLoadManager.HistoryFileExist("none"));
        Assert.Empty(SaveLoadManager.LoadHistoryFromFile<Vector3>("none"));

        SaveLoadManager.SaveHistoryToFile("m", new List<Vector3> { Vector3.one });
        // Loading with an element type other than the one saved gives an empty list rather than
        // throwing.
        Assert.Empty(SaveLoadManager.LoadHistoryFromFile<int>("m"));
        // Saving null removes the file, as the next assertion shows.
        SaveLoadManager.SaveHistoryToFile<List<Vector3>>("m", null);
        Assert.False(SaveLoadManager.HistoryFileExist("m"));
        Assert.Empty(SaveLoadManager.LoadHistoryFromFile<Vector3>("m"));

        SaveLoadManager.SaveHistoryToFile("m", new List<Vector3> { Vector3.one });
        SaveLoadManager.ClearHistoryFromFile("m");
        Assert.False(SaveLoadManager.HistoryFileExist("m"));
        Assert.Empty(SaveLoadManager.LoadHistoryFromFile<Vector3>("m"));
    }

    [Fact]
    public void StartedAndFinishedLists_KeepEachNameOnce_RemoveOnlyListedNames()
    {
        Fresh.World();
        Assert.Empty(SaveLoadManager.GetAllStartedMaps());
        // Unregistering a name that was never registered, on an empty list, must not throw.
        SaveLoadManager.UnregisterMapStarted("ghost");

        SaveLoadManager.RegisterMapStarted("a");
        SaveLoadManager.RegisterMapStarted("b");
        // Registering "a" again leaves it in first place: the final order is a, c, d, not c, d, a.
        SaveLoadManager.RegisterMapStarted("a");
        SaveLoadManager.RegisterMapStarted("c");
        SaveLoadManager.UnregisterMapStarted("b");
        SaveLoadManager.UnregisterMapStarted("ghost");
        SaveLoadManager.RegisterMapStarted("d");
        SaveLoadManager.RegisterMapFinished("b");

        Assert.Equal(new[] { "a", "c", "d" }, SaveLoadManager.GetAllStartedMaps());
        Assert.Equal(new[] { "b" }, SaveLoadManager.GetAllFinishedMaps());
        // The combined list is the started names followed by the finished ones.
        Assert.Equal(new[] { "a", "c", "d", "b" }, SaveLoadManager.GetStartedAndFinishedMaps());

        SaveLoadManager.UnregisterMapFinished("b");
        Assert.Empty(SaveLoadManager.GetAllFinishedMaps());
    }

    [Fact]
    public void Screenshot_SavedListedAndLoadedThroughTheQueue_MissingOneReportsNullAtOnce()
    {
        Fresh.World();
        SaveLoadManager.SaveScreenshot("boat", new Texture2D(4, 3));

        Assert.True(SaveLoadManager.HasScreenshot("boat"));
        Assert.False(SaveLoadManager.HasScreenshot("car"));
        // Despite its name, this returns a file path, since File.Exists is true for it.
        Assert.True(File.Exists(SaveLoadManager.GetScreenshotDirectoryForSpecifiedMap("boat")));
        // This list is built from the screenshot files, so "boat" shows up even though
        // RegisterMapStarted was never called.
        Assert.Equal(new[] { "boat" }, SaveLoadManager.GetAllStartedMapsBasedOnFolder());

        bool missingCalled = false;
        // A missing screenshot invokes the callback with null synchronously, before the call
        // returns.
        SaveLoadManager.LoadScreenshot("car", t => { missingCalled = true; Assert.Null(t); });
        Assert.True(missingCalled);

        Texture2D loaded = null;
        SaveLoadManager.LoadScreenshot("boat", t => loaded = t);
        Assert.Null(loaded);            // only queued
        // The queue only drains in a coroutine, which needs a MonoBehaviour host; 0.2 s of frames
        // lets it load "boat".
        var loader = new GameObject("loader").AddComponent<SaveLoadManager>();
        loader.StartCoroutine(SaveLoadManager.LoadScreenshotsOneByOne());
        EngineHost.Run(0.2f);

        Assert.NotNull(loaded);
        // Width and height 4 and 3 match the texture saved above.
        Assert.Equal((4, 3), (loaded.width, loaded.height));
    }
}
