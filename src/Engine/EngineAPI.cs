/*
 * Acts as a singleton front door to the one active Match and forwards queries and commands to its
 * MatchData, Rules, bag, board and players. Most members check IsMatchLoaded first. With no match
 * they log an error when logging is enabled and return a neutral value such as null, 0, false, "0"
 * or an empty list. CreateMatch builds the match and calls Init, and ReleaseMatch shuts it down,
 * disposes it and clears the reference. Initialize subscribes to the teacher-animation signal,
 * Shutdown unsubscribes, and that signal's flag gates CanSubmitValidMove. Helpers that score,
 * count or validate tiles wrap the caller's PlayData in a throwaway Move tagged -1 before handing
 * it to the rules.
 */
using System.Collections.Generic;
using cyteria.bellevo.framework;
using Dictionary;
using Elements;
using JetBrains.Annotations;
using Utils;

namespace Engine {
    /// <summary>
    /// One instance lives for the app's lifetime and holds at most one Match at a time; callers
    /// reach it through Singleton&lt;EngineAPI&gt;.Instance.
    /// </summary>
    public class EngineAPI : Singleton<EngineAPI>, ILoggable, IInitializable {
        /// <summary>
        /// Master-edition puzzle set from outside through CurrentMEPuzzle; CreateMatch reads it
        /// only when the requested mode is gameModeMasterEdition.
        /// </summary>
        private Game.LevelLoader _currentMePuzzle;

        /// <summary>
        /// Returned as the player id by CurrentPlayerId and CurrentLocalPlayerId when no match is
        /// loaded.
        /// </summary>
        private readonly string _defaultValue = "0";
        /// <summary>
        /// Null whenever no match is active; IsMatchLoaded and nearly every guard below test this
        /// field.
        /// </summary>
        private Match _match;
        /// <summary>
        /// Mirrors the last value sent by the TeacherAnimationRunning signal and is cleared on
        /// Shutdown so a later session starts unblocked.
        /// </summary>
        private bool _isTeacherAnimationRunning;

        public EngineAPI() {
            
        }
        /// <summary>
        /// Registers OnTeacherAnimation before reporting readiness, so the callback only fires once
        /// the listener is in place; a null callback is allowed.
        /// </summary>
        public void Initialize(InstanceInitializedCallback initializedCallback = null) {
            Singleton<EngineSignals>.Instance.TeacherAnimationRunning.AddListener(OnTeacherAnimation);
            
            if (initializedCallback != null) initializedCallback(this);
        }

        /// <summary>
        /// Calls base shutdown first, then drops the signal listener and resets the animation flag,
        /// and finally releases any loaded match, which does nothing when none is loaded.
        /// </summary>
        public override void Shutdown() {
            base.Shutdown();
            
            Singleton<EngineSignals>.Instance.TeacherAnimationRunning.RemoveListener(OnTeacherAnimation);
            _isTeacherAnimationRunning = false;
            
            ReleaseMatch();
        }
        
        //-----------------------------------------------------------------------------------------------------------
        //-----------------------------------------------------------------------------------------------------------
        #region MATCH SCOPE API
        
        public Match Match {
            // Raw access to the current match; null when none is loaded, unlike the guarded
            // properties below.
            get { return _match; }
        }

        /**
		 * Returns true if a Match is already loaded
		 */
        public bool IsMatchLoaded {
            get { return _match != null; }
        }

        public Dictionary.Dictionary Dictionary {
            // Null when no match is loaded, so callers must check before use.
            get { return IsMatchLoaded ? _match.Dictionary : null; }
        }

        public List<Move> Moves {
            // Returns a copy of the move history, so adding to or removing from the result does
            // not change the match; with no match it returns a new empty list.
            get { return (IsMatchLoaded ? _match.GetMovesCopy() : new List<Move>()); }
        }
        
        public LangID MatchLanguage {
            get { return (IsMatchLoaded ? _match.MatchLanguage : LangID.UNDEFINED); }
        }

        public MatchMode MatchMode {
            get { return (IsMatchLoaded ? _match.MatchMode : MatchMode.gameModeInvalid); }
        }

        public MatchSetupMode MatchSetupMode {
            // gameSetupModeCount serves as the no-match value here, since the enum has no explicit
            // invalid member in view.
            get { return (IsMatchLoaded ? _match.MatchSetupMode : MatchSetupMode.gameSetupModeCount); }
        }

