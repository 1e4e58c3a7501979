/*
 * Drives one friend-list load for a single client authenticator as a chain of states. It waits for
 * a network connection, then waits for login, then refreshes friends and invitable friends through
 * the nimble manager, and finally hands the combined list to the client and posts
 * LoadingFriendListSucceed. Each state either posts _doneSignal to move on, or stores a
 * FriendsErrorCode and posts _failSignal to enter the error state. Waits are held in a single
 * WaitingStateHandler that is registered with the life-cycle service, and every exit path releases
 * it. NotLoggedIn ends the load with LoadingFriendListFailed, while other errors post _restoreWait
 * so the machine leaves the error state again.
 */
using System.Collections.Generic;
using Utils;
using cyteria.bellevo.framework;
using Network;
using Game;
using strange.extensions.command.impl;

namespace Game
{
    public class GetFriendsFSM : StateMachine, ILoggable
    {
        private MayhemSocialClient _client;
        private INimbleManager _nimbleManager;
        private ILifeCycle _lifeCycle;
        /// <summary>
        /// When true, the refresh state asks for new data even if both friend lists already report
        /// being refreshed.
        /// </summary>
        private bool _forceRefresh;
        /// <summary>
        /// Written just before each _failSignal.Post so that ErrorEnter can read why the failure
        /// happened; it keeps its last value between attempts.
        /// </summary>
        private FriendsErrorCode _errorCode;
        /// <summary>
        /// The single pending wait, or null. It is set in the three waiting states and cleared by
        /// ReleaseWaitingHandler.
        /// </summary>
        private WaitingStateHandler _waitingHandler;

        /// <summary>
        /// The same three signals serve every state; the transition that fires depends on the pair
        /// of current state and signal registered in Init.
        /// </summary>
        private strange.extensions.signal.impl.Signal _doneSignal = new strange.extensions.signal.impl.Signal();
        private strange.extensions.signal.impl.Signal _failSignal = new strange.extensions.signal.impl.Signal();
        private strange.extensions.signal.impl.Signal _restoreWait = new strange.extensions.signal.impl.Signal();

        public GetFriendsFSM(MayhemSocialClient client, INimbleManager nimbleManager, bool forceRefresh)
        {
            _client = client;
            _nimbleManager = nimbleManager;
            _forceRefresh = forceRefresh;
            // The life-cycle service is looked up here rather than passed in; each waiting handler
            // is added to it as a listener.
            _lifeCycle = GlobalContext.Get().GetInstance<ILifeCycle>();
        }

        public override void Init()
        {
            State waitingForConnection = new State(WaitingForConnectionEnter, WaitingForConnectionExit);
            State waitingForLogin = new State(WaitingForLoginEnter, WaitingForLoginExit);
            State refreshFriends = new State(RefreshFriendsEnter, RefreshFriendsExit);
            // getFriends and final have no exit action. getFriends has no failure transition
            // because it only reads data that has already been refreshed.
            State getFriends = new State(GetFriendsEnter, null);
            State final = new State(FinishEnter, null);
            State error = new State(ErrorEnter, null);

            AddTransition(waitingForConnection, waitingForLogin, _doneSignal);
            AddTransition(waitingForConnection, error, _failSignal);
            // The error state is wired back to each of the three waiting states on the same
            // _restoreWait signal, so the state machine's transition handling decides where a
            // retry resumes.
            AddTransition(error, waitingForConnection, _restoreWait);

            AddTransition(waitingForLogin, refreshFriends, _doneSignal);
            AddTransition(waitingForLogin, error, _failSignal);
            AddTransition(error, waitingForLogin, _restoreWait);

            AddTransition(refreshFriends, getFriends, _doneSignal);
            AddTransition(refreshFriends, error, _failSignal);
            AddTransition(error, refreshFriends, _restoreWait);

            // final has no outgoing transitions, so the machine stops once success has been
            // reported.
            AddTransition(getFriends, final, _doneSignal);

            InitilalState = waitingForConnection;
        }

