using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;
using Elements;
using Engine;
using Game;
using Game.Extensions;
using Network;
using UI;
using Utils;

/// <summary>
/// The game screen: board, rack, player cards and HUD buttons of the current match. It attaches
/// GameWindowState to its handler when a new match enters the engine, links the board and rack
/// widgets to the engine data, runs the turn-change and achievements steps and the offline
/// teacher, opens the in-game popups and sends the player's moves to the engine.
/// </summary>
public class GameWindowView : ModalView, ILoggable
{
    private const string BagCountPath = "Header/BagCount";

    private TurnChangeHandlerFSM _turnChangeHandlerFSM;
    private AchievementsHandlerFSM _achievementsHandlerFSM;
    private TeacherAnimationController _teacherAnimationController;
    private TileValidatingErrorHandling _tileValidatingErrorHandling;

    /// <summary>
    /// The engine match the window state is attached to; a different one means a new match.
    /// </summary>
    private Engine.Match _attachedMatch;
    private Move _teacherMove;
    private bool _playersUpdateLocked;
    private bool _getReadyWasPlayed;

    public override string PrefabName
    {
        get { return "Game/GameWindow"; }
    }

    public override string ParentName
    {
        get { return UIUtils.CenterPanelContainerPath; }
    }

    public GameWindowHandler Handler
    {
        get { return ViewHandler as GameWindowHandler; }
    }

    public Engine.Match Match
    {
        get { return Singleton<EngineAPI>.Instance.Match; }
    }

    private ScrabbleMatch CurrentMatch
    {
        get { return Singleton<MatchSessionManager>.Instance.CurrentMatch; }
    }

    /// <summary>
    /// Player names in match order, so a player's index picks its name.
    /// </summary>
    public IList<string> PlayerNames
    {
        get
        {
            var match = CurrentMatch;
            if (match == null)
            {
                return new List<string>();
            }
            // Ordered by Index, so the list matches the players' indexes and not the order of
            // Users.
            return match.Users.OrderBy(user => user.Index).Select(user => user.OnlinePlayerName(match)).ToList();
        }
    }

    /// <summary>
    /// Hides the rack tiles, e.g. while the device is passed to the next player.
    /// </summary>
    public bool ShowRackContent
    {
        set { Handler.Rack.gameObject.SetActive(value); }
    }

    /// <summary>
    /// Tiles shown as left in the bag.
    /// </summary>
    public int BagCount { get; private set; }

    /// <summary>
    /// True once the get-ready intro of the current match has finished.
    /// </summary>
    public bool GetReadyWasPlayed
    {
        get { return _getReadyWasPlayed; }
    }

    public bool IsGetReadyInProgress
    {
        get { return ViewManager.Instance.GetWindow("GetReady") is GetReadyView; }
    }

    #region Life cycle

    public override void OnCreate()
    {
        base.OnCreate();

        _turnChangeHandlerFSM = new TurnChangeHandlerFSM(this);
        _turnChangeHandlerFSM.Init();
        _achievementsHandlerFSM = new AchievementsHandlerFSM();
        _achievementsHandlerFSM.Init();

        _teacherAnimationController = new TeacherAnimationController();
        _teacherAnimationController.OnTeacherFeedback = OnTeacherFeedback;
        _teacherAnimationController.OnShowTeacherWord = OnShowTeacherWord;
        _teacherAnimationController.OnShowScoreDifferential = OnShowScoreDifferential;
        _teacherAnimationController.OnAnimationEnded = OnTeacherAnimationEnded;
        _tileValidatingErrorHandling = GlobalContext.Get().NewInstance<TileValidatingErrorHandling>();
        _tileValidatingErrorHandling.Init();

        var uiSignals = Singleton<UISignals>.Instance;
        uiSignals.GameWindow.AddListener(OnGameWindow);
        uiSignals.NewGamePresentationComplete.AddListener(OnNewGamePresentationComplete);

        var gameSignals = Singleton<GameSignals>.Instance;
        gameSignals.EnteringGameScene.AddListener(OnEnteringGameScene);
        gameSignals.ResetGrayGameScene.AddListener(OnResetGrayGameScene);

        var engineSignals = Singleton<EngineSignals>.Instance;
        engineSignals.JokerTileLetterRequired.AddListener(OnJokerTileLetterRequired);
        engineSignals.ChangeTurnDataCompleted.AddListener(OnChangeTurnDataCompleted);
        engineSignals.HandleAchievements.AddListener(OnHandleAchievements);
        engineSignals.PrepareTeacher.AddListener(OnPrepareTeacher);
        engineSignals.WaitingForOfflineTeacherAnim.AddListener(OnWaitingForOfflineTeacherAnim);

        var aiSignals = Singleton<AISignals>.Instance;
        aiSignals.AITeacherWordFound.AddListener(OnTeacherWordFound);
        aiSignals.AIBestWordFound.AddListener(OnBestWordFound);

        Handler.bestWordAnimation.OnComplete.AddListener(OnBestWordAnimationComplete);
        UpdateBagCount(0);
    }

