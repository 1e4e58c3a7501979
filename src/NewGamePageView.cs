/*
 * Runs the new-game popup, where the player picks single player, play with friends, random match,
 * pass and play or speed play. Each mode method first runs NoAdsCheckPassed, which checks the coin
 * balance when the paid no-ads switch is on. It then checks the network and onboarding state and
 * either posts a signal, opens a mode window through NavigationManager, or closes the popup and
 * carries on in the close callback. Local modes go through CheckLocalGamesLimit, which stores the
 * mode in _matchMode so the later resume-or-new-game popup callbacks know which local session to
 * act on. Listeners registered in OnCreate are removed in OnDestroy.
 */
using Audio;
using cyteria.bellevo.framework;
using Game;
using MTX;
using RemoteConstants;
using Systems;

public class NewGamePageView : ResizablePopupView {
    /// <summary>
    /// Local mode last passed to CheckLocalGamesLimit; GetLocalMatchSession and NewGame read it
    /// later from popup callbacks, so it must be set before those run.
    /// </summary>
    Utils.MatchMode _matchMode;
    /// <summary>
    /// Language selector dialog, created with this view in OnCreate and closed in OnDestroy, so its
    /// lifetime follows this popup.
    /// </summary>
    private LangSelectDlgView _langSelect;

    public override string PrefabName { get { return "NewGame/NewGameDialog"; } }
    public override bool IsStatic { get { return true; } }

    public NewGamePageHandler Handler {
        get {
            return ViewHandler as NewGamePageHandler;
        }
    }

    /// <summary>
    /// Subscribes to game and UI signals before base.OnCreate; any of the three UI signals closes
    /// the popup. The handler is only used after base.OnCreate.
    /// </summary>
    public override void OnCreate() {
        GameSignals gameSignals = Singleton<GameSignals>.Instance;
        gameSignals.ReceivedCoinBalanceFromServer.AddListener(OnReceivedCoinBalanceFromServer);
        gameSignals.TransitToGameScene.AddListener(TransitToGameScene);

        Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener(CloseOnSignal);
        Singleton<UISignals>.Instance.GameWindowStateAttached.AddListener(CloseOnSignal);
        Singleton<UISignals>.Instance.AwaitingMatchesLimitUI.AddListener(CloseOnSignal);

        _langSelect = LangSelectDlgView.Create(null, this);
        base.OnCreate();

        Handler.SetLanguageToggle(_langSelect.LanguageToggle);

        // Coin balance and the free/paid switch are shown only when the remote NoAdsNewGameCreate
        // flag is on and the build is free. In that case the switch is reset to off every time the
        // popup is created, so a paid start must be chosen again.
        bool isNoAdsEnabled = Singleton<RemoteConstantsManager>.Instance.NoAdsNewGameCreate && DefineConstants.IsFree;

        Handler.UICoinsBalance.SetGameObjectActive(isNoAdsEnabled);
        Handler.UISwitchFreePaid.SetGameObjectActive(isNoAdsEnabled);
        if (isNoAdsEnabled) {
            Handler.UICoinsBalance.Setup(Singleton<MTXManager>.Instance.CoinsBalance);
            Handler.UISwitchFreePaid.SetupView();
            Handler.UISwitchFreePaid.NoAdsEnabled = false;
        }
        Handler.SetButtonsInteractable(true);
    }

    /// <summary>
    /// Mirrors the subscriptions made in OnCreate and closes the language dialog before
    /// base.OnDestroy.
    /// </summary>
    public override void OnDestroy() {
        GameSignals gameSignals = Singleton<GameSignals>.Instance;
        gameSignals.ReceivedCoinBalanceFromServer.RemoveListener(OnReceivedCoinBalanceFromServer);
        gameSignals.TransitToGameScene.RemoveListener(TransitToGameScene);

        Singleton<UISignals>.Instance.CloseAvailablePopups.RemoveListener(CloseOnSignal);
        Singleton<UISignals>.Instance.GameWindowStateAttached.RemoveListener(CloseOnSignal);
        Singleton<UISignals>.Instance.AwaitingMatchesLimitUI.RemoveListener(CloseOnSignal);
        _langSelect.Close();
        base.OnDestroy();
    }

    private void CloseOnSignal() {
        Close();
    }

