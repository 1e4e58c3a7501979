/*
 * On creation, starts the UI tester directly when the stored do-not-show preference is positive,
 * and otherwise pushes the bootstrap view.
 */
using UnityEngine;
using cyteria.bellevo.framework;
using strange.extensions.command.impl;
using strange.extensions.context.api;

public class UIAutomationBootstrapGS : GameState
{
	public UIAutomationBootstrapGS()
		: base() {}

	public override void OnCreate()
	{
		int showScreenFlag = UnityEngine.PlayerPrefs.GetInt("UI_AUTOMATION_DO_NOT_SHOW_BOOTSTRAPPER");
		if(showScreenFlag > 0)
		{
			UIAutomationBootstrapView.CreateUITesterGameObjectAndRun();
		}
		else
		{
			ViewManager.PushView(GlobalContext.Get().NewInstance<UIAutomationBootstrapView>());
		}
	}

	public override void OnDestroy()	{}
}
