/*
 * Base SafeHandle for refresh scopes, holding a native scope pointer and freeing it through the
 * native dispose entry point when released. Subclasses such as
 * NimbleBridge_FriendsRefreshBasicInfo create the native object and pass its pointer to the
 * internal constructor, and OnRefreshCallback also wraps callback pointers in these subclasses.
 */
using System;
using System.Runtime.InteropServices;

////////////////////////////////////////////////////////////////////////////////
public class NimbleBridge_FriendsRefreshScope : SafeHandle
{
	////////////////////////////////////////////////////////////////////////////////
	#region PInvoke
	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_FriendsRefreshScope_dispose", CallingConvention=CallingConvention.Cdecl)]
	private static extern void NimbleBridge_FriendsRefreshScope_dispose (IntPtr wrapper);
	#endregion //PInvoke





	////////////////////////////////////////////////////////////////////////////////
	#region Private Methods
	private NimbleBridge_FriendsRefreshScope () : base(IntPtr.Zero, true/*owns handle*/)
	{
	}




	/// <summary>
	/// Takes ownership of handle; a zero pointer leaves the wrapper invalid, so ReleaseHandle is
	/// skipped.
	/// </summary>
	internal NimbleBridge_FriendsRefreshScope (IntPtr handle) : base(IntPtr.Zero, true/*owns handle*/)
	{
		this.SetHandle(handle);
	}
	#endregion // Private Methods

	





	////////////////////////////////////////////////////////////////////////////////
	#region Public Methods
	public override bool IsInvalid
	{
		get
		{
			return IsClosed || handle == System.IntPtr.Zero;
		}
	}
	
	// Implement ReleaseHandle so CLR finalizer thread called on NimbleBridge_FriendsRefreshScope finalize
	// will call back into bridge API to release any native resources.
	protected override bool ReleaseHandle()
	{
		NimbleBridge_FriendsRefreshScope_dispose(handle);
		return true;
	}
	#endregion //Public Methods
}
