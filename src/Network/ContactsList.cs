/*
 * Merges users from several UserList sources into one list and updates them with stats from the
 * server. AddUserList registers sources and GenerateList rebuilds the merged list from them.
 * LoadedFriends and LoadedFriendsAndInvitables filter that list into a new list on every read.
 * DownloadStatsForUsers sends requests through the main logged-in client with this object as
 * listener, and OnRequestSucceed writes the replies onto the matching User objects.
 * GenerateSuggestedUsers picks up to four friends from match history and tops up by last activity.
 */
using cyteria.bellevo.framework;
using Game;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Network
{
	public class ContactsList : IGameDataListener, ILoggable
	{
		private List<UserList> _userLists = new List<UserList>();
		private List<User> _mergedUsersList = new List<User>();
		private List<User> _suggestedUsers = new List<User>();
		private bool _enableUpdateStats;
		private float _updateStatsPeriod = 300f;

		public DateTime LastUpdate { get; private set; }

		public ContactsList()
		{
			_enableUpdateStats = true;
			// The loop starts as soon as the object exists, which is why the flag is set just
			// before it.
			CoroutineCreator.Instance.StartCoroutine(UpdateStatsLoop());
		}

		public List<User> Users
		{
			get
			{
				return _mergedUsersList;
			}
		}

		public List<User> LoadedFriends
		{
			get
			{
				return _mergedUsersList.Where((user) =>
				{
					return user.IsLoaded && (user.IsFacebookUser || user.IsOriginUser);
				}).ToList();
			}
		}

		public List<User> LoadedFriendsAndInvitables
		{
			get
			{
				return _mergedUsersList.Where((user) =>
				{
					// Facebook users without Scrabble pass even when not loaded; an origin user
					// must be loaded to pass.
					return (user.IsFacebookUser || user.IsOriginUser) && (user.IsLoaded || (user.IsFacebookUser && !user.HasScrabble));
				}).ToList();
			}
		}

		public List<User> SuggestedUsers
		{
			get
			{
				return _suggestedUsers;
			}
		}

		public bool EnableUpdateStats
		{
			get
			{
				return _enableUpdateStats;
			}
			set
			{
				_enableUpdateStats = value;
				if (!_enableUpdateStats)
				{
					// Disabling cancels this object's pending requests. The coroutine ends at its
					// next check after the wait, and setting the flag back to true does not start
					// a new one.
					CancelRequests();
				}
			}
		}

		public float UpdateStatsPeriod
		{
			get
			{
				return _updateStatsPeriod;
			}
			set
			{
				_updateStatsPeriod = value;
			}
		}

		public void DownloadStats()
		{
		}

		public void DownloadStatsForUsers(List<User> users)
		{
			if (users != null)
			{
				List<string> userList = GetIdsStringForStatsDownload(users);
				// Users with no MayhemID are dropped first; if none remain, no request is sent.
				if (userList.Count > 0)
				{
					// Both requests carry the same ID list and report back here, and
					// OnRequestSucceed tells them apart by RequestType.
					Singleton<NetworkClient>.Instance.MainLoggedInClient.GetStatsList(this, userList);
					Singleton<NetworkClient>.Instance.MainLoggedInClient.PostUserlist(this, userList);
				}
			}
		}

		private List<string> GetIdsStringForStatsDownload(List<User> users)
		{
			// Flatten all users mayhemId and remove empty value to avoid sending empty userIds list to the server otherwise we'll get an error and will not be able to get stats data
			return users.Select((x) => x.MayhemID).Where((x) => !string.IsNullOrEmpty(x)).ToList();
		}

		private IEnumerator UpdateStatsLoop()
		{
			while (_enableUpdateStats)
			{
				DownloadStats();
				// The period is read on every pass, so a change to UpdateStatsPeriod applies from
				// the next wait.
				yield return new WaitForSeconds(_updateStatsPeriod);
			}
		}

		public void CancelRequests()
		{    
			if (Singleton<NetworkClient>.Instance.HasLoggedInClient)
			{
				// Only requests registered with this object as listener are cancelled, and only
				// when a logged-in client exists.
				Singleton<NetworkClient>.Instance.MainLoggedInClient.CancelRequests(this);								
			}
		}

		public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
		{
			if (gameData.ErrorData == null)
			{
				if (requestType == RequestType.MAYHEM_POST_USERLIST)
				{
					HTTPMayhemPostUserListData userListData = (gameData as HTTPMayhemPostUserListData);
					if ((userListData != null) && (userListData.ErrorData == null))
					{
						User user = Singleton<NetworkClient>.Instance.MainLoggedInClient.LoggedUser;
						// Only the logged-in user's SignupTime is taken from the reply; the first
						// entry matching its MayhemID wins and the scan stops.
						foreach (MayhemPostUserListPropertiesData userProperties in userListData.Users.List)
						{
							if ((user != null) && user.MayhemID.Equals(userProperties.MayhemUserID))
							{
								user.SignupTime = userProperties.SignupTime;
								break;
							}
						}
					}
				}
				else if (requestType == RequestType.MAYHEM_POST_STATSLIST)
				{
					HTTPMayhemGetUserStatsData gameDataAsStatsList = (gameData as HTTPMayhemGetUserStatsData);
					if (gameDataAsStatsList != null)
					{
						// Rows are grouped by UserId, so each group holds all rows for one user
						// and goes to UpdateStats in one call.
						var stats = gameDataAsStatsList.StatsUser.GroupBy((x) => x.UserId).Select((x) => Enumerable.ToList(x));

						if (stats != null)
						{
							var loggedUsers = new List<User>();
							if (Singleton<NetworkClient>.Instance.MayhemSocialClientManager != null)
							{
								Singleton<NetworkClient>.Instance.MayhemSocialClientManager.GetLoggedUsers(ref loggedUsers);
							}

							foreach(var stat in stats)
							{

								// When both hold the same MayhemID, the social manager's logged
								// users win over the merged contact list.
								var user = loggedUsers.FirstOrDefault(x => x.MayhemID == stat.First().UserId) ?? Users.FirstOrDefault(x => x.MayhemID == stat.First().UserId);

								if (user != null)
									user.UpdateStats(stat);
							}

							// The signal is posted once per reply, even if no user matched.
							Singleton<GameSignals>.Instance.UsersStatsRefreshed.Post();
						}
					}
				}
			}
			else
			{
				// The error data is cast directly to HTTPMayhemErrorData, so this branch expects
				// that type.
				HTTPMayhemErrorData errorData = (HTTPMayhemErrorData)gameData.ErrorData;
				if (this.IsLogEnabled())
				{
					this.LogError(string.Format("ContactsList Error! DownloadStats - TYPE:{0}, FIELD: {1}", errorData.Type, errorData.Field));
				}
			}
		}

		public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
		{
			if (this.IsLogEnabled())
			{
				this.LogError(string.Format("ContactsList Error! - DownloadStats::OnRequestFailed() code: {0}", code));
			}
		}

		public void OnRequestCancelled(RequestType requestType)
		{
			if (this.IsLogEnabled())
			{
				this.LogError("ContactsList Error! - DownloadStats::OnRequestCancelled()");
			}
		}

		public void AddUserList(UserList userList)
		{
			_userLists.Add(userList);
		}

		public void GenerateList()
		{
			// The list is rebuilt from scratch each time, and a user present in two sources is
			// added twice.
			_mergedUsersList.Clear();
			for (int i = 0; i < _userLists.Count; ++i)
			{
				UserList userList = _userLists[i];
				_mergedUsersList.AddRange(userList.Users);
			}
			LastUpdate = DateTime.Now;
		}

		public void GenerateSuggestedUsers(MayhemSocialClient client)
		{
			if (client == null)
			{
				return;
			}
			
			_suggestedUsers.Clear();
			Dictionary<User, int> frequencyMap = new Dictionary<User, int>();

			// Populate the number of time opponents were met 
			PopulateFrequencyMap(client.RecentMatches, ref frequencyMap);
			PopulateFrequencyMap(client.CompletedMatches, ref frequencyMap);
			// Remove local player in case he'd a match with himself
			frequencyMap.Remove(client.LoggedUser);

			// Each read of LoadedFriends builds a new filtered list, so it is taken once here and
			// used by both passes.
			List<User> mergedUsers = LoadedFriends;
			// Keep the opponents that are present in the mergedUsers, most frequently met first,
			// and limit the result to 4
			foreach(KeyValuePair<User, int> keyValue in frequencyMap.OrderByDescending(item => item.Value))
			{
				// Matching is by MayhemID, so an opponent maps to the contact list's own User
				// object.
				User exist = mergedUsers.Find((val) => val.MayhemID == keyValue.Key.MayhemID);
				if (exist != null)
				{
					_suggestedUsers.Add(exist);
				}
				// Example: friends met 5, 3, 3 and 1 times fill the four slots here, and the
				// method returns before the fallback.
				if (_suggestedUsers.Count == 4)
				{
					return;
				}
			}

			// In case we had less than 4 suggestion because some user didn't fullfil the condition
			// lets try to add user based on anoter critiria like date of their last activity
			if (_suggestedUsers.Count < 4)
			{
				// OrderBy is ascending, so the smallest LastActivity values come first. Users
				// already suggested are skipped by MayhemID.
				foreach(User user in mergedUsers.OrderBy(user => user.LastActivity))
				{
					if (_suggestedUsers.Exists((val) => val.MayhemID == user.MayhemID))
					{
						continue;
					}
					_suggestedUsers.Add(user);
					if (_suggestedUsers.Count == 4)
					{
						return;
					}
				}
			}
		}

		public void Clear()
		{
			_userLists.Clear();
			_mergedUsersList.Clear();
			_suggestedUsers.Clear();
		}

		private void PopulateFrequencyMap(List<MayhemMatch> matches, ref Dictionary<User, int> frequencyMap)
		{
			foreach (MayhemMatch match in matches)
			{
				foreach (User user in match.Users)
				{
					// Waiting users are not counted as opponents.
					if (user.IsWaitingUser)
					{
						continue;
					}
					
					if (!frequencyMap.ContainsKey(user))
					{
						frequencyMap.Add(user, 0);
					}
					// Each appearance adds one, so a user met in three matches maps to 3.
					frequencyMap[user]++;
				}
			}
		}
	}
}
