/*
 * Keeps one online match in step with the server through a small state machine. It asks for plays
 * newer than the engine's move count, may fetch the whole match, and then feeds the received move
 * into the game engine once the engine can take it. The nested network listeners answer by posting
 * one of four signals, which move the machine from getNewMove on to getMatch, updateEngine, done
 * or failed. Listeners and states share the parent's fields: plays fill the move type, owner and
 * tile data that the engine submission later uses. The force-update flag decides whether a fetched
 * match leads on to the engine update.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using strange.extensions.signal.api;
using strange.extensions.signal.impl;
using cyteria;
using cyteria.bellevo.framework;
using Elements;
using Engine;
using Network;

namespace Game
{
	/// <summary>
	/// Each run is one pass for the match given to SetMatch, and it ends by stopping in done or
	/// failed.
	/// </summary>
	public class MatchUpdaterFSM : StateMachine, ILoggable
	{
		/// <summary>
		/// Receives the full match through either of two success callbacks and applies it to the
		/// online match. It posts updateEngine only when a plays reply set the force-update flag,
		/// and done otherwise.
		/// </summary>
		public class GetMatchHandler : IGameDataListener, ILoggable
		{
			private MatchUpdaterFSM _parent;
			private OnlineMatch _onlineMatch;
			
			public GetMatchHandler(MatchUpdaterFSM parent, OnlineMatch onlineMatch)
			{
				_parent = parent;
				_onlineMatch = onlineMatch;
			}
			
			public OnlineMatch GetOnlineMatch()
			{
				return _onlineMatch;
			}
			
			/// <summary>
			/// A LastUpdatedTimeMs of zero is taken as no match data: nothing is applied and done
			/// is posted.
			/// </summary>
			public void RequestSucceed(MayhemScrabbleMatchData matchData)
			{
				if(this.IsLogEnabled())
				{
					this.Log("NET_PLAY. MatchUpdaterFSM. OnRequestSucceed. LastUpdatedTimeMs=" + matchData.Properties.LastUpdatedTimeMs, LoggingCategory.NetworkPlay);
				}
				
				// Done is the default, and only the force-update branch swaps it for updateEngine,
				// so exactly one signal is posted at the end.
				Signal signal = _parent._doneSignal;
				if(matchData.Properties.LastUpdatedTimeMs != 0)
				{
					_onlineMatch.HasBeenSyncedAtleastOnceFromLaunch = true;
				
					MatchState updatedState = MayhemMatch.MatchStateFromString(matchData.Properties.State);
					bool isAwaitingUsersUpdated = (updatedState == MatchState.stateAwaitingUsers);
					// Resume holds only when the awaiting-users state differs from the last known
					// one and this match is the one open in the session. For example, known
					// awaiting true and a server state of active gives a flip.
					bool resume = (_parent._isAwaitingUsers != isAwaitingUsersUpdated) && Singleton<MatchSessionManager>.Instance.CurrentMatch == _onlineMatch;
					// A completed match is not resumed if any user has the RESIGNED_NOPENALTY
					// status, even though the state flipped.
					if (resume && updatedState == MatchState.stateComplete)
					{
						foreach (MayhemMatchUserData matchUserData in matchData.Users)
						{
							if (matchUserData.Status == "RESIGNED_NOPENALTY")
							{
								resume = false;
								break;
							}
						}
					}
					
					if(this.IsLogEnabled())
					{
						this.Log("NET_PLAY. updatedState=" + updatedState + ". isAwaitingUsersUpdated=" + isAwaitingUsersUpdated + ". resume=" + resume, LoggingCategory.NetworkPlay);
					}
					
					// we don't want to break the match
					_parent._forceMatchUpdate &= !resume;
					
					// update online match
					if (_onlineMatch != null && _onlineMatch.MayhemMatch != null)
					{
						UpdateScrabbleDataFromHttp(matchData, resume);
					}
					
					// On resume the flag was just cleared, so a resumed match never goes on to the
					// engine update.
					if(_parent._forceMatchUpdate)
					{
						UpdateUsersIfNeeded(updatedState);
						UpdateEndGameCondition();
						UpdateRack();
						
						signal = _parent._updateEngineSignal;
					}
				}
				
				signal.Post();				
			}
			
			public void RequestFailed()
			{
				if(this.IsLogEnabled())
				{
					this.Log("NET_PLAY. MatchUpdaterFSM. RequestFailed", LoggingCategory.NetworkPlay);
				}
				
				_parent._failedSignal.Post();
			}
			
			/// <summary>
			/// An empty response ends the pass as done rather than failed, and the match is left
			/// untouched.
			/// </summary>
			public void EmptyResponse()
			{
				_parent._doneSignal.Post();
			}

			// IGameDataListener implementation
			public void OnRequestCancelled(RequestType requestType)
			{
				_parent._failedSignal.Post();
			}

			// IGameDataListener implementation
			public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
			{
				if(this.IsLogEnabled())
				{
					this.Log("NET_PLAY. MatchUpdaterFSM. OnRequestFailed. requestType=" + requestType + ". code=" + code, LoggingCategory.NetworkPlay);
				}
				
				_parent._failedSignal.Post();
			}
			
			/// <summary>
			/// Applies the match data and sets the turn timer from the current-turn user's next
			/// nudge date. It then stores the new awaiting-users state and either resumes the
			/// session or only refreshes the main-menu timer.
			/// </summary>
			private void UpdateScrabbleDataFromHttp(MayhemScrabbleMatchData matchData, bool resume)
			{
				_onlineMatch.MayhemMatch.UpdateMatchData(matchData);
				
				MayhemMatchUserData userData = _onlineMatch.MayhemMatch.MatchData.Users.Find(user => user.UserId == matchData.Board.CurrentTurnUserId);
				if(userData != null)
				{
					long diff;
					// The remaining time is the next nudge date minus now, read from the synced
					// clock when there is one. The two values are subtracted directly; for
					// example, 1,000,500 minus 1,000,000 gives 500.
					if(Singleton<RealTime_Manager>.Instance.TimeSyncronized)
						diff = userData.NextNudgeDate - Singleton<RealTime_Manager>.Instance.MillisecondsSinceEpoch;
					else
						diff = (userData.NextNudgeDate - NetworkUtils.GetUnixEpochTime());
					
					// The value is clamped to the range 0 to int.MaxValue before the int cast. A
					// past date gives 0, and a date further ahead than int.MaxValue gives
					// int.MaxValue instead of an overflowed negative.
					if(diff < 0)
						diff = 0;
					
					if(diff > int.MaxValue)
						diff = int.MaxValue;
						
					_onlineMatch.SetTimeRemaining((int)diff);
							
				}
				
				// Stored so that later flip checks, here and in GetMatchEnter, compare against the
				// state just applied.
				_parent._isAwaitingUsers = _onlineMatch.IsAwaitingUsers;
				if (resume)
				{
					// The open match is released before ResumeMatch reopens it on the main menu.
					// In timer mode the match data is first marked as not full.
					Singleton<MatchSessionManager>.Instance.CurrentMatchSession.ReleaseCurrentMatch();
					if (_onlineMatch.IsTimerMode())
					{
						_onlineMatch.MayhemMatch.MatchData.IsFullData = false;
					}
					Singleton<MatchSessionManager>.Instance.ResumeMatch(_onlineMatch, MatchSessionManager.MatchResumingProps.matchResumingStayMainMenu);
				}
				else
				{
					Singleton<UISignals>.Instance.UpdateMainMenuTimer.Post(_onlineMatch);
				}
			}
			
			/// <summary>
			/// Runs only for the active and completed states. Users are reloaded when the move
			/// owner is missing from the match or from the engine's game, or when the move was a
			/// forfeit. Player properties are refreshed only in the first case, and
			/// MatchPlayerUpdated is posted in both.
			/// </summary>
			private void UpdateUsersIfNeeded(MatchState updatedState)
			{
				if(updatedState == MatchState.stateActive || updatedState == MatchState.stateComplete)
				{
					bool usersWereUpdated = !_onlineMatch.IsUserInMatch(_parent._userId) || !Singleton<EngineAPI>.Instance.IsUserInGame(_parent._userId);
					if(usersWereUpdated || _parent._moveType == MoveType.forfeit)
					{
						_onlineMatch.UpdateUsers(_onlineMatch.MayhemMatch.MatchData);

						if(usersWereUpdated)
						{
							_onlineMatch.UpdatePropertiesPlayers();
						}

						Singleton<GameSignals>.Instance.MatchPlayerUpdated.Post();
					}
				}
			}
			
			/// <summary>
			/// The board's ending string sets the engine's end condition. Chat is resumed while the
			/// match has not ended and cancelled otherwise.
			/// </summary>
			private void UpdateEndGameCondition()
			{
				EndGameCondition eCondition = NetworkClient.EndGameConditionFromString(_onlineMatch.MayhemMatch.MatchData.Board.MatchEnding);
				Singleton<EngineAPI>.Instance.SetEndGameCondition(eCondition);
				
				if(eCondition == EndGameCondition.notEnded)
				{
					_onlineMatch.ChatRoom.Resume();
				}
				else
				{
					_onlineMatch.ChatRoom.Cancel();
				}
			}
			
			private void UpdateRack()
			{
				// The cached rack is replaced only when the move owner is the logged-in user.
				if(_parent._socialClient.LoggedUserMayhemId == _parent._userId)
				{
					_onlineMatch.MayhemMatch.CachedRack = _onlineMatch.MayhemMatch.MatchData.Rack;
				}
			}
			
			// IGameDataListener implementation
			public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
			{
				// Any network error fails the pass, and so does any request type other than the
				// two get-match types. The rest mirrors RequestSucceed and also keeps
				// ThereWasForceUpdate in step: it is cleared on each non-empty response and set
				// when the force-update branch runs.
				NetworkError error = NetworkUtils.GetError(gameData);
				if(this.IsLogEnabled())
				{
					this.Log("NET_PLAY. MatchUpdaterFSM. OnRequestSucceed. error=" + error, LoggingCategory.NetworkPlay);
				}
				
				if(error != NetworkError.errorNone)
				{
					_parent._failedSignal.Post();
				}
				else if(requestType == RequestType.MAYHEM_GET_SCRABBLE_MATCH ||
					requestType == RequestType.MAYHEM_GET_SCRABBLE_MATCH_V3)
				{
					// The cast result is used without a null check, so this path relies on these
					// request types carrying HTTPMayhemScrabbleMatchData.
					HTTPMayhemScrabbleMatchData httpMatchData = gameData as HTTPMayhemScrabbleMatchData;
					Signal signal = _parent._doneSignal;
					if(this.IsLogEnabled())
					{
						this.Log("NET_PLAY. httpMatchData.Match.Properties.LastUpdatedTimeMs=" + httpMatchData.Match.Properties.LastUpdatedTimeMs, LoggingCategory.NetworkPlay);
					}
					
					if(httpMatchData.Match.Properties.LastUpdatedTimeMs != 0)
					{
						_onlineMatch.HasBeenSyncedAtleastOnceFromLaunch = true;
						_onlineMatch.ThereWasForceUpdate = false;
					
						MatchState updatedState = MayhemMatch.MatchStateFromString(httpMatchData.Match.Properties.State);
						bool isAwaitingUsersUpdated = (updatedState == MatchState.stateAwaitingUsers);
						bool resume = (_parent._isAwaitingUsers != isAwaitingUsersUpdated) && Singleton<MatchSessionManager>.Instance.CurrentMatch == _onlineMatch;
						if (resume && updatedState == MatchState.stateComplete)
						{
							foreach (MayhemMatchUserData matchUserData in httpMatchData.Match.Users)
							{
								if (matchUserData.Status == "RESIGNED_NOPENALTY")
								{
									resume = false;
									break;
								}
							}
						}
						
						if(this.IsLogEnabled())
						{
							this.Log("NET_PLAY. updatedState=" + updatedState + ". isAwaitingUsersUpdated=" + isAwaitingUsersUpdated + ". resume=" + resume, LoggingCategory.NetworkPlay);
						}
						
						// we don't want to break the match
						_parent._forceMatchUpdate &= !resume;
						
						// update online match
						if (_onlineMatch != null && _onlineMatch.MayhemMatch != null)
						{
							UpdateScrabbleDataFromHttp(httpMatchData, resume);
						}
						
						if(this.IsLogEnabled())
						{
							this.Log("NET_PLAY. _parent._forceMatchUpdate=" + _parent._forceMatchUpdate, LoggingCategory.NetworkPlay);
						}
						
						if(_parent._forceMatchUpdate)
						{
							_onlineMatch.ThereWasForceUpdate = true;
						
							UpdateUsersIfNeeded(updatedState);
							UpdateEndGameCondition();
							UpdateRack();
							
							signal = _parent._updateEngineSignal;
						}
					}
					
					signal.Post();
				}
				else
				{
					if(this.IsLogEnabled())
					{
						this.LogError("not expected RequestType");
					}
					_parent._failedSignal.Post();
				}
			}
			
			/// <summary>
			/// Works like the other overload, except that on resume it leaves IsFullData as it is.
			/// </summary>
			private void UpdateScrabbleDataFromHttp(HTTPMayhemScrabbleMatchData httpMatchData, bool resume)
			{
				_onlineMatch.MayhemMatch.UpdateMatchData(httpMatchData.Match);
				
				MayhemMatchUserData currentTurnUser = _onlineMatch.MayhemMatch.MatchData.Users.Find(user => user.UserId == httpMatchData.Match.Board.CurrentTurnUserId);
				if(currentTurnUser != null)
				{
					long remainingMs;
					// The server-synced clock is preferred; the fallback is the local clock in epoch
					// milliseconds, as the server's dates are.
					if(Singleton<RealTime_Manager>.Instance.TimeSyncronized)
						remainingMs = currentTurnUser.NextNudgeDate - Singleton<RealTime_Manager>.Instance.MillisecondsSinceEpoch;
					else
						remainingMs = currentTurnUser.NextNudgeDate - NetworkUtils.GetUnixEpochTime();
					
					if(remainingMs < 0)
						remainingMs = 0;
					
					if(remainingMs > int.MaxValue)
						remainingMs = int.MaxValue;
					
					_onlineMatch.SetTimeRemaining((int)remainingMs);
				}
				
				_parent._isAwaitingUsers = _onlineMatch.IsAwaitingUsers;
				if (resume)
				{
					Singleton<MatchSessionManager>.Instance.CurrentMatchSession.ReleaseCurrentMatch();
					Singleton<MatchSessionManager>.Instance.ResumeMatch(_onlineMatch, MatchSessionManager.MatchResumingProps.matchResumingStayMainMenu);
				}
				else
				{
					Singleton<UISignals>.Instance.UpdateMainMenuTimer.Post(_onlineMatch);
				}
			}
		}
		
		/// <summary>
		/// Reads the plays newer than the engine's moves and turns the first usable one into the
		/// parent's move type, owner and tile data. It then chooses the next state.
		/// </summary>
		private sealed class GetNewMoveHandler: IGameDataListener, ILoggable
		{
			private MatchUpdaterFSM _parent;
			private OnlineMatch _onlineMatch;
			
			public GetNewMoveHandler(MatchUpdaterFSM parent, OnlineMatch onlineMatch)
			{
				_onlineMatch = onlineMatch;
				_parent = parent;
			}
		
			// IGameDataListener implementation
			public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
			{
				// Set when no new move was applied but a match fetch may still be needed. The
				// checks at the end resolve it.
				bool shouldGetMatchSkipMove = false;
				
				NetworkError error = NetworkUtils.GetError(gameData);
				if(this.IsLogEnabled())
				{
					this.Log("NET_PLAY. GetNewMoveHandler. error=" + error, LoggingCategory.NetworkPlay);
				}
				
				if(error != NetworkError.errorNone)
				{
					// A missing resource is not a failure: the pass goes on as if no move had
					// arrived.
					if(error == NetworkError.errorMayhemNoSuchResource)
					{
						shouldGetMatchSkipMove = true;
					}
					else
					{
						Signal signal = NetworkUtils.GetDefaultErrorMsg(error);
						signal.Post();
						
						// A missing match ID shows the default error and also reports that the
						// match is already over. The machine then ends the pass through failed.
						if(error == NetworkError.errorMayhemNoSuchMatchID)
						{
							Singleton<EngineSignals>.Instance.MatchAlreadyOverError.Post();
						}
						
						_parent._failedSignal.Post();
					}
				}
				else if(requestType == RequestType.MAYHEM_GET_PLAYS)
				{
					HTTPMatchPlaysData playData = gameData as HTTPMatchPlaysData;
					
					// Success
					_parent._lastPlaysUpdateTimeMs = playData.updateTime;
					_parent._matchFinished = playData.matchFinished;
					
					bool needEmergencyRestore = false;
					bool playsUpdated = UpdatePlays(playData, ref needEmergencyRestore);
					// A usable play makes the following match fetch go on to the engine update.
					// When UpdatePlays has already posted done for a restore, nothing more is
					// posted here.
					if(playsUpdated)
					{
						_parent._forceMatchUpdate = true;
						_parent._getMatchSignal.Post();
					}
					else if(!needEmergencyRestore)
					{
						shouldGetMatchSkipMove = true;
					}
				}
				else
				{
					if(this.IsLogEnabled())
					{
						this.LogError("Wrong request type");
					}
					shouldGetMatchSkipMove = true;
				}
				
				if(shouldGetMatchSkipMove)
				{
					// With no new move, the match is still fetched in three cases. The first is a
					// non-timer, non-friends match with fewer plays than starting players. The
					// second is a timer match whose time ran out with neither a nudge nor a forced
					// forfeit available. The third is the first such pass after SetMatch, which
					// clears _firstEnter so later passes skip it. In every other case the pass is
					// done.
					if(!_onlineMatch.IsTimerMode() && !_onlineMatch.IsFriendsGame && _onlineMatch.MayhemMatch.PlaysCount < _onlineMatch.MayhemMatch.StartingPlayerCount)
						_parent._getMatchSignal.Post();
					else if(_onlineMatch.IsTimerMode() && _onlineMatch.TimerModeMatchTimeRemaining <= 0 && !_onlineMatch.IsNudgeAvailable && !_onlineMatch.IsNudgeForceForfeitAvailable)
						_parent._getMatchSignal.Post();
					else if(_parent._firstEnter)
					{
						_parent._firstEnter = false;
						_parent._getMatchSignal.Post();
					}
					else
						_parent._doneSignal.Post();
				}
			}

			// IGameDataListener implementation
			public void OnRequestCancelled(RequestType requestType)
			{
				_parent._failedSignal.Post();
			}

			// IGameDataListener implementation
			public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
			{
				if(this.IsLogEnabled())
				{
					this.Log("NET_PLAY. MatchUpdaterFSM. OnRequestFailed. " + requestType + ". code=" + code, LoggingCategory.NetworkPlay);
				}
				
				_parent._failedSignal.Post();
			}

			/// <summary>
			/// Returns true when a play was turned into move data, and an empty list returns false.
			/// More than two plays, or two word plays by different players, cause
			/// CurrentLocalUserPlayedOnOtherDevice and then done to be posted. needEmergencyRestore
			/// then tells the caller not to post again.
			/// </summary>
			private bool UpdatePlays(HTTPMatchPlaysData playData, ref bool needEmergencyRestore)
			{
				if(playData.Plays.Empty())
				{
					if(this.IsLogEnabled())
					{
						this.Log("NET_PLAY. MatchUpdaterFSM. UpdatePlays. no new moves on server", LoggingCategory.NetworkPlay);
					}
					return false;
				}
				List<MatchPlayData> plays = playData.Plays;
				
				// assert
				if(plays.Count > 2)
				{
					if(this.IsLogEnabled())
					{
						this.Log("NET_PLAY. MatchUpdaterFSM. UpdatePlays. Unexpectedly got more than two new moves!", LoggingCategory.NetworkPlay);
					}
					
					// We could have been spampmming and playing moves so we are going to do a match play down
					Singleton<GameSignals>.Instance.CurrentLocalUserPlayedOnOtherDevice.Post(_onlineMatch);
					_parent._doneSignal.Post();
					
					needEmergencyRestore = true;
					return false;
				}
				
				if(plays.Count == 2)
				{
					if(this.IsLogEnabled())
					{
						this.Log("NET_PLAY. MatchUpdaterFSM. UpdatePlays. got two new moves from server. move1=" + plays[0].GetPlayType() + "|" + plays[0].Data + "  move2=" + plays[1].GetPlayType() + "|" + plays[1].Data, LoggingCategory.NetworkPlay);
					}
					
					if(plays[0].GetPlayType() == MatchPlayData.PlayType.playWord && plays[1].GetPlayType() == MatchPlayData.PlayType.playWord && plays[0].GetPlayerId() != plays[1].GetPlayerId())
					{
						// We could have been spampmming and playing moves so we are going to do a match play down
						Singleton<GameSignals>.Instance.CurrentLocalUserPlayedOnOtherDevice.Post(_onlineMatch);
						_parent._doneSignal.Post();
						
						needEmergencyRestore = true;
						return false;
					}
					
					// Nudge then play
					if(plays[0].GetPlayType() == MatchPlayData.PlayType.nudge)
					{
						// Create phantom move
						string nudgePlayer = plays[0].GetPlayerId();
						// A leading nudge is submitted at once as a phantom move, using the
						// nudging player and the next player. The second play then becomes the
						// real move.
						string nudgeNextPlayer = plays[0].NextPlayerTurn;
						Singleton<EngineAPI>.Instance.SubmitPhantomMove(MoveType.nudge, _parent._playDataList, nudgePlayer, nudgeNextPlayer);
						
						// Handle real play
						return UpdatePlayData(plays[1]);
					}
				}
				
				// For a single play, or a pair not covered above, only the first play is applied.
				// For example, two words by the same player apply just the first word.
				return UpdatePlayData(plays[0]);
			}
			
			/// <summary>
			/// Maps the server play type to an engine move type, and word and swap plays also
			/// append their tile data to the shared list. skipTurn maps to firstType. An unlisted
			/// type leaves the move type as it was, which after ClearData is invalidType.
			/// </summary>
			private bool UpdatePlayData(MatchPlayData playInfo)
			{
				switch(playInfo.GetPlayType())
				{
					case MatchPlayData.PlayType.playWord:
						_parent._moveType = MoveType.play;
						_parent._playDataList.AddRange(MayhemMatchUpdater.CreatePlayDataList(playInfo.Data));
						break;
					
					case MatchPlayData.PlayType.swapTiles:
						_parent._moveType = MoveType.exchange;
						_parent._playDataList.AddRange(MayhemMatchUpdater.CreatePlayDataList(playInfo.Data));
						break;							
					
					case MatchPlayData.PlayType.resign:
						_parent._moveType = MoveType.forfeit;
						break;
					
					case MatchPlayData.PlayType.skipTurn:
						_parent._moveType = MoveType.firstType;
						break;
					
					case MatchPlayData.PlayType.nudge:
						_parent._moveType = MoveType.nudge;
						break;
					
					case MatchPlayData.PlayType.nudgeForfeited:
						_parent._moveType = MoveType.forfeit;
						break;
					
					default:
						break;
				}
				
				// Valid play
				bool validPlay = (_parent._moveType != Engine.MoveType.invalidType);
				if(validPlay)
				{
					_parent._userId = playInfo.GetPlayerId();
					
					_onlineMatch.MayhemMatch.UpdatePlayData(playInfo);
				}
				
				return validPlay;
			}
		}
		
		/// <summary>
		/// Polls the engine on each lifecycle update and submits the move on the first frame the
		/// engine can accept one. It removes itself before submitting so that it submits only once.
		/// </summary>
		private sealed class UpdateEngineHandler: LifeCycleListener
		{
			private MatchUpdaterFSM _parent;
			
			public UpdateEngineHandler(MatchUpdaterFSM parent)
			{
				_parent = parent;
			}
			
			public override void LC_OnUpdate (float dt)
			{
				if(Singleton<EngineAPI>.Instance.CanSubmitValidMove)
				{
					_parent._lifeCycle.RemoveListener(this);
					_parent.SubmitMove();
				}
			}
		}
	
		/// <summary>
		/// Sends the plays and match requests and cancels the requests tied to a listener.
		/// </summary>
		private MayhemSocialClient _socialClient;
		
		/// <summary>
		/// Holds the tile data of the move being applied. UpdatePlayData fills it, SubmitMove and
		/// the phantom nudge hand it to the engine, and ClearData empties it.
		/// </summary>
		private List<PlayData> _playDataList = new List<PlayData>();
		private Signal _getMatchSignal = new Signal();
		private Signal _updateEngineSignal = new Signal();
		private Signal _failedSignal = new Signal();
		private Signal _doneSignal = new Signal();
		
		/// <summary>
		/// The last known awaiting-users state; a change against it is what triggers resuming the
		/// match session.
		/// </summary>
		private bool _isAwaitingUsers;
		private OnlineMatch _onlineMatch;
		private string _userId;
		/// <summary>
		/// Set when a new play was read, and it decides whether the fetched match leads to the
		/// engine update. It is cleared on leaving getMatch.
		/// </summary>
		private bool _forceMatchUpdate;
		private long _lastPlaysUpdateTimeMs;
		private bool _matchFinished;
		private MoveType _moveType;

		private ILifeCycle _lifeCycle;
		/// <summary>
		/// The listener whose pending requests are cancelled when getNewMove or getMatch is left.
		/// </summary>
		private IGameDataListener _currentListener;
		private ILifeCycleListener _listener;
		/// <summary>
		/// True from SetMatch until the first pass that gets no new move, and that pass forces one
		/// full match fetch.
		/// </summary>
		private bool _firstEnter;
		
		public MatchUpdaterFSM(MayhemSocialClient client)
		{
			_socialClient = client;
		}
		
		public override void Init()
		{
			SetName("MatchUpdaterFSM");

			_lifeCycle = GlobalContext.Get().GetInstance<ILifeCycle>();
			
			// getNewMove is the entry state and getMatch can follow it. updateEngine is reached
			// only from getMatch, and only done or failed end a pass.
			State getNewMoveState = AddState(GetNewMoveEnter, ExitWithHandler).SetName("getNewMove");
			State getMatchState = AddState(GetMatchEnter, GetMatchExit).SetName("getMatch");
			State updateEngineState = AddState(UpdateEngineEnter, UpdateEngineExit).SetName("updateEngineState");
			State doneState = AddState(DoneEnter).SetName("done");
			State failedState = AddState(FailedEnter).SetName("failed");
			
			AddTransition(getNewMoveState, doneState, _doneSignal);
			AddTransition(getNewMoveState, getMatchState, _getMatchSignal);
			AddTransition(getNewMoveState, failedState, _failedSignal);
			
			AddTransition(getMatchState, doneState, _doneSignal);
			AddTransition(getMatchState, updateEngineState, _updateEngineSignal);
			AddTransition(getMatchState, failedState, _failedSignal);
			
			AddTransition(updateEngineState, doneState, _doneSignal);
			AddTransition(updateEngineState, failedState, _failedSignal);
			
			InitilalState = getNewMoveState;
		}
		
		/// <summary>
		/// Must be called before the machine runs, because GetNewMoveEnter reads _onlineMatch. It
		/// also records the awaiting-users state and sets up the first-pass match fetch.
		/// </summary>
		public void SetMatch(OnlineMatch value)
		{
			_onlineMatch = value;
			_isAwaitingUsers = _onlineMatch.IsAwaitingUsers;
			_firstEnter = true;
		}
		
		private void SetCurrentListener(IGameDataListener value)
		{
			_currentListener = value;
		}
		
		/// <summary>
		/// Cancels any request still pending for the recorded listener and then forgets it.
		/// </summary>
		private void ExitWithHandler()
		{
			if(_currentListener != null)
			{
				_socialClient.CancelRequests(_currentListener);
				_currentListener = null;
			}
		}
		
		private void GetNewMoveEnter()
		{
			if(this.IsLogEnabled())
			{
				this.Log("NET_PLAY. MatchUpdaterFSM. GetNewMoveEnter() aka Start. EngineAPI.Instance.Moves.Count=" + Singleton<EngineAPI>.Instance.Moves.Count + ". IsMyTurn=" + _onlineMatch.IsMyTurn + ". ID=" + _onlineMatch.MatchID_Ext, LoggingCategory.NetworkPlay);
			}

			// A timer match still awaiting users skips the plays request. If the local user
			// started a resign, the resign is reported complete and the pass is done; otherwise
			// the match is fetched directly.
			if (_onlineMatch.IsTimerMode() && _onlineMatch.IsAwaitingUsers)
			{
				if (_onlineMatch.ResignInitiated)
				{
					Singleton<EngineSignals>.Instance.ResignMoveCompleted.Post(true);
					_doneSignal.Post();
				}
				else
				{
					_getMatchSignal.Post();
				}
			}
			else
			{
				// Plays are requested from the index after the engine's last move; for example,
				// with 12 moves in the engine the request starts at 13.
				int indexToRequest = Singleton<EngineAPI>.Instance.Moves.Count + 1;
				
				GetNewMoveHandler getMoveListener = new GetNewMoveHandler(this, _onlineMatch);
				_socialClient.GetGamePlays(getMoveListener, _onlineMatch.MatchID, indexToRequest);
				// Recorded so that leaving getNewMove cancels this request.
				SetCurrentListener(getMoveListener);
			}
		}
		
		private void GetMatchEnter()
		{
			if(this.IsLogEnabled())
			{
				this.Log("NET_PLAY. MatchUpdaterFSM. GetMatchEnter(). _isAwaitingUsers=" + _isAwaitingUsers + ". _onlineMatch.IsAwaitingUsers=" + _onlineMatch.IsAwaitingUsers + ". id=" + _onlineMatch.MatchID_Ext, LoggingCategory.NetworkPlay);
			}
			
			// we already have updated match (was updated by new Play)
			if(_isAwaitingUsers != _onlineMatch.IsAwaitingUsers)
			{
				// The awaiting state has already changed, so no fetch is needed. If this is the
				// open match, it is released and resumed: into the game scene while still awaiting
				// users, and on the main menu otherwise. The pass is then done.
				_isAwaitingUsers = _onlineMatch.IsAwaitingUsers;
				
				if (Singleton<MatchSessionManager>.Instance.CurrentMatch == _onlineMatch)
				{
					Singleton<MatchSessionManager>.Instance.CurrentMatchSession.ReleaseCurrentMatch();
					MatchSessionManager.MatchResumingProps mode = MatchSessionManager.MatchResumingProps.matchResumingGoToGameScene;
					if(!_isAwaitingUsers)
						mode = MatchSessionManager.MatchResumingProps.matchResumingStayMainMenu;
					
					Singleton<MatchSessionManager>.Instance.ResumeMatch(_onlineMatch, mode);
				}
				
				_doneSignal.Post();
			}
			else
			{
				GetMatchHandler getMatchListener = new GetMatchHandler(this, _onlineMatch);
				
				EngineAPI engine = Singleton<EngineAPI>.Instance;
				
				// MH-10893: [Crash] Game Crashes When Resigning with Low Score
				if (_onlineMatch.ResignInitiated && engine.IsMatchLoaded)
				{
					// While a resign started by the local user is the engine's current forfeit
					// move, the match is fetched directly with the v3 request, and that listener
					// is recorded for cancelling.
					Move move = engine.CurrentMove;
					if (move != null && move.Type == MoveType.forfeit)
					{
						_socialClient.GetScrabbleMatch_v3(getMatchListener, _onlineMatch.MatchID, "0");
						SetCurrentListener(getMatchListener);
						return;
					}
				}
				{
					// Otherwise the match list is refreshed with the update time and finished flag
					// from the plays reply. This listener is not recorded, so ExitWithHandler
					// finds nothing to cancel for it.
					Singleton<MatchSessionManager>.Instance.RefreshOnlineMatchesAfterGetPlays(getMatchListener, _lastPlaysUpdateTimeMs, _matchFinished);
				}
			}
		}
		
		private void GetMatchExit()
		{
			// Cleared on every exit from getMatch, so a flag set by a plays reply applies to a
			// single fetch only.
			_forceMatchUpdate = false;
			ExitWithHandler();
		}
		
		private void UpdateEngineEnter()
		{
			EngineAPI engine = Singleton<EngineAPI>.Instance;
			Move move = engine.CurrentMove;
			if(this.IsLogEnabled())
			{
				this.Log("NET_PLAY. UpdateEngineEnter. _moveType=" + _moveType + ". currentMove=" + ((move == null) ? "NULL" : move.ToString()), LoggingCategory.NetworkPlay);
			}
			
			// The owner is checked only for a valid move, and only when the engine has a current
			// move or the move is not a forfeit. A move by the local player while the engine has
			// no current move came from elsewhere, so it is not submitted, and a word play also
			// reports CurrentLocalUserPlayedOnOtherDevice. Every other case waits for the engine.
			if(_moveType != MoveType.invalidType && (move != null || _moveType != MoveType.forfeit))
			{
				string playerId = _userId;
				string localPlayerId = engine.CurrentLocalPlayerId;
				if(this.IsLogEnabled())
				{
					this.Log("NET_PLAY. UpdateEngineEnter. localPlayerId=" + localPlayerId + ". playerId=" + playerId, LoggingCategory.NetworkPlay);
				}
				
				if(localPlayerId == playerId && move == null)
				{
					if(_moveType == MoveType.play)
					{
						GameSignals gameSignals = Singleton<GameSignals>.Instance;
						gameSignals.CurrentLocalUserPlayedOnOtherDevice.Post(_onlineMatch);
						_doneSignal.Post();
					}
					else
					{
						_doneSignal.Post();
					}
					return;
				}
			}
			
			if(this.IsLogEnabled())
			{
				this.Log ("NET_PLAY. UpdateEngineEnter. Start UpdateEngineHandler", LoggingCategory.NetworkPlay);
			}
			
			// Waits frame by frame until the engine can take a move. UpdateEngineExit removes the
			// listener if the state is left first.
			_listener = new UpdateEngineHandler(this);
			_lifeCycle.AddListener(_listener);
		}
		
		private void UpdateEngineExit()
		{
			if(_listener != null)
			{
				_lifeCycle.RemoveListener(_listener);
				_listener = null;
			}
		}
		
		/// <summary>
		/// Called once by UpdateEngineHandler, after it has removed itself from the lifecycle.
		/// </summary>
		private void SubmitMove()
		{
			if(this.IsLogEnabled())
			{
				this.Log("NET_PLAY. MatchUpdaterFSM. SubmitMove()", LoggingCategory.NetworkPlay);
			}
			
			MayhemMatch mayhemMatch = _onlineMatch.MayhemMatch;
			EngineAPI engine = Singleton<EngineAPI>.Instance;
			
			string moveOwnerId = _userId;
			// The next player comes from the match's plays, not from the engine.
			string newCurrentPlayerId = mayhemMatch.CurrentPlayerBasedOnPlays;
			
			engine.SubmitValidMove(_moveType, _playDataList, moveOwnerId, newCurrentPlayerId);
			
			if(engine.IsValidatingMove)
			{
				EngineSignals engineSignals = Singleton<EngineSignals>.Instance;
				engineSignals.MoveValid.Send();
			}
			
			// If the engine has no current move but holds more moves than the match properties,
			// its last move is taken as the one just completed. For example, 10 property moves
			// against 11 engine moves picks the eleventh.
			Move completedMove = engine.CurrentMove;
			if(completedMove == null && _onlineMatch.Properties.Moves.Count < engine.Moves.Count)
			{
				completedMove = ListExtensions.Last<Move>(engine.Moves);
			}
			
			// http match play
			// any new move, if we don't include it in MatchProperties, we will get crash on validation (equals check is false)
			if(completedMove != null)
			{
				_onlineMatch.AddMove(completedMove);
			}
			
			// resort matches when needed
			bool playedAgainstSelf = (newCurrentPlayerId == _socialClient.LoggedUser.ID);
			if (!_onlineMatch.IsCompleted || playedAgainstSelf)
			{
				Singleton<MatchSessionManager>.Instance.SortMatch(_onlineMatch, true);
			}
			else
			{
				// When a match completes, we need to resort the matches.  Just reload them to make this easy.
				Singleton<MatchSessionManager>.Instance.ReLoadOnlineMatches(false);
			}
			
			_doneSignal.Post();
		}
		
		/// <summary>
		/// Reports success, clears the per-move data and stops the machine.
		/// </summary>
		private void DoneEnter()
		{
			if(this.IsLogEnabled())
			{
				this.Log("NET_PLAY. MatchUpdaterFSM. DoneEnter()", LoggingCategory.NetworkPlay);
			}
			
			Singleton<NetworkErrorsStateSignals>.Instance.NetworkMayhemMatchUpdateDone.Post();
			
			ClearData();
			Stop();
		}
		
		/// <summary>
		/// Uses the same cleanup as done but reports failure instead.
		/// </summary>
		private void FailedEnter()
		{
			if(this.IsLogEnabled())
			{
				this.Log("NET_PLAY. MatchUpdaterFSM. FailedEnter()", LoggingCategory.NetworkPlay);
			}

			Singleton<NetworkErrorsStateSignals>.Instance.NetworkMayhemMatchUpdateFailed.Post();
			
			ClearData();
			Stop();
		}
		
		/// <summary>
		/// Resets only the per-move data. Match-level fields such as the awaiting state, the plays
		/// update time and the finished flag carry over into the next pass.
		/// </summary>
		private void ClearData()
		{
			_playDataList.Clear();
			_userId = null;
			_moveType = MoveType.invalidType;
		}
	}
}
