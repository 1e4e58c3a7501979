using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Provides access to the Inbox API.
/// </summary>
public class NimbleBridge_InboxService
{
    /// <summary>
    /// Used to call a native function from Unity code.
    /// </summary>
    [DllImport("NimbleCInterfaceMessaging",
        EntryPoint = "NimbleBridge_InboxService_fetchInboxMessages")]
    private static extern void NimbleBridge_InboxService_fetchInboxMessages(
        int maxResults,
        BridgeFetchInboxCallback callback,
        IntPtr callbackData);

    /// <summary>
    /// Used to call a native function from Unity code.
    /// </summary>
    [DllImport("NimbleCInterfaceMessaging",
        EntryPoint = "NimbleBridge_InboxService_fetchInboxMessagesWithCursor")]
    private static extern void NimbleBridge_InboxService_fetchInboxMessagesWithCursor(
        NimbleBridge_InboxCursor cursor,
        int maxResults,
        BridgeFetchInboxCallback callback,
        IntPtr callbackData);

    /// <summary>
    /// Used to call a native function from Unity code.
    /// </summary>
    [DllImport("NimbleCInterfaceMessaging",
        EntryPoint = "NimbleBridge_InboxService_deleteMessages")]
    private static extern void NimbleBridge_InboxService_deleteMessages(
        IntPtr messageIds,
        BridgeInboxCallback callback,
        IntPtr callbackData);

    /// <summary>
    /// Used to call a native function from Unity code.
    /// </summary>
    [DllImport("NimbleCInterfaceMessaging",
        EntryPoint = "NimbleBridge_InboxService_updateReadStatus")]
    private static extern void NimbleBridge_InboxService_updateReadStatus(
        IntPtr messageIds,
        bool readStatus,
        BridgeInboxCallback callback,
        IntPtr callbackData);

    /// <summary>
    /// Used to call a native function from Unity code.
    /// </summary>
    [DllImport("NimbleCInterfaceMessaging",
        EntryPoint = "NimbleBridge_InboxService_sendBroadcastMessage")]
    private static extern void NimbleBridge_InboxService_sendBroadcastMessage(
        NimbleBridge_OutgoingBroadcast message,
        BridgeBroadcastCallback callback,
        IntPtr callbackData);

    /// <summary>
    /// Used to call a native function from Unity code.
    /// </summary>
    [DllImport("NimbleCInterfaceMessaging",
        EntryPoint = "NimbleBridge_InboxService_fetchBroadcast")]
    private static extern void NimbleBridge_InboxService_fetchBroadcast(
        String broadcastId,
        BridgeBroadcastCallback callback,
        IntPtr callbackData);

    /// <summary>
    /// Instances are created only through GetComponent, which hands out a new object on every call;
    /// the instance holds no state of its own.
    /// </summary>
    private NimbleBridge_InboxService() {}

    /// <summary>
    /// Gets a <see cref="NimbleBridge_InboxService"/> object.
    /// </summary>
    public static NimbleBridge_InboxService GetComponent()
    {
        return new NimbleBridge_InboxService();
    }

    /// <summary>
    /// Fetches inbox messages.
    /// </summary>
    /// <param name="callback">A callback that is called after the fetching is complete.</param>
    /// <param name="maxResults">The maximum number of messages to be fetched at a time.</param>
    public void FetchInboxMessages(FetchInboxCallback callback, int maxResults)
    {
        // The managed callback is stored by the helper and only an opaque pointer crosses into
        // native code. The same pointer comes back in callbackDataPtr and is used to find the
        // callback again.
        IntPtr callbackPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        // The static method OnFetchInboxCallback is passed rather than the caller's delegate, so
        // native code only ever receives a function marked for reverse P/Invoke.
        NimbleBridge_InboxService_fetchInboxMessages(maxResults,
            fetchInboxCallback, callbackPtr);
    }

    /// <summary>
    /// Fetches inbox messages starting from a specific position in the inbox.
    /// </summary>
    /// <param name="callback">A callback that is called after the fetching is complete.</param>
    /// <param name="cursor">The position from which to start fetching messages.</param>
    /// <param name="maxResults">The maximum number of messages to be fetched.</param>
    public void FetchInboxMessages(FetchInboxCallback callback, NimbleBridge_InboxCursor cursor, int maxResults)
    {
        IntPtr callbackPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        // The cursor marks where fetching resumes. The cursor handed to FetchInboxCallback can be
        // passed back here to fetch the next page.
        NimbleBridge_InboxService_fetchInboxMessagesWithCursor(cursor, maxResults,
            fetchInboxWithCursorCallback, callbackPtr);
    }

    /// <summary>
    /// Sends a broadcast message.
    /// </summary>
    /// <param name="broadcast">The broadcast to send.</param>
    /// <param name="callback">A callback that is called after the sending is complete.</param>
    public void SendBroadcastMessage(NimbleBridge_OutgoingBroadcast broadcast, BroadcastCallback callback)
    {
        IntPtr callbackPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        // Sending and fetching broadcasts share OnBroadcastCallback, so both report results as an
        // array of broadcast messages plus an error.
        NimbleBridge_InboxService_sendBroadcastMessage(broadcast, sendBroadcastCallback, callbackPtr);
    }

