using RemoteConstants;
using cyteria.bellevo.framework;

public class ServerMaintananceDlgView : ResizablePopupView 
{
	//----------------------------------------------------
	// Properity
	//----------------------------------------------------
	public override string PrefabName  { get { return "Popup/ServerMaintenanceDialog"; } }
	// To correctly show this popup we need to know when its closed externally
	public static bool IsVisible { get { return _isVisible; } }
	/// <summary>
	/// Static, so it tracks one instance; a second open dialog would reset it when either closes.
	/// </summary>
	private static bool _isVisible =false;

	//----------------------------------------------------
	// Implement View
	//----------------------------------------------------
	public override void OnCreate()
	{
		base.OnCreate();
		// The listener is removed in OnDestroy; without that a closed dialog would still handle
		// constants.
		ServerRemoteConstantsManager.NewServerConstants.AddListener (OnNewServerConstants);
		_isVisible = true;
	}

	public override void OnDestroy(){
		_isVisible = false;
		ServerRemoteConstantsManager.NewServerConstants.RemoveListener (OnNewServerConstants);
		base.OnDestroy ();
	}

	// calls when new server constants has arrived after manual request
	private void OnNewServerConstants()
	{
		// maintenance mode is off, so we need to close the popup
		if (ServerRemoteConstantsManager.Instance.MaintenanceMode == false)
		{
			// Runs on any constants arrival, not only requested ones; the popup stays open while
			// maintenance is on.
			Close (null);
		}
	}

	// request constants again
	private void ReRequestServerConstants() {
		ServerRemoteConstantsManager.Instance.RequestConstants();
	}
		
	/// <summary>
	/// Back key re-checks the server instead of closing, and returns true to mark it handled.
	/// </summary>
	public override bool OnBackKey()
	{
		ReRequestServerConstants ();
		return true;
	}

	//----------------------------------------------------
	// Custom 
	//----------------------------------------------------
	static public ServerMaintananceDlgView Create() {
		return PopupView.ShowPopup<ServerMaintananceDlgView>();
	}

	//----------------------------------------------------
	// HANDLERS
	//----------------------------------------------------
	public void OnCenterButton() {
		ReRequestServerConstants ();
	}
		
	/// <summary>
	/// A tap outside the dialog also re-checks the server.
	/// </summary>
	public void OnMisclickButton() {
		ReRequestServerConstants ();
	}
}
