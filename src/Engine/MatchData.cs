/*
 * Holds the mutable state of one match: players in join order, whose turn it is, board, bag, rule
 * flags and the end-game condition. The current player is tracked both as an id string and as an
 * index into _players; SetCurrentPlayer and IncreaseCurrentPlayer keep the two in step. Rack
 * refills and final scoring are delegated to the injected IRackFiller and IFinalScoreCalculator,
 * and refills are announced through EngineSignals.
 */
using System;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using UnityEngine;
using Elements;
using Utils;

namespace Engine
{
	public class MatchData : ILoggable
	{
		/// <summary>
		/// Sentinel for "not set": no explicit next player, or no local player found.
		/// </summary>
		private const string _defaultValue = "-1";
		private List<Player> _players = new List<Player>();
		private int _сurrentPlayerIndex;
        private string _currentPlayerId;
        /// <summary>
        /// "-1" means the next turn rotates by index; any other value is taken as the next current
        /// player id.
        /// </summary>
        private string _nextPlayerId;
        private EndGameCondition _gameCompleted;
		private IRackFiller _rackFiller;
		private IFinalScoreCalculator _finalScoreCalculator;		
		private Board			_board = new Board();
		private Bag				_bag = new Bag();

		private MatchMode		_matchMode;
		private MatchSetupMode	_matchSetupMode;
		private TilePool		_tilePool;
		private bool			_freeExchangeUsed;
		private bool			_forcePassUsed;
		private bool			_wrongWordSubmitted;
		private int				_debugID;

		/// <summary>
		/// The match starts with player id "0" at index 0; a null score calculator is replaced by
		/// LocalFinalScoreCalculator.
		/// </summary>
		public MatchData(IRackFiller rackFiller, IFinalScoreCalculator finalScoreCalculator, TilePool tilePool, MatchMode matchMode, MatchSetupMode matchSetupMode, int debugID)
		{
			_debugID = debugID;
			FreeExchangeUsed = false;
			ForcePassUsed = false;
			WrongWordSubmitted = false;
			_сurrentPlayerIndex = 0;
            _currentPlayerId = "0";
            _nextPlayerId = _defaultValue;
            _gameCompleted = EndGameCondition.notEnded;
			_rackFiller = rackFiller;
			_finalScoreCalculator = finalScoreCalculator;
			_matchMode = matchMode;
			_matchSetupMode = matchSetupMode;
			_tilePool = tilePool;

			if (_finalScoreCalculator == null)
			{
				_finalScoreCalculator = new LocalFinalScoreCalculator();
			}
		}

		public bool FreeExchangeUsed { get { return _freeExchangeUsed; } set { _freeExchangeUsed = value; } }
		public bool ForcePassUsed { get { return _forcePassUsed; } set { _forcePassUsed = value; } }
		public bool WrongWordSubmitted { get { return _wrongWordSubmitted; } set { _wrongWordSubmitted = value; } }
		public Board Board { get { return _board; } }
		public Bag Bag { get { return _bag; } }
		public MatchSetupMode MatchSetupMode { get { return _matchSetupMode; } }

		/// <summary>
		/// False when no player matches the current id.
		/// </summary>
		public bool IsCurrentPlayerLocal
		{
			get
			{
				var player = CurrentPlayer;
				return player == null ? false : player.IsLocal;
			}
		}

        public string CurrentPlayerId
        {
            get { return _currentPlayerId; }
        }

		public int CurrentPlayerIndex
		{
			get { return _сurrentPlayerIndex; }
		}

		public Player CurrentPlayer
		{ 
			get { return GetPlayer(_currentPlayerId); }
		}

        public void SetNextPlayerId(string value)
        {
            _nextPlayerId = value;
        }

		public int PlayerCount
		{
			get { return _players.Count; }
		}

        /// <summary>
        /// Relies on enum order: every MatchMode value from gameModeMasterOnline to
        /// gameModeMasterEdition inclusive counts as online.
        /// </summary>
        public bool IsOnlineMode
        {
            get { return ((_matchMode >= MatchMode.gameModeMasterOnline) && (_matchMode <= MatchMode.gameModeMasterEdition)); }
        }

