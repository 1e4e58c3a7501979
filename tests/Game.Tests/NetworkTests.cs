using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using cyteria.bellevo.framework;
using Elements;
using Engine;
using Game;
using MayhemServer;
using Network;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Online play against the game-server stand-in: the guest sign-in, the match lists, moves both
    /// ways, a refused move and chat. The second player is the server's own State acting as
    /// another user.
    /// </summary>
    public class NetworkTests
    {
        private readonly ConcurrentQueue<string> _serverLog = new ConcurrentQueue<string>();
        private readonly List<string> _logins = new List<string>();
        private bool _playing;

        private static MayhemSocialClient Guest
        {
            get { return Singleton<NetworkClient>.Instance.MayhemSocialClientManager.GuestClient; }
        }

        private static MatchSessionManager Sessions
        {
            get { return MatchSessionManager.Instance; }
        }

        private static EngineAPI EngineApi
        {
            get { return EngineAPI.Instance; }
        }

        [Fact]
        public void AGuestSignsInAndLaterRequestsCarryTheIssuedSessionKey()
        {
            using (Server server = StartServer())
            {
                StartSignedIn();

                Assert.Equal(new[] { "ANONYMOUS/ErrorNone" }, _logins);
                Assert.True(Guest.IsLoggedIn);
                string deviceId = System.Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
                string me = Guest.LoggedUserMayhemId;
                Assert.Equal(server.State.FindUser("synergy", deviceId).Id, me);

                // Unknown device: the user is looked up, created, then given a session key; only
                // requests after that carry it.
                List<string> log = _serverLog.ToList();
                Assert.Contains("GET /users/social/" + deviceId + "?app=synergy -> 200 NO_SUCH_RESOURCE key=", log);
                Assert.Contains("POST /users -> 200 key=", log);
                string list = log.First(l => l.StartsWith("POST /users/" + me + "/matches -> 200 key="));
                Assert.Equal(me, server.State.SessionUser(list.Substring(list.IndexOf("key=") + 4)));
                Assert.DoesNotContain(log, l => l.Contains("AUTHENTICATION_ERROR"));
            }
        }

        [Fact]
        public void MatchesAreListedByWhoseTurnItIsAndMoveWhenTheOpponentPlays()
        {
            using (Server server = StartServer())
            {
                StartSignedIn();
                string me = Guest.LoggedUserMayhemId;
                UserRecord opponent = server.State.CreateUser("synergy", "opponent-device");

                // A match I start with a named friend: the creator moves first.
                User friend = Guest.CreateUserFromMayhemID(opponent.Id);
                friend.HasScrabble = true;
                Singleton<LoadNextMatchSignals>.Instance.PlayWithFriends.Send(new List<User> { friend }, Speed.speedFast, false);
                Assert.True(Boot.Until(() => Sessions.MyTurnOnlineMatches.Count == 1, 15));
                string mine = Sessions.MyTurnOnlineMatches[0].MatchID;
                MatchRecord created = server.State.GetMatch(mine);
                Assert.Equal(new[] { me, opponent.Id }, created.Seats.Select(s => s.UserId));
                Assert.Equal("PRIVATE", created.Access);

                // A match the friend starts with me waits for the friend.
                string theirs = server.State.CreateMatch(opponent.Id, new List<string> { me }, "ENGLISH_COLLINS", "FAST", true, 2).Id;
                Reload();
                Assert.Equal(new[] { mine }, Sessions.MyTurnOnlineMatches.Select(m => m.MatchID));
                Assert.Equal(new[] { theirs }, Sessions.TheirTurnOnlineMatches.Select(m => m.MatchID));

                server.State.Play(theirs, opponent.Id, "SKIP_TURN", null);
                Reload();
                Assert.Equal(new[] { mine, theirs }.OrderBy(id => id), Sessions.MyTurnOnlineMatches.Select(m => m.MatchID).OrderBy(id => id));
                Assert.Empty(Sessions.TheirTurnOnlineMatches);
            }
        }

        [Fact]
        public void MyWordIsRecordedByTheServerAndTheOpponentsReplyReachesTheBoard()
        {
            using (Server server = StartServer())
            {
                StartSignedIn();
                string me = Guest.LoggedUserMayhemId;
                UserRecord opponent = server.State.CreateUser("synergy", "opponent-device");
                string matchId = server.State.CreateMatch(opponent.Id, new List<string> { me }, "ENGLISH_COLLINS", "FAST", true, 2).Id;
                List<int> theirTiles = GiveTiles(server, matchId, opponent.Id, "CATA");
                List<int> myTiles = GiveTiles(server, matchId, me, "S");
                server.State.Play(matchId, opponent.Id, "PLAY_WORD", Tiles(7, 7, theirTiles.Take(3), "CAT", true));
                OnlineMatch match = ResumeMyTurnMatch(matchId);
                Assert.Single(EngineApi.Moves);

                bool accepted = false;
                Singleton<EngineSignals>.Instance.OnlineMoveValidationAccepted.AddListener(() => accepted = true);
                EngineApi.ValidateMove(MoveType.play, new List<PlayData> { new PlayData(10, 7, myTiles[0], 'S') });

                Assert.True(Boot.Until(() => accepted && EngineApi.Moves.Count == 2, 15));
                PlayRecord recorded = server.State.GetMatch(matchId).Plays.Last();
                Assert.Equal(me, recorded.UserId);
                Assert.Equal("PLAY_WORD", recorded.Type);
                Assert.Equal("7,10," + myTiles[0] + ",S", recorded.Data);
                Assert.False(match.IsMyTurn);

                // Once the opponent's turn is on, the opponent answers; coming back to the game
                // (focus) polls at once instead of after the poll interval.
                Assert.True(Boot.Until(() => _playing && EngineApi.CurrentPlayerId == opponent.Id && Quiet(), 15));
                server.State.Play(matchId, opponent.Id, "PLAY_WORD", Tiles(8, 9, theirTiles.Skip(3), "A", true));
                PlayerLoop.SendApplicationFocus(false);
                PlayerLoop.SendApplicationFocus(true);

                Assert.True(Boot.Until(() => EngineApi.Moves.Count == 3, 15));
                Move reply = EngineApi.Moves.Last();
                Assert.Equal(opponent.Id, reply.PlayerId);
                Assert.Equal(MoveType.play, reply.Type);
                Assert.Equal(theirTiles[3], reply.PlayDataList.Single().TileId);
                Assert.True(match.IsMyTurn);
            }
        }

        [Fact]
        public void AMoveTheServerRefusesEndsInTheValidationErrorSignals()
        {
            using (Server server = StartServer())
            {
                StartSignedIn();
                string me = Guest.LoggedUserMayhemId;
                UserRecord opponent = server.State.CreateUser("synergy", "opponent-device");
                string matchId = server.State.CreateMatch(opponent.Id, new List<string> { me }, "ENGLISH_COLLINS", "FAST", true, 2).Id;
                server.State.Play(matchId, opponent.Id, "SKIP_TURN", null);
                ResumeMyTurnMatch(matchId);
                Assert.True(Boot.Until(Quiet, 15));

                // The turn was already used on another device; this one still shows it as mine.
                server.State.Play(matchId, me, "SKIP_TURN", null);
                List<Move> aborted = new List<Move>();
                bool networkError = false;
                Singleton<EngineSignals>.Instance.ValidationAbortedOnRequestFailed.AddListener(move => aborted.Add(move));
                Singleton<NetworkErrorsSignals>.Instance.NetworkMayhemPostPlayNetworkError.AddListener(() => networkError = true);
                ((GameWindowView)ViewManager.Instance.GetWindow("GameWindow")).OnPassPressed();

                Assert.True(Boot.Until(() => networkError, 15));
                Assert.Equal(MoveType.pass, aborted.Single().Type);
                Assert.Contains(_serverLog, l => l.StartsWith("POST /matches/" + matchId + "/users/" + me + "/plays -> 200 NOT_USERS_TURN"));
                Assert.Equal(2, server.State.GetMatch(matchId).Plays.Count);
                Assert.Single(EngineApi.Moves);
            }
        }

        [Fact]
        public void AChatMessageIsPostedAndLoadedBackWithTheOpponentsOne()
        {
            using (Server server = StartServer())
            {
                StartSignedIn();
                string me = Guest.LoggedUserMayhemId;
                UserRecord opponent = server.State.CreateUser("synergy", "opponent-device");
                string matchId = server.State.CreateMatch(opponent.Id, new List<string> { me }, "ENGLISH_COLLINS", "FAST", true, 2).Id;
                server.State.Play(matchId, opponent.Id, "SKIP_TURN", null);
                server.State.PostChat(matchId, opponent.Id, "hello");
                OnlineMatch match = ResumeMyTurnMatch(matchId);
                ChatRoom chat = match.ChatRoom;
                Assert.True(chat.Enabled);
                Assert.True(Boot.Until(() => chat.Messages.Count == 1 && Quiet(), 15));

                List<string> shown = new List<string>();
                Singleton<ListSignals>.Instance.ChatMessageSignal.AddListener(entry => shown.Add(entry.UserId + ":" + entry.Message));
                chat.PostChatMessage("hi");

                Assert.True(Boot.Until(() => chat.Messages.Count == 2, 15));
                Assert.Equal(new[] { me + ":hi" }, shown);
                Assert.Equal(new[] { opponent.Id + ":hello", me + ":hi" }, chat.Messages.Select(m => m.UserId + ":" + m.Message));
                Assert.Equal(new[] { opponent.Id, me }, server.State.GetMatch(matchId).Chat.Select(c => c.UserId));
            }
        }

        private Server StartServer()
        {
            Server server = Boot.StartServer();
            server.Log = _serverLog.Enqueue;
            return server;
        }

        /// <summary>
        /// As Boot.StartGame, with the sign-in result heard from the first frames; then waits for
        /// the guest sign-in and the match lists it loads.
        /// </summary>
        private void StartSignedIn()
        {
            Boot.Start();
            Singleton<GameSignals>.Instance.MayhemLoginCompleted.AddListener((authenticator, error) => _logins.Add(authenticator + "/" + error));
            Singleton<GameSignals>.Instance.PlayingStateEnter.AddListener(() => _playing = true);
            Singleton<GameSignals>.Instance.PlayingStateExit.AddListener(() => _playing = false);
            GameStateManager states = (GameStateManager) GlobalContext.Get().GetInstance<IGameStateManager>();
            Assert.True(Boot.Until(() => states.CurrentState is GameGS || ViewManager.Instance.GetWindow("LegalAgreement") != null));
            LegalAgreementView legal = ViewManager.Instance.GetWindow("LegalAgreement") as LegalAgreementView;
            if (legal != null)
            {
                legal.LegalAgreementPopupHandler.OnAcceptButtonPressed();
            }
            Assert.True(Boot.Until(() => states.CurrentState is GameGS));
            Assert.True(Boot.Until(() => _logins.Count > 0 && !Sessions.IsLoadingOnlineMatches, 20));
        }

        /// <summary>No request of the guest client is under way and the open match is not being polled.</summary>
        private static bool Quiet()
        {
            return !Guest.RequestManagerRunning && !Sessions.IsUpdateInProgress;
        }

        /// <summary>The full list reload the program makes after a sign-in, once the lists are idle.</summary>
        private static void Reload()
        {
            Assert.True(Boot.Until(() => !Sessions.IsLoadingOnlineMatches, 15));
            Sessions.ReLoadOnlineMatches(true);
            Assert.True(Boot.Until(() => !Sessions.IsLoadingOnlineMatches, 15));
        }

        /// <summary>Reloads the lists and opens the match (my turn) in the game scene, up to my turn being played.</summary>
        private OnlineMatch ResumeMyTurnMatch(string matchId)
        {
            Reload();
            OnlineMatch match = Sessions.MyTurnOnlineMatches.Single(m => m.MatchID == matchId);
            Sessions.ResumeMatch(match, MatchSessionManager.MatchResumingProps.matchResumingGoToGameScene);
            Assert.True(Boot.Until(() => _playing && Sessions.CurrentMatch == match && EngineApi.IsMatchLoaded, 15));
            return match;
        }

        /// <summary>
        /// Puts tiles with the given letters on the user's rack from the bag (the rack's first tiles
        /// go back), as if they had been dealt; returns their tile ids.
        /// </summary>
        private static List<int> GiveTiles(Server server, string matchId, string userId, string letters)
        {
            lock (server.State.Sync)
            {
                MatchRecord match = server.State.GetMatch(matchId);
                SeatRecord seat = match.Seat(userId);
                List<int> ids = new List<int>();
                for (int i = 0; i < letters.Length; i++)
                {
                    int tile = match.Bag.First(t => match.Tiles.Letters[t] == letters[i]);
                    match.Bag[match.Bag.IndexOf(tile)] = seat.Rack[i];
                    seat.Rack[i] = tile;
                    ids.Add(tile);
                }
                return ids;
            }
        }

        private static List<PlacedTile> Tiles(int row, int col, IEnumerable<int> tileIds, string letters, bool across)
        {
            return tileIds.Select((id, i) => new PlacedTile { Row = across ? row : row + i, Col = across ? col + i : col, TileId = id, Letter = letters[i].ToString() }).ToList();
        }
    }
}