        public Dictionary.DictType MatchDictType {
            // Without a match this falls back to dictTypeFirst, which is indistinguishable from a
            // real match using that type.
            get { return (IsMatchLoaded ? _match.MatchDictType : global::Dictionary.DictType.dictTypeFirst); }
        }

        /// <summary>
        /// Reads false when no match is loaded; the setter logs when there is no match, then writes
        /// straight to the match.
        /// </summary>
        public bool IsBestWordEnabled {
            get { return IsMatchLoaded && _match.IsBestWordEnabled; }
            set {
                if (this.IsLogEnabled() && !IsMatchLoaded) {
                    this.LogError ("EngineAPI Setting IsBestWordEnabled: match is null!");
                }

                _match.IsBestWordEnabled = value;
            }
        }

        public bool IsTeacherEnabled {
            get { return IsMatchLoaded && _match.IsTeacherEnabled; }
            set {
                if (this.IsLogEnabled() && (!IsMatchLoaded)) {
                    this.LogError ("EngineAPI Setting IsTeacherEnabled: match is null!");
                }

                _match.IsTeacherEnabled = value;
            }
        }

        public bool IsDuplicate {
            get { return (IsMatchLoaded && _match.IsDuplicate); }
        }
        
        /// <summary>
        /// False for any user when no match is loaded.
        /// </summary>
        public bool IsUserInGame(string user) {
            return IsMatchLoaded && _match.IsUserInGame(user);
        }

        public bool IsPrevalidating {
            get { return (IsMatchLoaded && _match.IsPrevalidating); }
        }

        public bool IsValidatingTiles {
            get { return (IsMatchLoaded && _match.IsValidatingTiles); }
        }

        public bool IsValidatingMove {
            get { return (IsMatchLoaded && _match.IsValidatingMove); }
        }

        public int TilesLeft {
            // Number of tiles still in the bag, or 0 without a match.
            get { return IsMatchLoaded ? _match.MatchData.Bag.Size : 0; }
        }

        /// <summary>
        /// Exposed as the IBoardProxy interface; null without a match.
        /// </summary>
        public IBoardProxy Board {
            get { return IsMatchLoaded ? _match.MatchData.Board : null;}
        }

        /// <summary>
        /// Must be set before CreateMatch for a master-edition match to be built around this
        /// puzzle.
        /// </summary>
        public Game.LevelLoader CurrentMEPuzzle
        {
            get { return _currentMePuzzle; }
            set { _currentMePuzzle = value; }
        }

        /// <summary>
        /// Without a match this logs and returns a fresh empty list rather than null.
        /// </summary>
        public List<Tile> TilesLeftInBag {
            get {
                if (IsMatchLoaded) {
                    return _match.MatchData.Bag.GetTilesLeftInBag();
                }

                if (this.IsLogEnabled()) {
                    this.LogError ("EngineAPI GetTilesLeftInBag: match is null!");
                }

                return new List<Tile>();
            }
        }

        /// <summary>
        /// Creates a match only when none is loaded; if one exists the call logs an error and keeps
        /// the existing match, so ReleaseMatch must come first to replace it.
        /// </summary>
        public void CreateMatch(MatchProperties properties) {
            if (this.IsLogEnabled() && (this.IsMatchLoaded)) {
                this.LogError ("EngineAPI.CreateMatch: match is not null!");
            }

            if (!IsMatchLoaded) {
                // Master-edition matches take the current puzzle; if none is set it logs and falls
                // back to a plain match built from the properties alone.
                if (properties.GameMode == MatchMode.gameModeMasterEdition) {
	                if (this.CurrentMEPuzzle != null) {
	                    _match = new Match(properties, CurrentMEPuzzle);
	                }
	                else {
	                    if (this.IsLogEnabled()) this.LogError("Trying to start ME match without a puzzle being set");
	                    _match = new Match(properties);
	                }
	            }
	            else {
	                _match = new Match(properties);
	            }
	            // Init runs once after construction on every path, so the match is fully set up
	            // before any other member reads it.
	            _match.Init();
            }
        }