    public override void OnDestroy()
    {
        var uiSignals = Singleton<UISignals>.Instance;
        uiSignals.GameWindow.RemoveListener(OnGameWindow);
        uiSignals.NewGamePresentationComplete.RemoveListener(OnNewGamePresentationComplete);

        var gameSignals = Singleton<GameSignals>.Instance;
        gameSignals.EnteringGameScene.RemoveListener(OnEnteringGameScene);
        gameSignals.ResetGrayGameScene.RemoveListener(OnResetGrayGameScene);

        var engineSignals = Singleton<EngineSignals>.Instance;
        engineSignals.JokerTileLetterRequired.RemoveListener(OnJokerTileLetterRequired);
        engineSignals.ChangeTurnDataCompleted.RemoveListener(OnChangeTurnDataCompleted);
        engineSignals.HandleAchievements.RemoveListener(OnHandleAchievements);
        engineSignals.PrepareTeacher.RemoveListener(OnPrepareTeacher);
        engineSignals.WaitingForOfflineTeacherAnim.RemoveListener(OnWaitingForOfflineTeacherAnim);

        var aiSignals = Singleton<AISignals>.Instance;
        aiSignals.AITeacherWordFound.RemoveListener(OnTeacherWordFound);
        aiSignals.AIBestWordFound.RemoveListener(OnBestWordFound);

        Handler.bestWordAnimation.OnComplete.RemoveListener(OnBestWordAnimationComplete);

        _turnChangeHandlerFSM.Shutdown();
        _achievementsHandlerFSM.Shutdown();
        _teacherAnimationController.Shutdown();
        _tileValidatingErrorHandling.Shutdown();

        // The window state is detached only when a match was attached; the field is cleared so
        // nothing stays attached after destruction.
        if (_attachedMatch != null)
        {
            GameWindowState.Instance.Detach();
            _attachedMatch = null;
        }

        base.OnDestroy();
    }

    #endregion

    #region Entering a match

    private void OnGameWindow()
    {
        // The match session launches the queued match when the game scene is entered.
        Singleton<GameSignals>.Instance.EnteringGameScene.Post();
    }

    /// <summary>
    /// Runs after the match session has launched the queued match, before the engine's init
    /// signal goes out, so the window state hears the whole start of the match.
    /// </summary>
    private void OnEnteringGameScene()
    {
        var engine = Singleton<EngineAPI>.Instance;
        // Nothing happens when the engine has no match loaded, the session has no current match,
        // or the engine match is already attached. Entering the scene again for the same match
        // keeps the running state.
        if (!engine.IsMatchLoaded || CurrentMatch == null || engine.Match == _attachedMatch)
        {
            return;
        }

        // The previous match is detached before the new one is attached, so the window state is
        // hooked to only one match at a time.
        if (_attachedMatch != null)
        {
            GameWindowState.Instance.Detach();
        }
        _attachedMatch = engine.Match;
        // These per-match flags start over, so a finished intro, a player-card lock or a teacher
        // move never carries into the next match.
        _getReadyWasPlayed = false;
        _playersUpdateLocked = false;
        _teacherMove = null;

        Singleton<UISignals>.Instance.CloseRightPanel.Post();
        ResetTutorialMessage();
        ShowRackContent = true;

        // The board is linked before the extra board parameters are set up on it, and both board
        // and rack are linked before the window state is attached to the handler.
        Handler.Board.BoardLink = Match.MatchData.Board;
        Singleton<Events_Manager>.Instance.SetupAdditionalBoardParams(Handler.Board, Match, CurrentMatch);
        LinkRack();

        GameWindowState.Instance.Attach(Handler);
        // The player cards are shown without releasing their resources, and the list is then built
        // for this match.
        ShowPlayersList(true, false);
        Handler.PlayerPlaceholder.CreatePlayersList(true);
        UpdateBagCount(0);

        var onlineMatch = CurrentMatch as OnlineMatch;
        // A timed online match that is still waiting for the user opens the waiting dialog on top
        // of the game screen.
        if (onlineMatch != null && onlineMatch.IsTimerModeMatchAwaitingUser)
        {
            AwaitingUserDlgView.Create(onlineMatch.SpeedAsString, Match.MatchDictType);
        }

        // This goes out last, once board, rack, cards and window state are ready.
        Singleton<GameSignals>.Instance.OnGameWindowCreated.Post();
    }

