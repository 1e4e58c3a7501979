/*
 * Wraps a user's social-side record and backend-side record behind one object and exposes their
 * fields as properties. Setters on the tracked fields write only on a change and then set Updated,
 * which lives on the social record. The two id setters also pass the old value to the UserCache
 * singleton. SetMayhemUserData fills both records from a server response in an order that lets
 * HasScrabble see the new ids.
 */
namespace Network
{
	using cyteria.bellevo.framework;
	using Game;
	using strange.extensions.signal.impl;
	using System;
	using System.Text;

	/// <summary>
	/// Describes User, wraps SocialUser and MayhemUser and provide method for user realisations
	/// </summary>
	public class User : ICollectionElement, ILoggable
	{
		/// <summary>
		/// Both records are created eagerly, so no property ever reads through a null record.
		/// </summary>
		private SocialUser _socialUser = new SocialUser();
		private MayhemUser _mayhemUser = new MayhemUser();

		public User(string authentificationMethod)
		{
			AuthentificationMethod = authentificationMethod;
		}

		public bool Updated
		{
			get
			{
				return _socialUser.Updated;
			}
			set
			{
				_socialUser.Updated = value;
			}
		}

		//return true - when the current user should be treated as Friend.
		//// The user is Friend if GuestUser or WaitingUser has SocialUserID. e.g. user get Scrabble via social client.
		public bool CheckAndTreatAsFriend()
		{
			// UserTreatedAsFriend is sent only when the social record reports the change.
			if(_socialUser.CheckAndTreatAsFriend())
			{
				GameSignals.Instance.UserTreatedAsFriend.Send(this);
				return true;
			}
			return false;
		}

		//Return cached mayhem ID
		public string MayhemID
		{
			get
			{
				return _mayhemUser.ID;
			}
			set
			{
				// Also rewrites when Uri is still null, so the first assignment builds the Uri
				// even if the id already matches; for the value "42" the Uri becomes "/users/42".
				if(value != _mayhemUser.ID ||
					_mayhemUser.Uri == null)
				{
					string oldValue = _mayhemUser.ID;
					_mayhemUser.ID = value;
					_mayhemUser.Uri = "/users/" + value;
					//keep in in mind, that in future there can be different API!
					if(value == null
						//для гостевых юзеров makok_user_id записывается позже
						|| !value.Equals(_socialUser.MayhemUserID))
					{
						// Mirrors the id onto the social record and flags it, unless that record
						// already holds the same non-null id.
						_socialUser.MayhemUserID = value;
						_socialUser.Updated = true;
					}
					// Hands the cache this user with its previous id, after both records hold the
					// new one.
					Singleton<UserCache>.Instance.UpdateMayhemUserID(this, oldValue);
					//
					Updated = true;
				}
			}
		}

		// MayhemSocialID - it's social id in mayhem service - link to social network
		public string SocialUserID
		{
			get
			{
				return _socialUser.SocialUserID;
			}
			set
			{
				// A null value always passes, so clearing an id that is already null still
				// notifies UserCache and sets Updated.
				if(value == null
					|| !value.Equals(_socialUser.SocialUserID))
				{
					string oldValue = _socialUser.SocialUserID;
					_socialUser.SocialUserID = value;
					Singleton<UserCache>.Instance.UpdateSocialUserID(this, oldValue);
					Updated = true;
				}
			}
		}

		public DateTime SignupTime
		{
			get
			{
				return _socialUser.SignupTime;
			}
			set
			{
				if(!value.Equals(_socialUser.SignupTime))
				{
					_socialUser.SignupTime = value;
					Updated = true;
				}
			}
		}

		public bool IsWaitingUser
		{
			get
			{
				return _socialUser.IsWaitingUser;
			}
			set
			{
				if(!value.Equals(_socialUser.IsWaitingUser))
				{
					_socialUser.IsWaitingUser = value;
					Updated = true;
				}
			}
		}

		public bool IsLoaded
		{
			get
			{
				// Loaded only when the name and both ids are non-empty and the social record's own
				// check also passes.
				return !string.IsNullOrEmpty(Username)
				&& !string.IsNullOrEmpty(SocialUserID)
				&& !string.IsNullOrEmpty(MayhemID)
				&& _socialUser.IsLoaded;
			}
		}

		public string ProfilePictureUrl
		{
			get
			{
				return _socialUser.ProfilePictureUrl;
			}
		}

		public string Username
		{
			get
			{
				return _socialUser.Username;
			}
		}

		public string DisplayName
		{
			get
			{
				return _socialUser.DisplayName;
			}
		}

		public string MayhemRating
		{
			get
			{
				return _mayhemUser.Rating;
			}
		}

		public string MayhemURI
		{
			get
			{
				return _mayhemUser.Uri;
			}
		}

