using cyteria.bellevo.framework;
using Engine;
using strange.extensions.signal.impl;
using Utils;

namespace Game
{
    // ==========================Class Declaration===============================   
    
    /// <summary>
    /// Game FSM
    /// This FSM just handles the basic match play flow - init match/ order players / rack fill/ exchange tiles. Anything else is done by the game loop.
    /// </summary>
    public class MatchFSM : StateMachine
    {
        private IDataProvider _dataProvider;
        private EngineAPI _engineApi;

        // Flags
        private bool _fillingRackFirstEntry = true;
        /// <summary>
        /// Both first entry flags are reset in Start so a restarted machine refills every rack and
        /// skips the turn advance again on its first pass.
        /// </summary>
        private bool _changingTurnFirstEntry = true;
        /// <summary>
        /// Set only by the teacher ready callback and cleared on every turn change, so it reflects
        /// the current turn alone.
        /// </summary>
        private bool _teacherReady;

#region States Definitions
        // Match
        private State _fillingRack;
        private State _changingTurn;

        // Turn
        private State _playingTurn;
        private State _endingTurn;

        private State _settingEndGame;
        private State _endingGame;
#endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Game.MatchFSM"/> class.
        /// </summary>
        public MatchFSM()
        {
        }

        /// <summary>
        /// Gets or sets the data provider.
        /// </summary>
        /// <value>The data provider.</value>
        public IDataProvider DataProvider
        {
            get
            {
                return _dataProvider;
            }

            set
            {
                _dataProvider = value;
            }
        }

        /// <summary>
        /// Determines whether the teacher needs to be shown.
        /// </summary>
        /// <value><c>true</c> if the teacher is ready to be shown; otherwise, <c>false</c>.</value>
        public bool NeedToShowTeacher
        {
            get
            {
                return _teacherReady;
            }
        }

        /// <summary>
        /// starts and resets internal endgame flags
        /// </summary>
        public override void Start()
        {
            base.Start();
            // Reset after the base start; the first entries into filling rack and changing turn
            // must run their opening branch for each new match.
            _fillingRackFirstEntry = true;
            _changingTurnFirstEntry = true;
        }

        public override void Init()
        {
            // Initialize matchFSM name
            SetName("MatchFSM");
            
            // Matches flow states
            State initMatch = AddState(InitEnter).SetName("init");

            // States are created before transitions are added, because each transition below
            // refers to these fields.
            _fillingRack = AddState(FillingRackEnter).SetName("fillingRack");
            _changingTurn = AddState(ChangingTurnEnter).SetName("changingTurn");

            _playingTurn = AddState(PlayingTurnEnter, PlayingTurnExit).SetName("playingTurn");
            _endingTurn = AddState(EndingTurnEnter).SetName("endingTurn");
            _settingEndGame = AddState(SettingEndGameEnter).SetName("settingEndGame");
            _endingGame = AddState(EndingGameEnter).SetName("endGame");
            
            // Set state's init
            InitilalState = initMatch;
            
            // Get engine singletons
            _engineApi = Singleton<Engine.EngineAPI>.Instance;

            // Setup signals and transitions between flow states
            Engine.EngineSignals engineSignals = Singleton<Engine.EngineSignals>.Instance;

            AddTransition(initMatch, _fillingRack, engineSignals.MatchInitCompleted);

            // Two signals can move filling rack to changing turn: the rack fill result and the
            // scene ready signal. Whichever fires first while in filling rack drives the move.
            AddTransition<int>(_fillingRack, _changingTurn, engineSignals.FillRackCompleted);

            AddTransition(_fillingRack, _changingTurn, Singleton<UISignals>.Instance.GameSceneIsReady);

            AddTransition(_changingTurn, _playingTurn, engineSignals.ChangeTurnAnimCompleted);
            // Changing turn can also end the game directly, skipping the playing turn state.
            AddTransition(_changingTurn, _settingEndGame, engineSignals.SetEndGame);

            // Teacher ready is a plain listener, not a transition; its handler advances the player
            // and posts the turn data signal itself.
            engineSignals.TeacherReady.AddListener(OnTeacherReady);

            // A resign and a finished move animation both lead to the ending turn state.
            AddTransition<bool>(_playingTurn, _endingTurn, engineSignals.ResignMoveCompleted);
            AddTransition(_playingTurn, _endingTurn, engineSignals.MoveAnimCompleted);

            // Achievements handled is also a listener; the handler chooses between the turn
            // completed and set end game signals, which then drive the transitions out of ending
            // turn.
            engineSignals.AchievementsHandled.AddListener(OnAchievementsHandled);

            AddTransition(_endingTurn, _fillingRack, engineSignals.TurnCompleted);
            AddTransition(_endingTurn, _settingEndGame, engineSignals.SetEndGame);

            AddTransition(_settingEndGame, _endingGame, engineSignals.GameEndUpdateCompleted);
        }

