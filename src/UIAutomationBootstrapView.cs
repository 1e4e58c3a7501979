using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.UI;

public class UIAutomationBootstrapView : ModalView
{
	public const string _scenarioListXmlPath = "https://scenarios.example/ui-automation/ScenariosList.xml";

	static private string _forcedScenario = string.Empty;
	static private bool _shouldShutdownAfterScenario;
	static private bool _shouldMakeScreenshots = true;
	public const string UI_AUTOMATION_DO_NOT_SHOW_BOOTSTRAPPER = "UI_AUTOMATION_DO_NOT_SHOW_BOOTSTRAPPER";
	public const string UI_AUTOMATION_USE_SCENARIO_LOCAL_STORAGE_BOOTSTRAPPER = "UI_AUTOMATION_USE_SCENARIO_LOCAL_STORAGE_BOOTSTRAPPER";
	private const string UI_CONFIG_FILE = "UIAutomation/UIAConfig";

	private ScenarioList _scenarioList;
	private bool _startTest;
	private GameObject _autoStartLabelGameObject;
	private float _autoStartTime = 15f;
	private System.Random _random = new System.Random();

	public UIAutomationBootstrapView() : base()
	{
	}

	public override string PrefabName
	{
		get
		{
			return "UIAutomation/UIAutomationBootstrap";
		}
	}

	public static bool ShouldShutdownAfterScenario
	{
		get { return UIAutomationBootstrapView._shouldShutdownAfterScenario; }
	}

	public static bool ShouldMakeScreenshots
	{
		get { return UIAutomationBootstrapView._shouldMakeScreenshots; }
	}

	public void OnTest()
	{
		var combo = GetChoiceCombo ();
		if (combo != null && combo.Items != null && combo.Items.Count > 0)
		{
			int selectedIndex = combo.SelectedIndex;
			if (selectedIndex >= combo.Items.Count)
				selectedIndex = combo.Items.Count - 1;
			else if (selectedIndex < 0)
				selectedIndex = 0;
			var localStoragePrefErrorValue = PlayerPrefs.GetInt(UI_AUTOMATION_USE_SCENARIO_LOCAL_STORAGE_BOOTSTRAPPER);
			if (localStoragePrefErrorValue > 0)
			{
				var scenarioDirectory = Path.Combine(Application.persistentDataPath, "scenarios");
				var scenarioFileName = Path.Combine(scenarioDirectory, _scenarioList.Scenarios[selectedIndex].Path);
				CoroutineCreator.Instance.StartCoroutine(this.LoadXML<UITAEventContainer>(scenarioFileName, XmlLocation.LocalStorage, OnActionsLoaded, OnLoadXMLFailed));
			}
			else
			{
				var scenarioURL = _scenarioList.Scenarios[selectedIndex].Path;
				CoroutineCreator.Instance.StartCoroutine(this.LoadXML<UITAEventContainer>(scenarioURL, XmlLocation.WWW, OnActionsLoaded, OnLoadXMLFailed));
			}
		}
	}

	public void OnGame()
	{
		CreateUITesterGameObjectAndRun();
	}

	private void OnScenarioListLoaded(ScenarioList list, string scenarioListPath)
	{
		_scenarioList = list;
		_autoStartTime = _scenarioList.AutoStartDelay;
		PopulateScenarios();
	}

	private void OnLoadXMLFailed(string scenarioListPath)
	{
		if(UIAutomationBootstrapView.ShouldShutdownAfterScenario)
			Application.Quit();
	}


