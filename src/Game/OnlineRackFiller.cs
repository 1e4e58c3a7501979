using System;
using System.Collections.Generic;
using Elements;
using Engine;
using cyteria.bellevo.framework;
using Network;

namespace Game{
	public class OnlineRackFiller : IRackFiller
	{
		
		public OnlineRackFiller ()
		{
			
		}
		
		#region IRackFiller implementation

		/// This function is very important from the flow point of view.
		/// It read the previously cached tiles in a Mayhem Match Rack object instance and pick those tiles for local user
		/// An then adding them to the rack. This must be called per turn to ensure tiles sync between local App versus Server
		/// Pre-condition: A Match in progress and Rack Cached for a match (and the native DB rack)
		/// Post-condition: Two rack sync tiles (Rack List and Bag List). You can check both RackManager and Bag
		public virtual int FillRack (string playerId, MatchData matchData)
		{
			// Returns how many tiles were added to the player's rack.
			EngineAPI engine = Singleton<EngineAPI>.Instance;
			
			IPlayerProxy currentPlayer = engine.GetPlayer( playerId );

			List<int> tilesIdsVector = new List<int>();
			
			
			// The full rack size is fixed at 7. For example, a rack holding 4 tiles needs 3 more.
			int rackSize    = 7;
			
			int loopsize = rackSize - currentPlayer.RackAsProxy.Size;
			
			//NET_PLAY. Get rack tiles id values. if rack size is greater than zero and there is one remote turn, fill rack with zero tiles.
			if (currentPlayer.PlayerType == PlayerType.playerTypeRemote) {//This normally does not happen.
				
				for( int ii = 0; ii < loopsize && ii < engine.TilesLeft; ii++ ) {
					tilesIdsVector.Add(0);//value 0 means no tile in slot.
				}
			}
			//local can pick tiles only when
			//1.Rack has not reached 7 tiles
			//2.Bag still has tiles
			else if ( loopsize > 0 && engine.TilesLeft > 0){
				
				
				ScrabbleMatch currentScrabbleMatch = Singleton<MatchSessionManager>.Instance.CurrentMatch;
				
				// Assumes the current match is an OnlineMatch. A different type would make
				// onlineMatch null, and the next line would throw.
				OnlineMatch onlineMatch = currentScrabbleMatch as OnlineMatch;

				MayhemMatch mayhemMatch = onlineMatch.MayhemMatch;
				
				MayhemMatchRackData cachedRack = mayhemMatch.CachedRack;
				
				if( cachedRack != null ) {
					
					IPlayerProxy localPlayer = engine.GetPlayer( engine.CurrentLocalPlayerId );
					
					if( !String.IsNullOrEmpty( cachedRack.TilesIds ) ) {
						
						// Ids that are empty or cannot be parsed are skipped. Ids already in the
						// local rack are skipped so the same tile is not added twice.
						string[] ids = cachedRack.TilesIds.Split (new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
						
						for( int ii = 0; ii < ids.Length; ii++ ) {
							
							int tileId = -1;
							
							if( !Int32.TryParse( ids[ii], out tileId ) ) {
								continue;
							}
							
							
							bool isTileInRack = localPlayer.RackAsProxy.IsTileInRack(tileId);
							
							if( !isTileInRack ) {
								//NET_PLAY
								tilesIdsVector.Add( tileId );
							}
						}
					}
				}
				else {
					// With no cached rack, no tiles are taken and a match update error is raised
					// instead.
					Singleton<NetworkErrorsSignals>.Instance.NetworkMayhemMatchUpdateNetworkError.Post();
				}
			}
			
			
			//check for exchange
			bool isExchangeMove = false;
			
			Move lastMove = ScrabblePlayerHelper.GetLastMove();
			
			// After an exchange the tiles were already taken out of the bag, so SyncRack must not
			// pop the bag again.
			if(lastMove != null && lastMove.Type == MoveType.exchange){
				isExchangeMove = true;
			}
			
			// The current player from matchData is filled, not the playerId argument.
			int tilesTaken = SyncRack( tilesIdsVector, matchData.CurrentPlayerId, matchData, isExchangeMove );
			
			
			return tilesTaken;
		}
		
		/// <summary>
		/// Fills the racks at match load, one per player index, in the order
		/// matchData.GetPlayerByIndex uses. The bag is popped once for each tile added.
		/// </summary>
		public virtual void FillAllRacks (int playerCount, MatchData matchData)
		{
			int count = playerCount;

			ScrabbleMatch currentScrabbleMatch = Singleton<MatchSessionManager>.Instance.CurrentMatch;
			
			OnlineMatch onlineMatch = (OnlineMatch)currentScrabbleMatch;
			
			MayhemMatch  mayhemMatch = onlineMatch.MayhemMatch;
			
			
			List<List<int>> tilesIdsList = new List<List<int>> ();
			
			for(int ii = 0 ; ii < count ; ii++){
				
				List<int> tilesIdsVector = CreateUserTileVector( mayhemMatch, ii );
				
				tilesIdsList.Add( tilesIdsVector );
			}
			
			
			int jj = 0;
			
			foreach (List<int> item in tilesIdsList) {
				
				SyncRack( item, matchData.GetPlayerByIndex(jj).PlayerId, matchData, false );
				
				
				jj++;
			}
			
			tilesIdsList.Clear();
		}
		#endregion
		
		
		
		#region PRIVATE METHODS

		///Read the match and extract the vector of tiles id of a member based in its index number.
		private List<int> CreateUserTileVector( MayhemMatch match, int userIndex)
		{
			
			// Only the local player's tile ids are known. Other players get rackSize placeholder
			// ids of 0.
			bool isLocalPlayer = (Singleton<EngineAPI>.Instance.GetPlayerByIndex( userIndex ).PlayerType == PlayerType.playerTypeLocal);
			
			List<int> tileIdsVector = new List<int>();

			int rackSize = 7;

			string[] strTileIds = null;

			if( isLocalPlayer ) {

				strTileIds = match.LocalUserRack.TilesIds.Split (new char[]{ ',' }, StringSplitOptions.RemoveEmptyEntries);
				
				// For the local player, the number of cached ids decides the rack size.
				rackSize = strTileIds.Length;
			}
			else {
				//we do not know the id - no information provided
				if(userIndex < match.MatchData.Users.Count){
					// Falls back to 7 when the index is beyond the server's user list.
					rackSize = match.MatchData.Users[userIndex].RackSize;
				}
			}


			for (int ii = 0; ii < rackSize; ii++) {
				
				int tileId = 0;
				
				if( isLocalPlayer && !String.IsNullOrEmpty( strTileIds[ii] ) ) {
					
					// An id that does not parse stays 0.
					Int32.TryParse( strTileIds[ii], out tileId );
				}
				
				tileIdsVector.Add( tileId );
			}


			return tileIdsVector;
		}

		
		///This function is called once rack tiles ids for a given player have been gotten - for local and remote players
		///Normally the number of tiles added are 7.
		private int SyncRack( List<int> rackTileIds, string playerId, MatchData matchData, bool isItExchange)
		{
			
			Player player = matchData.GetPlayer (playerId);
			
			
			Rack rack = player.Rack;
			
			Bag bag = matchData.Bag;
			
			if( rack == null || bag == null ){
				return 0;
			}
			
			
			int addedTiles = 0;
			
			
			// Tile ids the pool does not recognise are skipped without being counted or taking
			// from the bag.
			foreach (int tileId in rackTileIds) {
				
				Tile tile = matchData.TilePool.GetTile( tileId );
				
				if(tile!=null){
					
					rack.AddTile( matchData.TilePool.GetTile( tileId ) );
					
					if(isItExchange == false){
						// Takes one tile off the bag for each tile added, so the bag count stays
						// in step with the server.
						bag.PopLastTileFromBag();
					}
					
					addedTiles++;
				}
			}
			return addedTiles;
		}
		
		#endregion
	}
}
