/*
 * Exposes the native inbox notification service to managed code; connect, disconnect, attach,
 * detach and listener registration each forward to the native library. Every managed callback is
 * stored through NimbleBridge_CallbackHelper and turned into an opaque data pointer, which travels
 * with one of three static bridge delegates. When native code calls back, the bridge looks up the
 * managed callback by that pointer, converts the native arguments and hands the call to the helper
 * to run on the main thread. Add methods return listener objects that hold the native listener
 * pointer, which the matching Remove method passes back and then clears.
 */
using AOT;
using JetBrains.Annotations;
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_InboxNotificationService
{
    public delegate void ConnectCallback(NimbleBridge_Error error);

    public delegate void DisconnectedCallback(NimbleBridge_MessagingService.DisconnectionReason disconnectionReason);

    public enum NotificationType
    {
        NEW_INBOX_MESSAGE,
        UNDEFINED,
    }

    public struct InboxNotification
    {
        public string fromPersonaId;
        public string fromDisplayName;
        public string inboxMessageType;
        /// <summary>
        /// Set by casting the native int, so a number outside the two named members still yields an
        /// unnamed NotificationType value.
        /// </summary>
        public NotificationType type;
    };

    /// <summary>
    /// Matches the struct that native code passes by value, so the field order and types must stay
    /// as they are; each string arrives as a raw pointer.
    /// </summary>
    private struct NativeNotification
    {
        public IntPtr fromPersonaId;
        public IntPtr fromDisplayName;
        public IntPtr inboxMessageType;
        public int type;
    };

    public delegate void NotificationCallback(InboxNotification notification);

    [DllImport("NimbleCInterfaceMessaging", CallingConvention = CallingConvention.Cdecl)]
    static private extern void NimbleBridge_InboxNotificationService_connect
    (
        BridgeConnectCallback callback,
        IntPtr callbackData
    );

    [DllImport("NimbleCInterfaceMessaging", CallingConvention = CallingConvention.Cdecl)]
    static private extern void NimbleBridge_InboxNotificationService_disconnect();

    [DllImport("NimbleCInterfaceMessaging", CallingConvention = CallingConvention.Cdecl)]
    static private extern void NimbleBridge_InboxNotificationService_attach();

    [DllImport("NimbleCInterfaceMessaging", CallingConvention = CallingConvention.Cdecl)]
    static private extern void NimbleBridge_InboxNotificationService_detach();

    [DllImport("NimbleCInterfaceMessaging", CallingConvention = CallingConvention.Cdecl)]
    static private extern IntPtr NimbleBridge_InboxNotificationService_addInboxNotificationListener
    (
        BridgeNotificationCallback callback,
        IntPtr callbackData
    );

    [DllImport("NimbleCInterfaceMessaging", CallingConvention = CallingConvention.Cdecl)]
    static private extern void NimbleBridge_InboxNotificationService_removeInboxNotificationListener
    (
        IntPtr listener
    );

    [DllImport("NimbleCInterfaceMessaging", CallingConvention = CallingConvention.Cdecl)]
    static private extern IntPtr NimbleBridge_InboxNotificationService_addInboxDisconnectedListener
    (
        BridgeDisconnectedCallback callback,
        IntPtr callbackData
    );

    //remove the Disconnection Listener using the listener.
    [DllImport("NimbleCInterfaceMessaging", CallingConvention = CallingConvention.Cdecl)]
    static private extern void NimbleBridge_InboxNotificationService_removeInboxDisconnectedListener
    (
        IntPtr listener
    );

    /// <summary>
    /// Static fields keep these delegates reachable, so the garbage collector does not free them
    /// while native code still holds their function pointers.
    /// </summary>
    static private BridgeConnectCallback ConnectCB = OnConnectCallback;
    static private BridgeNotificationCallback NotificationCB = OnNotificationCallback;
    static private BridgeDisconnectedCallback DisconnectedCB = OnDisconnectedCallback;
    /// <summary>
    /// Private, so GetComponent is the only way to get an instance; instances hold no state, and
    /// all of them drive the same native service.
    /// </summary>
    private NimbleBridge_InboxNotificationService() { }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeConnectCallback(IntPtr errorPtr, IntPtr callbackDataPtr);

    [MonoPInvokeCallback(typeof(BridgeConnectCallback))]
    private static void OnConnectCallback(IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
        // Wrapped on the native calling thread, before the call is handed to the main thread.
        NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);
        // The data pointer was created in Connect from a ConnectCallback, so the cast matches what
        // was stored there.
        ConnectCallback callback = (ConnectCallback)helper.GetData(callbackDataPtr);
        helper.RunOnMainThread(callbackDataPtr, () => callback(error));
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeNotificationCallback(NativeNotification nativeNotification, IntPtr callbackDataPtr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeDisconnectedCallback(int disconnectedReason, IntPtr callbackDataPtr);

    [MonoPInvokeCallback(typeof(BridgeNotificationCallback))]
    private static void OnNotificationCallback(NativeNotification nativeNotification, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
        // PtrToStringAnsi copies each string into managed memory on this thread and returns null
        // for a zero pointer, so the struct can be used on the main thread afterwards.
        var notification = new InboxNotification
        {
            fromPersonaId = Marshal.PtrToStringAnsi(nativeNotification.fromPersonaId),
            fromDisplayName = Marshal.PtrToStringAnsi(nativeNotification.fromDisplayName),
            inboxMessageType = Marshal.PtrToStringAnsi(nativeNotification.inboxMessageType),
            type = (NotificationType)nativeNotification.type
        };
        NotificationCallback callback = (NotificationCallback)helper.GetData(callbackDataPtr);
        helper.RunOnMainThread(callbackDataPtr, () => callback(notification));
    }

    [MonoPInvokeCallback(typeof(BridgeDisconnectedCallback))]
    private static void OnDisconnectedCallback(int disconnectedReason, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
        DisconnectedCallback callback = (DisconnectedCallback)helper.GetData(callbackDataPtr);
        // The native int is cast to DisconnectionReason unchanged; an unknown value gives an
        // unnamed enum value.
        helper.RunOnMainThread(callbackDataPtr, () => callback((NimbleBridge_MessagingService.DisconnectionReason)disconnectedReason));
    }

    public void Connect(ConnectCallback callback)
    {
        // The stored callback goes to native code only as a data pointer; OnConnectCallback later
        // recovers it from that pointer.
        IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_InboxNotificationService_connect(ConnectCB, callbackData);
    }

    public void Disconnect()
    {
        NimbleBridge_InboxNotificationService_disconnect();
    }

    public void Attach()
    {
        NimbleBridge_InboxNotificationService_attach();
    }

    public void Detach()
    {
        NimbleBridge_InboxNotificationService_detach();
    }

    public NotificationListener AddInboxNotificationListener([NotNull] NotificationCallback callback)
    {
        IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        // Every listener shares the static NotificationCB; only callbackData tells the listeners
        // apart.
        return new NotificationListener(NimbleBridge_InboxNotificationService_addInboxNotificationListener(NotificationCB, callbackData));
    }

    public void RemoveInboxNotificationListener([NotNull] NotificationListener listener)
    {
        // A cleared or zero pointer skips the native call, so removing the same listener twice has
        // no further effect.
        if (listener.listener != IntPtr.Zero)
        {
            NimbleBridge_InboxNotificationService_removeInboxNotificationListener(listener.listener);
            listener.listener = IntPtr.Zero;
        }
    }

    public DisconnectedListener AddInboxDisconnectedListener([NotNull] DisconnectedCallback callback)
    {
        IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        return new DisconnectedListener(NimbleBridge_InboxNotificationService_addInboxDisconnectedListener(DisconnectedCB, callbackData));
    }

    public void RemoveInboxDisconnectedListener([NotNull] DisconnectedListener listener)
    {
        if (listener.listener != IntPtr.Zero)
        {
            NimbleBridge_InboxNotificationService_removeInboxDisconnectedListener(listener.listener);
            // Cleared after removal so this listener object cannot pass a stale pointer to native
            // code again.
            listener.listener = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Returns a new wrapper each time; because every method calls static natives, any two
    /// instances behave the same.
    /// </summary>
    public static NimbleBridge_InboxNotificationService GetComponent()
    {
        return new NimbleBridge_InboxNotificationService();
    }

    /// <summary>
    /// The listener pointer is internal, so only code in this assembly, chiefly the Remove methods,
    /// can read or clear it.
    /// </summary>
    public class NotificationListener
    {
        internal IntPtr listener;
        internal NotificationListener(IntPtr listener) { this.listener = listener; }
    }

    public class DisconnectedListener
    {
        internal IntPtr listener;
        internal DisconnectedListener(IntPtr listener) { this.listener = listener; }
    }
}
