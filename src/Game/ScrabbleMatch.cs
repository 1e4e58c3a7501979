/*
 * Abstract base for one game session that holds the match properties, the user list and the last
 * update time, and ties them to the engine. Load passes the properties to the engine and
 * subscribes handlers to engine signals. Unload releases the engine match and removes those same
 * handlers, so each Load needs a matching Unload. When engine events fire, the handlers copy
 * player scores from the engine by index, save the match after stored moves, rack refills and tile
 * reorders, and update stats. Derived classes supply saving, stats and the IDs. The move and
 * setter methods check the properties for null, so they do nothing after Shutdown.
 */
using Engine;
using cyteria.bellevo.framework;
using Game.Extensions;
using JetBrains.Annotations;
using Network;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using Utils;

namespace Game
{
	/// <summary>
	/// Represents a game session.
	/// Defines rule, number of players and turn order.
	/// </summary>
	public abstract class ScrabbleMatch : ILoggable
	{
	/// <summary>
	/// Shared by all instances and increased in the constructor, so the first match gets debug
	/// number 1, the next 2, and so on.
	/// </summary>
	private static	int _staticCounter = 0;

	/// <summary>
	/// Orders matches by time since their last update, so by default the most recently updated
	/// match comes first. Ties are broken by MatchID read as a number, and reverse flips both
	/// orders.
	/// </summary>
	public class ChronologicalMatchSort : IComparer<ScrabbleMatch>
		{
			private bool _reverse;

			public ChronologicalMatchSort(bool reverse = false)
			{
				this._reverse = reverse;
			}

			public int Compare(ScrabbleMatch x, ScrabbleMatch y)
			{
				// Each delta is measured against the current UTC clock, so a match updated 5 s ago
				// sorts before one updated 60 s ago when not reversed.
				double thisOlderMatchTime = x.LastUpdateTimeDelta.TotalMilliseconds;
				double thatOlderMatchTime = y.LastUpdateTimeDelta.TotalMilliseconds;
				int retVal = 0;

				if (thisOlderMatchTime == thatOlderMatchTime)
				{
					long thisOlderMatchID = 0;
					long thatOlderMatchID = 0;
					// The tie-break needs both IDs to parse as long; if either fails the pair
					// counts as equal. Because of the short-circuit, x is parsed only after y
					// succeeds.
					if (!long.TryParse(y.MatchID, out thatOlderMatchID) || !long.TryParse(x.MatchID, out thisOlderMatchID))
						return retVal;

					// Reversing swaps the operands, so IDs 10 and 20 give 10 first normally and 20
					// first when reversed.
					if (this._reverse)
						retVal = thatOlderMatchID.CompareTo(thisOlderMatchID);
					else
						retVal = thisOlderMatchID.CompareTo(thatOlderMatchID);
				}
				else if (this._reverse)
					retVal = thatOlderMatchTime.CompareTo(thisOlderMatchTime);
				else
					retVal = thisOlderMatchTime.CompareTo(thatOlderMatchTime);

				return retVal;
			}
		}

		protected MatchMode _sessionType = MatchMode.gameModeInvalid;
		protected MatchProperties _matchProperties = null;
		protected List<ScrabbleUser> _userVector = new List<ScrabbleUser>();
		/// <summary>
		/// Read-only wrapper created once over _userVector; it is a live view, so later adds and
		/// removes show through it without rebuilding.
		/// </summary>
		protected ReadOnlyCollection<ScrabbleUser> _userVectorReadOnly = null;

		/// <summary>
		/// Read through LastUpdateTime; LastUpdateTimeDelta subtracts its ticks from
		/// DateTime.UtcNow ticks, so the value is used as an absolute UTC time in tick form. It
		/// starts at zero.
		/// </summary>
		private TimeSpan _lastUpdateTimeDate = new TimeSpan(0);

		/// <summary>
		/// Set by GameEndDataCompleted and cleared by Unload.
		/// </summary>
		protected bool _isCompleted = false;

		private int _debugID;

