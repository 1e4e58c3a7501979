using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Network;
using Engine;
using Elements;
using Utils;
using System.Timers;
using Dictionary;
using cyteria.bellevo.framework;

namespace Game
{
	//! OnlineMatchCreator, implementation of class MatchCreator for online match.
    public class OnlineMatchCreator : MatchCreator, IOnlineMatchCreatorListener, ILoggable, IDisposable
    {
		//! Resume match mechanism structure
		//! Contains all required data to retry to resume a match when failed.
		private class ResumeMatchMecanismStruct : IDisposable
		{
			/// <summary>
			/// Counts consecutive failed resume attempts; reset to 0 on a successful load, when
			/// retries are exhausted, and at construction.
			/// </summary>
			public int RetryingLoadingSelectedMatch;	//!< Counter of match loading retry
        	/// <summary>
        	/// System.Timers.Timer, so Elapsed fires on a thread-pool thread rather than the Unity
        	/// main thread.
        	/// </summary>
        	public Timer RetryTimer;					//!< Timer that tracks time between two retry sequences
			/// <summary>
			/// Match handed back to ResumeMatch when the timer fires; cleared right after that
			/// call.
			/// </summary>
			public ScrabbleMatch MatchToRetry;			//!< Match to retry
			
			/// <summary>
			/// Milliseconds; assigned to Timer.Interval, so 2000 means a retry two seconds after a
			/// failure.
			/// </summary>
			public const int TIMER_RESUME_MATCH_RETRY = 2000; //!< Time between two retries
			/// <summary>
			/// Retries stop once the counter equals this value, so at most 3 retries follow the
			/// first failed attempt.
			/// </summary>
			public const int MAX_RETRY_REACH = 3; 			  //!< Maximum retry number
			
			private bool _disposed = false;
			
			//! Constructor
			public ResumeMatchMecanismStruct() {
				RetryTimer = new Timer();
			}
			
			//! Cleaning
			public void Dispose() {
				if (!_disposed)
				{
					Dispose(true);
					GC.SuppressFinalize(this);
					_disposed = true;
				}
			}
			
			//! Cleaning
			protected virtual void Dispose(bool disposing) {
				if (disposing)
				{
					// The timer is only disposed on the explicit Dispose path; there is no
					// finalizer in this class.
					RetryTimer.Dispose();
				}
			}
		};
		
		private MayhemSocialClient  _client;			   //!< Mayhem Social Client

		//----
		// Sub fsms
		// Associated with user request
        private Dictionary<MatchFilter, LoadOnlineMatchesFSM>  _loadOnlineMatchesFSMs = new Dictionary<MatchFilter, LoadOnlineMatchesFSM>(); //!< FSM Container for load on line matches
        private LoadSelectedMatchFSM _loadSelectedMatchFSM;	 //!< FSM for specific load match
        private PlayAnyoneFSM		 _playMatchFSM;	  		 //!< FSM to create a new match with new opponent
		//----
		
		// Members for match loading retry
		private ResumeMatchMecanismStruct _resumeMatch = new ResumeMatchMecanismStruct(); //!< Data for match loading retry

		/// <summary>
		/// Set once by Dispose; every public entry point checks it and throws
		/// ObjectDisposedException afterwards.
		/// </summary>
		private bool _disposed = false;
		
		//! Cleaning
		public override void Shutdown() 
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
			// Loading FSMs are stopped before base.Shutdown so no FSM callback reaches this object
			// after the base has shut down.
			ShutdownLoadOnlineMatchesFSMs();
			ShutdownLoadSelectedMatchFSM();
			ShutdownPlayMatchFSM();
			
			base.Shutdown();
		}
		
		//! Cleaning
		public void Dispose()
		{
			if (!_disposed)
			{
				Dispose(true);
				GC.SuppressFinalize(this);
				_disposed = true;
			}
		}
		
		//! Cleaning
		protected virtual void Dispose(bool disposing) 
		{
			if (disposing)
			{
				// Only the retry timer is released here; FSMs are released by Shutdown or Cancel.
				_resumeMatch.Dispose();
			}		
		}
		
		//! Constructor
		//! \param client : client the match belongs to
		//! \param sessionType : session type
        public OnlineMatchCreator(MayhemSocialClient client, MatchMode sessionType)
            : base(sessionType)
        {
            _client = client;
            _loadSelectedMatchFSM = null;
            _playMatchFSM = null;

            _resumeMatch.RetryingLoadingSelectedMatch = 0;
            _resumeMatch.MatchToRetry = null;
        }

		//! Are we loading matches?
		//! \return true if we are loading one or more matches, false otherwise 
        public override bool IsLoadingMatches
        {
            get
            {
                // Counts FSMs still held in the dictionary, finished or not; IsLoading(filter)
                // instead checks whether one is running.
                return _loadOnlineMatchesFSMs.Count > 0;
            }
        }

