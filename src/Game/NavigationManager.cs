/*
 * Drives the game's window navigation: it owns the navigation state machine, opens popups in reply
 * to UISignals signals and performs push-and-close transitions between views. Initialize must run
 * before Start, because Start starts the state machine that Initialize builds. Start registers the
 * signal listeners, creates the parent and game windows and then starts the state machine, while
 * Shutdown removes the same listeners and stops it. It also counts open popups for the parent
 * window and keeps the server-maintenance and low-disk popups from repeating.
 */
using System;
using cyteria.bellevo.framework;
using UnityEngine;
using Network;
using strange.extensions.signal.impl;
using Utils;

namespace Game
{
    public class NavigationManager : Singleton<NavigationManager>, IInitializable, ILoggable
    {
        bool _started = false;
        NavigationFSM _navigationFSM;

        /// <summary>
        /// Minimum gap, in minutes, between closing the low-disk popup and showing it again.
        /// </summary>
        private const float DISK_FULL_POPUP_COOLDOWN_TIME_IN_MINUTES = 5;
        


        /// <summary>
        /// Number of popups currently open, raised and lowered by the UIPopupOpened and
        /// UIPopupClosed signals.
        /// </summary>
        int _popupCounter = 0;
        /// <summary>
        /// Stays at the DateTime default until the first low-disk popup closes, so the first
        /// cooldown check always passes.
        /// </summary>
        DateTime _lastShowDiskFullPopupTime;

        public bool NoPopupsOpened { get { return _popupCounter == 0; } }
        /// <summary>
        /// Non-null while a low-disk popup is shown, which blocks a second one.
        /// </summary>
        PopupDlgView _diskFullPopup = null;

        public bool Started
        {
            get { return _started; }
        }


        public void Initialize(InstanceInitializedCallback initializedCallback = null)
        {
            // The state machine is built and given its states here, but it is only started in
            // Start.
            _navigationFSM = GlobalContext.Get().NewInstance<NavigationFSM>();
            _navigationFSM.Init();
            if (null != initializedCallback) initializedCallback(this);
        }

        public void Start()
        {
            if (this.IsLogEnabled())
            {
                this.Log("ST_TIME. " + (DateTime.Now - LoadingView.StartTime).ToString() + ". NavigationManager. Start");
            }

            FontCacheBuilder.Create(ViewManager.Instance.transform);

            if(!DefineConstants.IsLive)
                UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Utils/Reporter"));
            
            UISignals signals = Singleton<UISignals>.Instance;
            // Each AddListener here is paired with a RemoveListener in Shutdown; a listener added
            // here without its pair stays attached after shutdown.
            signals.BackKey.AddListener(OnBackKey);
            RemoteConstants.ServerRemoteConstantsManager.NewServerConstants.AddListener(OnNewServerConstants);
            
            signals.MTXStoreWindow.AddListener(OnMTXStoreWindow);
            signals.MTXStoreWindowFromEventCompletion.AddListener(OnMTXStoreWindowFromEventCompletion);
            signals.OpenMTXCustomizeWindow.AddListener(OnShowMTXCustomizeWindow);
            signals.SettingsWindow.AddListener(OnSettingsWindow);
            signals.AboutWindow.AddListener(OnAboutWindow);
            signals.HelpWindow.AddListener(OnHelpWindow);
            
            signals.NewGameWindow.AddListener(OnNewGameWindow);
            
            signals.SinglePlayerWindow.AddListener(OnSinglePlayerWindow);
            signals.PassAndPlayWindow.AddListener(OnPassAndPlayWindow);
            signals.PlayerMatchWindow.AddListener(OnPlayerMatchWindow);
            signals.SpeedPlayWindow.AddListener(OnSpeedPlayWindow);

            signals.ProfileWindow.AddListener(OnProfileWindow);
            signals.UIPopupOpened.AddListener(OnUIPopupOpened);
            signals.UIPopupClosed.AddListener(OnUIPopupClosed);

            signals.DiskFullException.AddListener(OnDiskFullException);


            // The parent window goes to the default view manager and the game window under it,
            // both before the state machine starts; the main-menu enter handler looks up a window
            // named "ParentWindow" to parent its view.
            _parentWindow = CreateWindow<ParentWindowView>();
            CreateWindow<GameWindowView>(_parentWindow);

            _parentWindow.UpdatePanels();
            _navigationFSM.Start();
            _started = true;
            Singleton<NetworkErrorHandler>.Instance.ForceCheckConnection(true);
            // While the tutorial starts, the waiter layer is left alone; otherwise every view on
            // that layer is removed.
            if (!Singleton<OnboardingManager>.Instance.IsOnboardingDone)
            {
                Singleton<OnboardingManager>.Instance.StartTutorial();    
            } else {
                ViewManager.Instance.RemoveAllViews(CanvasLayer.WaiterViewLayer);
            }

            if (this.IsLogEnabled())
            {
                this.Log("ST_TIME. " + (DateTime.Now - LoadingView.StartTime).ToString() + ". NavigationManager. End");
            }

            // Checks maintenance mode once against the constants already held, in addition to the
            // NewServerConstants listener added above.
            OnNewServerConstants();
        }

