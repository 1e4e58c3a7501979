/*
 * Keeps one social client manager for the game and refreshes the contacts list through one
 * GetFriendsFSM per authenticator, FACEBOOK and ORIGIN. A null entry in _getFriendsFSM means that
 * authenticator is idle, and a contacts refresh counts as finished only when both entries are null
 * again. Game signals report friend-list results back to this class, which shuts down the finished
 * machine and posts one contacts success or failure signal at the end. Initialize must run before
 * almost every other member, because they use _clientsManager or index _getFriendsFSM. The
 * exceptions are the two named Facebook and Origin logins: called earlier, they are queued and run
 * at the end of Initialize.
 */
using System.Collections.Generic;
using cyteria.bellevo.framework;
using cyteria.bellevo;
using Engine;
using Game;
using strange.extensions.injector.api;
using UnityEngine;

namespace Network
{
	public class NetworkClient : Singleton<NetworkClient>, IInitializable, ILifeCycleListener, ILoggable
	{
		private MayhemSocialClientManager _clientsManager;

		/// <summary>
		/// Initialize adds the FACEBOOK and ORIGIN keys; reading a missing key with the indexer
		/// throws KeyNotFoundException, so the refresh helpers need Initialize to have run.
		/// </summary>
		private Dictionary<Authenticator, GetFriendsFSM> _getFriendsFSM = new Dictionary<Authenticator, GetFriendsFSM>();

		/// <summary>
		/// Keyed by action name, so calling the same login several times before Initialize queues
		/// it only once.
		/// </summary>
		private Dictionary<string, System.Action> _postInitializeActions = new Dictionary<string, System.Action>();

		[Inject]
		public INimbleManager NimbleManager { get; set; }

		[Inject]
		public ILifeCycle LifeCycle { get; set; }

		public MayhemSocialClientManager MayhemSocialClientManager
		{
			get
			{
				return _clientsManager;
			}
		}

		public ContactsList ContactsList
		{
			get
			{
				// Null before Initialize, because _clientsManager is still unset.
				return (_clientsManager != null) ? _clientsManager.ContactList : null;
			}
		}

		/// <summary>
		/// Case-insensitive match on the server's end-game token; any other string, including an
		/// empty one, gives notEnded, e.g. "cleared_rack" gives clearedRack and "TIMEOUT" gives
		/// notEnded.
		/// </summary>
		public static EndGameCondition EndGameConditionFromString(string endGameCondtionString)
		{
			if (string.Compare(endGameCondtionString, "CLEARED_RACK", true) == 0)
			{
				return EndGameCondition.clearedRack;
			}
			if (string.Compare(endGameCondtionString, "SCORELESS_PLAYS", true) == 0)
			{
				return EndGameCondition.scorelessPlays;
			}
			if (string.Compare(endGameCondtionString, "RESIGNED", true) == 0)
			{
				return EndGameCondition.resigned;
			}
			if (string.Compare(endGameCondtionString, "FORCED_RESIGN", true) == 0)
			{
				return EndGameCondition.forcedResign;
			}
			return EndGameCondition.notEnded;
		}

		public void Initialize(InstanceInitializedCallback initializedCallback = null)
		{
			LifeCycle.AddListener(this);
			// The manager must exist before InitContactList, UpdateMayhemDefines and the queued
			// logins below, since all of them use it.
			_clientsManager = new MayhemSocialClientManager(this);
			_clientsManager.Init();
			_getFriendsFSM[Authenticator.FACEBOOK] = null;
			_getFriendsFSM[Authenticator.ORIGIN] = null;
			_clientsManager.InitContactList();
			UpdateMayhemDefines();
			GameSignals instance = Singleton<GameSignals>.Instance;
			instance.LoadingFriendListSucceed.AddListener(OnLoadingFriendListSucceed);
			instance.LoadingFriendListFailed.AddListener(OnLoadingFriendListFailed);
			instance.NewRemoteConstants.AddListener(OnNewRemoteConstants);
			instance.NewCompletedMatch.AddListener(OnNewCompletedMatch);
			instance.LanguageSelected.AddListener(OnLanguageSelected);
			// The caller's callback runs before the queued logins, so it sees the client before
			// any postponed login starts.
			if (initializedCallback != null)
			{
				initializedCallback(this);
			}
			// Runs logins requested before _clientsManager existed, then clears the queue so none
			// runs twice.
			foreach (KeyValuePair<string, System.Action> postInitializeAction in _postInitializeActions)
			{
				postInitializeAction.Value();
			}
			_postInitializeActions.Clear();
		}

		public override void Shutdown()
		{
			// Stats updates are turned off first, before listeners are removed and the friend
			// machines and manager are shut down.
			ContactsList.EnableUpdateStats = false;
			LifeCycle.RemoveListener(this);
			GameSignals instance = Singleton<GameSignals>.Instance;
			instance.LoadingFriendListSucceed.RemoveListener(OnLoadingFriendListSucceed);
			instance.LoadingFriendListFailed.RemoveListener(OnLoadingFriendListFailed);
			instance.NewRemoteConstants.RemoveListener(OnNewRemoteConstants);
			instance.NewCompletedMatch.RemoveListener(OnNewCompletedMatch);
			instance.LanguageSelected.RemoveListener(OnLanguageSelected);
			CancelContactsListRefresh();
			_clientsManager.Shutdown();
			base.Shutdown();
		}