		/// <summary>
		/// Without properties the session type is forced to invalid, whatever mode was passed in.
		/// </summary>
		public ScrabbleMatch(MatchProperties props, MatchMode sessionType)
		{
			_debugID = ++_staticCounter;
			_sessionType = (null != props) ? sessionType : MatchMode.gameModeInvalid;
			_matchProperties = props;
			_isCompleted = false;
			MatchAIController = null;
			_userVectorReadOnly = _userVector.AsReadOnly();
		}

		//------------------------------------------------------------------------------
		// Abstract Methods
		//------------------------------------------------------------------------------
		public abstract bool IsNudgeAvailable { get; }
		public abstract bool IsNudgeForceForfeitAvailable { get; }
		public abstract bool IsDeleteMatchAvailable { get; }
		public abstract bool IsFriendsGame { get; }
		public abstract EndGameCondition EndGameCondition { get; }
		public abstract string MatchID { get; }
		public abstract string MatchID_Ext { get; }

		public abstract bool IsValid { get; }

		public AIController MatchAIController { get; set; }

		public virtual bool AreAdsDisabled
		{
			get { return _matchProperties.AdsDisabled; }
		}

		/// <summary>
		/// Users are cleared before the properties shut down. A second call skips the properties
		/// block but still shuts down the AI controller and posts the deletion signal again.
		/// </summary>
		public virtual void Shutdown()
		{
			if (null != _matchProperties)
			{
				ClearUsers();
				_matchProperties.Shutdown();
				_matchProperties = null;
			}

			if (null != this.MatchAIController)
				this.MatchAIController.Shutdown();

			_sessionType = MatchMode.gameModeInvalid;

			//post the signal match deleted
			GameSignals.Instance.OnScrabbleMatchDeleted.Send(this);
		}

		/// <summary>
		/// Copies users through the virtual CopyUser, then properties, session type and update
		/// time; _matchProperties must be non-null. The force flag is passed only when this match
		/// is an OnlineMatch with ThereWasForceUpdate. The timer is copied only when the match is
		/// online, copyTimer is set and this match is in timer mode.
		/// </summary>
		public virtual void Copy(ScrabbleMatch match, bool copyTimer = false)
		{
			OnlineMatch thisOnlineMatch = this as OnlineMatch;

			CopyUser(match);
			_matchProperties.CopyFrom(match._matchProperties, thisOnlineMatch != null && thisOnlineMatch.ThereWasForceUpdate);
			_sessionType = match._sessionType;
			_lastUpdateTimeDate = new TimeSpan(match._lastUpdateTimeDate.Ticks);

			if (IsOnline && copyTimer)
			{
				OnlineMatch matchToCopy = match as OnlineMatch;
				if (thisOnlineMatch.IsTimerMode())
				{
					thisOnlineMatch.SetTimeRemaining(matchToCopy.GetTimeRemaining());
				}
			}
		}

		public bool HasNewPlays { get; set; }

		/// <summary>
		/// The end condition is written before CreateMatch so the engine gets it with the
		/// properties, and UpdateUsers runs afterwards so scores come from the newly created engine
		/// match.
		/// </summary>
		public virtual void Load()
		{
			_matchProperties.EndGameCondition = EndGameCondition;
			Engine.EngineAPI.Instance.CreateMatch(_matchProperties);
			UpdateUsers();

			var eventNotifier = Engine.EngineSignals.Instance;
			eventNotifier.MoveStored.AddListener(MoveStored);
			eventNotifier.GameEndUpdateCompleted.AddListener(GameEndUpdateCompleted);
			eventNotifier.GameEndDataCompleted.AddListener(GameEndDataCompleted);
			eventNotifier.ChangeTurnAnimCompleted.AddListener(ChangeTurnAnimCompleted);
			eventNotifier.RefreshTilesOrder.AddListener(RefreshTilesOrder);
			eventNotifier.FillRackCompleted.AddListener(RackFilled);
		}

		/// <summary>
		/// Copies the engine scores into the users first, then saves.
		/// </summary>
		private void MoveStored()
		{
			UpdateUsers();
			SaveMatch();
		}

