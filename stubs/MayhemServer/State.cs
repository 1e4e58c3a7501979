// Stand-in for the game server ("Mayhem"), written from the client's calls: users, sessions, matches, plays and chat in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MayhemServer
{
	/// <summary>An error reply in the shape the client parses: {"Error":{Type, Field, Message, Words}}.</summary>
	public sealed class MayhemError : Exception
	{
		public readonly string Type;
		public readonly string Field;
		public readonly string Words;

		public MayhemError(string type, string field = "", string message = "", string words = "") : base(message)
		{
			Type = type;
			Field = field;
			Words = words;
		}
	}

	public sealed class UserRecord
	{
		public string Id;
		public string Application;
		public string SocialId;
		public long SignupMs;
		public long LastActivityMs;
		/// <summary>The user's own switch for chat in all matches.</summary>
		public bool ChatMuted;
	}

	/// <summary>One player's seat in a match.</summary>
	public sealed class SeatRecord
	{
		public string UserId;
		public List<int> Rack = new List<int>();
		public int Score, Bonus, Penalty, NudgeCount;
		public string Status = "ACTIVE";
		public string ChatMuteStatus = "ENABLED";
		public bool AdsDisabled, Hidden;

		public bool HasResigned { get { return Status.StartsWith("RESIGNED"); } }
		public int FinalScore { get { return Score + Bonus - Penalty; } }
	}

	public sealed class PlayRecord
	{
		public string UserId, Type, Data = "", NextPlayerTurn = "";
		public List<string> AllWords = new List<string>();
		public int Score, TilesExchangeCount, TilesPlaced;
		public long TimeMs;
		// The best-scoring word of the play, for stats and the best word of the day.
		public string BestWord = "";
		public int BestWordScore;
	}

	public sealed class ChatRecord
	{
		public int Id;
		public string UserId, Message;
		public long TimeMs;
	}

	/// <summary>A tile the client places or gives back: x = row, y = column, the tile id and its letter.</summary>
	public sealed class PlacedTile
	{
		public int Row, Col, TileId;
		public string Letter = "";
	}

	public sealed class MatchRecord
	{
		public string Id, Dictionary, Speed, Access;
		public TileSet Tiles;
		public int StartUserCount;
		public string State;
		public string Ending = "";
		public bool IsRandom;
		public List<SeatRecord> Seats = new List<SeatRecord>();
		public List<int> Bag = new List<int>();
		public int[,] BoardTiles = new int[BoardSquares.Size, BoardSquares.Size];
		public string[,] BoardLetters = new string[BoardSquares.Size, BoardSquares.Size];
		public List<PlayRecord> Plays = new List<PlayRecord>();
		public List<ChatRecord> Chat = new List<ChatRecord>();
		/// <summary>Seat index whose turn it is; may point at a seat still waiting for its player.</summary>
		public int Turn;
		public long TurnStartMs, LastUpdatedMs;
		public int ScorelessCount;

		public bool IsOver { get { return State == "COMPLETE"; } }
		public SeatRecord Seat(string userId) { return Seats.Find(s => s.UserId == userId); }
		public string Uri { get { return "/matches/" + Id; } }
		public string ChatRoomUri { get { return "/chatrooms/" + Id + "/chatentries"; } }

		public string CurrentTurnUserId
		{
			get { return !IsOver && Turn >= 0 && Turn < Seats.Count ? Seats[Turn].UserId : ""; }
		}

		public bool IsTimerMode { get { return Speed != null && Speed.StartsWith("TIMER_"); } }
	}

	/// <summary>
	/// All the server's data. Every public member takes the lock on <see cref="Sync"/>, so tests may call
	/// them directly (e.g. to make a second user play) while the server runs.
	/// </summary>
	public sealed class State
	{
		public const long TokenLifetimeMs = 3600000;
		public const int RackSize = 7;
		public const int BingoBonus = 50;
		public const int MinBagToSwap = 7;
		public const int ScorelessPlaysToEnd = 6;

		public readonly object Sync = new object();
		private readonly Random _random;
		private readonly Dictionary<string, UserRecord> _users = new Dictionary<string, UserRecord>();
		private readonly Dictionary<string, KeyValuePair<string, long>> _sessions = new Dictionary<string, KeyValuePair<string, long>>();
		private readonly Dictionary<string, MatchRecord> _matches = new Dictionary<string, MatchRecord>();
		private int _nextUserId = 1000;
		private int _nextMatchId = 1;
		private long _lastStamp;

		/// <summary>The server's own constants: true while the server is down for maintenance.</summary>
		public bool MaintenanceMode { get; set; }

		/// <summary>A seed makes the bag shuffles repeatable.</summary>
		public State(int? seed = null)
		{
			_random = seed.HasValue ? new Random(seed.Value) : new Random();
		}

		public static long NowMs { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

		/// <summary>A strictly increasing time for LastUpdatedTimeMs, so each change is seen as newer.</summary>
		private long Stamp()
		{
			_lastStamp = Math.Max(NowMs, _lastStamp + 1);
			return _lastStamp;
		}

		// ---- users and sessions ----

		public UserRecord FindUser(string application, string socialId)
		{
			lock (Sync) { return _users.Values.FirstOrDefault(u => u.Application == application && u.SocialId == socialId); }
		}

		public UserRecord GetUser(string userId)
		{
			lock (Sync)
			{
				UserRecord user;
				return userId != null && _users.TryGetValue(userId, out user) ? user : null;
			}
		}

		/// <summary>Creates the user for this social id, or returns the one that has it.</summary>
		public UserRecord CreateUser(string application, string socialId)
		{
			lock (Sync)
			{
				UserRecord user = FindUser(application, socialId);
				if (user == null)
				{
					long now = NowMs;
					user = new UserRecord { Id = (_nextUserId++).ToString(), Application = application, SocialId = socialId, SignupMs = now, LastActivityMs = now };
					_users[user.Id] = user;
				}
				return user;
			}
		}

		/// <summary>
		/// A user who signed up with an earlier run of this stand-in (it keeps no state across runs)
		/// is taken back under the id and device the client still holds.
		/// </summary>
		public void RestoreUser(string userId, string deviceId)
		{
			lock (Sync)
			{
				int id;
				if (GetUser(userId) != null || string.IsNullOrEmpty(deviceId) || !int.TryParse(userId, out id)) { return; }
				long now = NowMs;
				_users[userId] = new UserRecord { Id = userId, Application = "synergy", SocialId = deviceId, SignupMs = now, LastActivityMs = now };
				_nextUserId = Math.Max(_nextUserId, id + 1);
			}
		}

		/// <summary>A new session key for the user, valid <see cref="TokenLifetimeMs"/>; sent back as header mh_session_key.</summary>
		public string IssueSession(string userId)
		{
			lock (Sync)
			{
				if (GetUser(userId) == null) { throw new MayhemError("NO_SUCH_RESOURCE", "userId"); }
				string key = Guid.NewGuid().ToString("N");
				_sessions[key] = new KeyValuePair<string, long>(userId, NowMs + TokenLifetimeMs);
				return key;
			}
		}

		/// <summary>The user of a session key, or null when the key is unknown or expired.</summary>
		public string SessionUser(string key)
		{
			lock (Sync)
			{
				KeyValuePair<string, long> session;
				if (string.IsNullOrEmpty(key) || !_sessions.TryGetValue(key, out session) || session.Value <= NowMs) { return null; }
				UserRecord user = GetUser(session.Key);
				if (user != null)
				{
					user.LastActivityMs = NowMs;
				}
				return session.Key;
			}
		}

		public void ClearSessions(string userId)
		{
			lock (Sync)
			{
				foreach (string key in _sessions.Where(s => s.Value.Key == userId).Select(s => s.Key).ToList())
				{
					_sessions.Remove(key);
				}
			}
		}

		// ---- matches ----

		public MatchRecord GetMatch(string matchId)
		{
			lock (Sync)
			{
				MatchRecord match;
				if (matchId == null || !_matches.TryGetValue(matchId, out match)) { throw new MayhemError("NO_SUCH_RESOURCE", "matchId"); }
				MarkNudgeDue(match);
				return match;
			}
		}

		/// <summary>
		/// Starts a match. With opponents it is active at once; without, the user joins the oldest public
		/// match awaiting a random opponent (same dictionary and speed), or a new one awaits the next asker.
		/// </summary>
		public MatchRecord CreateMatch(string userId, IList<string> opponentIds, string dictionary, string speed, bool privateMatch, int startUserCount, bool adsDisabled = false)
		{
			lock (Sync)
			{
				if (GetUser(userId) == null) { throw new MayhemError("NO_SUCH_RESOURCE", "userId"); }
				dictionary = string.IsNullOrEmpty(dictionary) ? "ENGLISH_TWL" : dictionary;
				speed = string.IsNullOrEmpty(speed) ? "FAST" : speed;
				opponentIds = (opponentIds ?? new List<string>()).Where(id => id != userId).Distinct().ToList();
				MatchRecord match;
				if (opponentIds.Count == 0)
				{
					match = _matches.Values.Where(m => m.IsRandom && m.State == "AWAITING_USERS" && m.Access == "PUBLIC" && m.Dictionary == dictionary
						&& m.Speed == speed && m.Seat(userId) == null && m.Seats.Count < m.StartUserCount).OrderBy(m => int.Parse(m.Id)).FirstOrDefault();
					if (match != null)
					{
						AddSeat(match, userId, adsDisabled);
						return match;
					}
				}
				foreach (string id in opponentIds)
				{
					if (GetUser(id) == null) { throw new MayhemError("NO_SUCH_RESOURCE", "matchUserIds"); }
				}
				match = new MatchRecord
				{
					Id = (_nextMatchId++).ToString(), Dictionary = dictionary, Speed = speed, Tiles = TileSet.ForDictionary(dictionary),
					Access = privateMatch ? "PRIVATE" : "PUBLIC", IsRandom = opponentIds.Count == 0,
					StartUserCount = Math.Max(Math.Max(startUserCount, 2), opponentIds.Count + 1), State = "AWAITING_USERS",
				};
				for (int r = 0; r < BoardSquares.Size; ++r)
				{
					for (int c = 0; c < BoardSquares.Size; ++c)
					{
						match.BoardTiles[r, c] = -1;
					}
				}
				match.Bag.AddRange(Enumerable.Range(0, match.Tiles.Count));
				Shuffle(match.Bag);
				_matches[match.Id] = match;
				AddSeat(match, userId, adsDisabled);
				foreach (string id in opponentIds)
				{
					AddSeat(match, id, false);
				}
				match.TurnStartMs = NowMs;
				return match;
			}
		}

		/// <summary>Seats a user in a match that awaits users (the client's "join match" call).</summary>
		public MatchRecord JoinMatch(string matchId, string userId)
		{
			lock (Sync)
			{
				MatchRecord match = GetMatch(matchId);
				if (match.Seat(userId) == null && match.State == "AWAITING_USERS" && match.Seats.Count < match.StartUserCount)
				{
					AddSeat(match, userId, false);
				}
				return match;
			}
		}

		private void AddSeat(MatchRecord match, string userId, bool adsDisabled)
		{
			SeatRecord seat = new SeatRecord { UserId = userId, AdsDisabled = adsDisabled };
			match.Seats.Add(seat);
			Draw(match, seat, RackSize);
			if (match.Seats.Count >= match.StartUserCount)
			{
				match.State = "ACTIVE";
			}
			if (match.Turn == match.Seats.Count - 1)
			{
				// Plays made while this seat was empty passed the turn to it: they now name its player.
				match.Plays.Where(p => p.NextPlayerTurn == "").ToList().ForEach(p => p.NextPlayerTurn = userId);
				match.TurnStartMs = NowMs;
			}
			match.LastUpdatedMs = Stamp();
		}

		/// <summary>The user's matches for a list filter (FILTER_RECENT, FILTER_RECENT_USER_TURN, FILTER_NONPLAYABLE), newest first.</summary>
		public List<MatchRecord> MatchesFor(string userId, string filter, long changedSince, int pageSize, out List<string> existing)
		{
			lock (Sync)
			{
				foreach (MatchRecord m in _matches.Values) { MarkNudgeDue(m); }
				List<MatchRecord> all = _matches.Values.Where(m =>
				{
					SeatRecord seat = m.Seat(userId);
					if (seat == null || seat.Hidden) { return false; }
					switch (filter)
					{
						case "FILTER_NONPLAYABLE": return m.IsOver;
						case "FILTER_RECENT_USER_TURN": return !m.IsOver && m.CurrentTurnUserId == userId;
						default: return !m.IsOver;
					}
				}).OrderByDescending(m => m.LastUpdatedMs).ToList();
				existing = all.Select(m => m.Id).ToList();
				IEnumerable<MatchRecord> changed = all.Where(m => m.LastUpdatedMs >= changedSince);
				return (pageSize > 0 ? changed.Take(pageSize) : changed).ToList();
			}
		}

		public void HideMatch(string matchId, string userId)
		{
			lock (Sync) { RequireSeat(GetMatch(matchId), userId).Hidden = true; }
		}

		/// <summary>Keeps the user's order of rack tiles when it holds the same tiles.</summary>
		public void SetRackOrder(string matchId, string userId, IList<int> rack)
		{
			lock (Sync)
			{
				SeatRecord seat = RequireSeat(GetMatch(matchId), userId);
				if (rack.Count == seat.Rack.Count && rack.OrderBy(t => t).SequenceEqual(seat.Rack.OrderBy(t => t)))
				{
					seat.Rack = rack.ToList();
				}
			}
		}

		private static SeatRecord RequireSeat(MatchRecord match, string userId)
		{
			SeatRecord seat = match.Seat(userId);
			if (seat == null) { throw new MayhemError("USER_NOT_IN_MATCH", "userId"); }
			return seat;
		}

		// ---- plays ----

		/// <summary>
		/// Records a play (PLAY_WORD, SWAP_TILES, SKIP_TURN, RESIGN, NUDGE) and returns its id (the play
		/// count), or -1 when a resignation ended the match. Words are not judged; scores come from the
		/// placed tiles, the board's bonus squares and the tile values.
		/// </summary>
		public int Play(string matchId, string userId, string playType, IList<PlacedTile> tiles)
		{
			lock (Sync)
			{
				MatchRecord match = GetMatch(matchId);
				SeatRecord seat = RequireSeat(match, userId);
				tiles = tiles ?? new List<PlacedTile>();
				if (match.IsOver || seat.HasResigned) { throw new MayhemError("MATCH_IS_OVER", "matchId"); }
				PlayRecord play = new PlayRecord { UserId = userId, Type = playType, TimeMs = NowMs };
				switch (playType)
				{
					case "RESIGN":
						return Resign(match, seat, play);
					case "NUDGE":
						Nudge(match, seat, play);
						return match.Plays.Count;
				}
				if (match.CurrentTurnUserId != userId) { throw new MayhemError("NOT_USERS_TURN", "userId", "NOT_USERS_TURN"); }
				switch (playType)
				{
					case "PLAY_WORD":
						PlayWord(match, seat, play, tiles);
						break;
					case "SWAP_TILES":
						Swap(match, seat, play, tiles);
						break;
					case "SKIP_TURN":
						break;
					default:
						throw new MayhemError("INVALID_VALUE", "playType", "UNKNOWN_PLAY_TYPE");
				}
				match.ScorelessCount = play.Score > 0 ? 0 : match.ScorelessCount + 1;
				if (seat.Rack.Count == 0 && match.Bag.Count == 0)
				{
					// The player went out: each other rack's value goes to them as bonus and from its owner as penalty.
					foreach (SeatRecord other in match.Seats.Where(s => s != seat))
					{
						other.Penalty = RackPoints(match, other);
						seat.Bonus += other.Penalty;
					}
					End(match, "CLEARED_RACK");
				}
				else if (match.ScorelessCount >= ScorelessPlaysToEnd)
				{
					match.Seats.ForEach(s => s.Penalty = RackPoints(match, s));
					End(match, "SCORELESS_PLAYS");
				}
				else
				{
					NextTurn(match);
				}
				return Record(match, play);
			}
		}

		private int Record(MatchRecord match, PlayRecord play)
		{
			play.NextPlayerTurn = match.CurrentTurnUserId;
			match.Plays.Add(play);
			match.LastUpdatedMs = Stamp();
			return match.Plays.Count;
		}

		private void PlayWord(MatchRecord match, SeatRecord seat, PlayRecord play, IList<PlacedTile> tiles)
		{
			CheckTilesInRack(seat, tiles);
			bool sameRow = tiles.All(t => t.Row == tiles[0].Row);
			bool sameCol = tiles.All(t => t.Col == tiles[0].Col);
			if (tiles.Any(t => t.Row < 0 || t.Col < 0 || t.Row >= BoardSquares.Size || t.Col >= BoardSquares.Size || match.BoardTiles[t.Row, t.Col] >= 0)
				|| tiles.Select(t => t.Row * BoardSquares.Size + t.Col).Distinct().Count() != tiles.Count || (!sameRow && !sameCol))
			{
				throw new MayhemError("INVALID_VALUE", "playData", "TILES_NOT_PLACED_PROPERLY");
			}
			foreach (PlacedTile t in tiles)
			{
				match.BoardTiles[t.Row, t.Col] = t.TileId;
				match.BoardLetters[t.Row, t.Col] = LetterOf(match, t);
			}
			// The main word runs along the placed line (across for a single tile); each placed tile may add a cross word.
			bool across = sameRow;
			List<int[]> main = WordAt(match, tiles[0].Row, tiles[0].Col, across);
			if (tiles.Any(t => !main.Any(cell => cell[0] == t.Row && cell[1] == t.Col)))
			{
				foreach (PlacedTile t in tiles)
				{
					match.BoardTiles[t.Row, t.Col] = -1;
					match.BoardLetters[t.Row, t.Col] = null;
				}
				throw new MayhemError("INVALID_VALUE", "playData", "TILES_NOT_PLACED_PROPERLY");
			}
			List<List<int[]>> words = new List<List<int[]>>();
			if (main.Count > 1)
			{
				words.Add(main);
			}
			foreach (PlacedTile t in tiles)
			{
				List<int[]> cross = WordAt(match, t.Row, t.Col, !across);
				if (cross.Count > 1)
				{
					words.Add(cross);
				}
			}
			HashSet<int> placed = new HashSet<int>(tiles.Select(t => t.Row * BoardSquares.Size + t.Col));
			foreach (List<int[]> word in words)
			{
				int sum = 0, multiplier = 1;
				foreach (int[] cell in word)
				{
					int points = match.Tiles.Points[match.BoardTiles[cell[0], cell[1]]];
					if (placed.Contains(cell[0] * BoardSquares.Size + cell[1]))
					{
						points *= BoardSquares.LetterMultiplier(cell[0], cell[1]);
						multiplier *= BoardSquares.WordMultiplier(cell[0], cell[1]);
					}
					sum += points;
				}
				int score = sum * multiplier;
				play.AllWords.Add(score + ":" + CellsData(match, word));
				play.Score += score;
				if (score > play.BestWordScore)
				{
					play.BestWordScore = score;
					play.BestWord = string.Concat(word.Select(cell => match.BoardLetters[cell[0], cell[1]]));
				}
			}
			if (tiles.Count == RackSize && play.Score > 0)
			{
				play.Score += BingoBonus;
			}
			play.TilesPlaced = tiles.Count;
			play.Data = string.Join(";", tiles.Select(t => t.Row + "," + t.Col + "," + t.TileId + "," + LetterOf(match, t)));
			seat.Score += play.Score;
			foreach (PlacedTile t in tiles)
			{
				seat.Rack.Remove(t.TileId);
			}
			Draw(match, seat, tiles.Count);
		}

		private void Swap(MatchRecord match, SeatRecord seat, PlayRecord play, IList<PlacedTile> tiles)
		{
			CheckTilesInRack(seat, tiles);
			if (match.Bag.Count < MinBagToSwap) { throw new MayhemError("TILE_SWAP_FAIL_BAG_TOO_SMALL", "playData"); }
			foreach (PlacedTile t in tiles)
			{
				seat.Rack.Remove(t.TileId);
			}
			Draw(match, seat, tiles.Count);
			match.Bag.AddRange(tiles.Select(t => t.TileId));
			Shuffle(match.Bag);
			play.TilesExchangeCount = tiles.Count;
			play.Data = string.Join(";", tiles.Select(t => t.Row + "," + t.Col + "," + t.TileId + "," + LetterOf(match, t)));
		}

		private int Resign(MatchRecord match, SeatRecord seat, PlayRecord play)
		{
			bool wasTurn = match.CurrentTurnUserId == seat.UserId;
			seat.Status = match.State == "AWAITING_USERS" ? "RESIGNED_NOPENALTY" : "RESIGNED";
			if (match.Seats.Count(s => !s.HasResigned) <= 1)
			{
				End(match, "RESIGNED");
				Record(match, play);
				return -1;
			}
			if (wasTurn)
			{
				NextTurn(match);
			}
			return Record(match, play);
		}

		/// <summary>Nudges the player whose turn it is; in a timer match whose time ran out that player forfeits.</summary>
		private void Nudge(MatchRecord match, SeatRecord seat, PlayRecord play)
		{
			string current = match.CurrentTurnUserId;
			if (current == seat.UserId) { throw new MayhemError("NUDGE_FAILED", "userId", "CAN_NOT_NUDGE_SELF"); }
			SeatRecord nudged = match.Seat(current);
			if (nudged == null) { throw new MayhemError("NUDGE_FAILED", "userId", "NO_USER_TO_NUDGE"); }
			nudged.NudgeCount++;
			if (match.IsTimerMode && NowMs >= NextNudgeDate(match, nudged))
			{
				play.Type = "NUDGED_FORFEIT";
				nudged.Status = "RESIGNED";
				End(match, "FORCED_RESIGN");
			}
			Record(match, play);
		}

		/// <summary>The play must name tiles, each one from the player's rack.</summary>
		private static void CheckTilesInRack(SeatRecord seat, IList<PlacedTile> tiles)
		{
			List<int> rack = seat.Rack.ToList();
			if (tiles.Count == 0 || tiles.Any(t => !rack.Remove(t.TileId)))
			{
				throw new MayhemError("INVALID_VALUE", "playData", "TILES_NOT_IN_RACK");
			}
		}

		private static string LetterOf(MatchRecord match, PlacedTile tile)
		{
			return string.IsNullOrEmpty(tile.Letter) ? match.Tiles.Letters[tile.TileId].ToString() : tile.Letter.Substring(0, 1);
		}

		/// <summary>The run of occupied squares through (row, col), across or down.</summary>
		private static List<int[]> WordAt(MatchRecord match, int row, int col, bool across)
		{
			int dr = across ? 0 : 1, dc = across ? 1 : 0;
			while (row - dr >= 0 && col - dc >= 0 && match.BoardTiles[row - dr, col - dc] >= 0)
			{
				row -= dr;
				col -= dc;
			}
			List<int[]> cells = new List<int[]>();
			while (row < BoardSquares.Size && col < BoardSquares.Size && match.BoardTiles[row, col] >= 0)
			{
				cells.Add(new[] { row, col });
				row += dr;
				col += dc;
			}
			return cells;
		}

		private static string CellsData(MatchRecord match, List<int[]> cells)
		{
			return string.Join(";", cells.Select(c => c[0] + "," + c[1] + "," + match.BoardTiles[c[0], c[1]] + "," + match.BoardLetters[c[0], c[1]]));
		}

		private static int RackPoints(MatchRecord match, SeatRecord seat)
		{
			return seat.Rack.Sum(t => match.Tiles.Points[t]);
		}

		private static void Draw(MatchRecord match, SeatRecord seat, int count)
		{
			for (int i = 0; i < count && match.Bag.Count > 0; ++i)
			{
				seat.Rack.Add(match.Bag[match.Bag.Count - 1]);
				match.Bag.RemoveAt(match.Bag.Count - 1);
			}
		}

		private void Shuffle(List<int> list)
		{
			for (int i = list.Count - 1; i > 0; --i)
			{
				int j = _random.Next(i + 1);
				int swap = list[i];
				list[i] = list[j];
				list[j] = swap;
			}
		}

		/// <summary>The turn goes to the next seat that has not resigned (or to a seat still waiting for its player).</summary>
		private static void NextTurn(MatchRecord match)
		{
			for (int i = 0; i < match.StartUserCount; ++i)
			{
				match.Turn = (match.Turn + 1) % match.StartUserCount;
				if (match.Turn >= match.Seats.Count || !match.Seats[match.Turn].HasResigned)
				{
					break;
				}
			}
			match.TurnStartMs = NowMs;
		}

		private void End(MatchRecord match, string ending)
		{
			match.State = "COMPLETE";
			match.Ending = ending;
			match.LastUpdatedMs = Stamp();
		}

		/// <summary>Time allowed for a turn before the player can be nudged (a timer match's turn length).</summary>
		public static long NudgeDelayMs(string speed)
		{
			switch (speed)
			{
				case "TIMER_FASTEST": return 60 * 1000L;
				case "TIMER_FASTER": return 2 * 60 * 1000L;
				case "TIMER_FAST": return 5 * 60 * 1000L;
				case "TURBO": return 60 * 60 * 1000L;
				default: return 24 * 60 * 60 * 1000L;
			}
		}

		/// <summary>Epoch ms from which the player whose turn it is can be nudged; 0 for the others.</summary>
		public static long NextNudgeDate(MatchRecord match, SeatRecord seat)
		{
			return match.CurrentTurnUserId == seat.UserId ? match.TurnStartMs + NudgeDelayMs(match.Speed) : 0;
		}

		/// <summary>Once the current player's nudge time has passed, the match counts as changed (once), so clients fetch its nudge.</summary>
		private void MarkNudgeDue(MatchRecord match)
		{
			SeatRecord seat = match.Seat(match.CurrentTurnUserId);
			long next = seat == null ? 0 : NextNudgeDate(match, seat);
			if (next != 0 && NowMs >= next && match.LastUpdatedMs < next)
			{
				match.LastUpdatedMs = Stamp();
			}
		}

		public static string NudgeAvailability(MatchRecord match, SeatRecord seat)
		{
			long next = NextNudgeDate(match, seat);
			return next == 0 || NowMs < next ? "" : match.IsTimerMode ? "NUDGE_FORFEIT" : "NUDGE";
		}

		// ---- chat ----

		public ChatRecord PostChat(string matchId, string userId, string message)
		{
			lock (Sync)
			{
				MatchRecord match = GetMatch(matchId);
				RequireSeat(match, userId);
				ChatRecord entry = new ChatRecord { Id = match.Chat.Count + 1, UserId = userId, Message = message ?? "", TimeMs = NowMs };
				match.Chat.Add(entry);
				return entry;
			}
		}

		/// <summary>Sets the user's chat status in the match: "MUTE" or "ENABLED".</summary>
		public string SetChatMute(string matchId, string userId, bool mute)
		{
			lock (Sync)
			{
				MatchRecord match = GetMatch(matchId);
				SeatRecord seat = RequireSeat(match, userId);
				seat.ChatMuteStatus = mute ? "MUTE" : "ENABLED";
				match.LastUpdatedMs = Stamp();
				return seat.ChatMuteStatus;
			}
		}

		// ---- stats ----

		/// <summary>
		/// The user's stats as the client's StatTypeIds (MayhemUserStats.StatsType) with value and string
		/// value: games, wins, losses, draws, bingos, high game, high word ("WORD:score"), rating (fixed 1200), averages.
		/// </summary>
		public List<Tuple<int, int, string>> Stats(string userId)
		{
			lock (Sync)
			{
				List<MatchRecord> mine = _matches.Values.Where(m => m.Seat(userId) != null).ToList();
				List<MatchRecord> done = mine.Where(m => m.IsOver && m.Seats.Count > 1).ToList();
				int wins = 0, losses = 0, draws = 0;
				foreach (MatchRecord m in done)
				{
					SeatRecord seat = m.Seat(userId);
					int best = m.Seats.Where(s => s != seat && !s.HasResigned).Select(s => s.FinalScore).DefaultIfEmpty(int.MinValue).Max();
					if (seat.HasResigned || best > seat.FinalScore) losses++;
					else if (best == seat.FinalScore) draws++;
					else wins++;
				}
				List<PlayRecord> plays = mine.SelectMany(m => m.Plays).Where(p => p.UserId == userId && p.Type == "PLAY_WORD").ToList();
				PlayRecord bestWord = plays.OrderByDescending(p => p.BestWordScore).FirstOrDefault();
				List<int> wordScores = plays.SelectMany(p => p.AllWords).Select(w => int.Parse(w.Substring(0, w.IndexOf(':')))).ToList();
				int gameTotal = done.Sum(m => m.Seat(userId).FinalScore);
				return new List<Tuple<int, int, string>>
				{
					Tuple.Create(1, done.Count, ""),
					Tuple.Create(2, wins, ""),
					Tuple.Create(3, losses, ""),
					Tuple.Create(4, draws, ""),
					Tuple.Create(5, plays.Count(p => p.TilesPlaced == RackSize), ""),
					Tuple.Create(6, done.Select(m => m.Seat(userId).FinalScore).DefaultIfEmpty(0).Max(), ""),
					Tuple.Create(7, bestWord != null ? bestWord.BestWordScore : 0, bestWord != null ? bestWord.BestWord + ":" + bestWord.BestWordScore : ""),
					Tuple.Create(8, 1200, ""),
					Tuple.Create(6223, done.Count > 0 ? gameTotal / done.Count : 0, ""),
					Tuple.Create(6224, wordScores.Count > 0 ? wordScores.Sum() / wordScores.Count : 0, ""),
				};
			}
		}

		/// <summary>Today's (UTC) best-scoring word: word, score, user id, dictionary; null when none was played.</summary>
		public Tuple<string, int, string, string> BestWordOfTheDay()
		{
			lock (Sync)
			{
				long dayStart = new DateTimeOffset(DateTime.UtcNow.Date, TimeSpan.Zero).ToUnixTimeMilliseconds();
				var best = _matches.Values.SelectMany(m => m.Plays.Select(p => new { m, p }))
					.Where(x => x.p.TimeMs >= dayStart && x.p.BestWordScore > 0)
					.OrderByDescending(x => x.p.BestWordScore).FirstOrDefault();
				return best == null ? null : Tuple.Create(best.p.BestWord, best.p.BestWordScore, best.p.UserId, best.m.Dictionary);
			}
		}
	}
}
