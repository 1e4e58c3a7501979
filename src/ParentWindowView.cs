/*
 * Hosts a three-section parent window: the left main menu, the center game board and a right panel
 * holding either the dictionary or the chat. A nested state machine moves between the sections in
 * response to UI and gesture signals. Each Show*Panel call records the section, enables what
 * should be visible, starts the slide and refreshes the network error widget. When the slide
 * completes, the banner position is re-reported and off-screen sections are disabled. Landscape
 * shows two sections at once, portrait only one. Banner placeholders are recomputed when remote
 * constants, tutorial state or orientation change.
 */
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;
using System;
using strange.extensions.signal.impl;
using Game;
using Network;
using Ads;
using Utils;
using RemoteConstants;


public class ParentWindowView : ModalView
{

    /// <summary>
    /// The values are cast to int and used as indices into Handler.SectionTransforms, so this order
    /// must match that array.
    /// </summary>
    private enum Section
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Points at the cached chat or dictionary view currently placed in the right section; it stays
    /// null until one of them is first shown.
    /// </summary>
    private BaseView _currentRightPanelView;
    private BaseView _chatView;
    private BaseView _dictionaryView;
    private ParrentWindowAnimationController _AnimationController;

    private Section _currentSection;

    private ParentWindowFSM _parentWindowFSM;

    /// <summary>
    /// Posted by OnBackKey; the state machine uses it to leave the game window (portrait only) or
    /// to close the dictionary or chat.
    /// </summary>
    private Signal BackButton = new Signal();

    public override string PrefabName
    {
        get { return "ParentWindow"; }
    }

    public ParentWindowHandler Handler
    {
        get { return ViewHandler as ParentWindowHandler; }
    }

    public NetworkErrorWidgetView ErrorWidgetView { get;set;}

    /// <summary>
    /// In landscape the left and center sections share the screen, so anything but Right counts as
    /// the game window; in portrait only Center does. Example: Left is the game window in landscape
    /// but not in portrait.
    /// </summary>
    public bool IsInGameWindow
    {
        get
        {
            if (DisplayManager.Instance.IsLandscape)
            {
                return _currentSection != Section.Right;
            }
            else
            {
                return _currentSection == Section.Center;
            }
        }
    }