	private void OnActionsLoaded(UITAEventContainer events, string scenarioPath)
	{
		events.ScenarioPath = scenarioPath;
		bool orientationNotFineFlag = false;
		if(GlobalContext.Get().GetInstance<IDisplayManager>().IsPortrait)
		{
			orientationNotFineFlag = (events.Orientation != UITAOrientationType.Portrait);
		}
		else
		{
			orientationNotFineFlag = (events.Orientation != UITAOrientationType.Landscape);
		}
		if(orientationNotFineFlag)
		{
			ShowErrorMessage("Selected scenario created for different orientation: " + events.Orientation);
			return;
		}
		
		bool deviceNotFineFlag = false;
		bool isIPad = SystemInfo.deviceModel.Contains("iPad");
		if(events.DeviceType == UITADeviceType.iPad && !isIPad && SystemInfo.deviceType != DeviceType.Desktop)
		{
			deviceNotFineFlag = true;
		}
		else if(events.DeviceType == UITADeviceType.Other && isIPad)
		{
			deviceNotFineFlag = true;
		}

		if(deviceNotFineFlag)
		{
			ShowErrorMessage("Selected scenario created for different device: " + events.DeviceType);
			return;
		}

		CreateUITesterGameObjectAndRun(events);
	}

	static public void CreateUITesterGameObjectAndRun(UITAEventContainer events = null)
	{
		var gameObj = new GameObject("UIAutoTester");
		var autoTester = gameObj.AddComponent<UIAutoTester>();

		UIAutomationMode mode = (events != null) ? UIAutomationMode.Execute : UIAutomationMode.Save;

		var displayManager = cyteria.bellevo.framework.GlobalContext.Get().GetInstance<IDisplayManager>();
		autoTester.Initialize(events, mode, displayManager.IsPortrait);

		if(mode == UIAutomationMode.Execute)
		{
			PlayerPrefs.DeleteAll();
			autoTester.SetEventContainerForExecute();
		}

		var gameState =
			((strange.extensions.injector.api.IInjectionBinder)GlobalContext.Get().injectionBinder)
				.GetInstance<IGameStateManager>();
		gameState.SetState(GlobalContext.Get().NewInstance<LoadingGS>());
	}

	public void OnDoNotShowFlagChanged(bool flag)
	{
		var value = flag ? 1 : 0;
		UnityEngine.PlayerPrefs.SetInt(UI_AUTOMATION_DO_NOT_SHOW_BOOTSTRAPPER, value);
	}

	public void OnUseScenarioLocalStorageFlagChanged(bool flag)
	{
		var value = flag ? 1 : 0;
		UnityEngine.PlayerPrefs.SetInt(UI_AUTOMATION_USE_SCENARIO_LOCAL_STORAGE_BOOTSTRAPPER, value);
		ParseScenarios ();
	}

	public bool NeedAutoSelectScenario()
	{
		return _forcedScenario != null && _forcedScenario.Length > 0;
	}

	public void ParseWWWStorageScenarios()
	{
	}

	public void ParseScenarios() 
	{
		var localStoragePrefErrorValue = PlayerPrefs.GetInt(UI_AUTOMATION_USE_SCENARIO_LOCAL_STORAGE_BOOTSTRAPPER);
		if (localStoragePrefErrorValue > 0)
		{
			var scenarioDirectory =
				Path.Combine(Application.persistentDataPath, "scenarios");
			var path = Path.Combine(scenarioDirectory, "ScenariosList.xml");
			CoroutineCreator.Instance.StartCoroutine(this.LoadXML<ScenarioList> (path, XmlLocation.LocalStorage, OnScenarioListLoaded, OnLoadXMLFailed));
		}
		else
		{
			CoroutineCreator.Instance.StartCoroutine(this.LoadXML<ScenarioList> (_scenarioListXmlPath, XmlLocation.WWW, OnScenarioListLoaded, OnLoadXMLFailed));
		}

		// Display USL xmlPath
		var xmlListPathObj = GameObject.Find("XmlListPath");
		if (xmlListPathObj != null)
		{
			var inputField = xmlListPathObj.GetComponent<InputField>();
			if (localStoragePrefErrorValue > 0)
			{
				inputField.text = "ScenariosList.xml";
			}
			else
			{
				inputField.text = _scenarioListXmlPath;
			}
		}
		else if(this.IsLogEnabled())
		{
			this.LogError("GameObject XmlListPath not found!");
		}
	}

