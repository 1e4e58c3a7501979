/*
 * While enabled, animates an Image's fill back and forth between 0 and 1, using fillClockwise as
 * the direction: clockwise grows the fill and counter-clockwise shrinks it. Disabling resets the
 * Image to full and counter-clockwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Widgets
{
    public class ImageFillAnimation : UIBehaviour
    {
        [SerializeField]
        private Image _image;
        [SerializeField]
        private float _speed = 0.5f;
        [System.NonSerialized]
        private bool _active;

        public Image Image
        {
            get { return _image; }
            set { _image = value; }
        }

        public float Speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _active = true;
        }

        protected override void OnDisable()
        {
            // The reset runs before base.OnDisable, so the Image is left full when the animation
            // stops.
            _active = false;
            ResetImageParams();
            base.OnDisable();
        }

        private void ResetImageParams()
        {
            if (_image != null)
            {
                _image.fillClockwise = false;
                _image.fillAmount = 1;
            }
        }

        private void Update()
        {
            if (_image != null && _active)
            {
                float fillAmount = _image.fillAmount;

                // Each frame moves the fill by Speed times deltaTime, clamps it and flips
                // direction at either end. Example: Speed 0.5 and deltaTime 0.02 give a step of
                // 0.01, so one sweep takes two seconds.
                if (_image.fillClockwise)
                {
                    fillAmount += _speed * Time.deltaTime;
                    if (fillAmount > 1.0f)
                    {
                        fillAmount = 1.0f;
                        _image.fillClockwise = false;
                    }
                }
                else
                {
                    fillAmount -= _speed * Time.deltaTime;
                    if (fillAmount < 0.0f)
                    {
                        fillAmount = 0.0f;
                        _image.fillAmount = fillAmount;
                        _image.fillClockwise = true;
                    }
                }
                _image.fillAmount = fillAmount;
            }
        }
    }
}