        public override void Shutdown()
        {
            UISignals signals = Singleton<UISignals>.Instance;
            signals.BackKey.RemoveListener(OnBackKey);
            RemoteConstants.ServerRemoteConstantsManager.NewServerConstants.RemoveListener(OnNewServerConstants);

            signals.MTXStoreWindow.RemoveListener(OnMTXStoreWindow);
            signals.MTXStoreWindowFromEventCompletion.RemoveListener(OnMTXStoreWindowFromEventCompletion);
    
            signals.OpenMTXCustomizeWindow.RemoveListener(OnShowMTXCustomizeWindow);
            
            signals.SettingsWindow.RemoveListener(OnSettingsWindow);
            signals.AboutWindow.RemoveListener(OnAboutWindow);
            signals.HelpWindow.RemoveListener(OnHelpWindow);
            
            signals.NewGameWindow.RemoveListener(OnNewGameWindow);
            
            signals.SinglePlayerWindow.RemoveListener(OnSinglePlayerWindow);
            signals.PassAndPlayWindow.RemoveListener(OnPassAndPlayWindow);
            signals.PlayerMatchWindow.RemoveListener(OnPlayerMatchWindow);
            signals.SpeedPlayWindow.RemoveListener(OnSpeedPlayWindow);
            
            signals.ProfileWindow.RemoveListener(OnProfileWindow);
            signals.UIPopupOpened.RemoveListener(OnUIPopupOpened);
            signals.UIPopupClosed.RemoveListener(OnUIPopupClosed);

            signals.DiskFullException.RemoveListener(OnDiskFullException);


            // The base shutdown runs first, then the state machine is stopped, shut down and
            // dropped; IsInPortraitMainMenu must not be read after this, since it dereferences
            // _navigationFSM.
            base.Shutdown();
            _navigationFSM.Stop();
            _navigationFSM.Shutdown();
            _navigationFSM = null;
        }
        
        /// <summary>
        /// True only when the display is portrait and both the state machine and the parent window
        /// report the main menu.
        /// </summary>
        public bool IsInPortraitMainMenu { get { return DisplayManager.Instance.IsPortrait && _navigationFSM.IsInMainMenu && _parentWindow.IsInMainMenu; } }

        ParentWindowView _parentWindow;

        public NetworkErrorWidgetView ErrorWidgetView
        {
            get { return _parentWindow.ErrorWidgetView; }
            set { _parentWindow.ErrorWidgetView = value; }
        }

        /// <summary>
        /// Only the 0-to-1 and 1-to-0 changes notify the parent window. For example, open, open,
        /// close leaves the count at 1 with a single notification, and the last close brings it to
        /// 0 and notifies again.
        /// </summary>
        void OnUIPopupOpened()
        {
            _popupCounter++;
            if (_popupCounter == 1)
                _parentWindow.OnUIPopupChanged();
        }

        void OnUIPopupClosed()
        {
            _popupCounter--;
            if (_popupCounter == 0)
                _parentWindow.OnUIPopupChanged();
        }

        public void DefineErrorWidgetPosition()
        {
            _parentWindow.DefineErrorWidgetPosition();
        }

        void OnBackKey()
        {
            ExitConfirmationUI();
        }
        
        /// <summary>
        /// Shows a yes/no popup with localized texts; only the yes option gets a handler, and that
        /// handler quits the application.
        /// </summary>
        void ExitConfirmationUI()
        {
            string title = StringManager.Instance.Localize("ANDRD_TXT_BCKBTNCLS_TTL_STRID");
            string body = StringManager.Instance.Localize("ANDRD_TXT_BCKBTNCLS_MSG_STRID");
            string yesOption = StringManager.Instance.Localize("ANDRD_TXT_BCKBTNCLS_OK_STRID");
            string noOption = StringManager.Instance.Localize("ANDRD_TXT_BCKBTNCLS_CNCL_STRID");

            Action Yes = () =>
            {
                Application.Quit();
            };

            PopupDlgView popup = PopupDlgView.CreateYesNo(title, body, yesOption, noOption, true);
            popup.OnYes = Yes;
        }

#region Window managing
        /// <summary>
        /// Pushes a fresh view instance to the given manager, or to ViewManager.Instance when none
        /// is given, and returns it without calling Open, unlike TransitToWindow.
        /// </summary>
        public T CreateWindow<T>(IViewManager viewManager = null) where T : BaseView, new()
        {
            T window = GlobalContext.Get().NewInstance<T>();
            if (null == viewManager) viewManager = ViewManager.Instance;
            viewManager.PushView(window);
            return window;
        }

