namespace Systems {
	/// <summary>
	/// Defines names for all items to be saved.
	/// </summary>
	public static class SaveItemName
	{
		/// <summary>
		/// Root for all applications
		/// </summary>
		public const string ROOT_NAME								= "ROOT";

		//--------------------------------
		/// <summary>
		/// Save Version: information about product, not reset when "factory" resetting save
		/// </summary>
		public const string APPLICATION_GROUP_NAME					= "Application";
		
		/// <summary>
		/// Launch count
		/// </summary>
		public const string LAUNCH_COUNT							= "LaunchCount";
			
		/// <summary>
		/// Launch count from Facebook
		/// </summary>
		public const string FUN_WITH_FRIENDS_LAUNCH_COUNT			= "FunWithFriendsLaunchCount";

		/// <summary>
		/// Feature Introduction: For BetaDebug, shows the last version used by the app
		/// </summary>
		public const string LAST_VERSION							= "LastVersion";

		/// <summary>
		/// The last time the recent page was viewed by the user.
		/// </summary>
		public const string LAST_COMPLETED_GAMES_VIEW_TIME			= "LastCompletedGamesViewTime";

		/// <summary>
		/// This value indicates if this is the first time facebook login has been called.
		/// Some advertising campaign driven by facebook login, and it would be good to know
		/// if it is the first time someone logs in to facebook.
		/// </summary>
		public const string FACEBOOK_FIRST_TIME_LOGIN				= "FacebookFirstTimeLogin";
			
		/// <summary>
		/// Set to true only the first time user is running the French edition,
		/// after a language change from non-French to French.
		/// </summary>
		public const string FRENCH_POPUP_SHOWN						= "FrenchPopupShown";

		/// <summary>
		/// The value of this flag is true if the player got back from his origin account
		/// </summary>
		public const string FLIGHT_ORIGIN_CONNECTED					= "FlightOriginConnected";

		/// <summary>
		/// This flag indicating is the profile setup window has been shown for the first time
		/// </summary>
		public const string LOGIN_ORIGIN_POPUP_SHOWN				= "LoginOriginPopupShown";
			
		/// <summary>
		/// The last time ad shown for guest user
		/// </summary>
		public const string TIME_AD_GUEST_USER						= "TimeAdGuestUser";
		
		/// <summary>
		/// Every installation of the application will have a unique identifier.
		/// This ID is used as the accountID if the user doesn't log in to Origin or FaceBook.
		/// </summary>
		public const string ANONYMOUS_ACCOUNT_ID					= "AnonymousAccountID";
		
		/// <summary>
		/// Together with FACEBOOK_EXPIRATION_DATE this describes one Facebook session, but the two
		/// are saved under separate keys.
		/// </summary>
		public const string FACEBOOK_ACCESS_TOKEN					= "FacebookAccessToken";

		/// <summary>
		/// Expiry of the token stored under FACEBOOK_ACCESS_TOKEN.
		/// </summary>
		public const string FACEBOOK_EXPIRATION_DATE				= "FacebookExpirationDate";
		
		/// <summary>
		/// The save file holds the string value, not the constant name. Keep "OrigineAccountUID"
		/// exactly as written so previously saved values still resolve.
		/// </summary>
		public const string ORIGIN_ACCOUNT_CYTERIA_ID				= "OrigineAccountUID";

		// Rate this App counters
		/// <summary>
		/// RateApp Counter, number of launches when user has completed games and we should show the RTA dialog
		/// </summary>
		public const string RATE_THIS_APP_COUNT						= "RTACount";
		
		/// <summary>
		/// RateApp Timestamp saved
		/// </summary>
		public const string RATE_THIS_APP_TIMESTAMP					= "RTATimestamp";

		/// <summary>
		/// RateApp flag indicating the user has already left a feedback and should not be prompted anymore to rate
		/// </summary>
		public const string RATE_THIS_APP_RATED						= "RTARated";

		//Server address
		/// <summary>
		/// Mayhem Server Address
		/// </summary>
		public const string MAYHEM_SERVER_ADDRESS					= "MayhemServerAddress";
		
		/// <summary>
		/// This is used to distinguish if we are at kontagent debug mode or not.
		/// </summary>
		public const string IS_KONTAGENT_DEBUG						= "IsKontagentDebug";

		/// <summary>
		/// This boolean is used to know if user is using Burstly Staging or Prod environment to workaround a mysterious rupture
		/// </summary>
		public const string BURSTLY_ENVIRONMENT						= "BurstlyEnvironment";

		/// <summary>
		/// Show a prompt on day 0 (feature introduction) to player that has not created any profile and did not finish first game
		/// It is announcing accounts benefits, and a big button is there to try (with a blinking animation).
		/// </summary>
		public const string INACTIVITY_PROMPT_DAY0_SHOWN			= "InactivityPromptDayShown";

