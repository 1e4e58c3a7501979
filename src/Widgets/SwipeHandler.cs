/*
 * Detects single-pointer swipes each frame, from touch when it is supported and otherwise from the
 * left mouse button. It forwards each swipe to the receiver on the topmost swipeable graphic under
 * the press point. A press records the start position, the time and the receiver. On release, an
 * axis is picked, and a swipe fires only when both the distance and the speed pass thresholds
 * derived from the screen DPI. A second finger or another mouse button cancels the gesture without
 * firing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Widgets
{

    public class SwipeHandler : UIBehaviour, ILoggable
    {
        private enum Axis
        {
            None,
            Vertical,
            Horizontal
        }

        private const float CENTIMETER_IN_INCH = 2.54f;
        private const float DEFAULT_DPI = 160;

        private const int SWIPE_DISTANCE_THRESHOLD_IN_CENTIMETERS = 1;
        private const int SWIPE_SPEED_CM_PER_SECONDS_THRESHOLD = 15;

        private float _pixels_in_centimeter;
        private float _swipe_distance_in_pixels_threshold;
        private float _speed_pixels_per_second_threshold;

        public bool SwipeHorizontally = true;
        public bool SwipeVertically = true;

        private DateTime _pointerDownTime = new DateTime();
        private bool _swipeActive;
        private Vector3 _swipeStart;
        private Vector3 _swipeEnd;
        private Transform _swipeReceiver;

        protected override void Awake()
        {
            base.Awake();
            // With no reported DPI, 160 is used, which gives about 63 px/cm. That makes the
            // distance threshold about 63 px and the speed threshold about 945 px/s.
            _pixels_in_centimeter = Screen.dpi == 0 ? DEFAULT_DPI / CENTIMETER_IN_INCH : Screen.dpi / CENTIMETER_IN_INCH;
            _swipe_distance_in_pixels_threshold = _pixels_in_centimeter * SWIPE_DISTANCE_THRESHOLD_IN_CENTIMETERS;
            _speed_pixels_per_second_threshold = SWIPE_SPEED_CM_PER_SECONDS_THRESHOLD * _pixels_in_centimeter;
        }

        /// <summary>
        /// With both axes enabled, the larger displacement from the start wins, and a tie goes to
        /// vertical.
        /// </summary>
        private Axis GetAxis(Vector3 position)
        {
            if (SwipeHorizontally && SwipeVertically)
                return Mathf.Abs(position.x - _swipeStart.x) > Mathf.Abs(position.y - _swipeStart.y) ? Axis.Horizontal : Axis.Vertical;

            if (SwipeVertically)
                return Axis.Vertical;

            if (SwipeHorizontally)
                return Axis.Horizontal;

            return Axis.None;
        }

        /// <summary>
        /// A graphic that is itself swipeable is never ignored. Otherwise it is ignored if it or
        /// any ancestor carries ISwipeIgnore. Ancestors are checked with allowSwipeable false, so a
        /// swipeable parent does not stop the search.
        /// </summary>
        private bool IsIgnored(Component obj, bool allowSwipeable = true)
        {
            if (obj == null)
                return false;
            if (allowSwipeable && obj.GetComponent<ISwipeable>() != null)
                return false;
            return obj.GetComponent<ISwipeIgnore>() != null || IsIgnored(obj.transform.parent, false);
        }

        /// <summary>
        /// Collects the canvas graphics that have a renderer, a real depth and contain the point,
        /// pass their own raycast and are not ignored, then takes the deepest one. Only that
        /// graphic's own ISwipeable is used, so a swipeable graphic lying underneath is never
        /// chosen.
        /// </summary>
        private Transform FindSwipeableAt(Vector3 position)
        {
            var canvas = GetComponentInParent<Canvas>();
            var graphics = GraphicRegistry.GetGraphicsForCanvas(canvas);
            var cam = this.GetCamera();
            var found_graphics = new List<Graphic>();

            for (var i = 0; i < graphics.Count; i++)
            {
                var graph = graphics[i];
                if (graph.canvasRenderer != null && graph.depth != -1 &&
                    RectTransformExtensions.ContainsScreenPoint(graph.rectTransform, position, cam) &&
                    graph.Raycast(position, cam) && !IsIgnored(graph))
                    found_graphics.Add(graph);
            }

            if (found_graphics.Empty() == false)
            {
                var max_graph = found_graphics.Max((g1, g2) => g1.depth.CompareTo(g2.depth));
                if (max_graph != null)
                {
                    var swipeable = max_graph.GetComponent<ISwipeable>() as Component;
                    if (swipeable != null)
                        return swipeable.transform;
                }
            }

            return null;
        }

        /// <summary>
        /// The receiver may be null; the gesture is still tracked, but nothing will be notified.
        /// </summary>
        private void OnPointerDown(Vector3 position)
        {
            _swipeReceiver = FindSwipeableAt(position);
            _swipeStart = position;
            _swipeEnd = position;
            _pointerDownTime = DateTime.Now;
            _swipeActive = true;
        }

        private ISwipeReciever GetSwipeReciever()
        {
            return _swipeReceiver != null
                ? _swipeReceiver.GetComponentList().Find(component => component is ISwipeReciever) as ISwipeReciever
                : null;
        }

        /// <summary>
        /// Delta is start minus end, so a negative x means a move to the right and a negative y,
        /// with screen y growing upward, means a move up. For example, 200 px in 0.1 s gives 2000
        /// px/s, which passes both default thresholds. If no time has elapsed, the float division
        /// yields infinity, or NaN when the delta is zero, which fails every comparison.
        /// </summary>
        private void OnPointerUp(Vector3 position)
        {
            if (_swipeActive)
            {
                _swipeActive = false;
                var offset = DateTime.Now - _pointerDownTime;
                switch (GetAxis(position))
                {
                    case Axis.Horizontal:
                        var delta = _swipeStart.x - position.x;
                        var speed = (delta / (float)offset.TotalSeconds).Abs();
                        if (delta < -_swipe_distance_in_pixels_threshold && speed > _speed_pixels_per_second_threshold)
                            OnSwipeRight();
                        else if (delta > _swipe_distance_in_pixels_threshold &&
                                 speed > _speed_pixels_per_second_threshold)
                            OnSwipeLeft();
                        break;
                    case Axis.Vertical:
                        var _delta = _swipeStart.y - position.y;
                        var _speed = (_delta / (float)offset.TotalSeconds).Abs();
                        if (_delta < -_swipe_distance_in_pixels_threshold && _speed > _speed_pixels_per_second_threshold)
                            OnSwipeUp();
                        else if (_delta > _swipe_distance_in_pixels_threshold &&
                                 _speed > _speed_pixels_per_second_threshold)
                            OnSwipeDown();
                        break;
                }

                // The receiver is cleared whether or not a swipe fired.
                _swipeReceiver = null;
            }
        }

        /// <summary>
        /// Bit 0 is the left button, bit 1 the right and bit 2 the middle.
        /// </summary>
        private int GetMouseButtons()
        {
            var result = 0;
            for (var i = 0; i < 3; i++)
            {
                if (Input.GetMouseButton(i))
                    result |= 1 << i;
            }
            return result;
        }

        private void HandleMouseSwipe()
        {
            var position = Input.mousePosition;
            var buttons = GetMouseButtons();
            if (_swipeActive)
            {
                // Any button other than the left one cancels the gesture, and releasing every
                // button completes it. A new gesture starts only when the left button alone is
                // pressed.
                if ((buttons & 1) != buttons)
                    _swipeActive = false;
                else if (buttons == 0)
                    OnPointerUp(position);
            }
            else
            {
                if (buttons == 1)
                    OnPointerDown(position);
            }
        }

        /// <summary>
        /// The touch has already gone when the count drops to zero, so the release uses the last
        /// position recorded in _swipeEnd while one finger was down.
        /// </summary>
        private void HandleTouchSwipe()
        {
            var count = Input.touchCount;
            if (_swipeActive)
            {
                if (count > 1)
                    _swipeActive = false;
                else if (count == 0)
                    OnPointerUp(_swipeEnd);
                else
                    _swipeEnd = Input.touches[0].position;
            }
            else
            {
                if (count == 1)
                    OnPointerDown(Input.touches[0].position);
            }
        }

        public virtual void Update()
        {
            if (Input.touchSupported)
                HandleTouchSwipe();
            else if (Input.mousePresent)
                HandleMouseSwipe();
        }

        /// <summary>
        /// These dispatchers do nothing when the press found no swipeable receiver.
        /// </summary>
        private void OnSwipeLeft()
        {
            var reciever = GetSwipeReciever();
            if (reciever != null)
                reciever.OnSwipeLeft();
        }

        private void OnSwipeRight()
        {
            var reciever = GetSwipeReciever();
            if (reciever != null)
                reciever.OnSwipeRight();
        }

        private void OnSwipeDown()
        {
            var reciever = GetSwipeReciever();
            if (reciever != null)
                reciever.OnSwipeDown();
        }

        private void OnSwipeUp()
        {
            var reciever = GetSwipeReciever();
            if (reciever != null)
                reciever.OnSwipeUp();
        }
    }
}
