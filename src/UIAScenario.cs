/*
 * Holds an XML-serializable scenario path and URL, both stored as attributes; the empty
 * constructor lets XmlSerializer create instances.
 */
using System.Xml.Serialization;

public class UIAScenario
{
	[XmlAttribute("ScenarioPath")]
	public string ScenarioPath;
	[XmlAttribute("ScenarioURL")]
	public string ScenarioURL;

	public UIAScenario()
	{
	}

	public UIAScenario(string _scenarioPath, string _scenarioURL)
	{
		this.ScenarioPath = _scenarioPath;
		this.ScenarioURL = _scenarioURL;
	}
}
