/*
 * Supplies tiles to racks in custom matches and gives the engine one access point to match data,
 * rules and settings, plus a shared set of AI signals. CustomRackFiller draws tiles until a rack
 * reaches RackSize; for each draw it first asks the match's preset rack pool for the player's
 * type, local or AI, and otherwise draws from the bag, either its first tile or a random one.
 * DataProvider forwards calls to the MatchData, Rules and Settings objects handed to it through
 * its setters, which must be called before the members that use them.
 */
using System.Collections.Generic;
using cyteria.bellevo.framework;
using strange.extensions.signal.impl;
using Elements;
using Utils;
using Engine;

namespace Engine
{
    /// <summary>
    /// Configured through its setters before filling; the constructor sets it to fill AI racks too,
    /// to take preset tiles out of the bag, and to use a rack size of 7.
    /// </summary>
    public class CustomRackFiller : IRackFiller
    {
        private int _rackSize;
        private bool _clearRacks;
        private bool _aiOpponent;
        private bool _bagRepeats;
        private bool _sequentialBag;
        private bool _takeTilesFromBagOnly;

        public CustomRackFiller()
        {
            _aiOpponent = true;
            _takeTilesFromBagOnly = true;
            _rackSize = 7;
        }

        public int RackSize
        {
            get { return _rackSize; }
            set { _rackSize = value; }
        }

        public void SetClearRacks(bool value)
        {
            _clearRacks = value;
        }

        public void SetAIOpponent(bool value)
        {
            _aiOpponent = value;
        }

        public void SetBagRepeats(bool value)
        {
            _bagRepeats = value;
        }

        public void SetSequentialBag(bool value)
        {
            _sequentialBag = value;
        }

        // fillRack
        public int FillRack(string playerId, MatchData matchData)
        {
            Rack playerRack = matchData.GetPlayer(playerId).Rack;

            // Draws until the rack holds RackSize tiles or CheckBagCondition stops it, and returns
            // the number of DrawTile calls made; a rack already at or above RackSize draws
            // nothing.
            int missingTilesInRack = _rackSize - playerRack.Size;
            int drawnTiles = 0;
            while (drawnTiles < missingTilesInRack && CheckBagCondition(matchData, playerId))
            {
                DrawTile(playerRack, playerId, matchData);
                ++drawnTiles;
            }

            return drawnTiles;
        }

        // fillAllRacks
        public void FillAllRacks(int playerCount, MatchData matchData)
        {
            // Visits players by index up to playerCount. When _clearRacks is set every rack is
            // emptied first, even one that is then skipped; when there is no AI opponent only
            // local players are refilled.
            for (int playerIdx = 0; playerIdx < playerCount; ++playerIdx)
            {
                Player player = matchData.GetPlayerByIndex(playerIdx);
                Rack playerRack = player.Rack;

                if (_clearRacks)
                {
                    playerRack.Clear();
                }

                if (_aiOpponent || player.PlayerType == PlayerType.playerTypeLocal)
                {
                    int missingTilesInRack = _rackSize - playerRack.Size;
                    for (int drawnTiles = 0; drawnTiles < missingTilesInRack && CheckBagCondition(matchData, player.PlayerId); ++drawnTiles)
                    {
                        DrawTile(playerRack, player.PlayerId, matchData);
                    }
                }

            }
        }

