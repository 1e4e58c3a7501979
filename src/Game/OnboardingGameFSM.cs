/*
 * Runs a guided tutorial game on the game window as a state machine. Init creates named states,
 * wires transitions to engine and UI signals and to private signals, picks the starting state, and
 * then calls base Init. Tile drags, board changes, button presses and orientation changes move the
 * player from a cross animation over a cloned rack, through zoom and letter-placement hints, to
 * playing or exchanging, and then out of the game window to the completion callback. The isOnline
 * flag chooses between online and offline transition sets, and many transitions are split by
 * landscape or portrait conditions. One shared tap-to-continue dialog carries most messages, and
 * two flags coordinate delayed rebuilding of the cloned rack.
 */
using System;
using System.Collections.Generic;
using Elements;
using Engine;
using cyteria.bellevo.framework;
using UnityEngine;
using Utils;
using UI;
using Widgets;
using UnityEngine.UI;
using strange.extensions.signal.impl;
using Tile = Widgets.Tile;
using Rack = Widgets.Rack;
using Board = Widgets.Board;

namespace Game
{
	/// <summary>
	/// Init must run before any state handler, because the handlers use the dialog, the game window
	/// handler and the tutorial elements holder that Init fetches.
	/// </summary>
	public class OnboardingGameFSM : StateMachine, ILoggable
	{
		/// <summary>
		/// The info object's CrossAnimationWasShown and ExchangeWasShown flags are read and set
		/// here, so the cross animation and the exchange explanation are each shown only while
		/// their flag is false.
		/// </summary>
		public OnboardingGameFSM (Action onComplete, OnboardingGameInfo onboardingGameInfo)
		{
			_onCompleteAction = onComplete;
			_onboardingGameInfo = onboardingGameInfo;
		}

		bool IsLandscape ()
		{
			return Singleton<DisplayManager>.Instance.IsLandscape;
		}

		bool IsPortrait ()
		{
			return Singleton<DisplayManager>.Instance.IsPortrait;
		}

