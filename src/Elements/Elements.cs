/*
 * Models the core game objects: a static helper that works out whether placed tiles run along a
 * row or a column and sorts them that way, the PlayData record of one placed tile, the player rack
 * with its draw history, scored words, tiles, and two tile sources. TilePool builds the main bag
 * from a language's letter distribution and gives each tile an id equal to its list position,
 * while RackTilePool hands out a preset string of tiles one at a time through a cursor. Rack,
 * ScrabbleWord and TilePool read the match or match mode from EngineAPI.Instance, so that engine
 * must be set up before they are used. In master edition mode the rack records drawn tiles so the
 * latest one can be found again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using cyteria.bellevo.framework;

using AI;
using Engine;
using Utils;

namespace Elements
{
    public static class ElementsUtils
    {
        /// <summary>
        /// Sorts in place by the orientation found below; an undetermined orientation leaves the
        /// list as it is. Both comparers sort by descending row or column, so a vertical play at
        /// rows 3, 5, 4 ends up as 5, 4, 3.
        /// </summary>
        public static void SortPlayDataVector(List<PlayData> playingTilesData, IBoardProxy board)
        {
            Orientation orientation = ElementsUtils.GetPlayingTilesOrientation(playingTilesData, board);

            if (orientation == Orientation.vertical)
            {
                playingTilesData.Sort(new PlayData.VerticalComparer());
            }
            else if (orientation == Orientation.horizontal)
            {
                playingTilesData.Sort(new PlayData.HorizontalComparer());
            }
        }

        /// <summary>
        /// True for a square of the 15x15 board.
        /// </summary>
        public static bool IsBoardPositionValid(int column, int row)
        {
            return ((column >= 0) && (row >= 0) && (column < Defines.COLUMN_COUNT) && (row < Defines.ROW_COUNT));
        }

        /// <summary>
        /// With one tile the answer comes from its neighbours already on the board; with several,
        /// vertical means every tile shares the first tile's column and horizontal means every tile
        /// shares its row. Tiles on neither a single row nor a single column, or all on one square,
        /// give undetermined; gaps between tiles are not checked here.
        /// </summary>
        public static Orientation GetPlayingTilesOrientation(List<IPlayDataProxy> playingTilesData, IBoardProxy board)
        {
            Orientation orientation = Orientation.undetermined;
            if (playingTilesData.Count == 0)
            {
                return orientation;
            }

            int playingTilesCount = playingTilesData.Count;

            if (playingTilesCount == 1) // THE ORIENTATION IS DEFINED ONLY IF THE TILE HAS AT LEAST A NEIGHBOUR
            {
                IPlayDataProxy firstTile = playingTilesData[0];
                int firstTileColumn = firstTile.Column;
                int firstTileRow = firstTile.Row;

                // A lone tile with no neighbour leaves the result undetermined.
                if (IsSquareAdjacentToALetterOnBoard(firstTileColumn, firstTileRow, board))
                {
                    // Horizontal when neither the square above nor the one below holds a tile,
                    // rows 0 and 14 counting as having no square beyond; e.g. a tile at column 7,
                    // row 7 touching only column 8 gives horizontal, while a tile at row 6 of the
                    // same column gives vertical.
                    if (((firstTileRow == 0) || (board.HasTileAt(new Point(firstTileColumn, firstTileRow - 1)) == false)) &&
                        ((firstTileRow == 14) || (board.HasTileAt(new Point(firstTileColumn, firstTileRow + 1)) == false)))
                    {
                        orientation = Orientation.horizontal;
                    }
                    else
                    {
                        orientation = Orientation.vertical;
                    }
                }
            }
            else
            {
                IPlayDataProxy firstTile = playingTilesData[0];
                int firstTileColumn = firstTile.Column;
                int firstTileRow = firstTile.Row;

                bool canBeVertical = true;
                bool canBeHorizontal = true;

                foreach (IPlayDataProxy playData in playingTilesData)
                {
                    int playDataColumn = playData.Column;
                    int playDataRow = playData.Row;

                    if (playDataColumn != firstTileColumn)
                        canBeVertical = false;

                    if (playDataRow != firstTileRow)
                        canBeHorizontal = false;
                }


                if (canBeVertical && !canBeHorizontal)
                {
                    orientation = Orientation.vertical;
                }
                else if (canBeHorizontal && !canBeVertical)
                {
                    orientation = Orientation.horizontal;
                }

            }

            return orientation;
        }

        /// <summary>
        /// Same rule as the IPlayDataProxy overload, applied to concrete PlayData; when every tile
        /// shares both column and row it returns undetermined early.
        /// </summary>
        public static Orientation GetPlayingTilesOrientation(List<PlayData> playingTilesData, IBoardProxy board)
        {
            Orientation orientation = Orientation.undetermined;
            if (playingTilesData.Count == 0)
            {
                return orientation;
            }

            int playingTilesCount = playingTilesData.Count;

            if (playingTilesCount == 1) // THE ORIENTATION IS DEFINED ONLY IF THE TILE HAS AT LEAST A NEIGHBOUR
            {
                PlayData firstTile = playingTilesData[0];
                int firstTileColumn = firstTile.Column;
                int firstTileRow = firstTile.Row;

                if (IsSquareAdjacentToALetterOnBoard(firstTileColumn, firstTileRow, board))
                {
                    if (((firstTileRow == 0) || (board.HasTileAt(new Point(firstTileColumn, firstTileRow - 1)) == false)) &&
                        ((firstTileRow == 14) || (board.HasTileAt(new Point(firstTileColumn, firstTileRow + 1)) == false)))
                    {
                        orientation = Orientation.horizontal;
                    }
                    else
                    {
                        orientation = Orientation.vertical;
                    }
                }
            }
            else
            {
                PlayData firstTile = playingTilesData[0];
                int firstTileColumn = firstTile.Column;
                int firstTileRow = firstTile.Row;

                bool canBeVertical = true;
                bool canBeHorizontal = true;

                foreach(PlayData playData in playingTilesData)
                {
                    int playDataColumn = playData.Column;
                    int playDataRow = playData.Row;

                    if (playDataColumn != firstTileColumn)
                        canBeVertical = false;

                    if (playDataRow != firstTileRow)
                        canBeHorizontal = false;
                }

                if (canBeVertical && canBeHorizontal)
                {
                    return orientation; // Undetermined
                }

                if (canBeVertical)
                {
                    orientation = Orientation.vertical;
                }
                else if (canBeHorizontal)
                {
                    orientation = Orientation.horizontal;
                }
            }

            return orientation;
        }

        /// <summary>
        /// True when any of the four orthogonal neighbours holds a tile; squares past the board
        /// edge are skipped before HasTileAt is asked, and diagonals are not checked.
        /// </summary>
        public static bool IsSquareAdjacentToALetterOnBoard(int column, int row, IBoardProxy board)
        {
            return  (((column + 1 < Defines.COLUMN_COUNT) && board.HasTileAt(new Point(column + 1, row))) ||
                     ((column > 0) && board.HasTileAt(new Point(column - 1, row))) ||
                     ((row + 1 < Defines.ROW_COUNT) && board.HasTileAt(new Point(column, row + 1))) ||
                     ((row > 0) && board.HasTileAt(new Point(column, row - 1))));
        }
    }

    /// <summary>
    /// One tile placed at a board position: column, row, the id of the tile used, its letter and a
    /// joker flag. Only the copy constructor can set the flag to true.
    /// </summary>
    public class PlayData : IPlayDataProxy, ILoggable
    {
        private int _column;
        private int _row;
        private int _tileId;
        private char _letter;
        private bool _isJoker;

        public PlayData(int column, int row, int tileId, char letter)
        {
            _column = column;
            _row = row;
            _tileId = tileId;
            _letter = letter;
            _isJoker = false;

            // The position is checked only when logging is enabled, and an out-of-range position
            // is logged, not rejected.
            if (this.IsLogEnabled())
            {
                if ((column < 0)              || (row < 0) ||
                    (column >= Defines.COLUMN_COUNT) || (row >= Defines.ROW_COUNT))
                {
                    this.LogError("PlayData.ctor: Invalid position.");
                }
            }
        }

        public PlayData(PlayData origin, bool isJoker = false)
        {
            _column = origin._column;
            _row = origin._row;
            _tileId = origin._tileId;
            _letter = origin._letter;
            // Passing true marks the copy as a joker; passing false keeps the origin's flag rather
            // than clearing it.
            _isJoker = isJoker ? true : origin._isJoker;
        }

        /// <summary>
        /// Parses comma-separated fields in the order row, column, tile id, letter. Empty entries
        /// are dropped, so an empty field shifts later fields left; a number that fails to parse
        /// becomes 0, missing fields keep their defaults, and the letter is the first character of
        /// the fourth field. E.g. "3,7,12,A" gives row 3, column 7, tile id 12, letter 'A'.
        /// </summary>
        public PlayData(string playData)
        {
            string[] header = playData.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < header.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        Int32.TryParse(header[0], out _row);
                        break;
                    case 1:
                        Int32.TryParse(header[1], out _column);
                        break;
                    case 2:
                        Int32.TryParse(header[2], out _tileId);
                        break;
                    case 3:
                        _letter = header[3][0];
                        break;
                }
            }
        }

        public int TileId
        {
            get { return _tileId; }
        }

        public bool IsJoker
        {
            get { return _isJoker; }
        }

        public int Column
        {
            get { return _column; }
            set { _column = value; }
        }

        public int Row
        {
            get { return _row; }
            set { _row = value; }
        }

        public char Letter
        {
            get { return _letter; }
        }

        /// <summary>
        /// Orders by row, highest first, because y is compared to x.
        /// </summary>
        public class VerticalComparer : IComparer<PlayData>
        {
            public int Compare(PlayData x, PlayData y)
            {
                return y._row.CompareTo(x._row);
            }
        }

        /// <summary>
        /// Orders by column, highest first, because y is compared to x.
        /// </summary>
        public class HorizontalComparer : IComparer<PlayData>
        {
            public int Compare(PlayData x, PlayData y)
            {
                return y._column.CompareTo(x._column);
            }
        }

    }

    public class RackData
    {
        public List<Tile> RackTiles = new List<Tile>();
        public RackData()
        {
        }
    }

    /// <summary>
    /// Holds a player's tiles in order; in master edition mode it also keeps _drawHistory, the
    /// tiles added through AddTile in draw order, which the removal methods trim and
    /// GetTileToRemove reads.
    /// </summary>
    public class Rack : IRackProxy, ILoggable
    {
        private List<Tile> _drawHistory = new List<Tile>();
		private RackData _rackData = new RackData();

        public Rack()
        { }

        /// <summary>
        /// rhs must be a Rack because it is cast; the new rack gets new Tile objects but starts
        /// with an empty draw history.
        /// </summary>
        public Rack(IRackProxy rhs)
        {
            CopyRackWithNewTiles((Rack)rhs);
        }

        public Rack(Rack rhs)
        {
            CopyRackWithNewTiles(rhs);
        }

        /// <summary>
        /// Returns null when no tile in the rack has this id.
        /// </summary>
        public Tile GetTile(int tileId)
        {
            //find
            Tile foundTile = _rackData.RackTiles.Find(
                            delegate(Tile rackTile) {
                                return rackTile.Id  == tileId;
                            });

            return foundTile;
        }

        /// <summary>
        /// An out-of-range index gives null, with an error logged when logging is on.
        /// </summary>
        public Tile GetTileAtPosition(int rackIndex)
        {
            if ((rackIndex < Size) && (rackIndex >= 0))
            {
                return _rackData.RackTiles[rackIndex];
            }

            if (this.IsLogEnabled())
            {
                this.LogError("GetTileAtPosition: trying to get a tile at an invalid position.");
            }

            return null;
        }

        /// <summary>
        /// Returns -1 when the id is not in the rack.
        /// </summary>
        public int GetTilePositionByID(int tileId)
        {
            return _rackData.RackTiles.FindIndex (tile => tile.Id == tileId);
        }

        public ITileProxy GetTileProxyAtPosition(int rackIndex)
        {
            return GetTileAtPosition(rackIndex);
        }

        // used only by commands
        public void SetTileAtPosition(int tileId, int position)
        {

            // The position is checked only when logging is on; the lookup and swap below run
            // either way.
            if (this.IsLogEnabled())
            {
                if ((position > Size) || (position < 0))
                {
                    this.LogError("SetTileAtPosition: Invalid position");
                }
            }

            int currentRackIndex = _rackData.RackTiles.FindIndex(
                             delegate(Tile rackTile) {
                                 return rackTile.Id == tileId;
                             });

            if (currentRackIndex >= 0)
            {
                _rackData.RackTiles.Swap(currentRackIndex, position);
            }
        }

        // called during saved game load
        public void LoadTile(Tile tile)
        {
            // Unlike AddTile, this skips the size check and records no draw history.
            _rackData.RackTiles.Add(tile);
        }

        public void AddTile(Tile tile)
        {
            if (this.IsLogEnabled())
            {
                // Going past MAX_RACK_SIZE is only logged; the tile is still added.
                if (_rackData.RackTiles.Count + 1 > Defines.MAX_RACK_SIZE)
                {
                    this.LogError("AddTile: Too many tiles on Rack");
                }
            }
            
            _rackData.RackTiles.Add(tile);

			if (EngineAPI.Instance.MatchMode == MatchMode.gameModeMasterEdition)
			{
				// Master edition does support tile history to remove
				_drawHistory.Add(tile);
			}
        }

        /// <summary>
        /// Removes by index; an invalid index only logs, and in master edition the tile's newest
        /// history entry is removed as well.
        /// </summary>
        public void RemoveTileAt(int rackIndex)
        {
            if ((rackIndex < Size) && (rackIndex >= 0))
            {
				if (EngineAPI.Instance.MatchMode == MatchMode.gameModeMasterEdition)
				{
					// Master edition status has been changed, need to keep track of this move
					// so we can then remove the tile and restore its related history.
					this.RemoveFromHistory (_rackData.RackTiles[rackIndex]);
				}

                _rackData.RackTiles.RemoveAt(rackIndex);
            }
            else
            if (this.IsLogEnabled())
            {
                this.LogError("RemoveTileAt: trying to remove a tile at an invalid position.");
            }
        }

        public void RemoveTile(Tile tileToRemove)
        {
			if (_rackData.RackTiles.Remove (tileToRemove))
			{
				// tile removed, now remove it from history if required
				if (EngineAPI.Instance.MatchMode == MatchMode.gameModeMasterEdition)
				{
					this.RemoveFromHistory (tileToRemove);
				}
			}
        }

        public void Shuffle()
        {
            _rackData.RackTiles.Shuffle();
        }

        // reorder the rack tiles around via UI
        public void Reorder(int[] newOrder)
        {
            if (newOrder.Length == 0)
            {
                if (this.IsLogEnabled())
                {
                    this.LogWarning("Reorder: empty newOrder array.");
                }
                return;
            }

            // newOrder holds tile ids in the wanted order, and the lookup stops at the first
            // unknown id. With rack ids 4, 9, 2, the order {2, 4, 9} makes the rack 2, 4, 9, while
            // {2, 7, 9} stops at 7 and leaves the rack unchanged.
            List<Tile> reorderedTiles = new List<Tile>();
            for (int i = 0; i < newOrder.Length; ++i)
            {
                Tile movedTile = GetTile(newOrder[i]);
                if (movedTile != null)
                {
                    reorderedTiles.Add(movedTile);
                }
                else
                {
                    break;
                }
            }

            if (this.IsLogEnabled())
            {
                if (reorderedTiles.Count != newOrder.Length)
                {
                    this.LogError("Reorder: newOrder length is not equal to rack tiles count.");
                }
            }
                
            // The rack is replaced only when newOrder lists as many tiles as the rack holds.
            if ((reorderedTiles.Count == newOrder.Length) && (reorderedTiles.Count == Size))
            {
                _rackData.RackTiles.Clear();
                _rackData.RackTiles.AddRange(reorderedTiles);
            }
        }

        public int Size
        {
            get { return _rackData.RackTiles.Count; }
        }

        /// <summary>
        /// Sum of the point values of all tiles in the rack; 0 for an empty rack.
        /// </summary>
        public int Points
        {
            get
            {
                int points = 0;

                for (int i = 0; i < Size; ++i)
                {
                    points += _rackData.RackTiles[i].Value;
                }

                return points;
            }
        }

        // ITileProxy
        public ITileProxy GetTileProxy(int tileId)
        {
            return GetTile(tileId);
        }

        public bool IsTileInRack(int tileId)
        {
            int result = _rackData.RackTiles.FindIndex(rackTile => rackTile.Id == tileId);
            return (result > -1);
        }

        public void Clear()
        {
            _rackData.RackTiles.Clear();
        }

        /// <summary>
        /// Clear alone keeps the draw history; this resets both.
        /// </summary>
        public void ClearRackAndHistory()
        {
            Clear();
            _drawHistory.Clear();
        }

        public void CopyRackWithNewTiles(IRackProxy rhs)
        {
            CopyRackWithNewTiles((Rack)rhs);
        }

        /// <summary>
        /// Replaces this rack's tiles with new Tile copies of rhs's tiles, so later changes to
        /// either rack's tiles stay separate; the draw history is not copied.
        /// </summary>
        public void CopyRackWithNewTiles(Rack rhs)
        {
            _rackData.RackTiles.Clear();

            foreach (Tile rackTile in rhs._rackData.RackTiles)
            {
                _rackData.RackTiles.Add(new Tile(rackTile));
            }
        }

        /// <summary>
        /// Acts only in master edition. Scans from the newest entry and removes just the first
        /// match by id, so with history ids 3, 8, 3 removing tile 3 leaves 3, 8.
        /// </summary>
        public void RemoveFromHistory(Tile tile)
        {
            if (EngineAPI.Instance.MatchMode == MatchMode.gameModeMasterEdition)
            {
                for (int i = _drawHistory.Count - 1; i >= 0; i--)
                {
                    if (_drawHistory[i].Id == tile.Id)
                    {
                        _drawHistory.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the most recently drawn tile still in the history, or null outside master
        /// edition or when the history is empty; the tile stays in the history.
        /// </summary>
        public Tile GetTileToRemove()
        {
			if (EngineAPI.Instance.MatchMode == MatchMode.gameModeMasterEdition)
			{
				if (_drawHistory.Count > 0)
				{
					return _drawHistory [_drawHistory.Count - 1];
				}
			}
				
            return null;
        }

        /// <summary>
        /// Writes each tile as |'letter'.value| followed by a comma, with the letter passed through
        /// ReplaceAllSpecialCharacters.
        /// </summary>
        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();

            foreach (Tile tile in _rackData.RackTiles)
            {
                buffer.Append("|'" + tile.Letter.ToString().ReplaceAllSpecialCharacters() + "'." + tile.Value.ToString() + "|,");
            }
            
            return buffer.ToString();
        }
    }

    /// <summary>
    /// A word with its base points, tile count and joker count as passed in; its letters are kept
    /// as private PlayData copies.
    /// </summary>
    public class ScrabbleWord : IScrabbleWordProxy
    {
        private int _points;
        private int _playingTilesCount;
        private int _jokerCount;
        private List<PlayData> _wordPlayData = new List<PlayData>();

        public ScrabbleWord(List<PlayData> wordPlayData,
                            int points,
                            int playingTilesCount,
                            int jokerCount)
        {
            _points = points;
            _playingTilesCount = playingTilesCount;
            _jokerCount = jokerCount;

            foreach (PlayData playData in wordPlayData)
            {
                AddPlayData(playData);
            }
        }

        public ScrabbleWord(ScrabbleWord rhs)
        {
            _points = rhs._points;
            _playingTilesCount = rhs._playingTilesCount;
            _jokerCount = rhs._jokerCount;

            foreach (PlayData playData in rhs._wordPlayData)
            {
                AddPlayData(playData);
            }
        }

        /// <summary>
        /// Stores a copy, so later edits to the caller's PlayData do not reach the word; the joker
        /// flag is kept.
        /// </summary>
        public void AddPlayData(PlayData playData)
        {
            PlayData newPlayData = new PlayData(playData, false);
            _wordPlayData.Add(newPlayData);
        }
        
        /// <summary>
        /// Returns fresh copies and skips null entries, so callers cannot alter the stored letters.
        /// </summary>
        public List<PlayData> GetWordPlayData()
        {
            List<PlayData> returned = new List<PlayData>();
            foreach (PlayData playData in _wordPlayData)
            {
                if (playData != null)
                {
                    returned.Add(new PlayData(playData, false));
                }
            }

            return returned;
        }

        public int PlayingTilesCount
        {
            get { return _playingTilesCount; }
        }

        public int JokerCount
        {
            get { return _jokerCount; }
        }

        /// <summary>
        /// wordIndex indexes the word's letters in stored order and is not range-checked here.
        /// </summary>
        public int GetTileIdAt(int wordIndex)
        {
            return _wordPlayData[wordIndex].TileId;
        }

        /// <summary>
        /// Joins the stored letters in order; WordPoints passes this string to the word filter.
        /// </summary>
        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();

            foreach (PlayData playData in _wordPlayData)
            {
                buffer.Append(playData.Letter);
            }

            return buffer.ToString();
        }

        public List<IPlayDataProxy> PlayData
        {
            get 
            {
                List<IPlayDataProxy> returned = new List<IPlayDataProxy>();
                foreach (PlayData playData in _wordPlayData)
                {
                    if (playData != null)
                    {
                        returned.Add(new PlayData(playData, false));
                    }
                }

                return returned;
            }
        }

        public int WordLength
        {
            get { return _wordPlayData.Count; }
        }
            
        /// <summary>
        /// Returns the base points unless a match is running in master edition. There it reads the
        /// level's WordFilters, WordFilterMultiplier, DefaultWordMultiplier and MatchAnyWordFilter
        /// parameters and multiplies the base points by the factor WordFilter computes for this
        /// word's letters; e.g. base 12 with a factor of 2 gives 24.
        /// </summary>
        public int WordPoints
        {
            get
            {
				var engine = EngineAPI.Instance;
				var match = engine.Match;
				if (match == null)
				{
					return _points;
				}
				
				if (match.MatchMode != MatchMode.gameModeMasterEdition)
				{
					return _points;
				}
					
				string wordFilters = string.Empty;
				match.LevelInfo.GetParam ("WordFilters", ref wordFilters);

				int multiplier = 0;
				match.LevelInfo.GetParam ("WordFilterMultiplier", ref multiplier);

				int defaultMultiplier = 0;
				match.LevelInfo.GetParam ("DefaultWordMultiplier", ref defaultMultiplier);

                bool matchAnyWord = false;
                match.LevelInfo.GetParam("MatchAnyWordFilter", ref matchAnyWord);

              return _points * WordFilter.GetPointsModifierFromWordFilter (
                    ToString (),
                    wordFilters,
                    multiplier,
					defaultMultiplier,
                    matchAnyWord);
			
            }
        }       
        
        /// <summary>
        /// For each entry whose tile id is already in the word, replaces the stored copy with a
        /// copy of that entry; entries with ids not in the word are ignored.
        /// </summary>
        public void VerifyPlayData(List<PlayData> playDataList)
        {
            for (int pdIndex = 0; pdIndex < playDataList.Count; ++pdIndex)
            {
                PlayData playData = playDataList[pdIndex];

                int foundAt = _wordPlayData.FindIndex(item => item.TileId == playData.TileId);
                
				if (foundAt != -1)
                {
                    _wordPlayData[foundAt] = new PlayData(playData, false); // we need to grab the new updated data, specifically the isJoker flag, that could set to true during during the move validation phase.
                }
            }
        }
    }

    public class TileData
    {
        public char Letter
        {
            get;
            set;
        }

        public int PointValue
        {
            get;
            set;
        }

        public int TileId
        {
            get;
            set;
        }

        public TileData()
        {
        }
    }

    /// <summary>
    /// A tile with a fixed id and point value; its letter can be changed after creation. It counts
    /// as a joker when its point value is 0.
    /// </summary>
    public class Tile : ITileProxy
    {
        private TileData _tileData = new TileData();

        public Tile(int tileId, char letter, int pointValue)
        {
            _tileData.TileId = tileId;
            _tileData.Letter = letter;
            _tileData.PointValue = pointValue;
        }

        public Tile(Tile rhs)
        {
            _tileData.TileId = rhs.Id;
            _tileData.Letter = rhs.Letter;
            _tileData.PointValue = rhs.Value;
        }

        public char Letter
        {
            get { return _tileData.Letter; }
            set { _tileData.Letter = value; }
        }

        public int Value
        {
            get { return _tileData.PointValue; }
        }

        public bool IsJoker
        {
            get { return _tileData.PointValue == 0; }
        }

        public int Id
        {
            get { return _tileData.TileId; }
        }
    }

    /// <summary>
    /// Serves a preset sequence of tiles built from a letter string, one at a time; ids run
    /// consecutively from startTileId and points come from the language. It is marked active only
    /// when the string is non-empty.
    /// </summary>
    public class RackTilePool
    {
        private int _index;
        private int _tileId;
        private string _rack;
        private LangID _language;
		private bool _active = false;

        private List<Tile> _tilePool = new List<Tile>();

        public RackTilePool(LangID language, string rackAsString, int startTileId)
        {
            _index = 0;
            _tileId = startTileId;
            _language = language;

			if (!string.IsNullOrEmpty (rackAsString))
			{   
				_rack = rackAsString;

				AddLettersFromString (_rack);

				_active = true;


			}
        }

        /// <summary>
        /// Each read advances the cursor, so two reads yield two different tiles; null once every
        /// tile has been handed out.
        /// </summary>
        public Tile Tile
        {
            get
            {
                if (_index >= _tilePool.Count)
                {
                    return null;
                }

                Tile tile = _tilePool [_index];

                _index++;

                return tile;
            }
        }

        /// <summary>
        /// Restarts the sequence with new letters. Ids restart from the first id of the previous
        /// pool, so the new tiles reuse the old ids; with an empty pool the id counter continues
        /// where it stood. IsActive is left unchanged.
        /// </summary>
        public void SetRackContent(string letters)
        {
            _rack = letters;

            _index = 0;

            if (! _tilePool.Empty())
            {
                _tileId = _tilePool[0].Id;

                _tilePool.Clear();
            }

			if (! string.IsNullOrEmpty (_rack))
            {
                AddLettersFromString(_rack);
            }
        }

        /// <summary>
        /// Adds the tile as given, without assigning an id or moving the cursor.
        /// </summary>
        public void AppendTile(Tile tile)
        {
            _tilePool.Add(tile);
        }

        private void AddLettersFromString(string letters)
        {
            foreach (char aLetter in letters)
            {
				int pointsForTile = aLetter.GetPointsFromLetter(_language);

                _tilePool.Add(new Tile(_tileId++, aLetter, pointsForTile));
            }
        }

        public Tile GetTile(int tileId)
        {
            return _tilePool.Find(tile => tile.Id == tileId);
        }

        /// <summary>
        /// True while the cursor has not passed the last tile.
        /// </summary>
        public bool HasTiles
        {
            get { return _tilePool.Count > _index; }
        }

        public bool IsActive
        {
            get{ return _active; }
            set{ _active = value; }
        }
    }

    /// <summary>
    /// The main bag of tiles; every tile added by AddTileDistribution gets an id equal to its
    /// position in the list, which GetTile relies on.
    /// </summary>
    public class TilePool : IEnumerable<Tile>, ILoggable
    {
		private int _numberOfDistributionsAdded;
        private List<Tile> _tilePool = new List<Tile>();

		public TilePool(LangID language, string initialBagContent = null)
        {
			_numberOfDistributionsAdded = -1; // first addition is numberOfDistributionsAdded=0
			AddTileDistribution (language, initialBagContent);
        }

        public IEnumerator<Tile> GetEnumerator()
        {
            return _tilePool.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

		/// <summary>
		/// Ids 300 to 499 are looked up in the match's player rack pool and ids from 500 in its AI
		/// rack pool; when that finds nothing, or for lower ids, the id is used as an index into
		/// this pool, giving null past the end.
		/// </summary>
		public Tile GetTile(int tileId)
		{
			// direct access to tile pool in case of custom match

			EngineAPI engine = EngineAPI.Instance;

			Tile letter = null;
			if( tileId >= 300 && tileId < 500 )
			{
				letter = engine.Match.TilePoolForPlayerRacks.GetTile(tileId);
			}
			else if( tileId >= 500 )
			{
				letter = engine.Match.TilePoolForAiRacks.GetTile(tileId);
			}

			if (letter != null)
			{
				return letter; // it was a custom tile, and it is presence in rack or tile pool for ai racks
			}
					
			int letterIndex = (int) tileId;
			Tile letterFromPool = (letterIndex < _tilePool.Count) ? _tilePool[letterIndex] : null;
			return letterFromPool;
		}

		/// <summary>
		/// Appends tiles after the existing ones, with ids continuing from the current count, e.g.
		/// a pool of 100 tiles gains ids 100, 101 and on. With a bag string, each character adds
		/// one tile for every meta letter with that letter, so characters absent from the language
		/// add nothing; without one, each meta letter adds Frequency tiles. Each call raises
		/// _numberOfDistributionsAdded by one, so it is 0 after the constructor.
		/// </summary>
		public void AddTileDistribution( LangID language, string initialBagContent )
		{
			// Get the vector of letters with its frequency and score
			ReadOnlyCollection<MetaLetter> metaLetters = language.CreateMetaLetters();

			int tilePoolIndex = _tilePool.Count;

			// If we're handling an initial bag content generate it according to the provided string
			if (! string.IsNullOrEmpty (initialBagContent))
			{
				string bagContent = initialBagContent;

				// For every letter in the initial bag content
				for (int i = 0; i < bagContent.Length; ++i)
				{
					// Search that letter on the vector of metaLetters
					for (int j = 0; j < metaLetters.Count; ++j)
					{
						// If found...
						if (metaLetters [j].Letter == bagContent [i])
						{
							// Add it to the bag
							char tileLetter = metaLetters [j].Letter;
							int tilePoints = metaLetters [j].Points;
							_tilePool.Add (new Tile (tilePoolIndex++, tileLetter, tilePoints));
						}
					}
				}
			}
			else
			{
				// If we're not handling an initial bag content...do

				// For each metaLetter
				foreach (MetaLetter metaLetter in metaLetters)
				{
					// Generate the number of tiles indicated by the frequency attribute
					char tileLetter = metaLetter.Letter;
					int tileFrequency = metaLetter.Frequency;
					int tilePoints = metaLetter.Points;

					for (int letterOccurence = 0; letterOccurence < tileFrequency; ++letterOccurence)
					{
						_tilePool.Add (new Tile (tilePoolIndex++, tileLetter, tilePoints));
					}
				}
			}

			_numberOfDistributionsAdded += 1;
		}
    }
}