        /// <summary>
        /// Opens a new T and closes the source view. Missing parameters default to
        /// ViewManager.Instance. A missing source is taken, in this order, from the top window
        /// under the parameters' ParentName, under the new window's own ParentName, or on the modal
        /// layer.
        /// </summary>
        public void TransitToWindow<T>(ViewTransitionParameters transitionParameters = null) where T : BaseView, new()
        {
            if (null == transitionParameters) transitionParameters = new ViewTransitionParameters(ViewManager.Instance);
            if (null == transitionParameters.ViewManager)  transitionParameters.ViewManager = ViewManager.Instance;

            T window = GlobalContext.Get().NewInstance<T>();

            if (null == transitionParameters.Source)
            {
                if (!string.IsNullOrEmpty(transitionParameters.ParentName))
                    transitionParameters.Source = transitionParameters.ViewManager.GetTopWindow(transitionParameters.ParentName);
                else if (!string.IsNullOrEmpty(window.ParentName))
                    transitionParameters.Source = transitionParameters.ViewManager.GetTopWindow(window.ParentName);
                else
                    transitionParameters.Source = transitionParameters.ViewManager.GetTopWindow(cyteria.bellevo.framework.CanvasLayer.ModalViewLayer);
            }

            // When the source already is a T, nothing is pushed or closed and the new instance is
            // dropped, so transiting to the view already on top does nothing.
            if (transitionParameters.Source is T)
                return;

            transitionParameters.ViewManager.PushView(window);
            window.SetOpenAnimParam(transitionParameters.DestOpenAnimation);
            window.SetCloseAnimParam(transitionParameters.DestCloseAnimation);
            // The new window opens before the source closes, and the source keeps its own close
            // animation unless SourceCloseAnimation is set.
            window.Open();

            if (null != transitionParameters.Source)
            {
                if (null != transitionParameters.SourceCloseAnimation) transitionParameters.Source.SetCloseAnimParam(transitionParameters.SourceCloseAnimation);
                transitionParameters.Source.Close();
            }
        }
#endregion

#region Menu versions
        /// <summary>
        /// The customize tab is activated only when the signal carries true; otherwise the store
        /// opens on its default page.
        /// </summary>
        void OnMTXStoreWindow(bool showCustomizeTab)
        {
            MTXStorePopupView storeWindow = PopupView.ShowPopup<MTXStorePopupView>();
            if (showCustomizeTab)
                storeWindow.ActivatePage(MTXStorePopupView.Page.Customize);
        }

        void OnShowMTXCustomizeWindow()
        {
            MTXStorePopupView storeWindow = PopupView.ShowPopup<MTXStorePopupView>();
            storeWindow.DisplayMTXCustomizePage();
        }

        /// <summary>
        /// Always shows the customize page; the follow-up check is armed only when the signal
        /// carries true.
        /// </summary>
        void OnMTXStoreWindowFromEventCompletion(bool checkForFollowupPopup)
        {
            MTXStorePopupView storeWindow = PopupView.ShowPopup<MTXStorePopupView>();
            storeWindow.DisplayMTXCustomizePage();
            if(checkForFollowupPopup)
                storeWindow.SetCheckForEventFollowupPrompt();
        }

        void OnSettingsWindow()
        {
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_OPTIONS_MENU_USE_INFO);
            PopupView.ShowPopup<OptionsPopupView>();
        }

        void OnAboutWindow()
        {
            PopupView.ShowPopup<AboutPopupView>();
        }

        void OnHelpWindow()
        {
            PopupView.ShowPopup<HelpPopupView>();
        }

        void OnNewGameWindow()
        {
            PopupView.ShowPopup<NewGamePageView>();
        }

        /// <summary>
        /// The signals for these four windows carry no argument, so each listener calls its public
        /// overload with false.
        /// </summary>
        void OnPassAndPlayWindow()
        {
            OnPassAndPlayWindow(false);
        }

