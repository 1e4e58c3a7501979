/*
 * Holds the setup and running state of one match: language, dictionary, mode and setup choices,
 * the rack filler, move validator and final score calculator, the players and their names, the
 * move history and the racks as lists of tile ids. The constructor sets offline, classic,
 * not-ended defaults with player "0" current and no strategy objects. CopyFrom mirrors another
 * instance and takes player and turn data only on a forced update, while CleanCopy keeps the setup
 * and players and resets the play state. Moves are stored as copies and exposed read-only, but
 * players, names and racks are handed out as the live collections.
 */
using System;
using System.Collections.Generic;

namespace Engine
{

	public class MatchProperties {
		/// <summary>
		/// Shared by all instances and incremented by each constructor, so DebugID values run 1, 2,
		/// 3 and so on in creation order.
		/// </summary>
		private static int _staticCounter = 0;
		public int DebugID { get; private set; }
		
		public MatchProperties() {
			DebugID = ++_staticCounter;

			_moves = new List<Move>();
			// The wrapper reads through to _moves, so Moves shows the current history while
			// outside code can change it only through this class's methods.
			_movesReadOnly = _moves.AsReadOnly();
			
			_language = cyteria.bellevo.framework.LangID.ENG_US;
			_dictType = Dictionary.DictType.dictTypeFirst;
			_mode = Utils.MatchMode.gameModeOfflineStart;
			_setup = Utils.MatchSetupMode.setupClassic;
			
			_rackFiller = null;
			_moveValidator = null;
			_finalScoreCalculator = null;
			
			_currentPlayerId = "0";
			_endGameCondition = Engine.EndGameCondition.notEnded;

			_teacherEnabled = false;
			_bestWordEnabled = false;
			_duplicateMode = false;
			_isItRematch = false;
			_isItNewMatch = false;
		}

		/// <summary>
		/// Empties only the outer rack list, unlike ClearRacks, so rack lists already taken through
		/// Racks keep their tiles.
		/// </summary>
		public virtual void Shutdown() {
			ClearMoves();
			_playersDictionary.Clear();
			_playerNames.Clear();
			_racks.Clear();
		}

		/// <summary>
		/// Settings, strategy objects, the end-game condition, the rematch and new-match flags and
		/// AdsDisabled are taken from rhs on every call; the strategy objects are shared, not
		/// copied. ScenarioName and ScenarioPart are not touched.
		/// </summary>
		public void CopyFrom(MatchProperties rhs, bool thereWasForceUpdate) {
			_language = rhs._language;
			_dictType = rhs._dictType;
			_mode = rhs._mode;
			_setup = rhs._setup;
			_bestWordEnabled = rhs._bestWordEnabled;
			_teacherEnabled = rhs._teacherEnabled;
			_duplicateMode = rhs._duplicateMode;
			
			_rackFiller = rhs._rackFiller;
			_moveValidator = rhs._moveValidator;
			_finalScoreCalculator = rhs._finalScoreCalculator;
			
			// Names and player types are replaced only on a forced update and only when the counts
			// differ, so a list of the same length keeps its own entries even if rhs holds
			// different ones.
			if(_playerNames.Count != rhs._playerNames.Count && thereWasForceUpdate)
				_playerNames = new List<string>(rhs._playerNames);
			if(_playersDictionary.Count != rhs._playersDictionary.Count && thereWasForceUpdate)
				_playersDictionary = new Dictionary<string, PlayerType>(rhs._playersDictionary);
			if(thereWasForceUpdate)
				_currentPlayerId = rhs._currentPlayerId;

			_endGameCondition = rhs._endGameCondition;
			// Each rack becomes a new list, so later edits to rhs racks do not reach this
			// instance; when rhs has no racks and no update is forced, the current racks stay.
			if(rhs._racks.Count > 0 || thereWasForceUpdate)
				_racks = rhs._racks.ConvertAll(rack => new List<int>(rack));
			
			_isItRematch = rhs._isItRematch;
			_isItNewMatch = rhs._isItNewMatch;
			AdsDisabled = rhs.AdsDisabled;

			// The history is rebuilt from copies made by the Move copy constructor instead of
			// sharing rhs moves.
			ClearMoves();
			foreach (var move in rhs._moves) {
				_moves.Add(new Move(move));
			}
		}

		/// <summary>
		/// Moves, strategy objects, current player, end-game state and racks are reset, while
		/// settings and fresh copies of the player dictionary and names come from rhs. The rematch
		/// and new-match flags, AdsDisabled and the scenario fields keep their values.
		/// </summary>
		public virtual void CleanCopy(MatchProperties rhs) {
			ClearMoves();
			
			_rackFiller = null;
			_moveValidator = null;
			_finalScoreCalculator = null;
			
			_currentPlayerId = "0";
			_endGameCondition = Engine.EndGameCondition.notEnded;

			_racks = new List<List<int>>();

			_language = rhs._language;
			_dictType = rhs._dictType;
			_mode = rhs._mode;
			_setup = rhs._setup;
			_bestWordEnabled = rhs._bestWordEnabled;
			_teacherEnabled = rhs._teacherEnabled;
			_duplicateMode = rhs._duplicateMode;
			
			_playerNames = new List<string>(rhs._playerNames);
			_playersDictionary = new Dictionary<string, PlayerType>(rhs._playersDictionary);
		}

