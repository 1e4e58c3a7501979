/*
 * Connects the game's signals to one AI player instance. Construction subscribes handlers to AI,
 * engine and cheat signals, then builds the AI, loading level parameters only in masters mode.
 * Shutdown removes the same listeners and shuts the AI down. Engine events keep the AI's
 * cross-checks and rack current and precompute a best word on a local player's turn. Moves the AI
 * finds come back as signals and are forwarded to the engine for validation. UI calls ask for
 * teacher words and best-word hints, charging the user's allowance when a hint is used.
 */
using System.Collections.Generic;
using System;

namespace Game
{
    public class AIController
    {
        /// <summary>
        /// The default constructor builds a non-masters controller, whose AI receives no level
        /// info.
        /// </summary>
        public AIController()
        {
            _isMastersEdition = false;
            Init();
        }

        public AIController(Utils.MatchMode mode)
        {
            // Only gameModeMasterEdition enables the level-driven AI; every other mode takes the
            // plain branch in Init.
            _isMastersEdition = Utils.MatchMode.gameModeMasterEdition == mode;
            Init();
        }

        public AI.IAIBase PlayerAI { get { return _playerAI; } }

        /// <summary>
        /// Registers listeners, then creates the AI and configures it, and calls its Init last so
        /// the level info is already set. It always returns true.
        /// </summary>
        bool Init()
        {
            _stringManager = cyteria.bellevo.framework.GlobalContext.Get().GetInstance<cyteria.bellevo.framework.IStringManager>();

            // Register for engine signals
            Engine.EngineSignals engineSignals = cyteria.bellevo.framework.Singleton<Engine.EngineSignals>.Instance;

            Engine.AISignals aiSignals = cyteria.bellevo.framework.Singleton<Engine.AISignals>.Instance;
            aiSignals.AIFindMove.AddListener(OnAIFindMove);
            aiSignals.UseBestWord.AddListener(OnUseBestWord);
            aiSignals.AIWordFound.AddListener(OnAIWordFound);
            aiSignals.AIPassFound.AddListener(OnAIPassFound);
            aiSignals.AIExchangeFound.AddListener(OnAIExchangeFound);

            engineSignals.ChangeTurnDataCompleted.AddListener(OnChangeTurnDataCompleted);
            engineSignals.FillAllRacksCompleted.AddListener(OnFillAllRacksCompleted);
            engineSignals.ExecuteMove.AddListener(OnExecuteMove);

            cyteria.bellevo.framework.Singleton<CheatsSignals>.Instance.CheatBestWord.AddListener(OnCheatsBestWord);

            Engine.EngineAPI engineApi = cyteria.bellevo.framework.Singleton<Engine.EngineAPI>.Instance;
            if (_isMastersEdition)
            {
                // Both branches build the AI with the match language. Only masters mode also hands
                // over the engine dictionary and the level parameters.
                _playerAI = new AI.PlayerAI(engineApi.MatchLanguage);
                _playerAI.SetDictionary(engineApi.Dictionary);
                AI.LevelInfo info = new AI.LevelInfo();
                LevelLoader loader = engineApi.Match.LevelInfo;
                // Each level parameter is written by ref into the LevelInfo fields before
                // SetLevelInfo. The MatchAnyWordFilter key feeds the MatchAll flag that WordFilter
                // reads.
                loader.GetParam<string>("WordFilters", ref info.Filters);
                loader.GetParam<int>("WordFilterMultiplier", ref info.WordMultiplier);
                loader.GetParam<int>("DefaultWordMultiplier", ref info.UnMatchedMultiplier);
                loader.GetParam<bool>("MatchAnyWordFilter", ref info.MatchAll);
                loader.GetParam<int>("AISetting", ref info.AIDifficulty);
                loader.GetParam<bool>("BenjaminMode", ref info.BenjaminMode);
                _playerAI.SetLevelInfo(info);
            }
            else
            {
                _playerAI = new AI.PlayerAI(engineApi.MatchLanguage);
            }
            _playerAI.Init();

            return true;
        }

