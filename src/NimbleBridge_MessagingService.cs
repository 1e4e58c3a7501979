using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;


//! MessagingService / C# Bridge
/*!
 Non persistent Messaging API
*/
public class NimbleBridge_MessagingService
{
    /// <summary>
    /// The listener for  MessagingService
    /// </summary>
    public class ChatInvitationReceivedListener
    {
        /// <summary>
        /// Only this class creates these handles; callers get them from
        /// AddChatInvitationReceivedListener and pass them back to
        /// RemoveChatInvitationReceivedListener.
        /// </summary>
        internal ChatInvitationReceivedListener(IntPtr listener)
        {
            this.listener = listener;
        }

        /// <summary>
        /// Native listener handle. It is set to IntPtr.Zero once removed, so a second remove call
        /// does nothing.
        /// </summary>
        internal IntPtr listener;
    }

    /// <summary>
    /// The listener for MessagingService message receiption
    /// </summary>
    public class MessageReceivedListener
    {
        internal MessageReceivedListener(IntPtr listener)
        {
            this.listener = listener;
        }

        /// <summary>
        /// Native listener handle. It is set to IntPtr.Zero once removed, so a second
        /// RemoveMessageReceivedListener call does nothing.
        /// </summary>
        internal IntPtr listener;
    }

    /// <summary>
    /// An argument to AssignWorldChat
    /// <param name="worldChatName"> The name of the world to which to connect</param>
    /// <param name="shardIndex"> The index of the shard to connect to, or -1 (the default value) to let the SDK choose one.</param>
    /// </summary>
    public struct WorldChatAssignRequest
    {
        /// <summary>
        /// Sets shardIndex to -1, so the SDK picks the shard. A default(WorldChatAssignRequest)
        /// would instead carry shard 0 and a null name.
        /// </summary>
        public WorldChatAssignRequest(string worldChatName)
        {
            this.worldChatName = worldChatName;
            this.shardIndex = -1;
        }

        public WorldChatAssignRequest(string worldChatName, int shardIndex)
        {
            this.worldChatName = worldChatName;
            this.shardIndex = shardIndex;
        }

        public string worldChatName;
        /// <summary>
        /// -1 means the SDK chooses. Other values name a specific shard, for example 3 asks for
        /// shard 3.
        /// </summary>
        public int shardIndex;
    };

    /// <summary>
    /// The values match what the native shard array holds. OnFetchShardsCallback reads it straight
    /// from native memory as this struct.
    /// </summary>
    public struct Shard
    {
        public Shard(int index, int size)
        {
            this.index = index;
            this.size = size;
        }

        public int index;
        public int size;
    };


    /// <summary>
    /// A representation of a request to join or create a chat room
    /// <param name="channel">
    /// The object that represents the messaging channel to which the invitation has been sent.<br>
    /// A reference to NimbleBridge_MessagingChannel object that represents the messaging channel.<br>
    /// You can retrieve the list of the channels that the customer belongs to by calling the attach method
    /// </param>
    /// <param name="fromUserId"> The user id of this message`s sender</param>
    /// <param name="members"> The user ids of the chat members</param>
    /// </summary>
    public struct ChatInvitation
    {
        public NimbleBridge_MessagingChannel channel;
        public string fromUserId;
        public List<string> members;
    }

    // The callback on chat invitation received
    public delegate void ChatInvitationReceivedCallback(ChatInvitation invitation);

    // The callback for request that results a list of Channels
    public delegate void ConnectCallback(NimbleBridge_MessagingChannel[] channels, NimbleBridge_Error error);

    // The callback for request that results a list of Shards
    public delegate void FetchShardsCallback(int startIndexRequested,
                                            int countRequested,
                                            string worldName,
                                            Shard[] shardArray,
                                            int totalShardCount,
                                            NimbleBridge_Error error);
    // The callback for request that may fail without any additonal results data
    public delegate void GenericCallback(NimbleBridge_Error error);

