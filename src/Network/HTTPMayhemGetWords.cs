/*
 * Holds a word list as one string inside an HTTPGameData wrapper.
 */
namespace Network
{
    public class MayhemGameWordsData
    {
        public string Words = string.Empty;
    }

    public class HTTPMayhemGameWordsData : HTTPGameData
    {
        public MayhemGameWordsData Dictionary = new MayhemGameWordsData();
    }
}
