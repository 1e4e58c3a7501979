/*
 * Animates the opponent's most recent move, then invokes OnComplete. StartAnimation resets shared
 * state, sums the move's score and finds the mover's card among PlayersPlaceholder's children. A
 * play move flies one temporary tile per new cell from that card to the board, then runs
 * ScoreAnimation's word counting alongside a count-up of the card's score. Pass, exchange, nudge
 * and forfeit moves instead slide a localized label to the board center. Coroutines coordinate
 * through _tilesToBePlaced and the _skipAnimation and _playerCardAnimationComplete flags, and
 * either branch clears _isAnimationGoing before OnComplete fires.
 */
using System.Collections;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Game;
using Utils;
using Engine;
using Elements;

namespace Widgets
{
    public class OpponentScoreAnimation : MonoBehaviour, ILoggable, UI.ISkippableAnimation, ScoreCountAnimation.IDelegate
    {
        public Board Board;
        public UnityEvent OnComplete;
        public RectTransform PlayersPlaceholder;
        public ScoreCountAnimation ScoreAnimation;

        /// <summary>
        /// Example: four new tiles start 0.05 s apart, so the last one lands about 0.15 + 0.5 =
        /// 0.65 s after placing begins.
        /// </summary>
        public const float TILE_FLIGHT_DURATION = 0.5f; // in seconds
        public const float TILE_BETWEEN_TILES = 0.05f; // in seconds
        public const float MOVE_MESSAGE_DURATION = 0.5f; // in seconds
        public const float MOVE_MESSAGE_STAY_TIME = 2.5f; // in seconds
        public const float DELAY_BEFORE_ANIMATION = 0.8f; // in seconds
        
        /// <summary>
        /// While counting, the card's score text grows toward 1.4 times its starting scale;
        /// ScoreCounterTickDelay is the wait between one-point increments.
        /// </summary>
        public const float NormalToMaxScoreSizeRatio = 1.4f;
        public const float ScoreScaleChangeTime = 1f; // seconds
        public const float ScoreSizeChangeStep = 0.3f;
        public const float ScoreCounterTickDelay = 0.02f; // seconds
        
        /// <summary>
        /// Sum of the last move's word points plus 50 for a bingo; read by ShowTotalScore and
        /// UpdatePlayerScore.
        /// </summary>
        private int _totalScore;
        
        private bool _isAnimationGoing;

        private Move _animatedMove;
        private GameObject _moveMessage;

        /// <summary>
        /// Set by SkipAnimation and polled by every running coroutine, which then jumps to its
        /// final state instead of being stopped.
        /// </summary>
        private bool _skipAnimation;
        /// <summary>
        /// The move label is inserted just before this sibling in the hierarchy.
        /// </summary>
        [SerializeField]
        private Transform _clickAreaTransform;
        private bool _showBingo;
        /// <summary>
        /// Set when the card count-up ends or has nothing to animate; OnScoreCountAnimationComplete
        /// waits on it before finishing.
        /// </summary>
        private bool _playerCardAnimationComplete;
		
        /// <summary>
        /// Number of tile flights still running: incremented per flight in PlaceTiles, decremented
        /// on landing in PlaceTile, and awaited while above zero. A skip zeroes it, so later
        /// landings can push it negative, which the &gt; 0 check tolerates.
        /// </summary>
        private int _tilesToBePlaced;

        /// <summary>
        /// Card and transform of the player who made the most recent move, filled by
        /// InitCurrentPlayer; tiles and the move label start from here.
        /// </summary>
        private PlayerBackScript CurrentPlayerBackComponent { get { return _currentPlayerBackComponent; } }
        private PlayerBackScript _currentPlayerBackComponent;

        private RectTransform CurrentPlayerTransform { get { return _currentPlayerTransform; } }
        private RectTransform _currentPlayerTransform;

        public bool IsAnimationGoing { get { return _isAnimationGoing; } }

