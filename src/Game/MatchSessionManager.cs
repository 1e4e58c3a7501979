/*
 * Coordinates every match session in the game. It keeps one MatchSession per MatchMode: two local
 * sessions (vs CPU and pass-and-play) and three online ones (guest, Origin client, Facebook).
 * Creating, resuming, rematching and deleting a match is routed to the session for that match's
 * mode. A pending session type is promoted to the current one when the game scene is entered.
 * Three flat online lists (my turn, their turn, completed) are rebuilt from the online sessions
 * and posted as signals when matches are new or updated. PostConstruct must run before Initialize,
 * which subscribes the signal listeners that Shutdown removes.
 */
using strange.extensions.mediation.impl;
using strange.extensions.signal.impl;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using System;
using Engine;
using Network;
using JetBrains.Annotations;
using UnityEngine;
using Game.Extensions;
using Dictionary;
using Utils;
using Systems;

namespace Game
{
  public class MatchSessionManager : Singleton<MatchSessionManager>, IInitializable, ILoggable
  {
    /// <summary>
    /// Passed unchanged by ResumeMatch to the session's ResumeMatch; ResumeMatch uses
    /// matchResumingStayMainMenu when no value is given.
    /// </summary>
    public enum MatchResumingProps
    {
      matchResumingStayMainMenu,
      matchResumingGoToGameScene,
      /// <summary>
      /// Shows the resumed match in the game window unless the portrait main menu is up.
      /// </summary>
      matchResumingStayInCurrentMenu,
    }

    /// <summary>
    /// Base for the setup data read by CreatePassAndPlayMatch and CreateSinglePlayerMatch, which
    /// copy SetupMode and the teacher and best-word flags into the new match properties.
    /// </summary>
    public class GameSetupData
    {
      public MatchSetupMode SetupMode;

      public bool IsTeacherEnabled = false;
      public bool IsBestWordEnabled = false;
    }

    public class SinglePlayerSetupData : GameSetupData
    {
      /// <summary>
      /// CreateSinglePlayerMatch clamps this to 0..4 and adds it to playerTypeAIStart to pick the
      /// type used by every CPU player.
      /// </summary>
      public int AiDifficulty = 0;
      /// <summary>
      /// CreateSinglePlayerMatch reads PlayerNames[0] through PlayerNames[AiPlayerCount], so
      /// PlayerNames needs at least AiPlayerCount + 1 entries.
      /// </summary>
      public int AiPlayerCount = 1;

      /// <summary>
      /// The constructor argument only reserves capacity; the list starts empty.
      /// </summary>
      public List<string> PlayerNames = new List<string>( MAX_PLAYER_COUNT );
    }

    public class PassAndPlaySetupData : GameSetupData
    {
      public const int MIN_PLAYER_COUNT = 2;
      /// <summary>
      /// Each entry becomes one local player in seat order; an empty entry is replaced by a
      /// localized default name for that seat.
      /// </summary>
      public List<string> PlayerNames = new List<string>( MAX_PLAYER_COUNT );
    }

    /// <summary>
    /// Used only as the initial capacity of the setup name lists; nothing in this class enforces it
    /// as a limit.
    /// </summary>
    public const int MAX_PLAYER_COUNT = 4;

    /// <summary>
    /// Key of the session whose match is shown in the game scene; gameModeInvalid makes
    /// CurrentMatchSession and CurrentMatch return null.
    /// </summary>
    private MatchMode _currentMatchSessionType;
    /// <summary>
    /// Mode of a session that is creating or resuming a match that has not reached the game scene
    /// yet; OnEnteringGameScene promotes it to current.
    /// </summary>
    private MatchMode _pendingMatchSessionType;
    /// <summary>
    /// Reset and recounted on every GenerateOnlineMatchesLists call, by FillOnlineMatchLists, as
    /// the number of online recent matches containing a waiting user.
    /// </summary>
    private int _totalNumberOfWaitingGame;
    private MayhemSocialClientManager _socialClientManager;
    private LoadAllMatchesController _loadAllMatchesController;
    /// <summary>
    /// Kept in memory here and saved as a string by OnCompletedOnlineMatchesViewed;
    /// SetLastCompletedOnlineMatchesViewTime restores it.
    /// </summary>
    private long _lastCompletedOnlineMatchesViewTime;
    private NextMatchController _nextMatchController;
    /// <summary>
    /// Set when a local match is created or rematched; OnFillAllRacksCompleted saves the current
    /// match once and clears it.
    /// </summary>
    private bool _saveGameDataAfterInitialization;
    /// <summary>
    /// Set by the awaiting-match-limit error. The next GenerateOnlineMatchesLists shows the limit
    /// popup, hides the overlay and clears it. While it is set, CancelPendingMatchLoad leaves the
    /// overlay up.
    /// </summary>
    private bool _gamesListDirty;
    /// <summary>
    /// Non-null exactly while SetLoadingOverlay considers the overlay open;
    /// IsLoadingOverlayDisplayed reads it.
    /// </summary>
    private WaiterWithCaptionView _waiterWithCaptionView;
    private MatchUpdateController _matchUpdateController;
    /// <summary>
    /// Delayed overlay started by ShowPendingLoadingOverlay; ResetLoadingCoroutine stops it so the
    /// overlay cannot open after it was hidden.
    /// </summary>
    private Coroutine _pendingOverlayCoroutine;
    /// <summary>
    /// Keyed by MatchMode. Loops over gameModeOnlineStart..gameModeOnlineFacebook index it without
    /// null checks, so they depend on CreateOnlineSessions having filled all three online keys.
    /// </summary>
    private System.Collections.Generic.Dictionary<MatchMode, MatchSession> _matchSession = new System.Collections.Generic.Dictionary<MatchMode, MatchSession>();
    /// <summary>
    /// Scratch map used by HaveChangedMatches to collect which authenticators need
    /// SaveRecentMatches; it is cleared at the end of each call.
    /// </summary>
    private System.Collections.Generic.Dictionary<Authenticator, bool> _needSaveMatches = new System.Collections.Generic.Dictionary<Authenticator, bool>();
    /// <summary>
    /// Replaced with new list objects on forced reloads, but cleared in place by
    /// GenerateOnlineMatchesLists, so references held from the getters follow only the in-place
    /// changes.
    /// </summary>
    private List<OnlineMatch> _myTurnOnlineMatches = new List<OnlineMatch>();
    private List<OnlineMatch> _theirTurnOnlineMatches = new List<OnlineMatch>();
    private List<OnlineMatch> _completedOnlineMatches = new List<OnlineMatch>();
    private IncomingChallengesHandler _incomingChallengesHandler = new IncomingChallengesHandler();


    /// <summary>
    /// Fills every key from gameModeOfflineStart up to gameModeCount with null, so indexer reads
    /// for a mode with no session yet return null instead of throwing KeyNotFoundException.
    /// </summary>
    public MatchSessionManager()
    {
      _currentMatchSessionType = MatchMode.gameModeInvalid;
      _pendingMatchSessionType = MatchMode.gameModeInvalid;
      _socialClientManager = null;
      _lastCompletedOnlineMatchesViewTime = 0;
      _saveGameDataAfterInitialization = false;
      _gamesListDirty = false;

      for( MatchMode mode=MatchMode.gameModeOfflineStart; mode < MatchMode.gameModeCount; ++mode )
      {
        _matchSession[mode] = null;
      }
    }
    

    // BIG THINGS
    public MatchUpdateController MatchUpdateController { get { return _matchUpdateController; } }
    #region Next Match query
    public NextMatchController NextMatchController { get { return _nextMatchController; } }
    #endregion
    #region Find Awaiting Online Game to Resum
    /// <summary>
    /// Returns the first my-turn match that is not a friends game and is still awaiting users, in
    /// list order, or null when there is none.
    /// </summary>
    public OnlineMatch GetAwaitingRandomGame()
    {
      foreach (OnlineMatch match in _myTurnOnlineMatches)
      {
        if (!match.IsFriendsGame && match.IsAwaitingUsers)
        {
          return match;
        }
      }

      return null;
    }
    #endregion
    #region Challenge
    /// <summary>
    /// Challenge handling is delegated entirely to the incoming challenges handler.
    /// </summary>
    public void AcceptMatch(OnlineMatch match)
    {
      _incomingChallengesHandler.AcceptMatch(match);
    }

    public void DeclineMatch(OnlineMatch match)
    {
      _incomingChallengesHandler.DeclineMatch(match);
    }
    #endregion
    #region Strange functions

    // Called when process is first init, right after construction
    [PostConstruct]
    public void PostConstruct()
    {
      // The three controllers are built here, not in Initialize, because Initialize and Shutdown
      // call into them and the loader needs this manager.
      _loadAllMatchesController = new LoadAllMatchesController(this);
      _nextMatchController = new NextMatchController();
      _matchUpdateController = new MatchUpdateController();
    }