    /// <summary>
    /// True only while the right section is current and the right panel's runtime type is exactly
    /// DictionaryDlgView.
    /// </summary>
    public bool IsInDictionaryOrChat
    {
        get
        {
            if (_currentRightPanelView != null)
            {
                if (_currentSection == Section.Right && _currentRightPanelView.GetType() == typeof(DictionaryDlgView))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// In landscape Center also counts as main menu because the menu is visible beside the board,
    /// so Center makes both this and IsInGameWindow true.
    /// </summary>
    public bool IsInMainMenu
    {
        get
        {
            if (DisplayManager.Instance.IsLandscape)
            {
                return (_currentSection == Section.Left) || (_currentSection == Section.Center); 
            }
            else
            {
                return _currentSection == Section.Left;
            }
        }
    }

    /// <summary>
    /// Applies only in portrait on the left section. The widget is deleted and, unless its restore
    /// animation is running, the no-network UI is signalled again after half a second so it can
    /// reappear.
    /// </summary>
    public void OnUIPopupChanged()
    {
        if ((ErrorWidgetView != null) && 
            (DisplayManager.Instance.IsPortrait) && 
            (_currentSection == Section.Left))
        {
            bool animationIsRunning = ErrorWidgetView.RestoredAnimationIsRunning;
            Singleton<NetworkErrorHandler>.Instance.DeleteErrorWidget();
            if (!animationIsRunning)
            {
                // Wait while dialogs animations are over
                CoroutineCreator.Instance.DelayAction(() => {
                    Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Send();
                }, 0.5f);
            }
        }
    }


    private void OnTutorialActive(bool tutorialIsActive)
    {
        UpdateBannerPlaceHolders();
    }

    private void OnNewRemoteConstants()
    {
        UpdateBannerPlaceHolders();
    }

    /// <summary>
    /// Banners are disabled when onboarding is unfinished, remote constants turn ads off, or the
    /// build is or was paid. Each panel gets a placeholder alignment, the handler refreshes all
    /// banners, and the ad manager is told the position only while banners are enabled.
    /// </summary>
    private void UpdateBannerPlaceHolders()
    {
        bool disableBanners = (!OnboardingManager.Instance.IsOnboardingDone) ||
                              (!RemoteConstantsManager.Instance.AdsEnabled) ||
                              (CurrentDefines.WasThisPaidVersionBefore) ||
                              (DefineConstants.IsPaid);
        SetBannerPosition(ParentWindowHandler.BannerPanel.Left, disableBanners);
        SetBannerPosition(ParentWindowHandler.BannerPanel.Center, disableBanners);
        SetBannerPosition(ParentWindowHandler.BannerPanel.Right, disableBanners);
        Handler.UpdateAllBanners();

        if (!disableBanners)
        {
            NotifyBannerChanges();
        }
    }

    private void SetBannerPosition(ParentWindowHandler.BannerPanel bannerPanel, bool hidden)
    {
        // A hidden banner keeps a placeholder but is parked at Bottom alignment instead of its
        // configured position.
        UIUtils.VerticalAlignment alignment = (hidden) ? UIUtils.VerticalAlignment.Bottom : GetBannerAlignment(bannerPanel);
        Handler.EnableBanner(bannerPanel, alignment);
    }


    /// <summary>
    /// Reads per-panel alignments from the selected ad constants. Landscape center is always
    /// Center, and Center also stays as the result for any panel not matched.
    /// </summary>
    private UIUtils.VerticalAlignment GetBannerAlignment(ParentWindowHandler.BannerPanel handlerPanel)
    {
        bool isPortrait = (DisplayManager.Instance.IsPortrait);

        UIUtils.VerticalAlignment res = UIUtils.VerticalAlignment.Center;

        var constants = AdConstantsSelector.AdConstants;

        switch (handlerPanel)
        {
            case ParentWindowHandler.BannerPanel.Left:
                res = (isPortrait)
                    ? constants.AdsBannerPortraitMainMenuPosition
                    : constants.AdsBannerLandscapeMainMenuPosition;
                break;

            case ParentWindowHandler.BannerPanel.Center:
                res = isPortrait ? constants.AdsBannerPortraitGameBoardPosition : UIUtils.VerticalAlignment.Center; 
                break;

            case ParentWindowHandler.BannerPanel.Right:
                res = isPortrait
                    ? constants.AdsBannerPortraitDictionaryPosition
                    : constants.AdsBannerLandscapeDictionaryPosition;
                break;
        }
        return res;
    }

    /// <summary>
    /// Portrait picks Left, Center or Right from the main-menu and game-window checks, in that
    /// order. Landscape uses only Left for the main menu or Right otherwise. A Top placeholder
    /// alignment maps to the bottom ad position and any other alignment to the top one, e.g.
    /// portrait game window with Top gives PortraitBottom.
    /// </summary>
    private GoogleAdsUtils.BannerPosition CurrentBannerPosition
    {
        get
        {
            GoogleAdsUtils.BannerPosition res; 
            if (DisplayManager.Instance.IsPortrait)
            {
                ParentWindowHandler.BannerPanel handlerPanel;
                if (IsInMainMenu)
                {
                    handlerPanel = ParentWindowHandler.BannerPanel.Left;
                }
                else if (IsInGameWindow)
                {
                    handlerPanel = ParentWindowHandler.BannerPanel.Center;
                } 
                else
                {
                    handlerPanel = ParentWindowHandler.BannerPanel.Right;
                }

                res = ((GetBannerAlignment(handlerPanel) == UIUtils.VerticalAlignment.Top) ?
                        GoogleAdsUtils.BannerPosition.PortraitBottom : GoogleAdsUtils.BannerPosition.PortraitTop);
             
            }
            else
            {
                // Landscape Center counts as main menu, so the left panel's alignment decides for
                // both Left and Center.
                if (IsInMainMenu)
                {
                    res = (GetBannerAlignment(ParentWindowHandler.BannerPanel.Left) == UIUtils.VerticalAlignment.Top) ? 
                        GoogleAdsUtils.BannerPosition.LandscapeLeftBottom : GoogleAdsUtils.BannerPosition.LandscapeLeftTop;

                }
                else
                {
                    res = (GetBannerAlignment(ParentWindowHandler.BannerPanel.Right) == UIUtils.VerticalAlignment.Top) ? 
                        GoogleAdsUtils.BannerPosition.LandscapeRightBottom : GoogleAdsUtils.BannerPosition.LandscapeRightTop;;
                }
            }
            return res;
        }
    }

    private void NotifyBannerChanges()
    {
        AdManager.CurrentPlaceholderPositionChanged(CurrentBannerPosition);
    }

    /// <summary>
    /// Picks an anchor by priority. The dictionary on the right uses the hide anchor. Portrait left
    /// uses the top variant while a popup is open. The game window picks a portrait or landscape
    /// anchor, with a separate portrait anchor for a top banner. The right section switches anchor
    /// when the banner is at the top. Only anchoredPosition is copied.
    /// </summary>
    public void DefineErrorWidgetPosition()
    {
        if (ErrorWidgetView == null) return;
        RectTransform errorWidgetAnchor = null;
        if (IsInDictionaryOrChat)
        {
            errorWidgetAnchor = Handler.ErrorWidgetHideAnchor;
        }
        else if ((DisplayManager.Instance.IsPortrait) && (_currentSection == Section.Left))
        {
            if (ViewManager.Instance.GetTopWindow(CanvasLayer.PopupViewLayer) != null)
            {
                errorWidgetAnchor = Handler.ErrorWidgetLeftAnchorTop;
            }
            else
            {
                errorWidgetAnchor = Handler.ErrorWidgetLeftAnchor;
            }
        }
        else if (IsInGameWindow)
        {
            if (DisplayManager.Instance.IsPortrait)
            {
                if (CurrentBannerPosition == GoogleAdsUtils.BannerPosition.PortraitTop)
                {
                    errorWidgetAnchor = Handler.ErrorWidgetCenterPortraitAnchorWithTopBanner;
                }
                else
                {
                    errorWidgetAnchor = Handler.ErrorWidgetCenterPortraitAnchor;
                }
            }
            else
            {
                errorWidgetAnchor = Handler.ErrorWidgetCenterLandscapeAnchor; 
            }
        }
        else if (_currentSection == Section.Right)
        {
            errorWidgetAnchor = Handler.ErrorWidgetRightAnchor;

            // The top-banner variant is considered only while an AdManager instance exists.
            if (Singleton<AdManager>.Instance != null)
            {
                if (CurrentBannerPosition == GoogleAdsUtils.BannerPosition.PortraitTop ||
                    CurrentBannerPosition == GoogleAdsUtils.BannerPosition.LandscapeRightTop)
                {
                    errorWidgetAnchor = Handler.ErrorWidgetRightAnchorWithTopBanner;
                }               
            }
        }

        // When no branch matched, the widget keeps its current position.
        if (errorWidgetAnchor == null) return;
        var rectTransform = ErrorWidgetView.PrefabObject.GetComponent<RectTransform>();
        rectTransform.anchoredPosition = errorWidgetAnchor.anchoredPosition;
    }

    /// <summary>
    /// The same delete-and-resend sequence as OnUIPopupChanged, but for every section and
    /// orientation.
    /// </summary>
    public override void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
    {
        if (ErrorWidgetView != null)
        {
            bool animationIsRunning = ErrorWidgetView.RestoredAnimationIsRunning;
            Singleton<NetworkErrorHandler>.Instance.DeleteErrorWidget();
            if (!animationIsRunning)
            {
                // Wait while dialogs animations are over
                CoroutineCreator.Instance.DelayAction(() => {
                    Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Send();
                }, 0.5f);
            }

        }
    }

    /// <summary>
    /// Each listener added here is removed in OnDestroy. When ad constants are already loaded,
    /// OnNewRemoteConstants is called directly, so placeholders are set without waiting for the
    /// next signal.
    /// </summary>
    public override void OnCreate()
    {
        GameSignals gameSignals = Singleton<GameSignals>.Instance;
        gameSignals.LanguageSelected.AddListener(OnLanguageSelected);

        var uiSignals = Singleton<UISignals>.Instance;
        uiSignals.TutorialIsActive.AddListener(OnTutorialActive);
        uiSignals.DisableParentRaycast.AddListener(OnDisableRaycast);

        gameSignals.NewRemoteConstants.AddListener(OnNewRemoteConstants);
        if (AdConstantsSelector.AreRequiredConstantsLoaded)
        {
            OnNewRemoteConstants();
        }

        // Must be set before the state machine starts, because the machine begins in mainMenu,
        // whose enter action calls ShowLeftPanel and the animation controller.
        _AnimationController = Handler.gameObject.GetComponent<ParrentWindowAnimationController>();
        _AnimationController.AnimationComplete += OnAnimationComplete;
        _AnimationController.FullScreenCover = Handler.FullScreenCover;

        _parentWindowFSM = new ParentWindowFSM(this);
        _parentWindowFSM.Init();
        _parentWindowFSM.Start();
        base.OnCreate();
    }

    public override void OnDestroy()
    {
        _AnimationController.AnimationComplete -= OnAnimationComplete;

        var gameSignals = Singleton<GameSignals>.Instance;
        gameSignals.LanguageSelected.RemoveListener(OnLanguageSelected);

        var uiSignals = Singleton<UISignals>.Instance;
        uiSignals.TutorialIsActive.RemoveListener(OnTutorialActive);
        uiSignals.DisableParentRaycast.RemoveListener(OnDisableRaycast);

        gameSignals.NewRemoteConstants.RemoveListener(OnNewRemoteConstants);

        // The state machine is stopped and shut down before base teardown, and the field is
        // cleared.
        _parentWindowFSM.Stop();
        _parentWindowFSM.Shutdown();
        _parentWindowFSM = null;

        base.OnDestroy();
    }

    /// <summary>
    /// Banners are recomputed first. Sections needed for the new orientation are enabled before the
    /// animation controller re-lays out, and the ones now off screen are disabled afterwards.
    /// </summary>
    public override void OnOrientationChanged()
    {
        UpdateBannerPlaceHolders();

        base.OnOrientationChanged();
        EnableVisibleSections();
        _AnimationController.OnOrientationChanged();
        DisableHiddenSections();
    }

    void OnLanguageSelected(LangID langID)
    {
        StringManager.Instance.LoadGameObjectStrings(PrefabObject);
    }

    /// <summary>
    /// Does nothing until a right panel has been shown; otherwise hides and deactivates that
    /// panel's handler.
    /// </summary>
    void HideRightPanel()
    {
        if (_currentRightPanelView != null)
        {
            _currentRightPanelView.ViewHandler.OnHide();
            _currentRightPanelView.ViewHandler.Deactivate();
        }
    }

    /// <summary>
    /// The dictionary window is created on first use and reused afterwards; on reuse only
    /// NotifyUIAutomation is called.
    /// </summary>
    void CreateDictionaryPanel()
    {
        if (_dictionaryView == null)
        {
            _dictionaryView = Singleton<NavigationManager>.Instance.CreateWindow<DictionaryDlgView>(this);
        }
        else
        {
            _dictionaryView.NotifyUIAutomation();
        }
    }

    void CreateChatPanel()
    {
        if (_chatView == null)
        {
            _chatView = Singleton<NavigationManager>.Instance.CreateWindow<ChatDlgView>(this);
        }
        else
        {
            _chatView.NotifyUIAutomation();
        }
    }

    /// <summary>
    /// Order matters. HideRightPanel must run while _currentRightPanelView still points at the old
    /// panel, and only then is the field switched so ShowRightPanel activates the chat through
    /// EnableVisibleSections.
    /// </summary>
    public void ShowChatDialog()
    {
        CreateChatPanel();
        HideRightPanel();
        _currentRightPanelView = _chatView;
        ShowRightPanel();
    }

    public void ShowDictionaryDialog()
    {
        CreateDictionaryPanel();
        HideRightPanel();
        _currentRightPanelView = _dictionaryView;
        ShowRightPanel();
    }

    public void ShowLeftPanel()
    {
        _currentSection = Section.Left;
        EnableVisibleSections();
        _AnimationController.AnimateToLeft();
        CheckForErrorWidgetPosition();
    }

    /// <summary>
    /// With animateTransition false the view jumps to the center through MoveToCenter;
    /// ForcedGameWindowEnter uses this.
    /// </summary>
    public void ShowCenterPanel(bool animateTransition = true)
    {
        _currentSection = Section.Center;
        EnableVisibleSections();

        if (animateTransition)
        {
            _AnimationController.AnimateToCenter();
        }
        else
        {
            _AnimationController.MoveToCenter();
        }

        CheckForErrorWidgetPosition();
    }

    public void ShowRightPanel()
    {
        _currentSection = Section.Right;
        EnableVisibleSections();
        _AnimationController.AnimateToRight();
        CheckForErrorWidgetPosition();
    }

    /// <summary>
    /// Like OnUIPopupChanged for every section, but waits one second so the slide can finish before
    /// the widget is requested again.
    /// </summary>
    void CheckForErrorWidgetPosition()
    {
        if (ErrorWidgetView != null)
        {
            bool animationIsRunning = ErrorWidgetView.RestoredAnimationIsRunning;
            Singleton<NetworkErrorHandler>.Instance.DeleteErrorWidget();
            if (!animationIsRunning)
            {
                // Wait while dialogs animations are over
                CoroutineCreator.Instance.DelayAction(() => {
                    Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Send();
                }, 1f);
            }
        }
    }

    /// <summary>
    /// Runs after each slide. The ad manager gets the final banner position,
    /// ParentWindowAnimationComplete is sent, and sections that slid away are disabled only now, so
    /// they stay visible during the slide.
    /// </summary>
    void OnAnimationComplete()
    {
        NotifyBannerChanges();
        var uiSignals = Singleton<UISignals>.Instance;
        uiSignals.ParentWindowAnimationComplete.Send();
        DisableHiddenSections();
    }

    /// <summary>
    /// Consumes the back key only outside the main menu once onboarding is done, handing it to the
    /// state machine through BackButton; otherwise returns false and does nothing.
    /// </summary>
    public override bool OnBackKey()
    {
        if ((!IsInMainMenu) && 
            (OnboardingManager.Instance.IsOnboardingDone))
        {
            BackButton.Post();
            return true;
        }
        return false; 
    }

    /// <summary>
    /// Disabling hidden sections is deferred by one frame.
    /// </summary>
    public void UpdatePanels()
    {
        CoroutineCreator.Instance.DelayActionOneFrame(DisableHiddenSections);
    }

    /// <summary>
    /// For the right section, the current panel's handler is also activated and shown, or hidden
    /// through HideRightPanel. The section's first child is toggled only if the array reaches this
    /// index, the section has a child, and its state differs. Example: Right is index 2, so
    /// SectionTransforms needs at least three entries.
    /// </summary>
    private void SetSectionEnabled(Section section, bool enabled)
    {
        var sectionIndex = (int) section;
        if (section == Section.Right && _currentRightPanelView != null)
        {
            if (enabled)
            {
                _currentRightPanelView.ViewHandler.Activate();
                _currentRightPanelView.ViewHandler.OnShow();
            }
            else
            {
                HideRightPanel();
            }
        }

        if (Handler.SectionTransforms.Length > sectionIndex && Handler.SectionTransforms[sectionIndex].childCount > 0)
        {
            Transform window = Handler.SectionTransforms[sectionIndex].GetChild(0);
            if (window != null && window.gameObject.activeSelf != enabled)
                MonoBehaviourExtensions.SetGameObjectActive(window, enabled);
        }
    }

    /// <summary>
    /// Landscape keeps two neighbours visible: Left or Right also enables Center, and Center also
    /// enables Left. Portrait enables only the current section.
    /// </summary>
    private void EnableVisibleSections()
    {
        SetSectionEnabled(_currentSection, true);
        if (DisplayManager.Instance.IsLandscape)
        {
            if ((_currentSection == Section.Left) || (_currentSection == Section.Right))
            {
                SetSectionEnabled(Section.Center, true);
            } 
            else if (_currentSection == Section.Center)
            {
                SetSectionEnabled(Section.Left, true);
            }
        }
    }

    /// <summary>
    /// Landscape disables just the off-screen section: Right when on Left or Center, Left when on
    /// Right. Portrait disables every section except the current one.
    /// </summary>
    private void DisableHiddenSections()
    {
        if (DisplayManager.Instance.IsLandscape)
        {
            if ((_currentSection == Section.Left) || (_currentSection == Section.Center))
            {
                SetSectionEnabled(Section.Right, false);
            }
            else if (_currentSection == Section.Right)
            {
                SetSectionEnabled(Section.Left, false);
            }
        }
        else
        {
            foreach (Section section in Enum.GetValues(typeof(Section)))
            {
                if (section != _currentSection)
                {
                    SetSectionEnabled(section, false);
                }
            }
        }       
    }

    void OnDisableRaycast(bool disable)
    {
        Handler.SetAllowRaycast(!disable);
    }

    /// <summary>
    /// Holds five states: mainMenu, gameWindow, forcedGameWindow, dictionary and chat. Each enter
    /// action calls the matching Show method on the parent view, and dictionary and chat also post
    /// enter and exit signals. Transitions are keyed by signal and may carry condition methods.
    /// </summary>
    class ParentWindowFSM : StateMachine
    {
        private ParentWindowView _parent;

        public ParentWindowFSM(ParentWindowView parent)
        {
            _parent = parent;
        }

        private bool IsPortrait()
        {
            return DisplayManager.Instance.IsPortrait;
        }

        private bool IsLandscape()
        {
            return DisplayManager.Instance.IsLandscape;
        }

        private bool InMatch()
        {
            return MatchSessionManager.Instance.CurrentMatch != null;
        }

        private bool MatchIsNotCompleted()
        {
            var match = MatchSessionManager.Instance.CurrentMatch;
            // Returns false when there is no current match.
            return match != null ? !match.IsCompleted : false;
        }

        private bool NoAnimation()
        {
            return !GameWindowState.Instance.InAnimation;
        }

        private bool IsPopupOpen()
        {
            return ViewManager.Instance.GetTopWindow(CanvasLayer.PopupViewLayer) != null;
        }

        public override void Init()
        {
            SetName("ParentWindowFSM");

            var sceneGestureSignals = Singleton<SceneGestureSignals>.Instance;
            var uiSignals = Singleton<UISignals>.Instance;

            var mainMenu = AddState(MainMenuEnter).SetName("mainMenu");

            var gameWindow = AddState(GameWindowEnter).SetName("gameWindow");
            var forcedGameWindow = AddState(ForcedGameWindowEnter).SetName("forcedGameWindow");
            var dictionary = AddState(DictionaryEnter, DictionaryExit).SetName("dictionary");
            var chat = AddState(ChatEnter, ChatExit).SetName("chat");

            // ---------------- to GameWindow

            // tap on GameScene
            AddTransition(mainMenu, gameWindow, uiSignals.GameWindow).SetName("GameWindow");

            // swipe left on GameScene
            AddTransition(mainMenu, gameWindow, sceneGestureSignals.MainMenuSwipeLeft).
                AddCondition(InMatch).SetName("MainMenuSwipeLeft");

            // go back from dictionary and chat (if in landscape)
            AddTransition(mainMenu, gameWindow, uiSignals.BackToMainMenu).
                AddCondition(InMatch).AddCondition(IsLandscape).SetName("BackToMainMenu");

            // ---------------- to Dictionary
            AddTransition(mainMenu, dictionary, uiSignals.ShowDictionaryDialog).
                AddCondition(IsLandscape).SetName("ShowDictionaryDialog");
            // From the main menu, a game-scene swipe left opens the dictionary only in landscape,
            // during an unfinished match while no game-window animation is running.
            AddTransition(mainMenu, dictionary, sceneGestureSignals.GameSceneSwipeLeft).
                AddCondition(IsLandscape).AddCondition(InMatch).AddCondition(NoAnimation).AddCondition(MatchIsNotCompleted).
                SetName("GameSceneSwipeLeft");

            // ---------------- to Chat
            AddTransition(mainMenu, chat, uiSignals.ShowChatDialog).
                AddCondition(IsLandscape).SetName("ShowChatDialog");

            // ---------------- to MainMenu

            AddDoubleSourceTransition(gameWindow, forcedGameWindow, mainMenu, uiSignals.Back, null, "Back");

            // The back button and swipe right return to the main menu only in portrait, because in
            // landscape the menu already shares the screen with the board.
            AddDoubleSourceTransition(gameWindow, forcedGameWindow, mainMenu, _parent.BackButton,
                new Transition.Condition[] { IsPortrait }, "BackButton");

            AddDoubleSourceTransition(gameWindow, forcedGameWindow, mainMenu, sceneGestureSignals.GameSceneSwipeRight,
                new Transition.Condition[] { IsPortrait }, "GameSceneSwipeRight");

            AddDoubleSourceTransition(gameWindow, forcedGameWindow, mainMenu, uiSignals.TutorialBackToMainMenu, null, "TutorialBackToMainMenu");

            // tap on MEButton
            AddDoubleSourceTransition(gameWindow, forcedGameWindow, mainMenu, uiSignals.MEIntroWindow, null, "MEIntroWindow");

            // tap on SinglePlayerButton
            AddDoubleSourceTransition(gameWindow, forcedGameWindow, mainMenu, uiSignals.SinglePlayerWindow, null, "SinglePlayerWindow");

            // tap on PassAndPlayButton
            AddDoubleSourceTransition(gameWindow, forcedGameWindow, mainMenu, uiSignals.PassAndPlayWindow, null, "PassAndPlayWindow");

            // tap on RandomMatchButton
            AddDoubleSourceTransition(gameWindow, forcedGameWindow, mainMenu, uiSignals.RandomMatchWindow, null, "RandomMatchWindow");

            AddDoubleSourceTransition(gameWindow, forcedGameWindow, mainMenu, uiSignals.TutorialSkipped, null, "TutorialSkipped");

            // ---------------- to dictionary
            AddDoubleSourceTransition(gameWindow, forcedGameWindow, dictionary, uiSignals.ShowDictionaryDialog);

            // swipe left on GameScene
            AddDoubleSourceTransition(gameWindow, forcedGameWindow, dictionary, sceneGestureSignals.GameSceneSwipeLeft,
                new Transition.Condition[] { InMatch, NoAnimation, MatchIsNotCompleted });

            // ---------------- to chat
            AddDoubleSourceTransition(gameWindow, forcedGameWindow, chat, uiSignals.ShowChatDialog);

            AddTransition(dictionary, gameWindow, uiSignals.Back);
            AddTransition(dictionary, gameWindow, _parent.BackButton);
            AddTransition(dictionary, gameWindow, uiSignals.CloseRightPanel);
            // Sending ShowDictionaryDialog while the dictionary is open acts as a toggle back to
            // the game window; ShowChatDialog does the same for chat.
            AddTransition(dictionary, gameWindow, uiSignals.ShowDictionaryDialog);
            AddTransition(dictionary, gameWindow, sceneGestureSignals.GameSceneSwipeRight);
            AddTransition(dictionary, gameWindow, sceneGestureSignals.DictionarySwipeRight);
            // Rotating to portrait while a popup is open goes to forcedGameWindow, which shows the
            // center without a slide.
            AddTransition(dictionary, forcedGameWindow, uiSignals.OrientationChanged).
                AddCondition(IsPortrait).AddCondition(IsPopupOpen);
            AddTransition(dictionary, mainMenu, uiSignals.TutorialBackToMainMenu);
            AddTransition(chat, gameWindow, uiSignals.Back);
            AddTransition(chat, gameWindow, _parent.BackButton);
            AddTransition(chat, gameWindow, uiSignals.ShowChatDialog);
            AddTransition(chat, gameWindow, sceneGestureSignals.GameSceneSwipeRight);
            AddTransition(chat, gameWindow, sceneGestureSignals.ChatSwipeRight);
            AddTransition(chat, gameWindow, uiSignals.CloseRightPanel);
            AddTransition(chat, forcedGameWindow, uiSignals.OrientationChanged).
                AddCondition(IsPortrait).AddCondition(IsPopupOpen);
            AddTransition(chat, mainMenu, uiSignals.TutorialBackToMainMenu);
            // Dictionary and chat switch directly to each other without passing through the game
            // window.
            AddTransition(dictionary, chat, uiSignals.ShowChatDialog);
            AddTransition(chat, dictionary, uiSignals.ShowDictionaryDialog);
            InitilalState = mainMenu;

        }

        void MainMenuEnter()
        {
            _parent.ShowLeftPanel();
        }

        void GameWindowEnter()
        {
            _parent.ShowCenterPanel();
            Singleton<GameSignals>.Instance.ResetGrayGameScene.Post();
        }

        void ForcedGameWindowEnter()
        {
            _parent.ShowCenterPanel(false);
            Singleton<GameSignals>.Instance.ResetGrayGameScene.Post();
        }

        void DictionaryEnter()
        {
            _parent.ShowDictionaryDialog();
            Singleton<GameSignals>.Instance.DictionaryEnter.Post();
        }

        void DictionaryExit()
        {
            Singleton<GameSignals>.Instance.DictionaryExit.Post();
        }

        void ChatEnter()
        {
            _parent.ShowChatDialog();
            Singleton<GameSignals>.Instance.ChatEnter.Post();
        }

        void ChatExit()
        {
            Singleton<GameSignals>.Instance.ChatExit.Post();
        }

        /// <summary>
        /// Registers the same signal, name and conditions on two transitions, one from each source,
        /// so gameWindow and forcedGameWindow react alike; a null conditions array adds none.
        /// </summary>
        private void AddDoubleSourceTransition(State source1, State source2, State destination,
            Signal transitionSignal, Transition.Condition[] conditions = null, string name = null)
        {
            var transition1 = AddTransition(source1, destination, transitionSignal);
            var transition2 = AddTransition(source2, destination, transitionSignal);
            transition1.SetName(name);
            transition2.SetName(name);
            if (conditions != null)
            {
                foreach (var condition in conditions)
                {
                    transition1.AddCondition(condition);
                    transition2.AddCondition(condition);
                }
            }
        }


    }
}
