/*
 * View for the do-you-love-the-app prefab. It grays the main menu when created and clears the gray
 * in OnClose, which the handler's Close calls, so each shown popup sends one set and one removal.
 * The back key is passed to the handler and counts as handled.
 */
using cyteria.bellevo.framework;
using Game;

public class DoYouLoveAppPopupView : ResizablePopupView
{
    public override string PrefabName { get { return "Game/RateApp/DoYouLoveAppPopup"; } }

    public DoYouLoveAppPopupHandler DoYouLoveAppPopupHandler { get { return ViewHandler as DoYouLoveAppPopupHandler; } }

    public override void OnCreate()
    {
        GameSignals.Instance.SetGrayMaskOverMainMenu.Send ();
        base.OnCreate ();
    }

    public static DoYouLoveAppPopupView Create()
    {
        DoYouLoveAppPopupView popup = ShowPopup<DoYouLoveAppPopupView>();
        return popup;
    }

    public override bool OnBackKey()
    {
        DoYouLoveAppPopupHandler.OnBackPressed();
        return true;
    }

	public void OnClose()
	{
		GameSignals.Instance.RemoveGrayMaskOverMainMenu.Send ();
	}
}