        /// <summary>
        /// Order matters: Shutdown then Dispose, then the reference is cleared so IsMatchLoaded
        /// turns false; calling it again is a no-op.
        /// </summary>
        public void ReleaseMatch() {
            if (IsMatchLoaded) {
                _match.Shutdown();
                _match.Dispose();
                _match = null;
            }
        }
                    
        /// <summary>
        /// Stores an end condition in MatchData; HasGameEnded reads this stored value only for the
        /// special modes.
        /// </summary>
        public void SetEndGameCondition(EndGameCondition endGameCondition) {
            if (LogExtensions.IsLogEnabled(this) && !IsMatchLoaded) {
                this.LogError("EngineAPI.SetEndGameCondition: match is null!");
            }

            _match.MatchData.SetGameCompleted(endGameCondition);
        }

        /// <summary>
        /// True once the chosen source reports anything other than notEnded; with no match it logs
        /// and returns false.
        /// </summary>
        public bool HasGameEnded {
            get {
                if (this.IsLogEnabled() && (!IsMatchLoaded)) {
                    this.LogError ("EngineAPI.HasGameEnded: match is null!");
                }

                EndGameCondition endGameCondition = EndGameCondition.notEnded;

                if (IsMatchLoaded) {
                    // Relies on enum ordering: any mode whose value falls between gameModeTeacher
                    // and gameModeTutorial inclusive uses the stored completion status, and all
                    // other modes ask Rules.
                    if ((MatchMode.gameModeTeacher <= MatchMode) && (MatchMode <= MatchMode.gameModeTutorial)) {
                        // Special Modes
                        endGameCondition = _match.MatchData.GetGameCompletedStatus();
                    }
                    else {
                        //Normal Modes
                        endGameCondition = _match.Rules.GetEndGameCondition();
                    }
                }

                return (endGameCondition != EndGameCondition.notEnded);
            }
        }

        /// <summary>
        /// In master edition, a puzzle that defines a non-empty BagContent param allows an exchange
        /// only while the bag holds tiles, for example bag size 0 gives false; otherwise the normal
        /// rules decide.
        /// </summary>
        public bool CanExchange {
            get {
                if (IsMatchLoaded) {
                    if (_match.MatchMode == MatchMode.gameModeMasterEdition) {
                        // Stays empty if the match has no LevelInfo or the param is absent, which
                        // leads to the Rules.CanExchange fallback.
                        string setBagContent = string.Empty;
                        var currentMEPuzzle = _match.LevelInfo;
                        if (currentMEPuzzle != null) currentMEPuzzle.GetParam("BagContent",ref setBagContent);
                        if (!string.IsNullOrEmpty(setBagContent)) {
                            return _match.MatchData.Bag.Size > 0;
                        }
                    }

                    // Reached for every loaded non-master match, and for master matches whose
                    // puzzle sets no bag content.
                    return _match.Rules.CanExchange;
                }

                if (this.IsLogEnabled()) {
                    this.LogError ("EngineAPI.CanExchange: match is null!");
                }

                return false;
            }
        }

        /// <summary>
        /// Delegates to the rules; false with no match.
        /// </summary>
        public bool ScorelessMoveWillEndGame {
            get {
                if (!IsMatchLoaded) {
                    if (this.IsLogEnabled()) {
                        this.LogError ("EngineAPI.ScorelessMoveWillEndGame: match is null!");
                    }

                    return false;
                }

                return _match.Rules.ScorelessMoveWillEndGame;
            }
        }

        /// <summary>
        /// Looks up a player by id in MatchData; null with no match.
        /// </summary>
        public IPlayerProxy GetPlayer(string playerId) {
            if (IsMatchLoaded) {
                return _match.MatchData.GetPlayer(playerId);
            }

            if (this.IsLogEnabled()) {
                this.LogError ("EngineAPI.GetPlayer: match is null!");
            }

            return null;
        }

        /// <summary>
        /// Index-based player lookup; with no match it logs and returns null.
        /// </summary>
        [Pure]
        public IPlayerProxy GetPlayerByIndex (int playerIndex) {
            if (IsMatchLoaded) {
                return _match.MatchData.GetPlayerByIndex(playerIndex);
            }

            if (this.IsLogEnabled()) {
                this.LogError ("EngineAPI.GetPlayerByIndex: match is null!");
            }

            return null;
        }

