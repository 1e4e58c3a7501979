/*
 * Zooms the board's rect transform between a fit-to-parent scale and twice that scale. Zooms start
 * from double clicks, from pinch or wheel gestures routed through a BoardZoomHandler, or from the
 * public ZoomTo, ZoomIn and ZoomOut methods. A zoom request stores a source scale, a target scale
 * and a duration; Update then eases _scale between them each frame and calls SetScale, which
 * recomputes the transform scale in UpdateScale and moves the scroll rect to a stored normalized
 * position. While a dragged tile hovers near the edge of the zoomed view, UpdateScroll sets a pan
 * direction and Update moves the scroll rect every frame.
 */
namespace Widgets
{
	using System;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;
	using cyteria.bellevo.framework;
	using Game;

	/// <summary>
	/// Scaler allows to scale the rect transform that handles bord by clicking the board in the game ingame.
	/// Click normally 2x2 zoom, and click again 0.5 to back normal level
	/// </summary>
	[ExecuteInEditMode]
	[RequireComponent (typeof(Board))]
	public class BoardScaler : UIBehaviour, IScrollHandler, IPointerClickHandler
	{
		public enum ZoomAnimationType
		{
			Linear,
			EaseInQuad,
			EaseOutQuad,
			EaseInOutQuad,
			EaseInCubic,
			EaseOutCubic,
			EaseInOutCubic,
			EaseInQuart,
			EaseOutQuart,
			EaseInOutQuart,
			EaseInQuint,
			EaseOutQuint,
			EaseInOutQuint,
			EaseInSine,
			EaseOutSine,
			EaseInOutSine,
			EaseInExpo,
			EaseOutExpo,
			EaseInOutExpo,
			EaseInCirc,
			EaseOutCirc,
			EaseInOutCirc,
			CustomCurve
		}

		#region const values
		/// <summary>
		/// SetTransformScale clamps the final localScale to this range after the fit factor is
		/// applied, so a fit factor of 2.5 at _scale 2 gives 5, which is clamped to 4.
		/// </summary>
		private const float SCALE_LIMIT_MIN = 0.5f;
		private const float SCALE_LIMIT_MAX = 4.0f;

		/// <summary>
		/// Set true when ZoomTo starts and false when ZoomOut starts, so it holds the requested
		/// state, not the animated _scale.
		/// </summary>
		[System.NonSerialized]
		private bool _isScaled = false;
		private const float _normalScale = 1;
		private const float _zoomScale = 2;

		/// <summary>
		/// The last gesture factor seen by Zooming. ZoomStart resets it to 1, and ZoomStop treats 1
		/// as a gesture that changed nothing.
		/// </summary>
		private float _lastZoomFactor = 0;
		#endregion

		#region Attributes

		[SerializeField]
		private BoardScrollRect _scrollRect;
		[SerializeField]
		private bool _canBeScaled;
		/// <summary>
		/// Gets its transform in Awake and is ticked in every Update.
		/// </summary>
		private DoubleClickHandler doubleClickHandler = new DoubleClickHandler ();

		[SerializeField]
		private bool _oneStepZoom = true;
		/// <summary>
		/// Marks the anchors and scale as driven by this component; OnDisable clears it.
		/// </summary>
		private DrivenRectTransformTracker _tracker;
		/// <summary>
		/// True while an animated zoom runs; Zooming, ZoomStop and DoubleClick ignore input during
		/// that time.
		/// </summary>
		private bool _scaleStateChanging = false;
		private float _scale = _normalScale;
		/// <summary>
		/// The scale when a gesture began. Free zoom multiplies it by the gesture factor.
		/// </summary>
		private float _scaleBase = _normalScale;
		/// <summary>
		/// _sourceScale and _targetScale are the two ends of the animation. Their order selects the
		/// zoom-in or zoom-out custom curve.
		/// </summary>
		private float _targetScale = _normalScale;
		private float _sourceScale = _normalScale;

