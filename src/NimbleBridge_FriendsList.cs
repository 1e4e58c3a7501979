/*
 * Wraps a native friends list handle and adapts its calls to managed types. Queries such as
 * GetFriends and GetTotalFriendCount pass the wrapper itself to native code, which receives its
 * handle. RefreshFriendsList records the caller's delegate and the kind of scope in callback data,
 * then hands native code the one static bridge delegate. OnRefreshCallback later rebuilds typed
 * wrappers from raw pointers and runs the caller's delegate through the callback helper. The
 * handle is freed through the native dispose entry point when the SafeHandle is released.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

////////////////////////////////////////////////////////////////////////////////
public class NimbleBridge_FriendsList : SafeHandle
{
	////////////////////////////////////////////////////////////////////////////////
	#region Types
	public delegate void RefreshCallback (NimbleBridge_FriendsList friendsList, NimbleBridge_FriendsRefreshScope refreshScope, NimbleBridge_FriendsRefreshResult refreshResult);
	
	/// <summary>
	/// Cdecl, so the function pointer made from this delegate matches the calling convention native
	/// code uses when it calls back.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void BridgeRefreshCallback (IntPtr friendsListPtr, IntPtr refreshScopePtr, IntPtr refreshResultPtr, IntPtr callbackDataPtr);

	/// <summary>
	/// Recorded when the refresh is requested because the callback receives only raw pointers; it
	/// decides which concrete scope and result wrappers OnRefreshCallback builds.
	/// </summary>
	private enum RefreshScopeType
	{
		BASIC_INFO = 0,
		IDENTITY_INFO,
		IMAGE_URL
	}

	/// <summary>
	/// Pairs the caller's delegate with the scope kind so both travel through native code behind
	/// one callbackData pointer.
	/// </summary>
	private struct BridgeRefreshCallbackData
	{
		public RefreshScopeType type;
		public RefreshCallback callback;

		public BridgeRefreshCallbackData (NimbleBridge_FriendsList.RefreshScopeType type, NimbleBridge_FriendsList.RefreshCallback callback)
		{
			this.type = type;
			this.callback = callback;
		}
	}
	#endregion //Types





	////////////////////////////////////////////////////////////////////////////////
	#region PInvoke
	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsList_deleteUserArray", CallingConvention=CallingConvention.Cdecl)]
	internal static extern void NimbleBridge_FriendsList_deleteUserArray (IntPtr array);
	
	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsList_deleteStringArray", CallingConvention=CallingConvention.Cdecl)]
	internal static extern void NimbleBridge_FriendsList_deleteStringArray (IntPtr array);

	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsList_dispose", CallingConvention=CallingConvention.Cdecl)]
	private static extern void NimbleBridge_FriendsList_dispose (IntPtr wrapper);
	
	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsList_isNull", CallingConvention=CallingConvention.Cdecl)]
	private static extern bool NimbleBridge_FriendsList_isNull (NimbleBridge_FriendsList wrapper);
	
	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsList_getFriends", CallingConvention=CallingConvention.Cdecl)]
	private static extern IntPtr NimbleBridge_FriendsList_getFriends (NimbleBridge_FriendsList wrapper);

	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsList_getFriendProfile", CallingConvention=CallingConvention.Cdecl)]
	private static extern IntPtr NimbleBridge_FriendsList_getFriendProfile (NimbleBridge_FriendsList wrapper, string userId);

	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsList_getTotalFriendCount", CallingConvention=CallingConvention.Cdecl)]
	private static extern int NimbleBridge_FriendsList_getTotalFriendCount (NimbleBridge_FriendsList wrapper);

	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsList_refreshFriendsList", CallingConvention=CallingConvention.Cdecl)]
	private static extern void NimbleBridge_FriendsList_refreshFriendsList(NimbleBridge_FriendsList friendsList,
																		  NimbleBridge_FriendsRefreshScope refreshScope,
																		  BridgeRefreshCallback callback,
																		  IntPtr callbackData);

	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsList_getRefreshPageSize", CallingConvention=CallingConvention.Cdecl)]
	private static extern int NimbleBridge_FriendsList_getRefreshPageSize(NimbleBridge_FriendsList wrapper);

	#endregion //PInvoke





	////////////////////////////////////////////////////////////////////////////////
	#region Static fields
	private static NimbleBridge_FriendsList.BridgeRefreshCallback bridgeRefreshCallback = OnRefreshCallback;
	#endregion // Static fields





	////////////////////////////////////////////////////////////////////////////////
	#region Private Methods
	// Private constructor so wrapper can only be instantiated (by NimbleBridge_Friends).
	private NimbleBridge_FriendsList () : base(IntPtr.Zero, true/*owns handle*/)
	{
	}

	/// <summary>
	/// Takes ownership of a raw pointer from native callback arguments; ownsHandle true means
	/// releasing this wrapper calls the native dispose.
	/// </summary>
	internal NimbleBridge_FriendsList (IntPtr handle) : base(IntPtr.Zero, true/*owns handle*/)
	{
		this.SetHandle(handle);
	}
	
	/// <summary>
	/// The attribute marks the method as a native-to-managed entry point for ahead-of-time compiled
	/// Mono runtimes, which can only call back into static methods.
	/// </summary>
	[MonoPInvokeCallback(typeof(NimbleBridge_FriendsList.BridgeRefreshCallback))]
	private static void OnRefreshCallback(IntPtr friendsListPtr, IntPtr refreshScopePtr, IntPtr refreshResultPtr, IntPtr callbackDataPtr)
	{
		NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
		// Looks up the BridgeRefreshCallbackData that RefreshFriendsList stored behind this same
		// pointer.
		BridgeRefreshCallbackData callbackData = (BridgeRefreshCallbackData)helper.GetData(callbackDataPtr);
		NimbleBridge_FriendsList friendsList = new NimbleBridge_FriendsList(friendsListPtr);
		NimbleBridge_FriendsRefreshScope refreshScope = null;
		NimbleBridge_FriendsRefreshResult refreshResult = null;
		// Basic info refreshes pair with a NimbleBridge_FriendsRangeRefreshResult so callers can
		// downcast for paging data, while the other two kinds get a plain result; an unmatched
		// type leaves both null.
		if (callbackData.type == RefreshScopeType.BASIC_INFO)
		{
			refreshScope = new NimbleBridge_FriendsRefreshBasicInfo(refreshScopePtr);
			refreshResult = new NimbleBridge_FriendsRangeRefreshResult(refreshResultPtr);
		}
		else if (callbackData.type == RefreshScopeType.IDENTITY_INFO)
		{
			refreshScope = new NimbleBridge_FriendsRefreshIdentityInfo(refreshScopePtr);
			refreshResult = new NimbleBridge_FriendsRefreshResult(refreshResultPtr);
		}
		else if (callbackData.type == RefreshScopeType.IMAGE_URL)
		{
			refreshScope = new NimbleBridge_FriendsRefreshImageUrl(refreshScopePtr);
			refreshResult = new NimbleBridge_FriendsRefreshResult(refreshResultPtr);
		}
		// Wrappers are built here on the calling thread and only the caller's delegate is
		// deferred; callbackDataPtr is passed along with it.
		helper.RunOnMainThread(callbackDataPtr, () => { callbackData.callback(friendsList, refreshScope, refreshResult); });
	}
	#endregion // Private Methods





	////////////////////////////////////////////////////////////////////////////////
	#region Public Methods
	public static void DeleteUserArray(IntPtr userArray)
	{
		NimbleBridge_FriendsList_deleteUserArray(userArray);
	}
	
	public static void DeleteStringArray(IntPtr stringArray)
	{
		NimbleBridge_FriendsList_deleteStringArray(stringArray);
	}

	/// <summary>
	/// SafeHandle skips ReleaseHandle for invalid handles, so a zero or closed handle never reaches
	/// the native dispose.
	/// </summary>
	public override bool IsInvalid
	{
		get
		{
			return IsClosed || handle == System.IntPtr.Zero;
		}
	}

	// Implement ReleaseHandle so CLR finalizer thread called on NimbleBridge_FriendsList finalize
	// will call back into bridge API to release any native resources.
	protected override bool ReleaseHandle()
	{
		NimbleBridge_FriendsList_dispose(handle);
		return true;
	}

	public bool IsNull ()
	{
		return NimbleBridge_FriendsList_isNull(this);
	}
	
	public string[] GetFriends ()
	{
		List<string> returnList = new List<string>();
		
		// Native code returns an array of string pointers ended by a null entry.
		IntPtr ptrArray = NimbleBridge_FriendsList_getFriends(this);
		
		IntPtr ptr = Marshal.ReadIntPtr(ptrArray);
		int counter = 1;
		while (ptr != IntPtr.Zero)
		{
			returnList.Add( Marshal.PtrToStringAnsi(ptr) );
			
			// The next slot is counter pointer-widths in; with 8-byte pointers and [a, b, null] it
			// reads offsets 0, 8 and 16, stopping at 16 with two names.
			ptr = Marshal.ReadIntPtr(ptrArray, (counter * Marshal.SizeOf(typeof(IntPtr) )));
			
			counter++;
		}
		// PtrToStringAnsi has already copied every string into managed memory, so the native array
		// can be freed before returning.
		DeleteStringArray(ptrArray);
		return returnList.ToArray();
	}
	
	public NimbleBridge_User GetFriendProfile (string userId)
	{
		return new NimbleBridge_User(NimbleBridge_FriendsList_getFriendProfile(this, userId));
	}
	
	public int GetTotalFriendCount ()
	{
		return NimbleBridge_FriendsList_getTotalFriendCount(this);
	}
	
	public void RefreshFriendsList (NimbleBridge_FriendsRefreshScope refreshScope, RefreshCallback callback)
	{
		IntPtr callbackData = IntPtr.Zero;
		// Exact type comparison, so only these three concrete scope classes are recognised; any
		// other type leaves callbackData at IntPtr.Zero.
		if (refreshScope.GetType() == typeof(NimbleBridge_FriendsRefreshBasicInfo))
		{
			callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(new BridgeRefreshCallbackData(RefreshScopeType.BASIC_INFO, callback));
		}
		else if (refreshScope.GetType() == typeof(NimbleBridge_FriendsRefreshIdentityInfo))
		{
			callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(new BridgeRefreshCallbackData(RefreshScopeType.IDENTITY_INFO, callback));
		}
		else if (refreshScope.GetType() == typeof(NimbleBridge_FriendsRefreshImageUrl))
		{
			callbackData = NimbleBridge_CallbackHelper.Get().MakeCallbackData(new BridgeRefreshCallbackData(RefreshScopeType.IMAGE_URL, callback));
		}
		// The static bridgeRefreshCallback field is passed rather than a new delegate, so the
		// delegate behind the native function pointer stays reachable and is not collected before
		// native code calls back.
		NimbleBridge_FriendsList_refreshFriendsList(this, refreshScope, bridgeRefreshCallback, callbackData);
	}

	public int GetRefreshPageSize ()
	{
		return NimbleBridge_FriendsList_getRefreshPageSize(this);
	}
	#endregion //Public Methods
}
