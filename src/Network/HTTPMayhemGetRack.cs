/*
 * Holds a rack's tile ids as one string, with a copy constructor and an HTTPGameData wrapper.
 */
namespace Network
{
    public class MayhemMatchRackData
    {
        public string TilesIds = string.Empty;

        public MayhemMatchRackData()
        {

        }

        public MayhemMatchRackData(MayhemMatchRackData copy)
        {
            TilesIds = copy.TilesIds;
        }
    }

    public class HTTPMayhemMatchRackData : HTTPGameData
    {
        public MayhemMatchRackData Rack = new MayhemMatchRackData();
    }
}
