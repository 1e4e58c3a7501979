using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using strange.extensions.signal.impl;
using Elements;
using Dictionary;

using cyteria.bellevo.framework;
using Game;

using Utils;

namespace Engine
{
	// Rules implements all the rules of Scrabble.
	public class Rules : ILoggable
	{
		Elements.TilePool _tilePool = null;
		MatchData _matchData = null;
		readonly List<Move> _movesList;
		readonly Settings _matchSettings;
        Dictionary.Dictionary _dictionary;
		bool _winCheatPerformed;
		bool _looseCheatPerformed;

		// Rules constructor
		public Rules(Elements.TilePool tilePool, MatchData matchData, List<Move> movesList, Settings matchSettings)
		{
			_tilePool = tilePool;
			_matchData = matchData;
			_movesList = movesList;
			_matchSettings = matchSettings;
			_dictionary = null;

			// These listeners hold a reference to this instance, so Shutdown must be called to
			// remove them.
			Singleton<CheatsSignals>.Instance.CheatWinOfflineMatch.AddListener(OnWinCheatOfflineMatch);
			Singleton<CheatsSignals>.Instance.CheatLooseOfflineMatch.AddListener(OnLooseCheatOfflineMatch);
		}

		public void Shutdown()
		{
			Singleton<CheatsSignals>.Instance.CheatWinOfflineMatch.RemoveListener(OnWinCheatOfflineMatch);
			Singleton<CheatsSignals>.Instance.CheatLooseOfflineMatch.RemoveListener(OnLooseCheatOfflineMatch);
		}

		// IsTilePlacementValid returns true if the play move's playdata has the right amount of tiles and if:
		// 1) It is the first move, the tiles touch the center and if there are more than one tiles being placed.
		// 2) Or, for all other moves, the tiles form a line and touch existing tiles.
		public bool IsTilePlacementValid(Move move, IBoardProxy board = null)
		{
			return GetTilePlacementError(move, board) == ValidationError.noError;
		}

		// GetTilePlacementError returns the first tile placement error found for the play move, or noError.
		public ValidationError GetTilePlacementError(Move move, IBoardProxy board = null)
		{
			// The checks below run in order and only the first failure is reported, so reordering
			// them changes which error the player sees.
			ValidationError returnVal = ValidationError.noError;
			int moveTileCount = move.PlayDataList.Count;
			bool hasWordBeenPlaced = HasAtLeastOneWordBeenPlaced(board);

			if (move.Type != MoveType.play)
			{
				if (this.IsLogEnabled()) this.LogError("Rules.GetTilePlacementError should only be called for play moves.");
				returnVal = ValidationError.moveTypeInvalid;
			}
			// It's necessary to place at least one tile, or it's an illegal move
			else if (moveTileCount == 0 || moveTileCount > Defines.MAX_RACK_SIZE)
			{
				if (this.IsLogEnabled()) this.LogError("Rules.GetTilePlacementError: the move contains an invalid amount of PlayData.");
				returnVal = ValidationError.playingTilesCountInvalid;
			}
			else if (PlayingTilesOverlapExistingTile(move, board))
			{
				returnVal = ValidationError.playingTilesOverlapExistingTile;
			}
			// Order of execution from now on doesn't matter because the error is only that it's not be possible to find orientation.
			else if (PlayingTilesOverlapEachOther(move))
			{
				if (this.IsLogEnabled()) this.LogError("Rules::GetTilePlacementError: The playing tiles overlap each other. This should never happen.");
				returnVal = ValidationError.playingTilesOverlapEachOther;
			}
			else if (!hasWordBeenPlaced && !PlayingTilesTouchBoardCenter(move))
			{
				returnVal = ValidationError.firstWordMustTouchCenter;
			}
			// If the word played is a single letter, return error
			else if (!hasWordBeenPlaced && moveTileCount == 1)
			{
				returnVal = ValidationError.firstWordMustContainMoreThanOneLetter;
			}
			else if (hasWordBeenPlaced && !PlayingTilesTouchExistingTile(move, board))
			{
				returnVal = ValidationError.playingTilesMustTouchExistingTile;
			}
			else if (GetPlayingTilesOrientation(move, board) == Orientation.undetermined)
			{
				returnVal = ValidationError.playingTilesMustBeOnSameAxis;
			}
			else if (!PlayingTilesFormAWord(move, board))
			{
				// This branch returns directly, but the value is the same as falling through to
				// returnVal.
				return ValidationError.playingTilesMustFormAWord;
			}

			return returnVal;
		}

		#region Play Options