        /// <summary>
        /// Plain snapshot of a player's points and score modifier, detached from the live Player
        /// object.
        /// </summary>
        public class PlayerScoreInfo {
            public int Points;
            public int Modifier;
        }

        /// <summary>
        /// Copies points and ScoreModifier for the player at the index into a new PlayerScoreInfo;
        /// returns null without a match.
        /// </summary>
        public PlayerScoreInfo GetPlayerScoreByIndex(int playerIndex)
        {
            if (IsMatchLoaded)
            {
                Player player = _match.MatchData.GetPlayerByIndex(playerIndex);

                return new PlayerScoreInfo { Points = player.Points, Modifier = player.ScoreModifier };
            }

            if (this.IsLogEnabled())
            {
                this.LogError("EngineAPI.GetPlayerScoreByIndex: match is null!");
            }

            return null;
        }

        public IPlayerProxy CurrentPlayer {
            get {
                if (IsMatchLoaded) {
                    return _match.MatchData.CurrentPlayer;
                }

                if (this.IsLogEnabled()) {
                    this.LogError ("EngineAPI.GetCurrentPlayer: match is null!");
                }

                return null;
            }
        }

        /// <summary>
        /// Id of the player whose turn it is; "0" when no match is loaded.
        /// </summary>
        public string CurrentPlayerId {
            get {
                if (IsMatchLoaded) {
                    return _match.MatchData.CurrentPlayerId;
                }
                if (this.IsLogEnabled()) {
                    this.LogError ("EngineAPI.GetCurrentPlayerId: match is null!");
                }

                // Shared default "0" rather than null, so callers can compare strings without a
                // null check.
                return _defaultValue;
            }
        }

        public string CurrentLocalPlayerId {
            get {
                if (IsMatchLoaded) {
                    return _match.MatchData.CurrentLocalPlayerId;
                }

                if (this.IsLogEnabled()) {
                    this.LogError ("EngineAPI.GetCurrentLocalPlayerId: match is null!");
                }

                return _defaultValue;
            }
        }

        /// <summary>
        /// Returns 0 without a match, which is also a valid player index, so callers cannot tell
        /// the two apart from the value alone.
        /// </summary>
        public int CurrentPlayerIndex {
            get {
                if (IsMatchLoaded) {
                    return _match.MatchData.CurrentPlayerIndex;
                }

                if (this.IsLogEnabled()) {
                    this.LogError ("EngineAPI.GetCurrentPlayerIndex: match is null!");
                }

                return 0;
            }
        }

        public int CurrentLocalPlayerIndex {
            get {
                if (IsMatchLoaded) {
                    return _match.MatchData.CurrentLocalPlayerIndex;
                }

                if (this.IsLogEnabled()) {
                    this.LogError ("EngineAPI.GetCurrentLocalPlayerIndex: match is null!");
                }

                return 0;
            }
        }

        public int PlayerCount {
            get { return _match.MatchData.PlayerCount; }
        }

        /// <summary>
        /// Overwrites both points and modifier for one player; skips quietly if MatchData is null.
        /// </summary>
        public void SetPlayerScoringState(int playerIdx, int points, int modifier) {
            if (!IsMatchLoaded) {
                if (this.IsLogEnabled()) {
                    this.LogError ("SetPointsAndScoreModifier: match is null!");
                }

                return;
            }

            var matchData = _match.MatchData;
            if (matchData != null) {
                // Points are written before the modifier; both go to the same player index.
                matchData.SetPlayerPoints(playerIdx, points);
                matchData.SetPlayerScoreModifier(playerIdx, modifier);
            }
        }

        /// <summary>
        /// Passes the modifier to MatchData's own update for that player; skipped without a match
        /// or MatchData.
        /// </summary>
        public void UpdatePlayerScoreWithModifier(int playerIdx, int modifier) {
            if (!IsMatchLoaded) {
                if (this.IsLogEnabled()) {
                    this.LogError("SetPointsAndScoreModifier: match is null!");
                }

                return;
            }
            var matchData = _match.MatchData;
            if (matchData != null) {
                matchData.UpdatePlayerScoreWithModifier(playerIdx, modifier);
            }
        }

        /// <summary>
        /// Last move added to the match history, as reported by the match; null without a match.
        /// </summary>
        public Move MostRecentMove {
            get {
                if (IsMatchLoaded) {
                    return _match.MostRecentMove;
                }

                if (this.IsLogEnabled()) {
                    this.LogError ("EngineAPI.GetMostRecentMove: match is null!");
                }

                return null;
            }
        }

