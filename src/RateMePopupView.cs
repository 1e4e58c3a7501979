/*
 * View for the rate-me prefab. It sets the gray mask over the main menu on creation and removes it
 * in OnClose. Its back key goes to the handler, which suspends the app instead of closing the
 * popup.
 */
using cyteria.bellevo.framework;
using Game;

public class RateMePopupView : ResizablePopupView
{
    public override string PrefabName { get { return "Game/RateApp/RateMePopup"; } }

    public RateMePopupHandler RateMePopupHandler { get { return ViewHandler as RateMePopupHandler; } }

    public override void OnCreate()
    {
        GameSignals.Instance.SetGrayMaskOverMainMenu.Send ();
        base.OnCreate ();
    }

    public static RateMePopupView Create()
    {
        RateMePopupView popup = ShowPopup<RateMePopupView>();
        return popup;
    }

    public override bool OnBackKey()
    {
        RateMePopupHandler.OnBackPressed();
        return true;
    }

	public void OnClose()
	{
		GameSignals.Instance.RemoveGrayMaskOverMainMenu.Send ();
	}
}
