using cyteria.bellevo.framework;

namespace Network
{
	/// <summary>
	/// Switch for sending the log to the remote log service; the server turns it on or off with
	/// each token. No remote service is reached from here, so it only records the wish.
	/// </summary>
	public class LogglyLog : Singleton<LogglyLog>
	{
		public bool IsEnabled { get; set; }
	}
}
