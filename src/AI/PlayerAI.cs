/*
 * Computer opponent and hint engine for a 15x15 word board game. A request method records what is
 * wanted; FindMove then draws per-turn caps on score and on the number of formed words, and starts
 * a background thread. On that thread, Think treats each anchor square as a starting point and
 * grows words left, then right, through the dictionary graph, using tiles from a private rack
 * copy. Each complete candidate is checked against the profanity list and the engine's play rules,
 * scored together with its rack leave, and kept if it beats the stored best under the caps; when
 * the scan ends or runs out of time, PlayTurn posts the result through AISignals according to the
 * request type. The private board and rack must be kept in step through Init, UpdateCrossChecks
 * and UpdateRack while no search runs, since the thread changes both.
 */
using System;
using System.Collections.Generic;
using Dictionary;
using cyteria.bellevo.framework;
using Elements;
using Engine;
using Game;
using UI;
using UnityEngine;
using Utils;
using Random = System.Random;

namespace AI
{
    /// <summary>
    /// Every public member except Dispose, UpdateStrengthMeter, the properties and the two empty
    /// setters throws ObjectDisposedException once Dispose has run.
    /// </summary>
    public class PlayerAI : IAIBase, ILoggable, IDisposable
    {
        /// <summary>
        /// Width of each difficulty row in _maxNbrCrossCheck and the range of the random column
        /// drawn per turn; best-word and cheat searches use this value itself as the formed-word
        /// cap.
        /// </summary>
        const int AI_CROSS_CHECK_TWEAKING_PARAMETER_ARRAY_SIZE = 8;
        /// <summary>
        /// Search budget, checked only after each anchor-and-dictionary search in Think; a single
        /// recursive search is never interrupted, so a turn can run past it.
        /// </summary>
        const int AI_MAX_TURN_TIME_MS = 3000;
        /// <summary>
        /// The two block pairs give 3*5 = 15 column steps and 5*3 = 15 row steps, which Think
        /// combines so each of the 15 columns and 15 rows is visited exactly once per pass.
        /// </summary>
        const int AI_THINKING_COL_BLOCK_SIZE = 5;
        const int AI_THINKING_COL_NBR_BLOCK = 3;
        const int AI_THINKING_ROW_BLOCK_SIZE = 3;
        const int AI_THINKING_ROW_NBR_BLOCK = 5;
        /// <summary>
        /// Returned by GetLetterFirstIdx when the rack holds neither a matching tile nor a joker.
        /// </summary>
        const int INVALID_RACKLETTER_INDEX = -1;
        /// <summary>
        /// Per-difficulty bounds for the turn's score cap; Random.Next excludes the upper bound, so
        /// easy draws 10 to 19.
        /// </summary>
        const int MIN_POINTS_AIEASY = 10;
        const int MAX_POINTS_AIEASY = 20;
        const int MIN_POINTS_AIMEDIUM = 20;
        const int MAX_POINTS_AIMEDIUM = 30;
        const int MIN_POINTS_AISKILLED = 25;
        const int MAX_POINTS_AISKILLED = 60;
        const int MIN_POINTS_AIADVANCED = 25;
        const int MAX_POINTS_AIADVANCED = 80;
        const int MIN_POINTS_AIEXPERT = 30;
        const int MAX_POINTS_AIEXPERT = 200;
        const int AI_DIFFICULTY_COUNT = 4;
        /// <summary>
        /// Used by CanPlaceAWordOnBoard: a word is played if score plus leave reaches 4 or its
        /// leave is at least 0, among other conditions.
        /// </summary>
        const int MINIMUM_AI_WORD_SCORE_TO_PLAY = 4;
        const int MINIMUM_AI_RACK_EVALUATOR_SCORE_TO_PLAY = 0;
        /// <summary>
        /// Five rows of eight: row ((int)_AIDifficulty - 2) is chosen, then one entry at random, to
        /// cap how many words a play may form; the first row gives 1 with chance 6/8, and 2 or 3
        /// with 1/8 each.
        /// </summary>
        static readonly int[] _maxNbrCrossCheck = { 1, 1, 1, 1, 1, 1, 2, 3, 1, 1, 1, 1, 2, 2, 3, 3, 1, 1, 1, 2, 2, 2, 3, 3, 1, 1, 2, 2, 2, 3, 3, 3, 1, 1, 2, 2, 3, 3, 3, 4 };

        /// <summary>
        /// Selects what PlayTurn posts and, through IsBestWordWanted and IsCheatWordWanted, whether
        /// the per-turn caps come from the difficulty or are lifted.
        /// </summary>
        enum AIRequestTypes
        {
            PreComputing,
            Teacher,
            BestWord,
            AIMove,
            CheatWord
        }

        /// <summary>
        /// Private board the search reads and switches between representations; Init and
        /// UpdateCrossChecks keep it in step with the engine.
        /// </summary>
        private AIBoard _board;
        /// <summary>
        /// Private rack copy; the search removes and re-adds tiles during recursion, so it matches
        /// the real rack only between searches.
        /// </summary>
        private Rack _rack;
        private PlayerType _AIDifficulty;
        private Move _bestWordFoundMove;
        /// <summary>
        /// These cached fields hold the precomputed best while a cheat search overwrites the live
        /// ones; PlayTurn restores them after posting.
        /// </summary>
        private Move _cachedBestWordMove;
        private int _cachedBestWordFoundScore;
        /// <summary>
        /// Score ceiling for cheat searches, set by FindCheatBestWord.
        /// </summary>
        private int _bestWordLimit = 9999;
        private int _bestWordFoundScore;
        /// <summary>
        /// Leave value of the stored best word, added to its score when ranking normal AI moves.
        /// </summary>
        private int _bestWordFoundRackEvaluatorScore;
        /// <summary>
        /// Per-turn caps drawn by ResetThinkingFlow and enforced in IsNewWordFoundBetter.
        /// </summary>
        private int _maxPointsForThisTurn;
        private int _maxCrossCheckForThisTurn;
        private List<PlayData> _bestWordFound = new List<PlayData>();
        private List<PlayData> _cachedBestWord = new List<PlayData>();
        private System.Threading.Thread _thinkingThread;
        private AIRequestTypes _requestType;
        private ThreadSafeStopwatch _stopWatch = new ThreadSafeStopwatch();
        /// <summary>
        /// Scratch list of the squares the candidate being evaluated newly covers; PlaceWordOnBoard
        /// fills it, and board switches, scoring and validation read it.
        /// </summary>
        private List<PlayData> _playingLetter = new List<PlayData>();
        /// <summary>
        /// Queued moves replayed by FindAIMove; _movesCounter is the index of the next one to post.
        /// </summary>
        private List<Move> _movesList = new List<Move>();
        private int _movesCounter;
        private Random _rnd;
        private bool _disposed;
        /// <summary>
        /// The random source is a DeterminedCycler when either define flag is set, otherwise a new
        /// System.Random; either one feeds the per-turn caps.
        /// </summary>
        public PlayerAI(LangID language)
            : base()
        {
            _board = new AIBoard(language);
            _rack = new Rack();
            _AIDifficulty = PlayerType.playerTypeNone;
            _bestWordFoundMove = Move.CreateEmpty(MoveType.play);
            _bestWordFoundScore = 0;
            _bestWordFoundRackEvaluatorScore = 0;
            _maxPointsForThisTurn = 0;
            _maxCrossCheckForThisTurn = 0;
            _requestType = AIRequestTypes.AIMove;
            if (DefineConstants.AIRandomDisabled || DefineConstants.NoValidWordRackEnabled)
            {
                DeterminedCycler cycler = new DeterminedCycler();
                if (DefineConstants.NoValidWordRackEnabled)
                    cycler.StartWithoutValidWord();
                _rnd = cycler;
            }
            else
            {
                _rnd = new Random();
            }
        }

