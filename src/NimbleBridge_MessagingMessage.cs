using System;
using System.Runtime.InteropServices;

/// <summary>
/// This is a wrapper to access a native MessagingMessage.
/// </summary>
public class NimbleBridge_MessagingMessage : SafeHandle
{
    /// <summary>
    /// Used to call a native function from Unity code.
    /// </summary>
    [DllImport("NimbleCInterfaceMessaging",
        EntryPoint = "NimbleBridge_MessagingMessage_Dispose")]
    private static extern void NimbleBridge_MessagingMessage_Dispose(IntPtr wrapper);

    /// <summary>
    /// Used to call a native function from Unity code.
    /// </summary>
    [DllImport("NimbleCInterfaceMessaging",
        EntryPoint = "NimbleBridge_MessagingMessage_getType")]
    private static extern int NimbleBridge_MessagingMessage_getType(IntPtr wrapper);

    /// <summary>
    /// Used to call a native function from Unity code.
    /// </summary>
    [DllImport("NimbleCInterfaceMessaging",
        EntryPoint = "NimbleBridge_MessagingMessage_getMessageId")]
    private static extern String NimbleBridge_MessagingMessage_getMessageId(IntPtr wrapper);

    /// <summary>
    /// Used to call a native function from Unity code.
    /// </summary>
    [DllImport("NimbleCInterfaceMessaging",
        EntryPoint = "NimbleBridge_MessagingMessage_getAuthorUserId")]
    private static extern String NimbleBridge_MessagingMessage_getAuthorUserId(IntPtr wrapper);

    /// <summary>
    /// Used to call a native function from Unity code.
    /// </summary>
    [DllImport("NimbleCInterfaceMessaging",
        EntryPoint = "NimbleBridge_MessagingMessage_getAuthorDisplayName")]
    private static extern String NimbleBridge_MessagingMessage_getAuthorDisplayName(IntPtr wrapper);

    /// <summary>
    /// Used to call a native function from Unity code.
    /// </summary>
    [DllImport("NimbleCInterfaceMessaging",
        EntryPoint = "NimbleBridge_MessagingMessage_getTimestamp")]
    private static extern long NimbleBridge_MessagingMessage_getTimestamp(IntPtr wrapper);

    /// <summary>
    /// The base is created with an invalid handle and ownsHandle set to true, and the real pointer
    /// is set afterwards. From then on, this wrapper disposes the native message when it is
    /// released.
    /// </summary>
    protected NimbleBridge_MessagingMessage(IntPtr handle) : base(IntPtr.Zero, true)
    {
        SetHandle(handle);
    }

    /// <summary>
    /// Converts a pointer to a message to a subclass of <see cref="NimbleBridge_MessagingMessage"/>
    /// which represents its class.
    /// </summary>
    /// <param name="ptr">A pointer to the message.</param>
    /// <returns>The wrapped message.</returns>
    public static NimbleBridge_MessagingMessage PtrToMessage(IntPtr ptr)
    {
        // The type is read straight from the raw pointer before any wrapper exists, because the
        // wrapper's subclass depends on that type.
        var type = (NimbleBridge_MessageType)(NimbleBridge_MessagingMessage_getType(ptr));
        switch (type)
        {
            case NimbleBridge_MessageType.CHAT_MESSAGE:
            {
                return new NimbleBridge_ChatMessage(ptr);
            }
            case NimbleBridge_MessageType.NOTIFICATION_MESSAGE:
            {
                return new NimbleBridge_NotificationMessage(ptr);
            }
            case NimbleBridge_MessageType.CUSTOM_MESSAGE:
            {
                return new NimbleBridge_CustomMessage(ptr);
            }
            case NimbleBridge_MessageType.MUTED_MESSAGE:
            {
                return new NimbleBridge_UserMutedMessage(ptr);
            }
            case NimbleBridge_MessageType.UNMUTED_MESSAGE:
            {
                return new NimbleBridge_UserUnmutedMessage(ptr);
            }
            // Any value outside the five known types throws instead of returning a base wrapper.
            // The pointer is then not wrapped here, so nothing disposes it.
            default:
            {
                throw new Exception("Got unknown message type: " + type);
            }
        }
    }

    /// <summary>
    /// A zero handle counts as invalid, so ReleaseHandle is never called for it and zero is never
    /// passed to the native dispose.
    /// </summary>
    public override bool IsInvalid
    {
        get
        {
            return IsClosed || handle == IntPtr.Zero;
        }
    }

    /// <summary>
    /// SafeHandle calls this once, when the handle is valid and owned. Returning true reports
    /// success, because the native dispose returns nothing to check.
    /// </summary>
    protected override bool ReleaseHandle()
    {
        NimbleBridge_MessagingMessage_Dispose(handle);
        return true;
    }

    /// <summary>
    /// Gets the type of this message.
    /// </summary>
    /// <returns>The type of this message.</returns>
    public NimbleBridge_MessageType GetMessageType()
    {
        // The type is read from native code on each call rather than cached, so it always matches
        // what PtrToMessage saw for the same pointer.
        return (NimbleBridge_MessageType)(NimbleBridge_MessagingMessage_getType(handle));
    }

    /// <summary>
    /// Gets the ID of this message.
    /// </summary>
    /// <returns>The ID of this message.</returns>
    public String GetMessageId()
    {
        return NimbleBridge_MessagingMessage_getMessageId(handle);
    }

    /// <summary>
    /// Gets the User ID of the author of this message.
    /// </summary>
    /// <returns>The User ID of the author of this message.</returns>
    public String GetAuthorUserId()
    {
        return NimbleBridge_MessagingMessage_getAuthorUserId(handle);
    }

    /// <summary>
    /// Gets the display name of the author of this message.
    /// </summary>
    /// <returns>The display name of the author of this message.</returns>
    public String GetAuthorDisplayName()
    {
        return NimbleBridge_MessagingMessage_getAuthorDisplayName(handle);
    }

    /// <summary>
    /// Gets the time this message was sent.
    /// </summary>
    /// <returns>The time this message was sent.</returns>
    public long GetTimestamp()
    {
        // The value is passed through exactly as native code returns it, as a long; no unit or
        // epoch conversion is applied here.
        return NimbleBridge_MessagingMessage_getTimestamp(handle);
    }
}
