/*
 * Static queries over the engine's move list and the current match session: last moves, best-word
 * checks, player ranking and opponents. Move queries walk EngineAPI.Moves from newest to oldest.
 * Session queries go through currentMatchSession and return an empty list, null or false when
 * there is no session or match. GetPlayersRanking sorts the users with SortFinalScoreDescending
 * and then UpdateUsersRank puts ranks in the pair values, which IsLocalPlayerLeader and IsTieGame
 * then read.
 */
using Engine;
using cyteria.bellevo.framework;
using Network;
using JetBrains.Annotations;
using System.Collections.Generic;
using Utils;

namespace Game
{
	public static class ScrabblePlayerHelper
	{
		/// <summary>
		/// IsTieGame uses this both as the minimum list size and as the loop bound, so only the
		/// first two entries are compared.
		/// </summary>
		private const int MIN_PLAYER_COUNT = 2;

		/// <summary>
		/// Returns null when no engine match is loaded or it has no moves.
		/// </summary>
		public static Move GetLastMove()
		{
			EngineAPI engineAPI = EngineAPI.Instance;

			if (engineAPI.IsMatchLoaded)
			{
				List<Move> moves = engineAPI.Moves;
				if (moves != null && moves.Count > 0)
				{
					return moves[moves.Count - 1];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the last play Move (not frame).
		/// </summary>
		/// <returns>The last play move.</returns>
		public static Move GetLastPlayMove()
		{
			EngineAPI engineAPI = EngineAPI.Instance;

			Move playMove = null;
			List<Move> moves = engineAPI.Moves;

			// Stops at the newest play move; if that move has no play data the result is null, and
			// older play moves are not tried.
			for (int i = moves.Count - 1; i >= 0; i--)
			{
				Move move = moves[i];
				if (move.Type == MoveType.play)
				{
					playMove = move;
					break;
				}
			}

			// playData.Count should never be 0
			if (null != playMove && playMove.Type == MoveType.play && playMove.PlayDataList.Count > 0)
				return playMove;
			else
				return null;// trying to get play move from frame move, unacceptable!
		}

		/// <summary>
		/// Gives 0 when the local player has no move yet.
		/// </summary>
		public static int GetLastLocalPlayerScore()
		{
			Move move = GetLastLocalPlayerMove();
			return (move == null ? 0 : move.GetMoveScore());
		}

		/// <summary>
		/// Returns the newest move by the engine's current local player ID; passes and other move
		/// types count, nudges are skipped.
		/// </summary>
		public static Move GetLastLocalPlayerMove()
		{
			EngineAPI engineAPI = EngineAPI.Instance;
			List<Move> moves = engineAPI.Moves;

			for (int i = moves.Count - 1; i >= 0; i--)
			{
				Move move = moves[i];
				if (move.PlayerId == engineAPI.CurrentLocalPlayerId && move.Type != MoveType.nudge)
				{
					return move;
				}
			}

			return null;
		}

		public static bool HasLastLocalPlayerMove()
		{
			return (null != GetLastLocalPlayerMove());
		}

		/// <summary>
		/// A new record needs a score at or above the threshold and strictly above the stored best,
		/// so a score equal to a best of 40 does not count. Online matches read the local user's
		/// stats and also need them to have updated once. CPU matches read StatisticsManager, and
		/// every other mode returns false.
		/// </summary>
		public static bool IsLocalPlayerBestWord(Move lastMove)
		{
			MatchSession session = currentMatchSession();
			if (null != session)
			{
				ScrabbleMatch scrabbleMatch = session.CurrentMatch;
				if (null != scrabbleMatch)
				{
					ScrabbleUser localUser = scrabbleMatch.LocalUser;
					if (scrabbleMatch.IsOnline)
					{
						if (null != localUser)
						{
							MayhemUserStats stats = (localUser as OnlineUser).Stats;
							int currBestWordScoreStatsValue = stats.BestWordScoreValue;
							int lastMoveScore = lastMove.GetMoveScore();
							return stats.HasUpdatedOnce && lastMoveScore >= DefineConstants.BEST_WORD_SCORE_TRESHOLD && lastMoveScore > currBestWordScoreStatsValue;
						}
					}
					else if (MatchMode.gameModeCPU == scrabbleMatch.SessionType)
					{
						int currBestWordScoreStatsValue = Singleton<StatisticsManager>.Instance.BestWordScore;
						int lastMoveScore = lastMove.GetMoveScore();
						return lastMoveScore >= DefineConstants.BEST_WORD_SCORE_TRESHOLD && lastMoveScore > currBestWordScoreStatsValue;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Forfeited players sort last, so the first entry has forfeited only when all players
		/// have. In a tie the local player leads only if it sorts first.
		/// </summary>
		public static bool IsLocalPlayerLeader()
		{
			List<KeyValuePair<ScrabbleUser, int>> rankedPlayers = ScrabblePlayerHelper.GetCurrentPlayersRanking();
			if (rankedPlayers.Count > 0)
			{
				ScrabbleUser leader = rankedPlayers[0].Key;
				return !leader.HasForfeited && leader.PlayerType == PlayerType.playerTypeLocal;
			}
			return false;
		}

		/// <summary>
		/// Compares the ranks of the top two entries; points of 100, 100 and 80 give ranks 0, 0 and
		/// 1, so the game is a tie.
		/// </summary>
		public static bool IsTieGame(List<KeyValuePair<ScrabbleUser, int>> rankedPlayers)
		{
			if (rankedPlayers.Count < MIN_PLAYER_COUNT) return false;

			for (int i = 1; i < MIN_PLAYER_COUNT; i++)
			{
				var prevKeyValue = rankedPlayers[(i - 1)];
				var key_value = rankedPlayers[i];

				if (prevKeyValue.Value != key_value.Value) return false;
			}

			return true;
		}

		/// <summary>
		/// Null users and online users still waiting are left out. Each entry starts with rank 0
		/// until UpdateUsersRank fills in the real rank after sorting.
		/// </summary>
		public static List<KeyValuePair<ScrabbleUser, int>> GetPlayersRanking(ScrabbleMatch match)
		{
			List<KeyValuePair<ScrabbleUser, int>> rankedPlayers = new List<KeyValuePair<ScrabbleUser, int>>();

			var users = match.Users;
			for (int userIndex = 0; userIndex < users.Count; ++userIndex)
			{
				ScrabbleUser user = users[userIndex];
				bool notWaitingUser = (null != user);
				OnlineUser online_user = user as OnlineUser;
				if (online_user != null)
					notWaitingUser &= !online_user.IsWaitingUser;

				if (notWaitingUser)
				{
					rankedPlayers.Add(new KeyValuePair<ScrabbleUser, int>(user, 0));
				}
			}

			rankedPlayers.Sort(new ScrabbleUser.SortFinalScoreDescending());
			UpdateUsersRank(rankedPlayers);

			return rankedPlayers;
		}

		/// <summary>
		/// The JetBrains annotation marks the call as free of side effects for code analysis.
		/// </summary>
		[PureAttribute]
		public static MatchSession currentMatchSession()
		{
			var currentMatchSession = MatchSessionManager.Instance.CurrentMatchSession;
            return currentMatchSession;
		}

		public static List<KeyValuePair<ScrabbleUser, int>> GetCurrentPlayersRanking()
		{
			MatchSession session = currentMatchSession();
			if (null != session)
			{
				ScrabbleMatch scrabbleMatch = session.CurrentMatch;
				if (null != scrabbleMatch)
				{
					return ScrabblePlayerHelper.GetPlayersRanking(scrabbleMatch);
				}
			}
			return new List<KeyValuePair<ScrabbleUser, int>>();
		}

		/// <summary>
		/// Non-local users are always opponents. In pass-and-play, local users other than the
		/// engine's current player are added too; the mode and current player come from the engine,
		/// not from the match.
		/// </summary>
		public static List<ScrabbleUser> GetOpponents()
		{
			List<ScrabbleUser> opponents = new List<ScrabbleUser>();

			var session = currentMatchSession();
			if (null != session)
			{
				var match = session.CurrentMatch;
				if (null != match)
				{
					EngineAPI engine_api = EngineAPI.Instance;
					string currentPlayerId = engine_api.CurrentPlayerId;
					MatchMode currentMatchSetupMode = engine_api.MatchMode;
					var users = match.Users;
					for (int userIndex = 0; userIndex < users.Count; ++userIndex)
					{
						ScrabbleUser user = users[userIndex];
						if (user == null)
							continue;
						PlayerType userType = user.PlayerType;
						// In Pass and Play add always the opponents when it is using local users and not the current local user.
						var addLocalPlayerOpponent = (currentMatchSetupMode == MatchMode.gameModePassAndPlay)
							&& (currentPlayerId != user.PlayerId);

						if (userType != PlayerType.playerTypeLocal || addLocalPlayerOpponent)
						{
							opponents.Add(user);
						}
					}
				}
			}
			return opponents;
		}

		public static List<string> GetOpponentsName()
		{
			List<string> opponentsName = new List<string>();

			foreach (ScrabbleUser user in GetOpponents())
			{
				if (user != null)
				{
					string userName = user.Username;
					opponentsName.Add(userName);
				}
			}
			return opponentsName;
		}

		/// <summary>
		/// Gives shared ranks without gaps. The rank goes up by one only when points differ from
		/// the previous entry or the forfeit flag changes, so points of 120, 120 and 90 give 0, 0
		/// and 1. The sort's later keys only order players within a shared rank.
		/// </summary>
		private static void UpdateUsersRank(List<KeyValuePair<ScrabbleUser, int>> ranking)
		{
			int previousPoints = 0;
			int previousModifiedScore = 0;
			int previousRank = -1;
			bool forfeited = false;

			for (int rankSize = ranking.Count, index = 0; index < rankSize; index++)
			{
				var score = ranking[index];

				ScrabbleUser user = score.Key;
				int points = user.Points;
				int modifiedScore = user.ScoreModifier;
				bool hasForfeited = user.HasForfeited;
				int rank = previousRank;
				if (index == 0 || points != previousPoints || hasForfeited != forfeited)
				{
					rank += 1;
				}

				ranking[index] = new KeyValuePair<ScrabbleUser, int>(ranking[index].Key, rank);
				previousPoints = points;
				previousModifiedScore = modifiedScore;
				forfeited = hasForfeited;
				previousRank = rank;
			}
		}

		/// <summary>
		/// Only the first forfeited entry is handled, and it gets the last rank, Count - 1. Any
		/// other entry whose rank is -1 gets Count - 2; with three players the forfeiter gets 2 and
		/// each -1 entry gets 1.
		/// </summary>
		public static void UpdateUserRankForfeit(List<KeyValuePair<ScrabbleUser, int>> ranking)
		{
			for (int index = 0; index < ranking.Count; index++)
			{
				var pair = ranking[index];
				ScrabbleUser user = pair.Key;
				if (user.HasForfeited)
				{
					ranking[index] = new KeyValuePair<ScrabbleUser, int>(ranking[index].Key, ranking.Count - 1);

                    for (int otherIndex = 0; otherIndex < ranking.Count; otherIndex++)
                    {
                        if (otherIndex == index)
                        {
                            continue;
                        }
	                    
                        if(ranking[otherIndex].Value != -1)
                        {
							continue;
						}
	                    
                        int count = ranking[index].Value;
                        ranking[otherIndex] = new KeyValuePair<ScrabbleUser, int>(ranking[otherIndex].Key, --count);
                    }

					break;
				}
			}
		}
	}
}
