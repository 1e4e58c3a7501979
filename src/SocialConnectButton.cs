/*
 * Drives one social-login button for Facebook or Origin, as chosen by ButtonType. Update polls the
 * network and social-client status once per second and passes the result to SetState. On a real
 * change, SetState logs, sends tracking for a new login and redraws through UpdateView. A press
 * either opens the player match window when already logged in, or starts a login and sets
 * _startLockTime, which pauses polling for a few seconds. Friend-list and language signals are
 * subscribed in Start and removed in OnDestroy, and they refresh the friend count and texts
 * between polls.
 */
using cyteria.bellevo.framework;
using Game;
using Network;
using UnityEngine;
using UnityEngine.UI;
using DateTime = System.DateTime;
using TimeSpan = System.TimeSpan;

/// <summary>
/// Instance of this class should be attached to Button prefab
/// </summary>
public class SocialConnectButton : MonoBehaviour, ILoggable
{
    /// <summary>
    /// Seconds the poll stays paused after a press, or after a resume while logging in; Update
    /// compares it against the seconds part of the elapsed time.
    /// </summary>
    private const int kLockInterval = 3;
    /// <summary>
    /// Seconds between status polls in Update.
    /// </summary>
    private const int kUpdateInterval = 1;

    public enum SocialButtonType
    {
        Facebook,
        Origin,
    }
    public SocialButtonType ButtonType;

    private enum LoginState
    {
        Unknown,
        LoggedIn,
        LoggingIn,
        LoggedOut,
        NoNetwork
    }

    [SerializeField]
    private Sprite _connectedOnSprite;
    [SerializeField]
    private Sprite _connectedProcessSprite;
    [SerializeField]
    private Sprite _connectedOffSprite;
    private StringManager _stringManager;
    /// <summary>
    /// Last state passed to SetState; it starts as Unknown, and every poll outcome differs from
    /// Unknown, so the first poll always redraws.
    /// </summary>
    private LoginState _currentState;
    /// <summary>
    /// Provider for this button, set from ButtonType in Start and used for every client, login and
    /// friends lookup; a ButtonType outside the two handled cases leaves it at 0.
    /// </summary>
    private Authenticator _currentAuth = 0;
    /// <summary>
    /// DateTime ticks when the poll lock began; 0 means no lock.
    /// </summary>
    private long _startLockTime;
    private bool _isDestroyed;
    /// <summary>
    /// Set only by a Facebook press after onboarding; the next poll that sees the client logged in
    /// or logged out clears it, posting the failure signal in the logged-out case.
    /// </summary>
    private bool _isFacebookButtonPressed;
    private float sinceLastUpdate = 0f;
    /// <summary>
    /// True once a non-empty friend list has been seen or the friends signal arrived; until then
    /// the logged-in view leaves the friends text as it is.
    /// </summary>
    private bool _friendsUpdated;
    private INimbleManager _nimbleManager;

    private void Start()
    {
        _stringManager = StringManager.Instance;
        _nimbleManager = GlobalContext.Get().GetInstance<INimbleManager>();
        GameSignals.Instance.LanguageSelected.AddListener(OnLanguageSelected);
        NimbleManagerSignals.Instance.FriendsAreUpdated.AddListener(OnRefreshFriends);

        if( ButtonType == SocialButtonType.Facebook ) {
            _currentAuth = Authenticator.FACEBOOK;
        } else if( ButtonType == SocialButtonType.Origin ) {
            _currentAuth = Authenticator.ORIGIN;
        }
    }

    /// <summary>
    /// On first activation _currentState is still Unknown, so this only acts on later re-enables.
    /// Putting kUpdateInterval + 1 (2 s) into the timer and clearing the lock makes the direct
    /// Update call poll at once instead of waiting up to a second.
    /// </summary>
    private void OnEnable()
    {
        // if button is reenabled in landscape orientation while device had no network
        // - reset state and update button's visible state
        if (_currentState == LoginState.NoNetwork && DisplayManager.Instance.IsLandscape)
        {
            _currentState = LoginState.Unknown;
            sinceLastUpdate = kUpdateInterval + 1;
            _startLockTime = 0;
            Update();
        }
    }

