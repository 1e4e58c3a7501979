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
    /// Online play against the game-server stand-in below the screens: the guest sign-in's
    /// requests and a move the server refuses. The second player is the server's own State acting
    /// as another user. The jobs themselves, from the main menu, are in OnlinePlayTests.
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
                Assert.Contains("GET /kwyjibo/users/social/" + deviceId + "?app=synergy -> 200 NO_SUCH_RESOURCE key=", log);
                Assert.Contains("POST /kwyjibo/users -> 200 key=", log);
                string list = log.First(l => l.StartsWith("POST /kwyjibo/users/" + me + "/matches -> 200 key="));
                Assert.Equal(me, server.State.SessionUser(list.Substring(list.IndexOf("key=") + 4)));
                Assert.DoesNotContain(log, l => l.Contains("AUTHENTICATION_ERROR"));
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
                Assert.Contains(_serverLog, l => l.StartsWith("POST /kwyjibo/matches/" + matchId + "/users/" + me + "/plays -> 200 NOT_USERS_TURN"));
                Assert.Equal(2, server.State.GetMatch(matchId).Plays.Count);
                Assert.Single(EngineApi.Moves);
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
    }
}
