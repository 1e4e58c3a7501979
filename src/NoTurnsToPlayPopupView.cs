/*
 * Shows a scrollable popup with one card per suggested user from the network contacts list,
 * followed by one card with no user. Each card's play button closes the popup and reports the
 * choice through OnPlay. The card prefab and scroll area come from the handler, so the handler
 * must be attached before OnCreate builds the cards. Two UI signals also close the popup; their
 * listeners are added in OnCreate and removed in OnDestroy. Closing by button or back key calls
 * OnBack when no match is current.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;
using Network;
using Game;
using cyteria.bellevo.framework;
using UnityEngine.UI;

public class NoTurnsToPlayPopupView : ResizablePopupView
{
    public override string PrefabName
    {
        get { return "Popup/NoTurnsToPlayPopup"; }
    }

    private NoTurnsToPlayPopupHandler Handler
    {
        get { return ViewHandler as NoTurnsToPlayPopupHandler; }
    }

    /// <summary>
    /// Receives a one-element list holding the chosen user, or null when the card without a user
    /// was pressed.
    /// </summary>
    public System.Action<List<User>> OnPlay;

    public override void OnCreate()
    {
        Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener(ClosePopup);
        Singleton<UISignals>.Instance.GameWindowStateAttached.AddListener(ClosePopup);
        CreateCards();
        base.OnCreate();
    }

    public override void OnDestroy()
    {
        Singleton<UISignals>.Instance.CloseAvailablePopups.RemoveListener(ClosePopup);
        Singleton<UISignals>.Instance.GameWindowStateAttached.RemoveListener(ClosePopup);
        base.OnDestroy();
    }

    private void ClosePopup()
    {
        Close();
    }

    /// <summary>
    /// Instantiates the handler's Card prefab, localizes its strings and parents it without keeping
    /// its world position. It returns early, before the play button is wired, if the card is not a
    /// RectTransform or lacks its Name or avatar image child. A null friend gets a local avatar
    /// with a localized label instead of a name.
    /// </summary>
    private void AddCard(RectTransform parent, User friend)
    {
        GameObject cardGameObject = UnityEngine.Object.Instantiate(Handler.Card) as GameObject;
        StringManager.Instance.LoadGameObjectStrings(cardGameObject);
        RectTransform cardTransform = cardGameObject.transform as RectTransform;
        if (cardTransform == null)
        {
            return;
        }
        cardTransform.SetParent(parent, false);
        Transform nameTransform = cardTransform.Find("Name");
        Transform avatarLabelTransform = cardTransform.Find("AvatarArea/Avatar/Image");
        if (nameTransform == null || avatarLabelTransform == null)
        {
            return;
        }
        Text name = nameTransform.GetComponent<Text>();
        SquareAvatarInMainListScript avatar = avatarLabelTransform.GetComponent<SquareAvatarInMainListScript>();
        if (friend != null)
        {
            if (name != null)
            {
                name.text = friend.DisplayName;
            }
            if (avatar != null)
            {
                avatar.UpdateSocialAvatar(friend.SocialUser.Authenticator, friend.Username, friend.ProfilePictureUrl);
            }
        }
        else if (avatar != null)
        {
            avatar.UpdateLocalAvatar(StringManager.Instance.Localize("GSCNPP_BTN_NONXTGM_GSTGM_STRID"));
        }
        User opponent = friend;
        cardTransform.Find("PlayButton").GetComponent<Button>().onClick.AddListener(() =>
            OnPlayButton(opponent)
        );
    }

    private void CreateCards()
    {
        RectTransform contentTransform = Handler.ResizableScrollArea.content.GetComponent<RectTransform>();

        var contactsList = Singleton<NetworkClient>.Instance.ContactsList;
        if (contactsList != null)
        {
            var suggestedUsers = contactsList.SuggestedUsers;
            if (suggestedUsers != null && !suggestedUsers.Empty())
            {
                foreach (User suggested in suggestedUsers)
                {
                    AddCard(contentTransform, suggested);
                }
            }
        }
        // The card without a user is always appended last, so the list holds at least this one
        // card even when there are no suggestions.
        AddCard(contentTransform, null);
    }

    /// <summary>
    /// Closes first. When OnPlay is set, not connected and with no current match, OnBack runs
    /// before OnPlay is invoked. With no OnPlay, only the close happens.
    /// </summary>
    void OnPlayButton(User friend)
    {
        Handler.Close();
        if (OnPlay != null)
        {
            if (!NetworkState.IsConnectedToMayhem() && Singleton<MatchSessionManager>.Instance.CurrentMatch == null)
            {
                OnBack();
            }
            OnPlay(friend != null ? new List<User>() { friend } : null);
        }
    }

    public void OnClose()
    {
        Handler.Close();
        if (Singleton<MatchSessionManager>.Instance.CurrentMatch == null)
        {
            OnBack();
        }
    }

    /// <summary>
    /// Back is treated as closing the popup and reported as handled.
    /// </summary>
    public override bool OnBackKey()
    {
        OnClose();
        return true;
    }
}