		/// <summary>
		/// Per-axis pan speed set by UpdateScroll. While it is nonzero and no zoom animates, Update
		/// pans the scroll rect.
		/// </summary>
		private Vector2 _scrollDirection = Vector2.zero;
		/// <summary>
		/// Seconds a dragged tile must hover before UpdateScroll sets a direction. ScrollThreshold
		/// is the normalized width of the edge band, and pan speed runs from ScrollSpeedMax at the
		/// edge down to ScrollSpeedMin at the inner side of the band.
		/// </summary>
		public float ScrollDelay = 0.5f;
		public float ScrollThreshold = 0.2f;
		public float ScrollSpeedMin = 1.0f;
		public float ScrollSpeedMax = 6.0f;

		/// <summary>
		/// The normalized scroll position applied on every animation step.
		/// </summary>
		private Vector2 _targetPosition;
		private Vector2 _parentSize = Vector2.zero;
		private float _scaleAnimationTime;
		private float _scaleAnimationLength;
		private BoardZoomHandler zoomHandler;
		private bool _allowMultitouch = true;
		/// <summary>
		/// Starts true, so double clicks and multitouch zoom are ignored until it is cleared. Wheel
		/// zoom in OnScroll does not check it.
		/// </summary>
		private bool _lockUserInput = true;

		/// <summary>
		/// Set by OnRectTransformDimensionsChange and consumed in UpdateScaleWhenNeeded, so the
		/// rescale runs in Update rather than inside the layout callback.
		/// </summary>
		private bool _scaleUpdateNeeded = false;

		private Tile _draggedTile = null;
		private float _scrollTimer = 0.0f;
		private bool _hover = false;
		private Vector2 _hoverPosition = Vector2.zero;
		/// <summary>
		/// The pointer must move more than this many screen units before OnTileMove updates the
		/// hover.
		/// </summary>
		private const float _hoverThreshold = 10.0f;

		#region animation variables
		[SerializeField]
		private ZoomAnimationType _zoomAnimationType;
		[SerializeField]
		private AnimationCurve _zoomInCurve;
		[SerializeField]
		private AnimationCurve _zoomOutCurve;
		[SerializeField]
		public float _zoomInAnimationTime = 0.125f;
		[SerializeField]
		public float _zoomOutAnimationTime = 0.125f;
		#endregion

		#region references
		[System.NonSerialized]
		private Board 		_board;
		[System.NonSerialized]
		private RectTransform _rectTransform;
		private BoardScrollRect _boardScrollRect;
		#endregion
		#endregion

		#region Public Properties

		public bool Scaled { get { return _isScaled; } }

		/// <summary>
		/// Compares within float.Epsilon, so an in-between scale from free zoom counts as neither
		/// full nor normal zoom.
		/// </summary>
		public bool AtFullZoom { get { return System.Math.Abs (_zoomScale - _scale) <= float.Epsilon; } }

		public bool AtNormalZoom { get { return System.Math.Abs (_normalScale - _scale) <= float.Epsilon; } }

		public BoardScrollRect ScrollRect
		{
			get { return _scrollRect;}
			set { _scrollRect = value; }
		}

		public bool OneStepZoom
		{
			get { return _oneStepZoom; }
			set { _oneStepZoom = value; }
		}

		public bool AllowMultitouch
		{
			get { return _allowMultitouch; }
			set { _allowMultitouch = value; }
		}

		public bool LockUserInput
		{
			get { return _lockUserInput; }
			set { _lockUserInput = value; }
		}

		public float MaxScale { get { return _zoomScale; } }

		public bool HoverTile { get { return _hover; } }

		public bool CanBeScaled
		{
			get 
			{
				return _canBeScaled;
			}
			// Turning scaling off while the board is scaled starts an animated zoom-out.
			set
			{
				_canBeScaled = value;
				if(!_canBeScaled && _isScaled)
				{
					ZoomOut();
				}
			}
		}
		#endregion

		#region Private Properties

		/// <summary>
		/// Cached on first use.
		/// </summary>
		private RectTransform rectTransform
		{
			get
			{
				if (_rectTransform == null)
				{
					_rectTransform = transform as RectTransform;
				}
				return _rectTransform;
			}
		}

		private Board board
		{
			get
			{
				if (_board == null)
				{
					_board = GetComponent<Board> ();
				}
				return _board;
			}
		}

		public float Scale { get { return _scale; }}
		#endregion
		#region update

