/*
 * Turns a two-finger pinch or wheel scrolling over the parent's UI element into zoom callbacks:
 * OnZoomStart, OnZooming with a fixed centre and a factor relative to the starting spread, and
 * OnZoomStop. The parent must call Update every frame and pass wheel input to ScrollZoom; both
 * paths share StartZoom, UpdateZoom, StopZoom and the _active flag. A pinch starts only when both
 * touches raycast onto the parent's own graphic, skipping Tile graphics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace Widgets
{
    public class BoardZoomHandler
    {
        private bool _active;
        /// <summary>
        /// Touch count from the previous frame, so a pinch continues only while two fingers stayed
        /// down.
        /// </summary>
        private int _touchCount;

        private Vector2 _initialPosition0;
        private Vector2 _initialPosition1;

        private Vector2 _zoomCenter;
        private float _initialMagnitude;

        private Vector2 _touchPosition0;
        private Vector2 _touchPosition1;
        private float _touchMagnitude;

	    private MonoBehaviour _parent;
        private Canvas _canvas;
        private Camera _camera;
        private IList<Graphic> _graphicsForCanvas;

        /// <summary>
        /// Scroll zoom tuning: seconds of silence before it ends, then the minimum and starting
        /// spreads of the virtual touches.
        /// </summary>
        private const float SCROLL_TIMEOUT = 0.5f;
        private const float SCROLL_MINDELTA = 10f;
		private const float SCROLL_STARTDELTA = 30f;

		private bool _scrollZooming;
		private float _scrollTime;
        private float _scrollDelta;

		public System.Action<Vector2, float> OnZooming = (a, b) => {};
	    public System.Action OnZoomStart = () => {};
	    public System.Action OnZoomStop = () => {};

        public BoardZoomHandler(MonoBehaviour parent)
        {
            _parent = parent;
        }

        private void ControlZoom(Vector2 zoomCenter, float zoomFactor)
        {
            OnZooming(zoomCenter, zoomFactor);
        }

        private void StopZoom()
        {
			OnZoomStop();
            _active = false;
        }

        private void StartZoom(Vector2 touch0, Vector2 touch1)
        {
            _initialPosition0 = touch0;
            _initialPosition1 = touch1;

            _initialMagnitude = (_initialPosition1 - _initialPosition0).magnitude;
            _zoomCenter = 0.5f * (_initialPosition0 + _initialPosition1);
            _active = true;

	        OnZoomStart();
        }

        /// <summary>
        /// The centre stays at the midpoint of the starting touches and only the factor follows the
        /// fingers: touches 100 apart at start and 150 apart now give 1.5.
        /// </summary>
        private void UpdateZoom(Vector2 touch0, Vector2 touch1)
        {
            _touchPosition0 = touch0;
            _touchPosition1 = touch1;

            _touchMagnitude = (_touchPosition1 - _touchPosition0).magnitude;
            _zoomCenter = 0.5f * (_initialPosition0 + _initialPosition1);
            ControlZoom(_zoomCenter, _touchMagnitude / _initialMagnitude);
        }

        /// <summary>
        /// Canvas and camera are looked up once and kept; a ScreenSpaceOverlay canvas uses a null
        /// camera. The graphics list is cleared by DoneRaycastData after each two-touch frame, so
        /// it is fetched fresh next time.
        /// </summary>
        private void InitRaycastData()
        {
            if (_canvas == null)
            {
                _canvas = _parent.GetComponentInParent<Canvas>();
            }

            if (_camera == null)
            {
                _camera = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
            }

            if (_graphicsForCanvas == null)
            {
                _graphicsForCanvas = GraphicRegistry.GetGraphicsForCanvas(_canvas);
            }
        }

        private void DoneRaycastData()
        {
            _graphicsForCanvas = null;
        }

        private bool IsIgnoredGraphic(Graphic graphic)
        {
            return graphic.GetComponent<Tile>() != null;
        }

        /// <summary>
        /// Returns the GameObject of the topmost hit graphic under the point, or null; graphics
        /// with depth -1 and Tile graphics are skipped, and hits are sorted by descending depth.
        /// </summary>
        private GameObject GetGameObjectAtPosition(Vector2 position)
        {
            var ignoringGraphics = new List<Graphic>();

            for (var n = 0; n < _graphicsForCanvas.Count; n++)
            {
                var graphic = _graphicsForCanvas[n];
                if (graphic.depth != -1 && RectTransformExtensions.ContainsScreenPoint(graphic.rectTransform, position, _camera) && !IsIgnoredGraphic(graphic))
                {
                    if (graphic.Raycast(position, _camera))
                    {
                        ignoringGraphics.Add(graphic);
                    }
                }
            }

            ignoringGraphics.Sort((g1, g2) => g2.depth.CompareTo(g1.depth));
            return !ListExtensions.Empty(ignoringGraphics) ? ListExtensions.First(ignoringGraphics).gameObject : null;
        }

        /// <summary>
        /// True only when the topmost hit is the parent's own GameObject, so a child graphic above
        /// it blocks the pinch.
        /// </summary>
        private bool TouchInArea(Touch touch)
        {
            var gameObjectAtTouch = GetGameObjectAtPosition(touch.position);
            return gameObjectAtTouch == _parent.gameObject;
        }

        private Vector2 GetHalfScrollDelta()
        {
            return new Vector2(0f, 0.5f * _scrollDelta);
        }

		/// <summary>
		/// Simulates a pinch with two virtual touches stacked vertically around the pointer. The
		/// first call spreads them 30 apart; each delta widens or narrows the spread, never below
		/// 10, and each call restarts the timeout. The factor is spread over 30: a first delta of
		/// 15 gives 45 and 1.5.
		/// </summary>
		public void ScrollZoom(Vector2 position, float delta)
		{
			if (!_scrollZooming)
			{
				_scrollDelta = SCROLL_STARTDELTA;
				_scrollZooming = true;
				var scrollOffset = GetHalfScrollDelta();
				StartZoom(position - scrollOffset, position + scrollOffset);
			}
			_scrollDelta = ((_scrollDelta + delta) < SCROLL_MINDELTA) ? SCROLL_MINDELTA : _scrollDelta + delta;
			_scrollTime = SCROLL_TIMEOUT;
			var offset = GetHalfScrollDelta();
			UpdateZoom(position - offset, position + offset);
		}

        public void Update()
        {
            if (_scrollZooming)
            {
                _scrollTime -= Time.deltaTime;
				if (_scrollTime <= 0f)
				{
					_scrollTime = 0f;
					_scrollZooming = false;
					StopZoom();
				}
            }

            // While a popup is open, unless EndOfGameView.BoardView is set, touch handling and the
            // _touchCount update below are skipped.
            if (cyteria.bellevo.framework.PopupView.AreThereAnyPopupDlgs == true &&
                EndOfGameView.BoardView == false)
            {
                return;
            }

            if (Input.touchCount == 2)
            {
                var touch0 = Input.GetTouch(0);
                var touch1 = Input.GetTouch(1);
                InitRaycastData();
                // Continuing needs two touches last frame too; starting needs no active zoom and
                // both touches on this element.
                if (_touchCount == Input.touchCount && _active)
                {
                    UpdateZoom(touch0.position, touch1.position);
                }
                else if (!_active && TouchInArea(touch0) && TouchInArea(touch1))
                {
                    StartZoom(touch0.position, touch1.position);
                }
                DoneRaycastData();
            }
            else if (_active && !_scrollZooming)
            {
                StopZoom();
            }
            _touchCount = Input.touchCount;
        }
    }
}
