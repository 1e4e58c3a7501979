/*
 * Polls the server for changes to the current online match. A System.Timers timer ticks on a pool
 * thread, the tick is handed to the main thread through LC_OnUpdate, and OnUpdate starts
 * MatchUpdaterFSM when it is idle and no move validation is running. Game, engine and
 * network-error signals switch polling on and off through _canUpdate and the two validation flags.
 * Start registers the lifecycle listener and every signal handler, and Stop removes them, so after
 * SetMatch stops for a new match, Start must be called again. Shutdown, SetMatch, Start, Stop, the
 * timer handler and the focus and quit callbacks throw ObjectDisposedException once disposed.
 */
using System;
using Engine;
using Network;
using System.Collections.Generic;
using Elements;
using Network;
using System.Timers;
using cyteria.bellevo.framework;
using UnityEngine;
using DG.Tweening;

namespace Game
{
	public class MayhemMatchUpdater : ILifeCycleListener, ILoggable, IDisposable
	{
		private Timer _timer = new Timer();
		private MayhemSocialClient _client;
		private OnlineMatch _match;
		/// <summary>
		/// Whether polling may restart the timer. It is set by playing-state enter, nudge
		/// completion, match-over errors and retries, and cleared by playing-state exit, accepted
		/// validation and completed matches.
		/// </summary>
		private bool _canUpdate;
		private MatchUpdaterFSM _matchUpdaterFSM;
		/// <summary>
		/// Retries left after a failed match update; while it is zero, a failure is reported
		/// instead of retried.
		/// </summary>
		private int _networkRetryRequestLeft;
		private const int MAX_NETWORK_RETRY_REQUEST = 0;

		public MayhemMatchUpdater(MayhemSocialClient client)
		{
			_client = client;
			_canUpdate = false;
			_networkRetryRequestLeft = 0;

			_lifeCycle = GlobalContext.Get().GetInstance<ILifeCycle>();
		
			// MakeRequest starts this FSM, and its IsRunning state keeps new requests from
			// starting while it is busy.
			_matchUpdaterFSM = new MatchUpdaterFSM(_client);
			_matchUpdaterFSM.Init();
		}

