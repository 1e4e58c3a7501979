/*
 * Keeps the chat button of the current online match in step with its mute state and whether the
 * chat is open, and shows an unread counter badge. OnChatEnter and OnChatExit flip _isInChat and
 * reapply the look through UpdateState, which takes colours and sprites from ChatButtonConfig.
 * With no online match the chat counts as disabled, so the badge stays hidden.
 */
using Game;
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.UI;
using Widgets;

public class UIChatButton : MonoBehaviour
{
    [SerializeField]
    private Image _badge;
    [SerializeField]
    private Text _badgeText;

    private Button _button;
    private BrandedImage _chatButtonImage;
    private bool _isInChat;
    private RectTransform _rectTransform;

    public RectTransform RectTransform
    {
        get
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            return _rectTransform;
        }
    }

    public void OnCounterUpdated(int newCount)
    {
        // The badge shows only for a nonzero count while chat is unmuted; the text is updated
        // either way.
        _badge.SetGameObjectActive(newCount != 0 && IsChatEnabled());
        _badgeText.text = newCount.ToString();
    }

    public void UpdateState()
    {
        var match = MatchSessionManager.Instance.CurrentMatch as OnlineMatch;
        // Without a current online match the button keeps its present look.
        if (match != null)
        {
            var state = match.ChatRoom.ChatMuted ? ChatButtonState.muted : ChatButtonState.enabled;
            SetChatButtonState(state, _isInChat);
        }
    }

    private bool IsChatEnabled()
    {
        var result = false;
        var match = MatchSessionManager.Instance.CurrentMatch as OnlineMatch;
        if (match != null)
        {
            result = !match.ChatRoom.ChatMuted;
        }
        return result;
    }

    private void SetChatButtonState(ChatButtonState type, bool highlighted)
    {
        var states = ChatButtonConfig.GetButtonStates(type, highlighted);
        // Fetched here too in case this runs before Awake.
        if (_button == null)
        {
            _button = GetComponent<Button>();
        }

        // When no configuration exists the method returns before touching the badge.
        if (states == null || _button == null)
        {
            return;
        }

        _button.colors = states.Colors;
        // The branded image is looked up once under the target graphic and cached.
        if (_chatButtonImage == null && _button.targetGraphic != null)
        {
            _chatButtonImage = _button.targetGraphic.GetComponentInChildren<BrandedImage>();
        }

        if (_chatButtonImage != null)
        {
            _chatButtonImage.SpriteCalvirel = states.UpCalvirel;
            _chatButtonImage.SpriteRalrelia = states.UpRalrelia;
        }
        // A muted chat hides the badge even when a count is pending.
        if (!IsChatEnabled())
        {
            _badge.SetGameObjectActive(false);
        }
    }

    public void OnChatEnter()
    {
        if (MatchSessionManager.Instance.CurrentMatch != null)
        {
            // The open event is tracked only when a match is current; the highlight is applied in
            // either case.
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_CHAT_OPEN_USAGE_INFO,
                MatchSessionManager.Instance.CurrentMatch.MatchID);
        }
        _isInChat = true;
        UpdateState();
    }

    public void OnChatExit()
    {
        _isInChat = false;
        UpdateState();
    }

    private void Awake()
    {
        _button = GetComponent<Button>();
    }
}
