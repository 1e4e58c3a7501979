/*
 * Routes the incoming speed-play popup's buttons to its view: both the close button and the
 * decline button decline the invitation, and the accept button accepts it.
 */
using Game;
using Network;
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;

public class IncomingSpeedPlayDlgHandler : BasePopupHandler
{
    public OpponentCardHandler OpponentCard;
    public Text TimeLength;

    public override void OnCloseButton()
    {
        PlayCloseSoundFlag = true;
        (View as IncomingSpeedPlayDlgView).OnDecline();
    }

    public void OnDeclineButton()
    {
        (View as IncomingSpeedPlayDlgView).OnDecline();
    }

    public void OnAcceptButton()
    {
        (View as IncomingSpeedPlayDlgView).OnAccept();
    }

    /// <summary>
    /// A tap outside the popup accepts rather than declines, but only after the popup has appeared
    /// and while no immersive-mode move is in progress.
    /// </summary>
    public override void OnMisclick()
    {
        if (!IsAppeared || Singleton<TouchEventsListener>.Instance.IsItMoveInImmersiveMode)
        {
            return;
        }

        PlayCloseSoundFlag = true;
        (View as IncomingSpeedPlayDlgView).OnAccept();
    }
}
