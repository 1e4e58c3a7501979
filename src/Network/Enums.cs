using UnityEngine;
using Utils;

namespace Network
{
	/// <summary>
	/// Access type for application user games.
	/// </summary>
	public enum Access
	{
		accessPrivate = 0,
		accessPublic = 1
	}
	
	/// <summary>
	/// Application user type.
	/// </summary>
	public enum ApplicationUserType
	{
		/// <summary>
		/// Unknown is -1, so an unset value reads as applicationTypeWaiting (0), not Unknown.
		/// </summary>
		applicationTypeUnknown = -1,
		applicationTypeWaiting = 0,
		applicationTypeFacebook = 1,
		applicationTypeSynergy = 2
	}
	
	public enum FriendsErrorCode 
	{
		NoNetwork,
		NotLoggedIn,
		RefreshFailed,
		RefreshFailedTimeout
	}
	

	
	/// <summary>
	/// Actions to be done when attempting to send a url request.
	/// Basically this indicates the HTTP method to be used.
	/// </summary>
	public enum HTTPMethod
	{
		/// <summary>
		/// METHOD_GET is 0, so an unset HTTPMethod means GET.
		/// </summary>
		METHOD_GET = 0, 	// getting data
	    METHOD_POST,		// inserting data
	    METHOD_PUT,			// updating data
	    METHOD_DELETE		// deleting data
	}
}
