/*
 * Modal dialog that, on creation, pushes a new SettingsPageView from the global context as its
 * content, then runs the base creation.
 */
using UnityEngine;
using System.Xml.XPath;
using Network;
using cyteria.bellevo.framework;

public class SettingsDlgView : ModalView
{
	public SettingsDlgView(){}

	public override string PrefabName
	{
		get
		{
			return "MainMenu/SettingsDialog";
		}
	}

	public override string ParentName 
	{
		get
		{
			return "AllPanels/LeftPanel/DialogContainer";
		}
	}

	public override void OnCreate()
	{
		PushView(GlobalContext.Get().NewInstance<SettingsPageView>(), null);

		base.OnCreate();
	}
}