		/// <summary>
		/// Starts a friend-list machine for each idle authenticator; an authenticator whose machine
		/// is still running is left alone, so forced only affects newly started machines.
		/// </summary>
		public void RefreshContactsList(bool forced = false)
		{
			if (!IsFriendsRefreshing(Authenticator.FACEBOOK) && !IsFriendsRefreshing(Authenticator.ORIGIN))
			{
			}
			LoadFriendsList(Authenticator.FACEBOOK, forced);
			LoadFriendsList(Authenticator.ORIGIN, forced);
		}

		public void CancelContactsListRefresh()
		{
			ShutdownGetFriendsFSM(Authenticator.FACEBOOK);
			ShutdownGetFriendsFSM(Authenticator.ORIGIN);
			// Emptying the list here means a cancel leaves no partial contacts behind.
			ContactsList.Clear();
		}

		public bool IsContactsRefreshing()
		{
			return IsFriendsRefreshing(Authenticator.FACEBOOK) || IsFriendsRefreshing(Authenticator.ORIGIN);
		}

		private bool IsFriendsRefreshing(Authenticator auth)
		{
			return _getFriendsFSM[auth] != null;
		}

		private void LoadFriendsList(Authenticator auth, bool forceRefresh)
		{
			if (_getFriendsFSM[auth] == null)
			{
				// Each machine gets the social client for its own authenticator, so the two lists
				// load independently.
				_getFriendsFSM[auth] = new GetFriendsFSM(_clientsManager.GetSocialClient(auth), NimbleManager, forceRefresh);
				_getFriendsFSM[auth].Init();
				_getFriendsFSM[auth].Start();
			}
		}

		private void ShutdownGetFriendsFSM(Authenticator auth)
		{
			if (_getFriendsFSM[auth] != null)
			{
				// Stop is called only on a running machine, but Shutdown and the reset to null
				// always happen, which marks the authenticator idle.
				if (_getFriendsFSM[auth].IsRunning)
				{
					_getFriendsFSM[auth].Stop();
				}
				_getFriendsFSM[auth].Shutdown();
				_getFriendsFSM[auth] = null;
			}
		}

		public MayhemSocialClient MainLoggedInClient
		{
			get
			{
				return (_clientsManager != null) ? _clientsManager.MainLoggedInClient : null;
			}
		}

		public bool HasLoggedInClient
		{
			get
			{
				return MainLoggedInClient != null;
			}
		}

		/// <summary>
		/// Starts a guest login only when the guest token is not valid; unlike the Facebook and
		/// Origin logins, nothing is queued when the manager is missing.
		/// </summary>
		public void LoginGuest()
		{
			if (this.IsLogEnabled())
			{
				this.Log("LoginGuest is called.", LoggingCategory.MayhemClientsAndUsers);
			}
			if (_clientsManager != null && _clientsManager.GuestClient != null && !_clientsManager.GuestClient.IsMayhemTokenValid)
			{
				if (this.IsLogEnabled())
				{
					this.Log("Mayhem token is not valid. Starting loginning guest.", LoggingCategory.MayhemClientsAndUsers);
				}
				_clientsManager.GuestClient.StartLoginFSM();
			}
		}

		public void LoginFacebook()
		{
			// With a manager, the login starts at once and a contacts refresh begins alongside it;
			// without one, the login is queued for Initialize.
			if (_clientsManager != null)
			{
				_clientsManager.FacebookClient.StartLoginFSM();
				RefreshContactsList();
			}
			else if (!_postInitializeActions.ContainsKey("LoginFacebook"))
			{
				if (this.IsLogEnabled())
				{
					this.LogWarning("LoginFacebook: _clientsManager == null");
				}
				_postInitializeActions.Add("LoginFacebook", delegate
				{
					PostponedLoginFacebook();
				});
			}
		}

		private void PostponedLoginFacebook()
		{
			_clientsManager.FacebookClient.StartLoginFSM();
			RefreshContactsList();
		}

		public void LoginOrigin()
		{
			if (_clientsManager != null)
			{
				_clientsManager.OriginClient.StartLoginFSM();
				RefreshContactsList();
			}
			else if (!_postInitializeActions.ContainsKey("LoginOrigin"))
			{
				if (this.IsLogEnabled())
				{
					this.LogWarning("LoginOrigin: _clientsManager == null");
				}
				_postInitializeActions.Add("LoginOrigin", delegate
				{
					PostponedLoginOrigin();
				});
			}
		}

		private void PostponedLoginOrigin()
		{
			_clientsManager.OriginClient.StartLoginFSM();
			RefreshContactsList();
		}

		/// <summary>
		/// The match session manager is told before the client logs out. Unlike the Origin and
		/// Facebook logouts, no contacts refresh follows.
		/// </summary>
		public void LogoutGuest()
		{
			MatchSessionManager instance = Singleton<MatchSessionManager>.Instance;
			if (instance != null)
			{
				instance.OnGuestLoggedOut();
			}
			_clientsManager.GuestClient.Logout();
		}

