namespace Widgets {
    using Game;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Image with one sprite per brand; shows the active brand's sprite (Calvirel unless the
    /// override flag is set in the inspector), filled up to FillAmount.
    /// </summary>
    public class BrandedImage : MaskableGraphic {
        [SerializeField]
        private Sprite _spriteRalrelia;
        [SerializeField]
        private Sprite _spriteCalvirel;
        [SerializeField]
        private Brand _overridedBrand;
        [SerializeField]
        private bool _overrideBrand;
        [SerializeField]
        private float _fillAmount = 1f;

        private bool IsRalrelia {
            get { return (_overrideBrand ? _overridedBrand : Brand.Calvirel) == Brand.Ralrelia; }
        }

        public Sprite SpriteRalrelia {
            get { return _spriteRalrelia; }
            set {
                _spriteRalrelia = value;
                SetAllDirty();
            }
        }

        public Sprite SpriteCalvirel {
            get { return _spriteCalvirel; }
            set {
                _spriteCalvirel = value;
                SetAllDirty();
            }
        }

        /// <summary>
        /// The active brand's sprite; setting it replaces that brand's sprite only.
        /// </summary>
        public Sprite Sprite {
            get { return IsRalrelia ? _spriteRalrelia : _spriteCalvirel; }
            set {
                if (IsRalrelia)
                    SpriteRalrelia = value;
                else
                    SpriteCalvirel = value;
            }
        }

        /// <summary>
        /// Shown part of the image, 0..1.
        /// </summary>
        public float FillAmount {
            get { return _fillAmount; }
            set {
                _fillAmount = Mathf.Clamp01(value);
                SetVerticesDirty();
            }
        }

        public override Texture mainTexture {
            get { return Sprite != null ? Sprite.texture : s_WhiteTexture; }
        }
    }
}