        public override void Shutdown()
        {
            // The two listeners added in Init are removed here so a shut down machine no longer
            // reacts to teacher or achievement signals.
            base.Shutdown();
            Engine.EngineSignals engineSignals = Singleton<Engine.EngineSignals>.Instance;
            engineSignals.TeacherReady.RemoveListener(OnTeacherReady);
            engineSignals.AchievementsHandled.RemoveListener(OnAchievementsHandled);
        }

        private void InitEnter()
        {
            // This function never gets called because the framework doesn't do interim transition. It is directly moving to filling rack state.
        }

        private void FillingRackEnter()
        {
            if (_fillingRackFirstEntry)
            {
                // The flag is cleared before refilling so a re-entry triggered during the refill
                // takes the single rack path.
                _fillingRackFirstEntry = false;
                // First entry fills every player's rack; later entries only top up the current
                // player's rack from the bag.
                _dataProvider.RefillAllRacks();
            }
            else
            {
                _dataProvider.RefillRackFromBag(_dataProvider.CurrentPlayerId);
            }
        }

        private void ChangingTurnEnter()
        {
            // Cleared before deciding, so a turn without a teacher never shows the previous turn's
            // teacher.
            _teacherReady = false;
            
            // The first turn change of a match does not advance the player, so the opening player
            // keeps the first turn.
            if (_changingTurnFirstEntry == false)
            {
                if(IsOfflineTeacherNeeded())
                {
                    // When the teacher is prepared the player is not advanced here; that happens
                    // in the teacher ready handler once the teacher responds.
                    Engine.EngineSignals.Instance.PrepareTeacher.Post ();
                }
                else
                {
                    // Teacher is not available. Move to next player.
                    _dataProvider.IncreaseCurrentPlayer();
                    // Advance the player before posting, so listeners to the turn data signal see
                    // the new current player.
                    Engine.EngineSignals.Instance.ChangeTurnDataCompleted.Post();
                }
            }
            else
            {
                _changingTurnFirstEntry = false;
                Engine.EngineSignals.Instance.ChangeTurnDataCompleted.Post();
            }
        }

        private void OnTeacherReady(bool isReady)
        {
            _teacherReady = isReady;
            // The player advances whether or not the teacher is ready, so the turn always moves on
            // after preparing the teacher.
            _dataProvider.IncreaseCurrentPlayer();

            Engine.EngineSignals.Instance.ChangeTurnDataCompleted.Post();
        }
        
