using cyteria.bellevo.framework;
using Game;
using strange.extensions.signal.impl;

namespace Network
{
	/// <summary>
	/// Game-server sign-in for one social client: takes the platform user, creates the logged user
	/// from it, runs the Mayhem authentication (user, token, stats) and reports the result with
	/// MayhemLoginCompleted or MayhemLoginFailed.
	/// </summary>
	public class MayhemLoginFSM : StateMachine, ILoggable
	{
		private MayhemSocialClient _client;
		private MayhemLoginErrorCode _errorCode = MayhemLoginErrorCode.ErrorNone;

		private Signal _socialUserAuthenticatedSignal = new Signal();
		private Signal _mayhemAuthenticatedSignal = new Signal();
		private Signal _failedSignal = new Signal();
		private Signal _cancelledSignal = new Signal();

		public MayhemLoginFSM(MayhemSocialClient client)
		{
			_client = client;
		}

		public override void Init()
		{
			SetName("MayhemLoginFSM");

			State socialUser = AddState(SocialUserEnter, null);
			State mayhemAuthentication = AddState(MayhemAuthenticationEnter, MayhemAuthenticationExit);
			State completed = AddState(CompletedEnter, null);
			State failed = AddState(FailedEnter, null);
			State cancelled = AddState(CancelledEnter, null);

			AddTransition(socialUser, mayhemAuthentication, _socialUserAuthenticatedSignal);
			AddTransition(socialUser, failed, _failedSignal);
			AddTransition(socialUser, cancelled, _cancelledSignal);

			AddTransition(mayhemAuthentication, completed, _mayhemAuthenticatedSignal);
			AddTransition(mayhemAuthentication, failed, _failedSignal);

			InitilalState = socialUser;
		}

		/// <summary>
		/// Reads the platform user of this client's authenticator; the login goes on only when the
		/// platform is signed in and gives a user id.
		/// </summary>
		private void SocialUserEnter()
		{
			if (!_client.IsNimbleLoggedIn)
			{
				if (this.IsLogEnabled())
				{
					this.Log("MayhemLoginFSM: platform not signed in for " + _client.Authenticator, LoggingCategory.MayhemClientsAndUsers);
				}
				_cancelledSignal.Post();
				return;
			}

			if (!NetworkState.IsConnectedToNetwork())
			{
				Fail(MayhemLoginErrorCode.NoNetwork);
				return;
			}

			NimbleUserInfo userInfo = _client.NimbleManager.GetUserInfo(_client.Authenticator);
			if (userInfo == null)
			{
				Fail(MayhemLoginErrorCode.UserEmpty);
				return;
			}
			if (string.IsNullOrEmpty(userInfo.UserID))
			{
				Fail(MayhemLoginErrorCode.UserIdEmpty);
				return;
			}

			_client.OnSocialUserAuthenticated(userInfo);
			// Facebook signs in to the game server with its access token; the others use the
			// device id.
			if (_client.Authenticator == Authenticator.FACEBOOK)
			{
				_client.SetMayhemAuthParams(userInfo.FacebookToken);
			}
			_socialUserAuthenticatedSignal.Post();
		}

		private void MayhemAuthenticationEnter()
		{
			GameSignals gameSignals = Singleton<GameSignals>.Instance;
			gameSignals.MayhemAuthentificationSucceed.AddListener(OnMayhemAuthentificationSucceed);
			gameSignals.MayhemAuthentificationFailed.AddListener(OnMayhemAuthentificationFailed);
			_client.MayhemAuthenticate();
		}

		private void MayhemAuthenticationExit()
		{
			GameSignals gameSignals = Singleton<GameSignals>.Instance;
			gameSignals.MayhemAuthentificationSucceed.RemoveListener(OnMayhemAuthentificationSucceed);
			gameSignals.MayhemAuthentificationFailed.RemoveListener(OnMayhemAuthentificationFailed);
		}

		/// <summary>
		/// The authentication signals are shared by all clients; only the one for this client's
		/// logged user counts.
		/// </summary>
		private void OnMayhemAuthentificationSucceed(User user)
		{
			if (user == _client.LoggedUser)
			{
				_mayhemAuthenticatedSignal.Post();
			}
		}

		private void OnMayhemAuthentificationFailed(User user)
		{
			if (user == _client.LoggedUser)
			{
				Fail(MayhemLoginErrorCode.ErrorUnknow);
			}
		}

		private void Fail(MayhemLoginErrorCode errorCode)
		{
			_errorCode = errorCode;
			_failedSignal.Post();
		}

		private void CompletedEnter()
		{
			Singleton<GameSignals>.Instance.MayhemLoginCompleted.Post(_client.Authenticator, MayhemLoginErrorCode.ErrorNone);
			_client.LoginProcessCompleted();
		}

		private void FailedEnter()
		{
			if (this.IsLogEnabled())
			{
				this.LogError("MayhemLoginFSM: login failed for " + _client.Authenticator + ", code " + _errorCode);
			}
			Singleton<GameSignals>.Instance.MayhemLoginFailed.Post(_client.Authenticator, _errorCode);
			_client.LoginProcessFailed();
		}

		private void CancelledEnter()
		{
			_client.LoginProcessCancelled();
		}
	}
}
