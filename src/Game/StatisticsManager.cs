// Assets/Scripts/UI/Statistics/StatisticsManager.cs
using Stats;
using Systems;
using strange.extensions.signal.impl;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using cyteria.bellevo.framework;
using Engine;
using RemoteConstants;

namespace Game
{
    /// <summary>
    /// Statistic manager provides access to save info from saved games.
    /// </summary>
    public class StatisticsManager : Singleton<StatisticsManager>
    {
        #region Private members

        /// <summary>
        /// Single in-memory copy of every statistic. Load fills it from the save store, the Update
        /// methods change it in place, and Save writes it back, so nothing reaches storage until
        /// Save is called.
        /// </summary>
        private StatisticData _stats = new StatisticData();

        #endregion

        #region Constructors

        public StatisticsManager()
        {
        }

        #endregion

        #region Public methods

        public StatisticData Statistics
        {
            get
            {
                return _stats;
            }
        }

        /// <summary>
        /// Overwrites every field from the save store, with 0 or an empty string as the fallback
        /// for keys never written. If no SaveManager instance exists it returns and leaves the
        /// current values as they are. The keys must match those used in Save.
        /// </summary>
        public void Load()
        {
            SaveManager save_manager = Systems.SaveManager.Instance;
            if (save_manager == null)
                return;
            _stats.WinsCount = save_manager.GetInt("NumberOfWins", 0);
            _stats.DrawsCount = save_manager.GetInt("NumberOfDraws", 0);
            _stats.LossesCount = save_manager.GetInt("NumberOfLosses", 0);
            _stats.BingosCount = save_manager.GetInt("NumberOfBingos", 0);
            _stats.AverageWordScore = save_manager.GetInt("AverageWordPoints", 0);
            _stats.WordsPlayedCount = save_manager.GetInt("NumberOfWordsPlayed", 0);
            _stats.BestWordScore = save_manager.GetInt("BestWordPoints", 0);
            _stats.BestWordString = save_manager.GetString("BestWordString", string.Empty);
            _stats.AverageGameScore = save_manager.GetInt("AverageGamePoints", 0);
            _stats.BestGameScore = save_manager.GetInt("BestGamePoints", 0);
            _stats.BestTurnScore = save_manager.GetInt("BestTurnPoints", 0);
        }

        /// <summary>
        /// Writes every field under the same keys Load reads and passes false to each setter. It
        /// calls save_manager.Save() only when save is true, so a caller can stage values and flush
        /// later. It returns without writing if no SaveManager instance exists.
        /// </summary>
        public void Save(bool save = true)
        {
            SaveManager save_manager = Systems.SaveManager.Instance;
            if (save_manager == null)
                return;
            save_manager.SetInt("NumberOfWins", _stats.WinsCount, false);
            save_manager.SetInt("NumberOfDraws", _stats.DrawsCount, false);
            save_manager.SetInt("NumberOfLosses", _stats.LossesCount, false);
            save_manager.SetInt("NumberOfBingos", _stats.BingosCount, false);
            save_manager.SetInt("AverageWordPoints", _stats.AverageWordScore, false);
            save_manager.SetInt("NumberOfWordsPlayed", _stats.WordsPlayedCount, false);
            save_manager.SetInt("BestWordPoints", _stats.BestWordScore, false);
            save_manager.SetString("BestWordString", _stats.BestWordString, false);
            save_manager.SetInt("AverageGamePoints", _stats.AverageGameScore, false);
            save_manager.SetInt("BestGamePoints", _stats.BestGameScore, false);
            save_manager.SetInt("BestTurnPoints", _stats.BestTurnScore, false);
            if (save)
                save_manager.Save();
        }

