/*
 * Plain mutable holder for every player statistic that StatisticsManager loads, updates and saves.
 * The zero and empty defaults stand for a player with no history.
 */
using System.IO;

namespace Stats
{
    public class StatisticData
    {
        // Properties

        public int WinsCount = 0;
        public int DrawsCount = 0;
        public int LossesCount = 0;
        public int BingosCount = 0;
        public int AverageWordScore = 0;
        public int WordsPlayedCount = 0;
        public int BestWordScore = 0;
        public string BestWordString = string.Empty;
        public int AverageGameScore = 0;
        public int BestGameScore = 0;
        public int BestTurnScore = 0;

        // Methods

        protected virtual void Serialize(ref Stream pOutput)
        {}

        /// <summary>
        /// Both hooks are empty virtual methods that subclasses may override.
        /// </summary>
        protected virtual void Deserialize(Stream pInput)
        {}
    }
}
