/*
 * Drives a popup that starts a timed match at one of the speeds from remote configuration, either
 * against a random opponent or with friends picked in an embedded friends list. OnCreate builds
 * the friends list and creates one play button per enabled speed. It also subscribes to game and
 * UI signals and, in free builds where remote configuration allows it, sets up the switch for
 * paying coins to play without ads. A play press goes through OnPlayPressed, which checks the
 * network and coin state before posting a match request signal. The popup closes when the game
 * scene transition signal arrives, and OnDestroy undoes the subscriptions OnCreate made.
 */
using System;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using Game;
using RemoteConstants;
using UnityEngine;
using UnityEngine.UI;

public class SpeedPlayPopupView : ResizablePopupView, ILoggable
{
    private FriendsListView _friendsListView;
    private bool _noAdsForCoins = false;

    public SpeedPlayPopupView()
    {
    }

    public override string PrefabName
    {
        get
        {
            return "NewGame/SpeedPlayPopup";
        }
    }

    public override bool IsStatic
    {
        get
        {
            return true;
        }
    }

    public SpeedPlayPopupHandler Handler
    {
        get
        {
            return ViewHandler as SpeedPlayPopupHandler;
        }
    }

    private void SetMatchPrice(int value)
    {
        Handler.MatchPrice.text = value.ToString();
    }

    private void SetCoinsBalance(int value)
    {
        Handler.CoinsBalance.text = value.ToString();
    }

    /// <summary>
    /// Paid builds always read false, whatever was stored, so the coin checks and the no-ads flag
    /// sent with a match only take effect outside paid builds.
    /// </summary>
    public bool NoAdsEnabled
    {
        get
        {
            if (DefineConstants.IsPaid)
            {
                return false;
            }

            return _noAdsForCoins;
        }

        private set
        {
            _noAdsForCoins = value;
        }
    }

    public override void OnCreate()
    {
        RectTransform friendsListContainer = Handler.FriendsList;
        _friendsListView = GlobalContext.Get().NewInstance <FriendsListView>();
        _friendsListView.IncludeRandomPlayer = true;
        _friendsListView.PlayButtons = ConfigurePlayButtons();
        PushView(_friendsListView, friendsListContainer);
        _friendsListView.PopupCover = Handler.PopupCover;
        GameSignals gameSignals = Singleton<GameSignals>.Instance;
        gameSignals.TransitToGameScene.AddListener(TransitToGameScene);
        Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener(CloseOnSignal);
        Singleton<UISignals>.Instance.GameWindowStateAttached.AddListener(CloseOnSignal);
        // OnDestroy repeats this condition so that the balance listener is removed only when it
        // was added here.
        if (!Singleton<RemoteConstantsManager>.Instance.NoAdsNewGameCreate && DefineConstants.IsFree)
        {
            gameSignals.ReceivedCoinBalanceFromServer.AddListener(OnReceivedCoinBalanceFromServer);

            NoAdsEnabled = false;
            // Starting with the switch at 0 and the flag false makes SwitchNoAds show the free
            // label and hide the coin and unavailable areas.
            Handler.FreePaidSwitch.value = 0;
            SwitchNoAds();
            // A negative cost or balance means the value has not been received, so the label keeps
            // its current text; a later server balance event updates the balance label.
            if(Singleton<MTX.MTXManager>.Instance.SpeedPlayCost >= 0)
            {
                SetMatchPrice(Singleton<MTX.MTXManager>.Instance.SpeedPlayCost);
            }
            if(Singleton<MTX.MTXManager>.Instance.CoinsBalance >= 0)
            {
                SetCoinsBalance(Singleton<MTX.MTXManager>.Instance.CoinsBalance);
            }
        }
        else
        {
            Handler.FreePaidSwitchArea.SetGameObjectActive(false);
        }
        base.OnCreate();
    } // public override void OnCreate()

    public override void OnDestroy()
    {
        GameSignals gameSignals = Singleton<GameSignals>.Instance;
        gameSignals.TransitToGameScene.RemoveListener(TransitToGameScene);
        if (!Singleton<RemoteConstantsManager>.Instance.NoAdsNewGameCreate && DefineConstants.IsFree)
        {
            gameSignals.ReceivedCoinBalanceFromServer.RemoveListener(OnReceivedCoinBalanceFromServer);
        }
        // Removes the buttons ConfigurePlayButtons created under this container; Unity defers
        // Object.Destroy to the end of the frame, so childCount stays fixed during the loop and
        // every child is visited.
        for (int i = 0; i < Handler.PlayButtons.childCount; ++i)
        {
            var t = Handler.PlayButtons.GetChild(i) as RectTransform;
            UnityEngine.Object.Destroy(t.gameObject);
        }
        Singleton<UISignals>.Instance.CloseAvailablePopups.RemoveListener(CloseOnSignal);
        Singleton<UISignals>.Instance.GameWindowStateAttached.RemoveListener(CloseOnSignal);
        base.OnDestroy();
    }

