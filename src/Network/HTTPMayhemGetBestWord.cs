/*
 * Carries a best word, its score, an id and a dictionary name as an HTTPGameData result.
 */
namespace Network
{
    public class HTTPMayhemGetBestWord : HTTPGameData
    {
        public string BestWord;
        public int Score;
        public string MayhemID;
        public string Dictionary;

        public HTTPMayhemGetBestWord()
        {

        }

        /// <summary>
        /// The string fields start as null, and string.Copy throws on null, so the source must have
        /// all three set.
        /// </summary>
        public HTTPMayhemGetBestWord(HTTPMayhemGetBestWord copy)
        {
            BestWord = string.Copy(copy.BestWord);
            Score = copy.Score;
            MayhemID = string.Copy(copy.MayhemID);
            Dictionary = string.Copy(copy.Dictionary);
        }
    }
}