		/// <summary>
		/// Connects the gesture handler's start, zooming and stop events to this component before
		/// any Update runs.
		/// </summary>
		protected override void Awake()
		{
			base.Awake ();

			zoomHandler = new BoardZoomHandler (this);
			zoomHandler.OnZooming += Zooming;
			zoomHandler.OnZoomStart += ZoomStart;
			zoomHandler.OnZoomStop += ZoomStop;
			_scaleAnimationLength = _zoomInAnimationTime;
			doubleClickHandler.Transform = transform as RectTransform;
		}

		protected override void Start()
		{
			base.Start();
			UpdateScale();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			UpdateScale();
			UpdateScrolls();
		}

		/// <summary>
		/// Clearing the tracker makes the anchors and scale editable again. The layout rebuild lets
		/// other layout code restore them.
		/// </summary>
		protected override void OnDisable()
		{
			_tracker.Clear();
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			base.OnDisable();
		}

		protected override void OnRectTransformDimensionsChange()
		{
			_scaleUpdateNeeded = true;
		}


		#endregion

				
		#region IPointerClickHandler

		/// <summary>
		/// Returns early when PopupView.AreThereAnyPopupDlgs is true and EndOfGameView.BoardView is
		/// false.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData data)
		{
			if (PopupView.AreThereAnyPopupDlgs && !EndOfGameView.BoardView) {
				return;
			}

			if (!LockUserInput && doubleClickHandler.CheckDoubleClick(data))
			{
				DoubleClick(data);
			}
		}

		/// <summary>
		/// Captures the current scale as the base for free zoom and disables the scroll rect, so
		/// the gesture does not also pan. Does nothing while an animation runs.
		/// </summary>
		private void ZoomStart()
		{
			if (!_scaleStateChanging)
			{
				_scaleBase = _scale;
				_sourceScale = _scale;
				_targetScale = _scale;
				_lastZoomFactor = 1;

				_scaleStateChanging = false;
				SetScrollRectEnabled (false);
			}
		}
		
		/// <summary>
		/// Scrollbars stay hidden unless the board is scaled.
		/// </summary>
		private void UpdateScrolls()
		{
			if(ScrollRect != null)
			{
				ScrollRect.AlwaysHideScrollBasrs = !Scaled;
			}
		}

		private void SetScrollRectEnabled(bool enabled)
		{
			if(ScrollRect != null)
			{
				ScrollRect.enabled = enabled;
			}
		}

		/// <summary>
		/// Returns if the factor never moved from 1 or an animation is running; in one-step mode a
		/// started ZoomIn is already animating. Otherwise a factor below 1, or scaling being
		/// disabled, leads to ZoomOut. Any other factor jumps straight to _zoomScale with no
		/// animation. For example, a free pinch that ends at 1.4 snaps to 2.
		/// </summary>
		private void ZoomStop()
		{
			if (System.Math.Abs (_lastZoomFactor - 1) <= float.Epsilon || _scaleStateChanging) {
				return;
			}
			if(_lastZoomFactor < _normalScale || !CanBeScaled)
			{
				ZoomOut();
			}
			else
			{
				_scale = _zoomScale;
				UpdateScale();
				
				_isScaled = _scale > _normalScale;
				_sourceScale = _scale;
				_targetScale = _scale;
				_scaleStateChanging = false;
				SetScrollRectEnabled (true);

				UISignals.Instance.BoardZoomEnd.Post();
				UpdateScrolls();
			}
		}

		/// <summary>
		/// In one-step mode a factor above 1 at normal zoom animates in around the gesture center,
		/// and a factor below 1 at full zoom animates out. In free mode the scale is factor times
		/// base, clamped to the range 1 to 2: base 1 with factor 1.5 gives 1.5, and base 2 with
		/// factor 0.3 gives 0.6, clamped to 1.
		/// </summary>
		private void Zooming(Vector2 center, float zoomFactor)
		{
			if (_scaleStateChanging)
				return;

			if(OneStepZoom && CanBeScaled)
			{
				_lastZoomFactor = zoomFactor;
				if (zoomFactor > 1 && AtNormalZoom)
				{
					ZoomIn (center);
				}
				else if (zoomFactor < 1 && AtFullZoom)
				{
					ZoomOut();
				}
			}
			else if(CanBeScaled)
			{
				_lastZoomFactor = zoomFactor;
				float tmpVal = Mathf.Clamp (zoomFactor * _scaleBase, _normalScale, _zoomScale);

				SetScale(board.GetNormalizedLocalPoint(center), tmpVal);
			}
		}

