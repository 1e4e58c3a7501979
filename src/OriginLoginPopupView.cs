/*
 * Collects an email and password in a popup and sends them to the injected NimbleManager as an
 * Authenticator.ORIGIN login. OnCreate subscribes to the shared NimbleManagerSignals success and
 * fail signals, and OnDestroy removes the same listeners. A press of the log-in button checks the
 * network, then validates the input, then shows the loading overlay and calls Login. The signal
 * callbacks hide the overlay and then either close the popup or show the error text. Each frame
 * the code re-anchors the frame when the touch keyboard appears or hides, and an orientation
 * change re-toggles both input fields.
 */
using UnityEngine;
using cyteria.bellevo.framework;
using Network;
using strange.extensions.mediation.impl;

public class OriginLoginPopupView : ResizablePopupView, ILoggable
{
    /// <summary>
    /// Last keyboard visibility seen by LC_OnUpdate. The frame is re-anchored only when
    /// TouchScreenKeyboard.visible differs from this value, so the layout work runs once per change
    /// rather than every frame.
    /// </summary>
    private bool _isKeyboardVisible;

    /// <summary>
    /// Built once per view and used only by IsValidEmail. IgnoreCase lets upper-case addresses
    /// match, and ExplicitCapture stops unnamed groups from capturing, since only the match result
    /// is read.
    /// </summary>
    private System.Text.RegularExpressions.Regex _validEmailRegex = new System.Text.RegularExpressions.Regex(
        "^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$",
        System.Text.RegularExpressions.RegexOptions.ExplicitCapture | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    [Inject]
    public INimbleManager NimbleManager { get; set; }

    #region View API
    public override string PrefabName
    {
        get
        {
            return "Popup/OriginLoginPopup";
        }
    }
    #endregion View API

    public OriginLoginPopupHandler Handler
    {
        get
        {
            return ViewHandler as OriginLoginPopupHandler;
        }
    }
    #region Callbacks

    public override void OnCreate()
    {
        // The error text starts hidden. It appears only after failed input validation or a failed
        // ORIGIN login.
        Handler.ErrorMessage.gameObject.SetActive(false);
        Handler.EmailField.keyboardType = TouchScreenKeyboardType.EmailAddress;

        // These listeners sit on a shared singleton, so OnDestroy must remove them, or the signals
        // would keep calling into a destroyed view.
        Singleton<NimbleManagerSignals>.Instance.LoginSuccess.AddListener(OnOriginLoginSuccess);
        Singleton<NimbleManagerSignals>.Instance.LoginFail.AddListener(OnOriginLoginFail);
        base.OnCreate();

    }

    public override void OnDestroy()
    {
        Singleton<NimbleManagerSignals>.Instance.LoginSuccess.RemoveListener(OnOriginLoginSuccess);
        Singleton<NimbleManagerSignals>.Instance.LoginFail.RemoveListener(OnOriginLoginFail);
        base.OnDestroy();
    }

    public void OnLogInButtonPressed()
    {
        // With no connection, no login is attempted. A localized title, message and button are
        // shown in a dialog instead, and the error text is left as it was.
        if (!Network.NetworkState.IsConnectedToMayhem())
        {
            string title = StringManager.Instance.Localize("MYGMPP_TXT_NTWRKERROR_MYHM_TTL_STRID");
            string text = StringManager.Instance.Localize("MYGMPP_TXT_NTWRKERROR_MYHM_MSG_STRID");
            string caption = StringManager.Instance.Localize("MYGMPP_BTN_NTWRKERROR_MYHM_CNT_STRID");
            PopupDlgView.Create(title, text, caption, true, TextAnchor.MiddleCenter, false, false);
            return;
        }

        // Both checks must pass: the address must match the regex and the password must not be
        // empty. If either fails, the error text is shown and nothing is sent.
        if (IsValidEmail(Handler.EmailField.text) && !string.IsNullOrEmpty(Handler.PasswordField.text))
        {
            Handler.ErrorMessage.gameObject.SetActive(false);
            // The overlay stays up until one of the two signal callbacks turns it off.
            Singleton<Game.MatchSessionManager>.Instance.SetLoadingOverlay(true, Game.LoadingOverlayCaptionType.loadingCaptionType);

            NimbleManager.Login(Authenticator.ORIGIN, Handler.EmailField.text, Handler.PasswordField.text);

        }
        else
        {
            Handler.ErrorMessage.gameObject.SetActive(true);
        }
    }

    private void OnOriginLoginSuccess(NimbleUserInfo userInfo)
    {
        // The success signal is shared by every authenticator, so only an ORIGIN login closes this
        // popup. The overlay is hidden for any of them.
        if (userInfo.Authenticator == Authenticator.ORIGIN)
        {
            Close();
        }

        Singleton<Game.MatchSessionManager>.Instance.SetLoadingOverlay(false, Game.LoadingOverlayCaptionType.loadingCaptionType);
    }

    private void OnOriginLoginFail(Authenticator auth, string error)
    {
        // Only an ORIGIN failure shows this popup's error text. The error string passed in is not
        // displayed.
        if (auth == Authenticator.ORIGIN)
        {
            Handler.ErrorMessage.gameObject.SetActive(true);
        }

        Singleton<Game.MatchSessionManager>.Instance.SetLoadingOverlay(false, Game.LoadingOverlayCaptionType.loadingCaptionType);
    }

    #endregion Callbacks

    #region Private API
    private bool IsValidEmail(string email)
    {
        // Null or empty input returns false before the regex runs.
        return string.IsNullOrEmpty( email ) ? false : _validEmailRegex.IsMatch(email);
    }
    #endregion Private API

    public override void OnOrientationChanged()
    {
        // When an InputField holds the selection, the selection is cleared, so focus leaves the
        // field before the layout changes.
        GameObject selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        if (selected != null && selected.GetComponent<UnityEngine.UI.InputField>() != null)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }
        
        // Deactivating and then reactivating both fields runs their disable and enable handling
        // again after the orientation change. The fields end up active.
        Handler.PasswordField.SetGameObjectActive(false);
        Handler.EmailField.SetGameObjectActive(false);
        Handler.PasswordField.SetGameObjectActive(true);
        Handler.EmailField.SetGameObjectActive(true);
        base.OnOrientationChanged();
    }

    public override void LC_OnUpdate(float dt)
    {
        if (UnityEngine.TouchScreenKeyboard.visible != _isKeyboardVisible)
        {
            _isKeyboardVisible = UnityEngine.TouchScreenKeyboard.visible;

            RectTransform mainFrame = this.GetChild<RectTransform>("Frame");
            // While the keyboard is visible, anchors and pivot become (0.5, 1), which hangs the
            // frame from the top edge. Otherwise (0.5, 0.5) centres it. The y position is then set
            // to 0 so the frame sits exactly on the new anchor.
            Vector2 anchorVal = new Vector2(0.5f, _isKeyboardVisible ? 1 : 0.5f);
            mainFrame.anchorMax = anchorVal;
            mainFrame.anchorMin = anchorVal;
            mainFrame.pivot = anchorVal;
            mainFrame.anchoredPosition = new Vector2(mainFrame.localPosition.x, 0);
        }

        base.LC_OnUpdate(dt);
    }
}