	public override void OnCreate()
	{
		// load mode config
		CoroutineCreator.Instance.StartCoroutine(this.LoadXML<UIAConfig>(UIAutomationBootstrapView.UI_CONFIG_FILE, XmlLocation.Resources, OnUAIConfigLoaded, OnLoadXMLFailed));
	
		#if UNITY_ANDROID
		using(var UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) 
		{
			if(UnityPlayer != null)
			{
				using (AndroidJavaObject activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) 
				{
					if(activity != null)
					{
						_forcedScenario = activity.Call<string>("getScenario");
						_shouldShutdownAfterScenario = activity.Call<bool>("getShutdownAfterScenario");
						_shouldMakeScreenshots = activity.Call<bool>("getShouldMakeScreenshots");

						if(this.IsLogEnabled())
						{
							this.LogWarning("UI Automation params: getScenario=" + _forcedScenario
								+ "; getShutdownAfterScenario=" + _shouldShutdownAfterScenario
								+ "; getShouldMakeScreenshots=" + _shouldMakeScreenshots);
						}
					}
				}
			}
		}
		#endif

		if(NeedAutoSelectScenario() && !_startTest)
		{
			_startTest = true;
			CoroutineCreator.Instance.StartCoroutine(this.LoadXML<UITAEventContainer>(_forcedScenario, XmlLocation.WWW, OnActionsLoaded, OnLoadXMLFailed));
		}
		else
		{
			ParseScenarios ();
		}

		_autoStartLabelGameObject = GameObject.Find("AutoStartLabel");
		var persistentDataPathObj = GameObject.Find("PersistentPathLabel");
		if (persistentDataPathObj != null)
		{
			var persistentDataPathLabel = persistentDataPathObj.GetComponent<Text>();
			if (persistentDataPathLabel != null)
			{
				persistentDataPathLabel.text = Application.persistentDataPath;
			}
		}

		base.OnCreate();
	}

	public void OnUAIConfigLoaded(UIAConfig _UIAConfig, string pathUAIConfig)
	{
		if (!NeedAutoSelectScenario())
		{
			_shouldShutdownAfterScenario = _UIAConfig.ShouldShutdownAfterScenario;
			_shouldMakeScreenshots = _UIAConfig.ShouldMakeScreenshots;

			if (_UIAConfig.UIScenarios != null && _UIAConfig.UIScenarios.Count > 0)
			{
				bool scenarioPathfilled = !string.IsNullOrEmpty(_UIAConfig.UIScenarios [0].ScenarioPath);
				bool scenarioURLfilled = !string.IsNullOrEmpty(_UIAConfig.UIScenarios [0].ScenarioURL);

				if (scenarioPathfilled && !scenarioURLfilled)
				{
					_forcedScenario = _UIAConfig.UIScenarios [0].ScenarioPath; 
				}
				else
				if (!scenarioPathfilled && scenarioURLfilled)
				{
					_forcedScenario = _UIAConfig.UIScenarios [0].ScenarioURL; 
				}

				if (NeedAutoSelectScenario () && !_startTest)
				{
					_startTest = true;
					CoroutineCreator.Instance.StartCoroutine (this.LoadXML<UITAEventContainer> (_forcedScenario, scenarioPathfilled ? XmlLocation.Resources : XmlLocation.WWW, OnActionsLoaded, OnLoadXMLFailed));
				}
			}
		}
	}

	public override void LC_OnUpdate(float dt)
	{
		if (_autoStartLabelGameObject == null) {
			return;
		}

		if (_autoStartLabelGameObject.activeInHierarchy && !NeedAutoSelectScenario())
		{
			var autoStartLabel = _autoStartLabelGameObject.GetComponent<Text>();

			_autoStartTime -= dt;
			if (_autoStartTime <= 0)
			{
				if (!_startTest)
				{
					_startTest = true;
					if(this.IsLogEnabled())
						this.LogWarning("Script started automatically");
					OnTest();
				}
			}
			else
			{
				if (autoStartLabel != null)
					autoStartLabel.text = String.Format("{0} seconds to auto start... Tap to stop", (int)_autoStartTime);
			}

			if (Input.GetMouseButtonUp(0))
			{
				_autoStartLabelGameObject.SetActive(false);
			}
		}
	}