        public Player FindPlayer(Predicate<Player> predicate)
        {
            return _players.Find(predicate);
        }

        /// <summary>
        /// In pass-and-play the local player is whoever has the turn; otherwise the first local
        /// player in join order, or "-1" when there is none.
        /// </summary>
        public string CurrentLocalPlayerId
        {
            get
            {
                if (_matchMode == MatchMode.gameModePassAndPlay)
                {
                    return CurrentPlayerId;
                }
                else
                {
                    foreach (var player in _players)
                    {
                        if (player.PlayerType == PlayerType.playerTypeLocal)
                        {
							return player.PlayerId;
                        }
                    }
                }
				return _defaultValue;
            }
        }

		/// <summary>
		/// Same choice as CurrentLocalPlayerId but as an index, -1 when no local player exists.
		/// </summary>
		public int CurrentLocalPlayerIndex
		{
			get
			{
				if (_matchMode == MatchMode.gameModePassAndPlay)
				{
					return CurrentPlayerIndex;
				}
				else
				{
					for (int i = 0, count = _players.Count; i < count; i++)
					{
						if (_players[i].PlayerType == PlayerType.playerTypeLocal)
						{
							return i;
						}
					}
				}
				return -1;
			}
		}

		/// <summary>
		/// Without an explicit next id, walks forward with wrap-around to the first player who has
		/// not forfeited. With three players, current index 2 and player 0 forfeited, it tries 0,
		/// then picks 1. If every player forfeited the index stays put. An explicit next id is used
		/// once and then reset to "-1".
		/// </summary>
		public void IncreaseCurrentPlayer()
		{
            if (_nextPlayerId == _defaultValue)
            {
                int count = PlayerCount;
                int iters = 0;
                int idInc = CurrentPlayerIndex;
                do
                {
                    // look for the first active player
                    idInc++;
                    idInc %= count;
                    var player = GetPlayerByIndex(idInc);
                    if (!player.HasForfeited)
                    {
                        break;
                    }
                } while (iters++ < count);

                // if all of the players forfeited, the game probably has already ended and the game completed method will be called
                _сurrentPlayerIndex = GetPlayerByIndex(idInc).HasForfeited ? _сurrentPlayerIndex : idInc;
                // The id is derived from the index (index 1 gives "1"), so index rotation assumes
                // player ids are their join positions.
                _currentPlayerId = _сurrentPlayerIndex.ToString();
            }
            else            
            {
				if (this.IsLogEnabled() && _nextPlayerId.Length == 0)
				{
					this.LogError("Next player ID string is empty!");
				}

                _currentPlayerId = _nextPlayerId;
                _nextPlayerId = _defaultValue;
                SynchronizeIndex();
            }
		}

        /// <summary>
        /// An id that matches no player is stored as is while the index keeps its old value.
        /// </summary>
        public void SetCurrentPlayer(string playerId)
        {
			if (this.IsLogEnabled() && playerId == _defaultValue)
			{
				this.LogError("Player ID string is invalid (-1)!");
			}
            _currentPlayerId = playerId;
            SynchronizeIndex();
        }

		public void AddPlayer(string playerId, PlayerType playerType)
		{
            Player player = new Player(playerType, playerId);
			_players.Add(player);
		}

        /// <summary>
        /// First player whose id equals the string; null when none does.
        /// </summary>
        public Player GetPlayer(string playerId)
        {
            for (int i = 0; i < _players.Count; ++i)
            {
				if (_players[i].PlayerId.Equals(playerId))
                {
                    return _players[i];
                }
            }
            return null;
        }
		
		/// <summary>
		/// Out-of-range indexes are logged and give null.
		/// </summary>
		public Player GetPlayerByIndex(int playerIndex)
		{
			if (playerIndex >= PlayerCount || playerIndex < 0)
			{
				if (this.IsLogEnabled())
				{
					this.LogError("Player index is incorrect: " + playerIndex);
				}
				return null;
			}
			return playerIndex < PlayerCount ? _players[playerIndex] : null;
		}
		
