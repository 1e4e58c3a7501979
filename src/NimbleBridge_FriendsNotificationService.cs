using System;
using System.Runtime.InteropServices;

/// <summary>
/// A proxy to the C NimbleFriendsNotificationService. Refresh attached services upon receiving the associated NimbleBridge_FriendsNotificationService_OnFriendsNotificationCallback
/// callbacks.
/// To be notified, Connect, then Attach.
/// </summary>
public class NimbleBridge_FriendsNotificationService
{
	/// <summary>
	/// This service imports from a separate native library, not the one used by the other friends
	/// classes.
	/// </summary>
	[DllImport("NimbleCInterfaceFriends2")]
	static extern void NimbleBridge_FriendsNotificationService_connect(
		BridgeConnectCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterfaceFriends2")]
	static extern void NimbleBridge_FriendsNotificationService_disconnect();

	[DllImport("NimbleCInterfaceFriends2")]
	static extern void NimbleBridge_FriendsNotificationService_attach();

	[DllImport("NimbleCInterfaceFriends2")]
	static extern void NimbleBridge_FriendsNotificationService_detach();

	[DllImport("NimbleCInterfaceFriends2")]
	static extern IntPtr NimbleBridge_FriendsNotificationService_addFriendsNotificationListener(
		BridgeNotificationCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterfaceFriends2")]
	static extern void NimbleBridge_FriendsNotificationService_removeFriendsNotificationListener(
		IntPtr listener);

	[DllImport("NimbleCInterfaceFriends2")]
	static extern IntPtr NimbleBridge_FriendsNotificationService_addFriendsDisconnectedListener(
		BridgeDisconnectedCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterfaceFriends2")]
	static extern void NimbleBridge_FriendsNotificationService_removeFriendsDisconnectedListener(
		IntPtr listener);

	/// <summary>
	/// Types of notification that can be sent by the Nimble backend
	/// </summary>
	public enum NotificationType : int
	{
		/// <summary>
		/// The order sets the numeric values 0 to 4, which must match the native ints cast in
		/// OnNotificationCallback.
		/// </summary>
		FRIEND_INVITE,
		ACCEPT_FRIEND_INVITE,
		REJECT_FRIEND_INVITE,
		REMOVE_FRIEND,
		/// <summary>
		/// Values outside the native range are not mapped to UNDEFINED. The cast keeps the raw
		/// number.
		/// </summary>
		UNDEFINED
	}

	/// <summary>
	/// A notification received by this client (should be handled by the game listening to
	/// this notification.
	/// </summary>
	public struct FriendsNotification
	{
		// Sender PID
		public string fromPersonaId;
		// Sender display name:
		public string fromDisplayName;
		// Type of associated message. Call RefreshAll if an unknown notification is received.
		public NotificationType type;
	};

	/// <summary>
	/// A notification received by this client, same as public version
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	struct NativeNotification
	{
		// Sender PID
		public IntPtr fromPersonaId;
		// Sender display name:
		public IntPtr fromDisplayName;
		// Type of associated message. Call RefreshAll if an unknown notification is received.
		public int type;
	}

	/// <summary>
	/// Delegate type used to bridge the native callback for the connection process
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	delegate void BridgeConnectCallback(IntPtr errorPtr, IntPtr callbackDataPtr);

	/// <summary>
	/// Delegate type used to bridge the native callback for incoming notifications
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	delegate void BridgeNotificationCallback(NativeNotification nativeNotification,
		IntPtr callbackDataPtr);

	/// <summary>
	/// Delegate type used to bridge the native callback for disconnections
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	delegate void BridgeDisconnectedCallback(int disconnectedReason, IntPtr callbackDataPtr);

	private static readonly BridgeConnectCallback connectCallback = OnConnectCallback;
	private static readonly BridgeNotificationCallback notificationCallback = OnNotificationCallback;
	private static readonly BridgeDisconnectedCallback disconnectedCallback = OnDisconnectedCallback;

	[MonoPInvokeCallback(typeof(BridgeConnectCallback))]
	static void OnConnectCallback(IntPtr errorPtr, IntPtr callbackDataPtr)
	{
		var calbackHelper = NimbleBridge_CallbackHelper.Get();
		var error = new NimbleBridge_Error(errorPtr);
		var callback = (ConnectCallback)calbackHelper.GetData(callbackDataPtr);
		calbackHelper.RunOnMainThread(callbackDataPtr, () => { if (callback != null) callback(error); });
	}

	[MonoPInvokeCallback(typeof(BridgeNotificationCallback))]
	static void OnNotificationCallback(NativeNotification nativeNotification,
		IntPtr callbackDataPtr)
	{
		FriendsNotification notification;
		var calbackHelper = NimbleBridge_CallbackHelper.Get();
		notification = new FriendsNotification();
		// The strings are copied before the callback returns. The native pointers are never stored
		// or freed here.
		notification.fromPersonaId = Marshal.PtrToStringAnsi(nativeNotification.fromPersonaId);
		notification.fromDisplayName = Marshal.PtrToStringAnsi(nativeNotification.fromDisplayName);
		notification.type = (NotificationType) nativeNotification.type;

		var callback = (NotificationCallback)calbackHelper.GetData(callbackDataPtr);
		// The notification is a struct, so the closure carries a copy into the main-thread queue.
		calbackHelper.RunOnMainThread(callbackDataPtr, () => callback(notification));
	}

	[MonoPInvokeCallback(typeof(BridgeDisconnectedCallback))]
	static void OnDisconnectedCallback(int disconnectedReason, IntPtr callbackDataPtr)
	{
		var calbackHelper = NimbleBridge_CallbackHelper.Get();
		var callback = (DisconnectedCallback) calbackHelper.GetData(callbackDataPtr);
		// The raw int is cast to the messaging service's DisconnectionReason. Both sides must use
		// the same numbering.
		calbackHelper.RunOnMainThread(callbackDataPtr, () => callback(
			(NimbleBridge_MessagingService.DisconnectionReason) disconnectedReason));
	}

	/// <summary>
	/// The constructor is private so that instances come only from GetComponent.
	/// </summary>
	NimbleBridge_FriendsNotificationService()
	{
	}

	public delegate void ConnectCallback(NimbleBridge_Error error);

	public delegate void NotificationCallback(FriendsNotification notification);

	public delegate void DisconnectedCallback(
		NimbleBridge_MessagingService.DisconnectionReason disconnectionReason);

	public class NotificationListener
	{
		/// <summary>
		/// This holds the native listener handle, and zero marks a listener that has already been
		/// removed.
		/// </summary>
		internal IntPtr listener;

		internal NotificationListener(IntPtr listener)
		{
			this.listener = listener;
		}
	};

	public class DisconnectedListener
	{
		internal IntPtr listener;

		internal DisconnectedListener(IntPtr listener)
		{
			this.listener = listener;
		}
	}

	/// <summary>
	/// Request the library to connect to the Nimble servers. A callback (optional) is called
	/// when
	/// the library reports the process has succeeded or failed.
	/// </summary>
	/// <param name="callback">(Optional) Callback to listen for the connection result (success or
	/// failure)</param>
	public void Connect(ConnectCallback callback)
	{
		var calbackHelper = NimbleBridge_CallbackHelper.Get();
		// The callback may be null. The helper receives whatever is passed, and OnConnectCallback
		// will invoke the stored delegate when it is not null.
		IntPtr callbackData = calbackHelper.MakeCallbackData(callback);

		NimbleBridge_FriendsNotificationService_connect(connectCallback, callbackData);
	}

	/// <summary>
	/// Request the library to disconnect from the Nimble servers. All listeners will be disconnected
	/// without notification.
	/// </summary>
	public void Disconnect()
	{
		NimbleBridge_FriendsNotificationService_disconnect();
	}

	/// <summary>
	/// Start listening for notification. The component must be connected via Connect before it can be attached,
	/// otherwise no callback will be fired at any time until a successful Connect call.
	/// </summary>
	public void Attach()
	{
		NimbleBridge_FriendsNotificationService_attach();
	}

	/// <summary>
	/// Stop listening for notifications. This call is idempotent - calling it twice has no
	/// additional effect and won't emit any additional notifications.
	/// </summary>
	public void Detach()
	{
		NimbleBridge_FriendsNotificationService_detach();
	}

	/// <summary>
	/// Add a listener for incoming notifications. All notifications will be transmitted to the
	/// callback you
	/// specify.
	/// The returned listener must be deleted by calling RemoveFriendsNotificationListener before the user can
	/// safely delete the callback function and associated user context.
	/// </summary>
	/// <param name="callback">Callback to fire when a notification is received</param>
	/// <returns>A NotificationListener identifying this notification channel, MUST be deleted</returns>
	public NotificationListener AddFriendsNotificationListener(NotificationCallback callback)
	{
		var calbackHelper = NimbleBridge_CallbackHelper.Get();
		IntPtr callbackData = calbackHelper.MakeCallbackData(callback);

		// The native listener handle is wrapped, and callbackData stays registered while the
		// listener is active.
		return new NotificationListener(
			NimbleBridge_FriendsNotificationService_addFriendsNotificationListener(
				notificationCallback, callbackData));
	}

	/// <summary>
	/// Remove a listener for incoming notifications.
	/// </summary>
	/// <param name="listener">Listener previously returned by
	/// AddFriendsNotificationListener. Note the special test on the instance value, so the function can be called
	/// multiple times on an already deleted (null) listener.</param>
	public void RemoveFriendsNotificationListener(NotificationListener listener)
	{
		// A listener that is passed in as null throws here. Only the inner handle is checked for
		// zero.
		if (listener.listener != IntPtr.Zero)
		{
			NimbleBridge_FriendsNotificationService_removeFriendsNotificationListener(
				listener.listener);
			// The handle is reset to zero, so a second call on the same listener does nothing.
			listener.listener = IntPtr.Zero;
		}
	}

	/// <summary>
	/// Add a listener for incoming disconnections.
	/// The returned listener must be deleted by calling RemoveFriendsDisconnectedListener.
	/// </summary>
	/// <param name="callback">Callback to fire when a disconnection occurs</param>
	/// <returns>A DisconnectedListener identifying this listener, MUST be deleted</returns>
	public DisconnectedListener AddFriendsDisconnectedListener(DisconnectedCallback callback)
	{
		var calbackHelper = NimbleBridge_CallbackHelper.Get();
		IntPtr callbackData = calbackHelper.MakeCallbackData(callback);

		return new DisconnectedListener(
			NimbleBridge_FriendsNotificationService_addFriendsDisconnectedListener(
				disconnectedCallback, callbackData));
	}

	/// <summary>
	/// Remove a listener for disconnections.
	/// </summary>
	/// <param name="listener">Listener previously returned by
	/// AddFriendsDisconnectedListener. Note the special test on the instance value, so the function can be called
	/// multiple times on an already deleted (null) listener.</param>
	public void RemoveFriendsDisconnectedListener(DisconnectedListener listener)
	{
		if (listener.listener != IntPtr.Zero)
		{
			NimbleBridge_FriendsNotificationService_removeFriendsDisconnectedListener(
				listener.listener);
			// The handle is reset to zero, so a second call on the same listener does nothing.
			listener.listener = IntPtr.Zero;
		}
	}

	/// <summary>
	/// Get a callable, member functions-based proxy to the C Friends2NotificationService singleton.
	/// </summary>
	/// <returns>The component.</returns>
	public static NimbleBridge_FriendsNotificationService GetComponent()
	{
		var proxy = new NimbleBridge_FriendsNotificationService();
		return proxy;
	}
}