		/// <summary>
		/// The order matters: the starting state is chosen first, and the online branch then wires
		/// onlineExplanation to that chosen state before replacing it. For example, online with the
		/// cross not yet shown starts at onlineExplanation, and a tap leads to gameWindowInitial.
		/// </summary>
		public void Init (bool isOnline = false)
		{
			SetName ("OnboardingGameFSM");

			State gameWindowInitialState = AddState (GameWindowEnter).SetName ("gameWindowInitial");
			State onlineInitialState = AddState ().SetName ("onlineInitial");
			State onlineExplanationState = AddState (OnlineExplanationEnter, OnlineExplanationExit).SetName ("onlineExplanation");
			State showAnimationState = AddState (ShowAnimationEnter, ShowAnimationExit).SetName ("showAnimation");
			State tileMovedFromRackState = AddState (TileMovedFromRackEnter).SetName ("tileMovedFromRack");
			State zoomOutState = AddState (ZoomOutEnter, ZoomOutExit).SetName ("zoomOut");
			State firstLetterState = AddState (FirstLetterEnter, FirstLetterExit).SetName ("firstLetter");
			State possibleWordState = AddState (PossibleWordEnter, PossibleWordExit).SetName ("possibleWord");
			State exchangeDialog = AddState (ShowExchangeDialogEnter, ShowExchangeDialogExit).SetName ("exchangeDialog");
			State wordPlayed = AddState (WordPlayedEnter).SetName ("wordPlayed");
			State waitAnimation = AddState ().SetName ("waitAnimation");
			State teacherState = AddState ().SetName ("teacher");
			State aiTurnState = AddState (AITurnEnter).SetName ("aiTurn");
			State scrollToMainMenu = AddState (ScrollToMainMenuEnter).SetName ("scrollToMainMenu");
			State endGameWindow = AddState (LeaveGameWindowEnter, LeaveGameWindowExit).SetName ("endGameWindow");
			State endOnlineGameWindow = AddState (LeaveOnlineGameWindowEnter, LeaveOnlineGameWindowExit).SetName ("endOnlineGameWindow");
			State waitForMainMenuTransition = AddState ().SetName ("waitForMainMenuTransition");
			State complete = AddState (FinishEnter).SetName ("complete");

			// The flag is set while the machine is built, not when the animation plays, so a later
			// Init with the same info starts at firstLetter even if the earlier run stopped during
			// the animation.
			if (!_onboardingGameInfo.CrossAnimationWasShown) {
				_onboardingGameInfo.CrossAnimationWasShown = true;
				InitilalState = gameWindowInitialState;
			} else {
				InitilalState = firstLetterState;
			}

			// GameWindowEnter posts _nextState itself, so this state only does setup before moving
			// on to the animation.
			AddTransition (gameWindowInitialState, showAnimationState, _nextState);
			gameWindowInitialState.AddAction (cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.ChangeTurnDataCompleted, UpdateClonedRack);
			// An orientation change rebuilds the cloned rack, because the real rack's layout has
			// changed.
			gameWindowInitialState.AddAction (cyteria.bellevo.framework.Singleton <UISignals>.Instance.OrientationChanged, ResetClonedRack);

			// Dragging a tile off the real rack ends the hint animation.
			AddTransition<Tile> (showAnimationState, tileMovedFromRackState, cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.TileMovedFromRack);
			showAnimationState.AddAction (cyteria.bellevo.framework.Singleton <UISignals>.Instance.OrientationChanged, ResetClonedRack);

			// In portrait a placed tile leads to the zoom hint. The landscape twin, wired further
			// down, goes straight to firstLetter because SetZoomMode never allows scaling in
			// landscape.
			AddTransition<Tile> (tileMovedFromRackState, zoomOutState, cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.TilePlacedOnBoard)
				.AddCondition (IsPortrait);
			// Dragging the tile back to the rack replays the animation step.
			AddTransition<Tile> (tileMovedFromRackState, showAnimationState, cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.TileMovedToRack);
			tileMovedFromRackState.AddAction (cyteria.bellevo.framework.Singleton <UISignals>.Instance.OrientationChanged, ResetClonedRack);

            //OBR-1704 
            AddTransition(zoomOutState, firstLetterState, cyteria.bellevo.framework.Singleton<UISignals>.Instance.BoardZoomedOut)
                .AddCondition(IsPortrait);

            //OBR-1705
            AddTransition (zoomOutState, firstLetterState, cyteria.bellevo.framework.Singleton <UISignals>.Instance.BoardZoomEnd)
				.AddCondition (IsPortrait);

			// This exit has no condition and is reached when SkipStateIfLandscape posts _nextState
			// after the device turns to landscape during the zoom hint.
			AddTransition (zoomOutState, firstLetterState, _nextState);

			if (isOnline) {
				// Online play waits for a different "ready" signal in each orientation before
				// showing the explanation.
				AddTransition (onlineInitialState, onlineExplanationState, cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.ChangeTurnAnimCompleted)
					.AddCondition (IsLandscape);
				AddTransition (onlineInitialState, onlineExplanationState, cyteria.bellevo.framework.Singleton <UISignals>.Instance.ParentWindowAnimationComplete)
					.AddCondition (IsPortrait);
				// The tap leads to whichever state was chosen as the start above, and the next
				// line makes the explanation the real first state.
				AddTransition (onlineExplanationState, InitilalState, _tapToContinue);
				InitilalState = onlineExplanationState;
			}

			// While in zoomOut, every board change removes the tiles placed on the board from the
			// original rack.
			zoomOutState.AddAction (cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.BoardChanged, UpdateOriginalRack);
			zoomOutState.AddAction (cyteria.bellevo.framework.Singleton <UISignals>.Instance.OrientationChanged, SkipStateIfLandscape);

			AddTransition<Tile> (tileMovedFromRackState, firstLetterState, cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.TilePlacedOnBoard)
				.AddCondition (IsLandscape);
			
			//OBR-1706 - first tile left onBoard - wait for the next tile being placed
			AddTransition (firstLetterState, possibleWordState, _boardHasWord);
            AddTransition (firstLetterState, exchangeDialog, cyteria.bellevo.framework.Singleton <UISignals>.Instance.ExchangePopupAppeared);
			// Board signals are posted through OnBoardChanged one frame after the tile event.
			// firstLetter leaves only on _boardHasWord, so stray letters that form no word keep
			// the player here.
			firstLetterState.AddAction<Tile> (cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.TilePlacedOnBoard, () => {
				CoroutineCreator.Instance.DelayActionOneFrame (OnBoardChanged);
			});
            firstLetterState.AddAction<Tile> (cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.TileMovedToRack, () => {
                CoroutineCreator.Instance.DelayActionOneFrame (OnBoardChanged);
            });
			firstLetterState.AddAction (cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.BoardChanged, UpdateOriginalRack);

			//OBR-1707 - Second tile left onBoard - wait for the next tile being placed
			AddTransition (possibleWordState, firstLetterState, _boardHasSomething);
			// possibleWord falls back to firstLetter when the board loses its word but keeps
			// tiles, or becomes empty.
			AddTransition (possibleWordState, firstLetterState, _boardBecameEmpty);
			AddTransition (possibleWordState, exchangeDialog, cyteria.bellevo.framework.Singleton <UISignals>.Instance.ExchangePopupAppeared);
			possibleWordState.AddAction<Tile> (cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.TilePlacedOnBoard, () => {
				CoroutineCreator.Instance.DelayActionOneFrame (OnBoardChanged);
			});
			possibleWordState.AddAction<Tile> (cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.TileMovedToRack, () => {
				CoroutineCreator.Instance.DelayActionOneFrame (OnBoardChanged);
			});
			// A tap only hides the dialog and keeps the player in this state.
			possibleWordState.AddAction (_tapToContinue, () => {
				_dialog.Hidden = true;
			});

			//OBR-1706 - Last tile left onBoard
			AddTransition (possibleWordState, wordPlayed, cyteria.bellevo.framework.Singleton <UISignals>.Instance.PlayPressed);
			// A validation error returns to possibleWord, so the player can rearrange tiles and
			// press Play again.
			AddTransition (wordPlayed, possibleWordState, cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.GeneralValidationError);
			if (isOnline) {
				// In online play, either validation signal moves on to waiting for the turn
				// animation.
				AddTransition (wordPlayed, waitAnimation, cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.ValidationEnded);
				AddTransition (wordPlayed, waitAnimation, cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.LocalMoveValidationComplete);
				// Here _nextState comes from the failure popup in OnlineGameFailed, which
				// wordPlayed opens on TutorialPlayFailed. In landscape it leads to scrolling back
				// to the menu.
				AddTransition (wordPlayed, scrollToMainMenu, _nextState)
					.AddCondition (IsLandscape);
				wordPlayed.AddAction (cyteria.bellevo.framework.Singleton <UISignals>.Instance.TutorialPlayFailed, OnlineGameFailed);
				// A network error after the play opens the same failure popup, and closing it
				// posts _nextState out of waitAnimation.
				waitAnimation.AddAction (cyteria.bellevo.framework.Singleton <NetworkErrorsSignals>.Instance.NetworkMayhemPostPlayNetworkError, OnlineGameFailed);
				AddTransition (waitAnimation, scrollToMainMenu, cyteria.bellevo.framework.Singleton<Engine.EngineSignals>.Instance.ChangeTurnAnimCompleted)
					.AddCondition (IsLandscape);
				AddTransition (waitAnimation, scrollToMainMenu, _nextState)
					.AddCondition (IsLandscape);
				// scrollToMainMenu ends either when the parent window finishes animating or when
				// its enter handler posts _nextState directly.
				AddTransition (scrollToMainMenu, complete, cyteria.bellevo.framework.Singleton <UISignals>.Instance.ParentWindowAnimationComplete)
					.AddCondition (IsLandscape);
				AddTransition (scrollToMainMenu, complete, _nextState)
					.AddCondition (IsLandscape);

				// In portrait the online tutorial ends on the leave-game-window hint instead of
				// scrolling.
				AddTransition (waitAnimation, endOnlineGameWindow, cyteria.bellevo.framework.Singleton<Engine.EngineSignals>.Instance.ChangeTurnAnimCompleted)
					.AddCondition (IsPortrait);
				AddTransition (waitAnimation, endOnlineGameWindow, _nextState)
					.AddCondition (IsPortrait);
				AddTransition (wordPlayed, endOnlineGameWindow, _nextState)
					.AddCondition (IsPortrait);
				// Pressing Back on the hint waits for the parent window animation before
				// completing.
				AddTransition (endOnlineGameWindow, waitForMainMenuTransition, cyteria.bellevo.framework.Singleton <UISignals>.Instance.Back)
					.AddCondition (IsPortrait);
				AddTransition (endOnlineGameWindow, complete, _nextState);
				// Both actions run on a turn to landscape: one posts _nextState to complete, and
				// the other asks the UI to return to the main menu.
				endOnlineGameWindow.AddAction (cyteria.bellevo.framework.Singleton <UISignals>.Instance.OrientationChanged, SkipStateIfLandscape);
				endOnlineGameWindow.AddAction (cyteria.bellevo.framework.Singleton <UISignals>.Instance.OrientationChanged, TransitToMainMenuIfLandscape);
				AddTransition (waitForMainMenuTransition, complete, cyteria.bellevo.framework.Singleton <UISignals>.Instance.ParentWindowAnimationComplete)
					.AddCondition (IsPortrait);

				// Confirming an exchange ends the online tutorial, just as a finished play does.
				AddTransition (exchangeDialog, endOnlineGameWindow, cyteria.bellevo.framework.Singleton <UISignals>.Instance.ExchangeConfirmed)
					.AddCondition (IsPortrait);
				AddTransition (exchangeDialog, scrollToMainMenu, cyteria.bellevo.framework.Singleton <UISignals>.Instance.ExchangeConfirmed)
					.AddCondition (IsLandscape);
			} else {
				// Offline, a validated play hands over to the teacher state, where the computer
				// opponent's turn follows.
				AddTransition (wordPlayed, teacherState, cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.ValidationEnded);
				// End-of-game data can arrive while in wordPlayed or in teacher, so both states
				// carry the same exits.
				AddTransition<EndGameCondition> (wordPlayed, scrollToMainMenu, cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.GameEndDataCompleted)
					.AddCondition (IsLandscape);
				AddTransition<EndGameCondition> (teacherState, scrollToMainMenu, cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.GameEndDataCompleted)
					.AddCondition (IsLandscape);
				// The opponent's last animation finishing also ends the game for the tutorial.
				AddTransition (aiTurnState, scrollToMainMenu, cyteria.bellevo.framework.Singleton <UISignals>.Instance.LastOpponentAnimationComplete)
					.AddCondition (IsLandscape);
				AddTransition (scrollToMainMenu, complete, cyteria.bellevo.framework.Singleton <UISignals>.Instance.ParentWindowAnimationComplete)
					.AddCondition (IsLandscape);
				AddTransition (scrollToMainMenu, complete, _nextState)
					.AddCondition (IsLandscape);
				
				AddTransition<EndGameCondition> (wordPlayed, endGameWindow, cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.GameEndDataCompleted)
					.AddCondition (IsPortrait);
				AddTransition<EndGameCondition> (teacherState, endGameWindow, cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.GameEndDataCompleted)
					.AddCondition (IsPortrait);

				AddTransition (aiTurnState, endGameWindow, cyteria.bellevo.framework.Singleton <UISignals>.Instance.LastOpponentAnimationComplete)
					.AddCondition (IsPortrait);

				// Back from the end hint waits for the parent window to finish animating, and
				// _nextState completes directly.
				AddTransition (endGameWindow, waitForMainMenuTransition, cyteria.bellevo.framework.Singleton <UISignals>.Instance.Back)
					.AddCondition (IsPortrait);
				AddTransition (endGameWindow, complete, _nextState);
				endGameWindow.AddAction (cyteria.bellevo.framework.Singleton <UISignals>.Instance.OrientationChanged, SkipStateIfLandscape);
				endGameWindow.AddAction (cyteria.bellevo.framework.Singleton <UISignals>.Instance.OrientationChanged, TransitToMainMenuIfLandscape);
				AddTransition (waitForMainMenuTransition, complete, cyteria.bellevo.framework.Singleton <UISignals>.Instance.ParentWindowAnimationComplete)
					.AddCondition (IsPortrait);
				
				// Offline, a confirmed exchange counts as the player's turn and goes to the
				// teacher state.
				AddTransition (exchangeDialog, teacherState, cyteria.bellevo.framework.Singleton <UISignals>.Instance.ExchangeConfirmed);
			}

			// Only the offline transitions lead into teacherState, so this path is used only
			// offline.
			AddTransition (teacherState, aiTurnState, cyteria.bellevo.framework.Singleton <Engine.EngineSignals>.Instance.ChangeTurnAnimCompleted);

			// Cancelling the exchange popup returns to placing letters.
			AddTransition (exchangeDialog, firstLetterState, cyteria.bellevo.framework.Singleton <UISignals>.Instance.ExchangeCancelled);
			exchangeDialog.AddAction (_tapToContinue, () => {
				_dialog.Hidden = true;
			});

			// The dialog is created hidden. Its tap callback posts _tapToContinue, which hides it
			// in possibleWord and exchangeDialog and moves on from onlineExplanation.
			_dialog = TapToContinueDlgView.Create (() => {
				_tapToContinue.Post ();
			}, null, null);
			_dialog.Hidden = true;

			// The GameWindow view must already exist. Its handler also supplies the
			// TutorialElementsHolder component that owns the tutorial overlay.
			GameWindowView gameWindow = ViewManager.Instance.GetWindow("GameWindow") as GameWindowView;
			_gameWindowHandler = gameWindow.ViewHandler as GameWindowHandler;
			_uiElementsHolder = _gameWindowHandler.GetComponent<TutorialElementsHolder> ();

			// base Init runs last, after every state, transition and action exists.
			base.Init ();
		}

