/*
 * Connects the in-game screen's Unity UI to its GameWindowView: button callbacks and swipe
 * gestures are forwarded to the view, which the base handler's View property supplies. After
 * LinkGameObjects fills a map from GameWindowState.HudElements values to the Inspector-assigned
 * button transforms, callers can show, hide or enable buttons by enum value instead of by
 * reference. Most paths handle the chat button apart from the map, because its transform comes
 * from a UIChatButton component and its interactable state also depends on the age check. A skip
 * request first cuts short any running score animation and reaches the view only when none was
 * running.
 */
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.UI;
using Widgets;
using System.Collections.Generic;
using Engine;
using Utils;
using Elements;
using Game;
using Systems;
using UI;

public class GameWindowHandler : BaseViewHandler, ISwipeReciever, ISwipeIgnore,ISwipeable
{
	#region Inspector and public variables

    #region Inspector variables
   
    public Widgets.Board Board;
    public Widgets.Rack Rack;
    public RectTransform Header;
    public RectTransform Footer;

    public RectTransform LeftButtonsContainer;
    public RectTransform RightButtonsContainer;
    public RectTransform BottomButtonsContainer;
    public RectTransform LeftButtonsPanel;
    public RectTransform RightButtonsPanel;

    public RectTransform LeaveButton;
    public RectTransform ForfeitButton;
    public RectTransform DictionaryButton;
    public RectTransform DictionaryLandscapeButton;
    public RectTransform ExchangeButton;
    public RectTransform TeacherButton;
    public Image TeacherImage;
    public GameObject TeacherButtonIcon;
    public RectTransform ShuffleButton;
    public RectTransform RecallButton;
    public RectTransform PlayButton;
    public RectTransform PlayButtonImageRect;
    public RectTransform PassButton;
    public RectTransform NextButton;
	public RectTransform WaitingIcon;
	public RectTransform NudgeButton;
    public RectTransform ForceForfeitButton;
    public RectTransform SkipButton;
    public GameObject TieredEventButton;

    public UIChatButton ChatButton;
    public GameWindowTeacherBubble TeacherBubble;
    public RectTransform BestWordButton;
    public Text BestWordCounter;
    public RectTransform BackButton;

    public GameWindowPlayers PlayerPlaceholder;

    public RectTransform ClickArea;
    public GameScoreAnimation scoreAnimation;
    public TeacherScoreAnimation teacherAnimation;
    public OpponentScoreAnimation opponentAnimation;
    public BestWordHintAnimation bestWordAnimation;

    public Image GrayArea;
    #endregion

    #region Public variables

    /// <summary>
    /// Stored only; nothing in this class reads or writes it.
    /// </summary>
    public bool PlayerInfoShown
    {
        get;
        set;
    }

    /// <summary>
    /// True only while the animation component is enabled and its integer PlayerInfo parameter is
    /// non-zero. Once OnAppearWithBoolParam disables the component, this reports false whatever the
    /// parameter holds.
    /// </summary>
    public bool PlayerInfoInAnimation
    {
        get
        {
            return Animation.enabled && Animation.GetInteger(PlayerInfoAnimParam) != 0;
        }
    }

    /// <summary>
    /// Null if the base View is not a GameWindowView, in which case every forwarding handler below
    /// throws a NullReferenceException.
    /// </summary>
    public GameWindowView GameView
    {
        get { return View as GameWindowView; }
    }
    #endregion

    #endregion

    /// <summary>
    /// Animations that HandleSkip cuts short, added in Start. An entry may be null if its Inspector
    /// slot is empty, which HandleSkip tolerates.
    /// </summary>
    List<ISkippableAnimation> _skippableAnimations = new List<ISkippableAnimation>() ;
    /// <summary>
    /// Filled by FillHudElementsDictionary. Lookups that index it directly throw
    /// KeyNotFoundException until LinkGameObjects has run.
    /// </summary>
    Dictionary<GameWindowState.HudElements, RectTransform> _hudElementsTransforms = new Dictionary<GameWindowState.HudElements, RectTransform>();
    private const string PlayerInfoAnimParam = "PlayerInfo";

