/*
 * Creates an online match against any opponent as a chain of states: it checks the client's login,
 * waits for login if one is in progress, posts a new match, loads the created match, downloads its
 * users' info, and then reports to a listener. Each network step gets a nested handler that keeps
 * a back-reference to the machine and moves it on by posting the machine's private signals, which
 * Init wires as transitions. State passes between steps through _sharedInfo. MatchURIList takes
 * the new match id in createMatch and is read in loadMatch, and OnlineMatch.MayhemMatch is set in
 * loadMatch and read in loadUserInfo.
 */
namespace Game {
	using System.Collections.Generic;
	using Network;
	using UnityEngine;
	using cyteria.bellevo.framework;
	using strange.extensions.signal.impl;
	using Utils;

	public class PlayAnyoneFSM : StateMachine, ILoggable {
		/// <summary>
		/// Receives the PostMatch result. Only a response with no Mayhem error and a non-empty
		/// matchID moves the machine on to loadMatch; every other outcome ends in finishWithError.
		/// </summary>
		private sealed class CreateMatchHandler : IGameDataListener, ILoggable
		{
			private PlayAnyoneFSM _parent;
			
			public CreateMatchHandler(PlayAnyoneFSM parent)
			{
				_parent = parent;
			}
			
			public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
			{
				var httpPostMatch = gameData as HTTPMayhemPostMatch;
				NetworkError error = NetworkUtils.GetError(gameData);
				// A server-side error inside a transport success posts that error's default
				// message signal and then goes straight to the error state, without the generic
				// create-match HUD error that OnMatchCreationError sends.
				if (error == NetworkError.errorNone) // Mayhem Error NONE
				{
					if (!string.IsNullOrEmpty(httpPostMatch.matchID))
					{
						// Add a match URI
						if (!_parent._sharedInfo.MatchURIList.Empty() && this.IsLogEnabled())
						{
							this.LogAssert("The list is suppose to be empty");
						}

						_parent._sharedInfo.MatchURIList.Add(httpPostMatch.matchID);
						// Send new match created signal
						_parent._loadMatchSignal.Post();
					}
					else
					{
						if (this.IsLogEnabled())
						{
							this.LogError("ERROR. PlayAnyoneFSM.CreateMatch::OnRequestSucceed() - Error Invalid match URI");
						}
						_parent.OnMatchCreationError();
					}
				}
				else 
				{
					if (this.IsLogEnabled())
					{
						this.Log("ERROR. PlayAnyoneFSM.CreateMatch::OnRequestSucceed() - Mayhem Error");
					}
					Signal e = NetworkUtils.GetDefaultErrorMsg(error);
					e.Post();
					_parent._finishWithErrorSignal.Post();
				}
			}
			
			/// <summary>
			/// A transport-level failure is reported through OnMatchCreationError, so the HUD
			/// create-match error signal is posted as well.
			/// </summary>
			public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
			{
				if (this.IsLogEnabled())
				{
					this.LogError(string.Format("PlayAnyoneFSM.CreateMatch::OnRequestFailed() - code: {0}", code));
				}
				_parent.OnMatchCreationError();
			}

			/// <summary>
			/// A cancelled request ends the machine with an error but posts no HUD error signal.
			/// </summary>
			public void OnRequestCancelled(RequestType requestType)
			{
				if (this.IsLogEnabled())
				{
					this.LogError("PlayAnyoneFSM.CreateMatch::OnRequestCancelled()");
				}

				_parent._finishWithErrorSignal.Post();
			}
		}

		/// <summary>
		/// Called back by MatchSessionManager.RefreshOnlineMatchesAfterCreation, started in
		/// LoadMatchEnter. Success moves the machine on to loadUserInfo; failure ends it with a
		/// creation error.
		/// </summary>
		public sealed class LoadNewMatchHandler : ILoggable
		{
			private PlayAnyoneFSM _parent;
			
			public LoadNewMatchHandler(PlayAnyoneFSM parent)
			{
				_parent = parent;
			}
			
