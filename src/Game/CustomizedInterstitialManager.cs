using cyteria.bellevo.framework;
using RemoteConstants;

namespace Game
{
	/// <summary>
	/// The remotely configured full-screen message (the sunset notice). It is enabled only when
	/// the remote configuration names a message, and stays off once the player has closed it.
	/// </summary>
	public class CustomizedInterstitialManager : Singleton<CustomizedInterstitialManager>, IInitializable, ILoggable
	{
		public bool IsEnabled { get; private set; }

		public void Initialize(InstanceInitializedCallback initializedCallback = null)
		{
			RemoteConstantsManager remoteConstants = Singleton<RemoteConstantsManager>.Instance;
			IsEnabled = remoteConstants.RemoteConstantsReceived && !string.IsNullOrEmpty(remoteConstants.SunsetJsonName);

			if (initializedCallback != null)
			{
				initializedCallback(this);
			}
		}

		public void CleanupAndDisable()
		{
			IsEnabled = false;
		}
	}
}
