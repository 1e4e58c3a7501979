using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using cyteria.bellevo.framework;
using Engine;
using Game;
using Network;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The screens as the program opens them from their prefabs, and the game window played
    /// through its handler.
    /// </summary>
    public class ScreensTests
    {
        private readonly List<string> _logged = new List<string>();

        private static EngineAPI Engine
        {
            get { return EngineAPI.Instance; }
        }

        private static GameWindowView GameWindow
        {
            get { return (GameWindowView) ViewManager.Instance.GetWindow("GameWindow"); }
        }

        [Fact]
        public void EveryScreenOpensFromItsPrefabWithItsHandlerAndClosesAgain()
        {
            using (Boot.StartServer())
            {
                StartSignedIn(null);
                // The in-game screens read the match: a pass-and-play game is under way.
                UISignals.Instance.PassAndPlayWindow.Post();
                Assert.True(Boot.Until(() => Boot.Popup<PassAndPlayPopupHandler>() != null));
                PassAndPlayPopupHandler setup = Boot.Popup<PassAndPlayPopupHandler>();
                setup.PlayerNames[0].text = "Ann";
                setup.PlayerNames[1].text = "Bob";
                setup.OnPlayerNameChanged();
                setup.OnPlayPressed();
                // The device is passed to the first player, who closes the notice.
                Assert.True(Boot.Until(() => Boot.Popup<PopupDlgHandler>() != null));
                Boot.Popup<PopupDlgHandler>().OnCloseButton();
                Assert.True(Boot.Until(() => Engine.IsMatchLoaded && Engine.Match.MatchFSM.CurrentState != null && Engine.Match.MatchFSM.CurrentState.Name == "playingTurn"));

                Application.logMessageReceived += Heard;
                List<string> faults = new List<string>();

                try
                {
                    foreach (Type type in ScreenTypes())
                    {
                        _logged.Clear();
                        string fault = OpenAndClose(type);

                        if (fault != null || _logged.Count > 0)
                        {
                            faults.Add(type.Name + ": " + (fault ?? _logged[0]));
                        }
                    }
                }
                finally
                {
                    Application.logMessageReceived -= Heard;
                }

                Assert.True(faults.Count == 0, string.Join("\n", faults));
            }
        }

        [Fact]
        public void TheGameWindowShowsTheMatchAndScoresAWordDraggedFromTheRack()
        {
            using (Boot.StartServer())
            {
                // A returning player: the tutorial was played on an earlier run, so the
                // single-player popup's Play starts an ordinary game.
                Boot.StartAtMainMenu();

                // The new match gets a known rack, as a saved match hands its racks back.
                GameSignals.Instance.SessionMatchCreated.AddListener(match =>
                {
                    Elements.TilePool pool = new Elements.TilePool(match.Properties.Language);
                    HashSet<int> used = new HashSet<int>();
                    match.AddRackTiles("RETAINS".Select(letter => pool.First(tile => tile.Letter == letter && used.Add(tile.Id)).Id).ToList());
                });

                UISignals.Instance.SinglePlayerWindow.Post();
                Assert.True(Boot.Until(() => Boot.Popup<SinglePlayerPopupHandler>() != null));
                Boot.Popup<SinglePlayerPopupHandler>().OnPlayPressed();

                // The get-ready intro ends on an animator event while the window waits for it.
                Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("GetReady") != null && GameWindowState.Instance.CurrentState == GameWindowState.State.SkippableAnimation));
                ((GetReadyHandler) ViewManager.Instance.GetWindow("GetReady").ViewHandler).OnGetReadyComplete();
                GameWindowHandler handler = GameWindow.Handler;
                Assert.True(Boot.Until(() => GameWindowState.Instance.CurrentState == GameWindowState.State.AwaitingInput
                    && Engine.Match.MatchFSM.CurrentState.Name == "playingTurn" && RackTiles(handler).Count == 7));

                // The rack shows the local player's tiles, the cards the names and scores.
                Elements.Rack rack = Engine.Match.MatchData.GetPlayer(Engine.Match.MatchData.CurrentLocalPlayerId).Rack;
                Assert.Equal(Enumerable.Range(0, 7).Select(i => rack.GetTileAtPosition(i).Id), RackTiles(handler).Select(tile => tile.TileLink.Id));
                Assert.Equal("RETAINS", new string(RackTiles(handler).Select(tile => tile.TileLink.Letter).ToArray()));
                ScrabbleMatch match = MatchSessionManager.Instance.CurrentMatch;
                List<PlayerBackScript> cards = handler.PlayerPlaceholder.PlayerBacks;
                Assert.Equal(2, cards.Count);
                Assert.All(cards, card => Assert.Equal(match.Properties.PlayerNames[card.PlayerIndex], card.DisplayName));
                Assert.All(cards, card => Assert.False(string.IsNullOrEmpty(card.DisplayName)));
                Assert.NotEqual(cards[0].DisplayName, cards[1].DisplayName);
                Assert.All(cards, card => Assert.Equal(0, card.UserScore));
                int bag = GameWindow.BagCount;
                Assert.Equal(Engine.TilesLeft, bag);
                Assert.Equal(bag.ToString(), GameWindow.PrefabObject.transform.Find("Header/BagCount").GetComponent<Text>().text);

                // A, N, T dragged from the rack onto the centre row, then Play.
                for (int i = 0; i < 3; i++)
                {
                    Widgets.Tile tile = RackTiles(handler).First(t => t.TileLink.Letter == "ANT"[i]);
                    Drag(tile, handler.Board, new Utils.Point(7 + i, 7));
                    Assert.True(Boot.Until(() => tile.Location == handler.Board));
                    Assert.Equal(new Utils.Point(7 + i, 7), tile.Position);
                }

                Assert.Equal(new[] { "A77", "N87", "T97" }, handler.Board.GetPlayData().Select(tile => "" + tile.Letter + tile.Column + tile.Row).OrderBy(s => s));
                handler.OnPlayPressed();

                // The score counts up on the card; the turn then changes and the rack is refilled
                // from the bag (the teacher's look at the move is skipped, as a player may).
                PlayerBackScript mine = cards.Single(card => card.PlayerIndex == match.LocalUser.Index);
                Assert.True(Boot.Until(() =>
                {
                    if (GameWindowState.Instance.CurrentState == GameWindowState.State.SkippableAnimation)
                    {
                        handler.OnSkipPressed();
                    }

                    return Engine.Moves.Count > 0 && mine.UserScore == Engine.Moves[0].GetMoveScore() && GameWindow.BagCount != bag;
                }));
                Assert.Equal(MoveType.play, Engine.Moves[0].Type);
                Assert.True(mine.UserScore > 0);
                Assert.Equal(Engine.GetPlayerScoreByIndex(match.LocalUser.Index).Points, mine.UserScore);
                Assert.Equal(bag - 3, GameWindow.BagCount);
                Assert.Equal((bag - 3).ToString(), GameWindow.PrefabObject.transform.Find("Header/BagCount").GetComponent<Text>().text);
            }
        }

        /// <summary>
        /// A fresh start with the game server up, run until the guest is signed in, as the free
        /// build needs for local games.
        /// </summary>
        private static void StartSignedIn(string folder)
        {
            Boot.StartGame(folder);
            Assert.True(Boot.Until(() => NetworkState.IsConnectedToMayhem(), 60));
        }

        private void Heard(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                _logged.Add(type + " " + message + " " + stackTrace.Split('\n').FirstOrDefault());
            }
        }

        /// <summary>
        /// The game's views that have a prefab. The how-to-play guide of a seasonal event opens
        /// only while such an event runs.
        /// </summary>
        private static IEnumerable<Type> ScreenTypes()
        {
            foreach (Type type in typeof(BaseView).Assembly.GetTypes().OrderBy(t => t.Name))
            {
                if (!typeof(BaseView).IsAssignableFrom(type) || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null || type == typeof(HowToPlayEventView))
                {
                    continue;
                }

                string prefab = ((BaseView) Activator.CreateInstance(type)).PrefabName;
                if (!string.IsNullOrEmpty(prefab) && Resources.Load("Prefabs/UI/" + prefab) != null)
                {
                    yield return type;
                }
            }
        }

        /// <summary>
        /// Pushes the view as the game does, checks it found its handlers, and closes it; the
        /// fault found, or null.
        /// </summary>
        private static string OpenAndClose(Type type)
        {
            BaseView view = (BaseView) typeof(GlobalContext).GetMethod("NewInstance").MakeGenericMethod(type).Invoke(GlobalContext.Get(), null);

            try
            {
                GlobalContext.Get().GetInstance<IViewManager>().PushView(view);
                Boot.Frames(2);

                if (view.ViewHandler == null || view.PrefabObject == null)
                {
                    return "no handler";
                }

                // The handlers the view's own properties expect (e.g. Handler => ViewHandler as XHandler).
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (typeof(BaseViewHandler).IsAssignableFrom(property.PropertyType) && property.GetIndexParameters().Length == 0 && property.GetValue(view) == null)
                    {
                        return "no " + property.PropertyType.Name;
                    }
                }

                // Views whose prefab has an animator close on its events, as these calls do.
                if (view is GetReadyView)
                {
                    ((GetReadyHandler) view.ViewHandler).OnGetReadyComplete();
                }
                else if (view is EndOfGameView)
                {
                    ((EndOfGameView) view).ForceClose();
                    ((EndOfGameHandler) view.ViewHandler).OnCloseAnimFinished();
                }
                else
                {
                    view.Close();
                }

                Boot.Frames(2);
                return view.ViewHandler == null ? null : "not closed";
            }
            catch (TargetInvocationException e)
            {
                return e.InnerException.ToString();
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }

        private static List<Widgets.Tile> RackTiles(GameWindowHandler handler)
        {
            return Enumerable.Range(0, 7).SelectMany(i => handler.Rack.GetTilesAt(new Utils.Point(i, 0))).ToList();
        }

        /// <summary>
        /// The pointer events a finger dragging the tile onto the board square sends.
        /// </summary>
        private static void Drag(Widgets.Tile tile, Widgets.Board board, Utils.Point square)
        {
            PointerEventData finger = new PointerEventData(EventSystem.current);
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
    }
}