    // Creates the local and online sessions and subscribes to the signals
    public void Initialize(InstanceInitializedCallback initializedCallback = null)
    {
      var signals = Singleton<GameSignals>.Instance;

      // Sessions must exist before they are initialized and before the loader's Init; the online
      // sessions take their clients from the network client's social client manager.
      CreateLocalSessions();
      CreateOnlineSessions( Singleton<NetworkClient>.Instance.MayhemSocialClientManager );

      foreach( MatchSession session in _matchSession.Values )
      {
        if( session != null )
        {
          // Skips the null placeholder entries the constructor put in for modes that have no
          // session.
          session.Init();
        }
      }

      _loadAllMatchesController.Init();

      signals.EnteringGameScene.AddListener( OnEnteringGameScene );
      signals.SessionMatchCreated.AddListener( OnSessionMatchCreated );
      signals.SessionMatchesCreateFailed.AddListener( OnNetworkFail );
      signals.SessionMatchesLoadingFailed.AddListener( OnNetworkFail );
      signals.OnScrabbleMatchDeleted.AddListener( OnScrabbleMatchDeleted );
      signals.SessionMatchResumeFailed.AddListener(OnSessionMatchResumeFailed);

      signals.UserTreatedAsFriend.AddListener( OnUserTreatedAsFriend );
      signals.CurrentLocalUserPlayedOnOtherDevice.AddListener(OnCurrentLocalUserPlayedOnOtherDevice);

      var loadNextMatchSignals = Singleton<LoadNextMatchSignals>.Instance;
      loadNextMatchSignals.PlayRandomOpponent.AddListener( OnPlayRandomOpponent );
      loadNextMatchSignals.PlayWithFriends.AddListener( OnPlayWithFriends );
      loadNextMatchSignals.ExitingGameSceneManually.AddListener( OnExitingGameSceneManually );

      var networkErrorsSignals = Singleton<NetworkErrorsSignals>.Instance;
      networkErrorsSignals.NoNetworkUI.AddListener( OnNetworkFail );
      networkErrorsSignals.NetworkFacebookErrorUI.AddListener( OnNetworkFail );
      networkErrorsSignals.NetworkOriginErrorUI.AddListener( OnNetworkFail );
      networkErrorsSignals.NetworkGeneralErrorUI.AddListener( OnNetworkFail );
      networkErrorsSignals.NetworkGeneralErrorGamePopup.AddListener( OnNetworkFail );
      networkErrorsSignals.NetworkMayhemMatchAwaitingCountLimitExceeded.AddListener( OnMatchAwaitingCountLimit );
      var gameEngineSignals = Singleton<Engine.EngineSignals>.Instance;
      gameEngineSignals.FillAllRacksCompleted.AddListener( OnFillAllRacksCompleted );
      gameEngineSignals.AbandonCurrentMatch.AddListener( OnAbandonCurrentMatch );

      // The controllers are initialized after the listeners are added; the callback receives this
      // manager once everything is set up.
      _nextMatchController.Init();
      _matchUpdateController.Init();
      _incomingChallengesHandler.Init();

      if (initializedCallback != null)
      {
        initializedCallback( this );
      }
    }

    /// <summary>
    /// Removes each listener Initialize added, then shuts down the loader before the sessions and
    /// the controllers.
    /// </summary>
    public override void Shutdown()
    {
      var signals = Singleton<GameSignals>.Instance;
      signals.EnteringGameScene.RemoveListener( OnEnteringGameScene );
      signals.SessionMatchCreated.RemoveListener( OnSessionMatchCreated );
      signals.SessionMatchesCreateFailed.RemoveListener( OnNetworkFail );
      signals.SessionMatchesLoadingFailed.RemoveListener( OnNetworkFail );
      signals.OnScrabbleMatchDeleted.RemoveListener( OnScrabbleMatchDeleted );
      signals.SessionMatchResumeFailed.RemoveListener(OnSessionMatchResumeFailed);

      signals.UserTreatedAsFriend.RemoveListener( OnUserTreatedAsFriend );
      signals.CurrentLocalUserPlayedOnOtherDevice.RemoveListener(OnCurrentLocalUserPlayedOnOtherDevice);

      var loadNextMatchSignals = Singleton<LoadNextMatchSignals>.Instance;
      loadNextMatchSignals.PlayRandomOpponent.RemoveListener( OnPlayRandomOpponent );
      loadNextMatchSignals.PlayWithFriends.RemoveListener( OnPlayWithFriends );
      loadNextMatchSignals.ExitingGameSceneManually.RemoveListener( OnExitingGameSceneManually );

      var networkErrorsSignals = Singleton<NetworkErrorsSignals>.Instance;
      networkErrorsSignals.NoNetworkUI.RemoveListener( OnNetworkFail );
      networkErrorsSignals.NetworkFacebookErrorUI.RemoveListener( OnNetworkFail );
      networkErrorsSignals.NetworkOriginErrorUI.RemoveListener( OnNetworkFail );
      networkErrorsSignals.NetworkGeneralErrorUI.RemoveListener( OnNetworkFail );
      networkErrorsSignals.NetworkGeneralErrorGamePopup.RemoveListener( OnNetworkFail );
      networkErrorsSignals.NetworkMayhemMatchAwaitingCountLimitExceeded.RemoveListener( OnMatchAwaitingCountLimit );
      var gameEngineSignals = Singleton<Engine.EngineSignals>.Instance;
      gameEngineSignals.FillAllRacksCompleted.RemoveListener( OnFillAllRacksCompleted );
      gameEngineSignals.AbandonCurrentMatch.RemoveListener( OnAbandonCurrentMatch );

      _loadAllMatchesController.Shutdown();

      foreach( MatchSession session in _matchSession.Values )
      {
        if( session != null )
        {
          session.Shutdown();
        }
      }

      _nextMatchController.Shutdown();
      _matchUpdateController.Shutdown();
      _incomingChallengesHandler.Shutdown();

      base.Shutdown();
    }

    public bool AutoUpdateMatches
    {
      // Forwards to the loader, which holds the actual flag.
      get { return _loadAllMatchesController.AutoUpdateMatches; }
      set { _loadAllMatchesController.AutoUpdateMatches = value; }
    }

    #endregion


    #region Signals Callbacks
    void OnScrabbleMatchDeleted( ScrabbleMatch deletedMatch )
    {
      // Drops the match from the flat lists first, then lets each of the three online sessions
      // remove it; the local sessions are not notified here.
      OnMatchDeleted( deletedMatch );
      
      for( MatchMode mode = MatchMode.gameModeOnlineStart; mode <= MatchMode.gameModeOnlineFacebook; ++mode )
      {
        _matchSession[mode].OnMatchDeleted( deletedMatch );
      }
    }

    void OnExitingGameSceneManually()
    {
      // Cancels online session requests, the loader and any pending session, stops next-match
      // preloading, and hides the overlay.
      CancelSessionsRequests();
      _nextMatchController.OnCancelPreloading();

      SetLoadingOverlay( false );
    }

    /// <summary>
    /// Adapter so that signals carrying a MatchMode can share the parameterless handler; the mode
    /// is ignored.
    /// </summary>
    void OnNetworkFail( MatchMode matchMode )
    {
      OnNetworkFail();
    }

    void OnNetworkFail()
    {
      // During a turn, an offline match ignores the failure, while an online match aborts move
      // validation and shows the post-play network error. Outside a turn, the pending load is
      // cancelled and the next-match controller is told.
      if( GameWindowState.IsTurnInProgress )
      {
        if( !Singleton<GameWindowState>.Instance.IsOnline )
        {
          return;
        }

        Singleton<EngineSignals>.Instance.ValidationAbortedOnRequestFailed.Send( null );

        Singleton<NetworkErrorsSignals>.Instance.NetworkMayhemPostPlayNetworkError.Post();
      }
      else
      {
        OnError();
        _nextMatchController.OnError();
      }
    }

    void CheckAwaitingGameLimit()
    {
      OnlineMatch match = GetAwaitingRandomGame();
      // The limit UI signal is posted in every case; the jump popup follows only when a resumable
      // awaiting random game exists.
      Singleton<UISignals>.Instance.AwaitingMatchesLimitUI.Post();

      if (match != null)
      {
        var stringManager = StringManager.Instance;
        string title = stringManager.Localize( "CRGPP_TXT_CPTN_STRID" );
        string text = stringManager.Localize( "CRGPP_TXT_TXT_STRID" );
        string yes = stringManager.Localize( "CRGPP_TXT_JMP_STRID" );
        string no = stringManager.Localize( "CRGPP_TXT_CNCL_STRID" );

        var popup = PopupDlgView.CreateYesNo( title, text, yes, no, true, false );
        // Yes opens the overlay and resumes that match straight into the game scene; No closes the
        // popup without any action.
        popup.OnYes = () =>
        {
          SetLoadingOverlay( true );
          ResumeMatch( match, MatchResumingProps.matchResumingGoToGameScene );
        };
        popup.OnNo = () =>
        {
        };
      }
    }

    void OnMatchAwaitingCountLimit()
    {
      // In certain cases the event may be triggered twice.
      _gamesListDirty = true;

      // The reload runs one frame later on a new empty my-turn list. The next regeneration
      // therefore has an empty my-turn snapshot: every my-turn match looks new to the challenge
      // handler, but no MatchIsUpdated is posted for that list.
      CoroutineCreator.Instance.DelayActionOneFrame( () =>
      {
        _myTurnOnlineMatches = new List<OnlineMatch>();
        LoadOnlineMatches( MatchFilter.matchFilterRecent, true, true );
      } );
    }