		/// <summary>
		/// Inactivity Prompt must at least be initialized at first launch, so that it cannot be shown lately,
		/// because the computation of number of days is based on a moving time.
		/// </summary>
		public const string INACTIVITY_PROMPT_FIRST_SETUP_DONE		= "InactivityPromptFirstSetupDone";
		
		/// <summary>
		/// Tells if the My Turn category of games is collapsed.
		/// </summary>
		public const string MY_TURN_GAMES_IS_COLLAPSED				= "MyTurnGamesIsCollapsed";

		/// <summary>
		/// Tells if the Their Turn category of games is collapsed.
		/// </summary>
		public const string THEIR_TURN_GAMES_IS_COLLAPSED			= "TheirTurnGamesIsCollapsed";

		/// <summary>
		/// Tells if the Offline category of games is collapsed.
		/// </summary>
		public const string OFFLINE_GAMES_IS_COLLAPSED				= "OfflineGamesIsCollapsed";

		/// <summary>
		/// Tells if the Completed category of games is collapsed.
		/// </summary>
		public const string COMPLETED_GAMES_IS_COLLAPSED			= "CompletedGamesIsCollapsed";

		/// <summary>
		/// Tells if the Mayhem Address can be changed on the options page.
		/// </summary>
		public const string IS_MAYHEM_ADDRESS_DEBUG					= "IsMayhemAddressDebug";

		/// <summary>
		/// This boolean is a flag to track the whole application state if a save time stamp has been written
		/// Avoid writing to a save object very often and reducing the writting operation only on focus lost.
		/// </summary>
		public const string SAVE_TIME_STAMP							= "SaveTimeStamp";


		//--------------------------------
		/// <summary>
		/// Group for options related save items
		/// </summary>
		public const string OPTIONS_GROUP_NAME		= "Options";
		
		/// <summary>
		/// Music volume, represented by an integer in the range of 1-5.
		/// </summary>
		public const string MUSIC_VOLUME							= "MusicVolume";
		
		/// <summary>
		/// The sound volume, represented by an integer in the range of 1-5.
		/// </summary>
		public const string SOUND_VOLUME							= "SoundVolume";

		/// <summary>
		/// Auto nudge.
		/// </summary>
		public const string AUTO_NUDGE_ENABLED						= "AutoNudgeEnabled";

		/// <summary>
		/// User defined language
		/// </summary>
		public const string LANGUAGE								= "Language";

		/// <summary>
		/// The allowed scrabble words list (among: English, French, German, Italian, Spanish)
		/// </summary>
		public const string WORDS_LIST								= "WordsList";

		/// <summary>
		/// Enables the swipe message.
		/// </summary>
		public const string SHOW_SWIPE_MESSAGE_ENABLED	= "ShowSwipeMessageEnabled";

		/// <summary>
		/// Defines if first tutorial message is shown.
		/// </summary>
		public const string SHOW_FIRST_TUTORIAL_MESSAGE_ENABLED		= "ShowFirstTutorialEnabled";

		/// <summary>
		/// Defines if the chat tutorial has been shown
		/// </summary>
		public const string SHOW_CHAT_TUTORIAL_MESSAGE_ENABLED		= "ShowChatTutorialEnabled";

		/// <summary>
		/// User defined option to enable/disable teacher mode.
		/// It is only used for Current Player, and it is not defined for Opponents.
		/// </summary>
		public const string SHOW_TEACHER_TUTORIAL_MESSAGE_ENABLED	= "ShowTeacherTutorialEnabled";

		// Feature Introduction
		/// <summary>
		/// Counts the number of game turns played with a friend (online match).
		/// Starts counting when the onboarding is finished.
		/// Automatically stops showing after X turns. (min 9 per design)
		/// </summary>
		public const string SHOW_FRIENDS_GAME_TURN_COUNT			= "FriendsGameTurnCount";

		/// <summary>
		/// Enables share usage option
		/// </summary>
		public const string ENABLE_SHARE_USAGE						= "EnableShareUsage";

		/// <summary>
		/// Enables the shake to shuffle option
		/// </summary>
		public const string ENABLE_SHAKE_TO_SHUFFLE					= "EnableShakeToShuffle";

		/// <summary>
		///  Enables the option: opponent turn animation on game start  
		/// </summary>
		public const string ENABLE_OPPONENT_TURN_ANIMATION_ON_GAME_START 	= "EnableOpponentTurnAnimationOnGameStart";

		/// <summary>
		/// Enables Notifications
		/// </summary>
		public const string	ENABLE_NOTIFICATIONS						= "EnableNotifications";
			

		
		
		//--------------------------------
		/// <summary>
		/// STORE (Themes and Tilesets)
		/// </summary>
		public const string STORE_KIT								= "StoreKit";

		/// <summary>
		/// Active Theme ID
		/// </summary>
		public const string STORE_THEME								= "StoreTheme";

		/// <summary>
		/// Active Tile Set ID.
		/// </summary>
		public const string STORE_TILE_SET							= "StoreTileSet";

