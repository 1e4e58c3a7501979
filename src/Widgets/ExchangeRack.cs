/*
 * Runs a single-row rack of seven cells where tiles are gathered for an exchange. _tiles holds at
 * most one tile per column. When a tile hovers over or drops onto an occupied cell, tiles shift
 * one step toward the nearest empty cell, searching left first. The add and remove callbacks from
 * TileGrid keep _tiles, the tile count, each tile's state and the hint text in step.
 * GetExchangeTiles collects the linked game tiles from left to right.
 */
using System.Collections.Generic;
using cyteria.bellevo.framework;
using UnityEngine;
using Utils;

namespace Widgets {
    public class ExchangeRack : TileGrid {
        [SerializeField] private LocalizableText _hintText;
        /// <summary>
        /// Goes up with each valid add and down with each valid remove. It decides whether the hint
        /// text shows.
        /// </summary>
        private int _tilesCount;
        private Tile[] _tiles = new Tile[7];
        private bool _interactable = true;

        public bool Interactable {
            get { return _interactable; }
            set {
                _interactable = value;
                UpdateInteractable();
            }
        }
        protected override void Awake() {
            base.Awake();
            // The 7x1 size must match the seven slots of _tiles and the literal 7 used in the
            // loops below.
            GridSize = new Point(7, 1);
        }

        protected bool HasTile(Point gridPosition) {
            if (IsValidCellIndex(gridPosition)) {
                // Only the column indexes _tiles; the row is ignored.
                return _tiles[gridPosition.X] != null;
            }
            return false;
        }

        private void MoveTileTo(Tile tile, Point gridPosition) {
            var rt = tile.transform as RectTransform;
            rt.localPosition = CalculateSnapPosition(gridPosition, Vector2.zero);
            tile.Position = gridPosition;
        }
        /// <summary>
        /// Moves the tiles between the two indexes one slot toward toIndex, which leaves fromIndex
        /// empty. Every slot from fromIndex up to, but not including, toIndex must hold a tile.
        /// FreeTilePosition ensures this by picking the nearest empty slot. For example, with
        /// fromIndex 2, toIndex 5 and tiles in 2 to 4, i runs 5, 4, 3, moving 4 to 5, 3 to 4 and 2
        /// to 3.
        /// </summary>
        private void MoveTiles(int fromIndex, int toIndex) {
            if (fromIndex < toIndex) {
                for (var i = toIndex; i > fromIndex; i--) {
                    _tiles[i] = _tiles[i - 1];
                    _tiles[i - 1] = null;

                    MoveTileTo(_tiles[i], new Point(i, 0));
                }
            } else {
                for (var i = toIndex; i < fromIndex; i++) {
                    _tiles[i] = _tiles[i + 1];
                    _tiles[i + 1] = null;

                    MoveTileTo(_tiles[i], new Point(i, 0));
                }
            }
        }
        private void FreeTilePosition(Point gridPosition) {
            if (IsValidCellIndex(gridPosition) && HasTile(gridPosition)) {
                // The nearest empty slot on the left wins. With tiles in 1 to 3 and a tile over
                // cell 2, slot 0 is chosen and the tiles in 2 and 1 move one step left. If all
                // seven slots are full, nothing moves.
                for (var i = gridPosition.X - 1; i >= 0; i--) {
                    if (!HasTile(new Point(i, 0))) {
                        MoveTiles(gridPosition.X, i);
                        return;
                    }
                }
                for (var i = gridPosition.X + 1; i < 7; i++) {
                    if (!HasTile(new Point(i, 0))) {
                        MoveTiles(gridPosition.X, i);
                        return;
                    }
                }
            }
        }

        protected override void OnTileOverCell(Tile tile, Point gridPosition) {
            base.OnTileOverCell(tile, gridPosition);
            // Room is made while the tile hovers, not only when it drops.
            FreeTilePosition(gridPosition);
        }

        protected override bool CanDropCell(Point gridPosition) {
            return !HasTile(gridPosition);
        }
        public override List<Tile> GetTilesAt(Point position) {
            var results = new List<Tile>();
            // Expects position.X within 0 to 6.
            var tile = _tiles[position.X];
            if (tile != null) {
                results.Add(tile);
            }
            return results;
        }

        protected override void OnTileAddCell(Tile tile, Point gridPosition, TilePlacementType type) {
            // Room is made before the base call and before the slot is stored, so the new tile
            // never overwrites a neighbour.
            FreeTilePosition(gridPosition);
            base.OnTileAddCell(tile, gridPosition, type);
            if (IsValidCellIndex(gridPosition)) {
                Singleton<Audio.AudioSignals>.Instance.TileToBoard.Send();
                _tiles[gridPosition.X] = tile;
                // The tile state marks the tile as sitting in the exchange rack. On removal it is
                // set back to Moving.
                tile.TileState = TileState.InExchange;
                if (_hintText != null) {
                    _hintText.gameObject.SetActive(false);
                }
                ++_tilesCount;
            }
        }
        protected override void OnTileRemoveCell(Tile tile, Point gridPosition) {
            base.OnTileRemoveCell(tile, gridPosition);
            if (IsValidCellIndex(gridPosition)) {
                _tiles[gridPosition.X] = null;
                tile.TileState = TileState.Moving;
                --_tilesCount;
                if (_hintText != null) {
                    // The hint reappears only once the count reaches zero.
                    _hintText.gameObject.SetActive(_tilesCount <= 0);
                }
            }
        }

        public void ExtractTile(Tile tile) {
            tile.DetachFromCurrentParent();
        }
        private void AddTile(Tile tile, Point gridPosition) {
            OnTileAdd(tile, CalculateSnapPosition(gridPosition, Vector2.zero), TilePlacementType.Auto);
        }
        public void PutTileBackInRack(Tile tile) {
            // The tile goes to the cell given by its PositionInRack, placed automatically. Its
            // interactivity is then synced with the rack.
            AddTile(tile, tile.PositionInRack);
            tile.Interactable = _interactable;
        }
        public List<Elements.Tile> GetExchangeTiles() {
            var result = new List<Elements.Tile>();
            for (var i = 0; i < 7; ++i) {
                // Tiles without a TileLink are skipped, so the list can be shorter than the number
                // of placed tiles.
                if (_tiles[i] != null && _tiles[i].TileLink != null) {
                    result.Add(_tiles[i].TileLink);
                }
            }
            return result;
        }

        public void ClearTiles() {
            for (var i = 0; i < 7; ++i) {
                if (_tiles[i] != null) {
                    // Tiles are destroyed directly, bypassing OnTileRemoveCell, so the hint text
                    // is left as it is and only the count is reset.
                    Destroy(_tiles[i].gameObject);
                    _tiles[i] = null;
                }
            }
            _tilesCount = 0;
        }

        public void UpdateInteractable() {
            foreach (var t in _tiles) {
                if (t != null) {
                    t.Interactable = _interactable;
                }
            }
        }
    }
}