    #region Unity functions
    /// <summary>
    /// Registers the four animations for skipping and subscribes to the tiered event signal.
    /// OnDestroy removes the same listener so the singleton signal stops calling into a destroyed
    /// handler.
    /// </summary>
    void Start() {
        _skippableAnimations.Add( scoreAnimation );
        _skippableAnimations.Add( teacherAnimation );
        _skippableAnimations.Add( opponentAnimation );
        _skippableAnimations.Add( bestWordAnimation );

        Singleton<GameSignals>.Instance.DisplayTieredEventButton.AddListener( ToggleTieredEventButton );
    }
    private void OnDestroy() {
        Singleton<GameSignals>.Instance.DisplayTieredEventButton.RemoveListener( ToggleTieredEventButton );
    }

    #endregion

   


    #region Public functions
    /// <summary>
    /// Must run before any method that indexes the HUD map directly, such as the single-element
    /// SetInteractable, IsActive and SetVisibility for non-chat elements.
    /// </summary>
    public void LinkGameObjects()
    {
        FillHudElementsDictionary();
    }

    #endregion
    #region Private functions
    /// <summary>
    /// Assigns by key rather than calling Add, so a second call re-links the current Inspector
    /// references without duplicate-key errors. Empty Inspector slots are stored as null and later
    /// ignored by ChangeButtonInteractable.
    /// </summary>
    void FillHudElementsDictionary()
    {
        _hudElementsTransforms[GameWindowState.HudElements.LeaveBtn] = LeaveButton;
        _hudElementsTransforms[GameWindowState.HudElements.ForfeitBtn] = ForfeitButton;
        _hudElementsTransforms[GameWindowState.HudElements.DictionaryBtn] = DictionaryButton;
        _hudElementsTransforms[GameWindowState.HudElements.DictionaryLandscapeBtn] = DictionaryLandscapeButton;
        // Captured once here. GetTransformForHudElement and SetVisibility read ChatButton directly
        // instead of this entry.
        _hudElementsTransforms[GameWindowState.HudElements.ChatBtn] = ChatButton == null ? null : ChatButton.RectTransform;
        _hudElementsTransforms[GameWindowState.HudElements.ExchangeBtn] = ExchangeButton;
        _hudElementsTransforms[GameWindowState.HudElements.TeacherBtn] = TeacherButton;
        _hudElementsTransforms[GameWindowState.HudElements.ShuffleBtn] = ShuffleButton;
        _hudElementsTransforms[GameWindowState.HudElements.RecallBtn] = RecallButton;
        _hudElementsTransforms[GameWindowState.HudElements.PlayBtn] = PlayButton;
        _hudElementsTransforms[GameWindowState.HudElements.PassBtn] = PassButton;
        _hudElementsTransforms[GameWindowState.HudElements.NextBtn] = NextButton;
        _hudElementsTransforms[GameWindowState.HudElements.NudgeBtn] = NudgeButton;
        _hudElementsTransforms[GameWindowState.HudElements.ForceForfeitBtn] = ForceForfeitButton;
        _hudElementsTransforms[GameWindowState.HudElements.BestWordBtn] = BestWordButton;
        _hudElementsTransforms[GameWindowState.HudElements.BackBtn] = BackButton;
        _hudElementsTransforms[GameWindowState.HudElements.SkipBtn] = SkipButton;
        _hudElementsTransforms[GameWindowState.HudElements.ClickArea] = ClickArea;
    }

    /// <summary>
    /// On devices that are not portrait-only the button is hidden whatever the signal says. Only
    /// portrait-only devices follow the enable value.
    /// </summary>
    private void ToggleTieredEventButton( bool enable ) {
       
        if (!Singleton<DisplayManager>.Instance.IsItPortraitOnlyDevice)
        {
            TieredEventButton.SetActive(false);
            return;
        }
        
        TieredEventButton.SetActive( enable );
    }
    #endregion

    #region ISwipeReciever
    public void OnSwipeUp() { GameView.OnSwipeUp(); }
    public void OnSwipeDown() { GameView.OnSwipeDown(); }
    public void OnSwipeLeft() { GameView.OnSwipeLeft(); }
    public void OnSwipeRight() { GameView.OnSwipeRight(); }
    #endregion
   
