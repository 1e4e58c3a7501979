/*
 * Divides a TileLocation's rect into GridSize.X by GridSize.Y cells and snaps tiles to cell
 * centres. Local points are normalised to the rect, turned into cell indices, and mirrored when an
 * axis is inverted. Snapping applies the same mirroring in reverse. Drop, hover, add and remove
 * events from the base class are translated into cell-based virtual hooks that subclasses can
 * override. Subclasses also supply GetTilesAt. Adding a tile raises a flag, and LateUpdate then
 * re-snaps every tile that GetTilesAt reports.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Widgets
{
    public abstract class TileGrid: TileLocation
    {
        /// <summary>
        /// Starts at 0×0; for a zero-sized axis ToIndex returns −1 and SnapAt keeps the point's own
        /// coordinate.
        /// </summary>
        private Utils.Point _gridSize = new Utils.Point(0, 0);

        private bool _needCorrectTilePositions;

        public Utils.Point GridSize
        {
            get
            {
                return _gridSize;
            }
            set
            {
                _gridSize = value;
            }
        }

        private bool _invertVerticaly = false;
        public bool InvertVerticaly
        {
            get
            {
                return _invertVerticaly;
            }
            set
            {
                _invertVerticaly = value;
            }
        }

        private bool _invertHorizontaly = false;
        public bool InvertHorizontaly
        {
            get
            {
                return _invertHorizontaly;
            }
            set
            {
                _invertHorizontaly = value;
            }
        }

        private int ToIndex(float p, int n)
        {
            // Example: p 0.62 and n 4 give floor(2.48) = 2; p 1.0 gives 4, clamped to the last
            // cell 3.
            return n == 0 ? -1 : Mathf.Clamp(Mathf.FloorToInt(p * n), 0, n - 1);
        }

        private float SnapAt(float g, float p, int n)
        {
            // Returns the normalised centre of cell g: g 2 and n 4 give 2.5 / 4 = 0.625.
            return n == 0 ? p : (g + 0.5f) / n;
        }

        protected Utils.Point CalculateGridPosition(Vector2 position)
        {
            // PointToNormalized maps the rect's min corner to 0 and its max corner to 1.
            Vector2 normPoint = Rect.PointToNormalized(((RectTransform) transform).rect, position);
            Utils.Point gridPosition = new Utils.Point();
            gridPosition.X = ToIndex(normPoint.x, _gridSize.X);
            gridPosition.Y = ToIndex(normPoint.y, _gridSize.Y);
            // Mirroring swaps ends: with 5 columns, physical index 0 becomes logical index 4.
            gridPosition.X = InvertHorizontaly ? _gridSize.X - gridPosition.X - 1 : gridPosition.X;
            gridPosition.Y = InvertVerticaly ? _gridSize.Y - gridPosition.Y - 1 : gridPosition.Y;
            return gridPosition;
        }

        /// <summary>
        /// The mirroring is applied again here to turn a logical cell back into its physical index.
        /// The default position matters only on a zero-sized axis, where SnapAt returns that axis's
        /// normalised coordinate unchanged.
        /// </summary>
        public Vector2 CalculateSnapPosition(Utils.Point gridPosition, Vector2 position = default(Vector2))
        {
            Vector2 normPoint = Rect.PointToNormalized(((RectTransform)transform).rect, position);
            Utils.Point gridIndex = new Utils.Point();
            gridIndex.X = InvertHorizontaly ? _gridSize.X - gridPosition.X - 1 : gridPosition.X;
            gridIndex.Y = InvertVerticaly ? _gridSize.Y - gridPosition.Y - 1 : gridPosition.Y;
            normPoint.x = SnapAt(gridIndex.X, normPoint.x, _gridSize.X);
            normPoint.y = SnapAt(gridIndex.Y, normPoint.y, _gridSize.Y);

            return Rect.NormalizedToPoint(((RectTransform)transform).rect, normPoint);
        }

        public Vector2 CalculateCellSize()
        {
            Vector2 size = ((RectTransform)transform).rect.size;
            return new Vector2(size.x / GridSize.X, size.y / GridSize.Y);
        }

        protected Vector2 GetLocalRectScale(Vector2 size)
        {
            Vector2 cellSize = CalculateCellSize();
            // One uniform factor keeps the aspect ratio: a 100×80 cell and a 50×50 item give
            // min(2, 1.6) = 1.6.
            float scale = Mathf.Min(cellSize.x / size.x, cellSize.y / size.y);
            return new Vector2(scale, scale);
        }

        public override Vector2 GetLocalScale(Tile tile)
        {
            return GetLocalRectScale(tile.GetSize());
        }

        protected Rect CalculateCellRect(Vector2 gridPosition)
        {
            Vector2 cellSize = CalculateCellSize();
            // The origin is cellSize times the index, measured from local (0,0) rather than from
            // the rect's min corner: cell (2,1) of size 100×80 starts at (200,80).
            return new Rect(cellSize.x * gridPosition.x, cellSize.y * gridPosition.y, cellSize.x, cellSize.y);
        }

        protected override Vector2 TransformPosition(Tile tile, Vector2 position)
        {
            Utils.Point gridPosition = CalculateGridPosition(position);
            return CalculateSnapPosition(gridPosition, position);
        }

        protected override bool CanDrop(Tile tile, Vector2 position)
        {
            return CanDropCell(CalculateGridPosition(position));
        }

        protected virtual bool CanDropCell(Utils.Point gridPosition)
        {
            return true;
        }

        protected override void OnTileOver(Tile tile, Vector2 position)
        {
            base.OnTileOver(tile, position);
            OnTileOverCell(tile, CalculateGridPosition(position));
        }

        protected virtual void OnTileOverCell(Tile tile, Utils.Point gridPosition)
        {
            if (tile != null)
            {
                // DragPosition records the cell currently under the dragged tile.
                tile.DragPosition = gridPosition;
            }
        }

        public override void OnTileAdd(Tile tile, Vector2 position, TilePlacementType type)
        {
            base.OnTileAdd(tile, position, type);
            OnTileAddCell(tile, CalculateGridPosition(position), type);
        }

        protected virtual void OnTileAddCell(Tile tile, Utils.Point gridPosition, TilePlacementType type)
        {
            tile.Position = gridPosition;
            // The flag defers re-snapping to LateUpdate, so several adds in one frame lead to a
            // single pass.
            _needCorrectTilePositions = true;
        }

        protected void UpdateTilesPositions()
        {
            for (int i = 0; i < _gridSize.Y; i++)
            {
                for (int j = 0; j < _gridSize.X; j++)
                {
                    // Each tile is placed by its own Position, not by the cell index being looped
                    // over.
                    List<Tile> tiles = GetTilesAt(new Utils.Point(j, i));
                    foreach (var tile in tiles)
                    {
                        // An exception for one tile is ignored, so the remaining tiles are still
                        // placed.
                        try
                        {
                            if (tile != null)
                            {
                                tile.transform.localPosition = CalculateSnapPosition(tile.Position, Vector2.zero);
                            }
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                }
            }
        }

        private void LateUpdate()
        {
            if (_needCorrectTilePositions)
            {
                _needCorrectTilePositions = false;
                UpdateTilesPositions();
            }
        }

        public abstract List<Tile> GetTilesAt(Utils.Point position);

        public override void OnTileRemove(Tile tile, Vector2 position)
        {
            base.OnTileRemove(tile, position);
            // The cell comes from tile.Position, recorded when the tile was added, not from the
            // position argument.
            OnTileRemoveCell(tile, tile.Position);
        }

        protected virtual void OnTileRemoveCell(Tile tile, Utils.Point gridPosition)
        {
            // (−1,−1) marks the tile as off the grid; IsValidCellIndex rejects it.
            tile.Position = new Utils.Point(-1, -1);
        }
        
        protected bool IsValidCellIndex(Utils.Point gridPosition)
        {
            return (0 <= gridPosition.X && gridPosition.X < _gridSize.X && 0 <= gridPosition.Y && gridPosition.Y < _gridSize.Y);
        }

        public virtual TileHintScript ShowHint(Utils.Point position, bool isCorrect)
        {
            // The hint is placed at the cell centre and scaled to fit one cell before its
            // animation starts.
            Vector2 localPosition = CalculateSnapPosition(position, Vector2.zero);
            TileHintScript hint = TileHintScript.CreateTileHint(this.gameObject, localPosition, isCorrect);
            RectTransform hintTransform = hint.GetComponent<RectTransform>();
            hintTransform.localScale = GetLocalRectScale(hintTransform.rect.size);
            hint.StartAnimation();
            return hint;
        }
    }
}
