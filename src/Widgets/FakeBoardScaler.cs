/*
 * Keeps a UI element square and centred in its parent, sized to the parent's shorter side,
 * including in edit mode. UpdateScale resets the scale to one and pins both anchors to the
 * parent's centre. It then sets width and height to the smaller parent dimension, so an 800x600
 * parent gives a 600x600 element. It runs once at Start and otherwise only when called, and it
 * does nothing while the component is inactive unless forced.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Widgets {
    [ExecuteInEditMode]
    public class FakeBoardScaler : UIBehaviour {
        [NonSerialized]
        private RectTransform _rectTransform;

        private RectTransform rectTransform {
            get {
                if (_rectTransform == null) {
                    _rectTransform = transform as RectTransform;
                }
                return _rectTransform;
            }
        }

        private Vector2 ParentSize {
            get {
                if (transform.parent != null) {
                    var parent = transform.parent as RectTransform;
                    if (parent != null) {
                        return parent.rect.size;
                    }
                }
                // Without a RectTransform parent the size becomes zero.
                return Vector2.zero;
            }
        }

        protected override void Start() {
            base.Start();
            UpdateScale();
        }

        public void UpdateScale(bool forceUpdate = false) {
            if (IsActive() || forceUpdate) {
                rectTransform.localScale = Vector3.one;
                var anchor = Vector2.one*0.5f;
                rectTransform.anchorMin = anchor;
                rectTransform.anchorMax = anchor;
                // This sets the position to (0.5, 0.5), which leaves the element half a unit off
                // the anchor point.
                rectTransform.anchoredPosition = anchor;
                var s = Math.Min(ParentSize.x, ParentSize.y);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, s);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, s);
            }
        }
    }
}
