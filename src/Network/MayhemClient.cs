using System.Collections.Generic;
using cyteria.bellevo.framework;
using Elements;

namespace Network
{
	/// <summary>
	/// Game-server client for one sign-in method. Owns the session, the token updater and the
	/// logout FSM; builds each request from HTTPDescriptionMayhemFactory and hands the session token
	/// to every request that needs a signed-in user, so such requests wait until the token is valid.
	/// </summary>
	public class MayhemClient : ClientRequestBuilder, ILoggable
	{
		/// <summary>
		/// Cheat commands for online matches, carried by CheatsSignals.CheatOnlineMatch.
		/// </summary>
		public class CheatsForOnlineGames
		{
		}

		private MayhemSession _mayhemSession;
		private TokenUpdater _tokenUpdater;
		private LogoutFSM _logoutFSM;

		/// <summary>
		/// The session is created first because the base Session, the token updater and every
		/// request read from it. _logoutFSM starts null, which IsLoggingOut reports as not logging
		/// out.
		/// </summary>
		public MayhemClient(string authMethod)
		{
			_mayhemSession = new MayhemSession(authMethod, NimbleManager);
			Session = _mayhemSession;
			GameDataFactory = new MayhemHTTPGameDataFactory();
			HeadersBuilder = new MayhemHTTPHeadersBuilder();

			_tokenUpdater = new TokenUpdater();
			_tokenUpdater.SetMayhemClient(this);
			_logoutFSM = null;
		}

		#region Session
		public MayhemSession MayhemSession
		{
			get { return _mayhemSession; }
		}

		public bool IsMayhemTokenValid
		{
			get { return !_mayhemSession.ServerToken.IsExpired; }
		}

		/// <summary>
		/// For the base builder, a token is available exactly when the session key has not expired.
		/// </summary>
		public override bool IsTokenAvailable
		{
			get { return IsMayhemTokenValid; }
		}

		/// <summary>
		/// True from StartLogoutFSM until ShutdownLogoutFSM drops the FSM. After a successful
		/// logout that happens one frame after OnLogoutSucceed.
		/// </summary>
		public bool IsLoggingOut
		{
			get { return _logoutFSM != null; }
		}

		public MayhemMatch CurrentMayhemMatch
		{
			get { return _mayhemSession.CurrentMatch; }
		}

		/// <summary>
		/// Stores the new session key, puts it on the requests still waiting, and keeps it fresh
		/// with the token updater from now on.
		/// </summary>
		public void SetToken(string sessionKey, long timespan, bool isLogglyEnabled)
		{
			// Order matters: the session must hold the new key before its ServerToken is handed to
			// the updater. Waiting requests get the key before the updater starts refreshing it.
			_mayhemSession.SetToken(sessionKey, timespan);
			OnClientTokenUpdate(sessionKey);
			_tokenUpdater.SetToken(_mayhemSession.ServerToken, isLogglyEnabled);
		}

		/// <summary>
		/// Marks the current key as expired, so the token updater asks for a new one on its next
		/// tick; requests needing the session wait until then.
		/// </summary>
		public void ForceTokenRefresh()
		{
			// With no key ever set there is nothing to expire, so the call does nothing. Otherwise
			// the same key is kept with a lifetime of 0.
			if (!string.IsNullOrEmpty(_mayhemSession.Token))
			{
				_mayhemSession.ServerToken.Update(_mayhemSession.Token, 0);
			}
		}

		/// <summary>
		/// Called by the token updater when the server cannot give a token. The updater is stopped
		/// a frame later, outside the request callback that reported the error.
		/// </summary>
		public void OnMayhemServerUnavailable()
		{
			if (this.IsLogEnabled())
			{
				this.Log("MayhemClient: Mayhem server unavailable, token updates stopped.", LoggingCategory.MayhemClientsAndUsers);
			}
			// Deferred by one frame so the updater is not stopped from inside its own error
			// callback.
			CoroutineCreator.Instance.DelayActionOneFrame(_tokenUpdater.Stop);
		}

		public string GetMayhemURL(bool bHasMh)
		{
			return GetServerURL(ServerAPI.SERVER_MAYHEM);
		}

		public int GetLocalPlayerIndex(MayhemMatch match)
		{
			return match.GetPlayerIndex(_mayhemSession.UserID);
		}

		public void OnMatchCreated(MayhemMatch match)
		{
			_mayhemSession.OnMatchCreated(match);
		}

