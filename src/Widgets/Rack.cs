using System;
using System.Collections.Generic;
using System.Linq;
using cyteria.bellevo.framework;
using Elements;
using Engine;
using UnityEngine;
using Utils;

namespace Widgets
{
	/// <summary>
	/// Player's tile rack widget
	/// </summary>
	public class Rack : TileGrid
	{
		/// <summary>
		/// Link to data source
		/// </summary>
		private Elements.Rack _rack;

		/// <summary>
		/// Gets or sets link to rack data source
		/// </summary>
		public Elements.Rack RackLink
		{
			get
			{
				return _rack;
			}

			set
			{
				_rack = value;
				// Setting the source rebuilds every view tile, so any drag or shuffle in progress
				// is discarded.
				UpdateTiles();
			}
		}

		/// <summary>
		/// Container for shuffled tiles
		/// </summary>
		[SerializeField]
		private Transform _shuffledTilesContainer;

		/// <summary>
		/// Array of tiles inside the rack
		/// </summary>
		private Tile[] _tiles = new Tile[7];

		/// <summary>
		/// Count of shuffling animations that are running
		/// </summary>
		private int _shufflingTiles = 0;

		/// <summary>
		/// Rack is interactable by user
		/// </summary>
		private bool _interactable = true;

		/// <summary>
		/// Gets or sets a value indicating whether this rack is interactable
		/// </summary>
		/// <value><c>true</c> if interactable; otherwise, <c>false</c>.</value>
		public bool Interactable
		{
			get
			{
				return _interactable;
			}

			set
			{
				_interactable = value;
				UpdateInteractable();
			}
		}

		public Action<Tile> OnTileCreated;

		/// <summary>
		/// Called when [awake].
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			GridSize = new Point(7, 1);
		}

		/// <summary>
		/// Determines whether rack has tile at specified position
		/// </summary>
		/// <param name="gridPosition">Position to check</param>
		/// <returns>
		///   <c>true</c> if the specified position has tile; otherwise, <c>false</c>.
		/// </returns>
		protected bool HasTile(Point gridPosition)
		{
			if (IsValidCellIndex(gridPosition))
			{
				var tile = _tiles[gridPosition.X];
				// A tile being dragged still occupies its slot in _tiles but counts as absent, so
				// other tiles may slide into its cell.
				return tile != null && tile.TileState != TileState.Moving;
			}

			return false;
		}

		/// <summary>
		/// Moves the tile to specified position
		/// </summary>
		/// <param name="tile">Tile to move</param>
		/// <param name="gridPosition">Target position</param>
		private void MoveTileTo(Tile tile, Point gridPosition)
		{
			tile.transform.AsRectTransform().localPosition = CalculateSnapPosition(gridPosition);
			tile.Position = gridPosition;
		}

		/// <summary>
		/// Moves the tiles from one position to another
		/// </summary>
		/// <param name="fromIndex">Source position</param>
		/// <param name="toIndex">Target position</param>
		private void MoveTiles(int fromIndex, int toIndex)
		{
			// Shifts every tile between the two indices one step towards fromIndex, leaving
			// toIndex's old occupant at fromIndex's neighbour chain. Example: from 2 to 5 moves
			// tiles at 4,3,2 to 5,4,3 and leaves slot 2 null. The slot at toIndex must be empty or
			// its tile is overwritten.
			if (fromIndex < toIndex)
			{
				for (int i = toIndex; i > fromIndex; i--)
				{
					_tiles[i] = _tiles[i - 1];
					_tiles[i - 1] = null;
					// Each moved tile is snapped to its new cell and given the new grid position,
					// so the view and _tiles stay in step.
					MoveTileTo(_tiles[i], new Point(i, 0));
				}
			}
			else
			{
				for (int i = toIndex; i < fromIndex; i++)
				{
					_tiles[i] = _tiles[i + 1];
					_tiles[i + 1] = null;
					MoveTileTo(_tiles[i], new Point(i, 0));
				}
			}
		}

		/// <summary>
		/// Determines whether [is more tiles on left] [the specified grid position].
		/// </summary>
		/// <param name="gridPosition">The grid position.</param>
		/// <returns><c>true</c> if [is more tiles on left] [the specified grid position]; otherwise, <c>false</c>.</returns>
		private bool IsMoreTilesOnLeft(Point gridPosition)
		{
			int left = 0;
			int right = 0;
			for (int i = 0; i < 7; i++)
			{
				if (HasTile(new Point(i, 0)))
				{
					if (gridPosition.X > i)
					{
						left++;
					}
					else if (gridPosition.X < i)
					{
						right++;
					}
				}
			}

			// Ties count as "more on the left", so with equal counts the occupant is pushed
			// leftwards.
			return left >= right;
		}

