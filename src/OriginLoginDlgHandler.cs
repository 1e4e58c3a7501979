/*
 * Drives a login dialog for Authenticator.ORIGIN. Start subscribes to NimbleManagerSignals, and
 * the login button sends the typed email and password to NimbleManager. The success or failure
 * signal hides the loading overlay and either closes the dialog or shows ErrorMessage. OnExit
 * removes both listeners and closes the view.
 */
using cyteria.bellevo.framework;
using Game;
using UnityEngine;
using UnityEngine.UI;

public class OriginLoginDlgHandler : BaseViewHandler, ILoggable
{
    public Text ErrorMessage;                //  no account found or bad password
    public InputField EmailField;            //    eMail input field
    public InputField PasswordField;        //     password input field

    [Inject]
    public INimbleManager NimbleManager { get; set; }

    private void Start()
    {
        ErrorMessage.gameObject.SetActive(false);

        EmailField.keyboardType = TouchScreenKeyboardType.EmailAddress;

        Singleton<NimbleManagerSignals>.Instance.LoginSuccess.AddListener(OnOriginLoginSuccess);
        Singleton<NimbleManagerSignals>.Instance.LoginFail.AddListener(OnOriginLoginFail);
    }

    public void OnLogInButtonPressed()
    {
        // Both fields must be non-empty; otherwise only the error text is shown, and no request or
        // overlay starts.
        if (!string.IsNullOrEmpty(EmailField.text) && !string.IsNullOrEmpty(PasswordField.text))
        {
            ErrorMessage.gameObject.SetActive(false);
            // Shown only when a request is sent; its success or failure signal hides it.
            Singleton<MatchSessionManager>.Instance.SetLoadingOverlay(
                true, LoadingOverlayCaptionType.loadingCaptionType);
            NimbleManager.Login(Authenticator.ORIGIN, EmailField.text, PasswordField.text);
        }
        else
        {
            ErrorMessage.gameObject.SetActive(true);
        }
    }

    public void OnExit()
    {
        // The listeners live on a singleton, so they are removed here before the view closes.
        Singleton<NimbleManagerSignals>.Instance.LoginSuccess.RemoveListener(OnOriginLoginSuccess);
        Singleton<NimbleManagerSignals>.Instance.LoginFail.RemoveListener(OnOriginLoginFail);

        (View as OriginLoginDlgView).OnExit();
    }

    private void OnOriginLoginSuccess(NimbleUserInfo userInfo)
    {
        // Success and failure signals arrive for any authenticator. Only ORIGIN ones close the
        // dialog or show the error, but the overlay is hidden for all of them.
        if (userInfo.Authenticator == Authenticator.ORIGIN)
        {
            OnExit();
        }
        Singleton<MatchSessionManager>.Instance.SetLoadingOverlay(
            false, LoadingOverlayCaptionType.loadingCaptionType);
    }

    private void OnOriginLoginFail(Authenticator auth, string error)
    {
        if (auth == Authenticator.ORIGIN)
        {
            ErrorMessage.gameObject.SetActive(true);
        }
        Singleton<MatchSessionManager>.Instance.SetLoadingOverlay(
            false, LoadingOverlayCaptionType.loadingCaptionType);
    }
}