        void OnSinglePlayerWindow()
        {
            OnSinglePlayerWindow(false);
        }

        void OnPlayerMatchWindow()
        {
            OnPlayerMatchWindow(false);
        }

        void OnSpeedPlayWindow()
        {
            OnSpeedPlayWindow(false);
        }

        /// <summary>
        /// These public overloads take the flag directly, for callers outside the signal path, and
        /// pass it to SetNoAds.
        /// </summary>
        public void OnPassAndPlayWindow(bool noAndForCoins)
        {
            var popup = PopupView.ShowPopup<PassAndPlayPopupView>();
            popup.SetNoAds(noAndForCoins);
        }

        public void OnSinglePlayerWindow(bool noAndForCoins)
        {
            var popup = PopupView.ShowPopup<SinglePlayerPopupView>();
            popup.SetNoAds(noAndForCoins);
        }

        public void OnPlayerMatchWindow(bool noAndForCoins)
        {
            var popup = PopupView.ShowPopup<PlayWithFriendsPopupView>();
            popup.SetNoAds(noAndForCoins);
        }

        public void OnSpeedPlayWindow(bool noAndForCoins)
        {
            var popup = PopupView.ShowPopup<SpeedPlayPopupView>();
            popup.SetNoAds(noAndForCoins);
        }

        /// <summary>
        /// In free builds without a Mayhem connection, only the no-network signal is posted; there
        /// is no tracking event and no profile popup.
        /// </summary>
        void OnProfileWindow(User user)
        {
            if(DefineConstants.IsFree && !NetworkState.IsConnectedToMayhem())
            {
                Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
                return;
            }
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_PLAYER_PROFILE_USE_INFO);
            PopupView.ShowPopup<ProfilePopupView>().SetUser(user);
        }
#endregion

        /// <summary>
        /// Runs on every NewServerConstants signal and once at the end of Start.
        /// </summary>
        private void OnNewServerConstants()
        {

            if (Singleton<RemoteConstants.ServerRemoteConstantsManager>.Instance.MaintenanceMode)
                ShowServerMaintenancePopup();
        }

        /// <summary>
        /// IsVisible keeps a second maintenance dialog from being created while one is shown.
        /// </summary>
        private void ShowServerMaintenancePopup()
        {
            if (!ServerMaintananceDlgView.IsVisible)
            {
                ServerMaintananceDlgView.Create();
            }
        }

        /// <summary>
        /// Shows at most one low-disk popup at a time and drops any report that falls within the
        /// cooldown after the last popup closed. For example, if the popup closed at 10:00, a
        /// report at 10:03 gives 3 minutes, which is not over 5, so nothing shows; a report at
        /// 10:06 shows the popup.
        /// </summary>
        void OnDiskFullException()
        {
            if(_diskFullPopup != null) return;

            TimeSpan span = DateTime.Now - _lastShowDiskFullPopupTime;

            if(span.TotalMinutes > DISK_FULL_POPUP_COOLDOWN_TIME_IN_MINUTES)
            {
                _diskFullPopup = PopupDlgView.Create(StringManager.Instance.Localize("LNCH_TXT_LWDSK_TTL_STRID"), 
                    StringManager.Instance.Localize("LNCH_TXT_LWDSK_MSG_STRID"),
                    StringManager.Instance.Localize("STOR_PP_SERVER_ERROR_OK_STRID"),
                    true, TextAnchor.MiddleCenter);

                // Closing records the time the cooldown counts from and frees the slot for a new
                // popup.
                _diskFullPopup.OnClose = () => 
                { 
                    _lastShowDiskFullPopupTime = DateTime.Now;
                    _diskFullPopup = null;
                };

                // A misclick and the back key run the same handler, so every way of dismissing the
                // popup resets the cooldown and the slot.
                _diskFullPopup.OnMisclick = _diskFullPopup.OnClose;
                _diskFullPopup.OnBackKeyPressed = _diskFullPopup.OnClose;
            }
        }
    }

    /// <summary>
    /// Options for TransitToWindow; each field left null is filled with a default there, as
    /// described on that method.
    /// </summary>
    public class ViewTransitionParameters
    {
        public BaseView Source = null;
        public IViewManager ViewManager = null;
        public string ParentName = null;
        public AnimationParameter SourceCloseAnimation = null;
        public AnimationParameter DestOpenAnimation = null;
        public AnimationParameter DestCloseAnimation = null;

        public ViewTransitionParameters(IViewManager viewManager = null, string parentName = null)
        {
            ViewManager = viewManager;
            ParentName = parentName;
        }
    }
}
