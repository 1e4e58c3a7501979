/*
 * Holds one shared instance of named signals, grouped by match phase, that engine classes post and
 * listeners subscribe to. Each field is a readonly strange Signal created once with the singleton;
 * its type argument, if any, is the payload handed to listeners. The document's local classes post
 * several of them in a fixed order. The move validator posts MoveValid then ExecuteMove for
 * accepted moves. It posts GeneralValidationError then WordNotInDictionary for rejected words. The
 * final score calculator posts GameEndUpdateCompleted.
 */
using cyteria.bellevo.framework;
using Elements;
using System;
using System.Collections.Generic;
using strange.extensions.signal.impl;
using Utils;
using Widgets;
using Tile = Widgets.Tile;

namespace Engine
{
    // These signals are for information required at this level of the application
    public class EngineSignals : Singleton<EngineSignals>
    {
        #region Game
        public readonly Signal< bool > TeacherAnimationRunning = new Signal<bool>();
        /// <summary>
        /// LocalFinalScoreCalculator posts this after the end-of-match score changes, or at once
        /// when the match setup mode is not the default one.
        /// </summary>
        public readonly Signal GameEndUpdateCompleted = new Signal();
        public readonly Signal UpdateStatsGameReady = new Signal();
        /// <summary>
        /// Listeners receive the EndGameCondition value as the payload.
        /// </summary>
        public readonly Signal< EndGameCondition > GameEndDataCompleted = new Signal<EndGameCondition>();

        #endregion

        #region Validation
        /// <summary>
        /// LocalMoveValidator posts this right after MoveValid in the same frame, so MoveValid
        /// listeners have already run when ExecuteMove listeners run.
        /// </summary>
        public readonly Signal ExecuteMove = new Signal();
        /// <summary>
        /// The payload is the list of words that failed the dictionary check; it follows
        /// GeneralValidationError.
        /// </summary>
        public readonly Signal< List<ScrabbleWord> > WordNotInDictionary = new Signal< List<ScrabbleWord> >();
        public readonly Signal< Move > ValidationAbortedOnRequestFailed = new Signal< Move >();
        public readonly Signal ValidationCancelledByUser = new Signal();
        public readonly Signal StartPremoveValidation = new Signal();
        public readonly Signal StartMoveValidation = new Signal();
        public readonly Signal OnlineMoveValidationAccepted = new Signal();
        /// <summary>
        /// Posted by LocalMoveValidator for any move type its switch does not name.
        /// </summary>
        public readonly Signal MoveTypeInvalid = new Signal();
        public readonly Signal NotEnoughTilesInBagToExchange = new Signal();
        public readonly Signal MustValidateTiles = new Signal();
        public readonly Signal MoveValid = new Signal();
        public readonly Signal ValidationEnded = new Signal();
        #endregion

        #region Move player
        /// <summary>
        /// Unlike the neighbouring completion signals, this one carries an int payload.
        /// </summary>
        public readonly Signal< int > FillRackCompleted = new Signal<int>();
        public readonly Signal FillAllRacksCompleted = new Signal();
        public readonly Signal MoveStored = new Signal();
        public readonly Signal PassMoveCompleted = new Signal();
        public readonly Signal ExchangeTileMoveCompleted = new Signal();
        public readonly Signal PlayMoveCompleted = new Signal();
        public readonly Signal< bool > NudgeForfeitCompleted = new Signal<bool>();
        public readonly Signal< bool > ResignMoveCompleted = new Signal<bool>();
        public readonly Signal NudgeMoveCompleted = new Signal();
        public readonly Signal ForfeitMove = new Signal();
        public readonly Signal ResignMove = new Signal();
        public readonly Signal CancelResignMove = new Signal();
        public readonly Signal AbandonCurrentMatch = new Signal();
        #endregion

        #region Handle next player to start their turn
        public readonly Signal MatchInitCompleted = new Signal();
        public readonly Signal PrepareTeacher = new Signal();
        public readonly Signal< bool > TeacherReady = new Signal<bool>();
        public readonly Signal WaitingForOfflineTeacherAnim = new Signal();
        public readonly Signal TeacherOfflineAnimCompleted = new Signal();
        public readonly Signal ChangeTurnDataCompleted = new Signal();
        public readonly Signal ChangeTurnAnimCompleted = new Signal();
        public readonly Signal SetEndGame = new Signal();
        #endregion

        #region Achievement
        public readonly Signal TimeIsUp = new Signal();
        public readonly Signal TurnCompleted = new Signal();
        public readonly Signal AchievementsHandled = new Signal();
        public readonly Signal HandleAchievements = new Signal();
        #endregion

        #region Animation events

        public readonly Signal ExchangeAnimCompleted = new Signal();
        public readonly Signal MoveAnimCompleted = new Signal();

        #endregion    
        #region ValidatorApi
        /// <summary>
        /// None of these rule signals carry a payload, so a listener learns which placement rule
        /// failed but not which tiles broke it.
        /// </summary>
        public readonly Signal TilesValid = new Signal();
        public readonly Signal TilesMustBeOnSameAxis = new Signal();
        public readonly Signal TilesMustFormAWord = new Signal();
        public readonly Signal FirstWordMustTouchCenter = new Signal();
        public readonly Signal FirstWordMustContainMoreThanOneLetter = new Signal();
        public readonly Signal TilesMustTouchExistingTile = new Signal();//i.e. not free floating
        public readonly Signal PlayingTilesCountInvalid = new Signal();
        public readonly Signal PlayingTilesOverlapExistingTile = new Signal();
        public readonly Signal PlayingTilesOverlapEachOther = new Signal();
        
        public readonly Signal NudgeWasMadeAfterMoveError = new Signal();
        public readonly Signal UnexpectedValidationError = new Signal();
        public readonly Signal GeneralValidationError = new Signal();
        public readonly Signal MatchAlreadyOverError = new Signal();
        #endregion
            #region Board

        public readonly Signal LocalMoveValidationComplete = new Signal();

        public readonly Signal BoardChanged = new Signal();
        /// <summary>
        /// Each board and rack signal here passes the affected Tile to its listeners.
        /// </summary>
        public readonly Signal<Tile> TilePlacedOnBoard = new Signal< Tile >();
        public readonly Signal<Tile> TileMovedFromBoard = new Signal< Tile >();
        public readonly Signal<Tile> JokerTileLetterRequired = new Signal<Tile>();
        public readonly Signal<Tile> TileMovedFromRack = new Signal< Tile >();
        public readonly Signal<Tile> TileMovedToRack = new Signal< Tile >();
        #endregion
        #region Rack

        public readonly Signal ShuffleFinished = new Signal();
        /// <summary>
        /// The payload is a list of ints handed to listeners as is.
        /// </summary>
        public readonly Signal<List<int>> RefreshTilesOrder = new Signal<List<int>>();

        #endregion
        #region TimerView

        /// <summary>
        /// The time remaining arrives as a string, not a number.
        /// </summary>
        public readonly Signal<String> UpdateServerTime = new Signal<String>();//update time remaining

        #endregion
        /// <summary>
        /// Declared outside every region; the payload is the MatchProperties of the new match.
        /// </summary>
        public readonly Signal<MatchProperties> MatchCreated = new Signal<MatchProperties>();
    }
}