		private void RackFilled(int tilesDrawn)
		{
			// The move was saved before the rack was refilled from the bag; saving again keeps
			// the tiles drawn, so a resumed match does not draw them anew.
			SaveMatch();
		}

		/// <summary>
		/// Runs when the engine finishes its end-of-game update; it refreshes scores before any
		/// stats are computed.
		/// </summary>
		private void GameEndUpdateCompleted()
		{
			UpdateUsers();
			// The move that ended the game has no turn change after it, so it is counted here.
			UpdateMoveStats();
			UpdateGameStats();

			// Post the signals after the stats are updated.
			GameSignals.Instance.MatchFinalScoreIsUpdated.Post(this);
		}

		/// <summary>
		/// The completed flag stays true until Unload clears it.
		/// </summary>
		private void GameEndDataCompleted(EndGameCondition egc)
		{
			_isCompleted = true;
		}

		/// <summary>
		/// Counts move stats at each turn change; the final move has no turn change, so
		/// GameEndUpdateCompleted counts it.
		/// </summary>
		private void ChangeTurnAnimCompleted()
		{
			this.UpdateMoveStats();
		}

		/// <summary>
		/// Nulls are removed from the caller's list, which is changed in place, but only when this
		/// is the current match. For the current match, RiverManager is told only when the newest
		/// incoming move belongs to the local user and its id is above the current match's last
		/// move. That check runs before the batch is stored, so LastMove still holds the earlier
		/// move. With no last move the sentinel -2 lets any id from -1 up through; with a last id
		/// of 7, a new id 8 notifies and id 7 does not.
		/// </summary>
		public void AddMoves(List<Move> moves)
		{
			//Checks if we received a new play for current match and not loading or resetting
			if (Singleton<MatchSessionManager>.Instance.CurrentMatch != null && this.MatchID == Singleton<MatchSessionManager>.Instance.CurrentMatch.MatchID)
			{
				Move lastMove = Singleton<MatchSessionManager>.Instance.CurrentMatch.LastMove;
				moves.RemoveAll(m => m == null);
				Move newMove = moves.Count > 0 ? moves.Last() : null;
				ScrabbleUser localScrabbleUser = Singleton<MatchSessionManager>.Instance.CurrentMatch.LocalUser;
				if (localScrabbleUser != null && newMove != null &&
					localScrabbleUser.PlayerId == newMove.PlayerId)
				{
					int lastMoveID = (null != lastMove) ? lastMove.MoveId : -2;
					if (lastMoveID < newMove.MoveId)
					{
                        RiverManager.Instance.OnMoveDone(newMove);
					}
				}
			}

			// Outside the current-match branch, null entries are not removed and reach AddMove as
			// they are.
			if (null != _matchProperties)
			{
				foreach (Move move in moves)
				{
					_matchProperties.AddMove(move);
				}
			}

		}

		/// <summary>
		/// Unlike AddMoves, the move is stored before the check, and there is no comparison of move
		/// ids. Every local move for the current match therefore notifies RiverManager.
		/// </summary>
		public void AddMove(Move move)
		{
			if (null != _matchProperties)
			{
				_matchProperties.AddMove(move);
			}

			//Checks if we received a new play for current match and not when loading or reseting
			if (Singleton<MatchSessionManager>.Instance.CurrentMatch != null &&
				this.MatchID == Singleton<MatchSessionManager>.Instance.CurrentMatch.MatchID)
			{
				string localPlayerId = Singleton<MatchSessionManager>.Instance.CurrentMatch.LocalUser.PlayerId;
				if (move != null && localPlayerId == move.PlayerId)
				{
					RiverManager.Instance.OnMoveDone(move);
				}
			}
		}

		public void AddRackTiles(List<int> tileIDs)
		{
			if (null != _matchProperties)
			{
				_matchProperties.AddRackTiles(tileIDs);
			}
		}

