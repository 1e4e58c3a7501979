/*
 * Builds a UI Image mesh whose nine-slice borders scale along one axis. With a sprite and the
 * SliceHorizontal or SliceVertical setting, OnPopulateMesh replaces the standard mesh. The
 * sprite's borders and padding are converted to local units and shrunk by GetAdjustedBorders when
 * they would overlap. The left and right caps, or the bottom and top caps, are then scaled by the
 * ratio of the image size to the sprite size on the other axis. The four stops per axis of the 3x3
 * grid are written into two static scratch arrays, and AddQuad turns each cell into two triangles.
 */
using System;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ImageCustom : Image
{
    public enum SlicedType
    {
        SliceGrid,
        SliceHorizontal,
        SliceVertical
    }
    /// <summary>
    /// Serialized so the chosen mode is kept with the component; the property setter marks vertices
    /// dirty only when the value actually changes, which causes a mesh rebuild.
    /// </summary>
    [SerializeField] private SlicedType m_SliceType;
    public SlicedType SliceType { get { return m_SliceType; } set { if (SetPropertyUtility.SetStruct(ref m_SliceType, value)) SetVerticesDirty(); } }

    /// <summary>
    /// Shared by every instance and overwritten on each mesh build; entries 0 and 3 hold the padded
    /// outer stops, 1 and 2 the inner border stops, for x and y independently.
    /// </summary>
    private static readonly Vector2[] s_VertScratch = new Vector2[4];
    private static readonly Vector2[] s_UVScratch = new Vector2[4];

    protected override void OnPopulateMesh(VertexHelper toFill)
    {
        // When no sprite is set, or when SliceGrid is selected, the standard Image
        // mesh is used. For any other sprite type, the custom slice types still apply.
        if (overrideSprite == null || SliceType == SlicedType.SliceGrid)
        {
            base.OnPopulateMesh(toFill);
            return;
        }

        // SliceGrid was handled above, and each generator clears and fills toFill on its own.
        if (m_SliceType == SlicedType.SliceHorizontal)
        {
            GenerateSlicedHorizontalSprite(toFill);
        }
        if (m_SliceType == SlicedType.SliceVertical)
        {
            GenerateSlicedVerticalSprite(toFill);
        }

    }

    private void GenerateSlicedHorizontalSprite(VertexHelper toFill)
    {
        // Without a sprite border there is nothing to slice, so an error is logged and this method
        // writes no vertices.
        if (!hasBorder)
        {
            Debug.LogError("GenerateSimpleSprite not reachable");
            return;
        }
        Vector4 outer = DataUtility.GetOuterUV(overrideSprite);
        Vector4 inner = DataUtility.GetInnerUV(overrideSprite);
        Vector4 padding = DataUtility.GetPadding(overrideSprite);
        Vector4 border = overrideSprite.border;

        Rect rect = GetPixelAdjustedRect();

        // Ratio of the on-screen height to the sprite's pixel height. Example: a sprite 100 px
        // tall drawn in a rect 50 units high gives 0.5, so a left border of 40 (after dividing by
        // pixelsPerUnit and fitting) becomes 20 wide, keeping the caps in proportion as the image
        // is resized vertically.
        float rectRectRatio = rect.height / overrideSprite.rect.height;
        // Borders are converted to local units and fitted to the rect before the ratio is applied,
        // so the left and right caps get both adjustments while the bottom and top borders keep
        // their fitted size.
        border = GetAdjustedBorders(border / pixelsPerUnit, rect);
        padding = padding / pixelsPerUnit;
        // Stops are first computed relative to the rect origin and shifted by rect.x and rect.y in
        // the loop below.
        s_VertScratch[0] = new Vector2(padding.x, padding.y);
        s_VertScratch[3] = new Vector2(rect.width - padding.z, rect.height - padding.w);

        s_VertScratch[1].x = border.x * rectRectRatio;
        s_VertScratch[1].y = border.y;

        s_VertScratch[2].x = rect.width - border.z * rectRectRatio;
        s_VertScratch[2].y = rect.height - border.w;

        for (int i = 0; i < 4; ++i)
        {
            s_VertScratch[i].x += rect.x;
            s_VertScratch[i].y += rect.y;
        }

        // Outer UVs span the whole sprite and inner UVs the region inside its borders, giving four
        // UV stops per axis that line up with the four vertex stops.
        s_UVScratch[0] = new Vector2(outer.x, outer.y);
        s_UVScratch[1] = new Vector2(inner.x, inner.y);
        s_UVScratch[2] = new Vector2(inner.z, inner.w);
        s_UVScratch[3] = new Vector2(outer.z, outer.w);

        toFill.Clear();

        // Each cell (x, y) spans stop x to x+1 horizontally and y to y+1 vertically, giving nine
        // quads, or eight when the centre is left empty.
        for (int x = 0; x < 3; ++x)
        {
            int x2 = x + 1;

            for (int y = 0; y < 3; ++y)
            {
                if (!fillCenter && x == 1 && y == 1)
                    continue;

                int y2 = y + 1;

                AddQuad(toFill,
                    new Vector2(s_VertScratch[x].x, s_VertScratch[y].y),
                    new Vector2(s_VertScratch[x2].x, s_VertScratch[y2].y),
                    color,
                    new Vector2(s_UVScratch[x].x, s_UVScratch[y].y),
                    new Vector2(s_UVScratch[x2].x, s_UVScratch[y2].y));
            }
        }
    }

    private void GenerateSlicedVerticalSprite(VertexHelper toFill)
    {
        if (!hasBorder)
        {
            Debug.LogError("GenerateSimpleSprite not reachable");
            return;
        }
        Vector4 outer = DataUtility.GetOuterUV(overrideSprite);
        Vector4 inner = DataUtility.GetInnerUV(overrideSprite);
        Vector4 padding = DataUtility.GetPadding(overrideSprite);
        Vector4 border = overrideSprite.border;

        Rect rect = GetPixelAdjustedRect();

        // Mirror of the horizontal case: the ratio uses widths and scales the bottom and top
        // borders, so a 100 px wide sprite in a 200 unit wide rect gives 2 and doubles them.
        float rectRectRatio = rect.width / overrideSprite.rect.width;
        border = GetAdjustedBorders(border / pixelsPerUnit, rect);
        padding = padding / pixelsPerUnit;
        s_VertScratch[0] = new Vector2(padding.x, padding.y);
        s_VertScratch[3] = new Vector2(rect.width - padding.z, rect.height - padding.w);

        s_VertScratch[1].x = border.x;
        s_VertScratch[1].y = border.y * rectRectRatio;

        s_VertScratch[2].x = rect.width - border.z;
        s_VertScratch[2].y = rect.height - border.w * rectRectRatio;

        for (int i = 0; i < 4; ++i)
        {
            s_VertScratch[i].x += rect.x;
            s_VertScratch[i].y += rect.y;
        }

        s_UVScratch[0] = new Vector2(outer.x, outer.y);
        s_UVScratch[1] = new Vector2(inner.x, inner.y);
        s_UVScratch[2] = new Vector2(inner.z, inner.w);
        s_UVScratch[3] = new Vector2(outer.z, outer.w);

        toFill.Clear();

        for (int x = 0; x < 3; ++x)
        {
            int x2 = x + 1;

            for (int y = 0; y < 3; ++y)
            {
                if (!fillCenter && x == 1 && y == 1)
                    continue;

                int y2 = y + 1;

                AddQuad(toFill,
                    new Vector2(s_VertScratch[x].x, s_VertScratch[y].y),
                    new Vector2(s_VertScratch[x2].x, s_VertScratch[y2].y),
                    color,
                    new Vector2(s_UVScratch[x].x, s_UVScratch[y].y),
                    new Vector2(s_UVScratch[x2].x, s_UVScratch[y2].y));
            }
        }
    }

    /// <summary>
    /// Index 0 handles the width (left x and right z), index 1 the height (bottom y and top w).
    /// When both borders on an axis together exceed the rect's size they are scaled by one factor
    /// to fit exactly: a width of 30 with borders 20 and 20 gives 0.75 and borders of 15 and 15. A
    /// zero sum is skipped so no division by zero occurs.
    /// </summary>
    private Vector4 GetAdjustedBorders(Vector4 border, Rect rect)
    {
        for (int i = 0; i <= 1; i++)
        {
            float combinedBorders = border[i] + border[i + 2];
            if (rect.size[i] < combinedBorders && combinedBorders != 0)
            {
                float borderScaleRatio = rect.size[i] / combinedBorders;
                border[i] *= borderScaleRatio;
                border[i + 2] *= borderScaleRatio;
            }
        }

        return border;
    }

    /// <summary>
    /// Adds four vertices in the order bottom-left, top-left, top-right, bottom-right, and two
    /// triangles indexed from the vertex count read before adding, so quads appended to the same
    /// VertexHelper never reuse each other's indices.
    /// </summary>
    private static void AddQuad(VertexHelper vertexHelper, Vector2 posMin, Vector2 posMax, Color32 color, Vector2 uvMin, Vector2 uvMax)
    {
        int startIndex = vertexHelper.currentVertCount;

        vertexHelper.AddVert(new Vector3(posMin.x, posMin.y, 0), color, new Vector2(uvMin.x, uvMin.y));
        vertexHelper.AddVert(new Vector3(posMin.x, posMax.y, 0), color, new Vector2(uvMin.x, uvMax.y));
        vertexHelper.AddVert(new Vector3(posMax.x, posMax.y, 0), color, new Vector2(uvMax.x, uvMax.y));
        vertexHelper.AddVert(new Vector3(posMax.x, posMin.y, 0), color, new Vector2(uvMax.x, uvMin.y));

        vertexHelper.AddTriangle(startIndex, startIndex + 1, startIndex + 2);
        vertexHelper.AddTriangle(startIndex + 2, startIndex + 3, startIndex);
    }
}