			/// <summary>
			/// Registers the returned match with the client, then looks it up by the URI carried in
			/// the returned data. The found match is stored on OnlineMatch because
			/// LoadUserInfoEnter reads its Users.
			/// </summary>
			public void RequestSucceed(MayhemScrabbleMatchData matchData)
			{
				_parent._sharedInfo.Client.OnMatchCreated(matchData);
				MayhemMatch mayhemMatch = _parent._sharedInfo.Client.GetMatch(matchData.Properties.MatchURI);
				if(mayhemMatch != null)
				{
					_parent._sharedInfo.OnlineMatch.MayhemMatch = mayhemMatch;
					_parent._loadUserInfoSignal.Post();
				}
				else
				{
					if (this.IsLogEnabled())
					{
						this.LogError("PlayAnyoneFSM.LoadMatchHandler::OnRequestSucceed() Error - Mayhem Match is NULL");
					}
					_parent.OnMatchCreationError();
				}
			}

			public void RequestFailed()
			{
				if(this.IsLogEnabled())
				{
					this.LogError(string.Format("PlayAnyoneFSM.LoadMatchHandler::RequestFailed()"));
				}
				_parent.OnMatchCreationError();
			}
		}

		/// <summary>
		/// Listens for the user info download started in LoadUserInfoEnter. It is also the object
		/// Stop uses to cancel that download.
		/// </summary>
		private sealed class LoadUserInfoHandler : IUserManagerListener, ILoggable
		{
			private PlayAnyoneFSM _parent;

			public LoadUserInfoHandler(PlayAnyoneFSM parent)
			{
				_parent = parent;
			}
			
			public void OnUsersDownloadSuccess()
			{
				_parent._finishWithSuccessSignal.Post();
			}
			
			/// <summary>
			/// The failure signal supplied by the user manager is posted before the machine moves
			/// to finishWithError.
			/// </summary>
			public void OnUsersDownloadFailure(Signal signal)
			{
				if (this.IsLogEnabled())
				{
					this.LogError("PlayAnyoneFSM.LoadUserInfo::OnUsersDownloadFailure()");
				}
				
				signal.Post();
				_parent._finishWithErrorSignal.Post();
			}
			
			/// <summary>
			/// Asks the client to cancel only when OnlineMatch is set and IsValid; otherwise it
			/// does nothing.
			/// </summary>
			public void CancelRequest()
			{
				if(_parent._sharedInfo.OnlineMatch != null && _parent._sharedInfo.OnlineMatch.IsValid)
				{
					// Cancel User info download
					_parent._sharedInfo.Client.CancelUserInfoDownload();
				}
			}
		}
		
		// ======================================================================================== //
		
		private              Utils.WaitingStateHandler                 _waitingStateHandler = null;
		/// <summary>
		/// Each handler field is set when its state is entered and nulled on exit, so a non-null
		/// value means that state is active.
		/// </summary>
		private              CreateMatchHandler                        _createMatchHandler = null;
		private              LoadNewMatchHandler                       _loadMatchHandler = null;
		private              LoadUserInfoHandler                       _loadUserInfoHandler = null;
		/// <summary>
		/// Fetched from GlobalContext in Init; it drives the login waiting handler while
		/// waitForLogin is active.
		/// </summary>
		private ILifeCycle                                             _lifeCycle = null;
				
		/// <summary>
		/// Holds the client, the listener, the match being created and the URI list, all shared by
		/// every state and handler.
		/// </summary>
		private              OnlineMatchCreatorSharedInfo              _sharedInfo =              new OnlineMatchCreatorSharedInfo();
		
		// Signals ------
		private Signal                _waitForLoginSignal = null != null ? null : new Signal();
		/// <summary>
		/// The condition null != null is always false, so each signal field always holds a new
		/// Signal.
		/// </summary>
		private Signal                _createMatchSignal = null != null ? null : new Signal();
		private Signal                _loadMatchSignal = null != null ? null : new Signal();
		private Signal                _loadUserInfoSignal = null != null ? null : new Signal();
		private Signal                _finishWithErrorSignal = null != null ? null : new Signal();
		private Signal                _finishWithSuccessSignal = null != null ? null : new Signal();
		
