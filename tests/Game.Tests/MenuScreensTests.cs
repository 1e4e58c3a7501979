using System.Collections.Generic;
using System.Linq;
using Ads;
using cyteria.bellevo.framework;
using Game;
using MTX;
using Network;
using Systems;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The screens the main menu opens (options, store, profile, help, about) and the notices
    /// around them, each driven from the main menu through the handlers its buttons call.
    /// </summary>
    public class MenuScreensTests
    {
        private static MTXManager Store
        {
            get { return Singleton<MTXManager>.Instance; }
        }

        /// <summary>The handler of the view of that type once it has appeared.</summary>
        private static T Await<T>() where T : BaseViewHandler
        {
            Assert.True(Boot.Until(() => Boot.Popup<T>() != null, 10), typeof(T).Name + " did not appear");
            return Boot.Popup<T>();
        }

        /// <summary>The store from the main menu's Store tab, on the given page.</summary>
        private static MTXStorePopupHandler OpenStore(MainMenuHandler menu, MTXStorePopupView.Page page)
        {
            menu.OpenTab((int) MainMenuView.Tab.Store);
            MTXStorePopupHandler store = Await<MTXStorePopupHandler>();
            // The free build opens on the Coins page once the catalog and the balance are in.
            Assert.True(Boot.Until(() => store.PageCoins.gameObject.activeSelf && CoinPacks(store).Length > 0, 10));

            if (page == MTXStorePopupView.Page.Customize)
            {
                store.CustomizeToggle.isOn = true;
                store.ActivatePage((int) MTXStorePopupView.Page.Customize);
                Assert.True(store.PageCustomize.gameObject.activeSelf);
            }

            return store;
        }

        private static CoinsPackHandler[] CoinPacks(MTXStorePopupHandler store)
        {
            return store.PageCoins.GetComponentsInChildren<CoinsPackHandler>();
        }

        /// <summary>The board and tile themes the customize page lists, the ones in use marked "*".</summary>
        private static string[] ThemeRows(MTXStorePopupHandler store)
        {
            return ThemeManager.Instance.GetBoardThemes().Select((theme, i) => theme.ThemeId + (store.BoardsSection.GetChild(i).GetComponent<BoardStyleHandler>().Active.gameObject.activeSelf ? "*" : ""))
                .Concat(ThemeManager.Instance.GetTilesThemes().Select((theme, i) => theme.ThemeId + (store.TilesSection.GetChild(i).GetComponent<TilesStyleHandler>().Active.gameObject.activeSelf ? "*" : "")))
                .ToArray();
        }

        [Fact]
        public void SettingsChosenFromTheMainMenuAreAppliedAndStillSetAfterARestart()
        {
            string folder = Boot.NewPersistentFolder();

            using (Boot.StartServer())
            {
                MainMenuHandler menu = Boot.StartAtMainMenu(folder);
                IAudioPlayer audio = GlobalContext.Get().GetInstance<IAudioPlayer>();

                // Settings tab: the effects and music sliders, notifications off, then French.
                menu.OpenTab((int) MainMenuView.Tab.Settings);
                OptionsPopupHandler options = Await<OptionsPopupHandler>();
                options.OnEffectsChanged(0.25f);
                options.OnMusicChanged(0.5f);
                options.OnNotificationSwitchChanged(0f);
                options.OnMenuLanguagePressed();
                Await<LanguageSelectPopupHandler>().OnFrench();
                Assert.Equal(LangID.FRE_FR, StringManager.Instance.CurrentLanguage);
                Assert.Equal(0.25f, audio.GetSFXVolume());
                Assert.Equal(0.5f, audio.GetMusicVolume());
                Assert.False(GameSettings.Instance.EnableNotifications);
                options.OnCloseButton();

                // New game tab: the French list is preselected; the player picks TWL instead.
                menu.OpenTab((int) MainMenuView.Tab.NewGame);
                LangSelectDlgHandler wordLists = Await<LangSelectDlgHandler>();
                Assert.True(WordListToggle(wordLists, Dictionary.WordsListDict.wordsListFWL).isOn);
                WordListToggle(wordLists, Dictionary.WordsListDict.wordsListTWL).isOn = true;
                Assert.Equal(Dictionary.WordsListDict.wordsListTWL, GameSettings.Instance.WordsList);
                Await<NewGamePageHandler>().OnCloseButton();

                // Store tab, customize page: the luxury board and the luxury tiles.
                MTXStorePopupHandler store = OpenStore(menu, MTXStorePopupView.Page.Customize);
                int board = ThemeManager.Instance.GetBoardThemes().FindIndex(theme => theme.ThemeId == StoreTheme.luxuryStoreTheme);
                int tiles = ThemeManager.Instance.GetTilesThemes().FindIndex(theme => theme.ThemeId == StoreTileSet.luxuryStoreTileSet);
                store.BoardsSection.GetChild(board).GetComponent<BoardStyleHandler>().OnUseButton();
                store.TilesSection.GetChild(tiles).GetComponent<TilesStyleHandler>().OnUseButton();
                Assert.True(Boot.Until(() => ThemeRows(store).Where(row => row.EndsWith("*")).SequenceEqual(new[] { "luxuryStoreTheme*", "luxuryStoreTileSet*" }), 5));
                string[] rows = ThemeRows(store);
                Assert.Equal(StoreTheme.luxuryStoreTheme, GameSettings.Instance.StoreTheme);
                Assert.Equal(StoreTileSet.luxuryStoreTileSet, GameSettings.Instance.StoreTileset);

                // The next start reads them all back.
                menu = Boot.StartAtMainMenu(folder);
                audio = GlobalContext.Get().GetInstance<IAudioPlayer>();
                Assert.Equal(LangID.FRE_FR, StringManager.Instance.CurrentLanguage);
                menu.OpenTab((int) MainMenuView.Tab.Settings);
                options = Await<OptionsPopupHandler>();
                Assert.Equal(0.25f, options.EffectsSlider.value);
                Assert.Equal(0.5f, options.MusicSlider.value);
                Assert.Equal(0f, options.NotificationSwitch.value);
                Assert.Equal(0.25f, audio.GetSFXVolume());
                options.OnCloseButton();

                menu.OpenTab((int) MainMenuView.Tab.NewGame);
                Assert.True(WordListToggle(Await<LangSelectDlgHandler>(), Dictionary.WordsListDict.wordsListTWL).isOn);
                Await<NewGamePageHandler>().OnCloseButton();

                Assert.Equal(rows, ThemeRows(OpenStore(menu, MTXStorePopupView.Page.Customize)));
            }
        }

        [Fact]
        public void TheProfileShowsThePlayersStatisticsAndHelpAndAboutOpenFromTheOptions()
        {
            using (MayhemServer.Server server = Boot.StartServer())
            {
                MainMenuHandler menu = Boot.StartAtMainMenu();

                // On the server the player has won a game against an opponent who resigned after
                // the player's first word.
                string me = Singleton<NetworkClient>.Instance.MainLoggedInClient.LoggedUserMayhemId;
                MayhemServer.UserRecord opponent = server.State.CreateUser("synergy", "opponent-device");
                MayhemServer.MatchRecord match = server.State.CreateMatch(me, new List<string> { opponent.Id }, "ENGLISH_COLLINS", "FAST", true, 2);
                List<int> word = match.Seat(me).Rack.Where(tile => match.Tiles.Points[tile] > 0).Take(2).ToList();
                server.State.Play(match.Id, me, "PLAY_WORD", word.Select((tile, i) => new MayhemServer.PlacedTile { Row = 7, Col = 7 + i, TileId = tile }).ToList());
                server.State.Play(match.Id, opponent.Id, "RESIGN", null);
                MayhemServer.PlayRecord best = match.Plays[0];

                // Profile tab: the statistics the server keeps for the player.
                menu.OpenTab((int) MainMenuView.Tab.Profile);
                ProfilePopupHandler profile = Await<ProfilePopupHandler>();
                Assert.True(Boot.Until(() => profile.OnlineStats.gameObject.activeSelf && profile.OnlineStats.WinsValue.text == "1", 10));
                Assert.Equal(Boot.Localize("EOG_LBL_PNAME_YOU_STRID"), profile.Caption.text);
                Assert.Equal(new[] { "1", "0", "0", "100%" }, new[] { profile.OnlineStats.WinsValue.text, profile.OnlineStats.LossesValue.text, profile.OnlineStats.DrawsValue.text, profile.OnlineStats.LegendValue.text });
                Assert.Equal(best.BestWord, ShownWord(profile.OnlineBestWord));
                Assert.Equal(best.BestWordScore.ToString(), profile.Score.text);
                Assert.Equal("1200", profile.ELOValue.text);
                profile.OnCloseButton();

                // Settings tab: Help, one of its topics, then About with the version and the user id.
                menu.OpenTab((int) MainMenuView.Tab.Settings);
                OptionsPopupHandler options = Await<OptionsPopupHandler>();
                options.OnHelpPressed();
                Await<HelpPopupHandler>().OnDictionaryButtonPressed();
                Assert.True(Boot.Until(() => Boot.PopupTexts().Length > 0, 5));
                Assert.Equal(new[] { Boot.Localize("HLP_TXT_GMPLY_WRDLST_TTL_STRID"), Boot.Localize("HLP_TXT_GMPLY_WRDLST_MSG_STRID") }, Boot.PopupTexts().Take(2));
                Await<PopupDlgHandler>().OnCloseButton();
                Boot.Popup<HelpPopupHandler>().OnCloseButton();

                options.OnAboutPressed();
                AboutPopupHandler about = Await<AboutPopupHandler>();
                Assert.StartsWith("Version 5.20.0.508\r\nID: " + NetworkClient.Instance.MainLoggedInClient.SynergyUid, about.AboutText.text);

                // The user agreement, privacy and terms buttons open their links.
                List<string> opened = new List<string>();
                Application.LogCallback heard = (message, trace, type) => opened.Add(message);
                Application.logMessageReceived += heard;
                options.OnUAPressed();
                options.OnPACPressed();
                options.OnTOSPressed();
                Application.logMessageReceived -= heard;
                Assert.Equal(new[] { "user-agreement", "privacy", "terms" }.Select(page => "Application.OpenURL: https://support.example/" + page), opened);
            }
        }

        [Fact]
        public void AfterThePlayersTurnTheRateAppPromptAsksUntilThePlayerRatesTheApp()
        {
            List<string> opened = new List<string>();
            Application.LogCallback heard = (message, trace, type) =>
            {
                if (message.StartsWith("Application.OpenURL: "))
                {
                    opened.Add(message.Substring("Application.OpenURL: ".Length));
                }
            };

            using (MayhemServer.Server server = Boot.StartServer())
            {
                // The remote settings turn the prompt on, with no wait between two prompts.
                server.Files["constants/remote_constants.json"] = "{ \"CatalogVersion\": 0, \"ads.AdsEnabled\": false, \"rateus.5.1.on\": true, \"rateus.onceperminutes\": 0 }";
                MainMenuHandler menu = Boot.StartAtMainMenu();
                Application.logMessageReceived += heard;

                try
                {
                    // A game against the computer from the New game tab.
                    menu.OpenTab((int) MainMenuView.Tab.NewGame);
                    Await<NewGamePageHandler>().OnSinglePlayer();
                    Await<SinglePlayerPopupHandler>().OnPlayPressed();
                    Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("GetReady") != null && GameWindowState.Instance.CurrentState == GameWindowState.State.SkippableAnimation));
                    ((GetReadyHandler) ViewManager.Instance.GetWindow("GetReady").ViewHandler).OnGetReadyComplete();

                    // The player passes; before the computer's turn the prompt asks whether the
                    // player loves the game: no, which offers to contact us; Contact us opens the
                    // support page (the About page's).
                    PassAtTheTurn(0);
                    AwaitPrompt().OnButtonPressed(2);
                    Await<ContactUsPopupHandler>().OnButtonPressed(3);
                    Assert.Equal("https://support.example/contact", Assert.Single(opened));

                    // The computer's move asks nothing; the player's next pass asks again: yes,
                    // then remind me later.
                    PassAtTheTurn(2);
                    AwaitPrompt().OnButtonPressed(3);
                    Await<RateMePopupHandler>().OnButtonPressed(2);
                    Assert.False(SaveManager.Instance.GetBool(SaveItemName.RATE_THIS_APP_RATED, false));

                    // And the next: yes, rate, which opens the store page.
                    PassAtTheTurn(4);
                    AwaitPrompt().OnButtonPressed(3);
                    Await<RateMePopupHandler>().OnButtonPressed(1);
                    Assert.True(SaveManager.Instance.GetBool(SaveItemName.RATE_THIS_APP_RATED, false));
                    Assert.Equal(3, SaveManager.Instance.GetInt(SaveItemName.RATE_THIS_APP_COUNT, 0));
                    Assert.StartsWith("https://play.google.com/store/apps/details?id=", opened[1]);

                    // Once rated, the player is not asked again: the turn comes back to the player.
                    PassAtTheTurn(6);
                    Assert.True(Boot.Until(() => IsPlayersTurn(8)));
                    Assert.Null(UnityEngine.Object.FindObjectOfType<DoYouLoveAppPopupHandler>());
                    Assert.Equal(3, SaveManager.Instance.GetInt(SaveItemName.RATE_THIS_APP_COUNT, 0));
                }
                finally
                {
                    Application.logMessageReceived -= heard;
                }
            }
        }

        /// <summary>
        /// True once the player's turn has begun after the given number of moves; meanwhile the
        /// computer's move animation and the teacher are skipped with the Skip button, as a player
        /// may.
        /// </summary>
        private static bool IsPlayersTurn(int moves)
        {
            Engine.EngineAPI engine = Engine.EngineAPI.Instance;
            Boot.SkipAnimation();
            return engine.Moves.Count == moves && engine.CurrentPlayerIndex == 0 && engine.Match.MatchFSM.CurrentState.Name == "playingTurn"
                && GameWindowState.Instance.CurrentState == GameWindowState.State.AwaitingInput;
        }

        /// <summary>
        /// The rate-app prompt once it has appeared; the teacher's look at the player's move is
        /// skipped with the Skip button, as a player may.
        /// </summary>
        private static DoYouLoveAppPopupHandler AwaitPrompt()
        {
            Assert.True(Boot.Until(() => Boot.SkipAnimation() && Boot.Popup<DoYouLoveAppPopupHandler>() != null, 10), "the prompt did not appear");
            return Boot.Popup<DoYouLoveAppPopupHandler>();
        }

        /// <summary>The player's Pass once the player's turn has begun after the given number of moves.</summary>
        private static void PassAtTheTurn(int moves)
        {
            Assert.True(Boot.Until(() => IsPlayersTurn(moves)));
            ((GameWindowView) ViewManager.Instance.GetWindow("GameWindow")).Handler.OnPassPressed();
            Assert.True(Boot.Until(() => Engine.EngineAPI.Instance.Moves.Count > moves));
        }

        [Fact]
        public void TheMenuAsksBeforeQuittingAndTellsOfMaintenanceAndOfAnUnreachableServer()
        {
            string folder = Boot.NewPersistentFolder();

            using (MayhemServer.Server server = Boot.StartServer())
            {
                // The first start on this folder asked for the legal agreement, accepted in the boot.
                Boot.StartAtMainMenu(folder);
                Assert.True(Singleton<LegalAgreementManager>.Instance.HasAcceptedTerms());

                // The Masters Edition tab's intro closes on Back; its Enter opens the landing page
                // in its place, which the back key leaves for the main menu.
                ((MainMenuView) ViewManager.Instance.GetWindow("MainMenu")).Handler.OpenTab((int) MainMenuView.Tab.MastersEdition);
                Await<MEIntroDlgHandler>().OnBack();
                Assert.True(Boot.Until(() => Boot.Popup<MEIntroDlgHandler>() == null, 5));
                ((MainMenuView) ViewManager.Instance.GetWindow("MainMenu")).Handler.OpenTab((int) MainMenuView.Tab.MastersEdition);
                Await<MEIntroDlgHandler>().OnEnterPressed();
                Await<MELandingPageHandler>();
                Assert.Null(Boot.Popup<MEIntroDlgHandler>());

                // The back key asks before quitting: No goes on, Yes quits.
                Input.QueueKeyPress(KeyCode.Escape);
                Assert.True(Boot.Until(() => Boot.PopupTexts().Length > 0, 5));
                Assert.Equal(new[] { Boot.Localize("ANDRD_TXT_BCKBTNCLS_TTL_STRID"), Boot.Localize("ANDRD_TXT_BCKBTNCLS_MSG_STRID") }, Boot.PopupTexts().Take(2));
                Await<PopupDlgHandler>().OnLeftButton();
                Assert.True(Boot.Until(() => Boot.Popup<PopupDlgHandler>() == null, 5));
                Assert.False(PlayerLoop.QuitRequested);
                Assert.Null(Boot.Popup<MELandingPageHandler>());
                Input.QueueKeyPress(KeyCode.Escape);
                PopupDlgHandler quit = Await<PopupDlgHandler>();
                // Tapped within a frame, as a touch is: the quit comes at the frame's end.
                CoroutineCreator.Instance.DelayActionOneFrame(quit.OnRightButton);
                Assert.True(Boot.Until(() => PlayerLoop.QuitRequested, 5));

                // The next start finds the server in maintenance: the notice stays until the
                // server's constants say it is over.
                server.State.MaintenanceMode = true;
                Boot.StartGame(folder);
                ServerMaintenanceDlgHandler notice = Await<ServerMaintenanceDlgHandler>();
                notice.OnCenterButton();
                Boot.Frames(30);
                Assert.NotNull(Boot.Popup<ServerMaintenanceDlgHandler>());
                server.State.MaintenanceMode = false;
                notice.OnCenterButton();
                Assert.True(Boot.Until(() => Boot.Popup<ServerMaintenanceDlgHandler>() == null, 5));
            }

            // Without the server, the New game tab shows the network error widget: games are not
            // available.
            Boot.StartGame(folder);
            Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("MainMenu") != null));
            MainMenuHandler menu = ((MainMenuView) ViewManager.Instance.GetWindow("MainMenu")).Handler;
            Assert.Null(UnityEngine.Object.FindObjectOfType<NetworkErrorWidgetHandler>());
            menu.OpenTab((int) MainMenuView.Tab.NewGame);
            Assert.True(Boot.Until(() => UnityEngine.Object.FindObjectOfType<NetworkErrorWidgetHandler>() != null
                && UnityEngine.Object.FindObjectOfType<NetworkErrorWidgetHandler>().WarningText.text == Boot.Localize("NET_ERROR_GAMES_NA_STRID"), 10));
            Assert.Null(Boot.Popup<NewGamePageHandler>());
        }

        [Fact]
        public void TheRemoteSettingsReachTheirListenersAndTurnOnTheEventAndTheBestWordOfTheDay()
        {
            using (MayhemServer.Server server = Boot.StartServer())
            {
                // The remote settings turn on the best word of the day and a winter event running
                // since yesterday; the event's own settings come from the event host.
                server.Files["constants/remote_constants.json"] = "{ \"CatalogVersion\": 0, \"ads.AdsEnabled\": false, \"nsd2016.bestword.on\": true, "
                    + "\"timermodes.fastest.enabled\": false, \"events\": [\"winterEvent2016\"] }";
                System.DateTime now = System.DateTime.UtcNow;
                server.Files["events/prod/winterEvent2016"] = "{ \"on\": true, \"starttime\": \"" + now.AddDays(-1).ToString("MM.dd.yyyy HH:mm") + "\", \"endtime\": \""
                    + now.AddDays(10.5).ToString("MM.dd.yyyy HH:mm") + "\", \"IsTieredEvent\": false, \"tasksMaxValues\": [1,2,3,4,5,6,7,8,9,10,11,12] }";
                System.Environment.SetEnvironmentVariable("UNITY_URL_MAP", System.Environment.GetEnvironmentVariable("UNITY_URL_MAP") + ";https://cdn.events-assets.example/=" + server.BaseUrl + "/");

                // Today's best word on the server, played by two other players.
                MayhemServer.UserRecord ann = server.State.CreateUser("synergy", "ann-device");
                MayhemServer.UserRecord bob = server.State.CreateUser("synergy", "bob-device");
                MayhemServer.MatchRecord match = server.State.CreateMatch(ann.Id, new List<string> { bob.Id }, "ENGLISH_COLLINS", "FAST", true, 2);
                List<int> word = match.Seat(ann.Id).Rack.Where(tile => match.Tiles.Points[tile] > 0).Take(3).ToList();
                server.State.Play(match.Id, ann.Id, "PLAY_WORD", word.Select((tile, i) => new MayhemServer.PlacedTile { Row = 7, Col = 7 + i, TileId = tile }).ToList());

                MainMenuHandler menu = Boot.StartAtMainMenu();

                // The values reach the managers listening for them.
                RemoteConstants.RemoteConstantsManager constants = Singleton<RemoteConstants.RemoteConstantsManager>.Instance;
                Assert.True(constants.RemoteConstantsReceived);
                Assert.False(constants.AdsEnabled);
                Assert.False(constants.GetTimerModeEnabled(Network.Speed.speedTimerFastest));
                Assert.True(Boot.Until(() => Store.MTX_ItemsReceived, 10));

                // The best word of the day is fetched, and the event's widget on the start page
                // offers to join the running event.
                Assert.True(Boot.Until(() => TBWOTD_Manager.Instance.BestWordScore > 0, 10));
                Assert.Equal(match.Plays[0].BestWord, TBWOTD_Manager.Instance.BestWord);
                Assert.Equal(ann.Id, TBWOTD_Manager.Instance.MayhemID);
                FallEventHandler widget = UnityEngine.Object.FindObjectOfType<FallEventHandler>();
                Assert.True(Boot.Until(() => widget.CountDownPlaceHolder.activeSelf, 10));
                Assert.True(Events_Manager.Instance.FallEvent.IsEventRunning);
                Assert.True(Boot.Until(() => widget.CountDownPlaceHolder.GetComponentsInChildren<Text>().Any(text => text.text == "10 days left")));

                // The event's how-to-play guide, from the board's event button, captions each of its
                // four cards.
                ((GameWindowView) ViewManager.Instance.GetWindow("GameWindow")).Handler.OnEventChallengeButtonPressed();
                HowToPlayEventHandler guide = Await<HowToPlayEventHandler>();
                Assert.Equal("Event howto caption card1", guide.RegCardCaption.text);
                guide.OnNextButtonPressed();
                guide.OnNextButtonPressed();
                guide.OnNextButtonPressed();
                Assert.Equal("Event howto caption card4", guide.RegCardCaption.text);

                // Got it joins the event; its widget lists the visible tasks, each with its target
                // count and its own progress.
                guide.OnGotItPressed();
                Assert.True(Boot.Until(() => widget.TasksListPlaceholder.activeSelf, 10));
                Assert.Equal(new[] { "Start 1 games 0/1", "Win 2 games 0/2", "Score 3 points in total 0/3" },
                    widget.TasksListPlaceholder.GetComponentsInChildren<QuestScript>().Where(quest => quest.gameObject.activeInHierarchy)
                        .Select(quest => quest.Description.text + " " + quest.transform.Find("_progress").GetComponent<Text>().text));
            }
        }

        /// <summary>The letters the best-word row's tiles show.</summary>
        private static string ShownWord(BestWordInProfile row)
        {
            return new string(row.FixedTiles.GetComponentsInChildren<Widgets.TilePainter>().Select(tile => tile.TileLink.Letter).ToArray());
        }

        private static Toggle WordListToggle(LangSelectDlgHandler wordLists, Dictionary.WordsListDict list)
        {
            return wordLists.DictEntriesPlaceholder.Find("Dict" + (int) list).GetComponent<Toggle>();
        }

        [Fact]
        public void TheStoreSellsTheCatalogsCoinPacksForTheServersBalanceAndCustomizesThemes()
        {
            using (Boot.StartServer())
            {
                MainMenuHandler menu = Boot.StartAtMainMenu();
                List<string> errors = new List<string>();
                Application.LogCallback heard = (message, trace, type) => errors.Add(message);
                Application.logMessageReceived += heard;

                // The Coins page: the catalog's one coin pack at its cost, the balance the server gave.
                MTXStorePopupHandler store = OpenStore(menu, MTXStorePopupView.Page.Coins);
                Assert.Equal(new[] { "100 Coins", "Speed Play game" }, Store.ListOfProducts.Select(p => p.NameOfItem));
                Assert.Equal(new[] { 99, 10 }, Store.ListOfProducts.Select(p => p.Cost));
                Assert.Equal(10, Store.SpeedPlayCost);
                CoinsPackHandler pack = Assert.Single(CoinPacks(store));
                Assert.Equal("100 Coins", pack.Name.text);
                Assert.Equal("Get 100 coins", pack.Count.text);
                Assert.Equal(0, Store.CoinsBalance);
                Assert.Equal("0", store.CoinsBalance.text);

                // Buying the pack at the platform store's price ends in billing not available; ads
                // are held off for the purchase and allowed again when it fails.
                List<bool> adsDisabled = new List<bool>();
                Singleton<AdSignals>.Instance.TemporaryDisableAds.AddListener(adsDisabled.Add);
                NimbleBridge_MTX.SetAvailableCatalogItems(new Dictionary<string, string> { { "", "USD0.99" } });
                try
                {
                    store.CoinsToggle.isOn = true;
                    store.ActivatePage((int) MTXStorePopupView.Page.Coins);
                    pack = CoinPacks(store)[0];
                    Assert.Equal("USD 0.99", pack.PriceText.text);
                    pack.BuyCoins();
                    Boot.Frames(3);
                }
                finally
                {
                    NimbleBridge_MTX.SetAvailableCatalogItems(null);
                }

                Assert.Equal(new[] { Boot.Localize("STOR_PP_PURCHASE_ERROR_STRID"), Boot.Localize("MTX_BILLING_IS_NOT_AVAILABLE_STRID") }, Boot.PopupTexts().Take(2));
                Assert.False(Store.IsInPurchaseProcess);
                Assert.Equal(0, Store.CoinsBalance);
                Assert.Equal(new[] { true, false }, adsDisabled);
                Await<PopupDlgHandler>().OnCloseButton();

                // Restore purchases: nothing to restore.
                store.OnClickRestorePurchases();
                Assert.True(Boot.Until(() => store.RestorePurchasesInfoText.gameObject.activeSelf, 5));
                Assert.Equal(Boot.Localize("STOR_PP_PURCHASE_RESTORE_EMPTY_STRID"), store.RestorePurchasesInfoText.text);

                // The customize page lists this build's board and tile themes, the defaults in use.
                store.CustomizeToggle.isOn = true;
                store.ActivatePage((int) MTXStorePopupView.Page.Customize);
                Assert.Equal(new[] { "classicStoreTheme", "luxuryStoreTheme", "modernStoreTheme*", "classicStoreTileSet", "luxuryStoreTileSet", "modernStoreTileSet*" }, ThemeRows(store));
                // Each card shows its theme's name and description.
                Application.logMessageReceived -= heard;
                Assert.DoesNotContain(errors, message => message.Contains("Cannot localize"));
                BoardStyleHandler[] boards = Enumerable.Range(0, 3).Select(i => store.BoardsSection.GetChild(i).GetComponent<BoardStyleHandler>()).ToArray();
                TilesStyleHandler[] tiles = Enumerable.Range(0, 3).Select(i => store.TilesSection.GetChild(i).GetComponent<TilesStyleHandler>()).ToArray();
                Assert.Equal(new[] { "Stor board classic name", "Stor board luxury name", "Stor board modern name", "Stor tiles classic name", "Stor tiles luxury name", "Stor tiles modern name" },
                    boards.Select(card => card.Name.text).Concat(tiles.Select(card => card.Name.text)));
                Assert.Equal(new[] { "Stor board classic description", "Stor board luxury description", "Stor board modern description", "Stor tiles classic description", "Stor tiles luxury description", "Stor tiles modern description" },
                    boards.Select(card => card.Description.text).Concat(tiles.Select(card => card.Description.text)));
            }
        }
    }
}
