/*
 * Holds the XML-serializable settings for UI automation runs: two flags stored as attributes and a
 * list of scenarios written as UIScenario elements inside UIScenarios. The parameterless
 * constructor, which XmlSerializer needs, defaults to no shutdown and screenshots on.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class UIAConfig
{
	[XmlAttribute("ShouldShutdownAfterScenario")]
	public bool ShouldShutdownAfterScenario;
	[XmlAttribute("ShouldMakeScreenshots")]
	public bool ShouldMakeScreenshots;
	[XmlArray("UIScenarios"), XmlArrayItem("UIScenario")]
	public List<UIAScenario> UIScenarios = new List<UIAScenario>();

	public UIAConfig()
	{
		this.ShouldShutdownAfterScenario = false;
		this.ShouldMakeScreenshots = true;
	}

	public UIAConfig(bool _shouldShutdownAfterScenario, bool _shouldMakeScreenshots)
	{
		this.ShouldShutdownAfterScenario = _shouldShutdownAfterScenario;
		this.ShouldMakeScreenshots = _shouldMakeScreenshots;
	}
}
