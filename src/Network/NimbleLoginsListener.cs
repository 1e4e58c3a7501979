/*
 * Keeps the NetworkClient's Mayhem logins in step with Nimble logins and refreshes online matches
 * when the Mayhem state changes. A Nimble login or logout for ANONYMOUS, ORIGIN or FACEBOOK
 * triggers the matching NetworkClient login or logout. The Mayhem login, failure and logout
 * signals then reload online matches, post UI signals, or log a Nimble session out. PostConstruct
 * subscribes to seven signals and Shutdown removes the same seven. The _waitingUpdateFriends flag
 * links OnMayhemLoginSucceeded and OnFriendsUpdated: a FACEBOOK or ORIGIN login that finishes
 * before friends are refreshed has its match reload put off until the next friends update.
 */
namespace Network
{
    public class NimbleLoginsListener : cyteria.bellevo.framework.Singleton<NimbleLoginsListener>, cyteria.bellevo.framework.IInitializable, ILoggable
    {
        /// <summary>
        /// Set only by OnMayhemLoginSucceeded when friends were not yet refreshed, and cleared only
        /// by OnFriendsUpdated. Because it is a single bool, two deferred logins before a friends
        /// update still give one reload.
        /// </summary>
        bool _waitingUpdateFriends = false;
        
        //--------------------------------------------------------------------------------
        [Inject]
        public NetworkClient NetworkClient { get; set; }

        [Inject]
        public cyteria.bellevo.framework.INimbleManager NimbleManager { get; set; }

        //--------------------------------------------------------------------------------
        [PostConstruct]
        public void PostConstruct()
        {
            // Every listener added here must also be removed in Shutdown, so keep both lists in
            // step when adding or removing a signal.
            this.Log("Starting listenning on Nimble Login.");
            // Nimble Login/Logout
            cyteria.bellevo.framework.Singleton<cyteria.bellevo.framework.NimbleManagerSignals>.Instance.LoginSuccess.AddListener(OnNimbleLoginSuccess);
            cyteria.bellevo.framework.Singleton<cyteria.bellevo.framework.NimbleManagerSignals>.Instance.LogoutSuccess.AddListener(OnNimbleLogoutSuccess);
            cyteria.bellevo.framework.Singleton<cyteria.bellevo.framework.NimbleManagerSignals>.Instance.LoginFail.AddListener(OnNimbleLoginFail);
            
            // Mayhem Login/Logout
            cyteria.bellevo.framework.Singleton<Game.GameSignals>.Instance.MayhemLoginCompleted.AddListener(OnMayhemLoginSucceeded);
            cyteria.bellevo.framework.Singleton<Game.GameSignals>.Instance.MayhemLoginFailed.AddListener(OnMayhemLoginFailed);
            cyteria.bellevo.framework.Singleton<Game.GameSignals>.Instance.MayhemLogoutCompleted.AddListener(OnMayhemLogoutSucceeded);

            // Friends synchronization signals
            cyteria.bellevo.framework.Singleton<cyteria.bellevo.framework.NimbleManagerSignals>.Instance.FriendsAreUpdated.AddListener(OnFriendsUpdated);
        }

        /// <summary>
        /// Covers an anonymous Nimble session that is already logged in when Initialize runs. A
        /// guest Mayhem login is requested only when the guest client's token is not valid, so a
        /// still-valid token is reused without a new login.
        /// </summary>
        public void Initialize(cyteria.bellevo.framework.InstanceInitializedCallback initializedCallback = null)
        {
            if (NimbleManager.IsLoggedIn(cyteria.bellevo.framework.Authenticator.ANONYMOUS))
            {
                if (!this.NetworkClient.MayhemSocialClientManager.GuestClient.IsMayhemTokenValid)
                {
                    this.NetworkClient.LoginGuest();
                }
            }

            // The callback is optional and runs right after the check, whether or not a guest
            // login was started.
            if (initializedCallback != null)
            {
                initializedCallback(this);
            }
        }

