using System;
using System.Runtime.InteropServices;

/// @brief Handles incoming events/notifications/group invites
/// @ingroup GroupsBridge
public class NimbleBridge_GroupNotificationService
{
    /// @brief Notification types
    public enum NotificationType
    {
        /// <summary>
        /// Members have no explicit values, so their order must match the integer codes sent by the
        /// native library; inserting or reordering members changes which event a code maps to.
        /// </summary>
        GROUP_JOIN_REQUEST_SENT,
        GROUP_JOIN_REQUEST_ACCEPTED,
        GROUP_JOIN_REQUEST_REJECTED, ///< You would only receive this after you requested access to the group
        GROUP_INVITATION_SENT,
        GROUP_MEMBER_KICKED,
        GROUP_MEMBER_ADDED,
        MEMBER_ROLE_CHANGED,
        GROUP_USER_MUTED,
        GROUP_USER_UNMUTED,
        /// <summary>
        /// A native code outside the known range is not mapped to UNDEFINED by the cast; it arrives
        /// as an unnamed enum value.
        /// </summary>
        UNDEFINED
    }

    /// @brief Holds notification data
    public struct GroupNotification
    {
        public string fromPersonaId;
        public string fromDisplayName;
        public string groupId;
        public string groupDisplayName;
        public string newRole;
        public NotificationType type;
    }

    /// <summary>
    /// These static fields keep the delegates handed to native code reachable.
    /// </summary>
    private static BridgeConnectCallback connectCallback = OnConnectCallback;
    private static BridgeNotificationCallback notificationCallback = OnNotificationCallback;
    private static BridgeDisconnectedCallback disconnectedCallback = OnDisconnectedCallback;

    /// @brief Callback invoked when connecting to notification service has completed
    public delegate void ConnectCallback(NimbleBridge_Error error);

    /// @brief Callback invoked when a notification has been received
    public delegate void NotificationCallback(GroupNotification notification);

    /// @brief Callback invoked when we have disconnected from notification service
    public delegate void DisconnectedCallback(NimbleBridge_MessagingService.DisconnectionReason disconnectionReason);

    /// @brief Contains information about a notification listener to use when removing a listener
    public class NotificationListener {
        /// <summary>
        /// Set to IntPtr.Zero once removed, so removing the same listener twice makes only one
        /// native call.
        /// </summary>
        internal IntPtr listener;
        internal NotificationListener(IntPtr listener) { this.listener = listener; }
    }
    /// @brief Contains information about a disconnect listener to use when removing a listener
    public class DisconnectedListener {
        internal IntPtr listener;
        internal DisconnectedListener(IntPtr listener) { this.listener = listener; }
    }

    /// @brief Initiates a connection with the notification service. ConnectCallback will be invoked on completion.
    /// @param callback Completion callback - always triggers
    /// @note	A user can only be connected to the notification service from one source at any moment
    /// The latest createNotificationSessionAndConnect will be the one taking effect.
    public void Connect(ConnectCallback callback)
    {
        // The managed callback travels to native code as an opaque pointer and is resolved again
        // in OnConnectCallback.
        IntPtr data = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_GroupNotificationService_connect(connectCallback, data);
    }

    /// @brief Terminates the connection with the notification service
    public void Disconnect()
    {
        NimbleBridge_GroupNotificationService_disconnect();
    }

    /// @brief Attach to the notification service - must be called before receiving notifications
    public void Attach()
    {
        NimbleBridge_GroupNotificationService_attach();
    }

    /// @brief Detach to the notification service - stop receiving notifications
    public void Detach()
    {
        NimbleBridge_GroupNotificationService_detach();
    }

    /// @brief Begin listening for group notifications
    /// @param callback Will be called when notification event occurs
    public NotificationListener AddGroupNotificationListener(NotificationCallback callback)
    {
        IntPtr data = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        // The returned handle must be kept and passed to RemoveGroupNotificationListener to stop
        // delivery.
        return new NotificationListener(NimbleBridge_GroupNotificationService_addGroupNotificationListener(notificationCallback, data));
    }

    /// @brief Stop listening for group notifications
    /// @param listener notification listener instance
    public void RemoveGroupNotificationListener(NotificationListener listener)
    {
        // The zero check makes removal idempotent, since the handle is cleared after the first
        // native removal.
        if (listener.listener != IntPtr.Zero)
        {
            NimbleBridge_GroupNotificationService_removeGroupNotificationListener(listener.listener);
            listener.listener = IntPtr.Zero;
        }
    }

    /// @brief Begin listening for group disconnect events
    /// @param callback Will be called when disconnect event occurs
    public DisconnectedListener AddGroupDisconnectedListener(DisconnectedCallback callback)
    {
        IntPtr data = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        return new DisconnectedListener(NimbleBridge_GroupNotificationService_addGroupDisconnectedListener(disconnectedCallback, data));
    }

