/*
 * Authenticates the logged user against the Mayhem social service with a state machine of three
 * working steps: get or create the Mayhem user, get a session token, then download the user's
 * stats. Each step's enter method either posts its success signal at once, when the data it needs
 * is already on the client, or sends a request through the client with a nested handler. The
 * handler's callbacks post that step's success signal or the shared error signal, and these
 * signals drive the transitions. Exit methods cancel any requests still held by a handler and
 * remove the stats listeners. The two final states post a game-wide success or failure signal with
 * the logged user and stop the machine.
 */
using System;
using Network;
using strange.extensions.signal.impl;
using cyteria.bellevo.framework;
using UnityEngine;
using Game;

namespace Network
{
	/// <summary>
	/// Mayhem FSM. Sends Mayhem authentification requests.
	/// </summary>
	public class MayhemAuthentificationFSM : StateMachine, ILoggable
	{
		/// <summary>
		/// Handles replies to both get-user and post-user requests. A good get stores the Mayhem ID
		/// and signup time on the client. An expired token, or an invalid applicationUserId field,
		/// makes it post a new user with itself as listener, so the post reply comes back here.
		/// </summary>
		class MayhemGetUserHandler : IGameDataListener, ILoggable
		{
			// *********************** FIELDS
			private MayhemSocialClient _client = null;
			/// <summary>
			/// Starts as a no-op, but the constructor always replaces it; the FSM passes OnError,
			/// which shows a default message and then posts the shared error signal.
			/// </summary>
			private Action<NetworkError> _onError = (a)=>{};
			private Signal _completeWithError = null;
			private Signal _completeWithSuccess = null;
			
			// *********************** CONSTRUCTOR
			public MayhemGetUserHandler(MayhemSocialClient client, Action<NetworkError> onError,
			                            Signal completeWithError, Signal completeWithSuccess)
			{
				_client = client;
				_onError = onError;
				_completeWithError = completeWithError;
				_completeWithSuccess = completeWithSuccess;
			}
			
			// *********************** METHODS
			public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
			{
				if (requestType == RequestType.MAYHEM_GET_USER) 
				{
					HTTPMayhemGetUserData getUserData = gameData as HTTPMayhemGetUserData;
					// Error details are used only for the failure report; when they are missing,
					// the report gets "Unknown" for both type and message.
					HTTPMayhemErrorData errorData = getUserData != null ? getUserData.ErrorData as HTTPMayhemErrorData : null;
					
					NetworkError error = NetworkUtils.GetError(gameData);
					// A reply with no error but of another data type gives a null getUserData and
					// a null errorData, so neither retry case matches and it ends in the final
					// else as errorUnknow.
					if(error == NetworkError.errorNone && getUserData != null)
					{
						// A successful reply whose user has an empty URI still counts as a
						// failure.
						if(!string.IsNullOrEmpty(getUserData.User.URI))
						{
							OnMayhemUserDownloaded(getUserData.User.URI, getUserData.User.SignupTime);
						}
						else
						{
							if(this.IsLogEnabled())
							{
								this.LogError("MayhemGetUser::OnRequestSucceed: Error invalid user URI");
							}
							
							RiverManager.Instance.MayhemAuthFailed(_client.Authenticator.ToString(), "MayhemGetUser RequestSucceed invalid user URI",
							                                       errorData != null ? errorData.Type : "Unknown", errorData != null ? errorData.Message : "Unknown");
							_onError(NetworkError.errorUnknow);
						}
					}
					else if(error == NetworkError.errorMayhemSocialAuthTokenExpired || 
					        errorData != null && errorData.Field == "applicationUserId" && error == NetworkError.errorMayhemApiUrlFormatInvalid)
					{
						// Invalid UserID. Trying to create new user.
						_client.PostUser(this);
					}
					else
					{
						// Unknown error without field.
						if(this.IsLogEnabled())
						{
							this.LogError(string.Format("MayhemGetUser::OnRequestSucceed: ERROR with RequestType: {0}, NetworkError: {1}", requestType, error));
						}
						
						RiverManager.Instance.MayhemAuthFailed(_client.Authenticator.ToString(), "MayhemGetUser RequestSucceed MAYHEM_GET_USER",
						                                       errorData != null ? errorData.Type : "Unknown", errorData != null ? errorData.Message : "Unknown");
						_onError(NetworkError.errorUnknow);
					}
				}
				else if (requestType == RequestType.MAYHEM_POST_USER) 
				{
					HTTPMayhemPostUser postUserData = gameData as HTTPMayhemPostUser;
					HTTPMayhemErrorData errorData = postUserData != null ? postUserData.ErrorData as HTTPMayhemErrorData : null;
					
					NetworkError error = NetworkUtils.GetError(gameData);
					if(error == NetworkError.errorNone && postUserData != null)
					{
						OnMayhemUserPostCompleted(postUserData.userID);
					}				
					else
					{
						// Unknown error without field.
						if(this.IsLogEnabled())
						{
							this.LogError(string.Format("MayhemGetUser.OnRequestSucceed: ERROR with RequestType: {0}, NetworkError: {1}", requestType, error));
						}

						RiverManager.Instance.MayhemAuthFailed(_client.Authenticator.ToString(), "MayhemGetUser RequestSucceed MAYHEM_POST_USER",
						                                       errorData != null ? errorData.Type : "Unknown", errorData != null ? errorData.Message : "Unknown");
						// Unlike the get-user branches, this passes on the actual error, so the
						// default message matches the server's error.
						_onError(error);
					}
				}
			}

