/*
 * Runs the main menu panel: a handler that holds scene references, and a modal view that reacts to
 * global signals. OnCreate subscribes the view to mask, new-game and store signals, pushes the
 * start page into the tabs placeholder and caches the parent window. OnDestroy removes exactly the
 * same listeners. A single overlay image carries several mask modes: gray, transparent and a
 * permanent mask that the plain hide signal cannot remove. Each GUI update logs load time once,
 * shows the origin re-login dialog at most once, and otherwise asks the fall event to show its
 * welcome popup.
 */
using System;

using cyteria.bellevo.framework;
using Game;
using MTX;
using Network;
using Systems;
using UnityEngine;
using Widgets;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

using Object = UnityEngine.Object;

public class MainMenuHandler : BaseViewHandler
{
    public Image            GrayAreaOverMainMenu;
    public RectTransform     Header;
    public RectTransform     Body;

    public Image            StoreAlarm;

    public Color            DarkColor;
    public Color            DarkestColor;
    public Color            LightestColor;

    /// <summary>
    /// Takes a plain int and casts it to Tab, so 0 opens NewGame and 4 opens Settings. Values
    /// outside the enum match no case in MainMenuView.OpenTab and do nothing.
    /// </summary>
    public void OpenTab(int Tab)
    {
        (View as MainMenuView).OpenTab((MainMenuView.Tab)Tab);
    }

    public void GrayClick()
    {
        ((MainMenuView)View).GrayClick();
    }
}

public class MainMenuView : ModalView
{
    /// <summary>
    /// While this is true, HideGrayMaskOverMainMenu leaves the overlay visible; only
    /// RemovePermanentMask clears it.
    /// </summary>
    private bool _isPermanentMaskEnabled;
    /// <summary>
    /// Picks LightestColor over DarkestColor for the permanent mask. It is remembered even while no
    /// permanent mask is shown.
    /// </summary>
    private bool _lightPermanentMask;
    /// <summary>
    /// Ensures the origin re-login dialog is created at most once for this view.
    /// </summary>
    private bool _originDialogShown;
    private ParentWindowView _parentView;
    
    /// <summary>
    /// Set after the first GUI update so the loading time is logged and reported only once.
    /// </summary>
    private bool started = false;

    public enum Tab
    {
        NewGame = 0,
        MastersEdition,
        Store,
        Profile,
        Settings
    }

    public MainMenuView()
    {
    }

    [Inject]
    public IAudioPlayer audioPoolSystem { get; set; }

    public override string PrefabName
    {
        get { return "MainMenu/MainMenu"; }
    }

    public override string ParentName
    {
        get
        {
            return "AllPanels/LeftPanel/DialogContainer";
        }
    }

    public MainMenuHandler Handler
    {
        get { return ViewHandler as MainMenuHandler; }
    }

    public override void OnCreate()
    {
        if (this.IsLogEnabled())
        {
            this.Log("ST_TIME. " + (DateTime.Now - LoadingView.StartTime).ToString() + ". MainMenu. OnCreate()");
        }

        var signals = Singleton<GameSignals>.Instance;
        // Every listener added here is removed one by one in OnDestroy, so the two lists must
        // change together.
        signals.SetGrayMaskOverMainMenu.AddListener(this.ShowGrayMaskOverMainMenu);
        signals.SetTransparentMaskOverMainMenu.AddListener(this.ShowTransparentMaskOverMainMenu);
        signals.RemoveGrayMaskOverMainMenu.AddListener(this.HideGrayMaskOverMainMenu);
        signals.SetPermanentMaskOverMainMenu.AddListener(this.ShowPermanentMask);
        signals.RemovePermanentMaskOverMainMenu.AddListener(this.RemovePermanentMask);
        signals.LightenPermanentMask.AddListener(this.LightenPermanentMask);
        Singleton<UISignals>.Instance.NewGameEnabled.AddListener(this.SetNewGameButtonEnabled);

        MTXSignals.UpdateCustomizeable.AddListener(UpdateShopAlarmStatus);

        // The start page fills the tabs placeholder found by scene path, so that object must exist
        // when the menu is created.
        this.PushView(GlobalContext.Get().NewInstance<StartPageView>(), GameObject.Find("MainMenu/TabsPlaceholder").transform);
        this._parentView = ViewManager.Instance.GetWindow("ParentWindow") as ParentWindowView;
        UpdateShopAlarmStatus();
        base.OnCreate();
    }

