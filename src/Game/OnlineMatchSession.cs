/*
 * Runs a match session for online play on top of the base MatchSession. It binds the current match
 * to the social client and to a match updater, whose polling starts on init, cancel and errors and
 * stops on new matches, switches and release. List changes such as removing or completing a match
 * are passed to the client's collection. Factory overrides supply online validators, fillers and
 * calculators. The public overrides except ErrorOnMatchResumed throw ObjectDisposedException after
 * Dispose.
 */
using System;
using UnityEngine;
using cyteria.bellevo.framework;
using Network;
using Engine;
using Utils;
using Systems;

namespace Game
{
	public class OnlineMatchSession : MatchSession, IDisposable
	{
		private MayhemSocialClient _client;
		private MayhemMatchUpdater _matchUpdater;
        private bool _disposed;

		public OnlineMatchSession(MayhemSocialClient client, MatchMode sessionType)
            : base(sessionType)
		{
			_client = client;
		    _matchUpdater = new MayhemMatchUpdater(client);
		}

        /// <summary>
        /// Safe to call repeatedly; only the first call disposes the updater.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                _disposed = true;
            }
        }

        /// <summary>
        /// The updater is disposed only on an explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _matchUpdater != null)
            {
                _matchUpdater.Dispose();
            }
        }

	    public override void Shutdown()
	    {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            // The updater is shut down before the base session.
            _matchUpdater.Shutdown();
            base.Shutdown();
	    }

        public bool IsLoggedIn
        {
            get { return _client.IsLoggedIn; }
        }

        public bool IsLoggingIn
        {
            get { return _client.IsLoggingIn; }
        }

        public bool IsUpdateInProgress
        {
            get { return _matchUpdater.IsUpdateInProgress; }
        }

        public override void OnNewMatchCreated(ScrabbleMatch newMatch)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            base.OnNewMatchCreated(newMatch);
            CheckForFriendGame(newMatch);
        }

        public override void OnMatchResumed(ScrabbleMatch loadedMatch)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            base.OnMatchResumed(loadedMatch);
            CheckForFriendGame(loadedMatch);
        }

        public override void RemoveRecentMatch(ScrabbleMatch match)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            base.RemoveRecentMatch(match);
            var onlineMatch = match as OnlineMatch;
            _client.RemoveMatchFromCollection(onlineMatch.MayhemMatch);
        }

        public override void ErrorOnMatchesLoad()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            // Polling of the current match restarts before the base handles the error.
            if (_currentMatch != null)
            {
                _matchUpdater.Start();
            }
            base.ErrorOnMatchesLoad();
        }

        public override void ErrorOnMatchCreate()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            base.ErrorOnMatchCreate();
            if (_currentMatch != null)
            {
                _matchUpdater.Start();
            }
        }

        public override void ErrorOnMatchResumed(ScrabbleMatch match, NetworkError networkError)
        {
            // Matches with no users, or that the server says do not exist, are dropped from both
            // the recent and completed lists, and the completed list is refreshed. The base
            // handling runs in every case.
            var onlineMatch = match as OnlineMatch;
            if (onlineMatch.MayhemMatch.MatchData.Users.Count == 0 || networkError == NetworkError.errorMayhemNoSuchMatchID)
            {
                RemoveRecentMatch(match);
                Singleton<MatchSessionManager>.Instance.RemoveCompletedMatch(onlineMatch);
                Singleton<GameSignals>.Instance.UpdateCompletedlMatchesList.Post();
            }
            base.ErrorOnMatchResumed(match, networkError);
        }

        public override void MoveCurrentMatchToComplete()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            // The base runs first; the client is told only if a current match is still set
            // afterwards.
            base.MoveCurrentMatchToComplete();
            if (_currentMatch != null)
            {
                var onlineMatch = _currentMatch as OnlineMatch;
                _client.MoveMatchToCompleted(onlineMatch.MayhemMatch);
            }
        }

        public override void RemoveCompletedMatch(ScrabbleMatch scrabbleMatch)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            base.RemoveCompletedMatch(scrabbleMatch);
            var onlineMatch = scrabbleMatch as OnlineMatch;
            _client.RemoveMatchFromCollection(onlineMatch.MayhemMatch);
        }

        protected override void OnMatchReleased()
        {
            if (_currentMatch != null)
            {
                // For an unfinished online match, the rack order in the engine's match is saved
                // before the updater is stopped and detached.
                if (_currentMatch.IsOnline &&
                    !_currentMatch.IsCompleted)
                {
                    var gameAPImatch = Singleton<EngineAPI>.Instance.Match;
                    if (gameAPImatch != null && Singleton<MatchSessionManager>.Instance != null)
                    {
                        var onlineMatch = _currentMatch as OnlineMatch;
                        Singleton<MatchSessionManager>.Instance.MatchUpdateController.SetRackOrder(onlineMatch, gameAPImatch);
                    }
                }
                _matchUpdater.Stop();
                _matchUpdater.SetMatch(null);
            }
        }

		protected override void LogoutImpl()
		{
		}

		protected override void InitImpl()
		{
            // Expects the current match to be an OnlineMatch: the client and updater are bound to
            // it before polling starts.
            _client.SetCurrentMatch((_currentMatch as OnlineMatch).MayhemMatch);
            _matchUpdater.SetMatch(_currentMatch);
            _matchUpdater.Start();
		}

        protected override void CancelImpl()
        {
            if (_currentMatch != null)
            {
                _matchUpdater.Start();
            }
        }

        protected override void CreateNewMatchImpl()
        {
            if (_currentMatch != null)
            {
                _matchUpdater.Stop();
            }
        }

        protected override void ResumeMatchImpl(ScrabbleMatch newMatch)
        {
            // Resuming the same match keeps polling running; only a different match stops it.
            if (_currentMatch != null && _currentMatch != newMatch)
            {
                _matchUpdater.Stop();
            }
        }

        protected override MatchCreator CreateMatchCreator()
        {
            return new OnlineMatchCreator(_client, SessionType);
        }

		protected override IMoveValidator CreateMoveValidator()
		{
			return new OnlineMoveValidator(_client);
		}

        protected override IRackFiller CreateRackFiller()
        {
            return new OnlineRackFiller();
        }

		protected override IFinalScoreCalculator CreateFinalScoreCalculator()
		{
			return new OnlineFinalScoreCalculator(_client);
		}

        private void CheckForFriendGame(ScrabbleMatch match)
        {
            if (match.IsFriendsGame)
            {
                // Opening any friends game resets this saved counter to zero.
                SaveManager.Instance.SetInt("FunWithFriendsLaunchCount", 0, true);
            }
        }
	}
}
