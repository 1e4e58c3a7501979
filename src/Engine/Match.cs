/*
 * Builds and runs one word-game match. A constructor stocks the bag from the shared tile pool,
 * registers players and replays saved moves; the level variant also applies level parameters and a
 * board setup move. Init must run before play: it wires the dictionary, rules and match data into
 * a DataProvider shared by both state machines, and subscribes to the ExecuteMove and
 * ValidationEnded signals, which Shutdown removes again. A move goes through ValidateMove or
 * SubmitValidMove into _currentMove, then ExecuteMove hands it to MoveExecutor and appends it to
 * _moves.
 */
using System.Collections.Generic;
using UnityEngine;
using cyteria.bellevo.framework;

using Game;

using Elements;
using Dictionary;

namespace Engine
{
	public class Match : ILoggable, System.IDisposable
	{
		// FSMs
		private MatchFSM _matchFSM = new MatchFSM ();
		/// <summary>
		/// Started once per move by ValidateMove and stopped by OnValidationEnded; Init gives it
		/// the same DataProvider the match FSM uses.
		/// </summary>
		private ValidationFSM _validationFSM = new ValidationFSM ();
        
		private LevelLoader _levelLoader;

		private int _matchTimeLimit;
		public int MatchTimeLimit
		{
			get { return _matchTimeLimit; }
			set { _matchTimeLimit = value; }
		}

		private int _matchTurnLimit;
		public int MatchTurnLimit
		{
			get { return _matchTurnLimit; }
			set { _matchTurnLimit = value; }
		}

		/// <summary>
		/// Every tile of the match; both constructors pass each tile to the bag, and GetTile
		/// resolves tile ids through this pool.
		/// </summary>
		TilePool _tilePool;
		/// <summary>
		/// Created only by LoadLevel when the level has a positive TimeLimit, so it stays null for
		/// other matches; Dispose releases it.
		/// </summary>
		public ThreadSafeStopwatch MatchTimer;
		public RackTilePool TilePoolForPlayerRacks;
		public RackTilePool TilePoolForAiRacks;
		private Settings _matchSettings;

		private MatchData   _matchData;
		public LevelLoader LevelInfo { get { return _levelLoader; } }
		public MatchData MatchData { get { return _matchData; } }

		public bool UpdateBoardForUndo = false;
		/// <summary>
		/// The move being validated or executed; always set through SetCurrentMove so the
		/// DataProvider sees the same move, and cleared when the move is stored or validation ends.
		/// </summary>
		private Move _currentMove;

		/// <summary>
		/// Move history in execution order; the count doubles as the id of the next submitted move,
		/// and the same list instance is handed to Rules at construction.
		/// </summary>
		private List<Move> _moves = new List<Move>();
		private Dictionary.Dictionary _dictionary;

		private Rules _rules;
		public Rules Rules { get { return _rules; } }

		public List<Move> Moves { get { return _moves; } }

		public Dictionary.Dictionary Dictionary { get { return _dictionary; } }
		public LangID MatchLanguage { get { return _matchSettings.MatchLanguage; } }
		public Utils.MatchMode MatchMode { get { return _matchSettings.MatchMode; } }
		public Utils.MatchSetupMode MatchSetupMode { get { return _matchSettings.MatchSetupMode; } }
		public DictType MatchDictType { get { return _matchSettings.MatchDictType; } }

		public bool IsBestWordEnabled 
		{
			get { return _matchSettings.IsBestWordEnabled; }
			set { _matchSettings.IsBestWordEnabled = value; }
		}

		public bool IsTeacherEnabled
		{
			get { return _matchSettings.IsTeacherEnabled; }
			set { _matchSettings.IsTeacherEnabled = value; }
		}

		public bool IsDuplicate { get { return _matchSettings.IsDuplicate; } }

		private Validator   _validator;
		private MoveExecutor _moveExecutor;
		private DataProvider _dataProvider;

