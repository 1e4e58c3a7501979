/*
 * Acts as one shared message hub for the game. Each field is a Strange IoC Signal built once by
 * its initializer, and each public getter hands out that same object, so one part of the program
 * can Dispatch on it while any other part adds or removes listeners. No code here dispatches or
 * listens; the class only owns the Signal instances and fixes the argument types each message
 * carries. Because no member reassigns a field, a listener added through a property stays attached
 * until it is removed from that same property.
 */
using UnityEngine;

using strange.extensions.signal.impl;

using cyteria.bellevo.framework;

using Network;
using Utils;
using Elements;


namespace Game{
  /// <summary>
  /// Passing GameSignals as the type argument ties the Singleton base to this class. Any
  /// GameSignals object other than the shared one would hold its own separate Signal instances, and
  /// listeners on those would never hear dispatches made on the shared ones.
  /// </summary>
  public class GameSignals : cyteria.bellevo.framework.Singleton<GameSignals>{

    #region Private properties
    //network session signals
    private Signal<User>      _mayhemAuthentificationSucceed  = new Signal<User>();
    /// <summary>
    /// Success and failure both carry a User, so a listener can see which user the result concerns
    /// whichever way it went.
    /// </summary>
    private Signal<User>      _mayhemAuthentificationFailed   = new Signal<User>();
    /// <summary>
    /// MayhemLoginErrorCode and Network.MayhemLoginErrorCode name the same type here because of the
    /// using Network directive. Listeners must accept the Authenticator first and the error code
    /// second, matching the type-argument order.
    /// </summary>
    private Signal<Authenticator, MayhemLoginErrorCode> _mayhemLoginCompleted           = new Signal<Authenticator, Network.MayhemLoginErrorCode>();
    private Signal<Authenticator, MayhemLoginErrorCode> _mayhemLoginFailed              = new Signal<Authenticator, Network.MayhemLoginErrorCode>();
    /// <summary>
    /// Logout has the same two-argument shape as the login signals, so one handler with an
    /// (Authenticator, MayhemLoginErrorCode) signature can be attached to any of the three.
    /// </summary>
    private Signal<Authenticator, MayhemLoginErrorCode> _mayhemLogoutCompleted          = new Signal<Authenticator, Network.MayhemLoginErrorCode>();
    private Signal<Authenticator>                       _loadingFriendListSucceed       = new Signal<Authenticator>();
    /// <summary>
    /// Unlike the success signal beside it, failure adds a FriendsErrorCode after the
    /// Authenticator.
    /// </summary>
    private Signal<Authenticator, FriendsErrorCode>     _loadingFriendListFailed        = new Signal<Authenticator, Network.FriendsErrorCode>();
    /// <summary>
    /// These plain Signals carry no data, so listeners take no parameters and must read any contact
    /// information from elsewhere.
    /// </summary>
    private Signal                                      _loadingContactsSucceed         = new Signal();
    private Signal                                      _loadingContactsFailed          = new Signal();

    //statistic signals
    private Signal<User>   _userStatsReceived       = new Signal<User>();
    /// <summary>
    /// Unlike UserStatsReceived, this failure signal has no User payload, so a listener cannot tell
    /// from the dispatch alone which request failed.
    /// </summary>
    private Signal         _userStatsRequestFailed  = new Signal();
    private Signal         _usersStatsRefreshed     = new Signal();

    //registration signals
    private Signal<string, string> _userInfoUpdated  = new Signal<string, string>();

    //onlinematches signals
    private Signal<ScrabbleMatch>  _matchFinalScoreIsUpdated         = new Signal<ScrabbleMatch>();
    /// <summary>
    /// The bool is passed to listeners unchanged; its meaning is whatever the dispatcher puts in
    /// it.
    /// </summary>
    private Signal<bool>           _allOnlineCompletedMatchesLoaded  = new Signal<bool>();
    private Signal<bool>           _allOnlineMyTurnMatchesLoadedMsg  = new Signal<bool>();
    private Signal<bool>           _allOnlineRecentMatchesLoadedMsg  = new Signal<bool>();
    private Signal<ScrabbleMatch>  _onScrabbleMatchDeleted    = new Signal<ScrabbleMatch>();
    private Signal                 _onlineRecentMatchesUpdatedMsg   = new Signal();