        /// <summary>
        /// Removes exactly the listeners Init added. Afterwards _playerAI is null, so handlers that
        /// null-check it do nothing.
        /// </summary>
        public bool Shutdown()
        {
            // Unregister for engine signals
            Engine.EngineSignals engineSignals = cyteria.bellevo.framework.Singleton<Engine.EngineSignals>.Instance;

            Engine.AISignals aiSignals = cyteria.bellevo.framework.Singleton<Engine.AISignals>.Instance;
            aiSignals.AIFindMove.RemoveListener(OnAIFindMove);
            aiSignals.UseBestWord.RemoveListener(OnUseBestWord);
            aiSignals.AIWordFound.RemoveListener(OnAIWordFound);
            aiSignals.AIPassFound.RemoveListener(OnAIPassFound);
            aiSignals.AIExchangeFound.RemoveListener(OnAIExchangeFound);

            engineSignals.ChangeTurnDataCompleted.RemoveListener(OnChangeTurnDataCompleted);
            engineSignals.FillAllRacksCompleted.RemoveListener(OnFillAllRacksCompleted);
            engineSignals.ExecuteMove.RemoveListener(OnExecuteMove);

            cyteria.bellevo.framework.Singleton<CheatsSignals>.Instance.CheatBestWord.RemoveListener(OnCheatsBestWord);

            if (null != _playerAI)
            {
                _playerAI.Shutdown();
                _playerAI = null;
            }
            return true;
        }

        public void ForceEndThinking()
        {
            if (_playerAI != null)
            {
                _playerAI.ForceEndThinking();
            }
        }

        // --------------------------------------------------------
        // Calls from Game
        // --------------------------------------------------------
        public void OnAIFindMove()
        {
            if (null != _playerAI)
            {
                _playerAI.FindAIMove();
            }
        }

        /// <summary>
        /// A hint is charged only when a best word is already known, for example one precomputed at
        /// turn change. In that case the user's count drops by one, they are flagged as using it,
        /// and the match is told. A search is requested in either case.
        /// </summary>
        public void OnUseBestWord()
        {
            ScrabbleMatch match = cyteria.bellevo.framework.Singleton<MatchSessionManager>.Instance.CurrentMatch;
            if (null != match)
            {
                if (HasFoundBestWord())
                {
                    ScrabbleUser user = match.CurrentUser;
                    user.DecreaseNbrBestWord();
                    user.IsUsingBestWord = true;
                    match.BestWordIsUsed();
                }
                FindBestWord();
            }
        }

        /// <summary>
        /// A limit equal to INITIAL_BEST_WORD_LIMIT (9999) runs the ordinary best-word search. Any
        /// other value is passed as a cap to the cheat search.
        /// </summary>
        void OnCheatsBestWord(int bestWordLimit)
        {
            if (_playerAI != null)
            {
                if (bestWordLimit == INITIAL_BEST_WORD_LIMIT)
                {
                    FindBestWord();
                }
                else
                {
                    _playerAI.FindCheatBestWord(bestWordLimit);
                }
            }
        }

        // --------------------------------------------------------
        // Event from Game
        // --------------------------------------------------------
        public void OnChangeTurnDataCompleted()
        {
            // Stops any search still running before the board and rack data it relies on are
            // refreshed.
            if (_playerAI.IsThinking)
            {
                _playerAI.ForceEndThinking();
            }

            Engine.Move lastMove = ScrabblePlayerHelper.GetLastMove();
            // Only play moves place tiles, so cross-checks are updated only for them. Exchanges
            // and passes just refresh the rack below.
            if (lastMove != null && lastMove.Type == Engine.MoveType.play)
            {
                // Copies the tiles of the last move into a new list before handing them to the AI.
                List<Elements.PlayData> playDataList = new List<Elements.PlayData>();
                foreach (Elements.PlayData iter in lastMove.PlayDataList)
                {
                    playDataList.Add(iter);
                }
                _playerAI.UpdateCrossChecks(playDataList);
            }
            _playerAI.UpdateRack();
            Engine.EngineAPI engineApi = cyteria.bellevo.framework.Singleton<Engine.EngineAPI>.Instance;
            Engine.IPlayerProxy currentPlayer = engineApi.CurrentPlayer;
            // A best word is precomputed only on a local player's turn, which lets OnUseBestWord
            // find it already available.
            if (null != currentPlayer && currentPlayer.PlayerType == Engine.PlayerType.playerTypeLocal)
            {
                _playerAI.PreComputeBestWord();
            }
        }

        public void OnFillAllRacksCompleted()
        {
            if (null != _playerAI)
            {
                _playerAI.UpdateRack();
            }
        }