		/// <summary>
		/// Indexes out of range are silently ignored.
		/// </summary>
		public void SetPlayerPoints(int playerIndex, int value)
		{
            if (playerIndex >= 0 && playerIndex < PlayerCount)
            {
				SetPlayerPoints(_players[playerIndex], value);
            }
		}

        public void SetPlayerPoints(Player player, int value)
        {
            if (player != null)
            {
                player.SetPoints(new PlayerScoreSetter(value));
            }
        }
        
		public void SetPlayerScoreModifier(int playerIndex, int value)
		{
            if (playerIndex >= 0 && playerIndex < PlayerCount)
            {
				SetPlayerScoreModifier(_players[playerIndex], value);
            }
		}

        public void SetPlayerScoreModifier(Player player, int value)
        {
            if (player != null)
            {
                player.SetScoreModifier(new PlayerScoreSetter(value));
            }
        }

        /// <summary>
        /// The modifier is stored and added to the points: 40 points with modifier -5 become 35.
        /// </summary>
        public void UpdatePlayerScoreWithModifier(int playerIndex, int modifier)
        {
			if (playerIndex >= 0 && playerIndex < PlayerCount)
			{
				var player = _players[playerIndex];
				player.SetScoreModifier (new PlayerScoreSetter(modifier));
				player.SetPoints (new PlayerScoreSetter(player.Points + modifier));
			}
        }

		/// <summary>
		/// Returns the count the filler reports and posts the same count with FillRackCompleted.
		/// </summary>
		public int RefillRackFromBag(string playerId)
        {
			int tilesCount = _rackFiller.FillRack(playerId, this);
			Singleton<EngineSignals>.Instance.FillRackCompleted.Post(tilesCount);
            return tilesCount;
		}

		public void RefillAllRacks()
		{
            _rackFiller.FillAllRacks(PlayerCount, this);
			Singleton<EngineSignals>.Instance.FillAllRacksCompleted.Post();
		}
		
        /// <summary>
        /// The player id must exist. Online, the tiles only leave the rack. Offline the rack is
        /// refilled first, then the first tilesCount exchanged tiles go to the bag and the rest
        /// return to the rack: exchanging 4 with 2 drawn puts 2 in the bag and 2 back on the rack.
        /// </summary>
        public void ExchangeTiles(string playerId, List<Tile> tileExchangeList)
        {
            Rack rack = GetPlayer(playerId).Rack;
            foreach (var tile in tileExchangeList)
            {
                rack.RemoveTile(tile);
            }
            
            int tilesCount = tileExchangeList.Count;
            if (!IsOnlineMode)
            {
				tilesCount = RefillRackFromBag(playerId);
                for (int i = 0, count = tileExchangeList.Count; i < count; ++i)
                {
                    var tile = tileExchangeList[i];
                    if (i < tilesCount)
                    {
                        _bag.AddTile(tile);
                    }
                    else
                    {
                        rack.AddTile(tile);
                    }
                }
            }
		}

		public void SetGameCompleted(EndGameCondition completedCondition)
		{
			_gameCompleted = completedCondition;
		}

		public EndGameCondition GetGameCompletedStatus()
		{
			return _gameCompleted;
		}

		public void CalculateFinalScore()
		{
			_finalScoreCalculator.CalculateFinalScore();
		}


		/// <summary>
		/// Leaves the index unchanged when no player has the current id.
		/// </summary>
		private void SynchronizeIndex()
		{
			for (int i = 0; i < _players.Count; ++i)
			{
				if (_players[i].PlayerId == _currentPlayerId)
				{
					_сurrentPlayerIndex = i;
					break;
				}
			}
		}

        /// <summary>
        /// Carries a fixed value into Player.SetPoints and SetScoreModifier.
        /// </summary>
        private class PlayerScoreSetter : IPlayerScoreSetter
        {
            private int _score;

            public PlayerScoreSetter(int score)
            {
                _score = score;
            }

            public int GetValueToSet()
            {
                return _score;
            }
        }

		public TilePool TilePool
		{
			get { return _tilePool; }
		}
	}
}
