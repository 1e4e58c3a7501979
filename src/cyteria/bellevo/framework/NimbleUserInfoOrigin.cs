/*
 * Represents one Origin user, keyed by the nucleus ID, with HasApp always false.
 */
namespace cyteria.bellevo.framework
{
	public class NimbleUserInfoOrigin : NimbleUserInfo, ILoggable
	{		
		#region constructors

		internal NimbleUserInfoOrigin(string nucleusId, string displayName)
			: base ()
		{
			Authenticator = Authenticator.ORIGIN;
			AuthenticatorID = NimbleManager.InternalToNimbleBridgeAuthID(Authenticator);
			NucleusID = nucleusId;
			DisplayName = displayName;
			HasApp = false;
			OriginalFullName = displayName;
		}
		#endregion // constructors

		/// <summary>
		/// Sets DisplayName and OriginalFullName together, as the constructor does, so they stay
		/// equal.
		/// </summary>
		internal void UpdateFriendInfo(string nucleusId, string displayName)
		{
			NucleusID = nucleusId;
			DisplayName = displayName;
			OriginalFullName = displayName;
		}
	}
}