        /// <summary>
        /// Stops and unregisters the current wait handler and clears the field. With no handler it
        /// does nothing, so every exit and callback can call it.
        /// </summary>
        private void ReleaseWaitingHandler()
        {
            if (_waitingHandler != null)
            {
                _waitingHandler.StopTimer();
                _lifeCycle.RemoveListener(_waitingHandler);
                _waitingHandler = null;
            }
        }

        private void WaitingForConnectionEnter()
        {
            if (this.IsLogEnabled())
            {
                this.LogInfo(string.Format("=== [{0}] State WaitingForConnection: Enter ===", _client.Authenticator));
            }
            // Already connected, so the state advances at once without creating a handler.
            if (NetworkState.IsConnectedToMayhem())
            {
                _doneSignal.Post();
            }
            else
            {
                // The second argument is the poll: it posts _doneSignal and returns true once
                // connected, or returns false to keep waiting. The third records NoNetwork and
                // fails.
                _waitingHandler = new WaitingStateHandler(30000,
                                                          () => 
                                                          {
                                                              if (NetworkState.IsConnectedToMayhem())
                                                              {
                                                                  _doneSignal.Post();
                                                                  return true;
                                                              }
                                                              return false;
                                                          },
                                                          () =>
                                                          {
                                                              _errorCode = FriendsErrorCode.NoNetwork;
                                                              _failSignal.Post();
                                                          });
                // Unregistered again by ReleaseWaitingHandler when the state exits.
                _lifeCycle.AddListener(_waitingHandler);
            }
        }

        private void WaitingForConnectionExit()
        {
            if (this.IsLogEnabled())
            {
                this.LogInfo(string.Format("=== [{0}] State WaitingForConnection: Exit ===", _client.Authenticator));
            }
            // Releasing here means the handler is not left registered once the state is left,
            // whichever signal ended it.
            ReleaseWaitingHandler();
        }

        private void WaitingForLoginEnter()
        {
            if (this.IsLogEnabled())
            {
                this.LogInfo(string.Format("=== [{0}] State WaitingForLogin: Enter ===", _client.Authenticator));
            }
            // There are three cases. Already logged in moves on, a login in progress is waited
            // for, and no login at all fails immediately with NotLoggedIn.
            if (_client.IsLoggedIn)
            {
                _doneSignal.Post();
            }
            else if (_client.IsLoggingIn)
            {
                _waitingHandler = new WaitingStateHandler(30000,
                                                          () =>
                                                          {
                                                              if (_client.IsLoggedIn)
                                                              {
                                                                  _doneSignal.Post();
                                                                  return true;
                                                              }
                                                              else if (! _client.IsLoggingIn)
                                                              {
                                                                  _errorCode = FriendsErrorCode.NotLoggedIn;
                                                                  _failSignal.Post();
                                                                  return true;
                                                              }
                                                              return false;
                                                          },
                                                          () =>
                                                          {
                                                              _errorCode = FriendsErrorCode.NotLoggedIn;
                                                              _failSignal.Post();
                                                          });
                _lifeCycle.AddListener(_waitingHandler);
            }
            else
            {
                _errorCode = FriendsErrorCode.NotLoggedIn;
                _failSignal.Post();
            }
        }

        private void WaitingForLoginExit()
        {
            if (this.IsLogEnabled())
            {
                this.LogInfo(string.Format("=== [{0}] State WaitingForLogin: Exit ===", _client.Authenticator));
            }
            ReleaseWaitingHandler();
        }

