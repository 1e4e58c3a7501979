using System.Collections.Generic;
using System.Linq;
using cyteria.bellevo.framework;
using Elements;
using Engine;
using Systems;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Local matches started from the main menu's new game page, played through the engine the
    /// way the game window and the computer player send their moves.
    /// </summary>
    public class EngineTests
    {
        private readonly List<string> _heard = new List<string>();
        private readonly HashSet<BaseView> _dismissed = new HashSet<BaseView>();

        private static EngineAPI Engine
        {
            get { return Singleton<EngineAPI>.Instance; }
        }

        private static GameWindowView GameView
        {
            get { return (GameWindowView) ViewManager.Instance.GetWindow("GameWindow"); }
        }

        [Fact]
        public void AWordIsValidatedExecutedAndScoredWithPremiumSquaresAndTheBingo()
        {
            using (Boot.StartServer())
            {
                MainMenuHandler menu = Boot.StartAtMainMenu();
                StartMatch(menu, true, "RETAINS");
                Assert.Equal("RETAINS", RackOf("0"));

                // Columns 1-7: T on a double letter, S on the double-word centre, seven tiles +50.
                Assert.Equal(66, Engine.CalculatePoints(MoveType.play, Place("0", "RETAINS", 1, 7)));

                Play(Place("0", "RETAINS", 4, 7));
                Move move = Engine.Moves[0];
                Assert.Equal(MoveType.play, move.Type);
                Assert.True(move.IsBingo);
                Assert.Equal(64, move.GetMoveScore());
                Assert.Equal(64, Engine.GetPlayerScoreByIndex(0).Points);
                Assert.Equal('R', Engine.Match.MatchData.Board.GetTile(new Utils.Point(4, 7)).Letter);
                Assert.Equal('S', Engine.Match.MatchData.Board.GetTile(new Utils.Point(10, 7)).Letter);
                // The rack is refilled from the bag: 100 tiles - 7 - 7 - 7.
                Assert.True(Until(() => RackOf("0").Length == 7));
                Assert.Equal(79, Engine.TilesLeft);
            }
        }

        [Fact]
        public void PlaysOffTheDictionaryOutOfLineOrNotTouchingAreRefused()
        {
            using (Boot.StartServer())
            {
                MainMenuHandler menu = Boot.StartAtMainMenu();
                StartMatch(menu, false, "RETAINS");
                EngineSignals signals = Singleton<EngineSignals>.Instance;
                signals.WordNotInDictionary.AddListener(words => _heard.Add("WordNotInDictionary:" + string.Join(",", words)));
                Hear(signals.GeneralValidationError, "GeneralValidationError");
                Hear(signals.TilesMustBeOnSameAxis, "TilesMustBeOnSameAxis");
                Hear(signals.TilesMustTouchExistingTile, "TilesMustTouchExistingTile");
                Hear(signals.ValidationEnded, "ValidationEnded");

                Assert.Contains("WordNotInDictionary:TSR", Refused(Place("0", "TSR", 6, 7)));

                List<PlayData> notInLine = Place("0", "RE", 7, 7);
                notInLine[1] = new PlayData(8, 8, notInLine[1].TileId, notInLine[1].Letter);
                Assert.Contains("TilesMustBeOnSameAxis", Refused(notInLine));

                // The refused attempts left the board and rack alone; the player still has the turn.
                Assert.Null(Engine.Match.MatchData.Board.GetTile(new Utils.Point(7, 7)));
                Assert.Equal("RETAINS", RackOf("0"));
                Assert.Empty(Engine.Moves);
                Play(Place("0", "RETAINS", 4, 7));
                Assert.True(TurnOf("1", 1));

                Rack rack = Engine.Match.MatchData.GetPlayer("1").Rack;
                List<PlayData> apart = new List<PlayData>
                {
                    new PlayData(0, 0, rack.GetTileAtPosition(0).Id, rack.GetTileAtPosition(0).Letter),
                    new PlayData(1, 0, rack.GetTileAtPosition(1).Id, rack.GetTileAtPosition(1).Letter)
                };
                Assert.Contains("TilesMustTouchExistingTile", Refused(apart));
                Assert.Single(Engine.Moves);
                Assert.Equal("1", Engine.CurrentPlayerId);
            }
        }

        [Fact]
        public void ExchangeAndPassAreScorelessAndSixOfThemEndTheGameWithTheRackPenalties()
        {
            using (Boot.StartServer())
            {
                MainMenuHandler menu = Boot.StartAtMainMenu();
                EndGameCondition? ended = null;
                Singleton<EngineSignals>.Instance.GameEndDataCompleted.AddListener(condition => ended = condition);
                StartMatch(menu, false);

                int bag = Engine.TilesLeft;
                Rack rack = Engine.Match.MatchData.GetPlayer("0").Rack;
                List<Tile> given = Enumerable.Range(0, 3).Select(rack.GetTileAtPosition).ToList();
                List<Tile> kept = Enumerable.Range(3, 4).Select(rack.GetTileAtPosition).ToList();
                // The tiles as the exchange dialog hands them to the engine.
                Engine.ValidateMove(MoveType.exchange, given.Select(tile => new PlayData(0, 0, tile.Id, tile.Letter)).ToList());
                Assert.True(TurnOf("1", 1));

                Assert.Equal(MoveType.exchange, Engine.Moves.Last().Type);
                Assert.Equal(bag, Engine.TilesLeft);
                Assert.Equal(7, rack.Size);
                Assert.All(kept, tile => Assert.NotNull(rack.GetTile(tile.Id)));
                Assert.All(given, tile => Assert.Null(rack.GetTile(tile.Id)));

                // Five passes follow: the sixth scoreless turn in a row ends the game.
                for (int pass = 1; pass <= 5; pass++)
                {
                    GameView.OnPassPressed();
                    Assert.True(pass < 5 ? TurnOf(((pass + 1) % 2).ToString(), pass + 1) : Until(() => ended != null));
                    Assert.Equal(MoveType.pass, Engine.Moves.Last().Type);
                }

                Assert.Equal(EndGameCondition.scorelessPlays, ended);
                Assert.True(Engine.HasGameEnded);
                for (int i = 0; i < 2; i++)
                {
                    Assert.Equal(-RackPoints(i), Engine.GetPlayerScoreByIndex(i).Points);
                }
            }
        }

        [Fact]
        public void ASpanishMatchLooksUpAndScoresAWordWithEnye()
        {
            using (Boot.StartServer())
            {
                // The word list chosen in the settings decides the language of new matches.
                MainMenuHandler menu = Boot.StartAtMainMenu();
                Singleton<GameSettings>.Instance.WordsList = Dictionary.WordsListDict.wordsListSWL;
                StartMatch(menu, false, "AÑO");

                Assert.Equal(LangID.SPA_ES, Engine.MatchLanguage);
                Assert.True(Engine.Match.Rules.IsWordInDictionary("AÑO"));
                Assert.False(Engine.Match.Rules.IsWordInDictionary("AÑX"));

                // A 1 + Ñ 8 + O 1 on the double-word centre.
                Play(Place("0", "AÑO", 6, 7));
                Assert.True(TurnOf("1", 1));
                Assert.Equal(20, Engine.Moves[0].GetMoveScore());
                Assert.Equal(20, Engine.GetPlayerScoreByIndex(0).Points);
            }
        }

        /// <summary>
        /// Starts a match against the computer or a pass-and-play match from the main menu's new
        /// game page, with the setup its popup shows, and runs it to the first player's turn.
        /// Racks given (in player order) are handed to the new match the way a saved match hands
        /// its racks back.
        /// </summary>
        private void StartMatch(MainMenuHandler menu, bool vsComputer, params string[] racks)
        {
            Boot.GiveRacks(racks);
            if (vsComputer)
            {
                Boot.StartComputerMatch(menu);
            }
            else
            {
                menu.OpenTab((int) MainMenuView.Tab.NewGame);
                Assert.True(Boot.Until(() => Boot.Popup<NewGamePageHandler>() != null));
                Boot.Popup<NewGamePageHandler>().OnPassAndPlay();
                Assert.True(Boot.Until(() => Boot.Popup<PassAndPlayPopupHandler>() != null));
                Boot.Popup<PassAndPlayPopupHandler>().OnPlayPressed();
            }

            Assert.True(TurnOf("0", 0));
        }

        /// <summary>
        /// Runs the game until the given player may make the next move.
        /// </summary>
        private bool TurnOf(string playerId, int moveCount)
        {
            return Until(() => Engine.IsMatchLoaded && Engine.Moves.Count == moveCount && Engine.CurrentPlayerId == playerId
                && Engine.Match.MatchFSM.CurrentState != null && Engine.Match.MatchFSM.CurrentState.Name == "playingTurn");
        }

        /// <summary>
        /// Runs the game until the condition holds, the player closing the popups a turn waits on:
        /// the pass-to-player notice of pass-and-play, the bingo and the best-word congratulations.
        /// </summary>
        private bool Until(System.Func<bool> condition)
        {
            return Boot.Until(() =>
            {
                foreach (string name in new[] { "PopupDialog", "BingoPopup", "BestWordPopup" })
                {
                    BaseView popup = ViewManager.Instance.GetWindow(name);
                    if (popup != null && popup.ViewHandler.IsAppeared && _dismissed.Add(popup))
                    {
                        ((BasePopupHandler) popup.ViewHandler).OnCloseButton();
                    }
                }

                return condition();
            });
        }

        private List<string> Refused(List<PlayData> play)
        {
            _heard.Clear();
            Engine.ValidateMove(MoveType.play, play);
            Assert.True(Boot.Until(() => _heard.Contains("ValidationEnded")));
            Assert.Contains("GeneralValidationError", _heard);
            return new List<string>(_heard);
        }

        /// <summary>
        /// Sends the word to the engine as the Play button does. The game window then counts the
        /// score up on the board's tiles; headless, that animation ends here as it would on screen.
        /// </summary>
        private static void Play(List<PlayData> tiles)
        {
            int moves = Engine.Moves.Count;
            Engine.ValidateMove(MoveType.play, tiles);
            Widgets.GameScoreAnimation countUp = GameView.Handler.scoreAnimation;
            Assert.True(Boot.Until(() => Engine.Moves.Count > moves && (countUp.IsAnimationGoing || !Engine.Match.MatchFSM.CurrentState.Name.Equals("playingTurn"))));
            if (countUp.IsAnimationGoing)
            {
                countUp.OnComplete.Invoke();
            }
        }

        private void Hear(strange.extensions.signal.impl.Signal signal, string name)
        {
            signal.AddListener(() => _heard.Add(name));
        }

        /// <summary>
        /// The word laid from the player's rack tiles, across from the given square.
        /// </summary>
        private static List<PlayData> Place(string playerId, string word, int column, int row)
        {
            Rack rack = Engine.Match.MatchData.GetPlayer(playerId).Rack;
            HashSet<int> used = new HashSet<int>();
            return word.Select((letter, i) =>
            {
                Tile tile = Enumerable.Range(0, rack.Size).Select(rack.GetTileAtPosition).First(t => t.Letter == letter && used.Add(t.Id));
                return new PlayData(column + i, row, tile.Id, tile.Letter);
            }).ToList();
        }

        private static string RackOf(string playerId)
        {
            Rack rack = Engine.Match.MatchData.GetPlayer(playerId).Rack;
            return new string(Enumerable.Range(0, rack.Size).Select(i => rack.GetTileAtPosition(i).Letter).ToArray());
        }

        private static int RackPoints(int playerIndex)
        {
            Rack rack = Engine.Match.MatchData.GetPlayerByIndex(playerIndex).Rack;
            return Enumerable.Range(0, rack.Size).Sum(i => rack.GetTileAtPosition(i).Value);
        }
    }
}
