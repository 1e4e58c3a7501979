/*
 * Loads one level's settings from JSON into a key-to-value table and serves typed lookups and a
 * prefilled board. SetFieldMappings first seeds each known key with a default, and the runtime
 * type of that default decides how ParseJson reads the key. ParseJson keeps the default for any
 * key the JSON lacks. A level comes from a file path, a JSON string or an open reader. Lookups
 * then go through the GetParam family. GeneratePlayList copies the stored puzzle board onto a game
 * board and into a move.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;

namespace Game
{
	public class LevelLoader
	{
		public const string NUMBER_OF_TURNS			     = "NumberOfTurns";
		public const string TIME_LIMIT					 = "TimeLimit";		
		public const string BAG_CONTENT				     = "BagContent";
        public const string OPPONENT_RACK                = "OpponentRack";
        public const string PLAYER_RACK                  = "PlayerRack";
		public const string WORD_FILTERS				 = "WordFilters";
		public const string WORD_FILTER_MULTIPLIER		 = "WordFilterMultiplier";
        public const string DEFAULT_WORD_MULTIPLIER      = "DefaultWordMultiplier";
        public const string MATCH_ANY_WORD_FILTER		 = "MatchAnyWordFilter";
        public const string PLAYER_START_SCORE           = "PlayerStartScore";
        public const string AI_START_SCORE               = "AiStartScore";        
        public const string PLAYER_HAS_FIRST_TURN        = "PlayerHasFirstTurn";
        public const string RACK_SIZE                    = "RackSize";
        public const string RACK_CLEAR                   = "RackClear";
        public const string AI_OPPONENT                  = "AIOpponent";	
        public const string BAG_CONTENT_REPEATS          = "BagContentRepeats";
		public const string ENABLE_LEAVE_SCORE			 = "EnableLeaveScore";
		public const string GOAL_LEAVE_THRESHOLD		 = "GoalLeaveThreshold";  
        public const string GOAL_BEAT_AI                 = "GoalBeatAI";
		public const string GOAL_SCORE_THRESHOLD		 = "GoalScoreThreshold";
		public const string SEQUENTIAL_BAG_DRAW 		 = "SequentialBagDraw";
        public const string AISETTING                    = "AISetting";
        public const string BENJAMIN_MODE                = "BenjaminMode";
        private const string TILE_EXCHANGE_AVAILABLE	 = "TileExchangeAvailable";
		private const string GOAL_BINGO_TARGET			 = "GoalBingoTarget";
		private const string GOAL_TARGET_WORD			 = "GoalTargetWord";
		private const string TILES                       = "Tiles";
        private const string STRATEGY_NAME				 = "StrategyName";
		private const string PUZZLE_TITLE				 = "PuzzleTitle";
		private const string PUZZLE_DESCRIPTION			 = "PuzzleDescription";
		private const string PUZZLE_TIPS				 = "PuzzleTips";

		private const string ANAGRAM_MODE				 = "AnagramMode";
		private const string CROSSWORD_MODE				 = "CrossWordMode";
		private const string LEAVE_DEATH_THRESHOLD		 = "LeaveDeathThreshold";
		
		private const string TURN_FILTERS				 = "TurnFilters";
		private const string MATCH_ANY_TURN_FILTER		 = "MatchAnyTurnFilter";
		private const string TURN_FILTER_MULTIPLIER		 = "TurnFilterMultiplier";

        // spy mode
        private const string HEATMAP = "HEATMAP";
        private const string SPY = "SPY";
        private const string UNDO = "UNDO";
        private const string FREETILEEXCHANGE = "FREETILEEXCHANGE";
        private const string TIMEEXTENSION = "TIMEEXTENSION";
        private const string EXTRATURN = "EXTRATURN";
        private const string STAR_MIN_THRESHOLD = "StarMinThreshold";
        private const string STAR_MAX_THRESHOLD = "StarMaxThreshold";
        private const string PUNISH_FOR_WRONG_MOVE = "PunishForWrongMove";

        
        /// <summary>
        /// Raw JSON text; it is set by the string constructor or by LoadFile.
        /// </summary>
        private string _jsonData;
		/// <summary>
		/// Gates LoadFile, GetBoard, HasPreSetupBoard and GeneratePlayList.
		/// </summary>
		private bool _isInitialized;
        

		/// <summary>
		/// Key-to-value table whose seeded value types fix the parse type per key.
		/// </summary>
		Dictionary<string, object> _fields = new Dictionary<string, object>();
		/// <summary>
		/// Seeds the defaults before loading so ParseJson has types to match against. When
		/// _isInputJson is true, the input is the JSON itself; marking the loader initialized makes
		/// LoadFile skip the disk, and LoadLevel parses the string. Otherwise the input is treated
		/// as a file path.
		/// </summary>
		public LevelLoader(string _input, bool _isInputJson = false)
		{		
			_jsonData				= string.Empty;
			_isInitialized			= false;
			SetFieldMappings();
			if(_isInputJson)
			{
				_jsonData = _input;
				_isInitialized = true;
			}
			LoadLevel(_input); 
		}

        /// <summary>
        /// Parses straight from an already opened reader and never sets _jsonData.
        /// </summary>
        public LevelLoader(Utils.JSONDataReader reader)
        {
            SetFieldMappings();
            ParseJson(reader);
        }
        
        /// <summary>
        /// Returns false and leaves value untouched when nothing is loaded or the tile table is
        /// missing; otherwise the puzzle board answers for that cell.
        /// </summary>
        public bool GetBoard(int row, int column, ref char value)
		{
			if(_isInitialized)
			{
				PuzzleBoard puzzleBoard = null;
				GetParam<PuzzleBoard>(TILES, ref puzzleBoard);
				if(puzzleBoard != null)
				{
					return puzzleBoard.GetTileAt(row, column, ref value);
				}
			}
			return false;
		}
        public bool HasPreSetupBoard
        {
            get
            {
                if (_isInitialized)
                {
                    PuzzleBoard puzzleBoard = null;
                    GetParam<PuzzleBoard>(TILES, ref puzzleBoard);
                    if (puzzleBoard != null)
                    {
                        return puzzleBoard.HasPreSetupBoard;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Always true; no stored key is read.
        /// </summary>
        public bool IsWorldListAllowed
        {
            get
            {
                bool retval = true;
                return retval;
            }
        }
		/// <summary>
		/// The preset true only survives if the key is absent; SetFieldMappings seeds it as true
		/// anyway.
		/// </summary>
		public bool IsTileExchangeAvailable
		{
			get
			{
				bool retval = true;
				GetParam<bool>(TILE_EXCHANGE_AVAILABLE, ref retval);
				return retval;
			}
		}
        /// <summary>
        /// Any nonzero stored count counts as a goal, for example 2 gives true and the seeded 0
        /// gives false.
        /// </summary>
        public bool GoalBingoTarget
		{
			get
			{
				int bingoTarget = 0;
				GetParam<int>(GOAL_BINGO_TARGET, ref bingoTarget);
				return (bingoTarget != 0);
			}
		}
		/// <summary>
		/// The argument is only a fallback. Because the key is always seeded, the stored string
		/// overwrites it, so the result reflects the level data alone.
		/// </summary>
		public bool GoalWordTarget(string targetWord)
		{
			GetParam<string>(GOAL_TARGET_WORD, ref targetWord);
			return !string.IsNullOrEmpty(targetWord);
		}
        
        #region general getter
		/// <summary>
		/// Returns false and leaves value unchanged if the key is unknown or the stored object is
		/// not a T. For example, asking for RACK_SIZE as a bool fails, because it is stored as an
		/// int. Seeded keys are always found, so a caller's preset default is replaced by the
		/// seeded one. For example, a rack size preset to 7 becomes 0 unless the JSON sets it.
		/// </summary>
		public bool GetParam<T>(string strNameOfParam, ref T value)
		{
			if(!_fields.ContainsKey(strNameOfParam))
			{
				return false;
			}

			object retval = _fields[strNameOfParam];
			if(retval is T)
			{
				value = (T)retval;
				return true;
			}
			return false;
		}
        /// <summary>
        /// Unknown keys give false; a known key whose stored value is not a bool makes the unboxing
        /// cast throw InvalidCastException.
        /// </summary>
        public bool GetParamBool(string strNameOfParam)
        {
            if (!_fields.ContainsKey(strNameOfParam))
            {
                return false;
            }

            object retval = _fields[strNameOfParam];

                return (bool)retval;
            
        }
        /// <summary>
        /// Gives null both for an unknown key and for a stored value of another type, so callers
        /// cannot tell those cases apart.
        /// </summary>
        public T GetParam<T>(string strNameOfParam) where T: class
        {
            if (!_fields.ContainsKey(strNameOfParam))
            {
                return null;
            }

            object retval = _fields[strNameOfParam];
            
            return retval as T;

        }
        #endregion

        /// <summary>
        /// Walks a fixed 15 by 15 grid, and each cell's letter is used to fetch a matching tile
        /// from the bag. A found tile is placed at Point(column, row) and recorded as
        /// "row,column,id,LETTER;". For example, 'a' at row 7, column 3, with tile id 42 becomes
        /// "7,3,42,A;".
        /// </summary>
        public bool GeneratePlayList(Elements.Bag bag, Elements.Board board, Engine.Move move)
		{
			if(!_isInitialized)
			{
				return false;
			}
			for(int r = 0 ; r < 15; r++)
			{
				for(int c = 0; c < 15; c++)
				{
					// Reset per cell so a failed GetBoard does not reuse the previous cell's
					// letter.
					char value = '\0';
					GetBoard(r, c, ref value);

                    Elements.Tile t = bag.GetTile(value);
                    if(t != null)
                    {
						board.SetTileOnBoard(t, new Utils.Point(c, r));

                        //Note, we need to not pass r,c, but instead pass the id of the matching tile in the bag, based on its value
						string data = string.Format("{0},{1},{2},{3};", r, c, t.Id, char.ToUpper(value));
                        move.AddPlayData(new Elements.PlayData(data));
                    }
				}
			}
			return true;
		}
		
		// This is the 'parser' of this class - if you are adding a new 'field' then this is the thing you need to add to to handle the new field
		public bool ParseJson(Utils.JSONDataReader jsonReader)
		{
			bool allParameterLoaded = true;
			// The loop writes back into _fields, and changing a Dictionary while enumerating its
			// Keys throws, so the keys are copied to an array first.
			string[] paramKeys = new string[_fields.Count];
			_fields.Keys.CopyTo(paramKeys, 0);
			foreach(string keyValue in paramKeys)
			{
				// The seeded default's type picks the reader call. A key seeded as int is read as
				// int even if the JSON holds text.
				object paramValue = _fields[keyValue];
				if(paramValue is string)
				{
					string strValue = string.Empty;
					if(jsonReader.Read(keyValue, ref strValue))
					{
						_fields[keyValue] = strValue;
						allParameterLoaded = allParameterLoaded && true;
					}
				}
				else if(paramValue is int)
				{
					int intValue = 0;					
					if(jsonReader.Read(keyValue, ref intValue))
					{
						_fields[keyValue] = intValue;
						allParameterLoaded = allParameterLoaded && true;
					}
				}
				else if(paramValue is bool)
				{
					bool boolValue = false;					
					if(jsonReader.Read(keyValue, ref boolValue))
					{
						_fields[keyValue] = boolValue;
						allParameterLoaded = allParameterLoaded && true;
					}
				}
				else if(paramValue is double)
				{
					double doubleValue = 0;					
					if(jsonReader.Read(keyValue, ref doubleValue))
					{
						_fields[keyValue] = doubleValue;
						allParameterLoaded = allParameterLoaded && true;
					}
				}
				else	// it's either a level object (Board) or a simple list (not currently handled by this pattern - see Board for example of handling)
				{
					// The TILES key is seeded with a PuzzleBoard instance, which parses its own
					// section from the reader.
					PuzzleBoard puzzleBoard = paramValue as PuzzleBoard;
					if(puzzleBoard != null)
					{
						if(puzzleBoard.ParseJson(keyValue, jsonReader))
						{
							_fields[keyValue] = puzzleBoard;						
							allParameterLoaded = allParameterLoaded && true;
						}						
					}
				}
			}
			_isInitialized = allParameterLoaded;
			return _isInitialized;
		}
		
		// we now only assume Json for master definitions - no more line / pair parsing
		public bool LoadLevel(string strPathToFile)
		{
            // Returns false on an empty or missing path. For a loader built from a JSON string
            // this passes at once, because _isInitialized is already true.
            if (!LoadFile(strPathToFile))
			{
				return false;
			}

			// Parses _jsonData, which is the file text or the string given to the constructor.
			Utils.JSONDataReader jsonReader = new Utils.JSONDataReader(_jsonData);
			if(jsonReader.Open())
			{
				return ParseJson(jsonReader);
			}
			return false;
		}

        public bool LoadFile(string strPathToFile)
        {
            if (_isInitialized)
            {
                return true;
            }

            if ((strPathToFile.Length == 0) || (!File.Exists(strPathToFile)))
            {
                return false;
            }
            // Reads the whole file at once; empty content counts as failure.
            _jsonData = File.ReadAllText(strPathToFile);
            if(string.IsNullOrEmpty(_jsonData))
            {
                return false;
            }
            return true;
        }
		// Define your token names and default values here
		protected void SetFieldMappings()
		{
			// The value type assigned here is the type ParseJson reads and GetParam<T> must
			// request, so changing a default's type changes how that key loads.
			_fields[STRATEGY_NAME]				= string.Empty;
			_fields[PUZZLE_TITLE]				= string.Empty;
			_fields[PUZZLE_DESCRIPTION]			= string.Empty;
			_fields[PUZZLE_TIPS]				= string.Empty;
			
			_fields[NUMBER_OF_TURNS]				= 0;
			_fields[TIME_LIMIT]					= 0;
            _fields[AI_OPPONENT]                = true;
            _fields[AISETTING]                  = 5;

			_fields[ANAGRAM_MODE]				= true;

            _fields[BENJAMIN_MODE]				= true;

			_fields[CROSSWORD_MODE]				= true;
			_fields[GOAL_BINGO_TARGET]			= 0;
			_fields[GOAL_TARGET_WORD]			= string.Empty;
			_fields[GOAL_SCORE_THRESHOLD]		= 0;
			_fields[GOAL_LEAVE_THRESHOLD]		= 0;
			_fields[LEAVE_DEATH_THRESHOLD]		= 0;
            _fields[GOAL_BEAT_AI]               = true;
			_fields[ENABLE_LEAVE_SCORE]			= true;

			_fields[PLAYER_HAS_FIRST_TURN]		= true;
            _fields[BAG_CONTENT]                = string.Empty;
            _fields[BAG_CONTENT_REPEATS]        = true;
            _fields[SEQUENTIAL_BAG_DRAW]        = true;
            _fields[RACK_SIZE]                  = 0;
            _fields[PLAYER_RACK]                = string.Empty;
            _fields[OPPONENT_RACK]              = string.Empty;
            _fields[RACK_CLEAR]                 = true;

			_fields[TILE_EXCHANGE_AVAILABLE]	= true;

			_fields[WORD_FILTERS]				= string.Empty;
			_fields[MATCH_ANY_WORD_FILTER]		= true;
			_fields[WORD_FILTER_MULTIPLIER]	    = 0;
            _fields[DEFAULT_WORD_MULTIPLIER]    = 0;

			_fields[TURN_FILTERS]				= string.Empty;
			_fields[MATCH_ANY_TURN_FILTER]		= true;
			_fields[TURN_FILTER_MULTIPLIER]		= 0;

			_fields[PLAYER_START_SCORE]			= 0;
			_fields[AI_START_SCORE]				= 0;

            _fields[HEATMAP] = false;
            _fields[SPY] = false;
            _fields[UNDO] = false;
            _fields[FREETILEEXCHANGE] = false;
            _fields[TIMEEXTENSION] = false;
            _fields[EXTRATURN] = false;
            _fields[TILES]						= new PuzzleBoard();

            _fields[STAR_MIN_THRESHOLD]           = 0;
            _fields[STAR_MAX_THRESHOLD]           = 0;

            _fields[PUNISH_FOR_WRONG_MOVE] = true;
        }
	}
}
