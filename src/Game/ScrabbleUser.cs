/*
 * One player in a match. It wraps a PlayerData record for type, ID, points, score modifier and
 * forfeit flag, and adds a list index, a name and best-word hint state. Scores come in through
 * Update from engine score info. The starting hint count comes from a table indexed by the
 * engine's setup mode and player count, and only local players get a nonzero count. After Shutdown
 * the PlayerData is null, so IsValid turns false and ModifiedScore is the only getter that checks
 * for it.
 */
using Engine;
using System;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using Network;
using Utils;

namespace Game
{
	public class ScrabbleUser
	{
		/// <summary>
		/// Players who have not forfeited come first, because false sorts before true. After that:
		/// points high to low, modified score high to low, player type by enum value, then Index
		/// ascending.
		/// </summary>
		public class SortFinalScoreDescending : IComparer<KeyValuePair<ScrabbleUser, int>>
		{
			public SortFinalScoreDescending()
			{
			}

			public int Compare(KeyValuePair<ScrabbleUser, int> x, KeyValuePair<ScrabbleUser, int> y)
			{
				if (y.Key.HasForfeited != x.Key.HasForfeited)
				{
					return x.Key.HasForfeited.CompareTo(y.Key.HasForfeited);
				}
				else if (x.Key.Points != y.Key.Points)
				{
					return y.Key.Points.CompareTo(x.Key.Points);
				}
				else if (x.Key.ModifiedScore != y.Key.ModifiedScore)
				{
					return y.Key.ModifiedScore.CompareTo(x.Key.ModifiedScore);
				}
				else if (x.Key.PlayerType != y.Key.PlayerType)
				{
					return x.Key.PlayerType.CompareTo(y.Key.PlayerType);
				}
				else
				{
					return x.Key.Index.CompareTo(y.Key.Index);
				}
			}
		}

		const int GAME_SCENE_HINT_COUNT_SOLO_CLASSIC = 4;
		const int GAME_SCENE_HINT_COUNT_2PLAYER_CLASSIC = 4;
		const int GAME_SCENE_HINT_COUNT_3PLAYER_CLASSIC = 3;
		const int GAME_SCENE_HINT_COUNT_4PLAYER_CLASSIC = 2;

		const int GAME_SCENE_HINT_COUNT_SOLO_75POINT = 0;
		const int GAME_SCENE_HINT_COUNT_2PLAYER_75POINT = 0;
		const int GAME_SCENE_HINT_COUNT_3PLAYER_75POINT = 0;
		const int GAME_SCENE_HINT_COUNT_4PLAYER_75POINT = 0;

		const int GAME_SCENE_HINT_COUNT_SOLO_150POINT = 3;
		const int GAME_SCENE_HINT_COUNT_2PLAYER_150POINT = 3;
		const int GAME_SCENE_HINT_COUNT_3PLAYER_150POINT = 2;
		const int GAME_SCENE_HINT_COUNT_4PLAYER_150POINT = 1;

		const int GAME_SCENE_HINT_COUNT_SOLO_8ROUND = 3;
		const int GAME_SCENE_HINT_COUNT_2PLAYER_8ROUND = 3;
		const int GAME_SCENE_HINT_COUNT_3PLAYER_8ROUND = 2;
		const int GAME_SCENE_HINT_COUNT_4PLAYER_8ROUND = 1;

		const int GAME_SCENE_HINT_COUNT_SOLO_12ROUND = 4;
		const int GAME_SCENE_HINT_COUNT_2PLAYER_12ROUND = 4;
		const int GAME_SCENE_HINT_COUNT_3PLAYER_12ROUND = 3;
		const int GAME_SCENE_HINT_COUNT_4PLAYER_12ROUND = 2;

		private PlayerData _playerData;
		private string _userName;
		/// <summary>
		/// Twenty entries with one row of four per setup mode, read at mode * 4 + playerCount - 1.
		/// A mode value of 2 with three players reads index 10,
		/// GAME_SCENE_HINT_COUNT_3PLAYER_150POINT, which is 2. A mode above 4 or a player count
		/// outside 1 to 4 throws IndexOutOfRangeException.
		/// </summary>
		private readonly int[] GetBestWordCount_bestWord = new int[] {
			//				  solo  2p  3p  4p
			/* Classic   */   GAME_SCENE_HINT_COUNT_SOLO_CLASSIC,
			                  GAME_SCENE_HINT_COUNT_2PLAYER_CLASSIC,
			                  GAME_SCENE_HINT_COUNT_3PLAYER_CLASSIC,
			                  GAME_SCENE_HINT_COUNT_4PLAYER_CLASSIC,


			/* 75 pt     */   GAME_SCENE_HINT_COUNT_SOLO_75POINT,
			                  GAME_SCENE_HINT_COUNT_2PLAYER_75POINT,
			                  GAME_SCENE_HINT_COUNT_3PLAYER_75POINT,
			                  GAME_SCENE_HINT_COUNT_4PLAYER_75POINT,


			/* 150 pt    */   GAME_SCENE_HINT_COUNT_SOLO_150POINT,
			                  GAME_SCENE_HINT_COUNT_2PLAYER_150POINT,
			                  GAME_SCENE_HINT_COUNT_3PLAYER_150POINT,
			                  GAME_SCENE_HINT_COUNT_4PLAYER_150POINT,


			/* 8 rounds  */   GAME_SCENE_HINT_COUNT_SOLO_8ROUND,
			                  GAME_SCENE_HINT_COUNT_2PLAYER_8ROUND,
			                  GAME_SCENE_HINT_COUNT_3PLAYER_8ROUND,
			                  GAME_SCENE_HINT_COUNT_4PLAYER_8ROUND,


			/* 12 rounds */   GAME_SCENE_HINT_COUNT_SOLO_12ROUND,
			                  GAME_SCENE_HINT_COUNT_2PLAYER_12ROUND,
			                  GAME_SCENE_HINT_COUNT_3PLAYER_12ROUND,
			                  GAME_SCENE_HINT_COUNT_4PLAYER_12ROUND
		};

