using System;
using System.Collections.Generic;
using System.IO;
using Elements;
using Engine;
using Network;
using Systems;
using Utils;

namespace Game
{
	/// <summary>
	/// Reads and writes matches and game setups in the save tree held by SaveManager. Each session
	/// group keeps a "Matches" group with one "Match" group per match; each game setup group keeps
	/// the last setup chosen for its mode. The tree reaches storage on SaveManager.SaveGame, or in
	/// cache files for the online sessions.
	/// </summary>
	public static class Serializer
	{
		/// <summary>
		/// Fills an empty root with the groups SaveManager stores. Session groups start with an
		/// empty match list, so they are written even after their last match is deleted.
		/// </summary>
		public static void BuildInitialTree(SGEntry root)
		{
			// Setup groups start empty. DeserializeGameSetup returns early on an empty group, so
			// the caller's defaults hold until a setup is first saved.
			root.AddItem(SaveItemName.GAME_SETUP_VS_CPU_GROUP_NAME, SGType.sgGroup, null);
			root.AddItem(SaveItemName.GAME_SETUP_PASS_N_PLAY_GROUP_NAME, SGType.sgGroup, null);
			root.AddItem(SaveItemName.GAME_SETUP_ME_GROUP_NAME, SGType.sgGroup, null);

			// Keep this list in step with GetSessionGroupName, which maps the same six names.
			string[] sessions =
			{
				SaveItemName.SESSION_VS_CPU_GROUP_NAME,
				SaveItemName.SESSION_PASS_N_PLAY_GROUP_NAME,
				SaveItemName.SESSION_GUEST_GROUP_NAME,
				SaveItemName.SESSION_ORIGIN_GROUP_NAME,
				SaveItemName.SESSION_FACEBOOK_GROUP_NAME,
				SaveItemName.SESSION_MASTER_EDITION_GROUP_NAME
			};

			foreach (string session in sessions)
			{
				SGEntry group = root.AddItem(session, SGType.sgGroup, null);
				group.AddItem(SaveItemName.MATCHES_GROUP_NAME, SGType.sgGroup, null);
			}
		}

		#region Game setups

		public static void SerializeGameSetup(MatchMode mode, MatchSessionManager.GameSetupData data)
		{
			// Modes without a setup group get a null name. GetGroup then returns null and nothing
			// is written.
			SGEntry group = GetGroup(GetGameSetupGroupName(mode), true);
			if (group == null || data == null)
			{
				return;
			}

			group.AddItem(SaveItemName.MATCH_SETUP_MODE, SGType.sgInt, (int)data.SetupMode);
			group.AddItem(SaveItemName.MATCH_SETUP_IS_TEACHER_ENABLED, SGType.sgBool, data.IsTeacherEnabled);
			group.AddItem(SaveItemName.IS_BEST_WORD_ENABLED, SGType.sgBool, data.IsBestWordEnabled);

			List<string> playerNames = null;

			var singlePlayerData = data as MatchSessionManager.SinglePlayerSetupData;
			if (singlePlayerData != null)
			{
				group.AddItem(SaveItemName.DIFFICULTY, SGType.sgInt, singlePlayerData.AiDifficulty);
				group.AddItem(SaveItemName.NBOFCPUSELECTED, SGType.sgInt, singlePlayerData.AiPlayerCount);
				playerNames = singlePlayerData.PlayerNames;
			}

			// This is checked after the single-player type, so if data is both types, the
			// pass-and-play names are the ones written.
			var passAndPlayData = data as MatchSessionManager.PassAndPlaySetupData;
			if (passAndPlayData != null)
			{
				playerNames = passAndPlayData.PlayerNames;
			}

			if (playerNames != null)
			{
				// Names past MAX_PLAYER_COUNT are dropped. Every slot up to that limit is still
				// written, blank after count, so every slot key is present.
				int count = Math.Min(playerNames.Count, MatchSessionManager.MAX_PLAYER_COUNT);
				group.AddItem(SaveItemName.PLAYERS_COUNT, SGType.sgInt, count);
				for (int i = 0; i < MatchSessionManager.MAX_PLAYER_COUNT; i++)
				{
					string name = i < count ? playerNames[i] : string.Empty;
					// Null names are stored blank.
					group.AddItem(PlayerNameKey(i), SGType.sgString, name ?? string.Empty);
				}
			}
		}

		/// <summary>
		/// Only values found in the stored setup are written into data, so the caller's defaults
		/// stay when nothing was stored. Player names are read back only with loadPlayerNames.
		/// </summary>
		public static void DeserializeGameSetup(MatchMode mode, MatchSessionManager.GameSetupData data, bool loadPlayerNames = true)
		{
			// With create false, reading never adds a group to the tree.
			SGEntry group = GetGroup(GetGameSetupGroupName(mode), false);
			if (SGEntry.IsNullOrEmpty(group) || data == null)
			{
				return;
			}

			data.SetupMode = (MatchSetupMode)GetInt(group, SaveItemName.MATCH_SETUP_MODE, (int)data.SetupMode);
			data.IsTeacherEnabled = GetBool(group, SaveItemName.MATCH_SETUP_IS_TEACHER_ENABLED, data.IsTeacherEnabled);
			data.IsBestWordEnabled = GetBool(group, SaveItemName.IS_BEST_WORD_ENABLED, data.IsBestWordEnabled);

			List<string> playerNames = null;

			var singlePlayerData = data as MatchSessionManager.SinglePlayerSetupData;
			if (singlePlayerData != null)
			{
				singlePlayerData.AiDifficulty = GetInt(group, SaveItemName.DIFFICULTY, singlePlayerData.AiDifficulty);
				singlePlayerData.AiPlayerCount = GetInt(group, SaveItemName.NBOFCPUSELECTED, singlePlayerData.AiPlayerCount);
				playerNames = singlePlayerData.PlayerNames;
			}

			var passAndPlayData = data as MatchSessionManager.PassAndPlaySetupData;
			if (passAndPlayData != null)
			{
				playerNames = passAndPlayData.PlayerNames;
			}

			// Without a stored count, the caller's names stay. With one, the list is replaced even
			// when the count is zero.
			if (loadPlayerNames && playerNames != null && group.FindItem(SaveItemName.PLAYERS_COUNT) != null)
			{
				// The count is capped as on write: a stored count of 9 reads at most
				// MAX_PLAYER_COUNT names, blank where a key is missing.
				int count = Math.Min(GetInt(group, SaveItemName.PLAYERS_COUNT, 0), MatchSessionManager.MAX_PLAYER_COUNT);
				playerNames.Clear();
				for (int i = 0; i < count; i++)
				{
					playerNames.Add(GetString(group, PlayerNameKey(i), string.Empty));
				}
			}
		}

