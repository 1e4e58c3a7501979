/*
 * Drives a chat dialog: it puts message widgets into a scrolling container, turns typed emoticon
 * codes into single characters, and passes sends and mute requests to an IChatDlgView. Awake
 * builds the emoticon table before Start fills the paged grid from it, and AddMessage uses the
 * same table to replace codes in incoming text. LateUpdate watches the on-screen keyboard and
 * keeps at most one AdjustTimeOut coroutine running, tracked in _adjustCoroutine, which resizes a
 * placeholder and the emoticon panel; on Android it reads the keyboard height through the Java
 * bridge. Many layout changes end by starting ScrollToLastMessage, which waits a frame before
 * pinning the scroll to the bottom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game;
using Network;
using UnityEngine;
using UnityEngine.UI;
using Widgets;
using cyteria.bellevo.framework;

public class ChatDlgHandler : BaseViewHandler, ILoggable
{
    /// <summary>
    /// Returns the test view when Awake created one; otherwise it casts the base View, which yields
    /// null if View does not implement IChatDlgView.
    /// </summary>
    private IChatDlgView ChatView
    {
        get { return _chatView ?? View as IChatDlgView; }
    }
    public RectTransform MessageContainer;
    public ScrollRect MessageScroll;
    public NonHideableInputField MessageInput;
    public GameObject EmoticonsPanel;
    public GameObject InputPanel;
    public GameObject InactivePanel;
    public PagedGrid PageGrid;

    public RectTransform Header;
    public RectTransform Body;
    public GameObject KeyboardPlaceholder;
    /// <summary>
    /// Preferred height of the emoticon panel; while the view is shrunk for the keyboard it is
    /// capped by the height of the panel's parent.
    /// </summary>
    public float EmoticonsPanelNormal = 300f;

    public GameObject MuteButton;
    public GameObject UnmuteButton;

    public RectTransform HorizontalResizer;
    /// <summary>
    /// SetSlim switches HorizontalResizer between MessageWidth and MessageWidthSlim.
    /// </summary>
    public float MessageWidth;
    public float MessageWidthSlim;

    /// <summary>
    /// Widgets in the order they were added; RemoveAllMessages destroys them and empties the list.
    /// </summary>
    private List<ChatMessage> _messageWidgets = new List<ChatMessage>();
    /// <summary>
    /// Maps each typed code to the single character that replaces it in message text and labels its
    /// grid element.
    /// </summary>
    private Dictionary<string, char> _emoticonsStrings = new Dictionary<string, char>();
    /// <summary>
    /// Holds the input text captured in OnHide; ForceMute(false) puts it back, and ClearInput
    /// empties it.
    /// </summary>
    private string _savedText = string.Empty;
    /// <summary>
    /// Written only by ForceMute; the Muted getter reads it.
    /// </summary>
    private bool _muted;
    private bool _shown;
    [SerializeField]
    private bool _editorShrinkKeyboard;
    /// <summary>
    /// True while the layout is adjusted for a visible keyboard; LateUpdate flips it when
    /// visibility changes, and OnOrientationChanged resets it.
    /// </summary>
    private bool _shrinkedByKeyboard;
    /// <summary>
    /// Handle of the running AdjustTimeOut, kept so LateUpdate can stop it before starting another;
    /// the coroutine clears it when it ends.
    /// </summary>
    private Coroutine _adjustCoroutine;
    /// <summary>
    /// Set when an iOS touch outside the dialog dismissed the keyboard, so that the submit which
    /// follows is not sent.
    /// </summary>
    private bool _keyboardWasDismissed;

    /// <summary>
    /// InitIcons gives each emoticon the next consecutive character, starting here.
    /// </summary>
    private const char FirstEmoID = '\u1F54';
    private const string messagePrefabName = "Prefabs/UI/Widgets/ChatMessage";

    private void Awake()
    {
        // AddMessage clones this prefab for every message.
        _messagePrefab = Resources.Load(messagePrefabName) as GameObject;
        var scene = Application.loadedLevelName;
        // Runs in Awake so the table is full before Start hands it to the grid and before any
        // AddMessage.
        InitIcons();
        // In the "ChatTest" scene a local view takes the place of View, so submitted text comes
        // straight back as messages.
        if (scene == "ChatTest")
        {
            var testChatDlgView = new TestChatDlgView();
            testChatDlgView.Handler = this;
            _chatView = testChatDlgView;
        }
    }

    public override void Open()
    {
        // The animation parameters must be set before base.Open uses them.
        SetOpenAnimParam(new AnimationParameter("SlideIn", true));
        SetCloseAnimParam(new AnimationParameter("SlideOut", true));
        base.Open();
    }

    public override void OnShow()
    {
        base.OnShow();
        _shown = true;
        StartCoroutine(ScrollToLastMessage());
    }

    public void SetSlim(bool value)
    {
        // For example, passing true gives the resizer the width MessageWidthSlim; the scroll
        // afterwards keeps the newest message in view under the new wrapping.
        HorizontalResizer.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value ? MessageWidthSlim : MessageWidth);
        StartCoroutine(ScrollToLastMessage());
    }

    public void OnOrientationChanged()
    {
        // After the reset, the next LateUpdate treats a still-visible keyboard as a fresh shrink
        // and recomputes the layout for the new orientation.
        _shrinkedByKeyboard = false;
        // Coroutines cannot be started on an inactive object, so an inactive dialog skips the
        // rebuild; OnEnable will run it later.
        if (gameObject.activeSelf)
        {
            StartCoroutine(ReconstructDelayed());
        }
    }

    private void OnEnable()
    {
        StartCoroutine(ReconstructDelayed());
    }

    public void ClearInput()
    {
        _savedText = string.Empty;
    }

    private void ReconstructPagedGrid()
    {
        PageGrid.ReconstructPanels();
    }

    private IEnumerator ReconstructDelayed()
    {
        // Waits one frame so the layout has sized the grid before its pages are rebuilt.
        yield return null;
        ReconstructPagedGrid();
    }

    public override void OnHide()
    {
        base.OnHide();
        _shown = false;
        // Keeps the typed text so a later unmute can put it back.
        _savedText = MessageInput.text;
        MessageInput.ForceDeselect();
    }

    private void Start()
    {
        // Limits the touch keyboard to ASCII, which covers the emoticon codes matched by
        // InitIcons.
        MessageInput.keyboardType = TouchScreenKeyboardType.ASCIICapable;
        AddEmoticons();

        StartCoroutine(ReconstructDelayed());
    }

    private void AddEmoticons()
    {
        foreach (var emoticonString in _emoticonsStrings)
        {
            PageGrid.AddElement(emoticonString.Value, emoticonString.Key);
        }
    }

    public void MutePressed()
    {
        // The button stays disabled until SetButtonsInteractable enables both again.
        Muted = true;
        MuteButton.GetComponent<Button>().interactable = false;
    }

    public void UnmutePressed()
    {
        Muted = false;
        UnmuteButton.GetComponent<Button>().interactable = false;
    }

    public bool Muted
    {
        get { return _muted; }
        set
        {
            // The setter only forwards the request to the view; _muted and the buttons change when
            // ForceMute is called.
            ChatView.ChangeMuteStatus(value);
        }
    }

    public float Scale
    {
        // Scale is applied uniformly, so reading the Header x component is enough.
        get { return Header.localScale.x; }
        set
        {
            Header.localScale = new Vector3(value, value, value);
            Body.localScale = new Vector3(value, value, value);
        }
    }

    public void SetButtonsInteractable()
    {
        MuteButton.GetComponent<Button>().interactable = true;
        UnmuteButton.GetComponent<Button>().interactable = true;
    }

    /// <summary>
    /// Shows only the button for the opposite action: when muted, UnmuteButton is visible.
    /// </summary>
    public void ForceMute(bool muted)
    {
        MuteButton.SetActive(!muted);
        UnmuteButton.SetActive(muted);
        _muted = muted;

        // Without an InactivePanel only the buttons and flag change, and the input is left as it
        // is.
        if (InactivePanel != null)
        {
            InactivePanel.SetActive(muted);
            if (muted)
            {
                // Both the field and its text component are cleared so the shown label updates at
                // once.
                MessageInput.text = string.Empty;
                MessageInput.textComponent.text = string.Empty;
            }
            else
            {
                // Restores what OnHide saved; after ClearInput this is empty.
                MessageInput.text = _savedText;
                MessageInput.textComponent.text = _savedText;
            }
            MessageInput.enabled = !muted;
            MessageInput.ForceDeselect();

        }
    }
    public void ToggleShown()
    {
        Shown = !Shown;
    }

    public bool Shown
    {
        get { return _shown; }
        set
        {
            // Scrolling happens only when the dialog becomes shown; hiding just records the flag.
            _shown = value;
            if (_shown)
            {
                StartCoroutine(ScrollToLastMessage());
            }
        }
    }

    public void OnExit()
    {
        Close();
    }

    public void OnSwipeRight()
    {
        (View as ChatDlgView).OnSwipeRight();
    }

    /// <summary>
    /// Recomputes the layout after the keyboard appears or goes away. Only on Android while shrunk
    /// does it wait for a stable keyboard height and size the placeholder; every other case sets
    /// the placeholder to zero. It then resizes the emoticon panel, rebuilds the grid when the
    /// height changed, and scrolls to the newest message.
    /// </summary>
    private IEnumerator AdjustTimeOut()
    {
        var placeholderHeight = 0f;
        var keyboardHeight = -1f;
        float oldKeyboardHeight = -1f;
        // False only on Android while shrunk; then the emoticon panel is hidden and the input
        // panel made fully transparent.
        bool uiInputActive = !_shrinkedByKeyboard || !Game.DefineConstants.IsAndroid;
        if (_shrinkedByKeyboard && Game.DefineConstants.IsAndroid)
        {
            const double eps = 0.05;
            const float minKeyboardHeight = 100f;
            // Polls once per frame until the height is at least 100 and within 0.05 of the
            // previous reading; starting at -1 forces at least two reads. For example, readings 0,
            // 400, 612, 612 stop at the second 612.
            do
            {
                oldKeyboardHeight = keyboardHeight;
                yield return null;
                keyboardHeight = KeyboardHeight();
            } while (keyboardHeight < minKeyboardHeight || Math.Abs(oldKeyboardHeight - keyboardHeight) > eps);
            // The part of the keyboard below the chat rect is subtracted and the rest converted
            // into body units: keyboard 600, offset 100, scale 0.5 gives 1000.
            placeholderHeight = (keyboardHeight - BottomWindowOffset) / Body.localScale.y;
        }
        KeyboardPlaceholder.GetComponent<LayoutElement>().preferredHeight = placeholderHeight;
        
        if (Game.DefineConstants.IsAndroid)
        {
            EmoticonsPanel.gameObject.SetActive(uiInputActive);
            var group = InputPanel.GetComponent<CanvasGroup>();
            group.alpha = uiInputActive ? 1.0f : 0.0f;
        }

        var emoticon = EmoticonsPanel.GetComponent<LayoutElement>();
        // Waits a frame so the parent rect reflects the new placeholder before its height is read.
        yield return null;
        if (uiInputActive)
        {
            var mainPanelTransform = EmoticonsPanel.transform.parent as RectTransform;
            // With a normal height of 300 and a parent 220 high while shrunk, the panel gets 220.
            var newPrefferedHeight = _shrinkedByKeyboard ? Math.Min(EmoticonsPanelNormal, mainPanelTransform.rect.height) : EmoticonsPanelNormal;
            // Changes of half a unit or less leave the panel alone and skip the rebuild.
            if (Math.Abs(emoticon.preferredHeight - newPrefferedHeight) > 0.5)
            {
                emoticon.preferredHeight = newPrefferedHeight;

                // Lets the new preferred height take effect before the grid rebuilds its pages.
                yield return null;
                ReconstructPagedGrid();
            }
        }

        ScrollToLastMessageDelayed();
        RefreshViewTransform(EmoticonsPanel.transform);
        _adjustCoroutine = null;
    }

    private void ScrollToLastMessageDelayed()
    {
        StartCoroutine(ScrollToLastMessage());
    }

    private bool ShouldShrinkView()
    {
        // Both checks fire only on a change, so LateUpdate does not restart the adjustment every
        // frame.
        return TouchScreenKeyboard.visible && !_shrinkedByKeyboard;
    }

    private bool ShouldExpandView()
    {
        return !TouchScreenKeyboard.visible && _shrinkedByKeyboard;
    }


    private float ConvertHeightFromScreen(float height)
    {
        var canvasScaler = gameObject.GetComponentInParent<CanvasScaler>();
        float result = 0f;
        if (canvasScaler != null)
        {
             // Portrait scales by reference width over camera pixel width, landscape by heights:
             // reference width 1080 on a 540-pixel camera gives 2, so 300 pixels become 600.
             // Without a CanvasScaler the result is 0.
             float coef = Singleton<DisplayManager>.Instance.IsPortrait ? (canvasScaler.referenceResolution.x/Camera.main.pixelWidth) : (canvasScaler.referenceResolution.y/Camera.main.pixelHeight);
             result = height * coef;
        }
            
        return result;
    }

    private float KeyboardHeight()
    {
        // Calls through the Android Java bridge: the screen height minus the visible display frame
        // height is the number of pixels the keyboard covers.
        using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject view = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity").GetStatic<AndroidJavaObject>("unityPlayer").Call<AndroidJavaObject>("getView");
            using (AndroidJavaObject rect = new AndroidJavaObject("android.graphics.Rect"))
            {
                view.Call("getWindowVisibleDisplayFrame", rect);
                // For example, a 1920 screen with a 1200 visible frame yields 720 pixels before
                // conversion.
                var height = Screen.height - rect.Call<int>("height");
                return ConvertHeightFromScreen(height);
            }
        }
    }

    private float BottomWindowOffset
    {
        get
        {
            // Canvas height minus the chat rect height, such as 1920 - 1700 = 220; it is 0 when
            // there is no parent canvas.
            var parentCanvas = gameObject.GetComponentInParent<Canvas>();
            float result = 0f;
            if (parentCanvas != null)
            {
                
                var parentCanvasRect = parentCanvas.GetComponent<RectTransform>(). rect;
                var chatRect = (transform as RectTransform).rect;
                var parentHeight = parentCanvasRect.height;
                result = parentHeight - chatRect.height;
            }
            
            return result;
        }
    }

    public IEnumerator ScrollToLastMessage()
    {
        // Waits a frame so the content size includes new widgets; a normalized position of 0 is
        // the bottom.
        yield return null;
        MessageScroll.verticalNormalizedPosition = 0f;
    }

    private void LateUpdate()
    {
        if (ShouldShrinkView())
        {
            _shrinkedByKeyboard = true;
            // Stopping the running adjustment first keeps two coroutines from writing the same
            // layout values.
            if (_adjustCoroutine != null)
            {
                StopCoroutine(_adjustCoroutine);
            }
            _adjustCoroutine = StartCoroutine(AdjustTimeOut());
        }
        else if (ShouldExpandView())
        {
            _shrinkedByKeyboard = false;
            if (_adjustCoroutine != null)
            {
                StopCoroutine(_adjustCoroutine);
            }
            _adjustCoroutine = StartCoroutine(AdjustTimeOut());
        }
    }

    private void Update()
    {
        // On iOS with the keyboard up, a touch that begins outside the dialog's screen rect
        // deselects the input and marks the dismissal.
        if (DefineConstants.IsIOS && TouchScreenKeyboard.visible && _shown)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                var touch = Input.GetTouch(i);
                if (touch.phase == TouchPhase.Began)
                {
                    var r = RectTransformExtensions.GetScreenRect(GetComponent<RectTransform>());
                    if (!r.Contains(touch.position))
                    {
                        _keyboardWasDismissed = true;
                        MessageInput.ForceDeselect();
                        break;
                    }
                }
            }
        }
    }

    private GameObject _messagePrefab;
    private IChatDlgView _chatView;

    public int MessagesCount { get { return _messageWidgets.Count; } }

    public void AddMessage(ChatMessage.ChatMessageInfo messageInfo)
    {
        foreach (var emoticonString in _emoticonsStrings)
        {
            // Each code is replaced in turn in the text already changed by earlier codes, and
            // SetText stores the result every time.
            var s = messageInfo.Text.Replace(emoticonString.Key, emoticonString.Value.ToString());
            messageInfo.SetText(s);
        }

        var messageWidgetGO = GameObject.Instantiate(_messagePrefab);
        // Passing false keeps the prefab's local layout values, not its world position.
        messageWidgetGO.GetComponent<RectTransform>().SetParent(MessageContainer.GetComponent<RectTransform>(), false);

        var messageWidget = messageWidgetGO.GetComponent<ChatMessage>();
        messageWidget.SetMessageInfo(messageInfo);

        _messageWidgets.Add(messageWidget);
        // When shown it waits a frame for layout; when hidden it sets the bottom position at once.
        if (_shown)
        {
            StartCoroutine(ScrollToLastMessage());
        }
        else
        {
            MessageScroll.verticalNormalizedPosition = 0f;
        }
    }

    public void RemoveAllMessages()
    {
        foreach (var messageWidget in _messageWidgets)
        {
            GameObject.Destroy(messageWidget.gameObject);
        }
        _messageWidgets.Clear();
    }

    public void OnTextChanged(string text)
    {
    }

    public void OnEndDrag()
    {
    }

    public void OnSend()
    {
        // Both the field and its shown text must be non-empty; the input is cleared and deselected
        // even when nothing is sent.
        if (!string.IsNullOrEmpty(MessageInput.text) && !string.IsNullOrEmpty(MessageInput.textComponent.text))
        {
            ChatView.OnTextSubmitted(MessageInput.text);
        }

        MessageInput.text = string.Empty;
        MessageInput.textComponent.text = string.Empty;

        MessageInput.ForceDeselect();
    }

    public void OnTextSubmitted(string text)
    {
        // Submit sends only off Android, while shown, and when the keyboard was not dismissed by
        // an outside touch; the flag is then reset for the next submit.
        if (!DefineConstants.IsAndroid && _shown && !_keyboardWasDismissed)
            OnSend();
        _keyboardWasDismissed = false;
    }

    public void EmoticonSelected(string stringRepresentation)
    {
        // Appends the code text, not its character; AddMessage turns it into the character when
        // the message is shown.
        MessageInput.text = MessageInput.text + stringRepresentation;
        MoveTextEndDelayed(MessageInput);
    }

    private bool EmoticonsVisible
    {
        get { return EmoticonsPanel.activeSelf; }
        set
        {
            // The scroll starts first but runs a frame later, after the panel has been shown or
            // hidden.
            StartCoroutine(ScrollToLastMessage());
            EmoticonsPanel.SetActive(value);
        }
    }

    public void ToggleEmoticonsPanel()
    {
        EmoticonsVisible = !EmoticonsVisible;
    }

    private void InitIcons()
    {
        // Post-increment gives ":D" FirstEmoID, ":)" the next character, and so on; Dictionary.Add
        // throws if a code is repeated.
        char curEmo = FirstEmoID;

        _emoticonsStrings.Add(":D", curEmo++);
        _emoticonsStrings.Add(":)", curEmo++);
        _emoticonsStrings.Add("XD", curEmo++);
        _emoticonsStrings.Add("(>.<)", curEmo++);
        _emoticonsStrings.Add(";-)", curEmo++);
        _emoticonsStrings.Add(":-*", curEmo++);
        _emoticonsStrings.Add(":-X", curEmo++);
        _emoticonsStrings.Add("(:-E)", curEmo++);
        _emoticonsStrings.Add(":P", curEmo++);
        _emoticonsStrings.Add("(/:()", curEmo++);
        _emoticonsStrings.Add("^o)", curEmo++);
        _emoticonsStrings.Add("(X()", curEmo++);
        _emoticonsStrings.Add("*-)", curEmo++);
        _emoticonsStrings.Add(":-(", curEmo++);
        _emoticonsStrings.Add(":'(", curEmo++);
        _emoticonsStrings.Add("(:.-)", curEmo++);
        _emoticonsStrings.Add("(^^)", curEmo++);
        _emoticonsStrings.Add("(>;->)", curEmo++);
        _emoticonsStrings.Add("(]:-[)", curEmo++);
        _emoticonsStrings.Add("(:-)", curEmo++);
        _emoticonsStrings.Add("(:\")", curEmo++);
        _emoticonsStrings.Add(":@", curEmo++);
        _emoticonsStrings.Add("(*_*)", curEmo++);
        _emoticonsStrings.Add("(<:-0)", curEmo++);
        _emoticonsStrings.Add("(_)", curEmo++);
        _emoticonsStrings.Add("(+0()", curEmo++);
        _emoticonsStrings.Add(":-O", curEmo++);
        _emoticonsStrings.Add("(:-{)", curEmo++);
        _emoticonsStrings.Add("(#1)", curEmo++);
        _emoticonsStrings.Add("(_E=mc2_)", curEmo++);
        _emoticonsStrings.Add("(QK)", curEmo++);
        _emoticonsStrings.Add("(*<|:-{)})", curEmo++);
        _emoticonsStrings.Add("(VK)", curEmo++);
        _emoticonsStrings.Add("(P-()", curEmo++);
        _emoticonsStrings.Add("(SPY)", curEmo++);
        _emoticonsStrings.Add("(@_@)", curEmo++);
        _emoticonsStrings.Add("(]:->)", curEmo++);
        _emoticonsStrings.Add("(\\VVV/)", curEmo++);
        _emoticonsStrings.Add("(F(x_x)F)", curEmo++);
        _emoticonsStrings.Add("(A)", curEmo++);
        _emoticonsStrings.Add("(B)", curEmo++);
        _emoticonsStrings.Add("(C)", curEmo++);
        _emoticonsStrings.Add("(D)", curEmo++);
        _emoticonsStrings.Add("(E)", curEmo++);
        _emoticonsStrings.Add("(F)", curEmo++);
        _emoticonsStrings.Add("(G)", curEmo++);
        _emoticonsStrings.Add("(H)", curEmo++);
        _emoticonsStrings.Add("(I)", curEmo++);
        _emoticonsStrings.Add("(J)", curEmo++);
        _emoticonsStrings.Add("(K)", curEmo++);
        _emoticonsStrings.Add("(L)", curEmo++);
        _emoticonsStrings.Add("(M)", curEmo++);
        _emoticonsStrings.Add("(N)", curEmo++);
        _emoticonsStrings.Add("(O)", curEmo++);
        _emoticonsStrings.Add("(P)", curEmo++);
        _emoticonsStrings.Add("(Q)", curEmo++);
        _emoticonsStrings.Add("(R)", curEmo++);
        _emoticonsStrings.Add("(S)", curEmo++);
        _emoticonsStrings.Add("(T)", curEmo++);
        _emoticonsStrings.Add("(U)", curEmo++);
        _emoticonsStrings.Add("(V)", curEmo++);
        _emoticonsStrings.Add("(W)", curEmo++);
        _emoticonsStrings.Add("(X)", curEmo++);
        _emoticonsStrings.Add("(Y)", curEmo++);
        _emoticonsStrings.Add("(Z)", curEmo++);
        _emoticonsStrings.Add("( )", curEmo++);
        _emoticonsStrings.Add("(wr)", curEmo++);
        _emoticonsStrings.Add("(lr)", curEmo++);
        _emoticonsStrings.Add("(<3)", curEmo++);
        _emoticonsStrings.Add("(</3)", curEmo++);
        _emoticonsStrings.Add("(Fl)", curEmo++);
        _emoticonsStrings.Add("(Rb)", curEmo++);
        _emoticonsStrings.Add("(^:^)", curEmo++);
        _emoticonsStrings.Add("(<(\")>)", curEmo++);
        _emoticonsStrings.Add("(*<<<<=)", curEmo++);
        _emoticonsStrings.Add("(Ha)", curEmo++);
        _emoticonsStrings.Add("(cp)", curEmo++);
        _emoticonsStrings.Add("(bu)", curEmo++);
        _emoticonsStrings.Add("(cl)", curEmo++);
        _emoticonsStrings.Add("(ap)", curEmo++);
        _emoticonsStrings.Add("(au)", curEmo++);
    }

    private class TestChatDlgView : IChatDlgView
    {
        public ChatDlgHandler Handler;

        private bool _userMessage;

        public void ChangeMuteStatus(bool mute)
        {
        }

        public void OnTextSubmitted(string text)
        {
            // Needs a logged-in main client for the name and picture.
            var user = Singleton<NetworkClient>.Instance.MainLoggedInClient.LoggedUser;
            var messageInfo = new ChatMessage.ChatMessageInfo(user.DisplayName, text, DateTime.UtcNow.ToString(),
                user.ProfilePictureUrl, _userMessage ? ChatMessage.ChatMessageLayout.TextAfterIcon : ChatMessage.ChatMessageLayout.IconAfterText);
            Handler.AddMessage(messageInfo);
            // Alternates the layout: the first message uses IconAfterText, the next TextAfterIcon.
            _userMessage = !_userMessage;
        }
    }
}