    /// <summary>
    /// MatchMode comes first in each session signal, so one listener can serve several modes and
    /// branch on the value it receives.
    /// </summary>
    private Signal<MatchMode, bool> _sessionMyTurnMatchesLoaded  = new Signal<MatchMode, bool>();
    private Signal<MatchMode, bool> _sessionCompletedMatchesLoaded = new Signal<MatchMode, bool>();
    private Signal<MatchMode, bool> _sessionRecentMatchesLoaded    = new Signal<MatchMode, bool>();
    private Signal<MatchMode> _sessionCurrentMatchUpdated = new Signal<MatchMode>();//session and appropriate match has been updated
    /// <summary>
    /// The field is named _matchIsResumed, but the public getter exposes it as
    /// OnlineMatchIsResumed.
    /// </summary>
    private Signal<OnlineMatch> _matchIsResumed           = new Signal<OnlineMatch>();//match received
    private Signal<OnlineMatch> _matchIsUpdated           = new Signal<OnlineMatch>();

    //new game just completed
    private Signal<OnlineMatch>      _newCompletedMatch             = new Signal<OnlineMatch>();

    //recent matches should be saved
    private Signal<Authenticator, bool> _saveRecentMatches = new Signal<Authenticator, bool>();
    //turn on/off onboarding tooltips
    private Signal<bool> _setVisibilityOnOnboarding = new Signal<bool>();
    //notify when onboarding was shown
    private Signal<TapToContinueDlgView> _onboardingViewHasOpened = new Signal<TapToContinueDlgView>();

    /// <summary>
    /// Offline resume carries only the MatchMode. The online counterpart carries the OnlineMatch
    /// itself.
    /// </summary>
    private Signal<MatchMode> _offlineMatchIsResumed      = new Signal<MatchMode>();//match received
    private Signal            _transitToGameScene         = new Signal();

    //after achievement popup closed
    private Signal _achievementPopupClosed    = new Signal();

    //after tiles left popup closed
    private Signal _tilesLeftPopupClosed    = new Signal();

    /// <summary>
    /// Opened and closed are separate Signal objects, so code that reacts to both must add a
    /// listener to each one.
    /// </summary>
    private Signal _adsShown                 = new Signal();
    private Signal _passToPlayerPopupOpened  = new Signal();
    private Signal _passToPlayerPopupClosed  = new Signal();

    //selected local
    private Signal<LangID> _languageSelected  = new Signal<LangID>();

    /// <summary>
    /// Cancel carries a MatchMode so listeners know which session the cancellation applies to.
    /// </summary>
    private Signal<MatchMode> _sessionMatchCancel                 = new Signal<MatchMode>();  
    private Signal _enteringGameScene                             = new Signal();  
      
    private Signal _updateSelectionInList                   = new Signal();

    //messages
    private Signal _updateLocalMatchesList = new Signal();
    /// <summary>
    /// The property at the matching getter keeps this exact spelling, so callers must use
    /// UpdateCompletedlMatchesList as written.
    /// </summary>
    private Signal _updateCompletedlMatchesList = new Signal();
    private Signal<ScrabbleMatch> _sessionMatchCreated = new Signal<ScrabbleMatch>();
    private Signal<MatchMode> _sessionMatchesCreateFailed = new Signal<MatchMode>();
    private Signal<MatchMode> _sessionMatchesLoadingFailed = new Signal<MatchMode>();
    private Signal<MatchMode> _sessionMatchResumeFailed = new Signal<MatchMode>();
    /// <summary>
    /// Close and Closed are two distinct Signal&lt;bool&gt; objects. Dispatching one does not
    /// notify listeners of the other.
    /// </summary>
    private Signal<bool> _timerModeLandingPageClose = new Signal<bool>();
    private Signal _timerModeLandingPageLeave = new Signal();
    private Signal<bool> _timerModeLandingPageClosed = new Signal<bool>();
    /// <summary>
    /// Carries the OnlineMatch to refresh, letting the listener act on that specific match.
    /// </summary>
    private Signal<OnlineMatch> _timerModeForceUpdateMatch = new Signal<OnlineMatch>();

    /// <summary>
    /// The string payload is forwarded as given; nothing here checks or changes it.
    /// </summary>
    private Signal<string> _synergyCyteriaUidReceived = new Signal<string>();