    void OnSessionMatchResumeFailed(MatchMode matchMode)
    {
        // Rebuilds the active lists from the sessions without notifications and reports recent
        // matches as loaded, then clears the pending session and its overlay.
        GenerateOnlineMatchesLists(false);
        Singleton<GameSignals>.Instance.AllOnlineRecentMatchesLoaded.Post(true);
      OnError();
      _nextMatchController.OnError();
    }
    #region Match Created
    void OnSessionMatchCreated( ScrabbleMatch scrabbleMatch )
    {
      // An online match replaces any entry with the same MatchID in the list for its turn state
      // and goes at the end, unsorted. Only the my-turn branch updates the badge. A local match
      // only asks for a refresh of the local list.
      if( scrabbleMatch.IsOnline )
      {
        var matchAsOnline = scrabbleMatch as OnlineMatch;
        if( matchAsOnline.IsMyTurn )
        {
          OnlineMatch matchToUpdate = _myTurnOnlineMatches.Find( (OnlineMatch a) => a.MatchID == scrabbleMatch.MatchID );

          if( matchToUpdate != null )
            _myTurnOnlineMatches.Remove( matchToUpdate );

          _myTurnOnlineMatches.Add( matchAsOnline );

          UpdateBadgeCount();
        }
        else
        {
          OnlineMatch matchToUpdate = _theirTurnOnlineMatches.Find( (OnlineMatch a) => a.MatchID == scrabbleMatch.MatchID );

          if( matchToUpdate != null )
            _theirTurnOnlineMatches.Remove( matchToUpdate );

          _theirTurnOnlineMatches.Add( matchAsOnline );
        }

        Singleton<GameSignals>.Instance.MatchIsUpdated.Post( matchAsOnline );
        Singleton<GameSignals>.Instance.OnlineRecentMatchesUpdated.Post();
      }
      else
      {
        Singleton<GameSignals>.Instance.UpdateLocalMatchesList.Post();
      }
    }


    void OnFillAllRacksCompleted()
    {
      // Saves at most once per new local match, and only after a current session exists, which
      // OnEnteringGameScene sets from the pending type.
      if( _saveGameDataAfterInitialization && _currentMatchSessionType != MatchMode.gameModeInvalid )
      {
        _saveGameDataAfterInitialization = false;
        _matchSession[_currentMatchSessionType].SaveCurrentMatch();
      }
    }

    void OnAbandonCurrentMatch()
    {
      // Only online matches are reported to the challenge handler; a local current match makes
      // this a no-op.
      OnlineMatch onlineMatch = CurrentMatch as OnlineMatch;
      if (onlineMatch != null)
      {
        _incomingChallengesHandler.NotifyAboutDeclinedTimerMatch( onlineMatch );
      }
    }
    #endregion

    #endregion

    #region MatchSession creation method
    public void CreateLocalSessions()
    {
      // The vs-CPU session is stored under gameModeOfflineStart, which is the key VsCPUSession and
      // LoadRecentLocalMatches read.
      _matchSession[ MatchMode.gameModeOfflineStart ] = new LocalMatchSession( MatchMode.gameModeOfflineStart );
      _matchSession[ MatchMode.gameModePassAndPlay ] = new LocalMatchSession( MatchMode.gameModePassAndPlay );
    }

    public void CreateOnlineSessions( MayhemSocialClientManager clientManager )
    {
      // Stored for the login checks, PrioritizedOnlineSessionType, DefaultMatchProperties and
      // CurrentMayhemMatch, which all dereference it.
      _socialClientManager = clientManager;

      _matchSession[ MatchMode.gameModeOnlineStart ] = new OnlineMatchSession( clientManager.GuestClient, MatchMode.gameModeOnlineStart );
      _matchSession[ MatchMode.gameModeOnlineOrigin ] = new OnlineMatchSession( clientManager.OriginClient, MatchMode.gameModeOnlineOrigin );
      _matchSession[ MatchMode.gameModeOnlineFacebook ] = new OnlineMatchSession( clientManager.FacebookClient, MatchMode.gameModeOnlineFacebook );
    }

    public bool IsClientLoggedIn( MatchMode matchMode )
    {
      // Any mode other than the three online ones reports not logged in.
      bool isLoggedIn = false;
      switch( matchMode )
      {
      case MatchMode.gameModeOnlineOrigin:
        isLoggedIn = _socialClientManager.IsOriginLoggedIn;
        break;
      case MatchMode.gameModeOnlineFacebook:
        isLoggedIn = _socialClientManager.IsFacebookLoggedIn;
        break;
      case MatchMode.gameModeOnlineStart:
        isLoggedIn = _socialClientManager.IsGuestLoggedIn;
        break;
      }

      return isLoggedIn;
    }
    #endregion
    #region New Client request
    public void CreateNewLocalMatch( MatchProperties props )
    {
      // The save flag is set after CreateMatch; the save itself waits for the engine's
      // FillAllRacksCompleted signal.
      CreateMatch( props );
      _saveGameDataAfterInitialization = true;
    }

    private void CreateNewOnlineMatch( OnlineMatchProperties props )
    {
      MatchMode matchMode = props.GameMode;

      // Does nothing and reports nothing when the mode is not online or its client is not logged
      // in.
      if( ScrabbleUtils.IsOnlineMatchMode( matchMode ) && IsClientLoggedIn( matchMode ) )
      {
        CreateMatch( props );
      }
    }
    #endregion
    #region Resume Match
    public void ResumeMatch( ScrabbleMatch match, MatchResumingProps props = MatchResumingProps.matchResumingStayMainMenu )
    {
      // An online match with no connection only removes the menu mask and shows the no-network UI;
      // no requests are cancelled and no pending type is set.
      if( ScrabbleUtils.IsOnlineMatchMode( match.Properties.GameMode ) && !NetworkState.IsConnectedToMayhem() )
      {
        Singleton<GameSignals>.Instance.RemoveGrayMaskOverMainMenu.Post();
        Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
        return;
      }

      // Cancelling also clears the pending type, so the SetPendingMatchSessionType call below does
      // not cancel a session a second time.
      CancelSessionsRequests();

      if( match.Properties.GameMode == MatchMode.gameModeOfflineStart )
      {
        // Vs-CPU names are rebuilt from the avatar text: user 0 is the local player, the others
        // take AI text by index, except user 1 of a multi-CPU match, which uses index 0. Example
        // with three users and multiple CPUs: local text, AI text 0, AI text 2.
        for( int i = 0; i < match.UsersCount; ++i )
        {
          var user = match.GetUserByIndex( i );
          bool isLocal = ( i == 0 );
          user.Username = isLocal ? user.AvatarLocalUserText() 
                                  : user.AvatarAiUserText( ( match.IsMultipleCPU && i == 1 ) ? 0 : i );
        }
      }

      MatchMode matchMode = match.SessionType;

      SetPendingMatchSessionType( matchMode );
      
      // The session is chosen by the match's SessionType, not by its properties' GameMode.
      _matchSession[matchMode].ResumeMatch( match, props );
    }
    #endregion
    #region New Match from Client menu hanldler

    public bool CreateNewRandomOnlineMatch(Speed timerSpeed, bool adsDisabled, bool forceJoin)
    {
      // Returns false only when the prioritized online client has no logged user; otherwise the
      // match creation request is always issued.
      bool isMatchCreated = false;

      OnlineMatchProperties defaultProps = DefaultMatchProperties;

      if (defaultProps != null)
      {
        if (forceJoin)
          defaultProps.Join = true;
        
        // The placeholder remote player is added after DefaultMatchProperties computed
        // StartUserCount, which is one local player plus one, giving 2.
        defaultProps.AddPlayer("-1", PlayerType.playerTypeRemote, string.Empty);

        // Non-timer speeds keep the speedTurbo default from DefaultMatchProperties.
        if (timerSpeed >= Speed.speedBeginningOfTimeModes)
        {
          defaultProps.Speed = timerSpeed;
        }

        defaultProps.AdsDisabled = adsDisabled;
        CreateMatch(defaultProps);
        isMatchCreated = true;
      }

      return isMatchCreated;
    }

    bool CreateNewOnlineMatchWithFriends( List<User> friends, Speed speed, bool adsDisabled )
    {
      // Returns false, with nothing created, when friends is empty, when the client for the first
      // friend's mode has no logged user, or when that mode's client is not logged in.
      var props = new OnlineMatchProperties();
      bool isMatchCreated = false;
      if( friends.Count < 1 )
      {
        return isMatchCreated;
      }

      // common properties
      props.DictionaryType = Dictionary.Dictionary.GetDictionaryType( Singleton<GameSettings>.Instance.WordsList );
      props.Language = Dictionary.Dictionary.GetLanguage( props.DictionaryType );
      // The mode and the authenticator come from the first friend only, so every friend is invited
      // through that one client.
      props.GameMode = OnlineMatchProperties.GetOnlineMatchMode( friends[0] );
      props.SetupMode = MatchSetupMode.setupClassic;
      props.IsTeacherEnabled = false;
      props.IsDuplicateMode = false;
      props.Access = Access.accessPrivate;
      // A timer speed turns the match into a joinable one and makes the opponent social IDs use
      // MayhemID instead of SocialUserID.
      bool randomGame = speed >= Speed.speedBeginningOfTimeModes;
      props.Speed = speed;
      props.Join = randomGame;
      props.AdsDisabled = adsDisabled;
      Authenticator gameAuthenticator = OnlineMatchProperties.GetAuthenticator( props.GameMode );
      MayhemSocialClient gameClient = Singleton<NetworkClient>.Instance.MayhemSocialClientManager.GetSocialClient( gameAuthenticator );

      if (gameClient.LoggedUser == null)
      {
        Singleton<NetworkErrorsStateSignals>.Instance.NetworkUserNotLogged.Post(gameAuthenticator);
        return false;
      }

      string playerMayhemID = gameClient.LoggedUser.MayhemID;// myself!
      props.AddPlayer( playerMayhemID, PlayerType.playerTypeLocal, string.Empty );

      // users from selected friends
      for( int i = 0; i < friends.Count; ++i )
      {
        User currUser = friends[i];

        // A friend without Scrabble is skipped, with an error logged when logging is on, and the
        // others are still invited.
        if (!currUser.HasScrabble)
        {
          if (this.IsLogEnabled())
          {
            this.LogError(string.Format("You CAN'T start a game with {0}. He doesn't have Scrabble.", currUser.Username));
          }

          continue;
        }

        props.AddPlayer( currUser.MayhemID, PlayerType.playerTypeRemote, string.Empty );
        props.OpponentSocialUserIds.Add( randomGame ? currUser.MayhemID : currUser.SocialUserID );
        props.OpponentMayhemUserIds.Add( currUser.MayhemID );
      }

      if( props.Players.Count < 1 )
      {
        return isMatchCreated;
      }
      // Counts the local player plus every accepted friend; for example, three friends with one
      // lacking Scrabble give 3.
      props.StartUserCount = props.Players.Count;

      // IsClientLoggedIn is checked again here because CreateNewOnlineMatch silently does nothing
      // when the client is logged out, and this branch posts the general error instead.
      if( IsClientLoggedIn( props.GameMode ) )
      {
        CreateNewOnlineMatch( props );
        isMatchCreated = true;
      }
      else
      {
        Singleton<NetworkErrorsSignals>.Instance.NetworkGeneralErrorUI.Post();
      }

      return isMatchCreated;
    }