		public bool CanPass
		{
			get { return true; }
		}
		public bool CanExchange
		{
			// An exchange needs at least a full rack's worth of tiles in the bag.
			get { return _matchData.Bag.Size >= EngineDefines.MIN_BAG_SIZE_TO_EXCHANGE; }
		}
		public bool CanPlay
		{
			get { return true; }
		}
		#endregion

		void OnWinCheatOfflineMatch()
		{
			_winCheatPerformed = true;
		}

		void OnLooseCheatOfflineMatch()
		{
			_looseCheatPerformed = true;
		}

		/// <summary>
		/// Clears the cheat flags so they do not end the next match.
		/// </summary>
		public void GameCompleted()
		{
			_winCheatPerformed = false;
			_looseCheatPerformed = false;
		}

		// GetInvalidWords 
		public void GetInvalidWords(ref List<ScrabbleWord> invalidWordList, List<ScrabbleWord> wordList)
		{
			if (this.IsLogEnabled() && wordList.Count == 0)
			{
				this.LogError("Rules.GetInvalidWords: the word list is empty.");
			}

			foreach (ScrabbleWord word in wordList)
			{
				if (!IsWordInDictionary(word.ToString()))
				{
					invalidWordList.Add(word);
				}
			}
		}

		// CreateWordsFromPlayMove outputs the words created by a play move on the board.
		public void CreateWordsFromPlayMove(List<ScrabbleWord> wordList, Move move, IBoardProxy board = null)
		{
			if (this.IsLogEnabled() && !IsTilePlacementValid(move, board))
			{
				this.LogError("Rules.CreateWordsFromPlayMove should only be called with a play move that has a valid tile placement.");
			}

			// The main word is built starting from its left-most or top-most new tile. Each
			// crossword is built from every new tile in the opposite direction.
			Orientation mainWordOrientation = GetPlayingTilesOrientation(move, board);
			PlayData tileAtMainWord;
			Orientation crosswordOrientation;
			ScrabbleWord mainWord, crosswordWord;

			if (mainWordOrientation == Orientation.horizontal)
			{
				tileAtMainWord = GetTileAtExtremity(Extremity.leftMost, move);
			}
			else
			{
				tileAtMainWord = GetTileAtExtremity(Extremity.topMost, move);
			}

			if (tileAtMainWord != null)
			{
				mainWord = CreateWordFromTile(tileAtMainWord, move, mainWordOrientation, board);

				if (this.IsLogEnabled() && mainWord == null)
				{
					this.LogError("Rules.CreateWordsFromPlayMove: main word is null!");
				}

				if (mainWord != null)
				{
					wordList.Add(mainWord);

					crosswordOrientation = GetOppositeOrientation(mainWordOrientation);

					foreach (PlayData playTileData in move.PlayDataList)
					{
						if (playTileData != null)
						{
							// A tile with no neighbour across gives a one-letter run, which
							// CreateWordFromTile returns as null, so no crossword is added for it.
							crosswordWord = CreateWordFromTile(playTileData, move, crosswordOrientation, board);
						}
						else
						{
							crosswordWord = null;
						}

						if (crosswordWord != null)
						{
							wordList.Add(crosswordWord);
						}
					}
				}
			}
		}

		// GetPoints receives a play move and returns the points scored by placing the play move.
		public int GetPoints(Move move, IBoardProxy board = null)
		{
			// An invalid placement scores int.MaxValue, so callers must validate before trusting
			// the score.
			if (!IsTilePlacementValid(move, board))
			{
				return int.MaxValue;
			}

			int returnVal = 0;
			List<ScrabbleWord> wordList = new List<ScrabbleWord>();

			CreateWordsFromPlayMove(wordList, move, board);

            foreach (ScrabbleWord word in wordList)
            {
                returnVal += word.WordPoints;
            }

			// Add bingo bonus if is valid to do so
			if (move.IsBingo && returnVal != 0)
			{
				returnVal += BonusDefines.BINGO_POINTS_BONUS;
			}

			wordList.Clear();

			return returnVal;
		}

		public int GetWordCount(Move move, IBoardProxy board = null)
		{
			List<ScrabbleWord> wordList = new List<ScrabbleWord>();
			CreateWordsFromPlayMove(wordList, move, board);

			int returnval = wordList.Count;

			wordList.Clear();

			return returnval;
		}

