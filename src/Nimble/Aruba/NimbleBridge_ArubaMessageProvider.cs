/*
 * Lets native code drive a managed interstitial provider. Native code calls the static bridge
 * callbacks with opaque callback data. That data is resolved back to the registered
 * ArubaMessageProvider, and the real work is queued through the callback helper's RunOnMainThread.
 * The public extern functions let managed code pass load results and dismissals back to the native
 * library by message type.
 */
using System;
using System.Runtime.InteropServices;
using Nimble.Aruba;
using UnityEngine;

public class NimbleBridge_ArubaMessageProvider
{
    /// <summary>
    /// Managed side of a provider: NimbleBridge_ArubaService.RegisterProvider stores one instance
    /// as callback data, and both bridge callbacks below cast that data back to this interface.
    /// </summary>
    public interface ArubaMessageProvider {
        void loadInterstitial(NimbleBridge_ArubaMessage message);
        bool showInterstitial();
    }

    #region Register External Callback

    public delegate void LoadInterstitialCallback (NimbleBridge_ArubaMessage message);
    public delegate bool ShowInterstitialCallback ();

    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_ArubaMessageProvider_Dispose(NimbleBridge_ArubaMessageProvider.ArubaMessageProvider wrapper);

    /// <summary>
    /// Managed code calls this to tell the native library whether loading the given message type
    /// succeeded.
    /// </summary>
    [DllImport("NimbleCInterface")]
    public static extern void NimbleBridge_ArubaMessageProvider_LoadInterstitialComplete(string messageType, bool loadSuccessful);

    [DllImport("NimbleCInterface")]
    public static extern void NimbleBridge_ArubaMessageProvider_MessageDismissed(string messageType);

    #endregion

    #region Setup Bridge Callback Translation
    /// <summary>
    /// Native signature for the load trampoline: a raw message pointer plus the callback-data
    /// pointer given at registration.
    /// </summary>
    internal delegate void BridgeLoadInterstitialCallback(IntPtr messagePtr, IntPtr callbackDataPtr);

    [MonoPInvokeCallback(typeof(BridgeLoadInterstitialCallback))]
    internal static void OnLoadInterstitialCallback(IntPtr messagePtr, IntPtr callbackDataPtr) {
        var handler = NimbleBridge_CallbackHelper.Get();
        // The message wrapper is built from the pointer here, on whatever thread native code calls
        // on, and the lambda below captures it for later.
        var message = new NimbleBridge_ArubaMessage(messagePtr);
        // The cast assumes the callback data was made from an ArubaMessageProvider, which
        // RegisterProvider does.
        var callback = (ArubaMessageProvider) handler.GetData(callbackDataPtr);
        handler.RunOnMainThread(() => callback.loadInterstitial(message));
    }

    internal delegate void BridgeShowInterstitialCallback (IntPtr callbackDataPtr);

    [MonoPInvokeCallback(typeof(BridgeShowInterstitialCallback))]
    internal static void OnShowInterstitialCallback (IntPtr callbackDataPtr) {
        var handler = NimbleBridge_CallbackHelper.Get();

        var callback = (ArubaMessageProvider) handler.GetData(callbackDataPtr);
        // The lambda discards the bool from showInterstitial, and this trampoline returns void, so
        // nothing is reported back to the native caller here.
        handler.RunOnMainThread(() => callback.showInterstitial());
    }
    #endregion
}

namespace Nimble.Aruba {
    /// <summary>
    /// Plain value struct, sequential by default, holding a count and a pointer to native elements;
    /// it is passed by value to its native dispose function.
    /// </summary>
    internal struct NimbleBridge_ArubaMessageArray{
        public int Size;
		public IntPtr Messages;

        [DllImport("NimbleCInterface")]
        public static extern void NimbleBridge_ArubaMessageArray_Dispose(NimbleBridge_ArubaMessageArray wrapper);
    }
}