		// ======================================================================================== //

		public PlayAnyoneFSM(MayhemSocialClient mayhemSocialClient, IOnlineMatchCreatorListener matchCreatorListener, OnlineMatch onlineMatch)
		{
			// Only stores the inputs; states, transitions and the URI list are built later in
			// Init.
			_sharedInfo.Client = mayhemSocialClient;
			_sharedInfo.MatchCreatorListener = matchCreatorListener;
			_sharedInfo.OnlineMatch = onlineMatch;
		}

		public override void Init()
		{
			_lifeCycle = GlobalContext.Get().GetInstance<ILifeCycle>();

			// A fresh list is created on every Init, so ids from an earlier run are not carried
			// over.
			_sharedInfo.MatchURIList = new List<string>();
			
			// States -------
			State checkIfUserConnectedState =         AddState(CheckIfUserConnectedEnter, null).  SetName("checkIfUserConnected");
			State waitForLoginState =                 AddState(WaitForLoginEnter, WaitForLoginExit).SetName("waitForLogin");
			State createMatchState =                  AddState(CreateMatchEnter, CreateMatchExit).SetName("createMatch");
			State loadMatchState =                    AddState(LoadMatchEnter, LoadMatchExit).SetName("loadMatch");
			State loadUserInfoState =                 AddState(LoadUserInfoEnter, LoadUserInfoExit).SetName("loadUserInfo");
			State finishWithErrorState =              AddState(FinishWithErrorEnter, null).       SetName("finishWithError");
			State finishWithSuccessState =            AddState(FinishWithSuccessEnter, null).     SetName("finishWithSuccess");
			
			// Transitions -------
			AddTransition(checkIfUserConnectedState,  waitForLoginState,                 _waitForLoginSignal).SetName("_waitForLoginSignal");
			// Every non-final state has a transition to finishWithError, so OnMatchCreationError
			// can be called from any of them. The two finish states have no outgoing transitions.
			AddTransition(checkIfUserConnectedState,  createMatchState,                  _createMatchSignal).SetName("_createMatchSignal");
			AddTransition(checkIfUserConnectedState,  finishWithErrorState,              _finishWithErrorSignal).SetName("_finishWithErrorSignal");
			AddTransition(waitForLoginState,          createMatchState,                  _createMatchSignal).SetName("_createMatchSignal");
			AddTransition(waitForLoginState,          finishWithErrorState,              _finishWithErrorSignal).SetName("_finishWithErrorSignal");
			AddTransition(createMatchState,           loadMatchState,                    _loadMatchSignal).SetName("_loadMatchSignal");
			AddTransition(createMatchState,           finishWithErrorState,              _finishWithErrorSignal).SetName("_finishWithErrorSignal");
			AddTransition(loadMatchState,             loadUserInfoState,                 _loadUserInfoSignal).SetName("_loadUserInfoSignal");
			AddTransition(loadMatchState,             finishWithErrorState,              _finishWithErrorSignal).SetName("_finishWithErrorSignal");
			AddTransition(loadUserInfoState,           finishWithSuccessState,            _finishWithSuccessSignal).SetName("_finishWithSuccessSignal");
			AddTransition(loadUserInfoState,           finishWithErrorState,              _finishWithErrorSignal).SetName("_finishWithErrorSignal");
			
			InitilalState = checkIfUserConnectedState;
			base.Init();
		}
		
		/// <summary>
		/// The user info download is cancelled only if the machine is stopped while loadUserInfo is
		/// active, because LoadUserInfoExit nulls the handler. Requests from the other states are
		/// not cancelled here.
		/// </summary>
		public override void Stop()
		{
			if(_loadUserInfoHandler != null)
			{
				_loadUserInfoHandler.CancelRequest();
				_loadUserInfoHandler = null;
			}
			
			base.Stop();
		}
			