    private void CloseOnSignal()
    {
        this.Close(null);
    }

    public override void OnAppeared()
    {
        if (_friendsListView != null)
        {
            _friendsListView.ShowContent();
        }
    }

    public void SetNoAds(bool noAdsForCoins)
    {
        NoAdsEnabled = noAdsForCoins;
    }

    /// <summary>
    /// Creates one button for each configured speed that is at least speedTimerFast and enabled
    /// remotely, gives each button this popup and its speed, then spreads the buttons evenly across
    /// the container width.
    /// </summary>
    private List<Button> ConfigurePlayButtons()
    {
        var result = new List<Button>();
        var speeds = RemoteConstantsManager.TimerModeSpeeds;
        foreach (Network.Speed s in speeds)
        {
            if (s < Network.Speed.speedTimerFast)
            {
                continue;
            }
            var enabled = Singleton<RemoteConstantsManager>.Instance.GetTimerModeEnabled(s);
            if (enabled)
            {
                result.Add(ViewManager.Instance.CreatePrefab(Handler.PlayButtons, "NewGame/SpeedPlayButton").GetComponent<Button>());
                var script = result.Last().GetComponent<SpeedPlayButtonScript>();
                script.Parent = this;
                script.Speed = s;
            }
        }
        var buttonsNumber = result.Count;
        // Assumes all buttons share the first one's width; with no speed enabled there is
        // nothing to place.
        if (buttonsNumber == 0)
        {
            return result;
        }
        var buttonWidth = result.First().GetComponent<RectTransform>().rect.width;
        // Equal gaps before, between and after the buttons: a 600-wide container with three
        // 100-wide buttons gives (600 - 300) / 4 = 75, so the x offsets are 75, 250 and 425.
        var spaceWidth = (Handler.PlayButtons.rect.width - buttonWidth * buttonsNumber) / (buttonsNumber + 1);
        for (var i = 0; i < buttonsNumber; i++)
        {
            var rt = result[i].GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(spaceWidth * (i + 1) + i * buttonWidth, rt.anchoredPosition.y);
        }
        return result;
    }

    void OnReceivedCoinBalanceFromServer(int coins)
    {
        if(DefineConstants.IsFree) {
            SetCoinsBalance(Singleton<MTX.MTXManager>.Instance.CoinsBalance);
        }
    }

    /// <summary>
    /// Checks run in order: network first, then, in the no-ads case, whether coin data is known and
    /// whether the balance covers the cost. Any failure shows a dialog and returns before the play
    /// buttons are locked.
    /// </summary>
    public void OnPlayPressed(Network.Speed speed)
    {
        if (!Network.NetworkState.IsConnectedToMayhem())
        {
            Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
            return;
        }
        var strmgr = StringManager.Instance;
        if (NoAdsEnabled && DefineConstants.IsFree)
        {
            // Negative values mean the cost or balance has not been received yet, so the purchase
            // cannot be judged.
            if (Singleton<MTX.MTXManager>.Instance.SpeedPlayCost < 0 || Singleton<MTX.MTXManager>.Instance.CoinsBalance < 0)
            {
                PopupDlgView.Create(strmgr.Localize("GSET_LBL_SPDPLAY_TTL_STRID"), strmgr.Localize("NET_ERROR_GAMES_NA_STRID"), strmgr.Localize("OPTNS_BTN_CLS_STRID"), true, TextAnchor.MiddleCenter, false, false);
                return;
            }
            if (Singleton<MTX.MTXManager>.Instance.CoinsBalance < Singleton<MTX.MTXManager>.Instance.SpeedPlayCost)
            {
                // Confirming posts the store window signal and records a store visit tagged with
                // this view's name.
                var dlg = PopupDlgView.CreateYesNo(strmgr.Localize("GSET_LBL_SPDPLAY_TTL_STRID"), strmgr.Localize("GSET_DLG_SPDPLAY_NOT_ENOUGH_COINS_STRID"), strmgr.Localize("STOR_MENU_TITLE_STRID"), strmgr.Localize("CRGPP_TXT_CNCL_STRID"), true);
                dlg.OnYes = () =>
                {
                    Singleton<UISignals>.Instance.MTXStoreWindow.Post(false);
                    RiverManager.Instance.IgeStoreVisit("SpeedPlayPopupView");
                };
                return;
            }
            RiverManager.Instance.CoinsSpendingInfo("SpeedPlayAdsDisabled", Singleton<MTX.MTXManager>.Instance.SpeedPlayCost.ToString(), Singleton<MTX.MTXManager>.Instance.CoinsBalance.ToString());
        }
        // Locked before any match request is posted, so further presses on this popup's buttons
        // are blocked while the request proceeds.
        _friendsListView.SetPlayButtonsInteractable(false);

        // Speeds below speedTimerFast are raised to it; the buttons built in ConfigurePlayButtons
        // are already filtered to that range.
        var playSpeed = (int)speed >= (int)Network.Speed.speedTimerFast ? speed : Network.Speed.speedTimerFast;
        var friends = _friendsListView.SelectedFriends;
        // No selected friend means a random opponent. If a random match is already waiting, a
        // dialog offers to resume it instead of starting another, and this popup closes right away
        // while the dialog decides the next step.
        if (friends.Count == 0)
        {
            var match = Singleton<MatchSessionManager>.Instance.GetAwaitingRandomGame();
            if(match != null)
            {
                var dlg = PopupDlgView.CreateYesNo(strmgr.Localize("CRGPP_TXT_CPTN_STRID"), strmgr.Localize("CRGPP_TXT_TXT_STRID"), strmgr.Localize("CRGPP_TXT_JMP_STRID"), strmgr.Localize("CRGPP_TXT_CNCL_STRID"), true, false);
                dlg.OnYes = () => {
                    Singleton<MatchSessionManager>.Instance.SetLoadingOverlay(true, LoadingOverlayCaptionType.loadingCaptionType);
                    Singleton<MatchSessionManager>.Instance.ResumeMatch(match, MatchSessionManager.MatchResumingProps.matchResumingGoToGameScene);
                    this.Close();
                };
                dlg.OnNo = () => {
                    this.OnBack();
                };
                this.Close();
            }
            else
            {
                Singleton<LoadNextMatchSignals>.Instance.PlayRandomOpponent.Post(playSpeed, NoAdsEnabled);
            }
        }
        else
        {
            Singleton<LoadNextMatchSignals>.Instance.PlayWithFriends.Post(friends, playSpeed, NoAdsEnabled);
        }
    }