		/// <summary>
		/// Sets up the cross overlay and its two texts and clones the real rack into the grey bar.
		/// It then posts _nextState to move to the animation.
		/// </summary>
		void GameWindowEnter ()
		{
			SetZoomMode(false);
			// The tracking event is sent only when the single-player tutorial is active.
			if(Singleton<OnboardingManager>.Instance.SinglePlayerTutorialState)
				RiverManager.Instance.TutorialTrackingEvent (RiverManager.CustomEvents.EVT_TUTORIAL_STEP_004_INFO, 6.0f);
			
			_uiElementsHolder.SetCrossIsVisible (true);
			_uiElementsHolder.CrossBottomText.enabled = true;
			_uiElementsHolder.CrossBottomText.text = StringManager.Instance.Localize ("OBR_TXT_DRG_STRID");
			_uiElementsHolder.CrossTopText.enabled = true;
			_uiElementsHolder.CrossTopText.text = StringManager.Instance.Localize ("OBR_TXT_WPLC_STRID");

			_uiElementsHolder.SetGreyBarIsVisible (true);
			CreateCloneForRack ();
			_nextState.Post ();
		}

		void ShowAnimationEnter ()
		{
			SetZoomMode(false);
			// The clone is moved over the real rack one frame after entry, using the parents of
			// both racks.
			CoroutineCreator.Instance.DelayActionOneFrame (() => {

				RectTransform gameWindowRack = _gameWindowHandler.Rack.gameObject.transform.parent as RectTransform;
				RectTransform cloneRack = _uiElementsHolder.BottomGreyBar.gameObject.GetComponentInChildren<Rack> ().transform.parent as RectTransform;
				UIUtils.UpdateClonePosition(gameWindowRack, cloneRack);
			});
			// The cross uses the first colour while the animation shows, and the exit switches it
			// to the second colour.
			_uiElementsHolder.CrossPainter.BlackColor = _uiElementsHolder.CrossColorFirst;
			_uiElementsHolder.TileAnimation.gameObject.SetActive (true);
		}