    // The callback on message received
    public delegate void MessageReceivedCallback(NimbleBridge_MessagingMessage message);

    // The reason for an invocation to OnDisconnect()
    public enum DisconnectionReason
    {
        EXPLICIT_DISCONNECT,
        APP_SUSPENDED,
        USER_ID_CHANGE,
        CONNECTION_ERROR
    };

    /// <summary>
    /// Configuration returned by the server to indicate the capabilities of the game.
    /// <param name="remainingDailyShardSwitchCount">
    /// The number of remaining daily shard switches.
    /// </param>
    /// <param name="maxShards">
    /// The maximum number of shards supported per game.
    /// </param>
    /// <param name="maxShardSize">
    /// The maximum number of players supported per shard.
    /// </param>
    /// <param name="maxWorldNamesPerGame">
    /// The maximum number of world names supported per game.
    /// </param>
    /// <param name="maxDailyShardSwitchCount">
    /// The maximum number of daily shard switches.
    /// </param>
    /// </summary>
    public struct MessagingConfig
    {
        public int remainingDailyShardSwitchCount;
        public int maxShards;
        public int maxShardSize;
        public int maxWorldNamesPerGame;
        public int maxDailyShardSwitchCount;
    }

    /// <summary>
    /// The callback for a world chat assign request.
    /// </summary>
    public delegate void WorldChatAssignCallback(WorldChatAssignResponse response, NimbleBridge_Error error);

    /// <summary>
    /// The callback for a messaging configuration request.
    /// </summary>
    public delegate void WorldChatConfigCallback (MessagingConfig config, NimbleBridge_Error error);
   
    /// <summary>
    /// The object containing the response corresponding to a world chat assign request.
    /// * <param name="remainingDailyShardSwitchCount">
    /// The number of shard chat switches remaining for the user in a day.
    /// <param name="channel">
    /// The object that represents the messaging channel to which the invitation has been sent.<br>
    /// A reference to NimbleBridge_MessagingChannel object that represents the messaging channel.<br>
    /// You can retrieve the list of the channels that the player belongs to by calling the attach method
    /// </param>
    /// * <param name="shardIndex">
	/// The index of the shard (Chatroom) assigned to the player
    /// </param>
	/// * <param name="worldChatName">
	/// The name of world to which the player was assigned.
	/// </param>
    /// </summary>
    public struct WorldChatAssignResponse
    {
        public int remainingDailyShardSwitchCount;
        public NimbleBridge_MessagingChannel channel;
        public int shardIndex;
        public string worldChatName;
    }

    /// <summary>
    /// The addition to the listener for NimbleBridge_MessagingService
    /// </summary>
    struct BridgeMessagingNotificationListener
    {
        // Held in static fields so the function pointers given to native code stay valid.
        private static readonly BridgeOnConnectionErrorCallback connectionErrorDelegate = OnConnectionErrorCallback;
        private static readonly BridgeOnDisconnectedCallback disconnectedDelegate = OnDisconnectedCallback;

        // Constructor for the listener taking a callback data handle
        public BridgeMessagingNotificationListener(IntPtr cbPtr)
        {
            // The delegates are kept in static fields, and only their function pointers go
            // to native code.
            onConnectionError = Marshal.GetFunctionPointerForDelegate(connectionErrorDelegate);
            onDisconnected = Marshal.GetFunctionPointerForDelegate(disconnectedDelegate);
            // Handle from MakeCallbackData that points to the managed notification listener. The
            // two static callbacks resolve it through GetData.
            data = cbPtr;
        }

        public IntPtr onConnectionError;
        public IntPtr onDisconnected;
        public IntPtr data;
    }

    /// <summary>
    /// Private so that instances are only created through GetComponent.
    /// </summary>
    private NimbleBridge_MessagingService()
    {
    }

