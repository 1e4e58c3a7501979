/*
 * Draggable letter tile for the game UI. A pointer press enlarges the tile, raises it above its
 * siblings and plays a sound. Once a drag begins, the tile moves under the root canvas. Each drag
 * step then keeps it inside the canvas and looks for the tile location it overlaps most, sending
 * leave, enter and move notifications. When the drag ends, the drop is settled one frame later:
 * the tile either lands on the board or goes back to a rack. The press counter, drag flag,
 * remembered origin parent and position, and current hover location tie these handlers together.
 */
using System.Collections;
using System.Collections.Generic;
using Audio;
using cyteria.bellevo.framework;
using Utils;
using Engine;
using Game;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Widgets
{
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasGroup))]
	[RequireComponent(typeof(TilePainter))]
	public class Tile : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, ILoggable, IThemeManagerListener, IDragThresholdSetup, IPointerUpHandler, IPointerDownHandler
	{

		/// <summary>
		/// Applied to localScale on the first pointer press; GetGlobalScale also uses it as the
		/// rack-to-drag enlargement factor.
		/// </summary>
		private const float ScaleMultiplierOverBoard = 2f;
		/// <summary>
		/// Least summed overlap area a location must reach in FindBestTileLocation before it can be
		/// chosen.
		/// </summary>
		private const float INTERSECTION_THRESHOLD = 1f;
		private char _letter = ' ';
		private Point _position = new Point (-1, -1);
		private TileLocation _location;
		private TileState _tileState = TileState.Invalid;

		private Vector3 _originalPosition;
		private Transform _originalParent;
        [System.NonSerialized]
        public Point PositionInRack;

		private RectTransform _localRectTransform;
		private RectTransform _parentRectTransform;
        [System.NonSerialized]
        private RectTransform _rectTransform;

		private Elements.Tile _tile;

		private CanvasGroup _canvasGroup;
		private TilePainter _tilePainter;

		/// <summary>
		/// Location the tile is currently hovering over, kept so SetTileLocation can send leave and
		/// enter only when it changes.
		/// </summary>
		private TileLocation _oldTileLocation;
        private Movement _movement = new Movement();

		private bool _canDrag = true;
		/// <summary>
		/// Count of pointer downs not yet matched by a pointer up. Only the first press scales the
		/// tile, and a drag starts only while this is at least 1.
		/// </summary>
		private int _tilePressedCount = 0;

		private bool _onDrag = false;
		/// <summary>
		/// Vector3.zero means no scale is stored, and RestoreTileScale then does nothing.
		/// </summary>
		private Vector3 cachedScale = Vector3.zero;

		[SerializeField]
		private FlashAnimation _flashAnimationPrefab;
		private Vector2 _dragThreshold = Vector2.zero;

		public System.Action<Tile> ClickAction;
		/// <summary>
		/// Sibling index from before the press moved the tile to the end, restored on pointer up
		/// when no drag happened.
		/// </summary>
		private int _originalSiblingIndex;

		public Vector2 DragThreshold{ get { return _dragThreshold; } set { _dragThreshold = value; } } 

		public FlashAnimation FlashAnimationPrefab{ get { return _flashAnimationPrefab; } }
		public char Letter { get { return _letter; } set { _letter = value; } }
		public Point Position { get { return _position; } set { _position = value; } }
		public TileLocation Location { get { return _location; } set { _location = value; } }
		public Elements.Tile TileLink { 
			get { return _tile; } 
			set { 
				_tile = value; 
				UpdateTile (); 
			} 
		}
		public TileState TileState { get { return _tileState; } set { _tileState = value; } }

		public bool Interactable {
			get {
				return canvasGroup.blocksRaycasts;
			}
			set {
				canvasGroup.blocksRaycasts = value;
			}
		}

		public TileBackgroundType BackgroundType {
			get {
				return TilePainter.BackgroundType;
			}
			set {
				TilePainter.BackgroundType = value;
			}
		}

		public bool IsTranslucent {
			get {
				return TilePainter.IsTranslucent;
			}
			set {
				TilePainter.IsTranslucent = value;
			}
		}

		public bool CanDrag { get { return _canDrag; } set { _canDrag = value; } }
		public bool IsTeacher { 
			get { 
				return TileState == TileState.OnBoardTeacherGood || TileState == TileState.OnboardTeacherBad; 
			} 
		}
		public bool IsTemporary { get { return IsTeacher || IsGhost; } }
		public bool IsJustPlayed { get { return TileState == TileState.OnBoardJustPlayed;} }

		/// <summary>
		/// Setting this also updates the movement's largest distance from its begin cell.
		/// </summary>
		public Point DragPosition { get { return _movement.End; } set { _movement.End = value; } }
		public bool IsGhost
		{
			get { return TileState == TileState.OnboardGhost; }
			// Assigning false leaves the state unchanged; only true switches it to OnboardGhost.
			set { if (value) TileState = TileState.OnboardGhost; }
		}

		private TilePainter TilePainter {
			get {
				if (_tilePainter == null) {
					_tilePainter = GetComponent<TilePainter> ();
				}
				return _tilePainter;
			}
		}

		private CanvasGroup canvasGroup {
			get {
				if (_canvasGroup == null) {
					_canvasGroup = GetComponent<CanvasGroup> ();
				}
				return _canvasGroup;
			}
		}

		protected RectTransform rectTransform
		{
			get
			{
				if (_rectTransform == null)
					_rectTransform = transform as RectTransform;
				return _rectTransform;
			}
		}

		/// <summary>
		/// Records the current parent and local position first, so that ReturnBack and NoReturn
		/// know where the tile came from. It then reparents the tile to the nearest Canvas and
		/// turns raycast blocking off, so the moving tile is not hit by raycasts. Finally it caches
		/// the rect transforms that OnDrag and ClampToParentArea use.
		/// </summary>
		public void DetachFromCurrentParent()
		{
			StoreOriginalLocation ();

			var rootCanvas = GetComponentInParent<Canvas> ();
			transform.SetParent (rootCanvas.transform);
			Interactable = false;

			var oldLocation = _originalParent.GetComponent<TileLocation> ();
			if (oldLocation != null)
			{
				oldLocation.OnTileRemove (this, _originalPosition);
			}
			
			_localRectTransform = transform as RectTransform;
			_parentRectTransform = _localRectTransform.parent as RectTransform;
		}

		public void OnBeginDrag (PointerEventData data)
		{
			if (!CanDrag) {

                return;

			}

			// A drag starts only after a pointer down, and only once per drag.
			if (this._tilePressedCount >= 1 && !_onDrag) {
				this._onDrag = true;

				// Clearing the cached scale keeps the enlarged press scale after pointer up, so
				// the tile stays large while dragged and dropped.
				cachedScale = Vector3.zero;
				// The movement begins at the tile's current board cell; for a tile not placed on
				// the board this is (-1, -1) by default.
				_movement.Reset (_position.X, _position.Y);

				DetachFromCurrentParent ();
			}
		}

		/// <summary>
		/// Excludes inactive objects, objects whose own CanvasGroup is not interactable, other
		/// tiles, Text, and anything marked with GraphicIgnoreRaycast.
		/// </summary>
		private static bool IsIgnoredGraphic(Graphic graphic)
		{
			var canvasGroup = graphic.GetComponent<CanvasGroup>();
			bool interactable = canvasGroup ? canvasGroup.interactable : true;
			bool activeInHierarchy = graphic.gameObject.activeSelf && graphic.gameObject.activeInHierarchy;
			return !activeInHierarchy || !interactable || graphic.GetComponent<Tile>() != null || graphic.GetComponent<Text>() != null || graphic.GetComponent<GraphicIgnoreRaycast>() != null;
		}

		/// <summary>
		/// Keeps graphics whose depth is not -1, that are not ignored, and whose screen rect meets
		/// the given rect. They are sorted by depth in descending order, so the graphic drawn on
		/// top comes first.
		/// </summary>
		private List<Graphic> GetAllIntersectedGraphics(IList<Graphic> foundGraphics, Rect rect) {
			var res = new List<Graphic> ();
			for (int i = 0; i < foundGraphics.Count; i++) {
				var graphic = foundGraphics [i];
				Rect intersectionRect;
				if (graphic.depth != -1 && !IsIgnoredGraphic(graphic) && graphic.rectTransform.GetScreenRect ().Intersect (rect, out intersectionRect)) {
					res.Add (graphic);
				}
			}

			res.Sort((Graphic g1, Graphic g2) => { return g2.depth.CompareTo(g1.depth); });
			return res;
		}




		/// <summary>
		/// A TileLocation with a UI container reports its own visible rect. Any other graphic's
		/// screen rect is cut down by each ancestor RectTransform in turn, so parts scrolled or
		/// clipped out of view do not count.
		/// </summary>
		private Rect GetTileLocationVisibleRect(Graphic graphic, out TileLocation location) {
			location = graphic.GetComponent<TileLocation> ();
				if (location != null && location.HasUIContainer()) {
					return location.GetVisibleRect();
				} else {
					var rectTransform = graphic.rectTransform;
					var rect = rectTransform.GetScreenRect ();
					var parent = rectTransform.parent as RectTransform;
					while (parent != null) {
						rect.Intersect (parent.GetScreenRect (), out rect);
						parent = parent.parent as RectTransform;
					}

					return rect;
				}
		}

		/// <summary>
		/// Clamps each coordinate into the rect; for example, center (50, 50) with rect x 60..100,
		/// y 0..100 gives (60, 50).
		/// </summary>
		private Vector2 GetNearestToCenterRectPoint(Vector2 center, Rect rect) {
			return new Vector2 (center.x.Clamp (rect.xMin, rect.xMax), center.y.Clamp (rect.yMin, rect.yMax));
		}


		/// <summary>
		/// Graphics are walked from top to bottom while keeping freeRects, the parts of the
		/// on-screen tile rect not yet covered by a higher graphic. Every graphic is subtracted, so
		/// non-location panels hide what lies below them. Only TileLocation graphics score the area
		/// of their overlap with the free parts. Example: a 100x100 tile with a plain panel over
		/// its left half leaves a 50x100 free part, and a board below it then scores 5000.
		/// </summary>
		private TileLocation FindBestTileLocation(out Vector2 center) {
			TileLocation bestLocation = null;
			var tileRect = rectTransform.GetScreenRect ();
			center = tileRect.center;
			var canvas = GetComponentInParent<Canvas> ();
			if (canvas == null) {
				return bestLocation;
			}

			var graphics = GetAllIntersectedGraphics (GraphicRegistry.GetGraphicsForCanvas (canvas), tileRect);


			Rect bestRect = tileRect;
			Rect screenRect = Rect.MinMaxRect (0f, 0f, Screen.width, Screen.height);
			// A tile entirely off screen produces no candidate, and null is returned.
			if (tileRect.Intersect(screenRect, out tileRect)) {
				float bestAreaIntersection = 0f;


				Rect res;
				List<Rect> freeRects = new List<Rect>();
				freeRects.Add (tileRect);
				foreach (Graphic graphic in graphics) {
					TileLocation graphicLocation;
					Rect graphicRect = GetTileLocationVisibleRect(graphic, out graphicLocation);

					List<Rect> newFreeRects = new List<Rect>();
					List<Rect> areaRects = new List<Rect> ();
					float areaIntersection = 0f;
					foreach (var freeTileRect in freeRects) {
						if (graphicLocation != null && freeTileRect.Intersect (graphicRect, out res)) {
							areaIntersection += res.Area();
							areaRects.Add (res);
						}
						newFreeRects.AddRange (freeTileRect.Subtract (graphicRect));
					}

					// The strict comparison means a tie keeps the location found first, which is
					// the one drawn higher.
					if (graphicLocation != null && areaIntersection >= INTERSECTION_THRESHOLD && areaIntersection > bestAreaIntersection) {
						bestLocation = graphicLocation;
						bestAreaIntersection = areaIntersection;

						// If the location covered all the remaining free area, the whole clipped
						// tile rect is the best rect; otherwise the largest single overlap piece
						// is used.
						if (newFreeRects.Empty ()) {
							bestRect = tileRect;
						} else {
							bestRect = areaRects.Max ((r1, r2) => r1.Area ().CompareTo (r2.Area ()));
						}
					}
					freeRects = newFreeRects;
				}
			}

			// Moves the reported drop point onto the winning overlap so that it lies on the
			// visible part of the chosen location.
			if (bestLocation != null && !bestRect.Contains (center)) {
				center = GetNearestToCenterRectPoint (center, bestRect);
			}

			bestRect.x -= bestRect.width * TileCheckerRectExtraMultiplier;
			bestRect.y -= bestRect.height * TileCheckerRectExtraMultiplier;
			bestRect.width *= (1f + TileCheckerRectExtraMultiplier);
			bestRect.height *= (1f + TileCheckerRectExtraMultiplier);
			return bestLocation;
		}

		private void SetLocation(Transform parent, Vector2 position) {
			transform.SetParent (parent);
			transform.localPosition = position;
		}

		private void SetOriginalLocation(Transform parent, Vector2 position) {
			_originalParent = parent;
			_originalPosition = position;
		}
		private void StoreOriginalLocation() {
			SetOriginalLocation (transform.parent, transform.localPosition);
		}

		private void ResetOriginalLocation() {
			SetOriginalLocation (null, Vector2.zero);
		}

		/// <summary>
		/// Sends OnTileLeave to the previous location and OnTileEnter to the new one, but only when
		/// they differ; null just ends hovering.
		/// </summary>
		private void SetTileLocation(TileLocation tileLocation) {
			if (tileLocation != _oldTileLocation) {
				if (_oldTileLocation != null) {
					_oldTileLocation.OnTileLeave (this);
				}
				_oldTileLocation = tileLocation;

				if (_oldTileLocation != null) {
					_oldTileLocation.OnTileEnter (this);
				}
			}
		}

		private const float TileCheckerRectExtraMultiplier = 0.3f;

		/// <summary>
		/// _onDrag is cleared at once, while FinishDrag carries on in the coroutine.
		/// </summary>
		public void OnEndDrag(PointerEventData data)
		{
			if (CanDrag && _onDrag) {
				StartCoroutine (FinishDrag (data));
			

				this._onDrag = false;
			}
		}

		/// <summary>
		/// Acts only while the tile is still a direct child of a canvas, meaning it is detached and
		/// not yet placed. After waiting one frame it ends hovering and asks the best location to
		/// accept the drop.
		/// </summary>
		private IEnumerator FinishDrag(PointerEventData data) {
			if (transform.parent.GetComponent<Canvas> () != null) {
				yield return null;

				var eventCamera = data.pressEventCamera;

                SetTileLocation(null);

				Vector2 center;
				var location = FindBestTileLocation(out center);
				bool dropHandled = location != null && location.OnDrop (this, center, eventCamera);
                // On a board drop, a tile that never left its begin cell gets a forced
                // joker-letter request. Any other outcome, including a handled drop on a location
                // that is not the Board, goes through ReturnBack.
                if (dropHandled && location is Board)
                {
                    if (!_movement.WasMovedFromBeginCell())
                    {
                        AskJokerLetter(true);
                        _movement.Reset(-1, -1);
                    }
                    NoReturn();
                }
                else
                {
                    ReturnBack();
                }
            }
		}

		/// <summary>
		/// Finds the owning rack by searching upward from the origin parent: first a game window's
		/// rack, then an exchange dialog's player rack, then a game window inside a parent window,
		/// including inactive ones. Interactivity and the press and drag state are reset even when
		/// no origin is known.
		/// </summary>
		private void ReturnBack() {
			if (_originalParent != null) {
				var handler = _originalParent.GetComponentInParent<GameWindowHandler> ();
				if (handler != null) {
					handler.Rack.PutTileBackInRack (this);
				} else {
					var exchangeHandler = _originalParent.GetComponentInParent<ExchangeDlgHandler> ();
					if (exchangeHandler != null) {
						exchangeHandler.PlayerRack.PutTileBackInRack (this);
					} else {
                        var popupHandler = _originalParent.GetComponentInParent<ParentWindowHandler>();
                        if (popupHandler != null) {
                            handler = popupHandler.GetComponentInChildren<GameWindowHandler>(true);
                            if (handler != null)
                            {
                                handler.Rack.PutTileBackInRack(this);
                            }
                        }
					}
				}
			}

			Interactable = true;
			_onDrag = false;
			_tilePressedCount = 0;
		}


		/// <summary>
		/// Lets the origin location know the tile will not come back to it, then makes the tile
		/// hit-testable again.
		/// </summary>
		private void NoReturn() {
			if (_originalParent != null) {
				var tileLocation = _originalParent.GetComponent<TileLocation> ();
				if (tileLocation != null) {
					tileLocation.OnTileNoReturn (this);
				}
			}
			Interactable = true;
		}

		public void OnClick() {
			if (IsJustPlayed) {
				AskJokerLetter (true);
			}

			if (ClickAction != null) {
				ClickAction (this);
			}
		}

        /// <summary>
        /// Repeated presses only raise the count. On the first press the current scale is cached
        /// and the tile is doubled in size, for example from (1,1) to (2,2). A rack or board sound
        /// plays, and the tile is moved last among its siblings so it draws on top.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            _tilePressedCount++;
            if (_tilePressedCount > 1)
            {
                return;
            }

            cachedScale = transform.localScale;
            transform.localScale *= ScaleMultiplierOverBoard;

            if (TileState == TileState.OnRack)
            {
                Singleton<AudioSignals>.Instance.TileFromRack.Send();
            }
            else
            {
                Singleton<AudioSignals>.Instance.TileFromBoard.Send();
            }

            SetTileLastInHierarchy();
        }

        /// <summary>
        /// Effects run only when the last press is released. The sibling index is restored only if
        /// no drag happened, since a drag has reparented the tile. Tiles in the Moving state make
        /// no sound, and a rack sound is skipped for the location named "PlayerRack".
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            _tilePressedCount--;
            if (_tilePressedCount == 0)
            {
                RestoreTileScale();
                if (!_onDrag)
                {
                    ReturnOriginalHierarchyPos();
                }

                if (TileState != TileState.Moving)
                {
                    if (TileState == TileState.OnRack || (Location != null && Location is ExchangeRack))
                    {
                        if (Location == null || !Location.name.Equals("PlayerRack"))
                            Singleton<AudioSignals>.Instance.TileToRack.Send();
                    }
                    else
                    {
                        Singleton<AudioSignals>.Instance.TileToBoard.Send();
                    }

                }
            }
            else if (_tilePressedCount < 0)
            {
                _tilePressedCount = 0;
            }
        }

        /// <summary>
        /// Undoes an active press that is not a drag by clearing the count and restoring the scale;
        /// the sibling index is left as it is.
        /// </summary>
        public void UnfocusTile()
        {

            if (!_onDrag && _tilePressedCount > 0)
            {
                _tilePressedCount = 0;
                RestoreTileScale();
            }
        }

        private void RestoreTileScale()
        {
            if (cachedScale != Vector3.zero)
            {
                SetScale(cachedScale);
            }
        }

		/// <summary>
		/// Only joker tiles ask. Without force, the request is made only while the joker's letter
		/// is still a blank space.
		/// </summary>
		public void AskJokerLetter(bool force = false) {
			if (TileLink != null) {
				if (TileLink.IsJoker) {
					if (force || TileLink.Letter == ' ') {
						Singleton<EngineSignals>.Instance.JokerTileLetterRequired.Post (this);
					}
				}
			}
		}

		public void PlaceOnBoard() {
			if (TileLink != null) {
				Singleton<EngineSignals>.Instance.TilePlacedOnBoard.Send (this);
			}
		}

		/// <summary>
		/// Places the tile directly and forgets its origin, so a later ReturnBack or NoReturn makes
		/// no origin-specific call.
		/// </summary>
		public void DropTo(GameObject dest, Vector2 position) {
			SetTileLocation (null);
			SetLocation (dest.transform, position);
			ResetOriginalLocation ();
		}

		public void OnDrag(PointerEventData data)
		{
			// Converts the pointer position to the canvas's local space. If the conversion fails,
			// the last position is kept, but clamping and hover detection still run.
			if (_onDrag && CanDrag && _localRectTransform != null && (_parentRectTransform != null)) {
				Vector2 localPoint;
				if (_parentRectTransform.ScreenPointToLocalPoint(data.position, out localPoint, data.pressEventCamera))
				{
					_localRectTransform.localPosition = localPoint;
				}
				ClampToParentArea ();
				MoveTile (data);
			}
			 
		}

		/// <summary>
		/// Rewrites data.position to the adjusted center before forwarding it, so the location
		/// works with the point on its visible overlap.
		/// </summary>
		private void MoveTile(PointerEventData data) {
			Vector2 center;
			var location = FindBestTileLocation (out center);
			SetTileLocation (location);
			if (location != null) {
				data.position = center;
				location.OnTileMove (this, data);
			}
		}

		/// <summary>
		/// Limits the tile's pivot position to the parent rect. Example: with a centered pivot, a
		/// 100-wide tile and a parent spanning x -500..500, the limits are -500 and 500, so up to
		/// half the tile may extend past an edge.
		/// </summary>
		private void ClampToParentArea() {
			var centerVector = _localRectTransform.rect.size * 0.5f;
			var minTileVector = _parentRectTransform.rect.min - _localRectTransform.rect.min - centerVector;
			var maxTileVector = _parentRectTransform.rect.max - _localRectTransform.rect.max + centerVector;
			var newPosition = _localRectTransform.localPosition;
			newPosition.x = Mathf.Clamp (newPosition.x, minTileVector.x, maxTileVector.x);
			newPosition.y = Mathf.Clamp (newPosition.y, minTileVector.y, maxTileVector.y);
			_localRectTransform.localPosition = newPosition;
		}

		private const string tilePrefabName = "Prefabs/UI/Widgets/Tile";
		/// <summary>
		/// Takes a tile from the game-object manager by prefab path first. Otherwise it loads the
		/// prefab from Resources and creates it through the manager. It returns null if the prefab
		/// cannot be loaded.
		/// </summary>
		public static Tile CreateTile() {
			var tileObject = ViewManager.GameObjectsManager.GetGameObject (tilePrefabName);
			if (tileObject == null) {
				var prefab = Resources.Load<GameObject> (tilePrefabName);
				if (prefab == null) {
					return null;
				}
				tileObject = ViewManager.GameObjectsManager.CreateGameObject (tilePrefabName, prefab);
			}
			tileObject.name = "Tile";
			return tileObject.GetComponent<Tile> ();
		}

		public void UpdateTile(){
			TilePainter.TileLink = _tile;
			TilePainter.SetAllDirty ();
		}

		/// <summary>
		/// If there is no TileAnimation component, nothing moves and onFinish is not called.
		/// Otherwise the tile stays non-interactive until the animation's finish callback runs.
		/// </summary>
		public void AnimateShuffleMove(Vector2 newPosition, Transform newParent, System.Action onFinish) {
            UnfocusTile();
			var tileAnimation = GetComponent<TileAnimation> ();
			if (tileAnimation != null) {
				Interactable = false;
				onFinish += () => {
					Interactable = true;
				};
				tileAnimation.AnimateShuffle (newPosition, newParent, onFinish);
			}
		}

		/// <summary>
		/// Per axis, the location's local scale for this tile times the location's lossy scale,
		/// divided by the canvas's lossy scale. For example, 0.5 × 2 / 1 gives 1.
		/// </summary>
		public Vector2 GetGlobalScaleOnLocation(TileLocation location) {
			var canvasLossyScale = GetComponentInParent<Canvas> ().transform.lossyScale;
			Vector2 canvasScale = canvasLossyScale;
			var rackScale = location.transform.lossyScale;
			Vector2 locationScale = rackScale;
			var scale = location.GetLocalScale (this);
			return new Vector2 (scale.x * locationScale.x / canvasScale.x, scale.y * locationScale.y / canvasScale.y );
		}

		/// <summary>
		/// Relies on _originalParent having been recorded. In the exchange dialog the result is the
		/// rack scale doubled. In the game window the doubled rack scale is clamped between the
		/// unzoomed board scale times maxScale and twice that, but never below the rack scale.
		/// Example: rack 0.3 gives 0.6, board 0.6 with maxScale 1.5 gives bounds 0.9 to 1.8, so the
		/// result is 0.9.
		/// </summary>
		public Vector2 GetGlobalScale() {
			GameWindowHandler gameWindowHandler = _originalParent.GetComponentInParent<GameWindowHandler> ();
            ExchangeDlgHandler exchangeDlgHandler = _originalParent.GetComponentInParent<ExchangeDlgHandler>();

            if (exchangeDlgHandler != null)
            {
                return GetGlobalScaleOnLocation(exchangeDlgHandler.PlayerRack) * ScaleMultiplierOverBoard;
            }
            else if (gameWindowHandler != null) {
                var rackScale = GetGlobalScaleOnLocation(gameWindowHandler.Rack);
                var boardScale = GetGlobalScaleOnLocation(gameWindowHandler.Board);
                var boardScaler = gameWindowHandler.Board.GetComponent<BoardScaler>();
                float maxScale = 1f;
                if (boardScaler != null)
                {
                    // Dividing by the scaler's current scale removes the board zoom from the board
                    // scale.
                    boardScale /= boardScaler.Scale;
                    maxScale = boardScaler.MaxScale;
                }
                
                float ratio = ScaleMultiplierOverBoard * maxScale;
                var rackScaleVector = rackScale * ScaleMultiplierOverBoard;
                rackScaleVector.x = Mathf.Max (Mathf.Min (Mathf.Max (rackScaleVector.x, boardScale.x * maxScale), boardScale.x * ratio), rackScale.x);
                rackScaleVector.y = Mathf.Max (Mathf.Min (Mathf.Max (rackScaleVector.y, boardScale.y * maxScale), boardScale.y * ratio), rackScale.y); ;
				return rackScaleVector;
			} else {
				return Vector2.one;
			}
			
	
		}

		public Vector2 GetSize() {
			return rectTransform.rect.size;
		}

		public void SetScale(Vector2 newScale) {
			rectTransform.localScale = newScale;
		}

		/// <summary>
		/// Tiles parented directly to the canvas are ones left detached. The loop runs backwards
		/// because unparenting shifts later indices. Destroy is deferred to the end of the frame,
		/// so unparenting first removes each tile from the canvas at once.
		/// </summary>
		public static void ClearFreeTilesOnScene(MonoBehaviour component) {
			var rootCanvas = component.GetComponentInParent<Canvas> ();
			if (rootCanvas != null) {
				var parentTransform = rootCanvas.gameObject.transform;
				for (int i = parentTransform.childCount - 1; i >= 0; i--) {
					var child = parentTransform.GetChild (i);
					if (child.GetComponent<Tile> () != null) {
						child.SetParent (null);
						GameObject.DestroyObject (child.gameObject);
					}
				}
			}
		}
		public static bool HasFreeTilesOnScene(MonoBehaviour component) {
			var rootCanvas = component.GetComponentInParent<Canvas> ();
			if (rootCanvas != null) {
				var parentTransform = rootCanvas.gameObject.transform;
				for (int i = parentTransform.childCount - 1; i >= 0; i--) {
					var child = parentTransform.GetChild (i);
					if (child.GetComponent<Tile> () != null) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Any drag in progress is cancelled first so it does not act on the tiles being returned.
		/// The backwards loop allows ReturnBack to reparent children while it runs.
		/// </summary>
		public static void ReturnBackTilesOnScene(MonoBehaviour component) {
			var inputModule = FindObjectOfType (typeof(SingleTouchInputModule)) as SingleTouchInputModule;
			if (inputModule != null) {
				inputModule.CancelDrag ();
			}
			var rootCanvas = component.GetComponentInParent<Canvas> ();
			if (rootCanvas != null) {
				var parentTransform = rootCanvas.gameObject.transform;
				for (int i = parentTransform.childCount - 1; i >= 0; i--) {
					var tile = parentTransform.GetChild (i).GetComponent<Tile> ();
					if (tile != null) {
						tile.ReturnBack ();
					}
				}
			}
		}



		private void SetTileLastInHierarchy()
		{
			_originalSiblingIndex = transform.GetSiblingIndex();
			transform.SetAsLastSibling();
		}


		private void ReturnOriginalHierarchyPos()
		{
			transform.SetSiblingIndex(_originalSiblingIndex);
		}


		public void ThemeChanged(Theme newTheme){
			TilePainter.TileStyle = newTheme.TileStyle;
		}

		/// <summary>
		/// The tile listens for theme changes only while it is enabled.
		/// </summary>
		protected override void OnEnable(){
			base.OnEnable ();
			var themeManager = Singleton<ThemeManager>.Instance;
			if (themeManager != null) {
				themeManager.AddListener (this);
			}
		}


		protected override void OnDisable(){
			base.OnDisable ();
			var themeManager = Singleton<ThemeManager>.Instance;
			if (themeManager != null) {
				themeManager.RemoveListener (this);
			}
		}


        /// <summary>
        /// Tracks a drag's begin cell and the largest per-axis distance of any end cell from it.
        /// The value -1 means no end has been set since Reset.
        /// </summary>
        private class Movement
        {
            public Point Begin;
            Point _end;
            int _maxDistance = -1;

            public Point End { get { return _end; }
                set {
                    _end = value;
                    // Example: with Begin (7, 7), setting End (7, 8) raises the distance to 1;
                    // setting only (7, 7) gives 0, so WasMovedFromBeginCell stays false.
                    _maxDistance = System.Math.Max(System.Math.Max(System.Math.Abs(Begin.X - _end.X), _maxDistance), System.Math.Max(System.Math.Abs(Begin.Y - _end.Y), _maxDistance));
                }
            }

            public bool WasMovedFromBeginCell()
            {
                return _maxDistance > 0;
            }

            public void Reset(int x = -1, int y = -1)
            {
                Begin = new Point(x, y);
                _maxDistance = -1;
            }
        }
	}
}