    /// <summary>
    /// The rack shows the local player's tiles; in pass-and-play that is the player whose turn it
    /// is.
    /// </summary>
    private void LinkRack()
    {
        var matchData = Match.MatchData;
        var player = matchData.GetPlayer(matchData.CurrentLocalPlayerId);
        Handler.Rack.RackLink = player != null ? player.Rack : null;
    }

    private void OnNewGamePresentationComplete()
    {
        // The flag is set before the refresh so that the state chosen there sees the intro as
        // finished.
        _getReadyWasPlayed = true;
        // The screen waited in a skippable state for the intro; now the turn's state is shown.
        UpdateGameWindowState(false);
    }

    private void OnResetGrayGameScene()
    {
        Handler.GrayArea.gameObject.SetActive(false);
    }

    #endregion

    #region Updating the screen

    /// <summary>
    /// Brings board, rack, player cards, bag count and buttons up to the engine data. At the end
    /// of a turn change the next turn starts.
    /// </summary>
    public void UpdateGameWindowState(bool turnChanged)
    {
        // Popups and signals can call this after a match was left; with nothing attached or no
        // match loaded the screen is left as it is.
        if (_attachedMatch == null || !Singleton<EngineAPI>.Instance.IsMatchLoaded)
        {
            return;
        }

        Handler.Board.UpdateBoard();
        // The rack is linked again only when the local player's rack has changed, as in
        // pass-and-play after a turn.
        if (Handler.Rack.RackLink != Match.MatchData.GetPlayer(Match.MatchData.CurrentLocalPlayerId).Rack)
        {
            LinkRack();
        }
        UpdatePlayers();
        UpdateBagCount(0);

        // After a turn change the playing state is entered before ChangeTurnAnimCompleted is
        // posted, so the engine goes on only once the screen is ready for the new turn.
        if (turnChanged)
        {
            GameWindowState.Instance.EnterPlayingState();
            Singleton<EngineSignals>.Instance.ChangeTurnAnimCompleted.Post();
        }
        else
        {
            GameWindowState.Instance.RefreshVariablesAndSetState();
        }
    }

    /// <summary>
    /// Shows the tiles left in the bag plus tilesNotInBag, tiles the screen still counts as in the
    /// bag.
    /// </summary>
    public void UpdateBagCount(int tilesNotInBag)
    {
        // Tiles drawn by the engine but still shown as in the bag are added, e.g. 40 left and 7
        // not yet taken shows 47. With 0 the count is exactly the engine's.
        BagCount = Singleton<EngineAPI>.Instance.TilesLeft + tilesNotInBag;
        // Without the label only BagCount changes.
        var bagCount = GetChild<Text>(BagCountPath);
        if (bagCount != null)
        {
            bagCount.text = BagCount.ToString();
        }
    }

    public void UpdatePlayers()
    {
        // While locked the cards keep what they show until UnlockPlayersUpdate; updates asked for
        // meanwhile are dropped, not queued.
        if (!_playersUpdateLocked)
        {
            Handler.PlayerPlaceholder.UpdatePlayers();
        }
    }

