/*
 * Keeps a session's matches and moves one match through its stages. A match built by the creator
 * or resumed is staged in _nextMatch, and LaunchNextMatch releases the current match and sets the
 * staged one up as current, with validators, players, AI and a save. Matches sit in three lists:
 * recent, a cache of matches taken out of the recent list, and completed. Loads arrive through the
 * listener callbacks and are merged into these lists by match ID, keeping existing objects and
 * copying new data into them. Signals report each outcome to the rest of the game.
 */
using System.Collections.Generic;
using cyteria.bellevo.framework;
using UnityEngine;
using Utils;

namespace Game
{
    public abstract class MatchSession : IMatchSessionListener, ILoggable
    {
        // Protected data.
        protected ScrabbleMatch _currentMatch;
        /// <summary>
        /// Match that was created or resumed and waits for LaunchNextMatch to make it current.
        /// </summary>
        protected ScrabbleMatch _nextMatch;
        /// <summary>
        /// Matches taken out of the recent list but kept, so that later merges and moves to the
        /// completed list can still find them.
        /// </summary>
        protected List<ScrabbleMatch> _recentMatchContainerCache = new List<ScrabbleMatch>();
        protected List<ScrabbleMatch> _recentMatchContainer = new List<ScrabbleMatch>();
        protected List<ScrabbleMatch> _completedMatchContainer = new List<ScrabbleMatch>();

        private MatchCreator _matchCreator;
        private MatchMode _sessionType;
        /// <summary>
        /// Chooses how OnMatchResumed switches screens; each ResumeMatch call sets it, and it
        /// starts as go-to-game-scene.
        /// </summary>
        private MatchSessionManager.MatchResumingProps _matchResumingProps;

        public MatchSession(MatchMode sessionType)
        {
            _currentMatch = null;
            _nextMatch = null;
            _matchCreator = null;

            _sessionType = sessionType;

            _matchResumingProps = MatchSessionManager.MatchResumingProps.matchResumingGoToGameScene;
        }

        /// <summary>
        /// Must run before any create, resume or load call, since those use _matchCreator without a
        /// null check.
        /// </summary>
        public virtual void Init()
        {
            _matchCreator = CreateMatchCreator();
            _matchCreator.RegisterListener(this);
        }

        public virtual void Shutdown()
        {
            ReleaseAllMatches();
        }

        /// <summary>
        /// The staged match is only cleared of moves and racks, not shut down, before its reference
        /// is dropped.
        /// </summary>
        public void Cancel()
        {
            if (_matchCreator != null)
            {
                _matchCreator.Cancel();
            }

            if (_nextMatch != null)
            {
                _nextMatch.ClearMoves();
                _nextMatch.ClearRacks();
            }

            _nextMatch = null;

            CancelImpl();
        }

        public void Logout()
        {
            Cancel();
            ReleaseAllMatches();
            LogoutImpl();
        }

        public virtual void LaunchNextMatch()
        {
            if (_nextMatch != null)
            {
                // The current match is released first so that OnMatchReleased still sees the old
                // match; the creator is cancelled after the switch, which shuts down any match it
                // still holds that was not handed over.
                ReleaseCurrentMatch();
                InitCurrentMatch(_nextMatch);

                if (_matchCreator != null)
                    _matchCreator.Cancel();

                _nextMatch = null;
            }
        }

        /// <summary>
        /// Method is called when new match is started.
        /// </summary>
        public void CreateNewMatch(Engine.MatchProperties props)
        {
            // The subclass setup runs before creation starts, because the creator can report back
            // at once, as LocalMatchCreator does when no server call is needed.
            CreateNewMatchImpl();

            _matchCreator.Create(props);
        }

        /// <summary>
        /// Method is called when match is resumed.
        /// </summary>
        public void ResumeMatch(ScrabbleMatch match, MatchSessionManager.MatchResumingProps props)
        {
            // The props are stored before the creator is called, because the creator may call
            // OnMatchResumed at once, and that method reads them.
            _matchResumingProps = props;
            ResumeMatchImpl(match);
            _matchCreator.ResumeMatch(match);
        }

        /// <summary>
        /// Method is used to deactivate current match and destroy all objects.
        /// </summary>
        public void ReleaseCurrentMatch()
        {
            if (_currentMatch != null)
            {
                // OnMatchReleased runs while _currentMatch still points at the match, so overrides
                // can save it before it is unloaded.
                _currentMatch.MatchAIController.Shutdown();

                OnMatchReleased();

                _currentMatch.Unload();
                _currentMatch = null;
            }
        }

