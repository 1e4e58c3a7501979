using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Area arithmetic on rects.
/// </summary>
public static class RectExtensions
{
    public static float Area(this Rect rect)
    {
        return rect.width * rect.height;
    }

    /// <summary>
    /// The overlap of two rects; false (and an empty rect) when they don't overlap.
    /// </summary>
    public static bool Intersect(this Rect rect, Rect other, out Rect intersection)
    {
        float xMin = Mathf.Max(rect.xMin, other.xMin);
        float yMin = Mathf.Max(rect.yMin, other.yMin);
        float xMax = Mathf.Min(rect.xMax, other.xMax);
        float yMax = Mathf.Min(rect.yMax, other.yMax);

        if (xMin < xMax && yMin < yMax)
        {
            intersection = Rect.MinMaxRect(xMin, yMin, xMax, yMax);
            return true;
        }

        intersection = new Rect();
        return false;
    }

    /// <summary>
    /// The parts of rect not covered by other, as up to four non-overlapping rects: the strips
    /// below and above the overlap, then those left and right of it.
    /// </summary>
    public static List<Rect> Subtract(this Rect rect, Rect other)
    {
        var result = new List<Rect>();
        Rect overlap;
        if (!rect.Intersect(other, out overlap))
        {
            result.Add(rect);
            return result;
        }

        if (overlap.yMin > rect.yMin)
            result.Add(Rect.MinMaxRect(rect.xMin, rect.yMin, rect.xMax, overlap.yMin));
        if (overlap.yMax < rect.yMax)
            result.Add(Rect.MinMaxRect(rect.xMin, overlap.yMax, rect.xMax, rect.yMax));
        if (overlap.xMin > rect.xMin)
            result.Add(Rect.MinMaxRect(rect.xMin, overlap.yMin, overlap.xMin, overlap.yMax));
        if (overlap.xMax < rect.xMax)
            result.Add(Rect.MinMaxRect(overlap.xMax, overlap.yMin, rect.xMax, overlap.yMax));
        return result;
    }
}
