/*
 * Holds the tiles not yet drawn, in a list kept by BagData, and hands them out at random, by
 * position, by letter or by id, removing each tile it returns. Every add path rejects a tile whose
 * Id is already in the bag, so ids stay unique within it. Draws on an empty bag log a warning and
 * return null rather than throwing.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Elements
{
	public class Bag : ILoggable
	{
		private System.Random _random;
		private BagData _bagData = new BagData();

		//
		//	Constructor
		//
		public Bag()
		{
			// When either define constant is set, a DeterminedCycler replaces System.Random as the
			// source of draw indices, so draws follow its sequence; NoValidWordRackEnabled also
			// starts it with StartWithoutValidWord.
			if (Game.DefineConstants.AIRandomDisabled || Game.DefineConstants.NoValidWordRackEnabled)
			{
				var determinedCycler = new Utils.DeterminedCycler();
				if ((Game.DefineConstants.NoValidWordRackEnabled))
					determinedCycler.StartWithoutValidWord();
				_random = determinedCycler;
			}
			else
			{
				_random = new System.Random();
			}
		}

		//
		//	Draw tile
		//
		public Tile DrawRandomTile()
		{
			Tile randomTile = null;

			if(Size != 0)
			{
				// Next(Size) returns a value from 0 to Size-1, so with 3 tiles System.Random picks
				// index 0, 1 or 2 with equal chance.
				int randomIndex = _random.Next(Size);

				randomTile = _bagData.BagTiles[randomIndex];
				_bagData.BagTiles.RemoveAt(randomIndex);
			}
			else
			{
				if(this.IsLogEnabled()) { this.LogWarning("DrawTile: trying to draw a tile from an empty bag."); }
			}

			return randomTile;
		}

		//  Draws from bag the tile at index
		//
		public Tile DrawTileByPosition(int tilePosition)
		{
			Tile tile = null;

			if(Size != 0)
			{
				tile = _bagData.BagTiles[tilePosition]; _bagData.BagTiles.RemoveAt(tilePosition);
			}
			else if(this.IsLogEnabled()) { this.LogWarning("DrawTile: trying to draw a tile from an empty bag."); }

			return tile;
		}
        //
        //  Draws from bag the first tile
        //
        public Tile DrawFirstTile()
        {
            Tile tile = null;

            if (Size != 0)
            {
                tile = _bagData.BagTiles[0]; _bagData.BagTiles.RemoveAt(0);
            }
            else if (this.IsLogEnabled()) { this.LogWarning("DrawTile: trying to draw the first tile from an empty bag."); }

            return tile;
        }
		//
		//	AddTile
		//
		//	Add a tile to the bag.
		//
		public void AddTile(Tile tile)
        {
            if (tile != null && GetTileById(tile.Id) == null)
            {
                _bagData.BagTiles.Add(tile);
            }
        }

		//
		//	GetTilesFrom(Rack rack)
		//
		//	Add all tiles from a rack to the bag.
		//
		public void GetTilesFrom(Rack rack)
		{
			for(int i = 0; i < rack.Size; ++i)
			{
				Tile rackTile = rack.GetTileAtPosition(i);
				if(GetTileById(rackTile.Id) == null) 
				{
					_bagData.BagTiles.Add(rackTile);
				}
				else
				{
					if(this.IsLogEnabled()) { this.LogWarning("tile in the bag has the same id with the tile in the rack"); }
				}
			}
		}

		public void RemoveTile(int tileId)
		{
			var tile = GetTileById(tileId);

			if(tile != null)
			{
				_bagData.BagTiles.Remove(GetTileById(tileId));
			}
		}

		//
		//	PopLastTileFromBag
		//
		//	Removes the last tile from the bag.
		//
		public void PopLastTileFromBag()
		{
			if(_bagData.BagTiles.Count > 0)
			{
				_bagData.BagTiles.RemoveAt(_bagData.BagTiles.Count - 1);
			}
		}

		//
		//	GetTile
		//
		public Tile GetTile(int letter)
		{
			return GetTile((char)letter);
		}

		public Tile GetTile(char letter)
		{
			foreach(var iTile in _bagData.BagTiles)
			{
				// A lowercase letter asks for a blank: the first joker still showing ' ' is given
				// the uppercase letter and removed. Removing inside the foreach works only because
				// the method returns at once, before the enumerator advances.
				if(Char.IsLower(letter) && iTile.IsJoker && iTile.Letter == ' ')
				{
					iTile.Letter = Char.ToUpper(letter);
					_bagData.BagTiles.Remove(iTile);
					return iTile;
				}
				else if(letter == iTile.Letter)
				{
					_bagData.BagTiles.Remove(iTile);
					return iTile;
				}
			}
				
			return null;
		}

        //
        //  GetTileById
        //
        public Tile GetTileById(int tileId)
        {
            return _bagData.BagTiles.Find(delegate (Tile tile)
            {
                return (tile.Id == tileId);
            });
        }
        //
        //	GetTilesLeftInBag()
        //
        //	Return the tiles available in the bag.
        //
        public List<Tile> GetTilesLeftInBag()
        {
            // Returns the live list, not a copy, so callers that change it change the bag.
            return _bagData.BagTiles;
        }

		//
		//	Size
		//
		public int Size
		{
			get { return _bagData.BagTiles.Count; }
		}
	} // End Class Bag
} // End Namespace Elements
