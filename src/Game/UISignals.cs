using cyteria.bellevo.framework;
using strange.extensions.signal.impl;
using Network;

namespace Game
{
    // ==========================Class Declaration===============================   
   
    /// <summary>
    /// User interface signals.
    /// </summary>
    public class UISignals : Singleton<UISignals>
    {
#region ProtectedMemberVariables
        /// <summary>
        /// Each signal is created once and exposed through a get only property, so all listeners
        /// share one instance per signal for the life of this singleton.
        /// </summary>
        private Signal<bool> _gameWindowShowTiles        = new Signal<bool>();

        private Signal _back                            = new Signal();
        /// <summary>
        /// Separate from the back signal; the back key cancels every open dialog and popup that is
        /// not checked.
        /// </summary>
        private Signal _backKey                          = new Signal();           //Back or Cancel all un-checked dialog boxes/pop-ups. Generated from Main Window Core State event
        
        private Signal _newGameWindow                    = new Signal();    
        private Signal _passAndPlayWindow                = new Signal();
        private Signal _singlePlayerWindow               = new Signal();
        private Signal _gameWindow                       = new Signal();
        private Signal _meIntroWindow                    = new Signal();
        
        private Signal<bool> _mtxStoreWindow                = new Signal<bool>();
        /// <summary>
        /// Separate from the regular store signal so opening the store from event completion does
        /// not make the view return to the main menu.
        /// </summary>
        private Signal<bool> _mtxStoreWindowFromEventCompletion = new Signal<bool>();
        private Signal _customizeMTXWindow               = new Signal();
        private Signal _mtxStoreWindowExit               = new Signal();

        private Signal<User> _profileWindow                = new Signal<User>();
        private Signal _settingsWindow                   = new Signal();
        private Signal _aboutWindow                      = new Signal();
        private Signal _helpWindow                       = new Signal();          //Raised when User has clicked on 'Help' button 

        private Signal _playerMatchWindow                = new Signal();         //Raised when User has clicked on Matches 'Player' tab  
        private Signal _randomMatchWindow                = new Signal();         //Raised when User has clicked on Matches 'Random' tab 
        private Signal _speedPlayWindow                  = new Signal();
        
        private Signal _meLandingPageWindow              = new Signal();
        private Signal _getReadyToNewGameWindow          = new Signal();

        /// <summary>
        /// Sent when the get ready screen is skipped, distinct from the window signal that opens
        /// it.
        /// </summary>
        private Signal _getReadySkipped = new Signal();

        private Signal _showChatDialog                   = new Signal();          //Raised when a Player want to start chatting. From Game Window or Player's Profile Window

        private Signal _showDictionaryDialog             = new Signal();          //Shows the dictionary dialog when ? is clicked on the dictionary page
        
        private Signal _prepareToOrientationChange       = new Signal();
        /// <summary>
        /// Two steps: the prepare signal comes before the orientation change and this one after it.
        /// </summary>
        private Signal _orientationChanged                = new Signal();

        // Called from EngineSignals
        private Signal _backToMainMenu                    = new Signal();
        
        // Called from OnlineMatchService
        private Signal<OnlineMatch> _updateMainMenuTimer  = new Signal<OnlineMatch>();
        
        // Signals for updation of Nudge buttons at Card level and Game Window level
        private Signal<MayhemMatch> _updateNudgeStatus    = new Signal<MayhemMatch>();

        // Signals used to block background UI
        private Signal _uiPopupOpened                     = new Signal();
        /// <summary>
        /// The opened and closed signals are meant to be paired; the background is blocked from the
        /// first until the second.
        /// </summary>
        private Signal _uiPopupClosed                     = new Signal();

        //To close the WaiterView
        private Signal _closeWaiterView                  = new Signal();

        // Framework waiter view balloon signals
        private Signal _frameworkWaiterTimeExpired       = new Signal();

        //Signal for tutorial
        private Signal<bool> _tutorialIsActive           = new Signal<bool>();
        /// <summary>
        /// Tutorial skip has no payload; the active state is reported separately through the bool
        /// signal above.
        /// </summary>
        private Signal _tutorialSkipped                  = new Signal();
        //Signal for if tutorial play tile fails to be placed
        private Signal _tutorialPlayFailed               = new Signal();
        