		#endregion

		#region Local matches

		/// <summary>
		/// Writes the match into its session group. Moves and racks come from the engine while the
		/// match is loaded there, otherwise from the match properties.
		/// </summary>
		public static void SerializeMatch(ScrabbleMatch match)
		{
			if (match == null || match.Properties == null)
			{
				return;
			}

			// With create true, the session and Matches groups are added when missing, so only a
			// mode without a session group returns here.
			SGEntry matches = GetMatchesGroup(match.SessionType, true);
			if (matches == null)
			{
				return;
			}

			// An existing group is cleared and refilled rather than removed, so it keeps its place
			// among the session's matches. An empty MatchID never matches, so it always adds a new
			// group.
			SGEntry matchGroup = FindMatchGroup(matches, match.MatchID);
			if (matchGroup == null)
			{
				matchGroup = matches.AddItem(new SGEntry(SaveItemName.MATCH_GROUP_NAME, SGType.sgGroup, null));
			}
			else
			{
				matchGroup.Clear();
			}

			MatchProperties props = match.Properties;

			matchGroup.AddItem(SaveItemName.MATCH_ID, SGType.sgString, match.MatchID);
			matchGroup.AddItem(SaveItemName.MATCH_MODE, SGType.sgInt, (int)props.GameMode);
			matchGroup.AddItem(SaveItemName.MATCH_LANGUAGE, SGType.sgInt, (int)props.Language);
			matchGroup.AddItem(SaveItemName.DICT_TYPE, SGType.sgInt, (int)props.DictionaryType);
			matchGroup.AddItem(SaveItemName.MATCH_SETUP_MODE, SGType.sgInt, (int)props.SetupMode);
			matchGroup.AddItem(SaveItemName.IS_TEACHER_ENABLED, SGType.sgBool, props.IsTeacherEnabled);
			matchGroup.AddItem(SaveItemName.IS_BEST_WORD_ENABLED, SGType.sgBool, props.IsBestWordEnabled);
			matchGroup.AddItem(SaveItemName.IS_DUPLICATE_MODE, SGType.sgBool, props.IsDuplicateMode);
			matchGroup.AddItem(AdsDisabledKey, SGType.sgBool, props.AdsDisabled);

			SGEntry users = matchGroup.AddItem(SaveItemName.USERS_GROUP_NAME, SGType.sgGroup, null);
			// Users exist once the match has started. Before that, the players listed in the
			// properties are written.
			if (match.UsersCount > 0)
			{
				foreach (ScrabbleUser user in match.Users)
				{
					SGEntry userGroup = users.AddItem(new SGEntry(SaveItemName.USER_GROUP_NAME, SGType.sgGroup, null));
					userGroup.AddItem(SaveItemName.PLAYER_ID, SGType.sgString, user.PlayerId);
					userGroup.AddItem(SaveItemName.USERNAME, SGType.sgString, user.Username ?? string.Empty);
					userGroup.AddItem(SaveItemName.POINTS, SGType.sgInt, user.Points);
					userGroup.AddItem(SaveItemName.HAS_FORFEITED, SGType.sgBool, user.HasForfeited);
					userGroup.AddItem(SaveItemName.PLAYER_TYPE, SGType.sgInt, (int)user.PlayerType);
					userGroup.AddItem(SaveItemName.NBR_BEST_WORD_LEFT, SGType.sgInt, user.BestWordLeft);
					userGroup.AddItem(SaveItemName.IS_USING_BESTWORD, SGType.sgBool, user.IsUsingBestWord);
				}
			}
			else
			{
				// A match not started yet has only the players of its properties.
				int index = 0;
				foreach (KeyValuePair<string, PlayerType> player in props.Players)
				{
					SGEntry userGroup = users.AddItem(new SGEntry(SaveItemName.USER_GROUP_NAME, SGType.sgGroup, null));
					userGroup.AddItem(SaveItemName.PLAYER_ID, SGType.sgString, player.Key);
					// Names pair with Players by enumeration position. An index past the end of
					// PlayerNames is stored blank.
					userGroup.AddItem(SaveItemName.USERNAME, SGType.sgString, index < props.PlayerNames.Count ? props.PlayerNames[index] : string.Empty);
					userGroup.AddItem(SaveItemName.POINTS, SGType.sgInt, 0);
					userGroup.AddItem(SaveItemName.HAS_FORFEITED, SGType.sgBool, false);
					userGroup.AddItem(SaveItemName.PLAYER_TYPE, SGType.sgInt, (int)player.Value);
					userGroup.AddItem(SaveItemName.NBR_BEST_WORD_LEFT, SGType.sgInt, 0);
					userGroup.AddItem(SaveItemName.IS_USING_BESTWORD, SGType.sgBool, false);
					++index;
				}
			}

			// The engine's copy is used only when this match is the engine's current one.
			bool fromEngine = IsLoadedInEngine(match);

			IList<Move> moves = fromEngine ? (IList<Move>)EngineAPI.Instance.Moves : props.Moves;
			SGEntry movesGroup = matchGroup.AddItem(SaveItemName.MOVES_GROUP_NAME, SGType.sgGroup, null);
			foreach (Move move in moves)
			{
				// Null entries are skipped, so the stored moves can be fewer than the source list.
				if (move != null)
				{
					WriteMove(movesGroup, move);
				}
			}

			SGEntry racksGroup = matchGroup.AddItem(SaveItemName.RACKS_GROUP_NAME, SGType.sgGroup, null);
			if (fromEngine)
			{
				EngineAPI engineAPI = EngineAPI.Instance;
				// There is one rack group per engine player, in player index order. SerializeRack
				// relies on that index.
				for (int i = 0; i < engineAPI.PlayerCount; i++)
				{
					WriteRack(racksGroup.AddItem(new SGEntry(SaveItemName.RACK_GROUP_NAME, SGType.sgGroup, null)), GetEngineRack(i));
				}
			}
			else
			{
				foreach (List<int> rack in props.Racks)
				{
					WriteRack(racksGroup.AddItem(new SGEntry(SaveItemName.RACK_GROUP_NAME, SGType.sgGroup, null)), rack);
				}
			}
		}