			/// <summary>
			/// Any transport failure of either request is reported as errorUnknow.
			/// </summary>
			public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
			{
				if(this.IsLogEnabled())
				{
					this.LogError(string.Format("MayhemGetUser Error! - OnRequestFailed() code: {0}", code));
				}

				RiverManager.Instance.MayhemAuthFailed(_client.Authenticator.ToString(), "MayhemGetUser OnRequestFailed", "Unknown", code.ToString());
				_onError(NetworkError.errorUnknow);
			}
			
			public void OnRequestCancelled(RequestType requestType)
			{
				if(this.IsLogEnabled())
				{
					this.LogWarning("MayhemGetUser Error! - OnRequestCancelled");
				}

				RiverManager.Instance.MayhemAuthFailed(_client.Authenticator.ToString(), "MayhemGetUser OnRequestCancelled", "Unknown", "Unknown");
				// Cancellation posts the error signal directly and shows no error message, unlike
				// the _onError paths.
				_completeWithError.Post();
			}
			
			// ***********************
			private void OnMayhemUserDownloaded(string uri, DateTime signupTime)
			{
				string userID = MayhemSocialClient.MayhemUserUriToID(uri);
				
				_client.LoggedUserMayhemId = userID;
				_client.LoggedUser.SignupTime = signupTime;
				
				RiverManager.Instance.MayhemAuthSuccess(_client.Authenticator.ToString(), "MayhemGetUser Downloaded", userID);
				// In the FSM this signal is _mayhemUserRecievedSignal, which moves on to the token
				// state.
				_completeWithSuccess.Post();
			}
			
			// ***********************
			private void OnMayhemUserPostCompleted(string ID)
			{
				// The post-user reply gives only an ID, so SignupTime on the logged user is left
				// as it was.
				_client.LoggedUserMayhemId = ID;
				
				_completeWithSuccess.Post();
			}
		}
		
		/// <summary>
		/// Handles the token reply by storing the session key, expiry and logging flag on the
		/// client, then posting the success signal that moves the FSM to the stats state.
		/// </summary>
		class MayhemGetTokenHandler : IGameDataListener, ILoggable
		{
			// *********************** FIELDS
			private MayhemSocialClient _client = null;
			private Signal _errorSignal = null;
			private Signal _succeedSignal = null;

			// *********************** CONSTRUCTOR
			public MayhemGetTokenHandler(MayhemSocialClient client, Signal errorSignal, Signal succeedSignal)
			{
				_client = client;
				_errorSignal = errorSignal;
				_succeedSignal = succeedSignal;
			}
			
			// *********************** INTERFACE METHODS
			public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
			{
				// Replies of any other request type are ignored and post no signal.
				if (requestType == RequestType.MAYHEM_GET_TOKEN) 
				{
					// A direct cast, so this branch needs gameData to be token data.
					HTTPMayhemGetTokenData getTokenData = (HTTPMayhemGetTokenData)gameData;
					
					NetworkError error = NetworkUtils.GetError(gameData);
					if(error == NetworkError.errorNone)
					{
						if(this.IsLogEnabled())
						{
							this.Log(string.Format("Mayhem token received for {0}", _client.Authenticator), LoggingCategory.MayhemClientsAndUsers);
						}

						_client.SetMayhemToken(getTokenData.Token.SessionKey, getTokenData.Token.ExpirationDate, getTokenData.Token.IsLogglyEnabled);
						_succeedSignal.Post();
					}
					else
					{
						if(this.IsLogEnabled())
						{
							this.LogError("MayhemGetToken:OnRequestSucceed: Error " + error.ToString());
						}

						RiverManager.Instance.MayhemAuthFailed(_client.Authenticator.ToString(), "MayhemGetToken RequestSucceed", "Unknown", error.ToString());
						// The default message for the error is posted before the FSM error signal.
						Signal sig = NetworkUtils.GetDefaultErrorMsg(error);
						sig.Post();
						_errorSignal.Post();
					}
				}
			}
			
