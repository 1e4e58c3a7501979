/*
 * Plays the score sequence after a move. A ScoreCountAnimation counts the word points on the board
 * while a coroutine ticks the moving player's score on their card, enlarging and shifting the text
 * and then easing it back. The two halves report through shared flags. The run ends when the
 * counter calls OnScoreCountAnimationComplete and the card half is done or a skip is requested, at
 * which point OnComplete fires. SkipAnimation sets a flag that each loop checks on its next step,
 * then jumps to final values. The class also answers the counter's delegate queries, such as
 * whether to show the bingo badge and which special-square sprite to overlay at a grid point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Elements;
using Engine;
using Game;
using UI;
using Utils;
using cyteria.bellevo.framework;

namespace Widgets {

    public class GameScoreAnimation : MonoBehaviour, ILoggable, ISkippableAnimation,
        ScoreCountAnimation.IDelegate {

        /// <summary>
        /// Pairs a square type and a sprite with a set of grid cells, each stored as a single id.
        /// </summary>
        public class AdvancedSquareType {

            private int[] _tilesIds;
            private SquareType _squareType;
            private Sprite _sprite;

            public AdvancedSquareType(SquareType squareType, Sprite animationSprite, params int[] tileids) {
                _squareType = squareType;
                _sprite = animationSprite;
                _tilesIds = tileids;
            }

            public SquareType Type {
                get { return _squareType; }
            }

            public bool HasSquareInPoint(Point point) {
                // Cells are compared as X*15+Y, so point (2,3) matches id 33. The ids given to the
                // constructor must use the same encoding.
                int pointTileId = point.X * 15 + point.Y;
                foreach(int tileId in _tilesIds) {
                    if (tileId == pointTileId )
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Null when the point is not one of this type's cells.
            /// </summary>
            public Sprite SpriteForPoint(Point tilePositionInGrid) {
                if ( HasSquareInPoint( tilePositionInGrid ) )
                    return _sprite;
                return null;
            }
        }

        /// <summary>
        /// Peak score text scale relative to its start scale: a start scale of 1 peaks at 1.4.
        /// </summary>
        public const float NormalToMaxScoreSizeRatio = 1.4f;
        /// <summary>
        /// Split in half below, giving 0.5 s to grow and 0.5 s to shrink back.
        /// </summary>
        public const float ScoreScaleChangeTime = 1.0f;
        public const float ScoreSizeChangeStep = 0.3f;
        /// <summary>
        /// Wait per counted point, so 25 points take at least 0.5 s of waiting.
        /// </summary>
        public const float ScoreCounterTickDelay = 0.02f;

        public Board Board;
        public UnityEvent OnComplete;
        public RectTransform PlayersPlaceholder;
        public ScoreCountAnimation ScoreAnimation;

        /// <summary>
        /// True from a started run until OnScoreAnimationComplete. HandleSkip reads it through
        /// IsAnimationGoing.
        /// </summary>
        private bool _isAnimationGoing;
        /// <summary>
        /// Checked at each step of both coroutines and of GetPlayerBackScript's search.
        /// </summary>
        private bool _skipAnimation;
        private bool _showBingo;
        /// <summary>
        /// Set once the card count-up and ease-back finish, are skipped, or are not needed.
        /// </summary>
        private bool _playerCardAnimationComplete;
        /// <summary>
        /// Tracks an unpaired ManualSpeedSignal.Send(true) so OnDisable can release it.
        /// </summary>
        private bool _speedSignalHeld;
        /// <summary>
        /// Vector3.zero doubles as "not captured", and ResetAnimation restores only non-zero
        /// values.
        /// </summary>
        private Vector3 _startScale;
        private Vector3 _startPosition;
        private PlayerBackScript _playerBack;
        private int _finalScore;
        private IList<PlayData> _moveData;
        private List< AdvancedSquareType > _squareTypes;

        public bool IsAnimationGoing {
            get { return _isAnimationGoing; }
        }

        /// <summary>
        /// Completes at once if the board is missing or the object is inactive, so listeners on
        /// OnComplete still hear back. If the engine singleton is null, nothing starts and
        /// OnComplete is not raised.
        /// </summary>
        public void StartAnimation( List<AdvancedSquareType> squareTypes=null ) {
            if (Board == null) {
                if ((this as ILoggable).IsLogEnabled())
                    (this as ILoggable).LogError("Board not set in GameScoreAnimation");
                OnComplete.Invoke();
                return;
            }

            if (!gameObject.activeInHierarchy) {
                OnComplete.Invoke();
                return;
            }

            _squareTypes = squareTypes;
            EngineAPI apiInstance = Singleton<EngineAPI>.Instance;
            if ( apiInstance != null ) {
                _skipAnimation = false;
                _playerCardAnimationComplete = false;
                int score = 0;
                _startScale = Vector3.zero;
                _startPosition = Vector3.zero;

                Move moveData = Game.ScrabblePlayerHelper.GetLastMove();
                // Bingo is shown only for a local player's move, judged from the last move
                // returned by ScrabblePlayerHelper.
                _showBingo = moveData != null && apiInstance.GetPlayer(moveData.PlayerId).PlayerType == PlayerType.playerTypeLocal && moveData.IsBingo;
                Move mostRecentMove = apiInstance.Match != null ? apiInstance.Match.MostRecentMove : null;
                List<ScrabbleWord> wordList = mostRecentMove != null ? mostRecentMove.WordList : new List<ScrabbleWord>();
                // Sums the word points and adds 50 for a bingo: words worth 12 and 8 with a bingo
                // give 70. With no recent move the list is empty.
                foreach(ScrabbleWord word in wordList) {
                    score += word.WordPoints;
                }
                if (_showBingo)
                    score += 50;
                if ( mostRecentMove != null ) {
                    _moveData = mostRecentMove.PlayDataList;
                } else {
                    _moveData = null;
                }

                // Passing this makes the counter call back into the delegate methods below,
                // including OnScoreCountAnimationComplete.
                ScoreAnimation.PlayScoreCounting( wordList, this );

                _playerBack = GetPlayerBackScript();

                // Without a card or score text there is nothing to animate, so the card half
                // counts as done. The final score is still recorded when a card exists, so
                // ResetAnimation can write it.
                if ( _playerBack == null || _playerBack.Score == null ) {
                    if ( _playerBack != null )
                        _finalScore = _playerBack.UserScore + score;
                    _playerCardAnimationComplete = true;
                } else {
                    RectTransform scoreTextTransform = _playerBack.Score.rectTransform;

                    _startScale = scoreTextTransform.localScale;
                    _startPosition = scoreTextTransform.localPosition;

                    _finalScore = _playerBack.UserScore + score;

                    StartCoroutine( UpdatePlayerScore( _playerBack, _startPosition, _startScale, _playerBack.UserScore,
                       _finalScore ) );
                }

                _isAnimationGoing = true;
            }

        }

        /// <summary>
        /// Only raises the flag and forwards to the counter. The coroutine loops react on their
        /// next step.
        /// </summary>
        public void SkipAnimation() {
            _skipAnimation = true;

            if ( ScoreAnimation.IsAnimationGoing ) {
                ScoreAnimation.SkipAnimation();
            }

        }

        private void OnDisable() {

            // If we skip, but the animation is set to disable, it does so before finishing
            // We need to reset objects to base

            if (_skipAnimation && _isAnimationGoing) {
                ResetAnimation();
            }

            // Pairs the Send(true) from UpdatePlayerScore with a Send(false) when the component is
            // disabled before that coroutine reaches its own release.
            if ( _speedSignalHeld ) {
                Game.ActivityManager.ManualSpeedSignal.Send(false);
                _speedSignalHeld = false;
            }
        }

        /// <summary>
        /// Puts the score text back to its captured transform and writes the final score, then
        /// clears the state so a second call does nothing. The start values are non-zero only when
        /// a score text existed, so Score is not touched when it was null.
        /// </summary>
        private void ResetAnimation() {

            if ( _playerBack != null ) {
                if ( _startScale != Vector3.zero ) {
                    _playerBack.Score.rectTransform.localScale = _startScale;
                    _startScale = Vector3.zero;
                }

                if ( _startPosition != Vector3.zero ) {
                    _playerBack.Score.rectTransform.localPosition = _startPosition;
                    _startPosition = Vector3.zero;
                }

                _playerBack.UserScore = _finalScore;
                _finalScore = 0;
                _playerBack = null;
            }

        }

        /// <summary>
        /// Finds the card whose player, looked up by the card's PlayerIndex, made the most recent
        /// move. Children without a PlayerBackScript are passed over, and the search returns null
        /// once a skip is requested.
        /// </summary>
        private PlayerBackScript GetPlayerBackScript() {
            Match match = Singleton<EngineAPI>.Instance.Match;
            Move mostRecentMove = match != null ? match.MostRecentMove : null;
            PlayerBackScript result = null;

            if ( mostRecentMove != null ) {

                string playerToFind = mostRecentMove.PlayerId;

                for ( int playerIndex = 0; playerIndex < PlayersPlaceholder.childCount && !_skipAnimation; playerIndex++ ) {
                    RectTransform playerTransform = PlayersPlaceholder.GetChild(playerIndex) as RectTransform;
                    PlayerBackScript playerBack = playerTransform.GetComponent<PlayerBackScript>();

                    if ( playerBack != null ) {
                        Player player = match.MatchData.GetPlayerByIndex(playerBack.PlayerIndex);

                        if ( player.PlayerId == playerToFind ) {
                            result = playerBack;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Polls once per frame until the card half finishes or a skip is requested, then ends the
        /// run. Unlike the direct path in OnScoreCountAnimationComplete, it does not call
        /// ResetAnimation.
        /// </summary>
        private System.Collections.IEnumerator WaitForPlayerCardAnimation() {
            while( !_playerCardAnimationComplete && !_skipAnimation ) {
                yield return null;
            }

            OnScoreAnimationComplete();

        }

        private System.Collections.IEnumerator UpdatePlayerScore(PlayerBackScript playerBack, Vector3 startPosition, Vector3 startScale,
          int startScore, int finalScore) {

            // Requests manual speed while counting. It is released at the end of this coroutine or
            // in OnDisable.
            Game.ActivityManager.ManualSpeedSignal.Send(true);
            _speedSignalHeld = true;

            RectTransform scoreTextTransform = (playerBack.Score as Graphic).rectTransform;
            Vector3 maxScale = startScale;
            maxScale *= NormalToMaxScoreSizeRatio;
            Vector3 finalPosition = startPosition;
            // The text shifts by a sixth of its width: right when left-aligned, left otherwise. A
            // text 120 units wide moves 20.
            float scoreCounterPositionOffset = scoreTextTransform.rect.width / 6;

            if ( UIUtils.IsTextLeftAligned( playerBack.Score ) )
                finalPosition.x += scoreCounterPositionOffset;
            else
                finalPosition.x -= scoreCounterPositionOffset;

            float startToMaxScaleTime = ScoreScaleChangeTime / 2f;
            float maxToStartScaleTime = ScoreScaleChangeTime / 2f;

            int score = finalScore - startScore;
            float currentTime = 0.0f;

            // Adds one point per tick, so the loop runs at most finalScore - startScore times, and
            // a zero or negative gain skips it. Lerp clamps t at 1, so after 0.5 s the text holds
            // its peak size.
            while ( score > 0 ) {

                // A skip restores the text and jumps to the final score at once.
                if ( _skipAnimation ) {
                    scoreTextTransform.localScale = startScale;
                    scoreTextTransform.localPosition = startPosition;
                    playerBack.UserScore = finalScore;
                    _playerCardAnimationComplete = true;
                    break;
                }

                playerBack.UserScore ++;

                // Stops on the tick that reaches the total. Counting from 100 to 125, the
                // increment to 125 breaks before another wait.
                if ( playerBack.UserScore >= finalScore ) {
                    break;
                }

                score--;
                currentTime += Time.deltaTime;
                scoreTextTransform.localScale = Vector3.Lerp( startScale, maxScale, currentTime / startToMaxScaleTime );
                scoreTextTransform.localPosition =
                    Vector3.Lerp( startPosition, finalPosition, currentTime / startToMaxScaleTime );
                yield return new WaitForSeconds(ScoreCounterTickDelay);
            }

            currentTime = 0.0f;

            // Eases back per frame over 0.5 s. Unity's Vector3 equality is approximate, so the
            // loop ends once t reaches 1.
            while ( scoreTextTransform.localScale != startScale || scoreTextTransform.localPosition != startPosition ) {

                if ( _skipAnimation ) {
                    scoreTextTransform.localScale = startScale;
                    scoreTextTransform.localPosition = startPosition;
                    _playerCardAnimationComplete = true;
                    break;
                }

                currentTime += Time.deltaTime;
                scoreTextTransform.localScale = Vector3.Lerp( maxScale, startScale, currentTime / maxToStartScaleTime );
                scoreTextTransform.localPosition =
                    Vector3.Lerp( finalPosition, startPosition, currentTime / maxToStartScaleTime );
                yield return null;

            }

            // Reached after a normal finish or after a skip break in either loop.
            Game.ActivityManager.ManualSpeedSignal.Send(false);
            _speedSignalHeld = false;
            _playerCardAnimationComplete = true;

        }

        private void OnScoreAnimationComplete() {
            _isAnimationGoing = false;
            OnComplete.Invoke();
        }

#region IScoreCounterAnmDelegate
        /// <summary>
        /// Called by the counter. The run ends here only if the card half is also done or a skip
        /// was requested; otherwise it waits for the card half.
        /// </summary>
        public void OnScoreCountAnimationComplete() {
            if ( _playerCardAnimationComplete || _skipAnimation) {

                ResetAnimation();

                OnScoreAnimationComplete();
            } else {
                //player card animation hasn't completed
                StartCoroutine( WaitForPlayerCardAnimation() );
            }
        }

        public ScoreBadge.Style GetScoreCountBadgeStyle() {
            return ScoreBadge.Style.Player;
        }

        public bool NeedShowBingo() {
            return _showBingo;
        }

        public bool IsShowingTemporary() {
            return false;
        }

        /// <summary>
        /// During a tiered fall event below tier 3, any special square qualifies; otherwise only
        /// squares covered by tiles of the last move do. In both cases the point must belong to one
        /// of the supplied square types, so with no types passed to StartAnimation this is always
        /// false.
        /// </summary>
        public bool NeedShowAdditionalSquareAnimation(Point tilePositionInGrid) {

            bool test = false;

            FallEventEvent activeFallEvent = Singleton<Events_Manager>.Instance.FallEvent;
            if ( activeFallEvent != null ) {
                test = activeFallEvent.TierLevel != 3 && activeFallEvent.IsTieredEvent;
            }

            if (!test) {
                foreach ( PlayData data in _moveData ) {

                    if ( data.Column == tilePositionInGrid.X && data.Row == tilePositionInGrid.Y ) {
                        test = true;
                        break;
                    }

                }
            }

           

            if ( _squareTypes != null && test ) {
                foreach(AdvancedSquareType squareType in _squareTypes ) {
                    if ( squareType.HasSquareInPoint( tilePositionInGrid ) )
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the sprite of the first type that contains the point.
        /// </summary>
        public Sprite GetSpecialSquareSprite( Point squarePosition ) {
            foreach(AdvancedSquareType type in _squareTypes ) {
                if ( type.HasSquareInPoint(squarePosition))
                    return type.SpriteForPoint(squarePosition);
            }

            return null;
        }
#endregion
    }
}