        public virtual void RemoveRecentMatch(ScrabbleMatch match)
        {
            // The match is moved into the cache rather than dropped, so MoveMatchToCompleted and
            // later merges can still reach it.
            if (_recentMatchContainer.Contains(match))
            {
                _recentMatchContainerCache.Add(match);
                _recentMatchContainer.Remove(match);
            }
            else
            {
                if (this.IsLogEnabled())
                    this.Log("MatchSession::RemoveMatch: The specified match was not found in mMatchVector!");
            }
        }

        public virtual void OnMatchDeleted(ScrabbleMatch deletedMatch)
        {
            _recentMatchContainer.Remove(deletedMatch);
            _completedMatchContainer.Remove(deletedMatch);
            _recentMatchContainerCache.Remove(deletedMatch);
        }

        public ScrabbleMatch CurrentMatch
        {
            get
            {
                return _currentMatch;
            }
        }

        public ScrabbleMatch NextMatch
        {
            get
            {
                return _nextMatch;
            }
        }

        public void UpdateMatchesFromCache(List<ScrabbleMatch> loadedMatches, List<ScrabbleMatch> cached, List<ScrabbleMatch> container, bool reverse = false)
        {
            // The by-ID merge and the final sort run only for session types above gameModeOnline;
            // for the others the container ends up holding exactly the loaded matches.
            bool hasCacheAndContainer = _sessionType > MatchMode.gameModeOnline;
            // When a cache is given, tempCached is that same list, so the container's old entries
            // are moved into the caller's cache; with no cache, a scratch list takes them and they
            // are dropped.
            List<ScrabbleMatch> tempCached = cached ?? new List<ScrabbleMatch>();
            tempCached.AddRange(container);
            container.Clear();
            if (hasCacheAndContainer && !loadedMatches.Empty())
            {
                // Example: container [A, B], cache [C], loaded [B2, D] where B2 has B's ID.
                // tempCached becomes [C, A, B]; B absorbs B2 and goes back into the container, and
                // B2 leaves the loaded list. D is appended below, giving container [B, D] before
                // sorting, while the cache keeps [C, A].
                for (int i = tempCached.Count - 1; i >= 0; i--)
                {
                    var cm = tempCached[i];
                    for (int m = loadedMatches.Count - 1; m >= 0; m--)
                    {
                        var localMatch = loadedMatches[m];
                        if (cm.MatchID == localMatch.MatchID)
                        {
                            var localMove = localMatch.Properties.Moves.Empty() ? null : localMatch.Properties.Moves.Last();
                            var cachedMove = cm.Properties.Moves.Empty() ? null : cm.Properties.Moves.Last();
                            // There is a new play when either side has no moves or when their last
                            // moves compare unequal.
                            var hasNewPlay = localMove == null || cachedMove == null || localMove.CompareTo(cachedMove) != 0;
                            cm.Copy(localMatch, hasNewPlay);
                            cm.HasNewPlays = hasNewPlay;
                            // The loaded copy is consumed, so it is not appended again below, and
                            // the existing object keeps its place in the UI.
                            loadedMatches.RemoveAt(m);
                            container.Add(cm);
                            tempCached.Remove(cm);
                            break;
                        }
                    }
                }
            }

            // Loaded matches with no existing counterpart are added as new objects.
            if (!loadedMatches.Empty())
            {
                container.AddRange(loadedMatches);
            }

            if (cached != null)
            {
                cached = tempCached;
            }

            if (hasCacheAndContainer)
            {
                container.Sort(new ScrabbleMatch.ChronologicalMatchSort(reverse));
            }
        }