		/// <summary>
		/// Themes previously unlocked
		/// </summary>
		public const string THEMES_UNLOCKED							= "ThemesUnlocked";

		/// <summary>
		/// Themes unlocked since last visit to Themes in the store.
		/// </summary>
		public const string THEMES_UNLOCKED_NEW						= "ThemesUnlockedNew";

		/// <summary>
		/// Tiles previously unlocked
		/// </summary>
		public const string TILES_UNLOCKED							= "TilesUnlocked";

		/// <summary>
		/// Tiles unlocked since last visit to Tiles in the store.
		/// </summary>
		public const string TILES_UNLOCKED_NEW						= "TilesUnlockedNew";

		/// <summary>
		/// Has won luxury theme and tile set
		/// </summary>
		public const string HAS_WON_LUXURY_THEME_AND_TILE_SET		= "HasWonLuxuryThemeAndTileSet";

		/// <summary>
		/// Has purchased tile tracking
		/// </summary>
		public const string HAS_TILE_TRACKING						= "HasTileTracking";

		/// <summary>
		/// Show me option (tutorial under way)
		/// Used in the TileTrack purchase
		/// true if the player turned off the tutorial from the Help page
		///  or false if the player chose to enable it.
		/// </summary>
		public const string	SHOW_ME_TUTORIAL_DISABLED				= "ShowMETutorialDisabled";
		
		/// <summary>
		/// True if the user has ever been informed "Store"
		/// </summary>
		public const string STORE_REMOVE_ADS_INFORMED				= "StoreRemoveAdsInformed";
		
		
		//--------------------------------
		/// <summary>
		/// STATISTICS
		/// </summary>
		public const string STATISTICS_GROUP_NAME					= "Statistics";

		/// <summary>
		/// Best Ever Word String
		/// </summary>
		public const string BEST_WORD_STRING						= "BestWordString";

		/// <summary>
		/// Points for Best Ever Word String
		/// </summary>
		public const string BEST_WORD_POINTS						= "BestWordPoints";

		/// <summary>
		/// Average Word Points
		/// </summary>
		public const string AVERAGE_WORD_POINTS						= "AverageWordPoints";

		/// <summary>
		/// Number of words played
		/// </summary>
		public const string NUMBER_OF_WORDS_PLAYED					= "NumberOfWordsPlayed";

		/// <summary>
		/// Best Game Points
		/// </summary>
		public const string BEST_GAME_POINTS						= "BestGamePoints";

		/// <summary>
		/// Best turn points
		/// </summary>
		public const string BEST_TURN_POINTS						= "BestTurnPoints";

		/// <summary>
		/// Average Game Points
		/// </summary>
		public const string AVERAGE_GAME_POINTS						= "AverageGamePoints";

		/// <summary>
		/// Number of Wins
		/// </summary>
		public const string NUMBER_OF_WINS							= "NumberOfWins";

		/// <summary>
		/// Number of Draws
		/// </summary>
		public const string NUMBER_OF_DRAWS							= "NumberOfDraws";

		/// <summary>
		/// Number of Losses
		/// </summary>
		public const string NUMBER_OF_LOSSES						= "NumberOfLosses";

		/// <summary>
		/// Number of Bingos
		/// </summary>
		public const string NUMBER_OF_BINGOS						= "NumberOfBingos";

		//--------------------------------
		//UrTurn GameState
		/// <summary>
		/// GameState: sub-group name
		/// </summary>
		public const string URTURN_GROUP_NAME						= "UrTurn";
		
		/// <summary>
		/// Group(div): Boolean, tells is group is collapsed or not
		/// </summary>
		public const string IS_COLLAPSED							= "IsCollapsed";

		//--------------------------------
		//GameSetupVsCpu MatchGameState
		/// <summary>
		/// MatchGameState: sub-group name
		/// </summary>
		public const string GAME_SETUP_VS_CPU_GROUP_NAME			= "GameSetupVsCpu";
		
		//--------------------------------
		//GameSetupPassNPlay
		/// <summary>
		/// MatchGameState: sub-group name
		/// </summary>
		public const string GAME_SETUP_PASS_N_PLAY_GROUP_NAME		= "GameSetupPassNPlay";

		//--------------------------------
		//GameSetupMe
		/// <summary>
		/// MatchGameState: sub-group name
		/// </summary>
		public const string GAME_SETUP_ME_GROUP_NAME				= "GameSetupMe";

		//Save states attributes
		/// Save Version 2: changed to absolute PlayerId
		/// <summary>
		/// Player Type 1.
		/// </summary>
		public const string PLAYER_TYPE_1							= "PlayerType1";

		/// <summary>
		/// Player Type 2.
		/// </summary>
		public const string PLAYER_TYPE_2							= "PlayerType2";

		/// <summary>
		/// Pursuant to the new feature of 4-players games.
		/// </summary>
		public const string PLAYER_TYPE_3							= "PlayerType3";

		/// <summary>
		/// Pursuant to the new feature of 4-players games.
		/// </summary>
		public const string PLAYER_TYPE_4							= "PlayerType4";

