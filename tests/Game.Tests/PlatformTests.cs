using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ads;
using cyteria.bellevo.framework;
using Game;
using MTX;
using Network;
using Systems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The store (coin balance, a pack without a price), the turn-end ad check and the legal
    /// agreement, driven through the boot, the views' handlers and the signals.
    /// </summary>
    public class PlatformTests
    {
        private static MTXManager Store
        {
            get { return Singleton<MTXManager>.Instance; }
        }

        /// <summary>The game booted to the main menu with the guest signed in and its balance known.</summary>
        private static void StartSignedIn()
        {
            Boot.StartGame();
            Assert.True(Boot.Until(() => Singleton<NetworkClient>.Instance.MayhemSocialClientManager.IsGuestLoggedIn
                && ViewManager.Instance.GetWindow("MainMenu") != null && Store.CoinsBalance >= 0));
        }

        /// <summary>Opens the store from the main menu's tab and waits for its Coins page.</summary>
        private static MTXStorePopupHandler OpenStore()
        {
            ((MainMenuView) ViewManager.Instance.GetWindow("MainMenu")).OpenTab(MainMenuView.Tab.Store);
            Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("MTXStorePopup") != null));
            MTXStorePopupHandler store = (MTXStorePopupHandler) ViewManager.Instance.GetWindow("MTXStorePopup").ViewHandler;
            Assert.True(Boot.Until(() => store.PageCoins.gameObject.activeSelf && CoinPacks(store).Length > 0, 10));
            return store;
        }

        private static CoinsPackHandler[] CoinPacks(MTXStorePopupHandler store)
        {
            return store.PageCoins.GetComponentsInChildren<CoinsPackHandler>();
        }

        [Fact]
        public void TheCoinBalanceComesFromTheServer()
        {
            using (MayhemServer.Server server = Boot.StartServer())
            {
                StartSignedIn();
                Assert.Equal(0, Store.CoinsBalance);

                ConcurrentQueue<string> requests = new ConcurrentQueue<string>();
                server.Log = line => requests.Enqueue(line);
                List<int> balances = new List<int>();
                Singleton<GameSignals>.Instance.ReceivedCoinBalanceFromServer.AddListener(balances.Add);

                Store.RequestCoinsBalance();

                // The server logs a request just after answering it.
                Assert.True(Boot.Until(() => balances.Count > 0 && requests.Any(line => line.StartsWith("GET ") && line.Contains("/store/user/")), 10));
                Assert.Equal(new[] { 0 }, balances);
                Assert.Equal(0, Store.CoinsBalance);

                // Without the server the balance stays as it was and the free build reports the
                // service as unavailable.
                server.Stop();
                bool unavailable = false;
                Singleton<NetworkErrorsStateSignals>.Instance.NetworkMayhemServiceUnavailable.AddListener(() => unavailable = true);
                Store.RequestCoinsBalance();
                Assert.True(Boot.Until(() => unavailable, 10));
                Assert.Equal(0, Store.CoinsBalance);
                Assert.Single(balances);
            }
        }

        [Fact]
        public void ACoinPackWithoutAPlatformPriceAsksToSignInToTheStore()
        {
            using (Boot.StartServer())
            {
                StartSignedIn();
                MTXStorePopupHandler store = OpenStore();
                List<bool> adsDisabled = new List<bool>();
                Singleton<AdSignals>.Instance.TemporaryDisableAds.AddListener(adsDisabled.Add);

                // As shipped the platform store has no price for the pack: the default price is
                // shown, the purchase does not start and the player is told to sign in to the store.
                CoinsPackHandler pack = CoinPacks(store)[0];
                Assert.Equal(MTXManager.DEFAULT_PRICE_STRING, pack.PriceText.text);
                pack.BuyCoins();
                Boot.Frames(3);
                Assert.Equal(new[] { Boot.Localize("STOR_MENU_TITLE_STRID"), Boot.Localize("MTX_YOU_MUST_BE_SIGNED_GOOGLE_PLAY_STRID") }, Boot.PopupTexts().Take(2));
                Assert.False(Store.IsInPurchaseProcess);
                Assert.Empty(adsDisabled);
            }
        }

        [Fact]
        public void TheTurnEndAdCheckSkipsTheAdWhenNoneIsLoaded()
        {
            List<string> logged = new List<string>();
            UnityEngine.Application.LogCallback log = (message, trace, type) => logged.Add(message);

            using (MayhemServer.Server server = Boot.StartServer())
            {
                // The remote settings name the interstitial's unit id.
                server.Files["constants/remote_constants.json"] = "{ \"CatalogVersion\": 0, \"ads.AdsEnabled\": true, \"ads.interstitial.UnitID\": \"test-interstitial\" }";
                UnityEngine.Application.logMessageReceived += log;

                try
                {
                    Boot.StartComputerMatch(Boot.StartAtMainMenu());
                    Engine.EngineAPI engine = Singleton<Engine.EngineAPI>.Instance;
                    Assert.True(Boot.Until(() => engine.IsMatchLoaded && engine.CurrentPlayerId == "0" && engine.CurrentMove == null
                        && engine.Match.MatchFSM.CurrentState != null && engine.Match.MatchFSM.CurrentState.Name == "playingTurn"));

                    List<string> heard = new List<string>();
                    GameSignals signals = Singleton<GameSignals>.Instance;
                    signals.AdsShown.AddListener(() => heard.Add("AdsShown"));
                    signals.TurnEnd.AddListener(() => heard.Add("TurnEnd"));
                    signals.TurnEndUnconditional.AddListener(() => heard.Add("TurnEndUnconditional"));

                    // The player's own move ends the turn: ads are on in this build, and the
                    // interstitial was asked for with the unit id of the settings, but none is
                    // loaded.
                    ((GameWindowView) ViewManager.Instance.GetWindow("GameWindow")).OnPassPressed();
                    Assert.True(Boot.Until(() => heard.Contains("TurnEndUnconditional")));

                    Assert.True(Singleton<RemoteConstants.RemoteConstantsManager>.Instance.AdsEnabled);
                    Assert.Contains(logged, message => message.Contains("no ad for test-interstitial"));
                    Assert.DoesNotContain(logged, message => message.Contains("Unit ID for interstitial is not set"));
                    Assert.False(Singleton<AdManager>.Instance.IsLoaded);
                    Assert.Equal(new[] { "AdsShown", "TurnEndUnconditional" }, heard.Take(2));
                    Assert.DoesNotContain("TurnEnd", heard);
                }
                finally
                {
                    UnityEngine.Application.logMessageReceived -= log;
                }
            }
        }

        [Fact]
        public void AcceptingTheLegalAgreementSavesItSwitchesTrackingOnAndIsNotAskedAgain()
        {
            // A fresh device: the platform's tracking is off.
            NimbleBridge_Tracking.GetComponent().SetEnabled(false);
            string folder = Boot.NewPersistentFolder();
            Boot.Start(folder);
            GameStateManager states = (GameStateManager) GlobalContext.Get().GetInstance<IGameStateManager>();
            Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("LegalAgreement") != null));
            LegalAgreementView legal = (LegalAgreementView) ViewManager.Instance.GetWindow("LegalAgreement");
            Boot.Frames(5);
            // The loading waits for the agreement, and tracking stays off until it is accepted.
            Assert.False(states.CurrentState is GameGS);
            Assert.False(NimbleBridge_Tracking.GetComponent().IsEnabled());
            Assert.False(SaveManager.Instance.HasKey("LegalAgreementLegalsAccepted"));

            legal.LegalAgreementPopupHandler.OnAcceptButtonPressed();

            Assert.True(NimbleBridge_Tracking.GetComponent().IsEnabled());
            Assert.True(SaveManager.Instance.HasKey("LegalAgreementLegalsAccepted"));
            Assert.True(Boot.Until(() => states.CurrentState is GameGS));
            Assert.Null(ViewManager.Instance.GetWindow("LegalAgreement"));

            // The next start over the same folder goes on without asking, with tracking on.
            Boot.Start(folder);
            states = (GameStateManager) GlobalContext.Get().GetInstance<IGameStateManager>();
            bool asked = false;
            Assert.True(Boot.Until(() =>
            {
                asked |= ViewManager.Instance.GetWindow("LegalAgreement") != null;
                return states.CurrentState is GameGS;
            }));
            Assert.False(asked);
            Assert.True(NimbleBridge_Tracking.GetComponent().IsEnabled());
        }
    }
}
