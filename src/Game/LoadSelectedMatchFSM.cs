/*
 * Loads one chosen online match in three steps: make sure the client is logged in, resume the
 * match on the server, then download info for the match's users. Each step is a state whose enter
 * method starts work and whose outcome is posted as a signal. The transitions registered in Init
 * map each signal to a next state, and signals with no transition from the current state lead
 * nowhere. The nested handler classes receive network callbacks and post the FSM's private
 * signals. Every path ends in one of four final states, which report to the listener at the end of
 * the frame.
 */
using cyteria.bellevo.framework;
using Network;
using Utils;
using UnityEngine;
using System.Collections.Generic;
using strange.extensions.signal.impl;

namespace Game
{   
    public class LoadSelectedMatchFSM : StateMachine, ILoggable
    {
        //STATE LABELS
        private WaitingStateHandler _waitingStateHandler;

        //HANDLERS
        private LoadMatchHandler _loadMatchHandler;
        private LoadUserInfoHandler _loadUserInfoHandler;

        //SINGLETONS AND GLOBAL CONTEXT
        private ILifeCycle _lifeCycle;

        //SHARED INFO FOR STATES
        private OnlineMatchCreatorSharedInfo _sharedInfo = new OnlineMatchCreatorSharedInfo();

        //SIGNALS
        private Signal _loadMatchSignal                    = new Signal();
        private Signal _loadUserInfoSignal                 = new Signal();

        /// <summary>
        /// Final outcome signals; their states have no exit handler and no outgoing transitions, so
        /// the machine stops there.
        /// </summary>
        private Signal _finishWithSuccessSignal            = new Signal();
        private Signal _finishWithErrorSignal              = new Signal();
        private Signal _finishWithErrorWithoutRetrySignal  = new Signal();
        private Signal _finishWithErrorNoSuchMatchSignal   = new Signal();

        //IMPLEMENTATION
        public LoadSelectedMatchFSM(MayhemSocialClient mayhemSocialClient,
                             IOnlineMatchCreatorListener matchCreatorListener,
                             OnlineMatch onlineMatch)
        {          
            // The constructor only stores references; the lifecycle lookup and all state wiring
            // wait until Init.
            _sharedInfo.Client = mayhemSocialClient;
            _sharedInfo.MatchCreatorListener = matchCreatorListener;
            _sharedInfo.OnlineMatch = onlineMatch;
        }

        override public void Init()
        {
            // Needed by the login check to register and remove its polling handler.
            _lifeCycle = GlobalContext.Get().GetInstance<ILifeCycle>();

            State checkIfUserConnectedState   = AddState(CheckIfUserConnectedEnter, CheckIfUserConnectedExit);
            State loadMatchState              = AddState(LoadMatchEnter, LoadMatchExit);
            State loadUserInfoState           = AddState(LoadUserInfoEnter, LoadUserInfoExit);

            // Final states take null as the exit callback because nothing leaves them.
            State finishWithSuccessState           = AddState(FinishWithSuccessEnter, null);
            State finishWithErrorState             = AddState(FinishWithErrorEnter, null);
            State finishWithErrorWithoutRetryState = AddState(FinishWithErrorWithoutRetryEnter, null);
            State finishWithErrorNoSuchMatchState  = AddState(FinishWithErrorNoSuchMatchEnter, null);

            //TRANSITIONS
            AddTransition(checkIfUserConnectedState, loadMatchState,              _loadMatchSignal);
            // "Without retry" is reached only when the user is not logged in at all and no login
            // can be started; a general error goes to the normal error state.
            AddTransition(checkIfUserConnectedState, finishWithErrorWithoutRetryState, _finishWithErrorWithoutRetrySignal);
            AddTransition(checkIfUserConnectedState, finishWithErrorState,        _finishWithErrorSignal);

            // After resuming, either the user info download follows, or the load ends as a general
            // error or as a missing match.
            AddTransition(loadMatchState,            loadUserInfoState,           _loadUserInfoSignal);
            AddTransition(loadMatchState,            finishWithErrorState,        _finishWithErrorSignal);
            AddTransition(loadMatchState,            finishWithErrorNoSuchMatchState, _finishWithErrorNoSuchMatchSignal);

            // The user info download can end only in success or the general error.
            AddTransition(loadUserInfoState,         finishWithSuccessState,      _finishWithSuccessSignal);
            AddTransition(loadUserInfoState,         finishWithErrorState,        _finishWithErrorSignal);

            // Starting state and every transition are set before base.Init(), which is the last
            // call here.
            InitilalState = checkIfUserConnectedState;

            base.Init();
        }