		/// <summary>
		/// Player Name 1
		/// </summary>
		public const string PLAYER_NAME_1							= "PlayerName1";

		/// <summary>
		/// Player Name 2
		/// </summary>
		public const string PLAYER_NAME_2							= "PlayerName2";

		/// <summary>
		/// Player Name 3
		/// Could be the name of a FB user (nb for original 2013 game: there no "difference" between opponent 'avatars')
		/// </summary>
		public const string PLAYER_NAME_3							= "PlayerName3";

		/// <summary>
		/// Player Name 4
		/// </summary>
		public const string PLAYER_NAME_4							= "PlayerName4";

		
		
		/// <summary>
		/// Difficulty level (of computer opponent(s))
		/// </summary>
		public const string DIFFICULTY								= "Difficulty";

		/// <summary>
		/// Number of computer opponents
		/// </summary>
		public const string NBOFCPUSELECTED							= "NBOfCPU";

		/// <summary>
		/// Game Mode: Classic, 75 points, 150 points, Fast, Medium, Slow
		/// </summary>
		public const string MATCH_SETUP_MODE						= "MatchSetupMode";

		/// <summary>
		/// Players count
		/// </summary>
		public const string PLAYERS_COUNT							= "PlayersCount";

		/// <summary>
		/// Dictionary Type
		/// </summary>
		public const string DICT_TYPE								= "DictType";
		
		/// <summary>
		/// Use Teacher
		/// </summary>
		public const string MATCH_SETUP_IS_TEACHER_ENABLED			= "MatchSetupIsTeacherEnabled";

		/// <summary>
		/// Tells if Highlight Best word is enabled.
		/// Not part of the game setup, because it is enabled/disabled during the game (by the use of teacher), but still it should be saved / restored for cpu or pnp
		/// </summary>
		public const string IS_BEST_WORD_ENABLED					= "IsBestWordEnabled";

		//--------------------------------
		/// <summary>
		/// Session: sub-group names
		/// </summary>
		public const string SESSION_VS_CPU_GROUP_NAME				= "SessionVsCpu";
		
		/// <summary>
		/// Session: sub-group names
		/// </summary>
		public const string SESSION_PASS_N_PLAY_GROUP_NAME			= "SessionPassNPlay";



		//--------------------------------
		/// <summary>
		/// Matches: sub-group name
		/// </summary>
		public const string MATCHES_GROUP_NAME						= "Matches";

		/// <summary>
		/// Match: sub-group name
		/// </summary>
		public const string MATCH_GROUP_NAME						= "Match";

		/// <summary>
		/// Id: int (only used for Online match)
		/// </summary>
		public const string MATCH_ID								= "MatchId";

		/// <summary>
		/// Match language: needed by Offline mode (enABLE_DYNAMIC_LANGUAGE) used to restore the match language (whereas language is the locale used)
		/// </summary>
		public const string MATCH_LANGUAGE							= "MatchLanguage";

		/// <summary>
		/// Match Mode
		/// </summary>
		public const string MATCH_MODE								= "MatchMode";

		/// <summary>
		/// Boolean: teacher enabled/disabled (optionally disabled for opponent, maybe )
		/// </summary>
		public const string IS_TEACHER_ENABLED						= "IsTeacherEnabled";

		/// <summary>
		/// Boolean: Duplicate mode (of DIY mode) features only the same 7 tiles in each game (but these 7 different on each set)
		/// </summary>
		public const string IS_DUPLICATE_MODE						= "IsDuplicateMode";

		/// <summary>
		/// Scenario name (for Deterministic tests only, and so not stored or restored)
		/// </summary>
		public const string SCENARIO_NAME							= "ScenarioName";

		/// <summary>
		/// Scenario turn (for Deterministic tests only, and so not stored or restored)
		/// </summary>
		public const string SCENARIO_PART							= "ScenarioPart";

		//--------------------------------
		/// <summary>
		/// users: subgroup Name
		/// </summary>
		public const string USERS_GROUP_NAME						= "Users";

		/// <summary>
		/// user: subgroup Name
		/// </summary>
		public const string USER_GROUP_NAME							= "User";

		/// <summary>
		/// player Id: int
		/// </summary>
		public const string PLAYER_ID								= "PlayerId";

		/// <summary>
		/// This name will be used when NOT looking up blob cache.
		/// </summary>
		public const string USERNAME								= "Username";

		/// <summary>
		/// Individual player score
		/// </summary>
		public const string POINTS									= "Points";

		/// <summary>
		/// Player forfeited
		/// </summary>
		public const string HAS_FORFEITED							= "HasForfeited";

		/// <summary>
		/// Player type
		/// </summary>
		public const string PLAYER_TYPE								= "PlayerType";

		/// <summary>
		/// number of best words left
		/// </summary>
		public const string NBR_BEST_WORD_LEFT						= "NbrBestWordLeft";

