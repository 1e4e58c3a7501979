/*
 * Turns popup button ids into actions. The int from the view is cast to the private ButtonType,
 * the matching public Action runs if it is assigned, a button sound or the close-sound flag is
 * set, and the popup then closes. Close first has the view remove the gray mask and then runs the
 * base close. The back key takes the same path as the Close button.
 */
using System;

public class ContactUsPopupHandler : BasePopupHandler
{
    private enum ButtonType
    {
        None = 0,
        Close,
		Cancel,
		ContactUs,
    };

	public Action ContactUsAction;
	public Action CancelAction;
	public Action CloseAction;

	private ContactUsPopupView ContactUsView { get { return View as ContactUsPopupView; } }

    public void OnButtonPressed(int buttonId)
    {
        // Ids with no case here, such as 0 (None) or 7, run no action and no sound, but the popup
        // still closes.
        OnButtonPressed((ButtonType) buttonId);
        Close();
    }

	public void OnBackPressed()
	{
		OnButtonPressed (ButtonType.Close);
		// Close calls OnClose, which removes the gray mask once.
        Close();
    }

	public override void Close()
	{
		ContactUsView.OnClose ();
		base.Close ();
    }

    public override void OnMisclick()
    {
        // Do nothing
    }

	private void OnCancelClicked()
	{
		if (CancelAction != null)
		{
			CancelAction();
		}
	}

	private void OnContactUsClicked()
	{
		if (ContactUsAction != null)
		{
			ContactUsAction();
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
		case ButtonType.Cancel:
			OnCancelClicked ();
			Audio.AudioSignals.Instance.ButtonNo.Send ();
			break;
		case ButtonType.Close:
            OnCloseClicked();
            PlayCloseSoundFlag = true;
            break;
		case ButtonType.ContactUs:
			OnContactUsClicked ();
			Audio.AudioSignals.Instance.ButtonYes.Send ();
			break;
        }
    }
}