        /// <summary>
        /// Move currently being built or validated in the match; null without a match.
        /// </summary>
        public Move CurrentMove {
            get {
                if (IsMatchLoaded) {
                    return _match.CurrentMove;
                }

                if (this.IsLogEnabled()) {
                    this.LogError ("EngineAPI.GetCurrentMove: match is null!");
                }

                return null;
            }
        }

        /// <summary>
        /// Scores a hypothetical move without recording it; a null board is passed through to the
        /// rules unchanged.
        /// </summary>
        public int CalculatePoints(MoveType moveType, List<PlayData> playDataList, IBoardProxy board = null) {
            if (!IsMatchLoaded) {
                if (this.IsLogEnabled()){
                    this.LogError ("EngineAPI.CalculatePoints: match is null!");
                }

				return 0;
            }

            // Id -1 marks the move as temporary; for an exchange the tile count equals the
            // PlayData count, for example three tiles give 3, and for other types it is 0.
            Move move = new Move ((-1), moveType, _match.MatchData.CurrentPlayerId, "-1", (moveType == MoveType.exchange ? playDataList.Count : 0));

            foreach (PlayData pd in playDataList) {
                move.AddPlayData(pd);
            }

            return _match.Rules.GetPoints(move, board);
        }

        /// <summary>
        /// Fills the caller's wordList with the words the tiles would form, using the match's own
        /// board since null is passed.
        /// </summary>
        public void GetCurrentMoveWords(List<ScrabbleWord> wordList, List<PlayData> playDataList) {
            if (!IsMatchLoaded) {
                if (this.IsLogEnabled()) {
                    this.LogError ("EngineAPI.GetCurrentMoveWords: match is null!");
                }

                return;
            }

            Move move = new Move ((-1), MoveType.play, _match.MatchData.CurrentPlayerId, "-1", 0);

            foreach (PlayData pd in playDataList) {
                move.AddPlayData(pd);
            }

            // Results land in wordList; nothing is returned.
            _match.Rules.CreateWordsFromPlayMove(wordList, move, null);
        }

        /// <summary>
        /// Counts the words a hypothetical play would form, on the given board or whatever the
        /// rules use when it is null.
        /// </summary>
        public int CalculateWordCount(List<PlayData> playDataList, IBoardProxy board = null) {
            if (!IsMatchLoaded) {
                if (this.IsLogEnabled()){
                    this.LogError ("EngineAPI.CalculateWordCount: match is null!");
                }

                return 0;
            }

            Move move = new Move ((-1), MoveType.play, _match.MatchData.CurrentPlayerId, "-1", 0);

            foreach (PlayData pd in playDataList) {
                move.AddPlayData(pd);
            }

            return _match.Rules.GetWordCount(move, board);
        }
        
        /// <summary>
        /// Lets the match attach the words formed by an existing move; does nothing without a
        /// match.
        /// </summary>
        public void AddWordsToMove(Move move, IBoardProxy board=null) {
            if (!IsMatchLoaded) {
                if (this.IsLogEnabled()){
                    this.LogError ("EngineAPI.AddWordsToMove: match is null!");
                }

                return;
            }

            _match.AddWordsToMove(move, board);
        }

        /// <summary>
        /// Returns a new list filled by the rules with the entries of wordVector they reject; empty
        /// when no match is loaded.
        /// </summary>
        public List<ScrabbleWord> GetInvalidWords(List<ScrabbleWord> wordVector) {
            if (!IsMatchLoaded) {
                if (this.IsLogEnabled()){
                    this.LogError ("EngineAPI.GetInvalidWords: match is null!");
                }

                var emptyWords = new List<ScrabbleWord>();
                return emptyWords;
            }

            List<ScrabbleWord> result = new List<ScrabbleWord> ();
            // The rules append into result through the ref parameter.
            _match.Rules.GetInvalidWords (ref result, wordVector);
            return result;
        }