		void ShowAnimationExit ()
		{
			_uiElementsHolder.CrossPainter.BlackColor = _uiElementsHolder.CrossColorSecond;
			_uiElementsHolder.TileAnimation.gameObject.SetActive (false);
		}

		/// <summary>
		/// The dialog is raised above other views now, and its message appears two frames later.
		/// </summary>
		void OnlineExplanationEnter ()
		{
			SetZoomMode(false);
			ViewManager.Instance.MoveOnTop (_dialog);
			CoroutineCreator.Instance.DelayActionNumberOfFrames (ShowMessageWithPlayers, 2);
		}

		void ShowMessageWithPlayers()
		{
			RiverManager.Instance.TutorialTrackingEvent (RiverManager.CustomEvents.EVT_TUTORIAL_STEP_011_INFO, 15.0f);
			
			// The message points at the player placeholder on the game window.
			_dialog.ShowMessageWithProperties (
				new TapToContinueDlgHandler.TapToContinueProperties(null, StringManager.Instance.Localize("OBR_RANDOM_PLAYER_FIRST_GAME_VIEW_MESSAGE_STRID"),
				null,
				_gameWindowHandler.PlayerPlaceholder.RectTransform,
				null,
				false,
				TapToContinueDlgHandler.VerticalDirection.Up,
				false,
				true,
				TapToContinueDlgHandler.TapCaptionPlacement.NearMessage,
				false,
				null,
				TapToContinueDlgHandler.VerticalAnchor.Top,
				TapToContinueDlgHandler.HorizontalAnchor.Center,
				null )
		);

		}
		void OnlineExplanationExit()
		{
			_dialog.Hidden = true;
		}