		public ValidationError GetPlayErrorType(Move move, IBoardProxy board = null)
		{
			ValidationError validWords = GetTilePlacementError(move, board);

			if(validWords != ValidationError.noError)
			{
				return validWords;
			}

            // Checks if every word formed by the play move has valid letters.
			List<ScrabbleWord> wordList = new List<ScrabbleWord>();
			CreateWordsFromPlayMove(wordList, move, board);

			List<ScrabbleWord> invalidWordList = new List<ScrabbleWord>();
			GetInvalidWords(ref invalidWordList, wordList);

			if(invalidWordList.Count != 0)
			{
                validWords = ValidationError.wordNotInDictionary;
			}

			wordList.Clear();

			return validWords;
		}

        public void AddDictionary(Dictionary.Dictionary dictionary)
        {
            _dictionary = dictionary;
        }

		public bool IsWordInDictionary(string wordToCheck)
		{
            if (_dictionary != null)
            {
                return (_dictionary.IsWordInDict(wordToCheck, DictCategory.allDictionaries));
            }

			if(this.IsLogEnabled())
			{
				this.LogError("Rules.IsWordInDictionary: dictionary is null!");
			}

			return false;
		}

		public bool ScorelessMoveWillEndGame
		{
			get
			{
				return ScorelessTurnsLimitReached(5);
			}
		}

		/// <summary>
		/// Decides whether the match has ended. Cheat flags take priority, then the rules for
		/// master edition, then the setup mode for other matches.
		/// </summary>
		public EndGameCondition GetEndGameCondition()
		{
			EngineAPI engineAPI = Singleton<EngineAPI>.Instance;
			MatchSetupMode matchMode = _matchSettings.MatchSetupMode;
			EndGameCondition returnVal = EndGameCondition.notEnded;

			if (_winCheatPerformed || _looseCheatPerformed)
			{
				if (_matchSettings.MatchMode == MatchMode.gameModeMasterEdition)
				{
					if (_winCheatPerformed)
					{
						returnVal = EndGameCondition.roundsReached;
					}
					else
					{
						returnVal = EndGameCondition.scorelessPlays;
					}
				}
				else
				{
					if (_winCheatPerformed)
					{
						if (matchMode == MatchSetupMode.setup8Round || matchMode == MatchSetupMode.setup12Round)
						{
							returnVal = EndGameCondition.roundsReached;
						}
						else if (matchMode == MatchSetupMode.setup75Points || matchMode == MatchSetupMode.setup150Points)
						{
							returnVal = EndGameCondition.pointsReached;
						}
						else //any other option ends with the option of clearing the rack
						{
							returnVal = EndGameCondition.clearedRack;
						}
					}
					else
					{
						returnVal = EndGameCondition.scorelessPlays;
					}
				}
				return returnVal;
			}

			if (_matchSettings.MatchMode == MatchMode.gameModeMasterEdition)
			{
				int turnsLeft = GetTurnsLeft();

				if(turnsLeft == 0)
				{
					return EndGameCondition.roundsReached;
				}

				bool matchRequiresClearedRack = false;
				// A missing level parameter leaves the default false, so a cleared rack ends the
				// match only when the level asks for it.
				engineAPI.Match.LevelInfo.GetParam<bool>("BagContentRepeats", ref matchRequiresClearedRack);

                if (IsBagEmpty && IsThereAnEmptyRack && matchRequiresClearedRack)
                {
                    return EndGameCondition.clearedRack;
                }

				bool matchGoalBeatAI = false; // this variable tells us if we need to beat a threshold in points to win
				bool isAIOpponent = false; // this variable tells us if the opponent is the AI or another human player

				engineAPI.Match.LevelInfo.GetParam<bool>("GoalBeatAI", ref matchGoalBeatAI);
				engineAPI.Match.LevelInfo.GetParam<bool>("AIOpponent", ref isAIOpponent);

				if (matchGoalBeatAI || isAIOpponent) // AI opponent? check threshold
				{
					int matchScore = 0;
					engineAPI.Match.LevelInfo.GetParam<int>("GoalScoreThreshold", ref matchScore);


					// A threshold of 0 means none is set. Only the current player's score is
					// compared.
					if (matchScore != 0 && _matchData.CurrentPlayer.Points >= matchScore)
					{
						returnVal = EndGameCondition.pointsReached;
					}
				}				
			}
			else
			{
                if (IsBagEmpty && IsThereAnEmptyRack)
				{
					return EndGameCondition.clearedRack;
				}

				// Checks if Rounds Reached
				if ((matchMode == MatchSetupMode.setup8Round && _movesList.Count >= (EngineDefines.SETUP_8_ROUNDS_LIMIT * _matchData.PlayerCount)) ||
					(matchMode == MatchSetupMode.setup12Round && _movesList.Count >= (EngineDefines.SETUP_12_ROUNDS_LIMIT * _matchData.PlayerCount)))
				{
					returnVal = EndGameCondition.roundsReached;
				}
				// Checks if Points Reached
				else if ((matchMode == MatchSetupMode.setup75Points && HasScoreLimitBeenReached(EngineDefines.SETUP_75_POINTS_SCORE_LIMIT)) ||
					(matchMode == MatchSetupMode.setup150Points && HasScoreLimitBeenReached(EngineDefines.SETUP_150_POINTS_SCORE_LIMIT)))
				{
					returnVal = EndGameCondition.pointsReached;
				}
				// Checks if Scoreless Turns Limit Reached
				else if (ScorelessTurnsLimitReached(EngineDefines.SCORELESS_TURNS_END_GAME_COUNT))
				{
					returnVal = EndGameCondition.scorelessPlays;
				}
			}

            return returnVal;
		}

