/*
 * Plain holder for a player's type, id, points, forfeit flag and score modifier; the type is fixed
 * at construction, while the other fields can change through their setters.
 */
namespace Engine
{

	public class PlayerData {
		public PlayerData(PlayerType playerType, string playerId) {
			_playerType = playerType;
			_playerId = playerId;
			_points = 0;
			_forfeited = false;
			_scoreModifier = 0;
		}

		public PlayerData(PlayerData data) {
            _playerType = data.playerType;
            // string.Copy makes a separate string instance, and a null id stays null.
            _playerId = (data._playerId != null ? string.Copy(data._playerId) : null);
            _points = data._points;
            _forfeited = data._forfeited;
            _scoreModifier = data._scoreModifier;
        }

		public PlayerType playerType {
			get { return _playerType; }
		}

		public string PlayerId {
			get { return _playerId; }
			set { _playerId = value; }
		}

		public int Points {
			get { return _points; }
			set { _points = value; }
		}

		public bool HasForfeited {
			get { return _forfeited; }
			set { _forfeited = value; }
		}

		public int ScoreModifier {
			get { return _scoreModifier; }
			set { _scoreModifier = value; }
		}

		private PlayerType _playerType;
		private string _playerId;
		private int _points;
		private bool _forfeited;
		private int _scoreModifier;
	}

}