        /// <summary>
        /// Decides whether one more draw may happen. An active preset pool that is used up stops
        /// drawing even if the bag still holds tiles; an empty bag stops it unless _bagRepeats is
        /// set, in which case the match refills the bag and drawing goes on.
        /// </summary>
        private bool CheckBagCondition(MatchData matchData, string playerId)
        {
            EngineAPI engine = EngineAPI.Instance;
            RackTilePool tilePool = null;
            if (matchData.GetPlayer(playerId).PlayerType == PlayerType.playerTypeLocal)
            {
                tilePool = engine.Match.TilePoolForPlayerRacks;
            }
            else
            {
                tilePool = engine.Match.TilePoolForAiRacks;
            }

            if (tilePool.IsActive)
            {
                if (!tilePool.HasTiles)
                {
                    return false;
                }
            }

            if (matchData.Bag.Size == 0)
            {
                if (_bagRepeats)
                {
                    engine.Match.AddTilesToBag();
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets at most one tile and adds it to the rack; if no tile is found the rack is left
        /// unchanged.
        /// </summary>
        private void DrawTile(Rack playerRack, string playerId, MatchData matchData, bool useCustomRack = true)
        {
            EngineAPI engine = EngineAPI.Instance;
            Tile tile = null;

            if (useCustomRack)
            {
                RackTilePool tilePool = null;
                if (matchData.GetPlayer(playerId).PlayerType == PlayerType.playerTypeLocal)
                {
                    tilePool = engine.Match.TilePoolForPlayerRacks;
                }
                else
                {
                    tilePool = engine.Match.TilePoolForAiRacks;
                }

                if (tilePool != null)
                {
                    if (tilePool.IsActive)
                    {
                        if (tilePool.HasTiles)
                        {
                            tile = tilePool.Tile;
                        }
                    }
                }

				// take the tile from Bag only
				if (tile != null && _takeTilesFromBagOnly)
				{
					// get tile from array
					List<Tile> currentBagTiles = matchData.Bag.GetTilesLeftInBag ();
					// The preset tile is replaced by the first bag tile with the same letter,
					// drawn from the bag by its position, so the bag loses that tile.
					int foundAt = currentBagTiles.FindIndex (x => x.Letter == tile.Letter);
					tile = matchData.Bag.DrawTileByPosition (foundAt);
				}
            }

            // With no preset tile, the bag supplies one: its first tile in sequential mode, a
            // random one otherwise.
            if (tile == null)
            {
                if (_sequentialBag == true)
                {
                    tile = matchData.Bag.DrawFirstTile();
                }
                else
                {
                    tile = matchData.Bag.DrawRandomTile();
                }
            }

            
            if (tile != null)
            {
                playerRack.AddTile(tile);
            }
        }
    }

    /// <summary>
    /// Forwards engine requests to the match data, rules and settings set on it; Move and Validator
    /// are plain stored references.
    /// </summary>
    public class DataProvider : IDataProvider
    {
        // Access to Move
        private Move _move;
        public Move Move { get { return _move; }  set { _move = value; } }

        // Access to Validator
        private Validator _validator;
        public Validator Validator { get { return _validator; } set { _validator = value; } }

        private Settings _settings;
        public void SetSettings(Settings value)
        {
            _settings = value;
        }

        public bool IsDuplicateMode { get { return _settings.IsDuplicate; } }

        public bool IsTeacherEnabled { get { return _settings.IsTeacherEnabled; } }

        public MatchMode MatchMode {get{ return _settings.MatchMode; } } 

        // Access to match data
        private MatchData _matchData;
        public void SetMatchData(MatchData value)
        {
            _matchData = value;
        }

        public string CurrentPlayerId { get { return _matchData.CurrentPlayerId; } }

        public int CurrentPlayerIndex { get { return _matchData.CurrentPlayerIndex; } }

        public int PlayerCount { get { return _matchData.PlayerCount; } }

        // Rules access
        private Rules _rules;
        public void SetRules(Rules value)
        {
            _rules = value;
        }

        public Player GetPlayer(string playerId)
        {
            return _matchData.GetPlayer(playerId);
        }

        // Operations to `send` things to MatchData and Rules object managed by the EngineAPI
        public void IncreaseCurrentPlayer()
        {
            _matchData.IncreaseCurrentPlayer();
        }

        public void RefillRackFromBag(string playerId)
        {
            _matchData.RefillRackFromBag(playerId);
        }

        public void RefillAllRacks()
        {
            _matchData.RefillAllRacks();
        }

        /// <summary>
        /// Match data records the end condition before the rules are told the game is over.
        /// </summary>
        public void SetGameCompleted(EndGameCondition completedCondition)
        {
            _matchData.SetGameCompleted(completedCondition);
            _rules.GameCompleted();
        }

        /// <summary>
        /// Offline, the rules decide the end condition and the value stored in match data is
        /// discarded; online, the stored value is returned.
        /// </summary>
        public EndGameCondition GetEndGameCondition()
        {
            EndGameCondition condition = _matchData.GetGameCompletedStatus();
            if (!_settings.IsOnlineMode)
            {
                condition = _rules.GetEndGameCondition();
            }

            return condition;
        }

		public void CalculateFinalScore()
		{
			_matchData.CalculateFinalScore ();
		}
    }
	
	/// <summary>
	/// One shared set of signals for AI results; each property returns the same Signal instance
	/// every time, so code that adds listeners and code that dispatches use the same object.
	/// </summary>
	public class AISignals : Singleton<AISignals>
	{
		private Signal _AIFindMove = new Signal();
        private Signal _useBestWord = new Signal();
        private Signal<Move> _AITeacherWordFound = new Signal<Move>();
        private Signal<List<PlayData>> _AIBestWordFound = new Signal<List<PlayData>>();
        private Signal<IList<PlayData>> _AIWordFound = new Signal<IList<PlayData>>();
        private Signal<IList<PlayData>> _AIExchangeFound = new Signal<IList<PlayData>>();
        private Signal _AIPassFound = new Signal();
        
        public Signal AIFindMove
        {
            get
            {
                return _AIFindMove;
            }
        }

        public Signal UseBestWord
        {
            get
            {
                return _useBestWord;
            }
        }

        public Signal<Move> AITeacherWordFound
        {
            get
            {
                return _AITeacherWordFound;
            }
        }

        public Signal<List<PlayData>> AIBestWordFound
        {
            get
            {
                return _AIBestWordFound;
            }
        }

        public Signal<IList<PlayData>> AIWordFound
        {
            get
            {
                return _AIWordFound;
            }
        }

        public Signal<IList<PlayData>> AIExchangeFound
        {
            get
            {
                return _AIExchangeFound;
            }
        }

        public Signal AIPassFound
        {
            get
            {
                return _AIPassFound;
            }
        }
	}
}
