/*
 * Value type pairing a grid position with a color and an isGoodColor flag. Equality and hashing
 * use only the position, so two entries for the same cell count as duplicates in sets or
 * dictionaries even if their color or flag differs.
 */
using System.Collections.Generic;
using UnityEngine;

public struct ColoredPixels
{
    public Vector2Int position;
    public Color color;
    public bool isGoodColor;

    public ColoredPixels(Vector2Int position, Color coloredColor, bool isGoodColor)
    {
        this.position = position;
        this.color = coloredColor;
        this.isGoodColor = isGoodColor;
    }

    public override bool Equals(object obj)
    {
        if (!(obj is ColoredPixels)) return false;

        ColoredPixels pixels = (ColoredPixels)obj;
        return EqualityComparer<Vector2Int>.Default.Equals(position, pixels.position);
    }

    public override int GetHashCode()
    {
        int hashCode = -1823519222;
        hashCode = hashCode * -1521134295 + EqualityComparer<Vector2Int>.Default.GetHashCode(position);
        return hashCode;
    }

    public override string ToString()
    {
        return string.Format("({0}): {1} ({2})", position, color, isGoodColor);
    }
}
