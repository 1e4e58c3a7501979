/*
 * Holds the Mayhem login state for one session: the logged user, server token, authentication
 * method and parameter, push notification ID and current match. Logout clears the user, match,
 * token and push ID before the base logout runs.
 */
using cyteria.bellevo.framework;

namespace Network {
	public class MayhemSession : NetworkSession {

		public MayhemSession(string authentificationMethod, INimbleManager nimbleManager) {
			_nimbleManager = nimbleManager;

			_currentMayhemMatch = null;

			// The user is looked up in UserCache by the authentication method.
			_loggedUser = Singleton<UserCache>.Instance.GetLoggedUser(authentificationMethod);

			_authentificationMethod = authentificationMethod;
			// "none" marks the parameter as unset, so AuthParams can fill it on the first read.
			_authentificationParam = "none";
		}

		public override void Logout() {
			_loggedUser = null;
			_currentMayhemMatch = null;
			_mayhemToken.Clear ();
			_synergyUIDForPushNotifications = string.Empty;

			base.Logout();
		}

		public User LoggedUser {
			get{ return _loggedUser; }
			set{ _loggedUser = value; }
		}

		public void SetLoggedUserMayhemId(string value) {
			// This and the following accessors dereference _loggedUser, which Logout sets to null,
			// so they need a logged user.
			_loggedUser.MayhemID = value;
		}

		public string UserRating {
			get{
				return _loggedUser.MayhemRating;
			}
		}
			
		public string UserID {
			get{ return _loggedUser.ID; }
		}
		

		public string UserURI {
			get{ return _loggedUser.MayhemURI; }
		}

		public string SynergyUidForPushNotifications {
			get { return _synergyUIDForPushNotifications; }
			set { _synergyUIDForPushNotifications = value; }
		}
		
		public void SetToken(string mayhemToken, long timespan) {
			_mayhemToken.Update (mayhemToken, timespan);
		}
		
		public string Token {
			get{ return _mayhemToken.Token; }
		}

		public ServerToken ServerToken {
			get { return _mayhemToken; }
		}

		public string AuthParams {
			get {
				// For any method other than facebook_oauth, the first read of an unset parameter
				// stores the device ID through the setter. Later reads return that stored value
				// without asking the manager again.
				if (_authentificationMethod != "facebook_oauth" && _authentificationParam == "none") {
					string deviceId = _nimbleManager.DeviceID;
					AuthParams = deviceId;
				}

				return _authentificationParam;
			}

			set { _authentificationParam = value; }
		}

		public string AuthMethod {
			get { return _authentificationMethod; }
			set { _authentificationMethod = value; }
		}

		public string EADeviceID {
			get{ return _nimbleManager.DeviceID; }
		}

		public MayhemMatch CurrentMatch {
			get{ return _currentMayhemMatch; }
			set{ _currentMayhemMatch = value; }
		}

		public void OnMatchCreated(MayhemMatch match) {
			_currentMayhemMatch = match;
		}

		public void ResumeMatch(MayhemMatch match) {
			_currentMayhemMatch = match;
		}

		ServerToken _mayhemToken = new ServerToken();
		INimbleManager _nimbleManager;

		MayhemMatch _currentMayhemMatch;
		User _loggedUser;

		string _authentificationMethod;
		string _authentificationParam;
		string _synergyUIDForPushNotifications;
	}
}