		/// <summary>
		/// Skips the call when the value is unchanged or NaN. The scroll position is set after
		/// UpdateScale so that it applies to the resized content.
		/// </summary>
		private void SetScale(Vector2 center, float scale)
		{
			if (_scale != scale && !float.IsNaN(scale))
			{
				_scale = scale;
				UpdateScale ();
				scrollPosition = (center);
			}
		}
		
		#region easing functions

		/// <summary>
		/// Maps normalized time from 0 to 1 through the selected easing. CustomCurve uses the
		/// zoom-out curve when the source is larger than the target; a null curve leaves the time
		/// linear.
		/// </summary>
		private float EaseZoomAnimation(float scale)
		{
			switch(_zoomAnimationType)
			{
			case ZoomAnimationType.Linear: break;
			case ZoomAnimationType.EaseInQuad: scale = Utils.Easing.EaseInQuad (scale);  break;
			case ZoomAnimationType.EaseOutQuad: scale = Utils.Easing.EaseOutQuad (scale); break;
			case ZoomAnimationType.EaseInOutQuad: scale = Utils.Easing.EaseInOutQuad (scale); break;
			case ZoomAnimationType.EaseInCubic: scale =Utils.Easing.EaseInCubic (scale); break;
			case ZoomAnimationType.EaseOutCubic: scale = Utils.Easing.EaseOutCubic (scale); break;
			case ZoomAnimationType.EaseInOutCubic: scale = Utils.Easing.EaseInOutCubic (scale); break;
			case ZoomAnimationType.EaseInQuart: scale = Utils.Easing.EaseInQuart (scale); break;
			case ZoomAnimationType.EaseOutQuart: scale = Utils.Easing.EaseOutQuart (scale); break;
			case ZoomAnimationType.EaseInOutQuart: scale = Utils.Easing.EaseInOutQuart (scale); break;
			case ZoomAnimationType.EaseInQuint: scale = Utils.Easing.EaseInQuint (scale); break;
			case ZoomAnimationType.EaseOutQuint: scale = Utils.Easing.EaseOutQuint (scale); break;
			case ZoomAnimationType.EaseInOutQuint: scale = Utils.Easing.EaseInOutQuint (scale); break;
			case ZoomAnimationType.EaseInSine: scale = Utils.Easing.EaseInSine (scale); break;
			case ZoomAnimationType.EaseOutSine: scale = Utils.Easing.EaseOutSine (scale); break;
			case ZoomAnimationType.EaseInOutSine: scale = Utils.Easing.EaseInOutSine (scale); break;
			case ZoomAnimationType.EaseInExpo: scale = Utils.Easing.EaseInExpo (scale); break;
			case ZoomAnimationType.EaseOutExpo: scale = Utils.Easing.EaseOutExpo (scale); break;
			case ZoomAnimationType.EaseInOutExpo: scale = Utils.Easing.EaseInOutExpo (scale); break;
			case ZoomAnimationType.EaseInCirc: scale = Utils.Easing.EaseInCirc (scale); break;
			case ZoomAnimationType.EaseOutCirc: scale = Utils.Easing.EaseOutCirc (scale); break;
			case ZoomAnimationType.EaseInOutCirc: scale = Utils.Easing.EaseInOutCirc (scale); break;
			case ZoomAnimationType.CustomCurve:
				AnimationCurve customCurve = null;
				if(_sourceScale > _targetScale)
				{
					customCurve = _zoomOutCurve;
				}
				else
				{
					customCurve = _zoomInCurve;
				}
				if(customCurve != null)
				{
					scale = customCurve.Evaluate(scale);
				}
				break;
			}
			return scale;
		}

		#endregion

		#endregion