		/// <summary>
		/// Stores the engine's current order of one player's rack in the current match's save.
		/// </summary>
		public static void SerializeRack(int playerIndex)
		{
			ScrabbleMatch match = MatchSessionManager.Instance.CurrentMatch;
			// The rack is read from the engine, so nothing is stored unless a match is loaded
			// there.
			if (match == null || !EngineAPI.Instance.IsMatchLoaded || playerIndex < 0)
			{
				return;
			}

			// Nothing is created here, so a match that was never serialized is left out.
			SGEntry matchGroup = FindMatchGroup(GetMatchesGroup(match.SessionType, false), match.MatchID);
			if (matchGroup == null)
			{
				return;
			}

			SGEntry racksGroup = matchGroup.AddItem(SaveItemName.RACKS_GROUP_NAME, SGType.sgGroup, null);
			// This pads with empty rack groups so that Items[playerIndex] exists. For example,
			// index 2 with one rack group present adds two empty ones.
			while (racksGroup.Items.Count <= playerIndex)
			{
				racksGroup.AddItem(new SGEntry(SaveItemName.RACK_GROUP_NAME, SGType.sgGroup, null));
			}

			SGEntry rackGroup = racksGroup.Items[playerIndex];
			// The group is cleared and rewritten whole rather than merged with the old positions.
			rackGroup.Clear();
			WriteRack(rackGroup, GetEngineRack(playerIndex));
		}

		public static void DeleteMatchData(ScrabbleMatch match)
		{
			if (match == null)
			{
				return;
			}

			// FindMatchGroup returns null for a null matches group, so RemoveItem is reached only
			// when both groups exist.
			SGEntry matches = GetMatchesGroup(match.SessionType, false);
			SGEntry matchGroup = FindMatchGroup(matches, match.MatchID);
			if (matchGroup != null)
			{
				matches.RemoveItem(matchGroup);
			}
		}

		/// <summary>
		/// True when the save holds data for this match.
		/// </summary>
		public static bool IsValidMatch(ScrabbleMatch match)
		{
			if (match == null)
			{
				return false;
			}

			// Only the stored tree is consulted. An absent session or Matches group counts as no
			// data.
			return FindMatchGroup(GetMatchesGroup(match.SessionType, false), match.MatchID) != null;
		}

		/// <summary>
		/// Builds every saved match of the session with its users, moves and racks.
		/// </summary>
		public static void DeserializeAllMatches(MatchMode mode, ref List<ScrabbleMatch> matches)
		{
			if (matches == null)
			{
				// An existing list is appended to, not cleared.
				matches = new List<ScrabbleMatch>();
			}

			SGEntry matchesGroup = GetMatchesGroup(mode, false);
			if (matchesGroup == null)
			{
				return;
			}

			foreach (SGEntry matchGroup in matchesGroup.Items)
			{
				string matchId = GetString(matchGroup, SaveItemName.MATCH_ID, string.Empty);
				// Groups without a MATCH_ID can never be found again by FindMatchGroup, so they
				// are skipped.
				if (string.IsNullOrEmpty(matchId))
				{
					continue;
				}

				MatchProperties props = new MatchProperties();
				// A missing mode falls back to the session's mode. The other enum fields keep the
				// defaults of a new MatchProperties.
				props.GameMode = (MatchMode)GetInt(matchGroup, SaveItemName.MATCH_MODE, (int)mode);
				props.Language = (cyteria.bellevo.framework.LangID)GetInt(matchGroup, SaveItemName.MATCH_LANGUAGE, (int)props.Language);
				props.DictionaryType = (Dictionary.DictType)GetInt(matchGroup, SaveItemName.DICT_TYPE, (int)props.DictionaryType);
				props.SetupMode = (MatchSetupMode)GetInt(matchGroup, SaveItemName.MATCH_SETUP_MODE, (int)props.SetupMode);
				props.IsTeacherEnabled = GetBool(matchGroup, SaveItemName.IS_TEACHER_ENABLED, false);
				props.IsBestWordEnabled = GetBool(matchGroup, SaveItemName.IS_BEST_WORD_ENABLED, false);
				props.IsDuplicateMode = GetBool(matchGroup, SaveItemName.IS_DUPLICATE_MODE, false);
				props.AdsDisabled = GetBool(matchGroup, AdsDisabledKey, false);

				LocalMatch match = new LocalMatch(props, matchId, mode);
				// Without a global context, the match is used as built.
				cyteria.bellevo.framework.GlobalContext context = cyteria.bellevo.framework.GlobalContext.Get();
				if (context != null)
				{
					context.Inject(match);
				}

				SGEntry users = matchGroup.FindItem(SaveItemName.USERS_GROUP_NAME);
				if (users != null)
				{
					int index = 0;
					foreach (SGEntry userGroup in users.Items)
					{
						// A user group without an id gets its position as id, for example "1" for
						// the second user.
						string playerId = GetString(userGroup, SaveItemName.PLAYER_ID, index.ToString());
						PlayerType playerType = (PlayerType)GetInt(userGroup, SaveItemName.PLAYER_TYPE, (int)PlayerType.playerTypeLocal);
						string username = GetString(userGroup, SaveItemName.USERNAME, string.Empty);

						// Each player goes into both the properties and the match, so both list
						// the same users in save order.
						props.AddPlayer(playerId, playerType, username);

						ScrabbleUser user = new ScrabbleUser(playerType, playerId, index);
						user.Username = username;
						user.Points = GetInt(userGroup, SaveItemName.POINTS, 0);
						user.HasForfeited = GetBool(userGroup, SaveItemName.HAS_FORFEITED, false);
						user.BestWordLeft = GetInt(userGroup, SaveItemName.NBR_BEST_WORD_LEFT, 0);
						user.IsUsingBestWord = GetBool(userGroup, SaveItemName.IS_USING_BESTWORD, false);
						match.AddUser(user);
						++index;
					}
				}

				// A ref argument must be a variable of exactly type ScrabbleMatch, so the
				// LocalMatch is copied into one first.
				ScrabbleMatch scrabbleMatch = match;
				DeserializeAllMatchData(ref scrabbleMatch);
				matches.Add(scrabbleMatch);
			}
		}

