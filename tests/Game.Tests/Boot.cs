using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using cyteria.bellevo.framework;
using strange.extensions.signal.api;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Starts the game as the player does, over a fresh persistent folder, and runs its frames.
    /// </summary>
    public static class Boot
    {
        public static string NewPersistentFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A fresh engine over the given folder (a new one when null), the scene loaded, and the
        /// first frames run.
        /// </summary>
        public static GameObject Start(string persistentFolder = null, int frames = 3)
        {
            System.Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", persistentFolder ?? NewPersistentFolder());
            StopComputer();
            PlayerLoop.Reset();
            ResetStatics();
            GameObject root = Program.CreateScene();
            Frames(frames);
            return root;
        }

        /// <summary>
        /// Starts the game and runs it to GameGS: on a first start the legal agreement is accepted
        /// as the player would.
        /// </summary>
        public static void StartGame(string persistentFolder = null)
        {
            Start(persistentFolder);
            GameStateManager states = (GameStateManager) GlobalContext.Get().GetInstance<IGameStateManager>();
            Assert.True(Until(() => states.CurrentState is GameGS || ViewManager.Instance.GetWindow("LegalAgreement") != null));

            LegalAgreementView legal = ViewManager.Instance.GetWindow("LegalAgreement") as LegalAgreementView;

            if (legal != null)
            {
                // Pressed once it has appeared, as a player would.
                Frames(2);
                legal.LegalAgreementPopupHandler.OnAcceptButtonPressed();
            }

            // A word-list update before GameGS may wait out its 40 s request timeout, then shows its result.
            Assert.True(Until(() => states.CurrentState is GameGS, 60));
        }

        /// <summary>
        /// A start with the game server up, run to the main menu with the guest signed in. A
        /// returning player played the tutorial on an earlier run over the same folder.
        /// </summary>
        public static MainMenuHandler StartAtMainMenu(string persistentFolder = null, bool returning = true)
        {
            persistentFolder = persistentFolder ?? NewPersistentFolder();
            StartGame(persistentFolder);
            Assert.True(Until(() => Network.NetworkState.IsConnectedToMayhem(), 60));

            if (returning && !Game.OnboardingManager.Instance.IsOnboardingDone)
            {
                typeof(Game.OnboardingManager).GetField("_isOnboardingDone", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Game.OnboardingManager.Instance, true);
                Game.OnboardingManager.Instance.Save();
                StartGame(persistentFolder);
                Assert.True(Until(() => Network.NetworkState.IsConnectedToMayhem(), 60));
            }

            Assert.True(Until(() => ViewManager.Instance.GetWindow("MainMenu") != null));

            // As a player looks at the menu before tapping, the guest's sign-in and the match lists
            // it reloads are over: a game started in the frame such a reload fails for the
            // signed-out accounts would be dropped.
            Network.MayhemSocialClient guest = Singleton<Network.NetworkClient>.Instance.MayhemSocialClientManager.GuestClient;
            Assert.True(Until(() => !guest.IsLoggingIn, 10));
            Frames(3);
            Assert.True(Until(() => !Game.MatchSessionManager.Instance.IsLoadingOnlineMatches, 10));
            return ((MainMenuView) ViewManager.Instance.GetWindow("MainMenu")).Handler;
        }

        /// <summary>
        /// The open view's handler of the given type once it has appeared, or null.
        /// </summary>
        public static T Popup<T>() where T : BaseViewHandler
        {
            T handler = UnityEngine.Object.FindObjectOfType<T>();
            return handler != null && handler.IsAppeared ? handler : null;
        }

        /// <summary>
        /// The game-server stand-in on a free loopback port, with the game's server, catalog and
        /// dictionary-update settings pointed at it.
        /// </summary>
        public static MayhemServer.Server StartServer(string deviceId = null)
        {
            MayhemServer.Server server = new MayhemServer.Server();
            string url = server.Start(0);
            // The game server's API path, where the game takes its clock from.
            System.Environment.SetEnvironmentVariable("MAYHEM_SERVER_URL", url + "/kwyjibo/");
            System.Environment.SetEnvironmentVariable("UNITY_URL_MAP", "https://catalog.example/=" + url + "/;https://assets.example/=" + url + "/");
            System.Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", deviceId ?? Guid.NewGuid().ToString("N"));
            return server;
        }

        /// <summary>
        /// Runs frames until the condition holds, at most for the given seconds of real time.
        /// </summary>
        public static bool Until(Func<bool> condition, double seconds = 30)
        {
            return PlayerLoop.RunUntil(condition, seconds, true);
        }

        /// <summary>
        /// The racks (in player order) of the next match created, as a saved match hands its racks
        /// back.
        /// </summary>
        public static void GiveRacks(params string[] racks)
        {
            Game.GameSignals.Instance.SessionMatchCreated.AddListener(match =>
            {
                Elements.TilePool pool = new Elements.TilePool(match.Properties.Language);
                HashSet<int> used = new HashSet<int>();
                foreach (string rack in racks)
                {
                    match.AddRackTiles(rack.Select(letter => pool.First(tile => tile.Letter == letter && used.Add(tile.Id)).Id).ToList());
                }
            });
        }

        /// <summary>
        /// The pointer events a finger dragging the tile onto the board square sends.
        /// </summary>
        public static void Drag(Widgets.Tile tile, Widgets.Board board, Utils.Point square)
        {
            UnityEngine.EventSystems.PointerEventData finger = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
            finger.position = tile.transform.position;
            finger.pressPosition = finger.position;
            tile.OnPointerDown(finger);
            tile.OnBeginDrag(finger);
            // The canvas maps world positions to screen pixels.
            finger.position = board.transform.TransformPoint(board.CalculateSnapPosition(square));
            tile.OnDrag(finger);
            tile.OnPointerUp(finger);
            tile.OnEndDrag(finger);
        }

        /// <summary>
        /// New game, single player, Play, with the setup the popup shows.
        /// </summary>
        public static void StartComputerMatch(MainMenuHandler menu)
        {
            menu.OpenTab((int) MainMenuView.Tab.NewGame);
            Assert.True(Until(() => Popup<NewGamePageHandler>() != null));
            Popup<NewGamePageHandler>().OnSinglePlayer();
            Assert.True(Until(() => Popup<SinglePlayerPopupHandler>() != null));
            Popup<SinglePlayerPopupHandler>().OnPlayPressed();
            EnterGame();
        }

        /// <summary>
        /// Once the game window opens on the new match, the get-ready intro is played to its end
        /// (an animator event), and the player's turn is waited for.
        /// </summary>
        public static void EnterGame()
        {
            Assert.True(Until(() => ViewManager.Instance.GetWindow("GetReady") != null && GameWindowState.Instance.CurrentState == GameWindowState.State.SkippableAnimation));
            ((GetReadyHandler) ViewManager.Instance.GetWindow("GetReady").ViewHandler).OnGetReadyComplete();
            Assert.True(Until(() => AwaitingInput() && RackTiles().Count == 7));
        }

        /// <summary>
        /// True once the window waits for the player on the match's turn.
        /// </summary>
        public static bool AwaitingInput()
        {
            Engine.EngineAPI engine = Singleton<Engine.EngineAPI>.Instance;
            return engine.IsMatchLoaded && engine.Match.MatchFSM.CurrentState != null && engine.Match.MatchFSM.CurrentState.Name == "playingTurn"
                && GameWindowState.Instance.CurrentState == GameWindowState.State.AwaitingInput;
        }

        /// <summary>
        /// The game window's rack tiles, in rack order.
        /// </summary>
        public static List<Widgets.Tile> RackTiles()
        {
            Widgets.Rack rack = ((GameWindowView) ViewManager.Instance.GetWindow("GameWindow")).Handler.Rack;
            return Enumerable.Range(0, 7).SelectMany(i => rack.GetTilesAt(new Utils.Point(i, 0))).ToList();
        }

        /// <summary>
        /// Presses Skip while the game window shows a skippable animation, as an impatient player
        /// does; always true, to be chained in a wait.
        /// </summary>
        public static bool SkipAnimation()
        {
            if (GameWindowState.Instance.CurrentState == GameWindowState.State.SkippableAnimation)
            {
                ((GameWindowView) ViewManager.Instance.GetWindow("GameWindow")).Handler.OnSkipPressed();
            }

            return true;
        }

        /// <summary>The texts the open message popup shows (caption, message, buttons), or none.</summary>
        public static string[] PopupTexts()
        {
            BaseView popup = ViewManager.Instance.GetWindow("PopupDialog");
            return popup == null ? new string[0]
                : popup.PrefabObject.GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)).ToArray();
        }

        public static string Localize(string id)
        {
            return StringManager.Instance.Localize(id);
        }

        /// <summary>
        /// The computer looks ahead for the player's best word on a thread of its own; one still
        /// searching from the previous start would go on into the fresh engine (and crash the run),
        /// so it is stopped as the game stops it when a match is left.
        /// </summary>
        private static void StopComputer()
        {
            Game.MatchSessionManager sessions = (Game.MatchSessionManager) typeof(Singleton<Game.MatchSessionManager>).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Game.ScrabbleMatch match = sessions == null ? null : sessions.CurrentMatch;
            if (match != null && match.MatchAIController != null && match.MatchAIController.PlayerAI != null)
            {
                match.MatchAIController.PlayerAI.ForceEndThinking();
            }
        }

        /// <summary>
        /// A new process would start with no singletons and fresh static signals; so does each
        /// start here.
        /// </summary>
        private static void ResetStatics()
        {
            const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

            foreach (Type type in typeof(GameGS).Assembly.GetTypes())
            {
                if (type.IsGenericTypeDefinition)
                {
                    continue;
                }

                for (Type baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
                {
                    if (!baseType.IsGenericType || baseType.GetGenericArguments()[0] != type)
                    {
                        continue;
                    }

                    Type generic = baseType.GetGenericTypeDefinition();

                    // Scene singletons (e.g. the rich text's ResourceCache) also remember that the
                    // previous engine's object was destroyed.
                    if (generic == typeof(Singleton<>) || generic == typeof(SingletonMonoBehaviour<>))
                    {
                        baseType.GetField("_instance", statics).SetValue(null, null);
                    }

                    if (generic == typeof(SingletonMonoBehaviour<>))
                    {
                        baseType.GetField("Destroyed", statics).SetValue(null, false);
                    }
                }

                foreach (FieldInfo field in type.GetFields(statics | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsInitOnly && !field.IsLiteral && typeof(ISignal).IsAssignableFrom(field.FieldType))
                    {
                        field.SetValue(null, Activator.CreateInstance(field.FieldType));
                    }
                }
            }

            // The views' prefab pool is static too; it holds the previous engine's objects, as the
            // counts of open waiter and popup views count them.
            ViewManager.GameObjectsManager.Shutdown();
            typeof(WaiterView).GetField("_numberOfWaiterViews", statics).SetValue(null, 0);
            typeof(PopupView).GetField("_numberOfPopupDlgs", statics).SetValue(null, 0);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                PlayerLoop.Step(PlayerLoop.FrameTime);
            }
        }
    }
}