        private void CheckIfUserConnectedEnter()
        {
            // Without a client or a match no request can be made, so the load ends at once with a
            // general error.
            if(_sharedInfo.Client == null || _sharedInfo.OnlineMatch == null)
            {
                Singleton<NetworkErrorsStateSignals>.Instance.NetworkGeneralErrorState.Post();
                if(this.IsLogEnabled()) this.Log( "LoadSelectedMatchFSM.CheckIfUserConnectedEnter: - Client or Match not set.");

                _finishWithErrorSignal.Post();
                return;
            }

            // Set when the result depends on a login still running; only then is a polling handler
            // created.
            bool requestWaiting = false;

            //USER IS LOGGED        
            if (_sharedInfo.Client.IsLoggedIn) 
            {
                _loadMatchSignal.Post();
            } 
            else 
            {
                //WE HAVE A REQUEST RUNNIN, WAIT UNTIL IT FINISHES OR TIMES OUT
                if (_sharedInfo.Client.IsLoggingIn) 
                {
                    requestWaiting = true;
                } 
                else 
                {
                    // Not logged in and no login running: if IsNimbleLoggedIn, a login is started
                    // and awaited; otherwise the user is told they are not logged in and the load
                    // ends without retry.
                    if (_sharedInfo.Client.IsNimbleLoggedIn) 
                    {
                        _sharedInfo.Client.StartLoginFSM();
                        requestWaiting = true;
                    } 
                    else 
                    {
                        Singleton<NetworkErrorsStateSignals>.Instance.NetworkUserNotLogged.Post(_sharedInfo.Client.Authenticator);
                        _finishWithErrorWithoutRetrySignal.Post();
                    }
                }
            }

            if(requestWaiting)
            {
                // 7500 is passed as the first argument. The first delegate returns true once it
                // has posted a result (logged in leads to load, no login running leads to error)
                // and false while the login goes on. The second delegate ends the wait with a
                // general error.
                _waitingStateHandler = new WaitingStateHandler(7500,
                                                               () =>
                        {
                            if(_sharedInfo.Client.IsLoggedIn)
                            {
                                _loadMatchSignal.Post();
                            }
                            else if(!_sharedInfo.Client.IsLoggingIn && !_sharedInfo.Client.IsLoggedIn)
                            {
                                if (this.IsLogEnabled()) this.Log("LoadSelectedMatchFSM.CheckIfUserConnectedEnter: - Error, You're not trying to log in...");
                                _finishWithErrorSignal.Post();
                            }
                            else 
                            {
                                //STILL LOGGING IN
                                return false;
                            }
                            // Returned after a signal was posted, so the handler knows the check
                            // is settled.
                            return true;
                        },
                                                               () =>
                        {
                            if (this.IsLogEnabled()) this.Log("LoadSelectedMatchFSM.CheckIfUserConnectedEnter: Error! Client is not logged in.");
                            _finishWithErrorSignal.Post();
                            return ;
                        });

                // Registering with the lifecycle drives the polling. It must be undone in the
                // exit, or the delegates could still post signals after the state has been left.
                _lifeCycle.AddListener( _waitingStateHandler );
            }
        }

        private void CheckIfUserConnectedExit()
        {

            // Null when the user was already logged in or the check failed early; in that case
            // there is nothing to stop.
            if(_waitingStateHandler != null)
            {
                _waitingStateHandler.StopTimer();
                _lifeCycle.RemoveListener( _waitingStateHandler );
            }

            _waitingStateHandler = null;
        }