    // Delete last game for smarty
    public void DeleteLocalSession()
    {
      // Acts only when the current session is local; otherwise nothing is released or deleted.
      MatchSession matchSession = CurrentMatchSession;

      LocalMatchSession local = matchSession as LocalMatchSession;
      if( local != null )
      {
        // Captured before ReleaseCurrentMatch, which releases the session's match and resets the
        // current session type.
        ScrabbleMatch current = matchSession.CurrentMatch;
        ReleaseCurrentMatch();

        Singleton<GameSignals>.Instance.ClearGameScene.Send(); // clear was moved to here because of issue when user does undo after turn was commited.
          // (because we rewrite game data with undo, we have bad data between session destroy and view destroy)
        local.DeleteMatch( current );
        // The save between deleting the match and removing it from the recent list persists the
        // deletion before the list refresh is posted.
        SaveManager.Instance.SaveGame();

        local.RemoveRecentMatch( current );
        Singleton<GameSignals>.Instance.UpdateLocalMatchesList.Post();
      }
    }
    #endregion
    #region End Match Messages
    public void Rematch()
    {
      // Returns silently when there is no current session or match.
      var matchSession = CurrentMatchSession;

      if( matchSession == null )
      {
        return;
      }

      var currentMatch = matchSession.CurrentMatch;

      if( currentMatch == null )
      {
        return;
      }

      MatchProperties props = null;

      // Local rematches start from a clean copy of the old properties; pass-and-play also takes
      // its players from the last saved pass-and-play setup.
      if( !currentMatch.IsOnline )
      {
        props = new MatchProperties();
        props.CleanCopy( currentMatch.Properties );
        
        if (props.GameMode == MatchMode.gameModePassAndPlay)
        {
          UpdateLocalPassNPlayMatchProps( props );
        }
      }

      if( currentMatch.IsOnline )
      {
        // Online rematches need a connection. They become private, non-join matches with ads
        // enabled, and the game scene is cleared before creation.
        if( !NetworkState.IsConnectedToMayhem() )
        {
          Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
          return;
        }

        var onlineProps = new OnlineMatchProperties();
        onlineProps.CleanCopy( currentMatch.Properties );
        onlineProps.Join = false;
        onlineProps.Access = Access.accessPrivate;
        onlineProps.AdsDisabled = false;
        props = onlineProps;
        Singleton<GameSignals>.Instance.ClearGameScene.Send();
      }
      else if( matchSession == VsCPUSession || matchSession == PnPSession )
      {
        // The old local match is deleted, saved, removed from recent and released before the new
        // match is created, and the save flag is set for the new one. A local session other than
        // vs-CPU or pass-and-play would keep its old match.
        var local = matchSession as LocalMatchSession;
        local.DeleteMatch( currentMatch );
        SaveManager.Instance.SaveGame();
        local.RemoveRecentMatch( currentMatch );
        local.ReleaseCurrentLocalMatch();

        _saveGameDataAfterInitialization = true;
      }

      props.IsItRematch = true;

      CreateMatch( props );

      // Only online rematches show the overlay, after CreateMatch set the pending type.
      if (ScrabbleUtils.IsOnlineMatchMode(props.GameMode))
      {
        SetLoadingOverlay(true);
      }
    }
    #endregion

    #region Logins and Logouts
    public void OnGuestLoggedOut()
    {
      // Each logout is forwarded to the matching online session only; the flat lists are not
      // touched here.
      GuestSession.Logout();
    }

    public void OnOriginLoggedOut()
    {
      OriginSession.Logout();
    }

    public void OnFacebookLoggedOut()
    {
      FacebookSession.Logout();
    }
    #endregion

    // Loading is in progress
    public bool IsLoadingOnlineMatches
    {
      get
      {
        // True as soon as any of the three online sessions is loading.
        for( MatchMode mode = MatchMode.gameModeOnlineStart; mode <= MatchMode.gameModeOnlineFacebook; ++mode )
        {
          if( _matchSession[mode].IsLoadingMatches )
          {
            return true;
          }
        }

        return false;
      }
    }

    public bool IsUpdateInProgress
    {
      get
      {
        for( MatchMode mode = MatchMode.gameModeOnlineStart; mode <= MatchMode.gameModeOnlineFacebook; ++mode )
        {
          // Same check over the three online sessions, each cast to OnlineMatchSession for its
          // update flag.
          if( ( _matchSession[mode] as OnlineMatchSession ).IsUpdateInProgress )
          {
            return true;
          }
        }

        return false;
      }
    }

    void CheckUserAsFriendInMatches( List<OnlineMatch> _matches, User user )
    {
      foreach( OnlineMatch match in _matches )
        match.CheckUserAsFriendInMatch( user );
    }

    void OnUserTreatedAsFriend( User user )
    {
      // Every online list is checked, so a match appears updated wherever it currently sits.
      CheckUserAsFriendInMatches( _myTurnOnlineMatches, user );
      CheckUserAsFriendInMatches( _theirTurnOnlineMatches, user );
      CheckUserAsFriendInMatches( _completedOnlineMatches, user );
    }

    void OnCurrentLocalUserPlayedOnOtherDevice(OnlineMatch onlineMatch)
    {
      // Marks the cached match data as partial and drops its plays so they are fetched again.
      // Recent matches for that client are then saved, and the match is resumed into the game
      // scene.
      onlineMatch.MayhemMatch.MatchData.IsFullData = false;
      onlineMatch.MayhemMatch.MatchData.Plays.Clear();
      Singleton<GameSignals>.Instance.SaveRecentMatches.Send(onlineMatch.MayhemMatch.Client.Authenticator, true);
      Singleton<MatchSessionManager>.Instance.ResumeMatch(onlineMatch, MatchResumingProps.matchResumingGoToGameScene);
    }

    #region Temporary getters
    /// <summary>
    /// Return the live lists; callers see in-place regeneration but keep stale objects after a
    /// forced reload replaces the lists.
    /// </summary>
    public List<OnlineMatch> MyTurnOnlineMatches { get { return _myTurnOnlineMatches; } }
    public List<OnlineMatch> TheirTurnOnlineMatches { get { return _theirTurnOnlineMatches; } }
    public List<OnlineMatch> CompletedOnlineMatches { get { return _completedOnlineMatches; } }
    #endregion
    #region Completed Games View Time

    public void OnCompletedOnlineMatchesViewed()
    {
      // Ticks since the Unix epoch times 100 gives nanoseconds, since one tick is 100 ns; for
      // example, one second is 10,000,000 ticks, stored as 1,000,000,000. DateTime.Now is local
      // time, not UTC.
      _lastCompletedOnlineMatchesViewTime = ( DateTime.Now - new DateTime( 1970, 1, 1 ) ).Ticks * 100;
      SaveManager.Instance.SetString( "LastCompletedGamesViewTime", _lastCompletedOnlineMatchesViewTime.ToString(), true );
    }