		/// <summary>
		/// is using best word
		/// </summary>
		public const string IS_USING_BESTWORD						= "IsUsingBestWord";

		//--------------------------------
		/// <summary>
		/// Racks: sub-group name
		/// </summary>
		public const string RACKS_GROUP_NAME						= "Racks";

		/// <summary>
		/// Rack: sub-group name
		/// </summary>
		public const string RACK_GROUP_NAME							= "Rack";

		/// <summary>
		/// Rack Positions: not really a sub-group name, because is is a list (of RackPositions)
		/// </summary>
		public const string RACK_POSITIONS_GROUP_NAME				= "RackPositions";

		/// <summary>
		/// Rack Positions prefix (list of string like: RP_1 => "RP_" + id)
		/// </summary>
		public const string RACK_POSITION_PREFIX					= "RP_";

		/// <summary>
		/// tile id
		/// </summary>
		public const string TILE_ID									= "TileId";

		//--------------------------------
		/// <summary>
		/// Move: sub-group name
		/// </summary>
		public const string MOVES_GROUP_NAME						= "Moves";

		/// <summary>
		/// Move prefix (list of string like: Move_1 => "Move_" + id)
		/// </summary>
		public const string MOVE_PREFIX								= "Move_";

		/// <summary>
		/// Move id
		/// </summary>
		public const string MOVE_ID									= "MoveId";

		/// <summary>
		/// Move type
		/// </summary>
		public const string MOVE_TYPE								= "MoveType";

		/// <summary>
		/// Move: id of tiles exchanged
		/// Only used when exchanging tiles (at one's turn, so there cannot be more than one exchange per turn)
		/// </summary>
		public const string MOVE_TILES_EXCHANGED					= "MoveTilesExchanged";

		/// <summary>
		/// Next player Id
		/// </summary>
		public const string NEXT_PLAYER_ID							= "NextPlayerId";


		//--------------------------------
		/// <summary>
		/// Play datas group name
		/// </summary>
		public const string PLAY_DATAS_GROUP_NAME					= "PlayDatas";

			/// <summary>
			/// Play data prefix (list of string like: PlayData_1 => "PlayData_" + id)
			/// </summary>
			public const string PLAY_DATA_PREFIX					= "PlayData_";

			/// <summary>
			/// Play data column (integer)
			/// </summary>
			public const string COLUMN									= "Column";

			/// <summary>
			/// Play data row (integer)
			/// </summary>
			public const string ROW										= "Row";

			/// <summary>
			/// Play data letter (character)
			/// </summary>
			public const string LETTER									= "LETTER";			// DO NOT CHANGE. It is imposed by former code.

		//--------------------------------
		/// <summary>
		/// Scrabble words group name
		/// </summary>
		public const string SCRABBLE_WORDS_GROUP_NAME				= "ScrabbleWords";
		
			/// <summary>
			/// Scrabble word prefix (list of string like: ScrabbleWord_1 => "ScrabbleWord_" + id)
			/// </summary>
			public const string SCRABBLE_WORD_PREFIX				= "ScrabbleWord_";

		//--------------------------------
		/// <summary>
		/// Playing tiles gameState id
		/// </summary>
		public const string PLAYING_TILES_COUNT						= "PlayingTilesCount";

		/// <summary>
		/// Joker count
		/// </summary>
		public const string JOKER_COUNT								= "JokerCount";

		//--------------------------------
		/// <summary>
		/// Session: Guest
		/// </summary>
		public const string SESSION_GUEST_GROUP_NAME				= "SessionGuest";
		
		/// <summary>
		/// Session: Origin
		/// </summary>
		public const string SESSION_ORIGIN_GROUP_NAME				= "SessionOrigin";

		/// <summary>
		/// Session: Facebook
		/// </summary>
		public const string SESSION_FACEBOOK_GROUP_NAME				= "SessionFacebook";


		//--------------------------------
		/// <summary>
		/// Session: Master Edition
		/// </summary>
		public const string SESSION_MASTER_EDITION_GROUP_NAME		= "SessionMasterEdition";

		/// <summary>
		/// Number of unread messages
		/// </summary>
		public const string NEW_CHAT_MSG_COUNT						= "ChatCount";

		/// <summary>
		/// True if user has muted chat
		/// </summary>
		public const string CHAT_MUTED								= "ChatMuted";




		//--------------------------------
		/// <summary>
		/// Onboarding group name
		/// </summary>
		public const string ONBOARDING_GROUP_NAME					= "Onboarding";

		/// <summary>
		/// Set to true once onboarding will have been played through at least once
		/// </summary>
		public const string ONBOARDING_DONE							= "OnboardingDone";

		/// <summary>
		/// Onboarding restarted: for statistics (kontagent)
		/// </summary>
		public const string ONBOARDING_RESTARTED					= "OnboardingRestarted";

