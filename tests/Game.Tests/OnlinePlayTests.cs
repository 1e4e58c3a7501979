using System;
using System.Collections.Generic;
using System.Linq;
using cyteria.bellevo.framework;
using Elements;
using Engine;
using MayhemServer;
using Network;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Online play as the guest does it from the main menu, against the game-server stand-in. The
    /// guest's account and its matches are on the server before the start, as after an earlier
    /// run; the other players are the server's own State acting as other users.
    /// </summary>
    public class OnlinePlayTests : IDisposable
    {
        private Server _server;
        private string _me;

        private static MayhemSocialClient Guest
        {
            get { return Singleton<NetworkClient>.Instance.MayhemSocialClientManager.GuestClient; }
        }

        private static EngineAPI Engine
        {
            get { return EngineAPI.Instance; }
        }

        private static GameWindowHandler GameWindow
        {
            get { return ((GameWindowView) ViewManager.Instance.GetWindow("GameWindow")).Handler; }
        }

        private static OnlineMatch CurrentMatch
        {
            get { return MatchSessionManager.Instance.CurrentMatch as OnlineMatch; }
        }

        [Fact]
        public void TheGuestIsSignedInAndTheGamesListsFillAndRefresh()
        {
            using (Server server = StartServer())
            {
                UserRecord opponent = server.State.CreateUser("synergy", "opponent-device");
                string mine = NewMatch(opponent.Id);
                server.State.Play(mine, opponent.Id, "SKIP_TURN", null);
                string theirs = NewMatch(opponent.Id);
                string over = NewMatch(opponent.Id);
                server.State.Play(over, opponent.Id, "RESIGN", null);

                StartAtMainMenu(over);

                Assert.True(Guest.IsLoggedIn);
                Assert.Equal(_me, Guest.LoggedUserMayhemId);
                Assert.Equal("MyTurnGameList", ListOf(mine));
                Assert.Equal("TheirTurnGameList", ListOf(theirs));
                Assert.Equal("CompletedGameList", ListOf(over));
                Assert.Equal(Boot.Localize("MENU_TXT_GMCRD_STRTD_STRID").Replace("[PLAYER_NAME]", "Player" + opponent.Id), Row(theirs).Description.text);
                Assert.Equal(Boot.Localize("CTIH_STR_MATCHSTATE_WON_STRID"), Row(over).Description.text);
                Assert.True(((CompletedTurnInfoHandler) Row(over)).PlaceIcon.gameObject.activeSelf);

                // Meanwhile the opponent plays in one game and resigns the other; a pull on the
                // list shows it.
                server.State.Play(theirs, opponent.Id, "SKIP_TURN", null);
                server.State.Play(mine, opponent.Id, "RESIGN", null);
                PullToRefresh();

                Assert.True(Boot.Until(() => ListOf(theirs) == "MyTurnGameList" && ListOf(mine) == "CompletedGameList", 15));
                Assert.Equal("CompletedGameList", ListOf(over));
            }
        }

        [Fact]
        public void ANewGameStartsAgainstAFriendAndAgainstARandomOpponent()
        {
            using (Server server = StartServer())
            {
                UserRecord friend = server.State.CreateUser("synergy", "friend-device");
                string earlier = NewMatch(friend.Id);
                server.State.Play(earlier, friend.Id, "RESIGN", null);
                MainMenuHandler menu = StartAtMainMenu(earlier);

                // The finished game with the friend, opened from the list, ends in a rematch: a
                // private game with the same friend, which the window opens, the guest to move.
                Row(earlier).OnClick();
                Assert.True(Boot.Until(() => UnityEngine.Object.FindObjectOfType<EndOfGameHandler>() != null, 15));
                EndOfGameHandler endOfGame = UnityEngine.Object.FindObjectOfType<EndOfGameHandler>();
                // It shows a frame after it is made.
                Boot.Frames(2);
                Assert.True(GameObject.Find("EOGRematchBtn").GetComponent<Button>().interactable);
                endOfGame.OnRematch();
                endOfGame.OnCloseAnimFinished();
                Assert.True(Boot.Until(() => CurrentMatch != null && CurrentMatch.MatchID != earlier && Engine.IsMatchLoaded && Settled(), 15));
                MatchRecord rematch = server.State.GetMatch(CurrentMatch.MatchID);
                Assert.Equal(new[] { _me, friend.Id }, rematch.Seats.Select(s => s.UserId));
                Assert.Equal("PRIVATE", rematch.Access);
                Assert.Equal("ACTIVE", rematch.State);
                Assert.True(CurrentMatch.IsMyTurn);

                // New game, play anyone: the server holds the guest's seat until someone asks for
                // a random game too; the game window shows the new game, the guest to move first.
                GameWindow.OnBackPressed();
                Assert.True(Boot.Until(() => ((ParentWindowView) ViewManager.Instance.GetWindow("ParentWindow")).IsInMainMenu));
                menu.OpenTab((int) MainMenuView.Tab.NewGame);
                Assert.True(Boot.Until(() => Boot.Popup<NewGamePageHandler>() != null));
                Boot.Popup<NewGamePageHandler>().OnRandomMatch();
                Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("GetReady") != null && CurrentMatch != null && CurrentMatch.MatchID != rematch.Id, 15));
                ((GetReadyHandler) ViewManager.Instance.GetWindow("GetReady").ViewHandler).OnGetReadyComplete();
                Assert.True(Boot.Until(() => GameWindowState.Instance.CurrentState == GameWindowState.State.AwaitingInput && Settled(), 15));
                MatchRecord random = server.State.GetMatch(CurrentMatch.MatchID);
                Assert.Equal("AWAITING_USERS", random.State);
                Assert.Equal("PUBLIC", random.Access);
                Assert.Equal(new[] { _me }, random.Seats.Select(s => s.UserId));
                Assert.Equal(7, Boot.RackTiles().Count);
            }
        }

        [Fact]
        public void ASpeedPlayChallengeIsDeclinedAndALaterOneAccepted()
        {
            using (Server server = StartServer())
            {
                UserRecord friend = server.State.CreateUser("synergy", "friend-device");
                Boot.StartAtMainMenu();

                // The friend's challenge is offered once a pull on the list brings it; the guest
                // declines it.
                string declined = server.State.CreateMatch(friend.Id, new List<string> { _me }, "ENGLISH_TWL", "TIMER_FAST", true, 2).Id;
                PullToRefresh();
                Assert.True(Boot.Until(() => Boot.Popup<IncomingSpeedPlayDlgHandler>() != null, 15));
                Boot.Popup<IncomingSpeedPlayDlgHandler>().OnDeclineButton();
                Assert.True(Boot.Until(() => server.State.GetMatch(declined).IsOver && Row(declined) == null, 15));
                Assert.True(server.State.GetMatch(declined).Seat(_me).HasResigned);

                // A second challenge, accepted, opens; the friend's turn has 6 s left.
                string accepted = server.State.CreateMatch(friend.Id, new List<string> { _me }, "ENGLISH_TWL", "TIMER_FASTEST", true, 2).Id;
                long timeUp;
                lock (server.State.Sync)
                {
                    MatchRecord match = server.State.GetMatch(accepted);
                    match.TurnStartMs -= MayhemServer.State.NudgeDelayMs("TIMER_FASTEST") - 6000;
                    timeUp = MayhemServer.State.NextNudgeDate(match, match.Seat(friend.Id));
                }
                PullToRefresh();
                Assert.True(Boot.Until(() => Boot.Popup<IncomingSpeedPlayDlgHandler>() != null, 15));
                Boot.Popup<IncomingSpeedPlayDlgHandler>().OnAcceptButton();

                Assert.True(Boot.Until(() => CurrentMatch != null && CurrentMatch.MatchID == accepted && Engine.IsMatchLoaded
                    && GameWindowState.Instance.CurrentState == GameWindowState.State.TheirTurn_AwaitingInput && Settled(), 15));
                Assert.True(CurrentMatch.IsTimerMode());
                Assert.False(server.State.GetMatch(accepted).IsOver);
                Assert.Null(Boot.Popup<IncomingSpeedPlayDlgHandler>());
                Assert.False(GameWindow.ForceForfeitButton.gameObject.activeInHierarchy);

                // The friend lets the turn's time run out; the open game's next poll (asked for at
                // once by a return to focus) shows Force forfeit, which ends the match, the friend
                // forfeiting.
                Assert.True(Boot.Until(() => CurrentMatch.TimerModeMatchTimeRemaining == 0 && MayhemServer.State.NowMs >= timeUp, 15));
                PlayerLoop.SendApplicationFocus(false);
                PlayerLoop.SendApplicationFocus(true);
                Assert.True(Boot.Until(() => GameWindow.ForceForfeitButton.gameObject.activeInHierarchy && Settled(), 15));
                GameWindow.OnForceForfeitPressed();
                Assert.True(Boot.Until(() => server.State.GetMatch(accepted).IsOver, 15));
                Assert.Equal("NUDGED_FORFEIT", server.State.GetMatch(accepted).Plays.Last().Type);
                Assert.Equal("RESIGNED", server.State.GetMatch(accepted).Seat(friend.Id).Status);
                Assert.True(Boot.Until(() => UnityEngine.Object.FindObjectOfType<EndOfGameHandler>() != null, 15));
            }
        }

        [Fact]
        public void AnOnlineMatchIsPlayedMoveByMoveToItsFinalScores()
        {
            using (Server server = StartServer())
            {
                // The guest played CAT a day ago; the opponent has not answered since.
                UserRecord opponent = server.State.CreateUser("synergy", "opponent-device");
                string matchId = server.State.CreateMatch(_me, new List<string> { opponent.Id }, "ENGLISH_TWL", "FAST", true, 2).Id;
                List<int> mine = GiveTiles(matchId, _me, "CATNT");
                List<int> theirs = GiveTiles(matchId, opponent.Id, "S");
                server.State.Play(matchId, _me, "PLAY_WORD", Tiles(7, 7, mine.Take(3), true));
                lock (server.State.Sync)
                {
                    server.State.GetMatch(matchId).TurnStartMs -= 25 * 3600 * 1000L;
                }
                StartAtMainMenu(matchId);

                // The list pulled, the game opened: the opponent may be nudged.
                PullToRefresh();
                Open(matchId);
                Assert.Equal(GameWindowState.State.TheirTurn_AwaitingInput, GameWindowState.Instance.CurrentState);
                Assert.True(CurrentMatch.IsNudgeAvailable);
                GameWindow.OnNudgePressed();
                Assert.True(Boot.Until(() => server.State.GetMatch(matchId).Seat(opponent.Id).NudgeCount == 1 && Settled(), 15));
                Assert.Equal("NUDGE", server.State.GetMatch(matchId).Plays.Last().Type);
                Assert.False(server.State.GetMatch(matchId).IsOver);

                // The opponent answers with CATS; the game polls and shows it.
                OpponentPlays("PLAY_WORD", Tiles(7, 10, theirs, true));
                Assert.True(AwaitMyTurn(3));
                Assert.Equal("S", Letter(7, 10));
                Assert.Equal(server.State.GetMatch(matchId).Seat(opponent.Id).Score, Engine.GetPlayerScoreByIndex(CurrentMatch.GetUser(opponent.Id).Index).Points);

                // ANT down from the A: N and T dragged from the rack, then Play.
                Drag('N', 8, 8);
                Drag('T', 9, 8);
                GameWindow.OnPlayPressed();
                Assert.True(Boot.Until(() => server.State.GetMatch(matchId).Plays.Count == 4, 15));
                PlayRecord word = server.State.GetMatch(matchId).Plays.Last();
                Assert.Equal("PLAY_WORD", word.Type);
                Assert.Equal(new[] { "8,8," + mine[3] + ",N", "9,8," + mine[4] + ",T" }, word.Data.Split(';').OrderBy(t => t));
                Assert.True(word.Score > 0);
                Assert.True(Boot.Until(() => Engine.GetPlayerScoreByIndex(CurrentMatch.LocalUser.Index).Points == server.State.GetMatch(matchId).Seat(_me).Score));

                // The opponent passes; the guest exchanges two tiles.
                OpponentPlays("SKIP_TURN", null);
                Assert.True(AwaitMyTurn(5));
                GameWindow.OnExchangePressed();
                Assert.True(Boot.Until(() => Boot.Popup<ExchangeDlgHandler>() != null));
                ExchangeDlgHandler exchange = Boot.Popup<ExchangeDlgHandler>();
                List<Widgets.Tile> offered = Enumerable.Range(0, 2).SelectMany(i => exchange.PlayerRack.GetTilesAt(new Utils.Point(i, 0))).ToList();
                offered.ForEach(tile => tile.OnClick());
                exchange.OnExchange();
                Assert.True(Boot.Until(() => server.State.GetMatch(matchId).Plays.Count == 6, 15));
                Assert.Equal("SWAP_TILES", server.State.GetMatch(matchId).Plays.Last().Type);
                Assert.Equal(offered.Select(tile => tile.TileLink.Id).OrderBy(id => id), server.State.GetMatch(matchId).Plays.Last().Data.Split(';').Select(t => int.Parse(t.Split(',')[2])).OrderBy(id => id));

                // The opponent passes, the guest passes, and then resigns.
                OpponentPlays("SKIP_TURN", null);
                Assert.True(AwaitMyTurn(7));
                Assert.Equal(server.State.GetMatch(matchId).Seat(_me).Rack.OrderBy(id => id), Boot.RackTiles().Select(tile => tile.TileLink.Id).OrderBy(id => id));
                GameWindow.OnPassPressed();
                Assert.True(Boot.Until(() => server.State.GetMatch(matchId).Plays.Count == 8 && GameWindowState.Instance.CurrentState == GameWindowState.State.TheirTurn_AwaitingInput && Settled(), 15));
                Assert.Equal("SKIP_TURN", server.State.GetMatch(matchId).Plays.Last().Type);
                GameWindow.OnForfeitPressed();
                Assert.True(Boot.Until(() => ((ParentWindowView) ViewManager.Instance.GetWindow("ParentWindow")).IsInMainMenu && Settled(), 15));
                Assert.True(server.State.GetMatch(matchId).IsOver);

                // The finished game moves to the completed list, its card showing the final scores
                // and the loss; opened, it shows the same scores at its end, the opponent first as
                // the winner by resignation.
                int myScore = server.State.GetMatch(matchId).Seat(_me).FinalScore;
                int theirScore = server.State.GetMatch(matchId).Seat(opponent.Id).FinalScore;
                PullToRefresh();
                Assert.True(Boot.Until(() => ListOf(matchId) == "CompletedGameList", 15));
                Assert.Equal(myScore + " - " + theirScore, Row(matchId).MatchScores.text);
                Assert.Equal(Boot.Localize("CTIH_STR_MATCHSTATE_LOST_STRID"), Row(matchId).Description.text);
                Row(matchId).OnClick();
                Assert.True(Boot.Until(() => UnityEngine.Object.FindObjectOfType<EndOfGameHandler>() != null, 15));
                // The screen's animation starts the count with this event.
                UnityEngine.Object.FindObjectOfType<EndOfGameHandler>().StartScoreCounterAnim();
                Assert.True(Boot.Until(() => FinalScore(1) == theirScore.ToString() && FinalScore(2) == myScore.ToString()));
                Assert.Equal(myScore + " - " + theirScore, Row(matchId).MatchScores.text);
            }
        }

        [Fact]
        public void ChatMessagesLoadOneIsPostedAndTheChatIsMuted()
        {
            using (Server server = StartServer())
            {
                UserRecord opponent = server.State.CreateUser("synergy", "opponent-device");
                string matchId = NewMatch(opponent.Id);
                server.State.PostChat(matchId, opponent.Id, "hello");
                StartAtMainMenu(matchId);
                Open(matchId);

                // The chat button opens the match's chat with the opponent's message.
                GameWindow.OnChatPressed();
                Assert.True(Boot.Until(() => UnityEngine.Object.FindObjectOfType<ChatDlgHandler>() != null && UnityEngine.Object.FindObjectOfType<ChatDlgHandler>().MessagesCount == 1, 15));
                ChatDlgHandler chat = UnityEngine.Object.FindObjectOfType<ChatDlgHandler>();

                // A message typed and sent reaches the server and the list.
                chat.MessageInput.text = "hi there";
                chat.MessageInput.textComponent.text = "hi there";
                chat.OnSend();
                Assert.True(Boot.Until(() => chat.MessagesCount == 2, 15));
                Assert.Equal(new[] { opponent.Id + ":hello", _me + ":hi there" }, server.State.GetMatch(matchId).Chat.Select(c => c.UserId + ":" + c.Message));

                // Muted: the server keeps it, the chat offers Unmute.
                chat.MutePressed();
                Assert.True(Boot.Until(() => CurrentMatch.ChatRoom.ChatMuted && chat.UnmuteButton.activeSelf, 15));
                Assert.Equal("MUTE", server.State.GetMatch(matchId).Seat(_me).ChatMuteStatus);
                Assert.False(chat.MuteButton.activeSelf);
            }
        }

        [Fact]
        public void TheServerTimeIsTakenFromItsAnswers()
        {
            using (Server server = StartServer())
            {
                Boot.StartAtMainMenu();

                Assert.True(Boot.Until(() => RealTime_Manager.Instance.TimeSyncronized, 15));
                Assert.InRange(RealTime_Manager.Instance.MillisecondsSinceEpoch, MayhemServer.State.NowMs - 5000, MayhemServer.State.NowMs + 5000);
            }
        }

        [Fact]
        public void OriginAndFacebookSignInFailAndTheGuestStaysSignedIn()
        {
            using (Boot.StartServer())
            {
                MainMenuHandler menu = Boot.StartAtMainMenu();

                // Playing with friends asks for an Origin or Facebook account.
                menu.OpenTab((int) MainMenuView.Tab.NewGame);
                Assert.True(Boot.Until(() => Boot.Popup<NewGamePageHandler>() != null));
                Boot.Popup<NewGamePageHandler>().OnPlayWithFriends();
                Assert.True(Boot.Until(() => Boot.Popup<PleaseLoginPopupHandler>() != null));

                // Origin: e-mail and password entered, Log in; the popup shows its error line.
                Boot.Popup<PleaseLoginPopupHandler>().OnOriginButtonPressed();
                Assert.True(Boot.Until(() => Boot.Popup<OriginLoginPopupHandler>() != null));
                OriginLoginPopupHandler origin = Boot.Popup<OriginLoginPopupHandler>();
                Assert.False(origin.ErrorMessage.gameObject.activeSelf);
                origin.EmailField.text = "player@example.com";
                origin.PasswordField.text = "secret";
                origin.OnLogInButtonPressed();
                Assert.True(Boot.Until(() => origin.ErrorMessage.gameObject.activeSelf));
                origin.OnCloseButton();

                // Facebook: the sign-in popup and the new-game page wait for the answer, then come
                // back with no friends to play.
                PleaseLoginPopupHandler please = Boot.Popup<PleaseLoginPopupHandler>();
                please.OnFBButtonPressed();
                Assert.False(please.gameObject.activeSelf);
                Assert.True(Boot.Until(() => please.gameObject.activeSelf && Boot.Popup<NewGamePageHandler>().gameObject.activeSelf));
                Assert.Null(Boot.Popup<PlayWithFriendsPopupHandler>());

                MayhemSocialClientManager clients = Singleton<NetworkClient>.Instance.MayhemSocialClientManager;
                Assert.False(clients.IsOriginLoggedIn || clients.IsFacebookLoggedIn);
                Assert.True(clients.IsGuestLoggedIn);
                Assert.True(NetworkState.IsConnectedToMayhem());
            }
        }

        /// <summary>
        /// The computer's look for the teacher's word runs on a thread of its own: the next start
        /// must not take the match away under it.
        /// </summary>
        public void Dispose()
        {
            ScrabbleMatch match = MatchSessionManager.Instance == null ? null : MatchSessionManager.Instance.CurrentMatch;
            if (match != null && match.MatchAIController != null)
            {
                Boot.Until(() => !match.MatchAIController.PlayerAI.IsThinking, 15);
            }
        }

        /// <summary>
        /// The server stand-in, with the guest's account on it as after an earlier run.
        /// </summary>
        private Server StartServer()
        {
            _server = Boot.StartServer();
            _me = _server.State.CreateUser("synergy", System.Environment.GetEnvironmentVariable("UNITY_DEVICE_ID")).Id;
            return _server;
        }

        /// <summary>A game the opponent started with the guest, the opponent to move.</summary>
        private string NewMatch(string opponentId)
        {
            return _server.State.CreateMatch(opponentId, new List<string> { _me }, "ENGLISH_TWL", "FAST", true, 2).Id;
        }

        /// <summary>
        /// The main menu of a returning player, once its lists show the given match and no request
        /// is under way.
        /// </summary>
        private static MainMenuHandler StartAtMainMenu(string listedMatch)
        {
            MainMenuHandler menu = Boot.StartAtMainMenu();
            Assert.True(Boot.Until(() => Row(listedMatch) != null && !MatchSessionManager.Instance.IsLoadingOnlineMatches && Settled(), 15));
            return menu;
        }

        /// <summary>
        /// No request of the guest is under way, no poll of the open match, and an open match is
        /// in its playing turn: the game waits for the player.
        /// </summary>
        private static bool Quiet()
        {
            return !Guest.RequestManagerRunning && !MatchSessionManager.Instance.IsUpdateInProgress
                && (!Engine.IsMatchLoaded || (Engine.Match.MatchFSM.CurrentState != null && Engine.Match.MatchFSM.CurrentState.Name == "playingTurn"));
        }

        /// <summary>
        /// Quiet, and still quiet a few frames later: the poll a turn starts with is asked for by a
        /// signal dispatched after the turn has begun, and a player's tap comes later than that.
        /// </summary>
        private static bool Settled()
        {
            if (!Quiet())
            {
                return false;
            }
            Boot.Frames(5);
            return Quiet();
        }

        /// <summary>The match's card in the main menu's lists, or null.</summary>
        private static BaseTurnInfoHandler Row(string matchId)
        {
            return UnityEngine.Object.FindObjectsOfType<BaseTurnInfoHandler>().FirstOrDefault(row =>
                row.gameObject.activeInHierarchy && ((BaseTurnInfoView) row.View).MatchAttached != null && ((BaseTurnInfoView) row.View).MatchAttached.MatchID == matchId);
        }

        /// <summary>The name of the list the match's card is in, or null.</summary>
        private static string ListOf(string matchId)
        {
            BaseTurnInfoHandler row = Row(matchId);
            return row == null ? null : row.transform.parent.parent.name;
        }

        /// <summary>
        /// A finger pulls the games list down past the refresh mark and lets go; the list settles.
        /// </summary>
        private static void PullToRefresh()
        {
            NetworkRefreshableScrollRect list = UnityEngine.Object.FindObjectOfType<StartPageHandler>().ScrollArea;
            Assert.True(Boot.Until(() => list.State == NetworkRefreshableScrollRect.States.PullDown && !MatchSessionManager.Instance.IsLoadingOnlineMatches));
            PointerEventData finger = new PointerEventData(EventSystem.current);
            list.OnBeginDrag(finger);
            list.content.anchoredPosition += new Vector2(0, list.GetContentShift() - 150);
            list.OnDrag(finger);
            list.OnEndDrag(finger);
            Assert.True(MatchSessionManager.Instance.IsLoadingOnlineMatches);
            Assert.True(Boot.Until(() => !list.IsScrollingPerformed && !MatchSessionManager.Instance.IsLoadingOnlineMatches && Settled(), 15));
        }

        /// <summary>Taps the match's card and waits for the game window to be ready for the player.</summary>
        private static void Open(string matchId)
        {
            Row(matchId).OnClick();
            Assert.True(Boot.Until(() => CurrentMatch != null && CurrentMatch.MatchID == matchId && Engine.IsMatchLoaded
                && GameWindowState.Instance.CurrentState != GameWindowState.State.Undefined && Settled(), 15));
        }

        /// <summary>
        /// Once it is the opponent's turn and the game is quiet, the opponent plays on the server;
        /// the game comes back into focus, which polls at once instead of after the poll interval.
        /// </summary>
        private void OpponentPlays(string type, List<PlacedTile> tiles)
        {
            Assert.True(Boot.Until(() => GameWindowState.Instance.CurrentState == GameWindowState.State.TheirTurn_AwaitingInput && Settled(), 15));
            MatchRecord match = _server.State.GetMatch(CurrentMatch.MatchID);
            _server.State.Play(match.Id, match.CurrentTurnUserId, type, tiles);
            PlayerLoop.SendApplicationFocus(false);
            PlayerLoop.SendApplicationFocus(true);
        }

        /// <summary>
        /// True once the given number of moves is known and the guest's turn waits for input;
        /// meanwhile the opponent's move animation is skipped with the Skip button.
        /// </summary>
        private bool AwaitMyTurn(int moves)
        {
            return Boot.Until(() =>
            {
                if (GameWindowState.Instance.CurrentState == GameWindowState.State.SkippableAnimation && Engine.CurrentPlayerId != _me)
                {
                    GameWindow.OnSkipPressed();
                }

                return Engine.Moves.Count == moves && Engine.CurrentPlayerId == _me
                    && GameWindowState.Instance.CurrentState == GameWindowState.State.AwaitingInput && Settled();
            }, 15);
        }

        /// <summary>
        /// Puts tiles with the given letters on the user's rack from the bag (the rack's first tiles
        /// go back), as if they had been dealt; returns their tile ids.
        /// </summary>
        private List<int> GiveTiles(string matchId, string userId, string letters)
        {
            lock (_server.State.Sync)
            {
                MatchRecord match = _server.State.GetMatch(matchId);
                SeatRecord seat = match.Seat(userId);
                List<int> ids = new List<int>();
                for (int i = 0; i < letters.Length; i++)
                {
                    // From the bag, or from further along the rack when the bag has none left.
                    List<int> from = match.Bag.Any(t => match.Tiles.Letters[t] == letters[i]) ? match.Bag : seat.Rack;
                    int tile = from.Skip(from == seat.Rack ? i : 0).First(t => match.Tiles.Letters[t] == letters[i]);
                    from[from.IndexOf(tile)] = seat.Rack[i];
                    seat.Rack[i] = tile;
                    ids.Add(tile);
                }
                return ids;
            }
        }

        /// <summary>The given tiles in a line from (row, col), across or down.</summary>
        private static List<PlacedTile> Tiles(int row, int col, IEnumerable<int> tileIds, bool across)
        {
            return tileIds.Select((id, i) => new PlacedTile { Row = across ? row : row + i, Col = across ? col + i : col, TileId = id }).ToList();
        }

        /// <summary>
        /// The rack's tile with the letter dragged onto the board square.
        /// </summary>
        private static void Drag(char letter, int row, int col)
        {
            Widgets.Tile tile = Boot.RackTiles().First(t => t.TileLink.Letter == letter);
            Widgets.Board board = GameWindow.Board;
            Boot.Drag(tile, board, new Utils.Point(col, row));
            Assert.True(Boot.Until(() => tile.Location == board));
        }

        /// <summary>The letter on the board square, or "-".</summary>
        private static string Letter(int row, int col)
        {
            ITileProxy tile = Engine.Board.GetTileProxy(new Utils.Point(col, row));
            return tile == null ? "-" : tile.Letter.ToString();
        }

        /// <summary>The total shown on the end-of-game screen's row (from 1).</summary>
        private static string FinalScore(int row)
        {
            return GameObject.Find("EOGPlayersArea/EOGPlayer" + row + "/LabelScore").GetComponent<Text>().text;
        }
    }
}