		//! Handler calls when matches were loaded
		/*!
		\param matchFilter : matches are loaded using a filtering category
		\param empty : no match loaded
		\param matchHandler : handler for specified match loading get
		\param requiredUpdateTime : time of update for which we got the match
		\param loadMatchHandler :  handler for specified match loading create
		\param matchID : match identifier in case of match loading create
		*/
        public virtual void OnMatchesLoaded(MatchFilter matchFilter, bool empty, MatchUpdaterFSM.GetMatchHandler matchHandler, long requiredUpdateTime, PlayAnyoneFSM.LoadNewMatchHandler loadMatchHandler, string matchID)
        {
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
            // The FSM for this filter is removed first so a LoadMatches call made from a listener
            // below can register a new one without a duplicate-key exception from Dictionary.Add.
            ShutdownLoadOnlineMatchesFSM(matchFilter);

            // Listeners receive null, not an empty list, when the server returned no match for the
            // filter.
            if (empty) //No match found
            {
                // Filters other than these three notify no listener but the cache is still updated
                // below.
                switch (matchFilter)
                {
                    case MatchFilter.matchFilterRecent:
					{
                        _listener.OnRecentMatchesLoaded(null);
					}
                    break;
					
                    case MatchFilter.matchFilterCompleted:
					{
                        _listener.OnCompletedMatchesLoaded(null);
					}
                    break;
					
                    case MatchFilter.matchFilterMyTurn:
					{
                        _listener.OnMyTurnMatchesLoaded(null);
					}
                    break;
                }
				
                if (matchHandler != null)
                {
                    if (this.IsLogEnabled())
                    {
                        this.Log("NET_PLAY. OnMatchesLoaded. _matchHandler!=null. _requiredUpdateTime=" + requiredUpdateTime.ToString());
                    }
                    matchHandler.EmptyResponse();
                }
                UserCache usercache = Singleton<UserCache>.Instance;
                // A null list is stored in the cache for this sign-in method and filter.
                usercache.SetLoadedMatches(_client.AuthentificationMethod, matchFilter, null);
            }
            else
            {
                List<ScrabbleMatch> matchesList = new List<ScrabbleMatch>();
                List<MayhemMatch> mayhemMatches = _client.GetMayhemMatchesByFilter(matchFilter);
                // Conversion also answers the pending get and create handlers, so they fire before
                // the cache and listeners are updated.
                GameDataToScrabbleMatch(mayhemMatches, matchesList, matchHandler, requiredUpdateTime, loadMatchHandler, matchID);
                UserCache usercache = Singleton<UserCache>.Instance;
                usercache.SetLoadedMatches(_client.AuthentificationMethod, matchFilter, matchesList);

                switch (matchFilter)
                {
                    case MatchFilter.matchFilterRecent:
					{
                        _listener.OnRecentMatchesLoaded(matchesList);
					}
                    break;
					
                    case MatchFilter.matchFilterCompleted:
					{
                        _listener.OnCompletedMatchesLoaded(matchesList);
					}
                    break;
					
                    case MatchFilter.matchFilterMyTurn:
					{
                        _listener.OnMyTurnMatchesLoaded(matchesList);
					}
                    break;
                }
            }
        }

		//! Handler calls when a specified match has been loaded
		//! \param loadedMatch : loaded match. Null if error
        public virtual void OnSelectedMatchLoaded(ScrabbleMatch loadedMatch)
        {
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
            if (loadedMatch != null)
            {
                // The cast assumes every match passed here was built by this creator as an
                // OnlineMatch; anything else throws InvalidCastException.
                OnlineMatch onlineMatch = (OnlineMatch)loadedMatch;
                MayhemScrabbleMatchData data = onlineMatch.MayhemMatch.MatchData;
                onlineMatch.UpdateUsers(data);
                onlineMatch.UpdatePropertiesPlayers();
                // Moves are rebuilt from the server plays; GameDataToMove clears the existing
                // moves first, so reloading does not duplicate them.
                GameDataToMove(data.Plays, onlineMatch);
                _listener.OnMatchResumed(onlineMatch);
            }

            // Reached for both a loaded and a null match, so any completed load ends the retry
            // sequence.
            _resumeMatch.RetryingLoadingSelectedMatch = 0;
            ShutdownLoadSelectedMatchFSM();
        }

