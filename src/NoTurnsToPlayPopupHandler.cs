/*
 * Closing or misclicking the popup sets the close-sound flag, then hands off to the view's
 * OnClose.
 */
using UnityEngine;

public class NoTurnsToPlayPopupHandler : BasePopupHandler
{
    public GameObject Card;

    public NoTurnsToPlayPopupView PopupView
    {
        get { return View as NoTurnsToPlayPopupView; }
    }

    public void OnPopupCloseOrMisclick()
    {
        PlayCloseSoundFlag = true;
        PopupView.OnClose();
    }
}
