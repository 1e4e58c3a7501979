/*
 * Renders sliced sprites with their nine-slice edges moved onto whole screen pixels; every other
 * case uses the stock Image mesh. GenerateSlicedSprite follows the usual sliced layout: four x and
 * y stops from padding and borders, with borders shrunk by GetAdjustedBorders when the rect is too
 * small, then nine quads built by AddQuad. Before the quads are built, the two lower stops shift
 * by the screen rect's fractional min and the two upper stops by its fractional max, converted
 * back to local units.
 */
using System;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace cyteria.bellevo.framework
{
    public class PixelPerfectImage : Image
    {
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            // Only sliced sprites with borders take the custom path.
            if (overrideSprite == null || !hasBorder || type != Type.Sliced)
            {
                base.OnPopulateMesh(toFill);
            }
            else
            {
                GenerateSlicedSprite(toFill);
            }
        }

        private void GenerateSlicedSprite(VertexHelper toFill)
        {
            Vector4 outerUV;
            Vector4 innerUV;
            Vector4 padding;
            Vector4 border;
            if (overrideSprite != null)
            {
                outerUV = DataUtility.GetOuterUV(overrideSprite);
                innerUV = DataUtility.GetInnerUV(overrideSprite);
                padding = DataUtility.GetPadding(overrideSprite);
                border = overrideSprite.border;
            }
            else
            {
                outerUV = Vector4.zero;
                innerUV = Vector4.zero;
                padding = Vector4.zero;
                border = Vector4.zero;
            }

            Rect rect = GetPixelAdjustedRect();
            // Borders and padding come in sprite pixels and are divided by pixelsPerUnit into
            // local units.
            border = GetAdjustedBorders(border / pixelsPerUnit, rect);
            padding = padding / pixelsPerUnit;

            s_VertScratch[0] = new Vector2(padding.x, padding.y);
            s_VertScratch[3] = new Vector2(rect.width - padding.z, rect.height - padding.w);

            s_VertScratch[1].x = border.x;
            s_VertScratch[1].y = border.y;

            s_VertScratch[2].x = rect.width - border.z;
            s_VertScratch[2].y = rect.height - border.w;

            for (int i = 0; i < 4; ++i)
            {
                // Stops are measured from the rect's corner, so the rect position is added.
                s_VertScratch[i].x += rect.x;
                s_VertScratch[i].y += rect.y;
            }

            Rect screenRect = GetComponent<RectTransform>().GetScreenRect();
            // Ratio of screen size to local size; for example, a rect 100 wide covering 200 screen
            // units gives 2.
            float scaleX = screenRect.width / rect.width;
            float scaleY = screenRect.height / rect.height;
            // Each fix is the distance down to the previous whole screen unit, divided by the
            // scale; for example, xMin 10.3 at scale 2 moves the outer and inner left stops by
            // -0.15.
            var patchNudgeFix = new Vector2((Mathf.Floor(screenRect.xMin) - screenRect.xMin) / scaleX, (Mathf.Floor(screenRect.yMin) - screenRect.yMin) / scaleY);
            // The upper stops use the max edges; for example, xMax 50.6 at scale 2 gives -0.3.
            var texelSizeFix = new Vector2((Mathf.Floor(screenRect.xMax) - screenRect.xMax) / scaleX, (Mathf.Floor(screenRect.yMax) - screenRect.yMax) / scaleY);
            s_VertScratch[0] += patchNudgeFix;
            s_VertScratch[1] += patchNudgeFix;
            s_VertScratch[2] += texelSizeFix;
            s_VertScratch[3] += texelSizeFix;

            s_UVScratch[0] = new Vector2(outerUV.x, outerUV.y);
            s_UVScratch[1] = new Vector2(innerUV.x, innerUV.y);
            s_UVScratch[2] = new Vector2(innerUV.z, innerUV.w);
            s_UVScratch[3] = new Vector2(outerUV.z, outerUV.w);

            toFill.Clear();

            for (int x = 0; x < 3; ++x)
            {
                int x2 = x + 1;
                for (int y = 0; y < 3; ++y)
                {
                    // With fillCenter off, the middle patch is skipped, leaving eight quads.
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
        /// Adds the corners in the order min-min, min-max, max-max, max-min and joins them as the
        /// two triangles 0-1-2 and 2-3-0.
        /// </summary>
        static void AddQuad(VertexHelper vertexHelper, Vector2 posMin, Vector2 posMax, Color32 color, Vector2 uvMin, Vector2 uvMax)
        {
            int startIndex = vertexHelper.currentVertCount;

            vertexHelper.AddVert(new Vector3(posMin.x, posMin.y, 0), color, new Vector2(uvMin.x, uvMin.y));
            vertexHelper.AddVert(new Vector3(posMin.x, posMax.y, 0), color, new Vector2(uvMin.x, uvMax.y));
            vertexHelper.AddVert(new Vector3(posMax.x, posMax.y, 0), color, new Vector2(uvMax.x, uvMax.y));
            vertexHelper.AddVert(new Vector3(posMax.x, posMin.y, 0), color, new Vector2(uvMax.x, uvMin.y));

            vertexHelper.AddTriangle(startIndex, startIndex + 1, startIndex + 2);
            vertexHelper.AddTriangle(startIndex + 2, startIndex + 3, startIndex);
        }

        /// <summary>
        /// For each axis, when both borders together exceed the rect size they shrink in
        /// proportion: width 30 with borders 20 and 20 gives ratio 0.75 and borders 15 and 15. A
        /// zero sum is left alone, so no division by zero occurs.
        /// </summary>
        private Vector4 GetAdjustedBorders(Vector4 border, Rect rect)
        {
            for (int i = 0; i <= 1; ++i)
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

        public static void RecalculateImages(GameObject gameObject)
        {
            // Marks every PixelPerfectImage under the object, inactive ones included, for a full
            // rebuild.
            PixelPerfectImage[] images = gameObject.GetComponentsInChildren<PixelPerfectImage>(true);
            for (int i = 0; i < images.Length; i++)
            {
                images[i].SetAllDirty();
            }
        }

        /// <summary>
        /// These static scratch arrays are shared by all instances and overwritten on each sliced
        /// build.
        /// </summary>
        private static readonly Vector2[] s_VertScratch = new Vector2[4];
        private static readonly Vector2[] s_UVScratch = new Vector2[4];
    }
}