		/// <summary>
		/// Set to true once the pushNote has been shown the first time
		/// </summary>
		public const string ONBOARDING_PUSH_NOTE_SHOWN				= "OnboardingPushNoteShown";
		
		
		//--------------------------------
		/// <summary>
		/// COPPA GROUP NAME
		/// </summary>
		public const string COPPA_GROUP_NAME						= "COPPA";
			
		/// <summary>
		/// Coppa Validated: true when the coppa has been validated once for upgrading a guest account (affords to show login button)
		/// </summary>
		public const string COPPA_VALIDATED							= "CoppaValidated";

		/// <summary>
		/// Coppa underage: true when the user triggers "Not now, back of birthday" in the coppa screen (locks from account upgrading)
		/// </summary>
		public const string COPPA_UNDERAGE							= "CoppaUnderage";

		/// <summary>
		/// Coppa Year of birth: helps to prefill the text field (and possibly refuse underages)
		/// </summary>
		public const string COPPA_YEAR_OF_BIRTH						= "CoppaYearOfBirth";


		/// <summary>
		/// Device Identifier string
		/// </summary>
		public const string DEVICE_IDENTIFIER						= "DeviceIdentifier";

		/// <summary>
		/// Did we try to match ids from paid version of the game to ids rendered in free version
		/// Checks if guest id has a matching in free version of the game
		/// </summary>
		public const string DID_WE_TRY_TO_TRANSIT_FROM_PAID_VERSION	= "DidWeTryToTransit";

		/// <summary>
		/// Was there a paid version before
		/// </summary>
		public const string THERE_WAS_PAID_VERSION_PREVIOUSLY		= "ThereWasPaidVersion";

		/// <summary>
		/// Did we use data from paid version's csv in this session ( or in the past sessions )
		/// </summary>
		public const string DID_WE_TRANSFER_DATA_TO_FREE_VERSION	= "DidWeTransferDataToFree";


		//--------------------------------
		/// <summary>
		/// Inventory
		/// </summary>
		public const string INVENTORY_GROUP_NAME					= "INVENTORY";
			/// <summary>
			/// Per-item inventory keys, indented as children of INVENTORY_GROUP_NAME. Each string
			/// is "Inventory" followed by the item name, and new items should follow the same
			/// pattern.
			/// </summary>
			public const string INVENTORY_HEAT_MAP					= "InventoryHeatMap";
			public const string INVENTORY_SPY						= "InventorySpy";
			public const string INVENTORY_UNDO_TURN					= "InventoryUndoTurn";
			public const string INVENTORY_EXTRA_TIME				= "InventoryExtraTime";
			public const string INVENTORY_EXTRA_TURN				= "InventoryExtraTurn";
			public const string INVENTORY_FREETILEEXCHANGE			= "InventoryFreeTileExchange";
			public const string INVENTORY_EXTRA_LIFE				= "InventoryExtraLife";
			public const string INVENTORY_FORCEPASS					= "InventoryForcePass";
			/// <summary>
			/// This key is separate from HAS_TILE_TRACKING in the store section, and each is saved
			/// independently of the other.
			/// </summary>
			public const string INVENTORY_TILETRACKING				= "InventoryTileTracking";
			public const string INVENTORY_PLAYHINT					= "InventoryPlayHint";

			/// <summary>
			/// Timer mode is its own group, indented here under the inventory group. Its item keys
			/// repeat the group name as a prefix.
			/// </summary>
			public const string TIMER_MODE_GROUP_NAME				= "TIMERMODE";
				/// <summary>
				/// Example of that prefix: "TIMERMODE" followed by "ShowNudgeBubble".
				/// </summary>
				public const string TIMER_MODE_SHOW_NUDGE_BUBBLE	= "TIMERMODEShowNudgeBubble";
			
			// Inventory synchronization (list of requests to try sending again, if first network attempt failed)
			/// <summary>
			/// List of request to be retried on next launch (when failed).
			/// Each of them will consist of 4 informations: type => RequestType, id (from item code), and count (from VC)
			/// </summary>
			public const string INVENTORY_TO_SUB_GROUP_NAME				= "InventoryToSub";
				/// <summary>
				/// Each retried request is saved as prefix plus id, like RP_ and Move_ above. For
				/// example, id 3 gives "InventoryToSubPrefix_3".
				/// </summary>
				public const string INVENTORY_TO_SUB_PREFIX				= "InventoryToSubPrefix_";
					/// <summary>
					/// Kind of request to resend for one retried entry.
					/// </summary>
					public const string INVENTORY_TO_SUB_REQUEST_TYPE	= "InventoryToSubRequestType";
					/// <summary>
					/// Item code identifying which inventory item the retried request concerns.
					/// </summary>
					public const string INVENTORY_TO_SUB_ITEM_CODE		= "InventoryToSubItemCode";
					/// <summary>
					/// Quantity to resend for that item.
					/// </summary>
					public const string INVENTORY_TO_SUB_QUANTITY		= "InventoryToSubQuantity";

			/// <summary>
			/// Used for Automated Testing: hence the child boolean value "always true" isn't stored in save file
			/// </summary>
			public const string INVENTORY_TO_SUB_FAIL_OCCURS			= "InventoryToSubFailOccurs";