		public void LogoutOrigin()
		{
			MatchSessionManager instance = Singleton<MatchSessionManager>.Instance;
			if (instance != null)
			{
				instance.OnOriginLoggedOut();
			}
			_clientsManager.OriginClient.Logout();
			RefreshContactsList();
		}

		public void LogoutFacebook()
		{
			MatchSessionManager instance = Singleton<MatchSessionManager>.Instance;
			if (instance != null)
			{
				instance.OnFacebookLoggedOut();
			}
			_clientsManager.FacebookClient.Logout();
			RefreshContactsList();
		}

		/// <summary>
		/// Drives the client manager each frame; it throws if the lifecycle calls it before
		/// _clientsManager is set.
		/// </summary>
		public void LC_OnUpdate(float dt)
		{
			_clientsManager.OnUpdate();
		}

		public void LC_OnApplicationQuit()
		{
		}

		public void LC_OnPause(bool pause)
		{
		}

		public void LC_OnFocusChanged(bool focus)
		{
		}

		public void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
		{
		}

		public void LC_OnUpdateGUI()
		{
		}

		public void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID)
		{
		}

		/// <summary>
		/// Contacts are rebuilt and success is posted only after the last running machine ends.
		/// Example: if FACEBOOK succeeds while ORIGIN still runs, nothing is posted; when ORIGIN
		/// later succeeds, InitContactList runs and LoadingContactsSucceed is posted.
		/// </summary>
		private void OnLoadingFriendListSucceed(Authenticator auth)
		{
			ShutdownGetFriendsFSM(auth);
			if (!IsContactsRefreshing())
			{
				_clientsManager.InitContactList();
				Singleton<GameSignals>.Instance.LoadingContactsSucceed.Post();
			}
		}

		/// <summary>
		/// NoNetwork cancels both machines and clears contacts at once. The other listed codes end
		/// only the failing machine and post LoadingContactsFailed once the other machine is idle
		/// too.
		/// </summary>
		private void OnLoadingFriendListFailed(Authenticator auth, FriendsErrorCode errorCode)
		{
			switch (errorCode)
			{
			case FriendsErrorCode.NoNetwork:
				CancelContactsListRefresh();
				Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
				Singleton<GameSignals>.Instance.LoadingContactsFailed.Post();
				break;
			case FriendsErrorCode.NotLoggedIn:
				if (this.IsLogEnabled())
				{
					this.LogInfo(string.Format("[{0}] Refresh friends: not logged in", auth));
				}
				ShutdownGetFriendsFSM(auth);
				if (!IsContactsRefreshing())
				{
					Singleton<GameSignals>.Instance.LoadingContactsFailed.Post();
				}
				break;
			case FriendsErrorCode.RefreshFailed:
			case FriendsErrorCode.RefreshFailedTimeout:
				if (this.IsLogEnabled())
				{
					// The suffix reads "by timeout" only for RefreshFailedTimeout and is empty for
					// RefreshFailed.
					this.LogWarning(string.Format("[{0}] Refresh friends: failed {1}", auth, (errorCode != FriendsErrorCode.RefreshFailed) ? "by timeout" : string.Empty));
				}
				ShutdownGetFriendsFSM(auth);
				if (!IsContactsRefreshing())
				{
					Singleton<GameSignals>.Instance.LoadingContactsFailed.Post();
				}
				break;
			}
		}

		private void OnLanguageSelected(LangID langId)
		{
			UpdateMayhemDefines();
		}

		private void OnNewRemoteConstants()
		{
			UpdateMayhemDefines();
		}

		/// <summary>
		/// Only participants that are OnlineUser contribute their User; other ScrabbleUser kinds
		/// are skipped before stats are requested.
		/// </summary>
		private void OnNewCompletedMatch(OnlineMatch onlineMatch)
		{
			List<User> list = new List<User>();
			foreach (ScrabbleUser user in onlineMatch.Users)
			{
				OnlineUser onlineUser = user as OnlineUser;
				if (onlineUser != null)
				{
					list.Add(onlineUser.User);
				}
			}
			ContactsList.DownloadStatsForUsers(list);
		}

		/// <summary>
		/// Reloads the defines and then passes the waiting username to the client manager. When a
		/// match session manager exists, it also receives both match-list refresh delays in
		/// milliseconds.
		/// </summary>
		private void UpdateMayhemDefines()
		{
			MatchSessionManager instance = Singleton<MatchSessionManager>.Instance;
			MayhemClientDefines instance2 = Singleton<MayhemClientDefines>.Instance;
			instance2.UpdateDefines();
			_clientsManager.UpdateWaitingUsername(instance2.WaitingUsername);
			if (instance != null)
			{
				instance.SetMatchListRefreshDelay(instance2.RefreshRecentMatchListTimeMs);
				instance.SetMyTurnMatchListRefreshDelay(instance2.RefreshMyTurnMatchListTimeMs);
			}
		}
	}
}