        /// <summary>
        /// Starts tile placing animation from last move in the current match.
        /// </summary>
        public void StartAnimation(LangID language, bool needDelay = false)
        {
            if (Board == null)
            {
                if (this.IsLogEnabled()) { this.LogError("Board not set in OpponentScoreAnimation"); }
                OnComplete.Invoke();
            }

            // A restart during a run stops its coroutines, then removes the tiles still in flight
            // and the move label those coroutines would have cleaned up, so nothing from the old
            // move stays on screen.
            if (IsAnimationGoing)
            {
                StopAllCoroutines();
                // Tiles still in flight were parented to this widget and are not placed now.
                foreach (Tile flying in GetComponentsInChildren<Tile>(true))
                    Destroy(flying.gameObject);
                DestroyMoveMessage();
                _isAnimationGoing = false;
            }
            
            _skipAnimation = false;
			_playerCardAnimationComplete = false;
            _tilesToBePlaced = 0;

            _totalScore = 0;
            InitCurrentPlayer();

            // Example: words worth 12 and 8 with a bingo give 12 + 8 + 50 = 70; with no last move
            // the total stays 0.
            _animatedMove = ScrabblePlayerHelper.GetLastMove();
            if (_animatedMove != null)
            {
                _showBingo = _animatedMove.IsBingo;
                List<ScrabbleWord> wordList = _animatedMove.WordList;
                foreach (ScrabbleWord word in wordList)
                {
                    _totalScore += word.WordPoints;
                }
                
                if (_showBingo)
                    _totalScore += 50;
            }
            // Nothing starts unless the mover's card was found and a match exists; then
            // _isAnimationGoing stays false.
            if (CurrentPlayerBackComponent != null && CurrentPlayerTransform != null &&
                Singleton<EngineAPI>.Instance.Match != null)
            {

                _isAnimationGoing = true;
                Move move = Singleton<EngineAPI>.Instance.Match.MostRecentMove;
                if (move != null)
                {
                    if (move.Type == MoveType.play)
                    {
                        Board.ResetScores();
                        Play(PlaceTiles(move, language), needDelay);
                    }
                    else
                    {
                        Play(AnimateNonPlayMove(move.Type), needDelay);
                    }
                }
            }
        }

        /// <summary>
        /// With needDelay, the routine starts only after DELAY_BEFORE_ANIMATION (0.8 s);
        /// StopAllCoroutines in StartAnimation cancels either the wait or the routine.
        /// </summary>
        private void Play(IEnumerator routine, bool needDelay)
        {
            if (needDelay)
            {
                StartCoroutine(PlayAfterDelay(routine));
            }
            else
            {
                StartCoroutine(routine);
            }
        }

        private IEnumerator PlayAfterDelay(IEnumerator routine)
        {
            yield return new WaitForSeconds(DELAY_BEFORE_ANIMATION);
            StartCoroutine(routine);
        }

        /// <summary>
        /// Only raises the flag and forwards the skip to a running score count; each coroutine
        /// notices on its next step and completes its own final state.
        /// </summary>
        public void SkipAnimation()
        {
            _skipAnimation = true;
            if (ScoreAnimation.IsAnimationGoing)
            {
                ScoreAnimation.SkipAnimation();
            }
        }

        /// <summary>
        /// Launches one flight per new cell of the first word, 0.05 s apart, then hands off to
        /// WaitForAllTilesPlaced. Cells already holding an active tile come from earlier moves and
        /// are skipped. A move without words goes straight to the completion callback.
        /// </summary>
        IEnumerator PlaceTiles(Move move, LangID language)
        {
            ActivityManager.SpeedupSignal.Send();
			
            if (move.WordList.Count == 0)
            {
                OnScoreCountAnimationComplete();
                yield break;
            }
            foreach (PlayData playData in move.WordList.First().GetWordPlayData())
            {
                // On skip, the whole word is shown at once and pending flights stop being awaited
                // by zeroing the counter.
                if (_skipAnimation)
                {
                    Board.ShowWordFromMove(move);
                    _tilesToBePlaced = 0;
                    break;
                }
                GameObject tileInCell = Board.GetTileAt(playData.Column, playData.Row);
                if (tileInCell != null && tileInCell.activeSelf)
                {
                    continue;
                }
                _tilesToBePlaced++;
                StartCoroutine(PlaceTile(playData, language));
                yield return new WaitForSeconds(TILE_BETWEEN_TILES);
            }
            StartCoroutine(WaitForAllTilesPlaced(move));           
        }

