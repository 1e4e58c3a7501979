/*
 * Shows the end-of-tutorial popup and wires each of its two buttons to a tracking event followed
 * by the onClose callback given to Create. The Help button also posts the HelpWindow signal. No
 * code here closes the view; that is left to onClose.
 */
using cyteria.bellevo.framework;

public class FinishTutorialDlgView : PopupView,ILoggable
{
	private System.Action _onClose;
	public override string PrefabName {get{return "Tutorial/FinishTutorialDialog";}}

	public FinishTutorialDlgHandler Handler {get{return ViewHandler as FinishTutorialDlgHandler;}}

	/// <summary>
	/// The view is pushed before its Handler actions and the callback are set, and Open is called
	/// last.
	/// </summary>
	public static FinishTutorialDlgView Create(System.Action onClose)
	{
		var view = GlobalContext.Get().NewInstance<FinishTutorialDlgView>();
		ViewManager.Instance.PushView(view,null);
		view.Handler.PlayScrabble = view.OnPlayScrabble;
		view.Handler.ScrabbleHelp = view.OnScrabbleHelp;
		view._onClose =onClose;
		view.Open();
		return view;
	}

	public override bool OnBackKey()
	{
		// Disable activating more tutorial popups on back key
		// Do nothing here
		return false;
	}
		 
	public void OnPlayScrabble()
	{
		RiverManager.Instance.TutorialTrackingEvent(RiverManager.CustomEvents.EVT_TUTORIAL_STEP_BTN_021_INFO, 29, "Continue");
		if (_onClose!=null)
			_onClose();
	}

	public void OnScrabbleHelp()
	{
		// Both buttons send the same tutorial event and step number; only the label string
		// differs.
		RiverManager.Instance.TutorialTrackingEvent(RiverManager.CustomEvents.EVT_TUTORIAL_STEP_BTN_021_INFO, 29, "Help");
		Singleton<Game.UISignals>.Instance.HelpWindow.Post();
        if (_onClose!=null)
			_onClose();
	}
}
