/*
 * Runs the end-of-move achievement popups in a fixed order: bingo, then best word, then the event
 * popup, then finish. Start(Action) stores the finish callback, posts the start signal and then
 * calls the base Start. Each popup posts popupClosed from its close callback, which moves the
 * machine to the next state whose conditions hold. Most transitions recheck that the player is not
 * in the portrait main menu and go to finish when that fails. Finish runs the callback and stops
 * the machine.
 */
using System;

using cyteria.bellevo.framework;
using static cyteria.bellevo.framework.Transition;
using strange.extensions.signal.impl;

using Game;
using Engine;

namespace UI
{
    public class AchievementsHandlerFSM : StateMachine
    {
        private readonly Signal _start = new Signal();
        private readonly Signal _popupClosed = new Signal();
        private Action _onFinishAction;

        /// <summary>
        /// Wraps a condition so that a transition can require it to be false.
        /// </summary>
        private Condition Inverse(Condition condition)
        {
            return delegate() { return !condition(); };
        }

        public override void Init()
        {
            var signals = Singleton<GameSignals>.Instance;

            var start = AddState();
            var state2 = new State(BingoPopupEnter);
            var state3 = new State(BestWordPopupEnter);
            var state4 = new State(EventPopupEnter);
            var finish = new State(FinishEnter);

            // From start, the first popup that applies wins, in the order bingo, best word, event.
            // For example, a local bingo that is also the best word opens the bingo popup first,
            // and the best word popup follows when it closes.
            AddTransition(start, finish,   _start).AddCondition(Inverse(CanShowPopup));
            AddTransition(start, state2,   _start).AddCondition(CanShowPopup).AddCondition(NeedShowBingoPopup);
            AddTransition(start, state3,   _start).AddCondition(CanShowPopup).AddCondition(NeedShowBestWordPopup).AddCondition(Inverse(NeedShowBingoPopup));
            AddTransition(start, state4,   _start).AddCondition(CanShowPopup).AddCondition(NeedShowEventPopup).AddCondition(Inverse(NeedShowBestWordPopup)).AddCondition(Inverse(NeedShowBingoPopup));
            AddTransition(start, finish,   _start).AddCondition(Inverse(NeedShowEventPopup)).AddCondition(Inverse(NeedShowBestWordPopup)).AddCondition(Inverse(NeedShowBingoPopup));

            AddTransition(state2, state3,   _popupClosed).AddCondition(CanShowPopup).AddCondition(NeedShowBestWordPopup);
            AddTransition(state2, state4,   _popupClosed).AddCondition(CanShowPopup).AddCondition(NeedShowEventPopup);
            AddTransition(state2, finish,   _popupClosed).AddCondition(Inverse(CanShowPopup));
            AddTransition(state2, finish,   _popupClosed).AddCondition(Inverse(NeedShowEventPopup)).AddCondition(Inverse(NeedShowBestWordPopup));

            AddTransition(state3,   state4, _popupClosed).AddCondition(CanShowPopup).AddCondition(NeedShowEventPopup);
            AddTransition(state3,   finish, _popupClosed).AddCondition(Inverse(CanShowPopup));
            AddTransition(state3,   finish, _popupClosed).AddCondition(Inverse(NeedShowEventPopup));
            // The event popup is always last, and closing it leads to finish with no condition.
            AddTransition(state4,   finish, _popupClosed);

            InitilalState = start;
        }
        
        public void Start(Action finishAction)
        {
            _onFinishAction = finishAction;
            _start.Post();
            base.Start();
        }

        /// <summary>
        /// The parameterless Start does nothing, so the machine runs only through Start(Action).
        /// </summary>
        public override void Start()
        { }

        private bool CanShowPopup()
        {
            return !Singleton<NavigationManager>.Instance.IsInPortraitMainMenu;
        }

        private bool NeedShowBestWordPopup()
        {
            var lastMove = ScrabblePlayerHelper.GetLastMove();
            // Only a last move made by the local player counts. Having no last move means no
            // popup.
            return lastMove != null && Singleton<EngineAPI>.Instance.GetPlayer(lastMove.PlayerId).PlayerType == PlayerType.playerTypeLocal
                && ScrabblePlayerHelper.IsLocalPlayerBestWord(lastMove);
        }

        private bool NeedShowBingoPopup()
        {
            var lastMove = ScrabblePlayerHelper.GetLastMove();
            return lastMove != null && Singleton<EngineAPI>.Instance.GetPlayer(lastMove.PlayerId).PlayerType == PlayerType.playerTypeLocal
                && lastMove.IsBingo;
        }

        private bool NeedShowEventPopup()
        {
            var fallEvent = Singleton<Events_Manager>.Instance.FallEvent;

            // The event popup is wanted whenever a fall event exists.
            return fallEvent != null;
        }
        
        private void BingoPopupEnter()
        {
            var lastMove = ScrabblePlayerHelper.GetLastMove();
            var word = lastMove.PlayedWord.ToString();
            // Special characters are replaced before the word is shown, the same as in the best
            // word popup.
            word = Utils.LetterUtils.ReplaceAllSpecialCharacters(word);

            // The close callback posts popupClosed, which drives the transitions out of this
            // state.
            BingoPopupView.Create(word, lastMove.GetMoveScore(), () =>
            {
                _popupClosed.Post();
            });

            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_PLAYER_BINGOS_PLAYS_INFO,Singleton<MatchSessionManager>.Instance.CurrentMatch.MatchID);
        }
        
        private void BestWordPopupEnter()
        {
            var currentMove = ScrabblePlayerHelper.GetLastMove();
            var word = currentMove.PlayedWord.ToString();
            word = Utils.LetterUtils.ReplaceAllSpecialCharacters(word);

            BestWordPopupView.Create(word, currentMove.GetMoveScore(), () => {
                _popupClosed.Post();
            });

            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_PLAYER_BESTWORD_USE_INFO,Singleton<MatchSessionManager>.Instance.CurrentMatch.MatchID);
        }
        
        private void EventPopupEnter()
        {
            var fallEvent = Singleton<Events_Manager>.Instance.FallEvent;

            fallEvent.ShowEventsPopup(() =>
			{
                this._popupClosed.Post();
			});
        }

        private void FinishEnter()
        {
            // A null callback is allowed, and the machine stops either way.
            if (_onFinishAction != null)
                _onFinishAction();

            Stop();
        }
    }
}