        private void LoadMatchEnter()
        {
            // Checked again because this state can only be entered through a signal posted
            // earlier, and the login may have dropped since.
            if(_sharedInfo.Client.IsLoggedIn) 
            {
                _loadMatchHandler = new LoadMatchHandler(this);
                // The server reply comes back through LoadMatchHandler, which picks the next
                // signal.
                _sharedInfo.Client.ResumeMatch(_loadMatchHandler, _sharedInfo.OnlineMatch.MayhemMatch);

            }
            else
            {
                Singleton<NetworkErrorsStateSignals>.Instance.NetworkGeneralErrorState.Post();
                if(this.IsLogEnabled()) this.Log( "LoadSelectedMatchFSM.LoadMatchEnter: - User not Logged-in.");
                _finishWithErrorSignal.Post();
            }
        }

        private void LoadMatchExit()
        {
            if(_loadMatchHandler != null)
            {
                // Leaving the state cancels any request still tied to this handler before the
                // reference is dropped.
                _sharedInfo.Client.CancelRequests( _loadMatchHandler );
                _loadMatchHandler = null;
            }
        }

        private void LoadUserInfoEnter() 
        {         
            // These are the users of the match set by LoadMatchHandler, not of the match passed to
            // the constructor.
            List<User> usernames = _sharedInfo.OnlineMatch.MayhemMatch.Users;
            EnsureUserInfoUpToDate( usernames );
            _loadUserInfoHandler = new LoadUserInfoHandler(this);
            _sharedInfo.Client.DownloadUsersInfo(_loadUserInfoHandler, usernames);
        }

        private void EnsureUserInfoUpToDate(List<User> users )
        {
            foreach(User user in users )
            {
                SocialUser socialUser = user.SocialUser;
                if(socialUser != null)
                {
                    // Each user's identity is refreshed before the download; users without a
                    // SocialUser are skipped.
                    socialUser.ForceUpdateIdentity();
                }
            }
        }

        private void LoadUserInfoExit()
        {
            // Unlike LoadMatchExit, no pending request is cancelled here; only the reference is
            // cleared.
            _loadUserInfoHandler = null;
        }

        private void FinishWithSuccessEnter()
        {
            // Deferred to the end of the frame so the listener runs after this enter method and
            // the transition have finished.
            CoroutineCreator.Instance.DelayActionEndOfFrame(()=> _sharedInfo.MatchCreatorListener.OnSelectedMatchLoaded(_sharedInfo.OnlineMatch));
        }

        private void FinishWithErrorEnter()
        {
            CoroutineCreator.Instance.DelayActionEndOfFrame(()=> _sharedInfo.MatchCreatorListener.OnSelectedMatchLoadingError(_sharedInfo.OnlineMatch, NetworkError.errorUnknow));
        }

        private void FinishWithErrorWithoutRetryEnter()
        {
            // Passes null instead of the match, unlike the other error endings.
            CoroutineCreator.Instance.DelayActionEndOfFrame(()=> _sharedInfo.MatchCreatorListener.OnSelectedMatchLoadingError(null, NetworkError.errorUnknow));
        }

        private void FinishWithErrorNoSuchMatchEnter()
        {
            // A separate error code lets the listener tell a missing match apart from other
            // failures.
            CoroutineCreator.Instance.DelayActionEndOfFrame(()=> _sharedInfo.MatchCreatorListener.OnSelectedMatchLoadingError(_sharedInfo.OnlineMatch, NetworkError.errorMayhemNoSuchMatchID));
        }


