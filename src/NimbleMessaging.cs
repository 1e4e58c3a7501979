/*
 * Declares messaging types: callbacks for broadcasts, inbox fetches and other inbox actions, and
 * listener interfaces for incoming channel messages and connection errors or disconnects. It also
 * holds enums for channel and message kinds, and managed message structs. The internal Array
 * structs pair a count with an IntPtr into unmanaged memory. Two of them import a Dispose function
 * from the NimbleCInterfaceMessaging library.
 */
using System;
using System.Runtime.InteropServices;

// C# interface for the Nexus Cpp interface for Messaging

public delegate void BroadcastCallback(NimbleBridge_MessagingBroadcastMessage[] messages, NimbleBridge_Error error);
public delegate void FetchInboxCallback(NimbleBridge_MessagingInboxMessage[] messages, NimbleBridge_InboxCursor cursor, NimbleBridge_Error error);
public delegate void InboxCallback(NimbleBridge_Error error);

public interface NimbleBridge_MessagingChannelListener
{
    void OnMessageReceived(NimbleBridge_MessagingChannel channel, NimbleBridge_MessagingMessage message);
};

public enum NimbleBridge_MessagingChannelType
{
    GROUP,
    INVITE,
    WORLD
};

public interface NimbleBridge_MessagingNotificationListener
{
    void OnConnectionError(NimbleBridge_Error error);
    /// <summary>
    /// DisconnectionReason is a type nested in NimbleBridge_MessagingService.
    /// </summary>
    void OnDisconnect(NimbleBridge_MessagingService.DisconnectionReason reason);
};

public enum NimbleBridge_MessageType
{
    CHAT_MESSAGE,
    NOTIFICATION_MESSAGE,
    CUSTOM_MESSAGE,
    MUTED_MESSAGE,
    UNMUTED_MESSAGE
};

public struct NimbleBridge_MessagingBroadcastEvent
{
    public string type;
    public long timestamp;
};

public struct NimbleBridge_MessagingBroadcastEventArray
{
    public Int32 Size;
    public IntPtr Events;
};

public struct NimbleBridge_MessagingBroadcastMessage
{
    public string broadcastId;
    public string senderId;
    public string status;
    public NimbleBridge_MessagingBroadcastEvent[] events;
    public long created;
    public long updated;
};

internal struct NimbleBridge_MessagingBroadcastMessageArray
{
    public Int32 Size;
    public IntPtr Messages;
};

internal struct NimbleBridge_MessagingChannelArray
{
    public Int32 Size;
    public IntPtr Channels;

    /// <summary>
    /// The array struct is passed by value, so Size and Channels are copied and the caller's copy
    /// still holds the same pointer after the native call.
    /// </summary>
    [DllImport("NimbleCInterfaceMessaging")]
    internal static extern void
    NimbleBridge_MessagingChannelArray_Dispose(NimbleBridge_MessagingChannelArray channels);
};

internal struct NimbleBridge_MessagingInboxMessageArray
{
    public Int32 Size;
    public IntPtr Messages;
};

public struct NimbleBridge_MessagingInboxMessage
{
    public string messageId;
    public string senderId;
    public string recipientId;
    public string messageContent;
    public string type;
    public string version;
    public string senderDisplayName;

    /// <summary>
    /// Makes read cross the native boundary as one byte; without it a bool field in a marshalled
    /// struct defaults to the four-byte BOOL form.
    /// </summary>
    [MarshalAs(UnmanagedType.I1)]
    public bool read;
};

internal struct NimbleBridge_ShardArray
{
    public Int32 Size;
    public IntPtr Shards;

    [DllImport("NimbleCInterfaceMessaging")]
    internal static extern void
    NimbleBridge_ShardArray_Dispose(NimbleBridge_ShardArray shards);
};
