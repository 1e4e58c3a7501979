/*
 * Holds one user's game statistics as integer fields plus the best word, and sets them from server
 * stat rows keyed by a StatsType id. Update sends each id to its field and stamps LastUpdate, and
 * the list overload also marks the stats as downloaded. The copy constructor and CopyFrom share
 * Copy. MergeStats combines several instances into a new one by summing counts, taking maxima and
 * averaging the averages.
 */
using System;
using SimpleJSON;
using System.Collections.Generic;

namespace Network
{
    public class MayhemUserStats
    {
        /// <summary>
        /// Values match the StatTypeId of downloaded rows, which Update casts straight to this
        /// enum; ids with no case in Update are accepted but change no field.
        /// </summary>
        public enum StatsType
        {
            statTotalGames = 1,
            statWins = 2,
            statLosses = 3,
            statDraws = 4,
            statBingos = 5,
            statHighGame = 6,
            statHighWord = 7,
            statEloRanking = 8,
            statPlayCountIPhone = 9,
            statPlayCountFacebook = 10,
            statsPlayCountGoogle = 11,
            statsPlayCountAndroid = 6222,
            statAverageGameScore = 6223,
            statAverageWordScore = 6224,
        }

        /// <summary>
        /// Starting ranking for a fresh instance, and the ranking every MergeStats result keeps.
        /// </summary>
        private const int _DEFAULT_ELO_RATING = 1200;

        /// <summary>
        /// Set by the list overload of Update when it has at least one row, by Copy, and by
        /// MergeStats; read through HasUpdatedOnce.
        /// </summary>
        private bool _hasStatsDownloadedOnce = false;

        public MayhemUserStats()
        {
            GameTotalValue = 0;
            GameDrawValue = 0;
            GameBingoValue = 0;
            GameWonValue = 0;
            GameLostValue = 0;
            RankingValue = _DEFAULT_ELO_RATING;
            HighestGameScoreValue = 0;
            BestWordScoreValue = 0;
            AverageGameScoreValue = 0;
            AverageWordScoreValue = 0;
            BestWord = String.Empty;
            _hasStatsDownloadedOnce = false;
        }

        /// <summary>
        /// Skips the default constructor's setup: each field that Copy sets comes from stats, and
        /// LastUpdate stays at default(DateTime).
        /// </summary>
        public MayhemUserStats(MayhemUserStats stats)
        {
            Copy(stats);
        }
        
        public string BestWord { get; set; }
        public int GameTotalValue { get; set; }
        public int GameWonValue { get; set; }
        public int GameDrawValue { get; set; }
        public int GameLostValue { get; set; }
        public int GameBingoValue { get; set; }
        public int RankingValue { get; set; }
        public int HighestGameScoreValue { get; set; }
        public int BestWordScoreValue { get; set; }
        public int AverageGameScoreValue { get; set; }
        public int AverageWordScoreValue { get; set; }
        public DateTime LastUpdate { get; private set; }

        public void SetLastUpdate(DateTime date)
        {
            LastUpdate = date;
        }

        /// <summary>
        /// Does nothing when passed itself, and returns this so calls can be chained.
        /// </summary>
        public MayhemUserStats CopyFrom(MayhemUserStats rightHandSide)
        {
            if (this != rightHandSide)
            {
                Copy(rightHandSide);
            }
            return this;
        }

        public void Update(List<MayhemGetUserStatsData> stats)
        {
            // An empty list leaves every field and the downloaded flag unchanged.
            for (int i = 0; i < stats.Count; ++i)
            {
                _hasStatsDownloadedOnce = true;
                MayhemGetUserStatsData s = stats[i];
                Update((StatsType)s.StatTypeId, s.Value, s.StringValue);
            }
        }

