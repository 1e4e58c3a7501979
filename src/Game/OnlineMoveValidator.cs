/*
 * Checks a player's move locally against the dictionary rules, then submits it to the game server
 * through the social client and turns the server's reply into engine signals. ValidateMove checks
 * the words of play moves. If a match update is in progress, it parks the move in
 * _currentPendingMove and polls every 0.1 seconds until the update ends; otherwise it submits at
 * once through SafeMoveValidation. SafeMoveValidation records the move in _lastMove, which the
 * request callbacks read when they report success or failure. Each of the three callbacks ends by
 * posting OnlineMoveProcessStopped and resetting _lastMove to an empty invalid-type move.
 */
using System;
using System.Collections.Generic;
using Elements;
using cyteria.bellevo.framework;
using Engine;
using Network;
using UnityEngine;

namespace Game{
	public class OnlineMoveValidator : IGameDataListener, IMoveValidator, ILoggable
	{
		
		/// <summary>
		/// _lastMove starts as an empty invalid-type move rather than null, so the callbacks have a
		/// move to read. The cancel-resign listener registered here is removed again in Shutdown.
		/// </summary>
		public OnlineMoveValidator(MayhemSocialClient client)
		{
			_client = client;
			_lastMove = Move.CreateEmpty (MoveType.invalidType);
			Singleton<EngineSignals>.Instance.CancelResignMove.AddListener (OnCancelResignMove);
		}

		/// <summary>
		/// Call when this validator is discarded. It unhooks the cancel-resign listener added in
		/// the constructor and cancels the requests this instance has registered with the client.
		/// </summary>
		public void Shutdown()
		{
			Singleton<EngineSignals>.Instance.CancelResignMove.RemoveListener (OnCancelResignMove);
			_client.CancelRequests (this);
		}


		/// <summary>
		/// Handles a withdrawn resign by dropping this validator's outstanding server requests,
		/// then sends MoveValid locally.
		/// </summary>
		void OnCancelResignMove()
		{
			//server stuff
			_client.CancelRequests (this);
			//client stuff
			Singleton<EngineSignals>.Instance.MoveValid.Send ();
		}



		#region IMoveValidator implementation

		/// <summary>
		/// Only play moves are checked locally. The rules build the words the move forms, and if
		/// any are invalid they go out on the validation error and word-not-in-dictionary signals
		/// and nothing is sent to the server. Other move types, and play moves with no invalid
		/// words, post LocalMoveValidationComplete before the server request.
		/// </summary>
		public void ValidateMove (Move move, Rules rules)
		{
			if (move.Type == MoveType.play) {
				List<ScrabbleWord> words = new List<ScrabbleWord> ();

				rules.CreateWordsFromPlayMove (words, move, null);


				List<ScrabbleWord> invalidWords = new List<ScrabbleWord> ();
				rules.GetInvalidWords (ref invalidWords, words);
				
				if(invalidWords.Count>0){
					Singleton<EngineSignals>.Instance.GeneralValidationError.Post();
					Singleton<EngineSignals>.Instance.WordNotInDictionary.Post(invalidWords);
					return;
				}

			}
			//local move is ok - go ahead
			Singleton<EngineSignals>.Instance.LocalMoveValidationComplete.Post ();

			//Actual server request
			if (MatchSessionManager.Instance.IsUpdateInProgress) {
				
				this.Log("NET_PLAY. OnlineMoveValidator. ValidateMove. BUT updating IsInProgress. Pending...", LoggingCategory.NetworkPlay);
				
				// Only the first pending move starts the 0.1 s poll. A move that arrives while
				// another waits replaces it, so only the latest one is submitted and no second
				// poll loop starts.
				bool alreadyWaiting = _currentPendingMove != null;
				_currentPendingMove = move;
				if (!alreadyWaiting) {
					CoroutineCreator.Instance.DelayAction(WaitingForFinishingUpdate, 0.1f);
				}
			}
			else
			{
				SafeMoveValidation(move);
			}
		}	

		#endregion
		
		
		/// <summary>
		/// Reschedules itself every 0.1 seconds while the match update runs. Once the update ends,
		/// it submits the pending move and clears the slot so the next ValidateMove can start a new
		/// poll.
		/// </summary>
		void WaitingForFinishingUpdate()
		{
			if (MatchSessionManager.Instance.IsUpdateInProgress) {
				CoroutineCreator.Instance.DelayAction(WaitingForFinishingUpdate, 0.1f);
				return;
			}
			SafeMoveValidation(_currentPendingMove);
			_currentPendingMove = null;
		}

