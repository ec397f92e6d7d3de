using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PaintingTests
{
    static Color32 At(int x, int y) => VoxelColorController.Instance.ObjectVolume.GetVoxelAtArrayPosition(x, y, 0).Value.Color;
    static bool Grey(Color32 c) => c.r == c.g && c.g == c.b;

    // Job 4: the Cat's palette is r, b, y; red voxels are (0,2), (1,2) and (0,1), (1,1) is blue.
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
}
