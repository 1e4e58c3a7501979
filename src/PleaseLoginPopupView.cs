/*
 * Login prompt popup offering FB and Origin sign-in. The FB path disables this popup and its
 * parent page, shows a waiter, and starts the login one frame later; login signals then remove the
 * waiter and re-enable both. On success it unsubscribes, and a frame later runs LoginAction only
 * if a social client is logged in or logging in, then closes. CloseAction runs when the popup is
 * destroyed.
 */
using System;
using cyteria.bellevo.framework;
using Game;
using UnityEngine;

public class PleaseLoginPopupView : ResizablePopupView
{
#region Services
    [Inject]
    public INimbleManager NimbleManager { get; set; }
#endregion
    
    public override string PrefabName { get { return "Popup/PleaseLoginPopup"; } }
    public PleaseLoginPopupHandler Handler { get { return ViewHandler as PleaseLoginPopupHandler; } }
    public Action LoginAction { get; set; }
    public Action CloseAction { get; set; }

    private NewGamePageView _parentWindow;

    #region Init
    public override void OnCreate()
    {
        Singleton<NimbleManagerSignals>.Instance.LoginSuccess.AddListener(OnNimbleLoginSuccess);
        Singleton<NimbleManagerSignals>.Instance.LoginFail.AddListener(OnLoginFail);
        base.OnCreate();
    }

    public override void OnDestroy()
    {
        Singleton<NimbleManagerSignals>.Instance.LoginSuccess.RemoveListener(OnNimbleLoginSuccess);
        Singleton<NimbleManagerSignals>.Instance.LoginFail.RemoveListener(OnLoginFail);
        
        if (CloseAction != null)
            CloseAction();

        base.OnDestroy();
    }

    /// <summary>
    /// parentWindow must be non-null for the FB path, which deactivates and reactivates its
    /// handler.
    /// </summary>
    public static PleaseLoginPopupView Create(Action loginAction, NewGamePageView parentWindow)
    {
        PleaseLoginPopupView result = PopupView.ShowPopup<PleaseLoginPopupView>();
        result.LoginAction = loginAction;
        result._parentWindow = parentWindow;
        return result;
    }
    #endregion

    #region Callbacks
    public void OnFBButtonPressed()
    {
        Handler.Deactivate();
        _parentWindow.Handler.Deactivate();
        FrameworkWaiterView.Create();
        CoroutineCreator.Instance.DelayActionOneFrame(() => NimbleManager.Login(Authenticator.FACEBOOK, null, null));
    }

    public void OnOriginButtonPressed()
    {
        PopupView.ShowPopup<OriginLoginPopupView>();
    }
    #endregion

    #region NimbleManager signals callbacks

    void OnLoginFail(Authenticator auth, string str)
    {
        // Failures from other authenticators are ignored, leaving the waiter and the disabled
        // popups as they are; only an FB failure restores them.
        if (auth == Authenticator.FACEBOOK)
        {
            Singleton<UISignals>.Instance.NimbleLoginToFacebookFailed.Post();
            RootViewManager.PopView(CanvasLayer.WaiterViewLayer);
            Handler.Activate();
            _parentWindow.Handler.Activate();
        }
    }

    public void OnNimbleLoginSuccess(NimbleUserInfo userInfo)
    {
        RootViewManager.PopView(CanvasLayer.WaiterViewLayer);
        Handler.Activate();
        _parentWindow.Handler.Activate();

        // Unsubscribing here keeps a later login signal from running these handlers again while
        // the delayed close is pending.
        Singleton<NimbleManagerSignals>.Instance.LoginSuccess.RemoveListener(OnNimbleLoginSuccess);
        Singleton<NimbleManagerSignals>.Instance.LoginFail.RemoveListener(OnLoginFail);

        CoroutineCreator.Instance.DelayActionOneFrame(() =>
        { 
            Network.MayhemSocialClientManager mayhemSocialClientManager = Singleton<Network.NetworkClient>.Instance.MayhemSocialClientManager;
            // A successful login signal alone does not trigger LoginAction; the social client
            // manager must report a logged-in or logging-in client one frame later.
            if (mayhemSocialClientManager.IsAnySocialClientLoggedIn || mayhemSocialClientManager.IsAnySocialClientLoggingIn)
                if (LoginAction != null)
                    LoginAction(); 
            Close();
        });
    }
    #endregion
}