		/// <summary>
		/// Free the new position for new tile
		/// </summary>
		/// <param name="gridPosition">The position to free</param>
		private void FreeTilePosition(Point gridPosition)
		{
			if (IsValidCellIndex(gridPosition) && HasTile(gridPosition))
			{
				// Position 0 has no left neighbour and 6 has no right one, so the edges always
				// count as not free.
				bool leftFree = gridPosition.X > 0 && !HasTile(new Point(gridPosition.X - 1, 0));
				bool rightFree = gridPosition.X < 6 && !HasTile(new Point(gridPosition.X + 1, 0));
				// When both neighbours are empty, push towards the side with more tiles to keep
				// the group compact.
				if (leftFree && rightFree)
				{
					leftFree = IsMoreTilesOnLeft(gridPosition);
					rightFree = !leftFree;
				}

				if (leftFree && !rightFree)
				{
					MoveTiles(gridPosition.X, gridPosition.X - 1);
				}
				else if (!leftFree && rightFree)
				{
					MoveTiles(gridPosition.X, gridPosition.X + 1);
				}
				else
				{
					// Neither neighbour is empty: search outwards for the nearest gap, left side
					// first, and shift the whole run. If the rack is full nothing moves.
					for (int i = gridPosition.X - 2; i >= 0; i--)
					{
						if (!HasTile(new Point(i, 0)))
						{
							MoveTiles(gridPosition.X, i);
							return;
						}
					}

					for (int i = gridPosition.X + 2; i < 7; i++)
					{
						if (!HasTile(new Point(i, 0)))
						{
							MoveTiles(gridPosition.X, i);
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Called when [tile over cell].
		/// </summary>
		/// <param name="tile">The tile.</param>
		/// <param name="gridPosition">The grid position.</param>
		protected override void OnTileOverCell(Tile tile, Point gridPosition)
		{
			base.OnTileOverCell(tile, gridPosition);
			// The data rack order is rewritten after each hover so it matches what the player
			// sees.
			FreeTilePosition(gridPosition);
			UpdateRackTilePositions();
		}

		/// <summary>
		/// Determines whether tile can be dropped in cell
		/// </summary>
		/// <param name="gridPosition">Position to check</param>
		protected override bool CanDropCell(Point gridPosition)
		{
			return !HasTile(gridPosition);
		}

		/// <summary>
		/// Tile could be added to cell
		/// </summary>
		/// <param name="tile">Tile to add</param>
		/// <param name="gridPosition">Target position</param>
		/// <param name="type">Type of tile placement</param>
		protected override void OnTileAddCell(Tile tile, Point gridPosition, TilePlacementType type)
		{
			// The target cell is emptied before the base class places the tile there.
			FreeTilePosition(gridPosition);
			EngineSignals.Instance.TileMovedToRack.Post(tile);
			if (type == TilePlacementType.Manual)
			{
				Audio.AudioSignals.Instance.TileToRack.Send();
			}

			base.OnTileAddCell(tile, gridPosition, type);
			tile.PositionInRack = gridPosition;
			if (IsValidCellIndex(gridPosition))
			{
				_tiles[gridPosition.X] = tile;
				tile.TileState = TileState.OnRack;
				tile.Interactable = _interactable;
				// A joker loses any letter it was given on the board when it returns to the rack.
				if (tile.TileLink != null && tile.TileLink.IsJoker)
				{
					tile.TileLink.Letter = ' ';
					tile.UpdateTile();
				}
			}

			UpdateRackTilePositions();
		}

		/// <summary>
		/// Updates the rack tile positions.
		/// </summary>
		private void UpdateRackTilePositions()
		{
			if (_rack != null)
			{
				for (int i = 0; i < 7; i++)
				{
					var tile = _tiles[i];
					if (tile != null)
					{
						// Assumes every view tile has a TileLink; a null link would throw here.
						_rack.SetTileAtPosition(tile.TileLink.Id, i);
					}
				}
			}
		}

		/// <summary>
		/// Called when [tile remove cell].
		/// </summary>
		/// <param name="tile">The tile.</param>
		/// <param name="gridPosition">The grid position.</param>
		protected override void OnTileRemoveCell(Tile tile, Point gridPosition)
		{
			EngineSignals.Instance.TileMovedFromRack.Post(tile);
			base.OnTileRemoveCell(tile, gridPosition);
			if (IsValidCellIndex(gridPosition))
			{
				// The slot is released at once, but the tile keeps PositionInRack so
				// PutTileBackInRack can return it.
				_tiles[gridPosition.X] = null;
				tile.TileState = TileState.Moving;
			}
		}

		/// <summary>
		/// Clears the rack of Tiles
		/// </summary>
		public void ClearRack()
		{
			for (int i = 0; i < 7; i++)
			{
				var tile = _tiles[i];
				if (tile != null)
				{
					_tiles[i] = null;
					ViewManager.GameObjectsManager.ReturnGameObjectToPool(tile.gameObject);
				}
			}
		}

		/// <summary>
		/// Gets the cell tile.
		/// </summary>
		/// <param name="position">The position.</param>
		/// <returns>The tile.</returns>
		public override List<Tile> GetTilesAt(Point position)
		{
			List<Tile> result = new List<Tile>();
			// No bounds check: position.X outside 0..6 throws.
			var tile = _tiles[position.X];
			if (tile != null)
			{
				result.Add(tile);
			}

			return result;
		}

		/// <summary>
		/// Gets the position of the tile.
		/// </summary>
		/// <param name="tile">The tile.</param>
		/// <returns>The snap position of the tile in the rack.</returns>
		public Vector2 GetTilePosition(Tile tile)
		{
			return CalculateSnapPosition(new Point(_rack.GetTilePositionByID(tile.TileLink.Id), 0), Vector2.zero);
		}

		/// <summary>
		/// Extracts the tile
		/// </summary>
		/// <param name="tile">The tile.</param>
		public void ExtractTile(Tile tile)
		{
			tile.DetachFromCurrentParent();
		}

		/// <summary>
		/// Adds the tile.
		/// </summary>
		/// <param name="tile">The tile.</param>
		/// <param name="gridPosition">The grid position.</param>
		/// <param name="manual">if set to <c>true</c> [manual].</param>
		private void AddTile(Tile tile, Point gridPosition, bool manual = false)
		{
			OnTileAdd(tile, CalculateSnapPosition(gridPosition, Vector2.zero), manual ? TilePlacementType.Manual : TilePlacementType.Auto);
		}

		/// <summary>
		/// Puts the tile back in rack.
		/// </summary>
		/// <param name="tile">The tile.</param>
		public void PutTileBackInRack(Tile tile)
		{
			AddTile(tile, tile.PositionInRack);
			tile.Interactable = _interactable;
		}

		/// <summary>
		/// Puts the all tiles back in rack.
		/// </summary>
		public void PutAllTilesBackInRack()
		{
			if (_rack == null)
			{
				return;
			}

			// Only empty slots are refilled, so tiles already shown are kept; at most 7 slots even
			// if the data rack is larger.
			for (int i = 0; i < Math.Min(7, _rack.Size); i++)
			{
				if (_tiles[i] == null)
				{
					InsertTileInRack(i);
				}
			}
		}

		/// <summary>
		/// Updates the tile interactable
		/// </summary>
		public void UpdateInteractable()
		{
			foreach (var tile in _tiles)
			{
				if (tile != null)
				{
					tile.Interactable = _interactable;
				}
			}
		}

		/// <summary>
		/// Inserts the tile in rack
		/// </summary>
		/// <param name="rackIndex">The rack index.</param>
		private void InsertTileInRack(int rackIndex)
		{
			if (_rack != null)
			{
				Elements.Tile tileLink = _rack.GetTileAtPosition(rackIndex);
				if (tileLink != null)
				{
					var newTile = Tile.CreateTile();
					// Jokers are blanked before the view is bound so they show no letter.
					if (tileLink.IsJoker)
					{
						tileLink.Letter = ' ';
					}

					newTile.TileLink = tileLink;
					AddTile(newTile, new Point(rackIndex, 0));
					newTile.Interactable = _interactable;
					// Raised only for newly created tiles, not for tiles put back after a drag.
					if (OnTileCreated != null)
					{
						OnTileCreated(newTile);
					}
				}
			}
		}

		/// <summary>
		/// Fills the rack with new Tiles
		/// </summary>
		public void FillRack()
		{
			if (_rack != null)
			{
				for (int i = 0; i < Math.Min(7, _rack.Size); i++)
				{
					InsertTileInRack(i);
				}
			}
		}

		/// <summary>
		/// Removes the tile from rack.
		/// </summary>
		/// <param name="playData">The play data.</param>
		public void RemoveTileFromRack(PlayData playData)
		{
			for (int i = 0; i < 7; i++)
			{
				Tile tile = _tiles[i];
				if (tile != null)
				{
					Elements.Tile tileElement = null;
					// The proxy lookup does not depend on i and returns the same element on every
					// pass; only the first matching view tile is removed.
					tileElement = (Elements.Tile)(EngineAPI.Instance.CurrentPlayer.RackAsProxy.GetTileProxy(playData.TileId));
					if (tile.TileLink == tileElement)
					{
						_tiles[i] = null;
						ViewManager.GameObjectsManager.ReturnGameObjectToPool(tile.gameObject);
						break;
					}
				}
			}
		}

		public Vector3 GetTilePosition(PlayData playData)
		{
			for (int i = 0; i < 7; i++)
			{
				Tile tile = _tiles[i];
				if (tile != null)
				{
					Elements.Tile tileElement = null;
					tileElement = (Elements.Tile)(EngineAPI.Instance.CurrentPlayer.RackAsProxy.GetTileProxy(playData.TileId));
					if (tile.TileLink == tileElement)
					{
						return tile.transform.position;
					}
				}
			}

			// Vector3.zero doubles as "not found", so it cannot be told apart from a tile really
			// at the origin.
			return Vector3.zero;
		}

		/// <summary>
		/// Updates the tile pieces in view from loaded Data Source
		/// </summary>
		public void UpdateTiles()
		{
			// Pending shuffle callbacks still decrement the counter, which is clamped at zero in
			// OnShuffleFinished.
			if (_shufflingTiles > 0)
			{
				_shufflingTiles = 0;
			}

			ClearRack();
			FillRack();
		}

		/// <summary>
		/// Unfocuses all the tiles in rack
		/// </summary>
		public void UnfocutTiles()
		{
			foreach (var tile in _tiles)
			{
				if (tile != null)
				{
					tile.UnfocusTile();
				}
			}
		}

		/// <summary>
		/// Shuffles the tiles inside the rack
		/// </summary>
		public void ShuffleTiles()
		{
			// A new shuffle is refused while any shuffle animation is still running.
			if (_shufflingTiles == 0 && _rack != null)
			{
				_rack.Shuffle();
				var shufledTiles = new Tile[7];
				var shufledItems = new Elements.Tile[7];
				for (int i = 0; i < 7; i++)
				{
					// Slots beyond the data rack size stay null so FindIndex cannot match them.
					shufledItems[i] = i < _rack.Size ? _rack.GetTileAtPosition(i) : null;
					shufledTiles[i] = null;
				}

				Audio.AudioSignals.Instance.ShuffleTiles.Send();
				for (int i = 0; i < 7; i++)
				{
					if (_tiles[i] != null)
					{
						// Assumes every shown tile is still in the shuffled data; a missing one
						// gives -1 and throws on the next line.
						int tileIndex = shufledItems.FindIndex(_tiles[i].TileLink);
						shufledTiles[tileIndex] = _tiles[i];
						_tiles[i].Position = new Point(tileIndex, 0);
						_tiles[i].PositionInRack = _tiles[i].Position;
						// Every tile is counted and animated, even one that keeps its slot, so all
						// callbacks balance the counter.
						_shufflingTiles++;
						if (tileIndex != i)
						{
							_tiles[i].AnimateShuffleMove(CalculateSnapPosition(new Point(tileIndex, 0)), _shuffledTilesContainer, OnShuffleFinished);
						}
						else
						{
							_tiles[i].AnimateShuffleMove(CalculateSnapPosition(new Point(i, 0)), _shuffledTilesContainer, OnShuffleFinished);
						}
					}
				}

				// _tiles is replaced only after all tiles are read from the old array.
				_tiles = shufledTiles;
			}
		}

		/// <summary>
		/// One tile was shuffled
		/// </summary>
		private void OnShuffleFinished()
		{
			_shufflingTiles = Mathf.Max(0, _shufflingTiles - 1);
		}

		/// <summary>
		/// Gets the position of tile by letter
		/// </summary>
		/// <param name="letter">Letter to search for</param>
		/// <returns>Position index if found</returns>
		public int TilePositionForLetter(char letter)
		{
			// Returns the first matching slot from the left, or -1 when no tile has that letter.
			int result = -1;
			for (int i = 0; i < 7; i++)
			{
				if (_tiles[i] != null && _tiles[i].TileLink.Letter == letter)
				{
					result = i;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Gets list of rack empty cell positions
		/// </summary>
		/// <returns>List of empty rack cell screen positions</returns>
		public List<Vector2> GetEmptyRackCells()
		{
			List<Vector2> result = new List<Vector2>();
			for (int i = 0; i < 7; i++)
			{
				var tile = _tiles[i];
				if (tile == null)
				{
					result.Add(CalculateSnapPosition(new Point(i, 0), Vector2.zero));
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the tile rack position.
		/// </summary>
		/// <param name="tile">The tile.</param>
		/// <returns>Rack position</returns>
		public Point GetTileRackPosition(Tile tile)
		{
			return new Point(_rack.GetTilePositionByID(tile.TileLink.Id), 0);
		}
	}
}