        /// <summary>
        /// Classifies what is wrong with a prospective play; invalidError when no match is loaded.
        /// </summary>
        public ValidationError GetPlayErrorType(List<PlayData> playDataList, IBoardProxy board = null) {
            if (!IsMatchLoaded) {
                if (this.IsLogEnabled()){
                    this.LogError ("EngineAPI.GetPlayErrorType: match is null!");
                }

                return ValidationError.invalidError;
            }

            Move move = new Move ((-1), MoveType.play, _match.MatchData.CurrentPlayerId, "-1", 0);
            foreach (PlayData pd in playDataList) {
                move.AddPlayData(pd);
            }

            return _match.Rules.GetPlayErrorType(move, board);
        }

        /// <summary>
        /// Builds a real move, not a -1 temporary one, and starts the match's validation for it.
        /// </summary>
        public void ValidateMove(MoveType moveType, IList<PlayData> playDataList = null) {
            if (!IsMatchLoaded) {
                if (this.IsLogEnabled()){
                    this.LogError ("EngineAPI.ValidateMove: match is null!");
                }

				return;
            }

            // For plays the list is copied before sorting, so the caller's list keeps its order
            // while the move receives tiles in board order.
            if (moveType == MoveType.play) {
                var tempPlayDataList = new List<PlayData>();
                tempPlayDataList.AddRange(playDataList);
                playDataList = tempPlayDataList;
                ElementsUtils.SortPlayDataVector(tempPlayDataList, _match.MatchData.Board);
            }

            // The move id is the current history length, so with five moves played the new move
            // gets id 5, the next free index.
            Move move = new Move (
                _match.GetMovesCopy().Count, moveType, _match.MatchData.CurrentPlayerId, "-1",
                (moveType == MoveType.exchange ? playDataList.Count : 0));

            if (playDataList != null) {
                foreach (PlayData pd in playDataList) {
                    move.AddPlayData(pd);
                }
            }

            _match.ValidateMove(move);
        }

        /// <summary>
        /// False while a teacher animation is running, as reported through OnTeacherAnimation.
        /// </summary>
        public bool CanSubmitValidMove {
            get{
                return !_isTeacherAnimationRunning;
            }
        }
        
        /// <summary>
        /// Sorts the caller's list in place for play moves, unlike ValidateMove which sorts a copy,
        /// then hands it to the match.
        /// </summary>
        public void SubmitValidMove(MoveType moveType, List<PlayData> playDataList = null, string playerId = "-1", 
            string nextPlayerId = "-1") {
            if (IsMatchLoaded) {
                if (moveType == MoveType.play) {
                    // Sorting puts the tiles in board order before the match records the move.
                    ElementsUtils.SortPlayDataVector(playDataList, _match.MatchData.Board);
                }

                _match.SubmitValidMove(moveType, playDataList, playerId, nextPlayerId);
                return;
            }

            if (this.IsLogEnabled()) {
                this.LogError ("EngineAPI.SubmitValidMove: match is null!");
            }
        }

        /// <summary>
        /// Same flow as SubmitValidMove but routed to the match's phantom-move path.
        /// </summary>
        public void SubmitPhantomMove(MoveType moveType, List<PlayData> playDataList = null, string playerId = "-1", 
            string nextPlayerId = "-1") {
            if (IsMatchLoaded) {
                if (moveType == MoveType.play) {
                    ElementsUtils.SortPlayDataVector(playDataList, _match.MatchData.Board);
                }

                // Player ids default to "-1" when the caller supplies none.
                _match.SubmitPhantomMove(moveType, playDataList, playerId, nextPlayerId);
                return;
            }

            if (this.IsLogEnabled()) {
                this.LogError ("EngineAPI.SubmitPhantomMove: match is null!");
            }
        }

		public ITileProxy GetTile(int tileId) {
			Tile tile = _match.GetTile(tileId);
			return tile;
		}
        