        /// <summary>
        /// Removes exactly the listeners that PostConstruct added, and only then hands off to the
        /// base Shutdown.
        /// </summary>
        public override void Shutdown()
        {
            // Mayhem Login/Logout
            cyteria.bellevo.framework.Singleton<Game.GameSignals>.Instance.MayhemLoginCompleted.RemoveListener(OnMayhemLoginSucceeded);
            cyteria.bellevo.framework.Singleton<Game.GameSignals>.Instance.MayhemLoginFailed.RemoveListener(OnMayhemLoginFailed);
            cyteria.bellevo.framework.Singleton<Game.GameSignals>.Instance.MayhemLogoutCompleted.RemoveListener(OnMayhemLogoutSucceeded);

            // Nimble Login/Logout
            cyteria.bellevo.framework.Singleton<cyteria.bellevo.framework.NimbleManagerSignals>.Instance.LoginSuccess.RemoveListener(OnNimbleLoginSuccess);
            cyteria.bellevo.framework.Singleton<cyteria.bellevo.framework.NimbleManagerSignals>.Instance.LogoutSuccess.RemoveListener(OnNimbleLogoutSuccess);
            cyteria.bellevo.framework.Singleton<cyteria.bellevo.framework.NimbleManagerSignals>.Instance.LoginFail.RemoveListener(OnNimbleLoginFail);

            // Friends synchronization signals
            cyteria.bellevo.framework.Singleton<cyteria.bellevo.framework.NimbleManagerSignals>.Instance.FriendsAreUpdated.RemoveListener(OnFriendsUpdated);

            base.Shutdown();
        }

        private void OnNimbleLoginSuccess(cyteria.bellevo.framework.NimbleUserInfo userInfo)
        {
            this.Log("NimbleLoginsListener: Entered function OnNimbleLoginSuccess with Authenticator = " + userInfo.Authenticator, LoggingCategory.MayhemClientsAndUsers);

            // Each Nimble authenticator maps to one NetworkClient login call; any other
            // authenticator is logged above but otherwise ignored.
            switch (userInfo.Authenticator)
            {
                case cyteria.bellevo.framework.Authenticator.ANONYMOUS:
                    this.NetworkClient.LoginGuest();
                    break;
                
                case cyteria.bellevo.framework.Authenticator.ORIGIN:
                    this.NetworkClient.LoginOrigin();
                    break;

                case cyteria.bellevo.framework.Authenticator.FACEBOOK:
                    this.NetworkClient.LoginFacebook();
                    break;

                default:
                    break;
            }
        }

        private void OnMayhemLoginSucceeded(cyteria.bellevo.framework.Authenticator authenticator, MayhemLoginErrorCode errorCode)
        {
            MayhemSocialClientManager mayhemClientManager = this.NetworkClient.MayhemSocialClientManager;

            // Authenticators other than the three handled below do nothing here.
            switch (authenticator)
            {
                // Online matches are reloaded only when no social client is logging in and none is
                // logged in. If a FACEBOOK or ORIGIN session is already active, a guest login does
                // not trigger a second reload.
                case cyteria.bellevo.framework.Authenticator.ANONYMOUS:
                    // Anonymous mayhem login/logout avoids reloading online matches if they are already logged
                    if (!mayhemClientManager.IsAnySocialClientLoggingIn &&
                            !mayhemClientManager.IsAnySocialClientLoggedIn)
                    {
                        cyteria.bellevo.framework.Singleton<Game.MatchSessionManager>.Instance.ReLoadOnlineMatches(true);
                    }
                    break;
                // FACEBOOK and ORIGIN share the path. The immediate reload needs friends to be
                // refreshed for this authenticator and no refresh in progress; otherwise the
                // reload is left to OnFriendsUpdated.
                case cyteria.bellevo.framework.Authenticator.FACEBOOK:
                case cyteria.bellevo.framework.Authenticator.ORIGIN:
                    // Reload online matches immediately if friends are already refreshed, otherwise wait for the friends update
                    if (NimbleManager.AreFriendsRefreshed(authenticator) && 
                        !NimbleManager.IsRefreshingFriends(authenticator))
                    {
                        cyteria.bellevo.framework.Singleton<Game.MatchSessionManager>.Instance.ReLoadOnlineMatches(true);

                        // Only FACEBOOK posts OnlineMatchesStartedToReload, and it comes before
                        // RefreshCompleted; ORIGIN posts RefreshCompleted alone.
                        if (authenticator == cyteria.bellevo.framework.Authenticator.FACEBOOK)
                        {
                            cyteria.bellevo.framework.Singleton<Game.UISignals>.Instance.OnlineMatchesStartedToReload.Post();
                        }
                        cyteria.bellevo.framework.Singleton<Game.UISignals>.Instance.RefreshCompleted.Post();
                    }
                    else
                    {
                        // The reload and UI signals are put off until the next FriendsAreUpdated
                        // signal.
                        _waitingUpdateFriends = true;
                    }
                    break;
            }
        }

