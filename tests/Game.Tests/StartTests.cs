using System.Linq;
using cyteria.bellevo.framework;
using Engine;
using Game;
using Network;
using UnityEngine;
using Utils;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        private static bool GuestSignedIn
        {
            get { return Singleton<NetworkClient>.Instance.MayhemSocialClientManager.IsGuestLoggedIn; }
        }

        [Fact]
        public void TheBootReachesTheMainMenuWithTheGuestSignedIn()
        {
            using (Boot.StartServer())
            {
                Boot.StartGame();

                Assert.True(Boot.Until(() => GuestSignedIn, 60));
                Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("MainMenu") != null));
            }
        }

        [Fact]
        public void ASecondStartDoesNotAskForTheAgreementAgainAndListsTheLocalMatch()
        {
            string folder = Boot.NewPersistentFolder();

            using (Boot.StartServer())
            {
                Boot.StartGame(folder);
                Assert.True(Boot.Until(() => GuestSignedIn, 60));

                // The first start opens the new-game page: a pass-and-play game for two.
                Assert.True(Boot.Until(() => Object.FindObjectOfType<NewGamePageHandler>() != null));
                Object.FindObjectOfType<NewGamePageHandler>().OnPassAndPlay();
                Assert.True(Boot.Until(() => Object.FindObjectOfType<PassAndPlayPopupHandler>() != null));
                PassAndPlayPopupHandler popup = Object.FindObjectOfType<PassAndPlayPopupHandler>();
                popup.PlayerNames[0].text = "Ann";
                popup.PlayerNames[1].text = "Bob";
                popup.OnPlayerNameChanged();
                popup.OnPlayPressed();
                Assert.True(Boot.Until(() => EngineAPI.Instance.IsMatchLoaded && EngineAPI.Instance.GetPlayerByIndex(1).RackAsProxy.Size == 7));
            }

            using (Boot.StartServer())
            {
                Boot.Start(folder);
                GameStateManager states = (GameStateManager) GlobalContext.Get().GetInstance<IGameStateManager>();
                Assert.True(Boot.Until(() => states.CurrentState is GameGS || ViewManager.Instance.GetWindow("LegalAgreement") != null));
                Assert.IsType<GameGS>(states.CurrentState);

                Assert.Contains(MatchSessionManager.Instance.GetSession(MatchMode.gameModePassAndPlay).RecentMatches,
                    match => match.Users.Select(user => user.Username).SequenceEqual(new[] { "Ann", "Bob" }));
            }
        }
    }
}