    /// <summary>
    /// Handles the scene transition signal: in free builds it asks for a fresh coin balance, then
    /// unsubscribes itself so a repeated signal does nothing, posts the game window signal once and
    /// closes the popup.
    /// </summary>
    private void TransitToGameScene()
    {
        if(DefineConstants.IsFree)
        {
            cyteria.bellevo.framework.Singleton<MTX.MTXManager>.Instance.RequestCoinsBalance();
        }
        Singleton<GameSignals>.Instance.TransitToGameScene.RemoveListener(TransitToGameScene);
        Singleton<UISignals>.Instance.GameWindow.PostOnce();
        Handler.Close();
    }

    public void OnHelpPressed()
    {
        var title = StringManager.Instance.Localize("GSET_LBL_SPDPLAY_TTL_STRID");
        string msg;
        if (DefineConstants.IsFree)
        {
            msg = StringManager.Instance.Localize("HLP_TXT_GMPLY_SPEEDPLAY_MSG_STRID");
        }
        else
        {
            msg = StringManager.Instance.Localize("HLP_TXT_GMPLY_SPEEDPLAY_PAID_MSG_STRID");
        }
        PopupDlgView.Create(title, msg, StringManager.Instance.Localize("LNCH_TXT_MNDTRYUPDT_OK_STRID"), true, TextAnchor.MiddleCenter, false, false);
    }

    /// <summary>
    /// The switch value is read as a number: 0 turns no-ads off and any nonzero value turns it on.
    /// </summary>
    public void OnNoAdsSwitched()
    {
        var switcher = Handler.FreePaidSwitch;
        NoAdsEnabled = Convert.ToBoolean(switcher.value);
        SwitchNoAds();
        if (NoAdsEnabled)
        {
            Singleton<Audio.AudioSignals>.Instance.SliderOn.Send();
        }
        else
        {
            Singleton<Audio.AudioSignals>.Instance.SliderOff.Send();
        }
    }

    /// <summary>
    /// Shows the free label when no-ads is off. When it is on in free builds, it shows the coin
    /// area if the cost and balance are known, or the unavailable text while either is still
    /// negative.
    /// </summary>
    void SwitchNoAds()
    {
        if (NoAdsEnabled)
        {
            if (DefineConstants.IsFree)
            {
                if (Singleton<MTX.MTXManager>.Instance.SpeedPlayCost < 0 || Singleton<MTX.MTXManager>.Instance.CoinsBalance < 0)
                {
                    Handler.CoinsArea.SetGameObjectActive(false);
                    Handler.UnavailableText.SetGameObjectActive(true);
                }
                else
                {
                    Handler.CoinsArea.SetGameObjectActive(true);
                    Handler.UnavailableText.SetGameObjectActive(false);
                }
                Handler.FreeText.SetGameObjectActive(false);
            }
        }
        else
        {
            Handler.FreeText.SetGameObjectActive(true);
            Handler.UnavailableText.SetGameObjectActive(false);
            Handler.CoinsArea.SetGameObjectActive(false);
        }
    }
}
