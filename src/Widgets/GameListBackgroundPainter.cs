/*
 * Draws a nine-sliced sprite background for a list row. Style picks a sprite set by brand, and
 * Sprite then picks one of its four sprites by whether the row is last and highlighted. Both
 * mainTexture and Draw read that sprite. Draw scales the borders and padding by PixelsPerUnit,
 * shrinks borders that do not fit and emits nine quads, which OnPopulateMesh passes on four
 * vertices at a time. Every setter that changes the choice calls SetAllDirty, since both the
 * texture and the mesh depend on it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Sprites;
using System;

namespace Widgets
{
    public class GameListBackgroundPainter : MaskableGraphic
    {
        [SerializeField]
        private Game.Brand _overridedBrand;
        [SerializeField]
        private bool _overrideBrand;
        /// <summary>
        /// The last row uses the Bottom sprites and other rows use Middle; the highlight flag picks
        /// the Highligthed variant.
        /// </summary>
        [SerializeField]
        private bool _isLast;
        [SerializeField]
        private bool _isHighlighted;
        [SerializeField]
        GameListBackgroundStyle _calvirelStyle = new GameListBackgroundStyle();
        [SerializeField]
        GameListBackgroundStyle _ralreliaStyle = new GameListBackgroundStyle();

        public GameListBackgroundPainter()
            : base()
        {
        }

        /// <summary>
        /// Holds one brand's four row sprites, serialized so they can be assigned in the Inspector.
        /// </summary>
        [Serializable]
        public class GameListBackgroundStyle
        {
            public Sprite MiddleNormal;
            public Sprite MiddleHighligthed;
            public Sprite BottomNormal;
            public Sprite BottomHighligthed;
        }

        public Game.Brand OverridedBrand
        {
            get
            {
                return _overridedBrand;
            }
            set
            {
                if (SetPropertyUtility.SetStruct(ref _overridedBrand, value))
                {
                    SetAllDirty();
                }
            }
        }

        public bool OverrideBrand
        {
            get
            {
                return _overrideBrand;
            }
            set
            {
                if (SetPropertyUtility.SetStruct(ref _overrideBrand, value))
                {
                    SetAllDirty();
                }
            }
        }

        /// <summary>
        /// Without the override the brand is always Calvirel.
        /// </summary>
        public bool IsRalrelia
        {
            get
            {
                return (_overrideBrand ? _overridedBrand : Game.Brand.Calvirel) == Game.Brand.Ralrelia;
            }
        }

        public bool IsCalvirel
        {
            get
            {
                return (_overrideBrand ? _overridedBrand : Game.Brand.Calvirel) == Game.Brand.Calvirel;
            }
        }

        public bool IsLast
        {
            get
            {
                return _isLast;
            }
            set
            {
                if (SetPropertyUtility.SetStruct(ref _isLast, value))
                {
                    SetAllDirty();
                }
            }
        }

        public bool IsHighlighted
        {
            get
            {
                return _isHighlighted;
            }
            set
            {
                if (SetPropertyUtility.SetStruct(ref _isHighlighted, value))
                {
                    SetAllDirty();
                }
            }
        }

        /// <summary>
        /// UI Sprites come at a default size (ie, 100x100 image == 1x1 scale sprite). 
        /// This size can be modified by changing the "Pixels Per Unit" import setting in the Texture's Inspector. 
        /// Ie- Setting the Pixels Per Unit to 50 would make the sprite twice as large in all dimensons as it was previously.
        /// However, even though the Pixels Per Unit setting has been adjusted, the Canvas will remain unaffected 
        /// by this unless we take into account the difference in Pixels Per Unit between the Canvas and the Sprite.
        /// </summary>
        public float PixelsPerUnit
        {
            get
            {
                float spritePixelsPerUnit = 100;
                if (Sprite)
                {
                    spritePixelsPerUnit = Sprite.pixelsPerUnit;
                }

                float referencePixelsPerUnit = 100;
                if (canvas)
                {
                    referencePixelsPerUnit = canvas.referencePixelsPerUnit;
                }

                // Example: a 200 pixels-per-unit sprite on a canvas with reference 100 gives 2, so
                // a 40-pixel border spans 20 units. Each side falls back to 100 when there is no
                // sprite or no canvas.
                return spritePixelsPerUnit / referencePixelsPerUnit;
            }
        }

        public GameListBackgroundStyle Style
        {
            get
            {
                if (IsRalrelia)
                {
                    return _ralreliaStyle;
                }
                else if (IsCalvirel)
                {
                    return _calvirelStyle;
                }
                // Reached only when an overridden brand is neither Ralrelia nor Calvirel; Sprite
                // then dereferences this null style.
                return null;
            }
        }

        public override Texture mainTexture
        {
            get
            {
                var sprite = Sprite;
                // With no sprite the white texture is used, and Draw emits nothing.
                return sprite == null ? s_WhiteTexture : sprite.texture;
            }
        }

        private void FillVBO(System.Collections.Generic.List<UIVertex> vbo)
        {
            Draw(vbo);
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            var vbo = new System.Collections.Generic.List<UIVertex>();
            FillVBO(vbo);
            vh.Clear();
            var quad = new UIVertex[4];

            // Draw adds quads of four vertices, so the list divides evenly.
            for (int i = 0; i < vbo.Count; i += 4)
            {
                vbo.CopyTo(i, quad, 0, 4);
                vh.AddUIVertexQuad(quad);
            }
        }

        public Sprite Sprite
        {
            get
            {
                GameListBackgroundStyle style = Style;
                if (_isLast)
                {
                    if (_isHighlighted)
                    {
                        return style.BottomHighligthed;
                    }
                    else
                    {
                        return style.BottomNormal;
                    }
                }
                else
                {
                    if (_isHighlighted)
                    {
                        return style.MiddleHighligthed;
                    }
                    else
                    {
                        return style.MiddleNormal;
                    }
                }
            }
        }

        Rect GetDrawRect()
        {
            return rectTransform.rect;
        }

        void Draw(System.Collections.Generic.List<UIVertex> vbo)
        {
            Sprite sprite = Sprite;
            if (sprite != null)
            {
                // Only bordered sprites are drawn; a sprite whose four borders are all zero yields
                // an empty mesh.
                if (sprite.border.sqrMagnitude > 0)
                {
                    Vector4 outer;
                    Vector4 inner;
                    Vector4 padding;
                    Vector4 border;

                    // Outer UVs span the whole sprite and inner UVs the area inside its borders.
                    // Borders and padding are ordered left, bottom, right, top.
                    outer = DataUtility.GetOuterUV(sprite);
                    inner = DataUtility.GetInnerUV(sprite);
                    padding = DataUtility.GetPadding(sprite);
                    border = sprite.border;

                    var rect = GetDrawRect();

                    // Borders shrink to fit the rect, while padding is only scaled.
                    border = GetAdjustedBorders(border / PixelsPerUnit, rect);
                    padding = padding / PixelsPerUnit;

                    var v = new Vector2[4];
                    var u = new Vector2[4];
                    // v holds four x and four y edges: the padded outer edge and the inner edge
                    // past the border on each side. Example: a 100x40 rect at the origin with
                    // 10-unit borders and no padding gives x edges 0, 10, 90, 100 and y edges 0,
                    // 10, 30, 40.
                    v[0] = new Vector2(padding.x, padding.y);
                    v[3] = new Vector2(rect.width - padding.z, rect.height - padding.w);

                    v[1].x = border.x;
                    v[1].y = border.y;

                    v[2].x = rect.width - border.z;
                    v[2].y = rect.height - border.w;

                    // The edges were measured from the rect's corner, so adding rect.x and rect.y
                    // moves them into local space.
                    for (int i = 0; i < 4; ++i)
                    {
                        v[i].x += rect.x;
                        v[i].y += rect.y;
                    }

                    u[0] = new Vector2(outer.x, outer.y);
                    u[1] = new Vector2(inner.x, inner.y);
                    u[2] = new Vector2(inner.z, inner.w);
                    u[3] = new Vector2(outer.z, outer.w);

                    // One template vertex carries the color. AddQuad receives it by value, since
                    // UIVertex is a struct, so the template is never changed.
                    var uiv = UIVertex.simpleVert;
                    uiv.color = this.color;

                    // Three columns by three rows give nine quads (corners, edges and the
                    // stretched middle), each pairing position edges with the matching UV edges.
                    for (int x = 0; x < 3; ++x)
                    {
                        int x2 = x + 1;

                        for (int y = 0; y < 3; ++y)
                        {
                            int y2 = y + 1;

                            AddQuad(vbo, uiv,
                                new Vector2(v[x].x, v[y].y),
                                new Vector2(v[x2].x, v[y2].y),
                                new Vector2(u[x].x, u[y].y),
                                new Vector2(u[x2].x, u[y2].y));
                        }
                    }
                }
            }
        }

        Vector4 GetAdjustedBorders(Vector4 border, Rect rect)
        {
            for (int axis = 0; axis <= 1; axis++)
            {
                // Axis 0 adds left and right, and axis 1 adds bottom and top. If the rect is
                // smaller than that sum, both borders shrink by the same ratio: a height of 30
                // with borders 20 and 20 gives 0.75, so 15 each. The nonzero check keeps the
                // division off zero.
                float combinedBorders = border[axis] + border[axis + 2];
                if (rect.size[axis] < combinedBorders && combinedBorders != 0)
                {
                    float borderScaleRatio = rect.size[axis] / combinedBorders;
                    border[axis] *= borderScaleRatio;
                    border[axis + 2] *= borderScaleRatio;
                }
            }
            return border;
        }

        void AddQuad(System.Collections.Generic.List<UIVertex> vbo, UIVertex v, Vector2 posMin, Vector2 posMax, Vector2 uvMin, Vector2 uvMax)
        {
            // Vertices go min-min, min-max, max-max, max-min, the order in which OnPopulateMesh
            // hands them to AddUIVertexQuad.
            v.position = new Vector3(posMin.x, posMin.y, 0);
            v.uv0 = new Vector2(uvMin.x, uvMin.y);
            vbo.Add(v);

            v.position = new Vector3(posMin.x, posMax.y, 0);
            v.uv0 = new Vector2(uvMin.x, uvMax.y);
            vbo.Add(v);

            v.position = new Vector3(posMax.x, posMax.y, 0);
            v.uv0 = new Vector2(uvMax.x, uvMax.y);
            vbo.Add(v);

            v.position = new Vector3(posMax.x, posMin.y, 0);
            v.uv0 = new Vector2(uvMax.x, uvMin.y);
            vbo.Add(v);
        }
    }
}
