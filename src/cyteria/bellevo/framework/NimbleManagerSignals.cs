/*
 * Holds one shared set of signals for login, logout, friend-list, invite, share and network
 * events, reached through the Singleton base as Instance. Each signal is built once as a field
 * initializer and exposed through a getter-only property, so everyone who posts and everyone who
 * listens works on the same object. The properties return the signal itself, so callers add
 * listeners to it or post through it. In the code here, NimbleUserInfoClient posts LoginSuccess
 * and NetworkOffline, and NimbleUserInfoFacebook posts FacebookFriendInvited.
 */
using strange.extensions.signal.impl;

namespace cyteria.bellevo.framework
{
	public class NimbleManagerSignals : Singleton<NimbleManagerSignals>
	{

		#region private fields

		Signal<string> _synergyIdRecieved = new Signal<string>();
		Signal<NimbleUserInfo> _loginSuccess = new Signal<NimbleUserInfo>();
		Signal<Authenticator> _logoutSuccess = new Signal<Authenticator>();
		Signal<Authenticator, string> _loginFail = new Signal<Authenticator, string>();
		Signal<Authenticator, string> _logoutFail = new Signal<Authenticator, string>();

		Signal<bool, Authenticator> _friendsAreUpdated = new Signal<bool, Authenticator>();
		Signal<bool, Authenticator> _invitableFriendsAreUpdated = new Signal<bool, Authenticator>();
		Signal<bool> _facebookFriendInvited = new Signal<bool>();
		Signal _networkFacebookLoggedOut = new Signal();
		Signal<bool, string> _postIsShared = new Signal<bool, string>();

		Signal _networkOffline = new Signal();
		Signal _networkError = new Signal();
		#endregion //private fields

		#region constructors

		/// <summary>
		/// Empty, because every signal is created by its field initializer, which runs before this
		/// body.
		/// </summary>
		public NimbleManagerSignals()
		{
		}

		#endregion // constructors

		#region public properties

		public Signal<string> SynergyIdRecieved
		{
			get { return _synergyIdRecieved; }
		}

		public Signal<NimbleUserInfo> LoginSuccess 
		{
			get { return _loginSuccess; }
		}

		public Signal<Authenticator> LogoutSuccess 
		{
			get { return _logoutSuccess; }
		}

		public Signal<Authenticator,string> LoginFail 
		{
			get { return _loginFail; }
		}

		public Signal<Authenticator,string> LogoutFail 
		{
			get { return _logoutFail; }
		}

		public Signal<bool, Authenticator> FriendsAreUpdated
		{
			get { return _friendsAreUpdated; }
		}

		public Signal<bool, Authenticator> InvitableFriendsAreUpdated
		{
			get { return _invitableFriendsAreUpdated; }
		}

		public Signal<bool> FacebookFriendInvited
		{
			get { return _facebookFriendInvited; }
		}

		public Signal<bool,string> PostIsShared
		{
			get { return _postIsShared; }
		}

		public Signal NetworkOffline
		{
			get { return _networkOffline; }
		}

		public Signal NetworkError
		{
			get { return _networkError; }
		}

		public Signal NetworkFacebookLoggedOut
		{
			get { return _networkFacebookLoggedOut; }
		}
		#endregion // public properties
	}
}