		/// <summary>
		/// Checks run in order: a missing client or match is an error; then logged in goes to
		/// createMatch and logging in goes to waitForLogin. For example, a client that is only
		/// Nimble-logged-in first starts its login FSM and then waits.
		/// </summary>
		private void CheckIfUserConnectedEnter()
		{
			if(_sharedInfo.Client == null)
			{
				if (this.IsLogEnabled())
				{
					this.LogError("PlayAnyoneFSM.CheckIfUserConnectedEnter: Client can't be NULL!");
				}

				OnMatchCreationError();
				return;
			}

			if (_sharedInfo.OnlineMatch == null)
			{
				if (this.IsLogEnabled())
				{
					this.LogError("Error: PlayAnyoneFSM.CheckIfUserConnectedEnter: - You must set an online match you wish to create and the client");
				}

				OnMatchCreationError();
				return;
			}

			if(_sharedInfo.Client.IsLoggedIn)
				_createMatchSignal.Post();
			else if (_sharedInfo.Client.IsLoggingIn)
				_waitForLoginSignal.Post();
			else if (_sharedInfo.Client.IsNimbleLoggedIn)
			{
				_sharedInfo.Client.StartLoginFSM();
				_waitForLoginSignal.Post();
			}
			else
			{
				if (this.IsLogEnabled())
				{
					this.LogError("PlayAnyoneFSM.CheckIfUserConnectedEnter: Error! Client is not logged in and is not even trying\n");
				}
				OnMatchCreationError();
			}
		}
			
		private void WaitForLoginEnter()
		{
			// The first delegate returns true once waiting is over, either after posting
			// _createMatchSignal or after a creation error. It returns false while login is still
			// in progress. The second delegate reports a creation error.
			_waitingStateHandler = new WaitingStateHandler(7500, 
				delegate()
				{
					if (_sharedInfo.Client.IsLoggedIn)
					{
						_createMatchSignal.Post();
						return true;
					}
					else
					{
						if (_sharedInfo.Client.IsLoggingIn)
						{
							return false;
						}
						
						if (this.IsLogEnabled())
						{
							this.LogError("PlayAnyoneFSM.WaitingForConnection: You're not trying to log in...");
						}
						OnMatchCreationError();
						return true;
					}
				},
				delegate()
				{
					if (this.IsLogEnabled())
					{
						this.LogError("PlayAnyoneFSM.WaitForLoginEnter: Error! Client is not logged in\n");
					}
					OnMatchCreationError();
				});
			
			// Registered with the lifecycle so the handler is driven while the state is active;
			// WaitForLoginExit removes it.
			_lifeCycle.AddListener(_waitingStateHandler);
		}
			
		/// <summary>
		/// Stops the timer and unregisters the handler so its delegates no longer run once the
		/// machine has left waitForLogin.
		/// </summary>
		private void WaitForLoginExit()
		{
			if (_waitingStateHandler != null)
			{
				_waitingStateHandler.StopTimer();
				_lifeCycle.RemoveListener(_waitingStateHandler);
				_waitingStateHandler = null;
			}
		}
			
		private void CreateMatchEnter()
		{
			// Match settings come from the OnlineMatch properties, and Speed is converted to its
			// network string form.
			OnlineMatchProperties properties = _sharedInfo.OnlineMatch.Properties as OnlineMatchProperties;
			User loggedUser = _sharedInfo.Client.LoggedUser;
			Singleton<NetworkClient>.Instance.MayhemSocialClientManager.GetUsername(loggedUser);
			
			string speed = NetworkDefines.GetSpeedString(properties.Speed);
			
			_createMatchHandler = new CreateMatchHandler(this);
			// A negative return means the post failed at once; otherwise the result arrives later
			// through CreateMatchHandler.
			int ret = _sharedInfo.Client.PostMatch(_createMatchHandler, properties.OpponentMayhemUserIds, properties.Access, properties.StartUserCount, 
					StringUtils.GetDictionaryString(properties.DictionaryType), speed, properties.Join, properties.AdsDisabled);
			if (ret < 0)
			{
				if (this.IsLogEnabled())
				{
					this.LogError("CreateMatch: - MatchCreation failed !!");
				}
				OnMatchCreationError();
			}
		}
			