    public void LockPlayersUpdate()
    {
        _playersUpdateLocked = true;
    }

    public void UnlockPlayersUpdate()
    {
        _playersUpdateLocked = false;
    }

    public void ShowPlayersList(bool show, bool releaseCards)
    {
        if (releaseCards)
        {
            Handler.PlayerPlaceholder.ReleaseResources();
        }
        Handler.PlayerPlaceholder.gameObject.SetActive(show);
    }

    public void UpdateOpponentScoreBeforeAnimation(bool onlyLastOpponent)
    {
        Handler.PlayerPlaceholder.UpdateOpponentScoreBeforeAnimation(Match.MatchData, onlyLastOpponent);
    }

    public void UpdateNetworkOpponentsScoreBeforeAnimation()
    {
        Handler.PlayerPlaceholder.UpdateNetworkOpponentsScoreBeforeAnimation(Match.MatchData);
    }

    public void HighlightPlayer(string playerId)
    {
        Handler.PlayerPlaceholder.HighlightPlayer(playerId, Match.MatchData);
    }

    /// <summary>
    /// The avatar areas of the player cards, in card order.
    /// </summary>
    public IList<RectTransform> GetPlayerBackTransforms()
    {
        var result = new List<RectTransform>();
        foreach (var playerBack in Handler.PlayerPlaceholder.PlayerBacks)
        {
            // A card without an avatar gives its own transform; an entry is null when that
            // transform is not a RectTransform.
            var avatar = playerBack.Avatar != null ? playerBack.Avatar.transform : playerBack.transform;
            result.Add(avatar as RectTransform);
        }
        return result;
    }

    public void ResetTutorialMessage()
    {
        var tutorialElements = Handler.GetComponent<TutorialElementsHolder>();
        if (tutorialElements != null)
        {
            tutorialElements.SetTopBoardText(string.Empty);
            tutorialElements.SetBottomBoardText(string.Empty);
            tutorialElements.SetGreyBarIsVisible(false);
            tutorialElements.SetCrossIsVisible(false);
        }
    }

    #endregion

    #region Turn change and achievements

    private void OnChangeTurnDataCompleted()
    {
        if (_attachedMatch == null)
        {
            return;
        }

        // In pass-and-play the rack switches to the player whose turn starts.
        LinkRack();
        // Stop before Start restarts a turn change that is still running from its first step,
        // rather than running two.
        _turnChangeHandlerFSM.Stop();
        _turnChangeHandlerFSM.Start();
    }

    private void OnHandleAchievements()
    {
        // As with the turn change, a running sequence is restarted. AchievementsHandled is posted
        // only when the handler reports it has finished.
        _achievementsHandlerFSM.Stop();
        _achievementsHandlerFSM.Start(() => Singleton<EngineSignals>.Instance.AchievementsHandled.Post());
    }

    #endregion

    #region Teacher

    /// <summary>
    /// The computer looks for the best move the player could have made; the turn moves on when it
    /// answers.
    /// </summary>
    private void OnPrepareTeacher()
    {
        // The move from an earlier turn is cleared so it can't be played back for this one.
        _teacherMove = null;
        var match = CurrentMatch;
        if (match != null && match.MatchAIController != null)
        {
            match.MatchAIController.TeacherCall();
        }
        else
        {
            // Without an AI controller no answer will come, so the engine is told at once that
            // there is no teacher move and the turn isn't held up.
            Singleton<EngineSignals>.Instance.TeacherReady.Post(false);
        }
    }

    private void OnTeacherWordFound(Move teacherMove)
    {
        _teacherMove = teacherMove;
        // TeacherReady is true only when a move was found; a null answer clears the stored move.
        Singleton<EngineSignals>.Instance.TeacherReady.Post(teacherMove != null);
    }

    private void OnWaitingForOfflineTeacherAnim()
    {
        Move playerMove = ScrabblePlayerHelper.GetLastLocalPlayerMove();
        // The animation compares the player's move with the teacher's, so without both the
        // completion is posted at once and the engine goes on.
        if (_teacherMove == null || playerMove == null)
        {
            Singleton<EngineSignals>.Instance.TeacherOfflineAnimCompleted.Post();
            return;
        }

        GameWindowState.Instance.ShowTeacher(true);
        _teacherAnimationController.PlayTeacherAnimation(GameWindowUtils.AnimationFeedback.animationFeedbackTeacherOfflineFinished, _teacherMove, playerMove);
    }

