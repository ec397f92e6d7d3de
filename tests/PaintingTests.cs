using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PaintingTests
{
    static Color32 At(int x, int y) => VoxelColorController.Instance.ObjectVolume.GetVoxelAtArrayPosition(x, y, 0).Value.Color;
    static bool Grey(Color32 c) => c.r == c.g && c.g == c.b;

    // The Cat's palette is r, b, y; red voxels are (0,2), (1,2) and (0,1), (1,1) is blue.
    [Fact]
    public void TapsPaintOnlyVoxelsOfThePickedColourUntilItIsDone()
    {
        Fresh.Game();
        Fresh.Open(Scenes.Cat);
        var red = Object.FindObjectsOfType<ColorButton>().First(b => b.GetComponentInChildren<Text>().text == "0");

        Program.Click("0");
        Program.Tap(Program.VoxelOnScreen(1, 1, 0));
        Assert.True(Grey(At(1, 1)));

        Program.Tap(Program.VoxelOnScreen(0, 2, 0));
        Program.Tap(Program.VoxelOnScreen(1, 2, 0));
        Assert.Equal(Scenes.Colors['r'], At(0, 2));
        Assert.False(red.IsColorDone);
        Program.Tap(Program.VoxelOnScreen(0, 1, 0));

        Assert.True(red.IsColorDone);
        Assert.Equal(3, ReplayManager.MoveCount);
    }

    static Color32 Selected() => VoxelColorController.ObjectMaterial.GetColor("_SelectedColor");
    static ColorButton ButtonOf(string label) => Object.FindObjectsOfType<ColorButton>().First(b => b.GetComponentInChildren<Text>(true).text == label);

    // Picking the chosen colour again flickers its grey voxels (black between highlights) and ends on the
    // highlight; picking another colour stops the flicker at once.
    [Fact]
    public void PickingTheChosenColourAgainFlickers()
    {
        Fresh.Game();
        Fresh.Open(Scenes.Cat);
        var redGrey = new Color32(60, 60, 60, 255);

        Program.Click("0");
        Assert.Equal(redGrey, Selected());
        Program.Click("0");
        Assert.Equal(new Color32(0, 0, 0, 255), Selected());
        Program.Wait(1.5f);
        Assert.Equal(redGrey, Selected());

        Program.Click("0");
        Program.Click("1");
        for (int i = 0; i < 8; i++) { Assert.Equal(new Color32(100, 100, 100, 255), Selected()); Program.Wait(0.1f); }
        Assert.Equal(ButtonOf("1").ButtonAssignedColor, VoxelColorController.ChosenColor);
    }

    // The eraser deselects the colour and the bucket: taps then paint nothing.
    [Fact]
    public void EraserDeselects()
    {
        Fresh.Game();
        Fresh.Open(Scenes.Cat);
        Program.Click("0");
        Program.Click("BucketToggle");
        Program.Click("Eraser(Clone)");

        Assert.False(UI.Instance._BucketToggle.isOn);
        Assert.Equal(Color.white, VoxelColorController.ChosenColor);
        Assert.Equal(new Color32(255, 255, 255, 255), Selected());
        Program.Tap(Program.VoxelOnScreen(0, 2, 0));
        Assert.True(Grey(At(0, 2)));
        Assert.Equal(0, ReplayManager.MoveCount);
    }

    // A slow drag paints the voxels of the chosen colour it passes over and skips the others.
    [Fact]
    public void SlowDragPaintsOnlyMatchingVoxels()
    {
        Fresh.Game();
        Fresh.Open(Scenes.Cat);
        Program.Click("0");
        Program.Tap(Program.VoxelOnScreen(1, 1, 0));

        Program.Drag(Program.VoxelOnScreen(0, 2, 0), Program.VoxelOnScreen(2, 2, 0), 60);

        Assert.Equal(Scenes.Colors['r'], At(0, 2));
        Assert.Equal(Scenes.Colors['r'], At(1, 2));
        Assert.True(Grey(At(2, 2)));
        Assert.Equal(2, ReplayManager.MoveCount);
    }
}
