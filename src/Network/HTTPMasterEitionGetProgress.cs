/*
 * Holds a user's progress values (lives, time until the next life, cash, world and level) and
 * wraps them in an HTTPGameData subclass so an HTTP result can carry them.
 */
namespace Network
{
    public class MasterEditionProgressData
    {
        public string UserId = string.Empty;
        public string HLA_World = string.Empty;
        public string HLA_Level = string.Empty;
        public int LivesRemaining;
        public int TimeUntilLifeGeneration;
        public int ScrabbleCash;

        public MasterEditionProgressData()
        {
        }

        /// <summary>
        /// Copies all six fields; strings are immutable, so sharing their references still leaves
        /// the copy independent of the source.
        /// </summary>
        public MasterEditionProgressData(MasterEditionProgressData copy)
        {
            UserId = copy.UserId;
            LivesRemaining = copy.LivesRemaining;
            TimeUntilLifeGeneration = copy.TimeUntilLifeGeneration;
            HLA_World = copy.HLA_World;
            HLA_Level = copy.HLA_Level;
            ScrabbleCash = copy.ScrabbleCash;
        }
    }

    public class HTTMasterEditionProgressData : HTTPGameData
    {
        public MasterEditionProgressData Data = new MasterEditionProgressData();
    }


}
