using System.Collections.Generic;
using UnityEngine;

namespace Widgets {
    /// <summary>
    /// Picks the sprite list for the active brand; the brand is Calvirel unless the override flag is
    /// set in the inspector.
    /// </summary>
    public class BrandedImageSequence : ImageSequence {
        [SerializeField] private bool _repeat;
        [SerializeField] private List<Sprite> _spriteSequenceRalrelia;
        [SerializeField] private List<Sprite> _spriteSequenceCalvirel;
        [SerializeField] private Game.Brand _overridedBrand;
        [SerializeField] private bool _overrideBrand;
        [SerializeField] private float _fps = 30;

        private bool IsRalrelia {
            get {
                var brand = _overrideBrand ? _overridedBrand : Game.Brand.Calvirel;
                return brand == Game.Brand.Ralrelia;
            }
        }

        private bool IsCalvirel {
            get {
                var brand = _overrideBrand ? _overridedBrand : Game.Brand.Calvirel;
                return brand == Game.Brand.Calvirel;
            }
        }

        /// <summary>
        /// Returns an empty list when the chosen brand is neither Ralrelia nor Calvirel, so callers
        /// never receive null from this method.
        /// </summary>
        public override List<Sprite> GetSpriteSequence() {
            if (IsRalrelia) {
                return _spriteSequenceRalrelia;
            }
            if (IsCalvirel) {
                return _spriteSequenceCalvirel;
            }
            return new List<Sprite>();
        }

        public override float GetFPS() {
            return _fps;
        }

        public override bool GetRepeatable() {
            return _repeat;
        }
    }
}
