using cyteria.bellevo.framework;

namespace Network
{
	/// <summary>
	/// Shows the network error widget while the device has no network and removes it once the
	/// network is back.
	/// </summary>
	public class NetworkErrorHandler : Singleton<NetworkErrorHandler>, IInitializable, ILoggable
	{
		private NetworkErrorWidgetView _errorWidget;

		public void Initialize(InstanceInitializedCallback initializedCallback = null)
		{
			if (initializedCallback != null)
			{
				initializedCallback(this);
			}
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
			else if (showWidget && _errorWidget == null)
			{
				_errorWidget = NetworkErrorWidgetView.Create();
				_errorWidget.OnClose = () => { _errorWidget = null; };
			}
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
