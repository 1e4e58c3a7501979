/*
 * Holds the awaiting-opponent popup's message text and animation, and sends the close button to
 * the view's DoClose.
 */
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AwaitingUserDlgHandler : BasePopupHandler  {
    public LocalizableText Message;
    public Animation WaitingAnimation;

    private AwaitingUserDlgView PopupView { get { return View as AwaitingUserDlgView; } }


    public override void OnCloseButton()
    {
        PopupView.DoClose();
    }
}
