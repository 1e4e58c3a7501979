/*
 * Holds a list of tiles and an HTTPGameData wrapper for it.
 */
using System.Collections.Generic;

namespace Network
{
    public class MayhemMatchTilesData
    {
        public List<MayhemTileData> List { get; private set; }

        public MayhemMatchTilesData()
        {
            List = new List<MayhemTileData>();
        }

        public MayhemMatchTilesData(MayhemMatchTilesData copy)
        {
            List = new List<MayhemTileData>();

            // Builds a new list and clones each tile, so edits to either list or its tiles stay
            // separate.
            copy.List.ForEach((tileData) => List.Add(new MayhemTileData(tileData)));
        }
    }


    public class HTTPMayhemMatchTilesData : HTTPGameData
    {
        public MayhemMatchTilesData Tiles = new MayhemMatchTilesData();
    }
}
