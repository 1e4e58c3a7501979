using cyteria.bellevo.framework;
using Game;
using Network;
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
    }
}
