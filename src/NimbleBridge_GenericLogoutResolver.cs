/*
 * Wraps a native logout resolver in a SafeHandle. It reports which authenticator is logging out
 * and which remain logged in, and Resolve passes the chosen main authenticator id back to native
 * code. ReleaseHandle calls the native dispose when a valid handle is released.
 */
using System;
using System.Runtime.InteropServices;

public class NimbleBridge_GenericLogoutResolver : SafeHandle
{
    // Dispose the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLogoutResolver_dispose")]
    private static extern void NimbleBridge_GenericLogoutResolver_dispose(IntPtr wrapper);

    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLogoutResolver_getStillLoggedInAuthenticatorIds")]
    private static extern IntPtr NimbleBridge_GenericLogoutResolver_getStillLoggedInAuthenticatorIds(NimbleBridge_GenericLogoutResolver wrapper);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLogoutResolver_getLoggingOutAuthenticatorId")]
    private static extern string NimbleBridge_GenericLogoutResolver_getLoggingOutAuthenticatorId(NimbleBridge_GenericLogoutResolver wrapper);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_GenericLogoutResolver_resolve")]
    private static extern void NimbleBridge_GenericLogoutResolver_resolve(NimbleBridge_GenericLogoutResolver wrapper, string mainAuthenticatorId);

    /// <summary>
    /// This parameterless constructor is for the interop marshaler; the zero handle it leaves is
    /// invalid.
    /// </summary>
    private NimbleBridge_GenericLogoutResolver() : base(IntPtr.Zero, true) { }

    /// <summary>
    /// Takes ownership of the native pointer, so disposing this wrapper disposes the native object.
    /// </summary>
    internal NimbleBridge_GenericLogoutResolver(IntPtr handle) : base(IntPtr.Zero, true)
    {
        SetHandle(handle);
    }

    /// <summary>
    /// A zero or closed handle is invalid, so ReleaseHandle is not called for it.
    /// </summary>
    public override bool IsInvalid { get { return IsClosed || handle == IntPtr.Zero; } }

    protected override bool ReleaseHandle()
    {
        NimbleBridge_GenericLogoutResolver_dispose(handle);
        return true;
    }

    public string[] GetStillLoggedInAuthenticatorIds()
    {
        // The raw pointer from native code is converted by MarshalUtility.ConvertPtrToArray into
        // the returned string array.
        return MarshalUtility.ConvertPtrToArray(NimbleBridge_GenericLogoutResolver_getStillLoggedInAuthenticatorIds(this));
    }

    public string GetLoggingOutAuthenticatorId()
    {
        return NimbleBridge_GenericLogoutResolver_getLoggingOutAuthenticatorId(this);
    }

    public void Resolve(string mainAuthenticatorId)
    {
        NimbleBridge_GenericLogoutResolver_resolve(this, mainAuthenticatorId);
    }
}
