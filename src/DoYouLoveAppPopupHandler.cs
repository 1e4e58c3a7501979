/*
 * Maps the three buttons of the do-you-love-the-app popup to actions set by the caller. An int id
 * becomes a ButtonType, and the matching Action runs if it is set. No and Yes send their button
 * sounds, while Close sets PlayCloseSoundFlag, and the popup then closes. Close has the view lift
 * the gray mask before the base close. The back key behaves like the Close button, and taps
 * outside the popup are ignored.
 */
using System;
using cyteria.bellevo.framework;

public class DoYouLoveAppPopupHandler : BasePopupHandler
{
    private enum ButtonType
    {
        None = 0,
        Close,
        No,
        Yes
    };

    public Action NoAction;
    public Action YesAction;
    public Action CloseAction;

    private DoYouLoveAppPopupView DoYouLoveAppView { get { return View as DoYouLoveAppPopupView; } }

    public void OnButtonPressed(int buttonId)
    {
        // Ids follow enum order from None = 0: 1 runs CloseAction, 2 runs NoAction with the No
        // sound and 3 runs YesAction with the Yes sound. Any other value closes the popup with no
        // callback.
        OnButtonPressed((ButtonType)buttonId);
        Close();
    }

    public void OnBackPressed()
    {
        OnButtonPressed(ButtonType.Close);
        // Close calls OnClose, which removes the mask once.
        Close();
    }

	public override void Close()
	{
		DoYouLoveAppView.OnClose ();
		base.Close ();
	}

    public override void OnMisclick()
    {
        // Do nothing
    }

    private void OnYesClicked()
    {
        if (YesAction != null)
        {
            YesAction();
        }
    }

    private void OnNoClicked()
    {
        if (NoAction != null)
        {
            NoAction();
        }
    }

    private void OnCloseClicked()
    {
        if (CloseAction != null)
        {
            CloseAction();
        }
    }

    private void OnButtonPressed(ButtonType button)
    {
        switch (button)
        {
            case ButtonType.No:
                OnNoClicked();
                Audio.AudioSignals.Instance.ButtonNo.Send();
                break;
            case ButtonType.Yes:
                OnYesClicked();
                Audio.AudioSignals.Instance.ButtonYes.Send();
                break;
            case ButtonType.Close:
                OnCloseClicked();
                PlayCloseSoundFlag = true;
                break;
        }
    }
}