    /// @brief Stop listening for group disconnect events
    /// @param listener disconnect listener instance
    public void RemoveGroupDisconnectedListener(DisconnectedListener listener)
    {
        if (listener.listener != IntPtr.Zero)
        {
            NimbleBridge_GroupNotificationService_removeGroupDisconnectedListener(listener.listener);
            listener.listener = IntPtr.Zero;
        }
    }


    ////////////////////////////////////////////////////////////
    /////////////Listeners and native declarations /////////////
    ////////////////////////////////////////////////////////////
    #region ListenersAndNativeDeclarations
    [MonoPInvokeCallback(typeof(BridgeConnectCallback))]
    private static void OnConnectCallback(IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
        // The error is wrapped on the calling native thread, before the hop to the main thread.
        NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
        ConnectCallback callback = (ConnectCallback)helper.GetData(callbackDataPtr);
        // Unity APIs are main-thread only, so the user callback is queued rather than invoked on
        // the native thread.
        helper.RunOnMainThread(callbackDataPtr, () => callback(error));
    }

    /// <summary>
    /// Field order and types must match the native struct layout exactly, because the struct is
    /// passed by value through the Cdecl callback.
    /// </summary>
    private struct NativeNotification
    {
        public IntPtr fromPersonaId; // char*
        public IntPtr fromDisplayName; // char*
        public IntPtr groupId;
        public IntPtr groupDisplayName; // char*
        public IntPtr newRole; // char*
        public int type;
    }

    [MonoPInvokeCallback(typeof(BridgeNotificationCallback))]
    private static void OnNotificationCallback(NativeNotification nativeNotification, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
        GroupNotification notification = new GroupNotification();
        // All strings are copied here, during the native call, because the native buffers may not
        // outlive the callback; a null pointer yields a null string.
        notification.fromPersonaId = Marshal.PtrToStringAnsi(nativeNotification.fromPersonaId);
        notification.fromDisplayName = Marshal.PtrToStringAnsi(nativeNotification.fromDisplayName);
        notification.groupId = Marshal.PtrToStringAnsi(nativeNotification.groupId);
        notification.groupDisplayName = Marshal.PtrToStringAnsi(nativeNotification.groupDisplayName);
        notification.newRole = Marshal.PtrToStringAnsi(nativeNotification.newRole);
        // Direct cast from the native int; see the ordering rule on NotificationType.
        notification.type = (NotificationType)nativeNotification.type;
        NotificationCallback callback = (NotificationCallback)helper.GetData(callbackDataPtr);
        // The closure captures the already-copied managed struct, so no native memory is touched
        // on the main thread.
        helper.RunOnMainThread(callbackDataPtr, () => callback(notification));
    }

    [MonoPInvokeCallback(typeof(BridgeDisconnectedCallback))]
    private static void OnDisconnectedCallback(int disconnectedReason, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
        DisconnectedCallback callback = (DisconnectedCallback)helper.GetData(callbackDataPtr);
        // The int is cast to the messaging service's DisconnectionReason, so both sides must share
        // that numbering.
        helper.RunOnMainThread(callbackDataPtr, () => callback((NimbleBridge_MessagingService.DisconnectionReason)disconnectedReason));
    }

    /// <summary>
    /// Cdecl must match the calling convention the native library uses when invoking the callback.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeConnectCallback(IntPtr errorPtr, IntPtr callbackDataPtr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeNotificationCallback(NativeNotification nativeNotification, IntPtr callbackDataPtr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeDisconnectedCallback(int disconnectedReason, IntPtr callbackDataPtr);

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_GroupNotificationService_connect(BridgeConnectCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_GroupNotificationService_disconnect();

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_GroupNotificationService_attach();

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_GroupNotificationService_detach();

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern IntPtr NimbleBridge_GroupNotificationService_addGroupNotificationListener(BridgeNotificationCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_GroupNotificationService_removeGroupNotificationListener(IntPtr listener);

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern IntPtr NimbleBridge_GroupNotificationService_addGroupDisconnectedListener(BridgeDisconnectedCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceMessaging")]
    private static extern void NimbleBridge_GroupNotificationService_removeGroupDisconnectedListener(IntPtr listener);
    #endregion

    ////////////////////////////////////////////////////////////
    ////////////////// Implementation helpers //////////////////
    ////////////////////////////////////////////////////////////
    #region implementationHelpers
    /// @brief do not call this method explicitly - use NimbleBridge_GroupsServiceTypeHelper.GetComponent() instead
    /// @note This method is only here to ease the process of using this component with the InyectUtils API.
    public static NimbleBridge_GroupNotificationService GetComponent()
    {
        return new NimbleBridge_GroupNotificationService();
    }

    /// <summary>
    /// Private constructor so instances come only through GetComponent.
    /// </summary>
    private NimbleBridge_GroupNotificationService() { }
    #endregion
}