		//! Handler calls when there is an error in match loading
		//! \param match : Match we try to load. Null if there was already an ongoing match
		//! \param networkError : Type of networking error
        public virtual void OnSelectedMatchLoadingError(ScrabbleMatch match, NetworkError networkError)
        {
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
            // The current match is dropped before a retry so a later resume starts with no match
            // set.
            _match = null;
            ShutdownLoadSelectedMatchFSM();

			// Launch retry sequence
			if (match != null)
			{
				// A missing match ID is never retried; other errors are retried until the counter
				// reaches MAX_RETRY_REACH.
				if (_resumeMatch.RetryingLoadingSelectedMatch != ResumeMatchMecanismStruct.MAX_RETRY_REACH
                    && networkError != NetworkError.errorMayhemNoSuchMatchID)
				{
					_resumeMatch.RetryingLoadingSelectedMatch++;
					_resumeMatch.MatchToRetry = match;
	                // The handler is added on each retry and removed in OnTimerElapsed, keeping
	                // exactly one subscription while a retry is pending.
	                _resumeMatch.RetryTimer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
					_resumeMatch.RetryTimer.Interval = ResumeMatchMecanismStruct.TIMER_RESUME_MATCH_RETRY;
					// Interval on a System.Timers.Timer defaults to AutoReset true, so the timer
					// keeps firing until stopped; OnTimerElapsed unsubscribes after the first
					// tick.
					_resumeMatch.RetryTimer.Start();
				}
				else
				{
        			// The listener hears of the failure only after the retries are used up or the
        			// match ID is unknown.
        			_listener.ErrorOnMatchResumed(match, networkError);
					_resumeMatch.RetryingLoadingSelectedMatch = 0;
				}
			}
        }
        /// <summary>
        /// Completion callback of PlayAnyoneFSM. The FSM is shut down first, then the match stored
        /// by CreateImpl is filled from its server data.
        /// </summary>
        public virtual void OnNewMatchCreated(ScrabbleMatch newMatch)
        {
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
            ShutdownPlayMatchFSM();
            
            if (newMatch != null)
            {
                // The stored _match is used rather than newMatch; CreateImpl set it to the
                // OnlineMatch given to the FSM.
                OnlineMatch onlineMatch = (OnlineMatch)_match;
                MayhemScrabbleMatchData data = onlineMatch.MayhemMatch.MatchData;
                onlineMatch.UpdateUsers(data);
                onlineMatch.UpdatePropertiesPlayers();
                GameDataToMove(onlineMatch.MayhemMatch.MatchData.Plays, onlineMatch);
                OnMatchCreated();

				// The timer-mode landing page is closed only when the match is not still waiting
				// for other users to join.
				if (onlineMatch.IsTimerMode() && !onlineMatch.IsAwaitingUsers)
				{
					GameSignals gameSignals = Singleton<GameSignals>.Instance;
					gameSignals.TimerModeLandingPageClose.Send(false);
				}
            }
            else
            {
                OnNewMatchCreationError();
            }
        }
		
		//! Error handler when matches are loading
		/*!
		\param matchFilter : matches are loaded using a filtering category
		\param matchHandler : handler for specified match loading get
		\param loadMatchHandler :  handler for specified match loading create
		\param matchID : match identifier in case of match loading create
		*/
        public virtual void ErrorOnMatchesLoad(MatchFilter matchFilter, MatchUpdaterFSM.GetMatchHandler matchHandler, PlayAnyoneFSM.LoadNewMatchHandler loadMatchHandler, string matchID)
        {
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
            // The FSM is removed before listeners run, so a reload requested from them can
            // register again.
            ShutdownLoadOnlineMatchesFSM(matchFilter);
            _listener.ErrorOnMatchesLoad();

            if (matchHandler != null)
            {
                matchHandler.RequestFailed();
            }
			
			// The create handler only fails when a match ID was given, matching the condition
			// under which it could succeed in GameDataToScrabbleMatch.
			if (loadMatchHandler != null && !string.IsNullOrEmpty(matchID))
			{
				loadMatchHandler.RequestFailed();
			}
        }
		
		//! Add the players of an online match, if none are set yet
		//! \param match : online match
        public override void AddPlayers(ScrabbleMatch match)
        {
			// Users already present are kept; this only fills an empty match.
			if (match.UsersCount > 0)
			{
				return;
			}
			
			// A mismatched subclass throws InvalidCastException here.
			OnlineMatch onlineMatch = (OnlineMatch)match;
			MayhemMatch mayhemMatch = onlineMatch.MayhemMatch;
			
			for (int i = 0; i < mayhemMatch.StartingPlayerCount; i++)
			{
				User user = mayhemMatch.GetUser(i);
				string matchPlayerID = user.MayhemID;
				// An empty ID gets the seat index, so two unfilled seats at index 0 and 1 become
				// "0" and "1" and stay distinct.
				if (matchPlayerID.Length == 0)
				{
					// yet user is not set (public match for invitation)
					matchPlayerID += string.Format("{0}", i);
				}
				OnlineUser olineUser = new OnlineUser(user, onlineMatch.PlayerType(mayhemMatch, i), matchPlayerID, i);
				match.AddUser(olineUser);
			}
        }

		//! Are we loading? Nickname confusion, it is not the same thing than IsLoadingMatches, look at the code to get the difference
		//! \param matchFilter : match filter
		//! \return true if we are loading matches with this filter, false otherwise
        public override bool IsLoading(MatchFilter matchFilter)
        {
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
            LoadOnlineMatchesFSM onlineMatchesFSM;
            bool found = _loadOnlineMatchesFSMs.TryGetValue(matchFilter, out onlineMatchesFSM);
            if (found)
            {
                return onlineMatchesFSM.IsRunning;
            }
            return false;
        }