    public override void OnDestroy()
    {
        var signals = Singleton<GameSignals>.Instance;
        signals.SetGrayMaskOverMainMenu.RemoveListener(this.ShowGrayMaskOverMainMenu);
        signals.SetTransparentMaskOverMainMenu.RemoveListener(this.ShowTransparentMaskOverMainMenu);
        signals.RemoveGrayMaskOverMainMenu.RemoveListener(this.HideGrayMaskOverMainMenu);
        signals.SetPermanentMaskOverMainMenu.RemoveListener(this.ShowPermanentMask);
        signals.RemovePermanentMaskOverMainMenu.RemoveListener(this.RemovePermanentMask);
        signals.LightenPermanentMask.RemoveListener(this.LightenPermanentMask);
        Singleton<UISignals>.Instance.NewGameEnabled.RemoveListener(this.SetNewGameButtonEnabled);

        MTXSignals.UpdateCustomizeable.RemoveListener(UpdateShopAlarmStatus);

        base.OnDestroy();
    }

    /// <summary>
    /// Shows the store badge when the theme manager reports new themes or new tilesets. Nothing
    /// happens if the badge reference is not assigned.
    /// </summary>
    private void UpdateShopAlarmStatus()
    {
        if (this.Handler.StoreAlarm !=  null)
        {
            var hasNewContent = Singleton<ThemeManager>.Instance.HasNewThemes || Singleton<ThemeManager>.Instance.HasNewTilesets;
            this.Handler.StoreAlarm.gameObject.SetActive(hasNewContent);
        }
    }

    public void OpenTab(MainMenuView.Tab activeTab)
    {
        UISignals uiSignals = Singleton<UISignals>.Instance;
        switch (activeTab)
        {
            case MainMenuView.Tab.NewGame:
                // The no-network screen is shown only when all four hold: free build, onboarding
                // done, no server connection and never a paid install. Any other case opens the
                // new-game window.
                if (DefineConstants.IsFree
                    && Singleton<OnboardingManager>.Instance.IsOnboardingDone
                    && !NetworkState.IsConnectedToMayhem()
                    && !CurrentDefines.WasThisPaidVersionBefore)
                {
                    Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
                }
                else
                {
                    uiSignals.NewGameWindow.PostOnce();
                }
                break;
            case Tab.MastersEdition:
                uiSignals.MEIntroWindow.Post();
                break;
            case MainMenuView.Tab.Store:
                uiSignals.MTXStoreWindow.Post(false);
                // A store visit is also reported, tagged with this view's name.
                RiverManager.Instance.IgeStoreVisit("MainMenuView");
                break;
            case MainMenuView.Tab.Profile:
                uiSignals.ProfileWindow.Post<User>(null);
                break;
            case MainMenuView.Tab.Settings:
                uiSignals.SettingsWindow.Post();
                break;
        }
    }

    void ShowGrayMaskOverMainMenu()
    {
        // In portrait, the gray mask is not shown at all.
        if (Singleton<DisplayManager>.Instance.IsPortrait)
            return;
        
        this.Handler.GrayAreaOverMainMenu.SetGameObjectActive(true);
        this.Handler.GrayAreaOverMainMenu.color = Handler.DarkColor;
    }

    void ShowTransparentMaskOverMainMenu()
    {
        this.Handler.GrayAreaOverMainMenu.SetGameObjectActive(true);
        // Fully transparent black keeps the overlay active, so it still receives GrayClick input
        // while the menu stays visible.
        this.Handler.GrayAreaOverMainMenu.color = new Color(0, 0, 0, 0);
    }

    /// <summary>
    /// A permanent mask survives this call, so hide signals sent by other dialogs cannot remove it.
    /// </summary>
    void HideGrayMaskOverMainMenu()
    {
        if (!this._isPermanentMaskEnabled)
        {
            this.Handler.GrayAreaOverMainMenu.SetGameObjectActive(false);
        }
    }

    void ShowPermanentMask()
    {
        this._isPermanentMaskEnabled = true;
        this.Handler.GrayAreaOverMainMenu.SetGameObjectActive(true);
        // The colour follows the last LightenPermanentMask request, even one sent before the mask
        // was shown.
        this.Handler.GrayAreaOverMainMenu.color = this._lightPermanentMask ? Handler.LightestColor : Handler.DarkestColor;
    }

