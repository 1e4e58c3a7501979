/*
 * Holds a user's overall statistics and a list of per-level results, wrapped in an HTTPGameData
 * subclass for transport. The copy constructor builds a fresh Levels list and copies each entry
 * with Level's own copy constructor, so the whole graph is independent of the source.
 */
using System.Collections.Generic;

namespace Network
{
    public class MasterEditionUserStatisticsData
    {
        public string UserId = string.Empty;
        public string BestWord = string.Empty;

        /// <summary>
        /// Starts as an empty list rather than null, so callers can add to it or iterate it
        /// straight away.
        /// </summary>
        public List<Level> Levels = new List<Level>();

        public int TimePerPlay;
        public int TotalWins;
        public int TotalLoses;
        public int TotalStars;
        public int BestWordValue;

        public MasterEditionUserStatisticsData()
        {
        }

        public MasterEditionUserStatisticsData(MasterEditionUserStatisticsData copy)
        {
            UserId = copy.UserId;
            TimePerPlay = copy.TimePerPlay;
            TotalWins = copy.TotalWins;
            TotalLoses = copy.TotalLoses;
            TotalStars = copy.TotalStars;
            BestWordValue = copy.BestWordValue;
            BestWord = copy.BestWord;

            // Each level is cloned, not shared; editing a level in the copy leaves the source's
            // level unchanged. The source and its Levels list must be non-null.
            copy.Levels.ForEach((level) => Levels.Add(new MasterEditionUserStatisticsData.Level(level)));
        }

        public class Level
        {
            public string WorldId = string.Empty;
            public string LevelId = string.Empty;
            public int Score;
            public int Stars;

            public Level()
            {
            }

            public Level(Level copy)
            {
                WorldId = copy.WorldId;
                LevelId = copy.LevelId;
                Score = copy.Score;
                Stars = copy.Stars;
            }
        }
    }

    public class HTTMasterEditionUserStatisticsData : HTTPGameData
    {
        public MasterEditionUserStatisticsData Data = new MasterEditionUserStatisticsData();
    }
}