        public void UpdateMyTurnMatches(List<ScrabbleMatch> loadedMatches)
        {
            // Only the recent list is searched, and existing entries stay in place; data is copied
            // only when the last moves differ or either side has no moves.
            foreach (var cm in _recentMatchContainer)
            {
                for (int m = loadedMatches.Count - 1; m >= 0; m--)
                {
                    var localMatch = loadedMatches[m];
                    if (localMatch.MatchID == cm.MatchID)
                    {
                        var localMove = localMatch.Properties.Moves.Empty() ? null : localMatch.Properties.Moves.Last();
                        var cachedMove = cm.Properties.Moves.Empty() ? null : cm.Properties.Moves.Last();
                        var hasNewPlay = localMove == null || cachedMove == null || localMove.CompareTo(cachedMove) != 0;
                        if (hasNewPlay)
                        {
                            cm.Copy(localMatch, true);
                            cm.HasNewPlays = true;
                        }
                        loadedMatches.Remove(localMatch);
                        m--;
                    }
                }
            }

            // Loaded matches that matched no recent entry are appended, and the whole list is then
            // sorted chronologically with reverse set to false.
            if (!loadedMatches.Empty())
            {
                _recentMatchContainer.AddRange(loadedMatches);
            }

            _recentMatchContainer.Sort(new ScrabbleMatch.ChronologicalMatchSort(false));
        }

        public List<ScrabbleMatch> RecentMatches
        {
            get
            {
                return _recentMatchContainer;
            }
        }

        public List<ScrabbleMatch> CompletedMatches
        {
            get
            {
                return _completedMatchContainer;
            }
        }

        public virtual void SaveCurrentMatch()
        {
        }

        public virtual void DeleteCurrentMatch()
        {
        }

        public bool IsLoading(Utils.MatchFilter matchFilter)
        {
            return _matchCreator.IsLoading(matchFilter);
        }
        public int LoadMatches(Utils.MatchFilter matchFilter, bool forceCompleteReload = false)
        {
            return _matchCreator.LoadMatches(matchFilter, forceCompleteReload);
        }
        public bool LoadMatch(Utils.MatchFilter matchFilter, MatchUpdaterFSM.GetMatchHandler getMatchHandler, long lastUpdateTime)
        {
            return _matchCreator.LoadMatch(matchFilter, getMatchHandler, lastUpdateTime);
        }
        public bool LoadMatch(Utils.MatchFilter matchFilter, PlayAnyoneFSM.LoadNewMatchHandler loadMatchHandler, string matchID)
        {
            return _matchCreator.LoadMatch(matchFilter, loadMatchHandler, matchID);
        }
        public void LoadCachedMatches(out int nOnline, out int nRecent)
        {
            _matchCreator.LoadCachedMatches(out nOnline, out nRecent);
        }

        public bool IsLoadingMatches
        {
            get { return _matchCreator.IsLoadingMatches; }
        }

        public MatchMode SessionType
        {
            get
            {
                return _sessionType;
            }
        }

        public virtual void MoveCurrentMatchToComplete()
        {
            MoveMatchToCompleted(_currentMatch);
        }

        private void ReleaseRecentCachedMatches()
        {
            _recentMatchContainerCache.Clear();
        }

        private void MoveMatchToCompleted(ScrabbleMatch scrabbleMatch)
        {
            if (scrabbleMatch != null)
            {
                if (_recentMatchContainer.Contains(scrabbleMatch) || _recentMatchContainerCache.Contains(scrabbleMatch))
                {
                    _completedMatchContainer.Insert(0, scrabbleMatch);
                    _recentMatchContainer.Remove(scrabbleMatch);
                    _recentMatchContainerCache.Remove(scrabbleMatch);
                }
                else
                {
                    if (this.IsLogEnabled())
                        this.Log("Could not move match as it is not located in the recent match list \n");
                }
            }
        }

        public virtual void RemoveCompletedMatch(ScrabbleMatch scrabbleMatch)
        {
            _completedMatchContainer.Remove(scrabbleMatch);
        }

        ///Match session listener section
        public virtual void OnRecentMatchesLoaded(List<ScrabbleMatch> loadedMatches)
        {
            if (loadedMatches != null)
            {
                // Online and later session types merge against the recent cache; the others pass
                // null, so earlier recent entries are replaced by the loaded list.
                bool needIncludeCached = _sessionType >= MatchMode.gameModeOnline;
                UpdateMatchesFromCache(loadedMatches, needIncludeCached ? _recentMatchContainerCache : null, _recentMatchContainer);
            }
            // The flag tells listeners whether a list arrived at all; a null list still sends the
            // signal.
            Singleton<GameSignals>.Instance.SessionRecentMatchesLoaded.Send(_sessionType, loadedMatches != null);
        }

        public virtual void OnMyTurnMatchesLoaded(List<ScrabbleMatch> loadedMatches)
        {
            if (loadedMatches != null)
            {
                UpdateMyTurnMatches(loadedMatches);
            }
            Singleton<GameSignals>.Instance.SessionMyTurnMatchesLoaded.Send(_sessionType, loadedMatches != null);
        }