    /// <summary>
    /// Returns true whenever the no-ads switch is off or the build is not free. Otherwise it
    /// returns false and shows a dialog when the coins cannot cover the price. A negative price or
    /// balance gets the one-button error dialog instead of the store offer. Example: with balance
    /// 30 and price 50, the not-enough-coins dialog appears and its yes button opens the store;
    /// with balance 50 and price 50 the check passes, because the test is strictly less than.
    /// </summary>
    public bool NoAdsCheckPassed() {
        StringManager stringManager = StringManager.Instance;
        if (Handler.UISwitchFreePaid.NoAdsEnabled && DefineConstants.IsFree) {
            if (Singleton<RemoteConstantsManager>.Instance.NoAdsNewGamePrice < 0 || Singleton<MTXManager>.Instance.CoinsBalance < 0) {
                PopupDlgView.Create(
                    stringManager.Localize("GSET_LBL_SPDPLAY_TTL_STRID"),
                    stringManager.Localize("NET_ERROR_GAMES_NA_STRID"),
                    stringManager.Localize("OPTNS_BTN_CLS_STRID"));
                return false;
            }
            if (Singleton<MTXManager>.Instance.CoinsBalance < Singleton<RemoteConstantsManager>.Instance.NoAdsNewGamePrice) {
                PopupDlgView popupDlgView = PopupDlgView.CreateYesNo(
                                                    stringManager.Localize("GSET_LBL_SPDPLAY_TTL_STRID"),
                                                    stringManager.Localize("GSET_DLG_SPDPLAY_NOT_ENOUGH_COINS_STRID"),
                                                    stringManager.Localize("STOR_MENU_TITLE_STRID"),
                                                    stringManager.Localize("CRGPP_TXT_CNCL_STRID"));
                popupDlgView.OnYes = () => {
                    UISignals.Instance.MTXStoreWindow.Post(false);
                                                    };
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns true only when onboarding is done and the popup is closing; the local-games check
    /// then runs in the close callback. During onboarding the check runs at once without closing,
    /// and the method returns false.
    /// </summary>
    public bool OnSinglePlayer() {
        if (!NoAdsCheckPassed()) {
            return false;
        }

        // After onboarding, a free build refuses offline single player unless it is connected or
        // was a paid version before.
        if (DefineConstants.IsFree && Singleton<OnboardingManager>.Instance.IsOnboardingDone
           && !Network.NetworkState.IsConnectedToMayhem() &&
           !CurrentDefines.WasThisPaidVersionBefore) {
            NetworkErrorsSignals.Instance.NoNetworkUI.Post();
            return false;
        }
        if (Singleton<OnboardingManager>.Instance.IsOnboardingDone) {
            Close(() => {
                CheckLocalGamesLimit(Utils.MatchMode.gameModeOfflineStart);
            });
            return true;
        }

        CheckLocalGamesLimit(Utils.MatchMode.gameModeOfflineStart);
        return false;
    }

    /// <summary>
    /// The back key is ignored, returning false without calling the base, until onboarding is done.
    /// </summary>
    public override bool OnBackKey() {
        if (Singleton<OnboardingManager>.Instance.IsOnboardingDone) {
            return base.OnBackKey();
        }
        return false;
    }

    /// <summary>
    /// Needs a connection. When a social client is logged in or logging in, the popup closes and
    /// then opens the player match window. Otherwise a login prompt is shown and the popup stays
    /// open; the match window then opens from the prompt's success callback.
    /// </summary>
    public bool OnPlayWithFriends() {
        if (!NoAdsCheckPassed()) {
            return false;
        }
        if (!Network.NetworkState.IsConnectedToMayhem()) {
            NetworkErrorsSignals.Instance.NoNetworkUI.Post();
            return false;
        }
        var manager = Singleton<Network.NetworkClient>.Instance.MayhemSocialClientManager;
        if (manager.IsAnySocialClientLoggedIn || manager.IsAnySocialClientLoggingIn) {
            Close(() => {
                Singleton<NavigationManager>.Instance.OnPlayerMatchWindow(Handler.UISwitchFreePaid.NoAdsEnabled);
            });
        } else {
            var pleaseLogin = PleaseLoginPopupView.Create(() => {
                Singleton<NavigationManager>.Instance.OnPlayerMatchWindow(Handler.UISwitchFreePaid.NoAdsEnabled);
                Close();
            }, this);
            // Dismissing the prompt turns this popup's buttons back on; Handler is checked because
            // the popup may already be gone.
            pleaseLogin.CloseAction = () => {
                if (Handler != null) {
                    Handler.SetButtonsInteractable(true);
                }
            };
        }
        return true;
    }

    /// <summary>
    /// During onboarding the press goes to OnboardingManager instead and returns false. After the
    /// network check, an awaiting random game is offered for resumption rather than starting
    /// another one.
    /// </summary>
    public bool OnRandomMatch() {
        if (!NoAdsCheckPassed()) {
            return false;
        }
        if (!Singleton<OnboardingManager>.Instance.IsOnboardingDone) {
            Singleton<OnboardingManager>.Instance.OnRandomGamePressed();
            return false;
        }
        if (!Network.NetworkState.IsConnectedToMayhem()) {
            NetworkErrorsSignals.Instance.NoNetworkUI.Post();
            return false;
        }

        OnlineMatch match = Singleton<MatchSessionManager>.Instance.GetAwaitingRandomGame();
        if (match != null) {
            var stringManager = StringManager.Instance;
            string caption = stringManager.Localize("CRGPP_TXT_CPTN_STRID");
            string text = stringManager.Localize("CRGPP_TXT_TXT_STRID");
            string ok = stringManager.Localize("CRGPP_TXT_JMP_STRID");
            string cancel = stringManager.Localize("CRGPP_TXT_CNCL_STRID");
            PopupDlgView popupDlgView = PopupDlgView.CreateYesNo(caption, text, ok, cancel);
            // Yes shows the loading overlay before resuming the waiting match; no calls OnBack.
            // The popup itself closes right after the dialog is created, whatever the answer.
            popupDlgView.OnYes = () => {
                Singleton<MatchSessionManager>.Instance.SetLoadingOverlay(true, LoadingOverlayCaptionType.loadingCaptionType);
                Singleton<MatchSessionManager>.Instance.ResumeMatch(match);
                Close();
            };
            popupDlgView.OnNo = () => {
                OnBack();
            };
            Close();
        } else {
            // With no waiting game, requests a fast random opponent with the no-ads choice and
            // shows the get-ready view.
            LoadNextMatchSignals.Instance.PlayRandomOpponent.Post(Network.Speed.speedFast, Handler.UISwitchFreePaid.NoAdsEnabled);
            GetReadyView.Create();
        }
        return true;
    }

    /// <summary>
    /// Same offline rule as single player but without the onboarding condition: a free build that
    /// was never paid needs a connection.
    /// </summary>
    public bool OnPassAndPlay() {
        if (!NoAdsCheckPassed()) {
            return false;
        }
        if (DefineConstants.IsFree && !CurrentDefines.WasThisPaidVersionBefore
            && !Network.NetworkState.IsConnectedToMayhem()) {
            NetworkErrorsSignals.Instance.NoNetworkUI.Post();
            return false;
        }
        Close(() => {
            CheckLocalGamesLimit(Utils.MatchMode.gameModePassAndPlay);
        });
        return true;
    }

    /// <summary>
    /// Speed play always needs a connection; its window opens after the popup has closed.
    /// </summary>
    public bool OnSpeedPlay() {
        if (!NoAdsCheckPassed()) {
            return false;
        }
        if (!Network.NetworkState.IsConnectedToMayhem()) {
            NetworkErrorsSignals.Instance.NoNetworkUI.Post();
            return false;
        }
        Close(() => {
            Singleton<NavigationManager>.Instance.OnSpeedPlayWindow(Handler.UISwitchFreePaid.NoAdsEnabled);
        });
        return true;
    }

    /// <summary>
    /// The coins argument is unused; the shown value is reread from MTXManager, and only in free
    /// builds.
    /// </summary>
    private void OnReceivedCoinBalanceFromServer(int coins) {
        if (DefineConstants.IsFree) {
            Handler.UICoinsBalance.Setup(Singleton<MTXManager>.Instance.CoinsBalance);
        }
    }



    /// <summary>
    /// One ongoing match per local mode is the limit. With one or more ongoing, a resume-or-new
    /// popup is shown; with none, the mode's window opens with the no-ads choice. Modes other than
    /// pass and play and offline start are only stored.
    /// </summary>
    void CheckLocalGamesLimit(Utils.MatchMode matchMode) {
        _matchMode = matchMode;
        MatchSessionManager matchSessionManager = Singleton<MatchSessionManager>.Instance;
        StringManager stringManager = StringManager.Instance;
        if (_matchMode == Utils.MatchMode.gameModePassAndPlay) {
            if (matchSessionManager.PnPSession.GetOngoingMatchesCount() >= 1) {
                OpenGamesLimitPopup(
                    stringManager.Localize("GSETPP_TXT_GMINPRGPSSNPLY_TTL_STRID"),
                    stringManager.Localize("GSETPP_TXT_GMINPRGPSSNPLY_MSG_STRID"),
                    stringManager.Localize("GSETPP_BTN_GMINPRGPSSNPLY_CNT_STRID"),
                    stringManager.Localize("GSETPP_BTN_GMINPRGPSSNPLY_NWGM_STRID"));
            } else {
                Singleton<NavigationManager>.Instance.OnPassAndPlayWindow(Handler.UISwitchFreePaid.NoAdsEnabled);
            }
        } else if (_matchMode == Utils.MatchMode.gameModeOfflineStart) {
            if (matchSessionManager.VsCPUSession.GetOngoingMatchesCount() >= 1) {
                OpenGamesLimitPopup(
                    stringManager.Localize("GSETPP_TXT_GMINPRGSNGLPLYR_TTL_STRID"),
                    stringManager.Localize("GSETPP_TXT_GMINPRGSNGLPLYR_MSG_STRID"),
                    stringManager.Localize("GSETPP_BTN_GMINPRGSNGLPLYR_CNT_STRID"),
                    stringManager.Localize("GSETPP_BTN_GMINPRGSNGLPLYR_NWGM_STRID"));
            } else {
                Singleton<NavigationManager>.Instance.OnSinglePlayerWindow(Handler.UISwitchFreePaid.NoAdsEnabled);
            }
        }
    }

    /// <summary>
    /// Yes resumes the existing local game; no discards it through NewGame.
    /// </summary>
    void OpenGamesLimitPopup(string title, string message, string okMessage, string cancelMessage) {
        PopupDlgView popupDlgView = PopupDlgView.CreateYesNo(title, message, okMessage, cancelMessage);
        popupDlgView.OnYes = () => {
            ResumeLocalGame();
        };
        popupDlgView.OnNo = () => {
            NewGame();
        };
    }

    /// <summary>
    /// Offline start maps to the vs-CPU session; every other mode, pass and play included, maps to
    /// the PnP session.
    /// </summary>
    LocalMatchSession GetLocalMatchSession() {
        MatchSessionManager matchSessionManager = Singleton<MatchSessionManager>.Instance;
        LocalMatchSession matchSession = (_matchMode == Utils.MatchMode.gameModeOfflineStart)
            ? matchSessionManager.VsCPUSession
            : matchSessionManager.PnPSession;
        var matches = matchSession.RecentMatches;
        return matchSession;
    }

    public void ResumeLocalGame() {
        // Resumes the first entry of RecentMatches and goes straight to the game scene.
        ScrabbleMatch currentMatch = GetLocalMatchSession().RecentMatches.First();
        Singleton<MatchSessionManager>.Instance.ResumeMatch(currentMatch, MatchSessionManager.MatchResumingProps.matchResumingGoToGameScene);
    }

    public void OnHelpNoAds() {
        string message1 = StringManager.Instance.Localize("HLP_NO_ADS_FOR_COINS_TTL_STRID");
        string message = StringManager.Instance.Localize("HLP_NO_ADS_FOR_COINS_MSG_STRID");
        PopupDlgView popupDlgView = PopupDlgView.Create(
            message1, message,
            StringManager.Instance.Localize("LNCH_TXT_MNDTRYUPDT_OK_STRID"));
        popupDlgView.SetTextAlignement(UnityEngine.TextAnchor.MiddleLeft);
    }

    /// <summary>
    /// Replaces the first recent match of the stored local mode with a fresh setup window.
    /// </summary>
    public void NewGame() {
        LocalMatchSession matchSession = GetLocalMatchSession();
        ScrabbleMatch scrabbleMatch = matchSession.RecentMatches.First();
        if (scrabbleMatch != null) {
            // If that match is the one currently loaded, the game scene is cleared first so it no
            // longer shows a deleted match.
            if (scrabbleMatch == Singleton<MatchSessionManager>.Instance.CurrentMatch) {
                GameSignals.Instance.ClearGameScene.Send();
            }
            matchSession.DeleteMatch(scrabbleMatch);
            // The save comes right after the delete, before the in-memory recent list and current
            // match are released and the local list is told to refresh.
            SaveManager.Instance.SaveGame();

            matchSession.RemoveRecentMatch(scrabbleMatch);
            matchSession.ReleaseCurrentLocalMatch();
            GameSignals.Instance.UpdateLocalMatchesList.Post();
        }
        // The setup window for the stored mode is opened by posting a UI signal.
        if (_matchMode == Utils.MatchMode.gameModePassAndPlay) {
            UISignals.Instance.PassAndPlayWindow.Post();
        } else if (_matchMode == Utils.MatchMode.gameModeOfflineStart) {
            UISignals.Instance.SinglePlayerWindow.Post();
        }
    }

    /// <summary>
    /// Shows the popup through PopupView.ShowPopup and returns the instance.
    /// </summary>
    public static NewGamePageView Create() {
        var view = PopupView.ShowPopup<NewGamePageView>();
        return view;
    }

    /// <summary>
    /// Unsubscribes itself first so a later transit signal cannot run it again, then posts the game
    /// window once and closes.
    /// </summary>
    private void TransitToGameScene() {
        GameSignals.Instance.TransitToGameScene.RemoveListener(TransitToGameScene);
        UISignals.Instance.GameWindow.PostOnce();
        Close();
    }

    /// <summary>
    /// Announces the popup before base.OnAppeared runs.
    /// </summary>
    public override void OnAppeared() {
        UISignals.Instance.NewGamePopupAppeared.Post();
        base.OnAppeared();
    }
}
