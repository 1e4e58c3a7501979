using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using cyteria.bellevo.framework;
using Elements;
using Engine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Widgets;
using Board = Widgets.Board;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The help the game gives the player: the dictionary, the best word and the teacher, the
    /// popups after a good play, the profile's statistics and the tutorial of a first start.
    /// </summary>
    public class TutorialAndHelpTests
    {
        private static EngineAPI Engine
        {
            get { return EngineAPI.Instance; }
        }

        private static GameWindowHandler GameWindow
        {
            get { return ((GameWindowView) ViewManager.Instance.GetWindow("GameWindow")).Handler; }
        }

        private static ParentWindowView ParentWindow
        {
            get { return (ParentWindowView) ViewManager.Instance.GetWindow("ParentWindow"); }
        }

        [Fact]
        public void TheDictionaryOfTheGameWindowChecksATypedWordAndListsTheTwoLetterWords()
        {
            using (Boot.StartServer())
            {
                MainMenuHandler menu = Boot.StartAtMainMenu();
                StartAGameAgainstTheComputer(menu);

                GameWindow.OnDictionaryPressed();
                Assert.True(Boot.Until(() => ParentWindow.IsInDictionaryOrChat && UnityEngine.Object.FindObjectOfType<DictionaryDlgHandler>().Shown
                    && UnityEngine.Object.FindObjectOfType<DictionaryDlgHandler>().TwoLetterWords.text.Length > 0));
                DictionaryDlgHandler dictionary = UnityEngine.Object.FindObjectOfType<DictionaryDlgHandler>();

                // A word typed in the check field is looked up when the field is left.
                Assert.Equal("<color=#169e0b>" + Message(dictionary.WordValidMessage, dictionary) + "</color>", Check(dictionary, "jukebox"));
                Assert.Equal("<color=#ed1c24>" + Message(dictionary.WordInvalidMessage, dictionary) + "</color>", Check(dictionary, "jukeboz"));

                // The letters tab lists the two-letter words: those the check finds, and no others.
                Assert.True(dictionary.TwoLetterWords.gameObject.activeInHierarchy);
                string[] listed = Regex.Replace(dictionary.TwoLetterWords.text, "<[^>]*>", string.Empty)
                    .Split(' ', StringSplitOptions.RemoveEmptyEntries);
                string validMessage = Check(dictionary, "an");
                string[] found = Enumerable.Range('A', 26).SelectMany(first => Enumerable.Range('A', 26).Select(second => "" + (char) first + (char) second))
                    .Where(word => Check(dictionary, word) == validMessage).ToArray();
                Assert.Contains("AN", listed);
                Assert.Equal(found, listed);
            }
        }

        [Fact]
        public void TheBestWordAndTheTeacherShowTheBestPlayOfTheRackAndABingoBringsItsPopups()
        {
            using (Boot.StartServer())
            {
                MainMenuHandler menu = Boot.StartAtMainMenu();
                Boot.GiveRacks("RETAINS");
                StartAGameAgainstTheComputer(menu);
                ScrabbleMatch match = MatchSessionManager.Instance.CurrentMatch;
                int hintsLeft = match.CurrentUser.BestWordLeft;

                // The best word: the computer's best play for the rack is laid on the board.
                List<PlayData> hint = null;
                AISignals.Instance.AIBestWordFound.AddListener(found => hint = found);
                Assert.True(Boot.Until(() => !match.MatchAIController.PlayerAI.IsThinking));
                GameWindow.OnPlayBestWordPressed();
                Assert.True(Boot.Until(() => hint != null && GameWindow.Board.GetPlayData().Count == hint.Count
                    && GameWindowState.Instance.CurrentState == GameWindowState.State.AwaitingInput));
                Assert.Equal(7, hint.Count);
                Assert.Equal(Squares(hint), Squares(GameWindow.Board.GetPlayData()));
                Assert.Equal(hintsLeft - 1, match.CurrentUser.BestWordLeft);

                // Played, the seven tiles bring the bingo popup, then the new best word's; Skip
                // (of the appearing animation) is pressed on each before it is closed.
                GameWindow.OnPlayPressed();
                Assert.True(Boot.Until(() => Boot.Popup<BingoPopupHandler>() != null));
                Move played = Engine.Moves.Single();
                Assert.True(played.IsBingo);
                string word = played.PlayedWord.ToString();
                string points = played.GetMoveScore() + " points";
                BingoPopupHandler bingo = Boot.Popup<BingoPopupHandler>();
                Assert.Equal(word, Label(bingo, "_bingoWord"));
                Assert.Equal(points, Label(bingo, "_totalPoints"));
                Assert.Equal("Word: " + (played.GetMoveScore() - 50) + " points", Label(bingo, "_originalPoints"));
                bingo.OnSkipButton();
                bingo.Close();
                Assert.True(Boot.Until(() => Boot.Popup<BestWordPopupHandler>() != null));
                BestWordPopupHandler best = Boot.Popup<BestWordPopupHandler>();
                Assert.Equal(word, Label(best, "_bestWord"));
                Assert.Equal(points, Label(best, "_scorePoints"));
                best.OnSkipButton();
                best.Close();

                // The next turn the player passes: the teacher shows the best play the rack had,
                // on the board, and its score against the player's.
                Move teacher = null;
                AISignals.Instance.AITeacherWordFound.AddListener(found => teacher = found);
                AwaitLocalTurn(2);
                GameWindow.OnPassPressed();
                Assert.True(Boot.Until(() => teacher != null && BubbleText() == "0 / " + teacher.GetMoveScore()));
                Assert.True(teacher.GetMoveScore() > 0);
                Assert.Equal(Squares(teacher.PlayDataList), GameWindow.Board.GetComponentsInChildren<Widgets.Tile>()
                    .Where(tile => tile.IsTeacher).Select(tile => "" + tile.TileLink.Letter + tile.Position.X + "," + tile.Position.Y).OrderBy(s => s));
            }
        }

        [Fact]
        public void TheProfileShowsTheResultOfAFinishedGameAgainstTheComputer()
        {
            using (Boot.StartServer())
            {
                MainMenuHandler menu = Boot.StartAtMainMenu();
                Boot.GiveRacks("JUKEBOX");
                // The first to 75 points wins: the first word ends the game.
                StartAGameAgainstTheComputer(menu, "Points75");

                for (int i = 0; i < 7; i++)
                {
                    Widgets.Tile tile = Boot.RackTiles().First(t => t.TileLink.Letter == "JUKEBOX"[i]);
                    Boot.Drag(tile, GameWindow.Board, new Utils.Point(7 + i, 7));
                    Assert.True(Boot.Until(() => tile.Location == GameWindow.Board));
                }

                GameWindow.OnPlayPressed();
                // The bingo and best-word popups are closed, the score's count skipped, then the
                // end-of-game screen closes back to the main menu.
                Assert.True(Boot.Until(() =>
                {
                    Boot.Popup<BingoPopupHandler>()?.Close();
                    Boot.Popup<BestWordPopupHandler>()?.Close();
                    if (GameWindowState.Instance.CurrentState == GameWindowState.State.SkippableAnimation)
                    {
                        GameWindow.OnSkipPressed();
                    }

                    return UnityEngine.Object.FindObjectOfType<EndOfGameHandler>() != null;
                }));
                ScrabbleMatch match = MatchSessionManager.Instance.CurrentMatch;
                Move played = Engine.Moves.Single();
                int mine = match.LocalUser.Points;
                int computer = match.Users.Single(user => user != match.LocalUser).Points;
                EndOfGameHandler endOfGame = UnityEngine.Object.FindObjectOfType<EndOfGameHandler>();
                Assert.Equal("You reached 75 points first.", endOfGame.transform.Find("EOGWindow/EOGWBody/EOGCause").GetComponent<Text>().text);
                endOfGame.OnCloseEOG();
                endOfGame.OnCloseAnimFinished();
                Assert.True(Boot.Until(() => ParentWindow.IsInMainMenu));

                menu.OpenTab((int) MainMenuView.Tab.Profile);
                Assert.True(Boot.Until(() => Boot.Popup<ProfilePopupHandler>() != null && Boot.Popup<ProfilePopupHandler>().ScrollArea.gameObject.activeInHierarchy));
                ProfilePopupHandler profile = Boot.Popup<ProfilePopupHandler>();
                Assert.True(mine > computer);
                Assert.Equal(Math.Max(mine, played.GetMoveScore()).ToString(), profile.Score.text);
                Assert.Equal("1", profile.LocalStats.WinsValue.text);
                Assert.Equal("0", profile.LocalStats.LossesValue.text);
                Assert.Equal("0", profile.LocalStats.DrawsValue.text);
                Assert.Equal("100%", profile.LocalStats.LegendValue.text);
                Assert.True(played.IsBingo);
                Assert.Equal("1", profile.BingoValue.text);

                // The best word in tiles, and its points.
                Assert.True(Boot.Until(() => profile.LocalBestWord.GetComponentInChildren<UIBubblePoints>() != null
                    && Label(profile.LocalBestWord.GetComponentInChildren<UIBubblePoints>(), "LabelPoints") == played.GetMoveScore().ToString()));
                string tiles = new string(profile.LocalBestWord.GetComponentsInChildren<TilePainter>().Select(tile => tile.TileLink.Letter).ToArray());
                Assert.Equal(played.PlayedWord.ToString(), tiles);
            }
        }

        [Fact]
        public void TheTutorialOfAFirstStartIsPlayedStepByStepToItsEndAndIsNotOfferedAgain()
        {
            string folder = Boot.NewPersistentFolder();

            using (Boot.StartServer())
            {
                Boot.StartAtMainMenu(folder, returning: false);
                Assert.False(OnboardingManager.Instance.IsOnboardingDone);
                Boot.GiveRacks("RETAINS");

                // The first start opens the new-game page: the player picks a game against the
                // computer, whose setup the tutorial fixes.
                Assert.True(Boot.Until(() => Boot.Popup<NewGamePageHandler>() != null));
                Boot.Popup<NewGamePageHandler>().OnSinglePlayer();
                Assert.True(Boot.Until(() => Boot.Popup<SinglePlayerPopupHandler>() != null));
                Boot.Popup<SinglePlayerPopupHandler>().OnPlayPressed();

                // A cross shows where to drag the first tile.
                Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("GameWindow") != null
                    && GameWindowState.Instance.CurrentState == GameWindowState.State.AwaitingInput
                    && Engine.IsMatchLoaded && Engine.Match.MatchFSM.CurrentState.Name == "playingTurn"));
                TutorialElementsHolder hints = GameWindow.GetComponent<TutorialElementsHolder>();
                Assert.True(Boot.Until(() => hints.CrossPainter.gameObject.activeInHierarchy));
                Assert.Equal(Boot.Localize("OBR_TXT_WPLC_STRID"), hints.CrossTopText.text);
                Assert.Equal(Boot.Localize("OBR_TXT_DRG_STRID"), hints.CrossBottomText.text);

                // Dropped, the tile zooms the board in; the hint asks to zoom out, done here with
                // the mouse wheel over the board.
                Board board = GameWindow.Board;
                BoardScaler scaler = board.GetComponent<BoardScaler>();
                Boot.Drag(Boot.RackTiles().First(tile => tile.TileLink.Letter == 'A'), board, new Utils.Point(7, 7));
                Assert.True(Boot.Until(() => hints.TopBoardLabel.text == Boot.Localize("OBR_TXT_ZM_STRID") && scaler.AtFullZoom));
                PointerEventData wheel = new PointerEventData(EventSystem.current);
                wheel.position = board.transform.position;
                wheel.scrollDelta = new Vector2(0, -20);
                scaler.OnScroll(wheel);

                // Then more letters, and Play once they make a word.
                Assert.True(Boot.Until(() => hints.TopBoardLabel.text == Boot.Localize("OBR_TXT_PLCMRLTTR_STRID")));
                Assert.False(hints.CrossPainter.gameObject.activeInHierarchy);
                Assert.Equal(Boot.Localize("OBR_TXT_TPEXCHNGE_STRID"), hints.BottomBoardLabel.text);
                Boot.Drag(Boot.RackTiles().First(tile => tile.TileLink.Letter == 'N'), board, new Utils.Point(8, 7));
                Assert.True(Boot.Until(() => hints.BottomBoardLabel.text == Boot.Localize("OBR_TXT_PLY_STRID")));
                Boot.Drag(Boot.RackTiles().First(tile => tile.TileLink.Letter == 'T'), board, new Utils.Point(9, 7));
                Boot.Frames(2);
                GameWindow.OnPlayPressed();

                // The teacher and the computer's turn (skipped as a player may), then the hint to
                // leave the game window with Back.
                bool computerHintShown = false;
                Assert.True(Boot.Until(() =>
                {
                    SkipOpponentAnimation();
                    computerHintShown |= hints.TopBoardLabel.text == Boot.Localize("OBR_TXT_CPT_STRID");
                    return Boot.Popup<TapToContinueDlgHandler>() != null
                        && Boot.Popup<TapToContinueDlgHandler>().Message.text == Boot.Localize("OBR_LEAVE_GW_MESSAGE_STRID");
                }));
                Assert.True(computerHintShown);
                Assert.Equal(new[] { "ANT" }, Engine.Moves.Where(move => move.Type == MoveType.play && move.PlayerId == MatchSessionManager.Instance.CurrentMatch.LocalUser.PlayerId)
                    .Select(move => move.PlayedWord.ToString()));
                Assert.Equal(2, Engine.Moves.Count);
                Assert.False(OnboardingManager.Instance.IsOnboardingDone);

                // Back slides to the main menu; the slide's end (an animation event) ends the
                // tutorial with its closing dialog.
                GameWindow.OnBackPressed();
                Assert.True(Boot.Until(() => ParentWindow.IsInMainMenu));
                ParentWindow.Handler.GetComponent<ParrentWindowAnimationController>().TransitionComplete();
                Assert.True(Boot.Until(() => Boot.Popup<FinishTutorialDlgHandler>() != null));
                Assert.True(OnboardingManager.Instance.IsOnboardingDone);
                Assert.Null(Boot.Popup<TapToContinueDlgHandler>());
                Boot.Popup<FinishTutorialDlgHandler>().OnPlayScrabble();
                Assert.True(Boot.Until(() => UnityEngine.Object.FindObjectOfType<FinishTutorialDlgHandler>() == null));

                // The next start goes on as a returning player.
                Boot.StartGame(folder);
                Assert.True(OnboardingManager.Instance.IsOnboardingDone);
            }
        }

        /// <summary>
        /// New-game tab, single player, the game type picked in its list (or left), teacher and
        /// best word switched on, Play; then the get-ready intro ends and the player's turn begins.
        /// </summary>
        private static void StartAGameAgainstTheComputer(MainMenuHandler menu, string gameType = null)
        {
            menu.OpenTab((int) MainMenuView.Tab.NewGame);
            Assert.True(Boot.Until(() => Boot.Popup<NewGamePageHandler>() != null));
            Boot.Popup<NewGamePageHandler>().OnSinglePlayer();
            Assert.True(Boot.Until(() => Boot.Popup<SinglePlayerPopupHandler>() != null));
            SinglePlayerPopupHandler setup = Boot.Popup<SinglePlayerPopupHandler>();

            if (gameType != null)
            {
                SimpleComboBox types = setup.GetComponentsInChildren<SimpleComboBox>().Single(combo => combo.name == "GameTypeComboBox");
                types.OnComboButtonPressed();
                Transform list = types.transform.Find("_dropDownPanel");
                for (int i = 0; i < list.childCount; i++)
                {
                    list.GetChild(i).GetComponent<Toggle>().isOn = list.GetChild(i).name == gameType;
                }

                types.OnItemSelected();
                setup.OnGameTypeChanged();
            }

            setup.transform.Find("TeacherGroup/Switch").GetComponent<Slider>().value = 1;
            setup.OnTeacherSliderValue(1);
            setup.transform.Find("BestWordGroup/Switch").GetComponent<Slider>().value = 1;
            setup.OnBestWordSliderValue(1);
            setup.OnPlayPressed();

            Assert.True(Boot.Until(() => ViewManager.Instance.GetWindow("GetReady") != null && GameWindowState.Instance.CurrentState == GameWindowState.State.SkippableAnimation));
            ((GetReadyHandler) ViewManager.Instance.GetWindow("GetReady").ViewHandler).OnGetReadyComplete();
            Assert.True(Boot.Until(() => GameWindowState.Instance.CurrentState == GameWindowState.State.AwaitingInput
                && Engine.Match.MatchFSM.CurrentState.Name == "playingTurn" && Boot.RackTiles().Count == 7));
            Assert.True(MatchSessionManager.Instance.CurrentMatch.Properties.IsTeacherEnabled);
        }

        /// <summary>
        /// Runs until it is the player's turn after the given number of moves, skipping the
        /// computer's animations with the Skip button.
        /// </summary>
        private static void AwaitLocalTurn(int moves)
        {
            Assert.True(Boot.Until(() =>
            {
                SkipOpponentAnimation();
                return Engine.Moves.Count == moves && Engine.CurrentPlayerIndex == MatchSessionManager.Instance.CurrentMatch.LocalUser.Index
                    && Engine.Match.MatchFSM.CurrentState.Name == "playingTurn"
                    && GameWindowState.Instance.CurrentState == GameWindowState.State.AwaitingInput;
            }));
        }

        /// <summary>
        /// Skip, while an animation that is not the player's own score plays.
        /// </summary>
        private static void SkipOpponentAnimation()
        {
            if (GameWindowState.Instance.CurrentState == GameWindowState.State.SkippableAnimation
                && Engine.CurrentPlayerIndex != MatchSessionManager.Instance.CurrentMatch.LocalUser.Index)
            {
                GameWindow.OnSkipPressed();
            }
        }

        /// <summary>
        /// The word typed into the dictionary's check field and the field left; the result shown.
        /// </summary>
        private static string Check(DictionaryDlgHandler dictionary, string word)
        {
            dictionary.InputField.text = word;
            dictionary.OnTextChanged(word);
            dictionary.OnTextSubmitted(word);
            return dictionary.CheckResultText.text;
        }

        private static string Message(string text, DictionaryDlgHandler dictionary)
        {
            return text.Replace("[LANGUAGE]", dictionary.DictionaryName);
        }

        private static IEnumerable<string> Squares(IEnumerable<PlayData> tiles)
        {
            return tiles.Select(tile => "" + tile.Letter + tile.Column + "," + tile.Row).OrderBy(s => s);
        }

        /// <summary>
        /// The text of the component's label of that name (a child the prefab gives it).
        /// </summary>
        private static string Label(Component owner, string name)
        {
            return owner.GetComponentsInChildren<Text>(true).First(text => text.name == name).text;
        }

        private static string BubbleText()
        {
            GameWindowTeacherBubble bubble = GameWindow.TeacherBubble;
            return bubble != null && bubble.gameObject.activeInHierarchy ? bubble.GetComponentInChildren<Text>(true).text : null;
        }

    }
}
