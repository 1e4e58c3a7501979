/*
 * Keeps an in-memory cache of users for each authentication method, indexed by several ids, and
 * stores it as a JSON catalog under the app's persistent data directory. Initialize registers
 * lifecycle and signal listeners and then loads the catalog. If an XML catalog exists, it is
 * loaded, converted to JSON and deleted. Callers add users, friend ids, match players and the
 * logged user, and these calls set _dirty or Updated flags. The per-frame Update runs a save check
 * once more than three seconds have built up or _dirty is set, and saves only the users reachable
 * from the logged user, friends and match players. The same frame update also works through a
 * queue of SocialUser objects while the FACEBOOK authenticator is logged in.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using UnityEngine;
using Xml.Extensions;
using Utils;
using LitJson;
using cyteria.bellevo.framework;
using Game;

namespace Network 
{
	/// <summary>
	/// Singleton that owns every AuthentificatorEntry, keyed by authentication method string, plus
	/// the flags and timers that drive periodic saves.
	/// </summary>
	public class UserCache : Singleton<UserCache>, IInitializable, ILifeCycleListener, ILoggable
	{
        /// <summary>
        /// Seconds built up since the last save check; Update resets it to 0 each time the check
        /// runs.
        /// </summary>
        float _time = 0;

        /// <summary>
        /// Set by most mutating calls so the next Update runs the save check without waiting for
        /// _time; it does not cause a save by itself.
        /// </summary>
        bool _dirty = false;
        /// <summary>
        /// Users counted by AddLoadedUser during a catalog load; the three counters below split
        /// that total across the ANONYMOUS, FACEBOOK and ORIGIN authenticators, and any other
        /// authenticator counts only in the total.
        /// </summary>
        int _loadedUsers = 0;
        int _loadedUsersAnonymous = 0;
        int _loadedUsersFacebook = 0;
        int _loadedUsersOrigin = 0;

        /// <summary>
        /// Holds realtimeSinceStartup when a load starts, and is replaced by the elapsed seconds
        /// when that load succeeds.
        /// </summary>
        float _loadingTime = 0;
		
		/// <summary>
		/// SocialUser objects waiting for a FACEBOOK login; on login they move to
		/// _updatingSocialUsers, and on logout unprocessed ones move back here.
		/// </summary>
		List<SocialUser> _pendingSocialUsers = new List<SocialUser>();
		List<SocialUser> _updatingSocialUsers = new List<SocialUser>();
		
		/// <summary>
		/// True between a FACEBOOK login and logout; only then does Update drain
		/// _updatingSocialUsers.
		/// </summary>
		bool _canUpdateSocialUsers = false;
        
        /// <summary>
        /// Used both as the cache subdirectory name and as the XML root element name, so the path
        /// query in LoadCatalogXML depends on it.
        /// </summary>
        const string _imageCachePath = "UserCache";
        const string _catalogFileNameXML = "users.xml";
        const string _catalogFileNameJson = "users.json";
		
		/// <summary>
		/// One entry per authentication method string, created on demand by
		/// GetAuthentificatorEntry.
		/// </summary>
		Dictionary<string, AuthentificatorEntry> _authentificatorEntries = new Dictionary<string, AuthentificatorEntry>();
		
		/// <summary>
		/// Per-method store made of a user list plus four id-to-position dictionaries. The
		/// dictionaries hold positions in _users, so removing a user nulls its slot instead of
		/// shifting the list, and only ClearUsers resets positions.
		/// </summary>
		class AuthentificatorEntry : ILoggable
		{
            public User LoggedUser = null;
			public List<string> Friends = new List<string>();
            /// <summary>
            /// Player ids for each match filter. Stays null until SetMatchUsers is first called,
            /// which is how HasUndefinedUserList tells that no match list has been reported yet.
            /// </summary>
            public Dictionary<MatchFilter, List<string>> MatchUsers = null;
            /// <summary>
            /// Set when the friend list or match users change, or on logout; IsUsersUpdated reads
            /// it and clears it.
            /// </summary>
            public bool Updated = false;
			
			List<User> _users = new List<User>();
			Dictionary<string, int> _mayhemIDs = new Dictionary<string, int>();
			Dictionary<string, int> _socialIDs = new Dictionary<string, int>();
			Dictionary<string, int> _nucleusIDs = new Dictionary<string, int>();
			Dictionary<string, int> _userIDs = new Dictionary<string, int>();
			
			public List<User> Users
			{
				get { return _users; }
			}

            /// <summary>
            /// True when friends are known but no match list has arrived yet, so GetUsersToSaveList
            /// cannot tell which users are needed and keeps them all.
            /// </summary>
            public bool HasUndefinedUserList
            {
                get 
                { 
                    return Friends.Count > 0 && MatchUsers == null; 
                }
            }

            public bool HasUsers()
            {
                return !_users.Empty<User>();
            }

            /// <summary>
            /// Creates the dictionary on first use. The list for a filter is replaced only when the
            /// filter is new or its list differs element by element, so reporting the same sorted
            /// list again does not set Updated.
            /// </summary>
            public void SetMatchUsers(MatchFilter matchFilter, List<string> matchUsers)
            {
                if (MatchUsers == null)
                {
                    MatchUsers = new Dictionary<MatchFilter,List<string>>();
                }
                if (!MatchUsers.ContainsKey(matchFilter) || !UserCache.ListsEqual<string>(MatchUsers[matchFilter],matchUsers))
                {
                    Updated = true;
                    MatchUsers[matchFilter] = matchUsers;
                }
            }

		    public bool HasFriends()
            {
                return !Friends.Empty<string>();
            }

			/// <summary>
			/// Appends the user and indexes each non-empty id at its new position; UserID is read
			/// through SocialUser.SocialData and NucleusID through SocialUser, and NucleusID is
			/// indexed only for Origin users. Dictionary.Add throws ArgumentException if an id is
			/// already a key.
			/// </summary>
			public void Add(User user)
			{
				int index = _users.Count;
				_users.Add(user);
				if (!string.IsNullOrEmpty(user.MayhemID))
				{
					_mayhemIDs.Add(user.MayhemID, index);
				}
				if (!string.IsNullOrEmpty(user.SocialUserID))
				{
					_socialIDs.Add(user.SocialUserID, index);
				}
				if (!string.IsNullOrEmpty(user.SocialUser.SocialData.UserID))
				{
					_userIDs.Add(user.SocialUser.SocialData.UserID, index);
				}
				if (user.IsOriginUser && !string.IsNullOrEmpty(user.SocialUser.NucleusID))
				{
					_nucleusIDs.Add(user.SocialUser.NucleusID, index);
				}
			}
			
			/// <summary>
			/// Nulls the user's slot instead of removing it, so positions stored for other users
			/// stay valid, then drops each of its ids from the dictionaries. The null slot stays in
			/// Users until ClearUsers runs.
			/// </summary>
			public void Remove(User user)
			{
				if (user != null)
				{
					int index = _users.IndexOf(user);
					if (index >= 0)
					{
						_users[index] = null;
					}
					if (!string.IsNullOrEmpty(user.MayhemID))
					{
                        _mayhemIDs.Remove(user.MayhemID);
					}
					if (!string.IsNullOrEmpty(user.SocialUserID))
					{
                        _socialIDs.Remove(user.SocialUserID);
					}
					if (!string.IsNullOrEmpty(user.SocialUser.SocialData.UserID))
					{
                        _userIDs.Remove(user.SocialUser.SocialData.UserID);
					}
					if (user.IsOriginUser && !string.IsNullOrEmpty(user.SocialUser.NucleusID))
					{
                        _nucleusIDs.Remove(user.SocialUser.NucleusID);
					}
				}
			}			

            /// <summary>
            /// Resets the list and all four dictionaries together, so no stored position outlives
            /// the list it points into.
            /// </summary>
            public void ClearUsers()
            {
                _users.Clear();
                _userIDs.Clear();
				_mayhemIDs.Clear();
				_socialIDs.Clear();
				_nucleusIDs.Clear();
            }

            public void ClearFriends()
            {
                Friends.Clear();
            }
			
			/// <summary>
			/// Resolves each id by trying the MayhemID index, then the SocialUserID index, then the
			/// UserID index. The first hit is added, and an id that matches none is skipped, so the
			/// result keeps input order but may be shorter. For example, ids [a, b] where only b is
			/// a known UserID give [user b].
			/// </summary>
			public List<User> FindMatchingUsers(List<string> userIds)
			{
				List<User> result = new List<User>();
				User user = null;
				for (int i = 0; i < userIds.Count; ++i)
				{
					string userId = userIds[i];
					user = FindUserByMayhemID(userId);
					if (user != null)
					{
						result.Add(user);
						continue;
					}
					
					user = FindUserBySocialID(userId);
					if (user != null)
					{
						result.Add(user);
						continue;
					}
					
					user = FindUserByUserID(userId);
					if (user != null)
					{
						result.Add(user);
						continue;
					}
				}
				return result;
			}
			
			/// <summary>
			/// A null id returns null at once because Dictionary.TryGetValue throws on a null key;
			/// an id with no entry also returns null.
			/// </summary>
			public User FindUserByMayhemID(string mayhemID)
			{
				User user = null;
				if (mayhemID == null)
                {                    
                    return null;
                }

                int index = 0;
                if (_mayhemIDs.TryGetValue(mayhemID, out index))
                {
                    user = _users[index];
                }

                return user;
			}
			
			/// <summary>
			/// Same lookup as FindUserByMayhemID, against the SocialUserID index.
			/// </summary>
			public User FindUserBySocialID(string socialId)
			{
				User user = null;
				if (socialId == null)
                {
                    return null;
                }

                int index = 0;
                if (_socialIDs.TryGetValue(socialId, out index))
                {
                    user = _users[index];
                }

                return user;
			}
			
			/// <summary>
			/// Same lookup as FindUserByMayhemID, against the UserID index filled from
			/// SocialData.UserID.
			/// </summary>
			public User FindUserByUserID(string userId)
			{
				User user = null;
				if (userId == null)
                {
                    return null;
                }

                int index = 0;
                if (_userIDs.TryGetValue(userId, out index))
                {
                    user = _users[index];
                }

                return user;
			}
			
			/// <summary>
			/// Same lookup as FindUserByMayhemID, against the NucleusID index, which holds only
			/// Origin users.
			/// </summary>
			public User FindUserByNucleusID(string nucleusId)
			{
				User user = null;
				if (nucleusId == null)
                {
                    return null;
                }

                int index = 0;
                if (_nucleusIDs.TryGetValue(nucleusId, out index))
                {
                    user = _users[index];
                }

                return user;
			}
			
			/// <summary>
			/// Re-keys the user after its MayhemID has changed. The position comes from
			/// GetUserIndex, which tries the new MayhemID first and then SocialUserID, so a user
			/// indexed by neither is left unchanged. The old key is removed and the new one added,
			/// and Add throws if the new id is already a key.
			/// </summary>
			public void UpdateMayhemUserID(string oldMayhemID, User user)
			{
				if (user != null && oldMayhemID != user.MayhemID)
				{
					int userIndex = GetUserIndex(user);
					if (userIndex >= 0)
					{
						if (!string.IsNullOrEmpty(oldMayhemID))
						{
                            _mayhemIDs.Remove(oldMayhemID);
						}
						_mayhemIDs.Add(user.MayhemID, userIndex);
					}
				}
			}
			
			/// <summary>
			/// Works like UpdateMayhemUserID on the SocialUserID index. The difference is that the
			/// new id overwrites an existing key instead of throwing, and the old key is removed
			/// only if it is present.
			/// </summary>
			public void UpdateSocialUserID(string oldSocialID, User user)
			{
				if (user != null && oldSocialID != user.SocialUserID)
				{
					int userIndex = GetUserIndex(user);
					if (userIndex >= 0)
					{
						if (!string.IsNullOrEmpty(oldSocialID) && _socialIDs.ContainsKey(oldSocialID))
						{
							_socialIDs.Remove(oldSocialID);
						}
						
						if (_socialIDs.ContainsKey(user.SocialUserID))
						{
							_socialIDs[user.SocialUserID] = userIndex;
						}
						else
						{
							_socialIDs.Add(user.SocialUserID, userIndex);
						}
					}
				}
			}
			
			/// <summary>
			/// Returns the user's position through its MayhemID or, failing that, its SocialUserID,
			/// and -1 when neither is indexed. The explicit -1 returns are needed because a failed
			/// TryGetValue sets result to 0, which would point at the first user.
			/// </summary>
			private int GetUserIndex(User user)
			{
				int result = -1;
				if (!string.IsNullOrEmpty(user.MayhemID))
				{
					if (_mayhemIDs.TryGetValue(user.MayhemID, out result))
					{
						return result;
					}
				}
				if (!string.IsNullOrEmpty(user.SocialUserID))
				{
					if (_socialIDs.TryGetValue(user.SocialUserID, out result))
					{
						return result;
					}
				}
				return -1;
			}
			
			/// <summary>
			/// Makes key point at the user's current position: the key is added if missing and
			/// overwritten if stale. Empty keys, and users that GetUserIndex cannot find, are
			/// ignored.
			/// </summary>
			private void PurgeDictionaryEntry(Dictionary<string, int> dictionary, User user, string key)
			{
				if (string.IsNullOrEmpty(key))
					return;

				int userIndex = GetUserIndex(user);
				if (userIndex == -1)
                    return;

				int id = -1;
				if (dictionary.TryGetValue(key, out id))
				{
					if (id != userIndex)
					{
						dictionary[key] = userIndex;
					}
				}
				else
				{
					dictionary.Add(key, userIndex);
				}
			}
			
			public void PurgeSocialUserID(User user)
			{
				if (user == null)
					return;

				PurgeDictionaryEntry(_socialIDs, user, user.SocialUserID);
			}
			
			public void PurgeUserID(User user)
			{
				// Checks the SocialUser and SocialData chain before reading UserID from it.
				if (user == null || user.SocialUser == null || user.SocialUser.SocialData == null)
                    return;

				PurgeDictionaryEntry(_userIDs, user, user.SocialUser.SocialData.UserID);
			}
			
			public void PurgeNucleusID(User user)
			{
				if (user == null || user.SocialUser == null)
                    return;

				PurgeDictionaryEntry(_nucleusIDs, user, user.SocialUser.NucleusID);
			}
		}
		
		public int LoadedUsers { get { return _loadedUsers; } }
		public float LoadingTime { get { return _loadingTime; } }
		
        [Inject]
        public ILifeCycle LifeCycle { get; set; }

		/// <summary>
		/// The cache directory is Application.persistentDataPath combined with UserCache, and both
		/// catalog files live in it.
		/// </summary>
		private static string GetCachePath()
		{
			return Path.Combine(Application.persistentDataPath, _imageCachePath); 
		}
		
		private static string FileInCacheDirectory(string path)
		{
			return Path.Combine(GetCachePath(), path);
		}
		
		private static string GetCatalogFileNameXML()
		{
			return FileInCacheDirectory(_catalogFileNameXML);
		}
		
		private static string GetCatalogFileNameJson()
		{
			return FileInCacheDirectory(_catalogFileNameJson);
		}

        /// <summary>
        /// Subscribes to the lifecycle and to the disk-full, login, logout and user-info signals,
        /// then loads the catalog synchronously; Shutdown removes the same listeners.
        /// </summary>
        private void Init()
        {
            LifeCycle.AddListener(this);
            Singleton<UISignals>.Instance.DiskFullException.AddListener(OnDiskFullException);
			Singleton<GameSignals>.Instance.MayhemLoginCompleted.AddListener(OnMayhemLoginLoginSuccess);
			Singleton<GameSignals>.Instance.MayhemLogoutCompleted.AddListener(OnMayhemLogoutSuccess);
			Singleton<GameSignals>.Instance.UserInfoUpdated.AddListener(OnUserInfoUpdated);
            LoadCatalog();
        }
		
		public override void Shutdown()
		{
			Singleton<GameSignals>.Instance.MayhemLoginCompleted.RemoveListener(OnMayhemLoginLoginSuccess);
			Singleton<GameSignals>.Instance.MayhemLogoutCompleted.RemoveListener(OnMayhemLogoutSuccess);
			Singleton<GameSignals>.Instance.UserInfoUpdated.RemoveListener(OnUserInfoUpdated);
            LifeCycle.RemoveListener(this);
            Singleton<UISignals>.Instance.DiskFullException.RemoveListener(OnDiskFullException);
            base.Shutdown();
		}

        /// <summary>
        /// The disk-full signal is posted by SaveCatalogJson on an IOException, and handling it
        /// deletes both catalog files.
        /// </summary>
        void OnDiskFullException()
        {
            ClearCache();
        }

        public static void ClearCacheXML()
        {
            if (File.Exists(GetCatalogFileNameXML()))
            {
                File.Delete(GetCatalogFileNameXML());
            }
        }

        public static void ClearCacheJson()
        {
            if (File.Exists(GetCatalogFileNameJson()))
            {
                File.Delete(GetCatalogFileNameJson());
            }
        }

        /// <summary>
        /// Static, so it can run without an instance; each delete is skipped when its file does not
        /// exist.
        /// </summary>
        public static void ClearCache()
        {
            ClearCacheXML();
            ClearCacheJson();
        }

        /// <summary>
        /// After a user's info changes, resyncs the secondary indexes of any cached user that
        /// matches either id, in every entry. Each match runs the three Purge calls so its
        /// SocialUserID, NucleusID and UserID keys point at its position. An error is logged only
        /// when no entry knows either id.
        /// </summary>
        void OnUserInfoUpdated(string mayhemID, string socialUserID)
        {
            bool found = false;
            foreach (KeyValuePair<string, AuthentificatorEntry> kvp in _authentificatorEntries)
            {
                if (mayhemID != null)
                {
                    User user = kvp.Value.FindUserByMayhemID(mayhemID);
                    if (user != null)
                    {
                        found = true;
                        kvp.Value.PurgeSocialUserID(user);
                        kvp.Value.PurgeNucleusID(user);
                        kvp.Value.PurgeUserID(user);
                    }
                }
                if (socialUserID != null)
                {
                    User user = kvp.Value.FindUserBySocialID(socialUserID);
                    if (user != null)
                    {
                        found = true;
                        kvp.Value.PurgeSocialUserID(user);
                        kvp.Value.PurgeNucleusID(user);
                        kvp.Value.PurgeUserID(user);
                    }
                }
            }
            if (!found)
            {
                if (this.IsLogEnabled())
                {
                    this.LogError(string.Format("Unknown social user with Mayhem ID  {0} and Social User ID{1}", mayhemID, socialUserID));
                }
            }
        }
		
		/// <summary>
		/// Acts only for the FACEBOOK authenticator and does not read the error code. Pending users
		/// are copied into a new updating list, which replaces the old one, and processing is
		/// turned on.
		/// </summary>
		void OnMayhemLoginLoginSuccess(Authenticator auth, MayhemLoginErrorCode errorCode)
                {
			if (auth == Authenticator.FACEBOOK)
			{
                _canUpdateSocialUsers = true;
				_updatingSocialUsers = new List<SocialUser>(_pendingSocialUsers);
                _pendingSocialUsers.Clear();
                    }
                }
                
		/// <summary>
		/// Reverses the login step: processing stops, and unprocessed users return to the pending
		/// list so the next login picks them up again.
		/// </summary>
		void OnMayhemLogoutSuccess(Authenticator auth, MayhemLoginErrorCode errorCode)
                    {
			if (auth == Authenticator.FACEBOOK)
			{
                _canUpdateSocialUsers = false;
				_pendingSocialUsers.AddRange(_updatingSocialUsers);
                _updatingSocialUsers.Clear();
			}
		}
		
		/// <summary>
		/// Takes users from the front of the list while SocialUser.CanScheduleUpdate returns true,
		/// removing each one after handling it, including a null entry. The loop stops when the
		/// list is empty.
		/// </summary>
		void UpdatePendingSocialUsers()
		{
			while (SocialUser.CanScheduleUpdate())
            {
				if (_updatingSocialUsers.Count > 0)
                {
					SocialUser socialUser = _updatingSocialUsers[0];
					if (socialUser != null)
					{
						socialUser.ForceGuestIdentityIfNeeded();
					}
					_updatingSocialUsers.Remove(socialUser);
                }
                else
                {
					break;
                }
            }
		}
		
		/// <summary>
		/// Makes sure the directory exists and resets the counters. A loadable XML catalog takes
		/// precedence: its users are trimmed, written as JSON and the XML file is deleted, so later
		/// starts read JSON. Otherwise the JSON catalog is loaded and rewritten only if
		/// CorrectUsersCount removed users.
		/// </summary>
		void LoadCatalog()
		{
			if (!Directory.Exists(GetCachePath()))
			{
				Directory.CreateDirectory(GetCachePath());
			}
			
			_loadedUsers = 0;
			_loadedUsersAnonymous = 0;
			_loadedUsersOrigin = 0;
			_loadedUsersFacebook = 0;
			_loadingTime = 0;
			
			if (LoadCatalogXML())
			{
                CorrectUsersCount();
                SaveCatalogJson();
                ClearCacheXML();
			}
			else
			{
                LoadCatalogJson();
                if (CorrectUsersCount())
                {
                    SaveCatalogJson();
                }
			}
			
			if (this.IsLogEnabled())
			{
				this.Log(string.Format("UserCache. Loaded {0} users in {1}", _loadedUsers, _loadingTime));
			}
			
            // Reports the per-authenticator counts from this load as three cache events.
            RiverManager.Instance.ComposeAppLoadingCacheEvent(1, _loadedUsersFacebook.ToString(), false);
            RiverManager.Instance.ComposeAppLoadingCacheEvent(2, _loadedUsersOrigin.ToString(), false);
            RiverManager.Instance.ComposeAppLoadingCacheEvent(3, _loadedUsersAnonymous.ToString(), false);
		}

        /// <summary>
        /// Returns true when any entry was trimmed; LoadCatalog uses this to decide whether to
        /// rewrite the JSON file.
        /// </summary>
        bool CorrectUsersCount()
        {
            bool modified = false;
            foreach (KeyValuePair<string, AuthentificatorEntry> kvp in _authentificatorEntries)
            {
                // Above 5100 users in one provider, every user without HasScrabble is dropped.
                // RemoveAll compacts the list, so the id dictionaries are rebuilt from the
                // remaining users afterwards. This runs only during load.
                if (kvp.Value.Users.Count > 5100)
                {
					kvp.Value.Users.RemoveAll(delegate(User user) 
					{
						return !user.HasScrabble;
					});
					List<User> keptUsers = new List<User>(kvp.Value.Users);
					kvp.Value.ClearUsers();
					foreach (User keptUser in keptUsers)
					{
						kvp.Value.Add(keptUser);
					}
                    modified = true;
                }
            }
            return modified;
        }
		
		/// <summary>
		/// Saves the JSON catalog and logs the elapsed time. Any exception from the save is caught
		/// here, in which case savedUsers stays 0 in the log.
		/// </summary>
		void UpdateCatalog()
		{
            float time = Time.realtimeSinceStartup;
            int savedUsers = 0;
            try
            {
                savedUsers = SaveCatalogJson();
            }
            catch (Exception)
            {
            }
            time = Time.realtimeSinceStartup - time;			
			if (this.IsLogEnabled())
			{
                this.Log(string.Format("UserCache. Saved {1} users in {0}", time, savedUsers));
            }
        }
		
		/// <summary>
		/// Compares in order: the counts must match and each position must pass Equals. For
		/// example, [a, b] and [b, a] differ, which is why SetFriendIDs and SetLoadedMatches sort
		/// their lists before comparing.
		/// </summary>
		private static bool ListsEqual<T>(List<T> a, List<T> b)
		{
			if (!a.Count.Equals(b.Count))
				return false;
			
			for (int i = 0; i < a.Count; ++i)
			{
				if (!a[i].Equals(b[i]))
					return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Reads the XML catalog, which has one Authenticator element per method with Users,
		/// Friends and LoggedUser children. Any exception ends the load and returns false, for
		/// example a missing ID attribute or an unknown Authenticator name in Enum.Parse. Users
		/// added before the exception stay in the cache.
		/// </summary>
		private bool LoadCatalogXML()
		{
			string catalogFilename = GetCatalogFileNameXML();
			if (!File.Exists(catalogFilename))
				return false;
			
			_loadingTime = Time.realtimeSinceStartup;
			_loadedUsers = 0;

			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver set, external DTDs and entities referenced by the file are not
			// fetched.
			xmlDoc.XmlResolver = null;
			try
			{
				xmlDoc.Load(catalogFilename);
				XmlNodeList authNodes = xmlDoc.SelectNodes("/" + _imageCachePath + "/Authenticator");
				foreach (XmlNode authNode in authNodes)
				{					
					string authentificatorID = authNode.Attributes["ID"].Value;
					AuthentificatorEntry entry = GetAuthentificatorEntry(authentificatorID);
					
					XmlNodeList userNodes = authNode.SelectNodes("Users/User");
					foreach (XmlNode userNode in userNodes)
					{
						SocialInfo newSocialData = new SocialInfo();
						
						newSocialData.Authenticator = (Authenticator)Enum.Parse(typeof(Authenticator), userNode.GetChildElementValue("Authenticator"));
						newSocialData.AuthenticatorID = userNode.GetChildElementValue("AuthenticatorID");
						newSocialData.FacebookID = userNode.GetChildElementValue("FacebookID");
                        newSocialData.OriginalFullName = userNode.GetChildElementValue("DisplayName");
                        // The stored DisplayName is kept as OriginalFullName. FACEBOOK users that
                        // have a FacebookID get a short display name generated from it, and all
                        // others use it unchanged.
                        if (newSocialData.Authenticator == Authenticator.FACEBOOK && !string.IsNullOrEmpty(newSocialData.FacebookID))
                        {
                            newSocialData.DisplayName = StringUtils.GenShortNameFromFull(newSocialData.OriginalFullName);
                        }
                        else
                        {
                            newSocialData.DisplayName = newSocialData.OriginalFullName;
                        }
						newSocialData.GameCenterID = userNode.GetChildElementValue("GameCenterID");
						newSocialData.LastLogin = userNode.GetChildElementValue("LastLogin");
						newSocialData.NucleusID = userNode.GetChildElementValue("NucleusID");
						newSocialData.ApplicationID = userNode.GetChildElementValue("ApplicationID");
						newSocialData.ProfilePictureUrl = userNode.GetChildElementValue("ProfilePictureUrl");
						newSocialData.Username = userNode.GetChildElementValue("Username");
						// Optional fields read with TryParse keep their default values when they
						// are absent or malformed.
						bool has_app;
						if (bool.TryParse(userNode.GetChildElementValue("HasApp"), out has_app))
						{
							newSocialData.HasApp = has_app;
						}
						
						newSocialData.UserID = userNode.GetChildElementValue("UserID");
						newSocialData.MayhemUserID = userNode.GetChildElementValue("MayhemUserID");
						newSocialData.SynergyUserID = userNode.GetChildElementValue("SynergyUserID");
						
						TimeSpan lastActivity;
						if (TimeSpan.TryParse(userNode.GetChildElementValue("LastActivity"), out lastActivity))
						{
							newSocialData.LastActivity = lastActivity;
						}
						
						newSocialData.LastPlatformUsed = userNode.GetChildElementValue("LastPlatformUsed");
						newSocialData.PlatformsUsed = userNode.GetChildElementValue("PlatformsUsed");
						newSocialData.LastSynergyPlatformUsed = userNode.GetChildElementValue("LastSynergyPlatformUsed");
						DateTime signupTime;
						
						if (DateTime.TryParse(userNode.GetChildElementValue("SignupTime"), out signupTime))
						{
							newSocialData.SignupTime = signupTime;
						}
						
						// The user's data is applied before MayhemID is set. AddUser then skips
						// any user whose MayhemID or SocialUserID is already indexed.
						User user = new User(authentificatorID);
						if (user != null)
						{
                            user.SetMayhemUserData(newSocialData);
							user.UpdateSocialData(newSocialData);
							user.MayhemID = newSocialData.MayhemUserID;
							
							AddUser(user);
							AddLoadedUser(newSocialData.Authenticator);
						}
						else
						{
							if (this.IsLogEnabled())
							{
								this.LogError("User is null for auth: " + authentificatorID, LoggingCategory.MayhemClientsAndUsers);
							}
						}
					}
					
					// SetFriendIDs runs even for an empty list, and it always sets _dirty.
					XmlNodeList friendNodes = authNode.SelectNodes("Friends/Friend");					
					List<string> friendIds = new List<string>();
					
					foreach (XmlNode friendNode in friendNodes)
					{
						friendIds.Add(friendNode.InnerText);
					}
					
					SetFriendIDs(authentificatorID, friendIds);
					
					// The saved LoggedUser value is looked up as a MayhemID in this entry; if no
					// user has that MayhemID, LoggedUser becomes null.
					entry.LoggedUser = FindUserByMayhemID(authentificatorID, authNode.GetChildElementValue("LoggedUser"));
				}
			}
			catch (Exception)
			{
				return false;
			}
			
			_loadingTime = Time.realtimeSinceStartup - _loadingTime;
			return true;
		}
		
		/// <summary>
		/// Writes the XML catalog in the layout LoadCatalogXML reads, and returns the total size of
		/// the save lists. An entry is written if it has a logged user, any cached users or any
		/// friends, even when its save list is empty.
		/// </summary>
		protected int SaveCatalogXML()
		{
			XmlDocument xmlDoc = new XmlDocument();
			XmlNode rootNode = xmlDoc.SetRoot(_imageCachePath);
			
			int counter = 0;
			foreach (KeyValuePair<string, AuthentificatorEntry> kvp in _authentificatorEntries)
			{
				// Save user, social and friend data
				if (kvp.Value.LoggedUser != null || kvp.Value.HasUsers() || kvp.Value.HasFriends())
				{
					XmlNode authNode = rootNode.AddChildElement("Authenticator");
					authNode.AddChildAttibute("ID", kvp.Key);
					
					List<User> users = GetUsersToSaveList(kvp.Key);
					
					if (!users.Empty<User>())
					{
						counter += users.Count;
						XmlNode usersNode = authNode.AddChildElement("Users");
						for (int i = 0; i < users.Count; ++i)
						{
							if (users[i] != null)
							{
								XmlNode userNode = usersNode.AddChildElement("User");
								NimbleUserInfo socialData = users[i].SocialUser.SocialData;
								
								userNode.AddChildElementIfAssigned("Authenticator", socialData.Authenticator.ToString());
								userNode.AddChildElementIfAssigned("AuthenticatorID", socialData.AuthenticatorID);
								userNode.AddChildElementIfAssigned("DisplayName", socialData.DisplayName);
								userNode.AddChildElementIfAssigned("FacebookID", socialData.FacebookID);
								userNode.AddChildElementIfAssigned("GameCenterID", socialData.GameCenterID);
								userNode.AddChildElementIfAssigned("LastLogin", socialData.LastLogin);
								userNode.AddChildElementIfAssigned("NucleusID", socialData.NucleusID);
								userNode.AddChildElementIfAssigned("ApplicationID", socialData.ApplicationID);
								userNode.AddChildElementIfAssigned("ProfilePictureUrl", socialData.ProfilePictureUrl);
								userNode.AddChildElementIfAssigned("Username", socialData.Username);
								userNode.AddChildElementIfAssigned("HasApp", socialData.HasApp.ToString());
								
								userNode.AddChildElementIfAssigned("UserID", socialData.UserID);
								userNode.AddChildElementIfAssigned("MayhemUserID", socialData.MayhemUserID);
								userNode.AddChildElementIfAssigned("SynergyUserID", socialData.SynergyUserID);
								userNode.AddChildElementIfAssigned("LastActivity", socialData.LastActivity.ToString());
								userNode.AddChildElementIfAssigned("LastPlatformUsed", socialData.LastPlatformUsed);
								userNode.AddChildElementIfAssigned("PlatformsUsed", socialData.PlatformsUsed);
								userNode.AddChildElementIfAssigned("LastSynergyPlatformUsed", socialData.LastSynergyPlatformUsed);
								userNode.AddChildElementIfAssigned("SignupTime", socialData.SignupTime.ToString());
							}
						}
					}
					
					if (kvp.Value.LoggedUser != null)
					{
						authNode.AddChildElement("LoggedUser", kvp.Value.LoggedUser.ID);
					}
					
					if (!kvp.Value.Friends.Empty<string>())
					{
						XmlNode friendsNode = authNode.AddChildElement("Friends");
						foreach (string friend in kvp.Value.Friends)
						{
							friendsNode.AddChildElement("Friend", friend);
						}
					}
				}
			}
			
			// Unlike SaveCatalogJson, this method does not catch write errors, so they reach the
			// caller.
			xmlDoc.Save(GetCatalogFileNameXML());
				
			return counter;
		}
		
		/// <summary>
		/// Reads the JSON catalog through JSONDataReader, using the same per-method layout as the
		/// XML form. Inside each array the code reads the current element's fields and calls
		/// GoToNextArrayElement, then calls EndArray after the loop. The Users and Friends arrays
		/// are ended only when their count was positive. Any exception returns false.
		/// </summary>
		private bool LoadCatalogJson()
		{
			string catalogFilename = GetCatalogFileNameJson();
			if (!File.Exists(catalogFilename))
				return false;

            _loadedUsers = 0;
			
			_loadingTime = Time.realtimeSinceStartup;
			
			try
			{
				string jsonString = null;
				using (TextReader tr = new StreamReader(catalogFilename))
				{
					jsonString = tr.ReadToEnd();
					tr.Close();
				}

				// Convert into structured usable data
				JSONDataReader dataReader = new JSONDataReader(jsonString);

				if (dataReader.Open())
				{
					int authCount = dataReader.BeginArray("Authenticator", null);
					if (authCount > 0)
					{
                        for (int authIndex = 0; authIndex < authCount; ++authIndex)
                        {
							string authentificatorID = dataReader.GetChildElementValue("ID");
							AuthentificatorEntry entry = GetAuthentificatorEntry(authentificatorID);
							
							int userCount = dataReader.BeginArray("Users", null);
							if (userCount > 0)
							{
                                SocialInfo newSocialData = null;
								for (int userIndex = 0; userIndex < userCount; ++userIndex)
								{
									newSocialData = new SocialInfo();
									
									newSocialData.Authenticator = (Authenticator)Enum.Parse(typeof(Authenticator), dataReader.GetChildElementValue("Authenticator"));
									newSocialData.AuthenticatorID = dataReader.GetChildElementValue("AuthenticatorID");
									newSocialData.FacebookID = dataReader.GetChildElementValue("FacebookID");
									newSocialData.OriginalFullName = dataReader.GetChildElementValue("DisplayName");
                                    if (newSocialData.Authenticator == Authenticator.FACEBOOK && !string.IsNullOrEmpty(newSocialData.FacebookID))
                                    {
                                        newSocialData.DisplayName = StringUtils.GenShortNameFromFull(newSocialData.OriginalFullName);
                                    }
                                    else
                                    {
                                        newSocialData.DisplayName = newSocialData.OriginalFullName;
                                    }
									newSocialData.GameCenterID = dataReader.GetChildElementValue("GameCenterID");
									newSocialData.LastLogin = dataReader.GetChildElementValue("LastLogin");
									newSocialData.NucleusID = dataReader.GetChildElementValue("NucleusID");
									newSocialData.ApplicationID = dataReader.GetChildElementValue("ApplicationID");
									newSocialData.ProfilePictureUrl = dataReader.GetChildElementValue("ProfilePictureUrl");
									newSocialData.Username = dataReader.GetChildElementValue("Username");
									bool has_app;
									if (bool.TryParse(dataReader.GetChildElementValue("HasApp"), out has_app))
									{
										newSocialData.HasApp = has_app;
									}
									
									newSocialData.UserID = dataReader.GetChildElementValue("UserID");
									newSocialData.MayhemUserID = dataReader.GetChildElementValue("MayhemUserID");
									newSocialData.SynergyUserID = dataReader.GetChildElementValue("SynergyUserID");
									
									TimeSpan lastActivity;
									if (TimeSpan.TryParse(dataReader.GetChildElementValue("LastActivity"), out lastActivity))
									{
										newSocialData.LastActivity = lastActivity;
									}
									
									newSocialData.LastPlatformUsed = dataReader.GetChildElementValue("LastPlatformUsed");
									newSocialData.PlatformsUsed = dataReader.GetChildElementValue("PlatformsUsed");
									newSocialData.LastSynergyPlatformUsed = dataReader.GetChildElementValue("LastSynergyPlatformUsed");
									DateTime signupTime;
									if (DateTime.TryParse(dataReader.GetChildElementValue("SignupTime"), out signupTime))
									{
										newSocialData.SignupTime = signupTime;
									}
                                    
                                    User user = new User(authentificatorID);
                                    if (user != null)
                                    {
                                        user.SetMayhemUserData(newSocialData);
                                        user.UpdateSocialData(newSocialData);
                                        user.MayhemID = newSocialData.MayhemUserID;
										
										AddUser(user);
                                        AddLoadedUser(newSocialData.Authenticator);
                                    }
                                    else
                                    {
                                        if (this.IsLogEnabled())
                                        {
                                            this.LogError("User is null for auth: " + authentificatorID, LoggingCategory.MayhemClientsAndUsers);
                                        }
                                    }

                                    dataReader.GoToNextArrayElement();
								}
                                dataReader.EndArray();
							}


							// Unlike the XML loader, this calls SetFriendIDs only when the array
							// has elements, so an entry with no friends in the file keeps its
							// current list.
							int friendCount = dataReader.BeginArray("Friends", null);
                            if (friendCount > 0)
                            {
                                List<string> friendIds = new List<string>();
                                for (int friendIndex = 0; friendIndex < friendCount; ++friendIndex)
                                {
                                    string friendId = dataReader.GetChildElementValue();
                                    friendIds.Add(friendId);
                                    dataReader.GoToNextArrayElement();
                                }

                                SetFriendIDs(authentificatorID, friendIds);
                                dataReader.EndArray();
                            }
							
							entry.LoggedUser = FindUserByMayhemID(authentificatorID, dataReader.GetChildElementValue("LoggedUser"));
							dataReader.GoToNextArrayElement();
						}
						dataReader.EndArray();
					}
					dataReader.Close();
				}
			}
			catch (Exception)
			{
				return false;
			}

			_loadingTime = Time.realtimeSinceStartup - _loadingTime;
            return true;
		}
		
		/// <summary>
		/// Counts one loaded user in the total and, for ANONYMOUS, ORIGIN or FACEBOOK, also in that
		/// authenticator's counter.
		/// </summary>
		private void AddLoadedUser(Authenticator auth)
		{
			++_loadedUsers;
			switch (auth)
			{
				case Authenticator.ANONYMOUS:
					++_loadedUsersAnonymous;
					break;
				case Authenticator.ORIGIN:
					++_loadedUsersOrigin;
					break;
				case Authenticator.FACEBOOK:
					++_loadedUsersFacebook;
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// Builds the compact JSON catalog in memory, then writes it in one go. Each entry with a
		/// logged user, users to save or friends becomes an object with an ID and optional Users,
		/// LoggedUser and Friends; null user slots are skipped. The return value adds up the
		/// save-list sizes. An IOException posts DiskFullException once, whose handler deletes the
		/// catalog files, and other exceptions are ignored.
		/// </summary>
		protected int SaveCatalogJson()
		{
			JsonWriter writer = new JsonWriter();
			writer.PrettyPrint = false;
			writer.WriteObjectStart();
			writer.WritePropertyName("Authenticator");
			writer.WriteArrayStart();
			int counter = 0;
			foreach (KeyValuePair<string, AuthentificatorEntry> kvp in _authentificatorEntries)
			{
				List<User> users = GetUsersToSaveList(kvp.Key);
				
				// Entries with nothing to save are left out of the file. After Logout, for
				// example, friends, users and LoggedUser are all cleared, so the save list is
				// empty and all three tests fail.
				if (kvp.Value.LoggedUser != null || !users.Empty<User>() || !kvp.Value.Friends.Empty<string>())
				{
					counter += users.Count;
					writer.WriteObjectStart();
					
					writer.WritePropertyName("ID");
					writer.Write(kvp.Key);
					
					if (!users.Empty<User>())
					{
						writer.WritePropertyName("Users");
						writer.WriteArrayStart();
						for (int i = 0; i < users.Count; ++i)
						{
							if (users[i] != null)
							{
								NimbleUserInfo socialData = users[i].SocialUser.SocialData;
								
								writer.WriteObjectStart();
								writer.WriteValueIfAssigned("Authenticator", socialData.Authenticator.ToString());
								writer.WriteValueIfAssigned("AuthenticatorID", socialData.AuthenticatorID);
								writer.WriteValueIfAssigned("DisplayName", socialData.DisplayName);
								writer.WriteValueIfAssigned("FacebookID", socialData.FacebookID);
								writer.WriteValueIfAssigned("GameCenterID", socialData.GameCenterID);
								writer.WriteValueIfAssigned("LastLogin", socialData.LastLogin);
								writer.WriteValueIfAssigned("NucleusID", socialData.NucleusID);
								writer.WriteValueIfAssigned("ApplicationID", socialData.ApplicationID);
								writer.WriteValueIfAssigned("ProfilePictureUrl", socialData.ProfilePictureUrl);
								writer.WriteValueIfAssigned("Username", socialData.Username);
								writer.WriteValueIfAssigned("HasApp", socialData.HasApp.ToString());
								
								writer.WriteValueIfAssigned("UserID", socialData.UserID);
								writer.WriteValueIfAssigned("MayhemUserID", socialData.MayhemUserID);
								writer.WriteValueIfAssigned("SynergyUserID", socialData.SynergyUserID);
								writer.WriteValueIfAssigned("LastActivity", socialData.LastActivity.ToString());
								writer.WriteValueIfAssigned("LastPlatformUsed", socialData.LastPlatformUsed);
								writer.WriteValueIfAssigned("PlatformsUsed", socialData.PlatformsUsed);
								writer.WriteValueIfAssigned("LastSynergyPlatformUsed", socialData.LastSynergyPlatformUsed);
								writer.WriteValueIfAssigned("SignupTime", socialData.SignupTime.ToString());
								
								writer.WriteObjectEnd();
							}
						}
						writer.WriteArrayEnd();
					}
					
					if (kvp.Value.LoggedUser != null)
					{
						writer.WriteValueIfAssigned("LoggedUser", kvp.Value.LoggedUser.ID);
					}

					if (!kvp.Value.Friends.Empty<string>())
					{
						writer.WritePropertyName("Friends");
						writer.WriteArrayStart();
						foreach (string friend in kvp.Value.Friends)
						{
							writer.Write(friend);
						}
						writer.WriteArrayEnd();
					}
					
					writer.WriteObjectEnd();
				}
			}

            writer.WriteArrayEnd();
			writer.WriteObjectEnd();

            try
            {
                using (StreamWriter sw = new StreamWriter(GetCatalogFileNameJson()))
                {
                    sw.Write(writer.ToString());
                    sw.Close();
                }
            }
            catch(IOException)
            {
                Singleton<UISignals>.Instance.DiskFullException.PostOnce();
            }
            catch (Exception)
            {
                // Unknown exception
            }

            return counter;
		}
		
		/// <summary>
		/// Takes each friend's UserID and passes the resulting list to SetFriendIDs.
		/// </summary>
		public void SetFiendsIDs(string authentificationMethod, ReadOnlyCollection<NimbleUserInfo> friendsInfo)
		{
			_dirty = true;
			List<string> friendIds = new List<string>();
			foreach (NimbleUserInfo socialFriendInfo in friendsInfo)
			{
				friendIds.Add(socialFriendInfo.UserID);
			}
			
			SetFriendIDs(authentificationMethod, friendIds);
		}
		
		/// <summary>
		/// Empties the entry and sets Updated, so the next save check writes a catalog that leaves
		/// this entry out.
		/// </summary>
		public void Logout(string authentificationMethod)
		{
            AuthentificatorEntry entry = GetAuthentificatorEntry(authentificationMethod);
            entry.ClearFriends();
            entry.ClearUsers();
			entry.LoggedUser = null;
            entry.Updated = true;
        }
		
		/// <summary>
		/// Sorts the given list in place, so the caller's list is reordered, and stores that same
		/// list object only when it differs from the current friends; _dirty is set either way. For
		/// example, new [c, a] becomes [a, c], and if the friends are already [a, c] nothing else
		/// changes.
		/// </summary>
		public void SetFriendIDs(string authentificationMethod, List<string> friendIDs)
		{
			_dirty = true;
			AuthentificatorEntry entry = GetAuthentificatorEntry(authentificationMethod);
			friendIDs.Sort();
            if (!ListsEqual(entry.Friends, friendIDs))
			{
                entry.Friends = friendIDs;
                entry.Updated = true;
			}
		}

		/// <summary>
		/// Reuses a cached user found by UserID, or creates one, refreshes its data from userInfo,
		/// and passes it to AddUser. AddUser does not add it again when its MayhemID or
		/// SocialUserID is already indexed.
		/// </summary>
		public User GetFriend(string authentificationMethod, NimbleUserInfo userInfo)
		{
			User friend = FindUserByUserID(authentificationMethod, userInfo.UserID);
			friend = CreateUser(authentificationMethod, friend);
			
			// Update (Force facebook data) before set Mayhem ID
			friend.UpdateSocialData(userInfo);
            friend.SetMayhemUserData(userInfo);
			if (userInfo.MayhemUserID != null)
			{
                friend.MayhemID = userInfo.MayhemUserID;
			}
			
			// Add user to cache
			AddUser(friend);
			
			return friend;
		}
		
		/// <summary>
		/// Maps each friend id through the UserID index only; ids with no cached user are skipped.
		/// </summary>
		public List<User> GetFriendsList(string authentificationMethod)
		{
			List<User> result = new List<User>();
			AuthentificatorEntry entry = GetAuthentificatorEntry(authentificationMethod);
			
			foreach (string userId in entry.Friends)
			{
				User user = FindUserByUserID(authentificationMethod, userId);
				if (user != null)
				{
					result.Add(user);
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Reports whether any entry or user has its Updated flag set, clearing every flag it
		/// finds. It visits all of them without stopping early, so a single call consumes all
		/// pending changes.
		/// </summary>
		bool IsUsersUpdated()
		{
            bool updated = false;
			foreach (KeyValuePair<string, AuthentificatorEntry> kvp in _authentificatorEntries)
			{
				if (kvp.Value.Updated)
				{
					kvp.Value.Updated = false;
					updated = true; // Only indicates that Logged User or friend list is updated but not user data
				}
                for (int i = 0; i < kvp.Value.Users.Count; ++ i)
                {
                    User user = kvp.Value.Users[i];
                    if (user != null && user.Updated)
                    {
                        user.Updated = false;
                        updated = true;
                    }
                }
			}
            return updated;
		}
				
		/// <summary>
		/// Runs the save check once the built-up time is above 3 seconds or _dirty is set. With
		/// 1-second frames, for example, _time reaches 3 on the third frame, which is not above 3,
		/// so the check runs on the fourth. A save happens only if IsUsersUpdated finds a flag.
		/// </summary>
		private void Update(float deltaTimeSec)
		{
			_time += deltaTimeSec;
			if (_time > 3 || _dirty)
			{
                _dirty = false;
				_time = 0;
                
                if (IsUsersUpdated())
                {
				    UpdateCatalog();
			    }
		    }
			
			// Social user processing runs every frame between a FACEBOOK login and logout,
			// independent of the save timer.
			if (_canUpdateSocialUsers)
			{
				UpdatePendingSocialUsers();
			}
		}
		
		/// <summary>
		/// Collects the distinct player ids from all matches and sorts them, so SetMatchUsers can
		/// compare lists by position. A null match list stores an empty list, which still marks the
		/// entry's match users as defined.
		/// </summary>
		public void SetLoadedMatches(string authentificationMethod, MatchFilter matchFilter, List<Game.ScrabbleMatch> loadedMatches)
        {
			AuthentificatorEntry entry = GetAuthentificatorEntry(authentificationMethod);
			List<string> userIds = new List<string>();
			if (loadedMatches != null)
            {
                foreach(Game.ScrabbleMatch match in loadedMatches)
				{
					foreach(Game.ScrabbleUser scrabblePlayer in match.Users)
					{
						if(!userIds.Contains(scrabblePlayer.PlayerId))
						{
							userIds.Add(scrabblePlayer.PlayerId);
						}
					}
				}
				userIds.Sort();
            }
			
			entry.SetMatchUsers(matchFilter, userIds);
        }
		
		
		/// <summary>
		/// Chooses which users to save. With friends but no match list it keeps the whole list,
		/// null slots included; with no logged user it keeps none. Otherwise it gathers the friend
		/// ids, the logged user's MayhemID and each match player id not already gathered, then
		/// resolves them through FindMatchingUsers, which drops ids with no cached user.
		/// </summary>
		private List<User> GetUsersToSaveList(string authentificationMethod)
		{
            AuthentificatorEntry entry = GetAuthentificatorEntry(authentificationMethod);
            if (entry.HasUndefinedUserList)
            {
                // Save old list since we do not know what to save
                return entry.Users;
            }

            if (entry.LoggedUser == null)
            {
                return new List<User>();
            }

            List<string> saveUserIds = new List<string>();

            // Save friends
            saveUserIds.AddRange(entry.Friends);
            // Save logged user
            saveUserIds.Add(entry.LoggedUser.MayhemID);
            // Save match users
            if (entry.MatchUsers != null)
            {
                foreach (KeyValuePair<MatchFilter, List<string>> kvp in entry.MatchUsers)
                {
                    for (int i = 0; i < kvp.Value.Count; ++i)
                    {
                        string userId = kvp.Value[i];
                        if (!saveUserIds.Contains(userId))
                        {
                            saveUserIds.Add(userId);
                        }
                    }
                }
            }

			return entry.FindMatchingUsers(saveUserIds);
		}
        
		/// <summary>
		/// Sets only _dirty, not Updated, so this change alone is not saved until some Updated flag
		/// is set.
		/// </summary>
		public void SetLoggedUser(string authentificationMethod, User user)
        {
            _dirty = true;
            AuthentificatorEntry entry = GetAuthentificatorEntry(authentificationMethod);
			entry.LoggedUser = user;
        }
		
		public User GetLoggedUser(string authentificationMethod)
		{
            AuthentificatorEntry entry = GetAuthentificatorEntry(authentificationMethod);
			return entry.LoggedUser;
        }
		
		/// <summary>
		/// Creates and stores an empty entry on a miss, so any lookup by method also registers that
		/// method; empty entries are skipped when saving.
		/// </summary>
		private AuthentificatorEntry GetAuthentificatorEntry(string authentificationMethod)
		{
			AuthentificatorEntry entry = null;
			if (!_authentificatorEntries.TryGetValue(authentificationMethod, out entry))
			{
				entry = new AuthentificatorEntry();
				_authentificatorEntries[authentificationMethod] = entry;
			}
			return entry;
		}
		
		public User FindUserByMayhemID(string authentificationMethod, string mayhemID)
		{
			AuthentificatorEntry entry = GetAuthentificatorEntry(authentificationMethod);
			return entry.FindUserByMayhemID(mayhemID);
		}

		public User FindUserBySocialUserID(string authentificationMethod, string socialId)
		{
			AuthentificatorEntry entry = GetAuthentificatorEntry(authentificationMethod);
			return entry.FindUserBySocialID(socialId);
		}
		
		public User FindUserByUserID(string authentificationMethod, string userId)
		{
			AuthentificatorEntry entry = GetAuthentificatorEntry(authentificationMethod);
			return entry.FindUserByUserID(userId);
		}
		
		public User FindUserByNucleusID(string authentificationMethod, string nucleusId)
		{
			AuthentificatorEntry entry = GetAuthentificatorEntry(authentificationMethod);
			return entry.FindUserByNucleusID(nucleusId);
		}
		
		/// <summary>
		/// Returns existingUser unchanged when one is given, and otherwise a new User for the
		/// method, which is not added to the cache here.
		/// </summary>
		public User CreateUser(string authentificationMethod, User existingUser)
		{
			if (existingUser == null)
			{
				existingUser = new User(authentificationMethod);
			}
			return existingUser;
		}
		
		/// <summary>
		/// Adds the user to the entry for its own AuthentificationMethod when neither its MayhemID
		/// nor its SocialUserID is indexed. If one of them is and the user IsLoaded, its social
		/// data is copied onto the user cached under that MayhemID. A match by SocialUserID alone
		/// updates nothing.
		/// </summary>
		public void AddUser(User user)
		{
			if (user != null)
			{
				AuthentificatorEntry entry = GetAuthentificatorEntry(user.AuthentificationMethod);
				User existingUser = entry.FindUserByMayhemID(user.MayhemID);
				if (entry.FindUserBySocialID(user.SocialUserID) == null && existingUser == null)
				{
					_dirty = true;
					entry.Add(user);
				}
                else if (user.IsLoaded)
                {
                    if (existingUser != null)
                    {
						existingUser.UpdateSocialData(user.SocialUser.SocialData);
					}
                }
			}
		}
		
		/// <summary>
		/// Call this after changing a user's MayhemID, passing the previous value, so the index is
		/// re-keyed.
		/// </summary>
		public void UpdateMayhemUserID(User user, string oldMayhemUserID)
		{
			string mayhemUserID = user.MayhemID;
			if (oldMayhemUserID != mayhemUserID)
			{
				AuthentificatorEntry entry = GetAuthentificatorEntry(user.AuthentificationMethod);
				entry.UpdateMayhemUserID(oldMayhemUserID, user);
			}
		}
		
		/// <summary>
		/// Same as UpdateMayhemUserID, but for the SocialUserID index.
		/// </summary>
		public void UpdateSocialUserID(User user, string oldSocialUserID)
		{
			string socialUserID = user.SocialUserID;
			if (oldSocialUserID != socialUserID)
			{
				AuthentificatorEntry entry = GetAuthentificatorEntry(user.AuthentificationMethod);
				if (entry != null)
				{
					entry.UpdateSocialUserID(oldSocialUserID, user);
				}
			}
		}
		
		/// <summary>
		/// Checks the key first, so removing a user whose method is unknown does not create an
		/// entry.
		/// </summary>
		public void RemoveUser(User user)
		{
            if (_authentificatorEntries.ContainsKey(user.AuthentificationMethod))
			{
				_dirty = true;
				_authentificatorEntries[user.AuthentificationMethod].Remove(user);
			}
		}
		
        /// <summary>
        /// Drops all cached users of the method but keeps its friend list and its LoggedUser
        /// reference.
        /// </summary>
        public void Clean(string authentificationMethod)
        {
            if (_authentificatorEntries.ContainsKey(authentificationMethod))
            {
                _dirty = true;
                _authentificatorEntries[authentificationMethod].ClearUsers();
            }
        }

		/// <summary>
		/// Queued users are processed only after a FACEBOOK login moves them to the updating list.
		/// </summary>
		public void AddPendingSocialUser(SocialUser _socialUser)
		{
			this._pendingSocialUsers.Add(_socialUser);
		}
		
		public void RemovePendingSocialUser(SocialUser _socialUser)
		{
			this._pendingSocialUsers.Remove(_socialUser);
		}
        
        #region IInitializable implementation
        /// <summary>
        /// Init subscribes and loads the catalog before the callback runs, so the cache is already
        /// filled when callers are notified.
        /// </summary>
        public void Initialize(InstanceInitializedCallback initializedCallback = null)
        {
            Init();
            if (initializedCallback != null)
            {
                initializedCallback(this);
            }
        }
        #endregion

        #region ILifeCycleListener implementation
        public void LC_OnPause (bool pause)
        {
        }

        public void LC_OnFocusChanged (bool focus)
        {
        }
        
        public void LC_OnScreenSizeChanged (int screenWidth, int screenHeight)
        {
        }
        
        /// <summary>
        /// The only lifecycle hook in use; the other callbacks are empty.
        /// </summary>
        public void LC_OnUpdate (float dt)
        {
            Update(dt);
        }
        
        public void LC_OnUpdateGUI ()
        {
        }

        public void LC_OnApplicationQuit ()
        {
        }

        public void LC_OnTouch (TouchPhase touchPhase, Vector2 position, int touchID)
        {
        }
        #endregion
    }
}