		/// <summary>
		/// Posts OnlineMoveProcessStarted and stores the move in _lastMove before posting it,
		/// because the reply callbacks and MoveFailed read _lastMove to know which move the reply
		/// belongs to. Each handled move type maps to one client post call with this instance as
		/// listener; any other type is only logged as an assertion.
		/// </summary>
		private void SafeMoveValidation(Move move)
		{
            this.Log("NET_PLAY. SafeMoveValidation. ValidateMove", LoggingCategory.NetworkPlay);            
			
			
			Singleton<GameSignals>.Instance.OnlineMoveProcessStarted.Send();

			_lastMove = move;

			switch (_lastMove.Type) {
			case MoveType.play:
				
				_client.PostPlayWord (this, move.PlayDataList);
					
				break;
			case MoveType.firstType://pass
				
				_client.PostPlayPass (this);
					
				break;
			case MoveType.nudge:
			// The server answers a nudge with a forced forfeit (NUDGED_FORFEIT) in a timer match.
			case MoveType.nudge_forfeit:
				
				_client.PostPlayNudge (this);
					
				break;
			case MoveType.exchange:
				
				_client.PostPlayExchange (this, move.PlayDataList);
				
				break;
			case MoveType.forfeit:
				
				_client.PostPlayForfeit (this);
					
				break;
			default:
                this.LogAssert("OnlineMoveValidator::ValidateMove() - Move not implemented !!");
				
				break;
			}	
		}

		#region IGameDataListener implementation
		
		/// <summary>
		/// Only MAYHEM_POST_PLAY replies are handled. A reply without error data counts as
		/// accepted; a reply with error data goes to MoveFailed.
		/// </summary>
		public virtual void OnRequestSucceed (RequestType requestType, HTTPGameData gameData)
		{
			EngineAPI engine = Singleton<EngineAPI>.Instance;
			
			
			switch (requestType) {
				
			case RequestType.MAYHEM_POST_PLAY:
				
				HTTPMayhemErrorData errorData = gameData.GetMayhemError();
				
                this.Log("NET_PLAY. MAYHEM_POST_PLAY.OnRequestSucceed. errorData=" + errorData, LoggingCategory.NetworkPlay);
				
				if (errorData == null) {
					
					HTTPMayhemPostPlayData postPlayData = gameData as HTTPMayhemPostPlayData;

					Singleton<EngineSignals>.Instance.OnlineMoveValidationAccepted.Post ();

					MoveType moveType = _lastMove.Type;

					// For a forfeit, the match is first forfeited locally whenever it allows
					// deletion. A playId of -1 in the reply means the game is over: the
					// resign-turbo end condition is set, the forfeit is submitted for the local
					// player with id "-1", and MoveValid is sent if the engine is still validating
					// a move.
					if( moveType == MoveType.forfeit && postPlayData != null ) {

						bool bGameOver = ( postPlayData.playId == -1 );

						ScrabbleMatch currentScrabbleMatch = Singleton<MatchSessionManager>.Instance.CurrentMatch;
						
						if( currentScrabbleMatch.IsDeleteMatchAvailable ) {
							
							//local and server stuff
							Singleton<MatchSessionManager>.Instance.OnMatchForfeited( currentScrabbleMatch );
						}

						if( bGameOver ) {
							
							//acknowledge resign turbo to turn controller
							engine.SetEndGameCondition( EndGameCondition.resignTurbo );
							
							engine.SubmitValidMove( moveType, null, engine.CurrentLocalPlayerId, "-1" );
							
							
							if (engine.IsValidatingMove) {
								
								Singleton<EngineSignals>.Instance.MoveValid.Send ();
								
							}
						}
					}
				} else {
					MoveFailed (errorData);
				}
				
				break;
        default:
                this.LogAssert("OnlineMatchCreator received a network message which can't be handled.");
					break;
			}
			
			
			// Reached for every request type, including error replies and unhandled types. The
			// stopped signal follows the started signal from SafeMoveValidation, and _lastMove is
			// cleared for the next move.
			Singleton<GameSignals>.Instance.OnlineMoveProcessStopped.Post ();
			_lastMove = Move.CreateEmpty (MoveType.invalidType);
		}
		
		/// <summary>
		/// A transport failure and a cancellation (next method) are reported the same way. The move
		/// in _lastMove goes out with ValidationAbortedOnRequestFailed, a network error is posted,
		/// and the process is marked stopped.
		/// </summary>
		public virtual void OnRequestFailed (RequestType requestType, TransmissionErrorCode code)
		{
			
			this.Log("NET_PLAY. OnRequestFailed. requestType=" + requestType.ToString(), LoggingCategory.NetworkPlay);
			
			Singleton<EngineSignals>.Instance.ValidationAbortedOnRequestFailed.Send (_lastMove);
			Singleton<NetworkErrorsSignals>.Instance.NetworkMayhemPostPlayNetworkError.Post ();
			Singleton<GameSignals>.Instance.OnlineMoveProcessStopped.Post ();
			_lastMove = Move.CreateEmpty (MoveType.invalidType);
		}
		
		
		
		public virtual void OnRequestCancelled (RequestType requestType)
		{
			this.Log("NET_PLAY. OnRequestCancelled. requestType=" + requestType.ToString(), LoggingCategory.NetworkPlay);
			
			Singleton<EngineSignals>.Instance.ValidationAbortedOnRequestFailed.Send (_lastMove);
			Singleton<NetworkErrorsSignals>.Instance.NetworkMayhemPostPlayNetworkError.Post ();
			
			Singleton<GameSignals>.Instance.OnlineMoveProcessStopped.Post ();
			_lastMove = Move.CreateEmpty (MoveType.invalidType);
		}
		
