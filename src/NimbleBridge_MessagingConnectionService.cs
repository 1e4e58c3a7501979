using System;
using System.Runtime.InteropServices;
using UnityEngine;

/**
 * A component for handling MessagingService connect, disconnect, listen to
 * disconnection events etc.
 */
public class NimbleBridge_MessagingConnectionService
{
    public delegate void ConnectCallback(NimbleBridge_Error error);

    // The connection reported an error as disconnection reason. Use
    // the connection error to find the exact issue for debugging.
    // Common reasons are: authentication failure, client is banned,
    // network error etc.
    public delegate void DisconnectedCallback(
        NimbleBridge_MessagingService.DisconnectionReason disconnectionReason
    );

    // Use to unregister disconnect callback.
    public class DisconnectedListener
    {
        internal IntPtr listener;
        internal DisconnectedListener(IntPtr listener)
        {
            this.listener = listener;
        }
    }

    /// <summary>
    /// Native code calls back through this delegate type, so its signature and Cdecl convention
    /// must match what the native library expects.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeConnectCallback(
        IntPtr errorPtr,
        IntPtr callbackDataPtr
    );

    [DllImport("NimbleCInterfaceMessaging")]
    static extern private void
    NimbleBridge_MessagingConnectionService_connect(
        BridgeConnectCallback callback,
        IntPtr callbackData
    );

    /// <summary>
    /// Marked for AOT so Mono can hand a static function pointer to native code; instance methods
    /// or lambdas cannot be used here.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(BridgeConnectCallback))]
    static private void OnConnectCallback(
        IntPtr errorPtr,
        IntPtr callbackDataPtr
    )
    {
        // This runs on whatever thread native code calls from, so the managed callback is fetched
        // here but only invoked inside RunOnMainThread.
        var helper = NimbleBridge_CallbackHelper.Get();
        var error = new NimbleBridge_Error(errorPtr);
        var callback = (ConnectCallback)helper.GetData(callbackDataPtr);
        helper.RunOnMainThread(
            callbackDataPtr,
            () => {
            if (callback != null) callback(error);
        });
    }

    /**
      Connect to the Messaging service. This requires the following
      conditions:
      - MessagingService singleton is prepared and ready.
      - IdentityService singleton is prepared and ready.
      - User is logged in.

      @param callback (ConnectCallback) [Optional]
    */
    public void Connect(ConnectCallback callback)
    {
        // The managed delegate is held by the helper and only its handle crosses to native code,
        // which passes it back unchanged to OnConnectCallback.
        var callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(
            callback
        );
        // Connect and Reconnect share OnConnectCallback, so both report through the same
        // ConnectCallback shape.
        NimbleBridge_MessagingConnectionService_connect(
            OnConnectCallback,
            callbackData
        );
    }


    [DllImport("NimbleCInterfaceMessaging")]
    static extern private void
    NimbleBridge_MessagingConnectionService_disconnect();

    /**
      Disconnect from the messaging service.
      It is OK to disconnect when you are not connected.
    */
    public void Disconnect()
    {
        NimbleBridge_MessagingConnectionService_disconnect();
    }

    [DllImport("NimbleCInterfaceMessaging")]
    static extern private void
    NimbleBridge_MessagingConnectionService_reconnect(
        BridgeConnectCallback callback,
        IntPtr callbackData
    );

    /**
      Reconnect to the messaging service. If it is not connected it is
      same as connect.
      @param callback (ConnectCallback) [Optional]
    */
    public void Reconnect(ConnectCallback callback)
    {
        var callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(
            callback
        );
        NimbleBridge_MessagingConnectionService_reconnect(
            OnConnectCallback,
            callbackData
        );
    }


    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeDisconnectedCallback(
        int disconnectedReason,
        IntPtr callbackDataPtr
    );

    [DllImport("NimbleCInterfaceMessaging")]
    static extern private IntPtr
    NimbleBridge_MessagingConnectionService_addDisconnectedListener(
        BridgeDisconnectedCallback callback,
        IntPtr callbackData
    );

    [AOT.MonoPInvokeCallback(typeof(BridgeDisconnectedCallback))]
    static private void OnDisconnectedCallback(
        int disconnectedReason,
        IntPtr callbackDataPtr
    )
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        // The reason arrives as a plain int and is cast to DisconnectionReason without a range
        // check, so values outside the enum pass through as is.
        var callback = (DisconnectedCallback)helper.GetData(callbackDataPtr);
        helper.RunOnMainThread(
            callbackDataPtr,
            () => {
                callback(
                    (NimbleBridge_MessagingService.DisconnectionReason)
                    disconnectedReason
                );
        });
    }


    /**
      Listen to "disconnected" event.
      @param callback (DisconnectedCallback)
      @return (DisconnectedListener) *Use to unregister.*
    */
    public DisconnectedListener AddDisconnectedListener(
        DisconnectedCallback callback
    )
    {
        // The callback data made here is passed to native code for the whole life of the listener,
        // because a disconnection can be reported any number of times.
        var callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(
            callback
        );
        // The native handle is wrapped so that callers can only give it back to
        // RemoveDisconnectedListener, never change it.
        return new DisconnectedListener(
            NimbleBridge_MessagingConnectionService_addDisconnectedListener(
                OnDisconnectedCallback,
                callbackData
            )
        );
    }


    [DllImport("NimbleCInterfaceMessaging")]
    static extern private void
    NimbleBridge_MessagingConnectionService_removeDisconnectedListener(
        IntPtr listener
    );

    /**
      Remove the "disconnected" listener.
      @param listener (DisconnectedListener)
    */
    public void RemoveDisconnectedListener(DisconnectedListener listener)
    {
        // Passing a null listener throws NullReferenceException before any native call is made.
        NimbleBridge_MessagingConnectionService_removeDisconnectedListener(
            listener.listener
        );
    }

    private NimbleBridge_MessagingConnectionService()
    {
        /* Not intended to be created outside. */
    }

    /**
      Retrieve the component.
    */
    public static NimbleBridge_MessagingConnectionService GetComponent()
    {
        // Every call returns a new wrapper; the instance holds no state, so all wrappers drive the
        // same native service.
        return new NimbleBridge_MessagingConnectionService();
    }
}