        /// <summary>
        /// Flies a temporary tile from the card to its cell over TILE_FLIGHT_DURATION, then returns
        /// it to the pool and puts the board's temporary tile in place. The landing, sound and
        /// decrement happen even when skipped mid-flight.
        /// </summary>
        IEnumerator PlaceTile(PlayData playData, LangID language)
        {
            Tile tile = CreateTemporaryTile(playData);

            float currentTime = 0;
            Vector3 startPosition = tile.transform.localPosition;
            // The snap position is board-local; it goes to world space and then into the tile
            // parent's local space so it can be lerped against localPosition.
            Vector2 targetPosition = Board.CalculateSnapPosition(new Point(playData.Column, playData.Row));
            targetPosition = Board.transform.TransformPoint(targetPosition);
            targetPosition = tile.transform.parent.InverseTransformPoint(targetPosition);
            while (currentTime < TILE_FLIGHT_DURATION && !_skipAnimation)
            {
                if (_skipAnimation)
                {
                    _tilesToBePlaced = 0;
                    break;
                }
                currentTime += Time.deltaTime;
                tile.transform.localPosition = Vector3.Lerp(startPosition, targetPosition, currentTime/TILE_FLIGHT_DURATION);
                yield return null;
            }

            ViewManager.GameObjectsManager.ReturnGameObjectToPool(tile.gameObject);
            
            Board.PlaceTemporaryTile(playData, language);
            Singleton<Audio.AudioSignals>.Instance.TileToBoard.Send();
            _tilesToBePlaced--;
        }

        /// <summary>
        /// Waits for every flight to land. On skip it shows the final total and completes.
        /// Otherwise it starts word counting with this object as delegate, together with the card
        /// count-up; the two run in parallel and meet in OnScoreCountAnimationComplete.
        /// </summary>
        private IEnumerator WaitForAllTilesPlaced(Move move)
        {
            while (_tilesToBePlaced > 0 && !_skipAnimation)
            {
                yield return null;
            }

            List<ScrabbleWord> words = move.WordList;
			if (_skipAnimation)
            {
                ShowTotalScore(words);
                OnScoreCountAnimationComplete();
            }
            else
            {         
                ScoreAnimation.PlayScoreCounting(words, this);
                StartCoroutine(UpdatePlayerScore());
            }
        }

        /// <summary>
        /// One opponent-style badge on the first word carries the whole _totalScore.
        /// </summary>
        private void ShowTotalScore(List<ScrabbleWord> words)
        {
            Board.ShowScore(words.First(), ScoreBadge.Style.Opponent, _totalScore);
        }

        /// <summary>
        /// Creates a temporary tile at the current player's card.
        /// </summary>
        private Tile CreateTemporaryTile(PlayData playData)
        {
            // Jokers score 0. Tiles are parented to this widget, which lets StartAnimation find
            // and destroy tiles still in flight; without a card they start at the world origin.
            Tile tile = Tile.CreateTile();
            int points = playData.IsJoker ? 0 :
                LetterDefines.GetPointsFromLetter(playData.Letter, Singleton<EngineAPI>.Instance.Match.MatchLanguage);
            var tileData = new Elements.Tile(playData.TileId, playData.Letter, points);
            tile.TileLink = tileData;
            tile.Interactable = false;
            tile.transform.SetParent(gameObject.transform);
            tile.transform.localScale = Vector3.one;
            tile.transform.position = CurrentPlayerTransform != null ? CurrentPlayerTransform.position : Vector3.zero;
            
            return tile;
        }

        /// <summary>
        /// Waits until the player card score animation is complete.
        /// </summary>
        IEnumerator WaitForPlayerCardAnimation()
        {
            // Polls once per frame; a skip ends the wait even if the count-up has not finished.
            while (!_playerCardAnimationComplete && !_skipAnimation)
            {
                yield return null;
            }

            OnScoreAnimationComplete();
		}

