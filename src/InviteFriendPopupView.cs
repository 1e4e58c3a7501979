/*
 * Confirmation popup for inviting a friend, showing their avatar and name. Create copies the
 * picture, the social icon and the name into the handler. The invite button calls OnInvite only
 * when connected and otherwise posts the no-network signal; the popup closes in either case. The
 * close-popup and game-window signals also close it, and OnDestroy removes those listeners.
 */
using System;
using Network;
using Game;
using Audio;
using cyteria.bellevo.framework;

public class InviteFriendPopupView : PopupView
{
    /// <summary>
    /// Called by OnInviteButton only when connected and only when not null.
    /// </summary>
    public Action OnInvite;

    public override string PrefabName
    {
        get { return "Popup/InviteFriendPopup"; }
    }

    public InviteFriendPopupHandler Handler { get { return ViewHandler as InviteFriendPopupHandler; } }


    public override void OnCreate()
    {
        Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener(OnCloseRequested);
        Singleton<UISignals>.Instance.GameWindowStateAttached.AddListener(OnCloseRequested);                   
        base.OnCreate();
    }

    public override void OnDestroy()
    {
        Singleton<UISignals>.Instance.CloseAvailablePopups.RemoveListener(OnCloseRequested);       
        Singleton<UISignals>.Instance.GameWindowStateAttached.RemoveListener(OnCloseRequested);        
        base.OnDestroy();
    }

    private void OnCloseRequested()
    {
        Close();
    }

    public void OnInviteButton()
    {
        if (!NetworkState.IsConnectedToMayhem())
        {
            Singleton<Game.NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
            Handler.Close();
            return;
        }

        if (null != OnInvite)
            OnInvite();

        Handler.Close();
    }

    public static InviteFriendPopupView Create(AvatarSquareScript avatar, string name)
    {
        var view = PopupView.ShowPopup<InviteFriendPopupView>();
        view.Handler.AvatarScript.Picture = avatar.Picture;
        view.Handler.AvatarScript.SocialIcon = avatar.SocialIcon;
        view.Handler.Name.text = name;
        return view;
    }
}