		/// <summary>
		/// Either way the player dismisses the popup (close or misclick), _nextState is posted. In
		/// wordPlayed or waitAnimation that moves to the exit route for the current orientation.
		/// </summary>
		public void OnlineGameFailed()
		{
			var localization = StringManager.Instance;
			string title = localization.Localize ("OBR_NETWORK_PLAYFAIL_POPUP_TITLE_STRID");
			string text = localization.Localize ("OBR_NETWORK_PLAYFAIL_POPUP_TEXT_STRID");
			string button = localization.Localize ("OBR_NETWORK_PLAYFAIL_POPUP_BUTTON_STRID");

			PopupDlgView dialog = PopupDlgView.Create (title, text, button, true);
			dialog.OnMisclick = ()=>{
				_nextState.Post();
			};
			dialog.OnClose = () =>{
				_nextState.Post();
			};
		}

		/// <summary>
		/// Empties the cloned rack and links it to the current player's rack. GameObject.Destroy
		/// only takes effect after the current frame, so childCount stays the same while the loop
		/// runs.
		/// </summary>
		void UpdateClonedRack ()
		{
			Rack clonedRack = _uiElementsHolder.BottomGreyBar.gameObject.GetComponentInChildren<Rack> ();

			Transform t = clonedRack.gameObject.transform;
			for (int i = 0; i < t.childCount; i++) {
				GameObject.Destroy (t.GetChild (i).gameObject);
			}
			// Without a match the clone stays empty and only an error is logged.
			if (EngineAPI.Instance.Match != null) {
				clonedRack.RackLink = EngineAPI.Instance.Match.MatchData.CurrentPlayer.Rack;
			} else {
				if (this.IsLogEnabled ())
					this.LogError ("ERROR. During tutorial EngineAPI.Instance.Match = null!");
			}
		}

		/// <summary>
		/// Used as an orientation action, so any landscape turn during zoomOut or the end hints
		/// advances the machine.
		/// </summary>
		void SkipStateIfLandscape ()
		{
			if (Singleton<DisplayManager>.Instance.IsLandscape) {
				_nextState.Post ();
			}
		}

		void TransitToMainMenuIfLandscape ()
		{
			if (Singleton<DisplayManager>.Instance.IsLandscape) {
				Singleton<UISignals>.Instance.TutorialBackToMainMenu.Send ();
			}
		}

		/// <summary>
		/// Rebuilds the cloned rack without overlapping rebuilds. The first call destroys the
		/// clone's parent and schedules recreation for the next frame. Calls made before then only
		/// set _delayOnceMore. For example, two orientation signals in the same frame: the second
		/// sets the flag, the creation at frame+1 clears it and reschedules, and the clone is built
		/// at frame+2. Further calls in that window still add only one extra frame.
		/// </summary>
		void ResetClonedRack ()
		{
			if (!_isReseting) {
				_isReseting = true;

				Rack rack = _uiElementsHolder.BottomGreyBar.gameObject.GetComponentInChildren<Rack> ();
				if (rack != null) {
					GameObject rackParent = rack.gameObject.transform.parent.gameObject;
					GameObject.Destroy (rackParent);
				}
				CoroutineCreator.Instance.DelayActionOneFrame (CreateCloneForRack);
			} else {
				_delayOnceMore = true;
			}
		}

		/// <summary>
		/// Also called directly by GameWindowEnter. There both flags are normally false, so the
		/// clone is built at once.
		/// </summary>
		void CreateCloneForRack ()
		{
			if (_delayOnceMore) {
				_delayOnceMore = false;
				CoroutineCreator.Instance.DelayActionOneFrame (CreateCloneForRack);
			} else {
				_isReseting = false;

				// The clone copies the real rack's parent into the grey bar, and UpdateClonedRack
				// then clears its tiles and relinks it.
				UIUtils.CloneUIElement (_gameWindowHandler.Rack.gameObject.transform.parent as RectTransform, _uiElementsHolder.BottomGreyBar);
				UpdateClonedRack ();
			}
		}

		void TileMovedFromRackEnter ()
		{
			SetZoomMode(false);
			_uiElementsHolder.CrossPainter.BlackColor = _uiElementsHolder.CrossColorSecond;
			_uiElementsHolder.CrossBottomText.enabled = false;
			_uiElementsHolder.CrossTopText.enabled = false;
			_uiElementsHolder.TileAnimation.gameObject.SetActive (false);
		}