    #endregion
    #region Manipulations with OnlineMatches
    //OnlineMatches
    public void SortMatch( ScrabbleMatch scrabbleMatch, bool force = false )
    {
      // Moves an online match between the flat lists after its state changed. If the MatchID is in
      // neither active list, nothing happens and no signal is posted.
      List<OnlineMatch> matches = null,
                        addTo = null;

      var onlineMatch = scrabbleMatch as OnlineMatch;
      OnlineMatch matchToUpdate = _myTurnOnlineMatches.Find( (OnlineMatch a) => a.MatchID == onlineMatch.MatchID );
      if( matchToUpdate != null )
      {
        matches = _myTurnOnlineMatches;
      }
      else
      {
        matchToUpdate = _theirTurnOnlineMatches.Find( (OnlineMatch a) => a.MatchID == onlineMatch.MatchID );

        if( matchToUpdate != null )
        {
          matches = _theirTurnOnlineMatches;
        }
        else
        {
          return;
          //If id not in any match list - do not touch it - its currently in CreatingState
        }
      }

      // With force, the old entry is removed first, so a match that stays in the same list is
      // re-added at its end and still signalled.
      if( force && matches != null )
      {
        matches.Remove( matchToUpdate );
      }

      if( matches != null )
      {
        // A completed match goes to the front of the completed list, and a current completed match
        // is also moved to the session's completed state.
        if( onlineMatch.IsCompleted )
        {
          _completedOnlineMatches.Insert( 0, onlineMatch );

          var session = CurrentMatchSession;
          if( session != null && session.CurrentMatch == onlineMatch )
          {
            session.MoveCurrentMatchToComplete();
          }
        }
        else if( onlineMatch.IsMyTurn )
        {
          // Without force, a match whose turn list did not change stays where it is: matches
          // becomes null, so nothing is removed and no list signal is posted.
          if( !force && matches == _myTurnOnlineMatches )
          {
            matches = null;
          }
          else
          {
            _myTurnOnlineMatches.Add( onlineMatch );
          }
        }
        else
        {
          if( !force && matches == _theirTurnOnlineMatches )
          {
            matches = null;
          }
          else
          {
            _theirTurnOnlineMatches.Add( onlineMatch );
          }
        }

        // Without force, the stale entry is removed from the source list after the match was added
        // to its new list. Example: a my-turn match that becomes their turn is appended to
        // their-turn, then removed from my-turn.
        if( !force && matches != null )
        {
          matches.Remove( matchToUpdate );
        }
      }

      if( matches != null )
      {
        Singleton<GameSignals>.Instance.OnlineRecentMatchesUpdated.Post();

        if( !onlineMatch.IsCompleted )
        {
          Singleton<GameSignals>.Instance.MatchIsUpdated.Post( onlineMatch );
        }
      }

      // NewCompletedMatch is posted for any completed match found in an active list, even when no
      // list signal was sent.
      if( onlineMatch.IsCompleted )
      {
        Singleton<GameSignals>.Instance.NewCompletedMatch.Post( onlineMatch );
      }
      UpdateBadgeCount();
    }


    public void RemoveCompletedMatch( OnlineMatch onlineMatch )
    {
      // Looks the match up by MatchID, so a different object for the same match is also removed,
      // then lets its session drop it if that session exists.
      var completedMatch = _completedOnlineMatches.Find( (OnlineMatch a) => a.MatchID == onlineMatch.MatchID );

      if( completedMatch != null )
      {
        _completedOnlineMatches.Remove( completedMatch );
      }

      if( _matchSession[onlineMatch.SessionType] != null )
      {
        _matchSession[onlineMatch.SessionType].RemoveCompletedMatch( onlineMatch );
      }
    }
    #endregion


    #region GameLists Loading / Generation

    public void ReLoadOnlineMatches( bool forceCompleteReload = false )
    {
      // Does nothing offline. A forced reload swaps in three new empty lists before asking the
      // loader for recent and completed matches with timers reset.
      if( NetworkState.IsConnectedToMayhem() )
      {
        if( forceCompleteReload )
        {
          _myTurnOnlineMatches = new List<OnlineMatch>();
          _theirTurnOnlineMatches = new List<OnlineMatch>();
          _completedOnlineMatches = new List<OnlineMatch>();
        }

        LoadOnlineMatches( Utils.MatchFilter.matchFilterRecent, true, forceCompleteReload );
        LoadOnlineMatches( Utils.MatchFilter.matchFilterCompleted, true, forceCompleteReload );
      }
    }

    public void ReLoadMyOnlineMatches( bool forceCompleteReload = false )
    {
      // Same as ReLoadOnlineMatches, but only for the my-turn list and filter.
      if( NetworkState.IsConnectedToMayhem() )
      {
        if( forceCompleteReload )
        {
          _myTurnOnlineMatches = new List<OnlineMatch>();
        }

        LoadOnlineMatches( Utils.MatchFilter.matchFilterMyTurn, true, forceCompleteReload );
      }
    }

    public void LoadMyTurnOnlineMatches()
    {
      if( NetworkState.IsConnectedToMayhem() )
      {
        // The overlay shown here is hidden by OnMyTurnMatchesReceived when the my-turn matches
        // arrive.
        SetLoadingOverlay( true );
        LoadOnlineMatches( Utils.MatchFilter.matchFilterMyTurn );
      }
    }

    public void RefreshOnlineMatchesAfterGetPlays( MatchUpdaterFSM.GetMatchHandler getMatchHandler, long lastUpdateTime, bool matchFinished )
    {
      if (this.IsLogEnabled())
      {
        this.Log(string.Format("NET_PLAY. RefreshOnlineMatchesAfterGetPlays. IsMyTurn={0}. matchFinished={1}", getMatchHandler.GetOnlineMatch().IsMyTurn, matchFinished), 
                 LoggingCategory.NetworkPlay);
      }

      // Chooses the list to refresh after plays arrive: completed when the match finished, my-turn
      // when it is now the local user's turn, and recent otherwise.
      if( matchFinished )
      {
        _loadAllMatchesController.StartLoadingMatch( Utils.MatchFilter.matchFilterCompleted, getMatchHandler, lastUpdateTime );
      }
      else if( getMatchHandler.GetOnlineMatch().IsMyTurn )
      {
        _loadAllMatchesController.StartLoadingMatch( Utils.MatchFilter.matchFilterMyTurn, getMatchHandler, lastUpdateTime );
      }
      else
      {
        _loadAllMatchesController.StartLoadingMatch( Utils.MatchFilter.matchFilterRecent, getMatchHandler, lastUpdateTime );
      }
    }

    public void RefreshOnlineMatchesAfterCreation( MatchMode mode, PlayAnyoneFSM.LoadNewMatchHandler loadMatchHandler, string matchID )
    {
      // Both the my-turn and the recent filters are loaded for the new match ID, since the new
      // match may land in either list.
      _loadAllMatchesController.StartLoadingMatch( mode, Utils.MatchFilter.matchFilterMyTurn, loadMatchHandler, matchID );
      _loadAllMatchesController.StartLoadingMatch( mode, Utils.MatchFilter.matchFilterRecent, loadMatchHandler, matchID );
    }

    void StartReloadingOtherOnlineMatches()
    {
      ReLoadOnlineMatches( true );
    }


    public int LoadRecentLocalMatches()
    {
      // Returns 0 when the vs-CPU session is missing; the pass-and-play session is read without a
      // check because CreateLocalSessions creates both together.
      if( _matchSession[MatchMode.gameModeOfflineStart] == null )
      {
        return 0;
      }

      int loadedCount = 0;

      loadedCount += _matchSession[MatchMode.gameModeOfflineStart].LoadMatches( Utils.MatchFilter.matchFilterRecent );
      loadedCount += _matchSession[MatchMode.gameModePassAndPlay].LoadMatches( Utils.MatchFilter.matchFilterRecent );

      return loadedCount;
    }

    public void LoadCachedOnlineMatches( out int nOnline, out int nRecent )
    {
      int n0, n1;
      // Sums both counts over the guest, Facebook and Origin sessions in that order; for example
      // (2,1), (3,0) and (0,0) give nOnline 5 and nRecent 1. The lists are then rebuilt without
      // notifications.
      _matchSession[MatchMode.gameModeOnlineStart].LoadCachedMatches( out n0, out n1 );
      nOnline = n0;
      nRecent = n1;

      _matchSession[MatchMode.gameModeOnlineFacebook].LoadCachedMatches( out n0, out n1 );
      nOnline += n0;
      nRecent += n1;

      _matchSession[MatchMode.gameModeOnlineOrigin].LoadCachedMatches( out n0, out n1 );
      nOnline += n0;
      nRecent += n1;

      GenerateAllMatchsList();
    }

    // Match properties or loaded... session creating, matches loading... - cancel requests!
    public void CancelSessionsRequests()
    {
      // Stops AI thinking on the current match, cancels every online session and the loader, then
      // clears the pending type without cancelling it again.
      if( CurrentMatch != null && CurrentMatch.MatchAIController != null )
      {
        CurrentMatch.MatchAIController.ForceEndThinking();
      }

      for( MatchMode mode = MatchMode.gameModeOnlineStart; mode <= MatchMode.gameModeOnlineFacebook; ++mode )
      {
        if( _matchSession[mode] != null )
        {
          _matchSession[mode].Cancel();
        }
      }

      _loadAllMatchesController.Cancel();

      SetPendingMatchSessionType( MatchMode.gameModeInvalid );
    }
    #endregion
    #region Return Amount of local + online matches
    public int MatchesCount
    {
      get
      {
        int result = 0;
        int version = DefineConstants.APP_MAJOR_VERSION;

        foreach( MatchSession session in _matchSession.Values )
        {
          if( session != null )
          {
            // Master edition sessions count only when APP_MAJOR_VERSION is at least 4; every other
            // non-null session always counts its recent matches.
            if( version >= 4 || ( session.SessionType != MatchMode.gameModeMasterEdition ) )
            {
              result += session.RecentMatches.Count;
            }
          }
        }

        return result;
      }
    }

    //Count matches for filter
    [JetBrains.Annotations.PureAttribute]
    public int GetMatchesCount( MatchMode sessionType )
    {
      // Same version rule as MatchesCount for one type; the session for a counted type must exist,
      // since its RecentMatches is read directly.
      int version = DefineConstants.APP_MAJOR_VERSION;
      if( sessionType != MatchMode.gameModeMasterEdition || version >= 4 )
        return _matchSession[sessionType].RecentMatches.Count;
      return 0;
    }