    /// <summary>
    /// Callback method for NimbleBridge_MessagingService 
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeChatInvitationReceivedCallback))]
    private static void OnChatInvitationReceivedCallback(NativeChatInvitation nativeInvitation, IntPtr callbackDataPtr)
    {
        // This runs on whatever thread the native SDK calls from. All managed objects are built
        // here, and only the user callback is moved to the main thread.
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

        ChatInvitation invitation = new ChatInvitation();

        // The channel wraps the native handle as it is, and no copy of the channel data is made.
        invitation.channel = new NimbleBridge_MessagingChannel(nativeInvitation.channelWrapper);

        // Reads a null-terminated ANSI string from native memory, so non-ANSI user ids rely on the
        // native side's encoding.
        invitation.fromUserId = Marshal.PtrToStringAnsi(nativeInvitation.fromUserId);

        string[] members = MarshalUtility.ConvertPtrToArray(nativeInvitation.memberArray);

        invitation.members = new List<string>();
        invitation.members.AddRange(members);

        // The delegate registered by AddChatInvitationReceivedListener, looked up from the same
        // data handle.
        var callback = (ChatInvitationReceivedCallback)callbackHelper.GetData(callbackDataPtr);

        // The data handle is passed along with the action, so the helper can use it when
        // dispatching on the main thread.
        callbackHelper.RunOnMainThread(callbackDataPtr, () =>
        {
            callback(invitation);
        });
    }

    /// <summary>
    /// Callback method for NimbleBridge_MessagingService 
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeMessageReceivedCallback))]
    private static void OnMessageReceivedCallback(IntPtr messagePtr, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

        // The message is converted before the thread hop, while messagePtr is still valid inside
        // the native call.
        NimbleBridge_MessagingMessage message = NimbleBridge_MessagingMessage.PtrToMessage(messagePtr);

        var callback = (MessageReceivedCallback)callbackHelper.GetData(callbackDataPtr);

        callbackHelper.RunOnMainThread(callbackDataPtr, () =>
        {
            callback(message);
        });
    }

    /// <summary>
    /// Callback method for NimbleBridge_MessagingService  
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeConnectCallback))]
    private static void OnConnectCallback(NimbleBridge_MessagingChannelArray channelArray, IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

        // Copies Size channel handles out of the native array. A size of 0 gives an empty array,
        // not null.
        IntPtr[] channelRefs = MarshalUtility.ConvertPtrToArray<IntPtr>(channelArray.Size, channelArray.Channels);

        NimbleBridge_MessagingChannel[] channels = new NimbleBridge_MessagingChannel[channelRefs.Length];

        for (int i = 0; i < channels.Length; ++i)
        {
            channels[i] = new NimbleBridge_MessagingChannel(channelRefs[i]);
        }

        // An error wrapper is always built, even for a zero errorPtr, so callbacks always get a
        // non-null error object.
        NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);

        // Shared by Connect and FetchChannelList, so the stored delegate is always a
        // ConnectCallback.
        var callback = (ConnectCallback)callbackHelper.GetData(callbackDataPtr);

        callbackHelper.RunOnMainThread(callbackDataPtr, () =>
        {
            callback(channels, error);
        });
    }

    /// <summary>
    /// Callback method for NimbleBridge_MessagingService  
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeGenericCallback))]
    private static void OnGenericCallback(IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

        // Shared by InitiateChat and SendMessage, and only the error is reported.
        NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);

        var callback = (GenericCallback)callbackHelper.GetData(callbackDataPtr);

        callbackHelper.RunOnMainThread(callbackDataPtr, () =>
        {
            callback(error);
        });
    }

	/// <summary>
	/// Callback method World Chat Assign 
	/// </summary>
	[MonoPInvokeCallback(typeof(BridgeWorldChatAssignCallback))]
	private static void OnWorldChatAssignCallback(NativeWorldChatAssignResponse nativeResponse, IntPtr errorPtr, IntPtr callbackDataPtr)
	{
		NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

	    WorldChatAssignResponse response = new WorldChatAssignResponse();
        response.remainingDailyShardSwitchCount = nativeResponse.remainingDailyShardSwitchCount;
	    // The channel, the switch count and the index are all copied before the main-thread hop,
	    // because the native struct only lives during this call.
	    response.channel = new NimbleBridge_MessagingChannel(nativeResponse.channelWrapper);
        response.shardIndex = nativeResponse.shardIndex;
        // Copies the native world name into a managed string now, before the native memory can go
        // away.
        response.worldChatName = Marshal.PtrToStringAnsi(nativeResponse.worldChatName);

		NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);

		var callback = (WorldChatAssignCallback)callbackHelper.GetData(callbackDataPtr);

		callbackHelper.RunOnMainThread(callbackDataPtr, () =>
		{
			callback(response, error);
		});
	}

    /// <summary>
    /// Callback method for world chat config fetch.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeWorldChatConfigCallback))]
    private static void OnWorldChatConfigCallback(MessagingConfig config, IntPtr errorPtr, IntPtr callbackDataPtr)
    {
	    NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

	    NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);

	    var callback = (WorldChatConfigCallback)callbackHelper.GetData(callbackDataPtr);

	    callbackHelper.RunOnMainThread(callbackDataPtr, () =>
	    {
		    callback(config, error);
	    });
    }

    /// <summary>
    /// worldName is marshalled by the runtime as a string, while shards come from a native array of
    /// Size entries.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeFetchShardsCallback))]
    private static void OnFetchShardsCallback(int startIndexRequested, int countRequested, string worldName, NimbleBridge_ShardArray shardArray, int totalShardCount, IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

        NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);

        // The shards are read in place as Shard values. Rebuilding each one in the loop gives the
        // game an array detached from native memory.
        Shard[] shardRefs = MarshalUtility.ConvertPtrToArray<Shard>(shardArray.Size, shardArray.Shards);

        Shard[] shards = new Shard[shardRefs.Length];

        for (int i = 0; i < shards.Length; ++i)
        {
            shards[i] = new Shard(shardRefs[i].index, shardRefs[i].size);
        }

        var callback = (FetchShardsCallback)callbackHelper.GetData(callbackDataPtr);

        callbackHelper.RunOnMainThread(callbackDataPtr, () =>
        {
            callback(startIndexRequested, countRequested, worldName, shards, totalShardCount, error);
        });
    }

    /// <summary>
    /// Callback method for NimbleBridge_MessagingService 
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeOnConnectionErrorCallback))]
    private static void OnConnectionErrorCallback(IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

        NimbleBridge_Error error = new NimbleBridge_Error(errorPtr);

        // The listener was registered with Connect, through
        // BridgeMessagingNotificationListener.data.
        var listener = (NimbleBridge_MessagingNotificationListener)callbackHelper.GetData(callbackDataPtr);

        callbackHelper.RunOnMainThread(callbackDataPtr, () =>
        {
            listener.OnConnectionError(error);
        });
    }

    /// <summary>
    /// Callback method for NimbleBridge_MessagingService which gets notified when the connection was closed
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeOnDisconnectedCallback))]
    private static void OnDisconnectedCallback(int reason, IntPtr callbackDataPtr)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

        var listener = (NimbleBridge_MessagingNotificationListener)callbackHelper.GetData(callbackDataPtr);

        callbackHelper.RunOnMainThread(callbackDataPtr, () =>
        {
            // The native int is cast straight to DisconnectionReason. Values 0 to 3 map in
            // declaration order, and other values pass through unnamed.
            listener.OnDisconnect((DisconnectionReason)reason);
        });
    }

    //  returns a new instance of NimbleBridge_MessagingService
    public static NimbleBridge_MessagingService GetComponent()
    {
        // Every call returns a new wrapper, and the wrapper holds no state; all state lives in the
        // native SDK.
        return new NimbleBridge_MessagingService();
    }

    /// <summary>
    /// This method is for handling chat invitation
    /// </summary>
    public ChatInvitationReceivedListener AddChatInvitationReceivedListener(ChatInvitationReceivedCallback callback)
    {
        // Each Add call makes a new callback-data entry, so adding the same callback twice
        // registers two listeners.
        IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        return new ChatInvitationReceivedListener(NimbleBridge_MessagingService_addChatInvitationReceivedListener(chatInvitationReceivedDelegate, callbackDataPtr));
    }

    /// <summary>
    /// This method removes the listener previously allocated by AddChatInvitationReceivedListener.
    /// </summary>
    public void RemoveChatInvitationReceivedListener(ChatInvitationReceivedListener listener)
    {
        // A zero handle means the listener was never added or was already removed, so this call
        // does nothing.
        if (listener.listener != IntPtr.Zero)
        {
            NimbleBridge_MessagingService_removeChatInvitationReceivedListener(listener.listener);

            // Cleared after removal, so later Remove calls with the same object are skipped.
            listener.listener = IntPtr.Zero;
        }
    }

    /// <summary>
    /// This method allocates a listener for the incoming messages.
    /// </summary>
    public MessageReceivedListener AddMessageReceivedListener(MessageReceivedCallback callback)
    {
        // Each Add call makes a new callback-data entry, so adding the same callback twice
        // registers two listeners.
        IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        return new MessageReceivedListener(NimbleBridge_MessagingService_addMessageReceivedListener(messageReceivedDelegate, callbackDataPtr));
    }

    /// <summary>
    /// This method removes the listener previously allocated by AddMessageReceivedListener.
    /// </summary>
    public void RemoveMessageReceivedListener(MessageReceivedListener listener)
    {
        if (listener.listener != IntPtr.Zero)
        {
            NimbleBridge_MessagingService_removeMessageReceivedListener(listener.listener);

            listener.listener = IntPtr.Zero;
        }
    }

    /// <summary>
    /// This method asynchronously connects to the Nimble Messaging Service.
    /// </summary>
    public void Connect(ConnectCallback callback, NimbleBridge_MessagingNotificationListener listener)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

        // Two separate data handles are made: one for the single connect result and one for the
        // listener that keeps getting notifications.
        IntPtr callbackDataPtr = callbackHelper.MakeCallbackData(callback);

        // The listener struct is passed by value and holds function pointers for connection error
        // and disconnect, plus the listener's data handle.
        var bridgeListener = new BridgeMessagingNotificationListener(callbackHelper.MakeCallbackData(listener));

        NimbleBridge_MessagingService_connect(connectDelegate, callbackDataPtr, bridgeListener);
    }

    /// <summary>
    /// This method disconnects from the Nimble Messaging Service.
    /// </summary>
    public void Disconnect()
    {
        NimbleBridge_MessagingService_disconnect();
    }

    /// <summary>
    /// This method To attach to service after connected to messaging
    /// </summary>
    public void Attach()
    {
        NimbleBridge_MessagingService_attach();
    }

    /// <summary>
    /// This method is to detach from Nimble Messaging Service, unallow user send and receiver message, 
    /// but keep connection to Nimble Socal Service, player login status.
    /// Will destroy all previous Channels.
    /// </summary>
    public void Detach()
    {
        NimbleBridge_MessagingService_detach();
    }

    /// <summary>
    /// This method fetches a list of channel last created
    /// </summary>
    public void FetchChannelList(ConnectCallback callback)
    {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();

        IntPtr callbackDataPtr = callbackHelper.MakeCallbackData(callback);

        // It reuses OnConnectCallback, so results arrive in the same shape as the channel list
        // from Connect.
        NimbleBridge_MessagingService_fetchChannelList(connectDelegate, callbackDataPtr);
    }

    /// <summary>
    /// This method is to start party chat , unallow add new member once created
    /// </summary>
    public void InitiateChat(List<string> userIds, GenericCallback callback)
    {
        IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        // Converts the user id list into a native array pointer that is handed to the native call.
        IntPtr arrayPtr = MarshalUtility.ConvertArrayToPtr(userIds);

        NimbleBridge_MessagingService_initiateChat(arrayPtr, genericDelegate, callbackDataPtr);
    }

    /// <summary>
    /// Assign the player to the shard (Chatroom).
    /// </summary>
    public void AssignWorldChat(WorldChatAssignRequest worldChatAssignRequest, WorldChatAssignCallback callback)
    {
        IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        // The request struct is marshalled by value, and a shardIndex of -1 leaves the shard
        // choice to the SDK.
        NimbleBridge_MessagingService_assignWorldChat(worldChatAssignRequest, worldChatAssignDelegate, callbackDataPtr);
    }

    /// <summary>
    /// This method attempts to fetch the configuration from the server.
    /// </summary>
    public void FetchWorldChatConfig(WorldChatConfigCallback callback)
    {
        IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        // The result reaches OnWorldChatConfigCallback, which passes the config and the error on
        // to the main thread.
        NimbleBridge_MessagingService_fetchWorldChatConfig(worldChatConfigDelegate, callbackDataPtr);
    }

    /// <summary>
    /// Requests count shards starting at startIndex, for example 0 and 10 for the first ten. The
    /// callback echoes both values back together with the total count.
    /// </summary>
    public void FetchWorldChatShards(string worldName, int startIndex, int count, FetchShardsCallback callback)
    {
        IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        // worldName is marshalled by the runtime for the native call, and the result arrives
        // through OnFetchShardsCallback.
        NimbleBridge_MessagingService_fetchWorldChatShards(worldName, startIndex, count, fetchShardsDelegate, callbackDataPtr);
    }

    /// <summary>
    /// This method sends the given message (f.ex. to a channel).
    /// </summary>
    public void SendMessage(NimbleBridge_MessagingMessage message, GenericCallback callback)
    {
        IntPtr callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        // The message object is passed to native code as it is, and the result only reports
        // success or an error.
        NimbleBridge_MessagingService_sendMessage(message, genericDelegate, callbackDataPtr);
    }

    /// <summary>
    /// The callback for events on chat invitation received 
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeChatInvitationReceivedCallback(NativeChatInvitation invitation, IntPtr callbackDataPtr);

    /// <summary>
    /// The callback for events on connection establishment request 
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeConnectCallback(NimbleBridge_MessagingChannelArray channelArray, IntPtr errorPtr, IntPtr callbackDataPtr);

    /// <summary>
    /// The callback for events on fetch shards request 
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeFetchShardsCallback(int startIndexRequested, int countRequested, string worldName, NimbleBridge_ShardArray shardArray, int totalShardCount, IntPtr errorPtr, IntPtr callbackDataPtr);

    /// <summary>
    /// The callback for events on generic request 
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeGenericCallback(IntPtr errorPtr, IntPtr callbackDataPtr);

    /// <summary>
    /// The callback for events on message received 
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeMessageReceivedCallback(IntPtr messagePtr, IntPtr callbackDataPtr);

    /// <summary>
    /// The callback for events on connection error 
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeOnConnectionErrorCallback(IntPtr errorPtr, IntPtr callbackDataPtr);

    /// <summary>
    /// The callback for events on disconnect 
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeOnDisconnectedCallback(int reason, IntPtr callbackDataPtr);

	/// <summary>
	/// The callback for events on world chat assign call  
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void BridgeWorldChatAssignCallback(NativeWorldChatAssignResponse response, IntPtr errorPtr, IntPtr callbackDataPtr);

	/// <summary>
	/// The callback for events on world chat config call.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void BridgeWorldChatConfigCallback(MessagingConfig config, IntPtr errorPtr, IntPtr callbackDataPtr);

    // Held in static fields so the delegates passed to native code stay reachable.
    private static readonly BridgeChatInvitationReceivedCallback chatInvitationReceivedDelegate = OnChatInvitationReceivedCallback;
    private static readonly BridgeMessageReceivedCallback messageReceivedDelegate = OnMessageReceivedCallback;
    private static readonly BridgeConnectCallback connectDelegate = OnConnectCallback;
    private static readonly BridgeGenericCallback genericDelegate = OnGenericCallback;
    private static readonly BridgeWorldChatAssignCallback worldChatAssignDelegate = OnWorldChatAssignCallback;
    private static readonly BridgeWorldChatConfigCallback worldChatConfigDelegate = OnWorldChatConfigCallback;
    private static readonly BridgeFetchShardsCallback fetchShardsDelegate = OnFetchShardsCallback;


	// A DLL import
	[DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_MessagingService_connect")]
    static extern void NimbleBridge_MessagingService_connect(BridgeConnectCallback callback, IntPtr callbackData, BridgeMessagingNotificationListener listener);

	// A DLL import
	[DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_MessagingService_disconnect")]
    static extern void NimbleBridge_MessagingService_disconnect();

	// A DLL import
	[DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_MessagingService_attach")]
    static extern void NimbleBridge_MessagingService_attach();

	// A DLL import
	[DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_MessagingService_detach")]
    static extern void NimbleBridge_MessagingService_detach();

	// A DLL import
	[DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_MessagingService_fetchChannelList")]
    static extern void NimbleBridge_MessagingService_fetchChannelList(BridgeConnectCallback callback, IntPtr callbackData);

	// A DLL import
	[DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_MessagingService_addChatInvitationReceivedListener")]
    static extern IntPtr NimbleBridge_MessagingService_addChatInvitationReceivedListener(BridgeChatInvitationReceivedCallback callback, IntPtr callbackData);

	// A DLL import
	[DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_MessagingService_removeChatInvitationReceivedListener")]
    static extern void NimbleBridge_MessagingService_removeChatInvitationReceivedListener(IntPtr listener);

	// A DLL import
	[DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_MessagingService_initiateChat")]
    static extern void NimbleBridge_MessagingService_initiateChat(IntPtr userIds, BridgeGenericCallback callback, IntPtr callbackData);

	// A DLL import
	[DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_MessagingService_addMessageReceivedListener")]
    static extern IntPtr NimbleBridge_MessagingService_addMessageReceivedListener(BridgeMessageReceivedCallback callback, IntPtr callbackData);

	// A DLL import
	[DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_MessagingService_removeMessageReceivedListener")]
    static extern void NimbleBridge_MessagingService_removeMessageReceivedListener(IntPtr listener);

	// A DLL import
	[DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_MessagingService_sendMessage")]
    static extern void NimbleBridge_MessagingService_sendMessage(NimbleBridge_MessagingMessage message, BridgeGenericCallback callback, IntPtr callbackData);

	// A DLL import
	[DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_MessagingService_assignWorldChat")]
	static extern void NimbleBridge_MessagingService_assignWorldChat(WorldChatAssignRequest worldChatAssignRequest, BridgeWorldChatAssignCallback callback, IntPtr callbackData);

    // A DLL import.
    [DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_MessagingService_fetchWorldChatConfig")]
    static extern void NimbleBridge_MessagingService_fetchWorldChatConfig(BridgeWorldChatConfigCallback callback, IntPtr callbackData);

    /// <summary>
    /// Loaded from the same native library as every other import in this class.
    /// </summary>
    [DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_MessagingService_fetchWorldChatShards")]
    static extern void NimbleBridge_MessagingService_fetchWorldChatShards(string worldName, int startIndex, int count, BridgeFetchShardsCallback callback, IntPtr callbackData);
}

// A C# type to wrap data for NimbleBridge_MessagingService
[StructLayout(LayoutKind.Sequential)]
struct NativeChatInvitation
{
    /// <summary>
    /// Field order must match the native struct, because the layout is sequential and read by
    /// value.
    /// </summary>
    public IntPtr channelWrapper;
    public IntPtr fromUserId;
    public IntPtr memberArray;
}

/// <summary>
/// Field order and types must match the native response struct, because ints and pointers are mixed
/// and a mismatch would shift every field after it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
struct NativeWorldChatAssignResponse
{
	public int remainingDailyShardSwitchCount;
	public IntPtr channelWrapper;
	public int shardIndex;
	public IntPtr worldChatName;
}