		protected void Update()
		{
			if(zoomHandler == null) return;

			float dt = Time.deltaTime;
			// The hover timer counts only while a dragged tile hovers, and UpdateScroll waits for
			// it to reach ScrollDelay.
			if (_draggedTile != null && _hover)
			{	
				_scrollTimer += dt;				
			}

			if (AllowMultitouch && !LockUserInput)
			{
				zoomHandler.Update();
			}

			doubleClickHandler.Update();

			if (_scaleStateChanging)
			{
				// Clamping lets the last frame reach t = 1 exactly. The callback runs and the
				// scroll rect is re-enabled before that final SetScale. A zero-length animation
				// ends at once; its 0/0 ratio gives NaN under linear easing, which SetScale
				// rejects.
				_scaleAnimationTime = Mathf.Min(_scaleAnimationTime + dt, _scaleAnimationLength);
				if(_scaleAnimationTime == _scaleAnimationLength)
				{
					_scaleStateChanging = false;
					if(_animationStop != null)
					{
						_animationStop();
						_animationStop = null;
					}

					SetScrollRectEnabled (true);
				}
				// Going from 1 to 2 with linear easing at half the duration gives 1.5.
				float scale = _sourceScale + (_targetScale - _sourceScale) * EaseZoomAnimation (_scaleAnimationTime / _scaleAnimationLength);
				SetScale(_targetPosition, scale);
			} 
			else if (_scrollDirection != Vector2.zero)
			{
				Vector2 currentScroll = ScrollRect.NormalizedPosition;

				Vector2 scrollTarget;
				// Pans by the avgSquareSize fraction of the view per second, times the direction.
				// With a fraction of 0.1, a direction of -6 and dt 0.02, x drops by 0.012, clamped
				// to the range 0 to 1.
				Vector2 localBoardSize = (Vector2)((transform.parent as RectTransform).InverseTransformVector
				                                   (rectTransform.TransformVector(board.CalculateCellSize ())));

				Rect _localRect = GetLocalRect((ScrollRect.transform as RectTransform));

				Vector2 avgSquareSize = new Vector2(localBoardSize.x / _localRect.width,  localBoardSize.y / _localRect.height);
				Vector2 moveVal = avgSquareSize * dt;
				scrollTarget.x = Mathf.Clamp(currentScroll.x +	( _scrollDirection.x * moveVal.x), 0.0f, 1.0f);
				scrollTarget.y = Mathf.Clamp(currentScroll.y + ( _scrollDirection.y * moveVal.y), 0.0f, 1.0f);
				if(scrollTarget != currentScroll)
				{
					ScrollRect.NormalizedPosition = scrollTarget;
				}
			}

			UpdateScaleWhenNeeded ();
		}

		/// <summary>
		/// Reruns UpdateScale when the parent's size changes or a dimension change was flagged.
		/// </summary>
		private void UpdateScaleWhenNeeded()
		{
			Vector2 size = GetParentSize();
			if (size != _parentSize || _scaleUpdateNeeded)
			{
				_parentSize = size;
				_scaleUpdateNeeded = false;
				UpdateScale();
			}
		}

		/// <summary>
		/// A NaN scale falls back to 1 before clamping.
		/// </summary>
		private void SetTransformScale(float scale)
		{
			if (float.IsNaN(scale))
			{
				scale = 1;
			}

			scale = scale.Clamp (SCALE_LIMIT_MIN, SCALE_LIMIT_MAX);

			rectTransform.localScale = new Vector3(scale, scale, 1);
		}

		private BoardScrollRect boardScrollRect
		{
			get
			{
				if(_boardScrollRect == null)
				{
					_boardScrollRect = transform.parent.GetComponent<BoardScrollRect>();
				}
				return _boardScrollRect;
			}
		}

