/*
 * Routes the dialog's button presses to PopupDlgView.OnButton as Close, Yes, No, Misclick or
 * CloseCross. Close-type presses raise PlayCloseSoundFlag, while Yes and No send their own audio
 * signals instead.
 */
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;
using Audio;

public class PopupDlgHandler : BasePopupHandler
{
    #region UI Components

    public Button CrossButton;
    public Button LeftButton;
    public Button RigthButton;
    public Button CenterButton;

    public Button LeftAltButton;
    public Button RightAltButton;

    public LocalizableText LeftButtonText;
    public LocalizableText RigthButtonText;
    public LocalizableText CenterButtonText;

    public LocalizableText LeftAltButtonText;
    public LocalizableText RightAltButtonText;

    public LocalizableText Caption;

    public RichTextGroup RichText;
    #endregion
    private PopupDlgView PopupView { get { return View as PopupDlgView; } }

    #region Callbacks
    public void OnCenterButton()
    {
        PlayCloseSoundFlag = true;
        // The center button maps to Close, which runs OnClose, not OnYes.
        PopupView.OnButton(PopupDlgView.Button.Close);
    }
    public void OnLeftButton()
    {
        Singleton<AudioSignals>.Instance.ButtonNo.Send();
        PopupView.OnButton(PopupDlgView.Button.No);
    }
    public void OnRightButton()
    {
        Singleton<AudioSignals>.Instance.ButtonYes.Send();
        PopupView.OnButton(PopupDlgView.Button.Yes);
    }

    public override void OnMisclick()
    {
        // A tap outside the dialog is ignored while the touch listener reports a move in immersive
        // mode, so such a touch neither closes the popup nor raises the sound flag.
        if (Singleton<TouchEventsListener>.Instance.IsItMoveInImmersiveMode)
            return;
        PlayCloseSoundFlag = true;
        PopupView.OnButton(PopupDlgView.Button.Misclick);
    }

    public override void OnCloseButton()
    {
        PlayCloseSoundFlag = true;
        // The cross is reported as CloseCross, which the view handles with the misclick callback.
        PopupView.OnButton(PopupDlgView.Button.CloseCross);
    }
#endregion
}