		/// <summary>
		/// Shows the move's label at the mover's avatar, slides it to the center cell (7, 7) over
		/// MOVE_MESSAGE_DURATION, holds it for MOVE_MESSAGE_STAY_TIME, then destroys it and
		/// completes. A forfeit within the match's first two moves completes without showing
		/// anything.
		/// </summary>
		IEnumerator AnimateNonPlayMove(MoveType moveType)
		{
            ActivityManager.SpeedupSignal.Send();
			
            if (moveType == MoveType.forfeit && Singleton<EngineAPI>.Instance.Match.Moves.Count <= 2)
            {
                OnNonPlayMoveAnimationComplete();
                yield break;
            }

		    GameObject moveMessagePrefab = Resources.Load("Prefabs/UI/Game/MoveMessage") as GameObject;
            _moveMessage = Instantiate(moveMessagePrefab);
            RectTransform moveMessageTransform = _moveMessage.GetComponent<RectTransform>();

            moveMessageTransform.SetParent(gameObject.transform);
            // Placing the label before the click area keeps the click area drawn above it, since
            // later siblings render on top in Unity UI.
            moveMessageTransform.SetSiblingIndex(_clickAreaTransform.GetSiblingIndex() - 1);
			
            Vector3 boardCenter = Board.CalculateSnapPosition(new Point(7, 7));
            moveMessageTransform.localScale = Vector3.one;
            moveMessageTransform.position = (CurrentPlayerTransform != null ? CurrentPlayerTransform.FindChild("AvatarPlaceholder").position : boardCenter);

            List<LocalizableText> children = new List<LocalizableText>();
            _moveMessage.GetComponentsInChildren<LocalizableText>(children);
            StringManager stringManager = StringManager.Instance;
            if (moveType == MoveType.pass)
            {
                foreach (LocalizableText child in children)
                {
                    child.text = stringManager.Localize("GSCN_LBL_PASS_STRID").ToUpperInvariant();
                }
            }
            else if (moveType == MoveType.exchange)
            {
                foreach (LocalizableText child in children)
                {
                    child.text = stringManager.Localize("GSCN_LBL_EXCHANGE_STRID").ToUpperInvariant();
                }
            }
            else if (moveType == MoveType.nudge)
            {
                foreach (LocalizableText child in children)
                {
                    child.text = stringManager.Localize("GSCN_LBL_NDG_STRID").ToUpperInvariant();
                }
            }
            else if (moveType == MoveType.forfeit)
            {
                foreach (LocalizableText child in children)
                {
                    child.text = stringManager.Localize("GSCN_LBL_FORFEIT_STRID").ToUpperInvariant();
                }
            }

            float currentTime = 0;
            Vector3 startPosition = moveMessageTransform.localPosition;
            Vector2 targetPosition = moveMessageTransform.parent.InverseTransformPoint(Board.transform.TransformPoint(boardCenter));

            Animation moveMessageAnim = moveMessagePrefab.GetComponent<Animation>();
            moveMessageAnim.Play(moveMessageAnim.clip.name);
            // Example: unskipped, the loop runs 0.5 + 2.5 = 3 s; a skip at 1 s ends it on the next
            // frame, while a skip at 0.2 s still lets the 0.5 s slide finish.
            while (currentTime < MOVE_MESSAGE_DURATION + MOVE_MESSAGE_STAY_TIME && (!_skipAnimation || (currentTime < MOVE_MESSAGE_DURATION)))
            {
                currentTime += Time.deltaTime;
                // t is clamped, so after 0.5 s the label stays at the center for the rest of the
                // hold.
                float t = Mathf.Clamp01(currentTime/MOVE_MESSAGE_DURATION);
                moveMessageTransform.localPosition = Vector3.Lerp(startPosition, targetPosition, t);
                yield return null;
            }
            
            OnNonPlayMoveAnimationComplete();
        }

