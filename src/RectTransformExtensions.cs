using UnityEngine;

/// <summary>
/// Screen-space helpers for UI rects; the camera is the canvas camera (null for overlay canvases).
/// </summary>
public static class RectTransformExtensions
{
    /// <summary>
    /// The four corners of the rect in screen points, in GetWorldCorners order.
    /// </summary>
    public static Vector3[] GetScreenCorners(this Transform transform)
    {
        var corners = new Vector3[4];
        var rectTransform = transform as RectTransform;
        if (rectTransform == null)
        {
            return corners;
        }

        rectTransform.GetWorldCorners(corners);
        Camera cam = transform.GetCamera();
        for (int i = 0; i < corners.Length; ++i)
        {
            corners[i] = RectTransformUtility.WorldToScreenPoint(cam, corners[i]);
        }
        return corners;
    }

    /// <summary>
    /// The screen area the rect covers.
    /// </summary>
    public static Rect GetScreenRect(this RectTransform rectTransform)
    {
        Vector3[] corners = rectTransform.GetScreenCorners();
        Vector2 min = Vector2.Min(corners[0], corners[2]);
        Vector2 max = Vector2.Max(corners[0], corners[2]);
        return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }

    public static bool ContainsScreenPoint(RectTransform rectTransform, Vector3 screenPoint, Camera cam)
    {
        return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, screenPoint, cam);
    }

    /// <summary>
    /// Maps a screen point into the rect's local space; false when it can't be mapped.
    /// </summary>
    public static bool ScreenPointToLocalPoint(this RectTransform rectTransform, Vector2 screenPoint, out Vector2 localPoint, Camera cam = null)
    {
        return RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, cam, out localPoint);
    }

    public static RectTransform AsRectTransform(this Transform transform)
    {
        return transform as RectTransform;
    }

    /// <summary>
    /// The rect of other expressed in this rect's local space.
    /// </summary>
    public static Rect GetTransformedLocalRect(this RectTransform rectTransform, RectTransform other)
    {
        var corners = new Vector3[4];
        other.GetWorldCorners(corners);
        Vector2 min = rectTransform.InverseTransformPoint(corners[0]);
        Vector2 max = min;
        for (int i = 1; i < corners.Length; ++i)
        {
            Vector2 local = rectTransform.InverseTransformPoint(corners[i]);
            min = Vector2.Min(min, local);
            max = Vector2.Max(max, local);
        }
        return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }
}