		/// <summary>
		/// Returns -1 when there is no turn limit. A pre-set board counts as one move, which is
		/// subtracted first. For example, a limit of 10, 2 players and 7 moves with a pre-set board
		/// gives 10 - (7-1)/2 = 7.
		/// </summary>
		public int GetTurnsLeft()
		{
			EngineAPI engineAPI = Singleton<EngineAPI>.Instance;
			if (_matchSettings.MatchMode == MatchMode.gameModeMasterEdition)
			{
				LevelLoader matchParam = engineAPI.Match.LevelInfo;
				int matchTurnsLimit = engineAPI.Match.MatchTurnLimit;

				if (matchTurnsLimit > 0)
				{
					int turnsOffset = matchParam.HasPreSetupBoard ? 1 : 0;
					return matchTurnsLimit - (_movesList.Count - turnsOffset) / _matchData.PlayerCount;
				}
				else
				{
					return -1;
				}
			}
			else
			{
				return -1;
			}
		}

		// CreateWordFromTilePlayData receives a tile, the play move and the orientation of the word the tile belongs to
		// and returns the word is part of.
		public ScrabbleWord CreateWordFromTile(PlayData tilePlayData, Move move, Orientation orientation, IBoardProxy board)
		{
			if (this.IsLogEnabled() && orientation != Orientation.horizontal && orientation != Orientation.vertical)
			{
				this.LogError("Rules.CreateWordFromTile: invalid orientation!");
			}

			List<PlayData> tempPlayData = new List<PlayData>();

			if(board == null)
			{
				board = _matchData.Board;
			}

			if (orientation == Orientation.horizontal)
			{
				int row = tilePlayData.Row;
				int startColumn = tilePlayData.Column;
				int endColumn = startColumn;

				// This while loops through columns to the left of the current tile, until it finds
				// an empty space or it reaches the start of the column.
				while (startColumn > 0 && !IsSquareEmpty(startColumn - 1, row, move, board))
				{
					startColumn--;
				}
				// This while loops through columns to the right of the current tile, until it finds
				// an empty space or it reaches the end of the column.
				while (endColumn < 14 && !IsSquareEmpty(endColumn + 1, row, move, board))
				{
					endColumn++;
				}

				// The Word object is built based on its composing tiles
				for (int i = startColumn; i <= endColumn; i++)
				{
					ITileProxy tile = GetTileAt(i, row, move, board);

					if (this.IsLogEnabled() && tile == null)
					{
						this.LogError("CreateWordFromTile: tile is null!");
					}

					// Tiles from the move take their letter from PlayData, which can differ from
					// the pooled tile, for example a joker.
					char tileLetter = ' ';

					if (board.HasTileAt(new Point(i, row)))
					{
						tileLetter = tile.Letter;
					}
					else // this tile must be in the playMove
					{
						PlayData tilePlayData2 = GetPlayDataAt(i, row, move);

						if (tilePlayData2 != null)
						{
							tileLetter = tilePlayData2.Letter;
						}
					}

					PlayData tilePlayData3 = new PlayData(i, row, tile.Id, tileLetter);
					tempPlayData.Add(tilePlayData3);
				}
			}
			else
			{
				int column = tilePlayData.Column;
				int startRow = tilePlayData.Row;
				int endRow = startRow;

				// This while loops through rows to the up of the current tile, until it finds
				// an empty space or it reaches the start of the row.
				while (startRow > 0 && !IsSquareEmpty(column, startRow - 1, move, board))
				{
					startRow--;
				}
				// This while loops through rows to the bottom of the current tile, until it finds
				// an empty space or it reaches the end of the row.
				while (endRow < 14 && !IsSquareEmpty(column, endRow + 1, move, board))
				{
					endRow++;
				}

				// The Word object is built based on its composing tiles
				for (int i = startRow; i <= endRow; i++)
				{
					ITileProxy tile = GetTileAt(column, i, move, board);

					if (this.IsLogEnabled() && tile == null)
					{
						this.LogError("CreateWordFromTile: tile is null!");
					}

					char tileLetter = ' ';

					if (board.HasTileAt(new Point(column, i)))
					{
						tileLetter = tile.Letter;
					}
					else // this tile must be in the playMove
					{
						PlayData tilePlayData2 = GetPlayDataAt(column, i, move);

						if (tilePlayData2 != null)
						{
							tileLetter = tilePlayData2.Letter;
						}
					}

					PlayData tilePlayData3 = new PlayData(column, i, tile.Id, tileLetter);
					tempPlayData.Add(tilePlayData3);
				}
			}

			ScrabbleWord returnVal = null;
			if(tempPlayData.Count > 1)
			{
				int wordPoints = CalculateWordPoints(tempPlayData, move, board);
				// This calls GetPlayingTilesOrientation without the board argument, so orientation
				// is judged against the match board even when another board was passed in.
				int playTileCount = (orientation == GetPlayingTilesOrientation(move)) ? move.PlayDataList.Count : 1; // If it's the main orientation, then the tile count should be the number of new tiles. If it's the other orientation (crosswords) then tile count must be one
				// Counts jokers across the whole move, not just the tiles in this word.
				int jokerCount = GetJokerCount(move);
				returnVal = new ScrabbleWord(tempPlayData, wordPoints, playTileCount, jokerCount);
			}

			return returnVal;
		}