    private void OnTeacherFeedback(string feedback)
    {
        ShowTeacherBubble(feedback);
    }

    private void OnShowTeacherWord(List<ScrabbleWord> words, bool isBingo, bool skipAnimation)
    {
        // The completion callback is set before the animation starts, so even a skipped animation
        // reports back to the controller.
        Handler.teacherAnimation.OnComplete = _teacherAnimationController.OnTeacherWordShown;
        Handler.teacherAnimation.StartAnimation(words, Match.MatchLanguage, isBingo, skipAnimation);
    }

    private void OnShowScoreDifferential(string userScore, string teacherScore)
    {
        ShowTeacherBubble(userScore + " / " + teacherScore);
    }

    /// <summary>
    /// Everything the teacher showed is taken down first; TeacherOfflineAnimCompleted is posted
    /// last, when the stored move is cleared and the board has no temporary tiles.
    /// </summary>
    private void OnTeacherAnimationEnded(GameWindowUtils.AnimationFeedback feedback)
    {
        _teacherAnimationController.Stop();
        Handler.teacherAnimation.OnComplete = null;
        HideTeacherBubble();
        Handler.Board.ClearTemporaryTiles();
        GameWindowState.Instance.ShowTeacher(false);
        _teacherMove = null;
        Singleton<EngineSignals>.Instance.TeacherOfflineAnimCompleted.Post();
    }

    private void ShowTeacherBubble(string text)
    {
        if (Handler.TeacherBubble == null)
        {
            return;
        }
        Handler.TeacherBubble.gameObject.SetActive(true);
        var label = Handler.TeacherBubble.GetComponentInChildren<Text>(true);
        if (label != null)
        {
            label.text = text;
        }
    }