		public cyteria.bellevo.framework.LangID Language {
			get { return _language; }
			set { _language = value; }
		}

		public Dictionary.DictType DictionaryType {
			get { return _dictType; }
			set { _dictType = value; }
		}

		public Utils.MatchMode GameMode {
			get { return _mode; }
			set { _mode = value; }
		}

		public Utils.MatchSetupMode SetupMode {
			get { return _setup; }
			set { _setup = value; }
		}

		public bool IsBestWordEnabled {
			get { return _bestWordEnabled; }
			set { _bestWordEnabled = value; }
		}

		public bool IsTeacherEnabled {
			get { return _teacherEnabled; }
			set { _teacherEnabled = value; }
		}

		public bool IsItRematch {
			get { return _isItRematch; }
			set { _isItRematch = value; }
		}

		public bool IsItNewMatch {
			get { return _isItNewMatch; }
			set { _isItNewMatch = value; }
		}

		public bool IsDuplicateMode {
			get { return _duplicateMode; }
			set { _duplicateMode = value; }
		}

		public IRackFiller RackFiller {
			get { return _rackFiller; }
			set { _rackFiller = value; }
		}

		public IMoveValidator MoveValidator {
			get { return _moveValidator; }
			set { _moveValidator = value; }
		}

		public IFinalScoreCalculator FinalScoreCalculator {
			get { return _finalScoreCalculator; }
			set { _finalScoreCalculator = value; }
		}

		public EndGameCondition EndGameCondition {
			get { return _endGameCondition; }
			set { _endGameCondition = value; }
		}

		public string CurrentPlayerId {
			get { return _currentPlayerId; }
			set { _currentPlayerId = value; }
		}

		public Dictionary<string, PlayerType> Players {
			get { return _playersDictionary; }
		}
		
		public List<string> PlayerNames {
			get { return _playerNames; }
		}

		public IList<Move> Moves { 
			get { return _movesReadOnly; }
		}

		public List<List<int>> Racks { 
			get { return _racks; }
		}

		public void ClearPlayers() {
			_playersDictionary.Clear();
			_playerNames.Clear();
		}

		/// <summary>
		/// The id goes into the dictionary before the name, so a duplicate playerId makes
		/// Dictionary.Add throw and no name is appended.
		/// </summary>
		public void AddPlayer(string playerId, PlayerType playerType, string playerName = "") {
			_playersDictionary.Add(playerId, playerType);
			_playerNames.Add(playerName);
		}

		/// <summary>
		/// Stores a copy, so words or play data added to the caller's Move afterwards do not appear
		/// in the history.
		/// </summary>
		public void AddMove(Move move) {
			var theEmptyMove = new Move(move);
			_moves.Add(theEmptyMove);
		}

		public void RemoveAllMoves(System.Predicate<Move> match) {
			_moves.RemoveAll(match);
		}

		public void AddRackTiles(List<int> tileIDs) {
			var newRack = new List<int>(tileIDs);
			_racks.Add(newRack);
		}

		/// <summary>
		/// Finds the first rack holding tileIDs[0] and replaces its contents with tileIDs in the
		/// given order; for racks [[3, 7, 9]] and tileIDs [9, 3, 7] that rack becomes [9, 3, 7]. If
		/// no rack holds that id nothing changes, and an empty tileIDs throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void RefreshTilesOrder(List<int> tileIDs) {
			foreach (var rack in _racks) {
				if (rack.Contains(tileIDs[0])) {
					rack.Clear();
					rack.AddRange(tileIDs);
					break;
				}
			}
		}

		public void ClearMoves() {
			_moves.Clear();
		}

		/// <summary>
		/// Inner lists are cleared too, so any list still sharing a rack taken through Racks is
		/// emptied as well.
		/// </summary>
		public void ClearRacks() {
			foreach (var rack in _racks) {
				rack.Clear();
			}
			_racks.Clear();
		}

		public void ClearPlayersDictionaryAndNames() {
			_playersDictionary.Clear();
			_playerNames.Clear();
		}

		public string ScenarioName {
			get { return _scenarioName; }
			set { _scenarioName = value; }
		}

		public int ScenarioPart {
			get { return _scenarioPart; }
			set { _scenarioPart = value; }
		}

		private cyteria.bellevo.framework.LangID _language;
		private Dictionary.DictType _dictType;
		private Utils.MatchMode _mode;
		private Utils.MatchSetupMode _setup;

		private IRackFiller _rackFiller;
		private IMoveValidator _moveValidator;
		private IFinalScoreCalculator _finalScoreCalculator;

		private string _currentPlayerId;
		private Dictionary<string, PlayerType> _playersDictionary = new Dictionary<string, PlayerType>();
		private List<string> _playerNames = new List<string>(); 
		private IList<Move> _movesReadOnly;
		private List<Move> _moves;
		private List<List<int>> _racks = new List<List<int>>();
		private EndGameCondition _endGameCondition;
		private bool _teacherEnabled;
		private bool _bestWordEnabled;
		private bool _duplicateMode;
		private bool _isItRematch;
		private bool _isItNewMatch;

		private string _scenarioName;
		private int _scenarioPart;
		
		public bool AdsDisabled;
	}

}
