/*
 * Builds and announces matches for sessions that run on this device. Creation goes through
 * CreateImpl. A new LocalMatch is built at once unless the build is the lite version with ads
 * disabled; in that case the logged-in client must first post the local match, and a nested
 * listener turns the reply into the success or fail handler. Loading reads every saved match for
 * the session type and passes the list to the session listener. AddPlayers fills a match with
 * users built from its properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cyteria.bellevo.framework;

namespace Game
{
    public class LocalMatchCreator : MatchCreator
    {
        /// <summary>
        /// Holds the listener of a request that is still in progress; both handlers set it back to
        /// null when the request ends.
        /// </summary>
        private LocalGameDataListener _gameDataListener;

        public LocalMatchCreator(Utils.MatchMode sessionType) : base(sessionType) { }

        public override void AddPlayers(ScrabbleMatch match)
        {
            var players = match.Properties.Players;
            var playerNames = match.Properties.PlayerNames;

            // Players is walked by position and paired with PlayerNames at the same index, so both
            // must be in the same order and PlayerNames must be at least as long; the index is
            // also passed to the user as its position.
            for (int index = 0; index < players.Count; index++)
            {
                var kvp = players.ElementAt(index);
                var playerId = kvp.Key;
                var playerType = kvp.Value;
                var username = playerNames[index];

                var scabbleUser = new ScrabbleUser(playerType, playerId, index);
                scabbleUser.SetInitialBestWordCount();
                scabbleUser.Username = username;
                match.AddUser(scabbleUser);
            }
        }

        public override int LoadMatches(Utils.MatchFilter matchFilter, bool forceCompleteReload = false)
        {
            List<ScrabbleMatch> matches = new List<ScrabbleMatch>();
            // The filter and forceCompleteReload are not used here: every saved match of this
            // session type is read.
            Serializer.DeserializeAllMatches(_sessionType, ref matches);
            _listener.OnRecentMatchesLoaded(matches);
            // The count is read after the listener has run, and the session's merge can remove
            // entries from this list, so it can be lower than the number of matches read from
            // storage.
            return matches.Count;
        }

        public override bool LoadMatch(Utils.MatchFilter matchFilter, MatchUpdaterFSM.GetMatchHandler getMatchHandler, long lastUpdateTime)
        {
            // Local sessions have no single-match fetch, so both overloads report false.
            return false;
        }

        public override bool LoadMatch(Utils.MatchFilter matchFilter, PlayAnyoneFSM.LoadNewMatchHandler loadMatchHandler, string matchID)
        {
            return false;
        }

        public override void LoadCachedMatches(out int nOnline, out int nRecent)
        {
            // There is no cache of matches for local sessions, so both counts are zero.
            nOnline = nRecent = 0;
        }

        public override void ResumeMatch(ScrabbleMatch match)
        {
            _listener.OnMatchResumed(match);
        }

        protected virtual void LogoutImpl() { }

        protected override void CancelImpl() { }

        protected override void CreateImpl(Engine.MatchProperties props)
        {
            Action successHandler = delegate ()
            {
                _gameDataListener = null;

                // The match URI is the decimal text of the ticks elapsed since 1970-01-01 on the
                // local clock, multiplied by 100.
                long currentTimeInTicks = (DateTime.Now - new DateTime(1970, 1, 1)).Ticks * 100;
                string matchUri = currentTimeInTicks.ToString();

                _match = new LocalMatch(props, matchUri, _sessionType);
                // The match is injected before OnMatchCreated, which hands _match to the listener
                // and clears the field.
                GlobalContext.Get().Inject(_match);

                OnMatchCreated();
            };

            Action failHandler = delegate ()
            {
                _gameDataListener = null;

                // The listener hears of the failure first, then the network error signal is
                // posted, then Cancel shuts down any pending match and runs CancelImpl.
                _listener.ErrorOnMatchCreate();

                Singleton<Network.NetworkErrorsStateSignals>.Instance.NetworkMayhemCreateMatchError.Post();

                Cancel();
            };

            // True for paid builds or when ads are not disabled; only a lite build with ads
            // disabled needs the server round trip below.
            bool isItFullVersionOrHasAdsEnabled = DefineConstants.IsPaid || (props.AdsDisabled == false); // Check to see if ad flag should be enabled

            if (isItFullVersionOrHasAdsEnabled)
            {
                successHandler();
            }
            else // Include this for the lite version with ads disabled
            {
                Network.MayhemSocialClient client = Singleton<Network.NetworkClient>.Instance.MainLoggedInClient;

                // Without a logged-in client the request cannot be sent, so creation fails at
                // once.
                if (client == null)
                {
                    failHandler();
                }
                else
                {
                    // The listener is kept in a field so that it stays referenced until the client
                    // replies.
                    _gameDataListener = new LocalGameDataListener(successHandler, failHandler);
                    client.PostLocalMatch(_gameDataListener, props.AdsDisabled);
                }
            }
        }

        // Inner Types ////////////////////////////////////////////////////////
        private class LocalGameDataListener : Network.IGameDataListener
        {
            private Action _onSucces;
            private Action _onFail;

            public LocalGameDataListener(Action onSucces, Action onFail)
            {
                _onSucces = onSucces;
                _onFail = onFail;
            }

            #region IGameDataListener implementation

            public void OnRequestSucceed(Network.RequestType requestType, Network.HTTPGameData gameData)
            {
                // A reply with no game data counts as success; otherwise the error read from the
                // data chooses between the two handlers.
                Network.NetworkError err = gameData != null ? Network.NetworkUtils.GetError(gameData) : Network.NetworkError.errorNone;
                if (err == Network.NetworkError.errorNone)
                {
                    if (_onSucces != null)
                        _onSucces();
                }
                else
                {
                    if (_onFail != null)
                        _onFail();
                }
            }

            /// <summary>
            /// A transmission failure and a cancelled request both end in the fail handler.
            /// </summary>
            public void OnRequestFailed(Network.RequestType requestType, Network.TransmissionErrorCode code)
            {
                if (_onFail != null)
                    _onFail();
            }

            public void OnRequestCancelled(Network.RequestType requestType)
            {
                if (_onFail != null)
                    _onFail();
            }

            #endregion
        }
    }
}