    private void HideTeacherBubble()
    {
        if (Handler.TeacherBubble != null)
        {
            Handler.TeacherBubble.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Best word

    private void OnBestWordFound(List<PlayData> bestWord)
    {
        // A best-word answer is ignored when no match is attached, when it has no tiles, or when
        // the current user is not using best word.
        if (_attachedMatch == null || bestWord == null || bestWord.Count == 0 || !CurrentMatch.CurrentUser.IsUsingBestWord)
        {
            return;
        }

        // Tiles the player has laid are returned first, so the animation starts from a full rack
        // and the board as played.
        RecallTiles();
        GameWindowState.Instance.ShowBestWord(true);
        Handler.bestWordAnimation.StartAnimation(bestWord, Handler.Rack);
    }

    private void OnBestWordAnimationComplete()
    {
        GameWindowState.Instance.ShowBestWord(false);
    }

    #endregion

    #region Popups

    private void OnJokerTileLetterRequired(Widgets.Tile tile)
    {
        var dialog = JokerDlgView.Create();
        dialog.OnLetterPressedAction = letter =>
        {
            // The letter goes into the tile's data before the widget and the board score are
            // refreshed, so the score counts the chosen letter.
            if (tile != null && tile.TileLink != null)
            {
                tile.TileLink.Letter = letter;
                tile.UpdateTile();
                Handler.Board.UpdateScore();
            }
        };
        dialog.OnCancelAction = () =>
        {
            // A blank without a letter can't stay on the board.
            if (tile != null && tile.TileLink != null && tile.TileLink.Letter == ' ')
            {
                RecallTiles();
            }
        };
    }

    public void ShowEndOfGame()
    {
        var endOfGame = EndOfGameView.Create();
        endOfGame.OnRematchPressed = () =>
        {
            endOfGame.ForceClose();
            // The new match enters the game window once it is created, as from the setup popups.
            Singleton<GameSignals>.Instance.TransitToGameScene.AddListener(OnRematchCreated);
            Singleton<MatchSessionManager>.Instance.Rematch();
        };
        endOfGame.OnClosePressed = () =>
        {
            endOfGame.ForceClose();
            GameWindowState.Instance.NextCommand(false);
        };
    }

    private void OnRematchCreated()
    {
        Singleton<GameSignals>.Instance.TransitToGameScene.RemoveListener(OnRematchCreated);
        Singleton<UISignals>.Instance.GameWindow.PostOnce();
    }

    /// <summary>
    /// Tells the player that an opponent forfeited. With leaveMatchOnClose the window leaves the
    /// match when the popup closes; otherwise a completed match is shown as it ended.
    /// </summary>
    public void ShowOpponentForfeitPopup(bool forceForfeit, bool matchCompleted, bool leaveMatchOnClose)
    {
        var stringManager = StringManager.Instance;
        var lastMove = ScrabblePlayerHelper.GetLastMove();
        // The name stays empty when there is no last move or no user with its player id.
        string opponentName = string.Empty;
        if (lastMove != null && CurrentMatch != null)
        {
            var opponent = CurrentMatch.Users.FirstOrDefault(user => user.PlayerId == lastMove.PlayerId);
            if (opponent != null)
            {
                opponentName = opponent.OnlinePlayerName(CurrentMatch);
            }
        }

        string title = stringManager.Localize("GSCN_LBL_FORFEIT_STRID");
        // Both placeholders get the same name, since the localized text may use either one.
        string message = stringManager.Localize(forceForfeit ? "EOG_CAUSE_FRCFORFEIT_STRID" : "EOG_CAUSE_FORFEIT_STRID")
            .Replace("[PLAYER_NAME]", opponentName)
            .Replace("[OPPONENT_NAME]", opponentName);
        var popup = PopupDlgView.Create(title, message, stringManager.Localize("OPTNS_BTN_CLS_STRID"));
        popup.OnClose = () =>
        {
            if (leaveMatchOnClose)
            {
                // The turn is marked as no longer in progress before the match is abandoned.
                GameWindowState.Instance.SetIsTurnInProgress(false);
                Singleton<EngineSignals>.Instance.AbandonCurrentMatch.Post();
            }
            else if (matchCompleted)
            {
                UpdateGameWindowState(false);
            }
        };
    }

    /// <summary>
    /// Moves to the next online match where it is the player's turn; without one, offers new
    /// games.
    /// </summary>
    public void SwitchToNextOnlineMyTurnMatch(bool nextGameSwipeDirectionNext)
    {
        // True means the controller has already switched matches, so no popup is needed.
        if (Singleton<MatchSessionManager>.Instance.NextMatchController.SwitchToNextOnlineMyTurnMatch(nextGameSwipeDirectionNext))
        {
            return;
        }

        var popup = PopupView.ShowPopup<NoTurnsToPlayPopupView>();
        popup.OnPlay = friends =>
        {
            // No friends chosen means a random opponent; both choices start a fast game.
            if (friends == null)
            {
                Singleton<LoadNextMatchSignals>.Instance.PlayRandomOpponent.Post(Speed.speedFast, false);
            }
            else
            {
                Singleton<LoadNextMatchSignals>.Instance.PlayWithFriends.Post(friends, Speed.speedFast, false);
            }
        };
    }

    #endregion

    #region Moves

    private void RecallTiles()
    {
        Widgets.Tile.ReturnBackTilesOnScene(Handler);
        Handler.Board.UpdateBoard();
        Handler.Rack.UpdateTiles();
        Singleton<EngineSignals>.Instance.BoardChanged.Post();
    }

    public void OnPlayPressed()
    {
        Singleton<UISignals>.Instance.PlayPressed.Post();
        GameWindowState.Instance.OnPlayPressed();
    }

    public void OnPassPressed()
    {
        // The move is sent only when the window state lets the turn be played; laid tiles go back
        // to the rack first, so a pass leaves none on the board.
        if (GameWindowState.Instance.OnPlayTurn())
        {
            RecallTiles();
            Singleton<EngineAPI>.Instance.ValidateMove(MoveType.pass);
        }
    }

    public void OnExchangePressed()
    {
        // All tiles return to the rack first so each can be chosen for the exchange.
        RecallTiles();
        var engine = Singleton<EngineAPI>.Instance;
        // The Exchange state lasts while the dialog is open; cancelling, or a turn that can't be
        // played, restores the state from before.
        GameWindowState.Instance.SetState(GameWindowState.State.Exchange);

        var dialog = ExchangeDlgView.Create(engine.CanExchange);
        dialog.OnExchangePressed = tiles =>
        {
            if (GameWindowState.Instance.OnPlayTurn())
            {
                engine.ValidateMove(MoveType.exchange, tiles);
            }
            else
            {
                GameWindowState.Instance.RestorePreviousState();
            }
        };
        dialog.OnCancelPressed = () =>
        {
            Handler.Rack.UpdateTiles();
            GameWindowState.Instance.RestorePreviousState();
        };
    }

    public void OnForfeitPressed()
    {
        Singleton<EngineSignals>.Instance.ForfeitMove.Post();
    }

    public void OnLeavePressed()
    {
        var onlineMatch = CurrentMatch as OnlineMatch;
        if (onlineMatch != null)
        {
            // An online match is hidden from the session before it is abandoned.
            Singleton<MatchSessionManager>.Instance.HideMatch(onlineMatch);
        }
        Singleton<EngineSignals>.Instance.AbandonCurrentMatch.Post();
    }

    public void OnNudgePressed()
    {
        if (GameWindowState.Instance.OnPlayTurn())
        {
            // The loading overlay is shown before the nudge is validated, as the answer comes back
            // later.
            Singleton<MatchSessionManager>.Instance.SetLoadingOverlay(true, LoadingOverlayCaptionType.nudgingCaptionType);
            Singleton<EngineAPI>.Instance.ValidateMove(MoveType.nudge);
        }
    }

    public void OnForceForfeitPressed()
    {
        if (GameWindowState.Instance.OnPlayTurn())
        {
            Singleton<MatchSessionManager>.Instance.SetLoadingOverlay(true, LoadingOverlayCaptionType.forceForfeitingCaptionType);
            Singleton<EngineAPI>.Instance.ValidateMove(MoveType.nudge_forfeit);
        }
    }

    public void OnShufflePressed()
    {
        Handler.Rack.ShuffleTiles();
    }

    public void OnRecallPressed()
    {
        RecallTiles();
    }

    public void OnPlayBestWordPressed()
    {
        var match = CurrentMatch;
        if (match != null && match.MatchAIController != null)
        {
            match.MatchAIController.BestWordCommand();
        }
    }

    public void OnTeacherPressed()
    {
        OnSkipPressed();
    }

    /// <summary>
    /// Skips the running teacher sequence; false when there was none.
    /// </summary>
    public bool OnSkipPressed()
    {
        // The controller is null until OnCreate has run; with nothing playing, false lets the
        // caller handle the press itself.
        if (_teacherAnimationController != null && _teacherAnimationController.IsAnimationGoing)
        {
            _teacherAnimationController.SkipAnimation();
            return true;
        }
        return false;
    }

    #endregion

    #region Navigation

    public void OnBackPressed()
    {
        OnBack();
    }

    public void OnDictionaryPressed()
    {
        Singleton<UISignals>.Instance.ShowDictionaryDialog.Post();
    }

    public void OnChatPressed()
    {
        Singleton<UISignals>.Instance.ShowChatDialog.Post();
    }

    public void OnNextPressed()
    {
        Singleton<MatchSessionManager>.Instance.NextMatchController.OnLoadNextOrPreviousGame(true);
    }

    public void OnEventChallengeButtonPressed()
    {
        HowToPlayEventView.Create();
    }

    public void OnSwipeUp()
    {
        Singleton<SceneGestureSignals>.Instance.GameSceneSwipeUp.Post();
    }

    public void OnSwipeDown()
    {
        Singleton<SceneGestureSignals>.Instance.GameSceneSwipeDown.Post();
    }

    public void OnSwipeLeft()
    {
        Singleton<SceneGestureSignals>.Instance.GameSceneSwipeLeft.Post();
    }

    public void OnSwipeRight()
    {
        Singleton<SceneGestureSignals>.Instance.GameSceneSwipeRight.Post();
    }

    #endregion
}
