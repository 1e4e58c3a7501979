/*
 * Runs loading and refreshing of match lists for a single filter across the online session modes.
 * LoadMatches asks every session in the online mode range to load, records three modes in
 * _downloadingSessions, and stops the timer. As each mode reports back through OnLoaded, its entry
 * is removed. When the list empties, OnFilterFinish posts the filter's all-loaded signal and
 * restarts the timer. Single-match updates and loads wait, polling every two frames, until their
 * mode is idle and the timer is stopped.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Network;
using Utils;
using cyteria.bellevo.framework;

namespace Game.Internal
{
	internal abstract class FilteredMatchesLoader : ILoggable
	{
	    private MatchFilter _filter;
	    private MatchSessionManager _sessionManager;
	    private bool _autoUpdating;
	    private UnityTimer _timedUpdater;
        private Stopwatch _simpleTimer;
	    /// <summary>
	    /// Single pending slot: a second UpdateMatch before the first is performed overwrites the
	    /// handler and time.
	    /// </summary>
	    private MatchUpdaterFSM.GetMatchHandler _currentGetMatchHandler = null;
        private long _currentLastUpdateTime = 0;
        /// <summary>
        /// Set while an update or load waits its turn. While set, SwitchTimer(true) stops both
        /// timers instead of starting one, so a load finishing in the meantime cannot restart the
        /// refresh.
        /// </summary>
        private bool _dontSwitchTimerOn = false;
	    private PlayAnyoneFSM.LoadNewMatchHandler _currentLoadMatchHandler = null;
	    private string _currentCreatedMatchID = null;
        private MatchMode _currentMatchMode;

        /// <summary>
        /// Modes whose results are still awaited; the filter is done when this empties. It is a
        /// list, so a mode added twice must be reported twice before it is gone.
        /// </summary>
        private List<MatchMode> _downloadingSessions = new List<MatchMode>();

	    protected FilteredMatchesLoader(MatchFilter filter)
        {
            _filter = filter;
            _sessionManager = Singleton<MatchSessionManager>.Instance;
            // New loaders refresh on the repeating timer; when this is false, a stopwatch gates
            // manual reloads instead.
            _autoUpdating = true;
            _timedUpdater = GlobalContext.Get().NewInstance<UnityTimer>();
            _simpleTimer = new Stopwatch();
        }

		public virtual void Init()
		{
            _timedUpdater.Init();
            // Each timer tick reruns LoadMatches, which then runs the MayLoadMatches check.
            _timedUpdater.OnElapsedTimeEvent = () =>
            {
                LoadMatches();
            };
		    GameSignals gameSignals = Singleton<GameSignals>.Instance;
		    // Failures and cancels count as a mode finishing without refreshing the session
		    // manager's lists.
		    gameSignals.SessionMatchesLoadingFailed.AddListener(OnLoaded);
            gameSignals.SessionMatchCancel.AddListener(OnLoaded);
		}

		public virtual void Shutdown()
		{
            _timedUpdater.Shutdown();
            GameSignals gameSignals = Singleton<GameSignals>.Instance;
            gameSignals.SessionMatchesLoadingFailed.RemoveListener(OnLoaded);
            gameSignals.SessionMatchCancel.RemoveListener(OnLoaded);
		}

        public bool AutoUpdating
        {
            get
            {
                return _autoUpdating;
            }
            set
            {
                // TimerIsRunning is read before the assignment, so it checks the timer of the old
                // mode. After the assignment, stopping and starting brings up the timer of the new
                // mode.
                var needRestart = (_autoUpdating != value) &&
                                  TimerIsRunning;
                _autoUpdating = value;
                if (needRestart)
                {
                    SwitchTimer(false);
                    SwitchTimer(true);
                }
            }
        }

        public bool TimerIsRunning
        {
            get
            {
                // Only the timer matching the current mode counts.
                return AutoUpdating ? _timedUpdater.IsRunning : _simpleTimer.IsRunning;
            }
        }

        public void SwitchTimer(bool on)
        {
            // While a wait is pending, a request to switch on falls through to the stop branch.
            if (on && !_dontSwitchTimerOn)
            {
                if (AutoUpdating)
                {
                    _timedUpdater.Start();
                }
                else
                {
                    _simpleTimer.Start();
                }
            }
            else
            {
                _timedUpdater.Stop();
                // Reset also zeros the elapsed time, so in manual mode the interval is measured
                // again from the next start.
                _simpleTimer.Reset();
            }
        }

        public int UpdateIntervalMs
        {
            get { return _timedUpdater.IntervalMs; }
            set
            {
                // Zero or negative values are ignored and the old interval stays.
                if (value > 0)
                {
                    _timedUpdater.IntervalMs = value;
                }
            }
        }

        public bool IsLoading
        {
            get
            {
                // A stopped timer counts as loading, since the timer is stopped from the start of
                // a load until OnFilterFinish.
                return !_downloadingSessions.Empty() || !TimerIsRunning;
            }
        }

        public void LoadMatches(bool forceCompleteReload = false)
        {
            // Refused loads still post the filter's finished signal and restart the timer. Only
            // the my-turn filter asks the session manager to take in its lists here.
            if (!MayLoadMatches())
            {
                OnFilterFinish(_filter == MatchFilter.matchFilterMyTurn);
                return;
            }
            // Only these three modes are awaited, whatever the loop below requests.
            _downloadingSessions.Add(MatchMode.gameModeOnlineStart);
            _downloadingSessions.Add(MatchMode.gameModeOnlineOrigin);
            _downloadingSessions.Add(MatchMode.gameModeOnlineFacebook);

            // Stopping the timer keeps IsLoading true and makes later MayLoadMatches calls refuse
            // until OnFilterFinish restarts it.
            SwitchTimer(false);
            for (MatchMode mode = MatchMode.gameModeOnlineStart; mode <= MatchMode.gameModeOnlineBuddyListNewGame; ++mode)
            {
                // Sessions already loading this filter are skipped rather than asked twice.
                if (!_sessionManager.GetSession(mode).IsLoading(_filter))
                {
                    _sessionManager.GetSession(mode).LoadMatches(_filter, forceCompleteReload);
                }
            }
        }

        public void UpdateMatch(MatchUpdaterFSM.GetMatchHandler getMatchHandler, long lastUpdateTime)
        {
            _currentGetMatchHandler = getMatchHandler;
            _currentLastUpdateTime = lastUpdateTime;
            if (!MayLoadOrUpdateMatch(getMatchHandler.GetOnlineMatch().SessionType))
            {
                // Blocks the timer from being restarted while WaitForPossibilityToUpdateMatch
                // polls.
                _dontSwitchTimerOn = true;
                CoroutineCreator.Instance.DelayActionNumberOfFrames(WaitForPossibilityToUpdateMatch, 2);
                return;
            }
            PerformUpdateMatch();
        }

        private bool MayLoadOrUpdateMatch(MatchMode mode)
        {
            // True only when this mode is not awaited, its session is idle for this filter, and
            // the active timer is stopped.
            return (!_downloadingSessions.Contains(mode) &&
                    !_sessionManager.GetSession(mode).IsLoading(_filter) &&
                    (AutoUpdating ? !_timedUpdater.IsRunning : !_simpleTimer.IsRunning));
        }

        private void WaitForPossibilityToUpdateMatch()
        {
            if (!MayLoadOrUpdateMatch(_currentGetMatchHandler.GetOnlineMatch().SessionType))
            {
                if (this.IsLogEnabled())
                {
                    this.Log("NET_PLAY. LVB. !MayUpdateMatch. Mode=" + _currentGetMatchHandler.GetOnlineMatch().SessionType + ". _downloadingSessions.Contains()=" + _downloadingSessions.Contains(_currentGetMatchHandler.GetOnlineMatch().SessionType)
                             + ". IsLoading=" + _sessionManager.GetSession(_currentGetMatchHandler.GetOnlineMatch().SessionType).IsLoading(_filter) + ". AutoUpdating=" + AutoUpdating + ". timer=" + (AutoUpdating ? _timedUpdater.IsRunning : _simpleTimer.IsRunning), LoggingCategory.NetworkPlay);
                }
                // Polls again two frames later, with no limit on retries.
                CoroutineCreator.Instance.DelayActionNumberOfFrames(WaitForPossibilityToUpdateMatch, 2);
                return;
            }
            PerformUpdateMatch();
        }

        private void PerformUpdateMatch()
        {
            if (this.IsLogEnabled())
            {
                this.Log("NET_PLAY. PerformUpdateMatch. _currentGetMatchHandler.GetOnlineMatch().id=" + _currentGetMatchHandler.GetOnlineMatch().MatchID_Ext, LoggingCategory.NetworkPlay, null);
            }
            _dontSwitchTimerOn = false;
            // If the session does not start a load, the timer is restarted at once, because no
            // OnLoaded will arrive to do it.
            SwitchTimer(false);
            if (_sessionManager.GetSession(_currentGetMatchHandler.GetOnlineMatch().SessionType).LoadMatch(_filter, _currentGetMatchHandler, _currentLastUpdateTime))
            {
                // The mode is now awaited, so its OnLoaded completion will end the filter load
                // through OnFilterFinish.
                _downloadingSessions.Add(_currentGetMatchHandler.GetOnlineMatch().SessionType);
            }
            else
            {
                SwitchTimer(true);
            }
        }

        public void LoadMatch(MatchMode mode, PlayAnyoneFSM.LoadNewMatchHandler loadMatchHandler, string matchID)
        {
            _currentLoadMatchHandler = loadMatchHandler;
            _currentCreatedMatchID = matchID;
            _currentMatchMode = mode;
            // Same wait-then-perform path as UpdateMatch, but for a new match by ID in the given
            // mode.
            if (!MayLoadOrUpdateMatch(mode))
            {
                _dontSwitchTimerOn = true;
                CoroutineCreator.Instance.DelayActionNumberOfFrames(WaitForPossibilityToLoadMatch, 2);
                return;
            }
            PerformLoadMatch();
        }

        private void WaitForPossibilityToLoadMatch()
        {
            if (!MayLoadOrUpdateMatch(_currentMatchMode))
            {
                if (this.IsLogEnabled())
                {
                    this.Log("NET_PLAY. LVB. !MayLoadMatch. Mode=" + _currentMatchMode + ". _downloadingSessions.Contains()=" + _downloadingSessions.Contains(_currentMatchMode)
                             + ". IsLoading=" + _sessionManager.GetSession(_currentMatchMode).IsLoading(_filter) + ". AutoUpdating=" + AutoUpdating + ". timer=" + (AutoUpdating ? _timedUpdater.IsRunning : _simpleTimer.IsRunning));
                }
                CoroutineCreator.Instance.DelayActionNumberOfFrames(WaitForPossibilityToLoadMatch, 2);
                return;
            }
            PerformLoadMatch();
        }

        private void PerformLoadMatch()
        {
            if (this.IsLogEnabled())
            {
                this.Log("NET_PLAY. PerformLoadMatch");
            }
            _dontSwitchTimerOn = false;
            SwitchTimer(false);
            // The session gets the match ID; a false return means nothing started, so the refresh
            // resumes.
            if (_sessionManager.GetSession(_currentMatchMode).LoadMatch(_filter, _currentLoadMatchHandler, _currentCreatedMatchID))
            {
                _downloadingSessions.Add(_currentMatchMode);
            }
            else
            {
                SwitchTimer(true);
            }
        }

        public void Cancel()
        {
            // Posts the finished signal without a session-manager update, then forgets all awaited
            // modes. Replies that arrive later find the list empty and are ignored.
            if (!_downloadingSessions.Empty())
            {
                OnFilterFinish(false);
                _downloadingSessions.Clear();
            }
        }

        /// <summary>
        /// Protected so subclasses can subscribe to their own filter's loaded signal and pass
        /// through its update flag.
        /// </summary>
        protected void OnLoadedAndNeedUpdate(MatchMode matchMode, bool needUpdate)
        {
            OnLoaded(matchMode, needUpdate);
        }

        private void OnLoaded(MatchMode matchMode)
        {
            OnLoaded(matchMode, false);
        }

        private bool MayLoadMatches()
        {
            // Parsed as AutoUpdating ? timer stopped : (stopwatch stopped || elapsed >= interval).
            // For example, in manual mode with a 30000 ms interval, a reload at 12000 ms elapsed
            // is refused and one at 30000 ms is allowed.
            return _downloadingSessions.Empty() &&
                    (AutoUpdating ? !_timedUpdater.IsRunning : !_simpleTimer.IsRunning ||
                    !(_simpleTimer.ElapsedMilliseconds < UpdateIntervalMs));
        }

        private void OnLoaded(MatchMode matchMode, bool updateSessionManager)
        {
            // Non-online modes and replies when nothing is awaited are ignored.
            if (matchMode.IsOnlineMatchMode() && !_downloadingSessions.Empty())
            {
                if (_downloadingSessions.Contains(matchMode))
                {
                    _downloadingSessions.Remove(matchMode);
                }
                // For example, with {Start, Origin, Facebook} awaited: Origin leaves {Start,
                // Facebook}, then Start and Facebook empty it. The flag of the last reply alone
                // decides whether lists are updated.
                if (_downloadingSessions.Empty())
                {
                    OnFilterFinish(updateSessionManager);
                }
            }
        }

        private void OnFilterFinish(bool updateSessionManager)
        {
            var gameSignals = Singleton<GameSignals>.Instance;
            var hasChanges = false;
            // hasChanges stays false unless the session manager is asked and reports changes.
            if (_filter == MatchFilter.matchFilterRecent)
            {
                if (updateSessionManager)
                {
                    hasChanges = _sessionManager.OnRecentMatchesReceived();
                }
                gameSignals.AllOnlineRecentMatchesLoaded.Post(hasChanges);
            }
            else if (_filter == MatchFilter.matchFilterCompleted)
            {
                if (updateSessionManager)
                {
                    hasChanges = _sessionManager.OnCompletedMatchesReceived();
                }
                gameSignals.AllOnlineCompletedMatchesLoaded.Post(hasChanges);
            }
            else
            {
                if (updateSessionManager)
                {
                    hasChanges = _sessionManager.OnMyTurnMatchesReceived();
                }
                gameSignals.AllOnlineMyTurnMatchesLoaded.Post(hasChanges);
            }
            // Restarts refresh, unless a single-match wait is pending.
            SwitchTimer(true);
        }
    }
}