		// PlayingTilesTouchBoardCenter returns whether any of the playing tiles touch the board's center square.
		bool PlayingTilesTouchBoardCenter(Move move)
		{
			foreach (PlayData playTileData in move.PlayDataList)
			{
				int tileColumn = playTileData.Column;
				int tileRow = playTileData.Row;

				if (tileColumn == Defines.BOARD_CENTER_COLUMN && tileRow == Defines.BOARD_CENTER_ROW)
				{
					return true;
				}
			}

			return false;
		}

		// PlayingTilesTouchExistingTile returns if any of the playing tiles touch an existing tile's square.
		bool PlayingTilesTouchExistingTile(Move move, IBoardProxy board = null)
		{
			if(board == null)
			{
				board = _matchData.Board;
			}

			foreach (PlayData playTileData in move.PlayDataList)
			{
				int tileColumn = playTileData.Column;
				int tileRow = playTileData.Row;

				if(ElementsUtils.IsSquareAdjacentToALetterOnBoard(tileColumn, tileRow, board))
				{
					return true;
				}
			}

			return false;
		}

		// PlayingTilesFormAWord checks if the play tiles placement form only one word.
		bool PlayingTilesFormAWord(Move move, IBoardProxy board = null)
		{
			// It should never reach the point where tiles are not on the same axis
			// because it was checked earlier by GetTilePlacementError()
			bool doPlayTilesFormWord = true;

			if (move.PlayDataList.Count > 1)
			{
				Orientation wordOrientation = GetPlayingTilesOrientation(move, board);

				if(wordOrientation == Orientation.undetermined)
				{
					doPlayTilesFormWord = false;
				}
				else if (wordOrientation == Orientation.horizontal || wordOrientation == Orientation.vertical)
				{
					PlayData firstTileData = null;
					PlayData lastTileData = null;

					// Find the first and last tile of the word
					// just discovered above, so this time it's searching for the first and the last tile of that word on the play tiles.
					if(wordOrientation == Orientation.horizontal)
					{
						firstTileData = GetTileAtExtremity(Extremity.leftMost, move);
						lastTileData = GetTileAtExtremity(Extremity.rightMost, move);
					}
					else
					{
						firstTileData = GetTileAtExtremity(Extremity.topMost, move);
						lastTileData = GetTileAtExtremity(Extremity.bottomMost, move);
					}

					if (this.IsLogEnabled())
					{
						if (firstTileData == null || lastTileData == null)
						{
							this.LogError("PlayingTilesFormAWord: first or last tile is null!");
						}
					}

					int currentColumn = firstTileData.Column;
					int currentRow = firstTileData.Row;

					int lastColumn = lastTileData.Column;
					int lastRow = lastTileData.Row;

					// It's guaranteed that all play tiles are on the same axis, whether they are column or row
					// This loop checks if there are empty board squares between the first and last tiles of the word
					bool reachedLastTile = false;

					// Checks every square from the first new tile up to the one before the last.
					// The last tile is a placed tile, so a gap anywhere shows as an empty square.
					while (!reachedLastTile && doPlayTilesFormWord)
					{
						// If any of the word's squares between the first and last tile is empty, then return false
						doPlayTilesFormWord = !IsSquareEmpty(currentColumn, currentRow, move, board);

						if (wordOrientation == Orientation.horizontal)
						{
							currentColumn = currentColumn + 1;
							reachedLastTile = (currentColumn == lastColumn);
						}
						else // (wordOrientation == Orientation.vertical)
						{
							currentRow = currentRow + 1;
							reachedLastTile = (currentRow == lastRow);
						}
					}
				}
				else
				{
					if(this.IsLogEnabled())
					{
						this.LogError("Rules.PlayingTilesFormAWord: orientation has an invalid value.");
					}

					doPlayTilesFormWord = false;
				}
			}

			return doPlayTilesFormWord;
		}

