/*
 * Runs a logout for one authenticator as three states: ask the client to stop push notifications,
 * pass through StorePushToken, then finish by calling OnLogoutSucceed and posting
 * MayhemLogoutCompleted. The nested handler turns every outcome of the clear-token request
 * (success, failure or cancellation) into the same signal. The logout therefore proceeds whatever
 * the server answers, and it always reports ErrorNone.
 */
using cyteria.bellevo.framework;
using Game;
using Utils;
using strange.extensions.command.impl;

namespace Network
{
    public class LogoutFSM : StateMachine, ILoggable
    {
        private INimbleManager _nimbleManager = null;
        
        private MayhemClient _client;
        private Authenticator _authenticator;
        
        /// <summary>
        /// Present only while the push request may still be pending; it is cleared on exit.
        /// </summary>
        private MayhemLogoutHandler _mayhemLogoutHandler;

        private strange.extensions.signal.impl.Signal _storePushTokenSignal = new strange.extensions.signal.impl.Signal();
        private strange.extensions.signal.impl.Signal _logoutCompletedSignal = new strange.extensions.signal.impl.Signal();

        public LogoutFSM(MayhemClient client, Authenticator authenticator)
        {
            this._client = client;
            this._authenticator = authenticator;
        }

        public override void Init()
        {
            this._nimbleManager = GlobalContext.Get().GetInstance<INimbleManager>();

            State MayhemLogout = AddState(MayhemLogoutEnter, MayhemLogoutExit);
            State StorePushToken = AddState(StorePushTokenEnter, null);
            State LogoutCompleted = AddState(LogoutCompletedEnter, null);

            /*---------ADD STATE TRANSITIONS---------*/
            AddTransition(MayhemLogout, StorePushToken, _storePushTokenSignal);
            AddTransition(StorePushToken, LogoutCompleted, _logoutCompletedSignal);

            this.InitilalState = MayhemLogout;
        }

        void MayhemLogoutEnter()
        {
            // The handler receives the signal that leaves this state, so its callbacks advance the
            // machine directly.
            _mayhemLogoutHandler = new MayhemLogoutHandler(_storePushTokenSignal);
            bool isRequestSent = _client.StopReceivingPushNotifications(_mayhemLogoutHandler);
            // When no request goes out there is nothing to wait for, so the state advances at
            // once.
            if (!isRequestSent)
            {
                _storePushTokenSignal.Post();
            }
        }

        void MayhemLogoutExit()
        {
            if (_mayhemLogoutHandler != null)
            {
                // Cancels whatever is still outstanding for this handler once the state is left.
                _client.CancelRequests(_mayhemLogoutHandler);
                _mayhemLogoutHandler = null;
            }
        }

        void StorePushTokenEnter()
        {
            // Moves on immediately; this state does no work of its own.
            _logoutCompletedSignal.Post();
        }

        void LogoutCompletedEnter()
        {
            if (this.IsLogEnabled())
            {
                this.Log(string.Format("LogoutFSM: ============== Logout completed Successfully for Authenticator = {0} ==============", this._authenticator));
            }
            this._client.OnLogoutSucceed();

            Singleton<GameSignals>.Instance.MayhemLogoutCompleted.Post(this._authenticator, MayhemLoginErrorCode.ErrorNone);
        }

        class MayhemLogoutHandler : IGameDataListener, ILoggable
        {
            private strange.extensions.signal.impl.Signal _completedSignal;

            public MayhemLogoutHandler(strange.extensions.signal.impl.Signal completedSignal)
            {
                _completedSignal = completedSignal;
            }

            /// <summary>
            /// Only the two clear-token request types advance the logout, and responses to other
            /// requests are ignored. An error code inside the payload is logged but does not stop
            /// the logout.
            /// </summary>
            public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
            {
                if (requestType == RequestType.MAYHEM_GET_CLEAR_TOKEN || requestType == RequestType.MAYHEM_POST_CLEAR_TOKEN)
                {
                    if (gameData != null)
                    {
                        NetworkError error = NetworkUtils.GetError(gameData);
                        if (this.IsLogEnabled() && error != NetworkError.errorNone)
                        {
                            this.Log("ERROR. LogoutFSM: POST Clear Token Error happened in OnRequestSucceed(): " + error);
                        }
                    }
                    _completedSignal.Post();
                }
            }

            /// <summary>
            /// Unlike success, a failure advances the logout regardless of request type.
            /// </summary>
            public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
            {
                if (this.IsLogEnabled())
                {
                    this.LogError(string.Format("LogoutFSM: GET Token Error! - OnRequestFailed() code: {0}", code));
                }
                _completedSignal.Post();
            }

            public void OnRequestCancelled(RequestType requestType)
            {
                _completedSignal.Post();
            }
        }
    }

}
