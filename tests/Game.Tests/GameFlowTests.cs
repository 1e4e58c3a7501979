using System.Collections.Generic;
using System.Linq;
using System.Text;
using cyteria.bellevo.framework;
using Elements;
using Engine;
using Network;
using Systems;
using UnityEngine;
using Utils;
using Xunit;

namespace Game.Tests
{
    public class GameFlowTests
    {
        private static EngineAPI Engine
        {
            get { return EngineAPI.Instance; }
        }

        private static GameWindowView GameWindow
        {
            get { return (GameWindowView) ViewManager.Instance.GetWindow("GameWindow"); }
        }

        /// <summary>
        /// A fresh start with the game server up, run until the guest is signed in, as the free
        /// build needs for local games.
        /// </summary>
        private static void StartSignedIn(string folder)
        {
            Boot.StartGame(folder);
            Assert.True(Boot.Until(() => NetworkState.IsConnectedToMayhem(), 60));
            _localTurnAt = -1;
            EngineSignals.Instance.ChangeTurnAnimCompleted.AddListener(() =>
            {
                if (Engine.CurrentPlayerIndex == 0)
                {
                    _localTurnAt = Engine.Moves.Count;
                }
            });
        }

        /// <summary>
        /// The number of moves when the player's turn last began (the match heard the turn change).
        /// </summary>
        private static int _localTurnAt;

        /// <summary>
        /// True once it is the player's turn after the given number of moves; meanwhile the
        /// opponent's move animation is skipped with the Skip button, as a player may, and the
        /// bingo and best-word congratulations of the player's word are closed.
        /// </summary>
        private static bool AwaitingLocalInput(int moves)
        {
            Boot.Popup<BingoPopupHandler>()?.Close();
            Boot.Popup<BestWordPopupHandler>()?.Close();
            if (GameWindowState.Instance.CurrentState == GameWindowState.State.SkippableAnimation && Engine.CurrentPlayerIndex != 0)
            {
                ((GameWindowHandler) GameWindow.ViewHandler).OnSkipPressed();
            }

            return Engine.IsMatchLoaded && Engine.Moves.Count == moves && _localTurnAt == moves
                && GameWindowState.Instance.CurrentState == GameWindowState.State.AwaitingInput;
        }

        /// <summary>
        /// The player's turn: once the computer has looked for the best word, the hint while hints
        /// are left, laid out on the board and played with the Play button; Pass when there is no
        /// word.
        /// </summary>
        private static void PlayLocalTurn()
        {
            int moves = Engine.Moves.Count;
            Assert.True(Boot.Until(() => AwaitingLocalInput(moves) && !MatchSessionManager.Instance.CurrentMatch.MatchAIController.PlayerAI.IsThinking));
            ScrabbleMatch match = MatchSessionManager.Instance.CurrentMatch;
            List<PlayData> hint = null;

            if (match.CurrentUser.BestWordLeft > 0)
            {
                AISignals.Instance.AIBestWordFound.AddListener(found => hint = found);
                GameWindow.OnPlayBestWordPressed();
                Assert.True(Boot.Until(() => hint != null && GameWindowState.Instance.CurrentState == GameWindowState.State.AwaitingInput));
            }

            if (hint != null && hint.Count > 0)
            {
                ((GameWindowHandler) GameWindow.ViewHandler).OnPlayPressed();
            }
            else
            {
                GameWindow.OnPassPressed();
            }

            Assert.True(Boot.Until(() => Engine.Moves.Count > moves));
        }

        private static string BoardLetters()
        {
            StringBuilder letters = new StringBuilder();

            for (int y = 0; y < 15; y++)
            {
                for (int x = 0; x < 15; x++)
                {
                    ITileProxy tile = Engine.Board.GetTileProxy(new Point(x, y));
                    letters.Append(tile == null ? '.' : tile.Letter);
                }
            }

            return letters.ToString();
        }

        private static string[] Racks()
        {
            return Enumerable.Range(0, Engine.PlayerCount).Select(i =>
            {
                IRackProxy rack = Engine.GetPlayerByIndex(i).RackAsProxy;
                return new string(Enumerable.Range(0, rack.Size).Select(k => rack.GetTileProxyAtPosition(k).Letter).ToArray());
            }).ToArray();
        }

        private static int[] Scores()
        {
            return Enumerable.Range(0, Engine.PlayerCount).Select(i => Engine.GetPlayerScoreByIndex(i).Points).ToArray();
        }

