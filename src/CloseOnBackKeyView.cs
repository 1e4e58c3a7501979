/*
 * The back key suspends the whole application instead of closing the view; Create pushes a new
 * instance onto the view stack and opens it.
 */
using UnityEngine;
using cyteria.bellevo.framework;

public class CloseOnBackKeyView : HUDView
{
	#region HUDView implementation

	public override string PrefabName
	{
		get { return "Tutorial/CloseOnBackKey"; }
	}

	public override bool OnBackKey()
	{
		GlobalContext.Get().GetInstance<ILifeCycle>().SuspendApplication();
		// True marks the back key as handled.
		return true;
	}

	#endregion

	public static CloseOnBackKeyView Create()
	{
		CloseOnBackKeyView view = GlobalContext.Get().NewInstance<CloseOnBackKeyView>();
		ViewManager.Instance.PushView(view, null);
		view.Open();

		return view;
	}
}
