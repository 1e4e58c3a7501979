/*
 * Records one turn: its id, type, acting and next player, the tiles placed as play data, the words
 * formed and the count of exchanged tiles. AddWord and AddPlayData store copies, and GetMoveScore
 * totals the word points, adds the bingo bonus when it applies and takes the larger of that and
 * ScoresOfMove.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Utils;
using Elements;

namespace Engine
{
	public class Move : IEnumerable<ScrabbleWord>, ILoggable {

		private Move() {}

		public Move(int moveId, MoveType moveType, string playerId, string nextPlayerId, int tilesExchangedCount) {
			_id = moveId;
			_moveType = moveType;
			_playerId = playerId;
			_nextPlayerId = nextPlayerId;
			_tilesExchangedCount = tilesExchangedCount;

			if(this.IsLogEnabled() && string.IsNullOrEmpty(playerId))
				this.LogError("Move ctor: playerId is empty!");
		}
		
		/// <summary>
		/// Builds new lists but adds the same PlayData and ScrabbleWord objects, so both moves
		/// share those elements.
		/// </summary>
		public Move(Move move) {
			_id = move._id;
			_moveType = move._moveType;
			_playerId = move._playerId;
			_nextPlayerId = move._nextPlayerId;
			_playDataList.AddRange(move._playDataList);
			_wordList.AddRange(move._wordList);
			_tilesExchangedCount = move._tilesExchangedCount;
			ScoresOfMove = move.ScoresOfMove;
		}

		public int ScoresOfMove { get; set; }
		
		/// <summary>
		/// Returns -1 when ids differ and -2 when types differ, whichever move is larger, so only
		/// the player-id step orders moves; zero means same id, type and player id.
		/// </summary>
		public int CompareTo(Move otherMove) {
			if (_id != otherMove._id) {
				return -1;
			}

			if (_moveType != otherMove._moveType) {
				return -2;
			}
			
			return _playerId.CompareTo(otherMove._playerId);
		}

		public int MoveId { 
			get { return _id; }
		}

		public MoveType Type { 
			get { return _moveType; }
		}

		public string PlayerId { 
			get { return _playerId; }
		}

		public string NextPlayerId {
			get { return _nextPlayerId; }
		}

		/// <summary>
		/// The copy is checked against the play data added so far, so only AddPlayData calls made
		/// earlier are seen by VerifyPlayData.
		/// </summary>
		public void AddWord(ScrabbleWord word) {
			var newWord = new ScrabbleWord(word);
			newWord.VerifyPlayData(_playDataList);
			_wordList.Add(newWord);
		}

		public ScrabbleWord PlayedWord {
			get { 
				if(this.IsLogEnabled() && PlayedWordCount == 0)
					this.LogError("Trying to get non-existent word from move");

				return _wordList.Count > 0
					? _wordList[0]
					: null; 
			}
		}

		public int PlayedWordCount {
			get { return _wordList.Count; }
		}

		/// <summary>
		/// Returns the live list, so words added through it skip the copy and check that AddWord
		/// makes.
		/// </summary>
		public List<ScrabbleWord> WordList {
			get { return _wordList; }
		}

		public IEnumerator<ScrabbleWord> GetEnumerator() {
			return _wordList.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public bool IsPlayedWordEmpty { 
			get { return _wordList.Count <= 0; }
		}

		public void AddPlayData(Elements.PlayData playData) {
			var newPlayData = new Elements.PlayData(playData, false);
			_playDataList.Add(newPlayData);
		}

		public IList<PlayData> PlayDataList {
			get { return _playDataList; }
		}

		public PlayData GetPlayDataAt(int index) {
			return _playDataList[index];
		}

		public int GetTilesExchangedCount() {
			return _tilesExchangedCount;
		}

		/// <summary>
		/// Example: words worth 20 and 5 give 25; for a bingo the bonus is added on top, and if
		/// ScoresOfMove is 40 the result is 40. A move whose words total zero gets no bonus.
		/// </summary>
		public int GetMoveScore() {
			int score = 0;
			foreach(var word in _wordList) {
				score = score + word.WordPoints;
			}
			if(score != 0 && IsBingo) {
				score = score + BonusDefines.BINGO_POINTS_BONUS;
			}

			return Math.Max(score, ScoresOfMove);
		}

		/// <summary>
		/// True only for a play that places exactly BINGO_PLAYING_TILES_COUNT tiles.
		/// </summary>
		public bool IsBingo {
			get { return _moveType == MoveType.play && PlayDataList.Count == BonusDefines.BINGO_PLAYING_TILES_COUNT; }
		}

		public override string ToString() {
			string description = "Engine.Move[" + _moveType.ToString() + "|" + PlayerId + "]: '";
			for (int i = 0; i < _playDataList.Count; i++) {
				description += _playDataList[i].Letter.ToString();
			}
			description += "'. ";
			foreach (var word in _wordList) {
				var playDatas = word.PlayData;
				description += "; ";
				foreach(var playData in playDatas)
					description += playData.Letter.ToString();
			}

			return (description + "'");
		}

		/// <summary>
		/// Uses -1 for the id and "-1" for both player ids with no exchanged tiles; "-1" is
		/// non-empty, so the constructor logs no error.
		/// </summary>
		public static Move CreateEmpty(MoveType type) {
			return new Move(-1, type, "-1", "-1", 0);
		}

		private int _id;
		private MoveType _moveType;
		private string _playerId;
		private string _nextPlayerId;
		private List<PlayData> _playDataList = new List<PlayData>();
		private List<ScrabbleWord> _wordList = new List<ScrabbleWord>();
		private int _tilesExchangedCount;
	}
}