		//! Load matches
		//! \param matchFilter : match filter
		//! \param forceCompleteReload : do we do a full reload or not
		//! \return 0 if nothing special happened
        public override int LoadMatches(MatchFilter matchFilter, bool forceCompleteReload=false)
        {
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
            //Check if there's no already this requestype in progress and note in process:
            LoadOnlineMatchesFSM currentFSM;
            bool found = _loadOnlineMatchesFSMs.TryGetValue(matchFilter, out currentFSM);
            // A finished FSM for the same filter can still be in the dictionary; only a running
            // one blocks a new load.
            if (found && currentFSM.IsRunning)
            {
                // Already there's another instance for this requestType
                if (this.IsLogEnabled())
                {
                    // A duplicate request is dropped; the overlay is hidden so the UI is not left
                    // waiting.
                    this.LogAssert("Already trying to load matches");
                }
                Singleton<MatchSessionManager>.Instance.SetLoadingOverlay(false, LoadingOverlayCaptionType.loadingCaptionType);
            }
            else
            {
                // Shut previous FSM for this requestype
                if (currentFSM != null)
                {
                    // Removing the old entry first is required, because Dictionary.Add below
                    // throws on an existing key.
                    ShutdownLoadOnlineMatchesFSM(matchFilter);
                    currentFSM = null;
                }

                long latestMatchTime = 0;
                List<MayhemMatch> matches = _client.GetMayhemMatchesByFilter(matchFilter);
                if (matches.Count > 0)
                {
                    // After sorting, the first element is taken as the latest update; the server
                    // is asked only for changes newer than this time.
                    matches.Sort(new MayhemMatch.ChronologicalMatchSort());
                    latestMatchTime = matches.First().Properties.LastUpdatedTimeMs;
                }

                if (!forceCompleteReload)
                {
                    // Without a forced reload no local list goes to the FSM, so it loads only
                    // changes since latestMatchTime.
                    matches = null;
                }

                currentFSM = new LoadOnlineMatchesFSM(_client, this, matchFilter, latestMatchTime, matches, null, 0);

                _loadOnlineMatchesFSMs.Add(matchFilter, currentFSM);

                currentFSM.Init();
                currentFSM.Start();
            }
			
			return 0;
        }

		//! Load a specified match
		//! \param matchFilter : filter for which this match was found
		//! \param getMatchHandler : handler for specified match loading get
		//! \param lastUpdateTime : time of last update known before loading
		//! \return true if we ask to load, false otherwise
        public override bool LoadMatch(MatchFilter matchFilter, MatchUpdaterFSM.GetMatchHandler getMatchHandler, long lastUpdateTime)
        {
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
            
            //Check if there's no already this requestype in progress and note in process:
            LoadOnlineMatchesFSM currentFSM;
            bool found = _loadOnlineMatchesFSMs.TryGetValue(matchFilter, out currentFSM);
            if (found && currentFSM.IsRunning)
            {
                // Already there's another instance for this requestType
                if (this.IsLogEnabled())
                {
                    this.LogAssert("NET_PLAY. Already trying to load match. Shouldn't happen.");
                }
                Singleton<MatchSessionManager>.Instance.SetLoadingOverlay(false, LoadingOverlayCaptionType.loadingCaptionType);
                return false;
            }

            long latestMatchTime = 0;
            List<MayhemMatch> matches = _client.GetMayhemMatchesByFilter(matchFilter);
            if (matches.Count > 0)
            {
                matches.Sort(new MayhemMatch.ChronologicalMatchSort());
                latestMatchTime = matches.First().Properties.LastUpdatedTimeMs;
            }
            
            // Zero on either side means no usable time, so the server is always asked then.
            if (latestMatchTime != 0 && lastUpdateTime != 0 && latestMatchTime >= lastUpdateTime)
            {
                // Lookup by match ID among local matches; if the local copy is at least as new as
                // lastUpdateTime, it is returned with no request.
                MayhemMatch match = matches.Find((MayhemMatch a) => { return a.MatchID == getMatchHandler.GetOnlineMatch().MatchID; });

                if (match != null && match.MatchData.Properties.LastUpdatedTimeMs >= lastUpdateTime)
                {
                    if (this.IsLogEnabled())
                    {
                        this.Log("NET_PLAY. LVB. The match is already updated in background. lastUpdatedTime=" + latestMatchTime.ToString());
                    }
                    // Returns false although the handler has already succeeded; false here means
                    // no network load started.
                    getMatchHandler.RequestSucceed(match.MatchData);
                    return false;
                }
            }
            
            // Shut previous FSM for this reason
            if (currentFSM != null)
            {
                ShutdownLoadOnlineMatchesFSM(matchFilter);
                currentFSM = null;
            }

            currentFSM = new LoadOnlineMatchesFSM(_client, this, matchFilter, latestMatchTime, null, getMatchHandler, lastUpdateTime);

            _loadOnlineMatchesFSMs.Add(matchFilter, currentFSM);

            currentFSM.Init();
            currentFSM.Start();
            return true;
        }