        /// <summary>
        /// Same as the other constructor, except that a non-null LevelLoader supplies the bag
        /// content string for the AI board's TilePool.
        /// </summary>
        public PlayerAI(LangID language, LevelLoader ll)
        {
            if (ll != null)
            {
                TilePool newBagContent = new TilePool(language, ll.GetParam<string>("BagContent"));
                _board = new AIBoard(language, newBagContent);
            }
            else
            {
                _board = new AIBoard(language);
            }
            _rack = new Rack();
            _AIDifficulty = PlayerType.playerTypeNone;
            _bestWordFoundMove = Move.CreateEmpty(MoveType.play);
            _bestWordFoundScore = 0;
            _bestWordFoundRackEvaluatorScore = 0;
            _maxPointsForThisTurn = 0;
            _maxCrossCheckForThisTurn = 0;
            _requestType = AIRequestTypes.AIMove;
            if (DefineConstants.AIRandomDisabled || DefineConstants.NoValidWordRackEnabled)
            {
                DeterminedCycler cycler = new DeterminedCycler();
                if (DefineConstants.NoValidWordRackEnabled)
                    cycler.StartWithoutValidWord();
                _rnd = cycler;
            }
            else
            {
                _rnd = new Random();
            }
        }

        #region IAIBase Implementation
        /// <summary>
        /// Copies the engine board only once a move exists, so before the first move the AI board
        /// stays as constructed; cross checks are then rebuilt, since the copy only places tiles.
        /// </summary>
        public virtual void Init()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.GetType().Name);