		public bool IsFacebookUser
		{
			get
			{
				return _socialUser.Authenticator == Authenticator.FACEBOOK;
			}
		}

		public bool IsGuestUser
		{
			get
			{
				return _socialUser.Authenticator == Authenticator.ANONYMOUS;
			}
		}

		public bool IsOriginUser
		{
			get
			{
				return _socialUser.Authenticator == Authenticator.ORIGIN;
			}
		}

		public string ID
		{
			get
			{
				return MayhemID;
			}
		}

		public bool HasScrabble
		{
			get
			{
				return _socialUser.HasScrabble;
			}
			set
			{
				_socialUser.HasScrabble = value;
			}
		}

		public bool HasSocialID
		{
			get
			{
				// The string "0" counts as having no social id.
				return !string.IsNullOrEmpty(SocialUserID) && !SocialUserID.Equals("0");
			}
		}

		public bool CanInvite
		{
			get
			{
				return HasSocialID && !HasScrabble;
			}
		}

		public MayhemUserStats Stats
		{
			get
			{
				return _mayhemUser.Stats;
			}
		}

		public SocialUser SocialUser
		{
			get
			{
				return _socialUser;
			}
		}

		public MayhemUser MayhemUser
		{
			get
			{
				return _mayhemUser;
			}
		}

		/// <summary>
		/// Set at construction and passed to RiverManager in the auth success and failure reports.
		/// </summary>
		public string AuthentificationMethod { get; set; }

		public TimeSpan LastActivity
		{
			get
			{
				return _socialUser.LastActivity;
			}
			set
			{
				if(!value.Equals(_socialUser.LastActivity))
				{
					_socialUser.LastActivity = value;
					Updated = true;
				}
			}
		}

		public int SignupNBDays
		{
			get
			{
				return _socialUser.SignupNBDays;
			}
		}

		public bool Invite()
		{
			return _socialUser.Invite();
		}

		public void SetMayhemUserData(MayhemPostUserListPropertiesData data)
		{
			if(data != null)
			{
				// The backend record is filled first, so HasScrabble below reads the new id.
				_mayhemUser.SetMayhemUserData(data);
				// These assignments go through the change-checking setters, so only real changes
				// set Updated, and a new social id also updates UserCache.
				SocialUserID = data.SocialUserID;
				SignupTime = data.SignupTime;
				LastActivity = data.LastActivity;
				// True only when both a backend id and a usable social id exist.
				HasScrabble = !string.IsNullOrEmpty(_mayhemUser.ID) && HasSocialID;
			}
			else
			{
				if(this.IsLogEnabled())
				{
					this.LogError("User data is NULL", LoggingCategory.MayhemClientsAndUsers);
				}
			}
		}

		public void SetMayhemUserData(NimbleUserInfo data)
		{
			if(data != null)
			{
				_mayhemUser.SetMayhemUserData(data);
				SocialUserID = data.UserID;
				SignupTime = data.SignupTime;
				LastActivity = data.LastActivity;
				// Same sequence as the overload above, with the social id taken from UserID.
				HasScrabble = !string.IsNullOrEmpty(_mayhemUser.ID) && HasSocialID;
			}
			else
			{
				if(this.IsLogEnabled())
				{
					this.LogError("User data is NULL", LoggingCategory.MayhemClientsAndUsers);
				}
			}
		}

		public void ForceGuestIdentityIfNeeded()
		{
			_socialUser.ForceGuestIdentityIfNeeded();
		}

		public void UpdateSocialData(NimbleUserInfo socialData)
		{
			_socialUser.UpdateSocialData(socialData);
		}

		public void UpdateStats(MayhemUserStats.StatsType statsType, int value, string stringValue)
		{
			_mayhemUser.UpdateStats(statsType, value, stringValue);
		}

		public void UpdateStats(System.Collections.Generic.List<MayhemGetUserStatsData> stats)
		{
			_mayhemUser.UpdateStats(stats);
		}

		public override string ToString()
		{
			// Multi-line dump for logs; a null string value appends nothing after its label.
			var sb = new StringBuilder();
			sb.Append("User:\n");
			sb.Append("   MayhemID: ").Append(MayhemID).Append("\n");
			sb.Append("   SocialUserID: ").Append(SocialUserID).Append("\n");
			sb.Append("   IsLoaded: ").Append(IsLoaded).Append("\n");
			sb.Append("   Username: ").Append(Username).Append("\n");
			sb.Append("   DisplayName: ").Append(DisplayName).Append("\n");
			sb.Append("   ProfilePictureUrl: ").Append(ProfilePictureUrl).Append("\n");
			sb.Append("   HasScrabble: ").Append(HasScrabble).Append("\n");
			sb.Append("   CanInvite: ").Append(CanInvite);
			return sb.ToString();
		}
	}
}