        public virtual void OnCompletedMatchesLoaded(List<ScrabbleMatch> loadedMatches)
        {
            if (loadedMatches != null)
            {
                // Each recent or cached match whose MatchURI equals that of a completed one is
                // moved to the completed list first, so the merge below folds the new data into
                // that same object.
                foreach (var lm in loadedMatches)
                {
                    var match = _recentMatchContainer.Find((itemMatch) => { return (itemMatch as OnlineMatch).MayhemMatch.Properties.MatchURI == (lm as OnlineMatch).MayhemMatch.Properties.MatchURI; });
                    if (match == null)
                    {
                        match = _recentMatchContainerCache.Find((itemMatch) => { return (itemMatch as OnlineMatch).MayhemMatch.Properties.MatchURI == (lm as OnlineMatch).MayhemMatch.Properties.MatchURI; });
                    }
                    if (match != null)
                    {
                        MoveMatchToCompleted(match);
                    }
                }
                // No cache is used here: the completed list is rebuilt from its own entries plus
                // the loaded ones and sorted with reverse set.
                UpdateMatchesFromCache(loadedMatches, null, _completedMatchContainer, reverse: true);
            }
            Singleton<GameSignals>.Instance.SessionCompletedMatchesLoaded.Send(_sessionType, loadedMatches != null);
        }

        public virtual void OnMatchResumed(ScrabbleMatch loadedMatch)
        {
            GameSignals gameSignals = Singleton<GameSignals>.Instance;
            UISignals uiSignals = Singleton<UISignals>.Instance;

            if (loadedMatch.IsOnline)
            {
                // Online matches are re-sorted in the manager before the screen changes.
                Singleton<MatchSessionManager>.Instance.SortMatch(loadedMatch, false);
            }
            // A match other than the current one is staged, and the game window is posted only
            // when the navigation state allows it.
            if (loadedMatch != _currentMatch)
            {
                _nextMatch = loadedMatch;

                if (_matchResumingProps == MatchSessionManager.MatchResumingProps.matchResumingStayInCurrentMenu)
                {
                    if (!Singleton<NavigationManager>.Instance.IsInPortraitMainMenu)
                    {
                        uiSignals.GameWindow.PostOnce();
                    }
                }
                else if (_matchResumingProps == MatchSessionManager.MatchResumingProps.matchResumingGoToGameScene)
                {
                    // The window is held back only when all four hold: the portrait main menu is
                    // shown, onboarding is not done, the onboarding online match has already been
                    // created and shown, and the match is online.
                    if(!Singleton<NavigationManager>.Instance.IsInPortraitMainMenu || 
                        Singleton<OnboardingManager>.Instance.IsOnboardingDone || 
                        !Singleton<OnboardingManager>.Instance.IsOnlineMatchCreatedAndShown() ||
                       !loadedMatch.IsOnline)
                    { 
                        uiSignals.GameWindow.PostOnce();
                    }
                }
            }
            else
            {
                // Resuming the current match still stages it again, tells listeners that the
                // current match changed, and opens the game window.
                _nextMatch = loadedMatch;
                gameSignals.SessionCurrentMatchUpdated.Send(_sessionType);
                uiSignals.GameWindow.PostOnce();
            }
            if (loadedMatch.IsOnline)
            {
                var onlineMatch = loadedMatch as OnlineMatch;
                // Marks the online match as synced at least once since launch before the resume
                // signal goes out.
                onlineMatch.HasBeenSyncedAtleastOnceFromLaunch = true;
                gameSignals.OnlineMatchIsResumed.Post(onlineMatch);
            }
            else
            {
                gameSignals.OfflineMatchIsResumed.Post(loadedMatch.SessionType);
            }
        }

        public virtual void OnNewMatchCreated(ScrabbleMatch newMatch)
        {
            if (newMatch == null)
            {
                return;
            }

            // The flag is consumed by InitCurrentMatch, which sends the game-start info once.
            newMatch.Properties.IsItNewMatch = true;

            // Make sure that an older match with the same id is removed from the recent matches
            var old = _recentMatchContainer.Find(a => a.MatchID == newMatch.MatchID);
            if (old != null)
                _recentMatchContainer.Remove(old);

            // Newest first; the match is also staged for LaunchNextMatch before the created and
            // scene-switch signals go out.
            _recentMatchContainer.Insert(0, newMatch);

            _nextMatch = newMatch;

            GameSignals gameSignals = Singleton<GameSignals>.Instance;

            gameSignals.SessionMatchCreated.Send(newMatch);
            gameSignals.TransitToGameScene.Send();
        }

