/*
 * Refresh scope that requests basic friend info, either with no bounds or for a window given by a
 * start index and size. Both public constructors create the native scope object first and hand its
 * pointer to the base NimbleBridge_FriendsRefreshScope, which then owns it and disposes it on
 * release. NimbleBridge_FriendsList.RefreshFriendsList recognises this exact type and tags the
 * request as BASIC_INFO, which makes the callback deliver a range result.
 */
using System;
using System.Runtime.InteropServices;

////////////////////////////////////////////////////////////////////////////////
public class NimbleBridge_FriendsRefreshBasicInfo : NimbleBridge_FriendsRefreshScope
{
	////////////////////////////////////////////////////////////////////////////////
	#region PInvoke
	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsRefreshBasicInfo_FriendsRefreshBasicInfo", CallingConvention=CallingConvention.Cdecl)]
	private static extern IntPtr NimbleBridge_FriendsRefreshBasicInfo_FriendsRefreshBasicInfo ();

	/// <summary>
	/// Int32 parameters match a 32-bit native int, the same type as C# int.
	/// </summary>
	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsRefreshBasicInfo_FriendsRefreshBasicInfo_Range", CallingConvention=CallingConvention.Cdecl)]
	private static extern IntPtr NimbleBridge_FriendsRefreshBasicInfo_FriendsRefreshBasicInfo_Range (Int32 startIndex, Int32 size);
	
	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsRefreshBasicInfo_getStartIndex", CallingConvention=CallingConvention.Cdecl)]
	private static extern Int32 NimbleBridge_FriendsRefreshBasicInfo_getStartIndex (NimbleBridge_FriendsRefreshBasicInfo wrapper);
	
	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsRefreshBasicInfo_getRange", CallingConvention=CallingConvention.Cdecl)]
	private static extern Int32 NimbleBridge_FriendsRefreshBasicInfo_getRange (NimbleBridge_FriendsRefreshBasicInfo wrapper);

	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsRefreshBasicInfo_getNextPage", CallingConvention=CallingConvention.Cdecl)]
	private static extern bool NimbleBridge_FriendsRefreshBasicInfo_getNextPage (NimbleBridge_FriendsRefreshBasicInfo wrapper);
	#endregion //PInvoke





	////////////////////////////////////////////////////////////////////////////////
	#region Private methods
	internal NimbleBridge_FriendsRefreshBasicInfo (IntPtr handle) : base(handle)
	{
	}
	#endregion // Private methods





	////////////////////////////////////////////////////////////////////////////////	
	#region Public Methods
	public NimbleBridge_FriendsRefreshBasicInfo() : base( NimbleBridge_FriendsRefreshBasicInfo_FriendsRefreshBasicInfo() )
	{}

	/// <summary>
	/// The casts to Int32 change nothing, since int is Int32; the values reach native code
	/// unchecked, so negative or oversized numbers are left to the native side.
	/// </summary>
	public NimbleBridge_FriendsRefreshBasicInfo(int startIndex, int size) : base( NimbleBridge_FriendsRefreshBasicInfo_FriendsRefreshBasicInfo_Range( (Int32)startIndex, (Int32)size ) )
	{}
	
	public Int32 GetStartIndex()
	{
		return NimbleBridge_FriendsRefreshBasicInfo_getStartIndex(this);
	}
	
	public Int32 GetRange()
	{
		return NimbleBridge_FriendsRefreshBasicInfo_getRange(this);
	}
	
	public bool GetNextPage()
	{
		// Returns whatever the native object reports; the wrapper keeps no paging state of its
		// own.
		return NimbleBridge_FriendsRefreshBasicInfo_getNextPage(this);
	}
	#endregion //Public Methods
}
