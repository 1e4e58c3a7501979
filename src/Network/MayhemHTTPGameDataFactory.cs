using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Network
{
	/// <summary>
	/// Turns the game server's JSON answers into the HTTPMayhem* reply objects, picked by request
	/// type. Keys are the reply classes' field names. An answer flagged as a JSON error, or one whose
	/// root holds an "Error" object, fills ErrorData and nothing else.
	/// </summary>
	public class MayhemHTTPGameDataFactory : IHTTPGameDataFactory
	{
		public HTTPGameData CreateGameData(RequestType type, string answerString, bool hasErrorAnswerInJSON, WWW client)
		{
			HTTPGameData gameData = CreateEmptyGameData(type);
			// A missing client leaves url empty rather than null.
			gameData.url = client != null ? client.url : string.Empty;

			JsonData root = null;
			// A null, empty or whitespace-only answer is no error: the empty reply object comes
			// back with ResultCode untouched.
			if (!string.IsNullOrEmpty(answerString) && answerString.Trim().Length > 0)
			{
				try
				{
					root = JsonMapper.ToObject(answerString);
				}
				catch (Exception)
				{
					// An answer that is not JSON is reported as an error of unknown type.
					gameData.ErrorData = new HTTPMayhemErrorData { Type = "INVALID_ANSWER", Message = answerString };
					// ResultCode 1 marks every failed parse and every server error in this
					// factory.
					gameData.ResultCode = 1;
					return gameData;
				}
			}

			if (root == null)
			{
				return gameData;
			}

			// Only an object root is checked for errors, so an array root is filled normally even
			// when the answer was flagged. When flagged without an "Error" key, the root itself is
			// read as the error.
			if (root.IsObject && (hasErrorAnswerInJSON || root.ContainsKey("Error")))
			{
				gameData.ErrorData = ReadError(root.ContainsKey("Error") ? root["Error"] : root);
				gameData.ResultCode = 1;
				return gameData;
			}

			FillGameData(type, gameData, root);
			return gameData;
		}

		private static HTTPGameData CreateEmptyGameData(RequestType type)
		{
			// The use-item request types form a span, so they are matched by range before the
			// switch. Every value from START to END inclusive gets HTTPMayhemUseData.
			if (type >= RequestType.MAYHEM_POST_ME_USE_ITEM_START && type <= RequestType.MAYHEM_POST_ME_USE_ITEM_END)
			{
				return new HTTPMayhemUseData();
			}

			switch (type)
			{
			case RequestType.MAYHEM_GET_USER:
				return new HTTPMayhemGetUserData();
			case RequestType.MAYHEM_POST_USER:
				return new HTTPMayhemPostUser();
			case RequestType.MAYHEM_GET_TOKEN:
				return new HTTPMayhemGetTokenData();
			case RequestType.MAYHEM_POST_STATSLIST:
				return new HTTPMayhemGetUserStatsData();
			case RequestType.MAYHEM_POST_USERLIST:
				return new HTTPMayhemPostUserListData();
			case RequestType.MAYHEM_GET_SCRABBLE_MATCHES:
			case RequestType.MAYHEM_GET_PUBLIC_MATCHES:
			case RequestType.MAYHEM_GET_SCRABBLE_MATCHES_V2:
			case RequestType.MAYHEM_GET_SCRABBLE_MATCHES_UPDATE_V3:
			case RequestType.MAYHEM_POST_SCRABBLE_MATCHES_V3:
				return new HTTPMayhemScrabbleMatchesData();
			case RequestType.MAYHEM_GET_SCRABBLE_MATCH:
			case RequestType.MAYHEM_GET_SCRABBLE_MATCH_V3:
				// Preset so that an empty answer, which skips FillGameData, still yields a
				// non-null Match.
				return new HTTPMayhemScrabbleMatchData { Match = new MayhemScrabbleMatchData(MatchDataSource.FullUpdate) };
			case RequestType.MAYHEM_GET_PLAYS:
				return new HTTPMatchPlaysData();
			case RequestType.MAYHEM_GET_PLAY:
				return new HTTPMatchMatchPlayData();
			case RequestType.MAYHEM_GET_SCRABBLE_MATCH_USER_SCORES:
				return new HTTPMatchUserScoresData();
			case RequestType.MAYHEM_POST_PLAY:
				return new HTTPMayhemPostPlayData();
			case RequestType.MAYHEM_POST_MATCH:
				return new HTTPMayhemPostMatch();
			case RequestType.MAYHEM_GET_BOARD:
				return new HTTPMayhemMatchBoardData();
			case RequestType.MAYHEM_GET_RACK:
				return new HTTPMayhemMatchRackData();
			case RequestType.MAYHEM_GET_CHAT_ROOM:
				return new HTTPMayhemChatRoomData();
			case RequestType.MAYHEM_GET_CHAT_ENTRY:
				return new HTTPMayhemChatEntryData();
			case RequestType.MAYHEM_POST_CHAT_MUTESTATUS:
				return new HTTPMayhemPostData();
			case RequestType.MAYHEM_POST_USER_MUTE_CHAT:
			case RequestType.MAYHEM_GET_USER_MUTE_CHAT:
				return new HTTPMayhemUserMuteChatStatus();
			case RequestType.MAYHEM_GET_TILES:
				return new HTTPMayhemMatchTilesData();
			case RequestType.MAYHEM_GET_GAME_PREFERENCES:
				return new HTTPMayhemGamePreferencesData();
			case RequestType.MAYHEM_GET_WORDS:
				return new HTTPMayhemGameWordsData();
			case RequestType.MAYHEM_GET_MESSAGE:
				return new HTTPMayhemGetMessageData();
			case RequestType.MAYHEM_GET_BEST_WORD:
				return new HTTPMayhemGetBestWord();
			case RequestType.MAYHEM_GET_NSD_2016_STATUS:
			case RequestType.MAYHEM_ASK_SERVER_TIME:
				return new HTTPMayhemGetNSD2016Status();
			case RequestType.MAYHEM_GET_ME_STORE_USER_INVENTORY:
				return new HTTPMayhemStoreUserInventoryData();
			case RequestType.MAYHEM_POST_ME_VERIFY_RECEIPT:
				return new HTTPMayhemReceiptVerificationData();
			case RequestType.MAYHEM_POST_ME_PURCHASE_ITEM:
				return new HTTPMayhemPurchaseData();
			case RequestType.MAYHEM_GET_ME_PROGRESSION:
			case RequestType.MAYHEM_POST_ME_PROGRESSION:
				return new HTTMasterEditionProgressData();
			case RequestType.MAYHEM_GET_ME_USERSTATISTIC:
				return new HTTMasterEditionUserStatisticsData();
			default:
				// Types with no entry get a plain HTTPGameData, which FillGameData leaves
				// unfilled.
				return new HTTPGameData();
			}
		}

		private static void FillGameData(RequestType type, HTTPGameData gameData, JsonData root)
		{
			// Dispatch is by the reply object's type, and the first match wins. A reply class
			// deriving from one tested earlier would be filled by that earlier branch, so a branch
			// for a subclass belongs above its base.
			if (gameData is HTTPMayhemGetUserData)
			{
				JsonData user = Child(root, "User");
				HTTPMayhemGetUserData data = (HTTPMayhemGetUserData)gameData;
				data.User.URI = Str(user, "URI");
				data.User.SignupTime = Date(user, "SignupTime");
			}
			else if (gameData is HTTPMayhemPostUser)
			{
				((HTTPMayhemPostUser)gameData).userID = Str(root, "userID");
			}
			else if (gameData is HTTPMayhemGetTokenData)
			{
				JsonData token = Child(root, "Token");
				MayhemGetTokenData data = ((HTTPMayhemGetTokenData)gameData).Token;
				data.Uid = Str(token, "Uid");
				data.SessionKey = Str(token, "SessionKey");
				data.ExpirationDate = Long(token, "ExpirationDate");
				data.IsLogglyEnabled = Bool(token, "IsLogglyEnabled");
			}
			else if (gameData is HTTPMayhemGetUserStatsData)
			{
				HTTPMayhemGetUserStatsData data = (HTTPMayhemGetUserStatsData)gameData;
				foreach (JsonData stat in Items(root, "StatsUser"))
				{
					MayhemGetUserStatsData statData = new MayhemGetUserStatsData();
					statData.UserId = Str(stat, "UserId");
					statData.StatTypeId = Int(stat, "StatTypeId");
					statData.Value = Int(stat, "Value");
					statData.StringValue = Str(stat, "StringValue");
					statData.Rank = Str(stat, "Rank");
					data.StatsUser.Add(statData);
				}
			}
			else if (gameData is HTTPMayhemPostUserListData)
			{
				HTTPMayhemPostUserListData data = (HTTPMayhemPostUserListData)gameData;
				foreach (JsonData user in Items(root, "Users"))
				{
					MayhemPostUserListPropertiesData userData = new MayhemPostUserListPropertiesData();
					userData.MayhemUserID = Str(user, "MayhemUserID");
					userData.SocialUserID = Str(user, "SocialUserID");
					string lastActivity = Str(user, "LastActivity");
					// An absent or empty LastActivity leaves the field as the class initialises
					// it.
					if (lastActivity.Length > 0)
					{
						userData.LastActivity = NetworkUtils.GetTimeSpanFromString(lastActivity);
					}
					userData.SignupTime = Date(user, "SignupTime");
					data.Users.List.Add(userData);
				}
			}
			else if (gameData is HTTPMayhemScrabbleMatchesData)
			{
				HTTPMayhemScrabbleMatchesData data = (HTTPMayhemScrabbleMatchesData)gameData;
				foreach (JsonData match in Items(root, "Matches"))
				{
					data.Matches.List.Add(ReadMatch(match, MatchDataSource.FullUpdate));
				}
				// existingMatches is only replaced when the key holds an array. An empty array
				// gives an empty set, while an absent key leaves the field as constructed.
				if (root.IsObject && root.ContainsKey("existingMatches") && root["existingMatches"] != null && root["existingMatches"].IsArray)
				{
					data.existingMatches = new HashSet<string>();
					foreach (JsonData id in Items(root, "existingMatches"))
					{
						// Duplicate ids collapse into one entry in the set.
						data.existingMatches.Add(AsString(id));
					}
				}
			}
			else if (gameData is HTTPMayhemScrabbleMatchData)
			{
				((HTTPMayhemScrabbleMatchData)gameData).Match = ReadMatch(Child(root, "Match"), MatchDataSource.FullUpdate);
			}
			else if (gameData is HTTPMatchPlaysData)
			{
				HTTPMatchPlaysData data = (HTTPMatchPlaysData)gameData;
				data.updateTime = Long(root, "updateTime");
				data.matchFinished = Bool(root, "matchFinished");
				foreach (JsonData play in Items(root, "Plays"))
				{
					data.Plays.Add(ReadPlay(play));
				}
			}
			else if (gameData is HTTPMatchMatchPlayData)
			{
				((HTTPMatchMatchPlayData)gameData).Play = ReadPlay(Child(root, "Play"));
			}
			else if (gameData is HTTPMatchUserScoresData)
			{
				HTTPMatchUserScoresData data = (HTTPMatchUserScoresData)gameData;
				foreach (JsonData user in Items(root, "Users"))
				{
					data.Users.Add(ReadMatchUser(user));
				}
			}
			else if (gameData is HTTPMayhemPostPlayData)
			{
				HTTPMayhemPostPlayData data = (HTTPMayhemPostPlayData)gameData;
				data.matchId = Str(root, "matchId");
				data.playId = Int(root, "playId");
			}
			else if (gameData is HTTPMayhemPostMatch)
			{
				((HTTPMayhemPostMatch)gameData).matchID = Str(root, "matchID");
			}
			else if (gameData is HTTPMayhemMatchBoardData)
			{
				((HTTPMayhemMatchBoardData)gameData).Board = ReadBoard(Child(root, "Board"));
			}
			else if (gameData is HTTPMayhemMatchRackData)
			{
				((HTTPMayhemMatchRackData)gameData).Rack.TilesIds = Str(Child(root, "Rack"), "TilesIds");
			}
			else if (gameData is HTTPMayhemChatRoomData)
			{
				ReadChatRoom(Child(root, "ChatRoom"), ((HTTPMayhemChatRoomData)gameData).ChatRoom);
			}
			else if (gameData is HTTPMayhemChatEntryData)
			{
				((HTTPMayhemChatEntryData)gameData).ChatEntry = ReadChatEntry(Child(root, "ChatEntry"));
			}
			else if (gameData is HTTPMayhemPostData)
			{
				JsonData post = Child(root, "Post");
				HTTPMayhemPostData data = (HTTPMayhemPostData)gameData;
				data.Post.URI = Str(post, "URI");
				data.Post.SignupTime = Date(post, "SignupTime");
			}
			else if (gameData is HTTPMayhemUserMuteChatStatus)
			{
				((HTTPMayhemUserMuteChatStatus)gameData).IsMute = Bool(root, "IsMute");
			}
			else if (gameData is HTTPMayhemMatchTilesData)
			{
				HTTPMayhemMatchTilesData data = (HTTPMayhemMatchTilesData)gameData;
				foreach (JsonData tile in Items(root, "Tiles"))
				{
					MayhemTileData tileData = new MayhemTileData();
					tileData.ID = Str(tile, "ID");
					tileData.Letter = Str(tile, "Letter");
					tileData.Score = Str(tile, "Score");
					data.Tiles.List.Add(tileData);
				}
			}
			else if (gameData is HTTPMayhemGamePreferencesData)
			{
				HTTPMayhemGamePreferencesData data = (HTTPMayhemGamePreferencesData)gameData;
				foreach (JsonData preference in Items(root, "GamePreferences"))
				{
					MayhemGamePreferenceData preferenceData = new MayhemGamePreferenceData();
					preferenceData.Code = Str(preference, "Code");
					preferenceData.Value = Str(preference, "Value");
					data.GamePreferences.List.Add(preferenceData);
				}
			}
			else if (gameData is HTTPMayhemGameWordsData)
			{
				((HTTPMayhemGameWordsData)gameData).Dictionary.Words = Str(Child(root, "Dictionary"), "Words");
			}
			else if (gameData is HTTPMayhemGetMessageData)
			{
				((HTTPMayhemGetMessageData)gameData).MessageData.Message = Str(Child(root, "MessageData"), "Message");
			}
			else if (gameData is HTTPMayhemGetBestWord)
			{
				HTTPMayhemGetBestWord data = (HTTPMayhemGetBestWord)gameData;
				data.BestWord = Str(root, "BestWord");
				data.Score = Int(root, "Score");
				data.MayhemID = Str(root, "MayhemID");
				data.Dictionary = Str(root, "Dictionary");
			}
			else if (gameData is HTTPMayhemGetNSD2016Status)
			{
				HTTPMayhemGetNSD2016Status data = (HTTPMayhemGetNSD2016Status)gameData;
				data.EventStartTime = Long(root, "EventStartTime");
				data.EventFinishTime = Long(root, "EventFinishTime");
				data.ServerTime = Long(root, "ServerTime");
			}
			else if (gameData is HTTPMayhemStoreUserInventoryData)
			{
				JsonData inventory = Child(root, "Data");
				MayhemStoreUserInventoryData data = ((HTTPMayhemStoreUserInventoryData)gameData).Data;
				data.UserId = Str(inventory, "UserId");
				data.ScrabbleCash = Int(inventory, "ScrabbleCash");
				data.CreationDate = Str(inventory, "CreationDate");
				data.UpdateDate = Str(inventory, "UpdateDate");
				data.Inventories = ReadInventories(Child(inventory, "Inventories"));
			}
			else if (gameData is HTTPMayhemReceiptVerificationData)
			{
				// With no Data array, the result is an empty array rather than null.
				List<MayhemReceiptVerificationData> results = new List<MayhemReceiptVerificationData>();
				foreach (JsonData result in Items(root, "Data"))
				{
					MayhemReceiptVerificationData resultData = new MayhemReceiptVerificationData();
					resultData.ScrabbleCash = Int(result, "ScrabbleCash");
					resultData.ErrorCode = Int(result, "ErrorCode");
					resultData.ErrorType = Str(result, "ErrorType");
					resultData.ErrorField = Str(result, "ErrorField");
					results.Add(resultData);
				}
				((HTTPMayhemReceiptVerificationData)gameData).Data = results.ToArray();
			}
			else if (gameData is HTTPMayhemPurchaseData)
			{
				JsonData purchase = Child(root, "Data");
				MayhemPurchaseData data = ((HTTPMayhemPurchaseData)gameData).Data;
				data.ItemKey = Int(purchase, "ItemKey");
				data.ScrabbleCash = Int(purchase, "ScrabbleCash");
				data.ErrorCode = Int(purchase, "ErrorCode");
				data.ErrorType = Str(purchase, "ErrorType");
				data.ErrorField = Str(purchase, "ErrorField");
				data.Inventories = ReadInventories(Child(purchase, "Inventories"));
			}
			else if (gameData is HTTPMayhemUseData)
			{
				JsonData use = Child(root, "Data");
				MayhemUseData data = ((HTTPMayhemUseData)gameData).Data;
				data.ErrorCode = Int(use, "ErrorCode");
				data.ErrorType = Str(use, "ErrorType");
				data.ErrorField = Str(use, "ErrorField");
				data.Inventories = ReadInventories(Child(use, "Inventories"));
			}
			else if (gameData is HTTMasterEditionProgressData)
			{
				JsonData progress = Child(root, "Data");
				MasterEditionProgressData data = ((HTTMasterEditionProgressData)gameData).Data;
				data.UserId = Str(progress, "UserId");
				data.HLA_World = Str(progress, "HLA_World");
				data.HLA_Level = Str(progress, "HLA_Level");
				data.LivesRemaining = Int(progress, "LivesRemaining");
				data.TimeUntilLifeGeneration = Int(progress, "TimeUntilLifeGeneration");
				data.ScrabbleCash = Int(progress, "ScrabbleCash");
			}
			else if (gameData is HTTMasterEditionUserStatisticsData)
			{
				JsonData statistics = Child(root, "Data");
				MasterEditionUserStatisticsData data = ((HTTMasterEditionUserStatisticsData)gameData).Data;
				data.UserId = Str(statistics, "UserId");
				data.BestWord = Str(statistics, "BestWord");
				data.TimePerPlay = Int(statistics, "TimePerPlay");
				data.TotalWins = Int(statistics, "TotalWins");
				data.TotalLoses = Int(statistics, "TotalLoses");
				data.TotalStars = Int(statistics, "TotalStars");
				data.BestWordValue = Int(statistics, "BestWordValue");
				foreach (JsonData level in Items(statistics, "Levels"))
				{
					MasterEditionUserStatisticsData.Level levelData = new MasterEditionUserStatisticsData.Level();
					levelData.WorldId = Str(level, "WorldId");
					levelData.LevelId = Str(level, "LevelId");
					levelData.Score = Int(level, "Score");
					levelData.Stars = Int(level, "Stars");
					data.Levels.Add(levelData);
				}
			}
		}

		/// <summary>
		/// Reads one match object: Properties, Board, Rack, Users, Plays, NewPlays and ChatRoom.
		/// </summary>
		public static MayhemScrabbleMatchData ReadMatch(JsonData match, MatchDataSource source)
		{
			MayhemScrabbleMatchData data = new MayhemScrabbleMatchData(source);

			JsonData properties = Child(match, "Properties");
			data.Properties.MatchURI = Str(properties, "MatchURI");
			data.Properties.ChatRoomURI = Str(properties, "ChatRoomURI");
			data.Properties.State = Str(properties, "State");
			data.Properties.Access = Str(properties, "Access");
			data.Properties.Title = Str(properties, "Title");
			data.Properties.Description = Str(properties, "Description");
			data.Properties.StartUserCount = Int(properties, "StartUserCount");
			// A missing value reads as 0, so LastUpdatedTimeDate then holds the ticks of
			// NetworkUtils.epoch itself.
			data.Properties.LastUpdatedTimeMs = Long(properties, "LastUpdatedTimeMs");
			// Kept as ticks since year 1, as MayhemMatch.ResetLastUpdateTime stores it.
			data.Properties.LastUpdatedTimeDate = new TimeSpan(NetworkUtils.epoch.AddMilliseconds(data.Properties.LastUpdatedTimeMs).Ticks);

			data.Board = ReadBoard(Child(match, "Board"));
			data.Rack.TilesIds = Str(Child(match, "Rack"), "TilesIds");

			foreach (JsonData user in Items(match, "Users"))
			{
				data.Users.Add(ReadMatchUser(user));
			}
			foreach (JsonData play in Items(match, "Plays"))
			{
				data.PlaysAdd(ReadPlay(play));
			}
			foreach (JsonData play in Items(match, "NewPlays"))
			{
				data.NewPlaysAdd(ReadPlay(play));
			}
			ReadChatRoom(Child(match, "ChatRoom"), data.ChatRoom);

			return data;
		}

		private static MayhemMatchBoardData ReadBoard(JsonData board)
		{
			MayhemMatchBoardData data = new MayhemMatchBoardData();
			data.BagSize = Int(board, "BagSize");
			data.Mode = Str(board, "Mode");
			data.Speed = Str(board, "Speed");
			data.Dictionary = Str(board, "Dictionary");
			data.MatchEnding = Str(board, "MatchEnding");
			data.DeleteAvailability = Str(board, "DeleteAvailability");
			data.CurrentTurnUserId = Str(board, "CurrentTurnUserId");
			data.ScorelessPlayCount = Str(board, "ScorelessPlayCount");
			return data;
		}

		private static MayhemMatchUserData ReadMatchUser(JsonData user)
		{
			MayhemMatchUserData data = new MayhemMatchUserData();
			data.UserId = Str(user, "UserId");
			data.UserScore = Int(user, "UserScore");
			data.RackSize = Int(user, "RackSize");
			data.Bonus = Int(user, "Bonus");
			data.Penality = Int(user, "Penality");
			data.Status = Str(user, "Status");
			data.NudgeAvailability = Str(user, "NudgeAvailability");
			data.NudgeCount = Int(user, "NudgeCount");
			data.NextNudgeDate = Long(user, "NextNudgeDate");
			data.IsAdsDisabled = Bool(user, "IsAdsDisabled");
			data.IsRefundGiven = Bool(user, "IsRefundGiven");
			// Unlike the other fields, a missing ChatMuteStatus keeps the value
			// MayhemMatchUserData starts with instead of becoming empty.
			data.ChatMuteStatus = Str(user, "ChatMuteStatus", data.ChatMuteStatus);
			return data;
		}

		private static MatchPlayData ReadPlay(JsonData play)
		{
			MatchPlayData data = new MatchPlayData();
			data.UserID = Str(play, "UserID");
			data.Type = Str(play, "Type");
			data.Data = Str(play, "Data");
			data.NextPlayerTurn = Str(play, "NextPlayerTurn");
			data.Score = Int(play, "Score");
			data.TilesExchangeCount = Int(play, "TilesExchangeCount");
			foreach (JsonData word in Items(play, "AllWords"))
			{
				data.AllWords.Add(AsString(word));
			}
			return data;
		}

		private static void ReadChatRoom(JsonData chatRoom, MayhemChatRoomData data)
		{
			foreach (JsonData entry in Items(chatRoom, "ChatEntries"))
			{
				data.ChatEntries.Add(ReadChatEntry(entry));
			}
		}

		private static MayhemChatEntryData ReadChatEntry(JsonData entry)
		{
			MayhemChatEntryData data = new MayhemChatEntryData();
			data.ChatEntryID = Int(entry, "ChatEntryID");
			data.UserId = Str(entry, "UserId");
			data.Message = Str(entry, "Message");
			data.Date = Long(entry, "Date");
			// Filled in when the chat room shows the entry; empty until then, as the entry is copied with the match.
			data.RealLocalDate = string.Empty;
			return data;
		}

		private static MayhemStoreUserInventories ReadInventories(JsonData inventories)
		{
			MayhemStoreUserInventories data = new MayhemStoreUserInventories();
			JsonData simpleInventory = Child(inventories, "SimpleInventory");
			// Only an object is read. Each key is copied with its value read by Int, so a
			// non-numeric value becomes 0.
			if (simpleInventory != null && simpleInventory.IsObject)
			{
				foreach (string key in simpleInventory.Keys)
				{
					data.SimpleInventory[key] = Int(simpleInventory, key);
				}
			}
			data.AdRemovalAwardExpiryDate = Str(inventories, "AdRemovalAwardExpiryDate");
			return data;
		}

		private static HTTPMayhemErrorData ReadError(JsonData error)
		{
			HTTPMayhemErrorData data = new HTTPMayhemErrorData();
			data.Type = Str(error, "Type");
			data.Field = Str(error, "Field");
			data.Message = Str(error, "Message");
			data.Words = Str(error, "Words");
			return data;
		}

		#region JSON helpers
		/// <summary>
		/// Returns null for a null parent, a non-object or a missing key. Readers can therefore
		/// chain Child calls, and the typed readers fall back to their defaults instead of
		/// throwing.
		/// </summary>
		private static JsonData Child(JsonData parent, string key)
		{
			if (parent != null && parent.IsObject && parent.ContainsKey(key))
			{
				return parent[key];
			}
			return null;
		}

		/// <summary>
		/// Yields nothing unless the key holds an array, so a missing or wrongly typed list reads
		/// as empty.
		/// </summary>
		private static IEnumerable<JsonData> Items(JsonData parent, string key)
		{
			JsonData array = Child(parent, key);
			if (array != null && array.IsArray)
			{
				for (int i = 0; i < array.Count; i++)
				{
					yield return array[i];
				}
			}
		}

		private static string AsString(JsonData value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			if (value.IsString)
			{
				return (string)value;
			}
			// Numbers and booleans keep their JSON text, e.g. 42 gives "42".
			return value.ToJson();
		}

		/// <summary>
		/// A missing key gives def, which is empty unless the caller passes another. A present
		/// value that is not a string is converted by AsString.
		/// </summary>
		private static string Str(JsonData parent, string key, string def = "")
		{
			JsonData value = Child(parent, key);
			return value != null ? AsString(value) : def;
		}

		private static long Long(JsonData parent, string key)
		{
			JsonData value = Child(parent, key);
			if (value == null)
			{
				return 0;
			}
			// Checked in this order: int, long, then double truncated toward zero (12.9 gives 12),
			// then text parsed as a long. Text that does not parse, such as "abc" or "12.5", gives
			// 0, because TryParse leaves the result at 0 on failure.
			if (value.IsInt)
			{
				return (int)value;
			}
			if (value.IsLong)
			{
				return (long)value;
			}
			if (value.IsDouble)
			{
				return (long)(double)value;
			}
			long result;
			long.TryParse(AsString(value), out result);
			return result;
		}

		private static int Int(JsonData parent, string key)
		{
			// In the default unchecked context the cast keeps only the low 32 bits. For example,
			// 4294967297 (2^32 + 1) becomes 1, and values above int.MaxValue can turn negative.
			return (int)Long(parent, key);
		}

		private static bool Bool(JsonData parent, string key)
		{
			JsonData value = Child(parent, key);
			if (value == null)
			{
				return false;
			}
			if (value.IsBoolean)
			{
				return (bool)value;
			}
			// Text is compared after ToLower, so "True" and "TRUE" read as true. Numbers such as 1
			// read as false.
			return AsString(value).ToLower() == "true";
		}

		/// <summary>
		/// A date comes as milliseconds since the Unix epoch; a missing one stays DateTime.MinValue.
		/// </summary>
		private static DateTime Date(JsonData parent, string key)
		{
			// The Child check comes first because Long would turn a missing key into 0, which is a
			// real instant. A present but unparsable value still reaches the converter as "0".
			if (Child(parent, key) == null)
			{
				return DateTime.MinValue;
			}
			return NetworkUtils.GetDateTimeFromString(Long(parent, key).ToString());
		}
		#endregion
	}
}