        private Signal _parentWindowAnimationComplete    = new Signal();

        private Signal _exchangeConfirmed                = new Signal();
        private Signal _exchangePopupAppeared            = new Signal();
        /// <summary>
        /// Exchange has three outcomes: the popup appears, then either confirm or cancel.
        /// </summary>
        private Signal _exchangeCancelled                = new Signal();

        private Signal _newGamePopupAppeared             = new Signal();
        /// <summary>
        /// These two popup signals are used to disable and enable the board.
        /// </summary>
        private Signal _singlePlayerPopupAppeared        = new Signal();

        private Signal _playPressed                      = new Signal();

        private Signal _closeAvailablePopups             = new Signal();

        //GameScene Transition
        private Signal _gameWindowStateAttached          = new Signal();
        private Signal _newGamePresentationComplete      = new Signal();
        /// <summary>
        /// The match state machine listens to this as one of the ways out of filling rack, so
        /// posting it while racks are being filled moves the match on to the turn change.
        /// </summary>
        private Signal _gameSceneIsReady                 = new Signal(); // Dispatched when GameWindowState is ready after its entry and all scene transition animations are done

        //Invoked on getting the response from the matches
        private Signal _opponentAnimationComplete        = new Signal();
        //Invoked on getting the response of last match 
        private Signal _lastOpponentAnimationComplete    = new Signal();

        private Signal _boardZoomedOut                   = new Signal();
        /// <summary>
        /// Zoomed out and zoom end are separate signals for the two board zoom events.
        /// </summary>
        private Signal _boardZoomEnd                     = new Signal();

        //Go back to main menu from tutorial
        private Signal _tutorialBackToMainMenu           = new Signal();

        // Signal to close Right Panel in case of tablet UI
        private Signal _closeRightPanel                  = new Signal();

        //Signal if Login to Facebook fails from Main Menu
        private Signal _nimbleLoginToFacebookStarted     = new Signal();
        /// <summary>
        /// Two failure signals for the same login: one for the main menu and one for the main menu
        /// window coordinator.
        /// </summary>
        private Signal _nimbleLoginToFacebookFailed      = new Signal();
        private Signal _mayhemLoginToFacebookFailed      = new Signal();
        private Signal _refreshCompleted                 = new Signal();
        /// <summary>
        /// Posted when online matches begin to reload; the refresh completed signal above marks the
        /// end.
        /// </summary>
        private Signal _onlineMatchesStartedToReload     = new Signal();
        
        /// <summary>
        /// The bool argument chooses whether raycasts on the parent are turned off or on.
        /// </summary>
        private Signal<bool> _disableParentRaycast       = new Signal<bool>();
        
        private Signal _awaitingMatchesLimitUI           = new Signal();

        /// <summary>
        /// Posted when writing to disk fails for lack of space, so the interface can report it.
        /// </summary>
        private Signal _diskFullException                = new Signal();
        
        //Local notifications , enable/disable new game button
        private Signal<bool> _newGameEnabled              = new Signal<bool>();
        private Signal _safeAreaChanged                  = new Signal();
#endregion

#region PublicProperties

        public Signal<bool> GameWindowShowTiles
        {
            get
            {
                return _gameWindowShowTiles;
            }
        }

        public Signal Back
        {
            get
            {
                return _back;
            }
        }

        public Signal BackKey
        {
            get
            {
                return _backKey;
            }
        }

        public Signal NewGameWindow
        {
            get
            {
                return this._newGameWindow;
            }
        }

        public Signal PassAndPlayWindow
        {
            get
            {
                return this._passAndPlayWindow;
            }
        }

        public Signal SinglePlayerWindow
        {
            get
            {
                return this._singlePlayerWindow;
            }
        }

        public Signal PlayerMatchWindow
        {
            get
            {
                return this._playerMatchWindow;
            }
        }

        public Signal RandomMatchWindow
        {
            get
            {
                return this._randomMatchWindow;
            }
        }

        public Signal SpeedPlayWindow
        {
            get
            {
                return this._speedPlayWindow;
            }
        }
        
        public Signal GameWindow
        {
            get
            {
                return this._gameWindow;
            }
        }

