/*
 * Gives the rest of the game one object per sign-in method (Origin, Facebook or anonymous) for
 * login state, users, friends, matches and server requests. The constructor derives an application
 * name, a Mayhem auth method string and an error signal from the authenticator, and then builds
 * the friends manager and the Mayhem client with that auth method. Login goes through two state
 * machines: a login FSM, whose teardown the Login* callbacks defer by one frame, and a separate
 * Mayhem authentication FSM. OnUpdate has to be driven every frame to pump the Mayhem client and
 * the match manager. Most public methods forward a listener and their arguments to the Mayhem
 * client, adding the application name or game name where a request needs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using strange.extensions.signal.impl;
using cyteria.bellevo.framework;

namespace Network
{
	public class MayhemSocialClient : ILoggable
	{
		/// <summary>
		/// Fixed at construction. It selects the application name, the auth method, the error
		/// signal and the match mode, and it decides the guest and avatar checks and whether Logout
		/// signs out of Nimble.
		/// </summary>
		private readonly Authenticator _authenticator;
		
		private INimbleManager _nimbleManager;
		private MayhemMatchManager _matchManager;
		private UserManager _userManager;
		private FriendsManager _friendsManager;
		private MayhemClient _mayhemClient;
		private MayhemLoginFSM _loginFSM;
		private MayhemAuthentificationFSM _mayhemAuthentificationFSM;
		/// <summary>
		/// Copied into _gameName, which reaches requests only through GameName, in GetTiles and
		/// GetGamePreferences.
		/// </summary>
		private const string GAME_NAME = "scrabble";
		private string 	_gameName;
		private string  _applicationName;
		private string  _mayhemAuthMethod;
		/// <summary>
		/// Placeholder user built by InitWaitingUser with IsWaitingUser set.
		/// DownloadMayhemUsersByMayhemID and MayhemUserIdVectorToString skip users carrying that
		/// flag.
		/// </summary>
		private User  _waitingUser;
		private Signal _errorSignal;
		private MayhemSocialClientManager _clientManager;
		/// <summary>
		/// Holds only the id returned by the latest DownloadUsersInfo call. Starting a second
		/// download overwrites it, so CancelUserInfoDownload can only cancel the most recent one.
		/// </summary>
		private int _activeUserDownloadId;
		/// <summary>
		/// Starts at construction time, is reset to DateTime.MinValue by Logout and is set to now
		/// after each non-guest friends download.
		/// </summary>
		private DateTime _lastFriendsUpdateTS;																					// used to avoid downloading list too often
		
        /// <summary>
        /// _mayhemClient is still null while InitWaitingUser and the switch run. It and the friends
        /// manager are created last because both take the auth method chosen by the switch.
        /// </summary>
        public MayhemSocialClient(Authenticator authenticator, MayhemSocialClientManager clientManager)
        {
    		_authenticator = authenticator;
            _nimbleManager = GlobalContext.Get().GetInstance<INimbleManager>();
			_matchManager = new MayhemMatchManager(this);
			_userManager = new UserManager(this);
			_mayhemAuthentificationFSM = null;
			_gameName = GAME_NAME;
			_waitingUser = null;
			
			_clientManager = clientManager;

			_activeUserDownloadId = 0;

			_lastFriendsUpdateTS = DateTime.Now;

			InitWaitingUser();

			// Origin uses "synergy"/"synergy" and Facebook uses "facebook"/"facebook_oauth".
			// Anonymous and any other value use "synergy"/"synergy_device" with the general error
			// signal. The application name later goes out with GetUser, PostUser and the
			// match-list requests.
			switch (_authenticator) {
				case Authenticator.ORIGIN:
					_applicationName = "synergy";
					_mayhemAuthMethod = "synergy";
					_errorSignal = Singleton<NetworkErrorsStateSignals>.Instance.NetworkOriginErrorState;
					break;
				case Authenticator.FACEBOOK:
					_applicationName = "facebook";
					_mayhemAuthMethod = "facebook_oauth";
					_errorSignal = Singleton<NetworkErrorsStateSignals>.Instance.NetworkFacebookErrorState;
					break;
				case Authenticator.ANONYMOUS:
					_applicationName = "synergy";
					_mayhemAuthMethod = "synergy_device";
					_errorSignal = Singleton<NetworkErrorsStateSignals>.Instance.NetworkGeneralErrorState;
					break;
				default:
					_applicationName = "synergy";
					_mayhemAuthMethod = "synergy_device";
					_errorSignal = Singleton<NetworkErrorsStateSignals>.Instance.NetworkGeneralErrorState;
					break;
			}
			
			_friendsManager = new FriendsManager (_mayhemAuthMethod);
			_mayhemClient = new MayhemClient (_mayhemAuthMethod);
        }

		/// <summary>
		/// Gives the match mode under which this client's matches are serialized, as
		/// DeserializeAllMayhemMatches uses it. Anonymous and any unlisted authenticator map to
		/// gameModeOnlineStart.
		/// </summary>
		public Utils.MatchMode GetMatchModeFromAuthenticator() {
			switch (_authenticator) {
			case Authenticator.FACEBOOK:
				return Utils.MatchMode.gameModeOnlineFacebook;
			case Authenticator.ORIGIN:
				return Utils.MatchMode.gameModeOnlineOrigin;
			default:
				return Utils.MatchMode.gameModeOnlineStart;
			}
		}

		#region Basic properties
		public Authenticator Authenticator
		{
			get { return _authenticator;}
		}

		public String AuthentificationMethod
		{	
			get {
				return _mayhemAuthMethod;
			}
		}

		public string SocialUserID { get; set; }

		public INimbleManager NimbleManager
		{
			get {return _nimbleManager;}
		}

		public Signal DefaultSocialErrorSignal
		{
			get { return _errorSignal; }
		}

		public bool RequestManagerRunning
		{
			get{ return _mayhemClient.RequestManagerRunning; }		
		}
		#endregion
		
				
		#region Login/Logout
		/// <summary>
		/// Must be called every frame. The Mayhem client is updated before the match manager on
		/// each tick.
		/// </summary>
		public virtual void OnUpdate()
		{
			_mayhemClient.OnUpdate ();
			_matchManager.OnUpdate ();
		}
		
		/// <summary>
		/// Tears down in a fixed order: authentication FSM, matches cleared, match manager, Mayhem
		/// client, login FSM. Both FSM fields end up null, so a later StartLoginFSM or
		/// MayhemAuthenticate builds fresh machines.
		/// </summary>
		public void Shutdown()
		{
			ShutdownMayhemAuthetificationFSM();
			_matchManager.ClearAllMatches ();
			_matchManager.Shutdown ();
			_mayhemClient.Shutdown ();
			ShutdownLoginFSM ();
		}
		
		/// <summary>
		/// Does nothing while a login FSM already exists. The field becomes null again only through
		/// ShutdownLoginFSM or RestartLoginFSM, and IsLoggingIn reads that field.
		/// </summary>
		public void StartLoginFSM()
		{
			if (_loginFSM == null)
			{
				_loginFSM = new MayhemLoginFSM(this);
				_loginFSM.Init();
				_loginFSM.Start();
			}
		}
		
		/// <summary>
		/// Also true for one frame after the login completes, fails or is cancelled, because the
		/// FSM's shutdown is deferred and the field stays set until then.
		/// </summary>
		public virtual bool IsLoggingIn
		{
			get { return (_loginFSM != null || IsNimbleLogginIn); }
		}		
		
		/// <summary>
		/// Needs both a Nimble login for this authenticator and a valid Mayhem token. Either one on
		/// its own reports false.
		/// </summary>
		public bool IsLoggedIn
		{
			get { return (IsNimbleLoggedIn && _mayhemClient.IsMayhemTokenValid); }
		}
		
		public bool IsLoggingOut
		{
			get { return _mayhemClient.IsLoggingOut; }
		}

		public bool IsNimbleLogginIn
		{
			get{ return _nimbleManager.IsLogginIn(_authenticator); }
		}
		
		public bool IsNimbleLoggedIn
		{
			get{ return _nimbleManager.IsLoggedIn(_authenticator);}
		}
		
		/// <summary>
		/// Shutdown is deferred by one frame, so the login FSM is not stopped and disposed inside
		/// the same call that reports its result.
		/// </summary>
		public virtual void LoginProcessCompleted()
		{
			if(this.IsLogEnabled()) {
				this.LogInfo(String.Format("============================ MayhemSocialClient LOGGED IN SUCCESSFULLY with Authenticator = {0}\n", _authenticator));
			}
	
			CoroutineCreator.Instance.DelayActionOneFrame(ShutdownLoginFSM);
		}	
		
		public virtual void LoginProcessFailed()
		{
			CoroutineCreator.Instance.DelayActionOneFrame(ShutdownLoginFSM);
		}	
		
		public virtual void LoginProcessCancelled()
		{
			CoroutineCreator.Instance.DelayActionOneFrame(ShutdownLoginFSM);
		}
		
		/// <summary>
		/// Order matters. The login FSM stops first so it cannot carry on. Friends are cleared and
		/// the timestamp is reset to MinValue. Nimble logout is skipped for guests and when Nimble
		/// is not logged in. The server logout FSM starts only if the token is still valid. The
		/// cache entry for this auth method is cleared, then users are cleaned and the client
		/// manager rebuilds its contact list.
		/// </summary>
		public void Logout()
		{			
			ShutdownLoginFSM();
			
			_friendsManager.Clear();			
			LastFriendsUpdateTS = DateTime.MinValue;			
			_matchManager.Logout();
			
			if(_authenticator != Authenticator.ANONYMOUS){
				if (_nimbleManager.IsLoggedIn(_authenticator))
				{
					_nimbleManager.Logout(_authenticator);
				}
			}
			
			if (IsMayhemTokenValid) { _mayhemClient.StartLogoutFSM(_authenticator); }
			
			Singleton<UserCache>.Instance.Logout(_mayhemAuthMethod);
						
			_friendsManager.Clear();				
			_userManager.Clean();
			
			_clientManager.InitContactList ();
		}
		
        /// <summary>
        /// The authentication FSM is created and initialised only once and then reused. Start is
        /// called on every invocation, including when the machine already exists.
        /// </summary>
        public void MayhemAuthenticate()
        {         	
           	if (this.IsLogEnabled())
			{ 
				this.Log("Starting Mayhem authentication for " + _authenticator, LoggingCategory.MayhemClientsAndUsers);
			}
			
			if (_mayhemAuthentificationFSM == null)
			{
				_mayhemAuthentificationFSM = new MayhemAuthentificationFSM(this);
				_mayhemAuthentificationFSM.Init();
			}
			
			_mayhemAuthentificationFSM.Start();
        }
		#endregion
		
		#region Mayhem Session
		/// <summary>
		/// Reads false rather than throwing when _mayhemClient is null, as it is during
		/// construction.
		/// </summary>
		public bool IsMayhemTokenValid
		{
			get { return (_mayhemClient != null ? _mayhemClient.IsMayhemTokenValid : false); }
		}

		/// <summary>
		/// The same User instance is stored both in the UserCache, under this client's auth method,
		/// and as the session's logged user.
		/// </summary>
		public void CreateLoggedUserFromSocialInfo(NimbleUserInfo socialData)
		{
			var loggedUser = CreateUserFromSocialInfo(socialData);
			Singleton<UserCache>.Instance.SetLoggedUser(_mayhemAuthMethod, loggedUser);
			_mayhemClient.MayhemSession.LoggedUser = loggedUser;
		}

		public void SetMayhemToken(String sessionKey, long timespan, bool isLogglyEnabled = false)
		{
			_mayhemClient.SetToken(sessionKey, timespan, isLogglyEnabled);
		}

		/// <summary>
		/// Drops the first seven characters, the length of "/users/", without checking that the
		/// prefix is there. For example, "/users/12345" gives "12345". A string shorter than seven
		/// characters throws ArgumentOutOfRangeException.
		/// </summary>
		public static string MayhemUserUriToID(string mayhemUserURI)
		{		
			string userIDString = "/users/";
			string mayhemUserID = mayhemUserURI.Substring(userIDString.Length);
			return mayhemUserID;
		}
		#endregion

		//--------------------------------------------------
		#region Login FSM
		public void OnSocialUserAuthenticated(NimbleUserInfo socialData)
		{
			// Creates and registers the logged user and then records the social id. Assigning
			// SynergyUidForPushNotifications forces a token refresh only if the value changed
			// while logged in or logging in.
			CreateLoggedUserFromSocialInfo(socialData);
			SocialUserID = string.Copy(socialData.UserID);
            SynergyUidForPushNotifications = SynergyUid;
        }

		/// <summary>
		/// Disposes any existing login FSM right away and starts a new one a frame later through
		/// StartLoginFSM. That means IsLoggingIn can read false for that one frame.
		/// </summary>
		private void RestartLoginFSM()
		{
			if (_loginFSM != null)
			{
				if (_loginFSM.IsRunning)
				{
					_loginFSM.Stop();
				}
				
				_loginFSM.Shutdown();
				_loginFSM = null;
			}
			
			CoroutineCreator.Instance.DelayActionOneFrame(StartLoginFSM);
		}
		
		/// <summary>
		/// Stops the FSM only if it is running, always calls Shutdown, and then clears the field.
		/// Calling it with no FSM does nothing.
		/// </summary>
		private void ShutdownLoginFSM()
		{
			if (_loginFSM != null)
			{
				if (_loginFSM.IsRunning)
				{
					_loginFSM.Stop();
				}
				
				_loginFSM.Shutdown();
				_loginFSM = null;
			}
		}
        
        public void SetMayhemAuthParams(string value)
        {
            // Stored on the session object that the Mayhem client owns.
            _mayhemClient.MayhemSession.AuthParams = value;
        }
		#endregion
		//--------------------------------------------------
		
		#region Mayhem Authentification FSM
		private void ShutdownMayhemAuthetificationFSM()
		{
			// Same teardown pattern as ShutdownLoginFSM. Afterwards MayhemAuthenticate will build
			// and Init a new machine.
			if (_mayhemAuthentificationFSM != null)
			{
				if (_mayhemAuthentificationFSM.IsRunning)
				{
					_mayhemAuthentificationFSM.Stop();
				}
				
				_mayhemAuthentificationFSM.Shutdown();
				_mayhemAuthentificationFSM = null;
			}
		}
		#endregion
		
		#region User management
		public string SynergyUid
		{
			get { return _nimbleManager.SynergyId; }
		}

		/// <summary>
		/// False only for the anonymous authenticator.
		/// </summary>
		public bool CanUserHaveAvatar
		{ 
			get 
			{ 
				if (_authenticator == Authenticator.ANONYMOUS)
				{
					return false;
				}

				return true;
			}
		}
		
		/// <summary>
		/// Comes from the Mayhem session, where CreateLoggedUserFromSocialInfo puts it. Until then
		/// it holds whatever the session starts with.
		/// </summary>
		public virtual User LoggedUser
		{
			get {				
				return _mayhemClient.MayhemSession.LoggedUser ;
			}
		}

		public bool IsGuestClient
		{
			get{ return (_authenticator == Authenticator.ANONYMOUS); }
		}
		
		public bool IsOriginClient
		{
			get{ return (_authenticator == Authenticator.ORIGIN); }
		}
		
		public bool IsFacebookClient
		{
			get { return (_authenticator == Authenticator.FACEBOOK); }
		}

		public MayhemSocialClientManager ClientManager
		{  
			get { return _clientManager;  }
		}

		/// <summary>
		/// The user manager supplies the User for the social id, and the Nimble data is then
		/// applied to it before it is returned.
		/// </summary>
		public User CreateUserFromSocialInfo(NimbleUserInfo socialData)
		{
			User user = _userManager.CreateUserFromSocialUserID(socialData.UserID);
			user.UpdateSocialData(socialData);
			return user;
		}
		
		public User WaitingUser
		{
			get { return _waitingUser; }
		}
		
		public void RemoveUserFromCollection(User user)
		{
			_userManager.RemoveUser(user);			
		}

		/// <summary>
		/// Takes completed matches for matchFilterCompleted and recent matches for every other
		/// filter. Users are added once per match with no de-duplication, so an opponent in three
		/// matches appears three times in the download list.
		/// </summary>
		public void DownloadAllUsersInfo(IUserManagerListener listener,  Utils.MatchFilter matchFilter)
		{	
			List<MayhemMatch> matches = GetMayhemMatchesByFilter(matchFilter);		

			List<User> users = new List<User> ();

			foreach (MayhemMatch eachMatch in matches) {
				foreach (User eachUser in eachMatch.Users) {
					users.Add (eachUser);
				}
			}

			DownloadUsersInfo (listener, users);
		}

		public void DownloadUsersInfo(IUserManagerListener listener, List<User> users)
		{
			_activeUserDownloadId = _userManager.DownloadUsersInfo(listener, users);
		}

		public void CancelUserInfoDownload()
		{	
			_userManager.CancelUsersInfoDownload(_activeUserDownloadId);
		}
		#endregion
		
		#region Facebook ID specific
		/// <summary>
		/// Writes the name onto the placeholder user's social record.
		/// </summary>
		public void UpdateWaitingUsername(string name)
		{
			_waitingUser.SocialUser.Username = name;
		}
		#endregion
		
		public User FindUserByMayhemID(string mayhemID)
		{
			return _userManager.FindUserByMayhemID(mayhemID);
		}

		/// <summary>
		/// Mayhem ID of the currently logged user.
		/// </summary>
		/// <value>The logged user mayhem identifier.</value>
		public string LoggedUserMayhemId
		{
			get { return _mayhemClient.MayhemSession.UserID; }
			// The setter goes through the session's SetLoggedUserMayhemId rather than assigning
			// UserID directly.
			set { _mayhemClient.MayhemSession.SetLoggedUserMayhemId (value); }
		}
		
		public bool DownloadMayhemUsersByMayhemID(IGameDataListener listener, List<User> users)
		{
			// Keeps users that are neither waiting placeholders nor already loaded. If none
			// remain, nothing is sent and the method returns false.
			List<User> usersToDownload = users.Where((User user) => !user.IsWaitingUser && !user.IsLoaded).ToList ();
			
			if (usersToDownload.Count == 0)
			{
				return false;
			}
			
			// Null or empty Mayhem ids are dropped after the count check. For example, one
			// unloaded user with an empty id still leads to an empty list being posted and a
			// return of true.
			List<string> userIds =  usersToDownload.Select (x => x.MayhemID).Where (x => !String.IsNullOrEmpty(x)).ToList ();	
			PostUserlist(listener, userIds);
			return true;
		}				

		public UserList Friends
		{
			get { return _friendsManager.UserList; }
		}
		
		public void OnFriendsDownloaded(List<NimbleUserInfo> friendsInfo)
		{
			_friendsManager.OnFriendsDownloaded(friendsInfo);
			// Guests keep their previous timestamp.
			if(_authenticator != Authenticator.ANONYMOUS){LastFriendsUpdateTS = DateTime.Now;}	// do not refresh friends for guest
		}
		
		public virtual bool HasFriends
		{
			// True once the friends manager's list holds at least one user.
			get { return (!Friends.Users.Empty()); }
		}
		
		public DateTime LastFriendsUpdateTS
		{
			get { return _lastFriendsUpdateTS; }
			set { _lastFriendsUpdateTS = value; }
		}

		#region Push Notifications
		
        public string SynergyUidForPushNotifications
        {
            get
            {
                return _mayhemClient.MayhemSession.SynergyUidForPushNotifications;
            }
            set
            {
                // Only an actual change is stored, so assigning the same id again never triggers a
                // token refresh.
                if (_mayhemClient.MayhemSession.SynergyUidForPushNotifications != value)
                {
                    _mayhemClient.MayhemSession.SynergyUidForPushNotifications = value;
                    if(IsLoggedIn || IsLoggingIn)
                    {
                        ForceTokenRefresh();
                    }
                }
            }
        }
				
		#endregion
		
		#region Matches		
		public User CreateUserFromMayhemID(string MayhemID)
		{
			User user = _userManager.CreateUserFromMayhemID(MayhemID);
			return user;
		}
		
		public void SetCurrentMatch(MayhemMatch value)
		{
			_mayhemClient.MayhemSession.CurrentMatch = value;
		}
		
		public User CreateUserFromMatch(MayhemMatchUserData userData)
		{
			User user = _userManager.CreateUserFromMayhemID(userData.UserId);
			return user;
		}
		
		/// <summary>
		/// Only matchFilterCompleted selects the completed list. Recent, my-turn and any other
		/// filter all return the recent list.
		/// </summary>
		public List<MayhemMatch> GetMayhemMatchesByFilter(Utils.MatchFilter matchFilter)
		{
			return (matchFilter == Utils.MatchFilter.matchFilterCompleted) ? CompletedMatches : RecentMatches; 
		}
		
		/// <summary>
		/// Searches recent matches only. Completed matches are looked up through GetCompletedMatch.
		/// </summary>
		public MayhemMatch GetMatch(string matchUri)
		{
			return _matchManager.GetRecentMatchByURI(matchUri);
		}

		public int GetLocalPlayerIndex (MayhemMatch match)
		{
			return _mayhemClient.GetLocalPlayerIndex(match);
		}

		public MayhemMatch GetCompletedMatch(string matchUri)
		{
			return _matchManager.GetCompletedMatchByURI(matchUri);
		}
		
		public MayhemMatch CurrentMayhemMatch
		{
			get {return _mayhemClient.CurrentMayhemMatch; }
													
		}
		
		public void ResumeMatch(IGameDataListener listener, MayhemMatch mayhemMatch)
		{			
			_mayhemClient.ResumeMatch (listener, mayhemMatch);
		}

		public void RemoveMatchFromCollection(MayhemMatch mayhemMatch) {
			_matchManager.RemoveMatch (mayhemMatch);
		}
		
		public void MoveMatchToCompleted(MayhemMatch mayhemMatch) {
			_matchManager.MoveMatchToCompleted(mayhemMatch, true);
		}
		
		public void OnMatchListReceived(HTTPMayhemScrabbleMatchesData data, Utils.MatchFilter matchFilter, bool fullUpdate)
		{
			_matchManager.OnMatchesReceived(data, matchFilter, fullUpdate);
		}
		
		/// <summary>
		/// The new match is added to the recent list first. It is then fetched back by URI so that
		/// the Mayhem client receives the match manager's MayhemMatch instance rather than the raw
		/// data.
		/// </summary>
		public void OnMatchCreated(MayhemScrabbleMatchData match)
		{
			_matchManager.AddMatch (match, Utils.MatchFilter.matchFilterRecent);
			MayhemMatch mayhemMatch = _matchManager.GetRecentMatchByURI (match.Properties.MatchURI);
			_mayhemClient.OnMatchCreated (mayhemMatch);
		}
        
		public List<MayhemMatch> RecentMatches
		{
			get { return _matchManager.RecentMatches; }
		}

		public List<MayhemMatch> CompletedMatches
		{
			get{ return _matchManager.CompletedMatches; }
		}		
		#endregion
		
		#region Data Transfer Layer, HTTP/REST access
		public void CancelRequests(IGameDataListener listener)
		{
			_mayhemClient.CancelRequests(listener);
		}
		
		/// <summary>
		/// Each PostPlay* wrapper sends a fixed play-type string. Word and exchange carry tile
		/// data, while nudge, pass and forfeit send null play data.
		/// </summary>
		public void PostPlayWord(IGameDataListener listener, IList<Elements.PlayData> playData)
		{
			PostPlay(listener, "PLAY_WORD", playData);
		}

		public void PostPlayExchange(IGameDataListener listener, IList<Elements.PlayData> playData)
		{
			PostPlay(listener, "SWAP_TILES", playData);
		}
		
		public void PostPlayNudge(IGameDataListener listener) 
		{
			PostPlay(listener, "NUDGE", null);
		}
		
		public void PostPlayPass(IGameDataListener listener) 
		{
			PostPlay(listener, "SKIP_TURN", null);
		}

		public void PostPlayForfeit(IGameDataListener listener)
		{
			PostPlay (listener, "RESIGN", null);
		}
		//this method is to end the opponent's match
		public void PostPlayForfeit(IGameDataListener listener, string matchId, string userId)
		{
			// Unlike the one-argument forfeit, this goes through PostPlay_v3 with an explicit
			// match id and user id and sends no play data.
			PostPlay_v3 (listener, "RESIGN", matchId, userId);
		}
		
		public void GetUser(IGameDataListener listener, string socialId)
		{
			_mayhemClient.GetUser (listener, ApplicationName, socialId);
		}
		
		public void GetToken(IGameDataListener listener)
		{
			_mayhemClient.GetToken(listener);
		}
		
		public void GetScrabbleMatchUserScores(IGameDataListener listener, string matchId)
		{
			_mayhemClient.GetScrabbleMatchUserScores (listener, matchId);
		}
		
		public void GetScrabbleMatch(IGameDataListener listener, string matchID, string lastUpdatedTime)
		{
			_mayhemClient.GetScrabbleMatch (listener, matchID, lastUpdatedTime);
		}
		
		public void GetScrabbleMatch_v3(IGameDataListener listener, string matchID, string lastUpdatedTime)
		{
			_mayhemClient.GetScrabbleMatch_v3 (listener, matchID, lastUpdatedTime);
		}
		
		/// <summary>
		/// The page size depends on the filter and comes from MayhemClientDefines. An unlisted
		/// filter logs an assert and sends a count of "0". The count goes to the client as a
		/// decimal string.
		/// </summary>
		public void GetScrabbleMatches_v2(IGameDataListener listener, Utils.MatchFilter matchFilter, String lastUpdatedTime)
		{			
			int count = 0;
			MayhemClientDefines mcDefines = Singleton<MayhemClientDefines>.Instance;
			switch (matchFilter) {
			case Utils.MatchFilter.matchFilterRecent:
				count = mcDefines.MatchPerFilterRecent;
				break;
			case Utils.MatchFilter.matchFilterMyTurn:
				count = mcDefines.MatchPerFilterMyTurn;
				break;
			case Utils.MatchFilter.matchFilterCompleted:
				count = mcDefines.MatchPerFilterCompleted;
				break;
			default:
				if( this.IsLogEnabled() ) {
					this.LogAssert("Defines a maximum of games to download for this specific filter.");
				}
				break;
			}	
			
			
			String filter = NetworkDefines.GetMatchFilterString(matchFilter);
			String strCount = string.Format("{0}", count);

			_mayhemClient.GetScrabbleMatches_v2(listener, ApplicationName, filter, strCount, lastUpdatedTime);
		}

		/// <summary>
		/// Uses the same page-size rules as the v2 call. With a list of current matches the request
		/// includes them, and with null it becomes a plain update request since lastUpdatedTime.
		/// </summary>
		public void GetPostScrabbleMatches_v3(IGameDataListener listener, Utils.MatchFilter matchFilter, long lastUpdatedTime, List<MayhemMatch> currentMatches)
		{			
			int count = 0;
			MayhemClientDefines mcDefines = Singleton<MayhemClientDefines>.Instance;
			switch (matchFilter) {
			case Utils.MatchFilter.matchFilterRecent:
				count = mcDefines.MatchPerFilterRecent;
				break;
			case Utils.MatchFilter.matchFilterMyTurn:
				count = mcDefines.MatchPerFilterMyTurn;
				break;
			case Utils.MatchFilter.matchFilterCompleted:
				count = mcDefines.MatchPerFilterCompleted;
				break;
			default:
				if( this.IsLogEnabled() ) {
					this.LogAssert("Defines a maximum of games to download for this specific filter.");
				}
				break;
			}	
			
			
			String filter = NetworkDefines.GetMatchFilterString(matchFilter);
			String strCount = string.Format("{0}", count);
			if (currentMatches != null)
			{
				_mayhemClient.GetPostScrabbleMatches_v3(listener, ApplicationName, filter, strCount, lastUpdatedTime, currentMatches);
			}
			else 
			{
				_mayhemClient.GetScrabbleMatchesUpdate_v3(listener, ApplicationName, filter, strCount, lastUpdatedTime);
			}
		}


		public void PostUpdateMatch(IGameDataListener listener, string matchId, string json)
		{
			_mayhemClient.PostUpdateMatch(listener, matchId, json);
		}
		
		public void PostUserlist(IGameDataListener listener, List<string> mayhemUserIds)
		{			
			_mayhemClient.PostUserlist(listener, mayhemUserIds);
		}
		
		public void GetChatRoom(IGameDataListener listener, string chatRoomURI, string chatEntryId = "")
		{
			_mayhemClient.GetChatRoom (listener, chatRoomURI, chatEntryId:chatEntryId);
		}
		
		public void PostChatEntry(IGameDataListener listener, string chatroomId, string userId, string message)
		{
			_mayhemClient.PostChatEntry (listener, chatroomId, userId, message);
		}
		
		public void PostChatMuteStatus(IGameDataListener listener, string chatroomId, string userId, bool muteChat)
		{
			_mayhemClient.PostChatMuteStatus (listener, chatroomId, userId, muteChat);
		}
		
		public void PostUserChatMuteStatus(IGameDataListener listener, bool muteChat)
		{
			_mayhemClient.PostUserChatMuteStatus (listener, muteChat);
		}

		/// <summary>
		/// The user's chat mute flag as the server last answered it.
		/// </summary>
		public bool IsChatMuted { get; set; }
		
		/// <summary>
		/// Sends the fixed game name with the dictionary.
		/// </summary>
		public void GetTiles(IGameDataListener listener, string dict)
		{
			_mayhemClient.GetTiles (listener, GameName, dict);
		}
		
		public void GetGamePreferences(IGameDataListener listener)
		{
			_mayhemClient.GetGamePreferences (listener, GameName);
		}

		public void GetGamePlays(IGameDataListener listener, string matchID, int startingIndex)
		{
			_mayhemClient.GetGamePlays (listener, matchID, startingIndex);
		}
		
		public void GetMEStoreUserInventory(IGameDataListener listener)
		{
			_mayhemClient.GetMEStoreUserInventory (listener);
		}		

		public void GetStatsList(IGameDataListener listener, List<string> mayhemUserIds)
		{
			_mayhemClient.GetStatsList (listener, mayhemUserIds);
		}
		
		public void PostPlay(IGameDataListener listener, string playType, IList<Elements.PlayData> playData)
		{
			_mayhemClient.PostPlay (listener, playType, playData);
		}

		public void PostPlay(IGameDataListener listener, string playType, IList<Elements.PlayData> playData, string matchId)
		{
			_mayhemClient.PostPlay (listener, playType, playData, matchId);
		}

		public void PostPlay_v3(IGameDataListener listener, string playType, string matchId, string userId)
		{
			_mayhemClient.PostPlay_v3 (listener, playType, matchId, userId);
		}

		public void ProcessEventCompletionReward(IGameDataListener listener)
		{
			_mayhemClient.PostEventCompletionReward (listener);
		}
		
		public void PostMELevelProgression(IGameDataListener listener, string worldid, string levelid, string action, int worldsVersion, int score, int stars)
		{
			_mayhemClient.PostMELevelProgression (listener, worldid, levelid, action, worldsVersion, score, stars);
		}
		
		public void GetMELevelProgression(IGameDataListener listener)
		{
			_mayhemClient.GetMELevelProgression (listener);
		}
		
		public void GetMEUserStatistics(IGameDataListener listener)
		{
			_mayhemClient.GetMEUserStatistics (listener);
		}
		
		public void PostMEVerifyReceipt_iOS(IGameDataListener listener, string receipt, int itemId, string bundleId)
		{
			_mayhemClient.PostMEVerifyReceipt_iOS(listener, receipt, itemId, bundleId);
		}

		public void PostMEVerifyReceipt_GooglePlay(IGameDataListener listener, string receipt, int itemId, string bundleId, string purchaseData)
		{
			_mayhemClient.PostMEVerifyReceipt_GooglePlay(listener, receipt, itemId, bundleId, purchaseData);
		}

		public void PostMEVerifyReceipt_Amazon(IGameDataListener listener, string purchaseToken, int itemId, string bundleId, string amazonUserId)
		{
			_mayhemClient.PostMEVerifyReceipt_Amazon(listener, purchaseToken, itemId, bundleId, amazonUserId);
		}

		public void PostMEPurchaseItem(IGameDataListener listener, int itemId, string platform)
		{
			_mayhemClient.PostMEPurchaseItem(listener, itemId, platform);
		}
		
		public void PostUser(IGameDataListener listener)
		{
			// SocialUserID is set in OnSocialUserAuthenticated. Without it no request is made, and
			// the listener, if any, gets MAYHEM_POST_USER with a generic error code.
			if (string.IsNullOrEmpty(SocialUserID))
			{
				if (this.IsLogEnabled()) { this.LogError("You CAN'T create a new mayhem user without a SocialUserId"); }
				
				if (listener != null)
				{
					listener.OnRequestFailed(RequestType.MAYHEM_POST_USER, TransmissionErrorCode.CODE_ERROR_GENERIC);
				}
				
				return;
			}			

			_mayhemClient.PostUser(listener, ApplicationName, SocialUserID);
		}

		public void PostMEUseItem(IGameDataListener listener, int packetTypeNumber, string itemCode, int quantity)
		{
			_mayhemClient.PostMEUseItem(listener, packetTypeNumber, itemCode, quantity);
		}
		
		/// <summary>
		/// When ads are not disabled, nothing is sent and success is reported right away with null
		/// data, so listeners must accept a null payload. Only the ads-disabled case reaches the
		/// server.
		/// </summary>
		public void PostLocalMatch(IGameDataListener listener, bool adsDisabled)
		{
			if (!adsDisabled) {
				listener.OnRequestSucceed(RequestType.MAYHEM_POST_MATCH, null);
			} else {
				_mayhemClient.PostLocalMatch(listener, adsDisabled);
			}
		}

		/// <summary>
		/// Returns -1 before any request if any id is null, empty or "0", and returns 0 once the
		/// request has been handed off. An empty id list passes the check. The application name
		/// here is the literal "mayhem", not ApplicationName.
		/// </summary>
		public int PostMatch(IGameDataListener listener, List<string> appUserIds, Access gameAccess, int startUserCount, string dictionary, string speed, bool join, bool adsDisabled)
		{
			foreach (string appUserId in appUserIds) {
				if (String.IsNullOrEmpty (appUserId) || appUserId.Equals ("0")) {
					if(this.IsLogEnabled()){ this.LogError("You CAN'T create a match that contains an applicationMayhemUserId == 0"); }
					return -1;
				}
			}
			
			_mayhemClient.PostMatch (listener, "mayhem", appUserIds, gameAccess, startUserCount, dictionary, speed, join, adsDisabled);
            return 0;
		}

		public void ClearPNToken(IGameDataListener listener)
		{
			_mayhemClient.ClearPNToken (listener);
		}
		
		public void AskNSD2016Status(IGameDataListener listener)
		{
			_mayhemClient.AskNSD2016Status(listener);
		}
		
		public void GetBestWord(IGameDataListener listener)
		{
			_mayhemClient.GetBestWord (listener);
		}

		public string GetMayhemURL (bool bHasMh = true)
		{
			return _mayhemClient.GetMayhemURL (bHasMh);
		}

		/// <summary>
		/// Also triggered by the SynergyUidForPushNotifications setter when the id changes during a
		/// login or an active session.
		/// </summary>
		public void ForceTokenRefresh()
		{
			_mayhemClient.ForceTokenRefresh ();
		}

		public void SetRackOrder(IGameDataListener listener, string matchId, int[] rack)
		{
			_mayhemClient.SetRackOrder (listener, matchId, rack);
		}

		/// <summary>
		/// Set once by the constructor's authenticator switch.
		/// </summary>
		protected string ApplicationName
		{
			get{ return _applicationName; }
		}
		#endregion
		
		#region Subclass specific message handlers
		/// <summary>
		/// Empty by default, so subclasses may override it.
		/// </summary>
		protected virtual void OnMayhemServiceNotAvailableImpl()
		{
		}
		
		
		#endregion
		
		/// <summary>
		/// Joins the Mayhem ids of users that are neither waiting nor loaded. For example, ids "a"
		/// and "b" with separator "," give "a,b", and a null id adds an empty segment.
		/// </summary>
		private string MayhemUserIdVectorToString(List<User> users, string separator)
		{		
			List<User> usersToDownload = users.Where((User user) => !user.IsWaitingUser && !user.IsLoaded).ToList ();	
			return string.Join (separator, usersToDownload.ConvertAll<string> (delegate(User user) { return user.MayhemID; }).ToArray ());
		}
		
		/// <summary>
		/// Built with AuthentificationMethod, which still holds whatever _mayhemAuthMethod holds
		/// when the constructor calls this.
		/// </summary>
		private void InitWaitingUser()
		{			
			_waitingUser = new User(AuthentificationMethod);
			_waitingUser.IsWaitingUser = true;
		}
		
		private String GameName
		{
			get {return _gameName;}
		}

		/// <summary>
		/// Loads the saved file for this client's match mode, then deserializes twice into one data
		/// object. The first pass (flag true) goes to the recent filter and the second (flag false)
		/// goes to the completed filter.
		/// </summary>
		public void DeserializeAllMayhemMatches(out int nOnline, out int nRecent)
		{
			Game.Serializer.LoadOnlineMatchesFromFile ( GetMatchModeFromAuthenticator() );
			MayhemScrabbleMatchesData scrabbleMatchesData = new MayhemScrabbleMatchesData();
			Game.Serializer.DeserializeMayhemMatches(GetMatchModeFromAuthenticator(), ref scrabbleMatchesData, true);
			_matchManager.OnCachedMatchesDesearialized (scrabbleMatchesData, Utils.MatchFilter.matchFilterRecent);

			// Read right after the first handoff. The list is then emptied so that the second
			// count covers only the second pass.
			nOnline = scrabbleMatchesData.List.Count;

			scrabbleMatchesData.List.Clear ();
			Game.Serializer.DeserializeMayhemMatches(GetMatchModeFromAuthenticator(), ref scrabbleMatchesData, false);
			_matchManager.OnCachedMatchesDesearialized (scrabbleMatchesData, Utils.MatchFilter.matchFilterCompleted);

			// Holds the count from the completed-filter pass.
			nRecent = scrabbleMatchesData.List.Count;
		}
	}
}
