/*
 * Drives a state machine that fetches server statistics for one user and announces the result
 * through GameSignals. From the check state, a user without a social id waits for the guest client
 * to log in. The backend id is then resolved if it is still unknown. Stats are then downloaded for
 * that user or, when it is a logged user, for every logged user. Nested helpers do the
 * asynchronous work and move the machine on by posting the private signals wired up in Init, and
 * each exit handler detaches or cancels its helper. Init must run before the machine starts,
 * because it builds every state and transition.
 */
namespace Network
{
	using System;
	using System.Collections.Generic;
	using cyteria.bellevo.framework;
	using Game;
	using UnityEngine;
	using strange.extensions.signal.impl;

	public class MayhemUserStatsFSM : StateMachine, ILoggable
	{
		/// <summary>
		/// Polled on each lifecycle update while the connecting state is active. It posts the
		/// connected signal once the guest client is logged in, or the error signal once the client
		/// is neither logged in nor logging in. A null guest client means it keeps waiting.
		/// </summary>
		private class MayhemUsersConnectingWaiter : LifeCycleListener, ILoggable
		{
			private MayhemSocialClientManager _socialClientManager;
			private Signal _connectedSignal;
			private Signal _errorSignal;

			public MayhemUsersConnectingWaiter(User user,
				MayhemSocialClientManager socialClientManager,
				Signal connectedSignal,
				Signal errorSignal)
			{
				this.User = user;
				this._socialClientManager = socialClientManager;
				this._connectedSignal = connectedSignal;
				this._errorSignal = errorSignal;
			}

			/// <summary>
			/// Starts as the user passed in and is replaced by the guest client's logged user on
			/// success. The FSM reads it back on exit, so after an error it still holds the
			/// original user.
			/// </summary>
			public User User { get; private set; }

			public override void LC_OnUpdate(float dt)
			{
				MayhemSocialClient client = _socialClientManager.GuestClient;
				if(client != null)
				{
					if(client.IsLoggedIn)
					{
						// Captured before posting so the exit handler, which copies User back to
						// the FSM, sees the logged-in user.
						User = client.LoggedUser;
						_connectedSignal.Post();
					}
					else if(!client.IsLoggingIn)
					{
						if(this.IsLogEnabled())
						{
							this.LogError("MayhemUserStatsFSM:: - Client is not logged in and is not even logging in.");
						}
						_errorSignal.Post();
					}
				}
			}
		}

		/// <summary>
		/// Resolves the backend id of one user from its social id and stores it on that
		/// user.
		/// </summary>
		private class DownloadMayhemUsersHandler : IGameDataListener, ILoggable
		{
			private MayhemUserStatsFSM _parent;
			private User _user;
			private Signal _completedSignal;
			private Signal _errorSignal;

			public DownloadMayhemUsersHandler(MayhemUserStatsFSM parent, User user, Signal completedSignal, Signal errorSignal)
			{
				_parent = parent;
				_user = user;
				_completedSignal = completedSignal;
				_errorSignal = errorSignal;
			}

			public void CancelRequests()
			{
				MayhemSocialClient client = _parent.GetSocialClientByUser(_user);
				client.CancelRequests(this);
			}

			public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
			{
				if(gameData.ErrorData == null)
				{
					if(requestType == RequestType.MAYHEM_GET_USER)
					{
						HTTPMayhemGetUserData data = (HTTPMayhemGetUserData)gameData;
						MayhemSocialClient client = _parent.GetSocialClientByUser(_user);
						if(client != null)
						{
							// Only the id derived from the returned URI is kept as MayhemID.
							string mayhemUserID = MayhemSocialClient.MayhemUserUriToID(data.User.URI);
							// Writes to _user, the user this request was made for.
							User user = _user;
							user.MayhemID = mayhemUserID;
							user.SignupTime = data.User.SignupTime;
							RiverManager.Instance.MayhemAuthSuccess(user.AuthentificationMethod, "DownloadMayhemUsers RequestSucceed", user.MayhemID);
							_completedSignal.Post();
						}
						else
						{
							if(this.IsLogEnabled())
							{
								this.LogError("DownloadMayhemUsers::OnRequestSucceed: socialClient == NULL");
							}
							// Goes through the parent rather than posting _errorSignal directly,
							// so the global network error is raised and the call is dropped if the
							// machine has already left the download state.
							_parent.OnDownloadMayhemUsersError();    // on error
						}
					}
				}
				else
				{
					if(this.IsLogEnabled())
					{
						this.LogError("DownloadMayhemUsers::OnRequestSucceed: requestType != ScrabbleNetwork::MAYHEM_GET_USER");
					}
					RiverManager.Instance.MayhemAuthFailed(_user.AuthentificationMethod, "DownloadMayhemUsers RequestSucceed", "Unknown", gameData.ErrorData.Message);
					_parent.OnDownloadMayhemUsersError();    // on error
				}
			}