        public Signal MEIntroWindow
        {
            get
            {
                return this._meIntroWindow;
            }
        }

        /// <summary>
        /// Gets the MTX store window.
        /// </summary>
        /// <value>The MTX store window.</value>
        public Signal<bool> MTXStoreWindow
        {
            get
            {
                return _mtxStoreWindow;
            }
        }

        /// <summary>
        /// Gets signal for opening the MTX store window from the event completion. Cannot use the regular one, or view will try to move back to the Main Menu Window from where Event Completion is triggered.
        /// </summary>
        /// <value>The MTX store window event.</value>
        public Signal<bool> MTXStoreWindowFromEventCompletion
        {
            get
            {
                return _mtxStoreWindowFromEventCompletion;
            }
        }

        /// <summary>
        /// Gets the customize MTX window.
        /// </summary>
        /// <value>The customize MTX window.</value>
        public Signal OpenMTXCustomizeWindow
        {
            get
            {
                return _customizeMTXWindow;
            }
        }

        /// <summary>
        /// Gets the MTX store window exit.
        /// </summary>
        /// <value>The MTX store window exit.</value>
        public Signal MTXStoreWindowExit
        {
            get
            {
                return _mtxStoreWindowExit;
            }
        }

        /// <summary>
        ///  Signal sent from UI to Network to download user profile
        /// </summary>
        public Signal<User> ProfileWindow
        {
            get
            {
                return _profileWindow;
            }
        }

        public Signal SettingsWindow
        {
            get
            {
                return _settingsWindow;
            }
        }

        public Signal AboutWindow
        {
            get
            {
                return _aboutWindow;
            }
        }

        public Signal HelpWindow
        {
            get
            {
                return _helpWindow;
            }
        }
        
        public Signal MELandingPageWindow
        {
            get
            {
                return this._meLandingPageWindow;
            }
        }

        public Signal GetReadyToNewGameWindow
        {
            get
            {
                return this._getReadyToNewGameWindow;
            }
        }
        
        public Signal GetReadySkipped
        {
            get
            {
                return _getReadySkipped;
            }
        }

        public Signal ShowChatDialog
        {
            get
            {
                return _showChatDialog;
            }
        }

        public Signal ShowDictionaryDialog
        {
            get
            {
                return this._showDictionaryDialog;
            }
        }

        public Signal PrepareToOrientationChange
        {
            get
            {
                return this._prepareToOrientationChange;
            }
        }

        public Signal OrientationChanged
        {
            get
            {
                return this._orientationChanged;
            }
        }

        public Signal BackToMainMenu
        {
            get
            {
                return this._backToMainMenu;
            }
        }

        /// <summary>
        /// Signal to sycn Mainmenu with match timer status
        /// </summary>
        public Signal<OnlineMatch> UpdateMainMenuTimer
        {
            get
            {
                return this._updateMainMenuTimer;
            }
        }

        /// <summary>
        /// Signal for updation of Nudge buttons at Card level and Game Window level
        /// </summary>
        public Signal<MayhemMatch> UpdateNudgeStatus
        {
            get
            {
                return _updateNudgeStatus;
            }
        }

        public Signal UIPopupOpened
        {
            get
            {
                return _uiPopupOpened;
            }
        }

        public Signal UIPopupClosed
        {
            get
            {
                return _uiPopupClosed;
            }
        }

        public Signal CloseWaiterView
        {
            get
            {
                return _closeWaiterView;
            }
        }

        public Signal FrameworkWaiterTimeExpired
        {
            get
            {
                return _frameworkWaiterTimeExpired;
            }
        }

        //Tutorial signal to notify if tutorial is active
        public Signal<bool> TutorialIsActive
        {
            get
            {
                return _tutorialIsActive;
            }
        }

        //Signal to process the skipping of the tutorial
        public Signal TutorialSkipped
        {
            get
            {
                return _tutorialSkipped;
            }
        }

        //Signal for if tutorial play tile fails to get placed
        public Signal TutorialPlayFailed
        {
            get
            {
                return _tutorialPlayFailed;
            }
        }

        public Signal ParentWindowAnimationComplete
        {
            get
            {
                return _parentWindowAnimationComplete;
            }
        }