		// PlayingTilesOverlapExistingTile checks if any of the play tiles placement overlaps another tile that's already on the board.
		bool PlayingTilesOverlapExistingTile(Move move, IBoardProxy board = null)
		{
			foreach (PlayData currentPlayTile in move.PlayDataList)
			{
				int currentColumn = currentPlayTile.Column;
				int currentRow = currentPlayTile.Row;

				// Passing a null move tests only the board, not the tiles being placed.
				if (!IsSquareEmpty(currentColumn, currentRow, null, board)) // Null as argument because we don't want to include the played tiles, only what's on the board
				{
					return true;
				}
			}

			return false;
		}

		// PlayingTilesOverlapEachOther checks if the play tiles placement overlaps themselves, which is also invalid.
		bool PlayingTilesOverlapEachOther(Move move)
		{
			bool[,] boardMatrix = new bool[15, 15];

			for (int column = 0; column < 15; column++)
			{
				for (int row = 0; row < 15; row++)
				{
					boardMatrix[column, row] = false;
				}
			}

			// If any of the tiles occupy a position on the grid, if it's already occupied return false.
			// Otherwise set it to true and keep going.
			foreach (PlayData currentPlayTile in move.PlayDataList)
			{
				int currentColumn = currentPlayTile.Column;
				int currentRow = currentPlayTile.Row;

				// Tile positions are assumed to be within 0..14. Anything outside would throw
				// here.
				if (boardMatrix[currentColumn, currentRow] == false)
				{
					boardMatrix[currentColumn, currentRow] = true;
				}
				else
				{
					return true;
				}
			}

			return false;
		}

		Orientation GetPlayingTilesOrientation(Move move, IBoardProxy board = null)
		{
			if(board == null)
			{
				board = _matchData.Board;
			}

			List<IPlayDataProxy> playDataList = new List<IPlayDataProxy>();

			foreach (PlayData playData in move.PlayDataList)
			{
				IPlayDataProxy tmp = playData;
				playDataList.Add(tmp);
			}
            
			return ElementsUtils.GetPlayingTilesOrientation(playDataList, board);
		}

		// IsSquareEmpty receives a column and a row on the board and a PlayMove object.
		// It returns whether there's a tile on the specified board square or if there will be one as
		// a result of the play in the PlayMove object.
		// The PlayMove argument is optional. Send null if you don't need to control for a play move.
		bool IsSquareEmpty(int column, int row, Move move, IBoardProxy board = null)
		{
			if(this.IsLogEnabled() && !ElementsUtils.IsBoardPositionValid(column, row))
			{
				this.LogError("Rules.IsSquareEmpty called with invalid column or row value.");
			}

			return (GetTileAt(column, row, move, board) == null);
		}

		bool HasAtLeastOneWordBeenPlaced(IBoardProxy board)
		{
			// The first word must cover the center, so an occupied center means at least one word
			// has been played.
			return !(IsSquareEmpty(Defines.BOARD_CENTER_COLUMN, Defines.BOARD_CENTER_ROW, null, board));
		}

		// GetTileAt receives a column, row and an optional Move play.
		// It returns the tile from the internal board on the specified position 
		// or the tile from the play move, if ones was sent.
		// Returns null if no tiles were found on said position.
		ITileProxy GetTileAt(int column, int row, Move move, IBoardProxy board = null)
		{
			ITileProxy tile = null;
			Point position = new Point(column, row);

			if(board == null)
			{
				board = _matchData.Board;
			}

			if (board.HasTileAt(position))
			{
				tile = board.GetTileProxy(position);
			}
			else if(move != null)
			{
				PlayData playData = GetPlayDataAt(column, row, move);

				if(playData != null)
				{
					// Tiles from the move are looked up in the pool by id, because they are not on
					// the board yet.
					tile = _tilePool.GetTile(playData.TileId);
				}
			}

			return tile;
		}

