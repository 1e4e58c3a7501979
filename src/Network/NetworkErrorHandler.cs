using cyteria.bellevo.framework;
using Game;

namespace Network
{
	/// <summary>
	/// Shows the network error widget while the device has no network, or when something that
	/// needs the game server is asked for while the server can't be reached (NoNetworkUI); removes
	/// it once the network is back or the game server has signed the player in.
	/// </summary>
	public class NetworkErrorHandler : Singleton<NetworkErrorHandler>, IInitializable, ILoggable
	{
		private NetworkErrorWidgetView _errorWidget;

		public void Initialize(InstanceInitializedCallback initializedCallback = null)
		{
			Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.AddListener(ShowErrorWidget);
			Singleton<GameSignals>.Instance.MayhemLoginCompleted.AddListener(OnMayhemLoginCompleted);

			if (initializedCallback != null)
			{
				initializedCallback(this);
			}
		}

		public override void Shutdown()
		{
			Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.RemoveListener(ShowErrorWidget);
			Singleton<GameSignals>.Instance.MayhemLoginCompleted.RemoveListener(OnMayhemLoginCompleted);
			base.Shutdown();
		}

		/// <summary>
		/// Checks the network now; showWidget lets a missing network bring up the widget.
		/// </summary>
		public void ForceCheckConnection(bool showWidget)
		{
			if (NetworkState.IsConnectedToNetwork())
			{
				DeleteErrorWidget();
			}
			else if (showWidget)
			{
				ShowErrorWidget();
			}
		}

		private void ShowErrorWidget()
		{
			if (_errorWidget == null)
			{
				_errorWidget = NetworkErrorWidgetView.Create();
				_errorWidget.OnClose = () => { _errorWidget = null; };
			}
		}

		private void OnMayhemLoginCompleted(Authenticator authenticator, MayhemLoginErrorCode errorCode)
		{
			DeleteErrorWidget();
		}

		public void DeleteErrorWidget()
		{
			if (_errorWidget != null)
			{
				NetworkErrorWidgetView widget = _errorWidget;
				_errorWidget = null;
				widget.CloseWidget();
			}
		}
	}
}