        [Fact]
        public void AGameAgainstTheComputerIsResumedAfterARestartAndItsEndCountsInTheStatistics()
        {
            string folder = Boot.NewPersistentFolder();

            using (Boot.StartServer())
            {
                StartSignedIn(folder);

                MatchSessionManager.SinglePlayerSetupData setup = new MatchSessionManager.SinglePlayerSetupData();
                setup.SetupMode = MatchSetupMode.setup8Round;
                setup.IsBestWordEnabled = true;
                setup.PlayerNames.Add("Me");
                setup.PlayerNames.Add("Computer");
                // The new-game page, open on a first start, takes the new match to the game window.
                Assert.True(Boot.Until(() => Object.FindObjectOfType<NewGamePageHandler>() != null));
                MatchSessionManager.Instance.CreateSinglePlayerMatch(setup, false);

                PlayLocalTurn();
                Assert.True(Boot.Until(() => AwaitingLocalInput(2)));

                string matchId = MatchSessionManager.Instance.CurrentMatch.MatchID;
                string board = BoardLetters();
                string[] racks = Racks();
                int[] scores = Scores();

                // The process ends here, sent to the background first; the next start reads what was saved.
                UnityEngine.PlayerLoop.SendApplicationPause(true);
                UnityEngine.PlayerLoop.SendApplicationQuit();
                StartSignedIn(folder);

                ScrabbleMatch saved = MatchSessionManager.Instance.VsCPUSession.RecentMatches.Single();
                Assert.Equal(matchId, saved.MatchID);
                LocalTurnInfoHandler listed = Object.FindObjectsOfType<LocalTurnInfoHandler>()
                    .Single(entry => ((BaseTurnInfoView) entry.View).MatchAttached == saved);
                listed.OnClick();

                Assert.True(Boot.Until(() => AwaitingLocalInput(2) && MatchSessionManager.Instance.CurrentMatch == saved));
                Assert.Equal(board, BoardLetters());
                Assert.Equal(racks, Racks());
                Assert.Equal(scores, Scores());
                Assert.Equal(scores, saved.Users.Select(user => user.Points).ToArray());

                // Eight rounds end the game, or fewer when scoreless turns end it first.
                for (int turn = 1; turn < 8; turn++)
                {
                    Assert.True(Boot.Until(() => AwaitingLocalInput(2 * turn) || Engine.HasGameEnded));
                    if (Engine.HasGameEnded)
                    {
                        break;
                    }
                    // The rest of the game is passed, so the best word stays the one played before the
                    // restart.
                    int moves = Engine.Moves.Count;
                    GameWindow.OnPassPressed();
                    Assert.True(Boot.Until(() => Engine.Moves.Count > moves));
                }

                StatisticsManager stats = StatisticsManager.Instance;
                Assert.True(Boot.Until(() => stats.CompletedGamesCount == 1));

                List<Move> localWords = Engine.Moves.Where(move => move.PlayerId == saved.LocalUser.PlayerId && move.Type == MoveType.play).ToList();
                int localPoints = saved.LocalUser.Points;
                int computerPoints = saved.Users.Single(user => user != saved.LocalUser).Points;
                Assert.Equal(localPoints > computerPoints ? 1 : 0, stats.WinsCount);
                Assert.Equal(localPoints < computerPoints ? 1 : 0, stats.LossesCount);
                Assert.Equal(localPoints, stats.AverageGameScore);
                Move best = localWords.OrderByDescending(move => move.GetMoveScore()).FirstOrDefault();
                Assert.Equal(best == null ? 0 : best.GetMoveScore(), stats.BestWordScore);
                Assert.Equal(best == null ? string.Empty : best.PlayedWord.ToString(), stats.BestWordString);

                int wins = stats.WinsCount;
                int losses = stats.LossesCount;
                int bestScore = stats.BestWordScore;
                string bestWord = stats.BestWordString;

                StartSignedIn(folder);

                stats = StatisticsManager.Instance;
                Assert.Equal(wins, stats.WinsCount);
                Assert.Equal(losses, stats.LossesCount);
                Assert.Equal(localPoints, stats.AverageGameScore);
                Assert.Equal(bestScore, stats.BestWordScore);
                Assert.Equal(bestWord, stats.BestWordString);
                // A finished game is no longer offered to resume.
                Assert.Empty(MatchSessionManager.Instance.VsCPUSession.RecentMatches);
            }
        }
    }
}
