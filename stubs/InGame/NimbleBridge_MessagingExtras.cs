// Stands in for the pieces of the Nimble SDK's messaging bridge that the game's messaging files use
// but do not carry: the muted/unmuted user messages and the native layout of a broadcast message.
// Compiled into the game assembly because they build on the game's messaging types.
using System;
using System.Runtime.InteropServices;

/// <summary>A message telling that a user was muted in a channel.</summary>
public class NimbleBridge_UserMutedMessage : NimbleBridge_MessagingMessage
{
    internal NimbleBridge_UserMutedMessage(IntPtr handle) : base(handle)
    {
    }
}

/// <summary>A message telling that a user was unmuted in a channel.</summary>
public class NimbleBridge_UserUnmutedMessage : NimbleBridge_MessagingMessage
{
    internal NimbleBridge_UserUnmutedMessage(IntPtr handle) : base(handle)
    {
    }
}

/// <summary>
/// A broadcast message as native code lays it out: its events are a native array.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct NimbleBridge_MessagingBroadcastMessageImpl
{
    public string broadcastId;
    public string senderId;
    public string status;
    public NimbleBridge_MessagingBroadcastEventArray events;
    public long created;
    public long updated;

    /// <summary>A managed copy, with the events copied out of native memory.</summary>
    public NimbleBridge_MessagingBroadcastMessage ToMessage()
    {
        NimbleBridge_MessagingBroadcastMessage message = new NimbleBridge_MessagingBroadcastMessage();
        message.broadcastId = broadcastId;
        message.senderId = senderId;
        message.status = status;
        message.events = MarshalUtility.ConvertPtrToArray<NimbleBridge_MessagingBroadcastEvent>(events.Size, events.Events);
        message.created = created;
        message.updated = updated;
        return message;
    }
}