		/// <summary>
		/// Cancels any request still tied to the handler, whichever transition caused the exit.
		/// </summary>
		private void CreateMatchExit()
		{
			if (_createMatchHandler != null)
			{
				_sharedInfo.Client.CancelRequests(_createMatchHandler);
				_createMatchHandler = null;
			}
		}

		private void LoadMatchEnter()
		{
			// An empty list means no match id was stored, so there is nothing to load.
			if (!_sharedInfo.MatchURIList.Empty()) 
			{
				string matchURI = _sharedInfo.MatchURIList.First();

				// The match mode comes from the logged user and is passed on to
				// MatchSessionManager along with the new match URI.
				MatchMode matchMode = OnlineMatchProperties.GetOnlineMatchMode(_sharedInfo.Client.LoggedUser);
				_loadMatchHandler = new LoadNewMatchHandler(this);
				Singleton<MatchSessionManager>.Instance.RefreshOnlineMatchesAfterCreation(matchMode, _loadMatchHandler, matchURI);
			}
			else 
			{
				if (this.IsLogEnabled())
				{
					this.LogError("PlayAnyoneFSM.LoadUserInfo: Error - invalid match");
				}
				OnMatchCreationError();
			}
		}

		/// <summary>
		/// Only drops the reference; the refresh in progress is not cancelled.
		/// </summary>
		private void LoadMatchExit()
		{
			if(_loadMatchHandler != null)
			{
				_loadMatchHandler = null;
			}
		}
			
		/// <summary>
		/// Relies on OnlineMatch.MayhemMatch set by LoadNewMatchHandler.RequestSucceed before
		/// _loadUserInfoSignal was posted.
		/// </summary>
		private void LoadUserInfoEnter()
		{
			var users = _sharedInfo.OnlineMatch.MayhemMatch.Users;
			
			_loadUserInfoHandler = new LoadUserInfoHandler(this);
			
			_sharedInfo.Client.DownloadUsersInfo(_loadUserInfoHandler, users);
		}
			
		private void LoadUserInfoExit()
		{
			_loadUserInfoHandler = null;
		}
			
		/// <summary>
		/// The shared failure path: posts the HUD create-match error, then moves the machine to
		/// finishWithError.
		/// </summary>
		private void OnMatchCreationError()
		{
			// HUD ERRORS
			Singleton<NetworkErrorsStateSignals>.Instance.NetworkMayhemCreateMatchError.Post();
			_finishWithErrorSignal.Post();
		}
		
		private void FinishWithErrorEnter()
		{
			if (this.IsLogEnabled())
			{
				this.Log("ERROR. PlayAnyoneFSM.FinishWithErrorEnter");
			}

			// The listener is notified at end of frame with null to mean failure. The URI list is
			// cleared only when a listener is set.
			CoroutineCreator.Instance.DelayActionEndOfFrame(delegate() {
					if(_sharedInfo.MatchCreatorListener != null)
					{
						_sharedInfo.MatchURIList.Clear();
						_sharedInfo.MatchCreatorListener.OnNewMatchCreated(null);
					}
				});
		}

		private void FinishWithSuccessEnter()
		{
			// On success, the listener receives the OnlineMatch that now holds the loaded
			// MayhemMatch, also at end of frame.
			CoroutineCreator.Instance.DelayActionEndOfFrame(delegate() {
					if(_sharedInfo.MatchCreatorListener != null)
					{
						_sharedInfo.MatchURIList.Clear();
						_sharedInfo.MatchCreatorListener.OnNewMatchCreated(_sharedInfo.OnlineMatch);
					}
				});
		}
	}
}