        public virtual void ErrorOnMatchesLoad()
        {
            // Cancel drops any pending or staged match before the failure is signalled.
            Cancel();

            Singleton<GameSignals>.Instance.SessionMatchesLoadingFailed.Send(_sessionType);
        }

        public virtual void ErrorOnMatchCreate()
        {
            Cancel();

            Singleton<GameSignals>.Instance.SessionMatchesCreateFailed.Send(_sessionType);
        }

        public virtual void ErrorOnMatchResumed(ScrabbleMatch match, Network.NetworkError networkError)
        {
            Singleton<GameSignals>.Instance.SessionMatchResumeFailed.Send(_sessionType);
            Cancel();
        }

        public virtual void OnMatchCreatorCancel()
        {
            Singleton<GameSignals>.Instance.SessionMatchCancel.Send(_sessionType);
        }

        protected virtual void OnMatchReleased()
        {
            // Override in subclasses.
        }

        public MatchCreator GetMatchCreator()
        {
            return _matchCreator;
        }

        protected abstract void CancelImpl();
        protected abstract void LogoutImpl();
        protected abstract MatchCreator CreateMatchCreator();
        protected abstract Engine.IMoveValidator CreateMoveValidator();
        protected abstract Engine.IRackFiller CreateRackFiller();
        protected abstract Engine.IFinalScoreCalculator CreateFinalScoreCalculator();

        protected virtual void InitImpl() { }
        protected virtual void CreateNewMatchImpl() { }
        protected virtual void ResumeMatchImpl(ScrabbleMatch newMatch) { }

        private void InitCurrentMatch(ScrabbleMatch match)
        {
            // Validator, rack filler and final score calculator are set before Load.
            match.SetMoveValidator(CreateMoveValidator());
            match.SetRackFiller(CreateRackFiller());
            match.SetFinalScoreCalculator(CreateFinalScoreCalculator());

            _currentMatch = match;
            _currentMatch.Load();
            // Players are added only to a match that has no users yet.
            if(match.UsersCount == 0)
            {
                _matchCreator.AddPlayers(_currentMatch);
            }
            // Racks are cleared after players are in place and before the subclass setup in
            // InitImpl.
            _currentMatch.ClearRacks();
            InitImpl();
            // A new AI controller is built for the match's game mode each time the match becomes
            // current; ReleaseCurrentMatch shuts it down.
            match.MatchAIController = new AIController(match.Properties.GameMode);
            // The start info is sent once, and the flag is cleared so that a later
            // InitCurrentMatch of the same object does not send it again.
            if (match.Properties.IsItNewMatch)
            {
                RiverManager.Instance.GameStartGameInfo(match);

                match.Properties.IsItNewMatch = false;
            }

            // Final scores are computed only for a completed match that has a calculator.
            if (_currentMatch.IsCompleted && _currentMatch.Properties.FinalScoreCalculator != null)
            {
                _currentMatch.Properties.FinalScoreCalculator.CalculateFinalScore();
            }

            // The match is saved after all setup steps have run.
            _currentMatch.SaveMatch();
        }

        ///Releases
        private void ReleaseRecentMatches()
        {
            ReleaseMatches(_recentMatchContainer);
        }

        private void ReleaseCompletedMatches()
        {
            ReleaseMatches(_completedMatchContainer);
        }

        private void ReleaseAllMatches()
        {
            // The current match is released first, so its hook and unload run before the lists are
            // shut down and cleared; the cache list is only cleared, and its matches are not shut
            // down.
            ReleaseCurrentMatch();
            ReleaseRecentMatches();
            ReleaseRecentCachedMatches();
            ReleaseCompletedMatches();
        }

        /// <summary>
        /// Walks the list from the end, shuts down each entry that is not the current match, then
        /// empties the list.
        /// </summary>
        private void ReleaseMatches(List<ScrabbleMatch> matches)
        {
            int count = matches.Count;
            for (int i = count - 1; i >= 0; i--)
            {
                ScrabbleMatch m = matches[i];

                // Do not shutdown the current match; it is shutdown separately
                if (m != _currentMatch)
                {
                    m.Shutdown();
                }
            }

            matches.Clear();
        }
    }
}
