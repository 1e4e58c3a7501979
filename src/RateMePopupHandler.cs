/*
 * Handles the rate-the-app popup's buttons. An int id is cast to ButtonType, and the matching
 * Action runs if it is assigned. No Thanks and Remind Later send the No sound, while Rate sends
 * none. The popup then closes, and the view lifts the gray mask before the base close. Taps
 * outside the popup do nothing.
 */
using System;
using cyteria.bellevo.framework;

public class RateMePopupHandler : BasePopupHandler
{
    private enum ButtonType
    {
        None = 0,
        Rate,
        RemindLater,
        NoThanks
    };

    public Action RemindLaterAction;
    public Action NoThanksAction;
    public Action RateAction;

    private RateMePopupView RateMeView { get { return View as RateMePopupView; } }

    public void OnButtonPressed(int buttonId)
    {
        // Ids follow enum order from None = 0: 1 is Rate, 2 is RemindLater and 3 is NoThanks. Any
        // other id closes the popup with no action.
        OnButtonPressed((ButtonType)buttonId);
        Close();
    }

	public void OnBackPressed()
	{
		// The back key neither closes this popup nor runs an action. It asks the ILifeCycle
		// service, found through GlobalContext, to suspend the application, and the popup and its
		// mask stay in place.
		GlobalContext.Get().GetInstance<ILifeCycle> ().SuspendApplication();
	}

	public override void Close()
	{
		RateMeView.OnClose ();
		base.Close ();
	}

    public override void OnMisclick()
    {
        // Do nothing
    }

    private void OnRateClicked()
    {
        if (RateAction != null)
        {
            RateAction();
        }
    }

    private void OnNoThanksClicked()
    {
        if (NoThanksAction != null)
        {
            NoThanksAction();
        }
    }

    private void OnRemindLaterClicked()
    {
        if (RemindLaterAction != null)
        {
            RemindLaterAction();
        }
    }

    private void OnButtonPressed(ButtonType button)
    {
        switch (button)
        {
            case ButtonType.NoThanks:
                OnNoThanksClicked();
                Audio.AudioSignals.Instance.ButtonNo.Send();
                break;
            case ButtonType.Rate:
                OnRateClicked();
                break;
            case ButtonType.RemindLater:
                OnRemindLaterClicked();
                Audio.AudioSignals.Instance.ButtonNo.Send();
                break;

        }
    }
}
