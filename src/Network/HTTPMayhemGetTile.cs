/*
 * Holds one tile's id, letter and score, all as strings, with a copy constructor and an
 * HTTPGameData wrapper.
 */
namespace Network
{
    public class MayhemTileData
    {
        public string ID = string.Empty;
        public string Letter = string.Empty;
        public string Score = string.Empty;

        public MayhemTileData()
        {

        }

        public MayhemTileData(MayhemTileData copy)
        {
            ID = copy.ID;
            Letter = copy.Letter;
            Score = copy.Score;
        }
    }

    public class HTTPMayhemTileData : HTTPGameData
    {
        public MayhemTileData Tile = new MayhemTileData();
    }
}