		// GetPlayDataAt receives a column, row and a Move.
		// It returns the PlayData object of the board position.
		PlayData GetPlayDataAt(int column, int row, Move move)
		{
            IList<PlayData> playDataArray = move.PlayDataList;

            if (this.IsLogEnabled() && playDataArray.Empty())
			{
				this.LogError("Rules.GetPlayDataAt: play data is empty!");
			}

			// We can't use the board to return the tile's letter, because the tiles were placed but not scored yet
			PlayData returnVal = null;

            for (int i = 0; i < playDataArray.Count; i++)
            {
                PlayData tempPlayData = playDataArray[i];

                if (tempPlayData.Column == column && tempPlayData.Row == row)
                {
                    returnVal = tempPlayData;
                    break;
                }
            }

			return returnVal;
		}

		bool IsPlayingTile(int tileId, Move move)
		{
			bool returnVal = false;

            foreach (PlayData playData in move.PlayDataList)
            {
                returnVal = tileId == playData.TileId;

                if (returnVal)
                {
                    break;
                }
            }

			return returnVal;
		}

		private enum Extremity : int
		{
			topMost = 0,
			bottomMost,
			leftMost,
			rightMost
		}

		// GetTileWithExtremities receives a play move.
		// It returns one of the tiles on the move's play data that matches the one of the following extremities
		// (top-most, bottom-most, left-most, right-most)
		PlayData GetTileAtExtremity(Extremity extremity, Move move)
		{
            IList<PlayData> playDataArray = move.PlayDataList;

            if (this.IsLogEnabled() && playDataArray.Empty())
			{
				this.LogError("Rules.GetTileAtExtremity: move play data is empty!");
			}

			// The start values lie just off the board, so the first tile always replaces them. If
			// several tiles tie on the same row or column, the first one in the list wins.
			Point topMostTile = new Point(0, 15);
			Point bottomMostTile = new Point(0, -1);
			Point leftMostTile = new Point(15, 0);
			Point rightMostTile = new Point(-1, 0);

            for (int i = 0; i < playDataArray.Count; i++)
            {
                PlayData playData = playDataArray[i];

                int playDataColumn = playData.Column;
                int playDataRow = playData.Row;

                // Find top-most tile
                if (playDataRow < topMostTile.Y)
                {
                    topMostTile.X = playDataColumn;
                    topMostTile.Y = playDataRow;
                }
                // Find bottom-most tile
                if (playDataRow > bottomMostTile.Y)
                {
                    bottomMostTile.X = playDataColumn;
                    bottomMostTile.Y = playDataRow;
                }
                // Find left-most tile
                if (playDataColumn < leftMostTile.X)
                {
                    leftMostTile.X = playDataColumn;
                    leftMostTile.Y = playDataRow;
                }
                // Find right-most tile
                if (playDataColumn > rightMostTile.X)
                {
                    rightMostTile.X = playDataColumn;
                    rightMostTile.Y = playDataRow;
                }
            }

			Point tilePosition = (extremity == Extremity.topMost) ? topMostTile : (extremity == Extremity.bottomMost) ? bottomMostTile : (extremity == Extremity.leftMost) ? leftMostTile : rightMostTile;

			return GetPlayDataAt(tilePosition.X, tilePosition.Y, move);
		}

		int CalculateWordPoints(List<PlayData> wordPlayData, Move move, IBoardProxy board = null)
		{
			int returnVal = 0;
			int wordMultiplier = 1;

			if(board == null)
			{
				board = _matchData.Board;
			}

			foreach (PlayData playTile in wordPlayData)
			{
				int column = playTile.Column;
				int row = playTile.Row;

				Point tilePosition = new Point(column, row);
				IBoardSquareProxy square = board.GetBoardSquareProxy(tilePosition);
				SquareType squareType = square.Type;

				// Gets the data from either the board or the playData (whichever one actually contains the tile)
				ITileProxy tileOnSquare = GetTileAt(column, row, move, board);

				if(this.IsLogEnabled() && tileOnSquare == null)
				{
					this.LogError("Rules.CalculateWordPoints: tileOnSquare is null!");
				}

				int tileValue = tileOnSquare.Value;
				int letterMultiplier = 1;

				// Double and Tripe word score squares only affect new tiles, not existing ones on the board
				if (IsPlayingTile(tileOnSquare.Id, move))
				{
					switch (squareType)
					{
						case SquareType.squareDoubleLetter:
						{
							letterMultiplier = BonusDefines.DOUBLE_LETTER_MULTIPLIER;
							break;
						}
						case SquareType.squareTripleLetter:
						{
							letterMultiplier = BonusDefines.TRIPLE_LETTER_MULTIPLIER;
							break;
						}
						case SquareType.squareDoubleWord:
						{
							// Word multipliers stack. Two double-word squares give x4. They are
							// applied after the letter sum, so letters 1+2 plus a tripled 3 gives
							// 12, and with one double word that becomes 24.
							wordMultiplier = wordMultiplier * BonusDefines.DOUBLE_WORD_MULTIPLIER;
							break;
						}
						case SquareType.squareTripleWord:
						{
							wordMultiplier = wordMultiplier * BonusDefines.TRIPLE_WORD_MULTIPLIER;
							break;
						}
						default:
						{
							break;
						}
					}
				}

				tileValue = tileValue * letterMultiplier;

				returnVal = returnVal + tileValue;
			}

			returnVal = returnVal * wordMultiplier;

			return returnVal;
		}

