using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using cyteria.bellevo.framework;
using Engine;
using Game;
using Network;
using Systems;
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
            // Both starts share this persistent folder; the agreement, the user cache and the
            // recent matches must survive in it.
            string folder = Boot.NewPersistentFolder();
            // The same device id goes to both servers, so the guest can be expected back under the
            // same id.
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
                // The match counts as started once the second player's rack holds 7 tiles.
                Assert.True(Boot.Until(() => EngineAPI.Instance.IsMatchLoaded && EngineAPI.Instance.GetPlayerByIndex(1).RackAsProxy.Size == 7));
                // The run goes on a few seconds, long enough for the game to keep its user cache, and ends.
                Boot.Frames(4 * 60);
                // Quitting lets the game save its state before the first server is disposed.
                PlayerLoop.SendApplicationQuit();
            }

            // As start.sh does, the second start has a new server, which knows no user of the first.
            using (Boot.StartServer(device))
            {
                Boot.Start(folder);
                GameStateManager states = (GameStateManager) GlobalContext.Get().GetInstance<IGameStateManager>();
                // Waiting for either outcome lets a shown agreement fail the IsType check at once
                // instead of timing out.
                Assert.True(Boot.Until(() => states.CurrentState is GameGS || ViewManager.Instance.GetWindow("LegalAgreement") != null));
                Assert.IsType<GameGS>(states.CurrentState);

                Assert.Contains(MatchSessionManager.Instance.GetSession(MatchMode.gameModePassAndPlay).RecentMatches,
                    match => match.Users.Select(user => user.Username).SequenceEqual(new[] { "Ann", "Bob" }));

                // The guest is signed in again under the same id, so a game can be started.
                MayhemSocialClient client = Singleton<NetworkClient>.Instance.MayhemSocialClientManager.GuestClient;
                // Waits for the sign-in attempt to end before its result is checked.
                Assert.True(Boot.Until(() => !client.IsLoggingIn, 60));
                Assert.True(GuestSignedIn);
                Assert.Equal(guest, GuestId);
                Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("MainMenu") != null));
                ((MainMenuView) ViewManager.Instance.GetWindow("MainMenu")).Handler.OpenTab((int) MainMenuView.Tab.NewGame);
                Assert.True(Boot.Until(() => Boot.Popup<NewGamePageHandler>() != null));
            }
        }

        [Fact]
        public void RemoteSettingsProposeAnUpdateBeforeTheMainMenuOncePerPeriodToAnOlderAppOnly()
        {
            string folder = Boot.NewPersistentFolder();
            string proposal = "{ \"update.interstitial.show\": true, \"update.interstitial.imageURL\": \"https://catalog.example/update.png\", "
                + "\"update.interstitial.updatelink\": \"https://update.example/app\", \"update.interstitial.closable\": true, "
                + "\"update.interstitial.period\": 60, \"update.version\": \"VERSION\" }";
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
                // The app's own version (5.20.0.508) is past the proposal: the boot goes on.
                server.Files["constants/remote_constants.json"] = proposal.Replace("VERSION", "5.20.0.508");
                Boot.StartGame(folder);
                Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("MainMenu") != null));
                Assert.Null(Object.FindObjectOfType<UpdateProposalHandler>());

                // A newer version is proposed before the main menu: a tap opens the link, and
                // closing the proposal goes on to the main menu.
                server.Files["constants/remote_constants.json"] = proposal.Replace("VERSION", "5.21");
                Boot.Start(folder);
                // Subscribed only around the tap, and removed in finally, so a failed assertion
                // doesn't leave the handler on the static event.
                Application.logMessageReceived += heard;

                try
                {
                    Assert.True(Boot.Until(() => Boot.Popup<UpdateProposalHandler>() != null));
                    Assert.Null(ViewManager.Instance.GetWindow("MainMenu"));
                    Boot.Popup<UpdateProposalHandler>().OnClick();
                    // Exactly one URL may be opened, and it must be the update link.
                    Assert.Equal("https://update.example/app", Assert.Single(opened));
                }
                finally
                {
                    Application.logMessageReceived -= heard;
                }

                // The tap leaves the proposal open; only closing it lets the boot reach the main
                // menu.
                Boot.Popup<UpdateProposalHandler>().OnCloseClicked();
                Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("MainMenu") != null));

                // A start within the period proposes nothing.
                Boot.StartGame(folder);
                Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("MainMenu") != null));
                Assert.Null(Object.FindObjectOfType<UpdateProposalHandler>());
            }
        }

        [Fact]
        public void RemoteSettingsUpdateAWordListWhoseArchiveMatchesItsChecksum()
        {
            string folder = Boot.NewPersistentFolder();
            string[] files = { "Common_Dict", "Common_Addr", "Common_StartingNodeAddr" };
            MemoryStream zip = new MemoryStream();

            // Version 2 of the TWL list: the Italian list's files under the TWL names.
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (string file in files)
                {
                    using (Stream entry = archive.CreateEntry("EN_TWL_" + file + ".bytes").Open())
                    {
                        // Italian contents under the TWL names make a successful install visible
                        // as a change of data.
                        entry.Write(Italian(file));
                    }
                }
            }

            using (MayhemServer.Server server = Boot.StartServer())
            {
                server.Files["constants/remote_constants.json"] = "{ \"dictionary.updates.enabled\": true, \"dictionary.version.en.twl\": 2 }";
                server.Files["dicts/dictionary.en.twl.2.zip"] = zip.ToArray();

                // An archive that doesn't match its checksum is not installed.
                server.Files["dicts/dictionary.en.twl.2.md5"] = "0123456789abcdef0123456789abcdef";
                Boot.StartGame(folder);
                // A rejected archive records no version, and the bundled TWL list stays in use.
                Assert.False(SaveManager.Instance.HasKey("DictionaryVersionTWL"));
                Assert.Equal(((TextAsset) Resources.Load("Dictionaries/EN_TWL_Common_Dict")).bytes, TwlCommonDict());

                // With the matching checksum the next start installs it, and the game reads the
                // list from the downloaded files.
                server.Files["dicts/dictionary.en.twl.2.md5"] = System.Convert.ToHexString(System.Security.Cryptography.MD5.HashData(zip.ToArray())).ToLowerInvariant();
                Boot.StartGame(folder);
                Assert.Equal(2, SaveManager.Instance.GetInt("DictionaryVersionTWL", 0));
                Assert.Equal(Italian("Common_Dict"), TwlCommonDict());
            }
        }

        private static byte[] Italian(string file)
        {
            return ((TextAsset) Resources.Load("Dictionaries/IT_1_" + file)).bytes;
        }

        private static byte[] TwlCommonDict()
        {
            return Singleton<DictionariesUpdater>.Instance.GetDictData(Dictionary.DictType.dictEnglishTwl, Dictionary.DictCategory.common, Dictionary.DictLoader.DictFileType.dict);
        }
    }
}