        /// <summary>
        /// Counts the mover's card score up one point per tick while enlarging and shifting the
        /// score text, then eases it back; every exit path sets _playerCardAnimationComplete.
        /// </summary>
        private IEnumerator UpdatePlayerScore()
        {
            ActivityManager.SpeedupSignal.Send();
			
            // find if the score should be displayed for that user
            // the problem is that it can be the moment of turn change so the active player is different
            // from the player who placed the word
            // so we want to find the exact player component (even it it's marked as not active)
            Match currentMatch = Singleton<EngineAPI>.Instance.Match;
            Move recentMove = currentMatch != null ? currentMatch.MostRecentMove : null;
            PlayerBackScript playerBack = null;

            if (recentMove != null)
            {
                string currentPlayerID = recentMove.PlayerId;
                for (var i = 0; i < PlayersPlaceholder.childCount && !_skipAnimation; i++)
                {
                    var template = PlayersPlaceholder.GetChild(i) as RectTransform;
                    PlayerBackScript templateScript = template.GetComponent<PlayerBackScript>();
                    if (templateScript != null)
                    {
                        Player player = currentMatch.MatchData.GetPlayerByIndex(templateScript.PlayerIndex);
                        if (player.PlayerId == currentPlayerID)
                        {
                            playerBack = templateScript;
                            break;
                        }
                    }
                }
            }

            if (playerBack == null || playerBack.Score == null)
            {
                // no player back - nothing to animate
                _playerCardAnimationComplete = true;
                yield break;
            }

            RectTransform scoreTextTransform = playerBack.Score.rectTransform;

            Vector3 startScale = scoreTextTransform.localScale;
            Vector3 startPosition = scoreTextTransform.localPosition;
            
            Vector3 maxScale = startScale;
            maxScale *= NormalToMaxScoreSizeRatio;
            
            Vector3 finalPosition = startPosition;
            // The text shifts by a sixth of its width away from its alignment side, e.g. 20 units
            // for a 120-unit-wide text.
            float scoreCounterPositionOffset = scoreTextTransform.rect.width/6f;
            if (UIUtils.IsTextLeftAligned(playerBack.Score))
            {
                finalPosition.x += scoreCounterPositionOffset;
            }
            else
            {
                finalPosition.x -= scoreCounterPositionOffset;
            }

            float startToMaxScaleTime = 0.5f;
            float maxToStartScaleTime = 0.5f;

            int score = _totalScore;
            // Example: UserScore 100 and _totalScore 20 give a target of 120, reached after 20
            // single-point steps with 19 waits of 0.02 s, about 0.38 s. A total of 0 skips
            // counting.
            int finalScore = playerBack.UserScore + _totalScore;
            
            float currentTime = 0;
            while (score > 0)
            {
                if (_skipAnimation)
                {
                    scoreTextTransform.localScale = startScale;
                    scoreTextTransform.localPosition = startPosition;
                    playerBack.UserScore = finalScore;
                    _playerCardAnimationComplete = true;
                    break;
                }
                playerBack.UserScore++;
                if (playerBack.UserScore >= finalScore)
                {
                    break;
                }
                score--;
                // Growth advances by one frame's deltaTime per tick, not by the tick wait, so
                // maxScale is reached only once those deltas sum to 0.5.
                currentTime += Time.deltaTime;
                scoreTextTransform.localScale = Vector3.Lerp(startScale, maxScale,
                    currentTime / startToMaxScaleTime);
                scoreTextTransform.localPosition = Vector3.Lerp(startPosition, finalPosition,
                    currentTime / startToMaxScaleTime);
                yield return new WaitForSeconds(ScoreCounterTickDelay);
            }

            currentTime = 0;
            // Runs until scale and position exactly equal their start values, which clamped Lerp
            // reaches after 0.5 s of frames.
            while (scoreTextTransform.localScale != startScale || scoreTextTransform.localPosition != startPosition)
            {
                if (_skipAnimation)
                {
                    scoreTextTransform.localScale = startScale;
                    scoreTextTransform.localPosition = startPosition;
                    _playerCardAnimationComplete = true;
                    break;
                }
                currentTime += Time.deltaTime;
                scoreTextTransform.localScale = Vector3.Lerp(maxScale, startScale,
                    currentTime/maxToStartScaleTime);
                scoreTextTransform.localPosition = Vector3.Lerp(finalPosition, startPosition,
                    currentTime/maxToStartScaleTime);
                yield return null;
            }
		    _playerCardAnimationComplete = true;
        }

