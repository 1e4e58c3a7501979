using System.Collections.Generic;
using cyteria.bellevo.framework;

namespace Network
{
	/// <summary>
	/// Holds the three game-server clients (guest, Origin, Facebook), the merged contact list, the
	/// chat status manager and the stats downloads, and answers which of the clients are signed in.
	/// </summary>
	public class MayhemSocialClientManager : ILoggable
	{
		private NetworkClient _networkClient;
		private MayhemSocialClient _guestClient;
		private MayhemSocialClient _originClient;
		private MayhemSocialClient _facebookClient;
		private ContactsList _contactList = new ContactsList();
		private MayhemChatStatusManager _chatStatusManager = new MayhemChatStatusManager();
		/// <summary>
		/// One stats download per user; a new one for the same user replaces the old.
		/// </summary>
		private Dictionary<User, MayhemUserStatsFSM> _userStatsFSMs = new Dictionary<User, MayhemUserStatsFSM>();

		public MayhemSocialClientManager(NetworkClient networkClient)
		{
			_networkClient = networkClient;
		}

		public void Init()
		{
			_guestClient = new MayhemSocialClient(Authenticator.ANONYMOUS, this);
			_originClient = new MayhemSocialClient(Authenticator.ORIGIN, this);
			_facebookClient = new MayhemSocialClient(Authenticator.FACEBOOK, this);
			_chatStatusManager.Init(this);
		}

		public void Shutdown()
		{
			_chatStatusManager.Shutdown();
			foreach (MayhemUserStatsFSM statsFSM in _userStatsFSMs.Values)
			{
				statsFSM.Shutdown();
			}
			_userStatsFSMs.Clear();
			_contactList.CancelRequests();
			foreach (MayhemSocialClient client in AllClients)
			{
				client.Shutdown();
			}
		}

		public void OnUpdate()
		{
			foreach (MayhemSocialClient client in AllClients)
			{
				client.OnUpdate();
			}
		}

		#region Clients
		public MayhemSocialClient GuestClient
		{
			get { return _guestClient; }
		}

		public MayhemSocialClient OriginClient
		{
			get { return _originClient; }
		}

		public MayhemSocialClient FacebookClient
		{
			get { return _facebookClient; }
		}

		public MayhemSocialClient GetSocialClient(Authenticator authenticator)
		{
			switch (authenticator)
			{
			case Authenticator.ANONYMOUS:
				return _guestClient;
			case Authenticator.ORIGIN:
				return _originClient;
			case Authenticator.FACEBOOK:
				return _facebookClient;
			default:
				return null;
			}
		}

		/// <summary>
		/// Facebook first, then Origin, then the guest.
		/// </summary>
		private IEnumerable<MayhemSocialClient> AllClients
		{
			get
			{
				if (_facebookClient != null) yield return _facebookClient;
				if (_originClient != null) yield return _originClient;
				if (_guestClient != null) yield return _guestClient;
			}
		}

		public IEnumerable<MayhemSocialClient> GetLoggedInClients
		{
			get
			{
				foreach (MayhemSocialClient client in AllClients)
				{
					if (client.IsLoggedIn)
					{
						yield return client;
					}
				}
			}
		}

		/// <summary>
		/// The signed-in client that speaks for the player: Facebook, else Origin, else the guest;
		/// null when none is signed in.
		/// </summary>
		public MayhemSocialClient MainLoggedInClient
		{
			get
			{
				foreach (MayhemSocialClient client in GetLoggedInClients)
				{
					return client;
				}
				return null;
			}
		}

		public bool IsGuestLoggedIn
		{
			get { return _guestClient != null && _guestClient.IsLoggedIn; }
		}

		public bool IsOriginLoggedIn
		{
			get { return _originClient != null && _originClient.IsLoggedIn; }
		}

		public bool IsFacebookLoggedIn
		{
			get { return _facebookClient != null && _facebookClient.IsLoggedIn; }
		}

		/// <summary>
		/// Social accounts are Origin and Facebook; the guest is not one.
		/// </summary>
		public bool IsAnySocialClientLoggedIn
		{
			get { return IsOriginLoggedIn || IsFacebookLoggedIn; }
		}