		public void Dispose()
		{
			if (!_disposed)
			{
				// The flag is set only after Dispose(bool) returns, so if that call throws, the
				// object stays undisposed and Dispose can be called again.
				Dispose(true);
				GC.SuppressFinalize(this);
				_disposed = true;
			}
		}
		
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Only the timer is released here; signal and lifecycle listeners stay registered
				// unless Stop or Shutdown ran first.
				_timer.Dispose();
			}
		}
		
		public void Shutdown() {
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
			// Stop runs first so the timer and all listeners are gone before the FSM shuts down.
			Stop ();
			
			if (_matchUpdaterFSM != null)
			{
				_matchUpdaterFSM.Shutdown ();
			}
		}

		public void SetMatch(ScrabbleMatch value) {
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
			// Stop runs before _match is reassigned so that it cancels the previous match's chat
			// room. It also removes every listener, so Start must be called again to resume
			// polling.
			if(value == null || value != _match)
			{
				Stop ();
			}
			
			// A match that is not an OnlineMatch leaves _match null, and the FSM keeps whatever
			// match it had before.
			_match = value as OnlineMatch;
			if(_match != null)
			{
				_matchUpdaterFSM.SetMatch (_match);

				// Chat is enabled only while the match is in progress, and in that case its last
				// message is loaded at once.
				bool needEnabled = !_match.IsCompleted;
				var chatRoom = _match.ChatRoom;
				if (chatRoom != null) {
					chatRoom.Enabled = needEnabled;
					if (needEnabled)
						chatRoom.LoadLastMessage ();
				}
			}
		}

		public void Start()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
			// The handlers registered here must mirror the ones removed in Stop.
			_lifeCycle.AddListener(this);
			
			Game.GameSignals gameSignals = cyteria.bellevo.framework.Singleton<Game.GameSignals>.Instance;
			gameSignals.PlayingStateEnter.AddListener(OnPlayingStateEnter);
			gameSignals.PlayingStateExit.AddListener(OnPlayingStateExit);
			gameSignals.OnlineMoveProcessStarted.AddListener(OnOnlineMoveProcessStarted);
			gameSignals.OnlineMoveProcessStopped.AddListener(OnOnlineMoveProcessStopped);
			gameSignals.TimerModeForceUpdateMatch.AddListener(OnTimerModeForceUpdateMatch);
			
			Engine.EngineSignals engineSignals = cyteria.bellevo.framework.Singleton<Engine.EngineSignals>.Instance;
			engineSignals.NudgeMoveCompleted.AddListener(OnNudgeMoveCompleted);
			engineSignals.OnlineMoveValidationAccepted.AddListener(OnOnlineMoveValidationAccepted);
			engineSignals.MatchAlreadyOverError.AddListener(OnMatchAlreadyOverError);
			engineSignals.StartMoveValidation.AddListener (OnStartMoveValidation);

			NetworkErrorsStateSignals networkErrorsSignals = cyteria.bellevo.framework.Singleton<Network.NetworkErrorsStateSignals>.Instance;
			networkErrorsSignals.NetworkMayhemMatchUpdateDone.AddListener(OnNetworkMayhemMatchUpdateDoneState);
			networkErrorsSignals.NetworkMayhemMatchUpdateFailed.AddListener(OnNetworkMayhemMatchUpdateFailedState);
		}
		
		public void Stop()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
			_lifeCycle.RemoveListener(this);
			
			if (_matchUpdaterFSM != null)
			{
				_matchUpdaterFSM.Stop ();
			}
			
			StopTimer ();
			
			Game.GameSignals gameSignals = cyteria.bellevo.framework.Singleton<Game.GameSignals>.Instance;
			gameSignals.PlayingStateEnter.RemoveListener(OnPlayingStateEnter);
			gameSignals.PlayingStateExit.RemoveListener(OnPlayingStateExit);
			gameSignals.OnlineMoveProcessStarted.RemoveListener(OnOnlineMoveProcessStarted);
			gameSignals.OnlineMoveProcessStopped.RemoveListener(OnOnlineMoveProcessStopped);
			gameSignals.TimerModeForceUpdateMatch.RemoveListener(OnTimerModeForceUpdateMatch);
			
			Engine.EngineSignals engineSignals = cyteria.bellevo.framework.Singleton<Engine.EngineSignals>.Instance;
			engineSignals.NudgeMoveCompleted.RemoveListener(OnNudgeMoveCompleted);
			engineSignals.OnlineMoveValidationAccepted.RemoveListener(OnOnlineMoveValidationAccepted);
			engineSignals.MatchAlreadyOverError.RemoveListener(OnMatchAlreadyOverError);
			engineSignals.StartMoveValidation.RemoveListener (OnStartMoveValidation);

			NetworkErrorsStateSignals networkErrorsSignals = cyteria.bellevo.framework.Singleton<Network.NetworkErrorsStateSignals>.Instance;
			networkErrorsSignals.NetworkMayhemMatchUpdateDone.RemoveListener(OnNetworkMayhemMatchUpdateDoneState);
			networkErrorsSignals.NetworkMayhemMatchUpdateFailed.RemoveListener(OnNetworkMayhemMatchUpdateFailedState);

			if (_match != null) {
				var chatRoom = _match.ChatRoom;
				if (chatRoom != null) {
					chatRoom.Cancel ();
				}
			}
		}

		private void OnStartMoveValidation() {
			// Blocks requests in OnUpdate from the start of validation until
			// OnOnlineMoveProcessStarted hands over to _onlineMoveValidationInProgress.
			_onlinePremoveValidationStarted = true;
		}

		public void OnOnlineMoveProcessStarted()
		{
			_onlinePremoveValidationStarted = false;
			_onlineMoveValidationInProgress = true;
		}
		
		public void OnOnlineMoveProcessStopped()
		{
			_onlineMoveValidationInProgress = false;
		}

		public bool IsUpdateInProgress
		{
			get { return ( _matchUpdaterFSM != null && _matchUpdaterFSM.IsRunning ); }
		}

		private void OnTimerModeForceUpdateMatch(OnlineMatch match) {
			// Only the match this updater holds is refreshed; OnUpdate(true) also restarts the
			// timer when _canUpdate is set.
			if(_match == match)
				OnUpdate(true);
		}
		
		/// <summary>
		/// System.Timers raises Elapsed on a thread-pool thread, so a timer tick is only marked
		/// here and handled by the next LC_OnUpdate on the main thread. A null eventArgs marks the
		/// direct call from StartTimer, which stops OnUpdate from restarting the timer again.
		/// </summary>
		public void OnTimerElapsed(object obj, ElapsedEventArgs eventArgs)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
			if (eventArgs != null)
			{
				_timerElapsed = true;
				return;
			}
			OnUpdate (eventArgs != null);
		}

		private void OnUpdate(bool startTimer = true) {
			if (this.IsLogEnabled())
				this.Log ("NET_PLAY. OnUpdate. _canUpdate=" + _canUpdate + ". startTimer=" + startTimer + ". _matchUpdaterFSM.IsRunning=" + _matchUpdaterFSM.IsRunning + ". _onlineMoveValidationInProgress=" + _onlineMoveValidationInProgress, LoggingCategory.NetworkPlay);
			// StartTimer calls OnTimerElapsed with null, which re-enters as OnUpdate(false) and
			// may already start the FSM. The IsRunning check below then skips a second request. A
			// tick runs as follows: LC_OnUpdate sees _timerElapsed, calls OnUpdate(true),
			// StartTimer restarts the interval, and the nested OnUpdate(false) calls MakeRequest
			// if the FSM is idle.
			if (_canUpdate && startTimer)
			{
				StartTimer ();
			}

			// No request starts while the FSM is busy, while a move is being validated or while a
			// premove validation has begun.
			if (!_matchUpdaterFSM.IsRunning && !_onlineMoveValidationInProgress && !_onlinePremoveValidationStarted)
			{
				MakeRequest ();
			}
		}
		
		private void OnPlayingStateEnter()
		{
			_canUpdate = true;
			StartTimer();
		}

		private void OnPlayingStateExit()
		{
			_canUpdate = false;
			StopTimer();
		}
		
		private void OnNudgeMoveCompleted()
		{
			_canUpdate = true;
			StartTimer ();
		}
		
		private void OnOnlineMoveValidationAccepted()
		{
			if (this.IsLogEnabled())
				this.Log ("NET_PLAY. OnOnlineMoveValidationAccepted()", LoggingCategory.NetworkPlay);
            if (NetworkState.IsConnectedToMayhem())
            {
                // Polling is switched off and a single request is made. With _canUpdate false,
                // OnUpdate(true) skips StartTimer and only calls MakeRequest if the FSM is idle.
                _onlineMoveValidationInProgress = false;
                _canUpdate = false;
                StopTimer();

                OnUpdate(true);
                PauseChatRoomUpdater();
            }
            else
                Singleton<NetworkErrorsStateSignals>.Instance.NetworkMayhemErrorState.Post();
		}

		private void OnNetworkMayhemMatchUpdateDoneState()
		{
			_networkRetryRequestLeft = 0;
		}
		
		private void OnNetworkMayhemMatchUpdateFailedState() {
			// When no retries are left, the failure is reported and the timer-mode landing page is
			// closed with false. Otherwise the counter drops by one and polling restarts, which
			// also makes an immediate request.
			if (_networkRetryRequestLeft == 0) {
				Singleton<NetworkErrorsStateSignals>.Instance.NetworkMayhemMatchUpdateNetworkError.Post();
				Singleton<GameSignals>.Instance.TimerModeLandingPageClose.Post(false);

				_networkRetryRequestLeft = 0;
			} else {
				_networkRetryRequestLeft--;
				_canUpdate = true;
				StartTimer();
			}
		}
		
		private void OnMatchAlreadyOverError()
		{
			// Polling resumes before the error is handled. The current session's match is then
			// reported as errorMayhemNoSuchMatchID and the game scene is left.
			_canUpdate = true;
			_onlineMoveValidationInProgress = false;
			StartTimer();
			if (this.IsLogEnabled())
				this.Log ("NET_PLAY. OnMatchAlreadyOverError", LoggingCategory.NetworkPlay);
			OnlineMatch match = MatchSessionManager.Instance.CurrentMatch as OnlineMatch;
			if (match != null) {
				MatchSession matchSession = MatchSessionManager.Instance.CurrentMatchSession;
				if (matchSession != null) {
					matchSession.ErrorOnMatchResumed(match, NetworkError.errorMayhemNoSuchMatchID);
					Singleton<LoadNextMatchSignals>.Instance.ExitingGameSceneManually.Send ();
					Singleton<UISignals>.Instance.CloseAvailablePopups.Send();
					Singleton<GameSignals>.Instance.RemoveGrayMaskOverMainMenu.Post ();
					// A Back signal is also posted, but only in portrait and only when the game
					// window is not moved to the right panel.
					if (Singleton<DisplayManager>.Instance.IsPortrait && !Singleton<GameWindowState>.Instance.IsMovedToRightPanel())
						Singleton<UISignals>.Instance.Back.Post ();
				}
			}
		}

		public static List<PlayData> CreatePlayDataList(String playData)
		{
			List<PlayData> result = new List<PlayData>();
			// Empty segments are dropped, so "a;;b;" yields two PlayData entries. A null playData
			// throws NullReferenceException.
			String[] words = playData.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < words.Length; i ++)
			{
				result.Add(new PlayData(words[i]));
			}
			return result;
		}
		
		private void StartTimer()
		{
			// The default interval is RefreshPlayTimeMs. When IsCurrentUserLocal holds and the
			// match is not in timer mode, RefreshPlayOnMyTurnTimeMs is used instead.
			int refreshTimeTMs = Singleton<MayhemClientDefines>.Instance.RefreshPlayTimeMs;
			if (_match != null && _match.IsCurrentUserLocal) {
				if (!_match.IsTimerMode())
					refreshTimeTMs = Singleton<MayhemClientDefines>.Instance.RefreshPlayOnMyTurnTimeMs;
			}

			// Detaching first keeps at most one handler attached across repeated StartTimer calls.
			// A non-positive interval leaves no handler attached, so later ticks reach nothing.
			_timer.Elapsed -= OnTimerElapsed;
			if(refreshTimeTMs > 0)
			{
				_timer.Elapsed += OnTimerElapsed;
				_timer.Interval = refreshTimeTMs;
				_timer.Start();
				// The null argument makes OnTimerElapsed run OnUpdate(false) at once, so the first
				// request does not wait a full interval.
				OnTimerElapsed( _timer, null );
			}
		}
		
		private void StopTimer()
		{
			_timer.Elapsed -= OnTimerElapsed;
			_timer.Stop();
		}
		
		private void MakeRequest()
		{
			if (this.IsLogEnabled())
				this.Log ("NET_PLAY. MakeRequest(). _match=" + _match, LoggingCategory.NetworkPlay);

			if (_match != null)
			{
				// The FSM is started only when idle. A completed match then stops polling until a
				// handler sets _canUpdate again; otherwise chat is refreshed along with the
				// update.
				if(!_matchUpdaterFSM.IsRunning)
				{
					_matchUpdaterFSM.Start();
				}
				
				if(_match.IsCompleted)
				{
					_canUpdate = false;
					StopTimer();
				} else {
					ChatRoom chatRoom = _match.ChatRoom;
					if (chatRoom != null)
						chatRoom.LoadLastMessage ();
				}
			}
		}

		private void PauseChatRoomUpdater() {
			if(_match != null && _match.ChatRoom != null) {
				var chatRoom = _match.ChatRoom;
				if(chatRoom != null)
					chatRoom.Pause();
			}
		}
		
		public void LC_OnPause(bool pause)
		{
		}
		
		public void LC_OnFocusChanged(bool focus)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
			// Regaining focus restarts the timer, with an immediate update, only when polling is
			// allowed. Losing focus stops the timer but leaves _canUpdate unchanged, so polling
			// resumes when focus returns.
			if (focus && _canUpdate)
			{
				StartTimer();
			}
			else if (!focus)
			{
				StopTimer();
			}
		}
		
		public void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
		{
		}
		
		public void LC_OnUpdate(float dt)
		{
			// The flag is cleared before OnUpdate, so a tick that arrives during the update is
			// kept for the next frame.
			if (_timerElapsed)
			{
				_timerElapsed = false;
				OnUpdate (true);
			}
		}
		
		public void LC_OnUpdateGUI()
		{
		}
		
		public void LC_OnApplicationQuit()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
			// Only the lifecycle listener is removed here; signal handlers stay registered until
			// Stop.
			_lifeCycle.RemoveListener(this);
		}
		
		public void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID)
		{
		}
		
		private ILifeCycle _lifeCycle;

		/// <summary>
		/// Set while an online move is being processed; while set, OnUpdate makes no request.
		/// </summary>
		private bool _onlineMoveValidationInProgress = false;
		private bool _onlinePremoveValidationStarted = false;

		private bool _disposed = false;

		/// <summary>
		/// Set by a timer tick on a pool thread, cleared on the main thread.
		/// </summary>
		private volatile bool _timerElapsed = false;
	}
}