    #region Interactable menu buttons
    /// <summary>
    /// Null transforms are ignored, so unassigned HUD slots can be passed in bulk. A transform
    /// without a Button component is only logged.
    /// </summary>
    public void ChangeButtonInteractable(RectTransform buttonTransform, bool isInteractable) {

        if (buttonTransform == null)
        {
            return;
        }
        
        Button button = buttonTransform.gameObject.GetComponent<Button>();

        if ( button != null)
            button.interactable = isInteractable;
        else if ((this as ILoggable).IsLogEnabled())
            (this as ILoggable).Log( "Can't find button: missed or disabled" );
    }


    /// <summary>
    /// Covers every HudElements value. Chat is removed from the generic list and handled by
    /// SetInteractableForChat, so the age check applies to it.
    /// </summary>
    public void SetInteractable(bool interactable)
    {
        List<RectTransform> list = GetAllGameBoardHUDElementsTransforms();
        list.Remove(GetTransformForHudElement(GameWindowState.HudElements.ChatBtn));

        SetInteractableForRectTransformList(list, interactable);
        SetInteractableForChat(interactable);
    }

    /// <summary>
    /// Indexes the map directly, so the element must already be linked or the lookup throws.
    /// </summary>
    public void SetInteractable(GameWindowState.HudElements element, bool interactable)
    {
        ChangeButtonInteractable(_hudElementsTransforms[element], interactable);
    }

    /// <summary>
    /// Same split as the all-elements overload, but chat is only touched when it appears in the
    /// requested list.
    /// </summary>
    public void SetInteractable(List<GameWindowState.HudElements> elements, bool value)
    {
        List<RectTransform> list = GetGameBoardHUDElementsTransforms(elements);
        list.Remove(GetTransformForHudElement(GameWindowState.HudElements.ChatBtn));

        SetInteractableForRectTransformList(list, value);
        if (elements.Contains(GameWindowState.HudElements.ChatBtn))
            SetInteractableForChat(value);
    }

    /// <summary>
    /// Reports activeSelf, so a button whose parent is hidden can still count as active. A missing
    /// transform reports false.
    /// </summary>
    public bool IsActive(GameWindowState.HudElements element)
    {
        RectTransform tr = _hudElementsTransforms[element];
        if (tr != null && tr.gameObject != null)
        {
            return tr.gameObject.activeSelf;
        }

        return false;
    }

    /// <summary>
    /// Chat is shown or hidden through the UIChatButton's own GameObject rather than through the
    /// map entry.
    /// </summary>
    public void SetVisibility(GameWindowState.HudElements element, bool visible)
    {
        if (element == GameWindowState.HudElements.ChatBtn)
        {
            if (ChatButton != null && ChatButton.gameObject != null)
            {
                ChatButton.gameObject.SetActive(visible);
            }
        }
        else 
        {
            RectTransform tr = _hudElementsTransforms[element];
            if (tr != null && tr.gameObject != null)
            {
                tr.gameObject.SetActive(visible);
                // Hiding Play also restores its image scale to one, so the button comes back at
                // normal size.
                if (tr == PlayButton && !visible)
                {
                    ResetPlayButtonAnimationScale();
                }
            }
        }
    }

    public void SetVisibility(List<GameWindowState.HudElements> elements, bool visible)
    {
        foreach(GameWindowState.HudElements item in elements)
        {
            SetVisibility(item, visible);
        }
    }

    /// <summary>
    /// Chat stays disabled for underage users even when value is true: value true with an underage
    /// user gives false.
    /// </summary>
    private void SetInteractableForChat(bool value)
    {
		bool resultValue = value && !Singleton<AgeComplianceManager>.Instance.IsUserUnderage();
        ChangeButtonInteractable(GetTransformForHudElement(GameWindowState.HudElements.ChatBtn), resultValue);
    }

