/*
 * Coordinates one FilteredMatchesLoader per filter (my-turn, recent, completed) behind one
 * controller. Calls for a filter go to its loader, and Init, Shutdown, Cancel and the auto-update
 * switch reach all three. Once all online recent matches are loaded, it may clear the game scene
 * and, in landscape, resume the latest match. If the completed list is still loading, the resume
 * waits for that list's signal.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Network;
using Game.Internal;
using cyteria.bellevo.framework;

namespace Game
{
    public class LoadAllMatchesController : ILoggable
    {
        private MatchSessionManager _sessionManager;
        /// <summary>
        /// The first StartLoadingMatches call starts the timers of all loaders.
        /// </summary>
        private bool _firstCall = true;
        private Dictionary<MatchFilter, FilteredMatchesLoader> _matchLoaders = new Dictionary<MatchFilter, FilteredMatchesLoader>();

        public LoadAllMatchesController(MatchSessionManager sessionManager)
        {
            _sessionManager = sessionManager;
            // Keys must cover every filter passed in, since lookups use the indexer and do not
            // check.
            _matchLoaders.Add(MatchFilter.matchFilterMyTurn, new MyTurnMatchesLoader());
            _matchLoaders.Add(MatchFilter.matchFilterRecent, new RecentMatchesLoader());
            _matchLoaders.Add(MatchFilter.matchFilterCompleted, new CompletedMatchesLoader());
        }

        public void Init()
        {
            Singleton<GameSignals>.Instance.AllOnlineRecentMatchesLoaded.AddListener(OnAllOnlineRecentMatchesLoaded);
            foreach (var loader in _matchLoaders.Values)
            {
                loader.Init();
            }
        }

        public void Shutdown()
        {
            Singleton<GameSignals>.Instance.AllOnlineRecentMatchesLoaded.RemoveListener(OnAllOnlineRecentMatchesLoaded);
            foreach (var loader in _matchLoaders.Values)
            {
                loader.Shutdown();
            }
        }

        public bool AutoUpdateMatches
        {
            get
            {
                // Reads the my-turn loader only; the setter keeps all three in step.
                return _matchLoaders[MatchFilter.matchFilterMyTurn].AutoUpdating;
            }
            set
            {
                foreach (var loader in _matchLoaders.Values)
                {
                    loader.AutoUpdating = value;
                }
            }
        }

        public void StartLoadingMatches(MatchFilter matchFilter, bool resetTimer = false, bool forceCompleteReload = false)
        {
            if (_firstCall)
            {
                foreach (var loader in _matchLoaders.Values)
                {
                    loader.SwitchTimer(true);
                }
                _firstCall = false;
            }
            
            var filteredLoader = _matchLoaders[matchFilter];    

            // Without this stop, an auto-updating loader whose timer is running refuses
            // LoadMatches and only posts its finished signal, so the list then waits for the next
            // tick.
            if (resetTimer || forceCompleteReload)
            {
                filteredLoader.SwitchTimer(false);
            }

            filteredLoader.LoadMatches(forceCompleteReload);
        }

        public void StartLoadingMatch(MatchFilter matchFilter, MatchUpdaterFSM.GetMatchHandler getMatchHandler, long lastUpdateTime)
        {
            var filteredLoader = _matchLoaders[matchFilter];
            // Stopping first meets the stopped-timer condition the loader checks before updating a
            // match.
            filteredLoader.SwitchTimer(false);
            filteredLoader.UpdateMatch(getMatchHandler, lastUpdateTime);
        }

        public void StartLoadingMatch(MatchMode mode, MatchFilter matchFilter, PlayAnyoneFSM.LoadNewMatchHandler loadMatchHandler, string matchID)
        {
            var filteredLoader = _matchLoaders[matchFilter];    
            filteredLoader.SwitchTimer(false);  
            filteredLoader.LoadMatch(mode, loadMatchHandler, matchID);
        }

        public void Cancel()
        {
            foreach (var loader in _matchLoaders.Values)
            {
                loader.Cancel();
            }
        }

        private void OnAllOnlineRecentMatchesLoaded(bool hasChanges)
        {
            ScrabbleMatch match = _sessionManager.CurrentMatch;
            // In portrait, a change with no current match only clears the scene and navigates
            // back; nothing is resumed.
            if (Singleton<DisplayManager>.Instance.IsPortrait)
            {
                if (match == null && hasChanges)
                {
                    Singleton<GameSignals>.Instance.ClearGameScene.Send();
                    Singleton<UISignals>.Instance.Back.Post();
                }
                
                return;
            }
            
            if (match == null && hasChanges)
            {
                Singleton<GameSignals>.Instance.ClearGameScene.Send();
                match = _sessionManager.GetLatestMatch(NetworkState.IsConnectedToMayhem());
                if (match != null)
                {
                    // Completed matches still loading: resume once they arrive, through the
                    // one-shot ResumeMatch listener.
                    if (_matchLoaders[MatchFilter.matchFilterCompleted].IsLoading)
                    {
                        Singleton<GameSignals>.Instance.AllOnlineCompletedMatchesLoaded.AddListener(ResumeMatch);
                    }
                    else if (Singleton<OnboardingManager>.Instance.IsOnboardingDone)
                    {
                        _sessionManager.ResumeMatch(match, MatchSessionManager.MatchResumingProps.matchResumingStayMainMenu);
                    }
                }
                else
                {
                    // No match to resume, so the current session type is set to invalid.
                    _sessionManager.SetCurrentMatchSessionType(MatchMode.gameModeInvalid);
                }
            }
        }

        public void SetTimeDelayForListRefresh(int delayMs)
        {
            // Recent and completed share this delay; my-turn has its own setter. Non-positive
            // values are ignored by the loader.
            _matchLoaders[MatchFilter.matchFilterRecent].UpdateIntervalMs = delayMs;
            _matchLoaders[MatchFilter.matchFilterCompleted].UpdateIntervalMs = delayMs;
        }

        public void SetMyTurnMatchListRefreshDelay(int delayMs)
        {
            _matchLoaders[MatchFilter.matchFilterMyTurn].UpdateIntervalMs = delayMs;
        }

        private void ResumeMatch(bool hasChanges)
        {
            // Removed first so the listener runs once per registration.
            Singleton<GameSignals>.Instance.AllOnlineCompletedMatchesLoaded.RemoveListener(ResumeMatch);
            var match = _sessionManager.GetLatestMatch(NetworkState.IsConnectedToMayhem());
            if (match != null && Singleton<OnboardingManager>.Instance.IsOnboardingDone)
            {
                _sessionManager.ResumeMatch(match, MatchSessionManager.MatchResumingProps.matchResumingStayMainMenu);
            }
            else
            {
                _sessionManager.SetCurrentMatchSessionType(MatchMode.gameModeInvalid);
            }
        }
    }
}
