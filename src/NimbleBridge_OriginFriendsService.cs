using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

/// <summary>
/// A proxy to the C OriginFriendsService class. This per-process singleton can be used to manipulate friends lists (senf friend requests, reply to them, search for users...).
/// </summary>
public class NimbleBridge_OriginFriendsService
{
	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_OriginFriendsService_searchUserByEmail(string email,
		BridgeUserSearchCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_OriginFriendsService_searchUserByDisplayName(string namePrefix,
		BridgeUserSearchCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_OriginFriendsService_listFriendInvitationsSent(
		BridgeUserSearchCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_OriginFriendsService_listFriendInvitationsReceived(
		BridgeUserSearchCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_OriginFriendsService_sendFriendInvitation(string pid,
		string comment,
		BridgeFriendInvitationCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_OriginFriendsService_acceptFriendInvitation(string pid,
		BridgeFriendInvitationCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_OriginFriendsService_declineFriendInvitation(string pid,
		BridgeFriendInvitationCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_OriginFriendsService_sendInvitationOverEmail(IntPtr targets,
		string title, string message,
		BridgeFriendInvitationCallback callback, IntPtr callbackData);

	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_OriginFriendsService_sendInvitationOverSMS(IntPtr targets,
		string message, BridgeFriendInvitationCallback callback, IntPtr callbackData);

	/// <summary>
	/// The constructor is private so that instances come only from GetComponent. Each instance is a
	/// stateless proxy over the native singleton.
	/// </summary>
	NimbleBridge_OriginFriendsService()
	{
	}

	/// <summary>
	/// Get a callable, member functions-based proxy to the C OriginFriendsService singleton.
	/// </summary>
	/// <returns>The component.</returns>
	public static NimbleBridge_OriginFriendsService GetComponent()
	{
		// A new proxy is returned on each call. The object has no state, so holding several
		// instances makes no difference.
		var proxy = new NimbleBridge_OriginFriendsService();
		return proxy;
	}

	/// <summary>
	/// Delegate type used to bridge the native callback for user find operations
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void BridgeUserSearchCallback(IntPtr usersPtr, IntPtr errorPtr,
		IntPtr callbackDataPtr);

	private static readonly BridgeUserSearchCallback s_userSearchCallback = OnUserSearchCallback;

	/// <summary>
	/// Delegate type used to bridge the native callback for sending a friend invitation
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void BridgeFriendInvitationCallback(bool sentSuccessfully, IntPtr errorPtr,
		IntPtr callbackDataPtr);

	private static readonly BridgeFriendInvitationCallback s_friendInvitationCallback = OnFriendInvitationCallback;

	/// <summary>
	/// The attribute lets Mono under AOT accept this static method as a native function pointer.
	/// Only static methods can be passed this way.
	/// </summary>
	[MonoPInvokeCallback(typeof(BridgeUserSearchCallback))]
	static void OnUserSearchCallback(IntPtr usersPtr, IntPtr errorPtr, IntPtr callbackDataPtr)
	{
		var calbackHelper = NimbleBridge_CallbackHelper.Get();
		var wrapperList = new List<NimbleBridge_User>();

		// usersPtr is read as a null-terminated array of native user pointers. It is dereferenced
		// without a zero check, so the native side must always pass an array, even an empty one.
		IntPtr nativeUserPtr = Marshal.ReadIntPtr(usersPtr);
		int i = 1;
		while (nativeUserPtr != IntPtr.Zero)
		{
			// Each NimbleBridge_User takes ownership of its pointer and disposes it when the
			// handle is released.
			wrapperList.Add(new NimbleBridge_User(nativeUserPtr));
			nativeUserPtr = Marshal.ReadIntPtr(usersPtr, i * Marshal.SizeOf(typeof(IntPtr)));
			i++;
		}
		var users = wrapperList.ToArray();

		// The error object is built even when errorPtr is zero. What a zero pointer means is left
		// to NimbleBridge_Error.
		var error = new NimbleBridge_Error(errorPtr);
		// callbackDataPtr is the token that MakeCallbackData produced for the caller's delegate.
		var callback = (NimbleUserSearchCallback) calbackHelper.GetData(callbackDataPtr);
		// Native replies may arrive on another thread, so the user callback is queued to run on
		// Unity's main thread.
		calbackHelper.RunOnMainThread(callbackDataPtr, () => callback(users, error));
	}

	[MonoPInvokeCallback(typeof(BridgeFriendInvitationCallback))]
	static void OnFriendInvitationCallback(bool sentSuccessfully, IntPtr errorPtr,
		IntPtr callbackDataPtr)
	{
		var calbackHelper = NimbleBridge_CallbackHelper.Get();
		var error = new NimbleBridge_Error(errorPtr);
		var callback = (NimbleFriendInvitationCallback)calbackHelper.GetData(callbackDataPtr);
		// sentSuccessfully and error are captured by value in the closure that runs later on the
		// main thread.
		calbackHelper.RunOnMainThread(callbackDataPtr, () => callback(sentSuccessfully, error));
	}

	/// <summary>
	/// Search for a user given their email and invoke the callback when the server replies.
	/// </summary>
	/// <param name="email">User email address</param>
	/// <param name="callback">Callback invoked by the server reply</param>
	public void SearchUserByEmail(string email, NimbleUserSearchCallback callback)
	{
		var calbackHelper = NimbleBridge_CallbackHelper.Get();
		// The managed delegate is registered with the helper and turned into an opaque token that
		// the native side hands back in the reply.
		IntPtr callbackData = calbackHelper.MakeCallbackData(callback);

		// The delegate is held in a static field, so it stays reachable while native code holds
		// the pointer.
		NimbleBridge_OriginFriendsService_searchUserByEmail(email,s_userSearchCallback, callbackData);
	}

	/// <summary>
	/// Search for a user given their display name.
	/// </summary>
	/// <param name="namePrefix">The display name to search for</param>
	/// <param name="callback">Callback invoked by the server reply</param>
	public void SearchUserByDisplayName(string namePrefix, NimbleUserSearchCallback callback)
	{
		var calbackHelper = NimbleBridge_CallbackHelper.Get();
		IntPtr callbackData = calbackHelper.MakeCallbackData(callback);

		// namePrefix is marshalled as a string parameter of the native call.
		NimbleBridge_OriginFriendsService_searchUserByDisplayName(namePrefix,s_userSearchCallback, callbackData);
	}

	/// <summary>
	/// List all the pending friend invitations that have been sent but not yet filled in.
	/// </summary>
	/// <param name="callback">Callback invoked by the server reply</param>
	public void ListFriendInvitationsSent(NimbleUserSearchCallback callback)
	{
		var calbackHelper = NimbleBridge_CallbackHelper.Get();
		IntPtr callbackData = calbackHelper.MakeCallbackData(callback);

		// The reply uses the same user-array callback shape as the search calls.
		NimbleBridge_OriginFriendsService_listFriendInvitationsSent(s_userSearchCallback, callbackData);
	}

	/// <summary>
	/// List all the friend invitations that have been received but not yet filled in.
	/// </summary>
	/// <param name="callback">Callback invoked by the server reply</param>
	public void ListFriendInvitationsReceived(NimbleUserSearchCallback callback)
	{
		var calbackHelper = NimbleBridge_CallbackHelper.Get();
		IntPtr callbackData = calbackHelper.MakeCallbackData(callback);

		// The reply uses the same user-array callback shape as the search calls.
		NimbleBridge_OriginFriendsService_listFriendInvitationsReceived(s_userSearchCallback, callbackData);
	}

	/// <summary>
	/// Send a friend invitation to a user
	/// </summary>
	/// <param name="pid">Target user's PID</param>
	/// <param name="comment">Custom message attached to the invitation</param>
	/// <param name="callback">Callback invoked when the server has replied</param>
	public void SendFriendInvitation(string pid, string comment,
		NimbleFriendInvitationCallback callback)
	{
		var calbackHelper = NimbleBridge_CallbackHelper.Get();
		IntPtr callbackData = calbackHelper.MakeCallbackData(callback);

		// Both strings are marshalled by the default P/Invoke string marshalling for the duration
		// of the call.
		NimbleBridge_OriginFriendsService_sendFriendInvitation(pid, comment, s_friendInvitationCallback,
			callbackData);
	}

	/// <summary>
	/// Accept a previously received friend invitation
	/// </summary>
	/// <param name="pid">Target user's PID (must be in the received invitations list).</param>
	/// <param name="callback">Callback invoked when the server has replied</param>
	public void AcceptFriendInvitation(string pid, NimbleFriendInvitationCallback callback)
	{
		var calbackHelper = NimbleBridge_CallbackHelper.Get();
		IntPtr callbackData = calbackHelper.MakeCallbackData(callback);

		NimbleBridge_OriginFriendsService_acceptFriendInvitation(pid, s_friendInvitationCallback,
			callbackData);
	}

	/// <summary>
	/// Decline a previously received friend invitation
	/// </summary>
	/// <param name="pid">Target user's PID (must be in the received invitations list).</param>
	/// <param name="callback">Callback invoked when the server has replied</param>
	public void DeclineFriendInvitation(string pid, NimbleFriendInvitationCallback callback)
	{
		var calbackHelper = NimbleBridge_CallbackHelper.Get();
		IntPtr callbackData = calbackHelper.MakeCallbackData(callback);

		NimbleBridge_OriginFriendsService_declineFriendInvitation(pid, s_friendInvitationCallback,
			callbackData);
	}
}
