/*
 * Handles the bootstrap screen's controls. Awake sets the two toggles from their stored
 * preferences and subscribes to changes. Each handler method forwards to the view, cast as
 * UIAutomationBootstrapView.
 */
using UnityEngine;
using cyteria.bellevo.framework;
using UnityEngine.UI;

public class UIAutomationHandler : BaseViewHandler
{
	public UIAutomationHandler() : base()
	{
	}

	public void Awake()
	{
		var toggleObj = GameObject.Find("DoNotShowToggle");
		if (toggleObj != null)
		{
			var toggle = toggleObj.GetComponent<Toggle>();
			// A missing preference reads as 0, so the toggle starts off; isOn is set before the
			// listener is added, so this first assignment does not call the view.
			toggle.isOn = PlayerPrefs.GetInt(UIAutomationBootstrapView.UI_AUTOMATION_DO_NOT_SHOW_BOOTSTRAPPER) > 0;
			toggle.onValueChanged.AddListener(OnDoNotShowFlagChanged);
		}

		var toggleObjLocalFile = GameObject.Find("LocalStorageToggle");
		if (toggleObjLocalFile != null)
		{
			var toggleLocalFile = toggleObjLocalFile.GetComponent<Toggle>();
			toggleLocalFile.isOn = PlayerPrefs.GetInt(UIAutomationBootstrapView.UI_AUTOMATION_USE_SCENARIO_LOCAL_STORAGE_BOOTSTRAPPER) > 0;
			// Turning this toggle makes the view reload the scenario list from the newly chosen
			// source.
			toggleLocalFile.onValueChanged.AddListener(OnUseScenarioLocalStorageFlagChanged);
		}
	}
	
	public void OnGame()
	{
		(View as UIAutomationBootstrapView).OnGame();
	}

	
	public void OnTest()
	{
		(View as UIAutomationBootstrapView).OnTest();
	}

	public void OnUseScenarioLocalStorageFlagChanged(bool flag)
	{
		(View as UIAutomationBootstrapView).OnUseScenarioLocalStorageFlagChanged(flag);
	}

	public void OnDoNotShowFlagChanged(bool flag)
	{
		(View as UIAutomationBootstrapView).OnDoNotShowFlagChanged(flag);
	}
}