		//--------------------------------
		/// <summary>
		/// COMMON SETTINGS Group Item names
		/// Group Name
		/// </summary>
		public const string COMMON_SETTINGS_GROUP_NAME				= "CommonSettingsGroup";

			/// <summary>
			/// Is the legal agreement accepted
			/// </summary>
			public const string LEGAL_AGREEMENT_LEGALS_ACCEPTED		= "LegalAgreementLegalsAccepted";
		
			/// <summary>
			/// The date of the last time the player refused to update
			/// </summary>
			public const string UPDATE_PROPOSAL_LAST_TIME_SHOWN		= "LastUpdateProposalTime";

			/// <summary>
			/// Was remote config cached.
			/// </summary>
			public const string REMOTE_CONSTANTS_CACHED				= "RCCached";

			/// <summary>
			/// Was remote server config cached.
			/// </summary>
			public const string REMOTE_SERVER_CONSTANTS_CACHED		= "RSCCached";

			/// <summary>
			/// The version of the currently installed dictionary.
			/// </summary>
			public const string DICTIONARY_VERSION					= "DictionaryVersion";

			/// <summary>
			/// The last time when the Dictionary information were updated - holds an int resulting from toOADate call of DateTime
			/// </summary>
			public const string DICTIONARY_LAST_UPDATE_TIME			= "DictionarylastUpdateTime";


		//--------------------------------
		/// <summary>
		/// Recents matches item names
		/// </summary>
		public const string IN_RECENT_LIST							= "InRecentList";
		
		//--------------------------------
		/// <summary>
		/// MyTurn Matches: Item names
		/// </summary>
		public const string ACCEPTED_MATCH_IDS						= "AcceptedMatchIds";
		/// <summary>
		/// Counterpart of ACCEPTED_MATCH_IDS, kept under its own key.
		/// </summary>
		public const string DECLINED_MATCH_IDS						= "DeclinedMatchIds";

		//--------------------------------
		/// <summary>
		/// Profile Caching
		/// </summary>
		public const string PROFILE_CACHE_BEST_WORD					= "PROFILE_CACHE_BEST_WORD";
		/// <summary>
		/// In this block each stored string repeats its constant name. If a constant is renamed,
		/// keep the old literal so cached values still resolve.
		/// </summary>
		public const string PROFILE_CACHE_BEST_WORD_SCORE			= "PROFILE_CACHE_BEST_WORD_SCORE";
		/// <summary>
		/// Kept apart from PROFILE_CACHE_MAYHEM_RATING; the two ratings are separate saved values.
		/// </summary>
		public const string PROFILE_CACHE_ELO_RANKING				= "PROFILE_CACHE_ELO_RANKING";
		public const string PROFILE_CACHE_HIGHEST_GAME_SCORE		= "PROFILE_CACHE_HIGHEST_GAME_SCORE";
		public const string PROFILE_CACHE_BINGO_COUNT				= "PROFILE_CACHE_BINGO_COUNT";
		/// <summary>
		/// Time the cached profile values were last refreshed.
		/// </summary>
		public const string PROFILE_CACHE_LAST_UPDATE_TIME			= "PROFILE_CACHE_LAST_UPDATE_TIME";
		/// <summary>
		/// This is distinct from PROFILE_CACHE_SIGNUP_TIME below. The strings differ by one
		/// underscore, so the two keys never share a value.
		/// </summary>
		public const string PROFILE_CACHE_SIGN_UP_TIME				= "PROFILE_CACHE_SIGN_UP_TIME";
		public const string PROFILE_CACHE_GAME_WON_COUNT			= "PROFILE_CACHE_GAME_WON_COUNT";
		public const string PROFILE_CACHE_GAME_LOST_COUNT			= "PROFILE_CACHE_GAME_LOST_COUNT";
		public const string PROFILE_CACHE_GAME_DRAW_COUNT			= "PROFILE_CACHE_GAME_DRAW_COUNT";
		/// <summary>
		/// Saved as its own value rather than computed from the won, lost and draw counts above.
		/// </summary>
		public const string PROFILE_CACHE_GAME_TOTAL_COUNT			= "PROFILE_CACHE_GAME_TOTAL_COUNT";
		/// <summary>
		/// Holds a picture address string, not the image data.
		/// </summary>
		public const string PROFILE_CACHE_PROFILE_PICTURE_URL		= "PROFILE_CACHE_PROFILE_PICTURE_URL";
		public const string PROFILE_CACHE_MAYHEM_RATING				= "PROFILE_CACHE_MAYHEM_RATING";
		public const string PROFILE_CACHE_PROFILE_AUTH_TYPE			= "PROFILE_CACHE_PROFILE_AUTH_TYPE";
		/// <summary>
		/// Separate from PROFILE_CACHE_SIGN_UP_TIME above; a value written under one is not read
		/// under the other.
		/// </summary>
		public const string PROFILE_CACHE_SIGNUP_TIME				= "PROFILE_CACHE_SIGNUP_TIME";


