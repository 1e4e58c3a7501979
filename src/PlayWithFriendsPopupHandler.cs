/*
 * Holds the inspector references the popup view uses to build its friends list, and forwards the
 * play press to that view.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayWithFriendsPopupHandler : BasePopupHandler
{
    public RectTransform FriendsList;
    public Button PlayButton;
    public GameObject PopupCover;

    public PlayWithFriendsPopupView PopupView => View as PlayWithFriendsPopupView;

    public void OnPlayPressed()
    {
        PopupView.OnPlayPressed();
    }
}