		/// <summary>
		/// In landscape, board scaling and multitouch are always off, whatever the argument. The
		/// onboarding manager's AllowBoardZoom still receives the value that was requested.
		/// </summary>
		void SetZoomMode(bool zoomEnabled)
		{
			GameWindowView gameWindow = ViewManager.Instance.GetWindow ("GameWindow") as GameWindowView;
			GameWindowHandler gameWindowHandler = gameWindow.Handler;
			
			BoardScaler boardScaler = gameWindowHandler.Board.GetComponent<BoardScaler> ();
			if (cyteria.bellevo.framework.Singleton<DisplayManager>.Instance.IsLandscape) {
				boardScaler.CanBeScaled = false;
				boardScaler.AllowMultitouch = false;
			}
			else{
				boardScaler.CanBeScaled = zoomEnabled;
				boardScaler.AllowMultitouch = zoomEnabled;
			}
			Singleton<OnboardingManager>.Instance.AllowBoardZoom = zoomEnabled;
		}

		/// <summary>
		/// Turns zoom on, hides the cross and drops the cloned rack. It also removes the tiles
		/// already placed on the board from the original rack.
		/// </summary>
		void ZoomOutEnter ()
		{
			SetZoomMode(true);
			_uiElementsHolder.SetCrossIsVisible (false);
			_uiElementsHolder.SetTopBoardText (StringManager.Instance.Localize ("OBR_TXT_ZM_STRID"));

			Rack clonedRack = _uiElementsHolder.BottomGreyBar.gameObject.GetComponentInChildren<Rack> ();
			if (clonedRack != null) {
				GameObject rackParent = clonedRack.gameObject.transform.parent.gameObject;
				GameObject.Destroy (rackParent);
			}

			List<PlayData> playData = _uiElementsHolder.Board.GetPlayData ();
			foreach (var playDataItem in playData) {
				_uiElementsHolder.OriginalRack.RemoveTileFromRack (playDataItem);
			}
		}

		void ZoomOutExit ()
		{
			_uiElementsHolder.SetTopBoardText (string.Empty);
		}

		/// <summary>
		/// Same removal as in ZoomOutEnter. It runs on each BoardChanged while in zoomOut or
		/// firstLetter.
		/// </summary>
		void UpdateOriginalRack ()
		{
			List<PlayData> playData = _uiElementsHolder.Board.GetPlayData ();
			foreach (var playDataItem in playData) {
				_uiElementsHolder.OriginalRack.RemoveTileFromRack (playDataItem);
			}
		}

		/// <summary>
		/// Entry can come straight from the animation in landscape, so the cloned rack and grey bar
		/// are removed here as well. Then the hint texts appear and the exchange button is
		/// animated.
		/// </summary>
		void FirstLetterEnter ()
		{
			SetZoomMode(true);
			_uiElementsHolder.CrossPainter.gameObject.SetActive (false);

			Rack clonedRack = _uiElementsHolder.BottomGreyBar.gameObject.GetComponentInChildren<Rack> ();
			if (clonedRack != null) {
				GameObject rackParent = clonedRack.gameObject.transform.parent.gameObject;
				GameObject.Destroy (rackParent);
			}

			_uiElementsHolder.SetGreyBarIsVisible (false);

			_uiElementsHolder.SetTopBoardText (StringManager.Instance.Localize ("OBR_TXT_PLCMRLTTR_STRID"));
			_uiElementsHolder.SetBottomBoardText (StringManager.Instance.Localize ("OBR_TXT_TPEXCHNGE_STRID"));
			RiverManager.Instance.TutorialTrackingEvent (RiverManager.CustomEvents.EVT_TUTORIAL_STEP_012_INFO, 17.0f);
			StartButtonAnimation (_gameWindowHandler.ExchangeButton);
		}

		void FirstLetterExit ()
		{
			_uiElementsHolder.SetTopBoardText (string.Empty);
			_uiElementsHolder.SetBottomBoardText (string.Empty);
			StopButtonAnimation (_gameWindowHandler.ExchangeButton);
		}

		void PossibleWordEnter ()
		{
			_uiElementsHolder.SetBottomBoardText (StringManager.Instance.Localize ("OBR_TXT_PLY_STRID"));
			StartButtonAnimation (_gameWindowHandler.PlayButton);
		}

		/// <summary>
		/// If the Play button is inactive, its Animator cannot be told to stop. So the button is
		/// switched on invisibly (alpha 0, ignored by layout) so Active can be set to false.
		/// DisablePlayButtonAnimation undoes this after AnimatorDisablingTimeout.
		/// </summary>
		void PossibleWordExit ()
		{
			_uiElementsHolder.SetBottomBoardText (string.Empty);
			if (_gameWindowHandler.PlayButton.gameObject.activeSelf) {
				StopButtonAnimation (_gameWindowHandler.PlayButton);
			} else {
				Animator animator = _gameWindowHandler.PlayButton.GetComponent<Animator> ();
                if (animator != null) {
                    CanvasGroup canvasGroup = _gameWindowHandler.PlayButton.GetComponent<CanvasGroup>();
                    canvasGroup.alpha = 0f;

                    LayoutElement layoutElement = _gameWindowHandler.PlayButton.GetComponent<LayoutElement>();
					layoutElement.ignoreLayout = true;
                    _gameWindowHandler.PlayButton.gameObject.SetActive(true);
                    animator.SetBool("Active", false);
					CoroutineCreator.Instance.DelayAction (DisablePlayButtonAnimation, AnimatorDisablingTimeout);
				}
			}
		}