			public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
			{
				if(this.IsLogEnabled())
				{
					this.LogError(string.Format("DownloadMayhemUsers::OnRequestFailed: error code: {0}", code));
				}
				RiverManager.Instance.MayhemAuthFailed(_user.AuthentificationMethod, "DownloadMayhemUsers RequestFailed", "Unknown", code.ToString());
				_parent.OnDownloadMayhemUsersError();    // on error
			}

			public void OnRequestCancelled(RequestType requestType)
			{
				if(this.IsLogEnabled())
				{
					this.LogWarning("DownloadMayhemUsers::OnRequestCancelled()");
				}
				RiverManager.Instance.MayhemAuthFailed(_user.AuthentificationMethod, "DownloadMayhemUsers RequestCancelled", "Unknown", "Unknown");
				// Cancellation posts only the error signal, without the global Mayhem network
				// error that the other failure paths raise.
				_errorSignal.Post();
			}
		}


		/// <summary>
		/// Fetches stats one user at a time. GetUserStats takes the head of the list, and each
		/// success removes that user, stores the stats and requests the next until the list is
		/// empty. With users A and B the requests run A, then B, then the complete signal. The list
		/// is the caller's instance and is shrunk in place.
		/// </summary>
		private class DownloadStatsHandler : IGameDataListener, ILoggable
		{
			private MayhemUserStatsFSM _parent;
			/// <summary>
			/// The user whose request is in flight; CancelRequests and the failure callbacks use it
			/// to pick the client and report the auth method.
			/// </summary>
			private User _currentUser;
			private List<User> _userList = new List<User>();
			private Signal _completeSignal;
			private Signal _errorSignal;
			private Signal _networkMayhemErrorSignal;

			public DownloadStatsHandler(MayhemUserStatsFSM parent, List<User> userList, Signal completeSignal, Signal errorSignal, Signal networkMayhemErrorSignal)
			{
				_parent = parent;
				_userList = userList;
				_completeSignal = completeSignal;
				_errorSignal = errorSignal;
				_networkMayhemErrorSignal = networkMayhemErrorSignal;
			}

			/// <summary>
			/// Expects a non-empty list: DownloadStatsEnter checks this, and the success path only
			/// calls back in while users remain.
			/// </summary>
			public void GetUserStats()
			{
				_currentUser = _userList.First();
				MayhemSocialClient client = _parent.GetSocialClientByUser(_currentUser);
				if(client != null)
				{
					client.GetStatsList(this, new List<string>()
					{ _currentUser.MayhemID });
				}
				else
				{
					if(this.IsLogEnabled())
					{
						this.LogError("DownloadStats::GetUserStats: Error socialClient == NULL");
					}
					OnError();
				}
			}

			public void CancelRequests()
			{
				MayhemSocialClient client = _parent.GetSocialClientByUser(_currentUser);
				if(client != null)
				{
					client.CancelRequests(this);
				}
			}