        private bool IsOfflineTeacherNeeded()
        {
            // Assumes a current match exists; a null match throws here.
            ScrabbleUser scrabbleUser = Singleton<MatchSessionManager>.Instance.CurrentMatch.CurrentUser;
                                                                               
            // All four must hold: teacher enabled, not an online mode, the current player is
            // local, and the user has not already played the best word.
            if(_dataProvider.IsTeacherEnabled                                &&
               Utils.ScrabbleUtils.IsOnlineMatchMode(_dataProvider.MatchMode)  == false &&
               _dataProvider.GetPlayer(_dataProvider.CurrentPlayerId).PlayerType == Engine.PlayerType.playerTypeLocal && 
               scrabbleUser.HasPlayedBestWord == false)// should not be annoying
            {
                // Before onboarding is done, the teacher is only offered after a last move that
                // exists and is not a tile exchange.
                if(Singleton<OnboardingManager>.Instance.IsOnboardingDone || 
                   (Singleton<MatchSessionManager>.Instance.CurrentMatch.LastMove != null && 
                   Singleton<MatchSessionManager>.Instance.CurrentMatch.LastMove.Type != Engine.MoveType.exchange))
                {   
                    // Don't show bestword teacher animation for player 1 if he exchange tiles and there is more than 1 move available
                    if (_engineApi.Moves.Empty() == false)// No moves are available, don't show 
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }
        
        private void PlayingTurnEnter()
        {
            Engine.Player player = _dataProvider.GetPlayer(_dataProvider.CurrentPlayerId);

            // Without a current player the state does nothing and waits for another signal.
            if(player == null)
            {
                return;
            }
            
            Engine.PlayerType playerType = player.PlayerType;

            // Ask AI to play if its an AI turn
            if (playerType >= Engine.PlayerType.playerTypeAIEasy && playerType <= Engine.PlayerType.playerTypeAIHard 
                || playerType >= Engine.PlayerType.playerTypeAIDaySim && playerType <= Engine.PlayerType.playerTypeAIWindow)
            {
                // Pause the timer while the AI moves
                if(_engineApi.Match.MatchMode == MatchMode.gameModeMasterEdition && _engineApi.Match.MatchTimer != null)
                {
                    // The match timer only runs during a human turn in this mode; it is stopped
                    // for the AI turn and restarted when a human turn begins.
                    _engineApi.Match.MatchTimer.Stop();
                }
                
                bool isAIOpponent = false; 
                if(_engineApi.MatchMode == MatchMode.gameModeMasterEdition)
                {
                    // In this mode whether the AI plays comes from the level parameter; if the
                    // parameter is absent the value stays false and the AI passes.
                    _engineApi.Match.LevelInfo.GetParam<bool>("AIOpponent", ref isAIOpponent);

                    if(_engineApi.Match.MatchData.FreeExchangeUsed == true)
                    {
                        _engineApi.Match.MatchData.FreeExchangeUsed = false;
                        
                        //Increasing match turns allowed by 1, so that the player gets one more turn at end of the match
                        // The AI should not get an extra turn after Player used free exchange
                        int count = _engineApi.Match.MatchTurnLimit;
                        // A turn limit of zero or below means unlimited turns, so it is left
                        // unchanged.
                        if(count > 0) // '<=0' indicates infinite turns, so not increasing this value
                        {
                            // One extra turn is added so the player gets back the turn used by the
                            // free exchange.
                            ++count;
                            _engineApi.Match.MatchTurnLimit = count;
                        }
                        
                        // AI should not play when player is doing a free exchange or force pass
                        isAIOpponent = false;
                    }
                    
                    if(_engineApi.Match.MatchData.ForcePassUsed == true)
                    {
                        _engineApi.Match.MatchData.ForcePassUsed = false;
                        
                        // AI should not play when player is doing a free exchange or force pass
                        isAIOpponent = false;
                    }
                }
                else
                {
                    // Outside this mode an AI player always searches for a move.
                    isAIOpponent = true;
                }
                    
                if(isAIOpponent)
                {
                    Engine.AISignals.Instance.AIFindMove.Post();
                }
                else
                {
                    // Posting a found pass instead of searching makes the AI give up its turn.
                    Engine.AISignals.Instance.AIPassFound.Post();
                }
            }
            else
            {
                if(_engineApi.Match.MatchMode == MatchMode.gameModeMasterEdition && _engineApi.Match.MatchTimer != null)
                {
                    _engineApi.Match.MatchTimer.Start();
                }
                
                Game.GameSignals.Instance.PlayingStateEnter.Post();
            }
        }

        private void PlayingTurnExit()
        {
            // Checked before the lookup because the exit can run while no current player is set.
            if(_dataProvider.CurrentPlayerId == null)
            {
                return;
            }

            Engine.Player player = _dataProvider.GetPlayer(_dataProvider.CurrentPlayerId);

            if(player == null)
            {
                return;
            }

            Engine.PlayerType playerType = player.PlayerType;

            // Negation of the AI type test in the enter handler; only human turns post the exit
            // signal, matching the human only enter signal.
            if((playerType >= Engine.PlayerType.playerTypeAIEasy && playerType <= Engine.PlayerType.playerTypeAIHard) == false &&
               ((playerType >= Engine.PlayerType.playerTypeAIDaySim && playerType <= Engine.PlayerType.playerTypeAIWindow) == false))
            {            
                Game.GameSignals.Instance.PlayingStateExit.Post();
            }
        }

        private void EndingTurnEnter()
        {
            // Achievements are handled before the end condition is checked; the reply arrives
            // through the achievements handled listener.
            Engine.EngineSignals.Instance.HandleAchievements.Post();
        }

        private void OnAchievementsHandled()
        {
            // Any end condition other than not ended ends the game instead of refilling racks.
            if(_dataProvider.GetEndGameCondition() == Engine.EndGameCondition.notEnded)
            {
                Engine.EngineSignals.Instance.TurnCompleted.Post();
            }
            else
            {
                Engine.EngineSignals.Instance.SetEndGame.Post();
            }
        }

        private void SettingEndGameEnter()
        {
            if(_dataProvider.GetEndGameCondition() == Engine.EndGameCondition.resignTurbo)
            {
            	// The final score of the resignTurbo winner must show they won [NIM-207491]
                // so skip auto arrangement and by pass CalculateFinalScoreMoveCompleted()
                Engine.EngineSignals.Instance.GameEndUpdateCompleted.Post();
            }
            else
            {
                // The transition to the end game state waits for the end update completed signal
                // after the final score work.
                _dataProvider.CalculateFinalScore();
            }
        }

        private void EndingGameEnter()
        {
            // The end condition is read again here and passed on with the final signal.
            Engine.EngineSignals.Instance.GameEndDataCompleted.Post<EndGameCondition>(_dataProvider.GetEndGameCondition());
        }
    }


}
