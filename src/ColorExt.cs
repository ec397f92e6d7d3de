/*
 * Colour helpers that test for exact greyscale white or black and strip alpha.
 */
using UnityEngine;

public static class ColorExt
{
    public static bool RGBIsEqual(this Color color)
    {
        // Uses exact float comparisons. The third comparison always follows from the first two.
        return color.r == color.g && color.g == color.b && color.b == color.r;
    }

    public static bool IsWhite(this Color color)
    {
        // Alpha is ignored, so a fully transparent (1,1,1,0) still counts as white.
        return RGBIsEqual(color) && color.r == 1.0f ? true : false;
    }

    public static bool IsBlack(this Color color)
    {
        return RGBIsEqual(color) && color.r == 0 ? true : false;
    }

    /// <summary>
    /// Removes the alpha value from a color: Color(color.r, color.g, color.b)
    /// </summary>
    public static Color RGB(this Color color)
    {
        return new Color(color.r, color.g, color.b);
    }
}