		//! Load a specified match
		//! \param matchFilter : filter for which this match was found
		//! \param loadMatchHandler : handler for specified match loading create
		//! \param matchID : match identifier in case of match loading create
		//! \return true if we ask to load, false otherwise
        public override bool LoadMatch(MatchFilter matchFilter, PlayAnyoneFSM.LoadNewMatchHandler loadMatchHandler, string matchID)
        {
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
            //Check if there's no already this requestype in progress and note in process:
            LoadOnlineMatchesFSM currentFSM;
            bool found = _loadOnlineMatchesFSMs.TryGetValue(matchFilter, out currentFSM);
            if (found && currentFSM.IsRunning)
            {
                // Already there's another instance for this requestType
                if (this.IsLogEnabled())
                {
                    this.LogAssert("NET_PLAY. Already trying to load match. Shouldn't happen.");
                }
                Singleton<MatchSessionManager>.Instance.SetLoadingOverlay(false, LoadingOverlayCaptionType.loadingCaptionType);
                return false;
            }
            
            long latestMatchTime = 0;
            List<MayhemMatch> matches = _client.GetMayhemMatchesByFilter(matchFilter);
            if (matches.Count > 0)
            {
                matches.Sort(new MayhemMatch.ChronologicalMatchSort());
                latestMatchTime = matches.First().Properties.LastUpdatedTimeMs;
            }
            
            // Shut previous FSM for this reason
            if (currentFSM != null)
            {
                ShutdownLoadOnlineMatchesFSM(matchFilter);
                currentFSM = null;
            }

            // This overload passes the create handler and match ID; the FSM answers through
            // OnMatchesLoaded or ErrorOnMatchesLoad.
            currentFSM = new LoadOnlineMatchesFSM(_client, this, matchFilter, latestMatchTime, loadMatchHandler, matchID);
            
            _loadOnlineMatchesFSMs.Add(matchFilter, currentFSM);
            
            currentFSM.Init();
            currentFSM.Start();
            return true;
        }

		//! Loading specified matches from data cache
		/* ! \param nOnline : number of matches that can be called as "online", in match filter online
		   ! \param nRecent : number of matches that can be called as "recent", in match filter recent
		*/ 
        public override void LoadCachedMatches(out int nOnline, out int nRecent)
        {
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
            // Matches are rebuilt from the local cache, then run through the same path as a server
            // response for each filter.
            _client.DeserializeAllMayhemMatches(out nOnline, out nRecent);
            // Passing false for empty forces conversion, so each listener gets a list, maybe
            // empty, rather than null.
            this.OnMatchesLoaded(MatchFilter.matchFilterMyTurn, false, null, 0, null, null);
            this.OnMatchesLoaded(MatchFilter.matchFilterRecent, false, null, 0, null, null);
            this.OnMatchesLoaded(MatchFilter.matchFilterCompleted, false, null, 0, null, null);
        }

		//! Resume a match
		//! \param match : match to resume
        public override void ResumeMatch(ScrabbleMatch match)
        {
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
            if (_loadSelectedMatchFSM != null)
            {
                if (this.IsLogEnabled())
                {
                    this.LogError("A match was already resumed");
                }
                ShutdownLoadSelectedMatchFSM();
            }

            // Cancel shuts down every FSM and stops the retry timer, so a pending retry does not
            // overlap this resume.
            Cancel();

            OnlineMatch onlineMatch = (OnlineMatch)match;
            // Matches without full data are fetched from the server; in-memory matches are resumed
            // directly.
            if (onlineMatch.MayhemMatch.MatchData.IsFullData == false)
            {
                if (_loadSelectedMatchFSM == null)
                {
                    _loadSelectedMatchFSM = new LoadSelectedMatchFSM(_client, this, onlineMatch);
                    _loadSelectedMatchFSM.Init();
                    _loadSelectedMatchFSM.Start();
                }
            }
            else
            {
                // la partie est deja en memoire
                // Do we have network connection?
                if (Utils.ScrabbleUtils.IsOnlineMatchMode(onlineMatch.Properties.GameMode) && !NetworkState.IsConnectedToMayhem())
                {
                    // With no connection to the server, nothing is resumed and no listener is
                    // told.
                    return;
                }

                // Do we have correct login?
                if (onlineMatch.MayhemMatch.Client.IsLoggedIn || onlineMatch.MayhemMatch.Client.IsLoggingIn)
                {
                    // The match is assigned to itself; any side effect depends on the OnlineMatch
                    // property setter.
                    onlineMatch.MayhemMatch = onlineMatch.MayhemMatch;
                    OnSelectedMatchLoaded(onlineMatch);
                }
                else
                {
                    NetworkErrorsStateSignals networkErrorSignals = Singleton<NetworkErrorsStateSignals>.Instance;
                    // When signed out, a not-logged signal goes out with the authenticator instead
                    // of a resume.
                    networkErrorSignals.NetworkUserNotLogged.Post(onlineMatch.MayhemMatch.Client.Authenticator);
                }
			}
        }
        