        /// <summary>
        /// Callbacks for ResumeMatch. The handler reaches into the parent's shared info and
        /// signals, so each callback decides which state comes next.
        /// </summary>
        private sealed class LoadMatchHandler : IGameDataListener, ILoggable
        {
            private LoadSelectedMatchFSM _parent;
            public LoadMatchHandler(LoadSelectedMatchFSM parent)
            {
                _parent = parent;
            }
            public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
            {
                // Null when the reply is not match data; that case falls to the error branch
                // below.
                HTTPMayhemScrabbleMatchData mayhemScrabbleMatchData = gameData as HTTPMayhemScrabbleMatchData;

                NetworkError error = NetworkUtils.GetError(gameData);

                if(error == NetworkError.errorNone && mayhemScrabbleMatchData != null)
                {
                    MayhemMatch newMayhemMatch = null;
                    // For a completed match, the client's completed matches are searched first.
                    // GetMatch is the fallback when that search finds nothing, or when the match
                    // is not completed.
                    if(_parent._sharedInfo.OnlineMatch.IsCompleted)
                    {
                        newMayhemMatch = _parent._sharedInfo.Client.GetCompletedMatch(mayhemScrabbleMatchData.Match.Properties.MatchURI);
                    }
                    if(newMayhemMatch == null)
                    {
                        newMayhemMatch = _parent._sharedInfo.Client.GetMatch(mayhemScrabbleMatchData.Match.Properties.MatchURI);
                    }

                    if (newMayhemMatch != null)
                    {
                        // The found match is updated with the server data and stored in the shared
                        // info, where LoadUserInfoEnter reads its users.
                        newMayhemMatch.UpdateMatchData(mayhemScrabbleMatchData.Match);
                        _parent._sharedInfo.OnlineMatch.MayhemMatch = newMayhemMatch;
                        
                        // A match with zero users cannot be opened, so it is reported as an
                        // invalid match rather than loaded.
                        if(mayhemScrabbleMatchData.Match.Users.Count > 0)
                        {
                            _parent._loadUserInfoSignal.Post();
                        }
                        else
                        {
                            if(this.IsLogEnabled()) this.Log ("LoadSelectedMatchFSM.LoadMatch::OnRequestSucceed() - Error: This match has no users, it CAN'T be opened.");
                            Singleton<NetworkErrorsStateSignals>.Instance.NetworkMayhemInvalidMatchErrorState.Post();
                            _parent._finishWithErrorSignal.Post();
                        }
                    } 
                    else
                    {
                        if(this.IsLogEnabled()) this.Log ("LoadSelectedMatchFSM.LoadMatch::OnRequestSucceed() - Error...");
                        Singleton<NetworkErrorsStateSignals>.Instance.NetworkGeneralErrorState.Post();
                        _parent._finishWithErrorSignal.Post();
                    }
                }
                else
                {
                    if(this.IsLogEnabled()) this.Log ("LoadSelectedMatchFSM.LoadMatch::OnRequestSucceed() - Mayhem Error: " + error.ToString());
                    // The user-facing message is chosen from the error code. The next state is a
                    // missing match for errorMayhemNoSuchMatchID and a general error otherwise.
                    Signal signal = NetworkUtils.GetDefaultErrorMsg(error);
                    signal.Post();

                    if(error == NetworkError.errorMayhemNoSuchMatchID)
                    {
                        _parent._finishWithErrorNoSuchMatchSignal.Post();
                    }
                    else
                    {
                        _parent._finishWithErrorSignal.Post();
                    }
                }
            }

            /// <summary>
            /// A transport failure always ends as a general error, whatever the code.
            /// </summary>
            public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
            {
                if(this.IsLogEnabled()) this.Log (string.Format("LoadSelectedMatchFSM.LoadMatch::OnRequestFailed() - failed, code {0}", code));

                Singleton<NetworkErrorsStateSignals>.Instance.NetworkMayhemErrorState.Post();
                _parent._finishWithErrorSignal.Post();
            }
            /// <summary>
            /// Also posts the general error, so a cancellation counts as a failure.
            /// </summary>
            public void OnRequestCancelled(RequestType requestType)
            {
                if(this.IsLogEnabled()) this.Log("LoadSelectedMatchFSM.LoadMatch::OnRequestCancelled()");
                _parent._finishWithErrorSignal.Post();
            }

        }

        // ---------------------------------------------------------------------------------------
        // LoadUserInfoHandler
        // ---------------------------------------------------------------------------------------
        private sealed class LoadUserInfoHandler : IUserManagerListener, ILoggable
        {

            /// <summary>
            /// Callbacks for DownloadUsersInfo: success finishes the load, failure posts the given
            /// message signal and then the general error.
            /// </summary>
            private LoadSelectedMatchFSM _parent;
            public LoadUserInfoHandler(LoadSelectedMatchFSM parent)
            {
                _parent = parent;
            }

            public void OnUsersDownloadSuccess()
            {
                _parent._finishWithSuccessSignal.Post();
            }

            public void OnUsersDownloadFailure(Signal signal)
            {
                if(this.IsLogEnabled()) this.Log ("LoadSelectedMatchFSM.LoadUserInfo::OnUsersDownloadFailure()");
                // The listener's message signal is posted before the FSM moves to the error state.
                signal.Post();
                _parent._finishWithErrorSignal.Post();
            }
        }
    }
}