        public void Update(StatsType statsType, int value, string stringValue)
        {
        	switch (statsType)
            {
                case StatsType.statTotalGames:
                    GameTotalValue = value;
                    break;
                case StatsType.statDraws:
                    GameDrawValue = value;
                    break;
                case StatsType.statBingos:
                    GameBingoValue = value;
                    break;
                case StatsType.statHighWord:
                    // Only the text before the first colon is kept as the word, so "QUIZ:42" gives
                    // "QUIZ"; with no colon the word is cleared. The score comes from value, not
                    // from the string, and stringValue must not be null for this case.
                    int index = stringValue.IndexOf(':');
                    if (index != -1)
                    {
                        BestWord = stringValue.Substring(0, index);
                    }
                    else
                    {
                        BestWord = String.Empty;
                    }
                    BestWordScoreValue = value;
                    break;
                case StatsType.statHighGame:
                    HighestGameScoreValue = value;
                    break;
                case StatsType.statWins:
                    GameWonValue = value;
                    break;
                case StatsType.statLosses:
                    GameLostValue = value;
                    break;
                case StatsType.statEloRanking:
                    RankingValue = value;
                    break;
                case StatsType.statAverageGameScore:
                    AverageGameScoreValue = (int)value;
                    break;
                case StatsType.statAverageWordScore:
                    AverageWordScoreValue = (int)value;
                    break;
            }
            // Stamped on every call, including ids that match no case.
            SetLastUpdate(DateTime.Now);
        }

        public bool HasUpdatedOnce
        {
            get { return _hasStatsDownloadedOnce; }
        }

        /// <summary>
        /// Copies every stat field, BestWord and the downloaded flag, but not LastUpdate, so the
        /// target keeps its own timestamp.
        /// </summary>
        private void Copy(MayhemUserStats stats)
        {
            RankingValue = stats.RankingValue;
            GameTotalValue = stats.GameTotalValue;
            GameDrawValue = stats.GameDrawValue;
            GameBingoValue = stats.GameBingoValue;
            GameWonValue = stats.GameWonValue;
            GameLostValue = stats.GameLostValue;
            HighestGameScoreValue = stats.HighestGameScoreValue;
            BestWordScoreValue = stats.BestWordScoreValue;
            AverageGameScoreValue = stats.AverageGameScoreValue;
            AverageWordScoreValue = stats.AverageWordScoreValue;
            BestWord = stats.BestWord;
            _hasStatsDownloadedOnce = stats._hasStatsDownloadedOnce;
        }

        /// <summary>
        /// Counts are summed, the best word and highest game take the maximum, and the flag is set
        /// if any input has it. RankingValue is never touched, so it stays at the default. An empty
        /// list returns a fresh default instance.
        /// </summary>
        public static MayhemUserStats MergeStats(List<MayhemUserStats> statsList)
        {
            MayhemUserStats mergedStats = new MayhemUserStats();
            for (int i = 0; i < statsList.Count; ++i)
            {
                MayhemUserStats stats = statsList[i];
                mergedStats.GameTotalValue += stats.GameTotalValue;
                mergedStats.GameDrawValue += stats.GameDrawValue;
                mergedStats.GameBingoValue += stats.GameBingoValue;
                mergedStats.GameWonValue += stats.GameWonValue;
                mergedStats.GameLostValue += stats.GameLostValue;
                // The comparison is strict, so on equal best scores the word from the earlier list
                // item is kept.
                if (stats.BestWordScoreValue > mergedStats.BestWordScoreValue)
                {
                    mergedStats.BestWordScoreValue = stats.BestWordScoreValue;
                    mergedStats.BestWord = String.Copy(stats.BestWord);
                }

                mergedStats.HighestGameScoreValue =
                    stats.HighestGameScoreValue > mergedStats.HighestGameScoreValue
                        ? stats.HighestGameScoreValue
                        : mergedStats.HighestGameScoreValue;

                // Each average is divided by the count before it is added, and the division
                // truncates per entry: averages 5 and 6 over two items give 5/2 + 6/2 = 2 + 3 = 5,
                // not 5.5.
                mergedStats.AverageGameScoreValue += (int)(stats.AverageGameScoreValue)/statsList.Count;
                mergedStats.AverageWordScoreValue += (int)(stats.AverageWordScoreValue)/statsList.Count;
                mergedStats._hasStatsDownloadedOnce = stats._hasStatsDownloadedOnce ? true : mergedStats._hasStatsDownloadedOnce;

                // Keeps the latest LastUpdate among the inputs; the private setter can be assigned
                // here because the code is inside the class.
                mergedStats.LastUpdate =
                    mergedStats.LastUpdate > stats.LastUpdate
                        ? mergedStats.LastUpdate
                        : stats.LastUpdate;
            }

            return mergedStats;
        }
    }
}
