/*
 * Defines the navigation state machine for the main menu and the match-related windows. Init
 * builds one State per window, each with an enter handler, makes the main menu the initial state
 * and pairs states with UISignals signals through AddTransition. Each enter handler asks the
 * NavigationManager singleton to show the matching view, and the main-menu handler also posts
 * BackToMainMenu.
 */
using System;
using cyteria.bellevo.framework;

namespace Game
{
    public class NavigationFSM : StateMachine, ILoggable
    {
        /// <summary>
        /// False until the first main-menu entry; that entry creates the menu view, and every later
        /// entry transits to it instead.
        /// </summary>
        bool runOnceMainMenu = false;
        State _mainMenu;

        /// <summary>
        /// Compares by reference against the one main-menu State that Init stores.
        /// </summary>
        public bool IsInMainMenu
        {
            get { return CurrentState == _mainMenu; }
        }

        public NavigationFSM() {}

        public override void Init()
        {
            // Kept in a field, unlike the other states, because IsInMainMenu needs it after Init
            // returns.
            _mainMenu = new State(MainMenuEnter, null);
            var meIntroWindow = new State(MEIntroWindowEnter, null);
            var meLandingPageWindow = new State(MELandingPageWindowEnter, null);
            var randomMatchWindow = new State(RandomMatchWindowEnter, null);
            var playWithFriend = new State(PlayWithFriendsEnter, null);

            
            InitilalState = _mainMenu;
            var signals = Singleton<UISignals>.Instance;

            
            this.AddTransition(_mainMenu, meIntroWindow, signals.MEIntroWindow);
            
            this.AddTransition(_mainMenu, randomMatchWindow, signals.RandomMatchWindow);
            
            this.AddTransition(_mainMenu, randomMatchWindow, signals.RandomMatchWindow);
            
            // Back, the hardware back key and the game-window signal all lead from this window to
            // the main menu.
            this.AddTransition(randomMatchWindow, _mainMenu, signals.GameWindow);
            this.AddTransition(randomMatchWindow, _mainMenu, signals.Back);
            this.AddTransition(randomMatchWindow, _mainMenu, signals.BackKey);

            this.AddTransition(playWithFriend, _mainMenu, signals.GameWindow);
            this.AddTransition(playWithFriend, _mainMenu, signals.Back);
            this.AddTransition(playWithFriend, _mainMenu, signals.BackKey);
            
            this.AddTransition(meIntroWindow, _mainMenu, signals.Back);
            this.AddTransition(meIntroWindow, _mainMenu, signals.BackKey);
            // The landing page is reached only from the intro window, and back from it leads to
            // the main menu, not to the intro.
            this.AddTransition(meIntroWindow, meLandingPageWindow, signals.MELandingPageWindow);

            this.AddTransition(meLandingPageWindow, _mainMenu, signals.Back);
            this.AddTransition(meLandingPageWindow, _mainMenu, signals.BackKey);

        }

        private void MainMenuEnter()
        {
            if (this.IsLogEnabled())
            {
                this.Log("ST_TIME. " + (DateTime.Now - LoadingView.StartTime).ToString() + ". NavigationFSM. MainMenuEnter(). Start");
            }
            if (runOnceMainMenu)
            {
                Singleton<NavigationManager>.Instance.TransitToWindow<MainMenuView>();
            }
            else
            {
                runOnceMainMenu = true;
                // The menu view is pushed under the window named "ParentWindow", so that window
                // must already exist on the first entry.
                Singleton<NavigationManager>.Instance.CreateWindow<MainMenuView>(ViewManager.Instance.GetWindow("ParentWindow"));
            }

            // Posted on every entry, first or not, after the menu view has been created or
            // transited to.
            Singleton<UISignals>.Instance.BackToMainMenu.Post();
            if (this.IsLogEnabled())
            {
                this.Log("ST_TIME. " + (DateTime.Now - LoadingView.StartTime).ToString() + ". NavigationFSM. MainMenuEnter(). End");
            }
        }

        private void RandomMatchWindowEnter()
        {
            Singleton<NavigationManager>.Instance.TransitToWindow<RandomMatchDlgView>();
        }

        private void PlayWithFriendsEnter()
        {
            Singleton<NavigationManager>.Instance.TransitToWindow<PlayWithFriendsDialogView>();
        }

        private void MEIntroWindowEnter()
        {
            // The interstitial is skipped when there is no advertisement manager; the intro view
            // opens either way.
            if(ViewManager.Instance.AdvertismentManager != null)
                ViewManager.Instance.AdvertismentManager.ShowInterstitial();
            Singleton<NavigationManager>.Instance.TransitToWindow<MEIntroDlgView>();
        }

        private void MELandingPageWindowEnter()
        {
            Singleton<NavigationManager>.Instance.TransitToWindow<MELandingPageView>();
        }
    }
}
