/*
 * Entry point for fetching a friends list from the native NimbleCInterface library. GetComponent
 * hands out a fresh wrapper that holds no state, and GetFriendsList forwards an authenticator id
 * and a played-current-game filter to native code, returning the native list wrapped as a
 * NimbleBridge_FriendsList.
 */
using System.Runtime.InteropServices;

////////////////////////////////////////////////////////////////////////////////
public class NimbleBridge_Friends
{
	////////////////////////////////////////////////////////////////////////////////
	public const string NOTIFICATION_FRIENDS_UPDATE = "nimble.notification.friends.update";

	public const string FACEBOOK_ID 	= "facebook";
	public const string ORIGIN_ID 		= "origin";
	public const string GOOGLEPLUS_ID 	= "googleplus";

	////////////////////////////////////////////////////////////////////////////////
	#region PInvoke
	[DllImport ("NimbleCInterface", EntryPoint="NimbleBridge_Friends_getFriendsList", CallingConvention=CallingConvention.Cdecl)]
	private static extern NimbleBridge_FriendsList NimbleBridge_Friends_getFriendsList (string authenticatorId, bool playedCurrentGameOnly);
	#endregion //PInvoke





	////////////////////////////////////////////////////////////////////////////////
	#region Private Methods
	private NimbleBridge_Friends ()
	{
	}
	#endregion // Private Methods	





	////////////////////////////////////////////////////////////////////////////////
	#region Public Methods
	
	public static NimbleBridge_Friends GetComponent()
	{
		// The class holds no fields, so every call builds a new, interchangeable instance.
		return new NimbleBridge_Friends();
	}
	
	
	public NimbleBridge_FriendsList GetFriendsList (string authenticatorId, bool playedCurrentGameOnly)
	{
		if (authenticatorId == null) 
		{
			// A null id returns null without reaching native code.
			return null;
		}

		// The marshaler wraps the returned native pointer in a NimbleBridge_FriendsList through
		// its private parameterless constructor, and that wrapper owns the handle from then on.
		return NimbleBridge_Friends_getFriendsList(authenticatorId, playedCurrentGameOnly);
	}	
	#endregion //Public Methods

}