			public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
			{
				if(this.IsLogEnabled())
				{
					this.LogError(string.Format("MayhemGetToken Error! - OnRequestFailed() code: {0}", code));
				}

				RiverManager.Instance.MayhemAuthFailed(_client.Authenticator.ToString(), "MayhemGetToken RequestFailed", "Unknown", code.ToString());
				// Transport failures post the network error state signal instead of a per-error
				// default message.
				Singleton<NetworkErrorsStateSignals>.Instance.NetworkMayhemErrorState.Post();
				_errorSignal.Post();
			}
			
			public void OnRequestCancelled(RequestType requestType)
			{
				if(this.IsLogEnabled())
				{
					this.LogWarning("MayhemGetToken Error! - OnRequestCancelled");
				}

				RiverManager.Instance.MayhemAuthFailed(_client.Authenticator.ToString(), "MayhemGetToken RequestCancelled", "Unknown", "Unknown");
				_errorSignal.Post();
			}
		}

				
		// *********************** FIELDS
		private MayhemSocialClient _client = null;
		
		/// <summary>
		/// Kept so the exit methods can cancel requests still pending for the handler; null when
		/// the step sent no request.
		/// </summary>
		private MayhemGetUserHandler _mayhemGetUserHandler = null;
		private MayhemGetTokenHandler _mayhemGetTokenHandler = null;
		
		/// <summary>
		/// _mayhemUserRecievedSignal leads from the user state to the token state,
		/// _mayhemTokenRecievedSignal leads to the stats state, and _loginCompletedSignal leads to
		/// the success state. _completedWithErrorSignal is shared and leads from any of the three
		/// working states to the error state.
		/// </summary>
		private Signal _mayhemUserRecievedSignal = new Signal();
		private Signal _mayhemTokenRecievedSignal = new Signal();
		private Signal _loginCompletedSignal = new Signal();
		private Signal _completedWithErrorSignal = new Signal();
		
		// *********************** INITIALIZE
		public MayhemAuthentificationFSM(MayhemSocialClient client)
		{
			_client = client;
		}

		public override void Init ()
		{
			// The two final states have no exit method because they call Stop on entry.
			var mayhemGetUser = AddState(MayhemGetUserEnter, MayhemGetUserExit);
			var mayhemGetToken = AddState(MayhemGetTokenEnter, MayhemGetTokenExit);
			var mayhemGetStats = AddState(MayhemGetStatsEnter, MayhemGetStatsExit);
			
			var loginCompleted = AddState(LoginCompletedEnter, null);
			var error = AddState(ErrorEnter, null);
			
			AddTransition(mayhemGetUser, mayhemGetToken, _mayhemUserRecievedSignal);
			AddTransition(mayhemGetUser, error, _completedWithErrorSignal);
			
			AddTransition(mayhemGetToken, mayhemGetStats, _mayhemTokenRecievedSignal);
			AddTransition(mayhemGetToken, error, _completedWithErrorSignal);
			
			AddTransition(mayhemGetStats, loginCompleted, _loginCompletedSignal);
			AddTransition(mayhemGetStats, error, _completedWithErrorSignal);
			
			InitilalState = mayhemGetUser;
		}
		
		// *********************** MAYHEM USER
		private void MayhemGetUserEnter()
		{
			User user = _client.LoggedUser;
			// A request is sent only when there is a user with a social ID and no Mayhem ID yet.
			// For example, a user who already has a Mayhem ID skips the request and goes to the
			// final else, which posts success at once.
			if(user != null && string.IsNullOrEmpty(_client.LoggedUserMayhemId) && 
			   !string.IsNullOrEmpty(user.SocialUserID))
			{
				if(this.IsLogEnabled())
				{
					this.Log("Trying to recieve mayhem user SocialUserID=" + user.SocialUserID, LoggingCategory.MayhemClientsAndUsers);
				}
				
				_mayhemGetUserHandler = new MayhemGetUserHandler(_client, OnError, _completedWithErrorSignal, _mayhemUserRecievedSignal);
				_client.GetUser(_mayhemGetUserHandler, user.SocialUserID);
			}
			else
			{
				if(user == null)
				{
					if(this.IsLogEnabled())
					{
						this.LogError("Error loggedUser == NULL");
					}					
					
					// A missing user or a missing social ID both fail with errorUnknow through
					// OnError.
					OnError(NetworkError.errorUnknow);
				}
				else if(string.IsNullOrEmpty(user.SocialUserID))
				{
					if(this.IsLogEnabled())
					{
						this.LogError("Error loggedUser.SocialUserID = null");
					}
					
					OnError(NetworkError.errorUnknow);
				}
				else
				{
					if(this.IsLogEnabled())
					{
						this.Log("We already have mayhem user SocialUserID=" + user.SocialUserID, LoggingCategory.MayhemClientsAndUsers);
					}
					
					_mayhemUserRecievedSignal.Post();
				}
			}
		}
		