    private void Update()
    {
        sinceLastUpdate += Time.deltaTime;

        // _isDestroyed stops any poll after OnDestroy.
        if (!_isDestroyed && sinceLastUpdate > kUpdateInterval)
        {
            sinceLastUpdate = 0;
            // While a lock is set the poll is skipped, so the LoggingIn state set by a press, or
            // kept across a resume, stays shown until the lock ends.
            if (_startLockTime == 0)
            {
                if (NetworkState.IsConnectedToMayhem())
                {
                    LoginState state = LoginState.Unknown;

                    // A login in progress reported by either the Nimble manager or the social
                    // client counts as LoggingIn, and this check comes before IsLoggedIn.
                    if (_nimbleManager.IsLogginIn(_currentAuth)
                        || NetworkClient.Instance.MayhemSocialClientManager.GetSocialClient(_currentAuth).IsLoggingIn)
                    {
                        state = LoginState.LoggingIn;
                    }
                    else if (NetworkClient.Instance.MayhemSocialClientManager.GetSocialClient(_currentAuth).IsLoggedIn)
                    {
                        state = LoginState.LoggedIn;

                        if (_currentAuth == Authenticator.FACEBOOK && _isFacebookButtonPressed)
                        {
                            _isFacebookButtonPressed = false;
                        }

                        // Checked only until the list is first non-empty: a count of 0 keeps
                        // polling, while a count of 3 sets the flag until UpdateView clears it in
                        // the LoggingIn state.
                        if (!_friendsUpdated)
                        {
                            _friendsUpdated = _nimbleManager.GetFriends(_currentAuth).Count > 0;
                        }
                    }
                    else
                    {
                        state = LoginState.LoggedOut;

                        // A Facebook press that ends logged out posts the failure signal once,
                        // since the flag is cleared right away.
                        if (_currentAuth == Authenticator.FACEBOOK && _isFacebookButtonPressed)
                        {
                            UISignals.Instance.NimbleLoginToFacebookFailed.Post();
                            _isFacebookButtonPressed = false;
                        }
                    }

                    SetState(state);
                }
                else if (NetworkState.IsConnectedToNetwork())
                {
                    SetState(LoginState.LoggingIn);
                }
                else
                {
                    SetState(LoginState.NoNetwork);
                }
            }
            else if (new TimeSpan(DateTime.Now.Ticks - _startLockTime).Seconds > kLockInterval)
            {
                _startLockTime = 0;
            }
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // pauseStatus false means the app resumed; if a login was in progress the lock restarts,
        // so a poll right after resume does not replace the LoggingIn view.
        if (_currentState == LoginState.LoggingIn && !pauseStatus)
        {
            _startLockTime = DateTime.Now.Ticks;
        }
    }

    private void OnDestroy()
    {
        _isDestroyed = true;
        GameSignals.Instance.LanguageSelected.RemoveListener(OnLanguageSelected);
        NimbleManagerSignals.Instance.FriendsAreUpdated.RemoveListener(OnRefreshFriends);
    }

    /// <summary>
    /// When logged in, the press opens the player match window. Otherwise it sets the lock and
    /// LoggingIn first, so the button ends non-interactive and polls cannot override that state
    /// during the lock.
    /// </summary>
    public void OnButtonPressed()
    {
        if (NetworkClient.Instance.MayhemSocialClientManager.GetSocialClient(_currentAuth).IsLoggedIn)
        {                
            NavigationManager.Instance.OnPlayerMatchWindow(false);
        }
        else
        {
            _startLockTime = DateTime.Now.Ticks;
            SetState(LoginState.LoggingIn);

            if (_currentAuth == Authenticator.FACEBOOK)
            {
                // During onboarding only a tracking event is sent and _isFacebookButtonPressed
                // stays false, so no failure signal follows a login that ends logged out.
                if (!OnboardingManager.Instance.IsOnboardingDone)
                {
                    RiverManager.Instance.TutorialTrackingEvent(RiverManager.CustomEvents.EVT_TUTORIAL_STEP_BTN_020_INFO, 27f, "Facebook");
                }
                else {
                    _isFacebookButtonPressed = true;
                }
                _nimbleManager.Login(Authenticator.FACEBOOK, null, null);
            }
            else if (_currentAuth == Authenticator.ORIGIN)
            {
                if (!OnboardingManager.Instance.IsOnboardingDone)
                {
                    RiverManager.Instance.TutorialTrackingEvent(RiverManager.CustomEvents.EVT_TUTORIAL_STEP_BTN_020_INFO, 27f, "Origin");
                }
                // Origin login goes through a popup instead of a direct Nimble login call, and no
                // pressed flag is kept for it.
                PopupView.ShowPopup<OriginLoginPopupView>();
            }
        }
    }

    /// <summary>
    /// Signals for the other provider are ignored. The friends text is written here directly
    /// because SetState does nothing when the state is already LoggedIn.
    /// </summary>
    private void OnRefreshFriends(bool flag, Authenticator auth)
    {
        if( auth == _currentAuth )
        {
            _friendsUpdated = true;
            LocalizableText friendsText = gameObject.transform.Find("FriendsCountText").GetComponent<LocalizableText>();
            int friendCount = _nimbleManager.GetFriends(_currentAuth).Count;
            friendsText.text = _stringManager.Localize("MENU_BTN_FBFRNDS_PLG_STRID").Replace("[#_FRIENDS_PLAYING]", friendCount.ToString());
            SetState(LoginState.LoggedIn);
        }
    }

    /// <summary>
    /// Redraws every text in the new language without a state change.
    /// </summary>
    private void OnLanguageSelected(LangID langId)
    {
        UpdateView();
    }

    /// <summary>
    /// Calls with the current state do nothing, so logging, tracking and redraw happen only on
    /// transitions; each re-entry into LoggedIn, for example after LoggingIn, sends the login
    /// tracking event again.
    /// </summary>
    private void SetState(LoginState state)
    {
        if (state != _currentState)
        {
            if (this.IsLogEnabled())
            {
                this.Log(string.Format("State for {0} is set to {1}", _currentAuth, state), LoggingCategory.MayhemClientsAndUsers);
            }
            _currentState = state;
            if (_currentState == LoginState.LoggedIn)
            {
                if( ButtonType == SocialButtonType.Facebook ) {
                    RiverManager.Instance.FacebookLoginDone("MainMenu");
                }
                if( ButtonType == SocialButtonType.Origin ) {
                    RiverManager.Instance.SimpleTrackingEvent( RiverManager.CustomEvents.EVT_ORIGIN_SIGNON, "MainMenu" );
                }
            }
            UpdateView();
        }
    }

    /// <summary>
    /// Looks up the children named Image, StatusText and FriendsCountText on every call; each must
    /// exist with the right component.
    /// </summary>
    private void UpdateView()
    {
        var icon = gameObject.transform.Find("Image").GetComponent<Image>();
        var statusText = gameObject.transform.Find("StatusText").GetComponent<LocalizableText>();
        var friendsText = gameObject.transform.Find("FriendsCountText").GetComponent<LocalizableText>();

        switch (_currentState)
        {
            case LoginState.LoggedIn:
                GetComponent<Button>().interactable = true;
                statusText.text = _stringManager.Localize("MENU_BTN_FB_LGGDIN_STRID");
                var friendCount = _nimbleManager.GetFriends(_currentAuth).Count;
                // The placeholder [#_FRIENDS_PLAYING] is replaced by the count, for example 5;
                // until friends are known, the previous friends text is kept.
                if (_friendsUpdated)
                {
                    friendsText.text = _stringManager.Localize("MENU_BTN_FBFRNDS_PLG_STRID").Replace("[#_FRIENDS_PLAYING]", friendCount.ToString());
                }
                icon.sprite = _connectedOnSprite;
                break;

            case LoginState.LoggingIn:
                GetComponent<Button>().interactable = true;
                GetComponent<Button>().interactable = false;
                statusText.text = _stringManager.Localize("MENU_BTN_FBINDCTRLGG_OUT_STRID");
                icon.sprite = _connectedProcessSprite;
                friendsText.text = _stringManager.Localize("MENU_BTN_FBINDCTRLGG_MSG_STRID");
                // Clearing the flag makes the next logged-in view wait for a fresh friend list
                // before showing a count.
                _friendsUpdated = false;
                break;

            case LoginState.NoNetwork:
                GetComponent<Button>().interactable = true;
                GetComponent<Button>().interactable = false;
                icon.sprite = _connectedProcessSprite;
                statusText.text = _stringManager.Localize("MYGMPP_TXT_NTWRKERROR_FB_TTL_STRID");
                friendsText.text = string.Empty;
                break;

            // Covers Unknown and LoggedOut: the button is clickable and shows the off sprite.
            default:
                GetComponent<Button>().interactable = true;
                statusText.text = _stringManager.Localize("MENU_BTN_FBINDCTRLGG_OUT_STRID");
                icon.sprite = _connectedOffSprite;
                friendsText.text = _stringManager.Localize("MENU_BTN_FBINDCTRLGG_MSG_STRID");
                break;
        }
    }
}
