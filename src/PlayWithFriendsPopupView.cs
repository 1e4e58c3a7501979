/*
 * Popup version of play-with-friends. It embeds a FriendsListView under the handler's FriendsList
 * and gives that list the play button and cover, so the list can control them. It listens for the
 * game-scene transition and for the close-all-popups signal. Play posts the selected friends at
 * fast speed together with the no-ads flag set through SetNoAds. It disables the play buttons, and
 * the transition then opens the game window, shows the get-ready view and closes the popup.
 */
using System.Collections.Generic;
using cyteria.bellevo.framework;
using Game;
using Network;
using UnityEngine;
using UnityEngine.UI;


public class PlayWithFriendsPopupView : ResizablePopupView, ILoggable
{
    private FriendsListView _friendsListView;
    /// <summary>
    /// False until SetNoAds is called; it is sent with the request exactly as stored.
    /// </summary>
    private bool _noAdsForCoins;

    //HANDLER

    public override string PrefabName => "NewGame/PlayWithFriendsPopup";
    public override bool IsStatic => true;

    public PlayWithFriendsPopupHandler Handler => ViewHandler as PlayWithFriendsPopupHandler;

    public override void OnCreate()
    {
        Transform contentTransform = Handler.FriendsList;
        _friendsListView = GlobalContext.Get().NewInstance<FriendsListView>();
        PushView(_friendsListView, contentTransform);
        // Hands the handler's play button to the list, so that SetPlayButtonsInteractable below
        // reaches it.
        _friendsListView.PlayButtons = new List<Button>() {Handler.PlayButton};
        _friendsListView.PopupCover = Handler.PopupCover;
        
        Singleton<GameSignals>.Instance.TransitToGameScene.AddListener(TransitToGameScene);
        Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener(OnCloseAvailablePopups);

        base.OnCreate();
    }

    public override void OnDestroy()
    {
        Singleton<UISignals>.Instance.CloseAvailablePopups.RemoveListener(OnCloseAvailablePopups);
        Singleton<GameSignals>.Instance.TransitToGameScene.RemoveListener(TransitToGameScene);

        base.OnDestroy();
    }

    private void OnCloseAvailablePopups()
    {
        Close();
    }

    public override void OnAppeared()
    {
        // Refreshes the list every time the popup appears, not just once at creation.
        if (_friendsListView != null)
        {
            _friendsListView.ShowContent();
        }
    }

    public void SetNoAds(bool noAdsForCoins)
    {
        _noAdsForCoins = noAdsForCoins;
    }

    public void OnPlayPressed()
    {
        var friends = _friendsListView.SelectedFriends;
        // Nothing is posted and the buttons stay enabled when no friend is selected.
        if (friends.Count == 0)
        {
            return;
        }

        // Disabled before posting, so repeated presses cannot send the request again while the
        // match loads.
        _friendsListView.SetPlayButtonsInteractable(false);
        
        Singleton<LoadNextMatchSignals>.Instance.PlayWithFriends.Post(friends, Speed.speedFast, _noAdsForCoins);
    }

    private void TransitToGameScene()
    {
        // Unsubscribes first so the transition is handled only once, even if the signal fires
        // again before the popup is destroyed.
        Singleton<GameSignals>.Instance.TransitToGameScene.RemoveListener(TransitToGameScene);

        Singleton<UISignals>.Instance.GameWindow.Post();
        GetReadyView.Create();

        Handler.Close();
    }
}