		/// <summary>
		/// Runs only while the component is active. The scale is _scale times the largest factor
		/// that fits the board inside its parent: an 800x600 board in a 400x400 parent gives
		/// min(0.5, 0.667) = 0.5, and at _scale 2 that becomes 1.0. The parent's BoardScrollRect is
		/// enabled only when _scale is above 1.
		/// </summary>
		private void UpdateScale()
		{
			if (IsActive())
			{
				_tracker.Add(this, rectTransform,
				             DrivenTransformProperties.Anchors |
				             DrivenTransformProperties.Scale);

				Vector2 anchor = Vector2.one * 0.5f;
				rectTransform.anchorMin = anchor;
				rectTransform.anchorMax = anchor;

				Vector2 size = rectTransform.rect.size;
				Vector2 parentSize = GetParentSize ();

				float targetScale = _scale * Mathf.Min(
					parentSize.x / size.x,
					parentSize.y / size.y);

				if (boardScrollRect != null)
				{
					bool scaled = _scale > _normalScale;
					if (scaled != boardScrollRect.enabled)
					{
						boardScrollRect.enabled = scaled;
					}
				}

				SetTransformScale(targetScale);
			}
		}

		/// <summary>
		/// Returns a zero vector when the parent is missing or is not a RectTransform.
		/// </summary>
		private Vector2 GetParentSize()
		{
			if (transform.parent != null) {
				RectTransform parent = transform.parent as RectTransform;
				if(parent != null)
				{
					return parent.rect.size;
				}
			}

			return Vector2.zero;
		}

		/// <summary>
		/// Duration grows with scale distance: going from 1 to 2 at 0.125 takes 0.125 s, and going
		/// from 1.5 to 1 takes 0.0625 s.
		/// </summary>
		private void UpdateAnimationTime(bool zoomIn)
		{
			_scaleAnimationLength = Mathf.Abs (_targetScale - _sourceScale) / _normalScale * (zoomIn ? _zoomInAnimationTime : _zoomOutAnimationTime);
			_scaleAnimationTime = 0;
		}

		/// <summary>
		/// The position is normalized. Does nothing when scaling is disabled, or when the board is
		/// already scaled and at full zoom.
		/// </summary>
		public void ZoomTo(Vector2 position)
		{
			if(CanBeScaled)
			{
				if (!Scaled || !AtFullZoom)
				{
					_isScaled = true;
					_targetPosition = position;
					_sourceScale = _scale;
					_targetScale = _zoomScale;
					_scaleStateChanging = true;
					UpdateAnimationTime (true);
					UpdateScrolls();
					SetScrollRectEnabled (false);
				}
			}
		}

		/// <summary>
		/// Converts a screen position to the board's normalized point before zooming.
		/// </summary>
		public void ZoomIn(Vector2 position)
		{
			ZoomTo (board.GetNormalizedLocalPoint (position));
			SetScrollRectEnabled (false);
		}

		public void OnScroll(PointerEventData data)
		{
			if(IsActive() && CanBeScaled)
			{
				zoomHandler.ScrollZoom (data.position, data.scrollDelta.y);
			}
		}

		private Vector2 scrollPosition
		{
			get
			{
				if(ScrollRect != null)
				{
					return ScrollRect.NormalizedPosition;
				}
				return Vector2.zero;
			}
			set
			{
				if(ScrollRect != null)
				{
					ScrollRect.NormalizedPosition = value;
				}
			}
		}

		/// <summary>
		/// ZoomOut's callback, invoked once when its animation ends and then cleared. When ZoomOut
		/// finds the board unscaled, the callback is never stored.
		/// </summary>
		private Action _animationStop;

		/// <summary>
		/// Keeps the current scroll position as the target, so zooming out stays centered where the
		/// view is. Posts BoardZoomedOut as the animation starts, not when it ends.
		/// </summary>
		public void ZoomOut(Action callback = null)
		{
			if(Scaled)
			{
				_targetPosition = scrollPosition;
				_isScaled = false;
				_sourceScale = _scale;
				_targetScale = _normalScale;
				_scaleStateChanging = true;
				_animationStop = callback;
				UpdateAnimationTime (false);
				UpdateScrolls();
				UISignals.Instance.BoardZoomedOut.Post();
			}
		}

		/// <summary>
		/// Converts the given transform's screen corners into this board's local space and takes
		/// corners 0 and 2 as the min and max.
		/// </summary>
		private Rect GetLocalRect(RectTransform transform)
		{
			Vector3[] corners = transform.GetScreenCorners ();
			Camera camera = transform.GetCamera();

			for (int i = 0; i < corners.Length; ++i)
			{
				Vector2 localPoint;
				rectTransform.ScreenPointToLocalPoint((Vector2)corners[i], out localPoint, camera);

				corners[i] = localPoint;
			}

			return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
		}