	private string SaveXmlAsFile(string xmlContent)
	{
		string scenarioTempName = String.Format("downloadedScenario{0}.xml", _random.Next());
		string scenarioTempPath = Path.Combine(Application.persistentDataPath, scenarioTempName);
		File.WriteAllText (scenarioTempPath, xmlContent);
		return scenarioTempPath;

	}
	
	private IEnumerator LoadXML<T>(string path, XmlLocation xmlLocation, Action<T, string> successCallback, Action<string> failCallback) 
		where T :class
	{
		string xmlPath = null;
		switch (xmlLocation)
		{
		case XmlLocation.WWW:
			WWW www = new WWW (path);
			while (www != null && !www.isDone)
			{
				yield return null;
			}

			if (string.IsNullOrEmpty(www.error))
			{
				xmlPath = SaveXmlAsFile(www.text);
			}
			break;

		case XmlLocation.LocalStorage:
			if (File.Exists (path))
			{
				xmlPath = path;
			}
				break;

		case XmlLocation.Resources:
				TextAsset textFile = (TextAsset)Resources.Load(path, typeof(TextAsset));
				if (textFile != null)
				{
					xmlPath = SaveXmlAsFile(textFile.text);
				}
				break;
		}
			
		if (string.IsNullOrEmpty(xmlPath))
		{
			if(this.IsLogEnabled())
				this.LogError("Cannot read file: " + path);
			ShowErrorMessage("Cannot read xml file: " + path);
			failCallback(path);
		}
		else
		{
			T obj = null;
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			XmlReader reader = XmlReader.Create(xmlPath);
			try { obj = serializer.Deserialize(reader) as T; }
			catch (XmlException exc)
			{ 
				if(this.IsLogEnabled())
					this.LogError("XmlException : " + exc);            
			}
			catch (InvalidOperationException exc)
			{
				if(this.IsLogEnabled())
					this.LogError("Deserialize failed : " + exc);
			}
			reader.Close();

			if (xmlLocation != XmlLocation.LocalStorage && File.Exists (xmlPath))
			{
				File.Delete (xmlPath);
			}

			if (obj == null)
			{
				ShowErrorMessage("Cannot parse xml file: " + path);
				failCallback(path);
			}
			else
			{
				successCallback(obj, path);
			}
						
		}

	}

	private LocalizableComboBox GetChoiceCombo()
	{
		var comboGameObject = GameObject.Find("ScriptXmlChoice");
		if(comboGameObject == null)
		{
			if(this.IsLogEnabled())
				this.LogError("comboGameObject not found!!");
			return null;
		}
		var combo = comboGameObject.GetComponent<LocalizableComboBox>();
		return combo;
	}

	private void PopulateScenarios()
	{
		System.Collections.Generic.List<LocalizableComboBoxItem> items = new System.Collections.Generic.List<LocalizableComboBoxItem>();
		foreach (Scenario scenario in _scenarioList.Scenarios)
		{
			string name;
			int index = scenario.Path.LastIndexOfAny(new char[] { '\\', '/' });
			if (index > -1)
			{
				name = scenario.Path.Substring(index + 1);
			}
			else
			{
				name = scenario.Path;
			}
			var combItem = new LocalizableComboBoxItem(name, null, false, null);
			items.Add(combItem);
		}

		var combo = GetChoiceCombo();
		if (combo != null && _scenarioList.Scenarios.Count > 0)
		{
			combo.Items.Clear();
			combo.Items = items;
		}
	}

	private void ShowErrorMessage(string error)
	{
		var errorObj = GameObject.Find("ErrorLabel");
		if(errorObj != null)
		{
			var errorLabel = errorObj.GetComponent<Text>();
			errorLabel.text = error;
		}
		else if(this.IsLogEnabled())
		{
			this.LogError("ErrorLabel Not Found!");
		}
	}
}


[XmlRoot("ScenarioList")]
public class ScenarioList
{
    [XmlAttribute("AutoStartDelay")]
    public float AutoStartDelay = 5f;

    [XmlArray("Scenarios"), XmlArrayItem("Scenario")]
    public List<Scenario> Scenarios = new List<Scenario>();
}


public class Scenario
{
	[XmlAttribute("Path")]
	public string Path;
}
