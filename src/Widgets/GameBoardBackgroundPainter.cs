/*
 * Draws the frame around the board as a UI graphic: the area between its own rect and BoardWiget's
 * rect is filled with up to four trapezoids textured by the BoardStyle gradient. Without gradient
 * info it draws one plain white quad over its whole rect. While enabled it listens to the
 * ThemeManager and takes each theme's board style. Update compares the current rects with the ones
 * cached at the last mesh build and redraws when either changes.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;
using Game;

namespace Widgets
{
    public class GameBoardBackgroundPainter : MaskableGraphic, IThemeManagerListener
    {
        [SerializeField]
        private BoardStyle _boardStyle;

        public RectTransform BoardWiget;

        /// <summary>
        /// Setting the style recomputes the gradient info and marks the graphic dirty, so mesh and
        /// material are rebuilt.
        /// </summary>
        public BoardStyle BoardStyle
        {
            get
            {
                return _boardStyle;
            }
            set
            {
                _boardStyle = value;
                UpdateGradientInfo();
                SetAllDirty();
            }
        }
        public override Texture mainTexture
        {
            get
            {
                // UpdateGradientInfo leaves _gradientInfo null whenever the style is null, so the
                // style's texture is read only when a style exists.
                return (_gradientInfo == null) ? s_WhiteTexture : _boardStyle.Texture;
            }
        }

        [NonSerialized]
        private Rect _childRect;
        [NonSerialized]
        private Rect _drawRect;
        /// <summary>
        /// Not serialized, so it is null after loading until OnEnable or a style change rebuilds
        /// it.
        /// </summary>
        [NonSerialized]
        private BoardElementDrawInfo _gradientInfo = null;

        private void UpdateGradientInfo()
        {
            _gradientInfo = (_boardStyle == null) ? null : _boardStyle.GetGradientDrawInfo();
        }

        /// <summary>
        /// Without a BoardWiget this is an empty rect at the origin.
        /// </summary>
        private Rect GetChildRect()
        {
            if (BoardWiget != null)
            {
                return rectTransform.GetTransformedLocalRect(BoardWiget);
            }
            return new Rect();
        }
        private Rect GetDrawRect()
        {
            return rectTransform.rect;
        }

        /// <summary>
        /// Assigning only on a real change avoids a needless mesh rebuild.
        /// </summary>
        public void ThemeChanged(Theme newTheme)
        {
            if (newTheme.BoardStyle != BoardStyle)
                BoardStyle = newTheme.BoardStyle;
        }

        private void AddVertex(List<UIVertex> vbo, Vector2 pos, Vector2 uv)
        {
            UIVertex vert = UIVertex.simpleVert;
            vert.color = Color.white;
            vert.position = pos;
            vert.uv0 = uv;
            vbo.Add(vert);
        }

        /// <summary>
        /// Emits vertices in groups of four, one quad per group. In each side's quad the outer
        /// corners get UV1 and UV0 and the inner corners UV3 and UV2, so the gradient runs inward.
        /// A side is drawn only if the child rect does not pass the draw rect on that side, and
        /// inner corners are clamped to the draw rect. Example: a draw rect of x −50..50, y −60..60
        /// and a child of x −40..40, y −40..40 give four trapezoids. A child of x −70..70 drops the
        /// left and right quads and clamps the top and bottom ones to x −50..50.
        /// </summary>
        private void FillVBO(List<UIVertex> vbo)
        {
            Rect drawRect = GetDrawRect();
            Rect childRect = GetChildRect();

            if (_gradientInfo == null)
            {
                AddVertex(vbo, new Vector2(drawRect.xMin, drawRect.yMin), Vector2.zero);
                AddVertex(vbo, new Vector2(drawRect.xMin, drawRect.yMax), Vector2.zero);
                AddVertex(vbo, new Vector2(drawRect.xMax, drawRect.yMax), Vector2.zero);
                AddVertex(vbo, new Vector2(drawRect.xMax, drawRect.yMin), Vector2.zero);
            }
            else
            {
                //top
                if ((childRect.yMax - drawRect.yMax) <= Mathf.Epsilon)
                {
                    AddVertex(vbo, new Vector2(drawRect.xMax, drawRect.yMax), _gradientInfo.UV1);
                    AddVertex(vbo, new Vector2(drawRect.xMin, drawRect.yMax), _gradientInfo.UV0);
                    AddVertex(vbo, new Vector2(Mathf.Max(drawRect.xMin, childRect.xMin), childRect.yMax), _gradientInfo.UV3);
                    AddVertex(vbo, new Vector2(Mathf.Min(drawRect.xMax, childRect.xMax), childRect.yMax), _gradientInfo.UV2);
                }
                //bottom
                if ((drawRect.yMin - childRect.yMin) <= Mathf.Epsilon)
                {
                    AddVertex(vbo, new Vector2(drawRect.xMin, drawRect.yMin), _gradientInfo.UV1);
                    AddVertex(vbo, new Vector2(drawRect.xMax, drawRect.yMin), _gradientInfo.UV0);
                    AddVertex(vbo, new Vector2(Mathf.Min(drawRect.xMax, childRect.xMax), childRect.yMin), _gradientInfo.UV3);
                    AddVertex(vbo, new Vector2(Mathf.Max(drawRect.xMin, childRect.xMin), childRect.yMin), _gradientInfo.UV2);
                }

                //left
                if ((drawRect.xMin - childRect.xMin) <= Mathf.Epsilon)
                {
                    AddVertex(vbo, new Vector2(drawRect.xMin, drawRect.yMax), _gradientInfo.UV1);
                    AddVertex(vbo, new Vector2(drawRect.xMin, drawRect.yMin), _gradientInfo.UV0);
                    AddVertex(vbo, new Vector2(childRect.xMin, Mathf.Max(drawRect.yMin, childRect.yMin)), _gradientInfo.UV3);
                    AddVertex(vbo, new Vector2(childRect.xMin, Mathf.Min(drawRect.yMax, childRect.yMax)), _gradientInfo.UV2);
                }
                //right
                if ((childRect.xMax - drawRect.xMax) <= Mathf.Epsilon)
                {
                    AddVertex(vbo, new Vector2(drawRect.xMax, drawRect.yMin), _gradientInfo.UV1);
                    AddVertex(vbo, new Vector2(drawRect.xMax, drawRect.yMax), _gradientInfo.UV0);
                    AddVertex(vbo, new Vector2(childRect.xMax, Mathf.Min(drawRect.yMax, childRect.yMax)), _gradientInfo.UV3);
                    AddVertex(vbo, new Vector2(childRect.xMax, Mathf.Max(drawRect.yMin, childRect.yMin)), _gradientInfo.UV2);
                }
            }
            // Cached so Update can detect geometry changes since this mesh was built.
            _drawRect = drawRect;
            _childRect = childRect;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            List<UIVertex> vbo = new List<UIVertex>();
            FillVBO(vbo);

            vh.Clear();

            // Holds the four corners of one quad at a time.
            UIVertex[] triangle = new UIVertex[4];
            for (Int32 i = 0; i < vbo.Count; i += 4)
            {
                vbo.CopyTo(i, triangle, 0, 4);
                vh.AddUIVertexQuad(triangle);
            }
        }

        /// <summary>
        /// Registers with the theme manager if one exists and rebuilds the gradient info, which is
        /// empty after loading.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            ThemeManager thm = Singleton<ThemeManager>.Instance;
            if (thm != null)
            {
                thm.AddListener(this);
            }
            UpdateGradientInfo();
            SetAllDirty();
        }

        protected virtual void Update()
        {
            Rect drawRect = GetDrawRect();
            Rect childRect = GetChildRect();
            // The comparison is exact, so any change in either rect triggers a rebuild.
            if (drawRect != _drawRect || childRect != _childRect)
                SetAllDirty();
        }

        /// <summary>
        /// Unregisters so a disabled painter no longer receives theme changes.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            ThemeManager thm = Singleton<ThemeManager>.Instance;
            if (thm != null)
            {
                thm.RemoveListener(this);
            }
        }
    }
}
