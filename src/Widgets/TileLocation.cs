/*
 * Base drop target for dragged tiles inside a UI RectTransform. OnDrop and OnTileMove convert
 * screen points to local points. They then go through the virtual CanDrop, TransformPosition and
 * OnTileOver hooks, which subclasses such as grids override. By default a drop is accepted
 * anywhere and the tile keeps the dropped position. OnTileAdd and OnTileRemove set the tile's
 * Location and switch it between local and global scale.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Widgets
{
    [RequireComponent(typeof(RectTransform))]
    public class TileLocation : UIBehaviour
    {
        [System.NonSerialized]
        private RectTransform _rectTransform;

        [SerializeField]
        private RectTransform _uiContainer;
        
        public RectTransform rectTransform
        {
            get
            {
                if(_rectTransform == null)
                {
                    // Cached on first use; RequireComponent ensures the cast finds a
                    // RectTransform.
                    _rectTransform = transform as RectTransform;
                }

                return _rectTransform;
            }
        }

        public bool HasUIContainer()
        {
            return (_uiContainer != null);
        }

        public Rect GetVisibleRect()
        {
            Rect rect = rectTransform.GetScreenRect();
            // The _rectTransform field was filled by the rectTransform getter call just above.
            RectTransform container = HasUIContainer() ? _uiContainer : _rectTransform.parent as RectTransform;
            // The overlap written back into rect is the part of this location visible inside the
            // container on screen.
            RectExtensions.Intersect(rect, container.GetScreenRect(), out rect);
            return rect;
        }

        public bool OnDrop(Tile tile, Vector2 position, Camera eventCamera)
        {
            Vector2 localPosition;
            // The checks run in order: null tile, failed screen-to-local conversion, then CanDrop.
            // A false result tells the caller the drop was rejected.
            if(tile == null || !rectTransform.ScreenPointToLocalPoint(position, out localPosition, eventCamera) || !CanDrop(tile, localPosition))
            {
                return false;
            }

            OnTileDrop(tile, localPosition);
            
            return true;
        }

        protected virtual bool CanDrop(Tile tile, Vector2 position)
        {
            return true;
        }

        public virtual void OnTileNoReturn(Tile tile)
        {
        }

        protected virtual void OnTileDrop(Tile tile, Vector2 position)
        {
            // CanDrop is tested again here, so an accepted drop through OnDrop runs it twice.
            if(CanDrop(tile, position))
            {
                OnTileAdd(tile, position, TilePlacementType.Manual);
            }
        }

        public virtual Vector2 GetGlobalScale(Tile tile)
        {
            return tile.GetGlobalScale();
        }

        public virtual Vector2 GetLocalScale(Tile tile)
        {
            return Vector2.one;
        }

        protected virtual Vector2 TransformPosition(Tile tile, Vector2 position)
        {
            return position;
        }

        public virtual void OnTileAdd(Tile tile, Vector2 position, TilePlacementType type)
        {
            tile.Location = this;
            // Location is set before DropTo. TransformPosition can snap the point, as TileGrid
            // does, before the local scale is applied.
            tile.DropTo(gameObject, TransformPosition(tile, position));
            tile.SetScale(GetLocalScale(tile));
        }

        public virtual void OnTileRemove(Tile tile, Vector2 position)
        {
            tile.Location = null;
            // On removal the tile goes back to its global scale.
            tile.SetScale(GetGlobalScale(tile));
        }

        public virtual void OnTileMove(Tile tile, PointerEventData data)
        {
            Vector2 position;
            if(tile == null || !rectTransform.ScreenPointToLocalPoint(data.position, out position, data.pressEventCamera))
            {
                return;
            }

            // Hover positions also pass through TransformPosition, so in a grid OnTileOver
            // receives a snapped cell centre.
            OnTileOver(tile, TransformPosition(tile, position));
        }

        protected virtual void OnTileOver(Tile tile, Vector2 position)
        {
            
        }

        public virtual void OnTileLeave(Tile tile)
        {
            
        }
        
        public virtual void OnTileEnter(Tile tile)
        {
            
        }

        public virtual void OnTileEndHover(Tile tile, Vector2 position)
        {
            
        }

        public virtual void OnTileHover(Tile tile, Vector2 position)
        {

        }
    }
}