		/// <summary>
		/// Runs AnimatorDisablingTimeout seconds after PossibleWordExit. It turns the animator off,
		/// restores layout and alpha, hides the button again and resets its animation scale.
		/// </summary>
		void DisablePlayButtonAnimation ()
		{
			Animator animator = _gameWindowHandler.PlayButton.GetComponent<Animator> ();
			animator.enabled = false;

			CanvasGroup canvasGroup = _gameWindowHandler.PlayButton.GetComponent<CanvasGroup>();
            LayoutElement layoutElement = _gameWindowHandler.PlayButton.GetComponent<LayoutElement>();
            layoutElement.ignoreLayout = false;
			canvasGroup.alpha = 1;

			_gameWindowHandler.PlayButton.gameObject.SetActive (false);
			_gameWindowHandler.ResetPlayButtonAnimationScale ();
		}

		void WordPlayedEnter ()
		{
			_uiElementsHolder.SetTopBoardText (string.Empty);
			_uiElementsHolder.SetBottomBoardText (string.Empty);
		}

		/// <summary>
		/// Shown while the computer opponent plays its turn.
		/// </summary>
		void AITurnEnter()
		{
			RiverManager.Instance.TutorialTrackingEvent (RiverManager.CustomEvents.EVT_TUTORIAL_STEP_007_INFO, 10.0f);
			_uiElementsHolder.SetTopBoardText (StringManager.Instance.Localize ("OBR_TXT_CPT_STRID"));
			_uiElementsHolder.SetBottomBoardText (string.Empty);
		}

		/// <summary>
		/// Lets the player press Back and points the dialog's arrow at the Back button. The dialog
		/// opens one frame later.
		/// </summary>
		void LeaveGameWindowEnter(){
			SetZoomMode(false);
			RiverManager.Instance.TutorialTrackingEvent (RiverManager.CustomEvents.EVT_TUTORIAL_STEP_008_INFO, 11.0f);
			Singleton<OnboardingManager>.Instance.CanPressBack = true;
			_uiElementsHolder.SetTopBoardText (string.Empty);

			var localization = StringManager.Instance;
			string message = localization.Localize ("OBR_LEAVE_GW_MESSAGE_STRID");
			string arrowCaption= localization.Localize ("OBR_LEAVE_GW_ARROW_STRID");
			TapToContinueDlgHandler.TapToContinueProperties dialogProperties = new TapToContinueDlgHandler.TapToContinueProperties(null,
				message,
				null,
				(_gameWindowHandler.BackButton.transform as RectTransform),
				arrowCaption,
				true, //show arrow
				TapToContinueDlgHandler.VerticalDirection.Up,
				false,
				false,
				TapToContinueDlgHandler.TapCaptionPlacement.None);

			CoroutineCreator.Instance.DelayActionOneFrame (()=>{
					_dialog.ShowMessageWithProperties (dialogProperties);
			});
		}

		/// <summary>
		/// Zoom is turned back on when leaving the hint, which only has an effect in portrait.
		/// </summary>
		void LeaveGameWindowExit(){
			SetZoomMode(true);
		}

		/// <summary>
		/// The online version also makes the Back button interactable again and shows its message
		/// at once.
		/// </summary>
		void LeaveOnlineGameWindowEnter(){
			
			SetZoomMode(false);
			Singleton<OnboardingManager>.Instance.CanPressBack = true;
			_gameWindowHandler.BackButton.GetComponent<Button> ().interactable = true;
			RiverManager.Instance.TutorialTrackingEvent (RiverManager.CustomEvents.EVT_TUTORIAL_STEP_014_INFO, 20.0f);
			
			_dialog.ShowMessageWithProperties (
				new TapToContinueDlgHandler.TapToContinueProperties(null, StringManager.Instance.Localize("OBR_LEAVE_GW_RANDOM_MESSAGE_STRID"),
					null,
					_gameWindowHandler.BackButton.transform as RectTransform,
					null,
					true,
						TapToContinueDlgHandler.VerticalDirection.Up,
					false)
			);
		}

		void LeaveOnlineGameWindowExit(){
			SetZoomMode(true);
		}

		/// <summary>
		/// If the parent window is away from the main menu, or is showing the game window, a return
		/// to the menu is requested and ParentWindowAnimationComplete ends the state. Otherwise, or
		/// if there is no parent window, _nextState moves on at once.
		/// </summary>
		void ScrollToMainMenuEnter(){

			ParentWindowView mainWindow = ViewManager.Instance.GetWindow ("ParentWindow") as ParentWindowView;
			if (mainWindow != null && (!mainWindow.IsInMainMenu || mainWindow.IsInGameWindow) ) {
				Singleton<UISignals> .Instance.TutorialBackToMainMenu.Post ();
			} else {
				_nextState.Post ();
			}
		}

		/// <summary>
		/// Closes the shared dialog and invokes the completion callback. A missing callback is only
		/// logged.
		/// </summary>
		void FinishEnter ()
		{
			_uiElementsHolder.SetTopBoardText (string.Empty);
			_dialog.Close ();
			if (_onCompleteAction != null) {
				_onCompleteAction.Invoke ();
			} else {
				if (this.IsLogEnabled ())
					this.LogError ("No complete action");
			}
		}

