/*
 * Turns a horizontal ScrollRect into a pager: each page has a normalized scroll anchor, drags are
 * judged as swipes, and the view then eases to the chosen page's anchor. DragBegin records where
 * and when a drag starts, DragEnd picks a direction, and ScrollPage selects the page on the
 * PageIndicator and starts the easing that Update runs. The indicator's SelectedPageId is taken as
 * the current page, so it and the anchors must stay in step. Page content comes from SymbolGrid,
 * whose page width ReconstructPanels sets.
 */
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Widgets
{
    public class PagedGrid : MonoBehaviour, ILoggable
    {
        // PUBLIC
        public float SnapDuration = 1;
        public bool SnapInH = true;
        public UnityEngine.UI.ScrollRect Scroll;
        public Widgets.PageIndicator Pager;
        public Widgets.SymbolGrid SymbolGrid;
        public Vector2 defaultCellSize = new Vector2(10,10);
        // PRIVATE
        private System.Collections.Generic.List<float> _panelsAnchors = new System.Collections.Generic.List<float>();

        private const float MIN_SCREEN_DISTANCE_TO_ACTIVATE_SWIPE = 0.2f;
        private const float MIN_SPEED_SCREEN_WIDTH_PER_SECONDS_SWIPE = 0.8f;
        private bool _lerpH = false;
        private float _targetH = 0;
        private float _currentSnapDuration = 0;
        private enum SwipeDirection
        {
            Left = -1,
            Right = 1,
            None = 0,
        }

        private float _dragBeginNormalizedPosition = 0;
        private float _dragBeginTime = 0;

        public int PageCount
        {
            get
            {
                return _panelsAnchors.Count;
            }

            // Anchors spread evenly over 0 to 1; four pages give 0, 0.333, 0.667 and 1. A single
            // page sits at 0.
            set
            {
                _panelsAnchors.Clear ();
                for (int i = 0; i < value; i++)
                {
                    _panelsAnchors.Add (value > 1 ? (float)i / ((float)value - 1) : 0f);
                }
                Pager.PageCount = value;
            }
        }

        /// <summary>
        /// Waits one frame before applying the count, then returns to page 0 with the scroll at its
        /// left end.
        /// </summary>
        System.Collections.IEnumerator SetPageCountDelay (int pages)
        {
            yield return null;
            PageCount = pages;
            Pager.Select (0);
            Scroll.horizontalNormalizedPosition = 0;
        }

        public void SetPageCount (int pages)
        {
            StartCoroutine (SetPageCountDelay (pages));
        }

        public void ReconstructPanels ()
        {
            // One page is as wide as this object's parent rect; marking the layout dirty makes the
            // grid lay itself out again.
            SymbolGrid.PageWidth = (transform.parent as RectTransform).rect.width;
            SymbolGrid.SetLayoutDirty ();
        }

        public void AddElement (char emoticon, string data)
        {
            SymbolGrid.AddElement (emoticon, data);
        }

        // UNITY

        private void Update ()
        {
            if (_lerpH)
            {           
                _currentSnapDuration += Time.deltaTime;
                // The blend factor grows with elapsed time: with elasticity 0.1 and SnapDuration 1
                // it equals the seconds since the snap began, so the view reaches the anchor after
                // at most one second.
                Scroll.horizontalNormalizedPosition = Mathf.Lerp (Scroll.horizontalNormalizedPosition, _targetH, 10 * Scroll.elasticity * _currentSnapDuration / SnapDuration);

                if (Mathf.Abs (Scroll.horizontalNormalizedPosition - _targetH) < 0.001f)
                {
                    Scroll.horizontalNormalizedPosition = _targetH;
                    _lerpH = false;
                }
            }
        }

        public void DragBegin ()
        {
            _dragBeginNormalizedPosition = Scroll.horizontalNormalizedPosition;
            _dragBeginTime = Time.time;
        }

        public void OnDrag ()
        {
            // Stops the snap so that Update no longer writes the scroll position while the user
            // drags.
            _lerpH = false;
        }

        public void DragEnd ()
        {
            if (Scroll.horizontal && SnapInH)
            {
                var direction = GetSwipeDirection ();
                ScrollPage (direction);
            }
            _dragBeginNormalizedPosition = 0;
        }

        private SwipeDirection GetSwipeDirection ()
        {
            var currentNormalizedPosition = Scroll.horizontalNormalizedPosition;
            // The normalized delta times the page count gives the distance in page widths. A swipe
            // counts when it covers more than 0.2 pages or moves faster than 0.8 pages per second;
            // the speed uses the time elapsed since the drag began.
            var dragDuration = Time.time - _dragBeginTime;
            // Example with 5 pages: a drag of 0.03 in 0.1 s covers only 0.15 pages, which is too
            // short, but its speed of 1.5 pages per second still counts as a swipe.
            if (
                Mathf.Abs (currentNormalizedPosition - _dragBeginNormalizedPosition) * PageCount > MIN_SCREEN_DISTANCE_TO_ACTIVATE_SWIPE ||
                (dragDuration > 0 && Mathf.Abs (currentNormalizedPosition - _dragBeginNormalizedPosition) * PageCount / dragDuration > MIN_SPEED_SCREEN_WIDTH_PER_SECONDS_SWIPE)
                )
            {
                // Right means the normalized position grew, which moves to the next page.
                return currentNormalizedPosition > _dragBeginNormalizedPosition ? SwipeDirection.Right : SwipeDirection.Left;
            }
            else
            {
                return SwipeDirection.None;
            }
        }

        public void ScrollLeft ()
        {
            ScrollPage (SwipeDirection.Left);
        }

        public void ScrollRight ()
        {
            ScrollPage (SwipeDirection.Right);
        }

        private void ScrollPage (SwipeDirection direction = SwipeDirection.None)
        {
            // Left is -1, Right is +1 and None is 0; None re-snaps to the current page, so a short
            // drag springs back.
            int id = Pager.SelectedPageId + (int)direction;


            // A swipe past the first or last page does nothing and leaves the scroll where the
            // drag ended.
            if (id < PageCount && id >= 0)
            {
                Pager.Select (id);
                _targetH = _panelsAnchors [id];
                _lerpH = true;
                _currentSnapDuration = 0;
            }
        }
    }
}
