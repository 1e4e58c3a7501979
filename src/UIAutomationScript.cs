/*
 * Describes a recorded UI scenario as XML-serializable data. UITAEvent holds one step: its type,
 * the target object name, a time delta, optional input text or slider value, and flags.
 * UITAEventContainer holds the ordered steps plus orientation, device type and delay settings.
 * Save writes the container in ISO-8859-1, and on Android it then passes the path to
 * UIAutoTester.UpdateFile. The two Load overloads read a container back from a path or an open
 * stream.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using cyteria.bellevo.framework;
using UnityEngine;

public class UITAEvent
{
	[XmlAttribute("TimeDelta")]
	public float TimeDelta;
	[XmlAttribute("Type")]
	public UITAEventType Type;
	[XmlAttribute("GameObjectName")]
	public string GameObjectName;
	[XmlAttribute("InputValue")]
	public string InputValue;
	[XmlAttribute("SliderValue")]
	public float SliderValue;
	[XmlAttribute("FixedTimeDelta")]
	public bool FixedTimeDelta;
	[XmlAttribute("Optional")]
	public bool Optional;
	/// <summary>
	/// Excluded from the XML, so it is never saved and is 0 after loading.
	/// </summary>
	[XmlIgnore]
	public float FirstAccessTime;

	/// <summary>
	/// XmlSerializer needs this parameterless constructor; any attribute absent from the XML leaves
	/// its field at 0, false or null.
	/// </summary>
	public UITAEvent()
	{ }

	public UITAEvent(UITAEventType _type, string _gameObjectName, float _timeDelta)
	{
		Type = _type;
		GameObjectName = _gameObjectName;
		TimeDelta = _timeDelta;
	}
    
	public UITAEvent(UITAEventType _type, string _gameObjectName, float _timeDelta, string _inputValue)
	{
		Type = _type;
		GameObjectName = _gameObjectName;
		TimeDelta = _timeDelta;
		InputValue = _inputValue;
	}

	public UITAEvent(UITAEventType _type, string _gameObjectName, float _timeDelta, float _sliderValue)
	{
		Type = _type;
		GameObjectName = _gameObjectName;
		TimeDelta = _timeDelta;
		SliderValue = _sliderValue;
	}

	public UITAEvent(UITAEventType _type, string _gameObjectName, float _timeDelta, float _sliderValue, bool _fixedTimeDelta)
	{
		Type = _type;
		GameObjectName = _gameObjectName;
		TimeDelta = _timeDelta;
		SliderValue = _sliderValue;
		FixedTimeDelta = _fixedTimeDelta;
	}

	public UITAEvent(UITAEventType _type, string _gameObjectName, float _timeDelta, float _sliderValue, bool _fixedTimeDelta, bool _optional)
	{
		Type = _type;
		GameObjectName = _gameObjectName;
		TimeDelta = _timeDelta;
		SliderValue = _sliderValue;
		FixedTimeDelta = _fixedTimeDelta;
		Optional = _optional;
	}
	
	/// <summary>
	/// InputValue and SliderValue are printed even for event types that leave them unset;
	/// FixedTimeDelta and Optional are not printed.
	/// </summary>
	public override string ToString()
	{
        return String.Format(
            "TimeDelta={0} Type={1} GameObjectName={2} InputValue={3} SliderValue={4}",
            TimeDelta, Type, GameObjectName, InputValue, SliderValue);
    }
}

public class UITAEventContainer
{
	[XmlAttribute("Orientation")]
	public UITAOrientationType Orientation;
	[XmlAttribute("DeviceType")]
	public UITADeviceType DeviceType;
	/// <summary>
	/// The field initializers run before deserialization, so each delay is 3 when its attribute is
	/// missing.
	/// </summary>
	[XmlAttribute("ScreenshotDelay")]
	public float ScreenshotDelay = 3;
	[XmlAttribute("ClickDelay")]
	public float ClickDelay = 3;
	[XmlAttribute("InputDelay")]
	public float InputDelay = 3;

	[XmlArray("UIEvents"), XmlArrayItem("UIEvent")]
	public List<UITAEvent> UIEvents = new List<UITAEvent>();

	/// <summary>
	/// A file without these attributes yields Undefined; the bootstrap view rejects an Undefined
	/// orientation because it equals neither Portrait nor Landscape.
	/// </summary>
	public UITAEventContainer()
	{
		this.Orientation = UITAOrientationType.Undefined;
		this.DeviceType = UITADeviceType.Undefined;
	}

	/// <summary>
	/// Builds a container for recording on the running device; the device type is iPad only when
	/// the model string contains "iPad", otherwise Other.
	/// </summary>
	public UITAEventContainer(bool portrait)
	{
		if(portrait)
			this.Orientation = UITAOrientationType.Portrait;
		else
			this.Orientation = UITAOrientationType.Landscape;
		this.DeviceType = SystemInfo.deviceModel.Contains("iPad") ? UITADeviceType.iPad : UITADeviceType.Other;
	}

	/// <summary>
	/// The bootstrap view sets this after loading, to the path or URL the scenario came from.
	/// </summary>
	public string ScenarioPath
	{
		get;
		set;	
	}
	
	public void Save(string path)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(UITAEventContainer));
		// The false argument overwrites any existing file at the path instead of appending to it.
		var encoding = System.Text.Encoding.GetEncoding("ISO-8859-1");
		using(var stream = new StreamWriter(path, false, encoding))
			serializer.Serialize(stream, this);
		// UpdateFile runs only after the using block has closed the written file.
		if (Application.platform == RuntimePlatform.Android)
			UIAutoTester.UpdateFile(path);
	}
	
	public static UITAEventContainer Load(string path)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(UITAEventContainer));
		using(var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
		{
			// Malformed XML makes Deserialize throw InvalidOperationException; the as cast gives
			// null rather than throwing when the result is not a container.
			var container = serializer.Deserialize(stream) as UITAEventContainer;
			return container;
		}
	}

	/// <summary>
	/// The caller owns the stream and must close it, because this overload does not.
	/// </summary>
	public static UITAEventContainer Load(Stream stream)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(UITAEventContainer));
		var container = serializer.Deserialize(stream) as UITAEventContainer;
		return container;
	}
}