		private const int PlayerStartRackID = 300;
		private const int AIStartRackID = 500;

		/// <summary>
		/// Shared by all Match instances; the first constructor pre-increments it, so the first
		/// match built that way gets debug id 1, the next 2.
		/// </summary>
		private static int _staticCounter = 0;
		private int _debugID;
		private bool _disposed = false;

		/// <summary>
		/// Order matters here: the bag is stocked before any saved move is replayed, the online
		/// current player is set after replay so the stored id is what stays current, and racks
		/// load last because each rack tile id is taken back out of the bag.
		/// </summary>
		public Match(MatchProperties props)
		{
			_debugID = ++_staticCounter;
			TilePoolForPlayerRacks = new RackTilePool(props.Language, string.Empty, PlayerStartRackID);
			TilePoolForAiRacks = new RackTilePool(props.Language, string.Empty, AIStartRackID);
			UpdateBoardForUndo = false;
			_levelLoader = null;
			_matchTimeLimit = 0;
			_matchTurnLimit = 0;

			_tilePool = new TilePool(props.Language, string.Empty);
			_matchSettings = new Settings(props.Language, props.DictionaryType, props.SetupMode,
				props.IsBestWordEnabled, props.IsTeacherEnabled, props.IsDuplicateMode, props.GameMode);

			_matchData = new MatchData(props.RackFiller, props.FinalScoreCalculator, _tilePool, props.GameMode, props.SetupMode, _debugID);
			_currentMove = null;

			_dictionary = new Dictionary.Dictionary();

			_rules = new Rules(_tilePool, _matchData, _moves, _matchSettings);

			_validator = new Validator(props.MoveValidator, this);
			_moveExecutor = new MoveExecutor(_matchData, _tilePool);
			_dataProvider = new DataProvider ();

			_matchData.SetGameCompleted(props.EndGameCondition);

			AddPlayers(props.Players);

			foreach (var tile in _tilePool)
			{
				_matchData.Bag.AddTile(tile);
			}
			
			LoadMoves(props.Moves);

			// Only online matches carry a current player id in the properties; other modes keep
			// the player MatchData started with or replay left.
			if (_matchSettings.IsOnlineMode)
			{
				_matchData.SetCurrentPlayer(props.CurrentPlayerId);
			}				

            // Rack list position i is filled into the player at index i.
            LoadRacks(props.Racks);
		}
		
		/// <summary>
		/// Level variant: bag content, rack pools, limits and extra options come from the
		/// LevelLoader, which therefore must not be null.
		/// </summary>
		public Match (MatchProperties props, LevelLoader levelInfo)
		{
			UpdateBoardForUndo = false;
			_levelLoader = levelInfo;

			_tilePool = new TilePool(props.Language, _levelLoader.GetParam<string>("BagContent"));
			_matchSettings = new Settings(props.Language, props.DictionaryType, props.SetupMode,
				props.IsBestWordEnabled, props.IsTeacherEnabled, props.IsDuplicateMode, props.GameMode);
			// Only a CustomRackFiller receives the level's bag and rack flags; any other filler is
			// used unchanged.
			var specialRackFiller = props.RackFiller as CustomRackFiller;
			if (specialRackFiller != null)
			{
				specialRackFiller.SetBagRepeats(_levelLoader.GetParamBool("BagContentRepeats"));
				specialRackFiller.SetClearRacks(_levelLoader.GetParamBool("RackClear"));
				specialRackFiller.SetAIOpponent(_levelLoader.GetParamBool("AIOpponent"));
				specialRackFiller.SetSequentialBag(_levelLoader.GetParamBool("SequentialBagDraw"));
			}
			_matchData = new MatchData(props.RackFiller, props.FinalScoreCalculator, _tilePool, props.GameMode, props.SetupMode, _debugID);
			_currentMove = null;

			_dictionary = new Dictionary.Dictionary();

			_rules = new Rules(_tilePool, _matchData, _moves, _matchSettings);

			_validator = new Validator(props.MoveValidator, this);
			_moveExecutor = new MoveExecutor(_matchData, _tilePool);
			_dataProvider = new DataProvider ();

			TilePoolForPlayerRacks = new RackTilePool(props.Language, _levelLoader.GetParam<string>("PlayerRack"), PlayerStartRackID);
			TilePoolForAiRacks = new RackTilePool(props.Language, _levelLoader.GetParam<string>("OpponentRack"), AIStartRackID);

			_matchData.SetGameCompleted(props.EndGameCondition);

			AddPlayers(props.Players);

			_matchTimeLimit = 0;
			_matchTurnLimit = 0;
			LevelInfo.GetParam("TimeLimit", ref _matchTimeLimit);
			LevelInfo.GetParam("NumberOfTurns", ref _matchTurnLimit);

			foreach (var tile in _tilePool)
			{
				_matchData.Bag.AddTile(tile);
			}

			LoadMoves(props.Moves);

			// A fresh level gets its board setup move here; LoadLevel also adds that move to
			// props, so a saved level game replays it through LoadMoves instead.
			if (props.Moves.Count == 0) 
			{
				LoadLevel(props);
			}
		}
		