		/// <summary>
		/// Refills the match's moves and racks from the save; what the match held before is kept,
		/// so callers clear it first.
		/// </summary>
		public static void DeserializeAllMatchData(ref ScrabbleMatch match)
		{
			if (match == null)
			{
				return;
			}

			// The lookup is by id and takes the first group with that id.
			SGEntry matchGroup = FindMatchGroup(GetMatchesGroup(match.SessionType, false), match.MatchID);
			if (matchGroup == null)
			{
				return;
			}

			SGEntry movesGroup = matchGroup.FindItem(SaveItemName.MOVES_GROUP_NAME);
			if (movesGroup != null)
			{
				foreach (SGEntry moveGroup in movesGroup.Items)
				{
					// Moves are added in stored order, which is the order SerializeMatch wrote
					// them.
					match.Properties.AddMove(ReadMove(moveGroup));
				}
			}

			SGEntry racksGroup = matchGroup.FindItem(SaveItemName.RACKS_GROUP_NAME);
			if (racksGroup != null)
			{
				foreach (SGEntry rackGroup in racksGroup.Items)
				{
					// Each rack group gives one list, in stored order, so rack i lines up with the
					// i-th rack written.
					List<int> tileIds = new List<int>();
					foreach (SGEntry tile in rackGroup.Items)
					{
						// Tile values are taken by position. The names of the position keys are
						// not checked.
						tileIds.Add(Convert.ToInt32(tile.Value));
					}
					match.AddRackTiles(tileIds);
				}
			}
		}

		#endregion

		#region Online match cache

		/// <summary>
		/// Replaces the cached matches of the session: recent ones always, completed ones only when
		/// a list is given. The session's cache file is then rewritten.
		/// </summary>
		public static void SerializeMayhemMatches(MatchMode mode, List<MayhemMatch> recentMatches, List<MayhemMatch> completedMatches, bool fullUpdate = false)
		{
			// Recent and completed matches share one Matches group and are told apart by
			// IN_RECENT_LIST.
			string sessionName = GetSessionGroupName(mode);
			SGEntry matches = GetMatchesGroup(mode, true);
			if (matches == null)
			{
				return;
			}

			if (recentMatches != null)
			{
				// Only the matching half is removed. The other half stays as cached.
				RemoveMayhemMatches(matches, true);
				foreach (MayhemMatch mayhemMatch in recentMatches)
				{
					WriteMayhemMatch(matches, mayhemMatch, true);
				}
			}

			if (completedMatches != null)
			{
				RemoveMayhemMatches(matches, false);
				foreach (MayhemMatch mayhemMatch in completedMatches)
				{
					WriteMayhemMatch(matches, mayhemMatch, false);
				}
			}

			// The file is rewritten even when both lists are null.
			if (SaveManager.Instance != null)
			{
				SaveManager.Instance.SaveOnlineMatches(sessionName);
			}
		}

		/// <summary>
		/// Reads the session's cache file, written by SaveManager.SaveOnlineMatches, into the tree.
		/// A missing or unreadable file leaves the session empty.
		/// </summary>
		public static void LoadOnlineMatchesFromFile(MatchMode mode)
		{
			string sessionName = GetSessionGroupName(mode);
			SGEntry session = GetGroup(sessionName, true);
			if (session == null)
			{
				return;
			}

			string json = null;
			// Only read exceptions are swallowed. Parsing runs outside the try, so its failures
			// still propagate.
			try
			{
				string path = SaveManager.GetGroupFileNameJson(sessionName + ".json");
				if (File.Exists(path))
				{
					json = File.ReadAllText(path);
				}
			}
			catch (Exception)
			{
				json = null;
			}

			if (!string.IsNullOrEmpty(json))
			{
				SaveManager.ParseJsonSave(json, ref session);
			}

			// The Matches group is ensured so that later reads and writes find it, whether or not
			// the file had one.
			if (session.FindItem(SaveItemName.MATCHES_GROUP_NAME) == null)
			{
				session.AddItem(SaveItemName.MATCHES_GROUP_NAME, SGType.sgGroup, null);
			}
		}