    public int CompletedOnlineMatchesCount
    {
      get
      {
        // Counts only entries whose match state is completed, so the result can be smaller than
        // the completed list's size.
        int result = 0;

        foreach( OnlineMatch match in _completedOnlineMatches )
        {
          if( match.IsMatchStateCompleted )
          {
            result++;
          }
        }

        return result;
      }
    }

    #endregion

    #region MatchSession getters
    public MatchSession CurrentMatchSession
    {
      get
      {
        // gameModeInvalid is checked first so that no session is looked up when there is no
        // current match.
        return ( _currentMatchSessionType == MatchMode.gameModeInvalid ) ? null : _matchSession[_currentMatchSessionType];
      }
    }

    public ScrabbleMatch CurrentMatch
    {
      get
      {
        MatchSession session = CurrentMatchSession;
        return ( session != null ) ? session.CurrentMatch : null;
      }
    }

    public List<ScrabbleMatch> GetAllMatchesInCreatingState()
    {
      List<ScrabbleMatch> matches = new List<ScrabbleMatch>();

      // Gives at most one match per online session: its NextMatch if set, otherwise the current
      // match of its creator when that creator is an OnlineMatchCreator.
      for( MatchMode mode = MatchMode.gameModeOnlineStart; mode <= MatchMode.gameModeOnlineFacebook; ++mode )
      {
        if( _matchSession[mode].NextMatch != null )
        {
          matches.Add( _matchSession[mode].NextMatch );
        }
        else
        {
          var creator = _matchSession[mode].GetMatchCreator() as OnlineMatchCreator;
          if( creator != null )
          {
            if( creator.CurrentMatch != null )
            {
              matches.Add( creator.CurrentMatch );
            }
          }
        }
      }
      return matches;
    }

    #region Least recently match getter
    public ScrabbleMatch GetLatestMatch( bool includeOnlineMatches = true )
    {
      // Checks the head of each list in priority order: my-turn, then their-turn (both only if
      // valid), then vs-CPU recent, then pass-and-play recent. An invalid head skips its whole
      // list.
      if( includeOnlineMatches )
      {
        var matches = MyTurnOnlineMatches;
        if( !ListExtensions.Empty( matches ) )
        {
          ScrabbleMatch match = matches.First();
          if( match.IsValid )
          {
            return match;
          }
        }

        matches = TheirTurnOnlineMatches;
        if( !ListExtensions.Empty( matches ) )
        {
          ScrabbleMatch match = matches.First();
          if( match.IsValid )
          {
            return match;
          }
        }
      }

      var localMatches = VsCPUSession.RecentMatches;
      if( !ListExtensions.Empty( localMatches ) )
      {
        return localMatches.First();
      }

      localMatches = PnPSession.RecentMatches;
      if( !ListExtensions.Empty( localMatches ) )
      {
        return localMatches.First();
      }

      return null;
    }
    #endregion
    #region SessionGetters
    public OnlineMatchSession GuestSession
    {
      // Each getter casts its session, so it returns null while the session has not been created
      // yet.
      get { return _matchSession[MatchMode.gameModeOnlineStart] as OnlineMatchSession; }
    }

    public OnlineMatchSession OriginSession
    {
      get { return _matchSession[MatchMode.gameModeOnlineOrigin] as OnlineMatchSession; }
    }

    public OnlineMatchSession FacebookSession
    {
      get { return _matchSession[MatchMode.gameModeOnlineFacebook] as OnlineMatchSession; }
    }

    public LocalMatchSession VsCPUSession
    {
      get { return _matchSession[MatchMode.gameModeOfflineStart] as LocalMatchSession; }
    }

    public LocalMatchSession PnPSession
    {
      get { return _matchSession[MatchMode.gameModePassAndPlay] as LocalMatchSession; }
    }

    public MatchSession GetSession( MatchMode sessionType )
    {
      // Returns the null placeholder for a mode whose session was never created.
      return _matchSession[sessionType];
    }
    #endregion
    // get prioritized online game session
    public MatchMode PrioritizedOnlineSessionType
    {
      get
      {
        // Facebook wins over Origin, and the guest session is returned when neither is logged in,
        // whether or not the guest client is logged in.
        if( _socialClientManager.IsFacebookLoggedIn)
        {
          return MatchMode.gameModeOnlineFacebook;
        }
        
        if( _socialClientManager.IsOriginLoggedIn )
        {
          return MatchMode.gameModeOnlineOrigin;
        }
        
        return MatchMode.gameModeOnlineStart;
      }
    }
    #endregion

    #region OnlineMatch lists generation
    public bool OnRecentMatchesReceived()
    {
      // The returned flag is true when notifications are enabled and either active list's old
      // snapshot or new content was empty.
      return GenerateOnlineMatchesLists( true );
    }

    public bool OnCompletedMatchesReceived()
    {
      return GenerateOnlineCompletedMatchesLists( true );
    }

    public bool OnMyTurnMatchesReceived()
    {
      // Also hides the overlay opened by LoadMyTurnOnlineMatches.
      bool result = GenerateOnlineMatchesLists( true );
      SetLoadingOverlay( false );
      return result;
    }
    #endregion


    #region Pending session
    public bool IsPendingSession
    {
      // True while a created or resumed match has not yet been promoted to current by
      // OnEnteringGameScene.
      get { return ( _pendingMatchSessionType != MatchMode.gameModeInvalid ); }
    }
    #endregion

    #region UI
    public void SetLoadingOverlay( bool enable, LoadingOverlayCaptionType captionType = LoadingOverlayCaptionType.loadingCaptionType )
    {
      if( enable )
      {
        // Idempotent: while an overlay is open, later calls keep it and ignore the new caption
        // type.
        if( _waiterWithCaptionView == null )
        {
          _waiterWithCaptionView = WaiterWithCaptionView.Create( captionType );
        }
      }
      else
      {
        // The delayed show is stopped first so it cannot reopen the overlay after this hide.
        ResetLoadingCoroutine();
        if( _waiterWithCaptionView != null && _waiterWithCaptionView.Handler != null )
        {
          _waiterWithCaptionView.Handler.Close();
        }
        _waiterWithCaptionView = null;
      }
    }

    public void ShowPendingLoadingOverlay( float waitTimeInSeconds, LoadingOverlayCaptionType captionType = LoadingOverlayCaptionType.loadingCaptionType )
    {
      // Restarts the delay, so at most one delayed show is pending and the overlay appears
      // waitTimeInSeconds after the latest call.
      ResetLoadingCoroutine();
      _pendingOverlayCoroutine = CoroutineCreator.Instance.DelayAction( () =>
       {
         SetLoadingOverlay( true, captionType );
       }, waitTimeInSeconds );
    }

    private void ResetLoadingCoroutine()
    {
      if( _pendingOverlayCoroutine != null )
      {
        CoroutineCreator.Instance.StopCoroutine( _pendingOverlayCoroutine );
        _pendingOverlayCoroutine = null;
      }
    }

    public bool IsLoadingOverlayDisplayed
    {
      // True from creation until SetLoadingOverlay(false), even if the view's handler has already
      // closed.
      get { return _waiterWithCaptionView != null; }
    }
    #endregion

    public MayhemMatch CurrentMayhemMatch
    {
      get{ return _socialClientManager.CurrentMayhemMatch; }
    }

    #region Online match events
    public void OnMatchForfeited( ScrabbleMatch match )
    {
      List<OnlineMatch> matches = null;

      var onlineMatch = match as OnlineMatch;
      // Finds the forfeited match by MatchID in my-turn, then their-turn; if it is in neither, no
      // list changes and no signals happen.
      OnlineMatch matchToUpdate = _myTurnOnlineMatches.Find( (OnlineMatch a) => a.MatchID == onlineMatch.MatchID );
      if( matchToUpdate != null )
      {
        matches = _myTurnOnlineMatches;
      }
      else
      {
        matchToUpdate = _theirTurnOnlineMatches.Find( (OnlineMatch a) => a.MatchID == onlineMatch.MatchID );

        if( matchToUpdate != null )
        {
          matches = _theirTurnOnlineMatches;
        }
        else
        {
          return;
        }
      }

      // timer game (except achievements) and match where the user is an only participant will be completely deleted after forfeit.
      bool isForfeitedMatchAvailable = match.IsDeleteMatchAvailable || onlineMatch.IsTimerMode();

      // A deletable or timer-mode match leaves its session's recent list. Any other match goes to
      // the front of the completed list, and a current one is also completed in its session and
      // flagged as forfeited on the current Mayhem match.
      if( matchToUpdate != null )
      {
        if( isForfeitedMatchAvailable )
        {
          MatchMode matchMode = match.SessionType;
          _matchSession[matchMode].RemoveRecentMatch( match );
        }
        else
        {
          _completedOnlineMatches.Insert( 0, onlineMatch );

          var session = CurrentMatchSession;
          if( session != null && session.CurrentMatch == match )
          {
            session.MoveCurrentMatchToComplete();
            _socialClientManager.CurrentMayhemMatch.Forfeited = true;
          }
        }

        // Removes the match from the active list it was found in, after either branch.
        matches.Remove( matchToUpdate );
      }

      if( matchToUpdate != null )
      {
        Singleton<GameSignals>.Instance.OnlineRecentMatchesUpdated.Post();
      }

      Singleton<GameSignals>.Instance.NewCompletedMatch.Post( onlineMatch );
    }
    #endregion

