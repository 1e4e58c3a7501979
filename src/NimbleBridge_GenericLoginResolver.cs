/*
 * Wraps a native login resolver in a SafeHandle and forwards its calls to the native library.
 * Lists of authenticator ids come back as a native pointer that MarshalUtility.ConvertPtrToArray
 * converts. SwitchAuthenticators reuses the authenticator's callback path: its result arrives
 * through NimbleBridge_Authenticator.OnCallback, which looks up the registered
 * NimbleBridge_Authenticator.Callback and runs it through the callback helper.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_GenericLoginResolver : SafeHandle
{
    // Dispose the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLoginResolver_dispose")]
    private static extern void NimbleBridge_GenericLoginResolver_dispose(IntPtr wrapper);

    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLoginResolver_getLoggedInAuthenticatorIds")]
    private static extern IntPtr NimbleBridge_GenericLoginResolver_getLoggedInAuthenticatorIds(NimbleBridge_GenericLoginResolver wrapper);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLoginResolver_getLoggingInAuthenticatorId")]
    private static extern string NimbleBridge_GenericLoginResolver_getLoggingInAuthenticatorId(NimbleBridge_GenericLoginResolver wrapper);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLoginResolver_highlight")]
    private static extern void NimbleBridge_GenericLoginResolver_highlight(NimbleBridge_GenericLoginResolver wrapper);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLoginResolver_switchAuthenticators")]
    private static extern void NimbleBridge_GenericLoginResolver_switchAuthenticators(NimbleBridge_GenericLoginResolver wrapper, NimbleBridge_Authenticator.BridgeCallback callback, IntPtr callbackData);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLoginResolver_ignore")]
    private static extern void NimbleBridge_GenericLoginResolver_ignore(NimbleBridge_GenericLoginResolver wrapper);

    /// <summary>
    /// This parameterless constructor is for the interop marshaler and leaves the handle zero.
    /// </summary>
    private NimbleBridge_GenericLoginResolver() : base(IntPtr.Zero, true) { }

    /// <summary>
    /// Takes ownership of the given native pointer, so releasing this wrapper calls the native
    /// dispose on it.
    /// </summary>
    internal NimbleBridge_GenericLoginResolver(IntPtr handle) : base(IntPtr.Zero, true)
    {
        SetHandle(handle);
    }

    /// <summary>
    /// This separate static reference to NimbleBridge_Authenticator.OnCallback keeps the delegate
    /// reachable while native code holds its function pointer. The token passed with it must map to
    /// a NimbleBridge_Authenticator.Callback.
    /// </summary>
    private static NimbleBridge_Authenticator.BridgeCallback onCallbackDelegate = NimbleBridge_Authenticator.OnCallback;

    /// <summary>
    /// Zero or closed handles are invalid, so SafeHandle skips ReleaseHandle for them.
    /// </summary>
    public override bool IsInvalid { get { return IsClosed || handle == IntPtr.Zero; } }

    protected override bool ReleaseHandle()
    {
        NimbleBridge_GenericLoginResolver_dispose(handle);
        return true;
    }

    public string[] GetLoggedInAuthenticatorIds()
    {
        // The raw pointer from native code is passed to MarshalUtility.ConvertPtrToArray to
        // produce the returned array.
        return MarshalUtility.ConvertPtrToArray(NimbleBridge_GenericLoginResolver_getLoggedInAuthenticatorIds(this));
    }

    public string GetLoggingInAuthenticatorId()
    {
        return NimbleBridge_GenericLoginResolver_getLoggingInAuthenticatorId(this);
    }

    public void Highlight()
    {
        NimbleBridge_GenericLoginResolver_highlight(this);
    }

    public void SwitchAuthenticators(NimbleBridge_Authenticator.Callback callback)
    {
        // The callback receives a new authenticator wrapper built from the pointer that native
        // code reports.
        var callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_GenericLoginResolver_switchAuthenticators(this, onCallbackDelegate, callbackData);
    }

    public void Ignore()
    {
        NimbleBridge_GenericLoginResolver_ignore(this);
    }
}