        /// <summary>
        /// Called on a timer thread, not the Unity main thread, so the retry itself is queued on
        /// the signal dispatcher and runs on the main thread.
        /// </summary>
        public void OnTimerElapsed(object source, ElapsedEventArgs e)
        {
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			
            // A new delegate built from the same method is equal to the one added, so this removes
            // the subscription.
            _resumeMatch.RetryTimer.Elapsed -= new ElapsedEventHandler(OnTimerElapsed);
			
            strange.extensions.signal.impl.Signal retrySignal = new strange.extensions.signal.impl.Signal();
            retrySignal.AddListener(() => {
            if (_resumeMatch.MatchToRetry != null)
            {
                // ResumeMatch calls Cancel, which stops the timer before the next interval.
                ResumeMatch(_resumeMatch.MatchToRetry);
                _resumeMatch.MatchToRetry = null;
            }
            });
            retrySignal.Post();
        }
        
		//! Cancel FSM actions. For now involves relatively less and less things.
        protected override void CancelImpl()
        {
            ShutdownLoadOnlineMatchesFSMs();
            ShutdownLoadSelectedMatchFSM();
            ShutdownPlayMatchFSM();
            
            if (_listener != null)
            {
                _listener.OnMatchCreatorCancel();
            }
			
			// Stops a pending retry; MatchToRetry and the retry counter are left as they are.
			_resumeMatch.RetryTimer.Stop();
        }
        
		//! Convert mayhems data to game scrabble matchs
		//! \param mayhemMatches : List of all mayhem matches
		//! \param matchList : vector to receive the converted matches
		//! \param matchHandler : handler for specified match loading get
		//! \param requiredUpdateTime : time of last known update
		//! \param loadMatchHandler :  handler for specified match loading create
		//! \param matchID : match identifier in case of match loading create
        private void GameDataToScrabbleMatch(List<MayhemMatch> mayhemMatches, List<ScrabbleMatch> matchList, MatchUpdaterFSM.GetMatchHandler matchHandler, long requiredUpdateTime, PlayAnyoneFSM.LoadNewMatchHandler loadMatchHandler, string matchID)
        {
			for(int i=0; i<mayhemMatches.Count; i++)
			{
                MayhemMatch mayhemMatch = mayhemMatches[i];
				MayhemScrabbleMatchData mayhemScrabbleMatchData = mayhemMatch.MatchData;
				// Matches with no users are skipped and never reach the list or the handlers.
				if (mayhemScrabbleMatchData.Users.Count == 0)
				{
					continue;
				}
				
				// Update of matches is required?
				if (matchHandler != null &&
					mayhemScrabbleMatchData.Properties.LastUpdatedTimeMs >= requiredUpdateTime &&
					matchHandler.GetOnlineMatch().MayhemMatch.Properties.MatchURI == mayhemScrabbleMatchData.Properties.MatchURI)
				{
					matchHandler.RequestSucceed(mayhemScrabbleMatchData);
				}
				
				// Load of matches is required?
				if (loadMatchHandler != null &&
				    !string.IsNullOrEmpty(matchID) &&
					mayhemScrabbleMatchData.Properties.MatchURI.Contains(matchID))
				{
					loadMatchHandler.RequestSucceed(mayhemScrabbleMatchData);
				}
				
				//On met a jour les donnees de partie
				
				OnlineMatchProperties onlineMatchProperties = new OnlineMatchProperties();
				onlineMatchProperties.Access = NetworkDefines.GetAccessFromString(mayhemScrabbleMatchData.Properties.Access);
				onlineMatchProperties.Speed = NetworkDefines.GetSpeedFromString(mayhemScrabbleMatchData.Board.Speed);
				onlineMatchProperties.StartUserCount = mayhemScrabbleMatchData.Properties.StartUserCount;
				onlineMatchProperties.DictionaryType = StringUtils.GetDictionaryFromString(mayhemMatch.MatchData.Board.Dictionary);
                onlineMatchProperties.Language = Dictionary.Dictionary.GetLanguage(onlineMatchProperties.DictionaryType);
				// Mode comes from this creator, not from the server data; teacher on and duplicate
				// mode off are set for every loaded match.
				onlineMatchProperties.GameMode = _sessionType;
				onlineMatchProperties.SetupMode = MatchSetupMode.setupClassic;
				onlineMatchProperties.IsTeacherEnabled = true;
				onlineMatchProperties.IsDuplicateMode = false;
				
				OnlineMatch onlineMatch = new OnlineMatch(onlineMatchProperties, mayhemMatch , _sessionType);
				
                onlineMatch.UpdateUsers(mayhemScrabbleMatchData);
				
				GameDataToMove(mayhemScrabbleMatchData.Plays, onlineMatch);
				
                if (onlineMatch.IsTimerMode())
                {
                    // On regarde quel joueur a le timer timeout en proche le plus dans le temps

                    int iUserIndex = 0;
                    // Only the first two users are compared; with one user, index 0 is used.
                    if (mayhemScrabbleMatchData.Users.Count > 1)
                    {
                        // When both are set, the earlier nudge date wins. If one is 0, the larger
                        // one wins, so a zero date is skipped.
                        if (mayhemScrabbleMatchData.Users[0].NextNudgeDate != 0 && mayhemScrabbleMatchData.Users[1].NextNudgeDate != 0)
                        {
                            iUserIndex = mayhemScrabbleMatchData.Users[0].NextNudgeDate < mayhemScrabbleMatchData.Users[1].NextNudgeDate ? 0 : 1;
                        }
                        else
                        {
                            iUserIndex = mayhemScrabbleMatchData.Users[0].NextNudgeDate >= mayhemScrabbleMatchData.Users[1].NextNudgeDate ? 0 : 1;
                        }
                    }

                    // On copie la date de nudge dans les donnees de partie pour sauvegarder
                    onlineMatch.MayhemMatch.MatchData.Users[iUserIndex].NextNudgeDate = mayhemScrabbleMatchData.Users[iUserIndex].NextNudgeDate;

                    long iTimeLeftMs;
					// Server-synced time is used when available; otherwise the local clock in
					// epoch milliseconds, as the server's dates are.
					if (Singleton<RealTime_Manager>.Instance.TimeSyncronized)
					{
						iTimeLeftMs = mayhemScrabbleMatchData.Users[iUserIndex].NextNudgeDate - Singleton<RealTime_Manager>.Instance.MillisecondsSinceEpoch;
					}
					else
					{
						iTimeLeftMs = mayhemScrabbleMatchData.Users[iUserIndex].NextNudgeDate - NetworkUtils.GetUnixEpochTime();
					}

                    // An overdue deadline gives 0, and a value above int.MaxValue is capped, so
                    // the int cast below cannot wrap.
                    if (iTimeLeftMs < 0)
                        iTimeLeftMs = 0;
                    if (iTimeLeftMs > int.MaxValue)
                        iTimeLeftMs = int.MaxValue; // Securite pour convertion int

                    onlineMatch.SetTimeRemaining((int)iTimeLeftMs);


                    // On copie le nudge count dans les donnees de partie pour sauvegarder
                    onlineMatch.MayhemMatch.MatchData.Users[iUserIndex].NudgeCount = mayhemScrabbleMatchData.Users[iUserIndex].NudgeCount;
					
					// On envoie un signal pour mettre a jour les listes de matches en timer (ecrans "Your Moves", resultats de resume de partie, notification, ..)
					
					GameSignals gameSignals = Singleton<GameSignals>.Instance;
					gameSignals.MatchIsUpdated.Post(onlineMatch);
				}
				// Ad state comes from the first user only; this assumes index 0 exists, which the
				// skip above guarantees.
				onlineMatchProperties.AdsDisabled = mayhemScrabbleMatchData.Users[0].IsAdsDisabled;

				matchList.Add(onlineMatch);
			}
		}
		
