using cyteria.bellevo.framework;
using Game;
using Network;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        private static GameStateManager States
        {
            get { return (GameStateManager) GlobalContext.Get().GetInstance<IGameStateManager>(); }
        }

        private static bool GuestSignedIn
        {
            get { return Singleton<NetworkClient>.Instance.MayhemSocialClientManager.IsGuestLoggedIn; }
        }

        /// <summary>
        /// Accepts the legal agreement the first start shows, as the player would.
        /// </summary>
        public static void AcceptLegalAgreement()
        {
            Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("LegalAgreement") != null));
            ((LegalAgreementView) ViewManager.Instance.GetWindow("LegalAgreement")).LegalAgreementPopupHandler.OnAcceptButtonPressed();
        }

        [Fact]
        public void TheBootReachesTheMainMenuWithTheGuestSignedIn()
        {
            using (Boot.StartServer())
            {
                Boot.Start();
                AcceptLegalAgreement();

                Assert.True(Boot.Until(() => States.CurrentState is GameGS && GuestSignedIn, 60));
                Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("MainMenu") != null));
            }
        }
    }
}
