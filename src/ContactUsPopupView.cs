/*
 * Popup view for the contact-us prefab. Creating it sends the signal that grays the main menu, and
 * OnClose, which the handler's Close calls, sends the matching removal. The back key goes to the
 * handler and is reported as handled.
 */
using cyteria.bellevo.framework;
using Game;

public class ContactUsPopupView : ResizablePopupView
{
    public override string PrefabName { get { return "Game/RateApp/ContactUsPopup"; } }

    public ContactUsPopupHandler ContactUsPopupHandler { get { return ViewHandler as ContactUsPopupHandler; } }

    public override void OnCreate()
    {
        GameSignals.Instance.SetGrayMaskOverMainMenu.Send ();
        base.OnCreate ();
    }

    public static ContactUsPopupView Create()
    {
        ContactUsPopupView popup = ShowPopup<ContactUsPopupView>();
        return popup;
    }

    public override bool OnBackKey()
    {
        ContactUsPopupHandler.OnBackPressed();
        return true;
    }

	public void OnClose()
	{
		GameSignals.Instance.RemoveGrayMaskOverMainMenu.Send ();
	}
}