		private void MayhemGetUserExit()
		{
			// The handler exists only when a request was sent, so states that posted their signal
			// at once have nothing to cancel.
			if(_mayhemGetUserHandler != null)
			{
				_client.CancelRequests(_mayhemGetUserHandler);
			}
			
			_mayhemGetUserHandler = null;
		}
		
		// *********************** MAYHEM TOKEN
		private void MayhemGetTokenEnter()
		{
			// A still-valid token skips the request entirely.
			if(_client.IsMayhemTokenValid)
			{
				if(this.IsLogEnabled())
				{
					this.Log("Mayhem token is valid", LoggingCategory.MayhemClientsAndUsers);
				}
				_mayhemTokenRecievedSignal.Post();
			}
			else
			{
				User user = _client.LoggedUser;
				if(user != null)
				{
					if(this.IsLogEnabled())
					{
						this.Log("Trying to get token for logged user", LoggingCategory.MayhemClientsAndUsers);
					}
					
					_mayhemGetTokenHandler = new MayhemGetTokenHandler(_client, _completedWithErrorSignal, _mayhemTokenRecievedSignal);	
					_client.GetToken(_mayhemGetTokenHandler);
				}
				else
				{
					if(this.IsLogEnabled())
					{
						this.LogError("MayhemAuthentificationFSM: loggedUser == NULL");
					}					
					// The failure paths of the token and stats steps post the network error state
					// signal and then the FSM error signal; they do not go through OnError.
					Singleton<NetworkErrorsStateSignals>.Instance.NetworkMayhemErrorState.Post();
					_completedWithErrorSignal.Post();
				}
			}
		}
		
		private void MayhemGetTokenExit()
		{
			if(_mayhemGetTokenHandler != null)
			{
				_client.CancelRequests(_mayhemGetTokenHandler);
			}
			
			_mayhemGetTokenHandler = null;
		}
		
		// *********************** MAYHEM USER STATS
		private void MayhemGetStatsEnter()
		{
			if(this.IsLogEnabled())
			{
				this.Log("Trying to get stats for logged user", LoggingCategory.MayhemClientsAndUsers);
			}
			
			User user = _client.LoggedUser;
			if(user != null)
			{
				// The listeners are added before the download starts, so a reply that comes back
				// during the call is still caught.
				Singleton<GameSignals>.Instance.UserStatsReceived.AddListener(OnUserStatsRecieved);
				Singleton<GameSignals>.Instance.UserStatsRequestFailed.AddListener(OnUserStatsRequestFailed);
				_client.ClientManager.DownloadUserStats(user);
			}
			else
			{
				if(this.IsLogEnabled())
				{
					this.LogError("MayhemOriginLoginFSM: Major fail, loggedUser is NULL");
				}
				
				Singleton<NetworkErrorsStateSignals>.Instance.NetworkMayhemErrorState.Post();
				_completedWithErrorSignal.Post();
			}
		}
		
		private void OnUserStatsRecieved(User user)
		{
			_loginCompletedSignal.Post();
		}
		
		/// <summary>
		/// A failed stats download still completes the login, so stats never block authentication.
		/// </summary>
		private void OnUserStatsRequestFailed()
		{
			_loginCompletedSignal.Post();
		}
		
		private void MayhemGetStatsExit()
		{
			// Removing the listeners stops later stats signals, sent for other reasons, from
			// posting _loginCompletedSignal after this step ends.
			Singleton<GameSignals>.Instance.UserStatsReceived.RemoveListener(OnUserStatsRecieved);
			Singleton<GameSignals>.Instance.UserStatsRequestFailed.RemoveListener(OnUserStatsRequestFailed);
		}
		
		// *********************** 
		private void LoginCompletedEnter()
		{
			if(this.IsLogEnabled())
			{
				this.Log("Mayhem Authentification Succeed for " + _client.Authenticator.ToString(), LoggingCategory.MayhemClientsAndUsers);
			}
			
			// Success is posted with the logged user before the machine stops.
			Singleton<GameSignals>.Instance.MayhemAuthentificationSucceed.Post(_client.LoggedUser);
			Stop();
		}

		// *********************** 
		private void OnError(NetworkError error)
		{
			// The default message for the error is shown first, then the machine moves to the
			// error state.
			Signal sig = NetworkUtils.GetDefaultErrorMsg(error);
			sig.Post();
			_completedWithErrorSignal.Post();
		}
		
		// *********************** 
		private void ErrorEnter()
		{
			if(this.IsLogEnabled())
			{
				this.LogError("Mayhem Authentification failed for " + _client.Authenticator.ToString());
			}
			
			// Failure is posted with the logged user, which may be null when the user step failed
			// for lack of one.
			Singleton<GameSignals>.Instance.MayhemAuthentificationFailed.Post(_client.LoggedUser);
			Stop();
		}
	}
}
