/*
 * Checks small value helpers directly, without starting the game. Only the last test calls
 * Fresh.World, because it creates a GameObject and reads the static colour maps that Fresh.World
 * resets.
 */
using System;
using System.Collections.Generic;
using PicaVoxel;
using UnityEngine;
using Xunit;

// ColorExt, DateTimeExtensions.InRange, ColoredPixels, PicaVoxel.Voxel bytes,
// VoxelObjectParameters gray mapping.
public class ValueHelpersTests
{
    [Theory]
    [InlineData(1f, 1f, 1f, 0.2f, true, true, false)]      // white whatever the alpha
    [InlineData(0f, 0f, 0f, 0.5f, true, false, true)]      // black whatever the alpha
    [InlineData(0.5f, 0.5f, 0.5f, 1f, true, false, false)] // gray: equal channels, neither
    [InlineData(1f, 1f, 0f, 1f, false, false, false)]      // unequal channels, r is 1
    [InlineData(0f, 0f, 1f, 1f, false, false, false)]      // unequal channels, r is 0
    public void ColorExt_WhiteAndBlackNeedEqualChannelsAtOneOrZero(float r, float g, float b, float a, bool equal, bool white, bool black)
    {
        var c = new Color(r, g, b, a);
        // Comparing one tuple checks all three flags together. In the row (1, 1, 0), r is 1 but
        // the channels differ, so IsWhite is false.
        Assert.Equal((equal, white, black), (c.RGBIsEqual(), c.IsWhite(), c.IsBlack()));
        // RGB keeps r, g and b and forces alpha to 1, so alphas of 0.2 and 0.5 both come back as
        // 1.
        Assert.Equal(new Color(r, g, b, 1f), c.RGB());
    }

    [Fact]
    public void InRange_IncludesBothEnds()
    {
        DateTime start = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 24);
        Assert.True(start.InRange(start, end));
        Assert.True(end.InRange(start, end));
        Assert.True(new DateTime(2026, 12, 10).InRange(start, end));
        // One tick either side of the bounds is outside, while both bounds themselves count as
        // inside.
        Assert.False(start.AddTicks(-1).InRange(start, end));
        Assert.False(end.AddTicks(1).InRange(start, end));
    }

    [Fact]
    public void ColoredPixels_AreTheSamePixelWhenThePositionMatches()
    {
        var a = new ColoredPixels(new Vector2Int(2, 5), Color.red, true);
        var b = new ColoredPixels(new Vector2Int(2, 5), Color.green, false);
        var c = new ColoredPixels(new Vector2Int(5, 2), Color.red, true);

        // Equality looks only at the position: colour and the flag differ here and still match,
        // while (5, 2) is not (2, 5).
        Assert.True(a.Equals(b));
        Assert.False(a.Equals(c));
        // A bare Vector2Int at the same position is not equal, so Equals also checks the type.
        Assert.False(a.Equals(new Vector2Int(2, 5)));
        // The set keeps one element, so GetHashCode agrees with Equals on position.
        Assert.Single(new HashSet<ColoredPixels> { a, b });
        Assert.Contains(b, new List<ColoredPixels> { c, a });
    }

    [Fact]
    public void Voxel_BytesRoundTrip_WrongLengthGivesInactiveBlack()
    {
        var voxel = new Voxel { State = VoxelState.Active, Value = 7, Color = new Color32(10, 20, 30, 40) };
        byte[] bytes = voxel.ToBytes();
        // Six bytes in the order state, value, r, g, b, a.
        Assert.Equal(new byte[] { (byte)VoxelState.Active, 7, 10, 20, 30, 40 }, bytes);

        var back = new Voxel(bytes);
        Assert.True(back.Active);
        Assert.Equal((voxel.Value, voxel.Color), (back.Value, back.Color));

        // A five-byte array, one short of the layout, gives Inactive, value 128 and black.
        var broken = new Voxel(new byte[5]);
        Assert.Equal((VoxelState.Inactive, (byte)128, (Color32)Color.black), (broken.State, broken.Value, broken.Color));
    }

    [Fact]
    public void VoxelObjectParameters_ShiftsGrayPaletteColours_AndMapsColourAndGrayBothWays()
    {
        Fresh.World();
        var go = new GameObject("model");
        go.SetActive(false);
        var parameters = go.AddComponent<VoxelObjectParameters>();
        Color32 mid = new Color32(128, 128, 128, 255), red = new Color32(200, 10, 10, 255);
        Color32 gray1 = new Color32(60, 60, 60, 255), gray2 = new Color32(90, 90, 90, 255);
        parameters.AvailableColors = new List<Color> { mid, red, Color.white };
        parameters.GrayedColors = new List<Color> { gray1, gray2, new Color32(30, 30, 30, 255) };
        parameters.ColorCount = new List<int> { 1, 1, 1 };

        // Awake fills the maps before handing over to VoxelColorController, which is absent here.
        go.SetActive(true);

        // Equal-channel palette colours have their red channel moved by one: 128 rises to 129,
        // white's 255 drops to 254. Red, with unequal channels, is kept.
        Color32 shifted = new Color32(129, 128, 128, 255);
        Assert.Equal(new Color32[] { shifted, red, new Color32(254, 255, 255, 255) },
            parameters.AvailableColors.ConvertAll(c => (Color32)c).ToArray());
        // The maps pair AvailableColors[i] with GrayedColors[i] by index and are keyed by the
        // shifted colour.
        Assert.Equal(gray1, VoxelObjectParameters.Color2gray[shifted]);
        Assert.Equal(gray2, VoxelObjectParameters.Color2gray[red]);
        Assert.Equal(shifted, VoxelObjectParameters.Gray2color[gray1]);
        Assert.Equal(red, VoxelObjectParameters.Gray2color[gray2]);
        // A colour with unequal channels passes through ModifyIfGray unchanged.
        Assert.Equal(red, parameters.ModifyIfGray(red));
    }
}
