/*
 * Represents one Facebook user and sets UserID, FacebookID and ApplicationID to the same ID.
 * Invite sends a Facebook app request through NimbleBridge_Facebook. Its callback logs the result
 * and posts FacebookFriendInvited with the success flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace cyteria.bellevo.framework
{
	public class NimbleUserInfoFacebook : NimbleUserInfo, ILoggable
	{
		#region constructors

		internal NimbleUserInfoFacebook(string userID, string displayName, string imageURL, bool hasApp = false) :
			base()
		{
			Authenticator = Authenticator.FACEBOOK;
			AuthenticatorID = NimbleManager.InternalToNimbleBridgeAuthID(Authenticator);
			UserID = userID;
			FacebookID = userID;
			ApplicationID = userID;
			HasApp = hasApp;
			
			UpdateFacebookFriendInfo(displayName, imageURL);
		}

		#endregion // constructors

		#region public methods
		public void Invite()
		{
			// Authenticator is FACEBOOK from the constructor but stays publicly settable. For
			// ORIGIN or any other value, no request is sent and no signal fires.
			switch (Authenticator)
			{
				case Authenticator.ORIGIN:
				
					break;
				case Authenticator.FACEBOOK:
			
					Dictionary<string, string> f = new Dictionary<string, string>();
					f.Add("to", FacebookID);
					NimbleBridge_Facebook.GetComponent().SendAppRequest(
						f,
						"invitation",
						new FacebookCallback(SendAppRequestCallback));
					break;
				default:
				break;
			}
		}
		#endregion // public methods

		private void SendAppRequestCallback(bool success, NimbleBridge_Error error)
		{
            if (this.IsLogEnabled())
            {
                this.Log("success:" + success, LoggingCategory.Nimble);
            }
			// The error reason is logged only when logging is on. The signal below is posted
			// either way.
			if(!error.IsNull() && this.IsLogEnabled())
            {
                this.LogError(error.GetReason(), LoggingCategory.Nimble);
            }
			NimbleManagerSignals.Instance.FacebookFriendInvited.Post(success);
		}

		/// <summary>
		/// Sets OriginalFullName and DisplayName to the same name.
		/// </summary>
		internal void UpdateFacebookFriendInfo(string displayName, string imageURL)
		{
			OriginalFullName = displayName;
			DisplayName = displayName;
			ProfilePictureUrl = imageURL;
		}
	}
}