		/// <summary>
		/// Handler for the engine's tile reorder signal; it saves only when properties still exist.
		/// </summary>
		private void RefreshTilesOrder(List<int> tileIDs)
		{
			if (null != _matchProperties)
			{
				_matchProperties.RefreshTilesOrder(tileIDs);
				SaveMatch();
			}
		}

		public void BestWordIsUsed()
		{
			this.SaveMatch();
		}

		/// <summary>
		/// Removes the same handlers Load added; _isCompleted is reset, so a reloaded match starts
		/// as not completed.
		/// </summary>
		public virtual void Unload()
		{
			 Engine.EngineAPI.Instance.ReleaseMatch();
			_isCompleted = false;

			var eventNotifier = Engine.EngineSignals.Instance;
			eventNotifier.MoveStored.RemoveListener(MoveStored);
			eventNotifier.GameEndUpdateCompleted.RemoveListener(GameEndUpdateCompleted);
			eventNotifier.GameEndDataCompleted.RemoveListener(GameEndDataCompleted);
			eventNotifier.ChangeTurnAnimCompleted.RemoveListener(ChangeTurnAnimCompleted);
			eventNotifier.RefreshTilesOrder.RemoveListener(RefreshTilesOrder);
			eventNotifier.FillRackCompleted.RemoveListener(RackFilled);
		}

		public abstract void SaveMatch();

		public virtual TimeSpan LastUpdateTime
		{
			get { return _lastUpdateTimeDate; }
		}

		protected abstract void UpdateMoveStats();
		protected abstract void UpdateGameStats();

		/// <summary>
		/// Current UTC ticks minus the last update ticks; with the default zero update time the
		/// delta is the full UtcNow tick count, so such a match sorts as the oldest.
		/// </summary>
		public TimeSpan LastUpdateTimeDelta
		{
			get { return new TimeSpan(DateTime.UtcNow.Ticks - LastUpdateTime.Ticks); }
		}