    private Signal _newRemoteConstants                      = new Signal();
    private Signal _loadProductsToSell                      = new Signal();
    /// <summary>
    /// The coin balance travels as an int argument, so listeners receive the value directly rather
    /// than reading it from shared state.
    /// </summary>
    private Signal<int> _receivedCoinBalanceFromServer      = new Signal<int>();
    private Signal _showServerErrorAndExitStore             = new Signal();

    /// <summary>
    /// Enter and exit are separate signals. A listener added only to the enter signal is never told
    /// when the state ends.
    /// </summary>
    private Signal _playingStateEnter = new Signal();
    private Signal _playingStateExit = new Signal();
    private Signal _onlineMoveProcessStarted = new Signal();
    private Signal _onlineMoveProcessStopped = new Signal();
    /// <summary>
    /// Two related signals: one carries the OnlineMatch, and the AnimDone one carries nothing, so
    /// its listeners get no match reference.
    /// </summary>
    private Signal _currentLocalUserPlayedOnOtherDeviceAnimDone = new Signal();
    private Signal<OnlineMatch> _currentLocalUserPlayedOnOtherDevice = new Signal<OnlineMatch>();

    private Signal _matchPlayerUpdated = new Signal();
    /// <summary>
    /// Clear, set gray and reset gray are independent signals; dispatching one has no effect on
    /// listeners of the others.
    /// </summary>
    private Signal _clearGameScene = new Signal();
    private Signal _setGrayGameScene = new Signal();
    private Signal _resetGrayGameScene = new Signal();

    /// <summary>
    /// Each mask change over the main menu has its own signal, so set and remove for the gray and
    /// permanent masks are separate objects that listeners must subscribe to individually.
    /// </summary>
    private Signal _setGrayMaskOverMainMenu = new Signal();
    private Signal _setTransparentMaskOverMainMenu = new Signal();
    private Signal _removeGrayMaskOverMainMenu = new Signal();
    private Signal _setPermanentMaskOverMainMenu = new Signal();
    private Signal _removePermanentMaskOverMainMenu = new Signal();
    /// <summary>
    /// The bool is the only input listeners get for how to lighten the permanent mask.
    /// </summary>
    private Signal<bool> _lightenPermanentMask = new Signal<bool>();
    private Signal _mainMenuGrayClick = new Signal();

    /// <summary>
    /// Carries no payload, so listeners cannot get the created window from the dispatch.
    /// </summary>
    private Signal _onGameWindowCreated = new Signal();

    private Signal _dictionaryEnter = new Signal();
    private Signal _dictionaryExit = new Signal();

    private Signal _chatEnter = new Signal();
    private Signal _chatExit = new Signal();

    private Signal _turnEnd = new Signal();
    /// <summary>
    /// TurnEnd and TurnEndUnconditional are distinct objects, so a listener on one never runs when
    /// the other is dispatched.
    /// </summary>
    private Signal _turnEndUnconditional = new Signal();

    private Signal<User> _userTreatedAsFriend = new Signal<User>();

    // -- Messages regarding Tiered Event -- //
    private Signal _redrawCurrentBoardForEvent = new Signal();
    /// <summary>
    /// Listeners receive the int first and the bool second, in type-argument order.
    /// </summary>
    private Signal<int, bool> _setEventOptionsState = new Signal<int, bool>();
    private Signal _closeDownEvent = new Signal();
    private Signal<bool> _displayTieredEventButton = new Signal<bool>();
    /// <summary>
    /// The field name is spelled _tierIncrememented, and the public getter exposes it as
    /// TierIncremented.
    /// </summary>
    private Signal<int> _tierIncrememented = new Signal<int>();
    private Signal _tieredEventComplete = new Signal();