    /// <summary>
    /// Fetches a broadcast message.
    /// </summary>
    /// <param name="broadcastId">The ID of the broadcast to fetch.</param>
    /// <param name="callback">A callback that is called after the fetching is complete.</param>
    public void FetchBroadcast(String broadcastId, BroadcastCallback callback)
    {
        IntPtr callbackPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_InboxService_fetchBroadcast(broadcastId, fetchBroadcastCallback, callbackPtr);
    }

    /// <summary>
    /// This delegate is used to pass callbacks across interop boundaries.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeInboxCallback(IntPtr errorPtr, IntPtr callbackDataPtr);
    static BridgeInboxCallback deleteMessagesCallback;
    static BridgeInboxCallback updateReadStatusCallback;

    /// <summary>
    /// This delegate is used to pass callbacks across interop boundaries.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeFetchInboxCallback(NimbleBridge_MessagingInboxMessageArray messageArray,
        IntPtr cursorPtr, IntPtr errorPtr, IntPtr callbackDataPtr);
    static BridgeFetchInboxCallback fetchInboxCallback = OnFetchInboxCallback;
    static BridgeFetchInboxCallback fetchInboxWithCursorCallback = OnFetchInboxCallback;

    /// <summary>
    /// OnInboxCallback matches BridgeInboxCallback, the callback type that the delete and
    /// read-status entry points take.
    /// </summary>
    [MonoPInvokeCallbackAttribute(typeof(BridgeInboxCallback))]
    private static void OnInboxCallback(IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        // This runs on whatever thread native code calls back on. All wrapping happens here, and
        // only the user callback is deferred to the main thread.
        var helper = NimbleBridge_CallbackHelper.Get();
        // A NimbleBridge_Error is built even when errorPtr is zero, so the callback always
        // receives an error object.
        var error = new NimbleBridge_Error(errorPtr);
        var callback = (InboxCallback)helper.GetData(callbackDataPtr);
        // callbackDataPtr is passed to RunOnMainThread along with the action, which ties the
        // deferred call to the stored callback data.
        helper.RunOnMainThread(callbackDataPtr, () => callback(error));
    }

    /// <summary>
    /// Static methods marked with this attribute can be called from native code under Unity's AOT
    /// (ahead-of-time) compilation; instance methods and lambdas can't be.
    /// </summary>
    [MonoPInvokeCallbackAttribute(typeof(BridgeFetchInboxCallback))]
    private static void OnFetchInboxCallback(NimbleBridge_MessagingInboxMessageArray messageArray,
        IntPtr cursorPtr, IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        // Messages are copied into a managed array here, before the callback returns, while the
        // native array is still available. The callback later runs on the main thread.
        var messages = MarshalUtility.ConvertPtrToArray<NimbleBridge_MessagingInboxMessage>(
            messageArray.Size, messageArray.Messages);
        var cursor = new NimbleBridge_InboxCursor(cursorPtr);
        var error = new NimbleBridge_Error(errorPtr);
        var callback = (FetchInboxCallback)helper.GetData(callbackDataPtr);
        // The lambda captures already-converted values, so nothing read from native pointers is
        // touched once this method has returned.
        helper.RunOnMainThread(callbackDataPtr, () => callback(messages, cursor, error));
    }

    /// <summary>
    /// This delegate is used to pass callbacks across interop boundaries.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeBroadcastCallback(NimbleBridge_MessagingBroadcastMessageArray messageArray,
        IntPtr errorPtr, IntPtr callbackDataPtr);
    static BridgeBroadcastCallback sendBroadcastCallback = OnBroadcastCallback;
    static BridgeBroadcastCallback fetchBroadcastCallback = OnBroadcastCallback;

    /// <summary>
    /// The native struct type is converted into the public message type element by element. Both
    /// arrays have the same length, so an empty native array yields an empty result.
    /// </summary>
    [MonoPInvokeCallbackAttribute(typeof(BridgeBroadcastCallback))]
    private static void OnBroadcastCallback(NimbleBridge_MessagingBroadcastMessageArray messageArray,
        IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        var impls = MarshalUtility.ConvertPtrToArray<NimbleBridge_MessagingBroadcastMessageImpl>(
            messageArray.Size, messageArray.Messages);
        // Size drives the loop, so impls.Length and messages.Length always match.
        var messages = new NimbleBridge_MessagingBroadcastMessage[impls.Length];
        for (int i = 0; i < messages.Length; i++)
        {
            messages[i] = impls[i].ToMessage();
        }
        var error = new NimbleBridge_Error(errorPtr);
        var callback = (BroadcastCallback)helper.GetData(callbackDataPtr);
        helper.RunOnMainThread(callbackDataPtr, () => callback(messages, error));
    }
}