        //Signals Confirmation when exchange is confirmed
        public Signal ExchangeConfirmed
        {
            get
            {   
                return _exchangeConfirmed;
            }
        }

        //Signals showing of confirmation popup
        public Signal ExchangePopupAppeared
        {
            get
            {   
                return _exchangePopupAppeared;
            }
        }

        //Signal used when exchange is cancelled
        public Signal ExchangeCancelled
        {
            get
            {
                return _exchangeCancelled;
            }
        }

        //Used for disabling and enabling scrabble board 
        public Signal NewGamePopupAppeared
        {
            get
            {
                return _newGamePopupAppeared;
            }
        }

        //Used for disabling and enabling scrabble board 
        public Signal SinglePlayerPopupAppeared
        {
            get
            {
                return _singlePlayerPopupAppeared;
            }
        }

        //Closes all available popups
        public Signal CloseAvailablePopups
        {
            get
            {
                return _closeAvailablePopups;
            }
        }

        public Signal GameWindowStateAttached
        {
            get
            {
                return _gameWindowStateAttached;
            }
        }

        //Signal to control the flow in start match event
        public Signal PlayPressed
        {
            get
            {
                return this._playPressed;
            }
        }

        //Signals the game to change the state to new game window when new game presentation is over
        public Signal NewGamePresentationComplete
        {
            get
            {
                return this._newGamePresentationComplete;
            }
        }

        //Signals the game scene transitions are done and we can show the ui popups now.
        public Signal GameSceneIsReady
        {
            get
            {
                return _gameSceneIsReady;
            }
        }

        // when the opponent animation is complete this is fired
        public Signal OpponentAnimationComplete
        {
            get
            {
                return _opponentAnimationComplete;
            }
        }
        //when the last opponent animation is complete this is fired
        public Signal LastOpponentAnimationComplete
        {
            get
            {
                return _lastOpponentAnimationComplete;
            }
        }

        public Signal BoardZoomedOut
        {
            get
            {
                return this._boardZoomedOut;
            }
        }

        public Signal BoardZoomEnd
        {
            get
            {
                return this._boardZoomEnd;
            }
        }

        //Back button from Scrabble Tutorial State
        public Signal TutorialBackToMainMenu
        {
            get
            {
                return this._tutorialBackToMainMenu;
            }
        }

        public Signal CloseRightPanel
        {
            get
            {
                return this._closeRightPanel;
            }
        }

        //Signal to start login to Facebook from Main Menu incase the user has not Login before
        public Signal NimbleLoginToFacebookStarted
        {
            get
            {
                return this._nimbleLoginToFacebookStarted;
            }
        }
        //Signal if Login to Facebook fails from Main Menu
        public Signal NimbleLoginToFacebookFailed
        {
            get
            {
                return this._nimbleLoginToFacebookFailed;
            }
        }
        //Signal if Login to Facebook fails from Main Menu Windon Coordinator
        public Signal MayhemLoginToFacebookFailed
        {
            get
            {
                return this._mayhemLoginToFacebookFailed;
            }
        }

        public Signal RefreshCompleted
        {
            get
            {
                return this._refreshCompleted;
            }
        }

        public Signal OnlineMatchesStartedToReload
        {
            get
            {
                return this._onlineMatchesStartedToReload;
            }
        }

        public Signal<bool> DisableParentRaycast
        {
            get
            {
                return this._disableParentRaycast;
            }
        }

        public Signal DiskFullException
        {
            get
            {
                return this._diskFullException;
            }
        }

        /// <summary>
        /// Gets the awaiting matches limit UI.
        /// </summary>
        /// <returns>The awaiting matches limit.</returns>
        public Signal AwaitingMatchesLimitUI
        {
            get
            {
                return _awaitingMatchesLimitUI;
            }
        }

        /// <summary>
        /// Gets the disable/enable new game buttonSignal.
        /// </summary>
        /// <returns>The new game enabled signal.</returns>
        public Signal<bool> NewGameEnabled
        {
            get
            {
                return _newGameEnabled;
            }
        }

        /// <summary>
        /// Sent when the screen's safe area may have changed, e.g. after a rotation.
        /// </summary>
        public Signal SafeAreaChanged
        {
            get
            {
                return _safeAreaChanged;
            }
        }
#endregion
    }
}