        /// <summary>
        /// Updates per-move statistics from the last move only when it is a non-empty word played
        /// by the local player. Empty plays and opponents' moves change nothing.
        /// </summary>
        public void UpdateMoveStats()
        {
            Engine.Move lastMove = ScrabblePlayerHelper.GetLastMove();
            if ((lastMove != null) && (lastMove.IsPlayedWordEmpty == false) && IsPlayedByLocalPlayer(ref lastMove))
            {
                UpdateBingosCount(ref lastMove);
                UpdateAverageWordScore(ref lastMove);
                UpdateBestWord(ref lastMove);
                UpdateBestTurn(ref lastMove);
            }
        }

        /// <summary>
        /// Result counts must be updated before score stats, because UpdateGameScoreStats reads
        /// CompletedGamesCount and expects it to include the game that just ended.
        /// </summary>
        public void OnGameEnded()
        {
            UpdateGameResultStats();
            UpdateGameScoreStats();
        }

        /// <summary>
        /// Derived on each read from the three result counters rather than stored.
        /// </summary>
        public int CompletedGamesCount
        {
            get
            {
                return WinsCount + DrawsCount + LossesCount;
            }
        }

        public int WinsCount
        {
            get
            {
                return _stats.WinsCount;
            }
        }

        public int DrawsCount
        {
            get
            {
                return _stats.DrawsCount;
            }
        }

        public int LossesCount
        {
            get
            {
                return _stats.LossesCount;
            }
        }

        public int BingosCount
        {
            get
            {
                return _stats.BingosCount;
            }
        }

        public int AverageWordScore
        {
            get
            {
                return _stats.AverageWordScore;
            }
        }

        public int WordsPlayedCount
        {
            get
            {
                return _stats.WordsPlayedCount;
            }
        }

        public int BestWordScore
        {
            get
            {
                return _stats.BestWordScore;
            }
        }

        public string BestWordString
        {
            get
            {
                return _stats.BestWordString;
            }
        }

        public int AverageGameScore
        {
            get
            {
                return _stats.AverageGameScore;
            }
        }

        public int BestGameScore
        {
            get
            {
                return _stats.BestGameScore;
            }
        }

        public int BestTurnScore
        {
            get
            {
                return _stats.BestTurnScore;
            }
        }

        #endregion

        #region Private methods

        private void UpdateBingosCount(ref Engine.Move move)
        {
            if (move.IsBingo)
                _stats.BingosCount = GetIncrementedValue(_stats.BingosCount);
        }

        /// <summary>
        /// Keeps a running mean weighted by word count. The stored average times the stored count
        /// rebuilds the old total, the whole move score is added, and the sum is divided by the new
        /// word count. Example: an average of 10 over 4 words, then a 30-point move forming 2
        /// words, gives (40 + 30) / 6 = 11.67, which rounds to 12. Moves that form no words are
        /// skipped, which also avoids dividing by zero.
        /// </summary>
        private void UpdateAverageWordScore(ref Engine.Move move)
        {
            int playedWordCount = move.PlayedWordCount;
            if (playedWordCount != 0)
            {
                int currentAverageWordScore = AverageWordScore;
                int wordsPlayed = WordsPlayedCount;
                int playedScore = move.GetMoveScore();
                float totalScore = currentAverageWordScore * wordsPlayed + playedScore;
                float wordMultiplier = wordsPlayed + playedWordCount;
                // Math.Round rounds halves to even by default, so 2.5 becomes 2 and 3.5 becomes 4.
                // The stored average is an integer and drops the fraction on every update.
                int newAverageWordScore = (int)Math.Round(totalScore / wordMultiplier);
                _stats.AverageWordScore = newAverageWordScore;
                _stats.WordsPlayedCount = wordsPlayed + playedWordCount;
            }
        }