		//--------------------------------
		/// <summary>
		/// ScrabbleEvents
		/// </summary>
		public const string SCRABBLE_EVENTS_WELCOME_POPUP			= "Welcome";
		/// <summary>
		/// Event keys use short generic strings such as "Welcome" and "Final". Any two keys with
		/// the same string collide if they are written into the same group.
		/// </summary>
		public const string SCRABBLE_EVENTS_TUTORIAL_COMPLETED		= "EventTutorialCompleted";
		public const string SCRABBLE_EVENTS_FINAL_POPUP				= "Final";
		public const string SCRABBLE_EVENTS_TASK_POPUP				= "TaskPopup";

		// Task item
		public const string SCRABBLE_EVENTS_TASK_COMPLETED			= "TaskCompleted";
		// data is checkpoint progression
		// value: long .ToBinary() : Current timestamp in Seconds (DateTime)
		public const string SCRABBLE_EVENTS_TASK_PROGRESS			= "TaskProgress";
		// group containing items
		public const string SCRABBLE_EVENTS_JOINED_TIME				= "JoinedTime";
		public const string SCRABBLE_EVENTS_HAS_OPTED_OUT			= "OptedOut";
		public const string SCRABBLE_EVENTS_COMPLETED				= "Completed";
		/// <summary>
		/// This has the same string as MATCHES_GROUP_NAME. The two stay distinct only when they are
		/// written under different parent groups.
		/// </summary>
		public const string SCRABBLE_EVENTS_MATCHES					= "Matches";
		public const string SCRABBLE_EVENTS_ROLLING_START			= "RollingStart";
		/// <summary>
		/// Duration in minutes, per the key name: 90 means an hour and a half.
		/// </summary>
		public const string SCRABBLE_EVENTS_DEBUG_ROLLING_DURATION_MINUTES = "DebugRollingDurationMinutes";
		public const string SCRABBLE_EVENTS_DISPLAY_COMPLETION		= "DisplayCompletion";
		/// <summary>
		/// Number of completions, stored apart from the SCRABBLE_EVENTS_COMPLETED key. There is a
		/// separate flag for DisplayCompletion.
		/// </summary>
		public const string SCRABBLE_EVENTS_COMPLETION_COUNT		= "CompletionCount";
		public const string SCRABBLE_EVENTS_TASKLIST_EVENT_OPTIONS	= "TaskListEventOptions";
		// tiered event
		public const string SCRABBLE_EVENTS_PRIZE_CLAIMED			= "EventPrizeClaimed";
		// prize ready to be presented
		public const string SCRABBLE_EVENTS_CURRENT_TIER			= "EventCurrentTier";
		// tiered event completion
		public const string SCRABBLE_EVENTS_TIERED_EVENT_COMPLETE	= "TierEventComplete";

		//--------------------------------
		/// <summary>
		/// Interstitial Advertising 
		/// </summary>
		public const string CUSTOM_INTERSTITIAL_VIEWCOUNT			= "CUSTOM_INTERSTITIAL_VIEWCOUNT";


		/// <summary>
		/// Rating keys are scoped in this nested class and read as SaveItemName.RateApp.X. They are
		/// separate from the top-level RATE_THIS_APP_* keys. Foreground time is in ticks, so one
		/// minute adds 600,000,000. An OADate fraction of 0.25 is six hours into the day.
		/// </summary>
		public static class RateApp
		{
			/// <summary>
			/// Rate this App
			/// The last time when the Rating popup was shown - Holds an integer, result of toOADate call on a DateTime
			/// </summary>
			public const string LAST_QUESTION_POPUP_SHOWN_TIME			= "LastRatingTime";

			/// <summary>
			/// Reason why the test was completed/exited (RatingInfoPopup.ResultValue)
			/// </summary>
			public const string COMPLETED_RESULT_VALUE					= "RatingProcessCompletedResultValue";

			/// <summary>
			/// Is Test completed, is it already in this user's history? 
			/// </summary>
			public const string COMPLETED_IN_CLIENT_VERSION_VALUE		= "RatingProcessCompletedInClientVersion";

			/// <summary>
			/// Last Date (since 1899, with day in decimal) when application progress is checked 
			/// </summary>
			public const string APP_CHECK_FOREGROUND_LAST_DATE			= "RatingProcessAppCheckForegroundLastDate";

			/// <summary>
			/// The cumul of time while application was in foreground (in DateTime.ticks, that is 100 nanoseconds)
			/// </summary>
			public const string APP_IN_FOREGROUND_TIME					= "RatingProcessAppInForegroundTime";

			/// <summary>
			/// If the "Rate US, Rate US, Rate US" page was accessible during this process version, this value is >= 1
			/// </summary>
			public const string RATE_US_SHOWN_TIMES						= "RatingProcessRateUsShownTimes";
		}
	}
}