    #region match released
    public void CancelPendingMatchLoad()
    {
      // The overlay stays up while the games list is dirty, because the regeneration that shows
      // the limit popup hides it.
      SetPendingMatchSessionType( MatchMode.gameModeInvalid );

      if( !_gamesListDirty )
      {
        SetLoadingOverlay( false );
      }
    }

    public void ReleaseCurrentMatch()
    {
      // The session releases its match first; the current type is reset afterwards, making
      // CurrentMatchSession null.
      MatchSession session = CurrentMatchSession;
      if( session != null )
      {
        session.ReleaseCurrentMatch();
      }

      SetCurrentMatchSessionType( MatchMode.gameModeInvalid );
    }
    #endregion

    public void SetMatchListRefreshDelay( int delayMs )
    {
      // Both delays are in milliseconds and are held by the loader.
      _loadAllMatchesController.SetTimeDelayForListRefresh( delayMs );
    }

    public void SetMyTurnMatchListRefreshDelay( int delayMs )
    {
      _loadAllMatchesController.SetMyTurnMatchListRefreshDelay( delayMs );
    }

    public void SetCurrentMatchSessionType( MatchMode matchMode )
    {
      // Sets the type without releasing the old match; ReleaseCurrentMatch and OnEnteringGameScene
      // handle that.
      _currentMatchSessionType = matchMode;
    }

    public void SetLastCompletedOnlineMatchesViewTime( string timeString )
    {
      // Empty or missing text gives 0; text long.TryParse rejects also leaves 0, since TryParse
      // writes 0 on failure.
      if( string.IsNullOrEmpty( timeString ) )
      {
        _lastCompletedOnlineMatchesViewTime = 0;
      }
      else
      {
        long.TryParse( timeString, out _lastCompletedOnlineMatchesViewTime );
      }
    }

    //================================================= PRIVATE PART =================================================//
    #region Private
    private void CreateMatch( MatchProperties props )
    {
      // The pending type is set, cancelling any other pending session, before MatchCreated is
      // posted and before the session starts creating.
      MatchMode matchMode = props.GameMode;

      SetPendingMatchSessionType( matchMode );

      Singleton<EngineSignals>.Instance.MatchCreated.Post( props );
      _matchSession[matchMode].CreateNewMatch( props );
    }

    private void SetPendingMatchSessionType( MatchMode matchMode )
    {
      // Setting a real mode while another is pending cancels the pending session and hides the
      // overlay, even when both modes are the same. Setting gameModeInvalid only clears the field.
      // Example: pending Facebook, new vs-CPU match: the Facebook session is cancelled and the
      // vs-CPU mode is pending.
      if (matchMode != MatchMode.gameModeInvalid && _pendingMatchSessionType != MatchMode.gameModeInvalid)
      {
        _matchSession[_pendingMatchSessionType].Cancel();
        SetLoadingOverlay( false );
      }

      _pendingMatchSessionType = matchMode;
    }

    private OnlineMatchProperties DefaultMatchProperties
    {
      get
      {
        // Returns null when the prioritized online client has no logged user;
        // CreateNewRandomOnlineMatch then reports failure.
        User user = _socialClientManager.GetSocialClient( OnlineMatchProperties.GetAuthenticator( PrioritizedOnlineSessionType ) ).LoggedUser;
        if (user == null)
        {
          return null;
        }

        var props = new OnlineMatchProperties();

        props.DictionaryType = Dictionary.Dictionary.GetDictionaryType(Singleton<GameSettings>.Instance.WordsList);
        props.Language = Dictionary.Dictionary.GetLanguage(props.DictionaryType);
        props.GameMode = PrioritizedOnlineSessionType;
        props.SetupMode = MatchSetupMode.setupClassic;
        props.IsTeacherEnabled = false;
        props.IsDuplicateMode = false;
        props.Access = Access.accessPublic;
        props.Join = false;

        string playerMayhemID = user.MayhemID;
        props.AddPlayer( playerMayhemID, PlayerType.playerTypeLocal, string.Empty );

        props.Speed = Speed.speedTurbo;
        // One local player plus one for the opponent still to be found gives 2.
        props.StartUserCount = props.Players.Count + 1;

        return props;
      }
    }

    // order of operations to create the two lists of matches:
    // - create new lists
    // - distribute the matches per user state
    // - update GUI - this concerns the caller
    // return whether a notification was sent for new or updated matches.
    bool GenerateOnlineMatchesLists( bool notifyAboutChanges )
    {
      // cache old lists
      List<OnlineMatch> oldMyTurnOnlineMatches = new List<OnlineMatch>( _myTurnOnlineMatches ),
                        oldTheirTurnOnlineMatches = new List<OnlineMatch>( _theirTurnOnlineMatches );

      // The lists are cleared in place after copying snapshots, so references taken from the
      // getters see the new content.
      _theirTurnOnlineMatches.Clear();
      _myTurnOnlineMatches.Clear();
      _totalNumberOfWaitingGame = 0;

      for( MatchMode mode = MatchMode.gameModeOnlineStart; mode <= MatchMode.gameModeOnlineFacebook; ++mode )
      {
        FillOnlineMatchLists( _matchSession[mode] );
      }

      // Both lists are sorted with ChronologicalMatchSort, so getters and GetLatestMatch see that
      // order.
      _myTurnOnlineMatches.Sort( new OnlineMatch.ChronologicalMatchSort() );
      _theirTurnOnlineMatches.Sort( new OnlineMatch.ChronologicalMatchSort() );

      // Both HaveChangedMatches calls always run, since each is the left operand of its &&. Their
      // challenge notifications, HasNewPlays resets and saves happen even when notifyAboutChanges
      // is false.
      bool result = HaveChangedMatches( _myTurnOnlineMatches, oldMyTurnOnlineMatches, Singleton<GameSignals>.Instance.MatchIsUpdated )
                    && notifyAboutChanges;
      result = HaveChangedMatches( _theirTurnOnlineMatches, oldTheirTurnOnlineMatches, Singleton<GameSignals>.Instance.MatchIsUpdated )
                    && notifyAboutChanges || result;


      // Handles the awaiting-limit error only after the lists are rebuilt, so the popup can find
      // the awaiting game.
      if( _gamesListDirty )
      {
        CheckAwaitingGameLimit();
        _gamesListDirty = false;

        SetLoadingOverlay( false );
      }
      UpdateBadgeCount();
      return result;
    }

    // used to load matches on start of the application (after lists of Cached matches were loaded)
    void GenerateAllMatchsList()
    {
      // Used after cached matches are loaded, so nothing is announced as new at start-up.
      GenerateOnlineMatchesLists( false );
      GenerateOnlineCompletedMatchesLists( false );
    }

    void FillOnlineMatchLists( MatchSession session )
    {
      if( session != null )
      {
        foreach( ScrabbleMatch scrabbleMatch in session.RecentMatches )
        {
          var onlineMatch = scrabbleMatch as OnlineMatch;
          // Completed recent matches stay out of the active lists but still count toward waiting
          // games; every recent match of an online session is treated as an OnlineMatch.
          if( !onlineMatch.IsCompleted )
          {
            if( onlineMatch.IsMyTurn )
            {
              _myTurnOnlineMatches.Add( onlineMatch );
            }
            else
            {
              _theirTurnOnlineMatches.Add( onlineMatch );
            }
          }
          if( onlineMatch.IsContainingWaitingUser )
          {
            ++_totalNumberOfWaitingGame;
          }
        }
      }
    }

    // the method returns did we receive new or updated Completed Matches (to notify about it)
    bool GenerateOnlineCompletedMatchesLists( bool notifyAboutChanges )
    {
      // Same rebuild as the active lists but for completed matches, posting NewCompletedMatch for
      // new or changed ones.
      List<OnlineMatch> oldCompletedOnlineMatches = new List<OnlineMatch>( _completedOnlineMatches );

      _completedOnlineMatches.Clear();

      for( MatchMode mode = MatchMode.gameModeOnlineStart; mode <= MatchMode.gameModeOnlineFacebook; ++mode )
      {
        // No null check here, so all three online sessions must exist.
        FillOnlineCompletedMatchLists( _matchSession[mode] );
      }

      _completedOnlineMatches.Sort( new OnlineMatch.ChronologicalMatchSort() );

      bool result = HaveChangedMatches( _completedOnlineMatches, oldCompletedOnlineMatches, Singleton<GameSignals>.Instance.NewCompletedMatch )
                    && notifyAboutChanges;

      return result;
    }

