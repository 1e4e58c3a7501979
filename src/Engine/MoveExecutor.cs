/*
 * Applies a move to the match: it sets the next player, then dispatches on the move type to update
 * board, racks, bag and scores. With isLoading true, played tiles come out of the bag instead of a
 * rack, forfeited racks are not returned to the bag and the turn is advanced through
 * IncreaseCurrentPlayer. Otherwise the turn is not advanced here; an EngineSignals completion
 * signal is posted instead.
 */
using System.Collections.Generic;

using cyteria.bellevo.framework;
using Utils;
using Elements;

namespace Engine
{

	public class MoveExecutor : ILoggable {

		private MatchData _matchData;
		private TilePool _tilePool;

		public MoveExecutor(MatchData matchData, TilePool tilePool) {
			_matchData = matchData;
			_tilePool = tilePool;
		}

		public void ExecuteMove(Move move, bool isLoading) {
			if(this.IsLogEnabled() && !isLoading) {
				this.Log("NET_PLAY. ExecuteMove(" + move.ToString() + ". " + isLoading + ". move.Type=" + move.Type, LoggingCategory.NetworkPlay);
				
				if(string.IsNullOrEmpty(move.NextPlayerId))
					this.LogError("Next player Id string is empty.");
			}

			// Set before the type-specific step for every type, including unknown types that only
			// log an error.
			_matchData.SetNextPlayerId(move.NextPlayerId);
			switch (move.Type) {
			// firstType is handled as a pass.
			case MoveType.firstType:
				ExecutePass(isLoading);
				break;
			case MoveType.exchange:
				ExecuteExchange(move, isLoading);
				break;
			case MoveType.play:
				ExecutePlay(move, isLoading);
				break;
			case MoveType.forfeit:
				ExecuteForfeit(move, isLoading, false);
				break;
			case MoveType.nudge:
				ExecuteNudge(move, isLoading);
				break;
			case MoveType.nudge_forfeit:
				ExecuteForfeit(move, isLoading, true);
				break;
			default:
				if(this.IsLogEnabled())
					this.LogError("MoveExecutor: trying to execute non-implemented move type.");
				break;
			}
		}
		
		private void ExecutePass(bool isLoading) {
			if (isLoading) {
				_matchData.IncreaseCurrentPlayer();
			} else {
				Singleton<EngineSignals>.Instance.PassMoveCompleted.Post();
			}
		}

		/// <summary>
		/// For a remote player no tiles are exchanged here; for others the tile ids in the play
		/// data are resolved through the tile pool and passed to MatchData.ExchangeTiles.
		/// </summary>
		private void ExecuteExchange(Move move, bool isLoading) {
			if (isLoading) {
				_matchData.IncreaseCurrentPlayer();
			} else {
				Player player = _matchData.GetPlayer(move.PlayerId);
				if (player.PlayerType != PlayerType.playerTypeRemote) {
					var exchangedTiles = new List<Tile>();
					foreach(var playData in move.PlayDataList)
						exchangedTiles.Add(_tilePool.GetTile(playData.TileId));
					_matchData.ExchangeTiles(move.PlayerId, exchangedTiles);
				}
				Singleton<EngineSignals>.Instance.ExchangeTileMoveCompleted.Post();
			}
		}

		/// <summary>
		/// Returns without scoring or advancing the turn when the player is unknown; tiles missing
		/// from the pool are skipped, yet the full move score is still added.
		/// </summary>
		private void ExecutePlay(Move move, bool isLoading) {
			if(this.IsLogEnabled() && !isLoading)
				this.Log("NET_PLAY. ExecutePlay(" + move.ToString() + ". " + isLoading, LoggingCategory.NetworkPlay);

			Board board = _matchData.Board;
			Player movePlayer = _matchData.GetPlayer(move.PlayerId);
			if(movePlayer == null) {
				if(this.IsLogEnabled())
					this.LogError("ExecutePlay. movePlayer=null. move.PlayerId=" + move.PlayerId);
				return;
			}
			
			Rack rack = movePlayer.Rack;
			PlayData currentPlayData = null;
			var newWordList = new List<PlayData>();
			foreach (PlayData playData in move.PlayDataList) {
				currentPlayData = playData;
				Tile tile = _tilePool.GetTile(currentPlayData.TileId);
				if(tile == null) {
					if(this.IsLogEnabled())
						this.LogError("ExecutePlay. tile=null");
					continue;
				}
				if (tile.IsJoker) {
					tile.Letter = currentPlayData.Letter;
				}
				// Point takes the column first and then the row.
				board.SetTileOnBoard(tile, new Point(currentPlayData.Column, currentPlayData.Row));

				if (isLoading == false) {				
					if (movePlayer.PlayerType != PlayerType.playerTypeRemote) {
						rack.RemoveTile(_tilePool.GetTile(currentPlayData.TileId));
					} else {
						// For a remote player the first rack slot is removed for each placed tile,
						// instead of the tile matching the id.
						rack.RemoveTileAt(0);
					}
				} else {
					Bag bag = _matchData.Bag;
					bag.RemoveTile(tile.Id);
				}
				newWordList.Add(new PlayData(currentPlayData, false));
			}
			_matchData.SetPlayerPoints(movePlayer, movePlayer.Points + move.GetMoveScore());

			if (isLoading) {
				_matchData.IncreaseCurrentPlayer();
			} else {
				Singleton<EngineSignals>.Instance.PlayMoveCompleted.Post();
			}
		}

		/// <summary>
		/// Marks the player as forfeited. When not loading and the player is not the current local
		/// player, every rack tile goes back to the bag; the posted signal says whether the
		/// forfeiting player had the turn.
		/// </summary>
		private void ExecuteForfeit(Move move, bool isLoading, bool isNudge) {
			string movePlayerId = move.PlayerId;
			Player movePlayer = _matchData.GetPlayer(movePlayerId);
			movePlayer.HasForfeited = true;

			bool movePlayerIsCurrentPlayer = (movePlayerId == _matchData.CurrentPlayerId);
			bool movePlayerIsCurrentLocalPlayer = (movePlayerId == _matchData.CurrentLocalPlayerId);
			
			if (isLoading) {
				if (movePlayerIsCurrentPlayer) {
					_matchData.IncreaseCurrentPlayer();
				}
			} else {
				if (movePlayerIsCurrentLocalPlayer == false) {
					Rack rack = movePlayer.Rack;
					Bag bag = _matchData.Bag;

					// The size is read before the loop because each RemoveTile changes rack.Size;
					// position 0 is read on every pass.
					int rackSize = rack.Size;
					for (int i = 0; i < rackSize; ++i) {
						Tile tile = rack.GetTileAtPosition(0);
						rack.RemoveTile(tile);
						bag.AddTile(tile);
					}
				}

				if (isNudge) {
					Singleton<EngineSignals>.Instance.NudgeForfeitCompleted.Post(movePlayerIsCurrentPlayer);
				} else {
					Singleton<EngineSignals>.Instance.ResignMoveCompleted.Post(movePlayerIsCurrentPlayer);
				}
			}
		}

		private void ExecuteNudge(Move move, bool isLoading) {
			if (isLoading == false) {
				Singleton<EngineSignals>.Instance.NudgeMoveCompleted.Post();
			}
		}
	}

}
