/*
 * Draws a tile as a UI graphic made of quads cut from a TileStyle texture atlas. The background is
 * drawn first, then the letter and score when a tile is linked. Every property setter calls
 * SetAllDirty, so Unity rebuilds the mesh through OnPopulateMesh. That method collects vertices
 * four per quad into a list and hands each group to VertexHelper. While enabled the painter
 * follows ThemeManager and takes each new theme's TileStyle.
 */
using System.Collections.Generic;
using Game;
using Elements;
using UnityEngine;
using UnityEngine.UI;

namespace Widgets
{
    public class TilePainter : MaskableGraphic, IThemeManagerListener
    {
        [SerializeField]
        private TileStyle _tileStyle;
        
        /// <summary>
        /// With no link, only the background is drawn.
        /// </summary>
        private ITileProxy _tileLink;

        public ITileProxy TileLink
        {
            get
            {
                return _tileLink;
            }
            set
            {
                _tileLink = value;
                SetAllDirty();
            }
        }

        public TileStyle TileStyle
        {
            get
            {
                return _tileStyle;
            }
            set
            {
                _tileStyle = value;
                SetAllDirty();
            }
        }

        [SerializeField]
        private TileBackgroundType _backgroundType;
        public TileBackgroundType BackgroundType
        {
            get
            {
                return _backgroundType;
            }
            set
            {
                _backgroundType = value;
                SetAllDirty();
            }
        }

        [System.NonSerialized]
        private bool _translucent = false;
        [SerializeField]
        private Color _translucentColor = new Color(1, 1, 1, 0.77f);
        public Color TranslucentColor
        {
            get
            {
                return _translucentColor;
            }
            set
            {
                _translucentColor = value;
                SetAllDirty();
            }
        }

        public bool IsTranslucent
        {
            get
            {
                return _translucent;
            }
            set
            {
                _translucent = value;
                SetAllDirty();
            }
        }
        
        public override Texture mainTexture
        {
            get
            {
                // Unity binds this texture to the mesh; without a style it falls back to the
                // built-in white texture.
                return _tileStyle == null ? s_WhiteTexture : _tileStyle.Texture;
            }
        }

        private void FillVBO(List<UIVertex> vbo)
        {
            // Without a style the list stays empty and the mesh below is only cleared.
            if(_tileStyle != null)
            {
                Draw(vbo);
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            List<UIVertex> vbo = new List<UIVertex>();
            FillVBO(vbo);
            vh.Clear();

            UIVertex[] quad = new UIVertex[4];
            // Every Draw* step adds exactly four vertices through AddQuad, so the list splits into
            // whole quads.
            for(int i = 0; i < vbo.Count; i+=4)
            {
                vbo.CopyTo(i, quad, 0, 4);
                vh.AddUIVertexQuad(quad);
            }
        }

        private Rect GetDrawRect()
        {
            return rectTransform.rect;
        }

        private void Draw(List<UIVertex> vbo)
        {
            // Quads added later are drawn over earlier ones, so the letter and score sit above the
            // background.
            DrawBackground(vbo);
            if(_tileLink != null)
            {
                DrawLetter(vbo, _tileLink);
                DrawScore(vbo, _tileLink);
            }
        }

        private void DrawBackground(List<UIVertex> vbo)
        {
            Rect rect = GetDrawRect();
            // Passing the rect size makes the style return pixel offsets. These are added to
            // rect.min because a RectTransform rect is relative to its pivot.
            TileElementDrawInfo drawInfo = _tileStyle.GetBackgroundDrawInfo(_backgroundType, new Vector2(rect.width, rect.height));
            
            if(drawInfo != null)
            {
                var v = UIVertex.simpleVert;
                // The translucent colour replaces the graphic's colour rather than tinting it.
                v.color = _translucent ? TranslucentColor : color;
                AddQuad(vbo, v, rect.min + drawInfo.Pos0, rect.min + drawInfo.Pos1, drawInfo.UV0, drawInfo.UV1);
            }
        }

        private void DrawScore(List<UIVertex> vbo, ITileProxy tile)
        {
            Rect rect = GetDrawRect();
            // The score element is chosen by the tile's value; if none matches, null is returned
            // and no quad is added.
            TileElementDrawInfo drawInfo = _tileStyle.GetScoreDrawInfo(tile.Value, new Vector2(rect.width, rect.height));
            
            if(drawInfo != null)
            {
                var v = UIVertex.simpleVert;
                v.color = _translucent ? TranslucentColor : color;
                AddQuad(vbo, v, rect.min + drawInfo.Pos0, rect.min + drawInfo.Pos1, drawInfo.UV0, drawInfo.UV1);
            }
        }
        
        private void DrawLetter(List<UIVertex> vbo, ITileProxy tile)
        {
            Rect rect = GetDrawRect();
            // The joker flag selects the Joker or Letter variant of the glyph.
            TileElementDrawInfo drawInfo = _tileStyle.GetLetterDrawInfo(tile.Letter, tile.IsJoker, new Vector2(rect.width, rect.height));
            
            if(drawInfo != null)
            {
                var v = UIVertex.simpleVert;
                v.color = _translucent ? TranslucentColor : color;
                AddQuad(vbo, v, rect.min + drawInfo.Pos0, rect.min + drawInfo.Pos1, drawInfo.UV0, drawInfo.UV1);
            }
        }

        private void AddQuad(List<UIVertex> vbo, UIVertex v, Vector2 posMin, Vector2 posMax, Vector2 uvMin, Vector2 uvMax)
        {
            // The corners go bottom-left, top-left, top-right, bottom-right, the winding that
            // AddUIVertexQuad splits into two triangles.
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
        public void ThemeChanged(Theme newTheme)
        {
            // Goes through the property setter so the mesh is rebuilt with the new style.
            TileStyle = newTheme.TileStyle;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (ThemeManager.Instance != null)
            {
                ThemeManager.Instance.AddListener(this);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (ThemeManager.Instance != null)
            {
                ThemeManager.Instance.RemoveListener(this);
            }
        }
    }
}