		//! Convert mayhems data to game moves
		//! \param data : Mayhem match data
		//! \param onlineMatch: Match we update
        private void GameDataToMove(IList<MatchPlayData> playsData, OnlineMatch onlineMatch)
        {
            List<Move> moveList = new List<Move>();

            // Existing moves are cleared so the list matches the server plays exactly.
            onlineMatch.ClearMoves();
            
            int numPlays = playsData.Count;
            for (int i = 0; i < numPlays; ++i)
            {
                MatchPlayData playData = playsData[i];
                string friendlyUserName;
                string userName = playData.UserID;
                friendlyUserName = userName;
                string nextPlayerTurn = playData.NextPlayerTurn;
                // Unknown play types keep invalidType and are still added as a move, after being
                // logged.
                MoveType moveType = MoveType.invalidType;
                List<PlayData> playedTiles = null;
                int tilesExchangeCount = playData.TilesExchangeCount;

                switch (playData.GetPlayType())
                {
                    case MatchPlayData.PlayType.playWord:
					{
                        moveType = MoveType.play;
                        playedTiles = MayhemMatchUpdater.CreatePlayDataList(playData.Data);
                        break;
					}
					
                    case MatchPlayData.PlayType.swapTiles:
					{
                        moveType = MoveType.exchange;
                        playedTiles = MayhemMatchUpdater.CreatePlayDataList(playData.Data);
                            // we care about the actual played tiles if they were given in the message,
                            // otherwise we must count the number of letters for the player's message
                            if (playedTiles.Count != 0 && tilesExchangeCount == 0)
                        {
                            tilesExchangeCount = playedTiles.Count;
                        }
                        break;
					}
					
                    case MatchPlayData.PlayType.resign:
					{
                        moveType = MoveType.forfeit;
                        break;
					}
					
                    case MatchPlayData.PlayType.skipTurn:
					{
                        // A skipped turn maps to MoveType.firstType.
                        moveType = MoveType.firstType;
                        break;
					}
					
                    case MatchPlayData.PlayType.nudge:
					{
                        moveType = MoveType.nudge;
                        break;
					}
					
                    case MatchPlayData.PlayType.nudgeForfeited:
					{
                        moveType = MoveType.nudge_forfeit;
                        break;
					}
					
                    default:
					{
                        if (this.IsLogEnabled())
                        {
                            this.LogError("Mayhem unknown move type");
                        }
                        break;
					}
                }
                
                // The move index is the play's position in the server list, starting at 0.
                Move move = new Move(i, moveType, friendlyUserName, nextPlayerTurn, tilesExchangeCount);
                move.ScoresOfMove = playData.Score;
                
                if (playedTiles != null)
                {
                    for (int t = 0; t < playedTiles.Count; ++t)
                    {
                        move.AddPlayData(playedTiles[t]);
                    }
                }
                
                for (int w = 0, wl = playData.AllWords.Count; w < wl; ++w)
                {
                    string wordData = playData.AllWords[w];
                    // Each word entry is "score:tiles". With no ':', split is -1 and Substring(0,
                    // -1) throws ArgumentOutOfRangeException.
                    int split = wordData.IndexOf(':');

                    int score = 0;
                    // A score that does not parse gives 0, and the word is kept.
                    int.TryParse(wordData.Substring(0, split), out score);

                    // The pre-increment skips the ':' so the tile data starts after it; "12:abc"
                    // gives score 12 and data "abc".
                    string data = wordData.Substring(++split);
                    List<PlayData> plays = MayhemMatchUpdater.CreatePlayDataList(data);
                    
                    if (!plays.Empty())
                    {
                        ScrabbleWord word = new ScrabbleWord(plays, score, plays.Count, 0);
                        move.AddWord(word);
                    }
                }
                moveList.Add(move);
            }
            
            onlineMatch.AddMoves(moveList);
        }
        