		public ScrabbleUser(PlayerType playerType, string playerId, int index)
		{
			_playerData = new PlayerData(playerType, playerId);
			Index = index;
			IsUsingBestWord = false;
			HasUsedBestWord = false;
			BestWordLeft = 0;
		}

		/// <summary>
		/// HasUsedBestWord, HasPlayedBestWord and BestWordData are not copied and keep their
		/// default values.
		/// </summary>
		public ScrabbleUser(ScrabbleUser rhs)
		{
			_playerData = new PlayerData(rhs._playerData);
			Index = rhs.Index;
			IsUsingBestWord = rhs.IsUsingBestWord;
			BestWordLeft = rhs.BestWordLeft;
			_userName = (rhs._userName != null) ? String.Copy(rhs._userName) : null;
		}

		public virtual void Shutdown()
		{
			_playerData = null;
		}

		/// <summary>
		/// Reads the engine's setup mode and player count, so the engine match must already be set
		/// up.
		/// </summary>
		public void SetInitialBestWordCount()
		{
			BestWordLeft = this.GetBestWordCount();
		}

		public bool IsValid { get { return null != _playerData; } }

		public PlayerType PlayerType { get { return _playerData.playerType; } }

		/// <summary>
		/// Depends on enum declaration order: every player type from RemoteAIBest to
		/// RemoteAINovice, inclusive, counts as AI.
		/// </summary>
		public bool IsAI
		{
			get
			{
				return PlayerType >= PlayerType.playerTypeRemoteAIBest
						  && PlayerType <= PlayerType.playerTypeRemoteAINovice; 
			}
		}

		public bool IsLocal
		{
			get
			{
				return PlayerType == PlayerType.playerTypeLocal;
			}
		}

		public bool IsRemote
		{
			get
			{
				return PlayerType == PlayerType.playerTypeRemote;
			}
		}

		public string PlayerId { get { return _playerData.PlayerId; } }

		public int Index { get; set; }

		public int Points
		{
			get
			{
				return _playerData.Points;
			}

			set
			{
				_playerData.Points = value;
			}
		}

		public int ScoreModifier
		{
			get
			{
				return _playerData.ScoreModifier;
			}

			set
			{
				_playerData.ScoreModifier = value;
			}
		}

		/// <summary>
		/// Points minus the modifier, so 120 points with a modifier of 15 gives 105; returns 0
		/// after Shutdown.
		/// </summary>
		public int ModifiedScore
		{
			get
			{
				return (null != _playerData) ? _playerData.Points - _playerData.ScoreModifier : 0;
			}
		}

		public bool HasForfeited
		{
			get
			{
				return _playerData.HasForfeited;
			}

			set
			{
				_playerData.HasForfeited = value;
			}
		}

		public int BestWordLeft { get; set; }
		/// <summary>
		/// Has no lower bound, so repeated calls can make the count negative.
		/// </summary>
		public void DecreaseNbrBestWord()
		{
			--BestWordLeft;
		}

		public bool IsUsingBestWord { get; set; }

		public bool HasUsedBestWord { get; set; }

		public bool HasPlayedBestWord { get; set; }

		public List<Elements.PlayData> BestWordData { get; set; }

		public virtual string Username
		{
			get { return _userName; }
			// String.Copy throws on null, so a name must be given.
			set { _userName = String.Copy(value); }
		}

		public virtual string PictureProfileURL
		{
			get { return String.Empty; }
		}

		public int GetBestWordCount()
		{
			EngineAPI engineAPI = EngineAPI.Instance;
			MatchSetupMode gameMode = engineAPI.MatchSetupMode;
			int playerCount = engineAPI.PlayerCount;

			int bestWordCountIndex = (int)gameMode * 4 + (playerCount - 1);
			return (PlayerType == PlayerType.playerTypeLocal) ? GetBestWordCount_bestWord[bestWordCountIndex] : 0;
		}

		/// <summary>
		/// A null score info is ignored; otherwise points and modifier are both replaced.
		/// </summary>
		public void Update(EngineAPI.PlayerScoreInfo psi)
		{
			if (null != psi)
			{
				_playerData.Points = psi.Points;
				_playerData.ScoreModifier = psi.Modifier;
			}
		}
	}

	/// <summary>
	/// Plain holder pairing a group entry with an integer index, both public fields.
	/// </summary>
	public class GroupIndexPair
	{
		public SGEntry group;
		public int index;
	}
}