	    /// <summary>
	    /// Clears the running flag before OnComplete, so listeners see the widget as idle.
	    /// </summary>
	    private void OnScoreAnimationComplete()
		{
            _isAnimationGoing = false;
            OnComplete.Invoke();
		}


        private void OnNonPlayMoveAnimationComplete()
        {
            DestroyMoveMessage();
            _isAnimationGoing = false;
            OnComplete.Invoke();
        }

        /// <summary>
        /// Children are destroyed and then detached, because Destroy takes effect only at the end
        /// of the frame; detaching removes them from the hierarchy at once.
        /// </summary>
        private void DestroyMoveMessage()
        {
            if (_moveMessage != null)
            {
                for (int i = _moveMessage.transform.childCount - 1; i >= 0; i--)
                {
                    Transform child = _moveMessage.transform.GetChild(i);
                    Destroy(child.gameObject);
                }
                _moveMessage.transform.DetachChildren();
                Destroy(_moveMessage);
                _moveMessage = null;
            }
        }

        /// <summary>
        /// Finds the card whose PlayerIndex maps, through the match data, to the player who made
        /// the most recent move; UpdatePlayerScore repeats this search for the score.
        /// </summary>
        private void InitCurrentPlayer()
        {
            var recentMove = Singleton<EngineAPI>.Instance.Match != null
                ? Singleton<EngineAPI>.Instance.Match.MostRecentMove
                : null;

            if (recentMove != null)
            {
                for (var i = 0; i < PlayersPlaceholder.childCount && !_skipAnimation; i++)
                {
                    var template = PlayersPlaceholder.GetChild(i) as RectTransform;
                    PlayerBackScript templateScript = template.GetComponent<PlayerBackScript>();
                    if (templateScript != null)
                    {
                        Player player = Singleton<EngineAPI>.Instance.Match.MatchData.GetPlayerByIndex(templateScript.PlayerIndex);
                        if (player.PlayerId == recentMove.PlayerId)
                        {
                            _currentPlayerBackComponent = templateScript;
                            _currentPlayerTransform = template;
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Callback for score count animation completion.
        /// </summary>
        public void OnScoreCountAnimationComplete()
        {
            // Reached as the score-count callback, and directly on skip or a move without words.
            // Reveals cells of the first word not yet showing an active tile, then clears
            // _animatedMove so a second call skips this block.
            if (_animatedMove != null)
            {
                if (_animatedMove.WordList.Count == 0)
                {
                    OnScoreAnimationComplete();
                    _animatedMove = null;
                    return;
                }
                foreach (PlayData playData in _animatedMove.WordList.First().GetWordPlayData())
                {
                    GameObject tileInCell = Board.GetTileAt(playData.Column, playData.Row);
                    if (tileInCell != null && tileInCell.activeSelf)
                    {
                        continue;
                    }

                    Board.ShowTile(playData, true);
                }

                _animatedMove = null;
            }
			
            // Finishes at once without a score object or on skip; otherwise it waits for a running
            // count-up, so OnComplete fires only after both parallel animations end.
            GameObject lastScore = Board.GetLastScoreObject();
            if (lastScore == null || _skipAnimation)
            {
                OnScoreAnimationComplete();
            }
			else
		    {
			    if (_playerCardAnimationComplete || _skipAnimation)
			    {
				    OnScoreAnimationComplete();
			    }
			    else
			    {
				    StartCoroutine(WaitForPlayerCardAnimation());				
			    }
		    }
        }
		
        /// <summary>
        /// Delegate answers for ScoreCountAnimation: opponent badge style, bingo only for a bingo
        /// move, tiles treated as temporary, and no extra square animations or special sprites.
        /// </summary>
        public ScoreBadge.Style GetScoreCountBadgeStyle()
        {
            return ScoreBadge.Style.Opponent;
        }
		
        public bool NeedShowBingo()
        {
            return _showBingo;
        }

        public bool IsShowingTemporary()
        {
            return true;
        }
		
        public bool NeedShowAdditionalSquareAnimation(Point tilePositionInGrid)
        {
            return false;
        }
        public Sprite GetSpecialSquareSprite(Point squarePosition)
        {
            return null;
        }
    }
}
