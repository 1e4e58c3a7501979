using cyteria.bellevo.framework;
using Elements;
using Game;
using Utils;

namespace Engine
{
    /// <summary>
    /// If running offline - a free rack can be filled without Online connection. 
    /// Local rack filler provides tile for rack (ex. custom racking if we are on master editon.)
    /// </summary>
	public class LocalRackFiller : IRackFiller
	{
		public LocalRackFiller()
		{
		}
		
        /// <summary>
        /// Draws tiles only from the bag (useCustomRack is false) and returns how many were added,
        /// which may be fewer than the empty slots.
        /// </summary>
        public int FillRack(string playerId, MatchData matchData)
        {
            EngineAPI engineAPI = Singleton<EngineAPI>.Instance;

            // Rack size is 7 unless a master edition level sets RackSize; a level value of 0 gives
            // no empty slots.
            int rackSize = 7;
            if (engineAPI.Match.MatchMode == MatchMode.gameModeMasterEdition)
            {
                engineAPI.Match.LevelInfo.GetParam<int>(LevelLoader.RACK_SIZE, ref rackSize);
            }

            Rack playersRack = matchData.GetPlayer(playerId).Rack;

            // Negative when the rack already holds more than rackSize tiles, and then the loop
            // draws nothing.
            int numEmptySlots = rackSize - playersRack.Size;      //how many empty slots do we have?
            int iter = 0;

            //Just in case we only have some tiles in the bag, check for the bag being empty and do nothing if it has run out
            for (; iter < numEmptySlots && CheckBagCondition(matchData); ++iter)
            {
                //draw a random tile in the bag and put it in the rack
                DrawTile(playersRack, playerId, matchData, false);
            }

            return iter;
        }

		/// <summary>
		/// In master edition the level can clear racks first and turn the AI opponent off, in which
		/// case only local players' racks are filled.
		/// </summary>
		public void FillAllRacks(int playerCount, MatchData matchData)
		{
			EngineAPI eAPI = Singleton<EngineAPI>.Instance;

            int rackSize = 7;
            bool clearBeforeFilling = false;
            bool AIOpponent = true;
			if(eAPI.Match.MatchMode == MatchMode.gameModeMasterEdition)
			{
                eAPI.Match.LevelInfo.GetParam<int>(LevelLoader.RACK_SIZE, ref rackSize);
                eAPI.Match.LevelInfo.GetParam<bool>(LevelLoader.RACK_CLEAR, ref clearBeforeFilling);
                eAPI.Match.LevelInfo.GetParam<bool>(LevelLoader.AI_OPPONENT, ref AIOpponent);
			}
			for(int i = 0; i < playerCount; ++i)
			{
				Player player = matchData.GetPlayerByIndex(i);
				Rack playersRack = player.Rack;

				//are we clearing the rack?
				if (clearBeforeFilling)
				{
					playersRack.Clear();
				}

				if(AIOpponent || (player.PlayerType == PlayerType.playerTypeLocal))
				{
					int numEmptySlots = rackSize - playersRack.Size;	//how many empty slots do we have?
					
					//Just in case we only have some tiles in the bag, check for the bag being empty and do nothing if it has run out
					for(int j = 0; (j < numEmptySlots) && CheckBagCondition(matchData); ++j)
					{
						//draw a random tile in the bag and put it in the rack
						DrawTile(playersRack, player.PlayerId, matchData);
					}
				}
			}
		}

        /// <summary>
        /// Small check to see if the bag is empty
        /// </summary>
        /// <param name="matchData"></param>
        /// <returns></returns>
        private bool CheckBagCondition(MatchData matchData)
        {
            EngineAPI engineAPI = Singleton<EngineAPI>.Instance;
            // With BagContentRepeats on, an empty bag in master edition is refilled and drawing
            // goes on; otherwise drawing stops.
            if (matchData.Bag.Size == 0)
            {
                //not mandatory for master definitions
                bool retval = false;
                if(engineAPI.Match.MatchMode == MatchMode.gameModeMasterEdition && engineAPI.Match.LevelInfo.GetParam<bool>(LevelLoader.BAG_CONTENT_REPEATS, ref retval) && retval)
                {
                    engineAPI.Match.AddTilesToBag();
                    return true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Draws a tile into the rack, from the custom tile pool when one applies, otherwise from the bag
        /// </summary>
        /// <param name="playerRack"></param>
        /// <param name="playerId"></param>
        /// <param name="matchData"></param>
        /// <param name="useCustomRack"></param>
        private void DrawTile(Rack playerRack, string playerId, MatchData matchData, bool useCustomRack = true)
        {
            EngineAPI engineAPI = Singleton<EngineAPI>.Instance;

            bool useCustomDraw = false;

            Tile tile = null;

            if (useCustomRack)
            {
                // custom rack's only allowed for master edition defined matches
                if (engineAPI.MatchMode == MatchMode.gameModeMasterEdition)
                {
                    if (matchData.GetPlayer(playerId).PlayerType == PlayerType.playerTypeLocal)
                    {
                        useCustomDraw = (engineAPI.Match.TilePoolForPlayerRacks != null && engineAPI.Match.TilePoolForPlayerRacks.HasTiles);
                    }
                    else
                    {
                        useCustomDraw = engineAPI.Match.TilePoolForAiRacks != null && engineAPI.Match.TilePoolForAiRacks.HasTiles;     
                    }
                }

                if (useCustomDraw)
                {
                    if (matchData.GetPlayer(playerId).PlayerType == PlayerType.playerTypeLocal)
                    {
                        tile = engineAPI.Match.TilePoolForPlayerRacks.Tile;
                    }
                    else
                    {
                        tile = engineAPI.Match.TilePoolForAiRacks.Tile; 
                    }
                }
            }

            if (tile == null)
            {
                tile = matchData.Bag.DrawRandomTile();
            }

            // The bag may return null, in which case the rack stays the same and the loop counter
            // still moves on.
            if (tile != null)
            {
                playerRack.AddTile(tile);
            }

        }
	}
}