    void LightenPermanentMask(bool lighten)
    {
        this._lightPermanentMask = lighten;
        if (this._isPermanentMaskEnabled)
        {
            // Recolours at once only while the permanent mask is showing; otherwise the flag waits
            // for ShowPermanentMask.
            this.Handler.GrayAreaOverMainMenu.color = this._lightPermanentMask ? Handler.LightestColor : Handler.DarkestColor;
        }
    }

    void RemovePermanentMask()
    {
        this._isPermanentMaskEnabled = false;
        this._lightPermanentMask = false;
        this.Handler.GrayAreaOverMainMenu.SetGameObjectActive(false);
        // Resets to DarkColor so the next gray mask starts from its normal shade.
        this.Handler.GrayAreaOverMainMenu.color = Handler.DarkColor;
    }

    void AdjustHUDScale(float headerScale, float bodyScale)
    {
        // Uniform scaling keeps the proportions of header and body.
        Handler.Header.localScale = new Vector3(headerScale, headerScale, headerScale);
        Handler.Body.localScale = new Vector3(bodyScale, bodyScale, bodyScale);
    }

    public override void OnOrientationChanged()
    {
        if (this.IsLogEnabled())
        {
            this.Log("ST_TIME. " + (DateTime.Now - LoadingView.StartTime).ToString() + ". MainMenu. OnOrientationChanged()");
        }

        // On portrait mode, sets the base view around the welcome view a little smaller.
        if (Singleton<DisplayManager>.Instance.IsPortrait && Singleton<DisplayManager>.Instance.IsLansdcapeLike)
        {
            // Header shrinks to 60% and body to 83% only when the display is portrait and also
            // reports landscape-like; every other case restores full scale.
            AdjustHUDScale(0.6f, 0.83f);
        }
        else
        {
            AdjustHUDScale(1.0f, 1.0f);
        }
    }
    
    public void GrayClick()
    {
        Singleton<GameSignals>.Instance.MainMenuGrayClick.Send();
    }

    public override void LC_OnUpdateGUI()
    {
        // Logs the app loading time (only once).
        if(!started)
        {
            TimeSpan time = DateTime.Now - LoadingView.StartTime;
            if(this.IsLogEnabled())
            {
                this.Log("ST_TIME. " + time.ToString() + ". MainMenu View !!!");
            }
            // The elapsed time goes out as whole milliseconds in text, for example 2.5 s becomes
            // "2500".
            RiverManager.Instance.ComposeAppLoadingTimeEvent(1, ((int)time.TotalMilliseconds).ToString(), true);
            
            started = true;
        }
        
        // The dialog waits until no popup is open and is then shown once; the welcome-popup check
        // below runs on any update where that dialog is not created.
        if (!_originDialogShown && SaveManager.Instance.OrginRestoreRequired && !PopupView.AreThereAnyPopupDlgs)
        {
            _originDialogShown = true;

            var sm = StringManager.Instance;
            var title = sm.Localize("RELOGIN_TO_ORIGIN_TITLE_STRID");
            var message = sm.Localize("RELOGIN_TO_ORIGIN_MESS_STRID");
            var okCaption = sm.Localize("LNCH_TXT_MNDTRYUPDT_OK_STRID");
            PopupDlgView.Create(title, message, okCaption, true, TextAnchor.MiddleCenter, false, false);
        }
        else if(!PopupView.AreThereAnyPopupDlgs && Singleton<OnboardingManager>.Instance.IsOnboardingDone)
        {
            var events = Singleton<Events_Manager>.Instance.FallEvent;
            // The welcome check needs the parent window to be at the main menu and a fall event to
            // exist.
            if(_parentView != null && _parentView.IsInMainMenu && events != null)
            {
                events.CheckNeedToShowWelcomePopup();
            }
        }

        base.LC_OnUpdateGUI();
    }

    public void SetNewGameButtonEnabled(bool availability)
    {
        // The button is looked up by hierarchy path; if the path or the BrandedButton is missing,
        // the call does nothing.
        var btnTransform = this.ViewHandler.gameObject.transform.FindChild("Header/ButtonsContainer/NewGameContainer/NewGameButton");
        if(btnTransform != null)
        {
            var button = btnTransform.GetComponent<BrandedButton>();
            if(button != null)
            {
                button.Interactable = availability;
            }
        }
    }
}
