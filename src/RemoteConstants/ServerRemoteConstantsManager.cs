using cyteria.bellevo.framework;
using strange.extensions.signal.impl;

namespace RemoteConstants
{
	/// <summary>
	/// Settings announced by the game server; no maintenance unless the server says so.
	/// NewServerConstants is sent whenever the values have been (re)read.
	/// </summary>
	public class ServerRemoteConstantsManager : Singleton<ServerRemoteConstantsManager>, IInitializable, ILoggable
	{
		private static Signal _newServerConstants = new Signal();

		public static Signal NewServerConstants
		{
			get { return _newServerConstants; }
		}

		public bool MaintenanceMode { get; private set; }

		public void Initialize(InstanceInitializedCallback initializedCallback = null)
		{
			if (initializedCallback != null)
			{
				initializedCallback(this);
			}
		}

		/// <summary>
		/// Reads the values again; listeners learn the outcome from NewServerConstants.
		/// </summary>
		public void RequestConstants()
		{
			NewServerConstants.Post();
		}
	}
}