        /// <summary>
        /// Adds to the caller's dictionary, per letter of the match language, how many tiles remain
        /// unseen; Add throws if a letter is already a key, so the dictionary must not hold them
        /// yet.
        /// </summary>
        public void ConstructTileDistribution(Dictionary<char, int> charsAndFrequencies, bool useTileTracking) {
            if (!IsMatchLoaded) {
                if (this.IsLogEnabled()) {
                    this.LogError ("EngineAPI.ConstructTileDistribution: match is null!");
                }

                return;
            }

            // Working counts start at the full language frequencies; letterList keeps the
            // metaletter order for the final copy.
            Dictionary<char, int> frequencyLeftCounterDic = new Dictionary<char, int>();
            List<char> letterList = new List<char>();

            // Metaletters give each letter and its full tile count; the key ' ' stands for the
            // joker tile.
            var metaletters = LetterUtils.CreateMetaLetters(this.MatchLanguage);
            foreach (var metaLetter in metaletters) {
                letterList.Add(metaLetter.Letter);
                frequencyLeftCounterDic[metaLetter.Letter] = metaLetter.Frequency;
            }

            // Without tracking, the full starting frequencies are returned unchanged.
            if (useTileTracking) {
                List<Move> movesList = _match.Moves;

                foreach (Move nextMove in movesList) {
                    MoveType moveType = nextMove.Type;
                    // Only placed tiles are subtracted; exchanges and passes do not reveal
                    // letters.
                    if ((moveType == MoveType.play) || (moveType == MoveType.playDuplicate)) {
                        IList<PlayData> nextPlayDataList = nextMove.PlayDataList;
                        foreach (PlayData pd in nextPlayDataList) {
                            int tileId  = pd.TileId;

                            ITileProxy tile = GetTile(tileId);
                            // A joker is counted against the ' ' key whatever letter it was played
                            // as; for example two E's played from twelve leaves ten.
                            if (tile.IsJoker) {
                                frequencyLeftCounterDic[' ']--;
                            }
                            else {
                                frequencyLeftCounterDic[tile.Letter]--;
                            }
                        }
                    }
                }

                // Tiles on the local player's rack are also known to that player, so they come off
                // too; one more E on the rack turns ten into nine.
                Rack playerRack = _match.MatchData.GetPlayerByIndex(_match.MatchData.CurrentLocalPlayerIndex).Rack;
                for (int i = 0; i < playerRack.Size; i++) {
                    frequencyLeftCounterDic[playerRack.GetTileAtPosition(i).Letter]--;
                }
            }

            // Copies the counts in metaletter order.
            foreach (char c in letterList) {
                charsAndFrequencies.Add(c, frequencyLeftCounterDic[c]);
            }
        }

        /// <summary>
        /// Number of tiles on the given player's rack; 0 without a match.
        /// </summary>
        public int GetRackSize(string playerId)
        {
            if (IsMatchLoaded)
            {
                return _match.MatchData.GetPlayer(playerId).Rack.Size;
            }

            if (this.IsLogEnabled())
            {
                this.LogError("EngineAPI.GetRackSize: match is null!");
            }

            return 0;
        }

        /// <summary>
        /// Shuffles the rack of the player found by id.
        /// </summary>
        public void ShuffleRack(string playerId) {
            if (IsMatchLoaded) {
                _match.MatchData.GetPlayer (playerId).Rack.Shuffle ();
				return;
            }

            if (this.IsLogEnabled()) {
                this.LogError ("EngineAPI.ShuffleRack: match is null!");
            }
        }

        /// <summary>
        /// Passes the new order straight to the rack, which decides how the array maps to
        /// positions.
        /// </summary>
        public void ReorderRack(string playerId, int[] newOrder) {
            if (IsMatchLoaded) {
                _match.MatchData.GetPlayer (playerId).Rack.Reorder (newOrder);
				return;
            }

            if (this.IsLogEnabled()) {
                this.LogError ("EngineAPI.ReorderRack: match is null!");
            }
        }

        /// <summary>
        /// Places the tile at the given rack slot for that player.
        /// </summary>
        public void SetTileAtRackPosition(string playerId, int tileId, int position){
			if (IsMatchLoaded)	{
				_match.MatchData.GetPlayer (playerId).Rack.SetTileAtPosition (tileId, position);
				return;
			}

			if (this.IsLogEnabled())  {
				this.LogError ("EngineAPI.SetTileAtRackPosition: match is null!");
			}
		}

        #endregion
        //-----------------------------------------------------------------------------------------------------------
        //-----------------------------------------------------------------------------------------------------------

        private void OnTeacherAnimation(bool started){
            if (this.IsLogEnabled())
            {
                this.Log("NET_PLAY. EngineAPI. OnTeacherAnimation. started=" + started, LoggingCategory.NetworkPlay);
            }

            // Stored value gates CanSubmitValidMove: true blocks submits until a later false
            // arrives.
            _isTeacherAnimationRunning = started;
        }
    }
}
