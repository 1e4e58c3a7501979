/*
 * Places an overlay on a board tile that plays flash and multiplier clips on a legacy Animation
 * component, while fading the tile's TilePainter from transparent to opaque. Setup must run first,
 * because it parents the overlay to the tile, hides the multiplier icon and captures the
 * TilePainter used by the fade. StopAllAnimations and OnDestroy both restore the tile's alpha to 1
 * so it is not left see-through.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Widgets
{
    public class FlashAnimation : MonoBehaviour, ILoggable
    {
        //----- Fields -----

        public Image Flash;
        /// <summary>
        /// Invoked by SendCallback to tell listeners the animation has finished.
        /// </summary>
        public UnityEvent AnimationComplete;
        public TilePainter _tilePainter;
        [SerializeField]
        private Sprite _letterX2Sprite;
        [SerializeField]
        private Sprite _letterX3Sprite;
        [SerializeField]
        private Sprite _wordX2Sprite;
        [SerializeField]
        private Sprite _wordX3Sprite;
        [SerializeField]
        private Image _multiplyerIcon;
        [SerializeField]
        private Animation _animation;
        /// <summary>
        /// Length in seconds of the tile fade started by both multiplier animations.
        /// </summary>
        public float TileFadeInDuration = 1;

        public void AnimateFlash()
        {
            _animation.Play("Flash");
        }

        public void AnimateSecondFlash()
        {
            _animation.Play("Flash");
        }

        public void AnimateWordMultiplier(int multiplier, bool leftSided)
        {
            // A multiplier of 2 picks the ×2 word sprite, and any other value picks ×3; leftSided
            // selects the left-hand clip.
            _multiplyerIcon.overrideSprite = (multiplier == 2) ? _wordX2Sprite : _wordX3Sprite;
            StartCoroutine(FadeInTile(TileFadeInDuration));
            _animation.Play(leftSided ? "DoubleWordFlashLeft" : "DoubleWordFlash");
        }

        public void AnimateLetterMultiplier(int multiplier, bool leftSided)
        {
            // Same choice with the letter sprites; the clips played are the same as for word
            // multipliers.
            _multiplyerIcon.overrideSprite = (multiplier == 2) ? _letterX2Sprite : _letterX3Sprite;
            StartCoroutine(FadeInTile(TileFadeInDuration));
            _animation.Play(leftSided ? "DoubleWordFlashLeft" : "DoubleWordFlash");
        }

        public void StopAllAnimations()
        {
            _animation.Stop();
            Color tileColor = _tilePainter.color;
            tileColor.a = 1;
            _tilePainter.color = tileColor;
        }

        public void SendCallback()
        {
            AnimationComplete.Invoke();
        }

        public void Setup(Tile tile)
        {
            // SetParent keeps the world position here, so afterwards the layout of the tile's
            // FlashAnimationPrefab is copied over and the scale reset to one.
            transform.SetParent(tile.transform);
            _multiplyerIcon.gameObject.SetActive(false);
            _tilePainter = tile.GetComponent<TilePainter>();

            RectTransform originalRectTransf = tile.FlashAnimationPrefab.GetComponent<RectTransform>();
            RectTransform newRectTransf = this.GetComponent<RectTransform>();
            newRectTransf.localPosition = originalRectTransf.localPosition;
            newRectTransf.offsetMax = originalRectTransf.offsetMax;
            newRectTransf.offsetMin = originalRectTransf.offsetMin;
            newRectTransf.localScale = Vector3.one;
        }

        /// <summary>
        /// Raises the alpha linearly: with a duration of 1 and 0.25 s frames it reads 0.25, 0.5,
        /// 0.75, 1. Forcing 1 after the loop also covers a duration of 0 or less, where the loop
        /// never runs.
        /// </summary>
        private IEnumerator FadeInTile(float duration)
        {
            float currentTime = 0;
            Color tmpColor = _tilePainter.color;

            while (currentTime < duration)
            {
                currentTime += Time.deltaTime;
                tmpColor.a = Mathf.Lerp(0, 1, currentTime / duration);
                _tilePainter.color = tmpColor;
                yield return null;
            }

            tmpColor.a = 1;
            _tilePainter.color = tmpColor;
        }

        void OnDestroy()
        {
            if (_tilePainter != null)
            {
                Color c = _tilePainter.color;
                c.a = 1;
                _tilePainter.color = c;
            }
        }

    }
}
