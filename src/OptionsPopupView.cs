/*
 * Runs the options popup. OnCreate fills the sliders and switches from AudioPlayer and
 * GameSettings, and hides the notification and share rows by platform and by the underage check.
 * It also subscribes to the login, language and close signals, and OnDestroy unsubscribes them.
 * The public On...Changed and On...Pressed methods are UI callbacks, and every setting change is
 * saved at once. A connect button is disabled while its request runs, with one WaitingStateHandler
 * per authenticator kept in _waitingHandlers. A login/logout signal or that handler's timeout ends
 * in UpdateFBButton or UpdateOriginButton, which clear the handler and re-enable the button.
 */
using System.Collections.Generic;
using Audio;
using cyteria.bellevo.framework;
using Game;
using Network;
using strange.extensions.signal.impl;
using Systems;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class OptionsPopupView : ResizablePopupView, ILoggable
{
    private ILifeCycle _lifeCycle;
    private StringManager _stringManager;
    /// <summary>
    /// Delay in seconds, passed to WaitForSeconds in CheckUserMusicDelayed, before the music slider
    /// is rechecked after a focus change.
    /// </summary>
    private const float CHECK_FOR_USER_MUSIC_TIME_AFTER_INTERRUPT = 1f;

    [Inject]
    public INimbleManager NimbleManager { get; set; }

    [Inject]
    public IAudioPlayer AudioPlayer { get; set; }
    
    /// <summary>
    /// Holds at most one pending WaitingStateHandler per authenticator, or null when none runs.
    /// Both keys must exist before ClearWaitingHandler is called, because it reads through the
    /// indexer, which throws for a missing key.
    /// </summary>
    private Dictionary<Authenticator, WaitingStateHandler> _waitingHandlers = 
        new Dictionary<Authenticator, WaitingStateHandler>();

    /// <summary>
    /// Posted by a WaitingStateHandler's timeout callback with its authenticator; OnTimerOut then
    /// redraws that button as if the request had finished.
    /// </summary>
    private Signal<Authenticator> _timerOutSignal = new Signal<Authenticator>();


    public override string PrefabName
    {
        get { return "MainMenu/OptionsPopup"; }
    }

    /// <summary>
    /// Null when ViewHandler is not an OptionsPopupHandler.
    /// </summary>
    public OptionsPopupHandler Handler
    {
        get { return ViewHandler as OptionsPopupHandler; }
    }

    public override void OnCreate()
    {
        _lifeCycle = GlobalContext.Get().GetInstance<ILifeCycle>();
        _stringManager = StringManager.Instance;

        // Seed both keys with null first: UpdateFBButton and UpdateOriginButton, called just
        // below, go through ClearWaitingHandler, which indexes these entries.
        _waitingHandlers[Authenticator.FACEBOOK] = null;
        _waitingHandlers[Authenticator.ORIGIN] = null;
        Singleton<GameSignals>.Instance.MayhemLoginCompleted.AddListener(OnLoginLogout);
        Singleton<GameSignals>.Instance.MayhemLoginFailed.AddListener(OnLoginLogout);
        Singleton<GameSignals>.Instance.MayhemLogoutCompleted.AddListener(OnLoginLogout);
        Singleton<GameSignals>.Instance.LanguageSelected.AddListener(OnLanguageSelected);
        Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener(OnCloseAvailablePopups);
        _timerOutSignal.AddListener(OnTimerOut);

        UpdateFBButton();
        UpdateOriginButton();
        UpdateLanguageSelectButton(Singleton<GameSettings>.Instance.LanguageID);

        Handler.EffectsSlider.value = AudioPlayer.GetSFXVolume();
        Handler.MusicSlider.value = AudioPlayer.GetMusicVolume();
        // Switches use 1 for on and 0 for off, matching the 0.5 threshold in the change handlers.
        Handler.ShareSwitch.value = Singleton<GameSettings>.Instance.EnableShareUsage ? 1 : 0;
        Handler.OpponentAnimationSwitch.value = Singleton<GameSettings>.Instance.EnableOpponentTurnAnimationOnGameStart ? 1 : 0;
        bool isUnderage = Singleton<AgeComplianceManager>.Instance.IsUserUnderage();

        // On iOS and Amazon the notification row is always hidden, and the share row is hidden too
        // when the user is underage. Elsewhere underage users lose both rows, and everyone else
        // gets the notification switch from settings. For example, an adult on another platform
        // sees both rows, with the saved notification value.
        if (DefineConstants.IsIOS || DefineConstants.IsAmazon)
        {
            TurnOffNotifications();
            if (isUnderage)
            {
                TurnOffShareUsage();
            }
        }
        else
        {
            if (isUnderage)
            {
                TurnOffNotifications();
                TurnOffShareUsage();
            }
            else
            {
                Handler.NotificationSwitch.value = Singleton<GameSettings>.Instance.EnableNotifications ? 1 : 0;
            }
        }

        // Shows or hides the music slider according to the current AudioListener.pause.
        CheckUserMusic();

        base.OnCreate();

        // SFX signals allowed after OnCreate, because by default sliders are set on OnEnable etc.
        EnableSFXSignals = true;
    }

    private void OnCloseAvailablePopups()
    {
        Close();
    }

    /// <summary>
    /// Clears the saved share-usage flag as well as hiding its row; the setting is changed before
    /// the container check, so it changes even if the row is missing.
    /// </summary>
    private void TurnOffShareUsage()
    {
        Singleton<GameSettings>.Instance.EnableShareUsage = false;

        GameObject shareObj = Handler.ShareOptionsContainer.gameObject;
        // Unity's bool conversion on the GameObject skips the hide when the object is missing or
        // destroyed.
        if (shareObj)
        {
            shareObj.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only hides the notification row; unlike TurnOffShareUsage it leaves EnableNotifications as
    /// it is.
    /// </summary>
    private void TurnOffNotifications()
    {
        GameObject notifObj = Handler.NotificationOptionsContainer.gameObject;
        if (notifObj)
        {
            notifObj.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Undoes OnCreate's subscriptions and stops and detaches any pending WaitingStateHandlers, so
    /// their timeouts no longer post to this view. Settings are then saved a final time.
    /// </summary>
    public override void OnDestroy()
    {
        Singleton<GameSignals>.Instance.MayhemLoginCompleted.RemoveListener(OnLoginLogout);
        Singleton<GameSignals>.Instance.MayhemLoginFailed.RemoveListener(OnLoginLogout);
        Singleton<GameSignals>.Instance.MayhemLogoutCompleted.RemoveListener(OnLoginLogout);
        Singleton<GameSignals>.Instance.LanguageSelected.RemoveListener(OnLanguageSelected);
        Singleton<UISignals>.Instance.CloseAvailablePopups.RemoveListener(OnCloseAvailablePopups);
        _timerOutSignal.RemoveListener(OnTimerOut);
        ClearWaitingHandler(Authenticator.FACEBOOK);
        ClearWaitingHandler(Authenticator.ORIGIN);
        Singleton<GameSettings>.Instance.SaveSettings(true);

        CoroutineCreator.Instance.StopCoroutine(CheckUserMusicDelayed());

        base.OnDestroy();
    }

    /// <summary>
    /// Handles completion and failure signals alike. Each case redraws the matching button, and
    /// redrawing also clears its waiting handler and re-enables it.
    /// </summary>
    private void OnLoginLogout(Authenticator authenticator, MayhemLoginErrorCode errorCode)
    {
        // We need to recreate the buttons as soons as the Mayhem login/logout is complete
        switch (authenticator)
        {
            case Authenticator.FACEBOOK:
				UpdateFBButton();
                // After the button update, RiverManager tracking calls are made for whichever
                // logins are now active.
                if (Singleton<NetworkClient>.Instance.MayhemSocialClientManager.IsFacebookLoggedIn)
                {
                    RiverManager.Instance.FacebookLoginDone("OptionsPopupView");
                }
                if (Singleton<NetworkClient>.Instance.MayhemSocialClientManager.IsOriginLoggedIn)
                {
                    RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_ORIGIN_SIGNON, "OptionsPopupView");
                }
                break;
            case Authenticator.ORIGIN:
                UpdateOriginButton();
                break;
        }
    }

    /// <summary>
    /// Treats a timeout as a finished request with ErrorNone, so a button left disabled by a
    /// request that never answered becomes usable again.
    /// </summary>
    private void OnTimerOut(Authenticator authenticator)
    {
        OnLoginLogout(authenticator, MayhemLoginErrorCode.ErrorNone);
    }

    private void OnLanguageSelected(LangID langId)
    {
        // Reloads localized strings on the popup's prefab before the button label is set, so the
        // new language applies to the whole popup.
        _stringManager.LoadGameObjectStrings(PrefabObject);
        UpdateLanguageSelectButton(langId);
    }

    private void UpdateOriginButton()
    {
        // Any pending request for this authenticator counts as done once the button is redrawn.
        ClearWaitingHandler(Authenticator.ORIGIN);
        Handler.OriginButton.interactable = true;
        Image buttonImage = Handler.OriginButton.transform.Find("Image").GetComponent<Image>();
        LocalizableText buttonText = Handler.OriginButton.transform.Find("Text").GetComponent<LocalizableText>();

        // The button's text id and sprite follow the login state: logged in uses
        // ConnectedOnSprite, otherwise ConnectedOffSprite.
        bool isLoggedIn = Singleton<NetworkClient>.Instance.MayhemSocialClientManager.IsOriginLoggedIn;

        // Text and sprite are left unchanged if either child component is missing, but the button
        // is still re-enabled above.
        if (buttonImage != null && buttonText != null)
        {
            buttonText.stringID = isLoggedIn ? "OPTNSPP_TXT_FBLGGOUT_OK_STRID" : "DFLT_BTN_LGGDOUTORGN_OK_STRID";
            buttonImage.sprite = isLoggedIn ? Handler.ConnectedOnSprite : Handler.ConnectedOffSprite;
        }
    }

	private void UpdateFBButton()
	{
		// Same steps as UpdateOriginButton, for Authenticator.FACEBOOK.
		ClearWaitingHandler(Authenticator.FACEBOOK);
		Handler.FBButton.interactable = true;
        Image buttonImage = Handler.FBButton.transform.Find("Image").GetComponent<Image>();
        LocalizableText buttonText = Handler.FBButton.transform.Find("Text").GetComponent<LocalizableText>();

		bool isLoggedIn = Singleton<NetworkClient>.Instance.MayhemSocialClientManager.IsFacebookLoggedIn;

        if (buttonImage != null && buttonText != null)
        {
            buttonText.stringID = isLoggedIn ? "OPTNSPP_TXT_FBLGGOUT_OK_STRID" : "DFLT_BTN_LGGDOUTFB_OK_STRID";
            buttonImage.sprite = isLoggedIn ? Handler.ConnectedOnSprite : Handler.ConnectedOffSprite;
        }
	}

    private void UpdateLanguageSelectButton(LangID langId)
    {
        Image buttonImage = Handler.LanguageSelectButton.transform.Find("Image").GetComponent<Image>();

        // The flag sprite is set for any language, while the label is set only for the six cases
        // below; any other LangID keeps the previous stringID.
        buttonImage.sprite = CountryFlagConfig.GetCountryFlag(langId);

        LocalizableText buttonText = Handler.LanguageSelectButton.transform.Find("Text").GetComponent<LocalizableText>();

        switch (langId) 
        {
            case LangID.ENG_US:
                buttonText.stringID = "OPTNS_BTN_MNLNGG_ENG_STRID";
                break;
            case LangID.FRE_FR:
                buttonText.stringID = "OPTNS_BTN_MNLNGG_FR_STRID";
                break;
            case LangID.SPA_ES:
                buttonText.stringID = "OPTNS_BTN_MNLNGG_SPNSH_STRID";
                break;
            case LangID.ITA_IT:
                buttonText.stringID = "OPTNS_BTN_MNLNGG_ITLN_STRID";
                break;
            case LangID.GER_DE:
                buttonText.stringID = "OPTNS_BTN_MNLNGG_GRMN_STRID";
                break;
            case LangID.POR_BR:
                buttonText.stringID = "OPTNS_BTN_MNLNGG_POR_STRID";
                break;
        }
    }

    private void CreateWaitingHandler(Authenticator authenticator)
    {
        // On timeout the callback posts the captured authenticator on _timerOutSignal, which
        // reaches OnTimerOut. The new handler overwrites the entry without stopping an old one, so
        // both connect handlers call ClearWaitingHandler first.
        _waitingHandlers[authenticator] = new WaitingStateHandler(15000, null, () => { _timerOutSignal.Post(authenticator); });
        _lifeCycle.AddListener(_waitingHandlers[authenticator]);
    }
    
    private void ClearWaitingHandler(Authenticator authenticator)
    {
        // Null means nothing is pending; otherwise the timer is stopped and the handler detached
        // from _lifeCycle before the entry is reset.
        if (_waitingHandlers[authenticator] != null)
        {
            _waitingHandlers[authenticator].StopTimer();
            _lifeCycle.RemoveListener(_waitingHandlers[authenticator]);
        }
        _waitingHandlers[authenticator] = null;
    }

    /// <summary>
    /// Values above 0.5 count as on: a switch at 1 sends SliderOn and one at 0 sends SliderOff.
    /// Nothing is sent while EnableSFXSignals is false.
    /// </summary>
    private void PlaySwitchSound(float value)
    {
        if (EnableSFXSignals)
        {
            if (value > 0.5f)
            {
                Singleton<AudioSignals>.Instance.SliderOn.Send();
            }
            else
            {
                Singleton<AudioSignals>.Instance.SliderOff.Send();
            }
        }
    }

    private void PlaySliderSound()
    {
        if (EnableSFXSignals)
        {
            Singleton<AudioSignals>.Instance.SliderValue.Send();
        }
    }

    public void OnEffectsChanged(float value)
    {
        // Clamp01 keeps the volume within 0 to 1, so 1.3 becomes 1 and -0.2 becomes 0. The
        // settings are then saved immediately.
        AudioPlayer.SetSFXVolume(Mathf.Clamp01(value));
        PlaySliderSound();
        Singleton<GameSettings>.Instance.SaveSettings(true);
    }

    public void OnMusicChanged(float value)
    {
        AudioPlayer.SetMusicVolume(Mathf.Clamp01(value));
        PlaySliderSound();
        Singleton<GameSettings>.Instance.SaveSettings(true);
    }

    public void OnShareSwitchChanged(float value)
    {
        // The switch's float becomes a bool with the same 0.5 threshold that PlaySwitchSound uses.
        Singleton<GameSettings>.Instance.EnableShareUsage = value > 0.5f;
        PlaySwitchSound(value);
        Singleton<GameSettings>.Instance.SaveSettings(true);
    }

    public void OnOpponentAnimationSwitchChanged(float value)
    {
        Singleton<GameSettings>.Instance.EnableOpponentTurnAnimationOnGameStart = value > 0.5f;
        // The tracking event carries the newly stored setting value.
        RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_OPTIONS_SHOW_LAST_OPP_MOVE_USE_INFO, Singleton<GameSettings>.Instance.EnableOpponentTurnAnimationOnGameStart);
        PlaySwitchSound(value);
        Singleton<GameSettings>.Instance.SaveSettings(true);
    }

    public void OnNotificationSwitchChanged(float value)
    {
        Singleton<GameSettings>.Instance.EnableNotifications = value > 0.5f;
        RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_OPTIONS_NOTIFICATIONS_INFO, Singleton<GameSettings>.Instance.EnableNotifications);
        PlaySwitchSound(value);
        Singleton<GameSettings>.Instance.SaveSettings(true);
    }

    public void OnFBConnectPressed()
    {
        // CheckNetwork shows its own error dialog when offline, and returning here leaves the
        // button enabled because it has not been disabled yet.
        if (!CheckNetwork())
        {
            return;
        }

        // Stays disabled until UpdateFBButton runs on a login/logout signal or timeout, or until
        // the user cancels the logout question.
        Handler.FBButton.interactable = false;
        ClearWaitingHandler(Authenticator.FACEBOOK);

        if (Singleton<NetworkClient>.Instance.MayhemSocialClientManager.IsFacebookLoggedIn)
        {
            string titleStr = _stringManager.Localize("OPTNSPP_TXT_FBLGGNGOUT_TTL_STRID");
            string msgStr = _stringManager.Localize("OPTNSPP_TXT_FBLGGOUT_MSG_STRID");
            string okStr = _stringManager.Localize("OPTNSPP_TXT_FBLGGOUT_OK_STRID");
            string cnclStr = _stringManager.Localize("OPTNSPP_TXT_FBLGGOUT_CNCL_STRID");

            // The waiting handler and logout start only on confirmation; cancelling in any way
            // re-enables the button without sending a request.
            ShowYesNoQuestion(titleStr, msgStr, okStr, cnclStr, () =>
            {
                CreateWaitingHandler(Authenticator.FACEBOOK);
                NimbleManager.Logout(Authenticator.FACEBOOK);
            },
            () =>
            {
                Handler.FBButton.interactable = true;
            });
        }
        else
        {
            // The waiting handler is created before Login, so its timeout covers the whole
            // request.
            CreateWaitingHandler(Authenticator.FACEBOOK);
            NimbleManager.Login(Authenticator.FACEBOOK, null, null);
        }
    }

    public void OnOriginConnectPressed()
    {
        if (!CheckNetwork())
        {
            return;
        }

        // Same disable-and-clear sequence as the Facebook button, for Authenticator.ORIGIN.
        Handler.OriginButton.interactable = false;
        ClearWaitingHandler(Authenticator.ORIGIN);

        if (Singleton<NetworkClient>.Instance.MayhemSocialClientManager.IsOriginLoggedIn)
        {
            string titleStr = _stringManager.Localize("OPTNSPP_TXT_ORIGIN_LOGOUT_TTL_STRID");
            string msgStr = _stringManager.Localize("OPTNSPP_TXT_ORIGIN_LOGOUT_MSG_STRID");
            string okStr = _stringManager.Localize("OPTNSPP_TXT_ORIGIN_LOGOUT_OK_STRID");
            string cnclStr = _stringManager.Localize("OPTNSPP_TXT_ORIGIN_LOGOUT_CNCL_STRID");

            ShowYesNoQuestion(titleStr, msgStr, okStr, cnclStr, () =>
            {
                CreateWaitingHandler(Authenticator.ORIGIN);
                NimbleManager.Logout(Authenticator.ORIGIN);
            },
            () =>
            {
                Handler.OriginButton.interactable = true;
            });
        }
        else
        {
            // No request is sent from here: the waiting handler starts and OriginLoginPopupView is
            // shown. The button stays disabled until an ORIGIN login signal arrives or the timeout
            // fires.
            CreateWaitingHandler(Authenticator.ORIGIN);
            PopupView.ShowPopup<OriginLoginPopupView>();
        }

    }

    private void ShowYesNoQuestion(string title, string message, string okMessage, string cancelMessage, System.Action onConfirm, System.Action onCancel)
    {
        // Close, misclick, back key and No all run onCancel, so any dismissal other than Yes
        // restores the connect button.
        PopupDlgView dlg = PopupDlgView.CreateYesNo(title, message, okMessage, cancelMessage, true, false);
        dlg.OnYes = onConfirm;
        dlg.OnClose = onCancel;
        dlg.OnMisclick = onCancel;
        dlg.OnBackKeyPressed = onCancel;
        dlg.OnNo = onCancel;
    }

    public void OnHelpPressed()
    {
        Singleton<UISignals>.Instance.HelpWindow.Post();
        RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_OPTIONS_SCRABBLE_HELP_USAGE_INFO);
    }

    public void OnStorePressed()
    {
        Singleton<UISignals>.Instance.MTXStoreWindow.Post(false);
        RiverManager.Instance.IgeStoreVisit("OptionsPopupView");
    }

    public void OnAboutPressed()
    {
        Singleton<UISignals>.Instance.AboutWindow.Post();
    }

    public void OnMenuLanguagePressed()
    {
        // Passes this view to ShowPopup; a chosen language comes back through the LanguageSelected
        // signal to OnLanguageSelected.
        PopupView.ShowPopup<LanguageSelectPopupView>(this);
    }

    public void OnCreditsPressed()
    {
        var title = _stringManager.Localize("CRDTS_TXT_TTL_STRID");
        var msg = _stringManager.Localize("CREDITS_511_TEXT_STRID");
        PopupDlgView.Create(title, msg, _stringManager.Localize("LNCH_TXT_MNDTRYUPDT_OK_STRID"), true);
    }

    public void OnShareSwitchInfoPressed()
    {
        var title = _stringManager.Localize("OPTNS_LBL_SHRUSG_STRID");
        // The message shown depends on whether sharing is currently enabled.
        var msg = _stringManager.Localize(Singleton<GameSettings>.Instance.EnableShareUsage ? "ABT_TXT_SHRUSE_MSG_STRID" : "ABT_TXT_SHRUSE_OFF_MSG_STRID");
        PopupDlgView.Create(title, msg, _stringManager.Localize("LNCH_TXT_MNDTRYUPDT_OK_STRID"), true);
    }

    public void OnOpponentAnimationSwitchInfoPressed()
    {
        var title = _stringManager.Localize("OPTNSPP_TXT_OPP_ANIM_TTL_STRID");
        var msg = _stringManager.Localize("OPTNSPP_TXT_OPP_ANIM_MSG_STRID");
        PopupDlgView.Create(title, msg, _stringManager.Localize("LNCH_TXT_MNDTRYUPDT_OK_STRID"), true);
    }

    public void OnNotificationSwitchInfoPressed()
    {
        var title = _stringManager.Localize("OPTNS_LBL_ANDRD_PSHNTFCTNS_STRID");
        var msg = _stringManager.Localize("OPTNSPP_TXT_NOTIF_MSG_STRID");
        PopupDlgView.Create(title, msg, _stringManager.Localize("LNCH_TXT_MNDTRYUPDT_OK_STRID"), true);
    }

    /// <summary>
    /// Returns false after showing a one-button error dialog when NetworkState reports no
    /// connection; callers then return early.
    /// </summary>
    private bool CheckNetwork()
    {
        if (!NetworkState.IsConnectedToMayhem())
        {
            string titleStr = _stringManager.Localize("MYGMPP_TXT_NTWRKERROR_MYHM_TTL_STRID");
            string msgStr = _stringManager.Localize("MYGMPP_TXT_NTWRKERROR_MYHM_MSG_STRID");
            string okStr = _stringManager.Localize("MYGMPP_BTN_NTWRKERROR_MYHM_CNT_STRID");

            PopupDlgView.Create(titleStr, msgStr, okStr, true);
            return false;
        }
        return true;
    }

    public override void LC_OnFocusChanged(bool focus)
    {
        base.LC_OnFocusChanged(focus);

        // Each focus change schedules a check one second later on CoroutineCreator, which shows or
        // hides the music slider.
        CoroutineCreator.Instance.StartCoroutine(CheckUserMusicDelayed());
    }

    private IEnumerator<YieldInstruction> CheckUserMusicDelayed()
    {
        yield return new WaitForSeconds(CHECK_FOR_USER_MUSIC_TIME_AFTER_INTERRUPT);

        CheckUserMusic();
    }

    private void CheckUserMusic()
    {
        // Hides the music slider while AudioListener.pause is true; the null check skips the work
        // when no OptionsPopupHandler is attached.
        if (Handler != null)
        {
            Handler.SetMusicSliderActive(!AudioListener.pause);
        }
    }
}