        private void OnMayhemLoginFailed(cyteria.bellevo.framework.Authenticator authenticator, MayhemLoginErrorCode errorCode)
        {
            // Failed anonymous Mayhem logins get no handling at all.
            if (authenticator != cyteria.bellevo.framework.Authenticator.ANONYMOUS)
            {
                if (authenticator == cyteria.bellevo.framework.Authenticator.FACEBOOK)
                {
                    cyteria.bellevo.framework.Singleton<Game.UISignals>.Instance.MayhemLoginToFacebookFailed.Post();
                }
                
                // The Nimble logout happens only for a settled Nimble session (logged in, not
                // logging in) and only for UserEmpty or UserIdEmpty. Any other error code leaves
                // the Nimble session as it is.
                if (NimbleManager.IsLoggedIn(authenticator) && !NimbleManager.IsLogginIn(authenticator))
                {
                    if (errorCode == MayhemLoginErrorCode.UserEmpty ||
                        errorCode == MayhemLoginErrorCode.UserIdEmpty)
                    {
                        NimbleManager.Logout(authenticator);
                    }
                }
            }
        }

        private void OnFriendsUpdated(bool succeeded, cyteria.bellevo.framework.Authenticator authenticator)
        {
            // Runs its steps only while a deferred login is waiting. The next friends update for
            // any authenticator consumes the flag, whether or not that update succeeded.
            if (_waitingUpdateFriends)
            {
                // The flag is cleared before reloading, so one deferred login gives exactly one
                // reload.
                _waitingUpdateFriends = false;
                MayhemSocialClientManager mayhemClientManager = this.NetworkClient.MayhemSocialClientManager;
                cyteria.bellevo.framework.Singleton<Game.MatchSessionManager>.Instance.ReLoadOnlineMatches(true);
                // The FACEBOOK check uses the authenticator of the friends update, not the one
                // whose login set the flag.
                if (authenticator == cyteria.bellevo.framework.Authenticator.FACEBOOK)
                {
                    cyteria.bellevo.framework.Singleton<Game.UISignals>.Instance.OnlineMatchesStartedToReload.Post();
                }
                cyteria.bellevo.framework.Singleton<Game.UISignals>.Instance.RefreshCompleted.Post();
            }
        }

        private void OnNimbleLoginFail(cyteria.bellevo.framework.Authenticator authenticator, string reason)
        {
            // Only FACEBOOK failures reach the UI; the reason string is not used.
            if (authenticator == cyteria.bellevo.framework.Authenticator.FACEBOOK)
            {
                cyteria.bellevo.framework.Singleton<Game.UISignals>.Instance.NimbleLoginToFacebookFailed.Post();
            }
        }
        
        private void OnNimbleLogoutSuccess(cyteria.bellevo.framework.Authenticator authenticator)
        {
            this.Log("NimbleLoginsListener: Entered function OnNimbleLogoutSuccess with Authenticator = " + authenticator, LoggingCategory.MayhemClientsAndUsers);

            // Mirror of OnNimbleLoginSuccess: each authenticator maps to its NetworkClient logout
            // call, and anything else is ignored.
            switch (authenticator)
            {
                case cyteria.bellevo.framework.Authenticator.ANONYMOUS:
                    this.NetworkClient.LogoutGuest();
                    break;
                
                case cyteria.bellevo.framework.Authenticator.ORIGIN:
                    this.NetworkClient.LogoutOrigin();
                    break;

                case cyteria.bellevo.framework.Authenticator.FACEBOOK:
                    this.NetworkClient.LogoutFacebook();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Unlike a successful login, every Mayhem logout reloads online matches with no check on
        /// the authenticator or the error code.
        /// </summary>
        private void OnMayhemLogoutSucceeded(cyteria.bellevo.framework.Authenticator authenticator, MayhemLoginErrorCode errorCode)
        {
            cyteria.bellevo.framework.Singleton<Game.MatchSessionManager>.Instance.ReLoadOnlineMatches(true);
        }
    }
}
