/*
 * Wraps a native message handle as a notification message and reads its notification type from the
 * native messaging library as an integer, cast to the enum.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_NotificationMessage : NimbleBridge_MessagingMessage
{
    [DllImport("NimbleCInterfaceMessaging", EntryPoint = "NimbleBridge_NotificationMessage_getNotificationType")]
    static extern int NimbleBridge_NotificationMessage_getNotificationType(NimbleBridge_MessagingMessage wrapper);

    internal NimbleBridge_NotificationMessage(IntPtr handle) : base(handle)
    {
    }

    //  returns a NimbleBridge_NotificationType
    public NimbleBridge_NotificationType GetNotificationType()
    {
        // The cast does not check that the returned number is a defined enum value.
        return (NimbleBridge_NotificationType)NimbleBridge_NotificationMessage_getNotificationType(this);
    }
}
