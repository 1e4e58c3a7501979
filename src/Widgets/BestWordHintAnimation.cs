/*
 * Animates a best-word hint by flying tiles from the player's rack onto the board, then updates
 * the score and raises OnComplete. ShowBestWord launches one PlaceTile coroutine for each tile not
 * already shown on the board, 0.05 seconds apart, and counts them in _tilesToBePlaced. Each flight
 * decrements the count when it ends, and WaitForAllTilesPlaced waits for zero before finishing.
 * SkipAnimation sets a flag that the running coroutines check. The launcher then places all
 * remaining tiles at once, and flights in progress destroy their temporary tiles.
 */
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.Events;
using Utils;
using cyteria.bellevo.framework;

namespace Widgets
{
    public class BestWordHintAnimation : MonoBehaviour, ILoggable, ISkippableAnimation
    {
        public const float TIME_BETWEEN_TILE = 0.05f;
        public const float TILE_FLIGHT_DURATION = 0.3f;
        
        public Board Board;
        public UnityEvent OnComplete;
		
        private Rack _playerRack;
        private bool _isAnimationGoing = false;
        private bool _skipAnimation = false;
        private int _tilesToBePlaced = 0;

        public bool IsAnimationGoing
        {
            get
            {
                return _isAnimationGoing;
            }
        }

        public void StartAnimation(List<Elements.PlayData> bestWord, Rack playerRack)
        {
            if(this.Board == null)
            {
                if(this.IsLogEnabled())
                    this.LogError("Board not set in BestWordHintAnimation");
                OnComplete.Invoke();
            }

            // When there is no engine instance, nothing starts and OnComplete is not raised.
            if(Singleton<Engine.EngineAPI>.Instance != null)
            {
                _playerRack = playerRack;
                _skipAnimation = false;

                _tilesToBePlaced = 0;

                _isAnimationGoing = true;
				StartCoroutine(ShowBestWord(bestWord));
            }

        }

        public void SkipAnimation()
        {
            _skipAnimation = true;
        }

        private IEnumerator ShowBestWord(List<Elements.PlayData> bestWord)
        {
            // For example, a five-tile word with two tiles already on the board launches three
            // flights, staggered over 0.15 seconds.
            for(int i = 0; i < bestWord.Count; ++i)
            {
                if(_skipAnimation)
                {
                    // On skip, the tiles from the current index onward go straight from rack to
                    // board with a single tile sound, and the counter is reset to zero.
                    PlaceAllTilesLeft(bestWord, i);
                    Singleton<Audio.AudioSignals>.Instance.TileToBoard.Send();
                    break;
                }

                Elements.PlayData tile = bestWord[i];
                GameObject tileInCell = this.Board.GetTileAt(tile.Column, tile.Row);
                // A tile already active in its cell is skipped and not counted.
                if(tileInCell != null && tileInCell.activeSelf)
                    continue;
                
                ++_tilesToBePlaced;
                StartCoroutine(PlaceTile(tile));
                yield return new WaitForSeconds(TIME_BETWEEN_TILE);
            }
            StartCoroutine(WaitForAllTilesPlaced());
        }

        private IEnumerator PlaceTile(Elements.PlayData playData)
        {
            // The start position is read while the rack still holds the tile, before the tile is
            // removed.
            Vector3 tileStartPosition = _playerRack.GetTilePosition(playData);
            _playerRack.RemoveTileFromRack(playData);
            
            Tile tile = CreateTemporaryTile(playData, tileStartPosition);

            float currentTime = 0;
            Vector3 startPosition = tile.transform.localPosition;

            // The snap point is in board space. It is moved to world space and then into the space
            // of the flying tile's parent, which is this object, so the Lerp works in local
            // coordinates.
            Vector2 targetPosition = this.Board.CalculateSnapPosition(new Point(playData.Column, playData.Row));
            targetPosition = this.Board.transform.TransformPoint(targetPosition);
            targetPosition = tile.transform.parent.InverseTransformPoint(targetPosition);

            while(currentTime < TILE_FLIGHT_DURATION)
            {
                currentTime += Time.deltaTime;
                // Progress is elapsed time over 0.3 seconds. The last frame can pass 1, and
                // Vector3.Lerp clamps it.
                tile.transform.localPosition = Vector3.Lerp(startPosition, targetPosition, currentTime / TILE_FLIGHT_DURATION);
                
                if(_skipAnimation)
                {
                    GameObject.DestroyObject(tile.gameObject);
                    _tilesToBePlaced = 0;
                    break;
                }
                
                yield return null;
            }
            
            if(tile != null)
            {
                // After landing, the temporary tile goes back to the pool and the board shows its
                // own tile at that cell.
                ViewManager.GameObjectsManager.ReturnGameObjectToPool(tile.gameObject);

                // make tile active on the board instead of in the animation (hopefully it is in the same position now)
                this.Board.PlaceTileOnBoard(playData);

                // Play tile sound
                Singleton<Audio.AudioSignals>.Instance.TileToBoard.Send();
            }
            
            --_tilesToBePlaced;
        }

        // Replaces Rack.CreateTileOnRack() because that function was too coupled for this use case
        private Tile CreateTemporaryTile(Elements.PlayData playData, Vector3 tileStartPosition)
        {
            Tile tile = Tile.CreateTile();
            
            // A joker is worth 0 points. Any other tile takes its letter's value in the match
            // language.
            int points = playData.IsJoker ? 0 : Utils.LetterDefines.GetPointsFromLetter(playData.Letter, Singleton<Engine.EngineAPI>.Instance.Match.MatchLanguage);
            
            var tileLink = new Elements.Tile(playData.TileId, playData.Letter, points);

            tile.TileLink = tileLink;
            tile.Interactable = false;
            // The tile is parented to this object so that the flight's local positions share one
            // space.
            tile.transform.SetParent(this.gameObject.transform);
            tile.transform.localScale = Vector3.one;
            tile.transform.position = tileStartPosition;
            return tile;
        }

        private void PlaceAllTilesLeft(List<Elements.PlayData> word, int startIndex)
        {
            for(int j = startIndex; j < word.Count; ++j)
            {
                _playerRack.RemoveTileFromRack(word[j]);
                this.Board.PlaceTileOnBoard(word[j]);
            }
            _tilesToBePlaced = 0;
        }

        // Wait until all tiles are placed, then do other work
        private IEnumerator WaitForAllTilesPlaced()
        {
            // Ends early on skip without waiting for the counter to reach zero.
            while(_tilesToBePlaced > 0 && !_skipAnimation)
            {
                yield return null;
            }

            OnBestWordAnimationComplete();
        }

        private void OnBestWordAnimationComplete()
        {
            // The score is updated once, after the placement loop ends.
            this.Board.UpdateScore();
            _isAnimationGoing = false;
            OnComplete.Invoke();
        }
    }
}
