/*
 * Wraps a native messaging inbox cursor in a SafeHandle, so the runtime releases it through the
 * native dispose call rather than leaving it to the caller. Clone and GetValue pass this handle
 * straight to the native library and return its result: a new wrapper from the clone call, or the
 * cursor's string value.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_InboxCursor : SafeHandle
{
    [DllImport("NimbleCInterfaceMessaging", CallingConvention = CallingConvention.Cdecl)]
    static private extern void NimbleBridge_MessagingInboxCursor_Dispose
    (
        IntPtr wrapper
    );

    [DllImport("NimbleCInterfaceMessaging", CallingConvention = CallingConvention.Cdecl)]
    static private extern NimbleBridge_InboxCursor NimbleBridge_MessagingInboxCursor_clone
    (
        NimbleBridge_InboxCursor wrapper
    );

    [DllImport("NimbleCInterfaceMessaging", CallingConvention = CallingConvention.Cdecl)]
    static private extern string NimbleBridge_MessagingInboxCursor_getValue
    (
        NimbleBridge_InboxCursor wrapper
    );

    /// <summary>
    /// Starts with a zero handle and ownership switched on, then adopts the given pointer, so
    /// ReleaseHandle will dispose it later.
    /// </summary>
    public NimbleBridge_InboxCursor(IntPtr handle) : base(System.IntPtr.Zero, true)
    {
        base.SetHandle(handle);
    }

    /// <summary>
    /// A zero pointer counts as invalid, and SafeHandle skips ReleaseHandle for invalid handles, so
    /// the dispose call never receives zero.
    /// </summary>
    public override bool IsInvalid { get { return base.IsClosed || handle == IntPtr.Zero; } }

    protected override bool ReleaseHandle()
    {
        // Returning true tells SafeHandle that the release succeeded.
        NimbleBridge_MessagingInboxCursor_Dispose(handle);
        return true;
    }

    public NimbleBridge_InboxCursor Clone()
    {
        return NimbleBridge_MessagingInboxCursor_clone(this);
    }

    public String GetValue()
    {

        return NimbleBridge_MessagingInboxCursor_getValue(this);
    }
}