			public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
			{
				if(gameData.ErrorData == null)
				{
					if(requestType == RequestType.MAYHEM_POST_STATSLIST)
					{
						// The break right after Remove matters, because continuing a foreach over
						// a modified List throws.
						foreach(User u in _userList)
						{
							if(u == _currentUser)
							{
								_userList.Remove(u);
								break;
							}
						}
						// A success carrying another data type still drops the user and moves on,
						// just without stats.
						HTTPMayhemGetUserStatsData data = gameData as HTTPMayhemGetUserStatsData;
						if(data != null)
						{
							_currentUser.UpdateStats(data.StatsUser);
						}
						if(!_userList.Empty())
						{
							GetUserStats();
						}
						else
						{
							_completeSignal.Post();
						}
					}
					RiverManager.Instance.MayhemAuthSuccess(_currentUser.AuthentificationMethod, "DownloadStats RequestSucceed", _currentUser.MayhemID);
				}
				else
				{
					HTTPMayhemErrorData data = (HTTPMayhemErrorData)gameData.ErrorData;
					if(this.IsLogEnabled())
					{
						this.LogError(string.Format("MayhemUserStatsFSM Error! DownloadStats - TYPE:{0}, FIELD: {1}", data.Type, data.Field));
					}
					RiverManager.Instance.MayhemAuthFailed(_currentUser.AuthentificationMethod, "DownloadStats RequestSucceed", data.Type, data.Field);
					OnError();
				}
			}

			public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
			{
				if(this.IsLogEnabled())
				{
					this.LogError(string.Format("MayhemUserStatsFSM Error! - DownloadStats::OnRequestFailed() code: {0}", code));
				}
				RiverManager.Instance.MayhemAuthFailed(_currentUser.AuthentificationMethod, "DownloadStats RequestFailed", "Unknown", code.ToString());
				OnError();
			}

			public void OnRequestCancelled(RequestType requestType)
			{
				if(this.IsLogEnabled())
				{
					this.LogWarning("MayhemUserStatsFSM Error! - DownloadStats::OnRequestCancelled()");
				}
				RiverManager.Instance.MayhemAuthFailed(_currentUser.AuthentificationMethod, "DownloadStats RequestCancelled", "Unknown", "Unknown");
				_errorSignal.Post();
			}

			/// <summary>
			/// Raises the global Mayhem network error first, then the error signal that moves the
			/// FSM to its error state.
			/// </summary>
			private void OnError()
			{
				if(this.IsLogEnabled())
				{
					this.LogError("MayhemUserStatsFSM - DownloadStats::OnError()");
				}
				_networkMayhemErrorSignal.Post();
				_errorSignal.Post();
			}
		}

		//Signals
		private Signal _mayhemUsersConnectingSignal = new Signal();
		private Signal _mayhemUsersConnectedSignal = new Signal();
		private Signal _startDownloadUserSignal = new Signal();
		private Signal _userDownloadFinishedSignal = new Signal();
		/// <summary>
		/// Posted from two states: from the check state when the guest client is logging out, and
		/// from the stats state when every download has finished.
		/// </summary>
		private Signal _comletedWithSuccessSignal = new Signal();
		private Signal _completeWithErrorSignal = new Signal();
		//
		private MayhemSocialClientManager _socialClientManager;
		/// <summary>
		/// The target user. Leaving the connecting state replaces it with the waiter's user, and
		/// the success state reports it.
		/// </summary>
		private User _user;
		//Helpers
		private ILifeCycle _lifeCycle;
		private MayhemUsersConnectingWaiter _mayhemUsersConnectingWaiter;
		private DownloadMayhemUsersHandler _downloadMayhemUsersHandler;
		private DownloadStatsHandler _downloadStatsHandler;
		//States
		private State _usersDownloadState;

		public MayhemUserStatsFSM(MayhemSocialClientManager client, User user) : base()
		{
			_socialClientManager = client;
			_user = user;
		}