		/// <summary>
		/// Exactly one board signal is posted, checked in order. For example, no placed tiles posts
		/// _boardBecameEmpty; tiles that form a word post _boardHasWord; tiles that form no word
		/// post _boardHasSomething.
		/// </summary>
		void OnBoardChanged ()
		{
			if (IsEmptyBoard ()) {
				_boardBecameEmpty.Post ();
			} else if (BoardContainsPlayableWord ()) {
				_boardHasWord.Post ();
			} else {
				_boardHasSomething.Post ();
			}
		}

		/// <summary>
		/// Returns null when the GameWindow or its GameWindowHandler is not available.
		/// </summary>
		Board GetBoard ()
		{
			Board board = null;
			GameWindowView gameWindow = ViewManager.Instance.GetWindow("GameWindow") as GameWindowView;
			if (gameWindow != null) {
				GameWindowHandler gameWindowHandler = gameWindow.ViewHandler as GameWindowHandler;
				if (gameWindowHandler != null) {
					board = gameWindowHandler.Board;
				}
			}
			return board;
		}

		bool IsEmptyBoard ()
		{
			Board board = GetBoard ();
			return board.GetPlayData ().Count == 0;
		}

		/// <summary>
		/// A null board counts as no word. A points result of int.MaxValue is treated as a play
		/// that is not valid, and the word lookup is skipped. Otherwise the placed tiles must form
		/// at least one word.
		/// </summary>
		bool BoardContainsPlayableWord ()
		{
			bool isPossibleWord = false;
			Board board = GetBoard ();

			if (board != null) {
				List<PlayData> playData = board.GetPlayData ();
				int viablePoints = EngineAPI.Instance.CalculatePoints (MoveType.play, playData, null);
				if (viablePoints != int.MaxValue) {
					List<ScrabbleWord> words = new List<ScrabbleWord> ();
					EngineAPI.Instance.GetCurrentMoveWords (words, playData);
					isPossibleWord = !words.Empty ();
				}
			}
			return isPossibleWord;
		}

		void ShowExchangeDialogExit ()
		{
			_dialog.Hidden = true;
		}

		/// <summary>
		/// The exchange explanation appears only the first time, and the flag is stored in the
		/// shared info object. Later visits show nothing, but the state still waits for confirm or
		/// cancel.
		/// </summary>
		void ShowExchangeDialogEnter ()
		{
			if (!_onboardingGameInfo.ExchangeWasShown) {
				RiverManager.Instance.TutorialTrackingEvent(RiverManager.CustomEvents.EVT_TUTORIAL_STEP_006_INFO, 8.0f);
				_onboardingGameInfo.ExchangeWasShown = true;
				_dialog.ShowMessageWithProperties (new TapToContinueDlgHandler.TapToContinueProperties(null, StringManager.Instance.Localize("OBR_TXT_EXCHNGEINFO_STRID"),
					null,
					null,
					null,
					false,
					TapToContinueDlgHandler.VerticalDirection.Up,
					false,
					true,
					TapToContinueDlgHandler.TapCaptionPlacement.NearMessage), true);
				ViewManager.Instance.MoveOnTop (_dialog);
			}
		}

		/// <summary>
		/// Buttons without an Animator are left unchanged.
		/// </summary>
		void StartButtonAnimation (RectTransform button)
		{
			Animator animator = button.GetComponent<Animator> ();
			if (animator != null) {
				animator.enabled = true;
				animator.SetBool ("Active", true);
			}
		}

		/// <summary>
		/// Sets Active to false at once, but keeps the animator running for
		/// AnimatorDisablingTimeout seconds before disabling it.
		/// </summary>
		void StopButtonAnimation (RectTransform button)
		{
			Animator animator = button.GetComponent<Animator>();
			if (animator != null) {
				animator.SetBool ("Active", false);
				CoroutineCreator.Instance.DelayAction (() => {
					animator.enabled = false;
				}, AnimatorDisablingTimeout);
			}
		}

		Action _onCompleteAction;
		TapToContinueDlgView _dialog;
		TutorialElementsHolder _uiElementsHolder;
		GameWindowHandler _gameWindowHandler;
		OnboardingGameInfo _onboardingGameInfo;
		/// <summary>
		/// The board signals are posted only by OnBoardChanged.
		/// </summary>
		Signal _boardBecameEmpty = new Signal ();
		Signal _boardHasWord = new Signal ();
		Signal _boardHasSomething = new Signal ();
		/// <summary>
		/// Posted by the dialog's tap callback.
		/// </summary>
		Signal _tapToContinue = new Signal ();
		/// <summary>
		/// Posted by state handlers and the failure popup. Its effect depends on the current state.
		/// </summary>
		Signal _nextState = new Signal ();
		/// <summary>
		/// Delay in seconds before a button's Animator is disabled after its Active flag is
		/// cleared.
		/// </summary>
		const float AnimatorDisablingTimeout = 0.2f;
		/// <summary>
		/// True from a ResetClonedRack call until CreateCloneForRack actually rebuilds the clone.
		/// </summary>
		bool _isReseting = false;
		/// <summary>
		/// Set when a reset arrives while a rebuild is pending, so the rebuild is delayed one more
		/// frame.
		/// </summary>
		bool _delayOnceMore = false;
	}
}