        /// <summary>
        /// Scores the whole play as the sum of WordPoints over every word in the move, plus 50 for
        /// a bingo. It records the score and the played word only if the score beats the stored
        /// best, so a tie keeps the earlier word. Example: words worth 12 and 8 with a bingo score
        /// 70.
        /// </summary>
        private void UpdateBestWord(ref Engine.Move move)
        {
            int wordScore = 0;
            int oneWordScore = 0;
            string playedWord = move.PlayedWord.ToString();

            for (int wordIndex = 0; wordIndex < move.WordList.Count; ++wordIndex)
            {
                Elements.ScrabbleWord word = move.WordList[wordIndex];
                int currentWordScore = word.WordPoints;
                wordScore += currentWordScore;

                if (currentWordScore > oneWordScore)
                    oneWordScore = currentWordScore;
            }

            if (move.IsBingo)
                wordScore += 50;

            if (wordScore > _stats.BestWordScore)
            {
                _stats.BestWordScore = wordScore;
                _stats.BestWordString = playedWord;
            }
        }

        /// <summary>
        /// Keeps the highest move score seen; an equal score does not replace it.
        /// </summary>
        private void UpdateBestTurn(ref Engine.Move move)
        {
            int moveScore = move.GetMoveScore();
            if (moveScore > BestTurnScore)
                _stats.BestTurnScore = moveScore;
        }

        /// <summary>
        /// Checks the ranking of the current match for a tie first, so a tied local player counts
        /// as a draw, not a win. Any other result where the local user is not ranked first is a
        /// loss. First() throws if the ranking is empty.
        /// </summary>
        private void UpdateGameResultStats()
        {
            ScrabbleMatch currentMatch = MatchSessionManager.Instance.CurrentMatch;
            List<KeyValuePair<ScrabbleUser, int>> playersRanking = ScrabblePlayerHelper.GetPlayersRanking(currentMatch);
            bool isWinnerLocalPlayer = playersRanking.First().Key == currentMatch.LocalUser;
            bool isTieGame = ScrabblePlayerHelper.IsTieGame(playersRanking);
            if (isTieGame)
                _stats.DrawsCount = GetIncrementedValue(_stats.DrawsCount);
            else if (isWinnerLocalPlayer)
                _stats.WinsCount = GetIncrementedValue(_stats.WinsCount);
            else
                _stats.LossesCount = GetIncrementedValue(_stats.LossesCount);
        }

        /// <summary>
        /// Records the local user's final points as the best game if they are higher, then folds
        /// them into the average over completed games.
        /// </summary>
        private void UpdateGameScoreStats()
        {
            int localUserPoints = MatchSessionManager.Instance.CurrentMatch.LocalUser.Points;
            int currentBestGameScore = BestGameScore;
            if (localUserPoints > currentBestGameScore)
                _stats.BestGameScore = localUserPoints;
            int currentAverageGameScore = AverageGameScore;
            int completedGamesCount = CompletedGamesCount;
            if (completedGamesCount > 0)
            {
                // CompletedGamesCount already includes this game, so the old total uses one game
                // fewer. Example: an average of 200 over 3 games and 300 in this game, with the
                // count now 4, gives (600 + 300) / 4 = 225.
                float totalScore = currentAverageGameScore * (completedGamesCount - 1) + localUserPoints;
                float wordMultiplier = completedGamesCount;
                int newAverageGameScore = (int)Math.Round(totalScore / wordMultiplier);
                _stats.AverageGameScore = newAverageGameScore;
            }
        }

        /// <summary>
        /// Adds one but saturates. In the default unchecked context int.MaxValue + 1 wraps to
        /// int.MinValue, which is not greater, so the old value is returned and a counter never
        /// turns negative.
        /// </summary>
        private int GetIncrementedValue(int value)
        {
            int incrementedValue = value + 1;
            return (incrementedValue > value) ? incrementedValue : value;
        }

        /// <summary>
        /// Asks the engine for the move's player and compares its type to local. It expects
        /// GetPlayer to return a player for the move's id.
        /// </summary>
        private bool IsPlayedByLocalPlayer(ref Engine.Move move)
        {
            EngineAPI engineAPI = EngineAPI.Instance;
            Engine.IPlayerProxy player = engineAPI.GetPlayer(move.PlayerId);
            return player.PlayerType == PlayerType.playerTypeLocal;
        }

        #endregion
    }
}