		public override void Init()
		{
			_lifeCycle = GlobalContext.Get().GetInstance<ILifeCycle>();
			// Each state gets an enter handler and an optional exit handler. The transitions below
			// tie a signal to a target per source state, and _completeWithErrorSignal is wired
			// from the connecting, download and stats states so every helper can share one error
			// signal.
			State stateCheckIfMayhemUsersConnected = AddState(CheckIfMayhemUsersConnectedEnter, null);
			State stateMayhemUsersConnecting = AddState(OnMayhemUsersConnectingEnter, OnMayhemUsersConnectingExit);
			// Kept in a field, unlike the other states, because OnDownloadMayhemUsersError
			// compares CurrentState against it.
			_usersDownloadState = AddState(DownloadMayhemUsersEnter, DownloadMayhemUsersExit);
			State stateDownloadStats = AddState(DownloadStatsEnter, DownloadStatsExit);
			State stateCompletedWithSuccess = AddState(CompletedWithSuccessEnter, null);
			State stateCompletedWithError = AddState(CompletedWithErrorEnter, null);
			//transitions
			//
			AddTransition(stateCheckIfMayhemUsersConnected,
				stateMayhemUsersConnecting,
				_mayhemUsersConnectingSignal);
			AddTransition(stateCheckIfMayhemUsersConnected,
				_usersDownloadState,
				_mayhemUsersConnectedSignal);
			AddTransition(stateCheckIfMayhemUsersConnected,
				stateCompletedWithSuccess,
				_comletedWithSuccessSignal);
			//
			AddTransition(stateMayhemUsersConnecting,
				_usersDownloadState,
				_startDownloadUserSignal);
			AddTransition(stateMayhemUsersConnecting,
				stateCompletedWithError,
				_completeWithErrorSignal);
			//
			AddTransition(_usersDownloadState,
				stateDownloadStats,
				_userDownloadFinishedSignal);
			AddTransition(_usersDownloadState,
				stateCompletedWithError,
				_completeWithErrorSignal);
			//
			AddTransition(stateDownloadStats,
				stateCompletedWithSuccess,
				_comletedWithSuccessSignal);
			AddTransition(stateDownloadStats,
				stateCompletedWithError,
				_completeWithErrorSignal);
			//Starting state
			InitilalState = stateCheckIfMayhemUsersConnected;
		}

		private void CheckIfMayhemUsersConnectedEnter()
		{
			// A user with a social id counts as connected and goes straight to the id download;
			// otherwise the guest client is used.
			if(_user != null && !string.IsNullOrEmpty(_user.SocialUserID))
			{
				_mayhemUsersConnectedSignal.Post();
			}
			else
			{
				//try login the guest user
				MayhemSocialClient client = _socialClientManager.GuestClient;
				// A login is started only when the guest client is idle, so a login or logout
				// already under way is not restarted.
				if(!client.IsLoggingIn && !client.IsLoggingOut)
				{
					if(this.IsLogEnabled())
					{
						this.Log("MayhemUserStatsFSM: Someone is trying to get STATS for user which is not logged in. Therefore starting login state-machine.");
					}
					client.StartLoginFSM();
				}
				//
				if(!client.IsLoggingOut)
				{
					// Waits for the login that is now running or was already running.
					_mayhemUsersConnectingSignal.Post();
				}
				else
				{
					// During a logout there is no login to wait for, so the machine ends with
					// success and reports _user unchanged, which may be null or lack a social id.
					_comletedWithSuccessSignal.Post();
				}
			}
		}

		private void OnMayhemUsersConnectingEnter()
		{
			// The waiter is given the connecting-state signals, so its connected signal leads to
			// the download state and its error signal to the error state.
			_mayhemUsersConnectingWaiter = new MayhemUsersConnectingWaiter(_user, _socialClientManager, _startDownloadUserSignal, _completeWithErrorSignal);
			_lifeCycle.AddListener(_mayhemUsersConnectingWaiter);
		}

		private void OnMayhemUsersConnectingExit()
		{
			_lifeCycle.RemoveListener(_mayhemUsersConnectingWaiter);
			// Runs on both outgoing transitions; after an error the waiter still holds the
			// original _user, so this leaves _user as it was.
			_user = _mayhemUsersConnectingWaiter.User;
			_mayhemUsersConnectingWaiter = null;
		}

