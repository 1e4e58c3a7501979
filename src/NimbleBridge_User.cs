using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// A proxy to the C User class.
/// </summary>
public class NimbleBridge_User : SafeHandle
{
	/// <summary>
	/// The numeric values 0, 1 and 2 must match the native enum, because the P/Invoke return is
	/// cast directly to this type.
	/// </summary>
	public enum PlayedCurrentGame : int
	{
		NOT_AVAILABLE, PLAYED, NOT_PLAYED
	}

	[DllImport("NimbleCInterface")]
	static extern void NimbleBridge_User_dispose(IntPtr wrapper);

	/// <summary>
	/// When the return type is String, the default marshaller converts the native char pointer and
	/// releases the native buffer with the platform's task allocator.
	/// </summary>
	[DllImport("NimbleCInterface")]
	static extern String NimbleBridge_User_getDisplayName(NimbleBridge_User wrapper);

	[DllImport("NimbleCInterface")]
	static extern String NimbleBridge_User_getAuthenticatorId(NimbleBridge_User wrapper);

	[DllImport("NimbleCInterface")]
	static extern String NimbleBridge_User_getUserId(NimbleBridge_User wrapper);

	[DllImport("NimbleCInterface")]
	static extern String NimbleBridge_User_getPid(NimbleBridge_User wrapper);

	[DllImport("NimbleCInterface")]
	static extern String NimbleBridge_User_getPersonaId(NimbleBridge_User wrapper);

	[DllImport("NimbleCInterface")]
	static extern PlayedCurrentGame NimbleBridge_User_getPlayedCurrentGame(NimbleBridge_User wrapper);

	[DllImport("NimbleCInterface")]
	static extern String NimbleBridge_User_getImageUrl(NimbleBridge_User wrapper);

	[DllImport("NimbleCInterface")]
	static extern IntPtr NimbleBridge_User_getExtraInfo(NimbleBridge_User wrapper);

	[DllImport("NimbleCInterface")]
	static extern double NimbleBridge_User_getRefreshTimestamp(NimbleBridge_User wrapper);

	/// <summary>
	/// Creates a new user object
	/// </summary>
	NimbleBridge_User() : base(IntPtr.Zero, true)
	{
	}

	/// <summary>
	/// The base is constructed with a zero handle and the real handle is then set through
	/// SetHandle. ownsHandle is true, so releasing this object disposes the native user.
	/// </summary>
	internal NimbleBridge_User(IntPtr handle) : base(IntPtr.Zero, true)
	{
		SetHandle(handle);
	}

	public override bool IsInvalid
	{
		// A zero handle counts as invalid, so ReleaseHandle is never called for it.
		get { return IsClosed || handle == IntPtr.Zero; }
	}

	protected override bool ReleaseHandle()
	{
		// This runs once per valid handle, either on Dispose or during finalization.
		NimbleBridge_User_dispose(handle);
		return true;
	}


	/// <summary>
	/// Provides the user's display name (nickname) as defined on the platform.
	/// </summary>
	/// <returns>The display name</returns>
	public string GetDisplayName()
	{
		return NimbleBridge_User_getDisplayName(this);
	}

	/// <summary>
	/// Provides the user authenticator ID (a similar player name unique on a given identity provider as the display name)
	/// </summary>
	/// <returns></returns>
	public string GetAuthenticatorId()
	{
		return NimbleBridge_User_getAuthenticatorId(this);
	}

	/// <summary>
	/// Provides the user relay ID (arbitrary value coming from the Nimble Relay service).
	/// </summary>
	/// <returns></returns>
	public string GetUserId()
	{
		return NimbleBridge_User_getUserId(this);
	}

	/// <summary>
	/// Provides the user PID (a network-unique value) this object refers to.
	/// </summary>
	/// <returns></returns>
	public string GetPid()
	{
		return NimbleBridge_User_getPid(this);
	}

	/// <summary>
	/// Provides the user persona ID (the user Relay ID on the platform).
	/// </summary>
	/// <returns></returns>
	public string GetPersonaId()
	{
		return NimbleBridge_User_getPersonaId(this);
	}

	/// <summary>
	/// Indicates if the user is currently playing the current game.
	/// Online status must be enabled for this information to be available.
	/// </summary>
	/// <returns></returns>
	public PlayedCurrentGame GetPlayedCurrentGame()
	{
		return NimbleBridge_User_getPlayedCurrentGame(this);
	}

	/// <summary>
	/// Provides the image URL set by the identity provider of the user's choice 
	/// </summary>
	/// <returns></returns>
	public string GetImageUrl()
	{
		return NimbleBridge_User_getImageUrl(this);
	}

	/// <summary>
	/// Provides extra information about the user.
	/// The contents depends on the identity provider, and thus can be quite flexible. The dictionary may be empty.
	/// </summary>
	/// <returns></returns>
	public Dictionary<String, String> GetExtraInfo()
	{
		// Conversion of the returned native dictionary pointer is delegated to MarshalUtility.
		IntPtr extraInfoPtr = NimbleBridge_User_getExtraInfo(this);
        return MarshalUtility.ConvertPtrToDictionary(extraInfoPtr);
	}

	/// <summary>
	/// Returns the time of the last refresh of this user.
	/// </summary>
	/// <returns></returns>
	public double GetRefreshTimestamp()
	{
		return NimbleBridge_User_getRefreshTimestamp(this);
	}
}
