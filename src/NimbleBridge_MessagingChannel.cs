using AOT;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Bridge wrapper for the native Nimble MessagingChannel object.
/// </summary>
public class NimbleBridge_MessagingChannel
{
  /// <summary>
  /// Native channel handle owned by this wrapper. The finalizer releases it and then sets it to
  /// IntPtr.Zero. Every native call on this instance passes it through unchanged.
  /// </summary>
  internal IntPtr wrapper;

  /// <summary>
  /// All imports bind to the same native library. Each export name must match exactly, or the first
  /// call throws EntryPointNotFoundException.
  /// </summary>
  [DllImport("NimbleCInterfaceMessaging")]
  internal static extern void NimbleBridge_MessagingChannel_dispose(IntPtr wrapper);

  [DllImport("NimbleCInterfaceMessaging")]
  internal static extern string NimbleBridge_MessagingChannel_getName(IntPtr wrapper);

  [DllImport("NimbleCInterfaceMessaging")]
  internal static extern string NimbleBridge_MessagingChannel_getId(IntPtr wrapper);

  /// <summary>
  /// The native side returns the channel type as a plain int. The Type property casts it to
  /// NimbleBridge_MessagingChannelType, so any value without a named member passes through
  /// unchanged.
  /// </summary>
  [DllImport("NimbleCInterfaceMessaging")]
  internal static extern int NimbleBridge_MessagingChannel_getType(IntPtr wrapper);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingChannel_leave(IntPtr wrapper, BridgeChannelCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingChannel_fetchMessageHistory(IntPtr channel, int count, BridgeFetchMessagesCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingChannel_fetchMessageHistoryWithTimestamp(IntPtr channel, int count, Int64 timestamp, BridgeFetchMessagesCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingChannel_sendMessage(IntPtr channel, NimbleBridge_MessagingMessage message, BridgeSendMessageCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingChannel_subscribe(IntPtr channel, BridgeChannelCallback callback, IntPtr callbackData, BridgeChannelListener listener);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingChannel_subscribeWithDetails(IntPtr channel, BridgeChannelDetailCallback callback, IntPtr callbackData, BridgeChannelListener listener);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingChannel_unsubscribe(IntPtr channel, BridgeChannelCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingChannel_muteUser(IntPtr channel, string userID, BridgeMuteUserCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingChannel_unmuteUser(IntPtr channel, string userID, BridgeMuteUserCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingChannel_muteGroupUser(IntPtr channel, string userID, BridgeMuteUserCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingChannel_unmuteGroupUser(IntPtr channel, string userID, BridgeMuteUserCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern IntPtr NimbleBridge_MessagingChannel_getMutedUsers(IntPtr channel);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingChannel_fetchMembers(IntPtr channel, BridgeFetchMembersCallback callback, IntPtr callbackData);

  [DllImport("NimbleCInterfaceMessaging")]
  private static extern void NimbleBridge_MessagingChannel_fetchMembersWithParams(IntPtr channel, FetchMembersRequest request, BridgeFetchMembersWithParamsCallback callback, IntPtr callbackData);

  /// <summary>
  /// Wraps a native pointer without copying it. Every callback below builds a new wrapper around
  /// the channel pointer it receives, and each wrapper's finalizer disposes that pointer.
  /// </summary>
  internal NimbleBridge_MessagingChannel(IntPtr wrapper)
  {
    this.wrapper = wrapper;
  }

  /// <summary>
  /// Under AOT compilation, native code can only call back into static methods marked with
  /// MonoPInvokeCallback. That is why every native-facing handler here is static and carries the
  /// attribute.
  /// </summary>
  [MonoPInvokeCallback(typeof(BridgeChannelCallback))]
  private static void OnChannelCallback(IntPtr errorPtr, IntPtr callbackDataPtr)
  {
    // The managed callback is looked up from its handle here, on the calling thread. Only the user
    // callback is queued for the main thread.
    var helper = NimbleBridge_CallbackHelper.Get();
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (ChannelCallback)helper.GetData(callbackDataPtr);

    helper.RunOnMainThread(callbackDataPtr, () =>
    {
      callback(error);
    });
  }

  /// <summary>
  /// The details struct arrives by value. Its fields are raw pointers with pointer-sized lengths,
  /// so all of it is turned into managed arrays before dispatching to the main thread.
  /// </summary>
  [MonoPInvokeCallback(typeof(BridgeChannelDetailCallback))]
  private static void OnChannelDetailCallback(ChannelDetailsImpl bridgeDetails, IntPtr errorPtr, IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();

    // Marshal the embedded types.
    ChannelDetails details = new ChannelDetails
    {
      channel = new NimbleBridge_MessagingChannel(bridgeDetails.channel)
    };
    // marshal the muted users
    MutedUserImpl[] mutedUsersImpl = MarshalUtility.ConvertPtrToArray<MutedUserImpl>(bridgeDetails.mutedUsersLength.ToInt32(), bridgeDetails.mutedUsers);
    // The queued lambda below reads only managed data, never native pointers. Keep it that way if
    // fields are added.
    MutedUser[] mutedUsers = new MutedUser[mutedUsersImpl.Length];
    for (int i = 0; i < mutedUsers.Length; i++)
    {
      // Each muted user carries its own mutedBy array. A user muted both by an admin and by
      // themselves yields two entries, for example {0, 1}.
      int[] mutedByIntArray = MarshalUtility.ConvertPtrToArray<int>(mutedUsersImpl[i].mutedByLength.ToInt32(), mutedUsersImpl[i].mutedBy);
      MutedUser user = new MutedUser
      {
        userId = mutedUsersImpl[i].userId,
        mutedBy = new MutedBy[mutedByIntArray.Length]
      };
      for (int j = 0; j < mutedByIntArray.Length; j++)
      {
        // The cast maps 0 to ADMIN_MUTED and 1 to USER_MUTED. Any other int becomes an unnamed
        // MutedBy value rather than throwing.
        user.mutedBy[j] = (MutedBy)mutedByIntArray[j];
      }
      mutedUsers[i] = user;
    }
    details.mutedUsers = mutedUsers;
    // Marshal the others.
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (ChannelDetailCallback)helper.GetData(callbackDataPtr);

    helper.RunOnMainThread(callbackDataPtr, () =>
    {
      callback(details, error);
    });
  }

  [MonoPInvokeCallback(typeof(BridgeFetchMessagesCallback))]
  private static void OnFetchMessagesCallback(IntPtr channelPtr, IntPtr messageArray, IntPtr errorPtr, IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();

    // Marshal the embedded types.
    var channel = new NimbleBridge_MessagingChannel(channelPtr);
    // Each element is turned into a managed message with PtrToMessage before dispatch, so the
    // callback gets managed objects only.
    var messages = MarshalUtility.ConvertPtrToArray(messageArray, NimbleBridge_MessagingMessage.PtrToMessage);
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (FetchMessagesCallback)helper.GetData(callbackDataPtr);

    helper.RunOnMainThread(callbackDataPtr, () =>
    {
      callback(channel, messages, error);
    });
  }

  [MonoPInvokeCallback(typeof(BridgeMuteUserCallback))]
  private static void OnMuteUserCallback(IntPtr channelPtr, string userId, IntPtr errorPtr, IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();

    // Marshal the embedded types.
    var channel = new NimbleBridge_MessagingChannel(channelPtr);
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (MuteUserCallback)helper.GetData(callbackDataPtr);

    helper.RunOnMainThread(callbackDataPtr, () =>
    {
      callback(channel, userId, error);
    });
  }

  [MonoPInvokeCallback(typeof(BridgeSendMessageCallback))]
  private static void OnSendMessageCallback(IntPtr channelPtr, IntPtr messagePtr, IntPtr errorPtr, IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();

    // Marshal the embedded types.
    var channel = new NimbleBridge_MessagingChannel(channelPtr);
    var message = NimbleBridge_MessagingMessage.PtrToMessage(messagePtr);
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (SendMessageCallback)helper.GetData(callbackDataPtr);

    helper.RunOnMainThread(callbackDataPtr, () =>
    {
      callback(channel, message, error);
    });
  }

  [MonoPInvokeCallback(typeof(BridgeFetchMembersCallback))]
  private static void OnFetchMembersCallback(IntPtr channelPtr, IntPtr membersPtr, IntPtr errorPtr, IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();

    // Marshal the channel, members, and error
    var channel = new NimbleBridge_MessagingChannel(channelPtr);
    // Members are converted to a string array here, before the switch to the main thread.
    var members = MarshalUtility.ConvertPtrToArray(membersPtr);
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (FetchMembersCallback)helper.GetData(callbackDataPtr);

    helper.RunOnMainThread(callbackDataPtr, () =>
    {
      callback(channel, members, error);
    });
  }

  [MonoPInvokeCallback(typeof(BridgeFetchMembersWithParamsCallback))]
  private static void OnFetchMembersWithParamsCallback(IntPtr channelPtr, NativeFetchMembersResponse nativeResponse, IntPtr errorPtr, IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();

    // Marshal the channel.
    var channel = new NimbleBridge_MessagingChannel(channelPtr);

    // Marshal the response.
    FetchMembersResponse response = new FetchMembersResponse
    {
      totalMemberCount = nativeResponse.totalMemberCount,
      startIndex = nativeResponse.startIndex
    };
    // The member array is converted before dispatch. It is then copied into a fresh List so the
    // response exposes a List<string> rather than an array.
    var members = MarshalUtility.ConvertPtrToArray(nativeResponse.memberArray);
    response.members = new List<string>();
    response.members.AddRange(members);

    // Marshal the error.
    var error = new NimbleBridge_Error(errorPtr);
    var callback = (FetchMembersWithParamsCallback)helper.GetData(callbackDataPtr);

    helper.RunOnMainThread(callbackDataPtr, () =>
    {
      callback(channel, response, error);
    });
  }

  /// <summary>
  /// Invoked for every message received after a subscription. Here the callback data holds the
  /// listener instead of a one-shot callback.
  /// </summary>
  [MonoPInvokeCallback(typeof(BridgeMessageReceivedCallback))]
  private static void OnMessageReceivedCallback(IntPtr channelPtr, IntPtr messagePtr, IntPtr callbackDataPtr)
  {
    var helper = NimbleBridge_CallbackHelper.Get();

    // Marshal the arguments.
    var channel = new NimbleBridge_MessagingChannel(channelPtr);
    var message = NimbleBridge_MessagingMessage.PtrToMessage(messagePtr);
    var listener = (NimbleBridge_MessagingChannelListener)helper.GetData(callbackDataPtr);

    helper.RunOnMainThread(callbackDataPtr, () =>
    {
      listener.OnMessageReceived(channel, message);
    });
  }

  /// <summary>
  /// The wrapper is zeroed after disposal, so this finalizer never passes the same handle to
  /// dispose twice.
  /// </summary>
  ~NimbleBridge_MessagingChannel() {
    // It is safe to call the dispose function more than once.
    if (wrapper != IntPtr.Zero) {
      NimbleBridge_MessagingChannel_dispose(wrapper);
      wrapper = IntPtr.Zero;
    }
  }

  public string Name
  {
    // Each property read calls into native code. Nothing is cached, so repeated reads reflect the
    // native state at that moment.
    get { return NimbleBridge_MessagingChannel_getName(wrapper); }
  }

  public string ChannelId
  {
    get { return NimbleBridge_MessagingChannel_getId(wrapper); }
  }

  public NimbleBridge_MessagingChannelType Type
  {
    get { return (NimbleBridge_MessagingChannelType)NimbleBridge_MessagingChannel_getType(wrapper); }
  }

  /*
  * @method Leave
  *
  * @param callback
  *     Callback invoked once the request is completed.
  */
  public void Leave(ChannelCallback callback)
  {
    // The callback is registered with the helper first, so native code receives a handle rather
    // than a managed delegate. OnChannelCallback resolves that handle back to the callback.
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_leave(wrapper, OnChannelCallback, callbackData);
  }

  /*
  * @method FetchMessageHistory
  *
  * @param count Number of messages to be fetched.
  * @param callback
  *     Callback invoked once the request is completed.
  */
  public void FetchMessageHistory(int count, FetchMessagesCallback callback)
  {
    // Shares OnFetchMessagesCallback with the timestamp overload. Both deliver the channel, the
    // messages and the error.
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_fetchMessageHistory(wrapper, count, OnFetchMessagesCallback, callbackData);
  }

  /*
  * @method FetchMessageHistory
  *
  * @param count Number of messages to be fetched.
  * @param timestamp Timestamp passed to the history fetch.
  * @param callback
  *     Callback invoked once the request is completed.
  */
  public void FetchMessageHistory(int count, Int64 timestamp, FetchMessagesCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_fetchMessageHistoryWithTimestamp(wrapper, count, timestamp, OnFetchMessagesCallback, callbackData);
  }

  /*
  * @method SendMessage
  *
  * @param message Message to be sent.
  * @param callback
  *     Callback invoked once the request is completed.
  */
  public void SendMessage(NimbleBridge_MessagingMessage message, SendMessageCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_sendMessage(wrapper, message, OnSendMessageCallback, callbackData);
  }

  /*
  * @method Subscribe
  *
  * Subscribe to the channel.
  *
  * @param callback Callback invoked once the subscribe action is completed.
  * @param listener Listener notified of the messages received on the channel.
  */
  public void Subscribe(ChannelCallback callback, NimbleBridge_MessagingChannelListener listener)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackData = helper.MakeCallbackData(callback);
    // The listener is registered as separate callback data from the completion callback. Message
    // notifications therefore reach it independently of the subscribe result.
    BridgeChannelListener bridgeListener = new BridgeChannelListener(listener);
    NimbleBridge_MessagingChannel_subscribe(wrapper, OnChannelCallback, callbackData, bridgeListener);
  }

  /*
  * @method Subscribe
  *
  * Subscribe to the channel and receive the channel details.
  *
  * @param callback Callback invoked with the channel details once the subscribe action is completed.
  * @param listener Listener notified of the messages received on the channel.
  */
  public void Subscribe(ChannelDetailCallback callback, NimbleBridge_MessagingChannelListener listener)
  {
    var helper = NimbleBridge_CallbackHelper.Get();
    IntPtr callbackData = helper.MakeCallbackData(callback);
    // Same listener setup as the plain Subscribe. Only the completion path differs: it receives
    // ChannelDetails through OnChannelDetailCallback.
    BridgeChannelListener bridgeListener = new BridgeChannelListener(listener);
    NimbleBridge_MessagingChannel_subscribeWithDetails(wrapper, OnChannelDetailCallback, callbackData, bridgeListener);
  }

  /*
  * @method Unsubscribe
  *
  * @param callback
  *     Callback invoked once the unsubscribe action is completed.
  */
  public void Unsubscribe(ChannelCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_unsubscribe(wrapper, OnChannelCallback, callbackData);
  }

  /*
 * @method MuteUser
 *
 * @param userId id of the user to be muted.
 * @param callback
 *     Callback invoked once the request is completed.
 */
  public void MuteUser(string userId, MuteUserCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_muteUser(wrapper, userId, OnMuteUserCallback, callbackData);
  }

  /*
  * @method UnMuteUser
  *
  * @param userId id of the user to be unmuted.
  * @param callback
  *     Callback invoked once the request is completed.
  */
  public void UnMuteUser(string userId, MuteUserCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_unmuteUser(wrapper, userId, OnMuteUserCallback, callbackData);
  }

  /*
  * @method MuteGroupUser
  *
  * @param userId id of the user to be muted.
  * @param callback
  *     Callback invoked once the request is completed.
  */
  public void MuteGroupUser(string userId, MuteUserCallback callback)
  {
    // Group mute and unmute share OnMuteUserCallback with the single-user variants. The callback
    // therefore cannot tell which operation completed except by the delegate the caller passed.
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_muteGroupUser(wrapper, userId, OnMuteUserCallback, callbackData);
  }

  /*
  * @method UnMuteGroupUser
  *
  * @param userId id of the user to be unmuted.
  * @param callback
  *     Callback invoked once the request is completed.
  */
  public void UnMuteGroupUser(string userId, MuteUserCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_unmuteGroupUser(wrapper, userId, OnMuteUserCallback, callbackData);
  }

  /*
  * @method GetMutedUsers
  *
  * @return Array of muted user ids.
  */
  public string[] GetMutedUsers()
  {
    // This call is synchronous, unlike the other operations. The result is converted immediately
    // on the calling thread and no callback is involved.
    IntPtr usersPtr = NimbleBridge_MessagingChannel_getMutedUsers(wrapper);
    return MarshalUtility.ConvertPtrToArray(usersPtr);
  }

  /*
  * @method FetchMembers
  *
  * Fetches the members of the channel.
  *
  * @param callback Callback invoked when the operation completes.
  */
  public void FetchMembers(FetchMembersCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    NimbleBridge_MessagingChannel_fetchMembers(wrapper, OnFetchMembersCallback, callbackData);
  }

  /*
  * @method FetchMembers
  *
  * Fetches the members of the channel beginning at start index, up to the count specified.
  *
  * @param request Fetch request parameters.
  * @param callback Callback invoked when the operation completes.
  */
  public void FetchMembers(FetchMembersRequest request, FetchMembersWithParamsCallback callback)
  {
    IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
    // The request struct is passed by value. Its field order, startIndex then count, is what
    // native code receives.
    NimbleBridge_MessagingChannel_fetchMembersWithParams(wrapper, request, OnFetchMembersWithParamsCallback, callbackData);
  }

  // Standard completion callback type.
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeChannelCallback(
    IntPtr errorPtr,
    IntPtr callbackDataPtr);

  /// <summary>
  /// Parameter order must match the native function pointer exactly. The callback data handle is
  /// always the last argument.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeFetchMessagesCallback(
    IntPtr channelPtr,
    IntPtr messageArray,
    IntPtr errorPtr,
    IntPtr callbackDataPtr);

  /// <summary>
  /// userId is marshaled as a string for the duration of the call, and the handler captures the
  /// managed copy for the main-thread dispatch.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeMuteUserCallback(
    IntPtr channelPtr,
    string userId,
    IntPtr errorPtr,
    IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeSendMessageCallback(
    IntPtr channelPtr,
    IntPtr messagePtr,
    IntPtr errorPtr,
    IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeFetchMembersCallback(
    IntPtr channelPtr,
    IntPtr membersPtr,
    IntPtr errorPtr,
    IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeFetchMembersWithParamsCallback(
    IntPtr channelPtr,
    NativeFetchMembersResponse response,
    IntPtr errorPtr,
    IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeChannelDetailCallback(
    ChannelDetailsImpl details,
    IntPtr errorPtr,
    IntPtr callbackDataPtr);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  private delegate void BridgeMessageReceivedCallback(
    IntPtr channelPtr,
    IntPtr messagePtr,
    IntPtr callbackDataPtr);

  public delegate void ChannelCallback(NimbleBridge_Error error);

  public delegate void FetchMessagesCallback(NimbleBridge_MessagingChannel channel,
                                             NimbleBridge_MessagingMessage[] messages,
                                             NimbleBridge_Error error);

  public delegate void MuteUserCallback(NimbleBridge_MessagingChannel channel,
                                        string userId,
                                        NimbleBridge_Error error);

  public delegate void SendMessageCallback(NimbleBridge_MessagingChannel channel,
                                           NimbleBridge_MessagingMessage message,
                                           NimbleBridge_Error error);

  public delegate void FetchMembersCallback(NimbleBridge_MessagingChannel channel,
                                            string[] members,
                                            NimbleBridge_Error error);

  // Request to get the members in the channel within a certain range, used by fetchMembers
  public struct FetchMembersRequest
  {
    public int startIndex;
    public int count;

    public FetchMembersRequest(int startIndex, int count)
    {
      this.startIndex = startIndex;
      this.count = count;
    }
  };

  public delegate void FetchMembersWithParamsCallback(NimbleBridge_MessagingChannel channel,
                                                      FetchMembersResponse response,
                                                      NimbleBridge_Error error);

  /// <summary>
  /// A C# struct defaults to sequential layout. Native code reads onMessageReceived first and data
  /// second, so the field order must not change.
  /// </summary>
  private struct BridgeChannelListener {
    public IntPtr onMessageReceived;
    public IntPtr data;

    public BridgeChannelListener(NimbleBridge_MessagingChannelListener listener) {
      // Uses the static handler, so the function pointer refers to a method rather than to a
      // per-instance closure.
      this.onMessageReceived = Marshal.GetFunctionPointerForDelegate((BridgeMessageReceivedCallback)OnMessageReceivedCallback);
      data = NimbleBridge_CallbackHelper.Get().MakeCallbackData(listener);
    }
  }

  /*
  * @class ChannelDetails
  *
  * This struct is used to group the details of a messaging channel which is returned on successful
  * subscription to a channel using a listener. The details object has the channel this callback is
  * relevant for, an array of mute status for each users who has been restricted to send messages,
  * the mute status, and the user(admin or self) who did the mute action.
  */
  public struct ChannelDetails
  {
    public NimbleBridge_MessagingChannel channel;
    public MutedUser[] mutedUsers;
  };

  public enum MutedBy
  {
    ADMIN_MUTED,
    USER_MUTED
  };

  public struct MutedUser
  {
    public string userId;
    public MutedBy[] mutedBy;
  }

  public delegate void ChannelDetailCallback(ChannelDetails details,
                                             NimbleBridge_Error error);

  /// <summary>
  /// Field order and sizes must mirror the native response struct: two ints followed by a pointer
  /// to the member array.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  private struct NativeFetchMembersResponse
  {
    public int totalMemberCount;
    public int startIndex;
    public IntPtr memberArray;
  }

  // Response for fetching the members of the channel within a certain range
  public struct FetchMembersResponse
  {
    public int totalMemberCount;
    public int startIndex;
    public List<string> members;
  }

  // Encapsulated by the ChannelDetails struct.
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  private struct ChannelDetailsImpl
  {
    public IntPtr channel;
    public IntPtr mutedUsers;
    public IntPtr mutedUsersLength;
  }

  /// <summary>
  /// userId is marshaled as an ANSI string from the native struct. mutedBy points to an int array
  /// whose length is in mutedByLength.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  private struct MutedUserImpl
  {
    public string userId;
    public IntPtr mutedBy;
    public IntPtr mutedByLength;
  }
}
