// C# interface exposed on Nexus Cpp interface
public interface NimbleBridge_LogSource {
	/// <summary>
	/// Each implementer returns its own title string.
	/// </summary>
	string GetLogSourceTitle();
};