		#region Hover

		public void OnTileLeave(Tile tile)
		{
			EndHover(tile);
		}

		public void OnTileEnter(Tile tile)
		{
			BeginHover(tile);
		}

		/// <summary>
		/// For the dragged tile, updates only after the pointer moves more than _hoverThreshold. A
		/// move on another tile while hovering ends the hover.
		/// </summary>
		public void OnTileMove(Tile tile, PointerEventData data)
		{
			if (tile == _draggedTile)
			{
				if ((_hoverPosition - data.position).magnitude > _hoverThreshold)
				{
					_hoverPosition = data.position;

					if(_hover)
					{
						UpdateHoverPosition();
					}
					else
					{
						BeginHover(tile);
					}
				}
			}
			else if(_hover)
			{
				EndHover (tile);
			}
		}

		/// <summary>
		/// Acts only while scaled and hovering. Stops panning and resets the hover timer.
		/// </summary>
		private void EndHover(Tile tile)
		{
			if(Scaled && _hover)
			{
				StopScroll ();
				_hover = false;
				if(_draggedTile == tile)
				{
					_draggedTile = null;
				}
				_scrollTimer = 0.0f;
			}
		}

		/// <summary>
		/// Hover tracking starts only when the board is scaled.
		/// </summary>
		private void BeginHover(Tile tile)
		{
			if(Scaled && !_hover)
			{
				UpdateHoverPosition();
				_hover = true;
				_scrollTimer = 0.0f;
				_draggedTile = tile;
			}
		}

		private void UpdateHoverPosition()
		{
			Vector2 localPoint;
			if (rectTransform.ScreenPointToLocalPoint(_hoverPosition, out localPoint, null))
			{
				UpdateScroll(localPoint);
			}
		}

		/// <summary>
		/// Normalizes the point within the visible scroll rect. With a threshold of 0.2, x = 0.05
		/// gives lerp(6, 1, 0.25) = 4.75, so the direction is -4.75; x = 0.9 gives lerp(6, 1, 0.5)
		/// = +3.5. Before the delay elapses, the previous direction is kept.
		/// </summary>
		public void UpdateScroll(Vector2 position)
		{
			if(_scrollTimer >= ScrollDelay)
			{
				Rect localRect = GetLocalRect(ScrollRect.transform as RectTransform);
				
				Vector2 localPoint = Rect.PointToNormalized(localRect, position);
				Vector2 threshold = new Vector2(ScrollThreshold, ScrollThreshold);
			
				if (localPoint.x - threshold.x <= 0)
				{
					_scrollDirection.x = -Mathf.Lerp(ScrollSpeedMax, ScrollSpeedMin, localPoint.x / threshold.x);
				}
				else if (localPoint.x + threshold.x >= 1)
				{
					_scrollDirection.x = Mathf.Lerp(ScrollSpeedMax, ScrollSpeedMin, (1-localPoint.x) / threshold.x);
				}
				else
				{
					_scrollDirection.x = 0;
				}

				if (localPoint.y - threshold.y <= 0)
				{
					_scrollDirection.y = -Mathf.Lerp(ScrollSpeedMax, ScrollSpeedMin, localPoint.y / threshold.y);
				}
				else if (localPoint.y + threshold.y >= 1)
				{
					_scrollDirection.y = Mathf.Lerp(ScrollSpeedMax, ScrollSpeedMin, (1-localPoint.y) / threshold.y);
				}
				else
				{
					_scrollDirection.y = 0;
				}
			}
		}

		public void StopScroll()
		{
			_scrollDirection = Vector2.zero;
		}
		#endregion

		#region Double click

		/// <summary>
		/// Toggles only between full and normal zoom. At an in-between scale from free zoom, a
		/// double click does nothing.
		/// </summary>
		private void DoubleClick(PointerEventData data)
		{
			if(IsActive() && CanBeScaled && ! _scaleStateChanging)
			{
				if(Scaled && AtFullZoom)
				{ 
					ZoomOut();
				}
				else if(AtNormalZoom)
				{
					ZoomIn (data.position);
				}
			}
		}

		#endregion
	}
}