		public bool IsAnySocialClientLoggingIn
		{
			get { return (_originClient != null && _originClient.IsLoggingIn) || (_facebookClient != null && _facebookClient.IsLoggingIn); }
		}

		/// <summary>
		/// The match made current by the main signed-in client, else by any client.
		/// </summary>
		public MayhemMatch CurrentMayhemMatch
		{
			get
			{
				MayhemSocialClient mainClient = MainLoggedInClient;
				if (mainClient != null && mainClient.CurrentMayhemMatch != null)
				{
					return mainClient.CurrentMayhemMatch;
				}
				foreach (MayhemSocialClient client in AllClients)
				{
					if (client.CurrentMayhemMatch != null)
					{
						return client.CurrentMayhemMatch;
					}
				}
				return null;
			}
		}

		public void UpdateWaitingUsername(string name)
		{
			foreach (MayhemSocialClient client in AllClients)
			{
				client.UpdateWaitingUsername(name);
			}
		}
		#endregion

		#region Logged users
		/// <summary>
		/// True when the user is the signed-in user of any client, by object or by Mayhem id.
		/// </summary>
		public bool IsLoggedUser(User user)
		{
			return GetLoggedUser(user) != null;
		}

		/// <summary>
		/// Adds the users of every signed-in client to the list.
		/// </summary>
		public void GetLoggedUsers(ref List<User> users)
		{
			foreach (MayhemSocialClient client in GetLoggedInClients)
			{
				if (client.LoggedUser != null && !users.Contains(client.LoggedUser))
				{
					users.Add(client.LoggedUser);
				}
			}
		}

		/// <summary>
		/// The clients' own user object for the given user, or null when it is not a signed-in
		/// user.
		/// </summary>
		public User GetLoggedUser(User user)
		{
			if (user == null)
			{
				return null;
			}
			foreach (MayhemSocialClient client in AllClients)
			{
				User loggedUser = client.LoggedUser;
				if (loggedUser == null)
				{
					continue;
				}
				if (loggedUser == user || (!string.IsNullOrEmpty(user.MayhemID) && loggedUser.MayhemID == user.MayhemID))
				{
					return loggedUser;
				}
			}
			return null;
		}

		public User GetClientUserByMayhemID(string mayhemID)
		{
			if (string.IsNullOrEmpty(mayhemID))
			{
				return null;
			}
			foreach (MayhemSocialClient client in AllClients)
			{
				User loggedUser = client.LoggedUser;
				if (loggedUser != null && loggedUser.MayhemID == mayhemID)
				{
					return loggedUser;
				}
			}
			return null;
		}

		/// <summary>
		/// The name shown for a user: the display name, else the user name.
		/// </summary>
		public string GetUsername(User user)
		{
			if (user == null)
			{
				return string.Empty;
			}
			return !string.IsNullOrEmpty(user.DisplayName) ? user.DisplayName : user.Username;
		}

		/// <summary>
		/// Fetches the user's stats; GameSignals.UserStatsReceived or UserStatsRequestFailed tells
		/// the outcome.
		/// </summary>
		public void DownloadUserStats(User user)
		{
			MayhemUserStatsFSM statsFSM;
			if (_userStatsFSMs.TryGetValue(user, out statsFSM))
			{
				statsFSM.Shutdown();
			}
			statsFSM = new MayhemUserStatsFSM(this, user);
			_userStatsFSMs[user] = statsFSM;
			statsFSM.Init();
			statsFSM.Start();
		}
		#endregion

		#region Contacts
		public ContactsList ContactList
		{
			get { return _contactList; }
		}

		/// <summary>
		/// Rebuilds the contact list from the friends of the signed-in clients and suggests
		/// opponents from the main client's matches.
		/// </summary>
		public void InitContactList()
		{
			_contactList.Clear();
			foreach (MayhemSocialClient client in GetLoggedInClients)
			{
				_contactList.AddUserList(client.Friends);
			}
			_contactList.GenerateList();

			MayhemSocialClient mainClient = MainLoggedInClient;
			if (mainClient != null)
			{
				_contactList.GenerateSuggestedUsers(mainClient);
			}
		}
		#endregion
	}
}