            if (Singleton<EngineAPI>.Instance.Moves.Count > 0)
            {
                CopyBoard(Singleton<EngineAPI>.Instance.Board);
                _board.RegenerateAllCrossCheckOnBoard();
            }
        }

        /// <summary>
        /// Waits for any running search first, so the thread no longer uses the rack when it is
        /// cleared; master edition mode also drops the rack history.
        /// </summary>
        public virtual void Shutdown()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.GetType().Name);
            ForceEndThinking();
            _stopWatch.Reset();
            if (Singleton<EngineAPI>.Instance.MatchMode == Utils.MatchMode.gameModeMasterEdition)
                _rack.ClearRackAndHistory();
            else
                _rack.Clear();
        }

        /// <summary>
        /// _disposed is set only after Dispose(true) has run, and any later call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                _disposed = true;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stopWatch.Dispose();
            }
        }

        /// <summary>
        /// Starts no search: PlayTurn posts whatever _bestWordFoundMove holds from the last search.
        /// If that search is still running, it polls every 0.01 s through
        /// WaitingForFinishingThinkingForTeacher until the thread ends.
        /// </summary>
        public virtual void FindTeacherWord()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.GetType().Name);

            if (IsThinking == true)
            {
                CoroutineCreator.Instance.DelayAction(WaitingForFinishingThinkingForTeacher, 0.01f);
                return;
            }

            _requestType = AIRequestTypes.Teacher;
            PlayTurn();
        }

        /// <summary>
        /// Retry callback for FindTeacherWord; it reschedules itself every 0.01 s while the thread
        /// is alive, then posts.
        /// </summary>
        void WaitingForFinishingThinkingForTeacher()
        {
            if (IsThinking == true)
            {
                CoroutineCreator.Instance.DelayAction(WaitingForFinishingThinkingForTeacher, 0.01f);
                return;
            }

            _requestType = AIRequestTypes.Teacher;
            PlayTurn();
        }

        public void FindCheatBestWord(int bestScoreLimit)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.GetType().Name);

            // Like the teacher request, waits for a running search (the precompute of the
            // player's turn) to end, so two searches never share the board, rack and results.
            if (IsThinking == true)
            {
                CoroutineCreator.Instance.DelayAction(() => FindCheatBestWord(bestScoreLimit), 0.01f);
                return;
            }

            // Saves the current best result, then gives the search fresh containers so the cheat
            // result does not overwrite the saved list; PlayTurn posts the cheat result and puts
            // these back.
            _cachedBestWordMove = _bestWordFoundMove;
            _cachedBestWord = _bestWordFound;
            _cachedBestWordFoundScore = _bestWordFoundScore;
            _bestWordFoundMove = Move.CreateEmpty(MoveType.play);
            _bestWordFound = new List<PlayData>();
            _requestType = AIRequestTypes.CheatWord;
            // Order matters: _requestType and _bestWordLimit must be set before FindMove, whose
            // ResetThinkingFlow reads them to set the score cap to bestScoreLimit and lift the
            // word-count cap. playerTypeLocal makes the search use both dictionaries.
            _bestWordLimit = bestScoreLimit;
            _bestWordFoundScore = 0;
            FindMove(PlayerType.playerTypeLocal);
        }

        /// <summary>
        /// If no search runs, posts the current best at once. If one runs, only the request type
        /// changes, so Think's final PlayTurn posts AIBestWordFound, and IsNewWordFoundBetter uses
        /// the best-word rule for the rest of that search.
        /// </summary>
        public virtual void FindBestWord()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.GetType().Name);

            _requestType = AIRequestTypes.BestWord;

            if (IsThinking == false)
            {
                PlayTurn();
            }
        }

        /// <summary>
        /// Replays queued moves first: each call posts the next move in _movesList and advances
        /// _movesCounter, and MoveType.firstType is posted as a pass. Once the queue is used up, it
        /// starts a real search for the current player's type, whose result PlayTurn posts when the
        /// thread finishes.
        /// </summary>
        public virtual void FindAIMove()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.GetType().Name);

            AISignals AISignals = Singleton<AISignals>.Instance;
            if (_movesList.Count > _movesCounter)
            {
                Move move = _movesList[_movesCounter++];
                IList<PlayData> playedData = move.PlayDataList;
                switch (move.Type)
                {
                    case MoveType.play:
                        AISignals.AIWordFound.Post(playedData);
                        break;
                    case MoveType.exchange:
                        AISignals.AIExchangeFound.Post(playedData);
                        break;
                    case MoveType.firstType:
                        AISignals.AIPassFound.Post();
                        break;
                    default:
                        if (this.IsLogEnabled())
                            this.LogError("PlayerAI::PlayTurn");
                        break;
                }
            }
            else
            {
                _requestType = AIRequestTypes.AIMove;
                IPlayerProxy player = Singleton<EngineAPI>.Instance.CurrentPlayer;
                FindMove(player.PlayerType);
            }
        }

        /// <summary>
        /// Runs an uncapped search in the background and posts nothing; the result stays in the
        /// best-word fields for FindTeacherWord, FindBestWord and FindCheatBestWord.
        /// </summary>
        public virtual void PreComputeBestWord()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.GetType().Name);

            _requestType = AIRequestTypes.PreComputing;
            IPlayerProxy player = Singleton<EngineAPI>.Instance.CurrentPlayer;
            FindMove(player.PlayerType);
        }

        public virtual bool IsThinking
        {
            get
            {
                // A started search that has not finished counts, even while it waits on a lock.
                return _thinkingThread != null && _thinkingThread.IsAlive;
            }
        }

        /// <summary>
        /// Places each played tile on the AI board before recomputing cross checks around them,
        /// since the update reads the new tiles. Calling it during a search only logs a warning;
        /// the board still changes under the running thread.
        /// </summary>
        public virtual void UpdateCrossChecks(List<PlayData> playedData)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.GetType().Name);

            if (this.IsLogEnabled() == true)
            {
                if (IsThinking == true)
                    this.LogWarning("PlayerAI::UpdateCrossChecks shouldn't be called while the AI is thinking.");
            }

            foreach (PlayData data in playedData)
            {
                _board.SetTileOnBoard(data);
            }
            _board.UpdateCrossCheck(playedData);
        }

        /// <summary>
        /// Does nothing when the engine has no current player.
        /// </summary>
        public virtual void UpdateRack()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.GetType().Name);

            IPlayerProxy player = Singleton<EngineAPI>.Instance.CurrentPlayer;
            if (player != null)
                _rack.CopyRackWithNewTiles(player.RackAsProxy);
        }

        /// <summary>
        /// Empty; calls have no effect.
        /// </summary>
        public virtual void UpdateStrengthMeter(List<PlayData> lastMove)
        {
        }

        /// <summary>
        /// Clears the stored best and draws this turn's caps. Both draws read _requestType and
        /// _AIDifficulty, so callers set those first, as FindMove does with the difficulty.
        /// </summary>
        public virtual void ResetThinkingFlow()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.GetType().Name);

            _bestWordFound.Clear();
            _bestWordFoundMove = Move.CreateEmpty(MoveType.play);
            _bestWordFoundScore = 0;
            _bestWordFoundRackEvaluatorScore = 0;
            ComputeAndSetMaxPointForThisTurn();
            ComputeAndSetMaximumCrossCheckForThisTurn();
        }

        /// <summary>
        /// A Thread object can be started only once, so each search gets a new one.
        /// </summary>
        void CreateThinkingThread()
        {
            _thinkingThread = new System.Threading.Thread(ThinkProcedure);
        }

        /// <summary>
        /// Stopping the stopwatch makes Think's !IsRunning check true, but that check comes only
        /// after the current anchor's recursive search. Join then blocks the caller until Think,
        /// including its PlayTurn post, has finished.
        /// </summary>
        public virtual void ForceEndThinking()
        {
            if (_disposed)
                throw new ObjectDisposedException(this.GetType().Name);

            if (IsThinking == true)
            {
                _stopWatch.Stop();
                _thinkingThread.Join();
            }
        }

        /// <summary>
        /// Reflect the stored best, which after a cheat search is the restored cached result.
        /// </summary>
        public virtual bool HasFoundBestWord { get { return _bestWordFound.Count > 0; } }
        public virtual int BestWordFoundScore { get { return _bestWordFoundScore; } }
        public virtual void SetDictionary(Dictionary.Dictionary dictionary) { }
        public virtual void SetLevelInfo(LevelInfo info) { }
        #endregion

        /// <summary>
        /// Reuses the existing thread only if it was created but never started; otherwise a new one
        /// replaces it. Start passes this instance as the context for ThinkProcedure.
        /// </summary>
        void FindMove(PlayerType difficulty)
        {
            if (this.IsLogEnabled() == true)
            {
                if (IsThinking == true)
                    this.LogAssert("PlayerAI::FindMove shouldn't be called while the AI is thinking.");
            }

            _AIDifficulty = difficulty;

            ResetThinkingFlow();

            if (_thinkingThread == null || _thinkingThread.ThreadState != System.Threading.ThreadState.Unstarted)
            {
                CreateThinkingThread();
            }
            _thinkingThread.Start(this);
        }

        /// <summary>
        /// Static thread entry point; unwraps the PlayerAI passed by FindMove.
        /// </summary>
        private static void ThinkProcedure(object context)
        {
            PlayerAI ai = (PlayerAI)context;
            System.Diagnostics.Debug.Assert(ai != null, "PlayerAI::ThinkProcedure, invalid context passed to think method");
            ai.Think();
        }

        /// <summary>
        /// Runs on the thinking thread. In each of two passes it visits all 225 squares, and for
        /// each anchor or cross-check anchor it grows words with each dictionary in turn, while
        /// EvaluateValidMainWord updates the best fields as candidates complete. The board is
        /// switched after each pass and switched back at the end if left inverted, then PlayTurn
        /// posts on this same thread.
        /// </summary>
        void Think()
        {
            if (this.IsLogEnabled() == true)
            {
                if (_board.GetBoardRepresentation() != BoardRepresentation.Standard)
                    this.LogAssert("PlayerAI::Think(), started with an inverted board.");
            }

            _stopWatch.Reset();
            _stopWatch.Start();

            List<Tile> wordToCheck = new List<Tile>();

            //we take in account the case when we're playing with one dictionary or two for the dual level of difficulty
            int nbrDictToCheck = GetNbrDictionaryToCheck();

            bool shouldLeaveThinking = false;
            // The second pass runs the same row-wise search after SwitchBoardRepresentation, so
            // the same left/right code covers the other representation.
            for (int invBoard = 0; invBoard < 2 && shouldLeaveThinking == false; ++invBoard)
            {
                for (int idxBlock = 0; idxBlock < AI_THINKING_COL_NBR_BLOCK * AI_THINKING_ROW_NBR_BLOCK && shouldLeaveThinking == false; ++idxBlock)
                {
                    // (idx%3)*5 + idx%5 maps 0..14 onto every column once, in the order
                    // 0,6,12,3,9,10,1,7,13,4,5,11,2,8,14, so a search cut off by the time limit
                    // has still covered columns spread across the board.
                    int colToCheck = (idxBlock % AI_THINKING_COL_NBR_BLOCK) * AI_THINKING_COL_BLOCK_SIZE + idxBlock % AI_THINKING_ROW_NBR_BLOCK;
                    for (int subIdxBlock = 0; subIdxBlock < AI_THINKING_COL_BLOCK_SIZE * AI_THINKING_ROW_BLOCK_SIZE && shouldLeaveThinking == false; ++subIdxBlock)
                    {
                        // (sub%5)*3 + sub%3 likewise visits rows
                        // 0,4,8,9,13,2,3,7,11,12,1,5,6,10,14, each once.
                        int rowToCheck = (subIdxBlock % AI_THINKING_COL_BLOCK_SIZE) * AI_THINKING_ROW_BLOCK_SIZE + subIdxBlock % AI_THINKING_ROW_BLOCK_SIZE;
                        if (_board.IsSquareAnAnchor(colToCheck, rowToCheck) == true || _board.IsSquareACrossCheckAnchor(colToCheck, rowToCheck) == true)
                        {
                            // Steps the enum from Common upward; with two dictionaries the second
                            // one is the exotic dictionary chosen by GetDictionary.
                            for (PlayerAIDictType dictToCheckNbr = PlayerAIDictType.Common; (int)dictToCheckNbr < nbrDictToCheck && shouldLeaveThinking == false; ++dictToCheckNbr)
                            {
                                Dictionary.Dict dict = GetDictionary(dictToCheckNbr);
                                wordToCheck.Clear();
                                // Each search starts at the dictionary root with an empty prefix,
                                // depth 0 and no joker used.
                                ExtendWordToLeft(wordToCheck, dict.GetInitialStateAddress(), colToCheck, rowToCheck, 0, 0, false, dict);

                                // A stopped stopwatch means ForceEndThinking asked the search to
                                // end.
                                shouldLeaveThinking = _stopWatch.ElapsedMilliseconds >= AI_MAX_TURN_TIME_MS || !_stopWatch.IsRunning;
                            }
                        }
                    }
                }
                // Runs even when the pass ended early, so an exit in the first pass leaves the
                // board inverted until the check below.
                _board.SwitchBoardRepresentation(_playingLetter);
            }

            // After two full passes the board has been switched twice; after an early exit in the
            // first pass it is still inverted and is switched back here.
            if (_board.GetBoardRepresentation() == BoardRepresentation.Inverted)
                _board.SwitchBoardRepresentation(null);

            // Clears the scratch squares of the last candidate so they do not carry into later
            // use.
            ResetPlayingLetters();

            _stopWatch.Stop();

            // The result is posted from the worker thread after the stopwatch stops.
            PlayTurn();

            if (this.IsLogEnabled() == true)
            {
                if (_board.GetBoardRepresentation() != BoardRepresentation.Standard)
                    this.LogAssert("PlayerAI::Think finished with an inverted board.");
            }
        }

        /// <summary>
        /// Posts the stored result according to _requestType; the teacher and best-word requests
        /// also call it directly when no search runs. An AI move plays the best word if
        /// CanPlaceAWordOnBoard accepts it, otherwise exchanges when TilesLeft is at least 7, and
        /// otherwise passes.
        /// </summary>
        void PlayTurn()
        {
            AISignals AISignals = Singleton<AISignals>.Instance;
            switch (_requestType)
            {
                case AIRequestTypes.PreComputing:
                    break;
                case AIRequestTypes.Teacher:
                    AISignals.AITeacherWordFound.Post(_bestWordFoundMove);
                    break;
                case AIRequestTypes.BestWord:
                    AISignals.AIBestWordFound.Post(_bestWordFound);
                    break;
                case AIRequestTypes.CheatWord:
                    AISignals.AIBestWordFound.Post(_bestWordFound);
                    // Restores the result saved by FindCheatBestWord; the list just posted is the
                    // cheat search's own list, not the restored one.
                    _bestWordFoundMove = _cachedBestWordMove;
                    _bestWordFound = _cachedBestWord;
                    _bestWordFoundScore = _cachedBestWordFoundScore;
                    break;
                case AIRequestTypes.AIMove:

                    if (CanPlaceAWordOnBoard() == true)
                    {
                        AISignals.AIWordFound.Post(_bestWordFound);
                    }
                    else if (Singleton<EngineAPI>.Instance.TilesLeft >= 7)
                    {
                        // SelectLettersToExchange refills _bestWordFound with the tiles to swap,
                        // replacing any word found.
                        SelectLettersToExchange();
                        AISignals.AIExchangeFound.Post(_bestWordFound);
                    }
                    else
                    {
                        AISignals.AIPassFound.Post();
                    }
                    break;
                default:
                    if (this.IsLogEnabled() == true)
                        this.LogError("PlayerAI::PlayTurn: mRequestType has an unexpected value.");
                    break;
            }
        }

        /// <summary>
        /// Advanced, expert and the local player search both dictionaries; every other type
        /// searches only the common one.
        /// </summary>
        int GetNbrDictionaryToCheck()
        {
            switch (_AIDifficulty)
            {
                case PlayerType.playerTypeAIadvanced:
                case PlayerType.playerTypeAIExpert:
                case PlayerType.playerTypeLocal:
                    return 2;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// The Common value picks CommonDict; any other value picks ExoticDict.
        /// </summary>
        Dictionary.Dict GetDictionary(PlayerAIDictType dictToCheckNbr)
        {
            Dictionary.Dictionary dictionary = Singleton<EngineAPI>.Instance.Dictionary;
            return dictToCheckNbr == PlayerAIDictType.Common ? dictionary.CommonDict : dictionary.ExoticDict;
        }

        /// <summary>
        /// Best-word kinds get 9999 and cheat uses _bestWordLimit. AI types draw from their range
        /// with the upper bound excluded, for example medium 20..29, and any other type uses the
        /// expert range 30..199.
        /// </summary>
        void ComputeAndSetMaxPointForThisTurn()
        {
            if (IsBestWordWanted() == true)
            {
                _maxPointsForThisTurn = 9999;
            }
            else if (IsCheatWordWanted() == true)
            {
                _maxPointsForThisTurn = _bestWordLimit;
            }
            else
            {
                switch (_AIDifficulty)
                {
                    case PlayerType.playerTypeAIStart:
                        _maxPointsForThisTurn = _rnd.Next(MIN_POINTS_AIEASY, MAX_POINTS_AIEASY);
                        break;
                    case PlayerType.playerTypeAImedium:
                        _maxPointsForThisTurn = _rnd.Next(MIN_POINTS_AIMEDIUM, MAX_POINTS_AIMEDIUM);
                        break;
                    case PlayerType.playerTypeAIskilled:
                        _maxPointsForThisTurn = _rnd.Next(MIN_POINTS_AISKILLED, MAX_POINTS_AISKILLED);
                        break;
                    case PlayerType.playerTypeAIadvanced:
                        _maxPointsForThisTurn = _rnd.Next(MIN_POINTS_AIADVANCED, MAX_POINTS_AIADVANCED);
                        break;
                    case PlayerType.playerTypeAIExpert:
                        _maxPointsForThisTurn = _rnd.Next(MIN_POINTS_AIEXPERT, MAX_POINTS_AIEXPERT);
                        break;
                    default:
                        _maxPointsForThisTurn = _rnd.Next(MIN_POINTS_AIEXPERT, MAX_POINTS_AIEXPERT);
                        break;
                }
            }
        }

        /// <summary>
        /// Best and cheat searches allow up to 8 formed words. Otherwise one of the eight entries
        /// in the difficulty's row is drawn: if (int)_AIDifficulty were 3, the index is 8 + rnd on
        /// the row {1,1,1,1,2,2,3,3}, giving 1 with chance 4/8. Only values 2 to 6 index inside the
        /// 40 entries.
        /// </summary>
        void ComputeAndSetMaximumCrossCheckForThisTurn()
        {
            if (IsBestWordWanted() == true || IsCheatWordWanted() == true)
            {
                _maxCrossCheckForThisTurn = AI_CROSS_CHECK_TWEAKING_PARAMETER_ARRAY_SIZE;
            }
            else
            {
                int rndNbr = _rnd.Next(AI_CROSS_CHECK_TWEAKING_PARAMETER_ARRAY_SIZE);
                _maxCrossCheckForThisTurn = _maxNbrCrossCheck[((int)_AIDifficulty - 2) * AI_CROSS_CHECK_TWEAKING_PARAMETER_ARRAY_SIZE + rndNbr];
            }
        }
        /// <summary>
        /// Builds the part of a word left of the anchor at (squareCol, squareRow). partialWord
        /// holds that prefix in reading order, grown from the dictionary root, and depth is its
        /// length, so it sits in columns squareCol - depth to squareCol - 1. Each deeper call
        /// shifts the whole prefix one column left and retests its cross checks at the new columns,
        /// so a prefix that fails at one shift may still be extended and pass at the next.
        /// </summary>
        void ExtendWordToLeft(List<Tile> partialWord, int nodeAddress, int squareCol, int squareRow, int depth, int nbrLettersTakenFromRack, bool hasUsedAJoker, Dictionary.Dict dict)
        {
            int colToCheck = squareCol - depth;
            if (AreAllConsecutiveCrossChecksValid(partialWord, colToCheck, squareRow) == true)
            {
                // When the prefix's first square is empty and the next square holds a tile, a
                // right extension also starts at colToCheck + depth + 1, which equals squareCol +
                // 1.
                if (colToCheck + 1 < 15 && _board.HasTileAt(new Point(colToCheck, squareRow)) == false && _board.HasTileAt(new Point(colToCheck + 1, squareRow)) == true)
                {
                    ExtendWordToRight(partialWord, nodeAddress, colToCheck + depth + 1, squareRow, false, nbrLettersTakenFromRack, hasUsedAJoker, dict);
                }
                // The prefix may only become the start of the word when nothing touches it on the
                // left: column 0 or an empty square before it.
                if (colToCheck == 0 || _board.HasTileAt(new Point(colToCheck - 1, squareRow)) == false)
                {
                    ExtendWordToRight(partialWord, nodeAddress, squareCol, squareRow, false, nbrLettersTakenFromRack, hasUsedAJoker, dict);
                }
            }

            // A new letter goes at colToCheck - 1 only if that square is empty and the square
            // before it is empty or off the board (colToCheck == 1), so the longer prefix still
            // has a free square to its left.
            if (colToCheck > 0 && _board.HasTileAt(new Point(colToCheck - 1, squareRow)) == false)
            {
                if (colToCheck == 1 || _board.HasTileAt(new Point(colToCheck - 2, squareRow)) == false)
                {

                    int nbrChildInNode = dict.GetNodeChildrenNumber(nodeAddress);
                    for (int edgeAddress = dict.GetFirstEdgeAddressFromNodeAddress(nodeAddress), edgeId = 0; edgeId < nbrChildInNode && edgeAddress != -1; edgeAddress = dict.GetNextEdgeAddress(edgeAddress), edgeId++)
                    {
                        int letterIndex = dict.GetLetterOfEdge(edgeAddress);

                        // Asks for a real tile of the edge's letter, falling back to the first
                        // joker; hasUsedAJoker limits each word to one joker.
                        int idx = GetLetterFirstIdx(LetterDefines.GetCharRepresentationOfLetter(letterIndex, _board.Language), false, true);
                        if (idx != INVALID_RACKLETTER_INDEX)
                        {
                            Tile tile = _rack.GetTileAtPosition(idx);
                            bool isJokerSelected = tile.IsJoker;
                            if (isJokerSelected == false || hasUsedAJoker == false)
                            {
                                // A joker takes the edge letter while it is in the word and is
                                // reset to a blank after the recursion; the tile leaves the rack
                                // so deeper calls cannot reuse it, then is returned.
                                tile.Letter = LetterDefines.GetCharRepresentationOfLetter(letterIndex, _board.Language);
                                partialWord.Add(tile);
                                _rack.RemoveTileAt(idx);
                                int newNode = dict.GetNodeAddress(dict.GetNodeIdxOfEdge(edgeAddress));
                                ExtendWordToLeft(partialWord, newNode, squareCol, squareRow, depth + 1, nbrLettersTakenFromRack + 1, isJokerSelected || hasUsedAJoker, dict);
                                if (tile.IsJoker == true)
                                {
                                    tile.Letter = ' ';
                                }
                                _rack.AddTile(tile);
                                partialWord.RemoveAt(partialWord.Count - 1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Continues the word from squareCol rightwards, following dictionary edges for rack tiles
        /// on empty squares and for existing tiles on occupied ones. A word is evaluated only at an
        /// empty square or the edge (col 15), when the node is terminal and at least one rack tile
        /// was placed in this right part. The word's first column is squareCol minus its length.
        /// </summary>
        void ExtendWordToRight(List<Tile> partialWord, int nodeAddress, int squareCol, int squareRow, bool placedAtLeastOneRightLetter, int nbrLettersTakenFromRack, bool hasUsedAJoker, Dictionary.Dict dict)
        {
            // Column 15 is one past the board; the short-circuit keeps HasTileAt from being asked
            // about it.
            if (squareCol == 15 || _board.HasTileAt(new Point(squareCol, squareRow)) == false)
            {
                int curPartialWordLength = partialWord.Count;
                if (placedAtLeastOneRightLetter == true && dict.IsNodeAtAddressTerminal(nodeAddress) == true)
                {
                    EvaluateValidMainWord(partialWord, curPartialWordLength, squareCol - curPartialWordLength, squareRow);
                }

                if (squareCol < 15)
                {
                    int nbrChildInNode = dict.GetNodeChildrenNumber(nodeAddress);
                    
                    for (int edgeAddress = dict.GetFirstEdgeAddressFromNodeAddress(nodeAddress), edgeId = 0; edgeId < nbrChildInNode && edgeAddress != -1; 
                         edgeAddress = dict.GetNextEdgeAddress(edgeAddress), edgeId++)
                    {
                        int letterIndex = dict.GetLetterOfEdge(edgeAddress);

                        // Only letters allowed by the perpendicular words at this square are
                        // tried.
                        if (_board.IsLetterACrossCheckAt(letterIndex, squareCol, squareRow) == true)
                        {
                            int idx = GetLetterFirstIdx(LetterDefines.GetCharRepresentationOfLetter(letterIndex, _board.Language), false, true);
                            if (idx != INVALID_RACKLETTER_INDEX)
                            {
                                Tile tile = _rack.GetTileAtPosition(idx);
                                bool isJokerSelected = tile.IsJoker;
                                if (isJokerSelected == false || hasUsedAJoker == false)
                                {
                                    _rack.RemoveTileAt(idx);
                                    tile.Letter = LetterDefines.GetCharRepresentationOfLetter(letterIndex, _board.Language);
                                    partialWord.Add(tile);
                                    int newNode = dict.GetNodeAddress(dict.GetNodeIdxOfEdge(edgeAddress));
                                    ExtendWordToRight(partialWord, newNode, squareCol + 1, squareRow, true, nbrLettersTakenFromRack + 1, isJokerSelected || hasUsedAJoker, dict);
                                    if (tile.IsJoker == true)
                                    {
                                        tile.Letter = ' ';
                                    }
                                    _rack.AddTile(tile);
                                    partialWord.RemoveAt(partialWord.Count - 1);
                                }
                            }
                        }

                        if (edgeId >= nbrChildInNode - 1)
                        {
                            edgeAddress = -1;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Occupied square: the board letter must continue the current dictionary path. No
                // rack tile is used, and placedAtLeastOneRightLetter carries over unchanged.
                Tile tile = _board.GetTile(new Point(squareCol, squareRow));

                // The letter index is passed as a char for the edge lookup; -1 means the node has
                // no edge for it and this path ends.
                char letter = (char)LetterDefines.GetLetterIndex(tile.Letter);
                int edgeAddress = dict.GetEdgeAddressFromNodeAddressAndLetter(nodeAddress, letter);
                if (edgeAddress != -1)
                {
                    partialWord.Add(tile);
                    int newNode = dict.GetNodeAddress(dict.GetNodeIdxOfEdge(edgeAddress));
                    ExtendWordToRight(partialWord, newNode, squareCol + 1, squareRow, placedAtLeastOneRightLetter, nbrLettersTakenFromRack, hasUsedAJoker, dict);
                    partialWord.RemoveAt(partialWord.Count - 1);
                }
            }
        }

        /// <summary>
        /// Checks prefix letter k against the cross-check set at column startingCol + k; an empty
        /// prefix passes.
        /// </summary>
        bool AreAllConsecutiveCrossChecksValid(List<Tile> partialWord, int startingCol, int wordRow)
        {
            int rowOffset = 0;
            foreach (Tile tile in partialWord)
            {
                int letterIndex = LetterDefines.GetLetterIndex(tile.Letter);
                if (_board.IsLetterACrossCheckAt(letterIndex, startingCol + rowOffset, wordRow) == false)
                {
                    return false;
                }
                rowOffset++;
            }
            return true;
        }

        /// <summary>
        /// Called for each dictionary-complete candidate. It rejects profanities and plays the
        /// engine refuses, then scores the new tiles in the standard representation. The rack no
        /// longer holds the word's rack tiles at this point, so
        /// GetRackEvaluatorScoreWithCurrentRack values the leave of this play.
        /// </summary>
        void EvaluateValidMainWord(List<Tile> wordToCheck, int wordLength, int firstLetterCol, int wordRow)
        {
            EngineAPI engineAPI = Singleton<EngineAPI>.Instance;
            // The profanity check takes a fixed 15-slot array: the word's letter indexes first,
            // then 35 in every remaining slot.
            int[] wordInLetters = new int[15];
            for (int k = 0; k < 15; k++)
            {
                wordInLetters[k] = 35;
            }
            for (int k = 0; k < wordLength; k++)
            {

                wordInLetters[k] = LetterDefines.GetLetterIndex(wordToCheck[k].Letter);
            }

            bool isAProfanity = engineAPI.Dictionary.ProfanitiesDict.IsWordInDict_Letters(wordInLetters);
            bool bCanPlaceThisWord = false;
            if (!isAProfanity)
                bCanPlaceThisWord = PlaceWordOnBoard(wordToCheck, firstLetterCol, wordRow, Orientation.horizontal);
            if (!bCanPlaceThisWord)
            {
                return;
            }

            // Scoring and word counting run on the standard representation; the board is switched
            // back afterwards so the search continues as before.
            bool needsReinversion = _board.GetBoardRepresentation() == BoardRepresentation.Inverted;
            if (needsReinversion == true)
            {
                _board.SwitchBoardRepresentation(_playingLetter);
            }
            int wordToCheckScore = engineAPI.CalculatePoints(Engine.MoveType.play, _playingLetter, _board);
            int rackEvaluatorScore = GetRackEvaluatorScoreWithCurrentRack();
            int newlyFormedWordCount = engineAPI.CalculateWordCount(_playingLetter, _board);
            if (IsNewWordFoundBetter(wordToCheckScore, rackEvaluatorScore, (int)newlyFormedWordCount) == true)
            {
                _bestWordFound.Clear();
                _bestWordFoundMove = Move.CreateEmpty(MoveType.play);
                foreach (PlayData playData in _playingLetter)
                {
                    // Matches each new square to its tile by id to carry the joker flag into the
                    // stored PlayData.
                    Tile matchingTile = wordToCheck.Find((item => { return item.Id == playData.TileId; }));
                    PlayData moveData = new PlayData(playData, matchingTile.IsJoker);
                    _bestWordFound.Add(moveData);
                    _bestWordFoundMove.AddPlayData(moveData);
                }
                // Adds the formed words to the stored move, which the teacher request posts.
                engineAPI.AddWordsToMove(_bestWordFoundMove, _board);
                _bestWordFoundScore = wordToCheckScore;
                _bestWordFoundRackEvaluatorScore = rackEvaluatorScore;
            }

            if (needsReinversion == true)
            {
                _board.SwitchBoardRepresentation(_playingLetter);
            }
        }

        /// <summary>
        /// Best and cheat searches rank by raw score alone, under _maxPointsForThisTurn. AI moves
        /// rank by score plus leave and also enforce both per-turn caps, so with a cap of 25 a
        /// 30-point play is rejected however good it is. Equal totals keep the earlier word.
        /// </summary>
        bool IsNewWordFoundBetter(int wordToCheckScore, int rackEvaluatorScore, int newlyFormedWordCount)
        {
            if (IsBestWordWanted() == true || IsCheatWordWanted() == true)
            {
                return wordToCheckScore > _bestWordFoundScore && wordToCheckScore <= _maxPointsForThisTurn;
            }
            return wordToCheckScore + rackEvaluatorScore > _bestWordFoundScore + _bestWordFoundRackEvaluatorScore
                    && wordToCheckScore <= _maxPointsForThisTurn
                    && newlyFormedWordCount <= _maxCrossCheckForThisTurn;
        }

        /// <summary>
        /// A tile with the right letter and the same joker flag returns at once, and with isJoker
        /// set the first joker returns at once. With canUseJoker the first joker is only remembered
        /// while the scan goes on, so for a rack A, joker, B the letter B gives 2 and the letter C
        /// gives 1.
        /// </summary>
        int GetLetterFirstIdx(char letter, bool isJoker, bool canUseJoker)
        {
            int nbrTiles = _rack.Size;
            int letterIdx = -1;
            for (int idx = 0; idx < nbrTiles; ++idx)
            {
                Tile tile = _rack.GetTileAtPosition(idx);
                char curLetter = tile.Letter;
                if (curLetter == letter && tile.IsJoker == isJoker)
                {
                    letterIdx = idx;
                    break;
                }

                if (isJoker == true && tile.IsJoker == true)
                {
                    letterIdx = idx;
                    break;
                }

                if (canUseJoker == true && tile.IsJoker == true && letterIdx == -1)
                {
                    letterIdx = idx;
                }
            }
            return letterIdx;
        }

        /// <summary>
        /// Sums the evaluator score of each distinct letter group, then halves it with integer
        /// division, so 7 becomes 3 and -3 becomes -1.
        /// </summary>
        int GetRackEvaluatorScoreWithCurrentRack()
        {
            // Seven slots, one per rack position; slots past the rack size stay 0 and are skipped.
            int[] uniqueRackLetterCount = new int[7];
            ComputeUniqueRackLetterCount(uniqueRackLetterCount);
            int rackScore = 0;
            for (int rackLetterIdx = 0; rackLetterIdx < 7; ++rackLetterIdx)
            {
                if (uniqueRackLetterCount[rackLetterIdx] == 0)
                    continue;

                rackScore += GetLetterCountScore(rackLetterIdx, uniqueRackLetterCount[rackLetterIdx]);
            }
            rackScore = rackScore / 2;
            return rackScore;
        }

        /// <summary>
        /// Stores each group's size at the position of its first tile and 0 at later tiles of the
        /// same group, so a rack E, S, E gives 2, 1, 0. Jokers form one group with each other
        /// unless the compared tile's letter is '#'.
        /// </summary>
        void ComputeUniqueRackLetterCount(int[] uniqueRackLetterCount)
        {
            for (int i = 0; i < 7; i++)
                uniqueRackLetterCount[i] = 0;

            int rackSize = _rack.Size;
            for (int rackIdxToBase = 0; rackIdxToBase < rackSize; ++rackIdxToBase)
            {
                ITileProxy tileToBaseOn = _rack.GetTileAtPosition(rackIdxToBase);
                char baseLetter = tileToBaseOn.Letter;

                int rackIdx;
                for (rackIdx = 0; rackIdx < rackIdxToBase; ++rackIdx)
                {
                    ITileProxy tile = _rack.GetTileAtPosition(rackIdx);
                    char curLetter = tile.Letter;
                    //Count jokers with any letter together
                    if ((curLetter != '#' && tile.IsJoker == true && tileToBaseOn.IsJoker == true) || curLetter == baseLetter)
                        break;
                }

                // Reaching rackIdxToBase means no earlier tile shares the group, so this tile is
                // its first.
                if (rackIdx >= rackIdxToBase)
                {
                    for (int rackIdxToCount = rackIdxToBase; rackIdxToCount < rackSize; ++rackIdxToCount)
                    {
                        ITileProxy tile = _rack.GetTileAtPosition(rackIdxToCount);
                        char curLetter = tile.Letter;
                        //Count jokers with any letter together
                        if ((curLetter != '#' && tile.IsJoker == true && tileToBaseOn.IsJoker == true) || curLetter == baseLetter)
                            ++uniqueRackLetterCount[rackIdxToBase];
                    }
                }
            }
        }

        /// <summary>
        /// The row is the letter index, or GetLetterCount for a joker; the column is the group size
        /// capped at the max-to-consider, minus one. If that max were 3, a letter with index 4 held
        /// 5 times reads entry 4*3 + 3 - 1 = 14.
        /// </summary>
        int GetLetterCountScore(int rackLetterIdx, int letterCount)
        {
            ITileProxy tile = _rack.GetTileAtPosition(rackLetterIdx);
            char rackLetter = tile.Letter;

            LangID language = Singleton<EngineAPI>.Instance.MatchLanguage;
            int rackLetterIdxToUse = tile.IsJoker == true ? Utils.LetterDefines.GetLetterCount(language) : Utils.LetterDefines.GetLetterIndex(rackLetter);
            int rackIdx = rackLetterIdxToUse * AIUtils.GetRackEvaluatorMaxNbrToConsider(language) + Math.Min(letterCount, (int)(AIUtils.GetRackEvaluatorMaxNbrToConsider(language))) - 1;
            return AIUtils.GetRackEvaluatorLetterScore(rackIdx, language);

        }

        /// <summary>
        /// For each letter group, walks its size down from the full count. While the size is above
        /// the max-to-consider or scores below 0, one more tile of that letter joins the exchange
        /// list, searched from the rack's end and skipping tiles already chosen. For example, three
        /// of a letter where size 3 scores below 0 and size 2 scores 0 or more gives one tile to
        /// exchange.
        /// </summary>
        void SelectLettersToExchange()
        {
            _bestWordFound.Clear();

            int[] uniqueRackLetterCount = new int[7];
            int rackSize = _rack.Size;

            ComputeUniqueRackLetterCount(uniqueRackLetterCount);
            for (int rackLetterIdx = 0; rackLetterIdx < rackSize; ++rackLetterIdx)
            {
                Elements.ITileProxy tile = _rack.GetTileAtPosition(rackLetterIdx);
                char rackLetter = tile.Letter;

                // Positions that are not a group's first tile have count 0, so this loop skips
                // them.
                for (int letterCount = uniqueRackLetterCount[rackLetterIdx]; letterCount > 0; --letterCount)
                {
                    int rackIdxScore = GetLetterCountScore(rackLetterIdx, letterCount);
                    if (letterCount <= AIUtils.GetRackEvaluatorMaxNbrToConsider(Singleton<EngineAPI>.Instance.MatchLanguage) && rackIdxScore >= 0)
                    {
                        break;
                    }

                    for (int rackIdxToCheck = rackSize - 1; rackIdxToCheck >= 0; --rackIdxToCheck)
                    {
                        Elements.ITileProxy tileToAdd = _rack.GetTileAtPosition(rackIdxToCheck);
                        char letterToAdd = tileToAdd.Letter;
                        if (IsTileInBestWord(tileToAdd.Id) == false && letterToAdd == rackLetter)
                        {
                            _bestWordFound.Add(new PlayData(0, 0, tileToAdd.Id, letterToAdd));
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds _playingLetter with only the squares the word newly covers, since tiles already
        /// on the board belong to the word but not to the play. It then asks the engine, in the
        /// standard representation, whether that play is legal, and switches back afterwards.
        /// </summary>
        bool PlaceWordOnBoard(List<Tile> wordToPlace, int firstLetterCol, int firstLetterRow, Orientation wordDirection)
        {
            if (this.IsLogEnabled() == true)
            {
                // Logs unless the word is horizontal, or vertical on a standard board.
                if (wordDirection != Orientation.horizontal && (wordDirection != Orientation.vertical || _board.GetBoardRepresentation() != BoardRepresentation.Standard))
                    this.LogAssert("PlayerAI::Think(), started with an inverted board.");
            }

            ResetPlayingLetters();
            int colIncrement = 0, rowIncrement = 0;
            if (wordDirection == Orientation.horizontal)
            {
                colIncrement = 1;
            }
            else
            {
                rowIncrement = 1;
            }

            int curLetterCol = firstLetterCol, curLetterRow = firstLetterRow;
            for (int letterIdx = 0; letterIdx < wordToPlace.Count; ++letterIdx)
            {
                Tile currentTile = wordToPlace[letterIdx];
                if (_board.HasTileAt(new Point(curLetterCol, curLetterRow)) == false)
                {
                    _playingLetter.Add(new PlayData(curLetterCol, curLetterRow, currentTile.Id, currentTile.Letter));
                }

                curLetterCol += colIncrement;
                curLetterRow += rowIncrement;
            }

            bool needsReinversion = _board.GetBoardRepresentation() == BoardRepresentation.Inverted;
            if (needsReinversion == true)
            {
                _board.SwitchBoardRepresentation(_playingLetter);
            }
            bool canPlaceThisWord = (Singleton<EngineAPI>.Instance.GetPlayErrorType(_playingLetter, _board) == ValidationError.noError);
            if (needsReinversion == true)
            {
                _board.SwitchBoardRepresentation(_playingLetter);
            }
            return canPlaceThisWord;
        }

        void ResetPlayingLetters()
        {
            _playingLetter.Clear();
        }

        /// <summary>
        /// A found word is required in all cases. Best-word requests accept it whenever one exists;
        /// otherwise it is accepted if score plus leave is at least 4, or the leave is at least 0,
        /// or TilesLeft is below 7.
        /// </summary>
        bool CanPlaceAWordOnBoard()
        {
            bool canPlaceWord = IsBestWordWanted() || (_bestWordFoundScore + _bestWordFoundRackEvaluatorScore >= MINIMUM_AI_WORD_SCORE_TO_PLAY
                    || _bestWordFoundRackEvaluatorScore >= MINIMUM_AI_RACK_EVALUATOR_SCORE_TO_PLAY || Singleton<EngineAPI>.Instance.TilesLeft < 7);
            return _bestWordFound.Count > 0 && canPlaceWord;
        }

        bool IsCheatWordWanted()
        {
            return (_requestType == AIRequestTypes.CheatWord);
        }

        /// <summary>
        /// Teacher, best-word and precompute requests all search without difficulty caps.
        /// </summary>
        bool IsBestWordWanted()
        {
            return (_requestType == AIRequestTypes.Teacher || _requestType == AIRequestTypes.BestWord || _requestType == AIRequestTypes.PreComputing);
        }

        /// <summary>
        /// Lets SelectLettersToExchange avoid choosing one tile twice.
        /// </summary>
        bool IsTileInBestWord(int tileId)
        {
            PlayData data = _bestWordFound.Find((playData) => { return playData.TileId == tileId; });
            return data != null;
        }

        /// <summary>
        /// Sets every occupied square of the engine board on the AI board; squares empty on the
        /// engine board are not cleared here.
        /// </summary>
        void CopyBoard(IBoardProxy board)
        {
            for (int col = 0; col < 15; col++)
            {
                for (int row = 0; row < 15; row++)
                {
                    Point curPos = new Point(col, row);
                    if (board.HasTileAt(curPos) == true)
                    {
                        ITileProxy tileProxy = board.GetTileProxy(curPos);
                        //Note: We disregard the proxy ID in instance to make it consistent with the game logic.
                        PlayData playData = new PlayData((int)col, (int)row, tileProxy.Id, tileProxy.Letter);
                        _board.SetTileOnBoard(playData);
                    }
                }
            }
        }

		#region Player/AI normal mode flow / Master class methods

		/// <summary>
		/// Queues a move for FindAIMove to replay in order.
		/// </summary>
		public void AddMove(Move move)
		{
			if (_disposed)
				throw new ObjectDisposedException(this.GetType().Name);

			_movesList.Add(move);
		}

		/// <summary>
		/// Drops queued moves so the next FindAIMove searches instead of replaying.
		/// </summary>
		public void StartNormalMode()
		{
			if (_disposed)
				throw new ObjectDisposedException(this.GetType().Name);

			_movesList.Clear();
			_movesCounter = 0;
		}
		#endregion
	}
}
