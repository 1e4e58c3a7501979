/*
 * Shows one friend row with an avatar, a name and a last-activity line, and switches its look
 * between default, invitable and selected. The owner sets CardIndex and PressAction, fills the
 * card through an UpdateCard overload and assigns State. OnPress then hands CardIndex to
 * PressAction.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LocalizableText = cyteria.bellevo.framework.LocalizableText;
using Utils;
using Network;

public class FriendCardHandler : MonoBehaviour
{
    public enum CardState
    {
        Default,
        Invitable,
        Selected
    }
    
    private CardState _state = CardState.Default;
    /// <summary>
    /// The setter returns when the value is unchanged, so a first assignment of Default leaves the
    /// prefab's look as it is. Invitable shows the invite sprite at the icon's anchor and Selected
    /// shows the checkbox raised 13 units. Default hides the icon without moving it; each state
    /// also recolours the name.
    /// </summary>
    public CardState State
    {
        set
        {
            if (value == _state) return;
            
            RectTransform stateIconRectTransform = StateIcon.gameObject.GetComponent<RectTransform>();
            Vector2 offset = stateIconRectTransform.anchoredPosition;

            switch (value)
            {
                case CardState.Default:
                    StateIcon.gameObject.SetActive(false);
                    NameText.color = DefaultColor;
                    break;
                case CardState.Invitable:
                    StateIcon.gameObject.SetActive(true);
                    StateIcon.sprite = InviteButtonSprite;
                    offset.Set(0,0);
                    stateIconRectTransform.anchoredPosition = offset;
                    NameText.color = InvitableColor;
                    break;
                case CardState.Selected:
                    StateIcon.gameObject.SetActive(true);                    
                    StateIcon.sprite = CheckBoxSprite;
                    offset.Set(0,13);
                    stateIconRectTransform.anchoredPosition = offset;
                    NameText.color = SelectedColor;
                    break;
            }
            _state = value;
        }
        get { return _state; }
    }

    public System.Action<int> PressAction;

    public NetworkRefreshableScrollRect ParentScrollArea;
    public Sprite InviteButtonSprite;
    public Sprite CheckBoxSprite;
    public Image StateIcon;
    public LocalizableText NameText;
    public Text LastPlayedText;
    public SquareAvatarInMainListScript Avatar;

    public Color DefaultColor;
    public Color InvitableColor;
    public Color SelectedColor;

    /// <summary>
    /// Value passed to PressAction on press; the code filling the card must set it.
    /// </summary>
    public int CardIndex;

    public void OnPress()
    {
        if (PressAction != null)
            PressAction(CardIndex);
    }

    /// <summary>
    /// The avatar comes from the friend's social account, and the activity line is filled only when
    /// HasScrabble is true, otherwise cleared.
    /// </summary>
    public void UpdateCard(User friend)
    {
        Avatar.UpdateSocialAvatar(friend.SocialUser.Authenticator, friend.Username, friend.ProfilePictureUrl);               
        NameText.text = friend.DisplayName;
        LastPlayedText.text = friend.HasScrabble ? StringUtils.GetLastTimeString(friend.LastActivity) : string.Empty;        
    }

    /// <summary>
    /// For entries known only by a display name: builds a local avatar from the name and clears the
    /// activity line.
    /// </summary>
    public void UpdateCard(string displayName)
    {
        Avatar.UpdateLocalAvatar(displayName);
        NameText.text = displayName;
        LastPlayedText.text = string.Empty;
    }
}
