/*
 * Drives the game screen's HUD as a small state machine: it listens to engine, AI, UI, game and
 * next-match signals, keeps flags about the current match (online, whose turn, tiles just played,
 * dictionary or chat open), and maps each State to button visibility, interactability and rack
 * input through the attached handler. Attach has to run before anything else, because nearly every
 * method dereferences the handler; it also subscribes the listeners that Detach removes. When a
 * move completes, the code either starts a score or opponent animation or posts MoveAnimCompleted
 * at once. Animations that can't run while a side panel covers the board are parked as a pending
 * action and run later by HandlePendingAnimation. Transient states are not remembered as the
 * previous state, so RestorePreviousState always returns to the last stable one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using cyteria.bellevo.framework;

using Game;
using Engine;
using Elements;
using Systems;
using Utils;

using Network;
using Widgets;

using LayoutMode = GameWindowState.LayoutMode;
using Tile = Widgets.Tile;

/// <summary>
/// Reached through the Singleton base's Instance. The static IsTurnInProgress reads that instance
/// and reports false when there is none.
/// </summary>
public class GameWindowState : Singleton<GameWindowState>, ILoggable
{
    /// <summary>
    /// Set by Attach and cleared by Detach. Most methods use it without a null check, so they must
    /// only be called between those two calls.
    /// </summary>
    private GameWindowHandler _handler;
	
	/// <summary>
	/// Written into every colour slot of the highlighted Best Word colour block that
	/// SetButtonsColors builds.
	/// </summary>
	private static readonly Color _highlightColor = new Color(0.3f, 1.0f, 1.0f, 1.0f);

    #region Variables

    /// <summary>
    /// Holds the state most recently passed to SetState. SetState reads it before overwriting it,
    /// so during SetState it still holds the outgoing state.
    /// </summary>
    private State _currentState = State.Undefined;
    /// <summary>
    /// Only takes states that StateCanBeRestored accepts. Attach resets it to Undefined, so
    /// restoring before any stable state has been entered asks SetState for Undefined, which it
    /// only logs.
    /// </summary>
    private State _previousState = State.Undefined;

    /// <summary>
    /// Chooses between the Leave and Forfeit buttons in SetState: exactly one of them is made
    /// visible.
    /// </summary>
    private bool _isLeaveButtonAvailable = false;
    private bool _isNudgeButtonAvailable = false;
    private bool _isForceForfeitButtonAvailable = false;
    private	bool _isOnline = false;
    /// <summary>
    /// Only assigned for online matches. The their-turn branch in RefreshVariablesAndSetState also
    /// requires _isOnline, so a stale value left from an online match doesn't affect an offline
    /// one.
    /// </summary>
    private	bool _isMyTurn = true;
    /// <summary>
    /// When true and it is the opponent's online turn, RefreshVariablesAndSetState returns early
    /// and leaves the current state untouched.
    /// </summary>
    private	bool _turnInProgress = false;
    /// <summary>
    /// Cached result of Board.AreThereJustPlayedTiles. It decides Play versus Pass and Recall
    /// versus Shuffle in the AwaitingInput and Exchange states.
    /// </summary>
    private bool _tilesOnBoard = false;
    /// <summary>
    /// Set by Attach and cleared by the second EnterPlayingState. While it is true, online SetState
    /// does not swap the Exchange button for the Teacher button on the opponent's turn.
    /// </summary>
    private bool _justStartedFromMainMenu = false;
    private bool _isTeacherButtonShown = false;
    bool _isInDictionary = false;
    bool _isInChat = false;
    /// <summary>
    /// Captured once in Attach. When true, RefreshVariablesAndSetState goes to NoButtons, and a
    /// final-score update for this match opens the end-of-game screen.
    /// </summary>
    private bool _matchIsCompletedOnStart = false;

    /// <summary>
    /// Static, so the colour blocks are captured from the first attached handler and shared by
    /// every later Attach.
    /// </summary>
    private static ColorBlock _bestWordNormalColorBlock;
    private static ColorBlock _bestWordHighlightedColorBlock;
    /// <summary>
    /// Set by the first SetButtonsColors even if no Best Word button was found, so a later Attach
    /// never captures the colours again.
    /// </summary>
    private static bool _buttonsColorsStored;

    /// <summary>
    /// Found by type in Attach and may be null. SetTileDraggingInProgress checks for null before
    /// using it.
    /// </summary>
    private SingleTouchInputModule _inputModule;
    /// <summary>
    /// Single slot: a second deferred action set before the first has run replaces it.
    /// </summary>
    private System.Action _pendingAnimation;
    /// <summary>
    /// Reset to true by Attach and OnPlayTurn. ResignOrForfeitMove sets it to isForfeit, so a
    /// resign suppresses the end-of-game screen and a forfeit allows it.
    /// </summary>
    private bool _canShowEOGScreen;

    #endregion

    #region Dictionary button layout

    public enum LayoutMode
    {
        Portrait,
        Landscape,
    }

    /// <summary>
    /// Decides which of the two dictionary buttons SetState shows: DictionaryBtn in Portrait,
    /// DictionaryLandscapeBtn in Landscape.
    /// </summary>
    private LayoutMode _dictionaryButtonMode = LayoutMode.Portrait;
    bool isDictionaryInLandscape { get { return _dictionaryButtonMode == LayoutMode.Landscape; } }
    bool isDictionaryInPortrait { get { return _dictionaryButtonMode == LayoutMode.Portrait; } }

    public LayoutMode DictionaryButtonMode
    {
        get
        {
            return _dictionaryButtonMode;
        }
        // Moves the visible and interactable state from the old mode's button to the new one. It
        // captures the old button's state, hides that button, switches the mode, then applies the
        // captured values. Example: portrait button shown and interactable, value Landscape gives
        // a hidden portrait button and a shown, interactable landscape button. With no match
        // loaded, only the mode changes. Setting the same mode hides and reshows the same button.
        set
        {
            bool buttonActive = false;
            bool buttonInteractable = false;
            if (EngineAPI.Instance.Match != null)
            {
                RectTransform dictionaryButton = isDictionaryInLandscape ? _handler.DictionaryLandscapeButton : _handler.DictionaryButton;
                Button button = dictionaryButton.GetComponent<Button>();
                buttonActive = dictionaryButton.gameObject.activeSelf;
                // A button object without a Button component counts as non-interactable, and no
                // interactable value is written back to it below.
                buttonInteractable = button != null ? button.interactable : false;

                dictionaryButton.SetGameObjectActive(false);
            }

            _dictionaryButtonMode = value;

            if (EngineAPI.Instance.Match != null)
            {
                RectTransform dictionaryButton = isDictionaryInLandscape ? _handler.DictionaryLandscapeButton : _handler.DictionaryButton;
                Button button = dictionaryButton.GetComponent<Button>();

                dictionaryButton.SetGameObjectActive(buttonActive);

                if (button != null)
                {
                    button.interactable = buttonInteractable;
                }
            }
        }
    }

    #endregion

#region Public API

	public State CurrentState { get{ return _currentState; } }
	public State PreviousState { get { return _previousState; } }
    /// <summary>
    /// True only in the two animation states, SkippableAnimation and WaitingAnimation.
    /// </summary>
    public bool InAnimation { get { return _currentState == State.SkippableAnimation || _currentState == State.WaitingAnimation; } }
	public bool IsOnline { get { return _isOnline; } }

    public static bool IsTurnInProgress { get { return GameWindowState.Instance != null ? GameWindowState.Instance._turnInProgress : false; } }

    public bool IsMovedToRightPanel()
    {
        // True while either the dictionary or the chat panel is open. The flags are set by
        // OnDictionaryEnter and OnChatEnter and cleared by their exit handlers.
        return _isInDictionary || _isInChat;
    }

    /// <summary>
    /// A deferred action may run only while the handler's object exists and is active and no side
    /// panel is open. In landscape an open panel doesn't block it.
    /// </summary>
    private bool CanHandlePendingAnimation()
    {
        bool dictionaryIsHidden = !IsMovedToRightPanel() || DisplayManager.Instance.IsLandscape;
        return _handler != null && _handler.gameObject != null && _handler.gameObject.activeSelf && dictionaryIsHidden;
    }

    /// <summary>
    /// Kept as the inverse of the turn-in-progress flag by SetIsTurnInProgress. OnNoMatchToPreload
    /// also sets it to true explicitly.
    /// </summary>
    public bool CanChangeActiveGame { get; set; }
#endregion

	#region Service enum

    public enum State
	{
        Undefined,
    	Empty,
		AwaitingInput,
		MovingTile,
		Exchange,
		SkippableAnimation,
        WaitingAnimation,
        TheirTurn_AwaitingInput,
        NoButtons,
        EndOfGame
	};
	
	/// <summary>
	/// GetAllGameBoardHUDElements enumerates every member, so a new member is automatically
	/// included in bulk calls such as HideAllButtons and the interactable lists built in SetState.
	/// </summary>
	public enum HudElements
    {
		LeaveBtn,
		ForfeitBtn,
		DictionaryBtn,
        DictionaryLandscapeBtn,
		ChatBtn,
		ExchangeBtn,
		TeacherBtn,
		ShuffleBtn,
		RecallBtn,
		PlayBtn,
		PassBtn,
		NextBtn,
        NudgeBtn,
        ForceForfeitBtn,
        BestWordBtn,
		BackBtn,
        SkipBtn,
        ClickArea,
	}
	
    /// <summary>
    /// Builds a fresh list on every call, so callers can Remove entries to exclude buttons without
    /// affecting other callers.
    /// </summary>
    private List<HudElements> GetAllGameBoardHUDElements()
    {
        List<HudElements> elements = new List<HudElements>();
        foreach (HudElements element in System.Enum.GetValues(typeof(HudElements)))
        {
            elements.Add(element);
        } 
        return elements;
    }
    #endregion

    #region Attaching/detaching

    /// <summary>
    /// The order matters. The handler's objects are linked first, flags are reset (including
    /// re-enabling SetState), and the initial state comes from the match flags. Signal listeners
    /// are only added after that, so none of them runs against half-reset fields.
    /// </summary>
    public void Attach(GameWindowHandler handler)
	{
        _handler = handler;
        _handler.LinkGameObjects();

        UISignals.Instance.GameWindowStateAttached.Send();

	    GameWindowStateCanBeUpdated = true;
        _turnInProgress = false;
        _currentState = State.Undefined;
        _previousState = State.Undefined;
        _canShowEOGScreen = true;
        _justStartedFromMainMenu = true;
        _firstCallEnterPlayingState = true;
        _isInDictionary = false;
        _isInChat = false;
        // A missing current match counts as not completed.
        _matchIsCompletedOnStart = MatchSessionManager.Instance.CurrentMatch != null && MatchSessionManager.Instance.CurrentMatch.IsCompleted;

        _inputModule = GameObject.FindObjectOfType(typeof(SingleTouchInputModule)) as SingleTouchInputModule;

        SetButtonsColors();
        // Applies the first state before any listeners exist. If the match was already complete,
        // this ends in NoButtons.
        RefreshVariablesAndSetState();

	    var e = EngineSignals.Instance;

        e.MatchInitCompleted.AddListener(OnMatchInitCompleted);
        e.ValidationAbortedOnRequestFailed.AddListener(OnValidationAbortedOnRequestFailed);

        e.BoardChanged.AddListener(OnBoardChanged);

		e.TilePlacedOnBoard.AddListener(OnTilePlacedOnBoard);
		e.TileMovedFromBoard.AddListener(OnTileMovedFromBoard);
		e.TileMovedFromRack.AddListener(OnTileMovedFromRack);
		e.TileMovedToRack.AddListener(OnTileMovedToRack);

		e.PlayMoveCompleted.AddListener(OnPlayMoveCompleted);
		e.PassMoveCompleted.AddListener(OnPassMoveCompleted);
		e.ExchangeTileMoveCompleted.AddListener(OnExchangeTilesMoveCompleted);
		e.NudgeMoveCompleted.AddListener(OnNudgeMoveCompleted);
	    e.ForfeitMove.AddListener(OnForfeitMove);
	    e.ResignMove.AddListener(OnResignMove);
			
		e.CancelResignMove.AddListener(OnCancelResignMove);
		e.ResignMoveCompleted.AddListener(OnResignMoveCompleted);
		e.NudgeForfeitCompleted.AddListener(OnNudgeForfeitCompleted);
		e.AbandonCurrentMatch.AddListener(OnAbandonCurrentMatch);
        e.GameEndDataCompleted.AddListener(OnGameEndDataCompleted);
        e.NudgeWasMadeAfterMoveError.AddListener(OnNudgeFailed);
       
        AISignals aiSignals = AISignals.Instance;
        aiSignals.AIBestWordFound.AddListener(OnBestWordFound);

        var uiSignals = UISignals.Instance;
        uiSignals.UpdateNudgeStatus.AddListener(OnUpdateNudgeStatus);

        var loadNextMatchSignals = LoadNextMatchSignals.Instance;
        loadNextMatchSignals.NoMatchToPreload.AddListener(OnNoMatchToPreload);

        var gSignals = GameSignals.Instance;
        gSignals.ClearGameScene.AddListener(OnClearGameScene);
        gSignals.DictionaryEnter.AddListener(OnDictionaryEnter);
        gSignals.DictionaryExit.AddListener(OnDictionaryExit);
        gSignals.ChatEnter.AddListener(OnChatEnter);
        gSignals.ChatExit.AddListener(OnChatExit);
        gSignals.MainMenuGrayClick.AddListener(OnGrayClick);
        gSignals.MatchFinalScoreIsUpdated.AddListener(OnMatchFinalScoreIsUpdated);
	}

    /// <summary>
    /// The landscape button shows the requested highlight. The portrait button, or popup, is always
    /// drawn unhighlighted.
    /// </summary>
    public void SetDictionaryButtonsState(bool highlighted)
    {
        SetDictionaryButtonState(_handler.DictionaryLandscapeButton, highlighted);
        SetDictionaryButtonState(_handler.DictionaryButton, false); // Portrait dictionary OR popup
    }
    
    public void SetDictionaryButtonState(RectTransform buttonTransform, bool highlighted)
    {
        // Does nothing when no engine match is loaded, because the button style depends on the
        // match dictionary's word list.
        var match = EngineAPI.Instance.Match;
        if (match != null)
        {
            SetDictionaryButtonState(buttonTransform, match.Dictionary.WordsListDict, highlighted);
        }
    }

    /// <summary>
    /// Constant flags. Together they make SetDictionaryButtonState always use the Calvirel sprite
    /// pair.
    /// </summary>
    public bool IsRalrelia { get { return false; } }
    public bool IsCalvirel { get { return true; } }

    /// <summary>
    /// Looks first for an Image under the button's target graphic and then for an ImageReference on
    /// the button. Returns null if neither exists, in which case the caller skips changing the
    /// sprite.
    /// </summary>
    private Image GetButtonTargetImage(Button button)
    {
        if (button.targetGraphic != null)
        {
            var image = button.targetGraphic.GetComponentInChildren<Image>();
            if (image != null)
            {
                return image;
            }
        }

        var imageReference = button.GetComponent<ImageReference>();
        if (imageReference != null)
        {
            return imageReference.Image;
        }

        return null;
    }

    /// <summary>
    /// Styles a dictionary button from the states DictionaryButtonConfig returns for the word list
    /// and highlight flag. The up sprite goes to the button's image. The colours and pressed sprite
    /// go to the Button itself, so both the resting and pressed looks follow the dictionary type.
    /// </summary>
    public void SetDictionaryButtonState(RectTransform buttonTransform, Dictionary.WordsListDict type, bool highlighted)
    {
        Button button = buttonTransform.GetComponent<Button>();

        if (button != null)
        {
            DictionaryButtonStates states = DictionaryButtonConfig.GetButtonStates(type, highlighted);
            Sprite downImage = null;
            Sprite upImage = null;
            if (IsRalrelia)
            {
                upImage = states.UpRalrelia;
                downImage = states.DownRalrelia;
            }
            else if (IsCalvirel)
            {
                upImage = states.UpCalvirel;
                downImage = states.DownCalvirel;
            }
            var buttonImage = GetButtonTargetImage(button);
            if (buttonImage != null)
            {
                buttonImage.sprite = upImage;
            }

            if (states != null)
            {
                button.colors = states.Colors;
                // SpriteState is a struct, so it is copied, edited and assigned back. Changing
                // button.spriteState.pressedSprite in place would not compile.
                SpriteState state = button.spriteState;
                state.pressedSprite = downImage;
                button.spriteState = state;
            }
        }
    }

    /// <summary>
    /// Builds the highlighted block from the normal one with all four colour states replaced by the
    /// highlight colour. It only does so on the first call that finds a Best Word button.
    /// </summary>
    private void SetButtonsColors()
    {
        if (_handler.BestWordButton != null)
        {
            Button button = _handler.BestWordButton.gameObject.GetComponent<Button>();
            if (button != null && !_buttonsColorsStored)
            {
                _bestWordNormalColorBlock = button.colors;
                _bestWordHighlightedColorBlock = _bestWordNormalColorBlock;
                _bestWordHighlightedColorBlock.normalColor = _highlightColor;
                _bestWordHighlightedColorBlock.pressedColor = _highlightColor;
                _bestWordHighlightedColorBlock.disabledColor = _highlightColor;
                _bestWordHighlightedColorBlock.highlightedColor = _highlightColor;
            }
        }
        _buttonsColorsStored = true;
    }
    	
	/// <summary>
	/// Removes exactly the listeners Attach added, then drops the handler. A listener left
	/// subscribed would later run against a null handler.
	/// </summary>
	public void Detach()
	{
        var e = EngineSignals.Instance;
        e.MatchInitCompleted.RemoveListener(OnMatchInitCompleted);
        e.ValidationAbortedOnRequestFailed.RemoveListener(OnValidationAbortedOnRequestFailed);

        e.BoardChanged.RemoveListener(OnBoardChanged);

		e.TilePlacedOnBoard.RemoveListener(OnTilePlacedOnBoard);
		e.TileMovedFromBoard.RemoveListener(OnTileMovedFromBoard);
		e.TileMovedFromRack.RemoveListener(OnTileMovedFromRack);
		e.TileMovedToRack.RemoveListener(OnTileMovedToRack);

		e.PlayMoveCompleted.RemoveListener(OnPlayMoveCompleted);
		e.PassMoveCompleted.RemoveListener(OnPassMoveCompleted);
		e.ExchangeTileMoveCompleted.RemoveListener(OnExchangeTilesMoveCompleted);
        e.NudgeMoveCompleted.RemoveListener(OnNudgeMoveCompleted);
        e.ForfeitMove.RemoveListener(OnForfeitMove);
        e.ResignMove.RemoveListener(OnResignMove);
			
		e.CancelResignMove.RemoveListener(OnCancelResignMove);
		e.ResignMoveCompleted.RemoveListener(OnResignMoveCompleted);
		e.NudgeForfeitCompleted.RemoveListener(OnNudgeForfeitCompleted);
		e.AbandonCurrentMatch.RemoveListener(OnAbandonCurrentMatch);
        e.GameEndDataCompleted.RemoveListener(OnGameEndDataCompleted);
        e.NudgeWasMadeAfterMoveError.RemoveListener(OnNudgeFailed);

        var uiSignals = UISignals.Instance;
        uiSignals.UpdateNudgeStatus.RemoveListener(OnUpdateNudgeStatus);

        AISignals aiSignals = AISignals.Instance;
        aiSignals.AIBestWordFound.RemoveListener(OnBestWordFound);

        var loadNextMatchSignals = LoadNextMatchSignals.Instance;
        loadNextMatchSignals.NoMatchToPreload.RemoveListener(OnNoMatchToPreload);

        var gSignals = GameSignals.Instance;
        gSignals.ClearGameScene.RemoveListener(OnClearGameScene);
        gSignals.DictionaryEnter.RemoveListener(OnDictionaryEnter);
        gSignals.DictionaryExit.RemoveListener(OnDictionaryExit);
        gSignals.ChatEnter.RemoveListener(OnChatEnter);
        gSignals.ChatExit.RemoveListener(OnChatExit);
        gSignals.MainMenuGrayClick.RemoveListener(OnGrayClick);
        gSignals.MatchFinalScoreIsUpdated.RemoveListener(OnMatchFinalScoreIsUpdated);

        _handler = null;
	}
	#endregion  

    #region Variables update and setting the state

    /// <summary>
    /// Nudge updates for any other match are ignored. Only the match shown on this screen
    /// re-evaluates the HUD.
    /// </summary>
    private void OnUpdateNudgeStatus(MayhemMatch match)
    {
        if (MatchSessionManager.Instance.CurrentMatch != null && MatchSessionManager.Instance.CurrentMatch.MatchID == match.MatchID)
        {
            RefreshVariablesAndSetState();
        }
    }

    /// <summary>
    /// Re-reads the match flags and picks the state. A match completed on start gives NoButtons.
    /// Online with the opponent to move gives TheirTurn_AwaitingInput, unless a turn is in
    /// progress, in which case it returns early. Everything else gives AwaitingInput. With no
    /// current match the flags keep their old values and the same decision runs on them.
    /// </summary>
    public void RefreshVariablesAndSetState()
    {
        var match = MatchSessionManager.Instance.CurrentMatch;

        var isTimerModeMatchAwaitingUser = false;

        if (match != null)
        {
            _isOnline = match.IsOnline;
            _isLeaveButtonAvailable = match.IsDeleteMatchAvailable;
            _isNudgeButtonAvailable = match.IsNudgeAvailable;
            _isForceForfeitButtonAvailable = match.IsNudgeForceForfeitAvailable;

            if (_isOnline)
            {
                // Assumes every match reporting IsOnline is an OnlineMatch. The result is used
                // without a null check.
                var onlineMatch = match as OnlineMatch;
                _isMyTurn = onlineMatch.IsMyTurn;

                isTimerModeMatchAwaitingUser = onlineMatch.IsTimerModeMatchAwaitingUser;
            }

            // Only refreshed when a board exists, so without a board _tilesOnBoard keeps its
            // previous value.
            if (_handler.Board != null)
            {
                _tilesOnBoard = _handler.Board.AreThereJustPlayedTiles();
            }
        }

        if (this.IsLogEnabled())
        {
            this.Log("NET_PLAY. RefreshVariablesAndSetState(). _isOnline=" + _isOnline + ". _isMyTurn=" + _isMyTurn, LoggingCategory.NetworkPlay);
        }

        if (_matchIsCompletedOnStart)
        {
            SetState(State.NoButtons);
        }
        else if (_isOnline && !_isMyTurn)
        {
            if (_turnInProgress)
            {
                if (this.IsLogEnabled())
                {
                    this.Log("NET_PLAY. _turnInProgress. RETURN", LoggingCategory.NetworkPlay);
                }
                return;
            }
            
            if (!_matchIsCompletedOnStart)
                SetState(State.TheirTurn_AwaitingInput);
        }
        else
        {
            SetState(State.AwaitingInput);
        }

        // Runs after SetState so that it overrides the interactable settings SetState just made:
        // everything is disabled except Back. The early return above skips this step.
        if (isTimerModeMatchAwaitingUser)
        {
            _handler.SetInteractable(false);
            _handler.SetInteractable(HudElements.BackBtn, true);
        }
    }

    /// <summary>
    /// Play, Pass, Next, Skip and the waiting icon form a group in which turning one on turns the
    /// others off. The early return when Play is already in the requested state also ends the
    /// mutual calls: Play on calls Pass off, and if Pass is already off that call returns at once.
    /// </summary>
    private void SetPlayButtonActive(bool active)
    {
        if (_handler.IsActive(HudElements.PlayBtn) == active)
        {
            return;
        }

        _handler.SetVisibility(HudElements.PlayBtn, active);

        if (active)
        {
            SetWaitingIconActive(false);
            SetPassButtonActive(false);
            SetNextButtonActive(false);
            SetSkipButtonActive(false);
        }
    }

    private void SetPassButtonActive(bool active)
    {
        if (_handler.IsActive(HudElements.PassBtn) == active)
        {
            return;
        }

        _handler.SetVisibility(HudElements.PassBtn, active);

        if (active)
        {
            SetWaitingIconActive(false);
            SetPlayButtonActive(false);
            SetNextButtonActive(false);
            SetSkipButtonActive(false);
        }
    }

    /// <summary>
    /// No early return here, but turning Next off doesn't touch the others, so the chain still ends
    /// after one level.
    /// </summary>
    private void SetNextButtonActive(bool active)
    {
        _handler.SetVisibility(HudElements.NextBtn, active);

        if (active)
        {
            SetWaitingIconActive(false);
            SetPlayButtonActive(false);
            SetPassButtonActive(false);
            SetSkipButtonActive(false);
        }
    }

    /// <summary>
    /// Besides the group rule, showing Skip also hides Nudge and Force Forfeit so that they can't
    /// be pressed during a skippable animation.
    /// </summary>
    private void SetSkipButtonActive(bool active)
    {
        _handler.SetVisibility(HudElements.SkipBtn, active);

        if (active)
        {
            SetWaitingIconActive(false);
            SetPlayButtonActive(false);
            SetPassButtonActive(false);
            SetNextButtonActive(false);

            _handler.SetVisibility(HudElements.NudgeBtn, false);
            _handler.SetVisibility(HudElements.ForceForfeitBtn, false);
        }
    }

    /// <summary>
    /// Unlike the buttons, the waiting icon is toggled directly on its game object rather than
    /// through SetVisibility.
    /// </summary>
    private void SetWaitingIconActive(bool active)
    {
        _handler.WaitingIcon.gameObject.SetActive(active);

        if (active)
        {
            SetPassButtonActive(false);
            SetPlayButtonActive(false);
            SetNextButtonActive(false);
            SetSkipButtonActive(false);
        }
    }

    /// <summary>
    /// Applies one state to the HUD. Common visibility is set first and then the per-state case.
    /// The outgoing state is saved as previous only when it is restorable, and the new state is
    /// recorded last, so code in the switch still sees the old _currentState.
    /// </summary>
    public void SetState(State state)
    {
        // Blocked while a multi-CPU opponent animation runs, since ShowOpponentTurnAnimation
        // clears the flag. OnOpponentTurnAnimationComplete, ClearGameScene and Attach turn it back
        // on.
        if (!GameWindowStateCanBeUpdated)
        {
            return;
        }

        if (this.IsLogEnabled())
        {
            this.Log("NET_PLAY. SetState(" + state + "). currentState=" + _currentState + ". _tilesOnBoard=" + _tilesOnBoard, LoggingCategory.NetworkPlay);
        }

        // invalid transitions:
        if (_currentState == State.NoButtons || _currentState == State.EndOfGame)
        {
            // Once in NoButtons or EndOfGame, only Empty gets through. For example,
            // SetState(AwaitingInput) after the game has ended returns here and leaves the HUD
            // untouched.
            if (state != State.Empty)
            {
                return;
            }
        }

        // common code:

        _handler.SetVisibility(HudElements.LeaveBtn, _isLeaveButtonAvailable);
        // Leave and Forfeit are mutually exclusive: whichever the match allows is shown and the
        // other is hidden.
        _handler.SetVisibility(HudElements.ForfeitBtn, !_isLeaveButtonAvailable);
        _handler.SetVisibility(HudElements.DictionaryBtn, isDictionaryInPortrait);

        _handler.SetVisibility(HudElements.DictionaryLandscapeBtn, true); // because SetDictionaryButtonsState deactivates button if it is invisible
        SetDictionaryButtonsState(_isInDictionary);
        // Puts the landscape button's visibility back to what the layout mode requires, after the
        // temporary show above.
        _handler.SetVisibility(HudElements.DictionaryLandscapeBtn, isDictionaryInLandscape);

		if (!_isOnline)
        {
            _handler.SetVisibility(HudElements.ExchangeBtn, !_isTeacherButtonShown);
            // Reads the rack's interactable flag before the SkippableAnimation case below turns it
            // off.
            bool rackWasActive = _handler.Rack.Interactable && state == State.SkippableAnimation; 
            if (rackWasActive)
                _handler.SetInteractable(HudElements.ExchangeBtn, !_isTeacherButtonShown);
            
            _handler.SetVisibility(HudElements.TeacherBtn, _isTeacherButtonShown);
        }
        else
        {
            OnlineMatch match = MatchSessionManager.Instance.CurrentMatch as OnlineMatch;
            if (match != null)
            {
                // On the opponent's turn, once the screen has been entered more than once, Teacher
                // replaces Exchange. In landscape this also requires the nudge to be unavailable.
                // Example: landscape, not my turn, nudge available gives false, so Exchange stays
                // visible and Teacher is hidden.
                var currentMatchIsTimerModeNonFriends = !_justStartedFromMainMenu && !match.IsMyTurn;
                if (isDictionaryInLandscape)
                    currentMatchIsTimerModeNonFriends = currentMatchIsTimerModeNonFriends && !_isNudgeButtonAvailable;

                _handler.SetVisibility(HudElements.ExchangeBtn, !currentMatchIsTimerModeNonFriends);
                _handler.SetVisibility(HudElements.TeacherBtn, currentMatchIsTimerModeNonFriends);
            }
        }
        
        // Skip and the click area are hidden on every transition. Only SkippableAnimation shows
        // them again.
        SetSkipButtonActive(false);
        _handler.SetVisibility(HudElements.ClickArea, false);

        // Compares the outgoing state. Leaving WaitingAnimation hides the waiting icon that the
        // WaitingAnimation case showed.
        if (_currentState == State.WaitingAnimation)
        {
            if (_handler.WaitingIcon.gameObject.activeInHierarchy)
            {
                SetWaitingIconActive(false);
            }
        }

        // Cleared on every call. SkippableAnimation, WaitingAnimation and an offline AwaitingInput
        // for a non-local player send the Set signal again below.
        GameSignals.Instance.RemoveGrayMaskOverMainMenu.Send();
		
		switch (state)
		{
			case State.Undefined:
				if (this.IsLogEnabled())
				{
					this.LogError("We shouln't assign gameWindowState_Undefined state!");
				}
				break;
		
		// Both cases clear loose tiles, the rack link and every button except Back. Empty also
		// unlinks the board and hides the players list. NoButtons keeps the board and shows the
		// list.
		case State.Empty:
		case State.NoButtons:
            Tile.ClearFreeTilesOnScene(_handler);
            _handler.Rack.RackLink = null;
            if (state == State.Empty)
            {
                _handler.Board.BoardLink = null;
                _handler.GameView.ShowPlayersList(false, true);
            }
            else
            {
                _handler.GameView.ShowPlayersList(true, false);
            }

            HideAllButtons();
			_handler.Rack.Interactable = false;

            _handler.SetInteractable(HudElements.BackBtn, true);

			break;
				
		case State.EndOfGame:
            _handler.Rack.RackLink = null;
			HideAllButtons();
            _handler.SetInteractable(HudElements.BackBtn, true);
			break;
			
		// Entered from the tile-moved signals. Dragging turns off board multitouch until the tile
		// lands on the board or returns to the rack.
		case State.MovingTile:
            SetTileDraggingInProgress(true);
			break;
				
		// The player's normal turn. Nudge, Force Forfeit and Next are hidden, Play or Pass and
		// Recall or Shuffle follow _tilesOnBoard, and interactability depends on whether the match
		// is online and whether the current player is local.
		case State.AwaitingInput:
            _handler.SetVisibility(HudElements.NudgeBtn, false);
            _handler.SetVisibility(HudElements.ForceForfeitBtn, false);
            _handler.SetVisibility(HudElements.NextBtn, false);

            bool currentPlayerIsLocal = true;
			if (_tilesOnBoard)
			{
                SetPlayButtonActive(true);

				if (!_handler.IsActive(HudElements.RecallBtn))
				{
					_handler.SetVisibility(HudElements.ShuffleBtn, false);
					_handler.SetVisibility(HudElements.RecallBtn, true);
				}
			}
			else if (_currentState != State.MovingTile)
			{
                if (EngineAPI.Instance.Match != null)
                {
                    // Only read on this path. With tiles on the board the flag stays true, so the
                    // branch below disables the whole HUD when the current player isn't local.
                    currentPlayerIsLocal = EngineAPI.Instance.Match.MatchData.IsCurrentPlayerLocal;
                }
                
                SetPassButtonActive(true);

				if (!_handler.IsActive(HudElements.ShuffleBtn))
				{
					_handler.SetVisibility(HudElements.ShuffleBtn, true);
					_handler.SetVisibility(HudElements.RecallBtn, false);
				}
			}

            if (!IsOnline)
            {
                if (currentPlayerIsLocal)
                {
                    // Enables or disables the whole HUD according to whether the current player is
                    // local.
                    _handler.SetInteractable(EngineAPI.Instance.Match.MatchData.IsCurrentPlayerLocal);
                }
                else
                {
                    // For a non-local player, every element except Pass is disabled, and Pass
                    // keeps its current interactable state. Example: offline with no tiles placed
                    // and another seat's turn, Pass stays as it was and the rest is greyed out.
                    var elements = GetAllGameBoardHUDElements();
                    elements.Remove(HudElements.PassBtn);
                    _handler.SetInteractable(elements, EngineAPI.Instance.Match.MatchData.IsCurrentPlayerLocal);
                }

                if (!EngineAPI.Instance.Match.MatchData.IsCurrentPlayerLocal)
                {
                    GameSignals.Instance.SetGrayMaskOverMainMenu.Send();
                }
            }
            else
            {
                // Online always returns Exchange and the whole HUD here, undoing the Teacher swap
                // made in the common code above.
                _handler.SetVisibility(HudElements.ExchangeBtn, true);
                _handler.SetVisibility(HudElements.TeacherBtn, false);
                _handler.SetInteractable(true);
            }
            
			_handler.Rack.Interactable = true;
			
			break;
				
		// Keeps the current Play or Pass choice visible. Everything else is disabled except
		// Exchange and Back, which stay usable to confirm or leave the exchange.
		case State.Exchange:
            if (_tilesOnBoard)
            {
                SetPlayButtonActive(true);
            }
            else 
            {
                SetPassButtonActive(true);
            }
            
		    _handler.SetInteractable(false);
            _handler.SetVisibility(HudElements.ExchangeBtn, true);
			_handler.SetInteractable(HudElements.ExchangeBtn, true);
		    
            _handler.SetVisibility(HudElements.TeacherBtn, false);

            _handler.SetInteractable(HudElements.BackBtn, true);
			break;
				
		// Everything except Skip and the click area is disabled, and the rack is locked. Skip and
		// a full-screen click area are shown so the animation can be skipped. Teacher stays
		// pressable if it is shown.
		case State.SkippableAnimation:
		    var skippableAnimationList = GetAllGameBoardHUDElements();

            skippableAnimationList.Remove(HudElements.SkipBtn);
		    skippableAnimationList.Remove(HudElements.ClickArea);
            
            _handler.SetInteractable(skippableAnimationList, false);
            _handler.Rack.Interactable = false;
            
            SetSkipButtonActive(true);
            _handler.SetVisibility(HudElements.ClickArea, true);
			
		    _handler.SetInteractable(HudElements.SkipBtn, true);
		    _handler.SetInteractable(HudElements.ClickArea, true);
            
            if (_isTeacherButtonShown)
            {
                _handler.SetInteractable(HudElements.TeacherBtn, true);
            }

		    GameSignals.Instance.SetGrayMaskOverMainMenu.Send();

            break;
				
		// Shows the waiting icon, disables the HUD and locks the rack until the next SetState.
		// That call then hides the icon through the outgoing-state check above.
		case State.WaitingAnimation:
            SetPlayButtonActive(false);
            SetPassButtonActive(false);

		    _handler.SetVisibility(HudElements.NudgeBtn, false);
            _handler.SetVisibility(HudElements.ForceForfeitBtn, false);
			
			_handler.WaitingIcon.gameObject.SetActive(true);
		    _handler.SetInteractable(false);

		    GameSignals.Instance.SetGrayMaskOverMainMenu.Send();

            _handler.Rack.Interactable = false;
			break;
		
		case State.TheirTurn_AwaitingInput:
            SetPlayButtonActive(false);
            SetPassButtonActive(false);

		    // Recall is shown instead of Shuffle if this player has tiles down, or if the board
		    // has ghost tiles or just-played tiles.
		    bool shouldHighlightRecallButton = _tilesOnBoard;
		    if (!shouldHighlightRecallButton && _handler != null && _handler.Board != null)
		        shouldHighlightRecallButton = _handler.Board.AreThereGhostTiles() || _handler.Board.AreThereJustPlayedTiles();

            _handler.SetVisibility(HudElements.ShuffleBtn, !shouldHighlightRecallButton);
            _handler.SetVisibility(HudElements.RecallBtn, shouldHighlightRecallButton);

		    // Priority is Force Forfeit, then Nudge, then Next. The chosen button is shown and the
		    // other two are hidden; the first two also start their attention animation.
		    if (_isForceForfeitButtonAvailable)
		    {
		        _handler.SetVisibility(HudElements.ForceForfeitBtn, true);
		        _handler.SetVisibility(HudElements.NudgeBtn, false);
		        SetNextButtonActive(false);

		        Animation forceForfeitButtonAnimation = _handler.ForceForfeitButton.GetComponent<Animation>();
		        forceForfeitButtonAnimation.Play();
		    }
            else if (_isNudgeButtonAvailable)
			{
                _handler.SetVisibility(HudElements.NudgeBtn, true);
                _handler.SetVisibility(HudElements.ForceForfeitBtn, false);
				_handler.SetVisibility(HudElements.NextBtn, false);

				Animation nudgeAnimation = _handler.NudgeButton.GetComponent<Animation>();
				nudgeAnimation.Play();
			}
			else
			{
                SetNextButtonActive(true);

                _handler.SetVisibility(HudElements.NudgeBtn, false);
                _handler.SetVisibility(HudElements.ForceForfeitBtn, false);
			}

            // Everything except Exchange is made interactable, then Exchange is explicitly
            // disabled, so no exchange is possible on the opponent's turn.
            var turnsHUDElements = GetAllGameBoardHUDElements();
            turnsHUDElements.Remove(HudElements.ExchangeBtn);
            _handler.SetInteractable(turnsHUDElements, true);
            
			_handler.ChangeButtonInteractable(_handler.ExchangeButton, false);

			_handler.Rack.Interactable = true;
			
			break;
		}
		
		// Saves the outgoing state before overwriting it. Example: AwaitingInput to MovingTile
		// stores AwaitingInput; MovingTile back to AwaitingInput stores nothing because MovingTile
		// is not restorable.
		SavePreviousStateIfPossible();
		
		_currentState = state;
    }

	/// <summary>
	/// Back is left out, so it stays visible and the caller can still make it interactable to leave
	/// the screen.
	/// </summary>
	private void HideAllButtons()
	{
        List<HudElements> elements = GetAllGameBoardHUDElements();
        elements.Remove(HudElements.BackBtn);

        _handler.SetInteractable(elements, false);
        _handler.SetVisibility(elements, false);
	}
	
	/// <summary>
	/// Tells the input module a drag is in progress and turns off board multitouch while dragging,
	/// so pinch-zoom can't start mid-drag. False restores both.
	/// </summary>
	private void SetTileDraggingInProgress(bool value)
	{
	    if (_inputModule != null)
	    {
	        _inputModule.SetTileDraggingInProgress(value);
	    }

	    var boardScaler = _handler.Board.BoardScaler;
	    if (boardScaler != null)
	    {
	        boardScaler.AllowMultitouch = !value;
	    }
	}

    #endregion

    #region Saving previous state

    private void SavePreviousStateIfPossible()
	{
		if (StateCanBeRestored(_currentState))
		{
			_previousState = _currentState;
		}
	}

	/// <summary>
	/// The dragging, exchange and animation states are transient and are never stored as the state
	/// to return to.
	/// </summary>
	private bool StateCanBeRestored(State state)
	{
	    bool restored;

	    switch (state)
		{
			case State.MovingTile:
			case State.Exchange:
			case State.SkippableAnimation:
			case State.WaitingAnimation:
				restored = false;
				break;
			default:
				restored = true;
				break;
		}
		
	    return restored;
	}
	
	public void RestorePreviousState()
	{
		SetState(_previousState);
	}

	#endregion

	#region EngineSignals slots

    /// <summary>
    /// Ignored until the first EnterPlayingState. After that, the just-played flag is refreshed and
    /// the current state re-applied so Play or Pass and Recall or Shuffle follow the board. During
    /// a drag it waits for the tile handlers to restore the state.
    /// </summary>
    public void OnBoardChanged()
    {
        if (_firstCallEnterPlayingState)
            return;
        
        _tilesOnBoard = _handler.Board.AreThereJustPlayedTiles();

        if (_currentState != State.MovingTile)
            SetState(_currentState);
    }

	public void OnTileMovedFromRack(Tile tile)
	{
		// A drag only starts from a stable input state. A drag signal during an animation or
		// exchange leaves the state unchanged.
		if (_currentState == State.AwaitingInput || _currentState == State.TheirTurn_AwaitingInput)
		{
			SetState(State.MovingTile);
		}
	}
	
	/// <summary>
	/// Finishing a drag on the board shows Recall and Play, re-enables multitouch and returns to
	/// the state saved before the drag.
	/// </summary>
	public void OnTilePlacedOnBoard(Tile tile)
	{
		if (_currentState == State.MovingTile)
		{
			if (!_handler.IsActive(HudElements.RecallBtn))
			{
				_handler.SetVisibility(HudElements.ShuffleBtn, false);
				_handler.SetVisibility(HudElements.RecallBtn, true);
			}
            SetPlayButtonActive(true);
            
			SetTileDraggingInProgress(false);
			RestorePreviousState();
		}
	}

	public void OnTileMovedFromBoard(Tile tile)
	{
		if (_currentState == State.AwaitingInput || _currentState == State.TheirTurn_AwaitingInput)
		{
			SetState(State.MovingTile);
		}
	}

	public void OnTileMovedToRack(Tile tile)
	{
		if (_currentState == State.MovingTile)
		{
			// Uses the cached flag, which OnBoardChanged refreshes. When no tiles remain, Shuffle
			// and Pass replace Recall and Play before the state is restored.
			if (!_tilesOnBoard)
			{
				if (!_handler.IsActive(HudElements.ShuffleBtn))
				{
					_handler.SetVisibility(HudElements.ShuffleBtn, true);
					_handler.SetVisibility(HudElements.RecallBtn, false);
				}
                SetPassButtonActive(true);
			}
			
			SetTileDraggingInProgress(false);
			RestorePreviousState();
		}
	}
    #endregion

    #region GameView features

	/// <summary>
	/// Only applies to a match that was already complete when the screen opened. The end-of-game
	/// screen is run or deferred through the pending-animation slot.
	/// </summary>
	private void OnMatchFinalScoreIsUpdated(ScrabbleMatch match)
	{
        if (match.MatchID == MatchSessionManager.Instance.CurrentMatch.MatchID && _matchIsCompletedOnStart)
	    {
	        System.Action action = () =>
	        {
	            _handler.GameView.ShowEndOfGame();
	        };
            SetPendingAnimation(action);
	    }
	}

    /// <summary>
    /// The end-of-game screen is shown when allowed and either the match can't be deleted or the
    /// last move wasn't a forfeit. Example: a resign sets _canShowEOGScreen false, so the other
    /// branch runs. Otherwise the match is abandoned, unless an opponent-forfeit popup was shown
    /// and the end condition isn't a forced resign.
    /// </summary>
    private void OnGameEndDataCompleted(EndGameCondition endGameCondition)
    {
        MatchSessionManager.Instance.SetLoadingOverlay(false, LoadingOverlayCaptionType.loadingCaptionType);
        
        var lastMove = ScrabblePlayerHelper.GetLastMove();
        var match = MatchSessionManager.Instance.CurrentMatch;
        if (_canShowEOGScreen && ((match != null && !match.IsDeleteMatchAvailable) || (lastMove != null && lastMove.Type != MoveType.forfeit)))
		{
            System.Action action = () =>
            {
                _handler.SetInteractable(false);
                _handler.Rack.Interactable = false;
                _handler.GameView.ShowEndOfGame();
            };
            SetPendingAnimation(action);
        }
		else
		{
    		// If just resigned -- return to main menu
    		// if endGameCondition is forcedResign -- there is no more popups needed
		    if (endGameCondition == EndGameCondition.forcedResign || !ShowOpponentForfeitPopup())
		    {
		        GameWindowState.Instance.SetIsTurnInProgress(false);
		        EngineSignals.Instance.AbandonCurrentMatch.Post();
		    }
		}
	}

    /// <summary>
    /// Enters SkippableAnimation whether the Teacher button is being shown or hidden.
    /// </summary>
    public void ShowTeacher(bool show)
    {
        _handler.SetVisibility(HudElements.TeacherBtn, show);
        _isTeacherButtonShown = show;
        
        if (this.IsLogEnabled() && show)
        {
            this.Log("NET_PLAY. ShowTeacher", LoggingCategory.NetworkPlay);
        }

        SetState(State.SkippableAnimation);
    }

    /// <summary>
    /// Showing the best word runs as a skippable animation, and hiding it returns straight to
    /// AwaitingInput.
    /// </summary>
    public void ShowBestWord(bool show)
    {
        if (this.IsLogEnabled())
        {
            this.Log("NET_PLAY. ShowBestWord. show=" + show, LoggingCategory.NetworkPlay);
        }

        if (show)
        {
            SetState(State.SkippableAnimation);
        }
        else
        {
            SetState(State.AwaitingInput);
        }
    }

	/// <summary>
	/// Stored on the current user so that OnPlayMoveCompleted can check whether the move played
	/// exactly this suggestion.
	/// </summary>
	private void OnBestWordFound(List<PlayData> bestWordData)
	{
        var match = MatchSessionManager.Instance.CurrentMatch;
        var playerController = match.CurrentUser;
	    playerController.BestWordData = bestWordData;
	}

    /// <summary>
    /// The only place the two flags change together, which keeps CanChangeActiveGame the inverse of
    /// the turn-in-progress flag.
    /// </summary>
    public void SetIsTurnInProgress(bool isTurnInProgress)
	{
        CanChangeActiveGame = !isTurnInProgress;
        _turnInProgress = isTurnInProgress;
    }
    #endregion
	
    #region GameStates and actions by user

    /// <summary>
    /// Gate before any move is submitted. It returns false and posts the no-network UI when a free
    /// build past onboarding is offline, or when an online match is offline. On success it marks a
    /// turn in progress and disables the HUD until a later SetState enables it again.
    /// </summary>
    public bool OnPlayTurn()
    {
        _canShowEOGScreen = true;
        
        if (DefineConstants.IsFree  && OnboardingManager.Instance.IsOnboardingDone && !NetworkState.IsConnectedToMayhem() && !CurrentDefines.WasThisPaidVersionBefore)
        {
            NetworkErrorsSignals.Instance.NoNetworkUI.Post();
            return false;
        }

        if (IsOnline && !NetworkState.IsConnectedToMayhem())
        {
            NetworkErrorsSignals.Instance.NoNetworkUI.Post();
            return false;
        }

        SetIsTurnInProgress(true);
        _handler.SetInteractable(false);

        return true;
    }

    #endregion

    #region Action handlers

    #region GameManager slots

    private void OnClearGameScene()
    {
        ClearGameScene();
    }

    /// <summary>
    /// Re-enables updates first, so that clearing the scene works even if an animation had blocked
    /// SetState.
    /// </summary>
    private void ClearGameScene()
    {
        GameWindowStateCanBeUpdated = true;
        SetState(State.Empty);
    }

    /// <summary>
    /// Runs the action now if the board can show it. Otherwise it is parked for
    /// HandlePendingAnimation, replacing any action already parked.
    /// </summary>
    private void SetPendingAnimation(System.Action action)
    {
        if (CanHandlePendingAnimation())
        {
            action();
        }
        else
        {
            _pendingAnimation = action;
        }
    }

    /// <summary>
    /// Runs the parked action at most once and keeps it parked while a side panel still blocks it.
    /// </summary>
    public void HandlePendingAnimation()
    {
        if (_pendingAnimation != null && CanHandlePendingAnimation())
        {
            _pendingAnimation();
            _pendingAnimation = null;
        }
    }

    #endregion

    #region Dictionary and chat buttons

    /// <summary>
    /// The landscape button is briefly shown so that its highlight can be applied, then returned to
    /// the visibility it had before.
    /// </summary>
    private void OnDictionaryEnter()
    {
        _isInDictionary = true;

        bool landscapeDictionaryWasHidden = _handler.IsActive(HudElements.DictionaryLandscapeBtn);
        _handler.SetVisibility(HudElements.DictionaryLandscapeBtn, true);
        SetDictionaryButtonsState(true);

        _handler.SetVisibility(HudElements.DictionaryLandscapeBtn, landscapeDictionaryWasHidden);
    }

    private void OnDictionaryExit()
    {
        // Called while the dictionary flag is still set, so an opponent animation started here is
        // parked. HandlePendingAnimation at the end runs it once the flag is cleared.
        ShowLastOpponentTurnIfNeeded();
        _isInDictionary = false;

        bool landscapeDictionaryWasHidden = _handler.IsActive(HudElements.DictionaryLandscapeBtn);
        _handler.SetVisibility(HudElements.DictionaryLandscapeBtn, true);
        SetDictionaryButtonsState(false);

        _handler.SetVisibility(HudElements.DictionaryLandscapeBtn, landscapeDictionaryWasHidden);
        HandlePendingAnimation();
    }

    private void OnChatEnter()
    {
        _isInChat = true;
        _handler.ChatButton.OnChatEnter();
    }

    private void OnChatExit()
    {
        // Same order as leaving the dictionary: the opponent animation is parked first and run
        // after the chat flag is cleared.
        ShowLastOpponentTurnIfNeeded();
        _isInChat = false;
        _handler.ChatButton.OnChatExit();
        HandlePendingAnimation();
    }

    #endregion

    #region LoadNextMatchSignals

    /// <summary>
    /// Ends the turn and allows switching matches. The scene is cleared only if no current match
    /// remains, and then the view moves to the next online match where it is this player's turn.
    /// </summary>
    private void OnNoMatchToPreload()
    {
        SetIsTurnInProgress(false);
        CanChangeActiveGame = true;
        if (MatchSessionManager.Instance.CurrentMatch == null)
        {
            ClearGameScene();
        }
        _handler.GameView.SwitchToNextOnlineMyTurnMatch(true);
    }

    #endregion

    #region PLAY

    /// <summary>
    /// Submits a play. The turn gate runs first, then the board is locked and the validation
    /// listeners are added. They are added before ValidateMove so a result that arrives
    /// synchronously isn't missed. OnValidationEnded removes all of them, and a failure path
    /// unlocks the board.
    /// </summary>
    public void OnPlayPressed()
	{
        if (OnPlayTurn())
        {
            if(IsOnline)
            {
                // Only online plays wait for local validation before entering WaitingAnimation.
                EngineSignals.Instance.LocalMoveValidationComplete.AddListener(OnLocalValidationEnded);
            }

            if (this.IsLogEnabled())
            {
                this.Log("NET_PLAY. PLAY PRESSED", LoggingCategory.NetworkPlay);
            }

            if (!MatchSessionManager.Instance.CurrentMatch.IsOnline)
            {
                // Zoom is reset only for offline matches.
                _handler.Board.ResetZoom();
            }

            _handler.Board.LockJustPlayedWord(true);

		    var engineSignals = EngineSignals.Instance;
            engineSignals.GeneralValidationError.AddListener(OnGeneralValidationError);
            engineSignals.ValidationEnded.AddListener(OnValidationEnded);

            EngineAPI.Instance.ValidateMove(MoveType.play, _handler.Board.GetPlayData());
        }
        else
        {
            // While onboarding isn't done, a blocked play is reported to the tutorial.
            if (!OnboardingManager.Instance.IsOnboardingDone)
            {
                UISignals.Instance.TutorialPlayFailed.Post();
            }
        }
    }
    /// <summary>
    /// One-shot: enters WaitingAnimation and unsubscribes itself.
    /// </summary>
    public void OnLocalValidationEnded()
    {
        SetState(State.WaitingAnimation);
        EngineSignals.Instance.LocalMoveValidationComplete.RemoveListener(OnLocalValidationEnded);
    }
    #endregion

    #region ENGINE SIGNALS slots
    
    /// <summary>
    /// A tap on the gray mask acts as Skip, but only while the Skip button is active and
    /// interactable.
    /// </summary>
    private void OnGrayClick()
    {
        if (_handler.SkipButton != null)
        {
            Button button = _handler.SkipButton.GetComponent<Button>();
            if (button != null && button.gameObject.activeSelf && button.interactable)
            {
                button.onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Removes every listener OnPlayPressed may have added, including the local-validation one that
    /// is only added online.
    /// </summary>
    private void OnValidationEnded()
    {
        var engineSignals = EngineSignals.Instance;

        engineSignals.ValidationEnded.RemoveListener(OnValidationEnded);
        engineSignals.GeneralValidationError.RemoveListener(OnGeneralValidationError);
        engineSignals.LocalMoveValidationComplete.RemoveListener(OnLocalValidationEnded);
    }

	/// <summary>
	/// Undoes OnPlayPressed's preparation: unlocks the placed word, hides the loading overlay, ends
	/// the turn and goes back to the last stable state.
	/// </summary>
	private void OnGeneralValidationError()
	{
		_handler.Board.LockJustPlayedWord(false);

		MatchSessionManager.Instance.SetLoadingOverlay(false, LoadingOverlayCaptionType.loadingCaptionType);

		SetIsTurnInProgress(false);
		RestorePreviousState();
	}

    /// <summary>
    /// Same recovery as a validation error, but the state is restored before the turn flag is
    /// cleared.
    /// </summary>
    private void OnValidationAbortedOnRequestFailed(Move move)
    {
        _handler.Board.LockJustPlayedWord(false);
	    
        MatchSessionManager.Instance.SetLoadingOverlay(false, LoadingOverlayCaptionType.loadingCaptionType);

		RestorePreviousState();
        
	    SetIsTurnInProgress(false);
    }

	private void OnNudgeFailed()
	{
        MatchSessionManager.Instance.SetLoadingOverlay(false, LoadingOverlayCaptionType.loadingCaptionType);
	}

    /// <summary>
    /// Builds the square highlights for the score animation from the fall event's tier. Tier 2
    /// marks each word's last tile if its length task isn't done. Tier 3 marks fixed lists of bonus
    /// squares. Tier 4 marks the move's first tile for a bingo or for 25 points or more. Only types
    /// the event allows to animate are returned. Without a fall event the list is empty.
    /// </summary>
    private List<GameScoreAnimation.AdvancedSquareType> PrepareSquareTypes(Move move)
    {
        var squareTypes = new List<GameScoreAnimation.AdvancedSquareType>();

        var normalTypes = new List<GameScoreAnimation.AdvancedSquareType>();

        Sprite normal2Icon = null;
        Sprite normal3Icon = null;
        Sprite normal5Icon = null;
        Sprite dlIcon = null;
        Sprite tlIcon = null;
        Sprite dwIcon = null;
        Sprite wordPlayedIcon = null;
        Sprite bingoIcon = null;

        var fallEvent = Events_Manager.Instance.FallEvent;

        if (fallEvent != null)
        {
            switch (fallEvent.TierLevel)
            {
                case 2:
                    normal2Icon = EventTasksConfig.GetTaskIcon(fallEvent.EventName, 3);
                    normal3Icon = EventTasksConfig.GetTaskIcon(fallEvent.EventName, 4);
                    normal5Icon = EventTasksConfig.GetTaskIcon(fallEvent.EventName, 5);
                    foreach (ScrabbleWord word in move.WordList)
                    {
                        // Board index is Column times 15 plus Row. Example: column 4, row 7 gives
                        // 67.
                        PlayData pd = word.PlayData[word.PlayData.Count - 1] as PlayData;
                        int index = pd.Column * 15 + pd.Row;
                        if (word.WordLength == 2 && !fallEvent.IsTaskComplete(3))
                        {
                            normalTypes.Add(new GameScoreAnimation.AdvancedSquareType(SquareType.squareNormal, normal2Icon, new int[] { index }));
                        }
                        else if (word.WordLength == 3 && !fallEvent.IsTaskComplete(4))
                        {
                            normalTypes.Add(new GameScoreAnimation.AdvancedSquareType(SquareType.squareNormal, normal3Icon, new int[] { index }));
                        }
                        else if (word.WordLength == 5 && !fallEvent.IsTaskComplete(5))
                        {
                            normalTypes.Add(new GameScoreAnimation.AdvancedSquareType(SquareType.squareNormal, normal5Icon, new int[] { index }));
                        }
                    }
                    break;
                case 3:
                    dlIcon = EventTasksConfig.GetTaskIcon(fallEvent.EventName, 6);
                    tlIcon = EventTasksConfig.GetTaskIcon(fallEvent.EventName, 7);
                    dwIcon = EventTasksConfig.GetTaskIcon(fallEvent.EventName, 8);
                    normalTypes.Add(new GameScoreAnimation.AdvancedSquareType(SquareType.squareDoubleLetter, dlIcon, new int[] { 3, 11, 36, 38, 45, 52, 59, 92, 96, 98, 102, 108, 116, 122, 126, 128, 132, 165, 172, 179, 186, 188, 213, 221 }));
                    normalTypes.Add(new GameScoreAnimation.AdvancedSquareType(SquareType.squareTripleLetter, dlIcon, new int[] { 24, 76, 80, 84, 88, 136, 140, 144, 148, 200, 204 }));
                    normalTypes.Add(new GameScoreAnimation.AdvancedSquareType(SquareType.squareDoubleWord, tlIcon, new int[] { 16, 28, 32, 42, 48, 56, 64, 70, 154, 160, 168, 176, 182, 192, 196, 208 }));
                    normalTypes.Add(new GameScoreAnimation.AdvancedSquareType(SquareType.squareTripleWord, dwIcon, new int[] { 0, 7, 14, 105, 119, 210, 217, 224 }));
                    break;
                case 4:
                    wordPlayedIcon = EventTasksConfig.GetTaskIcon(fallEvent.EventName, 10);
                    bingoIcon = EventTasksConfig.GetTaskIcon(fallEvent.EventName, 11);
                    PlayData moveFirstPlayData = move.PlayDataList[0] as PlayData;
                    int firstPlayedIndex = moveFirstPlayData.Column * 15 + moveFirstPlayData.Row;
                    int totalPoints = 0;
                    foreach (ScrabbleWord word in move.WordList)
                    {
                        totalPoints += word.WordPoints;
                    }
                    if(move.IsBingo)
                    {
                        // The total is the sum of word points plus 50 for a bingo. Example: words
                        // worth 12 and 8 with a bingo give 70, which passes the threshold of 25.
                        totalPoints += 50;
                        if (!fallEvent.IsTaskComplete(11)) {
                            normalTypes.Add(new GameScoreAnimation.AdvancedSquareType(SquareType.squareNormal, bingoIcon, new int[] { firstPlayedIndex }));
                        }
                    }
                    if (totalPoints >= 25 && !fallEvent.IsTaskComplete(10))
                    {
                        normalTypes.Add(new GameScoreAnimation.AdvancedSquareType(SquareType.squareNormal, wordPlayedIcon, new int[] { firstPlayedIndex }));
                    }

                    break;
            }

            // Filters the candidates, so a square type the event doesn't animate is dropped from
            // the result but is still used by the tier-3 counting below.
            foreach(GameScoreAnimation.AdvancedSquareType squareType in normalTypes) {
                if(fallEvent.ShouldAnimateSquareType(squareType.Type)){
                    squareTypes.Add(squareType);
                }
            }
            
            // TierLevel=3 adds 4 tracking events as follows:
            // SquareId[0] = system_gameId (match id)
            // SquareId[1] = number of words played on a type of square
            if (fallEvent.TierLevel == 3)
            {
                // Build tracking data
                var trackingData = new string[2];
                // The same array is reused for every event: element 0 is the match id, and element
                // 1 is overwritten with each square type's count before that type's event is sent.
                trackingData[0] = string.Copy(Game.MatchSessionManager.Instance.CurrentMatch.MatchID);

                /*
                    DW = double word,
                    TW = triple word,
                    DL = double letter,
                    TL = triple letter
                */
                var specialSquareCollection = new System.Collections.Generic.Dictionary<Elements.SquareType, int>();
                specialSquareCollection.Add(SquareType.squareDoubleLetter, 0);
                specialSquareCollection.Add(SquareType.squareTripleLetter, 0);
                specialSquareCollection.Add(SquareType.squareDoubleWord, 0);
                specialSquareCollection.Add(SquareType.squareTripleWord, 0);
                
                // - track how many times each square type is played on
                foreach (PlayData playData in move.PlayDataList)
                {
                    // Counts against the unfiltered candidate lists. Example: two placed tiles on
                    // squares in the double-letter list give a double-letter count of 2 and one
                    // event carrying "2".
                    foreach (GameScoreAnimation.AdvancedSquareType squareType in normalTypes)
                    {
                        if (squareType.HasSquareInPoint(new Point(playData.Column, playData.Row)))
                        {
                            specialSquareCollection[squareType.Type] += 1;
                        }
                    }
                }

                // - tracking event sent for square types triggered
                foreach (var kv in specialSquareCollection)
                {
                    if (kv.Value > 0)
                    {
                        GameSignals.Instance.SpecialBoardCellPlayed.Post(kv.Key, kv.Value, MatchSessionManager.Instance.CurrentMatch);

                        trackingData[1] = kv.Value.ToString();
                        switch (kv.Key)
                        {
                            case SquareType.squareDoubleLetter:
                                RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_DL_BONUS_TILE_INFO, trackingData);
                                break;
                            case SquareType.squareTripleLetter:
                                RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_TL_BONUS_TILE_INFO, trackingData);
                                break;
                            case SquareType.squareDoubleWord:
                                RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_DW_BONUS_TILE_INFO, trackingData);
                                break;
                            case SquareType.squareTripleWord:
                                RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_TW_BONUS_TILE_INFO, trackingData);
                                break;
                        }
                    }
                }
            }            
        }
        return squareTypes;
    }

    /// <summary>
    /// Handles a completed play in one of three ways. The local player's own play runs the score
    /// animation. An opponent's play runs the opponent animation. Anything else posts
    /// MoveAnimCompleted at once. In the animated paths that signal is posted later by the
    /// completion handlers. Best-word usage is then recorded and reset.
    /// </summary>
    public void OnPlayMoveCompleted()
    {
        var playerLatestMove = ScrabblePlayerHelper.GetLastMove();

        if (this.IsLogEnabled())
        {
            this.Log("NET_PLAY. OnPlayMoveCompleted. move=" + playerLatestMove, LoggingCategory.NetworkPlay);
        }

        bool needsMoveStoredCompleteSignal = false;
        if (playerLatestMove != null && playerLatestMove.Type == MoveType.play)
        {
            var playerLastMove = ScrabblePlayerHelper.GetLastLocalPlayerMove();

            // Reference identity tells whether the latest move is the local player's own move.
            if (ReferenceEquals(playerLatestMove, playerLastMove))
            {
                if (MatchSessionManager.Instance.CurrentMatch.IsOnline)
                {
                    GameSignals.Instance.LocalUserPlayedWordInOnlineGame.Post(
                        MatchSessionManager.Instance.CurrentMatch.MatchID, playerLastMove.GetMoveScore(), playerLastMove.PlayedWord != null ? playerLastMove.PlayedWord.ToString() : string.Empty
                    );
                }
                if (Events_Manager.Instance.FallEvent != null && Events_Manager.Instance.FallEvent.IsTieredEvent) {
                    HandleTieredChallenges(playerLatestMove);
                }
                if (_handler.scoreAnimation != null)
                {
                    SetState(State.SkippableAnimation);
                    _handler.scoreAnimation.OnComplete.AddListener(OnScoreAnimationComplete);
                    _handler.scoreAnimation.StartAnimation(PrepareSquareTypes(playerLatestMove));
                }
                else
                {
                    if (this.IsLogEnabled())
                    {
                        this.LogError("Score animation does not exist");
                    }

                    needsMoveStoredCompleteSignal = true;
                }
            }
            else
            {
			    if(IsOpponentTurnAnimationNeeded(playerLatestMove))
			    {
			        // Subscribed before the animation starts so a completion isn't missed. If no
			        // animation widget exists, it is removed and the signal is posted directly.
			        UISignals.Instance.OpponentAnimationComplete.AddListener(OnOpponentAnimationComplete);
			        if (!ShowOpponentTurnAnimation(playerLatestMove))
			        {
                        needsMoveStoredCompleteSignal = true;
                        UISignals.Instance.OpponentAnimationComplete.RemoveListener(OnOpponentAnimationComplete);
			        }
			    }
			    else
			    {
			        needsMoveStoredCompleteSignal = true;
			    }
            }
        }
        else
        {
				needsMoveStoredCompleteSignal = true;
        }

        if (needsMoveStoredCompleteSignal)
	    {
            EngineSignals.Instance.MoveAnimCompleted.Post();
	    }

        // When the player used the Best Word hint, the hint counts as used, and as played only if
        // the move placed exactly the suggested tiles.
        var currentPlayer = MatchSessionManager.Instance.CurrentMatch.CurrentUser;
        if (currentPlayer.IsUsingBestWord)
        {
            currentPlayer.HasUsedBestWord = true;
            currentPlayer.HasPlayedBestWord = DoesMoveDataContainWordData(playerLatestMove.PlayDataList, currentPlayer.BestWordData);
        }

        ResetBestWordUsage();
	}

    /// <summary>
    /// Reports each word's length, a bingo, and the move's point total. Example: words worth 10 and
    /// 6 plus a bingo post two length signals, BingoPlayed, and PointsEarned(66).
    /// </summary>
    private void HandleTieredChallenges(Move lastMove)
    {
        int movePoints = 0;
        foreach (ScrabbleWord scrabbleWord in lastMove.WordList)
        {
            movePoints += scrabbleWord.WordPoints;
            GameSignals.Instance.WordOfLengthXPlayed.Post(scrabbleWord.WordLength);
        }
        if (lastMove.IsBingo)
        {
            GameSignals.Instance.BingoPlayed.Post();
            movePoints += 50;
        }
        GameSignals.Instance.PointsEarned.Post(movePoints);
    }

    /// <summary>
    /// True when both lists have the same count and every suggested tile has a move tile with the
    /// same column, row and letter. Order doesn't matter. Example: the same three tiles placed in a
    /// different order still match, while one extra tile fails the count check.
    /// </summary>
    private bool DoesMoveDataContainWordData(IList<PlayData> moveData, List<PlayData> wordData)
    {
        bool doesContainData = moveData.Count == wordData.Count;

        if(doesContainData)
        {
            foreach(PlayData bestWordPlayData in wordData)
            {
                bool shouldBreak = true;
                foreach(PlayData moveLetterData in moveData)
                {
                    if (moveLetterData.Column == bestWordPlayData.Column && moveLetterData.Row == bestWordPlayData.Row
                      && moveLetterData.Letter == bestWordPlayData.Letter)
                    {
                        shouldBreak = false;
                        break;
                    }
                }

                if (shouldBreak)
                {
                    doesContainData = false;
                    break;
                }
            }
        }

        return doesContainData;
    }

	public void OnPassMoveCompleted()
	{
		// Pass completion is handled as the firstType move type.
		OnNonPlayMoveComplete(MoveType.firstType);
	}

    public void OnExchangeTilesMoveCompleted()
    {
        OnNonPlayMoveComplete(MoveType.exchange);
    }

    /// <summary>
    /// Only an opponent's move of the expected type gets the opponent animation. The local player's
    /// moves and mismatched types post MoveAnimCompleted directly.
    /// </summary>
    private void OnNonPlayMoveComplete(MoveType moveType)
    {
        var playerLatestMove = ScrabblePlayerHelper.GetLastMove();

		bool needsMoveStoredCompleteSignal = false;
        if (playerLatestMove != null && !ReferenceEquals(playerLatestMove, ScrabblePlayerHelper.GetLastLocalPlayerMove()) && playerLatestMove.Type == moveType)
        {

			if(IsOpponentTurnAnimationNeeded(playerLatestMove))
			{
                UISignals.Instance.OpponentAnimationComplete.AddListener(OnOpponentAnimationComplete);
                if (!ShowOpponentTurnAnimation(playerLatestMove))
				{
                    needsMoveStoredCompleteSignal = true;
				    UISignals.Instance.OpponentAnimationComplete.RemoveListener(OnOpponentAnimationComplete);
				}
			}
			else
			{
			    needsMoveStoredCompleteSignal = true;
			}
        }
        else
        {
			needsMoveStoredCompleteSignal = true;
        }

		if (needsMoveStoredCompleteSignal)
		    EngineSignals.Instance.MoveAnimCompleted.Post();

        ResetBestWordUsage();
	}

    /// <summary>
    /// Clears the using-best-word flag only when the latest move was made by a local player.
    /// </summary>
    public void ResetBestWordUsage()
    {
        var playerLatestMove = ScrabblePlayerHelper.GetLastMove();
        var isLocal = playerLatestMove != null && EngineAPI.Instance.GetPlayer(playerLatestMove.PlayerId).PlayerType == PlayerType.playerTypeLocal;

        if (isLocal)
        {
            var match = MatchSessionManager.Instance.CurrentMatch;
            var currentPlayer = match.CurrentUser;
            currentPlayer.IsUsingBestWord = false;
        }
    }

	/// <summary>
	/// One-shot: detaches itself, then releases the move flow that OnPlayMoveCompleted held back
	/// for the animation.
	/// </summary>
	public void OnScoreAnimationComplete()
    {
        _handler.scoreAnimation.OnComplete.RemoveListener(OnScoreAnimationComplete);
        EngineSignals.Instance.MoveAnimCompleted.Post();
    }
    /// <summary>
    /// SetState does nothing while this is false.
    /// </summary>
    public bool GameWindowStateCanBeUpdated { get; set; }

    #endregion

    #region OpponentAnimationWidget
    
    /// <summary>
    /// Posts OpponentAnimationComplete, which OnOpponentAnimationComplete turns into
    /// MoveAnimCompleted. In multi-CPU matches, player updates and state are only unlocked after
    /// the last user's move. Example: with four users, a move by Users[3] unlocks them and also
    /// posts LastOpponentAnimationComplete.
    /// </summary>
    public void OnOpponentTurnAnimationComplete()
    {
        _handler.opponentAnimation.OnComplete.RemoveListener(OnOpponentTurnAnimationComplete);

        UISignals.Instance.OpponentAnimationComplete.Post();
        var match = MatchSessionManager.Instance.CurrentMatch;
        if (match != null)
        {
            bool showOtherOpponents = !match.IsMultipleCPU;

            Move lastMove = ScrabblePlayerHelper.GetLastMove();
            if (lastMove != null && lastMove.PlayerId == match.Users[match.UsersCount - 1].PlayerId)
            {
                showOtherOpponents = true;
                UISignals.Instance.LastOpponentAnimationComplete.Post();
            }

            if (showOtherOpponents)
            {
                GameWindowStateCanBeUpdated = true;
                _handler.GameView.UnlockPlayersUpdate();
                _handler.GameView.UpdateGameWindowState(false);            
            }
        }
        // During the first entry, this completion is what announces that the scene is ready, since
        // ShowLastOpponentTurnIfNeeded skipped that signal when it started the animation.
        if (_firstCallEnterPlayingState)
        {
            UISignals.Instance.GameSceneIsReady.Post();
        }
    }

    public void OnOpponentAnimationComplete()
    {
        UISignals.Instance.OpponentAnimationComplete.RemoveListener(OnOpponentAnimationComplete);
        EngineSignals.Instance.MoveAnimCompleted.Post();
    }

	/// <summary>
	/// True only when the opponent-forfeit popup was shown. In every other case the caller abandons
	/// the match. An online opponent's last move hides the match, and a refund dialog or a pending
	/// declined-challenge popup takes the place of the forfeit popup.
	/// </summary>
	private bool ShowOpponentForfeitPopup()
	{
		ScrabbleMatch match = MatchSessionManager.Instance.CurrentMatch;
		Move lastMove = match != null && match.IsOnline ? match.LastMove : ScrabblePlayerHelper.GetLastMove();
		if (lastMove != null && lastMove.PlayerId != EngineAPI.Instance.CurrentLocalPlayerId && (match != null && match.IsOnline))
		{
			OnlineMatch onlineMatch = match as OnlineMatch;
			MatchSessionManager.Instance.HideMatch(onlineMatch);

            if (!onlineMatch.IsFriendsGame && onlineMatch.AreAdsDisabled)
            {
                if (onlineMatch.IsRefundGivenForCurrentUser)
                {
                    onlineMatch.ShowMatchRefundDialog(true);
                    return false;
                }
            }
            
            if (onlineMatch.ShouldShowDeclinedTimerModeChallengePopup)
            {
                return false;
            }

		    if (onlineMatch.EndGameCondition != EndGameCondition.forcedResign)
		    {
		        _handler.GameView.ShowOpponentForfeitPopup(false, true, true);
		        return true;
		    }
		}
		return false;
	}

    #endregion

	#region Network Mayhem game interaction

    /// <summary>
    /// Waits for the racks to be filled before the HUD and any opening animation are set up. That
    /// listener removes itself.
    /// </summary>
    public void OnMatchInitCompleted()
    {
        EngineSignals.Instance.FillAllRacksCompleted.AddListener(OnFillAllRacksCompleted);
    }
    
	/// <summary>
	/// If the get-ready animation is running, the opponent replay waits behind a skippable state
	/// until the new-game presentation completes.
	/// </summary>
	public void OnFillAllRacksCompleted()
	{
        EngineSignals.Instance.FillAllRacksCompleted.RemoveListener(OnFillAllRacksCompleted);
        _handler.GameView.UpdateGameWindowState(false);

        if (!IsGetReadyAnimationRunning())
        {
            ShowLastOpponentTurnIfNeeded();
        }
        else
        {
            SetState(State.SkippableAnimation);
            UISignals.Instance.NewGamePresentationComplete.AddListener(OnNewGamePresentationComplete);
        }
	}

    /// <summary>
    /// Either starts the last opponent turn's animation, with the bag count shown as 0 and
    /// readiness posted when it completes, or posts GameSceneIsReady at once.
    /// </summary>
    public void ShowLastOpponentTurnIfNeeded()
    {
        if (GameSettings.Instance.EnableOpponentTurnAnimationOnGameStart && !MatchSessionManager.Instance.CurrentMatch.IsCompleted)
        {
            var lastMove = ScrabblePlayerHelper.GetLastMove();
            if (IsOpponentTurnAnimationNeeded(lastMove) && ShowOpponentTurnAnimation(lastMove, true))
            {
                _handler.GameView.UpdateBagCount(0);
                return;
            }
        }

        UISignals.Instance.GameSceneIsReady.Post();
    }

    public void OnNewGamePresentationComplete()
    {
        UISignals.Instance.NewGamePresentationComplete.RemoveListener(OnNewGamePresentationComplete);
        ShowLastOpponentTurnIfNeeded();
    }

    /// <summary>
    /// The first call only clears the first-entry flag and does nothing else. Each later call
    /// clears the best-word data for the new turn and re-evaluates the HUD.
    /// </summary>
    public void EnterPlayingState()
    {   
        if (this.IsLogEnabled())
        {
            this.Log("NET_PLAY. OnEnterPlayingState", LoggingCategory.NetworkPlay);
        }

        SetIsTurnInProgress(false);
        
        if (_firstCallEnterPlayingState)
        {
            _firstCallEnterPlayingState = false;
            return;
        }

        _justStartedFromMainMenu = false;
        var currentPlayer = MatchSessionManager.Instance.CurrentMatch.CurrentUser;
        currentPlayer.HasUsedBestWord = false;
        currentPlayer.HasPlayedBestWord = false;
        currentPlayer.BestWordData = null;
        RefreshVariablesAndSetState();
    }

    /// <summary>
    /// Set by Attach. While it is true, board changes are ignored, and an opponent animation
    /// updates the opponent score first and posts scene readiness when it finishes.
    /// </summary>
    private bool _firstCallEnterPlayingState;
    public bool IsItFirstCallEnterPlayingState { get { return _firstCallEnterPlayingState; } }

    /// <summary>
    /// On first entry, mirrors the conditions under which ShowLastOpponentTurnIfNeeded would replay
    /// the last move. After that, any move by a non-local player counts.
    /// </summary>
    public bool NeedToUpdateOpponentScoreBeforeAnimation(Move opponentMove)
    {
        if (_firstCallEnterPlayingState)
        {
            if (GameSettings.Instance.EnableOpponentTurnAnimationOnGameStart &&
                !MatchSessionManager.Instance.CurrentMatch.IsCompleted && 
                !_handler.GameView.GetReadyWasPlayed &&
                IsOpponentTurnAnimationNeeded(opponentMove))
            {
                return true;
            }
        }
        else if (IsOpponentTurnAnimationNeeded(opponentMove))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Scores wait while the get-ready animation runs. Without a handler or game view, the answer
    /// is false.
    /// </summary>
    public bool CanUpdateUserScore()
    {
        if (_handler == null || _handler.GameView == null)
        {
            return false;
        }

        return !IsGetReadyAnimationRunning();
    }

    private bool IsGetReadyAnimationRunning()
    {
        return _handler.GameView.IsGetReadyInProgress;
    }

    /// <summary>
    /// Non-local moves are animated only when the portrait main menu isn't covering the game. A
    /// null move gives false.
    /// </summary>
    private bool IsOpponentTurnAnimationNeeded(Move move)
    {
        if (move != null && !NavigationManager.Instance.IsInPortraitMainMenu)
        {
            Player movePlayer = EngineAPI.Instance.Match.MatchData.GetPlayer(move.PlayerId);
            if (movePlayer.PlayerType != PlayerType.playerTypeLocal)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The board shows the move's word immediately. Score updates, the animation and player
    /// highlighting run now or when the board becomes visible. Returns false only when no animation
    /// widget exists, so true means scheduled, not necessarily started.
    /// </summary>
    private bool ShowOpponentTurnAnimation(Move move, bool needDelay = false)
    {
        if (move != null)
        {
            _handler.Board.ShowWordFromMove(move);
        }

        if (_handler.opponentAnimation != null)
        {
            System.Action action = () =>
            {
                SetState(State.SkippableAnimation);
                if (MatchSessionManager.Instance.CurrentMatch.IsMultipleCPU)
                {
                    if (_firstCallEnterPlayingState)
                    {
                        _handler.GameView.UpdateOpponentScoreBeforeAnimation(true);
                    }

                    // Multi-CPU matches freeze SetState until OnOpponentTurnAnimationComplete sees
                    // the last user's move.
                    GameWindowStateCanBeUpdated = false;
                }
                else if (MatchSessionManager.Instance.CurrentMatch.UsersCount > 2)
                {
                    _handler.GameView.UpdateNetworkOpponentsScoreBeforeAnimation();
                }
                else
                {
                    _handler.GameView.UpdateOpponentScoreBeforeAnimation(false);
                }

                // MoveStored is sent before the animation starts, after the opponent scores were
                // updated above.
                EngineSignals.Instance.MoveStored.Send();

                _handler.opponentAnimation.OnComplete.AddListener(OnOpponentTurnAnimationComplete);

                _handler.opponentAnimation.StartAnimation(EngineAPI.Instance.Match.MatchLanguage, needDelay);
                _handler.GameView.LockPlayersUpdate();

                if (move != null && move.Type != MoveType.nudge)
                {
					// Nudges don't highlight the player who sent them.
					_handler.GameView.HighlightPlayer(move.PlayerId);					
                }
            };

            SetPendingAnimation(action);
        }
        else
        {
            if (this.IsLogEnabled())
            {
                this.LogError("Score animation does not exist");
            }

            return false;
        }
        return true;
    }

    private void ResetNudgeAvailability()
    {
        var match = MatchSessionManager.Instance.CurrentMatch;
        var onlineMatch = match as OnlineMatch;
        if (match != null && match.IsOnline)
        {
            onlineMatch.ResetNudgeAvailability();
        }
    }

	/// <summary>
	/// Handled like the other non-play moves, then the turn is ended, the nudge is made available
	/// again, the overlay is hidden and the HUD is refreshed.
	/// </summary>
	private void OnNudgeMoveCompleted()
	{
	    OnNonPlayMoveComplete(MoveType.nudge);
        SetIsTurnInProgress(false);

        ResetNudgeAvailability();
		
		MatchSessionManager.Instance.SetLoadingOverlay(false, LoadingOverlayCaptionType.loadingCaptionType);
        RefreshVariablesAndSetState();
	}

    private void OnForfeitMove()
    {
        ResignOrForfeitMove(true);
    }

    private void OnResignMove()
    {
        ResignOrForfeitMove(false);
    }

    /// <summary>
    /// Resign and forfeit both submit a forfeit move. A resign is marked on the online match so
    /// ResignMoveCompleted can tell them apart, and it suppresses the end-of-game screen. Online
    /// matches wait in WaitingAnimation under the matching loading caption.
    /// </summary>
    private void ResignOrForfeitMove(bool isForfeit)
    {
        if (EngineAPI.Instance.IsMatchLoaded)
        {
            if (OnPlayTurn())
            {
                if (IsOnline)
                {
                    var match = MatchSessionManager.Instance.CurrentMatch as OnlineMatch;
                    if (match != null && !isForfeit)
                    {
                        match.ResignInitiated = true;
                    }

                    SetState(State.WaitingAnimation);
                }

                _handler.Board.ResetZoom();
                
                _canShowEOGScreen = isForfeit;
                MatchSessionManager.Instance.SetLoadingOverlay(true, isForfeit ? LoadingOverlayCaptionType.forfeitingCaptionType : LoadingOverlayCaptionType.resigningCaptionType);
                
                EngineAPI.Instance.ValidateMove(MoveType.forfeit);
            }
        }
    }
    
    /// <summary>
    /// Cancelling a resign still leaves the game screen, through NextCommand with a network check.
    /// </summary>
    private void OnCancelResignMove()
    {
        _handler.GameView.ResetTutorialMessage();
        NextCommand(true);
    }

    private void OnResignMoveCompleted(bool isEligibleMove)
    {
        ResignMoveCompleted(false);
    }
    
    private void OnNudgeForfeitCompleted(bool isEligibleMove)
    {
        ResignMoveCompleted(true);
    }

    /// <summary>
    /// A resign started here abandons the match and hides it if it can be deleted. Otherwise a
    /// completed forfeit is checked: when the match isn't yet complete, the local player's own
    /// forfeit abandons the match, and an opponent's forfeit shows the popup with the bag count set
    /// to 0.
    /// </summary>
    private void ResignMoveCompleted(bool isForceForfeit)
    {
        MatchSessionManager.Instance.SetLoadingOverlay(false, LoadingOverlayCaptionType.loadingCaptionType);

        var match = MatchSessionManager.Instance.CurrentMatch as OnlineMatch;
        if (match == null)
        {
            if (this.IsLogEnabled())
            {
                this.LogError("Only the OnlineMatch supports resign moves.");
            }

            return;
        }

        if (match.ResignInitiated)
		{
            EngineSignals.Instance.AbandonCurrentMatch.Post();
            
            if (match.IsDeleteMatchAvailable)
            {
                MatchSessionManager.Instance.HideMatch(match);
            }
            
			return;
        }
        
        Move latestMove = ScrabblePlayerHelper.GetLastMove();

        if (latestMove == null)
        {
            if (this.IsLogEnabled())
            {
                this.LogError("latestMove == null");
            }

            return;
        }

        if (latestMove.Type != MoveType.forfeit)
        {
            if (this.IsLogEnabled())
            {
                this.LogError("latestMove.Type != MoveType.forfeit");
            }

            return;
        }

        if (match.IsDeleteMatchAvailable)
        {
            MatchSessionManager.Instance.HideMatch(match);
        }

        if (latestMove.Type == MoveType.forfeit && !match.IsMatchStateCompleted)
        {
            if (match.LocalUser.PlayerId == latestMove.PlayerId)
            {
                EngineSignals.Instance.AbandonCurrentMatch.Post();
            }
            else
            {
                _handler.GameView.UpdateBagCount(0);
				_handler.GameView.ShowOpponentForfeitPopup(isForceForfeit, match.IsCompleted, false);
            }
        }
    }

    /// <summary>
    /// Leaves the game screen first and then releases the match, so the release happens after the
    /// scene has been cleared.
    /// </summary>
    private void OnAbandonCurrentMatch()
    {
        _handler.GameView.ResetTutorialMessage();
        NextCommand(true);
        
        MatchSessionManager.Instance.ReleaseCurrentMatch();
    }

    /// <summary>
    /// Restores the last stable state first. Without a network connection for an online match it
    /// stops there with the no-network UI. Otherwise it saves or deletes the match data, clears the
    /// scene and goes back.
    /// </summary>
    public void NextCommand(bool checkNetwork)
    {
        RestorePreviousState();

        if (checkNetwork && IsOnline && !NetworkState.IsConnectedToMayhem())
        {
            NetworkErrorsSignals.Instance.NoNetworkUI.Post();
            return;
        }

        _handler.SetInteractable(false);
        ShutdownCurrentGame();
        GameSignals.Instance.RemoveGrayMaskOverMainMenu.Send();
        ClearGameScene();
        _handler.OnBack();
    }

    /// <summary>
    /// A finished game's saved data is deleted. An unfinished one keeps the local player's rack
    /// serialized so it can be restored later.
    /// </summary>
    private void ShutdownCurrentGame()
    {
        var match = EngineAPI.Instance;
        if (match.IsMatchLoaded)
        {
            if (match.HasGameEnded)
            {
                var scrabbleMatch = MatchSessionManager.Instance.CurrentMatch;
                Serializer.DeleteMatchData(scrabbleMatch);
            }
            else
            {
                Serializer.SerializeRack(match.CurrentLocalPlayerIndex);
            }
        }
    }
    #endregion
#endregion
}
