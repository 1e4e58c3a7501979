using System.Collections.Generic;
using System.Linq;
using cyteria.bellevo.framework;
using Engine;
using Game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Local play from the main menu: a match against the computer, pass-and-play, and a saved
    /// match resumed from the games list.
    /// </summary>
    public class LocalPlayTests
    {
        private static EngineAPI Engine
        {
            get { return EngineAPI.Instance; }
        }

        private static GameWindowView GameWindow
        {
            get { return (GameWindowView) ViewManager.Instance.GetWindow("GameWindow"); }
        }

        private static GameWindowHandler Window
        {
            get { return GameWindow.Handler; }
        }

        [Fact]
        public void TheComputerMatchSetUpFromTheMenuScoresADraggedWordAndTheComputerReplies()
        {
            using (Boot.StartServer())
            {
                MainMenuHandler menu = Boot.StartAtMainMenu();
                TrackTurns();
                Boot.GiveRacks("RETAINS", "RETAINS");

                // New game: the TWL word list, then single player, one opponent at the third
                // difficulty.
                menu.OpenTab((int) MainMenuView.Tab.NewGame);
                Assert.True(Boot.Until(() => Boot.Popup<NewGamePageHandler>() != null && Boot.Popup<LangSelectDlgHandler>() != null));
                Boot.Popup<LangSelectDlgHandler>().DictEntriesPlaceholder.Find("Dict" + (int) Dictionary.WordsListDict.wordsListTWL).GetComponent<Toggle>().isOn = true;
                Boot.Popup<NewGamePageHandler>().OnSinglePlayer();
                Assert.True(Boot.Until(() => Boot.Popup<SinglePlayerPopupHandler>() != null));
                SinglePlayerPopupHandler setup = Boot.Popup<SinglePlayerPopupHandler>();
                setup.DifficultyComboBox.SelectedIndex = 2;
                setup.OnPlayPressed();
                Boot.EnterGame();

                ScrabbleMatch match = MatchSessionManager.Instance.CurrentMatch;
                Assert.Equal(Dictionary.WordsListDict.wordsListTWL, Engine.Dictionary.WordsListDict);
                Assert.Equal(new[] { PlayerType.playerTypeLocal, PlayerType.playerTypeAIStart + 2 }, match.Users.Select(user => user.PlayerType));

                // The rack shows the player's tiles, the cards the names and scores, the header
                // the bag.
                Assert.Equal("RETAINS", RackLetters());
                List<PlayerBackScript> cards = Window.PlayerPlaceholder.PlayerBacks;
                Assert.Equal(2, cards.Count);
                Assert.All(cards, card => Assert.Equal(match.Properties.PlayerNames[card.PlayerIndex], card.DisplayName));
                Assert.All(cards, card => Assert.Equal(0, card.UserScore));
                int bag = GameWindow.BagCount;
                Assert.Equal(Engine.TilesLeft, bag);
                Assert.Equal(bag.ToString(), BagText());

                // A, N, T dragged onto the centre row, then Play.
                PlaceWord("ANT", 7, 7);
                Window.OnPlayPressed();

                PlayerBackScript mine = cards.Single(card => card.PlayerIndex == match.LocalUser.Index);
                PlayerBackScript computer = cards.Single(card => card != mine);
                Assert.True(Boot.Until(() => Boot.SkipAnimation() && Engine.Moves.Count > 0 && mine.UserScore == Engine.Moves[0].GetMoveScore()));
                Assert.Equal(MoveType.play, Engine.Moves[0].Type);
                Assert.Equal("ANT", Engine.Moves[0].PlayedWord.ToString());
                Assert.Equal(new[] { 'A', 'N', 'T' }, Enumerable.Range(7, 3).Select(x => Engine.Board.GetTileProxy(new Utils.Point(x, 7)).Letter));

                // The computer finds a word in its rack and plays it on its turn; the turn comes
                // back with the rack refilled.
                WaitForTurn(2);
                Move reply = Engine.Moves[1];
                ScrabbleUser computerUser = match.Users.Single(user => user.IsAI);
                Assert.Equal(computerUser.PlayerId, reply.PlayerId);
                Assert.Equal(MoveType.play, reply.Type);
                List<char> rackLetters = "RETAINS".ToList();
                Assert.All(reply.PlayDataList, tile => Assert.True(rackLetters.Remove(tile.Letter)));
                Assert.All(reply.WordList, word => Assert.True(Engine.Match.Rules.IsWordInDictionary(word.ToString()), word.ToString()));
                // The third level keeps under 60 points a turn.
                Assert.InRange(reply.GetMoveScore(), 1, 59);
                Assert.Equal(reply.GetMoveScore(), computerUser.Points);
                Assert.Equal(computerUser.Points, computer.UserScore);
                Assert.Equal(Engine.Moves[0].GetMoveScore(), mine.UserScore);
                Assert.Equal(7, Boot.RackTiles().Count);
                Assert.Equal(Engine.TilesLeft.ToString(), BagText());
                Assert.Equal(bag - 3 - TilesDrawn(reply), GameWindow.BagCount);
            }
        }

        [Fact]
        public void TheComputersThinkingClockCountsRealMilliseconds()
        {
            // The computer ends its search after 3000 ms on this clock, so it must count real
            // time where the system timer ticks finer than TimeSpan ticks.
            ThreadSafeStopwatch clock = new ThreadSafeStopwatch();
            clock.Start();
            System.Threading.Thread.Sleep(100);
            clock.Stop();
            Assert.InRange(clock.ElapsedMilliseconds, 90f, 1000f);
        }

        [Fact]
        public void AWordNotInTheDictionaryShowsItsErrorAndScoresNothingAndShuffleAndRecallRearrangeTheRack()
        {
            using (Boot.StartServer())
            {
                MainMenuHandler menu = Boot.StartAtMainMenu();
                TrackTurns();
                Boot.GiveRacks("RETAINS");
                Boot.StartComputerMatch(menu);

                // Shuffle: the same tiles, in the rack's new order (a shuffle may keep the old
                // one, so the player presses again).
                List<int> before = Boot.RackTiles().Select(tile => tile.TileLink.Id).ToList();
                for (int press = 0; press < 3 && Boot.RackTiles().Select(tile => tile.TileLink.Id).SequenceEqual(before); press++)
                {
                    Window.OnShufflePressed();
                    Boot.Frames(2);
                }

                Elements.Rack rack = Engine.Match.MatchData.GetPlayer(Engine.Match.MatchData.CurrentLocalPlayerId).Rack;
                Assert.NotEqual(before, Boot.RackTiles().Select(tile => tile.TileLink.Id));
                Assert.Equal(before.OrderBy(id => id), Boot.RackTiles().Select(tile => tile.TileLink.Id).OrderBy(id => id));
                Assert.Equal(Enumerable.Range(0, 7).Select(i => rack.GetTileAtPosition(i).Id), Boot.RackTiles().Select(tile => tile.TileLink.Id));

                // T, N, R on the centre row is no word: Play shows the error, and nothing is
                // scored.
                PlaceWord("TNR", 7, 7);
                Window.OnPlayPressed();
                Assert.True(Boot.Until(() => Boot.Popup<PopupDlgHandler>() != null));
                PopupDlgHandler error = Boot.Popup<PopupDlgHandler>();
                Assert.Equal(StringManager.Instance.Localize("GSCNPP_TXT_INVLDWRD_TTL_STRID"), error.Caption.text);
                Assert.StartsWith("TNR is not in the ", PopupText(error));
                Assert.EndsWith(" word list.", PopupText(error));
                error.OnCenterButton();
                Assert.True(Boot.Until(() => Boot.Popup<PopupDlgHandler>() == null && Boot.AwaitingInput()));
                Assert.Empty(Engine.Moves);
                Assert.True(Engine.Match.MatchData.IsCurrentPlayerLocal);
                Assert.All(Window.PlayerPlaceholder.PlayerBacks, card => Assert.Equal(0, card.UserScore));
                Assert.Equal(4, Boot.RackTiles().Count);
                Assert.Equal(3, Window.Board.GetPlayData().Count);

                // Recall brings the three tiles back from the board.
                Window.OnRecallPressed();
                Assert.True(Boot.Until(() => Boot.RackTiles().Count == 7));
                Assert.Empty(Window.Board.GetPlayData());
                Assert.Equal(before.OrderBy(id => id), Boot.RackTiles().Select(tile => tile.TileLink.Id).OrderBy(id => id));
                Assert.Null(Engine.Board.GetTileProxy(new Utils.Point(7, 7)));
            }
        }

        [Fact]
        public void ABlankAsksForItsLetterTilesAreExchangedInTheExchangeDialogAndATurnIsPassed()
        {
            using (Boot.StartServer())
            {
                MainMenuHandler menu = Boot.StartAtMainMenu();
                TrackTurns();
                Boot.GiveRacks("RETAI S");
                Boot.StartComputerMatch(menu);
                ScrabbleMatch match = MatchSessionManager.Instance.CurrentMatch;

                // A, the blank, T: the blank dropped on the board asks for its letter, N.
                PlaceWord("A", 7, 7);
                PlaceWord(" ", 8, 7);
                Assert.True(Boot.Until(() => Boot.Popup<JokerDlgHandler>() != null));
                Boot.Popup<JokerDlgHandler>().LettersPlaceholder.Find("Tile_N").GetComponent<Button>().onClick.Invoke();
                Assert.True(Boot.Until(() => Object.FindObjectOfType<JokerDlgHandler>() == null));
                PlaceWord("T", 9, 7);
                Assert.Equal("ANT", new string(Window.Board.GetPlayData().OrderBy(tile => tile.Column).Select(tile => tile.Letter).ToArray()));
                Window.OnPlayPressed();

                // The blank scores nothing: (1 + 0 + 1) doubled on the centre star.
                WaitForTurn(2);
                Assert.Equal("ANT", Engine.Moves[0].PlayedWord.ToString().ToUpper());
                Assert.Equal(4, Engine.Moves[0].GetMoveScore());
                Assert.Equal(4, match.LocalUser.Points);

                // Exchange: two tiles tapped onto the shelf, then Exchange; the bag keeps its
                // count and the rack gets new tiles.
                int bag = GameWindow.BagCount;
                int points = match.LocalUser.Points;
                Window.OnExchangePressed();
                Assert.True(Boot.Until(() => Boot.Popup<ExchangeDlgHandler>() != null));
                ExchangeDlgHandler exchange = Boot.Popup<ExchangeDlgHandler>();
                // It lists the letters not yet seen: those in the bag and on the computer's rack.
                int unseen = 0;
                foreach (Transform cell in exchange.LetterPlaceholder)
                {
                    unseen += int.Parse(cell.Find("Count").GetComponent<Text>().text);
                }

                Assert.Equal(Engine.TilesLeft + 7, unseen);
                List<Widgets.Tile> shelved = Enumerable.Range(0, 2).SelectMany(i => exchange.PlayerRack.GetTilesAt(new Utils.Point(i, 0))).ToList();
                shelved.ForEach(tile => tile.OnClick());
                Assert.Equal(shelved.Select(tile => tile.TileLink.Id).OrderBy(id => id), exchange.TilesShelf.GetExchangeTiles().Select(tile => tile.Id).OrderBy(id => id));
                Boot.Frames(1);
                Assert.True(exchange.ExchangeButton.interactable);
                exchange.OnExchange();

                WaitForTurn(4);
                Assert.Equal(MoveType.exchange, Engine.Moves[2].Type);
                Assert.Equal(points, match.LocalUser.Points);
                Assert.Equal(7, Boot.RackTiles().Count);
                Assert.Empty(Boot.RackTiles().Select(tile => tile.TileLink.Id).Intersect(shelved.Select(tile => tile.TileLink.Id)));
                Assert.Equal(bag - TilesDrawn(Engine.Moves[3]), GameWindow.BagCount);

                // Pass: the turn goes to the computer with nothing scored.
                Window.OnPassPressed();
                WaitForTurn(6);
                Assert.Equal(MoveType.pass, Engine.Moves[4].Type);
                Assert.Equal(match.LocalUser.PlayerId, Engine.Moves[4].PlayerId);
                Assert.Equal(points, match.LocalUser.Points);
            }
        }

        [Fact]
        public void TheTilesLeftPopupEndOfGameScreenAndRematchFollowAnEmptyBag()
        {
            using (Boot.StartServer())
            {
                MainMenuHandler menu = Boot.StartAtMainMenu();
                TrackTurns();

                // Three computer opponents at the fourth level (they seldom pass), no teacher.
                menu.OpenTab((int) MainMenuView.Tab.NewGame);
                Assert.True(Boot.Until(() => Boot.Popup<NewGamePageHandler>() != null));
                Boot.Popup<NewGamePageHandler>().OnSinglePlayer();
                Assert.True(Boot.Until(() => Boot.Popup<SinglePlayerPopupHandler>() != null));
                SinglePlayerPopupHandler setup = Boot.Popup<SinglePlayerPopupHandler>();
                setup.ToggleTransform.Find("One").GetComponent<Toggle>().isOn = false;
                setup.ToggleTransform.Find("Three").GetComponent<Toggle>().isOn = true;
                setup.OnOpponentsCountChanged(3);
                setup.DifficultyComboBox.SelectedIndex = 3;
                setup.transform.Find("TeacherGroup/Switch").GetComponent<Slider>().value = 0;
                setup.OnPlayPressed();
                Assert.True(Run(() => Boot.AwaitingInput() && Boot.RackTiles().Count == 7));
                ScrabbleMatch match = MatchSessionManager.Instance.CurrentMatch;
                Assert.Equal(4, match.UsersCount);
                Assert.All(match.Users.Where(user => user.IsAI), user => Assert.Equal(PlayerType.playerTypeAIStart + 3, user.PlayerType));

                // The player passes while the computers empty the bag; then the player's turn
                // opens with the tiles each opponent has left.
                while (Boot.Popup<TilesLeftPopupHandler>() == null)
                {
                    Assert.True(Engine.TilesLeft > 0);
                    int moves = Engine.Moves.Count;
                    Window.OnPassPressed();
                    Assert.True(Run(() => Boot.SkipAnimation() && (TurnBegan(moves + 4) || Boot.Popup<TilesLeftPopupHandler>() != null || Engine.HasGameEnded)));
                    Assert.False(Engine.HasGameEnded);
                }

                Assert.Equal(0, Engine.TilesLeft);
                List<TilesLeftPopupPlayer> slots = Boot.Popup<TilesLeftPopupHandler>().PlayerViews.ToList();
                List<ScrabbleUser> computers = match.Users.Where(user => user.IsAI).ToList();
                Assert.All(slots, slot => Assert.True(slot.gameObject.activeSelf));
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(match.Properties.PlayerNames[computers[i].Index], slots[i].transform.Find("_name").GetComponent<Text>().text);
                    Assert.Equal(Engine.GetRackSize(computers[i].PlayerId) + " tiles left", slots[i].transform.Find("_message").GetComponent<Text>().text);
                }

                // The player passes on, closing the popup each turn, until the game ends.
                while (!Engine.HasGameEnded)
                {
                    Boot.Popup<TilesLeftPopupHandler>().OnCloseButton();
                    Assert.True(Run(() => Boot.SkipAnimation() && (TurnBegan(Engine.Moves.Count) || Engine.HasGameEnded)));
                    if (!Engine.HasGameEnded)
                    {
                        Window.OnPassPressed();
                        Assert.True(Run(() => Boot.SkipAnimation() && (Boot.Popup<TilesLeftPopupHandler>() != null || Engine.HasGameEnded)));
                    }
                }

                // The end-of-game screen (its slide-in animation never plays here; a tap skips the
                // count-up) ranks the players by final score; the player's unplayed tiles are
                // taken off.
                Assert.True(Run(() => Object.FindObjectOfType<EndOfGameHandler>() != null));
                EndOfGameHandler endOfGame = Object.FindObjectOfType<EndOfGameHandler>();
                Boot.Frames(2);
                endOfGame.SkipAnimation();
                List<string[]> rows = Enumerable.Range(1, 4).Select(i => new[] { "LabelUsername", "LabelScore", "LabelScoreModifier" }
                    .Select(label => endOfGame.transform.Find("EOGWindow/EOGWBody/EOGPlayerAreaMask/EOGPlayersArea/EOGPlayer" + i + "/" + label).GetComponent<Text>().text).ToArray()).ToList();
                Assert.Equal(match.Users.Select(user => match.Properties.PlayerNames[user.Index] + " " + user.Points).OrderBy(row => row), rows.Select(row => row[0] + " " + row[1]).OrderBy(row => row));
                Assert.Equal(rows.Select(row => int.Parse(row[1])).OrderByDescending(points => points), rows.Select(row => int.Parse(row[1])));
                Elements.Rack rack = Engine.Match.MatchData.GetPlayer(match.LocalUser.PlayerId).Rack;
                int unplayed = Enumerable.Range(0, rack.Size).Sum(i => rack.GetTileAtPosition(i).Value);
                Assert.Equal(new[] { (-unplayed).ToString(), (-unplayed).ToString() }, rows.Single(row => row[0] == match.Properties.PlayerNames[0]).Skip(1));

                // Rematch: a new match between the same players, from nought.
                endOfGame.OnRematch();
                endOfGame.OnCloseAnimFinished();
                Assert.True(Run(() => MatchSessionManager.Instance.CurrentMatch != match && Boot.AwaitingInput() && Boot.RackTiles().Count == 7));
                ScrabbleMatch rematch = MatchSessionManager.Instance.CurrentMatch;
                Assert.Equal(match.Properties.PlayerNames, rematch.Properties.PlayerNames);
                Assert.Empty(Engine.Moves);
                Assert.Equal(100 - 4 * 7, Engine.TilesLeft);
                Assert.All(Window.PlayerPlaceholder.PlayerBacks, card => Assert.Equal(0, card.UserScore));
            }
        }

        [Fact]
        public void APassAndPlayGameForFourHidesTheRackAndNamesTheNextPlayerBetweenTurns()
        {
            using (Boot.StartServer())
            {
                MainMenuHandler menu = Boot.StartAtMainMenu();
                TrackTurns();
                Boot.GiveRacks("RETAINS");

                // New game, pass and play: the third and fourth players switched on, four names,
                // the third left empty, which takes its seat's default name.
                menu.OpenTab((int) MainMenuView.Tab.NewGame);
                Assert.True(Boot.Until(() => Boot.Popup<NewGamePageHandler>() != null));
                Boot.Popup<NewGamePageHandler>().OnPassAndPlay();
                Assert.True(Boot.Until(() => Boot.Popup<PassAndPlayPopupHandler>() != null));
                PassAndPlayPopupHandler setup = Boot.Popup<PassAndPlayPopupHandler>();
                setup.PlayerToggle[2].isOn = true;
                setup.OnToggle3ValueChanged(true);
                setup.PlayerToggle[3].isOn = true;
                setup.OnToggle4ValueChanged(true);
                string[] names = { "Ann", "Bob", "Player 3", "Dee" };
                for (int i = 0; i < 4; i++)
                {
                    setup.PlayerNames[i].text = i == 2 ? string.Empty : names[i];
                }

                setup.OnPlayerNameChanged();
                setup.OnPlayPressed();

                Assert.True(Run(() => Engine.IsMatchLoaded && MatchSessionManager.Instance.CurrentMatch != null));
                ScrabbleMatch match = MatchSessionManager.Instance.CurrentMatch;
                Assert.Equal(Utils.MatchMode.gameModePassAndPlay, match.SessionType);
                Assert.Equal(names, match.Users.Select(user => user.Username));
                Assert.Equal(names, Window.PlayerPlaceholder.PlayerBacks.OrderBy(card => card.PlayerIndex).Select(card => card.DisplayName));

                // Ann plays ANT; then each player in turn passes the device to the next, who
                // closes the notice and finds their own rack, until Ann's turn comes back.
                for (int turn = 0; turn <= 4; turn++)
                {
                    int player = turn % 4;
                    Assert.True(Run(() => Boot.SkipAnimation() && Boot.Popup<PopupDlgHandler>() != null));
                    PopupDlgHandler notice = Boot.Popup<PopupDlgHandler>();
                    Assert.Equal("Pass the device to " + names[player] + ".", PopupText(notice));
                    Assert.False(Window.Rack.gameObject.activeSelf);
                    notice.OnCenterButton();
                    WaitForTurn(turn);

                    Assert.True(Window.Rack.gameObject.activeSelf);
                    Assert.Equal(match.Users[player].PlayerId, Engine.CurrentPlayerId);
                    Elements.Rack rack = Engine.Match.MatchData.GetPlayer(match.Users[player].PlayerId).Rack;
                    Assert.Equal(Enumerable.Range(0, 7).Select(i => rack.GetTileAtPosition(i).Id), Boot.RackTiles().Select(tile => tile.TileLink.Id));
                    if (turn == 0)
                    {
                        Assert.Equal("RETAINS", RackLetters());
                        PlaceWord("ANT", 7, 7);
                        Window.OnPlayPressed();
                    }
                    else if (turn < 4)
                    {
                        Window.OnPassPressed();
                    }
                }

                Assert.Equal(new[] { MoveType.play, MoveType.pass, MoveType.pass, MoveType.pass }, Engine.Moves.Select(move => move.Type));
                Assert.Equal(new[] { Engine.Moves[0].GetMoveScore(), 0, 0, 0 }, Window.PlayerPlaceholder.PlayerBacks.OrderBy(card => card.PlayerIndex).Select(card => card.UserScore));
                Assert.True(Engine.Moves[0].GetMoveScore() > 0);
            }
        }

        [Fact]
        public void ASavedComputerMatchIsResumedFromTheGamesListAndDeletedForANewOne()
        {
            using (Boot.StartServer())
            {
                string folder = Boot.NewPersistentFolder();
                MainMenuHandler menu = Boot.StartAtMainMenu(folder);
                TrackTurns();
                Boot.GiveRacks("RETAINS");
                Boot.StartComputerMatch(menu);
                PlaceWord("ANT", 7, 7);
                Window.OnPlayPressed();
                WaitForTurn(2);

                ScrabbleMatch match = MatchSessionManager.Instance.CurrentMatch;
                string board = BoardLetters();
                string rack = RackLetters();
                int[] scores = match.Users.Select(user => user.Points).ToArray();

                // Leave: the main menu's games list shows the saved match, with the computer, who
                // moved last, and the scores.
                Window.OnLeavePressed();
                Assert.True(Run(() => !Engine.IsMatchLoaded && ListedCards().Count == 1));
                Assert.True(Serializer.IsValidMatch(match));
                LocalTurnInfoHandler card = ListedCards().Single();
                Assert.Same(match, ((BaseTurnInfoView) card.View).MatchAttached);
                Assert.Equal(match.Properties.PlayerNames[1], card.RivalName.text);
                Assert.Equal(scores[0] + " - " + scores[1], card.MatchScores.text);

                // A tap on it resumes the match as it was left.
                card.OnClick();
                Assert.True(Run(() => MatchSessionManager.Instance.CurrentMatch == match && Boot.AwaitingInput() && Boot.RackTiles().Count == 7));
                Assert.Equal(board, BoardLetters());
                Assert.Equal(rack, RackLetters());
                Assert.Equal(scores, Window.PlayerPlaceholder.PlayerBacks.OrderBy(c => c.PlayerIndex).Select(c => c.UserScore));
                Assert.Equal(2, Engine.Moves.Count);

                // Leave again, and ask for a new game against the computer: the game in progress
                // is offered to go on or be dropped; Continue resumes it as it was left.
                Window.OnLeavePressed();
                Assert.True(Run(() => !Engine.IsMatchLoaded && ListedCards().Count == 1));
                menu.OpenTab((int) MainMenuView.Tab.NewGame);
                Assert.True(Boot.Until(() => Boot.Popup<NewGamePageHandler>() != null));
                Boot.Popup<NewGamePageHandler>().OnSinglePlayer();
                Assert.True(Boot.Until(() => Boot.Popup<PopupDlgHandler>() != null));
                PopupDlgHandler inProgress = Boot.Popup<PopupDlgHandler>();
                Assert.Equal(StringManager.Instance.Localize("GSETPP_TXT_GMINPRGSNGLPLYR_TTL_STRID"), inProgress.Caption.text);
                inProgress.OnRightButton();
                Assert.True(Run(() => MatchSessionManager.Instance.CurrentMatch == match && Boot.AwaitingInput() && Boot.RackTiles().Count == 7));
                Assert.Equal(board, BoardLetters());

                // Leave and ask once more: dropping the game deletes it and opens the setup.
                Window.OnLeavePressed();
                Assert.True(Run(() => !Engine.IsMatchLoaded && ListedCards().Count == 1));
                menu.OpenTab((int) MainMenuView.Tab.NewGame);
                Assert.True(Boot.Until(() => Boot.Popup<NewGamePageHandler>() != null));
                Boot.Popup<NewGamePageHandler>().OnSinglePlayer();
                Assert.True(Boot.Until(() => Boot.Popup<PopupDlgHandler>() != null));
                Boot.Popup<PopupDlgHandler>().OnLeftButton();
                Assert.True(Boot.Until(() => Boot.Popup<SinglePlayerPopupHandler>() != null));
                Assert.Empty(ListedCards());
                Assert.Empty(MatchSessionManager.Instance.VsCPUSession.RecentMatches);
                Assert.False(Serializer.IsValidMatch(match));

                // It stays deleted after a restart.
                Boot.StartAtMainMenu(folder);
                Assert.Empty(MatchSessionManager.Instance.VsCPUSession.RecentMatches);
                Assert.Empty(ListedCards());
            }
        }

        /// <summary>
        /// The cards of the main menu's list of local games.
        /// </summary>
        private static List<LocalTurnInfoHandler> ListedCards()
        {
            return Object.FindObjectsOfType<LocalTurnInfoHandler>().ToList();
        }

        private static string BoardLetters()
        {
            return string.Concat(Enumerable.Range(0, 15 * 15).Select(i =>
            {
                Elements.ITileProxy tile = Engine.Board.GetTileProxy(new Utils.Point(i % 15, i / 15));
                return tile == null ? '.' : tile.Letter;
            }));
        }

        /// <summary>
        /// The message of a popup dialog, its paragraphs joined.
        /// </summary>
        private static string PopupText(PopupDlgHandler popup)
        {
            return string.Join("\n", popup.RichText.GetComponentsInChildren<Text>().Select(text => text.text));
        }

        /// <summary>
        /// The number of moves when a turn last began (the window finished the turn change).
        /// </summary>
        private int _turnBeganAt = -1;

        private void TrackTurns()
        {
            EngineSignals.Instance.ChangeTurnAnimCompleted.AddListener(() => _turnBeganAt = Engine.Moves.Count);
        }

        /// <summary>
        /// Waits, skipping animations, until the turn after the given number of moves has begun
        /// and the window waits for the player.
        /// </summary>
        private void WaitForTurn(int moves)
        {
            Assert.True(Run(() => Boot.SkipAnimation() && TurnBegan(moves)));
        }

        /// <summary>
        /// True once the turn after the given number of moves has begun and the window waits
        /// for the player.
        /// </summary>
        private bool TurnBegan(int moves)
        {
            return Engine.Moves.Count == moves && _turnBeganAt == moves && Boot.AwaitingInput();
        }

        /// <summary>
        /// Runs frames until the condition holds, at most for the given seconds of real time; each
        /// frame moves the game clock by a frame's time without waiting it out (as Boot.Frames),
        /// except while a web request is under way.
        /// </summary>
        private static bool Run(System.Func<bool> condition, double seconds = 60)
        {
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            PlayerLoop.RunUntil(() => condition() || clock.Elapsed.TotalSeconds > seconds, double.MaxValue, false);
            return condition();
        }

        /// <summary>
        /// The tiles a move took from the bag: those a word laid down (an exchange puts back as
        /// many as it takes).
        /// </summary>
        private static int TilesDrawn(Move move)
        {
            return move.Type == MoveType.play ? move.PlayDataList.Count : 0;
        }

        private static string RackLetters()
        {
            return new string(Boot.RackTiles().Select(tile => tile.TileLink.Letter).ToArray());
        }

        private static string BagText()
        {
            return GameWindow.PrefabObject.transform.Find("Header/BagCount").GetComponent<Text>().text;
        }

        /// <summary>
        /// Drags the word's letters from the rack onto the board, left to right from the square.
        /// </summary>
        private static void PlaceWord(string word, int column, int row)
        {
            for (int i = 0; i < word.Length; i++)
            {
                Widgets.Tile tile = Boot.RackTiles().First(t => t.TileLink.Letter == word[i]);
                Boot.Drag(tile, Window.Board, new Utils.Point(column + i, row));
                Assert.True(Boot.Until(() => tile.Location == Window.Board));
                Assert.Equal(new Utils.Point(column + i, row), tile.Position);
            }
        }
    }
}