		/// <summary>
		/// Makes the match current and asks the server for its full data.
		/// </summary>
		public void ResumeMatch(IGameDataListener listener, MayhemMatch match)
		{
			_mayhemSession.ResumeMatch(match);
			// The match is made current before the request. "0" as the last-updated time is what
			// asks for the full match data.
			GetScrabbleMatch_v3(listener, match.MatchID, "0");
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			_tokenUpdater.Update();
		}

		public override void Shutdown()
		{
			ShutdownLogoutFSM();
			_tokenUpdater.Clear();
			base.Shutdown();
		}

		protected override void LogoutImpl()
		{
			_tokenUpdater.Clear();
		}
		#endregion

		#region Logout
		public void StartLogoutFSM(Authenticator authenticator)
		{
			// Any FSM already running is shut down first, so at most one logout FSM exists at a
			// time.
			ShutdownLogoutFSM();
			_logoutFSM = new LogoutFSM(this, authenticator);
			_logoutFSM.Init();
			_logoutFSM.Start();
		}

		/// <summary>
		/// Clears the session's token on the server. Returns false when no request was sent.
		/// </summary>
		public bool StopReceivingPushNotifications(IGameDataListener listener)
		{
			// Same test as UserId. Without a signed-in user nothing is registered, and the caller
			// learns this through the return value, not the listener.
			if (_mayhemSession.LoggedUser == null || string.IsNullOrEmpty(_mayhemSession.UserID))
			{
				return false;
			}
			HTTPDescription description = HTTPDescriptionMayhemFactory.CreatePostClearToken(GetServerURL(ServerAPI.SERVER_MAYHEM), _mayhemSession.UserURI);
			// Passing the session token holds this request until the key is valid.
			CreateAndRegisterRequest(RequestType.MAYHEM_POST_CLEAR_TOKEN, description, listener, _mayhemSession.ServerToken);
			return true;
		}

		/// <summary>
		/// Called by the logout FSM when it has finished: the session and token are dropped and the
		/// FSM is shut down a frame later, outside its own state callback.
		/// </summary>
		public void OnLogoutSucceed()
		{
			Logout();
			// Deferred so the FSM is not shut down from inside the state callback that reported
			// success. IsLoggingOut stays true until then.
			CoroutineCreator.Instance.DelayActionOneFrame(ShutdownLogoutFSM);
		}

		private void ShutdownLogoutFSM()
		{
			// Does nothing without an FSM. It may therefore run from Shutdown, StartLogoutFSM and
			// the delayed call after logout, in any order.
			if (_logoutFSM != null)
			{
				_logoutFSM.Shutdown();
				_logoutFSM = null;
			}
		}
		#endregion

		#region Requests
		private string MayhemUrl
		{
			get { return GetServerURL(ServerAPI.SERVER_MAYHEM); }
		}

		private string MayhemUrl_v2
		{
			get { return GetServerURL_v2(ServerAPI.SERVER_MAYHEM); }
		}

		private string MayhemUrl_v3
		{
			get { return GetServerURL_v3(ServerAPI.SERVER_MAYHEM); }
		}

		private string MEUrl
		{
			get { return GetServerURL(ServerAPI.SERVER_ME); }
		}

		/// <summary>
		/// The signed-in user's Mayhem id, or null while there is none; a request for a user is
		/// then not built and its listener hears of a failure.
		/// </summary>
		private string UserId
		{
			get
			{
				if (_mayhemSession.LoggedUser == null || string.IsNullOrEmpty(_mayhemSession.UserID))
				{
					return null;
				}
				return _mayhemSession.UserID;
			}
		}

		/// <summary>
		/// Registers a request that needs the session: it is held until the token is valid.
		/// </summary>
		private void SendWithSession(RequestType type, HTTPDescription description, IGameDataListener listener)
		{
			CreateAndRegisterRequest(type, description, listener, _mayhemSession.ServerToken);
		}

		public void GetUser(IGameDataListener listener, string application, string socialId)
		{
			// Sent without the session token, so it is not held while there is no valid key;
			// PostUser likewise.
			CreateAndRegisterRequest(RequestType.MAYHEM_GET_USER, HTTPDescriptionMayhemFactory.CreateGetUser(MayhemUrl, application, socialId), listener);
		}

		public void PostUser(IGameDataListener listener, string application, string socialId)
		{
			CreateAndRegisterRequest(RequestType.MAYHEM_POST_USER, HTTPDescriptionMayhemFactory.CreatePostUser(MayhemUrl, application, socialId), listener);
		}

