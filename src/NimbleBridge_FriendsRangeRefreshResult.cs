/*
 * Refresh result for basic info refreshes, adding the range that a paged refresh covered to the
 * base result. OnRefreshCallback builds it when the request's scope was a
 * NimbleBridge_FriendsRefreshBasicInfo; callers receive it typed as
 * NimbleBridge_FriendsRefreshResult and downcast to read these values. Each getter passes the
 * wrapper itself, so the marshaler supplies the inherited handle and keeps it alive for the
 * duration of the call.
 */
using System;
using System.Runtime.InteropServices;

////////////////////////////////////////////////////////////////////////////////
public class NimbleBridge_FriendsRangeRefreshResult : NimbleBridge_FriendsRefreshResult
{
	////////////////////////////////////////////////////////////////////////////////
	#region PInvoke
	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsRangeRefreshResult_getRefreshStartIndex", CallingConvention=CallingConvention.Cdecl)]
	private static extern int NimbleBridge_FriendsRangeRefreshResult_getRefreshStartIndex (NimbleBridge_FriendsRangeRefreshResult wrapper);
	
	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsRangeRefreshResult_getRefreshSize", CallingConvention=CallingConvention.Cdecl)]
	private static extern int NimbleBridge_FriendsRangeRefreshResult_getRefreshSize (NimbleBridge_FriendsRangeRefreshResult wrapper);
	
	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsRangeRefreshResult_getTotalFriendCount", CallingConvention=CallingConvention.Cdecl)]
	private static extern int NimbleBridge_FriendsRangeRefreshResult_getTotalFriendCount (NimbleBridge_FriendsRangeRefreshResult wrapper);

	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsRangeRefreshResult_isFriendListEndInRefresh", CallingConvention=CallingConvention.Cdecl)]
	private static extern bool NimbleBridge_FriendsRangeRefreshResult_isFriendListEndInRefresh (NimbleBridge_FriendsRangeRefreshResult wrapper);
	#endregion //PInvoke





	////////////////////////////////////////////////////////////////////////////////
	#region Private Methods
	// Private constructor so wrapper can only be instantiated (by NimbleBridge_FriendsList).
	internal NimbleBridge_FriendsRangeRefreshResult (IntPtr handle) : base(handle)
	{
	}
	#endregion // Private Methods	





	////////////////////////////////////////////////////////////////////////////////
	#region Public Methods
	public int GetRefreshStartIndex ()
	{
		// Values come straight from native code; nothing here checks them against
		// GetTotalFriendCount or the list's own count.
		return NimbleBridge_FriendsRangeRefreshResult_getRefreshStartIndex(this);
	}
	
	public int GetRefreshSize ()
	{
		return NimbleBridge_FriendsRangeRefreshResult_getRefreshSize(this);
	}
	
	public int GetTotalFriendCount ()
	{
		// Read from this result, so it is the count reported with this refresh, separate from
		// NimbleBridge_FriendsList.GetTotalFriendCount on the list itself.
		return NimbleBridge_FriendsRangeRefreshResult_getTotalFriendCount(this);
	}

	public bool IsFriendListEndInRefresh ()
	{
		// The native bool return is marshaled with the default four-byte Win32 BOOL rule, as are
		// the other bool entry points in these files.
		return NimbleBridge_FriendsRangeRefreshResult_isFriendListEndInRefresh(this);
	}
	#endregion // Public Methods
}