		int GetJokerCount(Move move) 
		{
			int returnVal = 0;

			foreach (PlayData playTile in move.PlayDataList)
			{
				ITileProxy tile = GetTileAt(playTile.Column, playTile.Row, move);
				if(tile != null)
				{
					if (tile.IsJoker && IsPlayingTile(tile.Id, move))
					{
						returnVal = returnVal + 1;
					}
				}
				else if(this.IsLogEnabled())
				{
					this.LogError("GetJokerCount: tile is null!");
				}
			}

			return returnVal;
		}

		Orientation GetOppositeOrientation(Orientation orientation)
		{
			if (orientation == Orientation.horizontal)
			{
				return Orientation.vertical;
			}

			if (orientation == Orientation.vertical)
			{
				return Orientation.horizontal;
			}

			if(this.IsLogEnabled())
			{   
				this.LogError("Rules.GetOppositeOrientation: orientation should be horizontal or vertical.");
			}

			return Orientation.undetermined; // It'll output this error but still return something
		}

		// ScorelessTurnsLimitReached returns whether the latest moves, up to the given limit, were all passes or exchanges.
		bool ScorelessTurnsLimitReached(int scorelessTurnsLimit)
		{
			int scorelessTurns = 0;
			bool isScoreless = true;

			// Walks back from the newest move and stops at the first scoring move or once the
			// limit is reached.
			for (int i = _movesList.Count - 1; i >= 0 && isScoreless && scorelessTurns < scorelessTurnsLimit; i--)
			{
				MoveType moveType = _movesList[i].Type;
				isScoreless = moveType == MoveType.pass || moveType == MoveType.exchange;
				scorelessTurns++;
			}

			// If fewer moves than the limit exist, the count stays below it and the result is
			// false.
			return isScoreless && scorelessTurns == scorelessTurnsLimit;
		}

		// HasScoreLimitBeenReached returns whether any player has reached the given score.
		bool HasScoreLimitBeenReached(int scoreLimit)
		{
			bool limitReached = false;
			int playersCount = _matchData.PlayerCount;

			for (int i = 0; i < playersCount; i++)
			{
				if (!limitReached)
				{
					limitReached = _matchData.GetPlayerByIndex(i).Points >= scoreLimit;
				}
			}

			return limitReached;
		}

		bool IsThereAnEmptyRack
		{
			get
			{
				bool isThereAnEmptyRack = false;
                int playersCount = _matchData.PlayerCount;

				// This defaults to true, so outside master edition every player's rack is counted.
				bool matchAgainstAI = true; // the variable says if you play against a computer or a human

				if (_matchSettings.MatchMode == MatchMode.gameModeMasterEdition)
				{
					LevelLoader levelLoader = Singleton<EngineAPI>.Instance.Match.LevelInfo;

					if (levelLoader != null)
					{
						levelLoader.GetParam<bool>("AIOpponent", ref matchAgainstAI);
					}
				}

                for (int i = 0; i < playersCount; i++)
                {
                    if (!isThereAnEmptyRack)
                    {
						Player p = _matchData.GetPlayerByIndex(i);
						
						// if you have a human opponent and a player is local, count their rack, in online, we don't care what team...
						// if you have an AI opponent, we don't care what team is local and what is not
						if (p != null)
						{
							// Against a human in master edition, only local players' racks are
							// checked.
							if (p.PlayerType == PlayerType.playerTypeLocal || matchAgainstAI)
							{
								isThereAnEmptyRack = _matchData.GetPlayerByIndex(i).Rack.Size == 0;
							}
						}
                    }
                }

				return isThereAnEmptyRack;
			}
		}

		bool IsBagEmpty
		{
			get
			{
				return _matchData.Bag.Size == 0;
			}
		}
	}
}