    // -- AI Player-relavent Signals //
    private Signal<string, int, string> _localUserPlayedWordInOnlineGame = new Signal<string, int, string>();
    /// <summary>
    /// Listeners must accept SquareType, then int, then ScrabbleMatch, in that order.
    /// </summary>
    private Signal<SquareType, int, ScrabbleMatch> _specialBoardCellPlayed = new Signal<SquareType, int, ScrabbleMatch>();
    /// <summary>
    /// Carries no arguments; listeners only learn that the event happened.
    /// </summary>
    private Signal _serverTimeSynchronizedAtTheFirstTime = new Signal();
    // -- Values below signal specific values within the flavor text string -- //
    private Signal<int> _wordOfLengthXPlayed = new Signal<int>();
    /// <summary>
    /// The flavor-text signals below are either plain or carry a single int, so a listener gets at
    /// most one number per dispatch.
    /// </summary>
    private Signal _bingoPlayed = new Signal();
    private Signal<int> _pointsEarned = new Signal<int>();
    private Signal _winAgainstHardAI = new Signal();
    /// <summary>
    /// WinAGame and WinAgainstHardAI are separate signals; dispatching one does not fire the other.
    /// </summary>
    private Signal _winAGame = new Signal();
    #endregion


    #region Public properties
    /// <summary>
    /// Each getter returns the field's own Signal object, so AddListener, RemoveListener or
    /// Dispatch called through the property acts on the single shared instance.
    /// </summary>
    public Signal<User>      MayhemAuthentificationSucceed   { get{ return _mayhemAuthentificationSucceed; } }
    public Signal<User>      MayhemAuthentificationFailed    { get{ return _mayhemAuthentificationFailed; } }
    public Signal<Authenticator, MayhemLoginErrorCode> MayhemLoginCompleted { get{ return _mayhemLoginCompleted; } }
    public Signal<Authenticator, MayhemLoginErrorCode> MayhemLoginFailed    { get{ return _mayhemLoginFailed; } }
    public Signal<Authenticator, MayhemLoginErrorCode> MayhemLogoutCompleted{ get{ return _mayhemLogoutCompleted; } }

    public Signal<Authenticator> LoadingFriendListSucceed { get{ return _loadingFriendListSucceed; } }
    public Signal<Authenticator, FriendsErrorCode> LoadingFriendListFailed { get{ return _loadingFriendListFailed; } }

    public Signal LoadingContactsSucceed { get{ return _loadingContactsSucceed; } }
    public Signal LoadingContactsFailed  { get{ return _loadingContactsFailed; } }

    public  Signal<User>     UserStatsReceived              { get{ return _userStatsReceived; } }
    public  Signal           UserStatsRequestFailed         { get{ return _userStatsRequestFailed; } }

    //when stas were refreshed
    public  Signal           UsersStatsRefreshed            { get{ return _usersStatsRefreshed; } }

    public Signal<string, string>  UserInfoUpdated    { get { return _userInfoUpdated; } }

    public Signal<ScrabbleMatch> MatchFinalScoreIsUpdated         { get{ return _matchFinalScoreIsUpdated; } }

    public Signal<bool> AllOnlineCompletedMatchesLoaded           { get{ return _allOnlineCompletedMatchesLoaded; } }
    /// <summary>
    /// The property drops the Msg suffix and returns _allOnlineMyTurnMatchesLoadedMsg. The getter
    /// on the next line does the same for the recent-matches field.
    /// </summary>
    public Signal<bool> AllOnlineMyTurnMatchesLoaded              { get{ return _allOnlineMyTurnMatchesLoadedMsg; } } 
    public Signal<bool> AllOnlineRecentMatchesLoaded              { get{ return _allOnlineRecentMatchesLoadedMsg; } }  
    /// <summary>
    /// Returns _onlineRecentMatchesUpdatedMsg, again without the Msg suffix in the public name.
    /// </summary>
    public Signal       OnlineRecentMatchesUpdated                  { get{ return _onlineRecentMatchesUpdatedMsg; } }     
    public Signal<ScrabbleMatch> OnScrabbleMatchDeleted   { get{ return _onScrabbleMatchDeleted; } }
      
    public Signal<MatchMode, bool> SessionMyTurnMatchesLoaded     { get{ return _sessionMyTurnMatchesLoaded; } }
    public Signal<MatchMode, bool> SessionCompletedMatchesLoaded  { get{ return _sessionCompletedMatchesLoaded; } }
    public Signal<MatchMode, bool> SessionRecentMatchesLoaded     { get{ return _sessionRecentMatchesLoaded; } }
    public Signal<MatchMode> SessionCurrentMatchUpdated           { get{ return _sessionCurrentMatchUpdated; } }
      