		/// <summary>
		/// Returns null when the properties are gone or no moves are stored.
		/// </summary>
		public virtual Move LastMove
		{
			get
			{
				if (null != _matchProperties)
				{
					IList<Move> moves = _matchProperties.Moves;
					int moveCount = moves.Count;
					if (moveCount > 0)
					{
						// Move list needs to be ordered in chronological order for following to work
						return moves[moveCount - 1];
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Registers the player in the properties with an empty name.
		/// </summary>
		public void AddEnginePlayer(string playerId, PlayerType playerType)
		{
			if (null != _matchProperties)
			{
				_matchProperties.AddPlayer(playerId, playerType, string.Empty);
			}
		}

		public void SetCurrentEnginePlayer(string playerId)
		{
			if (null != _matchProperties)
			{
				_matchProperties.CurrentPlayerId = playerId;
			}
		}

		public void ClearEnginePlayers()
		{
			if (null != _matchProperties)
			{
				_matchProperties.ClearPlayersDictionaryAndNames();
			}
		}

		public void SetRackFiller(IRackFiller rackFiller)
		{
			if (null != _matchProperties)
			{
				_matchProperties.RackFiller = rackFiller;
			}
		}

		public void SetMoveValidator(IMoveValidator moveValidator)
		{
			if (null != _matchProperties)
			{
				_matchProperties.MoveValidator = moveValidator;
			}
		}

		public void SetFinalScoreCalculator(IFinalScoreCalculator finalScoreCalculator)
		{
			if (null != _matchProperties)
			{
				_matchProperties.FinalScoreCalculator = finalScoreCalculator;
			}
		}

		//------------------------------------------------------------------------------
		// Game User
		//------------------------------------------------------------------------------
		virtual public void AddUser(ScrabbleUser user)
		{
			_userVector.Add(user);
		}

		public ReadOnlyCollection<ScrabbleUser> Users
		{
			get
			{
				return _userVectorReadOnly;
			}
		}

		public int UsersCount
		{
			get
			{
				return _userVector.Count;
			}
		}

		/// <summary>
		/// True in CPU mode with more than two users, for example one local player against two CPU
		/// players.
		/// </summary>
		public bool IsMultipleCPU
		{
			get
			{
				return SessionType == MatchMode.gameModeCPU && UsersCount > 2;
			}
		}

		/// <summary>
		/// Returns the first local user in list order; if there is none it logs an error and
		/// returns null.
		/// </summary>
		public ScrabbleUser LocalUser
		{
			get
			{
                for (int i = 0; i < Users.Count; ++i)
				{
					ScrabbleUser user = Users[i];
					if (user.PlayerType == PlayerType.playerTypeLocal)
						return user;
				}

				if (LogExtensions.IsLogEnabled(this))
				{
					LogExtensions.LogError(this, "ScrabbleMatch MUST contains a local user");
				}

				return null;
			}
		}

		/// <summary>
		/// Assumes the list order matches the engine's player order; an engine index outside the
		/// list throws ArgumentOutOfRangeException.
		/// </summary>
		public ScrabbleUser CurrentUser
		{
			get
			{
				int userIndex = EngineAPI.Instance.CurrentPlayerIndex;
				return _userVector[userIndex];
			}
		}

		/// <summary>
		/// string.Compare with two arguments compares by the current culture; a null userId matches
		/// a user whose PlayerId is null.
		/// </summary>
		public ScrabbleUser GetUser(string userId)
		{
			ScrabbleUser user = FindUser((ScrabbleUser x) => { return (0 == string.Compare(userId, x.PlayerId)); });
			return user;
		}

		public ScrabbleUser FindUser(Predicate<ScrabbleUser> predicate)
		{
			foreach (ScrabbleUser user in _userVector)
			{
				if (predicate(user))
					return user;
			}

			return null;
		}

		public ScrabbleUser GetUserByIndex(int userIndex)
		{
			return _userVector[userIndex];
		}

		public bool IsLocalUser(int userIndex)
		{
			return _userVector[userIndex].PlayerType == PlayerType.playerTypeLocal;
		}

		public bool IsCurrentUserLocal
		{
			get
			{
				return CurrentUser.PlayerType == PlayerType.playerTypeLocal;
			}
		}

		/// <summary>
		/// Does nothing in this class; Copy calls it first, so a derived override decides how users
		/// are copied.
		/// </summary>
		virtual public void CopyUser(ScrabbleMatch rhs)
		{
		}

		/// <summary>
		/// Removes users from the end and shuts each one down, which nulls its player data. Old
		/// references then report IsValid false and must not read their scores.
		/// </summary>
		public void ClearUsers()
		{
			while (!_userVector.Empty())
			{
				ScrabbleUser lastUser = _userVector.Last();

				_userVector.Remove(lastUser);
				lastUser.Shutdown();
			}
		}

		public void ClearMoves()
		{
			if (null != _matchProperties)
			{
				_matchProperties.ClearMoves();
			}
		}

		public void ClearRacks()
		{
			if (null != _matchProperties)
			{
				_matchProperties.ClearRacks();
			}
		}

		public MatchProperties Properties
		{
			get
			{
				return _matchProperties;
			}
		}

		public MatchMode SessionType
		{
			get
			{
				return _sessionType;
			}
		}

		public void SetTeacherEnabled(bool enable)
		{
			if (null != _matchProperties)
			{
				_matchProperties.IsTeacherEnabled = enable;
			}
		}

		public bool IsOnline
		{
			get
			{
				return ScrabbleUtils.IsOnlineMatchMode(_sessionType);
			}
		}

		public virtual bool IsCompleted
		{
			get
			{
				return _isCompleted;
			}
		}

		/// <summary>
		/// List index i takes the engine's score for player index i, so the two orders must agree;
		/// a null score info leaves that user unchanged.
		/// </summary>
		private void UpdateUsers()
		{
			EngineAPI engineAPI = EngineAPI.Instance;
			for (int playerIndex = 0; playerIndex < _userVector.Count; ++playerIndex)
			{
				_userVector[playerIndex].Update(engineAPI.GetPlayerScoreByIndex(playerIndex));
			}
		}
	}
}