		private void DownloadMayhemUsersEnter()
		{
			string mayhemUserID = _user.MayhemID;
			// A cached backend id skips the request and moves straight to stats.
			if(!string.IsNullOrEmpty(mayhemUserID))
			{
				_userDownloadFinishedSignal.Post();
			}
			else
			{
				MayhemSocialClient client = GetSocialClientByUser(_user);
				if(client != null)
				{
					if(!string.IsNullOrEmpty(_user.SocialUserID))
					{
						_downloadMayhemUsersHandler = new DownloadMayhemUsersHandler(this, _user, _userDownloadFinishedSignal, _completeWithErrorSignal);
						// The handler is stored so DownloadMayhemUsersExit can cancel its request
						// when the state is left.
						client.GetUser(_downloadMayhemUsersHandler, _user.SocialUserID);
					}
					else
					{
						if(this.IsLogEnabled())
						{
							this.LogError("MayhemUserStatsFSM.DownloadMayhemUsersEnter: - _user.SocialUserID = NULL");
						}
						OnDownloadMayhemUsersError();    // on error
					}
				}
				else
				{
					if(this.IsLogEnabled())
					{
						this.LogError("MayhemUserStatsFSM.DownloadMayhemUsersEnter: - socialClient == NULL");
					}
					OnDownloadMayhemUsersError();    // on error
				}
			}
		}

		public void OnDownloadMayhemUsersError()
		{
			// Calls that come after the machine has left the download state do nothing, so a
			// handler callback cannot post the error signal from another state.
			if(CurrentState != _usersDownloadState)
			{
				return;
			}
			NetworkErrorsStateSignals.Instance.NetworkMayhemErrorState.Post();
			if(this.IsLogEnabled())
			{
				this.LogError("DownloadMayhemUsers::OnError");
			}
			_completeWithErrorSignal.Post();
		}

		private void DownloadMayhemUsersExit()
		{
			if(_downloadMayhemUsersHandler != null)
			{
				_downloadMayhemUsersHandler.CancelRequests();
				_downloadMayhemUsersHandler = null;
			}
		}

		private void DownloadStatsEnter()
		{
			List<User> userList = new List<User>();
			// A logged user refreshes stats for every logged user; any other user gets only its
			// own.
			if(_socialClientManager.IsLoggedUser(_user))
			{
				_socialClientManager.GetLoggedUsers(ref userList);
			}
			else
			{
				userList.Add(_user);
			}
			//
			if(!userList.Empty())
			{
				_downloadStatsHandler = new DownloadStatsHandler(this,
					userList,
					_comletedWithSuccessSignal,
					_completeWithErrorSignal,
					NetworkErrorsStateSignals.Instance.NetworkMayhemErrorState);
				_downloadStatsHandler.GetUserStats();

			}
			else
			{
				if(this.IsLogEnabled())
				{
					this.LogError("MayhemUserStatsFSM::DownloadStats - Error UserList is empty");
				}
				// An empty list reports the general network error, not the Mayhem one used by the
				// download failures.
				NetworkErrorsStateSignals.Instance.NetworkGeneralErrorState.Post();
				_completeWithErrorSignal.Post();
			}
		}

		private void DownloadStatsExit()
		{
			if(_downloadStatsHandler != null)
			{
				_downloadStatsHandler.CancelRequests();
				_downloadStatsHandler = null;
			}
		}

		private void CompletedWithErrorEnter()
		{
			if(this.IsLogEnabled())
			{
				this.LogError("MayhemUserStatsFSM::State::Error");
			}
			GameSignals.Instance.UserStatsRequestFailed.Post();
		}

		private void CompletedWithSuccessEnter()
		{
			// Reports _user, which after the connecting state is the guest client's logged user.
			GameSignals.Instance.UserStatsReceived.Post(_user);
		}

		//returns social client by uset type
		public MayhemSocialClient GetSocialClientByUser(User user)
		{
			// Checks guest, then Origin, then Facebook; a null user or any other authenticator
			// yields null.
			if(user != null)
			{
				if(user.IsGuestUser)
				{
					return _socialClientManager.GuestClient;
				}
				else if(user.IsOriginUser)
				{
					return _socialClientManager.OriginClient;
				}
				else if(user.IsFacebookUser)
				{
					return _socialClientManager.FacebookClient;
				}
			}
			//
			return null;
		} //get social client
	} //MayhemUserStatsFSM
} //namespace
