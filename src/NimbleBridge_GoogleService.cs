using System;
using System.Runtime.InteropServices;

public class NimbleBridge_GoogleError
{
    /// <summary>
    /// Error domain names, used with the Code values below to tell where an error came from.
    /// </summary>
    public const string NIMBLE_GOOGLE_ERROR_DOMAIN = "NimbleGoogleError";
    public const string GOOGLE_COMMON_STATUS_CODES_ERROR_DOMAIN = "GoogleCommonStatusCodesError";
    public const string GOOGLE_GAMES_ACITIVTY_RESULT_CODES_ERROR_DOMAIN = "GoogleGamesAcitivytResultCodesError";
    public const string GOOGLE_API_CONNECTION_RESULT_ERROR_DOMAIN = "GoogleApiConnectionResultError";
    public enum Code
    {
        /** User not logged in. */
        ACCOUNT_LOGIN_REQUIRED = 10000,

        /** User already logged in. */
        ACCOUNT_ALREADY_LOGGED_IN = 10001,

        /** Account login was cancelled. */
        ACCOUNT_LOGIN_CANCELLED = 10002,

        /** Account login failed. */
        ACCOUNT_LOGIN_FAILED = 10003,

        /** The playerId received from Google came back in an invalid format. */
        INVALID_PLAYER_ID_FROM_GOOGLE = 10010,

        /** Attempt to fetch User Info from Google was not successful. */
        GET_USER_INFO_FAIL = 10011,

        /** Attempt to fetch ServerAuthCode from Google was not successful. */
        GET_SERVER_AUTH_CODE_FAIL = 10012
    }
}

/// <summary>
/// Bridges Google sign-in in the native library. Request results come back as JSON and are
/// delivered on the main thread through the callback helper.
/// </summary>
public class NimbleBridge_GoogleService
{
    #region Callback Delegates

    /// <summary>
    /// Callback delegate used for receiving a <code>JSON</code> data response from Google
    /// containing either a server auth code or user info, depending on what
    /// the client requested.
    /// </summary>
    public delegate void RequestCallback(SimpleJSON.JSONNode data, NimbleBridge_Error error);

    /// <summary>
    /// Callback delegate used for state changed events on the service
    /// </summary>
    public delegate void StateChangedCallback(State state);

    #endregion Callback Delegates

    #region Callback Delegate Prototypes

    // Version of a StateChangedCallback that can cross the native boundary.
    // Converting to and from the State enum explicitly to avoid over-marshalling.
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeStateChangedCallback(int state, IntPtr callbackDataPtr);

    // Version of a RequestCallback that can cross the native boundary.
    // Uses JSON-encoded string instead of a special Unity object.
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeRequestCallback(string data, IntPtr error, IntPtr callbackDataPtr);

    #endregion Callback Delegate Prototypes

    #region Types

    /// <summary>
    /// Represents a subscription for state changes in this component.
    /// </summary>
    public class StateChangedListener
    {
        //The pointer used to identify this instance in the native layer
        internal IntPtr listener;

        internal StateChangedListener(IntPtr listener)
        {
            this.listener = listener;
        }
    }

    #endregion

    #region Constructor

    private NimbleBridge_GoogleService()
    {
    }

    #endregion

    #region Callback Actions

    // Held in a static field so the delegate passed to native code stays reachable.
    private static readonly BridgeRequestCallback requestCallbackDelegate = OnRequestCallback;

    [MonoPInvokeCallback(typeof(BridgeRequestCallback))]
    private static void OnRequestCallback(string data, IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        // The native side sends its result as a JSON string, which is parsed here on the calling
        // thread before the move to the main thread.
        var json = SimpleJSON.JSON.Parse(data);
        var error = new NimbleBridge_Error(errorPtr);
        var callback = (RequestCallback)helper.GetData(callbackDataPtr);

        helper.RunOnMainThread(callbackDataPtr, () => { callback(json, error); });
    }

    [MonoPInvokeCallback(typeof(BridgeStateChangedCallback))]
    private static void OnStateChanged(int state, IntPtr callbackDataPtr)
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        var callback = (StateChangedCallback)helper.GetData(callbackDataPtr);

        // The native int is cast straight to State, so the native numbering must match the enum
        // order below.
        helper.RunOnMainThread(callbackDataPtr, () => { callback((State)state); });
    }

    #endregion Callback Actions

    #region Interface functions

    public static NimbleBridge_GoogleService GetComponent()
    {
        var googleService = new NimbleBridge_GoogleService();

        return googleService;
    }

    public State GetState()
    {
        var ret = NimbleBridge_GoogleService_getState();

        // The same cast to State as in OnStateChanged; a value with no matching member still casts
        // without an error.
        return (State)ret;
    }

    public void Login(string[] scopes, RequestCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);
        // Starts as Zero so that the finally block can always run, even if the conversion throws.
        IntPtr scopesPtr = IntPtr.Zero;

        try
        {
            // Have to manually marshal this to make sure it gets the IntPtr safehandle (instead of the string automatically)
            // And it's not passed back as an actual array type.
            scopesPtr = MarshalUtility.ConvertArrayToPtr(scopes);

            // The native call has to copy whatever it needs from scopesPtr, because the array is
            // freed as soon as this call returns.
            NimbleBridge_GoogleService_login(scopesPtr, requestCallbackDelegate, callbackDataPtr);
        }
        finally
        {
            // Have to manually clean up this pointer since I pulled manual marshaling above
            MarshalUtility.DisposeStringArrayPtr(scopesPtr);
        }
    }

    public void Logout()
    {
        // Synchronous, with no callback; any change shows up only through state reads or state
        // events.
        NimbleBridge_GoogleService_logout();
    }

    public void RequestServerAuthCode(string serverClientId, RequestCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        NimbleBridge_GoogleService_requestServerAuthCode(serverClientId, requestCallbackDelegate, callbackDataPtr);
    }

    public void RequestUserInfo(RequestCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        NimbleBridge_GoogleService_requestUserInfo(requestCallbackDelegate, callbackDataPtr);
    }

    #endregion Interface functions

    #region DllImports

    [DllImport("NimbleCInterfaceGoogle")]
    private static extern int NimbleBridge_GoogleService_getState();

    [DllImport("NimbleCInterfaceGoogle")]
    private static extern void NimbleBridge_GoogleService_login(IntPtr scopes, BridgeRequestCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceGoogle")]
    private static extern void NimbleBridge_GoogleService_logout();

    [DllImport("NimbleCInterfaceGoogle")]
    private static extern void NimbleBridge_GoogleService_requestServerAuthCode(String serverClientId, BridgeRequestCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceGoogle")]
    private static extern void NimbleBridge_GoogleService_requestUserInfo(BridgeRequestCallback callback, IntPtr callbackData);

    #endregion

    #region Enums

    /// <summary>
    /// The members have implicit values starting from 0; reordering them changes how native state
    /// integers are read.
    /// </summary>
    public enum State
    {
        INITIALIZING,
        DISABLED,
        LOGGED_IN,
        LOGGED_OUT        
    }

    #endregion Enums
}
