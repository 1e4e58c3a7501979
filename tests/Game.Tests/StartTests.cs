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

        private static string GuestId
        {
            get { return Singleton<NetworkClient>.Instance.MayhemSocialClientManager.GuestClient.LoggedUserMayhemId; }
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
        public void ASecondStartDoesNotAskForTheAgreementAgainListsTheLocalMatchAndSignsTheGuestInAgain()
        {
            string folder = Boot.NewPersistentFolder();
            string device = System.Guid.NewGuid().ToString("N");
            string guest;

            using (Boot.StartServer(device))
            {
                MainMenuHandler menu = Boot.StartAtMainMenu(folder);
                guest = GuestId;

                // A pass-and-play game for two.
                menu.OpenTab((int) MainMenuView.Tab.NewGame);
                Assert.True(Boot.Until(() => Boot.Popup<NewGamePageHandler>() != null));
                Boot.Popup<NewGamePageHandler>().OnPassAndPlay();
                Assert.True(Boot.Until(() => Object.FindObjectOfType<PassAndPlayPopupHandler>() != null));
                PassAndPlayPopupHandler popup = Object.FindObjectOfType<PassAndPlayPopupHandler>();
                popup.PlayerNames[0].text = "Ann";
                popup.PlayerNames[1].text = "Bob";
                popup.OnPlayerNameChanged();
                popup.OnPlayPressed();
                Assert.True(Boot.Until(() => EngineAPI.Instance.IsMatchLoaded && EngineAPI.Instance.GetPlayerByIndex(1).RackAsProxy.Size == 7));
                // The run goes on a few seconds, long enough for the game to keep its user cache, and ends.
                Boot.Frames(4 * 60);
                PlayerLoop.SendApplicationQuit();
            }

            // As start.sh does, the second start has a new server, which knows no user of the first.
            using (Boot.StartServer(device))
            {
                Boot.Start(folder);
                GameStateManager states = (GameStateManager) GlobalContext.Get().GetInstance<IGameStateManager>();
                Assert.True(Boot.Until(() => states.CurrentState is GameGS || ViewManager.Instance.GetWindow("LegalAgreement") != null));
                Assert.IsType<GameGS>(states.CurrentState);

                Assert.Contains(MatchSessionManager.Instance.GetSession(MatchMode.gameModePassAndPlay).RecentMatches,
                    match => match.Users.Select(user => user.Username).SequenceEqual(new[] { "Ann", "Bob" }));

                // The guest is signed in again under the same id, so a game can be started.
                MayhemSocialClient client = Singleton<NetworkClient>.Instance.MayhemSocialClientManager.GuestClient;
                Assert.True(Boot.Until(() => !client.IsLoggingIn, 60));
                Assert.True(GuestSignedIn);
                Assert.Equal(guest, GuestId);
                Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("MainMenu") != null));
                ((MainMenuView) ViewManager.Instance.GetWindow("MainMenu")).Handler.OpenTab((int) MainMenuView.Tab.NewGame);
                Assert.True(Boot.Until(() => Boot.Popup<NewGamePageHandler>() != null));
            }
        }
    }
}