		//! Delegation to listener
        private void OnNewMatchCreationError()
        {
            if (_listener != null)
            {
                _listener.ErrorOnMatchCreate();
			}
			
            _match = null;
        }
        
		//! Cleaning all match loading fsms
        private void ShutdownLoadOnlineMatchesFSMs()
        {
            // Keys are copied first because ShutdownLoadOnlineMatchesFSM removes entries, which
            // would break enumeration of the live key collection.
            MatchFilter[] matchFilter = new MatchFilter[_loadOnlineMatchesFSMs.Keys.Count];
            _loadOnlineMatchesFSMs.Keys.CopyTo(matchFilter,0);
            foreach (MatchFilter filter in matchFilter)
            {
                ShutdownLoadOnlineMatchesFSM(filter);
            }
        }
        
		//! Cleaning a specified match loading fsm
		//! \param filter : match laoding FSM filter
        private void ShutdownLoadOnlineMatchesFSM(MatchFilter filter)
        {
            LoadOnlineMatchesFSM loadOnlineMatchesFSM;
            bool found = _loadOnlineMatchesFSMs.TryGetValue(filter, out loadOnlineMatchesFSM);
            if (found)
            {
                // Stop comes before Shutdown for each FSM; the same order is used for all three
                // FSM kinds.
                loadOnlineMatchesFSM.Stop();
                loadOnlineMatchesFSM.Shutdown();
                loadOnlineMatchesFSM = null;
				
                _loadOnlineMatchesFSMs.Remove(filter);
            }
        }
        
		//! Cleaning a specified match loading fsm
        private void ShutdownLoadSelectedMatchFSM()
        {
            if (_loadSelectedMatchFSM != null)
            {
                _loadSelectedMatchFSM.Stop();
                _loadSelectedMatchFSM.Shutdown();
                _loadSelectedMatchFSM = null;
            }
        }

		//! Cleaning a specified match creation fsm
        private void ShutdownPlayMatchFSM()
        {
            if (_playMatchFSM != null)
            {
                _playMatchFSM.Stop();
                _playMatchFSM.Shutdown();
                _playMatchFSM = null;
            }
        }
        
		//! Internal implementation of match creation
		//! \param props : match properties
        protected override void CreateImpl(MatchProperties props)
        {
            if (_playMatchFSM != null)
            {
                if (this.IsLogEnabled())
                {
                    this.LogError("A match was already created");
                }
                ShutdownPlayMatchFSM();
            }
            
            // Non-online properties are logged and ignored; _match is left unchanged and no FSM
            // starts.
            OnlineMatchProperties onlineProps = props as OnlineMatchProperties;
            if (onlineProps == null)
            {
                if (this.IsLogEnabled())
                {
                    this.LogError("Trying to create online match with not online properties.");
                }
                return;
            }
            
            OnlineMatch onlineMatch = new OnlineMatch(onlineProps, null, _sessionType);

            // _match is set before the FSM starts so OnNewMatchCreated can read it on completion.
            _match = onlineMatch;
            _playMatchFSM = new PlayAnyoneFSM(_client, this, onlineMatch);
            _playMatchFSM.Init();
            _playMatchFSM.Start();
        }
    }
}