    /// <summary>
    /// Unlike direct indexing, this never throws. Unmapped elements and a missing chat button yield
    /// null.
    /// </summary>
    private RectTransform GetTransformForHudElement(GameWindowState.HudElements element)
    {
        RectTransform result = null;

        if (element == GameWindowState.HudElements.ChatBtn)
        {
            if (ChatButton != null)
            {
                result = ChatButton.RectTransform;
            }
        }
        else if (_hudElementsTransforms.ContainsKey(element))
        {
             result = _hudElementsTransforms[element];
        }


        return result;
    }
    /// <summary>
    /// One entry per enum value, with nulls for unassigned or unmapped elements.
    /// </summary>
    private List<RectTransform> GetAllGameBoardHUDElementsTransforms()
    {
        List<RectTransform> list = new List<RectTransform>();

        foreach(GameWindowState.HudElements item in System.Enum.GetValues(typeof(GameWindowState.HudElements)))
        {
            list.Add(GetTransformForHudElement(item));
        }

        return list;
    }

    private List<RectTransform> GetGameBoardHUDElementsTransforms(List<GameWindowState.HudElements> elements)
    {
        List<RectTransform> list = new List<RectTransform>();

        foreach (GameWindowState.HudElements item in elements)
        {
            list.Add(GetTransformForHudElement(item));
        }

        return list;
    }

    private void SetInteractableForRectTransformList(List<RectTransform> transformList, bool interactable)
    {
        foreach(RectTransform item in transformList)
        {
            ChangeButtonInteractable(item, interactable);
        }
    }

    public void ResetPlayButtonAnimationScale() {
        PlayButtonImageRect.localScale = Vector3.one;
    }


    #endregion

    #region New Game UI

    public void OnBackPressed()
    {
        GameView.OnBackPressed();
    }

    public void OnPlayPressed()
    {
        GameView.OnPlayPressed();
    }

    public void OnPassPressed()
    {
        GameView.OnPassPressed();
    }

    public void OnShufflePressed()
    {
        GameView.OnShufflePressed();
        // Tracking runs after the view has handled the shuffle and reads the current match's ID
        // from the session manager.
        RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_PLAYER_SHUFFLE_USE_INFO, Singleton<MatchSessionManager>.Instance.CurrentMatch.MatchID);
    }

    public void OnRecallPressed()
    {
        GameView.OnRecallPressed();
    }

    public void OnExchangePressed()
    {
        GameView.OnExchangePressed();
    }

    public void OnDictionaryPressed()
    {
        GameView.OnDictionaryPressed();
    }

    public void OnChatPressed()
    {
        GameView.OnChatPressed();
    }

    public void OnTeacherPressed()
    {
        GameView.OnTeacherPressed();
    }

    public void OnPlayBestWordPressed()
    {
        GameView.OnPlayBestWordPressed();
    }

    public void OnLeavePressed()
    {
        GameView.OnLeavePressed();
    }

    public void OnForfeitPressed()
    {
        GameView.OnForfeitPressed();
    }

    public void OnNextPressed()
    {
        GameView.OnNextPressed();
    }

    public void OnForceForfeitPressed()
    {
        GameView.OnForceForfeitPressed();
    }

    public void OnNudgePressed()
    {
        GameView.OnNudgePressed();
    }

    /// <summary>
    /// Every running skippable animation is skipped in one press. Because || short-circuits, the
    /// view is asked only when none was running. Returns whether anything used the skip.
    /// </summary>
    public bool HandleSkip() {
        bool skipped = false;
        foreach( ISkippableAnimation anim in _skippableAnimations ) {
            if ( anim != null && anim.IsAnimationGoing ) {
                anim.SkipAnimation();
                skipped = true;
            }
        }

        return skipped || GameView.OnSkipPressed();
    }

    /// <summary>
    /// UI callback wrapper that discards HandleSkip's result.
    /// </summary>
    public void OnSkipPressed() {
        HandleSkip();
    }

    public void OnEventChallengeButtonPressed()
    {
        GameView.OnEventChallengeButtonPressed();
    }
    #endregion

    /// <summary>
    /// Calls Jump(2.25f) on the animation before the base appear logic runs, then disables it. That
    /// also makes PlayerInfoInAnimation report false until the component is re-enabled.
    /// </summary>
    public override void OnAppearWithBoolParam(string paramName)
    {
        Animation.Jump(2.25f);
        base.OnAppearWithBoolParam(paramName);
        Animation.enabled = false;
    }
}
