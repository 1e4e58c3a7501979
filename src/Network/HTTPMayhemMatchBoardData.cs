/*
 * Holds a match's board settings and state, such as mode, speed, dictionary and the current turn's
 * user, with an HTTPGameData wrapper. Both the copy constructor and CopyFrom route through Copy,
 * which overwrites all eight fields.
 */
namespace Network
{
    public class MayhemMatchBoardData
    {
        public int BagSize;
        public string Mode = string.Empty;
        public string Speed = string.Empty;
        public string Dictionary = string.Empty;
        public string MatchEnding = string.Empty;
        public string DeleteAvailability = string.Empty;
        public string CurrentTurnUserId = string.Empty;
        /// <summary>
        /// Held as a string, not a number, so any arithmetic on it needs parsing first.
        /// </summary>
        public string ScorelessPlayCount = string.Empty;

        public MayhemMatchBoardData()
        {

        }

        public MayhemMatchBoardData( MayhemMatchBoardData copy )
        {
            Copy( copy );
        }

        /// <summary>
        /// Skips the copy when passed itself and returns this, so calls can be chained; a null
        /// argument throws inside Copy.
        /// </summary>
        public MayhemMatchBoardData CopyFrom(MayhemMatchBoardData copy)
        {
            if ( this != copy )
            {
                Copy(copy);
            }
            return this;
        }

        /// <summary>
        /// Overwrites every field in place and keeps this object's identity, unlike the
        /// constructor, which creates a new object.
        /// </summary>
        public void Copy( MayhemMatchBoardData copy )
        {
            Mode = copy.Mode;
            Speed = copy.Speed;
            Dictionary = copy.Dictionary;
            MatchEnding = copy.MatchEnding;
            DeleteAvailability = copy.DeleteAvailability;
            CurrentTurnUserId = copy.CurrentTurnUserId;
            ScorelessPlayCount = copy.ScorelessPlayCount;
            BagSize = copy.BagSize;
        }
    }

    public class HTTPMayhemMatchBoardData : HTTPGameData
    {
        public MayhemMatchBoardData Board = new MayhemMatchBoardData();
    }
}