        private void RefreshFriendsEnter()
        {
            if (this.IsLogEnabled())
            {
                this.LogInfo(string.Format("===[{0}] State RefreshFriends: Enter ===", _client.Authenticator));
            }

            // The refresh is skipped only when both friends and invitable friends are already
            // refreshed and no forced refresh was requested. For example, friends refreshed but
            // invitables not still triggers a refresh.
            if (_nimbleManager.AreFriendsRefreshed(_client.Authenticator) &&
                _nimbleManager.AreInvitableFriendsRefreshed(_client.Authenticator) &&
                ! _forceRefresh)
            {
                _doneSignal.Post();
            }
            else if (! _client.IsLoggedIn)
            {
                _errorCode = FriendsErrorCode.NotLoggedIn;
                _failSignal.Post();
            }
            else
            {
                // A refresh already running for this authenticator is joined instead of started
                // again. Either way, completion arrives through InvitableFriendsAreUpdated.
                if (!_nimbleManager.IsRefreshingFriends(_client.Authenticator) &&
                    !_nimbleManager.IsRefreshingInvitableFriends(_client.Authenticator))
                {
                    _nimbleManager.RefreshFriends(_client.Authenticator);
                }
                var signals = Singleton<NimbleManagerSignals>.Instance;
                signals.InvitableFriendsAreUpdated.AddListener(OnRefreshFriends);
                // No poll delegate is given, so this wait ends only through OnRefreshFriends or
                // through the third delegate recording RefreshFailedTimeout.
                _waitingHandler = new WaitingStateHandler(60000,
                                                          null,
                                                          () =>
                                                          {
                                                              _errorCode = FriendsErrorCode.RefreshFailedTimeout;
                                                              _failSignal.Post();
                                                          });
                _lifeCycle.AddListener(_waitingHandler);
            }
        }

        /// <summary>
        /// Handles the shared update signal, which can carry results for any authenticator. Results
        /// for another authenticator are ignored and the listener stays attached.
        /// </summary>
        private void OnRefreshFriends(bool flag, Authenticator auth)
        {
            if (auth != _client.Authenticator)
            {
                return;
            }

            var signals = Singleton<NimbleManagerSignals>.Instance;
            // The listener and the wait are removed before posting, so neither remains attached
            // when the transition runs.
            signals.InvitableFriendsAreUpdated.RemoveListener(OnRefreshFriends);

            ReleaseWaitingHandler();

            // flag reports whether the refresh succeeded; false becomes RefreshFailed.
            if (flag)
            {
                _doneSignal.Post();
            }
            else
            {
                _errorCode = FriendsErrorCode.RefreshFailed;
                _failSignal.Post();
            }
        }

        private void RefreshFriendsExit()
        {
            // Removed again here because failure and timeout leave the state without going through
            // OnRefreshFriends.
            var signals = Singleton<NimbleManagerSignals>.Instance;
            signals.InvitableFriendsAreUpdated.RemoveListener(OnRefreshFriends);

            if (this.IsLogEnabled())
            {
                this.LogInfo(string.Format("=== [{0}] State RefreshFriends: Exit ===", _client.Authenticator));
            }
            ReleaseWaitingHandler();
        }

        private void GetFriendsEnter()
        {
            if (this.IsLogEnabled())
            {
                this.LogInfo(string.Format("=== [{0}] State GetFriends ===", _client.Authenticator));
            }

            // The invitable friends are appended to the list that GetFriends returns, and that
            // single list is what the client receives.
            var friends = _nimbleManager.GetFriends(_client.Authenticator);
            friends.AddRange(_nimbleManager.GetInvitableFriends(_client.Authenticator));

            _client.OnFriendsDownloaded(friends);
            _doneSignal.Post();    
        }

        private void ErrorEnter()
        {
            if (this.IsLogEnabled())
            {
                this.LogInfo(string.Format("=== [{0}] State Error: {1} ===", _client.Authenticator, _errorCode.ToString()));
            }

            // Waiting cannot cure NotLoggedIn, so it is reported and the machine stays in the
            // error state. Other errors release any handler and post _restoreWait to try again.
            if (_errorCode == FriendsErrorCode.NotLoggedIn)
            {
                Singleton<GameSignals>.Instance.LoadingFriendListFailed.Post(_client.Authenticator, _errorCode);
            }
            else
            {
                ReleaseWaitingHandler();
                _restoreWait.Post();
            }
        }

        private void FinishEnter()
        {
            if (this.IsLogEnabled())
            {
                this.LogInfo(string.Format("=== [{0}] State Finish ===", _client.Authenticator));
            }
            // Reports success with the authenticator, so listeners can tell which network's friend
            // list finished.
            Singleton<GameSignals>.Instance.LoadingFriendListSucceed.Post(_client.Authenticator);
        }
    }
}