		/// <summary>
		/// Adds the cached recent (or completed) matches of the session to data.
		/// </summary>
		public static void DeserializeMayhemMatches(MatchMode mode, ref MayhemScrabbleMatchesData data, bool recent)
		{
			if (data == null)
			{
				data = new MayhemScrabbleMatchesData();
			}

			SGEntry matches = GetMatchesGroup(mode, false);
			if (matches == null)
			{
				return;
			}

			foreach (SGEntry matchGroup in matches.Items)
			{
				// A group without IN_RECENT_LIST counts as recent. RemoveMayhemMatches uses the
				// same default, so reads and removals agree.
				if (GetBool(matchGroup, SaveItemName.IN_RECENT_LIST, true) == recent)
				{
					data.List.Add(ReadMayhemMatch(matchGroup));
				}
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Not listed in SaveItemName: whether the match was started with ads turned off.
		/// </summary>
		private const string AdsDisabledKey = "AdsDisabled";
		/// <summary>
		/// These names are not in SaveItemName. Renaming any of them makes values saved under the
		/// old name read back as defaults.
		/// </summary>
		private const string PlaysGroupName = "Plays";
		private const string PlayGroupName = "Play";
		private const string WordsGroupName = "Words";
		private const string ScoresOfMoveKey = "ScoresOfMove";
		private const string IsJokerKey = "IsJoker";

		private static string PlayerNameKey(int index)
		{
			// Indexes 3 and up, and negative indexes, all map to PLAYER_NAME_4.
			switch (index)
			{
				case 0: return SaveItemName.PLAYER_NAME_1;
				case 1: return SaveItemName.PLAYER_NAME_2;
				case 2: return SaveItemName.PLAYER_NAME_3;
				default: return SaveItemName.PLAYER_NAME_4;
			}
		}

		private static string GetGameSetupGroupName(MatchMode mode)
		{
			switch (mode)
			{
				// Only these three modes keep a setup. Any other mode gives null, which GetGroup
				// treats as no group.
				case MatchMode.gameModeVsAI: return SaveItemName.GAME_SETUP_VS_CPU_GROUP_NAME;
				case MatchMode.gameModePassAndPlay: return SaveItemName.GAME_SETUP_PASS_N_PLAY_GROUP_NAME;
				case MatchMode.gameModeMasterEdition: return SaveItemName.GAME_SETUP_ME_GROUP_NAME;
				default: return null;
			}
		}

		private static string GetSessionGroupName(MatchMode mode)
		{
			switch (mode)
			{
				// Any other mode gives null, which makes GetGroup return null, so callers skip
				// such modes.
				case MatchMode.gameModeVsAI: return SaveItemName.SESSION_VS_CPU_GROUP_NAME;
				case MatchMode.gameModePassAndPlay: return SaveItemName.SESSION_PASS_N_PLAY_GROUP_NAME;
				case MatchMode.gameModeOnlineGuest: return SaveItemName.SESSION_GUEST_GROUP_NAME;
				case MatchMode.gameModeOnlineOrigin: return SaveItemName.SESSION_ORIGIN_GROUP_NAME;
				case MatchMode.gameModeOnlineFacebook: return SaveItemName.SESSION_FACEBOOK_GROUP_NAME;
				case MatchMode.gameModeMasterEdition: return SaveItemName.SESSION_MASTER_EDITION_GROUP_NAME;
				default: return null;
			}
		}

		/// <summary>
		/// A top-level group of the save tree; with create, a missing one is added.
		/// </summary>
		private static SGEntry GetGroup(string name, bool create)
		{
			SaveManager saveManager = SaveManager.Instance;
			if (saveManager == null || string.IsNullOrEmpty(name))
			{
				return null;
			}

			// Only the root's direct children are searched.
			SGEntry group = saveManager.RootGroup.FindItem(name);
			if (group == null && create)
			{
				group = saveManager.RootGroup.AddItem(name, SGType.sgGroup, null);
			}

			return group;
		}

		private static SGEntry GetMatchesGroup(MatchMode mode, bool create)
		{
			SGEntry session = GetGroup(GetSessionGroupName(mode), create);
			if (session == null)
			{
				return null;
			}

			SGEntry matches = session.FindItem(SaveItemName.MATCHES_GROUP_NAME);
			if (matches == null && create)
			{
				matches = session.AddItem(SaveItemName.MATCHES_GROUP_NAME, SGType.sgGroup, null);
			}

			return matches;
		}

		private static SGEntry FindMatchGroup(SGEntry matches, string matchId)
		{
			if (matches == null || string.IsNullOrEmpty(matchId))
			{
				return null;
			}

			foreach (SGEntry matchGroup in matches.Items)
			{
				// The first group with this id wins. Groups without an id compare as null and
				// never match.
				if (GetString(matchGroup, SaveItemName.MATCH_ID, null) == matchId)
				{
					return matchGroup;
				}
			}

			return null;
		}

		private static int GetInt(SGEntry group, string name, int defaultValue)
		{
			// A missing value gives the default. A present value is converted, so a value of the
			// wrong kind throws instead of defaulting; for example, "abc" makes Convert.ToInt32
			// throw FormatException.
			object value = group.GetValue(name, null);
			return value == null ? defaultValue : Convert.ToInt32(value);
		}

		private static long GetLong(SGEntry group, string name, long defaultValue)
		{
			object value = group.GetValue(name, null);
			return value == null ? defaultValue : Convert.ToInt64(value);
		}

		private static bool GetBool(SGEntry group, string name, bool defaultValue)
		{
			object value = group.GetValue(name, null);
			return value == null ? defaultValue : Convert.ToBoolean(value);
		}

		private static string GetString(SGEntry group, string name, string defaultValue)
		{
			object value = group.GetValue(name, null);
			return value == null ? defaultValue : Convert.ToString(value);
		}

		/// <summary>
		/// True when the engine holds this match, so its moves and racks are the live ones.
		/// </summary>
		private static bool IsLoadedInEngine(ScrabbleMatch match)
		{
			EngineAPI engineAPI = EngineAPI.Instance;
			if (!engineAPI.IsMatchLoaded)
			{
				return false;
			}

			MatchSessionManager sessionManager = MatchSessionManager.Instance;
			return sessionManager != null && sessionManager.CurrentMatch == match;
		}

		private static List<int> GetEngineRack(int playerIndex)
		{
			List<int> tileIds = new List<int>();
			IRackProxy rack = EngineAPI.Instance.GetPlayerByIndex(playerIndex).RackAsProxy;
			// Empty rack positions are skipped, so the ids are packed: tiles at positions 0 and 2
			// are saved as positions 0 and 1.
			for (int i = 0; i < rack.Size; i++)
			{
				ITileProxy tile = rack.GetTileProxyAtPosition(i);
				if (tile != null)
				{
					tileIds.Add(tile.Id);
				}
			}

			return tileIds;
		}

		private static void WriteRack(SGEntry rackGroup, List<int> tileIds)
		{
			for (int i = 0; i < tileIds.Count; i++)
			{
				// The key is the prefix plus the position index, starting at 0 for the first tile.
				rackGroup.AddItem(SaveItemName.RACK_POSITION_PREFIX + i, SGType.sgInt, tileIds[i]);
			}
		}

		private static void WriteMove(SGEntry movesGroup, Move move)
		{
			// The group name embeds MoveId, but ReadMove reads the id from the MOVE_ID value, not
			// from the name.
			SGEntry moveGroup = movesGroup.AddItem(new SGEntry(SaveItemName.MOVE_PREFIX + move.MoveId, SGType.sgGroup, null));
			moveGroup.AddItem(SaveItemName.MOVE_ID, SGType.sgInt, move.MoveId);
			moveGroup.AddItem(SaveItemName.MOVE_TYPE, SGType.sgInt, (int)move.Type);
			moveGroup.AddItem(SaveItemName.PLAYER_ID, SGType.sgString, move.PlayerId);
			moveGroup.AddItem(SaveItemName.NEXT_PLAYER_ID, SGType.sgString, move.NextPlayerId ?? string.Empty);
			// Only the count of exchanged tiles is saved, not which tiles they were.
			moveGroup.AddItem(SaveItemName.MOVE_TILES_EXCHANGED, SGType.sgInt, move.GetTilesExchangedCount());
			moveGroup.AddItem(ScoresOfMoveKey, SGType.sgInt, move.ScoresOfMove);

			WritePlayDatas(moveGroup, move.PlayDataList);

			SGEntry wordsGroup = moveGroup.AddItem(SaveItemName.SCRABBLE_WORDS_GROUP_NAME, SGType.sgGroup, null);
			for (int i = 0; i < move.WordList.Count; i++)
			{
				ScrabbleWord word = move.WordList[i];
				SGEntry wordGroup = wordsGroup.AddItem(SaveItemName.SCRABBLE_WORD_PREFIX + i, SGType.sgGroup, null);
				wordGroup.AddItem(SaveItemName.POINTS, SGType.sgInt, word.WordPoints);
				wordGroup.AddItem(SaveItemName.PLAYING_TILES_COUNT, SGType.sgInt, word.PlayingTilesCount);
				wordGroup.AddItem(SaveItemName.JOKER_COUNT, SGType.sgInt, word.JokerCount);
				WritePlayDatas(wordGroup, word.GetWordPlayData());
			}
		}

		private static void WritePlayDatas(SGEntry parent, IList<PlayData> playDatas)
		{
			SGEntry playDatasGroup = parent.AddItem(SaveItemName.PLAY_DATAS_GROUP_NAME, SGType.sgGroup, null);
			for (int i = 0; i < playDatas.Count; i++)
			{
				PlayData playData = playDatas[i];
				SGEntry playDataGroup = playDatasGroup.AddItem(SaveItemName.PLAY_DATA_PREFIX + i, SGType.sgGroup, null);
				playDataGroup.AddItem(SaveItemName.COLUMN, SGType.sgInt, playData.Column);
				playDataGroup.AddItem(SaveItemName.ROW, SGType.sgInt, playData.Row);
				playDataGroup.AddItem(SaveItemName.TILE_ID, SGType.sgInt, playData.TileId);
				// The letter is stored as its char code and cast back to char on read.
				playDataGroup.AddItem(SaveItemName.LETTER, SGType.sgInt, (int)playData.Letter);
				playDataGroup.AddItem(IsJokerKey, SGType.sgBool, playData.IsJoker);
			}
		}

		private static List<PlayData> ReadPlayDatas(SGEntry parent)
		{
			List<PlayData> playDatas = new List<PlayData>();
			SGEntry playDatasGroup = parent.FindItem(SaveItemName.PLAY_DATAS_GROUP_NAME);
			if (playDatasGroup != null)
			{
				foreach (SGEntry playDataGroup in playDatasGroup.Items)
				{
					// A missing letter reads as a space. The joker flag is applied by copying into
					// a second PlayData.
					PlayData playData = new PlayData(
						GetInt(playDataGroup, SaveItemName.COLUMN, 0),
						GetInt(playDataGroup, SaveItemName.ROW, 0),
						GetInt(playDataGroup, SaveItemName.TILE_ID, 0),
						(char)GetInt(playDataGroup, SaveItemName.LETTER, ' '));
					playDatas.Add(new PlayData(playData, GetBool(playDataGroup, IsJokerKey, false)));
				}
			}

			return playDatas;
		}

		private static Move ReadMove(SGEntry moveGroup)
		{
			// A missing type reads as a pass, and missing player ids read as empty strings.
			Move move = new Move(
				GetInt(moveGroup, SaveItemName.MOVE_ID, 0),
				(MoveType)GetInt(moveGroup, SaveItemName.MOVE_TYPE, (int)MoveType.pass),
				GetString(moveGroup, SaveItemName.PLAYER_ID, string.Empty),
				GetString(moveGroup, SaveItemName.NEXT_PLAYER_ID, string.Empty),
				GetInt(moveGroup, SaveItemName.MOVE_TILES_EXCHANGED, 0));
			move.ScoresOfMove = GetInt(moveGroup, ScoresOfMoveKey, 0);

			// Play data goes first, because each added word checks its tiles against it.
			foreach (PlayData playData in ReadPlayDatas(moveGroup))
			{
				move.AddPlayData(playData);
			}

			SGEntry wordsGroup = moveGroup.FindItem(SaveItemName.SCRABBLE_WORDS_GROUP_NAME);
			if (wordsGroup != null)
			{
				foreach (SGEntry wordGroup in wordsGroup.Items)
				{
					move.AddWord(new ScrabbleWord(ReadPlayDatas(wordGroup),
						GetInt(wordGroup, SaveItemName.POINTS, 0),
						GetInt(wordGroup, SaveItemName.PLAYING_TILES_COUNT, 0),
						GetInt(wordGroup, SaveItemName.JOKER_COUNT, 0)));
				}
			}

			return move;
		}

		private static void RemoveMayhemMatches(SGEntry matches, bool recent)
		{
			// This removes in place from Items. A group without the flag counts as recent.
			matches.Items.RemoveAll(matchGroup => GetBool(matchGroup, SaveItemName.IN_RECENT_LIST, true) == recent);
		}

		/// <summary>
		/// The match is kept under its URI, with the server data it was built from, so it can be
		/// rebuilt without a request; chat count and mute flag of an earlier save are carried over.
		/// </summary>
		private static void WriteMayhemMatch(SGEntry matches, MayhemMatch mayhemMatch, bool recent)
		{
			if (mayhemMatch == null)
			{
				return;
			}

			MayhemScrabbleMatchData data = mayhemMatch.MatchData;
			// The group is always appended. Callers first remove the matching half with
			// RemoveMayhemMatches, so a match is not listed twice within one half.
			SGEntry matchGroup = matches.AddItem(new SGEntry(SaveItemName.MATCH_GROUP_NAME, SGType.sgGroup, null));
			matchGroup.AddItem(SaveItemName.MATCH_ID, SGType.sgString, data.Properties.MatchURI);
			matchGroup.AddItem(SaveItemName.IN_RECENT_LIST, SGType.sgBool, recent);

			MayhemMatchProperties properties = data.Properties;
			// The TimeSpan is stored as ticks, and ReadMayhemMatch rebuilds it with new
			// TimeSpan(ticks).
			matchGroup.AddItem("LastUpdatedTimeDate", SGType.sgUInt64, properties.LastUpdatedTimeDate.Ticks);
			matchGroup.AddItem("LastUpdatedTimeMs", SGType.sgUInt64, properties.LastUpdatedTimeMs);
			matchGroup.AddItem("Access", SGType.sgString, properties.Access);
			matchGroup.AddItem("Title", SGType.sgString, properties.Title);
			matchGroup.AddItem("Description", SGType.sgString, properties.Description);
			matchGroup.AddItem("State", SGType.sgString, properties.State);
			matchGroup.AddItem("ChatRoomURI", SGType.sgString, properties.ChatRoomURI);
			matchGroup.AddItem("StartUserCount", SGType.sgInt, properties.StartUserCount);

			MayhemMatchBoardData board = data.Board;
			matchGroup.AddItem("BagSize", SGType.sgInt, board.BagSize);
			matchGroup.AddItem("Mode", SGType.sgString, board.Mode);
			matchGroup.AddItem("Speed", SGType.sgString, board.Speed);
			matchGroup.AddItem("Dictionary", SGType.sgString, board.Dictionary);
			matchGroup.AddItem("MatchEnding", SGType.sgString, board.MatchEnding);
			matchGroup.AddItem("DeleteAvailability", SGType.sgString, board.DeleteAvailability);
			matchGroup.AddItem("CurrentTurnUserId", SGType.sgString, board.CurrentTurnUserId);
			matchGroup.AddItem("ScorelessPlayCount", SGType.sgString, board.ScorelessPlayCount);

			// The online rack is one string stored under the rack group name, not a group of
			// positions.
			matchGroup.AddItem(SaveItemName.RACK_GROUP_NAME, SGType.sgString, data.Rack.TilesIds);

			SGEntry users = matchGroup.AddItem(SaveItemName.USERS_GROUP_NAME, SGType.sgGroup, null);
			foreach (MayhemMatchUserData user in data.Users)
			{
				SGEntry userGroup = users.AddItem(new SGEntry(SaveItemName.USER_GROUP_NAME, SGType.sgGroup, null));
				userGroup.AddItem("UserId", SGType.sgString, user.UserId);
				userGroup.AddItem("Status", SGType.sgString, user.Status);
				userGroup.AddItem("NudgeAvailability", SGType.sgString, user.NudgeAvailability);
				userGroup.AddItem("NudgeCount", SGType.sgInt, user.NudgeCount);
				userGroup.AddItem("NextNudgeDate", SGType.sgUInt64, user.NextNudgeDate);
				userGroup.AddItem("Bonus", SGType.sgInt, user.Bonus);
				userGroup.AddItem("Penality", SGType.sgInt, user.Penality);
				userGroup.AddItem("UserScore", SGType.sgInt, user.UserScore);
				userGroup.AddItem("RackSize", SGType.sgInt, user.RackSize);
				userGroup.AddItem("IsAdsDisabled", SGType.sgBool, user.IsAdsDisabled);
				userGroup.AddItem("IsRefundGiven", SGType.sgBool, user.IsRefundGiven);
				userGroup.AddItem("ChatMuteStatus", SGType.sgString, user.ChatMuteStatus);
			}

			SGEntry plays = matchGroup.AddItem(PlaysGroupName, SGType.sgGroup, null);
			foreach (MatchPlayData play in data.Plays)
			{
				SGEntry playGroup = plays.AddItem(new SGEntry(PlayGroupName, SGType.sgGroup, null));
				playGroup.AddItem("UserID", SGType.sgString, play.UserID);
				playGroup.AddItem("Type", SGType.sgString, play.Type);
				playGroup.AddItem("Data", SGType.sgString, play.Data);
				playGroup.AddItem("NextPlayerTurn", SGType.sgString, play.NextPlayerTurn ?? string.Empty);
				playGroup.AddItem("Score", SGType.sgInt, play.Score);
				playGroup.AddItem("TilesExchangeCount", SGType.sgInt, play.TilesExchangeCount);
				SGEntry words = playGroup.AddItem(WordsGroupName, SGType.sgGroup, null);
				foreach (string word in play.AllWords)
				{
					// Words have empty names and are read back by position only.
					words.AddItem(new SGEntry(string.Empty, SGType.sgString, word));
				}
			}
		}

		private static MayhemScrabbleMatchData ReadMayhemMatch(SGEntry matchGroup)
		{
			MayhemScrabbleMatchData data = new MayhemScrabbleMatchData(MatchDataSource.CachedStorage);

			MayhemMatchProperties properties = data.Properties;
			properties.MatchURI = GetString(matchGroup, SaveItemName.MATCH_ID, string.Empty);
			// Ticks round-trip exactly; for example, one second is stored as 10,000,000.
			properties.LastUpdatedTimeDate = new TimeSpan(GetLong(matchGroup, "LastUpdatedTimeDate", 0));
			properties.LastUpdatedTimeMs = GetLong(matchGroup, "LastUpdatedTimeMs", 0);
			properties.Access = GetString(matchGroup, "Access", string.Empty);
			properties.Title = GetString(matchGroup, "Title", string.Empty);
			properties.Description = GetString(matchGroup, "Description", string.Empty);
			properties.State = GetString(matchGroup, "State", string.Empty);
			properties.ChatRoomURI = GetString(matchGroup, "ChatRoomURI", string.Empty);
			properties.StartUserCount = GetInt(matchGroup, "StartUserCount", 0);

			MayhemMatchBoardData board = data.Board;
			board.BagSize = GetInt(matchGroup, "BagSize", 0);
			board.Mode = GetString(matchGroup, "Mode", string.Empty);
			board.Speed = GetString(matchGroup, "Speed", string.Empty);
			board.Dictionary = GetString(matchGroup, "Dictionary", string.Empty);
			board.MatchEnding = GetString(matchGroup, "MatchEnding", string.Empty);
			board.DeleteAvailability = GetString(matchGroup, "DeleteAvailability", string.Empty);
			board.CurrentTurnUserId = GetString(matchGroup, "CurrentTurnUserId", string.Empty);
			board.ScorelessPlayCount = GetString(matchGroup, "ScorelessPlayCount", string.Empty);

			data.Rack.TilesIds = GetString(matchGroup, SaveItemName.RACK_GROUP_NAME, string.Empty);

			SGEntry users = matchGroup.FindItem(SaveItemName.USERS_GROUP_NAME);
			if (users != null)
			{
				foreach (SGEntry userGroup in users.Items)
				{
					MayhemMatchUserData user = new MayhemMatchUserData();
					user.UserId = GetString(userGroup, "UserId", string.Empty);
					user.Status = GetString(userGroup, "Status", string.Empty);
					user.NudgeAvailability = GetString(userGroup, "NudgeAvailability", string.Empty);
					user.NudgeCount = GetInt(userGroup, "NudgeCount", 0);
					user.NextNudgeDate = GetLong(userGroup, "NextNudgeDate", 0);
					user.Bonus = GetInt(userGroup, "Bonus", 0);
					user.Penality = GetInt(userGroup, "Penality", 0);
					user.UserScore = GetInt(userGroup, "UserScore", 0);
					user.RackSize = GetInt(userGroup, "RackSize", 0);
					user.IsAdsDisabled = GetBool(userGroup, "IsAdsDisabled", false);
					user.IsRefundGiven = GetBool(userGroup, "IsRefundGiven", false);
					// A missing mute status keeps the value a new MayhemMatchUserData starts with.
					user.ChatMuteStatus = GetString(userGroup, "ChatMuteStatus", user.ChatMuteStatus);
					data.Users.Add(user);
				}
			}

			SGEntry plays = matchGroup.FindItem(PlaysGroupName);
			if (plays != null)
			{
				foreach (SGEntry playGroup in plays.Items)
				{
					MatchPlayData play = new MatchPlayData();
					play.UserID = GetString(playGroup, "UserID", string.Empty);
					play.Type = GetString(playGroup, "Type", string.Empty);
					play.Data = GetString(playGroup, "Data", string.Empty);
					// A null turn was saved as empty, so it reads back as empty, not null.
					play.NextPlayerTurn = GetString(playGroup, "NextPlayerTurn", string.Empty);
					play.Score = GetInt(playGroup, "Score", 0);
					play.TilesExchangeCount = GetInt(playGroup, "TilesExchangeCount", 0);
					SGEntry words = playGroup.FindItem(WordsGroupName);
					if (words != null)
					{
						foreach (SGEntry word in words.Items)
						{
							play.AllWords.Add(Convert.ToString(word.Value));
						}
					}
					data.PlaysAdd(play);
				}
			}

			return data;
		}

		#endregion
	}
}