		#endregion
		
		
		
		#region PRIVATE METHODS
		
		/// <summary>
		/// Sorts server error data into outcomes. An invalid-value error on play data is a
		/// dictionary error shown on the words the server named, a tile placement error, or a
		/// generic abort; any other invalid-value error aborts. The remaining errors cover a bag
		/// too small to exchange, a nudge made after a move, a finished match, and any other server
		/// error. Branches that leave _lastMove set are still reset by OnRequestSucceed afterwards.
		/// </summary>
		private void MoveFailed (HTTPMayhemErrorData errorData)
		{
			this.Log("NET_PLAY. MoveFailed. errorData. Type=" + errorData.Type + ". Field=" + errorData.Field, LoggingCategory.NetworkPlay);
			
			EngineAPI engine = Singleton<EngineAPI>.Instance;


			if (NetworkUtils.IsInvalidValueError (errorData)) {
				//check invalid field entries
				if (NetworkUtils.IsPlayDataFieldError (errorData)) {
					
					//case dictionary validation error
					if (NetworkUtils.IsWordNotInDictionaryError (errorData)) {
						
						
						//add words into move for showing dictionary errors 
						engine.AddWordsToMove( _lastMove, null );//all words are added into move
						
						
						// The server lists the rejected words separated by ';'. Each word built
						// for _lastMove is kept if its text equals one listed word: "CAT;DOG"
						// keeps the move's CAT and DOG words in move order. The inner break stops
						// one move word from being added twice.
						string wordString = errorData.Words;
						string[] words = wordString.Split (new char[]{ ';' });
						
						List<ScrabbleWord> currentWords = new List<ScrabbleWord> ();
						
						foreach (ScrabbleWord item in _lastMove) {
							
							string word = item.ToString ();
							
							foreach (string originalWord in words) {
								if (word == originalWord) {
									currentWords.Add (item);
									break;
								}
							}
						}


						Singleton<EngineSignals>.Instance.GeneralValidationError.Post ();
						Singleton<EngineSignals>.Instance.WordNotInDictionary.Send(currentWords);
						
					} else {
						

						//case play data not valid

						//case tile location error
						if( NetworkUtils.IsTilesNotPlacedProperlyError(errorData) ) {
							
							this.LogAssert("Received play failed TILES_NOT_PLACED_PROPERLY: This error should have been handled locally.");
							
							
							Singleton<EngineSignals>.Instance.TilesMustTouchExistingTile.Send();
							
							//the error dialog has to be caused by the move validation message, no connection to MOD is necessary
						} else {
   
							
							Singleton<EngineSignals>.Instance.ValidationAbortedOnRequestFailed.Send (_lastMove);
							Singleton<NetworkErrorsSignals>.Instance.NetworkMayhemPostPlayNetworkError.Post ();
							
							_lastMove = Move.CreateEmpty (MoveType.invalidType);
							
						}
					}
				} else {
					Singleton<EngineSignals>.Instance.ValidationAbortedOnRequestFailed.Send (_lastMove);
					Singleton<NetworkErrorsSignals>.Instance.NetworkMayhemPostPlayNetworkError.Post ();
					
					_lastMove = Move.CreateEmpty (MoveType.invalidType);
				}
			} else {
				if (NetworkUtils.IsTileSwapFailBagTooSmallError (errorData)) {
					
					Singleton<EngineSignals>.Instance.NotEnoughTilesInBagToExchange.Send ();
					
					//the error dialog has to be caused by the move validation message, no connection to MOD is necessary
				} else if (NetworkUtils.IsNudgeWasMadeAfterMoveError (errorData)) {
					
					Singleton<EngineSignals>.Instance.NudgeWasMadeAfterMoveError.Post ();
					
					_lastMove = Move.CreateEmpty (MoveType.invalidType);
				} else if (NetworkUtils.IsMatchAlreadyOverError (errorData)) {//MATCH_ALREADY_OVER
					
					// Unlike the generic branch, a finished match posts MatchAlreadyOverError
					// instead of the network error signal.
					Singleton<EngineSignals>.Instance.ValidationAbortedOnRequestFailed.Send (_lastMove);
					
					Singleton<EngineSignals>.Instance.MatchAlreadyOverError.Post ();
					_lastMove = Move.CreateEmpty (MoveType.invalidType);
				} else {
                    
                    //the server time expired, or the match was deleted, ... any server error.
					Singleton<EngineSignals>.Instance.ValidationAbortedOnRequestFailed.Send (_lastMove);
					Singleton<NetworkErrorsSignals>.Instance.NetworkMayhemPostPlayNetworkError.Post ();
					
					_lastMove = Move.CreateEmpty (MoveType.invalidType);
				}
			}
		}
		
		#endregion
		
		
		private MayhemSocialClient _client;
		
		private Move _lastMove;
		
		private Move _currentPendingMove;
		
	}
}
