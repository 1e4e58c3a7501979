/*
 * Exposes a native friends library to managed code. NimbleBridge_FriendsUser owns one native user
 * pointer and reads its id and display name through it, while NimbleBridge_FriendsService starts
 * list queries, a friendship check and relationship changes. Each service call first registers the
 * caller's delegate with NimbleBridge_CallbackHelper, which yields a data pointer. That pointer
 * goes to native code together with one of the static bridge callbacks. When native code answers,
 * that callback turns the raw pointers into managed objects, looks the delegate up again by the
 * same pointer and passes the invocation to the helper's RunOnMainThread.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;

/// <summary>
/// Owns a single native user object: ownsHandle is true, so the native object is disposed when the
/// wrapper is disposed or finalized, and the wrapper must not outlive a pointer freed elsewhere.
/// </summary>
public class NimbleBridge_FriendsUser : SafeHandle
{
    #region DllImports

    /// <summary>
    /// Takes a raw IntPtr rather than the wrapper, so ReleaseHandle can call it after the
    /// SafeHandle has closed.
    /// </summary>
    [DllImport("NimbleCInterfaceFriends2")]
    private static extern void NimbleBridge_FriendsUser_dispose(IntPtr wrapper);
    [DllImport("NimbleCInterfaceFriends2")]
    private static extern string NimbleBridge_FriendsUser_getUserId(NimbleBridge_FriendsUser wrapper);
    [DllImport("NimbleCInterfaceFriends2")]
    private static extern string NimbleBridge_FriendsUser_getDisplayName(NimbleBridge_FriendsUser wrapper);

    #endregion

    /// <summary>
    /// IntPtr.Zero is declared as the invalid value, and SetHandle then adopts the pointer that
    /// native code produced.
    /// </summary>
    internal NimbleBridge_FriendsUser (IntPtr handle) : base(IntPtr.Zero, true)
    {
        SetHandle(handle);
    }

    /// <summary>
    /// A zero or closed handle counts as invalid, and the runtime then skips ReleaseHandle, so a
    /// zero pointer is never sent to the dispose function.
    /// </summary>
    public override bool IsInvalid
    {
        get { return IsClosed || handle == IntPtr.Zero; }
    }

    protected override bool ReleaseHandle()
    {
        // The raw handle is passed: the wrapper is already closed here and can't be marshalled.
        NimbleBridge_FriendsUser_dispose(handle);
        // Returning true reports the release as successful; the native dispose function returns
        // nothing that could be checked.
        return true;
    }

    /// <summary>
    /// Every read crosses into native code, so repeated reads are not cached.
    /// </summary>
    public string UserId
    {
        get
        {
            return NimbleBridge_FriendsUser_getUserId(this);
        }
    }

    public string DisplayName
    {
        get
        {
            return NimbleBridge_FriendsUser_getDisplayName(this);
        }
    }
}

/// <summary>
/// Stateless: every operation forwards to native code, and results come back only through the
/// delegates passed in.
/// </summary>
public class NimbleBridge_FriendsService
{
    #region Callback Delegates

    /// <summary>
    /// Callback delegate used to return results from a user list query
    /// </summary>
    public delegate void UserListCallback(int startIndex, int count, int totalCount, NimbleBridge_FriendsUser[] users, NimbleBridge_Error error);

    /// <summary>
    /// Callback delegate used to check if the current user is friends with a given user
    /// </summary>
    public delegate void CheckFriendshipCallback(bool isFriend, NimbleBridge_Error error);

    /// <summary>
    /// Callback delegate used to perform a relationship altering operation.
    /// </summary>
    public delegate void GenericCallback(NimbleBridge_Error error);

    #endregion

    #region Callback Delegate Prototypes


    /// <summary>
    /// Native-facing form of UserListCallback: the user array, the error and the registered
    /// callback data arrive as raw pointers and are converted in OnUserListCallback. Cdecl must
    /// match the native function-pointer convention.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeUserListCallback(int startIndex, int count, int totalCount, IntPtr usersPtr, IntPtr errorPtr, IntPtr callbackDataPtr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeCheckFriendshipCallback(bool isFriend, IntPtr errorPtr, IntPtr callbackDataPtr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BridgeGenericCallback(IntPtr errorPtr, IntPtr callbackDataPtr);

    #endregion Callback Delegate Prototypes

    #region DllImports

    [DllImport("NimbleCInterfaceFriends2")]
    private static extern void NimbleBridge_FriendsService_fetchFriendList(Int32 startIndex, Int32 count, bool withDisplayNames, BridgeUserListCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceFriends2")]
    private static extern void NimbleBridge_FriendsService_fetchInboundInvitations(Int32 startIndex, Int32 count, bool withDisplayNames, BridgeUserListCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceFriends2")]
    private static extern void NimbleBridge_FriendsService_fetchOutboundInvitations(Int32 startIndex, Int32 count, bool withDisplayNames, BridgeUserListCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceFriends2")]
    private static extern void NimbleBridge_FriendsService_fetchBlockedUserList(Int32 startIndex, Int32 count, bool withDisplayNames, BridgeUserListCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceFriends2")]
    private static extern void NimbleBridge_FriendsService_checkFriendship(String userId, BridgeCheckFriendshipCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceFriends2")]
    private static extern void NimbleBridge_FriendsService_sendInvitation(String userId, BridgeGenericCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceFriends2")]
    private static extern void NimbleBridge_FriendsService_cancelOutboundInvitation(String userId, BridgeGenericCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceFriends2")]
    private static extern void NimbleBridge_FriendsService_deleteFriend(String userId, BridgeGenericCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceFriends2")]
    private static extern void NimbleBridge_FriendsService_acceptInvitation(String userId, BridgeGenericCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceFriends2")]
    private static extern void NimbleBridge_FriendsService_declineInvitation(String userId, BridgeGenericCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceFriends2")]
    private static extern void NimbleBridge_FriendsService_blockUser(String userId, BridgeGenericCallback callback, IntPtr callbackData);

    [DllImport("NimbleCInterfaceFriends2")]
    private static extern void NimbleBridge_FriendsService_unblockUser(String userId, BridgeGenericCallback callback, IntPtr callbackData);

    #endregion

    #region Constructor

    /// <summary>
    /// Private, so GetComponent is the only way to obtain an instance.
    /// </summary>
    private NimbleBridge_FriendsService()
    {
        //Nothing
    }

    #endregion

    #region Callback Actions

    /// <summary>
    /// Static and marked MonoPInvokeCallback so an ahead-of-time compiled runtime can expose it as
    /// a native function pointer, because instance methods cannot be used for this.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeUserListCallback))]
    private static void OnUserListCallback(Int32 startIndex, Int32 count, Int32 totalCount, IntPtr usersPtr, IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        // The factory wraps each element pointer in its own NimbleBridge_FriendsUser, and every
        // resulting user then owns and later disposes its native object.
        var users = MarshalUtility.ConvertPtrToArray<NimbleBridge_FriendsUser>(usersPtr, (userPtr) => { return new NimbleBridge_FriendsUser(userPtr); } );
        var error = new NimbleBridge_Error(errorPtr);
        // The cast depends on the data pointer having been made from a UserListCallback; all four
        // fetch methods pair OnUserListCallback with such a delegate.
        var callback = (UserListCallback)helper.GetData(callbackDataPtr);

        // Conversion happens on whatever thread native code calls from; the lambda captures only
        // the finished managed values, so the user's delegate sees no raw pointers.
        helper.RunOnMainThread(callbackDataPtr, () => { callback(startIndex, count, totalCount, users, error); });
    }

    /// <summary>
    /// Same flow as OnUserListCallback, but only the bool result and the error are forwarded.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeCheckFriendshipCallback))]
    private static void OnCheckFriendshipCallback(bool isFriend, IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        var error = new NimbleBridge_Error(errorPtr);
        var callback = (CheckFriendshipCallback)helper.GetData(callbackDataPtr);

        helper.RunOnMainThread(callbackDataPtr, () => { callback(isFriend, error); });
    }

    /// <summary>
    /// Shared by all seven relationship-changing methods, which differ only in which native
    /// function they call.
    /// </summary>
    [MonoPInvokeCallback(typeof(BridgeGenericCallback))]
    private static void OnGenericCallback(IntPtr errorPtr, IntPtr callbackDataPtr)
    {
        var helper = NimbleBridge_CallbackHelper.Get();
        var error = new NimbleBridge_Error(errorPtr);
        var callback = (GenericCallback)helper.GetData(callbackDataPtr);

        helper.RunOnMainThread(callbackDataPtr, () => { callback(error); });
    }

    #endregion Callback Actions

    #region Interface functions

    /// <summary>
    /// For example, FetchFriendList(0, 20, true, cb) passes 0, 20 and true through unchanged, and
    /// cb later receives the start index, count, total count and users that native code reports.
    /// </summary>
    public void FetchFriendList(Int32 startIndex, Int32 count, bool withDisplayNames, UserListCallback callback)
    {
        // Registration must come before the native call, because native code may answer with this
        // pointer as soon as it is invoked.
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        // The method group becomes a BridgeUserListCallback delegate that native code calls back;
        // every fetch method shares this same static handler.
        NimbleBridge_FriendsService_fetchFriendList(startIndex, count, withDisplayNames, OnUserListCallback, callbackDataPtr);
    }

    public void FetchInboundInvitations(Int32 startIndex, Int32 count, bool withDisplayNames, UserListCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        NimbleBridge_FriendsService_fetchInboundInvitations(startIndex, count, withDisplayNames, OnUserListCallback, callbackDataPtr);
    }

    public void FetchOutboundInvitations(Int32 startIndex, Int32 count, bool withDisplayNames, UserListCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        NimbleBridge_FriendsService_fetchOutboundInvitations(startIndex, count, withDisplayNames, OnUserListCallback, callbackDataPtr);
    }

    public void FetchBlockedUserList(Int32 startIndex, Int32 count, bool withDisplayNames, UserListCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        NimbleBridge_FriendsService_fetchBlockedUserList(startIndex, count, withDisplayNames, OnUserListCallback, callbackDataPtr);
    }

    /// <summary>
    /// The user id string is marshalled by the default P/Invoke string rules; the answer arrives
    /// through OnCheckFriendshipCallback.
    /// </summary>
    public void CheckFriendship(string userId, CheckFriendshipCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        NimbleBridge_FriendsService_checkFriendship(userId, OnCheckFriendshipCallback, callbackDataPtr);
    }

    /// <summary>
    /// This and the six methods that follow share one pattern, reporting only an error object to
    /// the caller's delegate.
    /// </summary>
    public void SendInvitation(string userId, GenericCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        NimbleBridge_FriendsService_sendInvitation(userId, OnGenericCallback, callbackDataPtr);
    }

    public void CancelOutboundInvitation(string userId, GenericCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        NimbleBridge_FriendsService_cancelOutboundInvitation(userId, OnGenericCallback, callbackDataPtr);
    }

    public void DeleteFriend(string userId, GenericCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        NimbleBridge_FriendsService_deleteFriend(userId, OnGenericCallback, callbackDataPtr);
    }

    public void AcceptInvitation(string userId, GenericCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        NimbleBridge_FriendsService_acceptInvitation(userId, OnGenericCallback, callbackDataPtr);
    }

    public void DeclineInvitation(string userId, GenericCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        NimbleBridge_FriendsService_declineInvitation(userId, OnGenericCallback, callbackDataPtr);
    }

    public void BlockUser(string userId, GenericCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        NimbleBridge_FriendsService_blockUser(userId, OnGenericCallback, callbackDataPtr);
    }

    public void UnblockUser(string userId, GenericCallback callback)
    {
        var callbackDataPtr = NimbleBridge_CallbackHelper.Get().MakeCallbackData(callback);

        NimbleBridge_FriendsService_unblockUser(userId, OnGenericCallback, callbackDataPtr);
    }

    #endregion

    /// <summary>
    /// Each call builds a new instance; because instances carry no state, any one of them behaves
    /// the same as any other.
    /// </summary>
    public static NimbleBridge_FriendsService GetComponent()
    {
        return new NimbleBridge_FriendsService();
    }
}
