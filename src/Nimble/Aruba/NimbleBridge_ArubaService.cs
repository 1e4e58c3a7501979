/*
 * Exposes the native Aruba service to managed code. Loads take a string dictionary that is
 * marshalled into a temporary native map. That map is freed right after the call returns, even if
 * the call throws. Each Register method turns a managed delegate into an opaque callback-data
 * pointer with the callback helper. It passes that pointer, together with a static trampoline from
 * NimbleBridge_ArubaEvent, to native code, and returns the native handler id. The matching
 * Unregister method takes that id. The class holds no fields, so every instance from GetComponent
 * behaves the same.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Nimble.Aruba;
using UnityEngine;

public class NimbleBridge_ArubaService
{

	#region External Methods

	/// <summary>
	/// The game-variables pointer is only guaranteed valid during the call, because the managed
	/// wrapper frees it in a finally block.
	/// </summary>
	[DllImport("NimbleCInterface")]
    public static extern void NimbleBridge_ArubaService_Load(string destinationName, IntPtr gameVariables);

	[DllImport("NimbleCInterface")]
    public static extern void NimbleBridge_ArubaService_LoadSingle(string destinationName, IntPtr gameVariables);

	/// <summary>
	/// Returns the native result directly; the managed wrapper adds no checks.
	/// </summary>
	[DllImport("NimbleCInterface")]
    public static extern bool NimbleBridge_ArubaService_ShowInterstitial(string destinationName);

	[DllImport("NimbleCInterface")]
    public static extern void NimbleBridge_ArubaService_SetGovernanceId(string governanceId);

	/// <summary>
	/// The handler id comes back as a 32-bit integer and is the only value the matching Unregister
	/// call needs.
	/// </summary>
	[DllImport("NimbleCInterface")]
    [return: MarshalAs(UnmanagedType.I4)]
    internal static extern int NimbleBridge_ArubaService_RegisterErrorHandler(NimbleBridge_ArubaEvent.BridgeErrorEventCallback callback, IntPtr callbackData);

	/// <summary>
	/// Takes only the id, so callers must keep the value the Register call returned.
	/// </summary>
	[DllImport("NimbleCInterface")]
    public static extern void NimbleBridge_ArubaService_UnregisterErrorHandler(int handlerId);

	[DllImport("NimbleCInterface")]
    [return: MarshalAs(UnmanagedType.I4)]
    internal static extern int NimbleBridge_ArubaService_RegisterMessageReadyHandler(NimbleBridge_ArubaEvent.BridgeMessageReadyEventCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
    public static extern void NimbleBridge_ArubaService_UnregisterMessageReadyHandler(int handlerId);

	[DllImport("NimbleCInterface")]
    [return: MarshalAs(UnmanagedType.I4)]
    internal static extern int NimbleBridge_ArubaService_RegisterLoadCompleteHandler(NimbleBridge_ArubaEvent.BridgeLoadCompleteEventCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
    public static extern void NimbleBridge_ArubaService_UnregisterLoadCompleteHandler(int handlerId);

	[DllImport("NimbleCInterface")]
    [return: MarshalAs(UnmanagedType.I4)]
    internal static extern int NimbleBridge_ArubaService_RegisterMultipleMessagesHandler(NimbleBridge_ArubaEvent.BridgeMultipleMessagesEventCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
    public static extern void NimbleBridge_ArubaService_UnregisterMultipleMessagesHandler(int handlerId);

	[DllImport("NimbleCInterface")]
    [return: MarshalAs(UnmanagedType.I4)]
    internal static extern int NimbleBridge_ArubaService_RegisterTrackCompleteHandler(NimbleBridge_ArubaEvent.BridgeTrackCompleteEventCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
    public static extern void NimbleBridge_ArubaService_UnregisterTrackCompleteHandler(int handlerId);

	[DllImport("NimbleCInterface")]
    [return: MarshalAs(UnmanagedType.I4)]
    internal static extern int NimbleBridge_ArubaService_RegisterShowCompleteHandler(NimbleBridge_ArubaEvent.BridgeShowCompleteEventCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
    public static extern void NimbleBridge_ArubaService_UnregisterShowCompleteHandler(int handlerId);

	[DllImport("NimbleCInterface")]
    [return: MarshalAs(UnmanagedType.I4)]
    internal static extern int NimbleBridge_ArubaService_RegisterMessageDismissedHandler(NimbleBridge_ArubaEvent.BridgeMessageDismissedEventCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
    public static extern void NimbleBridge_ArubaService_UnregisterMessageDismissedHandler(int handlerId);

	[DllImport("NimbleCInterface")]
    [return: MarshalAs(UnmanagedType.I4)]
    internal static extern int NimbleBridge_ArubaService_RegisterStoreShowBeginHandler(NimbleBridge_ArubaEvent.BridgeStoreShowBeginEventCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
    public static extern void NimbleBridge_ArubaService_UnregisterStoreShowBeginHandler(int handlerId);

	[DllImport("NimbleCInterface")]
    [return: MarshalAs(UnmanagedType.I4)]
    internal static extern int NimbleBridge_ArubaService_RegisterStoreShowCompleteHandler(NimbleBridge_ArubaEvent.BridgeStoreShowCompleteEventCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
    public static extern void NimbleBridge_ArubaService_UnregisterStoreShowCompleteHandler(int handlerId);

	/// <summary>
	/// Load and show callbacks each get their own callback-data pointer argument; the managed
	/// wrapper passes the same pointer to both.
	/// </summary>
	[DllImport("NimbleCInterface")]
    internal static extern void NimbleBridge_ArubaService_RegisterProvider(string messageType, 
                                                                            NimbleBridge_ArubaMessageProvider.BridgeLoadInterstitialCallback loadCallback, 
                                                                            IntPtr loadCallbackData,
                                                                            NimbleBridge_ArubaMessageProvider.BridgeShowInterstitialCallback showCallback, 
                                                                            IntPtr showCallbackData);
	#endregion

    /// <summary>
    /// Private, so instances come only from GetComponent.
    /// </summary>
    private NimbleBridge_ArubaService() {}

    /// <summary>
    /// Creates a new instance on every call; since the class has no state, any instance can be used
    /// for any call.
    /// </summary>
    public static NimbleBridge_ArubaService GetComponent()
    {
        return new NimbleBridge_ArubaService();
    }

    #region Public Interface

    /// <summary>
    /// The game variables are converted to a native map pointer first, so a conversion failure
    /// happens before any native load starts.
    /// </summary>
    public void Load(string destinationName, Dictionary<string, string> gameVariables)
    {
        var payloadPtr = MarshalUtility.ConvertDictionaryToPtr(gameVariables);
        try
        {
            NimbleBridge_ArubaService_Load(destinationName, payloadPtr);
        }
        finally
        {
            // Runs whether or not the native load throws, so the temporary map is freed exactly
            // once per call.
            MarshalUtility.DisposeMapPtr(payloadPtr);
        }
    }

    /// <summary>
    /// Same marshal, call and free sequence as Load, but it calls the native single-destination
    /// entry point.
    /// </summary>
    public void LoadSingle(string destinationName, Dictionary<string, string> gameVariables)
    {
        var payloadPtr = MarshalUtility.ConvertDictionaryToPtr(gameVariables);
        try
        {
            NimbleBridge_ArubaService_LoadSingle(destinationName, payloadPtr);
        }
        finally
        {
            MarshalUtility.DisposeMapPtr(payloadPtr);
        }
    }

    /// <summary>
    /// Thin pass-through; the returned bool is whatever the native library reports for this
    /// destination name.
    /// </summary>
    public bool ShowInterstitial(string destinationName)
    {
        return NimbleBridge_ArubaService_ShowInterstitial(destinationName);
    }

    /// <summary>
    /// Forwards the id to native code unchanged.
    /// </summary>
    public void SetGovernanceId(string governanceId)
    {
        NimbleBridge_ArubaService_SetGovernanceId(governanceId);
    }

    /// <summary>
    /// Each Register method follows the same three steps: fetch the callback helper, wrap the
    /// managed delegate as callback data, then register the matching static trampoline with that
    /// data.
    /// </summary>
    public int RegisterErrorHandler(NimbleBridge_ArubaEvent.ArubaErrorEventCallback callback)
    {
        var handler = NimbleBridge_CallbackHelper.Get();
        // The callback data is what native code later passes back to the trampoline, which lets
        // the trampoline find this managed delegate again.
        var callbackData = handler.MakeCallbackData(callback);
        // The returned id is the handle for UnregisterErrorHandler; registering the same delegate
        // twice makes two callback-data entries and two ids.
        return NimbleBridge_ArubaService_RegisterErrorHandler(NimbleBridge_ArubaEvent.OnErrorEventCallback, callbackData);
    }

    public int RegisterMessageReadyHandler(NimbleBridge_ArubaEvent.ArubaMessageReadyEventCallback callback)
    {
        var handler = NimbleBridge_CallbackHelper.Get();
        var callbackData = handler.MakeCallbackData(callback);
        return NimbleBridge_ArubaService_RegisterMessageReadyHandler(NimbleBridge_ArubaEvent.OnMessageReadyEventCallback, callbackData);
    }

    public int RegisterLoadCompleteHandler(NimbleBridge_ArubaEvent.ArubaLoadCompleteEventCallback callback)
    {
        var handler = NimbleBridge_CallbackHelper.Get();
        var callbackData = handler.MakeCallbackData(callback);
        return NimbleBridge_ArubaService_RegisterLoadCompleteHandler(NimbleBridge_ArubaEvent.OnLoadCompleteEventCallback, callbackData);
    }

    public int RegisterMultipleMessagesHandler(NimbleBridge_ArubaEvent.ArubaMultipleMessagesEventCallback callback)
    {
        var handler = NimbleBridge_CallbackHelper.Get();
        var callbackData = handler.MakeCallbackData(callback);
        return NimbleBridge_ArubaService_RegisterMultipleMessagesHandler(NimbleBridge_ArubaEvent.OnMultipleMessagesEventCallback, callbackData);
    }

    public int RegisterTrackCompleteHandler(NimbleBridge_ArubaEvent.ArubaTrackCompleteEventCallback callback)
    {
        var handler = NimbleBridge_CallbackHelper.Get();
        var callbackData = handler.MakeCallbackData(callback);
        return NimbleBridge_ArubaService_RegisterTrackCompleteHandler(NimbleBridge_ArubaEvent.OnTrackCompleteEventCallback, callbackData);
    }

    public int RegisterShowCompleteHandler(NimbleBridge_ArubaEvent.ArubaShowCompleteEventCallback callback)
    {
        var handler = NimbleBridge_CallbackHelper.Get();
        var callbackData = handler.MakeCallbackData(callback);
        return NimbleBridge_ArubaService_RegisterShowCompleteHandler(NimbleBridge_ArubaEvent.OnShowCompleteEventCallback, callbackData);
    }

    public int RegisterMessageDismissedHandler(NimbleBridge_ArubaEvent.ArubaMessageDismissedEventCallback callback)
    {
        var handler = NimbleBridge_CallbackHelper.Get();
        var callbackData = handler.MakeCallbackData(callback);
        return NimbleBridge_ArubaService_RegisterMessageDismissedHandler(NimbleBridge_ArubaEvent.OnMessageDismissedEventCallback, callbackData);
    }

    public int RegisterStoreShowBeginHandler(NimbleBridge_ArubaEvent.ArubaStoreShowBeginEventCallback callback)
    {
        var handler = NimbleBridge_CallbackHelper.Get();
        var callbackData = handler.MakeCallbackData(callback);
        return NimbleBridge_ArubaService_RegisterStoreShowBeginHandler(NimbleBridge_ArubaEvent.OnStoreShowBeginEventCallback, callbackData);
    }

    public int RegisterStoreShowCompleteHandler(NimbleBridge_ArubaEvent.ArubaStoreShowCompleteEventCallback callback)
    {
        var handler = NimbleBridge_CallbackHelper.Get();
        var callbackData = handler.MakeCallbackData(callback);
        return NimbleBridge_ArubaService_RegisterStoreShowCompleteHandler(NimbleBridge_ArubaEvent.OnStoreShowCompleteEventCallback, callbackData);
    }

    /// <summary>
    /// Registers one provider object for a message type; native load and show requests for that
    /// type reach the provider through the trampolines in NimbleBridge_ArubaMessageProvider.
    /// </summary>
    public void RegisterProvider(string messageType, NimbleBridge_ArubaMessageProvider.ArubaMessageProvider provider)
    {
        var handler = NimbleBridge_CallbackHelper.Get();
        // A single callback-data pointer wraps the provider, so both trampolines resolve to the
        // same provider instance.
        var callbackData = handler.MakeCallbackData(provider);
        // Returns nothing, so this wrapper gives no id to unregister the provider.
        NimbleBridge_ArubaService_RegisterProvider(messageType,
                                                    NimbleBridge_ArubaMessageProvider.OnLoadInterstitialCallback,
                                                    callbackData,
                                                    NimbleBridge_ArubaMessageProvider.OnShowInterstitialCallback,
                                                    callbackData);
    }

    /// <summary>
    /// Each Unregister method passes the id straight through; an id that was never returned by the
    /// matching Register call is handled by native code.
    /// </summary>
    public void UnregisterErrorHandler(int handlerId)
    {
        NimbleBridge_ArubaService_UnregisterErrorHandler(handlerId);
    }

    public void UnregisterMessageReadyHandler(int handlerId)
    {
        NimbleBridge_ArubaService_UnregisterMessageReadyHandler(handlerId);
    }

    public void UnregisterLoadCompleteHandler(int handlerId)
    {
        NimbleBridge_ArubaService_UnregisterLoadCompleteHandler(handlerId);
    }

    public void UnregisterMultipleMessagesHandler(int handlerId)
    {
        NimbleBridge_ArubaService_UnregisterMultipleMessagesHandler(handlerId);
    }

    public void UnregisterTrackCompleteHandler(int handlerId)
    {
        NimbleBridge_ArubaService_UnregisterTrackCompleteHandler(handlerId);
    }

    public void UnregisterShowCompleteHandler(int handlerId)
    {
        NimbleBridge_ArubaService_UnregisterShowCompleteHandler(handlerId);
    }

    public void UnregisterStoreShowBeginHandler(int handlerId)
    {
        NimbleBridge_ArubaService_UnregisterStoreShowBeginHandler(handlerId);
    }

    public void UnregisterStoreShowCompleteHandler(int handlerId)
    {
        NimbleBridge_ArubaService_UnregisterStoreShowCompleteHandler(handlerId);
    }

    #endregion
}

namespace Nimble.Aruba {
    /// <summary>
    /// Native array returned by a response's destination getter: a count and a pointer to the first
    /// element.
    /// </summary>
    internal struct NimbleBridge_ArubaDestinationArray {
        public int Size;
		/// <summary>
		/// Read together with Size by MarshalUtility.ConvertPtrToArray and released only through
		/// the dispose function below.
		/// </summary>
		public IntPtr Destinations;

        [DllImport("NimbleCInterface")]
        public static extern void NimbleBridge_ArubaDestinationArray_Dispose(NimbleBridge_ArubaDestinationArray wrapper);
    }
}
