/*
 * Detects left-button double clicks from pointer events. A first click records its time and
 * position. The next click is a double click only if it comes within 0.5 seconds and lands close
 * to the first. Update must be called regularly so that a pending first click expires after the
 * delay.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Widgets {
    public class DoubleClickHandler {
        private const float DoubleClickDelay = 0.5f;
        private const float ClickPositionEpsilon = 0.003f;

        public RectTransform Transform;

        private float _lastClickTime;
        private bool _waitingForDoubleClick;
        private Vector2 _lastClickPosition;

        private Vector2 GetClickPosition(PointerEventData data) {
            Vector2 pos;
            if (Transform != null &&
                RectTransformUtility.ScreenPointToLocalPointInRectangle(Transform, data.position,
                    data.pressEventCamera, out pos)) {
                return pos;
            }
            // Falls back to screen coordinates when no Transform is set or the point cannot be
            // mapped into it.
            return data.position;
        }

        private float GetOffsetSqr(Vector2 position) {
            return (_lastClickPosition - position).sqrMagnitude;
        }

        public void Update() {
            if (_waitingForDoubleClick && Time.time - _lastClickTime > DoubleClickDelay) {
                _waitingForDoubleClick = false;
            }
        }

        public bool CheckDoubleClick(PointerEventData data) {
            bool result = false;
            if (data.button == PointerEventData.InputButton.Left) {
                Vector2 clickPosition = GetClickPosition(data);
                float time = Time.time;
                if (_waitingForDoubleClick) {
                    // A second click ends the wait whether it matches or not, so a failed second
                    // click does not start a new pair.
                    _waitingForDoubleClick = false;
                    // The squared offset is divided by screen area. On a 1920x1080 screen
                    // (2,073,600) the 0.003 limit allows a squared offset below about 6221,
                    // roughly 79 units.
                    float id = GetOffsetSqr(clickPosition)/(Screen.width*Screen.height);
                    result = time - _lastClickTime <= DoubleClickDelay && id < ClickPositionEpsilon;
                } else {
                    _waitingForDoubleClick = true;
                    _lastClickTime = time;
                    _lastClickPosition = clickPosition;
                }
            }
            return result;
        }
    }
}
