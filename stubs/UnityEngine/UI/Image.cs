// Stand-in for the Unity engine (host program): UnityEngine.UI.Image — sprite, type and fill settings as data; the mesh is one quad over the rect.
using System;

namespace UnityEngine.UI
{
    public partial class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private float m_FillAmount = 1.0f;
        [SerializeField] private bool m_FillClockwise = true;

        protected Image()
        {
            useLegacyMeshGeneration = false;
        }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (SetPropertyUtility.SetClass(ref m_Sprite, value))
                    SetAllDirty();
            }
        }

        /// <summary>Shown instead of sprite while set; reading it gives sprite when none is set.</summary>
        public Sprite overrideSprite
        {
            get { return m_OverrideSprite == null ? sprite : m_OverrideSprite; }
            set
            {
                if (SetPropertyUtility.SetClass(ref m_OverrideSprite, value))
                    SetAllDirty();
            }
        }

        public Type type
        {
            get { return m_Type; }
            set
            {
                if (SetPropertyUtility.SetStruct(ref m_Type, value))
                    SetVerticesDirty();
            }
        }

        public bool fillCenter
        {
            get { return m_FillCenter; }
            set
            {
                if (SetPropertyUtility.SetStruct(ref m_FillCenter, value))
                    SetVerticesDirty();
            }
        }

        /// <summary>Kept within 0..1.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set
            {
                if (SetPropertyUtility.SetStruct(ref m_FillAmount, Mathf.Clamp01(value)))
                    SetVerticesDirty();
            }
        }

        public bool fillClockwise
        {
            get { return m_FillClockwise; }
            set
            {
                if (SetPropertyUtility.SetStruct(ref m_FillClockwise, value))
                    SetVerticesDirty();
            }
        }

        public override Texture mainTexture
        {
            get
            {
                var s = overrideSprite;
                if (s == null)
                {
                    if (material != null && material.mainTexture != null)
                        return material.mainTexture;
                    return s_WhiteTexture;
                }
                return s.texture;
            }
        }

        public bool hasBorder
        {
            get
            {
                var s = overrideSprite;
                if (s == null)
                    return false;
                Vector4 b = s.border;
                return b.x != 0 || b.y != 0 || b.z != 0 || b.w != 0;
            }
        }

        /// <summary>Sprite pixels per unit over the canvas reference pixels per unit (100 each by default).</summary>
        public float pixelsPerUnit
        {
            get
            {
                float spritePixelsPerUnit = 100;
                if (sprite != null)
                    spritePixelsPerUnit = sprite.pixelsPerUnit;

                float referencePixelsPerUnit = 100;
                var c = canvas;
                if (c != null)
                    referencePixelsPerUnit = c.referencePixelsPerUnit;

                if (spritePixelsPerUnit <= 0 || referencePixelsPerUnit <= 0)
                    return 1;
                return spritePixelsPerUnit / referencePixelsPerUnit;
            }
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        public virtual float minWidth { get { return 0; } }

        public virtual float preferredWidth
        {
            get
            {
                var s = overrideSprite;
                // This stub ignores type. For Sliced and Tiled, Unity gives the sprite's border
                // size here instead of its full rect.
                return s == null ? 0 : s.rect.width / pixelsPerUnit;
            }
        }

        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minHeight { get { return 0; } }

        public virtual float preferredHeight
        {
            get
            {
                var s = overrideSprite;
                return s == null ? 0 : s.rect.height / pixelsPerUnit;
            }
        }

        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 0; } }
    }
}