		public void GetToken(IGameDataListener listener)
		{
			// Not tied to the session token, because this request obtains the key and so is not
			// made to wait for one. Without a user, a null description is registered.
			HTTPDescription description = UserId == null ? null : HTTPDescriptionMayhemFactory.CreateGetToken(MayhemUrl, _mayhemSession.UserURI, SellId, AppLang);
			CreateAndRegisterRequest(RequestType.MAYHEM_GET_TOKEN, description, listener);
		}

		public void GetScrabbleMatch(IGameDataListener listener, string matchID, string lastUpdatedTime)
		{
			// UserId is read once so the null test and the value sent cannot differ. A null
			// description goes through the same path, so the listener still hears back.
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_GET_SCRABBLE_MATCH, userId == null ? null : HTTPDescriptionMayhemFactory.CreateGetScrabbleMatch(MayhemUrl, userId, matchID, lastUpdatedTime), listener);
		}

		public void GetScrabbleMatch_v3(IGameDataListener listener, string matchID, string lastUpdatedTime)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_GET_SCRABBLE_MATCH_V3, userId == null ? null : HTTPDescriptionMayhemFactory.CreateGetScrabbleMatch_v3(MayhemUrl_v3, userId, matchID, lastUpdatedTime), listener);
		}

		public void GetScrabbleMatches_v2(IGameDataListener listener, string application, string filter, string pageSize, string lastUpdatedTime)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_GET_SCRABBLE_MATCHES_V2, userId == null ? null : HTTPDescriptionMayhemFactory.CreateGetScrabbleMatches_v2(MayhemUrl_v2, userId, application, filter, pageSize, lastUpdatedTime), listener);
		}

		public void GetScrabbleMatchesUpdate_v3(IGameDataListener listener, string application, string filter, string pageSize, long lastUpdatedTime)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_GET_SCRABBLE_MATCHES_UPDATE_V3, userId == null ? null : HTTPDescriptionMayhemFactory.CreateGetScrabbleMatchesUpdate_v3(MayhemUrl_v3, userId, application, filter, pageSize, lastUpdatedTime), listener);
		}

		public void GetPostScrabbleMatches_v3(IGameDataListener listener, string application, string filter, string pageSize, long lastUpdatedTime, List<MayhemMatch> currentMatches)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_POST_SCRABBLE_MATCHES_V3, userId == null ? null : HTTPDescriptionMayhemFactory.CreatePostScrabbleMatches_v3(MayhemUrl_v3, userId, application, filter, pageSize, lastUpdatedTime, currentMatches), listener);
		}

		public void GetScrabbleMatchUserScores(IGameDataListener listener, string matchId)
		{
			// No user check here: the request needs only the match id and the session.
			SendWithSession(RequestType.MAYHEM_GET_SCRABBLE_MATCH_USER_SCORES, HTTPDescriptionMayhemFactory.CreateGetScrabbleMatchScore(MayhemUrl, matchId), listener);
		}

		public void GetGamePlays(IGameDataListener listener, string matchID, int startingIndex)
		{
			SendWithSession(RequestType.MAYHEM_GET_PLAYS, HTTPDescriptionMayhemFactory.CreateGetPlays(MayhemUrl, matchID, startingIndex), listener);
		}

		public void GetChatRoom(IGameDataListener listener, string chatRoomURI, string chatEntryId = "")
		{
			SendWithSession(RequestType.MAYHEM_GET_CHAT_ROOM, HTTPDescriptionMayhemFactory.CreateGetChatRoom(MayhemUrl, chatRoomURI, chatEntryId), listener);
		}

		public void PostChatEntry(IGameDataListener listener, string chatroomId, string userId, string message)
		{
			// Uses the userId passed in, not the session's user.
			SendWithSession(RequestType.MAYHEM_POST_CHAT_ENTRY, HTTPDescriptionMayhemFactory.CreatePostChatEntry(MayhemUrl, chatroomId, userId, message), listener);
		}

		public void PostChatMuteStatus(IGameDataListener listener, string chatroomId, string userId, bool muteChat)
		{
			SendWithSession(RequestType.MAYHEM_POST_CHAT_MUTESTATUS, HTTPDescriptionMayhemFactory.CreatePostChatMuteStatus(MayhemUrl, chatroomId, muteChat), listener);
		}

		public void PostUserChatMuteStatus(IGameDataListener listener, bool muteChat)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_POST_USER_MUTE_CHAT, userId == null ? null : HTTPDescriptionMayhemFactory.CreatePostUserChatMuteStatus(MayhemUrl, userId, muteChat), listener);
		}

		public void GetTiles(IGameDataListener listener, string game, string dictionary)
		{
			SendWithSession(RequestType.MAYHEM_GET_TILES, HTTPDescriptionMayhemFactory.CreateGetTiles(MayhemUrl, game, dictionary), listener);
		}

		public void GetGamePreferences(IGameDataListener listener, string game)
		{
			SendWithSession(RequestType.MAYHEM_GET_GAME_PREFERENCES, HTTPDescriptionMayhemFactory.CreateGetGamePreferences(MayhemUrl, game), listener);
		}

		public void GetStatsList(IGameDataListener listener, List<string> mayhemUserIds)
		{
			SendWithSession(RequestType.MAYHEM_POST_STATSLIST, HTTPDescriptionMayhemFactory.CreateGetStatsList(MayhemUrl, mayhemUserIds), listener);
		}

		public void PostUserlist(IGameDataListener listener, List<string> mayhemUserIds)
		{
			SendWithSession(RequestType.MAYHEM_POST_USERLIST, HTTPDescriptionMayhemFactory.CreatePostUserlist(MayhemUrl, mayhemUserIds), listener);
		}

		public void PostUpdateMatch(IGameDataListener listener, string matchId, string json)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_POST_UPDATE_MATCH, userId == null ? null : HTTPDescriptionMayhemFactory.CreatePostUpdateMatch(MayhemUrl, userId, matchId, json), listener);
		}

		/// <summary>
		/// Plays in the current match.
		/// </summary>
		public void PostPlay(IGameDataListener listener, string playType, IList<PlayData> playData)
		{
			MayhemMatch match = CurrentMayhemMatch;
			// With no current match the id is null, and the overload then registers a null
			// description.
			PostPlay(listener, playType, playData, match != null ? match.MatchID : null);
		}

		public void PostPlay(IGameDataListener listener, string playType, IList<PlayData> playData, string matchId)
		{
			string userId = UserId;
			// An empty match id is refused here as well as a missing user.
			HTTPDescription description = (userId == null || string.IsNullOrEmpty(matchId)) ? null : HTTPDescriptionMayhemFactory.CreatePostPlay(MayhemUrl, matchId, userId, playType, playData);
			SendWithSession(RequestType.MAYHEM_POST_PLAY, description, listener);
		}

		public void PostPlay_v3(IGameDataListener listener, string playType, string matchId, string userId)
		{
			// Takes the user id from the caller and sends no play data. It shares
			// MAYHEM_POST_PLAY, so its reply is read as HTTPMayhemPostPlayData.
			SendWithSession(RequestType.MAYHEM_POST_PLAY, HTTPDescriptionMayhemFactory.CreatePostPlay(MayhemUrl_v3, matchId, userId, playType, null), listener);
		}

		public void PostMatch(IGameDataListener listener, string applicationName, List<string> appUserIds, Access gameAccess, int startUserCount, string dictionary, string speed, bool join, bool adsDisabled)
		{
			string userId = UserId;
			// The session's current rating is sent along with the new match.
			HTTPDescription description = userId == null ? null : HTTPDescriptionMayhemFactory.CreatePostMatch(MayhemUrl, userId, applicationName, appUserIds, _mayhemSession.UserRating, gameAccess, startUserCount, dictionary, speed, join, adsDisabled);
			SendWithSession(RequestType.MAYHEM_POST_MATCH, description, listener);
		}

		public void PostLocalMatch(IGameDataListener listener, bool adsDisabled)
		{
			string userId = UserId;
			// Goes to the ME server but shares MAYHEM_POST_MATCH with PostMatch, so the reply is
			// read the same way.
			SendWithSession(RequestType.MAYHEM_POST_MATCH, userId == null ? null : HTTPDescriptionMayhemFactory.CreatePostLocalMatch(MEUrl, userId, adsDisabled), listener);
		}

		public void SetRackOrder(IGameDataListener listener, string matchId, int[] rack)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_POST_SCRABBLE_MATCH_SET_USER_RACK_ORDER, userId == null ? null : HTTPDescriptionMayhemFactory.CreateSetRackOrder(MayhemUrl_v2, matchId, userId, rack), listener);
		}

		public void ClearPNToken(IGameDataListener listener)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_CLEAR_PN_TOKEN, userId == null ? null : HTTPDescriptionMayhemFactory.CreateClearPNToken(MayhemUrl, userId), listener);
		}

		public void AskNSD2016Status(IGameDataListener listener)
		{
			// Sent without the session token, so it does not wait for sign-in; GetBestWord
			// likewise.
			CreateAndRegisterRequest(RequestType.MAYHEM_GET_NSD_2016_STATUS, HTTPDescriptionMayhemFactory.CreateAskNSD2016Status(MayhemUrl), listener);
		}

		public void GetBestWord(IGameDataListener listener)
		{
			CreateAndRegisterRequest(RequestType.MAYHEM_GET_BEST_WORD, HTTPDescriptionMayhemFactory.CreateGetBestWord(MayhemUrl), listener);
		}

		public void PostEventCompletionReward(IGameDataListener listener)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_PROCESS_EVENT_REWARD, userId == null ? null : HTTPDescriptionMayhemFactory.ProcessEventCompletionReward(MayhemUrl, userId), listener);
		}

		public void GetMEStoreUserInventory(IGameDataListener listener)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_GET_ME_STORE_USER_INVENTORY, userId == null ? null : HTTPDescriptionMayhemFactory.CreateGetMEStoreUserInventory(MEUrl, userId), listener);
		}

		public void PostMEVerifyReceipt_iOS(IGameDataListener listener, string receipt, int itemId, string bundleId)
		{
			string userId = UserId;
			// All three stores share MAYHEM_POST_ME_VERIFY_RECEIPT, so every receipt reply is read
			// as HTTPMayhemReceiptVerificationData.
			SendWithSession(RequestType.MAYHEM_POST_ME_VERIFY_RECEIPT, userId == null ? null : HTTPDescriptionMayhemFactory.CreatePostMEVerifyReceipt_iOS(MEUrl, receipt, itemId, bundleId, userId), listener);
		}

		public void PostMEVerifyReceipt_GooglePlay(IGameDataListener listener, string receipt, int itemId, string bundleId, string purchaseData)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_POST_ME_VERIFY_RECEIPT, userId == null ? null : HTTPDescriptionMayhemFactory.CreatePostMEVerifyReceipt_GooglePlay(MEUrl, receipt, itemId, bundleId, userId, purchaseData), listener);
		}

		public void PostMEVerifyReceipt_Amazon(IGameDataListener listener, string purchaseToken, int itemId, string bundleId, string amazonUserId)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_POST_ME_VERIFY_RECEIPT, userId == null ? null : HTTPDescriptionMayhemFactory.CreatePostMEVerifyReceipt_Amazon(MEUrl, purchaseToken, itemId, bundleId, userId, amazonUserId), listener);
		}

		public void PostMEPurchaseItem(IGameDataListener listener, int itemId, string platform)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_POST_ME_PURCHASE_ITEM, userId == null ? null : HTTPDescriptionMayhemFactory.CreatePostMEPurchaseItem(MEUrl, itemId, userId, platform), listener);
		}

		/// <summary>
		/// Each item kind has its own request type, counted from MAYHEM_POST_ME_USE_ITEM_START.
		/// </summary>
		public void PostMEUseItem(IGameDataListener listener, int packetTypeNumber, string itemCode, int quantity)
		{
			string userId = UserId;
			// For example, 3 gives MAYHEM_POST_ME_USE_ITEM_START + 3. The reply factory reads
			// START through MAYHEM_POST_ME_USE_ITEM_END as HTTPMayhemUseData, so the number must
			// stay within that span. Outside it, the reply is read as whatever type the sum lands
			// on.
			RequestType type = RequestType.MAYHEM_POST_ME_USE_ITEM_START + packetTypeNumber;
			SendWithSession(type, userId == null ? null : HTTPDescriptionMayhemFactory.CreatePostMEUseItem(MEUrl, itemCode, userId, quantity), listener);
		}

		public void GetMELevelProgression(IGameDataListener listener)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_GET_ME_PROGRESSION, userId == null ? null : HTTPDescriptionMayhemFactory.CreateGetMELevelProgression(MEUrl, userId), listener);
		}

		public void GetMEUserStatistics(IGameDataListener listener)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_GET_ME_USERSTATISTIC, userId == null ? null : HTTPDescriptionMayhemFactory.CreateGetMEUserStatistics(MEUrl, userId), listener);
		}

		public void PostMELevelProgression(IGameDataListener listener, string worldId, string levelId, string action, int worldsVersion, int score, int stars)
		{
			string userId = UserId;
			SendWithSession(RequestType.MAYHEM_POST_ME_PROGRESSION, userId == null ? null : HTTPDescriptionMayhemFactory.CreatePostMELevelProgression(MEUrl, userId, worldId, levelId, action, worldsVersion, score, stars), listener);
		}
		#endregion
	}
}
