/*
 * Plays the teacher's suggested word on the board. StartAnimation launches ShowTeacherWord, which
 * pops in the tiles of the first word one by one through PlaceTile coroutines that scale and fade
 * each tile in, counting them in _tilesToBePlaced. WaitForAllTilesPlaced then hands the words to
 * ScoreCountAnimation, which queries the delegate methods and ends in
 * OnScoreCountAnimationComplete, invoking OnComplete. Setting _skipAnimation places the remaining
 * tiles at once, and when set before the word loop ends the total score is shown directly without
 * the counting animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Elements;
using cyteria.bellevo.framework;
using UnityEngine;

namespace Widgets
{
    public class TeacherScoreAnimation : MonoBehaviour, ILoggable, UI.ISkippableAnimation, ScoreCountAnimation.IDelegate
    {
        public Board Board;
        public ScoreCountAnimation ScoreAnimation;
        public Action OnComplete;

        public const float DelayBetweenTiles = 0.05f;
        public float TileScaleChangeTime = 0.3f;

        private bool _isAnimationGoing;
        private bool _skipAnimation;
        private bool _showBingo;

        /// <summary>
        /// Number of PlaceTile coroutines still running; it is forced to 0 on skip and can then
        /// drop below zero as those coroutines finish, which the wait loop tolerates by testing for
        /// greater than zero.
        /// </summary>
        private int _tilesToBePlaced;

        public bool IsAnimationGoing
        {
            get { return _isAnimationGoing; }
        }

        public void StartAnimation(List<ScrabbleWord> words, LangID language, bool isBingo, bool skipImmediately = false)
        {
            if (Board == null)
            {
                this.LogError("Board not set in TeacherScoreAnimation");
                return;
            }

            Engine.EngineAPI engine = Singleton<Engine.EngineAPI>.Instance;
            // Coroutines cannot be started on an inactive object, so without an active object or
            // an engine the animation is reported complete at once. A missing Board above returns
            // without calling OnComplete.
            if (engine != null && gameObject.activeInHierarchy)
            {
                _skipAnimation = skipImmediately;
                _showBingo = isBingo;
                _tilesToBePlaced = 0;
                // When skipping immediately, IsAnimationGoing stays false for the whole run.
                _isAnimationGoing = !skipImmediately;
                StartCoroutine(ShowTeacherWord(words, language));
            }
            else
            {
                OnScoreCountAnimationComplete();
            }
        }

        public void SkipAnimation()
        {
            _skipAnimation = true;

            // Also skips the score counting if that phase is already running.
            if (ScoreAnimation.IsAnimationGoing)
            {
                ScoreAnimation.SkipAnimation();
            }
        }

        private IEnumerator ShowTeacherWord(List<ScrabbleWord> words, LangID language)
        {
            // Scores are reset before the empty check, so an empty word list still clears the
            // badges. In that case the animation completes at once.
            Board.ResetScores();

            if (words.Empty())
            {
                OnScoreCountAnimationComplete();
                yield break;
            }

            // The animation works on a new list of ScrabbleWord objects built from the inputs.
            var wordsCopy = new List<ScrabbleWord>();
            foreach (var word in words)
            {
                wordsCopy.Add(new ScrabbleWord(word));
            }

            // Only the first word's tiles are animated; the other words only add to the score.
            List<PlayData> wordPlayData = wordsCopy.First().GetWordPlayData();
            for (int i = 0; i < wordPlayData.Count; i++)
            {
                if (_skipAnimation)
                {
                    // Places the rest from the current index and plays one sound for all of them.
                    PlaceAllTilesLeft(wordPlayData, i, language);
                    Singleton<Audio.AudioSignals>.Instance.TileToBoard.Send();
                    break;
                }
                var playData = wordPlayData[i];

                GameObject tileInCell = Board.GetTileAt(playData.Column, playData.Row);
                // Cells that already show an active tile are skipped, so only newly placed letters
                // animate and are counted.
                if (tileInCell != null && tileInCell.activeSelf)
                {
                    continue;
                }
                
                _tilesToBePlaced++;
                StartCoroutine(PlaceTile(playData, language));
                // Tiles start 0.05 s apart and animate in parallel.
                yield return new WaitForSeconds(DelayBetweenTiles);
            }

            if (_skipAnimation)
            {
                // The skip path places tiles for every entry from index 0, shows the summed score
                // and completes without ScoreCountAnimation.
                PlaceAllTilesLeft(wordPlayData, 0, language); 
                ShowTotalScore(wordsCopy);
                OnScoreCountAnimationComplete();
            }
            else
            {
                StartCoroutine(WaitForAllTilesPlaced(wordsCopy));                
            }
        }

        private IEnumerator PlaceTile(PlayData playData, LangID language)
        {
            Tile tileWidget = Board.PlaceTemporaryTile(playData, language, TileState.OnBoardTeacherGood);
            Transform tileTransform = tileWidget.gameObject.transform;
            // The tile's own scale is the target; it grows from zero to it.
            Vector3 finalScale = tileTransform.localScale;
            CanvasGroup tileCanvasGroup = tileWidget.gameObject.GetComponent<CanvasGroup>();
            if (tileCanvasGroup != null)
            {
                tileCanvasGroup.alpha = 0f;                
            }

            float currentTime = 0f;
            while (currentTime < TileScaleChangeTime)
            {
                if (_skipAnimation)
                {
                    tileTransform.localScale = finalScale;                    
                    if (tileCanvasGroup != null)
                    {
                        tileCanvasGroup.alpha = 1f;
                    }
                    _tilesToBePlaced = 0;
                    break;
                }
                currentTime += Time.deltaTime;

                tileTransform.localScale = Vector3.Lerp(Vector3.zero, finalScale, currentTime / TileScaleChangeTime);
                // Opacity follows the scale: with TileScaleChangeTime 0.3 and 0.15 s elapsed the
                // scale is half and the alpha 0.5.
                float opacity = (tileTransform.localScale.x / finalScale.x);
                if (tileCanvasGroup != null)
                {
                    tileCanvasGroup.alpha = opacity;                    
                }
                yield return null;
            }
            Singleton<Audio.AudioSignals>.Instance.TileToBoard.Send();
            _tilesToBePlaced--;
        }


        private IEnumerator WaitForAllTilesPlaced(List<ScrabbleWord> words)
        {
            // Ends early on skip; the score counting still starts afterwards.
            while (_tilesToBePlaced > 0 && !_skipAnimation)
            {
                yield return null;
            }
            ScoreAnimation.PlayScoreCounting(words, this);
        }

        private void PlaceAllTilesLeft(List<PlayData> word, int startIndex, LangID language)
        {
            for (int i = startIndex; i < word.Count; i++)
            {
                Board.PlaceTemporaryTile(word[i], language, TileState.OnBoardTeacherGood);
            }
            _tilesToBePlaced = 0;
        }

        private void ShowTotalScore(List<ScrabbleWord> words)
        {
            int wordTotalScore = 0;
            foreach (var word in words)
            {
                wordTotalScore += word.WordPoints;
            }
            if (_showBingo)
            {
                // Bingo adds a fixed 50: words worth 12 and 8 with a bingo show 70. The badge is
                // placed at the first word.
                wordTotalScore += 50;
            }

            Board.ShowScore(words.First(), ScoreBadge.Style.Teacher, wordTotalScore);
        }

        #region ScoreCountAnimation.IDelegate
        public void OnScoreCountAnimationComplete()
        {
            // OnComplete runs before the flag is cleared, so IsAnimationGoing still reads true
            // inside the callback.
            if (OnComplete != null)
            {
                OnComplete();
            }
            _isAnimationGoing = false;
        }

        /// <summary>
        /// The remaining delegate answers fix the teacher badge style, temporary tiles and no
        /// special square effects.
        /// </summary>
        public ScoreBadge.Style GetScoreCountBadgeStyle()
        {
            return ScoreBadge.Style.Teacher;
        }

        public bool NeedShowBingo()
        {
            return _showBingo;
        }

        public bool IsShowingTemporary()
        {
            return true;
        }

        public bool NeedShowAdditionalSquareAnimation(Utils.Point tilePositionInGrid)
        {
            return false;
        }

        public Sprite GetSpecialSquareSprite(Utils.Point squarePosition)
        {
            return null;
        }
        #endregion
    }
}