        /// <summary>
        /// In masters mode, feeds the strength meter with each play the current local player makes,
        /// provided it places at least one tile.
        /// </summary>
        public void OnExecuteMove()
        {
            Engine.EngineAPI engineApi = cyteria.bellevo.framework.Singleton<Engine.EngineAPI>.Instance;
            Engine.Move lastMove = engineApi.CurrentMove;
            if (_isMastersEdition
                && null != lastMove
                && lastMove.PlayerId == engineApi.CurrentLocalPlayerId
                && lastMove.Type == Engine.MoveType.play)
            {
                List<Elements.PlayData> playDataList = new List<Elements.PlayData>();
                foreach (Elements.PlayData iter in lastMove.PlayDataList)
                {
                    playDataList.Add(iter);
                }
                if (!playDataList.Empty())
                {
                    _playerAI.UpdateStrengthMeter(playDataList);
                }
            }
        }

        // --------------------------------------------------------
        // Event from UIs
        // --------------------------------------------------------
        public void TeacherCall()
        {
            if (null != _playerAI)
            {
                _playerAI.FindTeacherWord();
            }
        }

        public void HeatMapCall()
        {
            if (_isMastersEdition)
            {
            }
        }

        /// <summary>
        /// Returns false when no AI exists, for example after Shutdown.
        /// </summary>
        public bool HasFoundBestWord()
        {
            return null != _playerAI ? _playerAI.HasFoundBestWord : false;
        }

        public int GetBestWordFoundScore()
        {
            int score = 0;
            if (null != _playerAI)
            {
                score = _playerAI.BestWordFoundScore;
            }
            return score;
        }

        /// <summary>
        /// Handles three cases. A user already using the best word this turn gets another search at
        /// no cost. A user with hints left goes through the UseBestWord signal, which reaches
        /// OnUseBestWord. Anyone else sees a popup with the localized no-hints text.
        /// </summary>
        public void BestWordCommand()
        {
            ScrabbleMatch match = cyteria.bellevo.framework.Singleton<MatchSessionManager>.Instance.CurrentMatch;
            if (null != match)
            {
                ScrabbleUser user = match.CurrentUser;
                if (user.IsUsingBestWord)
                {
                    FindBestWord();
                }
                else if (user.BestWordLeft > 0)
                {
                    // Posts the signal instead of calling OnUseBestWord directly, so every
                    // listener on UseBestWord runs.
                    cyteria.bellevo.framework.Singleton<Engine.AISignals>.Instance.UseBestWord.Post();
                }
                else
                {
                    string title = _stringManager.Localize("GSCNPP_TXT_BSTWRD_TTL_STRID");
                    string message = _stringManager.Localize("GSCNPP_TXT_BSTWRD_MSGX_STRID");
                    string close = _stringManager.Localize("OPTNS_BTN_CLS_STRID");
                    PopupDlgView.Create(title, message, close, true, UnityEngine.TextAnchor.MiddleCenter, false, false);
                }
            }
        }

        void FindBestWord()
        {
            if (null != _playerAI)
            {
                _playerAI.FindBestWord();
            }
        }

        // --------------------------------------------------------
        // Signals from PlayerAI
        // --------------------------------------------------------
        private void OnAIWordFound(IList<Elements.PlayData> aiWordData)
        {
            // Hands the AI's chosen tiles to the engine as a play, so the engine validates AI
            // moves the same way it validates any other move.
            cyteria.bellevo.framework.Singleton<Engine.EngineAPI>.Instance.ValidateMove(Engine.MoveType.play, aiWordData);
        }

        private void OnAIExchangeFound(IList<Elements.PlayData> exchangeWordData)
        {
            cyteria.bellevo.framework.Singleton<Engine.EngineAPI>.Instance.ValidateMove(Engine.MoveType.exchange, exchangeWordData);
        }

        private void OnAIPassFound()
        {
            // A pass carries no tile data, so null is sent as the move list.
            cyteria.bellevo.framework.Singleton<Engine.EngineAPI>.Instance.ValidateMove(Engine.MoveType.pass, null);
        }

        // --------------------------------------------------------
        public const int INITIAL_BEST_WORD_LIMIT = 9999;
        // --------------------------------------------------------
        private AI.IAIBase _playerAI = null;
        /// <summary>
        /// Set once in a constructor before Init runs. It controls whether level info is loaded and
        /// whether the strength meter is updated.
        /// </summary>
        private bool _isMastersEdition = false;

        private cyteria.bellevo.framework.IStringManager _stringManager;
    }
}