    /// <summary>
    /// OnlineMatchIsResumed returns _matchIsResumed, so searching for the property name will not
    /// find the field.
    /// </summary>
    public Signal<OnlineMatch> OnlineMatchIsResumed               { get { return _matchIsResumed; } }
    /// <summary>
    /// Exposes the MatchMode-only offline resume signal declared among the onboarding fields.
    /// </summary>
    public Signal<MatchMode> OfflineMatchIsResumed                { get { return _offlineMatchIsResumed; } }
    public Signal<OnlineMatch> MatchIsUpdated                     { get { return _matchIsUpdated; } }

    //new game just completed
    public Signal<OnlineMatch> NewCompletedMatch                  { get{ return _newCompletedMatch; } }
    //recent matches should be saved
    public Signal<Authenticator, bool>  SaveRecentMatches         { get{ return _saveRecentMatches; } }

    public Signal<bool> SetVisibilityOnOnboarding                 { get{ return _setVisibilityOnOnboarding; } }
    /// <summary>
    /// Hands listeners the TapToContinueDlgView that opened, so they can work with that view
    /// directly.
    /// </summary>
    public Signal<TapToContinueDlgView> OnboardingViewHasOpened   { get{ return _onboardingViewHasOpened; } }

    public Signal TransitToGameScene              { get{ return _transitToGameScene; } }
    
    public Signal AchievementPopupClosed          { get{ return _achievementPopupClosed; } }
    
    public Signal TilesLeftPopupClosed          { get{ return _tilesLeftPopupClosed; } }

    public Signal AdsShown                        { get{ return _adsShown; } }
    public Signal PassToPlayerPopupOpened         { get{ return _passToPlayerPopupOpened; } }
    public Signal PassToPlayerPopupClosed         { get{ return _passToPlayerPopupClosed; } }
    
    public Signal<LangID>  LanguageSelected       { get{ return _languageSelected;} }

    /// <summary>
    /// Listeners get the MatchMode of the cancelled session as their only argument.
    /// </summary>
    public Signal<MatchMode> SessionMatchCancel   { get{ return _sessionMatchCancel;} }
    public Signal EnteringGameScene               { get{ return _enteringGameScene;} }

    public Signal  UpdateSelectionInList                   { get{ return _updateSelectionInList; } }

    //messages
    public Signal  UpdateLocalMatchesList { get{ return _updateLocalMatchesList; } }
    public Signal  UpdateCompletedlMatchesList { get{ return _updateCompletedlMatchesList; } }
    public Signal<ScrabbleMatch> SessionMatchCreated { get{ return _sessionMatchCreated; } }
    public Signal<MatchMode> SessionMatchesCreateFailed { get{ return _sessionMatchesCreateFailed; } }
    public Signal<MatchMode> SessionMatchesLoadingFailed { get{ return _sessionMatchesLoadingFailed; } }
    public Signal<MatchMode> SessionMatchResumeFailed { get{ return _sessionMatchResumeFailed; } }
    /// <summary>
    /// These four timer-mode getters each return a different field, so close, leave and closed stay
    /// independent messages.
    /// </summary>
    public Signal<bool> TimerModeLandingPageClose { get{ return _timerModeLandingPageClose; } }
    public Signal TimerModeLandingPageLeave { get{ return _timerModeLandingPageLeave; } }
    public Signal<bool> TimerModeLandingPageClosed { get{ return _timerModeLandingPageClosed; } }
    public Signal<OnlineMatch> TimerModeForceUpdateMatch { get{ return _timerModeForceUpdateMatch; } }

    /// <summary>
    /// Returns the string-carrying signal unchanged.
    /// </summary>
    public Signal<string> SynergyCyteriaUidReceived     { get{ return _synergyCyteriaUidReceived; } }

    public Signal NewRemoteConstants                    { get{ return _newRemoteConstants; } }
    public Signal LoadProductsToSell                    { get{ return _loadProductsToSell; } }
    /// <summary>
    /// Listeners receive the balance as an int argument.
    /// </summary>
    public Signal<int> ReceivedCoinBalanceFromServer    { get{ return _receivedCoinBalanceFromServer; } }
    public Signal ShowServerErrorAndExitStore           { get{ return _showServerErrorAndExitStore; } }