        /// <summary>
        /// Runs the release once; the _disposed flag makes later calls no-ops and makes the guarded
        /// methods throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                Dispose(true);
                // Suppress finalization.
                System.GC.SuppressFinalize(this);
                _disposed = true;
            }
        }
        /// <summary>
        /// Only the managed path releases anything, and only the match timer when one was created.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed resources.
                if (null != MatchTimer)
                    MatchTimer.Dispose();
            }
        }
        
		/// <summary>
		/// A user counts as in the game when the string equals a player id exactly.
		/// </summary>
		public bool IsUserInGame(string user)
		{
			return _matchData.GetPlayer(user) != null;
		}

		public bool IsPrevalidating { get { return _validationFSM.IsPrevalidating(); } }
		public bool IsValidatingTiles { get { return _validationFSM.IsValidatingTiles(); } }
		public bool IsValidatingMove { get { return _validationFSM.IsValidatingMove(); } }

		public Tile GetTile(int tileId)
		{
			return _tilePool.GetTile(tileId);
		}

		public Move CurrentMove { get { return _currentMove; } }
		public MatchFSM MatchFSM { get { return _matchFSM; } }


		/// <summary>
		/// Wiring order: the dictionary is initialised before Rules receives it, and the
		/// DataProvider gets validator, settings, match data and rules before the match FSM is
		/// started. MatchInitCompleted is posted last, after the signal listeners are attached, so
		/// listeners see a ready match.
		/// </summary>
		public void Init()
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException(GetType().Name);
			}

			_dictionary.Init(_matchSettings.MatchDictType);
			_rules.AddDictionary(_dictionary);
			_dataProvider.Validator = _validator;
			_validationFSM.DataProvider = _dataProvider;
			_dataProvider.SetSettings (_matchSettings);
			_dataProvider.SetMatchData (_matchData);
			_dataProvider.SetRules(_rules);
			_matchFSM.DataProvider = _dataProvider;
			_matchFSM.Init();
			_matchFSM.Start();
			_validationFSM.Init ();

			var signals = Singleton<EngineSignals>.Instance;
			signals.ExecuteMove.AddListener(OnExecuteMove);
			signals.ValidationEnded.AddListener(OnValidationEnded);
            DictionaryDlgView.currentMatch = this;
			CoroutineCreator.Instance.DelayActionOneFrame(DictionaryDlgView.UpdateTwoLettersWords);
			
			signals.MatchInitCompleted.Post();
		}

		/// <summary>
		/// After this, _moves is null, so GetMovesCopy, MostRecentMove and the submit methods can
		/// no longer be used on this match.
		/// </summary>
		public void Shutdown()
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException(GetType().Name);
			}

			_matchFSM.Stop();
			_matchFSM.Shutdown();
			_validationFSM.Stop();
			_validationFSM.Shutdown();

			_dictionary.Shutdown();
			_rules.Shutdown();
            _moves.Clear();
            _moves = null;
            
			var signals = Singleton<EngineSignals>.Instance;
			signals.ExecuteMove.RemoveListener(OnExecuteMove);
			signals.ValidationEnded.RemoveListener(OnValidationEnded);
		}

		/// <summary>
		/// The move becomes the pending move and the validation FSM runs; the outcome comes back
		/// via the ValidationEnded signal, which drops the pending move.
		/// </summary>
		public void ValidateMove(Move move)
		{
			Singleton<EngineSignals>.Instance.StartMoveValidation.Send();

			if (_disposed)
			{
				throw new System.ObjectDisposedException(GetType().Name);
			}

			SetCurrentMove(move);
			_validationFSM.Start();   
			Singleton<EngineSignals>.Instance.StartPremoveValidation.Post();
        }

		/// <summary>
		/// Builds the move and executes it through the ExecuteMove signal, which reaches
		/// OnExecuteMove only after Init has subscribed it. The id is the history length (five
		/// stored moves give id 5); "-1" as player id means the current player. For an exchange the
		/// tile count is playDataList.Count, so that list must be given.
		/// </summary>
		public void SubmitValidMove(MoveType moveType, List<PlayData> playDataList = null, string playerId = "-1", string nextPlayerId = "-1")
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException(GetType().Name);
			}

			if (this.IsLogEnabled())
				this.Log("NET_PLAY. SubmitValidMove. moveType=" + moveType.ToString(), LoggingCategory.NetworkPlay);

			var move = new Move(_moves.Count, moveType, playerId != "-1" ? playerId : _matchData.CurrentPlayerId, nextPlayerId, (moveType == MoveType.exchange) ? playDataList.Count : 0);

			if (playDataList != null)
			{
				foreach (var playData in playDataList)
				{
					move.AddPlayData(playData);
				}
			}

			OverrideCurrentMove(move);

			// MatchData.IncreaseCurrentPlayer later switches to this id; "-1" makes it rotate by
			// player index instead.
			_matchData.SetNextPlayerId(nextPlayerId);


			Singleton<EngineSignals>.Instance.ExecuteMove.Send();
		}

		/// <summary>
		/// Builds the move like SubmitValidMove but appends it straight to history: no executor, no
		/// word search, no signals, and the pending move is left alone.
		/// </summary>
		public void SubmitPhantomMove(MoveType moveType, List<PlayData> playDataList = null, string playerId = "-1", string nextPlayerId = "-1")
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException(GetType().Name);
			}

			if (this.IsLogEnabled())
				this.Log("NET_PLAY. SubmitPhantomMove. moveType=" + moveType.ToString(), LoggingCategory.NetworkPlay);

			var move = new Move(_moves.Count, moveType, playerId != "-1" ? playerId : _matchData.CurrentPlayerId, nextPlayerId, (moveType == MoveType.exchange) ? playDataList.Count : 0);

			if (playDataList != null)
			{
				foreach (var playData in playDataList)
				{
					move.AddPlayData(playData);
				}
			}

			_moves.Add(move);
		}

		/// <summary>
		/// Only play and playDuplicate moves with play data get words; anything else is logged and
		/// ignored. Rules derives the words from the play data and the optional board, and each
		/// found word is added to the move.
		/// </summary>
		public void AddWordsToMove(Move move, Elements.IBoardProxy board = null)
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException(GetType().Name);
			}

			MoveType type = move.Type;
			if (!(type == MoveType.play || type == MoveType.playDuplicate) || move.PlayDataList.Empty())
			{
				if (this.IsLogEnabled())
					this.LogError("Match.AddWordsToMove has been called with an invalid move!");
				return;
			}

			var foundWords = new List<ScrabbleWord>();
			_rules.CreateWordsFromPlayMove(foundWords, move, board);

			foreach (var word in foundWords)
			{
				move.AddWord(word);
			}
		}

        /// <summary>
        /// Copies only the list; the Move objects are shared with the history. Null entries are
        /// logged but kept.
        /// </summary>
        public List<Move> GetMovesCopy()
        {
			if (_disposed)
			{
				throw new System.ObjectDisposedException(GetType().Name);
			}

            var movesCopy = new List<Move>(_moves);
            foreach (var move in movesCopy)
            {
				if (this.IsLogEnabled() && move == null)
				{
					this.LogError("Some moves are null in match moves copy!");
				}
            }
			return movesCopy;
        }

		/// <summary>
		/// The pending move wins over history; with neither, the result is null.
		/// </summary>
		public Move MostRecentMove
		{
			get
			{
				if (_currentMove != null)
					return _currentMove;
				if (_moves.Count == 0)
					return null;
				return _moves[_moves.Count-1];
			}
		}

		/// <summary>
		/// Does nothing for non-level matches. Otherwise the level's BagContent is added to the
		/// pool and then every tile in the pool is passed to Bag.AddTile.
		/// </summary>
		public void AddTilesToBag()
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException(GetType().Name);
			}

			if (_levelLoader != null)
			{
				var bagContent = string.Empty;
				_levelLoader.GetParam("BagContent", ref bagContent);
				_tilePool.AddTileDistribution(_matchSettings.MatchLanguage, bagContent);
				foreach (var tile in _tilePool)
				{
					_matchData.Bag.AddTile(tile);
				}
			}
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not shift unvisited entries; every move with the id is
		/// removed, and an unknown id changes nothing.
		/// </summary>
		public void RemoveMove(int moveId)
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException(GetType().Name);
			}

            for (int i = _moves.Count - 1; i >= 0; i--)
			{
				var move = _moves[i];
				if (move.MoveId == moveId)
				{
					_moves.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Players are added in the dictionary's enumeration order, which fixes their indexes;
		/// LoadLevel and LoadRacks rely on those indexes.
		/// </summary>
		private void AddPlayers(Dictionary<string, PlayerType> playerInfoDictionary)
		{
			foreach (var playerInfo in playerInfoDictionary)
			{
				_matchData.AddPlayer(playerInfo.Key, playerInfo.Value);
			}
		}

		/// <summary>
		/// Needs at least two players, since index 1 is used for the setup move, the AI start score
		/// and the second-turn choice. Always returns true.
		/// </summary>
		private bool LoadLevel(MatchProperties props)
		{
			var matchTimeLimit = 0;
			if (_levelLoader.GetParam("TimeLimit", ref matchTimeLimit) && matchTimeLimit > 0)
			{
				MatchTimer = new ThreadSafeStopwatch();
			}

			var boardSetupMove = new Move(0, MoveType.play, _matchData.GetPlayerByIndex(1).PlayerId, _matchData.CurrentPlayerId, 0);
            
			_levelLoader.GeneratePlayList(_matchData.Bag, _matchData.Board, boardSetupMove);

			// The level may place no tiles; only a non-empty setup move is executed and recorded.
			if (!boardSetupMove.PlayDataList.Empty())
			{
				LoadMove(boardSetupMove);
				props.AddMove(boardSetupMove);
			}

			// load other stuff
			var playerStartScore = 0;
			var aiStartScore = 0;
			LevelInfo.GetParam<int>("PlayerStartScore", ref playerStartScore);
			LevelInfo.GetParam<int>("AiStartScore", ref aiStartScore);
			_matchData.SetPlayerPoints(0, playerStartScore);
			_matchData.SetPlayerPoints(1, aiStartScore);

			// load current player
			var localPlayerHasFirst = true;
			// The flag defaults to true, so a level without it leaves the current player
			// unchanged.
			if (_levelLoader.GetParam("PlayerHasFirstTurn", ref localPlayerHasFirst) && !localPlayerHasFirst)
			{
				_matchData.SetCurrentPlayer(_matchData.GetPlayerByIndex(1).PlayerId);
			}

			return true;
		}

        /// <summary>
        /// Each move runs with isLoading true, so no words are searched and no MoveStored signal is
        /// sent during replay.
        /// </summary>
        private void LoadMoves(IList<Move> movesList)
		{
            for (int i = 0; i < movesList.Count; ++i)
            {
				var move = movesList[i];
                LoadMove(move);
            }
		}

		private void LoadMove(Move move)
		{
			if (this.IsLogEnabled())
				this.Log("NET_PLAY. Match. LoadMove. move=" + move, LoggingCategory.NetworkPlay);
			SetCurrentMove(move);

			ExecuteMove(true);
		}

        /// <summary>
        /// For racks [[3,7],[12]], tiles 3 and 7 go to player 0 and tile 12 to player 1, and each
        /// of those ids is removed from the bag.
        /// </summary>
        private void LoadRacks(List<List<int>> racks)
        {
            for (int rackIndex = 0; rackIndex < racks.Count; ++rackIndex)
            {
                var rack = racks[rackIndex];
                Player player = _matchData.GetPlayerByIndex(rackIndex);
                Rack playerRack = player.Rack;
                Bag bag = _matchData.Bag;

				for (int i = 0; i < rack.Count; ++i)
                {
					int tileId = rack[i];
					var tile = GetTile(tileId);
                    playerRack.LoadTile(tile);
					bag.RemoveTile(tileId);
                }
            }
        }

        #region Move handling
		
		private void SetCurrentMove(Move move)
		{
			_currentMove = move;
			_dataProvider.Move = _currentMove;
		}

		private void OverrideCurrentMove(Move move)
		{
            _currentMove = null;
            SetCurrentMove(move);
		}

		/// <summary>
		/// Only live moves announce MoveStored; replayed moves are stored silently.
		/// </summary>
		private void StoreCurrentMove(bool isLoading)
		{
			_moves.Add(_currentMove);
			_currentMove = null;
			_dataProvider.Move = null;
			if (!isLoading)
			{
				Singleton<EngineSignals>.Instance.MoveStored.Send();
			}
		}

		#endregion

		#region Signal handling

		private void OnExecuteMove()
		{
			if (this.IsLogEnabled())
				this.Log("NET_PLAY. Match. OnExecuteMove", LoggingCategory.NetworkPlay);
			ExecuteMove(false);
		}

		#endregion

		/// <summary>
		/// Needs a pending move. Live play moves get their words before execution. In master
		/// edition the timer is stopped when the current player is local, before the executor runs.
		/// The move is stored last, which also clears it as pending.
		/// </summary>
		private void ExecuteMove(bool isLoading)
		{
			if (this.IsLogEnabled() && !isLoading)
			{
				this.Log("NET_PLAY. ExecuteMove(" + isLoading + ")", LoggingCategory.NetworkPlay);
			}

			var type = _currentMove.Type;
			if (!isLoading && (type == MoveType.play || type == MoveType.playDuplicate))
			{
				AddWordsToMove(_currentMove, null);
			}

            if (MatchMode == Utils.MatchMode.gameModeMasterEdition)
            {
                if ((MatchTimer != null) && (this.MatchData.CurrentPlayer.PlayerType == PlayerType.playerTypeLocal))
                {
                    MatchTimer.Stop();
                }
            }

			_moveExecutor.ExecuteMove(_currentMove, isLoading);

			StoreCurrentMove(isLoading);
		}

		/// <summary>
		/// Drops the pending move without adding it to history.
		/// </summary>
		private void OnValidationEnded()
		{
			_validationFSM.Stop ();
			_currentMove = null;
		}

	}
}
