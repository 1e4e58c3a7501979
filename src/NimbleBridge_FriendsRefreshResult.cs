/*
 * Base wrapper for the outcome of a friends refresh, owning the native result pointer handed to
 * OnRefreshCallback. IsSuccess and GetError query that outcome, and GetUpdatedFriends turns a
 * null-terminated native array into NimbleBridge_User wrappers.
 * NimbleBridge_FriendsRangeRefreshResult extends it for basic info refreshes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

////////////////////////////////////////////////////////////////////////////////
public class NimbleBridge_FriendsRefreshResult : SafeHandle
{
	////////////////////////////////////////////////////////////////////////////////
	#region PInvoke
	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsRefreshResult_dispose", CallingConvention=CallingConvention.Cdecl)]
	private static extern void NimbleBridge_FriendsRefreshResult_dispose (IntPtr wrapper);
	
	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsRefreshResult_isSuccess", CallingConvention=CallingConvention.Cdecl)]
	private static extern bool NimbleBridge_FriendsRefreshResult_isSuccess (NimbleBridge_FriendsRefreshResult wrapper);

	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsRefreshResult_getError", CallingConvention=CallingConvention.Cdecl)]
	private static extern NimbleBridge_Error NimbleBridge_FriendsRefreshResult_getError (NimbleBridge_FriendsRefreshResult wrapper);

	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsRefreshResult_getUpdatedFriends", CallingConvention=CallingConvention.Cdecl)]
	private static extern IntPtr NimbleBridge_FriendsRefreshResult_getUpdatedFriends (NimbleBridge_FriendsRefreshResult wrapper);	
	#endregion //PInvoke





	////////////////////////////////////////////////////////////////////////////////
	#region Private Methods
	// Private constructor so wrapper can only be instantiated (by NimbleBridge_FriendsList).
	internal NimbleBridge_FriendsRefreshResult (IntPtr handle) : base(IntPtr.Zero, true/*owns handle*/)
	{
		// SetHandle after base(IntPtr.Zero, true) makes the wrapper own this pointer, so releasing
		// it calls the native dispose once.
		this.SetHandle(handle);
	}
	#endregion // Private Methods	





	////////////////////////////////////////////////////////////////////////////////
	#region Public Methods
	public override bool IsInvalid
	{
		get
		{
			// Zero or closed handles count as invalid, and SafeHandle then skips ReleaseHandle, so
			// the native dispose never receives a zero pointer.
			return IsClosed || handle == System.IntPtr.Zero;
		}
	}

	// Implement ReleaseHandle so CLR finalizer thread called on NimbleBridge_FriendsRefreshResult finalize
	// will call back into bridge API to release any native resources.
	protected override bool ReleaseHandle()
	{
		NimbleBridge_FriendsRefreshResult_dispose(handle);
		return true;
	}
	
	public bool IsSuccess ()
	{
		return NimbleBridge_FriendsRefreshResult_isSuccess(this);
	}
	
	public NimbleBridge_Error GetError ()
	{
		return NimbleBridge_FriendsRefreshResult_getError(this);
	}
	
	public NimbleBridge_User[] GetUpdatedFriends ()
	{
		List<NimbleBridge_User> returnList = new List<NimbleBridge_User>();
		
		IntPtr ptrArray = NimbleBridge_FriendsRefreshResult_getUpdatedFriends(this);
		
		// Reads pointer slots until a null entry; for [u1, u2, null] in a 64-bit process it reads
		// offsets 0, 8 and 16 and returns two users.
		IntPtr ptr = Marshal.ReadIntPtr(ptrArray);
		int counter = 1;
		while (ptr != IntPtr.Zero)
		{
			// Each element pointer is passed to a NimbleBridge_User constructor before the array
			// is handed to DeleteUserArray.
			returnList.Add(new NimbleBridge_User(ptr));
			
			ptr = Marshal.ReadIntPtr(ptrArray, (counter * Marshal.SizeOf(typeof(IntPtr) )));
			
			counter++;
		}
		// The array goes through the list's static helper because this class has no delete entry
		// point of its own.
		NimbleBridge_FriendsList.DeleteUserArray(ptrArray);
		return returnList.ToArray();
	}
	#endregion // Public Methods
}