    bool HaveChangedMatches( List<OnlineMatch> container, List<OnlineMatch> cached, Signal<OnlineMatch> signal )
    {
      // dataEmpty is true when either list is empty or no signal is given; in that case no signal
      // is posted and no save is requested, and this value is returned.
      bool dataEmpty = ListExtensions.Empty( cached ) || ListExtensions.Empty( container ) || signal == null;


      _needSaveMatches[Authenticator.ANONYMOUS] = false;
      _needSaveMatches[Authenticator.FACEBOOK] = false;
      _needSaveMatches[Authenticator.ORIGIN] = false;

      bool isNeedNotification = !dataEmpty;
      // Walks the new list from its end and matches entries to the snapshot by Mayhem match ID,
      // removing each hit from the snapshot copy. Example: snapshot [A,B], new [A,C], A with new
      // plays: C is new and signalled, A is signalled, false is returned.
      for( int i = container.Count - 1; i >= 0; --i )
      {
        OnlineMatch match = container[i];
        int index = cached.FindIndex( ( OnlineMatch x ) => x.MayhemMatch.ID == match.MayhemMatch.ID );
        if( index == -1 )
        {
          // Timer challenges are checked for every match missing from the snapshot, whether or not
          // notifications are enabled.
          _incomingChallengesHandler.NotifyAboutIncomingTimerMatch( match );
          _incomingChallengesHandler.NotifyAboutDeclinedTimerMatch( match );

          if( isNeedNotification )
          {
            if( !match.IsCompleted )
            {
              _needSaveMatches[match.MayhemMatch.Client.Authenticator] = true;
            }
            signal.Post( match );
          }
        }
        else
        {
          if( match.HasNewPlays && isNeedNotification )
          {
            if( !match.IsCompleted )
            {
              _needSaveMatches[match.MayhemMatch.Client.Authenticator] = true;
            }
            signal.Post( match );
          }
          cached.RemoveAt( index );
        }

        // The new-plays flag is reset for every match in the new list, so each change is reported
        // at most once.
        match.HasNewPlays = false;
      }

      foreach( KeyValuePair<Authenticator, bool> pair in _needSaveMatches )
      {
        if( pair.Value )
        {
          // One save per authenticator that had a new or updated unfinished match.
          Singleton<GameSignals>.Instance.SaveRecentMatches.Post( pair.Key, false );
        }
      }
      _needSaveMatches.Clear();

      return dataEmpty;
    }

    void FillOnlineCompletedMatchLists( MatchSession session )
    {
      // Every completed match of an online session is treated as an OnlineMatch.
      List<ScrabbleMatch> completedMatches = session.CompletedMatches;
      foreach( ScrabbleMatch scrabbleMatch in completedMatches )
      {
        var onlineMatch = scrabbleMatch as OnlineMatch;

        _completedOnlineMatches.Add( onlineMatch );
      }
    }

    private void LoadOnlineMatches( MatchFilter matchFilter, bool resetTimers = false, bool forceCompleteReload = false )
    {
      _loadAllMatchesController.StartLoadingMatches( matchFilter, resetTimers, forceCompleteReload );
    }
    #endregion

    #region MatchSession State Machine
    public void HideMatch( OnlineMatch match )
    {
      // Delegates to the update controller with its second argument set to true.
      _matchUpdateController.HideMatch( match, true );
    }
    #endregion

    #region Game Scene Control
    void OnEnteringGameScene()
    {
      // The overlay is hidden first, then the previous match is disposed of: a completed local
      // match is deleted, and any other match is released.
      SetLoadingOverlay( false );

      if( CurrentMatch != null )
      {
        if( !CurrentMatch.IsOnline && CurrentMatch.IsCompleted )
        {
          DeleteLocalSession();
        }
        else
        {
          ReleaseCurrentMatch();
        }
      }
      // Promotion happens after the previous match was released, because releasing resets the
      // current type and would otherwise clear the newly promoted one.
      if( _pendingMatchSessionType != MatchMode.gameModeInvalid )
      {
        SetCurrentMatchSessionType( _pendingMatchSessionType );
        SetPendingMatchSessionType( MatchMode.gameModeInvalid );
      }

      if( CurrentMatchSession != null )
      {
        // The session starts its next match, and the next-match controller receives it to set its
        // neighbours.
        CurrentMatchSession.LaunchNextMatch();
        _nextMatchController.SetNextAndPreviousMatch( CurrentMatchSession.CurrentMatch );
      }
    }

    void OnPlayRandomOpponent( Speed timerSpeed, bool adsDisabled )
    {
      if( !NetworkState.IsConnectedToMayhem() )
      {
        // this shouldn't happen, but it defend against shortcuts exits, this scenario is rare.
        Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
        return;
      }

      // The overlay is closed again when creation fails because no online user is logged in.
      SetLoadingOverlay( true );
      if( !CreateNewRandomOnlineMatch( timerSpeed, adsDisabled, true ) )
      {
        SetLoadingOverlay( false );
      }
    }


    // called from ClientMenu, prepare properties for new online match.
    void OnPlayWithFriends( List<User> friends, Speed speed, bool adsDisabled)
    {
      if( !NetworkState.IsConnectedToMayhem() )
      {
        // this shouldn't happen, but it defend against shortcuts exits, this scenario is rare.
        Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
        return;
      }

      // The overlay is closed again when CreateNewOnlineMatchWithFriends returns false for any of
      // its failure cases.
      SetLoadingOverlay( true );
      if( !CreateNewOnlineMatchWithFriends( friends, speed, adsDisabled ) )
      {
        SetLoadingOverlay( false );
      }
    }

    void OnMatchDeleted( ScrabbleMatch deletedMatch )
    {
      var onlineMatch = deletedMatch as OnlineMatch;

      // Uses List.Remove, which compares with Equals, unlike the MatchID lookups elsewhere; a
      // local match cast to OnlineMatch is null and removes nothing.
      _myTurnOnlineMatches.Remove( onlineMatch );
      _theirTurnOnlineMatches.Remove( onlineMatch );
      _completedOnlineMatches.Remove( onlineMatch );

      UpdateBadgeCount();
    }

    void OnError()
    {
      // Errors only clear the pending session and, unless the list is dirty, hide the overlay.
      CancelPendingMatchLoad();
    }


    Engine.MatchProperties SetupMatchProperties( MatchMode matchMode, MatchSetupMode setupMode )
    {
      // Builds base properties from the current words list, with every optional feature off and no
      // custom rack filler or move validator.
      GameSettings settings = Singleton<GameSettings>.Instance;
      DictType wordList = Dictionary.Dictionary.GetDictionaryType( settings.WordsList );

      return new MatchProperties()
      {
        Language = Dictionary.Dictionary.GetLanguage( wordList ),
        DictionaryType = wordList,
        GameMode = matchMode,
        SetupMode = setupMode,
        IsBestWordEnabled = false,
        IsTeacherEnabled = false,
        IsDuplicateMode = false,
        RackFiller = null,
        MoveValidator = null
      };
    }

    public void CreatePassAndPlayMatch( PassAndPlaySetupData data, bool adsDisabled )
    {
      Engine.MatchProperties props = SetupMatchProperties( MatchMode.gameModePassAndPlay, data.SetupMode );

      props.IsBestWordEnabled = data.IsBestWordEnabled;
      props.IsTeacherEnabled = data.IsTeacherEnabled;
      props.AdsDisabled = adsDisabled;

      // Player IDs are seat index strings starting at "0". An empty name falls back to a localized
      // key built from the seat number: seat i = 1 uses "GSET_LBL_PSSNPLY_PLYR2NM_STRID".
      for( int i = 0; i < data.PlayerNames.Count; i++ )
      {
        string playerName = data.PlayerNames[i];
        if( string.IsNullOrEmpty( playerName ) )
        {
          playerName = StringManager.Instance.Localize( "GSET_LBL_PSSNPLY_PLYR" + ( i + 1 ) + "NM_STRID" );
        }

        props.AddPlayer( i.ToString(), PlayerType.playerTypeLocal, playerName );
      }

      CreateNewLocalMatch( props );
    }

    private void UpdateLocalPassNPlayMatchProps( MatchProperties props )
    {
      PassAndPlaySetupData data = new PassAndPlaySetupData();
      // Loads the last saved pass-and-play setup and rebuilds the player list from it, using the
      // same default-name rule as CreatePassAndPlayMatch.
      Serializer.DeserializeGameSetup( MatchMode.gameModePassAndPlay, data, true );

      props.ClearPlayers();

      for( int i = 0; i < data.PlayerNames.Count; i++ )
      {
        string playerName = data.PlayerNames[i];
        if( string.IsNullOrEmpty( playerName ) )
        {
          playerName = StringManager.Instance.Localize( "GSET_LBL_PSSNPLY_PLYR" + ( i + 1 ) + "NM_STRID" );
        }

        props.AddPlayer( i.ToString(), PlayerType.playerTypeLocal, playerName );
      }
    }

    public void CreateSinglePlayerMatch( SinglePlayerSetupData data, bool adsDisabled )
    {
      Engine.MatchProperties props = SetupMatchProperties( MatchMode.gameModeOfflineStart, data.SetupMode );

      props.IsBestWordEnabled = data.IsBestWordEnabled;
      props.IsTeacherEnabled = data.IsTeacherEnabled;
      props.AdsDisabled = adsDisabled;

      const int maxDifficultyValue = 4;
      // Difficulty is clamped to 0..4 before being added to playerTypeAIStart; for example, 7
      // gives playerTypeAIStart + 4 and -2 gives playerTypeAIStart.
      PlayerType cpuType = (PlayerType)( (int)PlayerType.playerTypeAIStart + Math.Max( 0, Math.Min( data.AiDifficulty, maxDifficultyValue ) ) );
      props.AddPlayer( "0", PlayerType.playerTypeLocal, data.PlayerNames[0] );

      // All CPU players share one type and get IDs "1" to AiPlayerCount, with names from the
      // matching PlayerNames entries.
      for( int i = 1; i <= data.AiPlayerCount; ++i )
      {
        props.AddPlayer( i.ToString(), cpuType, data.PlayerNames[i] );
      }

      CreateNewLocalMatch( props );
    }

    void UpdateBadgeCount()
    {
    }


    #endregion // Game Scene Control
  }
}