    public Signal PlayingStateEnter { get{ return _playingStateEnter; } }
    public Signal PlayingStateExit { get{ return _playingStateExit; } }
    public Signal OnlineMoveProcessStarted { get{ return _onlineMoveProcessStarted; } }
    public Signal OnlineMoveProcessStopped { get{ return _onlineMoveProcessStopped; } }
    /// <summary>
    /// The getters appear in the reverse order of their fields. Order has no effect, because each
    /// getter names its own field.
    /// </summary>
    public Signal<OnlineMatch> CurrentLocalUserPlayedOnOtherDevice   { get{ return _currentLocalUserPlayedOnOtherDevice; } }
    public Signal CurrentLocalUserPlayedOnOtherDeviceAnimDone   { get{ return _currentLocalUserPlayedOnOtherDeviceAnimDone; } }

    public Signal MatchPlayerUpdated                  { get{ return _matchPlayerUpdated; } }
    public Signal ClearGameScene { get{ return _clearGameScene; } }
    public Signal SetGrayGameScene { get{ return _setGrayGameScene; } }
    public Signal ResetGrayGameScene { get{ return _resetGrayGameScene; } }

    public Signal SetGrayMaskOverMainMenu { get{ return _setGrayMaskOverMainMenu; } }
    public Signal SetTransparentMaskOverMainMenu { get{ return _setTransparentMaskOverMainMenu; } }
    public Signal RemoveGrayMaskOverMainMenu { get{ return _removeGrayMaskOverMainMenu; } }
    public Signal SetPermanentMaskOverMainMenu { get{ return _setPermanentMaskOverMainMenu; } }
    public Signal RemovePermanentMaskOverMainMenu { get{ return _removePermanentMaskOverMainMenu; } }
    /// <summary>
    /// The only mask signal that carries a value, a bool.
    /// </summary>
    public Signal<bool> LightenPermanentMask { get{ return _lightenPermanentMask; } }
    public Signal MainMenuGrayClick { get{ return _mainMenuGrayClick; } }

    public Signal OnGameWindowCreated { get{ return _onGameWindowCreated; } }

    public Signal DictionaryEnter { get{ return _dictionaryEnter; } }
    public Signal DictionaryExit { get{ return _dictionaryExit; } }

    public Signal ChatEnter { get{ return _chatEnter; } }
    public Signal ChatExit { get{ return _chatExit; } }
    
    public Signal TurnEnd { get{ return _turnEnd; } }
    /// <summary>
    /// Separate from TurnEnd above; subscribing to TurnEnd does not receive these dispatches.
    /// </summary>
    public Signal TurnEndUnconditional { get{ return _turnEndUnconditional; } }

    /// <summary>
    /// Listeners receive two strings with an int between them, in that order.
    /// </summary>
    public Signal<string, int, string> LocalUserPlayedWordInOnlineGame { get{ return _localUserPlayedWordInOnlineGame; } }
    public Signal<SquareType, int, ScrabbleMatch> SpecialBoardCellPlayed   { get{ return _specialBoardCellPlayed; } }
    public Signal<User> UserTreatedAsFriend   { get{ return _userTreatedAsFriend; } }
    public Signal ServerTimeSynchronizedAtTheFirstTime { get{ return _serverTimeSynchronizedAtTheFirstTime; } }
    
    public Signal RedrawCurrentBoardForEvent { get{ return _redrawCurrentBoardForEvent; } }
    public Signal<int, bool>  SetEventOptionsState { get{ return _setEventOptionsState; } }
    public Signal CloseDownEvent { get{ return _closeDownEvent; } }
    public Signal<bool> DisplayTieredEventButton { get{ return _displayTieredEventButton; } }
    /// <summary>
    /// Returns the field spelled _tierIncrememented.
    /// </summary>
    public Signal<int> TierIncremented { get{ return _tierIncrememented; } }
    public Signal TieredEventComplete { get{ return _tieredEventComplete; } }

    public Signal<int> WordOfLengthXPlayed { get{ return _wordOfLengthXPlayed; } }
    public Signal BingoPlayed { get{ return _bingoPlayed; } }
    /// <summary>
    /// The earned points arrive as the int argument of each dispatch.
    /// </summary>
    public Signal<int> PointsEarned { get{ return _pointsEarned; } }
    public Signal WinAgainstHardAI { get{ return _winAgainstHardAI; } }
    /// <summary>
    /// No payload; listeners only learn that a game was won.
    /// </summary>
    public Signal WinAGame { get{ return _winAGame; } }
    #endregion
  }
}
