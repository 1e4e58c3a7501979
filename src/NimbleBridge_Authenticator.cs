/*
 * Wraps a native identity authenticator in a SafeHandle and exposes its queries and asynchronous
 * operations to managed code. Getters forward straight to the native library and pass this handle,
 * so the marshaler keeps it alive for the call. Asynchronous methods register a managed delegate
 * with NimbleBridge_CallbackHelper and pass the returned callbackData pointer to native code along
 * with a static trampoline. Later the trampoline looks the delegate up by that pointer, wraps the
 * raw pointers it receives, and hands the call to the helper's RunOnMainThread. Native resources
 * are released through ReleaseHandle when the handle is disposed or finalized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SimpleJSON;

public class NimbleBridge_Authenticator : SafeHandle
{
    // Delete an unmanaged array of authenticators.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_deleteAuthenticatorArray")]
    internal static extern void NimbleBridge_IdentityAuthenticator_deleteAuthenticatorArray(IntPtr array);
    // Dispose the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_dispose")]
    private static extern void NimbleBridge_IdentityAuthenticator_dispose(IntPtr wrapper);

    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_getAuthenticatorId")]
    private static extern string NimbleBridge_IdentityAuthenticator_getAuthenticatorId(NimbleBridge_Authenticator wrapper);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_getState")]
    private static extern int NimbleBridge_IdentityAuthenticator_getState(NimbleBridge_Authenticator wrapper);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_login")]
    private static extern void NimbleBridge_IdentityAuthenticator_login(NimbleBridge_Authenticator wrapper, NimbleBridge_LoginParams loginParams, BridgeCallback callback, IntPtr callbackData);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_logout")]
    private static extern void NimbleBridge_IdentityAuthenticator_logout(NimbleBridge_Authenticator wrapper, BridgeCallback callback, IntPtr callbackData);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_getUserInfo")]
    private static extern NimbleBridge_UserInfo NimbleBridge_IdentityAuthenticator_getUserInfo(NimbleBridge_Authenticator wrapper);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_refreshUserInfo")]
    private static extern void NimbleBridge_IdentityAuthenticator_refreshUserInfo(NimbleBridge_Authenticator wrapper, BridgeCallback callback, IntPtr callbackData);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_getPidInfo")]
    private static extern NimbleBridge_PidInfo NimbleBridge_IdentityAuthenticator_getPidInfo(NimbleBridge_Authenticator wrapper);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_refreshPidInfo")]
    private static extern void NimbleBridge_IdentityAuthenticator_refreshPidInfo(NimbleBridge_Authenticator wrapper, BridgeCallback callback, IntPtr callbackData);

    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_getPersonas")]
    private static extern IntPtr NimbleBridge_IdentityAuthenticator_getPersonas(NimbleBridge_Authenticator wrapper);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_refreshPersonas")]
    private static extern void NimbleBridge_IdentityAuthenticator_refreshPersonas(NimbleBridge_Authenticator wrapper, BridgeCallback callback, IntPtr callbackData);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_getPersonaById")]
    private static extern NimbleBridge_Persona NimbleBridge_IdentityAuthenticator_getPersonaById(NimbleBridge_Authenticator wrapper, string namespaceName, long personaId);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_getPersonaByName")]
    private static extern NimbleBridge_Persona NimbleBridge_IdentityAuthenticator_getPersonaByName(NimbleBridge_Authenticator wrapper, string namespaceName, string name);

    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_requestServerAuthCode")]
    private static extern void NimbleBridge_IdentityAuthenticator_requestServerAuthCode(NimbleBridge_Authenticator wrapper, string serverId, string scope, BridgeServerAuthCodeCallback callback, IntPtr callbackData);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_requestIdentityForFriends")]
    private static extern void NimbleBridge_IdentityAuthenticator_requestIdentityForFriends(NimbleBridge_Authenticator wrapper, IntPtr userIds, BridgeAuthenticatedAPICallback callback, IntPtr callbackData);
    // Call the corresponding member function for the unmanaged object.
    [DllImport("NimbleCInterface", EntryPoint = "NimbleBridge_IdentityAuthenticator_requestAccessToken")]
    private static extern void NimbleBridge_IdentityAuthenticator_requestAccessToken(NimbleBridge_Authenticator wrapper, BridgeAccessTokenCallback callback, IntPtr callbackData);

    /// <summary>
    /// The interop marshaler needs a parameterless constructor to create SafeHandle instances
    /// itself; it leaves the handle zero, which IsInvalid treats as invalid.
    /// </summary>
    private NimbleBridge_Authenticator() : base(IntPtr.Zero, true) { }

    /// <summary>
    /// The base is built with a zero handle and ownsHandle true, and then SetHandle stores the
    /// pointer, so releasing this wrapper calls the native dispose on that pointer.
    /// </summary>
    internal NimbleBridge_Authenticator(IntPtr handle) : base(IntPtr.Zero, true)
    {
        SetHandle(handle);
    }

    public enum State
    {
        /// <summary>
        /// These values mirror the integers returned by the native getState: the first is
        /// explicitly 0 and the rest follow as 1 through 4 in declaration order, so reordering
        /// members changes the mapping.
        /// </summary>
        NIMBLE_IDENTITY_AUTHENTICATION_UNAVAILABLE = 0,
        NIMBLE_IDENTITY_AUTHENTICATION_NONE,
        NIMBLE_IDENTITY_AUTHENTICATION_GOING,
        NIMBLE_IDENTITY_AUTHENTICATION_SUCCESS,
        NIMBLE_IDENTITY_AUTHENTICATION_OFFLINE
    };

    /// <summary>
    /// Cdecl fixes the calling convention native code must use when it invokes this function
    /// pointer; login, logout, refresh and the login resolver's switch all report through this
    /// shape.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void BridgeCallback(IntPtr authenticatorPtr, IntPtr errorPtr, IntPtr callbackData);
    /// <summary>
    /// Held in a static field so the delegate marshaled to native code as a function pointer stays
    /// reachable and is not collected while native code may still invoke it.
    /// </summary>
    private static BridgeCallback onCallbackDelegate = OnCallback;
    public delegate void Callback(NimbleBridge_Authenticator authenticator, NimbleBridge_Error error);

    /// <summary>
    /// MonoPInvokeCallback marks this static method as a reverse P/Invoke target, which
    /// ahead-of-time compiled runtimes need before native code can call it.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeCallback))]
    internal static void OnCallback(IntPtr authenticatorPtr, IntPtr errorPtr, IntPtr callbackData)
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        // callbackData is the token MakeCallbackData returned when the request was made, and
        // GetData gives back the delegate registered then; the cast assumes it was a Callback, so
        // only requests that pass onCallbackDelegate may carry Callback tokens.
        var callback = (Callback)helper.GetData(callbackData);

        // Each invocation creates a new owning wrapper for authenticatorPtr, separate from the
        // instance that issued the request, and that wrapper calls the native dispose when it is
        // released.
        var authenticator = new NimbleBridge_Authenticator(authenticatorPtr);
        var error = new NimbleBridge_Error(errorPtr);

        // The wrappers are built on whatever thread native code calls from; only the user callback
        // is deferred through RunOnMainThread, which also receives callbackData.
        helper.RunOnMainThread(callbackData, () => callback.Invoke(authenticator, error));
    }

    /// <summary>
    /// Besides the issued code, this signature also carries the serverId and scope of the request,
    /// so a result can be matched to its request without extra managed state.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void BridgeServerAuthCodeCallback(IntPtr authenticatorPtr, string code, string serverId, string scope, IntPtr errorPtr, IntPtr callbackData);
    private static BridgeServerAuthCodeCallback onServerAuthCodeCallbackDelegate = OnServerAuthCodeCallback;
    public delegate void ServerAuthCodeCallback(NimbleBridge_Authenticator authenticator, string code, string serverId, string scope, NimbleBridge_Error error);

    [MonoPInvokeCallback(typeof(BridgeServerAuthCodeCallback))]
    internal static void OnServerAuthCodeCallback(IntPtr authenticatorPtr, string code, string serverId, string scope, IntPtr errorPtr, IntPtr callbackData)
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        // This uses the same token lookup as OnCallback, but the registered delegate must be a
        // ServerAuthCodeCallback.
        var callback = (ServerAuthCodeCallback)helper.GetData(callbackData);

        var authenticator = new NimbleBridge_Authenticator(authenticatorPtr);
        var error = new NimbleBridge_Error(errorPtr);

        // The three strings are managed strings created by the marshaler, so the deferred lambda
        // does not depend on native string memory staying valid.
        helper.RunOnMainThread(callbackData, () => callback.Invoke(authenticator, code, serverId, scope, error));
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeAuthenticatedAPICallback(IntPtr authenticatorPtr, string responseStr, IntPtr errorPtr, IntPtr callbackData);
    private static BridgeAuthenticatedAPICallback onAuthenticatedAPICallbackDelegate = OnAuthenticatedAPICallback;
    public delegate void AuthenticatedAPICallback(NimbleBridge_Authenticator authenticator, Dictionary<string, object> response, NimbleBridge_Error error);

    [MonoPInvokeCallback(typeof(BridgeAuthenticatedAPICallback))]
    private static void OnAuthenticatedAPICallback(IntPtr authenticatorPtr, string responseStr, IntPtr errorPtr, IntPtr callbackData)
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        var callback = (AuthenticatedAPICallback)helper.GetData(callbackData);

        var authenticator = new NimbleBridge_Authenticator(authenticatorPtr);
        // Parsing and conversion happen before the hop to the main thread. The root is cast to
        // JSONClass, so the response is expected to be a JSON object, and
        // MarshalUtility.ConvertJsonToDictionary yields the Dictionary passed to the callback.
        var jsonRoot = JSON.Parse(responseStr);
        var response = MarshalUtility.ConvertJsonToDictionary((JSONClass)jsonRoot);
        var error = new NimbleBridge_Error(errorPtr);

        helper.RunOnMainThread(callbackData, () => callback.Invoke(authenticator, response, error));
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeAccessTokenCallback(IntPtr authenticatorPtr, string token, string tokenType, IntPtr errorPtr, IntPtr callbackData);
    private static BridgeAccessTokenCallback onAccessTokenCallbackDelegate = OnAccessTokenCallback;
    public delegate void AccessTokenCallback(NimbleBridge_Authenticator authenticator, string token, string tokenType, NimbleBridge_Error error);

    [MonoPInvokeCallback(typeof(BridgeAccessTokenCallback))]
    private static void OnAccessTokenCallback(IntPtr authenticatorPtr, string token, string tokenType, IntPtr errorPtr, IntPtr callbackData)
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        // The registered delegate must be an AccessTokenCallback; token and tokenType are
        // forwarded unchanged.
        var callback = (AccessTokenCallback)helper.GetData(callbackData);

        var authenticator = new NimbleBridge_Authenticator(authenticatorPtr);
        var error = new NimbleBridge_Error(errorPtr);

        helper.RunOnMainThread(callbackData, () => callback.Invoke(authenticator, token, tokenType, error));
    }

    /// <summary>
    /// A closed handle or a zero pointer counts as invalid, and SafeHandle skips ReleaseHandle for
    /// invalid handles, so an empty wrapper never calls the native dispose.
    /// </summary>
    public override bool IsInvalid { get { return IsClosed || handle == IntPtr.Zero; } }

    /// <summary>
    /// SafeHandle calls this at most once, on Dispose or finalization; returning true reports the
    /// release as successful.
    /// </summary>
    protected override bool ReleaseHandle()
    {
        NimbleBridge_IdentityAuthenticator_dispose(handle);
        return true;
    }

    public string GetAuthenticatorId()
    {
        // Passing this as a SafeHandle makes the marshaler add a reference for the duration of the
        // call, so the handle cannot be released mid-call.
        return NimbleBridge_IdentityAuthenticator_getAuthenticatorId(this);
    }

    public State GetState()
    {
        // The int is cast without a range check, so a value outside 0 to 4 becomes an unnamed
        // State value.
        return (State)NimbleBridge_IdentityAuthenticator_getState(this);
    }

    public void Login(NimbleBridge_LoginParams loginParams, Callback callback)
    {
        // Registers the callback under a token; native code passes that token back to OnCallback
        // together with the result.
        var callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_IdentityAuthenticator_login(this, loginParams, onCallbackDelegate, callbackData);
    }

    public void Logout(Callback callback)
    {
        var callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        // Follows the same request pattern as Login, with the result arriving through OnCallback
        // as a Callback.
        NimbleBridge_IdentityAuthenticator_logout(this, onCallbackDelegate, callbackData);
    }

    public NimbleBridge_UserInfo GetUserInfo()
    {
        return NimbleBridge_IdentityAuthenticator_getUserInfo(this);
    }

    public void RefreshUserInfo(Callback callback)
    {
        var callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        // Follows the same pattern as Login; the refreshed data is read afterwards through
        // GetUserInfo.
        NimbleBridge_IdentityAuthenticator_refreshUserInfo(this, onCallbackDelegate, callbackData);
    }

    public NimbleBridge_PidInfo GetPidInfo()
    {
        return NimbleBridge_IdentityAuthenticator_getPidInfo(this);
    }

    public void RefreshPidInfo(Callback callback)
    {
        var callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        // Follows the same pattern as Login; the refreshed data is read afterwards through
        // GetPidInfo.
        NimbleBridge_IdentityAuthenticator_refreshPidInfo(this, onCallbackDelegate, callbackData);
    }

    /// <summary>
    /// Native code returns either zero or a pointer to a zero-terminated array of persona pointers,
    /// which this method turns into a managed array.
    /// </summary>
    public NimbleBridge_Persona[] GetPersonas()
    {
        var personas = new List<NimbleBridge_Persona>();
        var personasArray = NimbleBridge_IdentityAuthenticator_getPersonas(this);
        // A zero result yields an empty array and leaves nothing to delete.
        if (personasArray != IntPtr.Zero)
        {
            // Reads element 0 first, and then element i at byte offset i times the pointer size;
            // with 8-byte pointers, element 2 sits at offset 16. The first zero entry ends the
            // walk, so an array whose first entry is zero gives no personas.
            IntPtr elemPtr = Marshal.ReadIntPtr(personasArray);
            int i = 1;
            while (elemPtr != IntPtr.Zero)
            {
                // Each persona pointer is handed to its own NimbleBridge_Persona wrapper before
                // the array itself is deleted.
                personas.Add(new NimbleBridge_Persona(elemPtr));
                elemPtr = Marshal.ReadIntPtr(personasArray, i * Marshal.SizeOf(typeof(IntPtr)));
                ++i;
            }
            // The array is deleted only after every entry has been read; the deletion entry point
            // is declared on NimbleBridge_Persona.
            NimbleBridge_Persona.NimbleBridge_IdentityPersona_deletePersonaArray(personasArray);
        }
        return personas.ToArray();
    }

    public void RefreshPersonas(Callback callback)
    {
        var callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        // Follows the same pattern as Login; updated personas are read afterwards through
        // GetPersonas or the lookups below.
        NimbleBridge_IdentityAuthenticator_refreshPersonas(this, onCallbackDelegate, callbackData);
    }
    public NimbleBridge_Persona GetPersonaById(string namespaceName, long personaId)
    {
        return NimbleBridge_IdentityAuthenticator_getPersonaById(this, namespaceName, personaId);
    }

    public NimbleBridge_Persona GetPersonaByName(string namespaceName, string name)
    {
        return NimbleBridge_IdentityAuthenticator_getPersonaByName(this, namespaceName, name);
    }

    public void RequestServerAuthCode(string serverId, string scope, ServerAuthCodeCallback callback)
    {
        var callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        // Uses the server-auth-code trampoline, whose callback also reports the serverId and
        // scope.
        NimbleBridge_IdentityAuthenticator_requestServerAuthCode(this, serverId, scope, onServerAuthCodeCallbackDelegate, callbackData);
    }
    public void RequestAccessToken(AccessTokenCallback callback)
    {
        var callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        // Uses the access-token trampoline; the result carries the token and its type.
        NimbleBridge_IdentityAuthenticator_requestAccessToken(this, onAccessTokenCallbackDelegate, callbackData);
    }
}
