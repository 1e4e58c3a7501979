/*
 * Builds HTTPDescription request objects for the game server, with one static method per call, and
 * sends nothing itself. Each method appends a path to serverUrl and fills a string-to-string query
 * dictionary. It then picks a body: none, a JSON string written with LitJson's JsonWriter, or a
 * string-to-object dictionary passed to the five-argument overload. Path pieces such as userURI,
 * chatRoomURI and matchUri are concatenated as given, so they must carry their own leading slash.
 * The methods share no state, and ToLiteral and the two writeProperty overloads are the only
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using LitJson;
using Elements;
using System.Linq;

namespace Network
{
	public static class HTTPDescriptionMayhemFactory
	{
		/// <summary>
		/// The social ID goes into the path unescaped and the application name into the query map
		/// as app; for socialId "123" the path ends in /users/social/123.
		/// </summary>
		public static HTTPDescription CreateGetUser(string serverUrl, string application, string socialId)
		{
			string url = serverUrl;
			url += string.Format("/users/social/{0}", socialId);
			
			Dictionary<string, string> @params = new Dictionary<string, string>();
			@params["app"] = application;
			
			return new HTTPDescription(url, @params, HTTPMethod.METHOD_GET);
		}
		
		/// <summary>
		/// userURI is appended straight to serverUrl, so userURI "/users/9" gives a URL ending in
		/// /users/9/token. lang is always set, even when appLang is null, while sell_id is added
		/// only for a non-empty sellId.
		/// </summary>
		public static HTTPDescription CreateGetToken(string serverUrl, string userURI, string sellId, string appLang)
		{
			string url = serverUrl;
			url +=  string.Format("{0}/token", userURI);
			
			Dictionary<string, string> @params = new Dictionary<string, string>();
			@params["lang"] = appLang;
			
			Dictionary<string, object> content = new Dictionary<string, object>();
			
			if(!string.IsNullOrEmpty(sellId))
			{
				@params["sell_id"] = sellId;
			}
			
			return new HTTPDescription(url, @params, content, HTTPMethod.METHOD_GET, false);
		}
		
		public static HTTPDescription CreatePostClearToken(string serverUrl, string userURI)
		{
			// Posts with an empty query map and a JSON body holding only the clear flag.
			string url = serverUrl + string.Format("{0}/token/clear", userURI);
			
			Dictionary<string, object> content = new Dictionary<string, object>();
			content["clear"] = true;
			
			return new HTTPDescription(url, new Dictionary<string, string>(), content, HTTPMethod.METHOD_POST, true);
		}
		
		/// <summary>
		/// The body is a raw JSON array string of the IDs in list order; an empty list gives "[]",
		/// and a null list throws when the foreach enumerates it.
		/// </summary>
		public static HTTPDescription CreatePostUserlist(string serverUrl, List<string> mayhemUserIds)
		{
			string url = serverUrl;
			url += string.Format("/users/userlist");
			
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.WriteArrayStart();			
			foreach (string mayhemUserId in mayhemUserIds)
			{
				jsonWriter.Write(mayhemUserId);
			}
			jsonWriter.WriteArrayEnd();
						
			return new HTTPDescription(url, new Dictionary<string, string>(), jsonWriter.ToString(), HTTPMethod.METHOD_POST);
		}

		public static HTTPDescription CreateGetScrabbleMatchScore(string serverUrl, string matchId)
		{
			string url = serverUrl;
			url += string.Format("/matches/{0}/scores", matchId);
			
			return new HTTPDescription(url, new Dictionary<string, string>(), HTTPMethod.METHOD_GET);
		}

		/// <summary>
		/// The lastUpdatedTime query is written into the URL text rather than the query map, so the
		/// map stays empty and the value is not escaped here.
		/// </summary>
		public static HTTPDescription CreateGetScrabbleMatch(string serverUrl, string userId, string matchID, string lastUpdatedTime)
		{
			string url = serverUrl;
			url += string.Format("/users/{0}/matches/{1}?lastUpdatedTime={2}", userId, matchID, lastUpdatedTime);


			return new HTTPDescription(url, new Dictionary<string, string>(), HTTPMethod.METHOD_GET);
		}		
		/// <summary>
		/// Builds the same URL and GET request as CreateGetScrabbleMatch.
		/// </summary>
		public static HTTPDescription CreateGetScrabbleMatch_v3(string serverUrl, string userId, string matchID, string lastUpdatedTime)
		{
			string url = serverUrl;
			url += string.Format("/users/{0}/matches/{1}?lastUpdatedTime={2}", userId, matchID, lastUpdatedTime);


			return new HTTPDescription(url, new Dictionary<string, string>(), HTTPMethod.METHOD_GET);
		}
	

		/// <summary>
		/// All four values travel as query parameters in the map, so the GET carries no body.
		/// </summary>
		public static HTTPDescription CreateGetScrabbleMatches_v2(string serverUrl, string userId, string application, string filter, string pageSize, string lastUpdatedTime)
		{
			string url = serverUrl;
			url += string.Format("/users/{0}/matches", userId);

			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters["clientFilter"] = filter;
			parameters["lastUpdatedTime"] = lastUpdatedTime;
			parameters["application"] = application;
			parameters["pageSize"] = pageSize; //this is the number of matches 
			
			return new HTTPDescription(url, parameters, HTTPMethod.METHOD_GET);
		}
		
		/// <summary>
		/// Sends the same four values as CreateGetScrabbleMatches_v2, but as a JSON object in a
		/// POST to /matchesupdate, with lastUpdatedTime turned into a string and page fixed at "0";
		/// lastUpdatedTime 1700 is written as "1700".
		/// </summary>
		public static HTTPDescription CreateGetScrabbleMatchesUpdate_v3(string serverUrl, string userId, string application, string filter, string pageSize, long lastUpdatedTime)
		{
			string url = serverUrl;
			url += string.Format("/users/{0}/matchesupdate", userId);
			
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.WriteObjectStart();			
			jsonWriter.WritePropertyName("clientFilter");
			jsonWriter.Write(filter);
			jsonWriter.WritePropertyName("lastUpdatedTime");
			jsonWriter.Write(lastUpdatedTime.ToString());
			jsonWriter.WritePropertyName("application");
			jsonWriter.Write(application);
			jsonWriter.WritePropertyName("pageSize");
			jsonWriter.Write(pageSize); //this is the number of matches 
			jsonWriter.WritePropertyName("page");
			jsonWriter.Write("0");
			jsonWriter.WriteObjectEnd();
			
			return new HTTPDescription(url, new Dictionary<string, string>(), jsonWriter.ToString(), HTTPMethod.METHOD_POST);
		}
		
		/// <summary>
		/// POSTs the match query as a JSON object and adds an existingMoves object that maps each
		/// match ID in currentMatches to a number.
		/// </summary>
		public static HTTPDescription CreatePostScrabbleMatches_v3(string serverUrl, string userId, string application, string filter, string pageSize, long lastUpdatedTime, List<MayhemMatch> currentMatches)
		{
			string url = serverUrl;
			url += string.Format("/users/{0}/matches", userId);
			
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.WriteObjectStart();			
			jsonWriter.WritePropertyName("clientFilter");
			jsonWriter.Write(filter);
			jsonWriter.WritePropertyName("application");
			jsonWriter.Write(application);
			jsonWriter.WritePropertyName("pageSize");
			jsonWriter.Write(pageSize); //this is the number of matches 
			jsonWriter.WritePropertyName("page");
			jsonWriter.Write("0");
			
			jsonWriter.WritePropertyName("existingMoves");
			jsonWriter.WriteObjectStart();
			foreach(MayhemMatch match in currentMatches)
			{
				jsonWriter.WritePropertyName(match.MatchID);
				// A match gets its play count only when it has at most two users and more than one
				// play; otherwise it gets 0 and lastUpdatedTime is reset to 0. Because
				// lastUpdatedTime is written after this loop, one such match makes the whole
				// request send "0": two-player matches a and b with 3 and 1 plays give
				// {"a":3,"b":0} and lastUpdatedTime "0".
				if (match.MatchData.Users.Count <= 2 && match.MatchData.Plays.Count > 1)
				{
					jsonWriter.Write(match.MatchData.Plays.Count);
				}
				else
				{
					lastUpdatedTime = 0;
					jsonWriter.Write(0);
				}
			}
			jsonWriter.WriteObjectEnd();
			
			jsonWriter.WritePropertyName("lastUpdatedTime");
			jsonWriter.Write(lastUpdatedTime.ToString());
			jsonWriter.WriteObjectEnd();
			
			return new HTTPDescription(url, new Dictionary<string, string>(), jsonWriter.ToString(), HTTPMethod.METHOD_POST);
		}
		
		/// <summary>
		/// json is used as the POST body unchanged, and nothing here checks that it is valid JSON.
		/// </summary>
		public static HTTPDescription CreatePostUpdateMatch(string serverUrl, string userId, string matchId, string json)
		{
			string url = string.Format("{0}/users/{1}/matches/{2}", serverUrl, userId, matchId);

			Dictionary<string, string> parameters = new Dictionary<string, string>();

			return new HTTPDescription(url, parameters, json, HTTPMethod.METHOD_POST);
		}
		
		public static HTTPDescription CreateGetChatRoom(string serverUrl, string chatRoomURI, string chatEntryId)
		{
			string url = serverUrl;
			// chatRoomURI is passed to string.Format as the format string, so it must hold no
			// unmatched braces; the from parameter is added only for a non-empty chatEntryId.
			url += string.Format(chatRoomURI);
			Dictionary<string, string>@params = new Dictionary<string, string>();
			
			if(!string.IsNullOrEmpty(chatEntryId))
			{
				@params["from"] = chatEntryId;	
			}

			return new HTTPDescription(url, @params, HTTPMethod.METHOD_GET);
		}
		
		/// <summary>
		/// For game "scrabble" and dictionary "en", the three appends give serverUrl +
		/// /games/scrabble/dictionary/en/tiles.
		/// </summary>
		public static HTTPDescription CreateGetTiles(string serverUrl, string game, string dictionary)
		{
			string url = serverUrl;
			url += string.Format("/games/{0}", game);
			url += string.Format("/dictionary/{0}", dictionary);
			url += string.Format("/tiles");

			return new HTTPDescription(url, new Dictionary<string, string>(), HTTPMethod.METHOD_GET);
		}
		
		/// <summary>
		/// game travels as a query parameter, with an empty content dictionary and false passed to
		/// the five-argument overload.
		/// </summary>
		public static HTTPDescription CreateGetGamePreferences(string serverUrl, string game)
		{
			string url =serverUrl + "/gameprefs";
			
			Dictionary<string, string> @params = new Dictionary<string, string>();
			@params["game"] = game;
			
			Dictionary<string, object> content = new Dictionary<string, object>();
			
			return new HTTPDescription(url, @params, content, HTTPMethod.METHOD_GET, false);
		}
		
		/// <summary>
		/// The from index goes into the URL text, not the query map; startingIndex 5 gives
		/// /matches/{matchId}/plays?from=5.
		/// </summary>
		public static HTTPDescription CreateGetPlays(string serverUrl, string matchId, int startingIndex)
		{
			string url = serverUrl;
			url += string.Format("/matches/{0}", matchId);
			url += string.Format("/plays?from={0}", startingIndex);
			
			Dictionary<string, string> @params = new Dictionary<string, string>();

			Dictionary<string, object> content = new Dictionary<string, object>();

			return new HTTPDescription(url, @params, content, HTTPMethod.METHOD_GET, false);
		}
		
		/// <summary>
		/// wordLength is a query parameter on the dictionary path, which lacks the /tiles suffix
		/// that CreateGetTiles adds.
		/// </summary>
		public static HTTPDescription CreateGetWords(string serverUrl, string game, string dictionary, string wordLength)
		{
			string url = serverUrl;
			url += string.Format("/games/{0}", game);
			url += string.Format("/dictionary/{0}", dictionary);
			
			Dictionary<string, string> @params = new Dictionary<string, string>();
			@params["wordLength"] = wordLength;
			
			Dictionary<string, object> content = new Dictionary<string, object>();
			
			return new HTTPDescription(url, @params, content, HTTPMethod.METHOD_GET, false);
		}
		
		/// <summary>
		/// Despite the Get prefix, this POSTs the user IDs as a JSON array body built the same way
		/// as in CreatePostUserlist.
		/// </summary>
		public static HTTPDescription CreateGetStatsList(string serverUrl, List<string> userIds)
		{
			string url = serverUrl;
			url += string.Format("/users/stats");
			
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.WriteArrayStart();			
			foreach (string userId in userIds)
			{
				jsonWriter.Write(userId);
			}
			jsonWriter.WriteArrayEnd();
			
			return new HTTPDescription(url, new Dictionary<string, string>(), jsonWriter.ToString(), HTTPMethod.METHOD_POST);
		}
		
		/// <summary>
		/// messageId and local are query parameters on a fixed scrabblemessage path.
		/// </summary>
		public static HTTPDescription CreateGetMessage(string serverUrl, string messageId, string local)
		{
			string url = serverUrl;
			url += string.Format("/games/scrabble/scrabblemessage");
			
			Dictionary<string, string> @params = new Dictionary<string, string>();
			@params["messageId"]   = messageId;
			@params["local"]   = local;
			
			Dictionary<string, object> content = new Dictionary<string, object>();
			
			return new HTTPDescription(url, @params, content, HTTPMethod.METHOD_GET, false);
		}
		
		/// <summary>
		/// userId becomes the last path segment under /rest/store/user, and the request carries no
		/// parameters.
		/// </summary>
		public static HTTPDescription CreateGetMEStoreUserInventory(string serverUrl, string userId)
		{
			string url = serverUrl;
			url += string.Format("/rest/store/user");
			url += string.Format("/{0}", userId);
			
			Dictionary<string, string> @params = new Dictionary<string, string>();
			
			Dictionary<string, object> content = new Dictionary<string, object>();
			
			return new HTTPDescription(url, @params, content, HTTPMethod.METHOD_GET, false);
		}
		
		/// <summary>
		/// Sends platform, sku and local as query parameters to a fixed platform-information path.
		/// </summary>
		public static HTTPDescription CreateHandshake(string serverUrl, string platform, string sku, string local)
		{
			string url = serverUrl;
			url += string.Format("/games/scrabble/scrabbleplatforminformation");
			
			Dictionary<string, string> @params = new Dictionary<string, string>();
			@params["platform"]   = platform;
			@params["sku"]   = sku;
			@params["local"]   = local;
			
			Dictionary<string, object> content = new Dictionary<string, object>();
			
			return new HTTPDescription(url, @params, content, HTTPMethod.METHOD_GET, false);
		}
		
		private static string ToLiteral(string input)
		{
			var literal = new System.Text.StringBuilder(input.Length + 2);
            foreach (var c in input)
            {
                switch (c)
                {
                    case '\"': literal.Append("\\\""); break;
                    case '\\': literal.Append(@"\\"); break;
                    case '\0': literal.Append(@"\0"); break;
                    case '\a': literal.Append(@"\a"); break;
                    case '\b': literal.Append(@"\b"); break;
                    case '\f': literal.Append(@"\f"); break;
                    case '\n': literal.Append(@"\n"); break;
                    case '\r': literal.Append(@"\r"); break;
                    case '\t': literal.Append(@"\t"); break;
                    case '\v': literal.Append(@"\v"); break;
                    default:
                        // ASCII printable character
                        if (c >= 0x20 && c <= 0x7e)
                        {
                            literal.Append(c);
                        }
                        else
                        {
                            // As UTF16 escaped character
                            literal.Append(@"\u");
                            literal.Append(((int)c).ToString("x4"));
                        }
                        break;
                }
            }
            return literal.ToString();
		}
		
		public static HTTPDescription CreatePostChatEntry(string serverUrl, string chatroomId, string userId, string message)
		{
			string url = serverUrl;

			// chatroomId is appended to serverUrl as is, and the message is escaped with ToLiteral
			// before it goes into the body dictionary next to userId.
			url += string.Format("{0}", chatroomId);

			Dictionary<string, object>@params = new Dictionary<string, object>();
			@params["userId"] = userId;
			@params["message"] = ToLiteral(message);

			return new HTTPDescription(url, new Dictionary<string, string>(), @params, HTTPMethod.METHOD_POST, true);
		}

		public static HTTPDescription CreatePostChatMuteStatus(string serverUrl, string chatroomId, bool muteChat)
		{
			string url = serverUrl;
			
			string block = "chatentries";
			string replace = "mute";
			
			int _index;
			// Turns a chat-entries URI into the mute URI, so "/matches/7/chatentries" becomes
			// "/matches/7/mute". LastIndexOf only tests for presence, Replace then swaps every
			// occurrence, and a URI without chatentries is used unchanged. A null chatroomId
			// throws.
			_index = chatroomId.LastIndexOf(block); //if no matches are found, it returns -1.

			if (_index != -1)
			{
				 chatroomId = chatroomId.Replace(block,replace);
			}

			url += chatroomId;

			Dictionary<string, object>@params = new Dictionary<string, object>();
			@params["mute"] = muteChat;

			return new HTTPDescription(url, new Dictionary<string, string>(), @params, HTTPMethod.METHOD_POST, true);
		}

		/// <summary>
		/// Sets whether the user's chat is muted in every match.
		/// </summary>
		public static HTTPDescription CreatePostUserChatMuteStatus(string serverUrl, string userId, bool muteChat)
		{
			// Sends the same mute body as CreatePostChatMuteStatus, but the path is built from
			// userId rather than from a chat room URI.
			string url = serverUrl + string.Format("/users/{0}/chat/mute", userId);

			Dictionary<string, object>@params = new Dictionary<string, object>();
			@params["mute"] = muteChat;

			return new HTTPDescription(url, new Dictionary<string, string>(), @params, HTTPMethod.METHOD_POST, true);
		}

		public static HTTPDescription CreatePostPlay(string serverUrl, string matchId, string userId, string playType, IList<PlayData> playData)
		{
			string url = serverUrl;
			url += string.Format("/matches/{0}", matchId);
			url += string.Format("/users/{0}", userId);
			url += string.Format("/plays");
			
			Dictionary<string, object> @params = new Dictionary<string, object>();
			// playData is sent only together with a non-empty playType, and only when it holds at
			// least one entry; with no playType the body dictionary stays empty.
			if(!string.IsNullOrEmpty(playType))
			{
				@params["playType"] = playType;
				if(playData != null && playData.Count > 0)
				{
					@params["playData"] = playData;
				}
			}
			
			return new HTTPDescription(url, new Dictionary<string, string>(), @params, HTTPMethod.METHOD_POST, true);
		}
		
		public static HTTPDescription CreatePostUser(string serverUrl, string application, string socialId)
		{
			// Returns null instead of a request when socialId is "0" or empty, so callers must
			// check for null; a null socialId passes the first test and throws at Length.
			if (socialId == "0" || socialId.Length == 0)
			{
				return null;
			}

			string url = serverUrl;
			url += string.Format("/users");

			Dictionary<string, object> @params = new Dictionary<string, object>();
			@params["application"] = application;
			@params["appUserId"] = socialId;
			return new HTTPDescription(url, new Dictionary<string, string>(), @params, HTTPMethod.METHOD_POST, true);
		}
		
		public static HTTPDescription CreatePostMatch(string serverUrl, string userId, string applicationName, List<string> appUserIds, string userRating, Access gameAccess, int startUserCount, string dictionary, string speed, bool join, bool adsDisabled)
		{
			string url = serverUrl;
			url += string.Format("/users/{0}", userId);
			url += string.Format("/matches");

			string userCount = string.Empty;
			// privateMatch and joinMatch go into the body as booleans, while startUserCount and
			// adsDisabled become strings: 2 becomes "2" and true becomes "true".
			userCount += string.Format("{0}", startUserCount);
			
			Dictionary<string, object>@params = new Dictionary<string, object>();
			@params["userRating"] = userRating;
			@params["privateMatch"] = (gameAccess == Access.accessPrivate);
			@params["startUserCount"] = userCount;
			@params["dictionary"] = dictionary;
			@params["speed"] = speed;
			@params["joinMatch"] = join;
			@params["adsDisabled"] = adsDisabled ? "true" : "false";

			// app is added when Empty<string>() reports false for appUserIds or when join is set;
			// matchUserIds is added only in the first case.
			if(!appUserIds.Empty<string>() || join)
			{
				@params["app"] = applicationName;
			}
			
			if(!appUserIds.Empty<string>())
			{
				@params["matchUserIds"] = appUserIds;
			}
			return new HTTPDescription(url, new Dictionary<string, string>(), @params, HTTPMethod.METHOD_POST, true);
		}
		
		/// <summary>
		/// Despite its name, this POSTs to /rest/store/user/{userId}/disableads with adsDisabled as
		/// the string "true" or "false".
		/// </summary>
		public static HTTPDescription CreatePostLocalMatch(string serverUrl, string userId, bool adsDisabled)
		{
			string url = serverUrl;
			url += string.Format("/rest/store/user");
			url += string.Format("/{0}", userId);
			url += string.Format("/disableads");

			Dictionary<string, string>@params = new Dictionary<string, string>();
			
			Dictionary<string, object> content = new Dictionary<string, object>();
			content["adsDisabled"] = adsDisabled ? "true" : "false";
			return new HTTPDescription(url, @params, content, HTTPMethod.METHOD_POST, false);			
		}
		
		public static HTTPDescription CreatePostMatchUser(string serverUrl, string matchUri, string userId, string userRating)
		{
			string url = serverUrl;

			// matchUri is appended straight after userId, so it must start with a slash: userId
			// "u1" and matchUri "/matches/7" give /users/u1/matches/7.
			url += string.Format("/users/{0}{1}", userId, matchUri);
			Dictionary<string, string> @params = new Dictionary<string, string>();
			
			Dictionary<string, object> content = new Dictionary<string, object>();
			content["userRating"] = userRating;

			return new HTTPDescription(url, @params, content, HTTPMethod.METHOD_POST, false);
		}

		/// <summary>
		/// Despite its name, this only builds a GET of /users/{userId}/events with no parameters.
		/// </summary>
		public static HTTPDescription ProcessEventCompletionReward(string serverUrl, string userId)
		{

			string url = serverUrl;
			url += string.Format("/users/{0}", userId);
			url += string.Format("/events");
			Dictionary<string, string> @params = new Dictionary<string, string>();

			return new HTTPDescription(url, @params, HTTPMethod.METHOD_GET);
		}
		
		public static HTTPDescription CreatePostMELevelProgression(string serverUrl, string userId, string worldId, string levelId, string action, int worldsVersion, int score, int stars)
		{
			// The URL nests its segments in order, so version 3, world "w1" and level "l2" give
			// /rest/users/{userId}/progress/version/3/worlds/w1/levels/l2.
			string url = serverUrl;
			url += string.Format("/rest/users/{0}", userId);
			url += string.Format("/progress/version/{0}", worldsVersion);
			url += string.Format("/worlds/{0}", worldId);
			url += string.Format("/levels/{0}", levelId);

			Dictionary<string, string> @params = new Dictionary<string, string>();
			
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.WriteObjectStart();
		
			writeProperty(jsonWriter, "userId", userId);		
			writeProperty(jsonWriter, "levelUpdate", action);
			// score and stars are written only when action equals "START" exactly, with case
			// counting; for any other action the body holds just userId and levelUpdate.
			if(action == "START")
			{
				writeProperty(jsonWriter, "score", score);
				writeProperty(jsonWriter, "stars", stars);
			}
			
			jsonWriter.WriteObjectEnd();		
			return new HTTPDescription(url, @params, jsonWriter.ToString(), HTTPMethod.METHOD_POST);
		}
		
		/// <summary>
		/// Unlike its POST counterpart, this path has no /rest prefix and no world or level
		/// segments.
		/// </summary>
		public static HTTPDescription CreateGetMELevelProgression(string serverUrl, string userId)
		{
			string url = serverUrl;
			url += string.Format("/users/{0}", userId);
			url += "/progress";
	
			Dictionary<string, string> @params = new Dictionary<string, string>();
			
			Dictionary<string, object> content = new Dictionary<string, object>();
			
			return new HTTPDescription(url, @params, content, HTTPMethod.METHOD_GET, false);
		}	
		
		public static HTTPDescription CreateGetMEUserStatistics(string serverUrl, string userId)
		{
			string url = serverUrl;
			url += string.Format("/users/{0}", userId);
			url += "/statistics";
			
			Dictionary<string, string> @params = new Dictionary<string, string>();
			
			Dictionary<string, object> content = new Dictionary<string, object>();
			
			return new HTTPDescription(url, @params, content, HTTPMethod.METHOD_GET, false);
		}		
				
		public static HTTPDescription CreatePostMEVerifyReceipt_iOS(string serverUrl, string receipt, int itemId, string bundleId, string userId)
		{
			Dictionary<string, string> @params = new Dictionary<string, string>();
		
			string url = serverUrl;
			// The Apple path uses the /rest/v1.1 prefix, unlike the Google Play and Amazon paths
			// below.
			url += string.Format("/rest/v1.1/store/user");
			url += string.Format("/{0}", userId);
			url += string.Format("/payment/apple");
			
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.WriteObjectStart();
		
			writeProperty(jsonWriter, "signed_request", receipt);												
			writeProperty(jsonWriter, "itemId", itemId);			
			writeProperty(jsonWriter, "bundleId", bundleId);		
			
			jsonWriter.WriteObjectEnd();			
			return new HTTPDescription(url, @params, jsonWriter.ToString(), HTTPMethod.METHOD_POST);
		}
		
		/// <summary>
		/// Posts the receipt as signed_request, together with itemId and purchaseData, to
		/// /payment/googleplay.
		/// </summary>
		public static HTTPDescription CreatePostMEVerifyReceipt_GooglePlay(string serverUrl, string receipt, int itemId, string bundleId, string userId, string purchaseData)
		{
			Dictionary<string, string> @params = new Dictionary<string, string>();
		
			string url = serverUrl;
			url += string.Format("/rest/store/user");
			url += string.Format("/{0}", userId);
			url += string.Format("/payment/googleplay");
			
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.WriteObjectStart();
		
			writeProperty(jsonWriter, "signed_request", receipt);												
			writeProperty(jsonWriter, "itemId", itemId);
			writeProperty(jsonWriter, "purchaseData", purchaseData);
			
			jsonWriter.WriteObjectEnd();			
			return new HTTPDescription(url, @params, jsonWriter.ToString(), HTTPMethod.METHOD_POST);
		}
	
		/// <summary>
		/// The Amazon body carries amazonUserId and purchaseToken instead of signed_request, plus
		/// itemId and bundleId.
		/// </summary>
		public static HTTPDescription CreatePostMEVerifyReceipt_Amazon(string serverUrl, string purchaseToken, int itemId, string bundleId, string userId, string amazonUserId)
		{
			Dictionary<string, string> @params = new Dictionary<string, string>();
		
			string url = serverUrl;
			url += string.Format("/rest/store/user");
			url += string.Format("/{0}", userId);
			url += string.Format("/payment/amazon");
			
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.WriteObjectStart();
		
			writeProperty(jsonWriter, "amazonUserId", amazonUserId);																
			writeProperty(jsonWriter, "itemId", itemId);			
			writeProperty(jsonWriter, "purchaseToken", purchaseToken);
			writeProperty(jsonWriter, "bundleId", bundleId);
			
			jsonWriter.WriteObjectEnd();			
			return new HTTPDescription(url, @params, jsonWriter.ToString(), HTTPMethod.METHOD_POST);
		}
			
		public static HTTPDescription CreatePostMEPurchaseItem(string serverUrl, int itemId, string userId, string platform)
		{
			string url = serverUrl;
			url += string.Format("/rest/store/user");
			url += string.Format("/{0}", userId);
			url += string.Format("/purchase");
			
			Dictionary<string, string> @params = new Dictionary<string, string>();
			
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.WriteObjectStart();
		
			// itemId is written as a JSON number and platform as a JSON string.
			writeProperty(jsonWriter, "itemId", itemId);			
			writeProperty(jsonWriter, "platform", platform);
			
			jsonWriter.WriteObjectEnd();
			
			return new HTTPDescription(url, @params, jsonWriter.ToString(), HTTPMethod.METHOD_POST);
		}
		
		public static HTTPDescription CreatePostMEUseItem(string serverUrl, string itemCode, string userId, int quantity)
		{
			string url = serverUrl;
			url += string.Format("/rest/store/inventory");
			url += string.Format("/{0}", userId);
			
			Dictionary<string, string> @params = new Dictionary<string, string>();
			
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.WriteObjectStart();			

			writeProperty(jsonWriter, "userId", userId);
			// The inventory object is keyed by the item code itself, so itemCode "A1" with
			// quantity 3 gives {"userId":…,"inventory":{"A1":3}}.
			jsonWriter.WritePropertyName("inventory");
			jsonWriter.WriteObjectStart();
			writeProperty(jsonWriter, itemCode, quantity);
			jsonWriter.WriteObjectEnd();
			
			jsonWriter.WriteObjectEnd();
			
			return new HTTPDescription(url, @params, jsonWriter.ToString(), HTTPMethod.METHOD_POST);
		}
		
		/// <summary>
		/// Both writeProperty overloads write a name/value pair into an open object. Overload
		/// resolution picks a JSON string for string values and a JSON number for int values, so
		/// itemId 5 is written as 5, not "5".
		/// </summary>
		private static void writeProperty(JsonWriter writer, string name, string value)
		{
			writer.WritePropertyName(name);
			writer.Write(value);
		}
		
		private static void writeProperty(JsonWriter writer, string name, int value)
		{
			writer.WritePropertyName(name);
			writer.Write(value);
		}
		
		public static HTTPDescription CreateClearPNToken(string serverUrl, string userId)
		{
			// POSTs to /users/{userId}/device with a fixed one-entry dictionary body through the
			// five-argument overload.
			string url = string.Format("{0}/users/{1}/device", serverUrl, userId);
			Dictionary<string, string> @params = new Dictionary<string, string>();
			Dictionary<string,object> body = new Dictionary<string, object>();
			body.Add("Hello", "World");
			return new HTTPDescription(url, @params, body, HTTPMethod.METHOD_POST, false);
		}
		
		public static HTTPDescription CreateAskNSD2016Status(string serverUrl)
		{
			// A fixed-path GET with no parameters or body; CreateGetBestWord below has the same
			// shape.
			string url = serverUrl + "/scrabbleday/time";			
			return new HTTPDescription(url, new Dictionary<string, string>(), HTTPMethod.METHOD_GET);
		}
		
		public static HTTPDescription CreateGetBestWord(string serverUrl)
		{
			string url = serverUrl + "/scrabbleday/bestword";			
			return new HTTPDescription(url, new Dictionary<string, string>(), HTTPMethod.METHOD_GET);
		}
				
		public static HTTPDescription CreateSetRackOrder(string serverUrl, string matchId, string userId, int[] rack)
		{
			// This URL carries an /api/v2 prefix. The body is
			// {"action":"SAVE_RACK_ORDER","rack":[…]} with the ints in array order, so rack
			// {3,0,1} gives "rack":[3,0,1]. A null rack throws at rack.Length.
			string url = string.Format("{0}/api/v2/users/{1}/matches/{2}", serverUrl, userId, matchId);

			
			JsonWriter writer = new JsonWriter();
			writer.WriteObjectStart();
		
			writer.WritePropertyName("action");
			writer.Write("SAVE_RACK_ORDER");
			
			writer.WritePropertyName("rack");
			writer.WriteArrayStart();			
			for(int i = 0; i < rack.Length; ++i)
			{
				writer.Write(rack[i]);
			}
			writer.WriteArrayEnd();
			
			writer.WriteObjectEnd();
			
			return new HTTPDescription(url, new Dictionary<string, string>(), writer.ToString(), HTTPMethod.METHOD_POST);
		}

		
	}
}
