/*
 * Draws an avatar as a UI graphic: either a user sprite as one quad, or a background tile plus a
 * letter tile from the active AvatarStyle. The style comes from an explicit override, or else from
 * the brand. The brand is Calvirel unless _overrideBrand is set. SetName turns a user name into an
 * upper-case first letter and a TileId. Setters call SetAllDirty when a change can alter the
 * image, so the mesh is rebuilt in OnPopulateMesh and mainTexture is read again.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Game;

namespace Widgets
{
    public class AvatarPainter : MaskableGraphic
    {
        [SerializeField]
        Sprite _sprite;
        /// <summary>
        /// First letter of the name given to SetName, or ' ' for an empty name.
        /// </summary>
        [SerializeField]
        private char _letter;
        RectTransform _rectTransform;
        [SerializeField]
        private AvatarStyle _ralreliaStyle;
        [SerializeField]
        private AvatarStyle _calvirelStyle;
        [NonSerialized]
        private AvatarStyle _overrideStyle;
        [SerializeField]
        Brand _overridedBrand;
        [SerializeField]
        bool _overrideBrand = false;
        /// <summary>
        /// Index passed to AvatarStyle.GetLetterDrawInfo; SetName derives it from the letter
        /// through LetterDefines.GetLetterSpriteIndex.
        /// </summary>
        [SerializeField]
        private int _tileId = 0;
        [SerializeField]
        private TileBackgroundType _backgroundType;

        public bool IsRalrelia
        {
            get
            {
                // Without an override the brand is always Calvirel.
                return (_overrideBrand ? _overridedBrand : Brand.Calvirel) == Brand.Ralrelia;
            }
        }

        public bool IsCalvirel
        {
            get
            {
                // Not simply the opposite of IsRalrelia: an overriding brand that is neither
                // leaves both false, and AvatarStyle then has no brand style.
                return (_overrideBrand ? _overridedBrand : Brand.Calvirel) == Brand.Calvirel;
            }
        }

        public bool IsSpriteSet
        {
            get
            {
                return _sprite != null;
            }
        }

        public RectTransform RectTransform
        {
            get
            {
                if (_rectTransform == null)
                {
                    _rectTransform = GetComponent<RectTransform>();
                }
                return _rectTransform;
            }
        }
        public void SetName(string userName)
        {
            if(string.IsNullOrEmpty(userName))
            {
                _letter = ' ';
            }
            else
            {
                // The name is localized, then all spaces are removed so a leading space never
                // becomes the letter; a name of only spaces falls back to ' '.
                userName = StringManager.Instance.Localize(userName, true).Replace(" ", string.Empty);
                _letter = userName.Length == 0 ? ' ' : userName.ToUpper()[0];
            }

            // Going through the TileId setter marks the graphic dirty when the index changes.
            TileId = Utils.LetterDefines.GetLetterSpriteIndex(_letter);
        }

        public Sprite Sprite
        {
            get
            {
                return _sprite;
            }
            set
            {
                // SetClass reports whether the reference changed; a rebuild is requested only
                // then.
                if (SetPropertyUtility.SetClass(ref _sprite, value))
                {
                    SetAllDirty();
                }
            }
        }

        /// <summary>
        /// Order: override style, then Ralrelia style, then Calvirel style. It is null when an
        /// overriding brand is neither; then nothing is drawn, and without a sprite mainTexture
        /// falls back to white.
        /// </summary>
        public AvatarStyle AvatarStyle
        {
            get
            {
                if (_overrideStyle != null)
                {
                    return _overrideStyle;
                }

                if (IsRalrelia)
                {
                    return _ralreliaStyle;
                }

                if(IsCalvirel)
                {
                    return _calvirelStyle;
                }

                return null;
            }

            set
            {
                if(SetPropertyUtility.SetClass(ref _overrideStyle, value))
                {
                    SetAllDirty();
                }
            }
        }

        public AvatarStyle RalreliaStyle
        {
            get
            {
                return _ralreliaStyle;
            }
            set
            {
                if (SetPropertyUtility.SetClass(ref _ralreliaStyle, value))
                {
                    // Rebuilds only when this brand is the one in use; an override style, if set,
                    // still takes precedence.
                    if (IsRalrelia)
                    {
                        SetAllDirty();
                    }
                }
            }
        }

        public AvatarStyle CalvirelStyle
        {
            get
            {
                return _calvirelStyle;
            }
            set
            {
                if (SetPropertyUtility.SetClass(ref _calvirelStyle, value))
                {
                    if (IsCalvirel)
                    {
                        SetAllDirty();
                    }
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
                _overrideBrand = value;
                // With Calvirel as the overridden brand, toggling the override can't change the
                // resolved brand, because Calvirel is also the default, so no rebuild is needed.
                if(_overridedBrand != Brand.Calvirel)
                {
                    SetAllDirty();
                }
            }
        }

        public Brand OverridedBrand
        {
            get
            {
                return _overridedBrand;
            }
            set
            {
                if(SetPropertyUtility.SetStruct(ref _overridedBrand, value))
                {
                    if(OverrideBrand)
                    {
                        SetAllDirty();
                    }
                }
            }
        }

        public TileBackgroundType BackgroundType
        {
            get
            {
                return _backgroundType;
            }
            set
            {
                if (SetPropertyUtility.SetStruct(ref _backgroundType, value))
                {
                    SetAllDirty();
                }
            }
        }

        public int TileId
        {
            get
            {
                return _tileId;
            }
            set
            {
                if (SetPropertyUtility.SetStruct(ref _tileId, value))
                {
                    SetAllDirty();
                }
            }
        }

        public override Texture mainTexture
        {
            get
            {
                if(IsSpriteSet)
                {
                    // A sprite without a texture, or no resolved style, falls back to Graphic's
                    // white texture.
                    return Sprite.texture == null ? s_WhiteTexture : Sprite.texture;
                }
                return AvatarStyle == null ? s_WhiteTexture : AvatarStyle.Texture;
            }
        }

        void FillVBO(List<UIVertex> vbo)
        {
            // With no resolved style nothing is added, even when a sprite is set.
            if(AvatarStyle != null)
            {
                Draw(vbo);
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            List<UIVertex> vbo = new List<UIVertex>();
            FillVBO(vbo);
            vh.Clear();
            UIVertex[] array = new UIVertex[4];
            // Draw emits four vertices per quad: one quad for a sprite, or up to two (background,
            // then letter) otherwise.
            for (int i = 0; i < vbo.Count; i += 4)
            {
                vbo.CopyTo(i, array, 0, 4);
                vh.AddUIVertexQuad(array);
            }
        }

        Rect GetDrawRect()
        {
            return rectTransform.rect;
        }

        void Draw(List<UIVertex> vbo)
        {
            if(IsSpriteSet)
            {
                DrawSprite(vbo);
            }
            else
            {   
                DrawBackground(vbo);
                DrawLetter(vbo);
            }
        }

        /// <summary>
        /// Calculate position of simple image(Image):
        ///     0.x, 0.y = padding.x;
        ///     0.z, 0.w = sprite.width - padding.z;//right
        ///     1.x, 1.y = sprite.height - padding.w;
        ///     1.z, 1.w = padding.y;//top
        /// </summary>
        Vector4 GetDrawingDimensions()
        {
            // Only reached from DrawSprite, so Sprite is set here. E.g. a 100x100 sprite with 10
            // px left and right padding over a rect starting at x -50, width 100, spans x -40 to
            // 40.
            var padding = Sprite == null ? Vector4.zero : UnityEngine.Sprites.DataUtility.GetPadding(Sprite);
            var size = Sprite == null ? Vector2.zero : new Vector2(Sprite.rect.width, Sprite.rect.height);

            Rect r = GetDrawRect();
            int spriteW = Mathf.RoundToInt(size.x);
            int spriteH = Mathf.RoundToInt(size.y);

            Vector4 v = new Vector4(
                    padding.x / spriteW,
                    padding.y / spriteH,
                    (spriteW - padding.z) / spriteW,
                    (spriteH - padding.w) / spriteH);

            v = new Vector4(r.x + r.width * v.x, r.y + r.height * v.y, r.x + r.width * v.z, r.y + r.height * v.w);

            return v;
        }

        /// <summary>
        /// Draws user sprite in 2 triangles
        /// </summary>
        void DrawSprite(List<UIVertex> vbo)
        {
            UIVertex v = UIVertex.simpleVert;
            v.color = color;

            var vDraw = GetDrawingDimensions();
            var uv = (Sprite != null) ? UnityEngine.Sprites.DataUtility.GetOuterUV(Sprite) : Vector4.zero;

            v.position = new Vector3(vDraw.x, vDraw.y);
            v.uv0 = new Vector2(uv.x, uv.y);
            vbo.Add(v);

            v.position = new Vector3(vDraw.x, vDraw.w);
            v.uv0 = new Vector2(uv.x, uv.w);
            vbo.Add(v);

            v.position = new Vector3(vDraw.z, vDraw.w);
            v.uv0 = new Vector2(uv.z, uv.w);
            vbo.Add(v);

            v.position = new Vector3(vDraw.z, vDraw.y);
            v.uv0 = new Vector2(uv.z, uv.y);
            vbo.Add(v);
        }

        void DrawBackground(List<UIVertex> vbo)
        {
            Rect drawRect = GetDrawRect();
            // Draw info is requested for the current rect size; Pos0 and Pos1 are offsets from its
            // bottom-left corner, and a null info skips the quad.
            TileElementDrawInfo info = AvatarStyle.GetBackgroundDrawInfo(_backgroundType, new Vector2(drawRect.width, drawRect.height));
            if (info != null)
            {
                UIVertex v = UIVertex.simpleVert;
                v.color = color;
                AddQuad(vbo, v, drawRect.min + info.Pos0, drawRect.min + info.Pos1, info.UV0, info.UV1);
            }
        }

        void DrawLetter(List<UIVertex> vbo)
        {
            Rect drawRect = GetDrawRect();

            // The glyph comes from _tileId, so changes through SetName or TileId pick a different
            // letter tile.
            TileElementDrawInfo info = AvatarStyle.GetLetterDrawInfo(_tileId, new Vector2(drawRect.width, drawRect.height));
            if (info != null)
            {
                UIVertex v = UIVertex.simpleVert;
                v.color = color;
                AddQuad(vbo, v, drawRect.min + info.Pos0, drawRect.min + info.Pos1, info.UV0, info.UV1);
            }
        }

        /// <summary>
        /// Vertices go bottom-left, top-left, top-right, bottom-right at z 0, the order
        /// AddUIVertexQuad turns into two triangles; DrawSprite uses the same order.
        /// </summary>
        void AddQuad(List<UIVertex> vbo, UIVertex v, Vector2 posMin, Vector2 posMax, Vector2 uvMin, Vector2 uvMax)
        {
            v.position = new Vector3(posMin.x, posMin.y, 0f);
            v.uv0 = new Vector2(uvMin.x, uvMin.y);
            vbo.Add(v);

            v.position = new Vector3(posMin.x, posMax.y, 0f);
            v.uv0 = new Vector2(uvMin.x, uvMax.y);
            vbo.Add(v);

            v.position = new Vector3(posMax.x, posMax.y, 0f);
            v.uv0 = new Vector2(uvMax.x, uvMax.y);
            vbo.Add(v);

            v.position = new Vector3(posMax.x, posMin.y, 0f);
            v.uv0 = new Vector2(uvMax.x, uvMin.y);
            vbo.Add(v);
        }
    }
}
