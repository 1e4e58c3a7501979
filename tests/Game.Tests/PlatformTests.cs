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
    /// The store (catalog, coin balance, buying, restoring), the turn-end ad check and the legal
    /// agreement, driven through the boot, the views' handlers and the signals.
    /// </summary>
    public class PlatformTests
    {
        private static MTXManager Store
        {
            get { return Singleton<MTXManager>.Instance; }
        }

        private static string Localize(string id)
        {
            return StringManager.Instance.Localize(id);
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

        /// <summary>The texts the open message popup shows (caption, message, button), or none.</summary>
        private static string[] PopupTexts()
        {
            BaseView popup = ViewManager.Instance.GetWindow("PopupDialog");
            return popup == null ? new string[0]
                : popup.PrefabObject.GetComponentsInChildren<Text>(true).Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)).ToArray();
        }

        [Fact]
        public void OpeningTheStoreLoadsTheCatalogIntoTheProductsWithTheirCosts()
        {
            using (Boot.StartServer())
            {
                StartSignedIn();
                Assert.False(Store.MTX_ItemsReceived);
                int loaded = 0;
                Singleton<GameSignals>.Instance.LoadProductsToSell.AddListener(() => loaded++);

                MTXStorePopupHandler store = OpenStore();

                Assert.Equal(1, loaded);
                List<ProductToSell> products = Store.ListOfProducts;
                Assert.Equal(new[] { "100 Coins", "Speed Play game" }, products.Select(p => p.NameOfItem));
                Assert.Equal(new[] { ProductCategory.MONEYPACK, ProductCategory.TIMERMODE }, products.Select(p => p.Category));
                Assert.Equal(new[] { 99, 10 }, products.Select(p => p.Cost));
                Assert.Equal("USD", products[0].CurrencyType);
                Assert.Equal(0.99, products[0].LocalCost);
                Assert.Equal(ItemCode.TIMERMODE_GAME, products[1].ItemCode);
                Assert.Equal(1, Store.MoneyPacksCount);
                Assert.Equal(10, Store.SpeedPlayCost);

                // The Coins page shows the one coin pack; the summary's placeholder is filled and,
                // with no price from the platform store, the price is the default one.
                CoinsPackHandler pack = Assert.Single(CoinPacks(store));
                Assert.Equal("100 Coins", pack.Name.text);
                Assert.Equal("Get 100 coins", pack.Count.text);
                Assert.Equal(MTXManager.DEFAULT_PRICE_STRING, pack.PriceText.text);
                Assert.Equal("0", store.CoinsBalance.text);
            }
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
        public void BuyingACoinPackEndsInBillingNotAvailableAndNoCoins()
        {
            using (MayhemServer.Server server = Boot.StartServer())
            {
                StartSignedIn();
                MTXStorePopupHandler store = OpenStore();
                ConcurrentQueue<string> requests = new ConcurrentQueue<string>();
                server.Log = line => requests.Enqueue(line);
                List<bool> adsDisabled = new List<bool>();
                Singleton<AdSignals>.Instance.TemporaryDisableAds.AddListener(adsDisabled.Add);

                // As shipped the platform store has no price for the pack: the purchase does not
                // start and the player is told to sign in to the store.
                CoinPacks(store)[0].BuyCoins();
                Boot.Frames(3);
                Assert.Equal(new[] { Localize("STOR_MENU_TITLE_STRID"), Localize("MTX_YOU_MUST_BE_SIGNED_GOOGLE_PLAY_STRID") }, PopupTexts().Take(2));
                Assert.Empty(adsDisabled);
                ((PopupDlgView) ViewManager.Instance.GetWindow("PopupDialog")).Close();
                Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("PopupDialog") == null, 5));

                NimbleBridge_MTX.SetAvailableCatalogItems(new Dictionary<string, string> { { "", "USD0.99" } });
                try
                {
                    // Switching to the Coins page again fills the pack with the store's price.
                    store.ActivatePage((int) MTXStorePopupView.Page.Coins);
                    CoinsPackHandler pack = CoinPacks(store)[0];
                    Assert.Equal("USD 0.99", pack.PriceText.text);

                    pack.BuyCoins();
                    Boot.Frames(3);
                }
                finally
                {
                    NimbleBridge_MTX.SetAvailableCatalogItems(null);
                }

                Assert.Equal(new[] { Localize("STOR_PP_PURCHASE_ERROR_STRID"), Localize("MTX_BILLING_IS_NOT_AVAILABLE_STRID") }, PopupTexts().Take(2));
                Assert.False(Store.IsInPurchaseProcess);
                Assert.Null(Store.CurrentReceiptVerification);
                Assert.Equal(0, Store.CoinsBalance);
                // Ads are held off for the purchase and allowed again when it fails.
                Assert.Equal(new[] { true, false }, adsDisabled);
                Boot.Frames(10);
                Assert.DoesNotContain(requests, line => line.Contains("payment"));
            }
        }

        [Fact]
        public void RestoringPurchasesFinishesWithNothingRestored()
        {
            using (Boot.StartServer())
            {
                StartSignedIn();
                MTXStorePopupHandler store = OpenStore();

                store.OnClickRestorePurchases();

                Assert.False(Store.IsInRestoreTransactionProcess);
                Assert.True(Boot.Until(() => store.RestorePurchasesInfoText.gameObject.activeSelf, 5));
                Assert.Equal(Localize("STOR_PP_PURCHASE_RESTORE_EMPTY_STRID"), store.RestorePurchasesInfoText.text);
                Assert.False(store.RestorePurchasesProgress.activeSelf);
                Assert.False(store.RestorePurchasesButton.interactable);
            }
        }

        [Fact]
        public void TheTurnEndAdCheckSkipsTheAdWhenNoneIsLoaded()
        {
            Boot.StartGame();
            Singleton<GameSignals>.Instance.TransitToGameScene.AddListener(() =>
            {
                Singleton<UISignals>.Instance.GameWindow.PostOnce();
                GetReadyView.Create();
            });
            MatchSessionManager.SinglePlayerSetupData setup = new MatchSessionManager.SinglePlayerSetupData();
            setup.PlayerNames.AddRange(new[] { "You", "Computer" });
            Singleton<MatchSessionManager>.Instance.CreateSinglePlayerMatch(setup, false);
            Assert.True(Boot.Until(() => GameWindowState.Instance.CurrentState == GameWindowState.State.SkippableAnimation));
            ((GetReadyHandler) ViewManager.Instance.GetWindow("GetReady").ViewHandler).OnGetReadyComplete();
            Engine.EngineAPI engine = Singleton<Engine.EngineAPI>.Instance;
            Assert.True(Boot.Until(() => engine.IsMatchLoaded && engine.CurrentPlayerId == "0" && engine.CurrentMove == null
                && engine.Match.MatchFSM.CurrentState != null && engine.Match.MatchFSM.CurrentState.Name == "playingTurn"));

            List<string> heard = new List<string>();
            GameSignals signals = Singleton<GameSignals>.Instance;
            signals.AdsShown.AddListener(() => heard.Add("AdsShown"));
            signals.TurnEnd.AddListener(() => heard.Add("TurnEnd"));
            signals.TurnEndUnconditional.AddListener(() => heard.Add("TurnEndUnconditional"));

            // The player's own move ends the turn: ads are on in this build, but none is loaded.
            ((GameWindowView) ViewManager.Instance.GetWindow("GameWindow")).OnPassPressed();
            Assert.True(Boot.Until(() => heard.Contains("TurnEndUnconditional")));

            Assert.True(Singleton<RemoteConstants.RemoteConstantsManager>.Instance.AdsEnabled);
            Assert.False(Singleton<AdManager>.Instance.IsLoaded);
            Assert.Equal(new[] { "AdsShown", "TurnEndUnconditional" }, heard.Take(2));
            Assert.DoesNotContain("TurnEnd", heard);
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
