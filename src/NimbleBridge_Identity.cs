/*
 * Wraps a native identity library reached through the "NimbleCInterface" entry points.
 * NimbleBridge_Identity reads authenticators, state, the auto-refresh flag and a PID map from
 * native code. It also installs an authentication conductor by handing native code a struct of
 * function pointers to its own static callbacks plus an opaque handle from
 * NimbleBridge_CallbackHelper. When native code fires one of those callbacks, the handle is turned
 * back into the managed conductor and the conductor's handler is queued through RunOnMainThread.
 * Login parameter and migration resolver classes are SafeHandle wrappers that free their native
 * object through a matching dispose entry point when released.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Holds no instance fields, so every instance is interchangeable and all identity state lives on
/// the native side.
/// </summary>
public class NimbleBridge_Identity
{
    public const string NOTIFICATION_UPDATE = "nimble.notification.identity.update";

    /// <summary>
    /// Private so that instances come only from GetComponent.
    /// </summary>
    private NimbleBridge_Identity()
    {
    }
    /// <summary>
    /// Builds a new wrapper on each call rather than caching one; since the class is stateless this
    /// costs nothing and callers may keep or drop the result freely.
    /// </summary>
    public static NimbleBridge_Identity GetComponent()
    {
        return new NimbleBridge_Identity();
    }
    /// <summary>
    /// Values are 0, 1 and 2 in declaration order and must line up with the int returned by
    /// NimbleBridge_Identity_getState.
    /// </summary>
    public enum State:int {
        NIMBLE_IDENTITY_READY = 0,
        NIMBLE_IDENTITY_AUTHENTICATING,
        NIMBLE_IDENTITY_UNAVAILABLE
    };

    /// <summary>
    /// Walks a zero-terminated array of native pointers and wraps each element. For example, a
    /// native array [a, b, 0] yields two wrappers and stops when slot 2 reads zero. A zero list
    /// pointer gives an empty array, not null. Only the array itself is passed to the delete call
    /// afterwards; the element pointers have already been handed to the NimbleBridge_Authenticator
    /// wrappers.
    /// </summary>
    public NimbleBridge_Authenticator[] GetAuthenticators()
    {
        List<NimbleBridge_Authenticator> authenticators = new List<NimbleBridge_Authenticator>();
        IntPtr authenticatorList = NimbleBridge_Identity_getAuthenticators();
        if (authenticatorList != IntPtr.Zero)
        {
            // Slot 0 is read before the loop so that an array holding only the terminator produces
            // no wrappers.
            IntPtr authenticator = Marshal.ReadIntPtr(authenticatorList, 0 * Marshal.SizeOf(typeof(IntPtr)));
            int i = 1;
            while (authenticator != IntPtr.Zero)
            {
                authenticators.Add(new NimbleBridge_Authenticator(authenticator));

                // Offsets scale with the platform pointer size, so on a 64-bit process slot 2 is
                // read at byte 16.
                authenticator = Marshal.ReadIntPtr(authenticatorList, i * Marshal.SizeOf(typeof(IntPtr)));
                i++;
            }
            // Runs only after the terminator is reached, so no element is read after the native
            // array has been deleted.
            NimbleBridge_Authenticator.NimbleBridge_IdentityAuthenticator_deleteAuthenticatorArray(authenticatorList);
        }
        return authenticators.ToArray();
    }

    /// <summary>
    /// Same zero-terminated walk and array delete as GetAuthenticators, over the list of logged-in
    /// authenticators only.
    /// </summary>
    public NimbleBridge_Authenticator[] GetLoggedInAuthenticators()
    {
        List<NimbleBridge_Authenticator> authenticators = new List<NimbleBridge_Authenticator>();
        IntPtr authenticatorList = NimbleBridge_Identity_getLoggedInAuthenticators();
        if (authenticatorList != IntPtr.Zero)
        {
            IntPtr authenticator = Marshal.ReadIntPtr(authenticatorList, 0 * Marshal.SizeOf(typeof(IntPtr)));
            int i = 1;
            while (authenticator != IntPtr.Zero)
            {
                authenticators.Add(new NimbleBridge_Authenticator(authenticator));

                authenticator = Marshal.ReadIntPtr(authenticatorList, i * Marshal.SizeOf(typeof(IntPtr)));
                i++;
            }
            NimbleBridge_Authenticator.NimbleBridge_IdentityAuthenticator_deleteAuthenticatorArray(authenticatorList);
        }
        return authenticators.ToArray();
    }

    /// <summary>
    /// The P/Invoke marshaller builds the returned NimbleBridge_Authenticator directly, and this
    /// method adds no check of its own on the result.
    /// </summary>
    public NimbleBridge_Authenticator GetAuthenticatorById(string authenticatorId)
    {
        return NimbleBridge_Identity_getAuthenticatorById(authenticatorId);
    }

    public NimbleBridge_Identity.State GetState()
    {
        // A plain cast with no range check, so a native value outside 0 to 2 comes back as an
        // unnamed State value rather than an error.
        return (NimbleBridge_Identity.State)NimbleBridge_Identity_getState();
    }

    public void SetAutoRefreshFlag(bool enable) {
        NimbleBridge_Identity_setAutoRefreshFlag(enable);
    }

    public bool GetAutoRefreshFlag() {
        return NimbleBridge_Identity_getAutoRefreshFlag();
    }

    /// <summary>
    /// The managed callback is registered with NimbleBridge_CallbackHelper to get an opaque
    /// pointer. Native code later hands that pointer back to
    /// NimbleBridge_Authenticator.OnServerAuthCodeCallback, which resolves it to the callback.
    /// </summary>
    public void RequestServerAuthCodeForLegacyOriginToken(string ocsToken, string serverId, string scope, NimbleBridge_Authenticator.ServerAuthCodeCallback callback)
    {
        IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_Identity_requestServerAuthCodeForLegacyOriginToken(ocsToken, serverId, scope, NimbleBridge_Authenticator.OnServerAuthCodeCallback, callbackData);
    }

    public Dictionary<string, string> GetPidMap()
    {
        IntPtr ptr = NimbleBridge_Identity_getPidMap();
        // Returns null when native code gives a zero pointer, so callers must tell "no map" apart
        // from an empty dictionary.
        return ptr == IntPtr.Zero ? null : MarshalUtility.ConvertPtrToDictionary(ptr);
    }

    /// <summary>
    /// Picks a native setter by the conductor's runtime type, testing plain first, then generic,
    /// then migration, so an object matching more than one type is always installed as the first
    /// match. A null conductor fails every "is" test and reaches the exception.
    /// </summary>
    public void SetAuthenticationConductor(NimbleBridge_AuthenticationConductor conductor) {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();
        if (conductor is NimbleBridge_PlainAuthenticationConductor) {
            IntPtr callbackData = callbackHelper.MakeCallbackData((NimbleBridge_PlainAuthenticationConductor)conductor);
            // The struct is passed by value and carries pointers to this class's static callbacks,
            // so native code calls back here rather than into the conductor directly.
            BridgePlainConductor bridge = new BridgePlainConductor(callbackData);
            NimbleBridge_Identity_setAuthenticationConductor_plain(bridge);
        } else if (conductor is NimbleBridge_GenericAuthenticationConductor) {
            IntPtr callbackData = callbackHelper.MakeCallbackData((NimbleBridge_GenericAuthenticationConductor)conductor);
            BridgeGenericConductor bridge = new BridgeGenericConductor(callbackData);
            NimbleBridge_Identity_setAuthenticationConductor_generic(bridge);
        } else if (conductor is NimbleBridge_AuthenticationDrivenMigrationConductor) {
            IntPtr callbackData = callbackHelper.MakeCallbackData((NimbleBridge_AuthenticationDrivenMigrationConductor)conductor);
            BridgeAuthenticationConductor bridge = new BridgeAuthenticationConductor(callbackData);
            NimbleBridge_Identity_setAuthenticationConductor_migration(bridge);
        } else {
            // Any conductor type outside the three handled ones is rejected before native code is
            // touched.
            throw new System.Exception("Invalid AuthenticationConductor type");
        }
    }

    /// <summary>
    /// Each extern below binds to an exported function of the same name in "NimbleCInterface",
    /// using default marshalling for strings and bools.
    /// </summary>
    [DllImport("NimbleCInterface")]
    private static extern IntPtr NimbleBridge_Identity_getAuthenticators();

    [DllImport("NimbleCInterface")]
    private static extern IntPtr NimbleBridge_Identity_getLoggedInAuthenticators();

    [DllImport("NimbleCInterface")]
    private static extern NimbleBridge_Authenticator NimbleBridge_Identity_getAuthenticatorById(string authenticatorId);

    [DllImport("NimbleCInterface")]
    private static extern int NimbleBridge_Identity_getState();

    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_Identity_setAutoRefreshFlag(bool enable);

    [DllImport("NimbleCInterface")]
    private static extern bool NimbleBridge_Identity_getAutoRefreshFlag();

    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_Identity_requestServerAuthCodeForLegacyOriginToken(string ocsToken, string serverId, string scope, NimbleBridge_Authenticator.BridgeServerAuthCodeCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterface")]
    private static extern IntPtr NimbleBridge_Identity_getPidMap();

    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_Identity_setAuthenticationConductor_plain(BridgePlainConductor conductor);

    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_Identity_setAuthenticationConductor_generic(BridgeGenericConductor conductor);

    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_Identity_setAuthenticationConductor_migration(BridgeAuthenticationConductor conductor);

    /// <summary>
    /// The attribute lets native code call this static method under ahead-of-time compilation. The
    /// callback resolves its data pointer to the registered conductor on the calling thread, then
    /// queues the handler through RunOnMainThread.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgePlainLoginCallback))]
    private static void OnPlainLoginCallback(IntPtr callbackData) {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();
        NimbleBridge_PlainAuthenticationConductor conductor = (NimbleBridge_PlainAuthenticationConductor)callbackHelper.GetData(callbackData);
        callbackHelper.RunOnMainThread(callbackData, () => { conductor.HandleLogin(); });
    }

    [MonoPInvokeCallback(typeof(BridgePlainLogoutCallback))]
    private static void OnPlainLogoutCallback(IntPtr callbackData) {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();
        NimbleBridge_PlainAuthenticationConductor conductor = (NimbleBridge_PlainAuthenticationConductor)callbackHelper.GetData(callbackData);
        callbackHelper.RunOnMainThread(callbackData, () => { conductor.HandleLogout(); });
    }

    [MonoPInvokeCallback(typeof(BridgeGenericLoginCallback))]
    private static void OnGenericLoginCallback(IntPtr resolverPtr, IntPtr callbackDataPtr) {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();
        // The resolver wrapper is created before queueing so that the lambda captures a managed
        // object instead of a raw native pointer.
        NimbleBridge_GenericLoginResolver resolver = new NimbleBridge_GenericLoginResolver(resolverPtr);
        NimbleBridge_GenericAuthenticationConductor conductor = (NimbleBridge_GenericAuthenticationConductor)callbackHelper.GetData(callbackDataPtr);
        callbackHelper.RunOnMainThread(callbackDataPtr, () => { conductor.HandleLogin(resolver); });
    }

    [MonoPInvokeCallback(typeof(BridgeGenericLogoutCallback))]
    private static void OnGenericLogoutCallback(IntPtr resolverPtr, IntPtr callbackDataPtr) {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();
        NimbleBridge_GenericLogoutResolver resolver = new NimbleBridge_GenericLogoutResolver(resolverPtr);
        NimbleBridge_GenericAuthenticationConductor conductor = (NimbleBridge_GenericAuthenticationConductor)callbackHelper.GetData(callbackDataPtr);
        callbackHelper.RunOnMainThread(callbackDataPtr, () => { conductor.HandleLogout(resolver); });
    }

    [MonoPInvokeCallback(typeof(BridgeAuthenticationLoginCallback))]
    private static void OnAuthenticationLoginCallback(IntPtr resolverPtr, IntPtr callbackDataPtr) {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();
        // Wraps the native resolver that the migration conductor uses to choose between migrating,
        // switching authenticators or ignoring.
        NimbleBridge_MigrationLoginResolver resolver = new NimbleBridge_MigrationLoginResolver(resolverPtr);
        NimbleBridge_AuthenticationDrivenMigrationConductor conductor = (NimbleBridge_AuthenticationDrivenMigrationConductor)callbackHelper.GetData(callbackDataPtr);
        callbackHelper.RunOnMainThread(callbackDataPtr, () => { conductor.HandleLogin(resolver); });
    }

    [MonoPInvokeCallback(typeof(BridgeAuthenticationLogoutCallback))]
    private static void OnAuthenticationLogoutCallback(IntPtr callbackDataPtr) {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();
        NimbleBridge_AuthenticationDrivenMigrationConductor conductor = (NimbleBridge_AuthenticationDrivenMigrationConductor)callbackHelper.GetData(callbackDataPtr);
        callbackHelper.RunOnMainThread(callbackDataPtr, () => { conductor.HandleLogout(); });
    }

    [MonoPInvokeCallback(typeof(BridgePendingMigrationCallback))]
    private static void OnPendingMigrationCallback(IntPtr resolverPtr, IntPtr callbackDataPtr) {
        NimbleBridge_CallbackHelper callbackHelper = NimbleBridge_CallbackHelper.Get();
        // Wraps the pending-migration resolver native code supplies alongside the data pointer.
        NimbleBridge_PendingMigrationResolver resolver = new NimbleBridge_PendingMigrationResolver(resolverPtr);
        NimbleBridge_AuthenticationDrivenMigrationConductor conductor = (NimbleBridge_AuthenticationDrivenMigrationConductor)callbackHelper.GetData(callbackDataPtr);
        callbackHelper.RunOnMainThread(callbackDataPtr, () => { conductor.HandlePendingMigration(resolver); });
    }

    /// <summary>
    /// These Cdecl delegate types fix the native signature of each callback. They are used both for
    /// the MonoPInvokeCallback attributes and for the casts that produce function pointers.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgePlainLoginCallback(IntPtr callbackDataPtr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgePlainLogoutCallback(IntPtr callbackDataPtr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeGenericLoginCallback(IntPtr resolverPtr, IntPtr callbackDataPtr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeGenericLogoutCallback(IntPtr resolverPtr, IntPtr callbackDataPtr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeAuthenticationLoginCallback(IntPtr resolverPtr, IntPtr callbackDataPtr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeAuthenticationLogoutCallback(IntPtr callbackDataPtr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgePendingMigrationCallback(IntPtr resolverPtr, IntPtr callbackDataPtr);

    /// <summary>
    /// Field order is the layout native code reads, because C# structs default to sequential
    /// layout: login pointer, logout pointer, then the opaque data handle.
    /// </summary>
    private struct BridgePlainConductor {
        public IntPtr loginCallback;
        public IntPtr logoutCallback;
        public IntPtr data;
        public BridgePlainConductor(IntPtr data) {
            // Casts the static method to its delegate type so that GetFunctionPointerForDelegate
            // can yield a Cdecl-callable pointer.
            this.loginCallback = Marshal.GetFunctionPointerForDelegate((BridgePlainLoginCallback)OnPlainLoginCallback);
            this.logoutCallback = Marshal.GetFunctionPointerForDelegate((BridgePlainLogoutCallback)OnPlainLogoutCallback);
            this.data = data;
        }
    }

    /// <summary>
    /// Same layout as BridgePlainConductor, but its callbacks take a resolver pointer before the
    /// data pointer.
    /// </summary>
    private struct BridgeGenericConductor {
        public IntPtr loginCallback;
        public IntPtr logoutCallback;
        public IntPtr data;

        public BridgeGenericConductor(IntPtr data) {
            this.loginCallback = Marshal.GetFunctionPointerForDelegate((BridgeGenericLoginCallback)OnGenericLoginCallback);
            this.logoutCallback = Marshal.GetFunctionPointerForDelegate((BridgeGenericLogoutCallback)OnGenericLogoutCallback);
            this.data = data;
        }
    }

    /// <summary>
    /// Carries a third function pointer for pending migrations before the data field, so the native
    /// struct it maps to has four fields in this order.
    /// </summary>
    private struct BridgeAuthenticationConductor {
        public IntPtr loginCallback;
        public IntPtr logoutCallback;
        public IntPtr pendingMigrationCallback;
        public IntPtr data;

        public BridgeAuthenticationConductor(IntPtr data) {
            loginCallback = Marshal.GetFunctionPointerForDelegate((BridgeAuthenticationLoginCallback)OnAuthenticationLoginCallback);
            logoutCallback = Marshal.GetFunctionPointerForDelegate((BridgeAuthenticationLogoutCallback)OnAuthenticationLogoutCallback);
            pendingMigrationCallback = Marshal.GetFunctionPointerForDelegate((BridgePendingMigrationCallback)OnPendingMigrationCallback);
            this.data = data;
        }
    }
}

/// <summary>
/// Groups an error domain name with numeric codes that identity errors carry.
/// </summary>
public class NimbleBridge_IdentityError {
    public const string DOMAIN = "NimbleIdentityError";

    /// <summary>
    /// Backed by uint so that UNKNOWN can use the all-bits-set value 0xFFFFFFFF.
    /// </summary>
    public enum Code:uint {
        USER_CANCELLED = 100,
        UNAUTHENTICATED = 1001,
        SESSION_EXPIRED = 1002,
        INVALID_LOGIN_PARAMETERS = 1003,
        REFRESH_USER_INFO_FROM_FIRST_PARTY = 1101,
        REFRESH_USER_INFO_FROM_PID_INFO = 1102,
        INVALID_REQUEST = 2001,
        INVALID_OAUTH_INFO = 2002,
        UNKNOWN = 0xFFFFFFFF
    }
}

/// <summary>
/// The base is given IntPtr.Zero as the invalid value and ownsHandle true, and subclasses then
/// store the native object through SetHandle. Releasing the handle frees the native object once.
/// </summary>
public class NimbleBridge_LoginParams : SafeHandle {
    protected NimbleBridge_LoginParams(IntPtr handle) : base(IntPtr.Zero, true) {
        SetHandle(handle);
    }

    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_IdentityLoginParams_dispose(IntPtr wrapper);

    /// <summary>
    /// Creates default native login parameters and passes the resulting pointer to the protected
    /// constructor.
    /// </summary>
    public NimbleBridge_LoginParams() : this(NimbleBridge_IdentityLoginParams_LoginParams()) {}

    [DllImport("NimbleCInterface")]
    private static extern IntPtr NimbleBridge_IdentityLoginParams_LoginParams();

    public override bool IsInvalid {
        // SafeHandle skips ReleaseHandle while IsInvalid is true, so a zero handle is never passed
        // to the dispose call.
        get { return IsClosed || handle == IntPtr.Zero; }
    }

    /// <summary>
    /// Returning true reports a successful release to SafeHandle.
    /// </summary>
    protected override bool ReleaseHandle() {
        NimbleBridge_IdentityLoginParams_dispose(handle);
        return true;
    }
}

public class NimbleBridge_LoginParamsOriginCredential : NimbleBridge_LoginParams {
    /// <summary>
    /// Both strings go straight to the native constructor, and the returned pointer becomes this
    /// handle.
    /// </summary>
    public NimbleBridge_LoginParamsOriginCredential(string userName, string password) : base(NimbleBridge_IdentityLoginParams_LoginParamsOriginCredential(userName, password)) {}

    [DllImport("NimbleCInterface")]
    private static extern IntPtr NimbleBridge_IdentityLoginParams_LoginParamsOriginCredential(string username, string password);
}

public class NimbleBridge_LoginParamsOriginAuthCode : NimbleBridge_LoginParams {
    public NimbleBridge_LoginParamsOriginAuthCode(string authCode) : base(NimbleBridge_IdentityLoginParams_LoginParamsOriginAuthCode(authCode)) {}

    [DllImport("NimbleCInterface")]
    private static extern IntPtr NimbleBridge_IdentityLoginParams_LoginParamsOriginAuthCode(string authCode);
}

public class NimbleBridge_LoginParamsFacebookConnect : NimbleBridge_LoginParams {
    public NimbleBridge_LoginParamsFacebookConnect() : base(NimbleBridge_IdentityLoginParams_LoginParamsFacebookConnect()) {}

    [DllImport("NimbleCInterface")]
    private static extern IntPtr NimbleBridge_IdentityLoginParams_LoginParamsFacebookConnect();

    /// <summary>
    /// Builds a zero-terminated array of ANSI strings for native code. For ["a", "b"], arr has 3
    /// slots, the block is 3 × 8 = 24 bytes on 64-bit, and slot 2 is zero. A null permissions array
    /// becomes empty, giving a one-slot block that holds only the terminator.
    /// </summary>
    public NimbleBridge_LoginParamsFacebookConnect(string[] permissions) : base(IntPtr.Zero) {
        if (permissions == null) {
            permissions = new string[0];
        }

        // Starting both at null or zero lets the finally block tell what was actually allocated if
        // an exception occurs partway.
        IntPtr[] arr = null;
        IntPtr ptrArr = IntPtr.Zero;

        try {
            arr = new IntPtr[permissions.Length + 1];
            ptrArr = Marshal.AllocHGlobal(arr.Length * Marshal.SizeOf(typeof(IntPtr)));
            for (int i = 0; i < permissions.Length; ++i) {
                arr[i] = (Marshal.StringToHGlobalAnsi(permissions[i]));
            }
            arr[permissions.Length] = IntPtr.Zero;
            Marshal.Copy(arr, 0, ptrArr, arr.Length);
            // SetHandle runs only if the native call returns. If anything throws earlier, the
            // handle stays zero and IsInvalid reports true.
            SetHandle(NimbleBridge_IdentityLoginParams_LoginParamsFacebookConnect_permissions(ptrArr));
        } finally {
            if (arr != null) {
                for (int i = 0; i < permissions.Length; ++i) {
                    // Slots the loop never reached are still zero from array creation, so they are
                    // skipped.
                    if (arr[i] != IntPtr.Zero) {
                        Marshal.FreeHGlobal(arr[i]);
                    }
                }
            }
            if (ptrArr != IntPtr.Zero) {
                Marshal.FreeHGlobal(ptrArr);
            }
        }
    }

    [DllImport("NimbleCInterface")]
    private static extern IntPtr NimbleBridge_IdentityLoginParams_LoginParamsFacebookConnect_permissions(IntPtr permissions);
}

public class NimbleBridge_LoginParamsFacebookAccessToken : NimbleBridge_LoginParams {
    /// <summary>
    /// The access token and expiry value are passed to native code unchanged.
    /// </summary>
    public NimbleBridge_LoginParamsFacebookAccessToken(string fbAccessToken, double expiryDate) : base(NimbleBridge_IdentityLoginParams_LoginParamsFacebookAccessToken(fbAccessToken, expiryDate)) {}

    [DllImport("NimbleCInterface")]
    private static extern IntPtr NimbleBridge_IdentityLoginParams_LoginParamsFacebookAccessToken(string fbAccessToken, double expiryDate);
}

/// <summary>
/// Handed to the migration conductor's HandleLogin. Its methods pass this SafeHandle to native
/// code, and the P/Invoke marshaller keeps the handle alive for the duration of each call.
/// </summary>
public class NimbleBridge_MigrationLoginResolver : SafeHandle {
    /// <summary>
    /// Produces an invalid, zero handle; usable instances come from the internal constructor.
    /// </summary>
    private NimbleBridge_MigrationLoginResolver() : base(IntPtr.Zero, true) {
    }

    internal NimbleBridge_MigrationLoginResolver(IntPtr handle) : base(IntPtr.Zero, true) {
        SetHandle(handle);
    }

    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_MigrationLoginResolver_dispose(IntPtr wrapper);

    public override bool IsInvalid {
        get { return IsClosed || handle == IntPtr.Zero; }
    }

    protected override bool ReleaseHandle() {
        NimbleBridge_MigrationLoginResolver_dispose(handle);
        return true;
    }

    public string[] GetLoggedInAuthenticatorIds() {
        // Converts the native pointer to a managed string array through
        // MarshalUtility.ConvertPtrToArray.
        return MarshalUtility.ConvertPtrToArray(NimbleBridge_MigrationLoginResolver_getLoggedInAuthenticatorIds(this));
    }

    [DllImport("NimbleCInterface")]
    private static extern IntPtr NimbleBridge_MigrationLoginResolver_getLoggedInAuthenticatorIds(NimbleBridge_MigrationLoginResolver wrapper);

    public string GetLoggingInAuthenticatorId() {
        return NimbleBridge_MigrationLoginResolver_getLoggingInAuthenticatorId(this);
    }

    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_MigrationLoginResolver_getLoggingInAuthenticatorId(NimbleBridge_MigrationLoginResolver wrapper);

    /// <summary>
    /// Registers the managed callback to get an opaque pointer. Native code reports completion
    /// through NimbleBridge_Authenticator.OnCallback with that pointer.
    /// </summary>
    public void Migrate(NimbleBridge_Authenticator.Callback callback) {
        IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_MigrationLoginResolver_migrate(this, NimbleBridge_Authenticator.OnCallback, callbackData);
    }

    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_MigrationLoginResolver_migrate(NimbleBridge_MigrationLoginResolver wrapper, NimbleBridge_Authenticator.BridgeCallback callback, IntPtr callbackData);

    /// <summary>
    /// Uses the same callback registration and OnCallback path as Migrate, but calls the native
    /// switch operation instead.
    /// </summary>
    public void SwitchAuthenticators(NimbleBridge_Authenticator.Callback callback) {
        IntPtr callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        NimbleBridge_MigrationLoginResolver_switchAuthenticators(this, NimbleBridge_Authenticator.OnCallback, callbackData);
    }

    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_MigrationLoginResolver_switchAuthenticators(NimbleBridge_MigrationLoginResolver wrapper, NimbleBridge_Authenticator.BridgeCallback callback, IntPtr callbackData);

    /// <summary>
    /// Takes no callback, so no callback data is registered with NimbleBridge_CallbackHelper.
    /// </summary>
    public void Ignore() {
        NimbleBridge_MigrationLoginResolver_ignore(this);
    }

    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_MigrationLoginResolver_ignore(NimbleBridge_MigrationLoginResolver wrapper);
}

/// <summary>
/// Logout-side counterpart to NimbleBridge_MigrationLoginResolver, with the same zero-invalid
/// handle and dispose-on-release pattern.
/// </summary>
public class NimbleBridge_MigrationLogoutResolver : SafeHandle {
    private NimbleBridge_MigrationLogoutResolver() : base(IntPtr.Zero, true) {
    }

    internal NimbleBridge_MigrationLogoutResolver(IntPtr handle) : base(IntPtr.Zero, true) {
        SetHandle(handle);
    }

    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_MigrationLogoutResolver_dispose(IntPtr wrapper);

    public override bool IsInvalid {
        get { return IsClosed || handle == IntPtr.Zero; }
    }

    protected override bool ReleaseHandle() {
        NimbleBridge_MigrationLogoutResolver_dispose(handle);
        return true;
    }

    public string[] GetStillLoggedInAuthenticatorIds() {
        return MarshalUtility.ConvertPtrToArray(NimbleBridge_MigrationLogoutResolver_getStillLoggedInAuthenticatorIds(this));
    }

    [DllImport("NimbleCInterface")]
    private static extern IntPtr NimbleBridge_MigrationLogoutResolver_getStillLoggedInAuthenticatorIds(NimbleBridge_MigrationLogoutResolver wrapper);

    public string GetLoggingOutAuthenticatorId() {
        return NimbleBridge_MigrationLogoutResolver_getLoggingOutAuthenticatorId(this);
    }

    [DllImport("NimbleCInterface")]
    private static extern string NimbleBridge_MigrationLogoutResolver_getLoggingOutAuthenticatorId(NimbleBridge_MigrationLogoutResolver wrapper);

    /// <summary>
    /// Passes the chosen main authenticator id to native code and returns nothing.
    /// </summary>
    public void Resolve(string mainAuthenticatorId) {
        NimbleBridge_MigrationLogoutResolver_resolve(this, mainAuthenticatorId);
    }

    [DllImport("NimbleCInterface")]
    private static extern void NimbleBridge_MigrationLogoutResolver_resolve(NimbleBridge_MigrationLogoutResolver wrapper, string mainAuthenticatorId);
}
