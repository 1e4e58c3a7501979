/*
 * Combines a player's stored data with the rack they hold and exposes both through IPlayerProxy;
 * points and the score modifier change only through an IPlayerScoreSetter, whose value is written
 * into the PlayerData.
 */
using Elements;

namespace Engine
{

	public class Player : IPlayerProxy {
		public Player(PlayerType playerType, string playerId) {
			_playerData = new PlayerData(playerType, playerId);
			_rack = new Rack();
		}

		public PlayerType PlayerType {
			get { return _playerData.playerType; }
		}

		public bool IsRemote {
			get { return (PlayerType == Engine.PlayerType.playerTypeRemote); }
		}

		public bool IsLocal {
			get { return (PlayerType == Engine.PlayerType.playerTypeLocal); }
		}

		public bool IsAI {
			get { return (PlayerType.IsAI()); }
		}

		public string PlayerId {
			get { return _playerData.PlayerId; }
			set { _playerData.PlayerId = value; }
		}

		public int Points {
			get { return _playerData.Points; }
		}

		/// <summary>
		/// A null setter is ignored and the points stay as they were.
		/// </summary>
		public void SetPoints(IPlayerScoreSetter setter) {
			if (setter != null) {
				_playerData.Points = setter.GetValueToSet();
			}
		}
		
		public int ScoreModifier {
			get { return _playerData.ScoreModifier; }
		}

		public void SetScoreModifier(IPlayerScoreSetter setter) {
			if (setter != null) {
				_playerData.ScoreModifier = setter.GetValueToSet();
			}
		}

		public bool HasForfeited {
			get { return _playerData.HasForfeited; }
			set { _playerData.HasForfeited = value; }
		}

		public Rack Rack {
			get { return _rack; }
		}

		/// <summary>
		/// The same Rack object as Rack, seen through its proxy interface.
		/// </summary>
		public IRackProxy RackAsProxy {
			get { return _rack; }
		}

		private PlayerData _playerData;
		private Rack _rack;
	}

}
