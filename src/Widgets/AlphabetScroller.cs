/*
 * Drives a vertical strip of toggles used as a letter index. Start collects the Toggles under
 * AlphabetTransform and reads each letter from its child Text, so _toggleList and _letters share
 * indices. A user check raises the SetOnValueChanged callback, and the first and last toggles act
 * as end selectors. SelectLetter selects from outside and tweens the strip into view.
 * UpdateSelected keeps the selection within the visible window. Two flags stop these paths from
 * feeding back into each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using DG.Tweening;

namespace Widgets
{
    public class AlphabetScroller : UIBehaviour
    {
        private const float AUTOSCROLL_TIME      = 0.5f;
        private const int MIN_LETTERS_ARRAY_LENGTH = 2; // two items to hold first and last selector on ALL variant 
        private const int EFIGS_LETTER_OFFSET = 1;
        private const char FIRST_EFIGS_LETTER = 'A';
        private const char LAST_EFIGS_LETTER = 'Z';
        private const char DEFAULT_SYMBOL = '#';

        [SerializeField]
        private RectTransform AlphabetTransform;

        private List<Toggle> _toggleList = new List<Toggle>();
        private System.Action<char, bool, bool> _onValueChanged = null;
        /// <summary>
        /// Cleared by a non-internal SelectLetter so the toggle event it triggers is not echoed to
        /// the listener; OnValueChanged sets it back.
        /// </summary>
        bool _needHandleValueChanged = true;// used to prevent cycling while implementing autoscrolling
        /// <summary>
        /// True while a DOTween scroll runs; UpdateSelected returns early then, so the moving strip
        /// can't override the letter just chosen.
        /// </summary>
        bool _autoscrollInProgress = false;
        DG.Tweening.Tweener _tweener;
        private List<char> _letters = new List<char>();

        private float ScrollContentOffset
        {
            get 
            {
                return AlphabetTransform.anchoredPosition.y;    
            }
        }

        /// <summary>
        /// Treats every toggle as equally tall, e.g. a strip 540 high with 27 toggles gives 20 per
        /// letter.
        /// </summary>
        private float LetterHeight
        {
            get
            {
                if(_toggleList != null)
                {
                    return AlphabetTransform.rect.height / _toggleList.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// The getter returns -1 when no toggle is on; the setter ignores indices at or past the
        /// end of the list.
        /// </summary>
        private int SelectedIndex
        {
            get
            {
                int currentIndex = 0;
                if(_toggleList != null)
                {
                    currentIndex = _toggleList.FindIndex(t => t.isOn);
                }
                return currentIndex;
            }

            set
            {
                if(_toggleList != null && _toggleList.Count > value)
                {
                    _toggleList[value].isOn = true;
                }
            }
        }

        #region UIBehaviour interface
        protected override void Start()
        {
            base.Start();

            // Index i is later placed i letter heights from the top, so hierarchy order has to
            // match on-screen order.
            AlphabetTransform.GetComponentsInChildren<Toggle>(_toggleList);
            for(int i = 0; i < _toggleList.Count; i++)
            {
                _toggleList[i].onValueChanged.AddListener(OnValueChanged);
                _letters.Add(GetLetterByIndex(i));
            }
        }
        #endregion

        public void SetOnValueChanged(Action<char, bool, bool> action)
        {
            _onValueChanged = action;
        }

        public void OnValueChanged(bool isChecked)
        {
            if (!isChecked)
            {
                return;
            }

            if(_needHandleValueChanged && (_onValueChanged != null))
            {
                int index = SelectedIndex;
                char chValue = DEFAULT_SYMBOL;
                bool isFirst = false;
                bool isLast = false;
                // End toggles report the letter next to them, flagged by isFirst or isLast: index
                // 0 reports _letters[1] and the last reports _letters[Count - 2].
                if(index == 0)
                {
                    chValue = _letters[EFIGS_LETTER_OFFSET];
                    isFirst = true;
                }
                else if(index == _letters.Count - 1)
                {
                    chValue = _letters[_letters.Count - 1 - EFIGS_LETTER_OFFSET];
                    isLast = true;
                }
                else
                {
                    chValue = _letters[index];
                }

                _onValueChanged(chValue, isFirst, isLast);
            }
            _needHandleValueChanged = true;
        }

        /// <summary>
        /// Case-insensitively, letters before 'A' go to the first toggle and letters after 'Z' go
        /// to the last. Otherwise it picks the last strip letter within A–Z that is not after the
        /// given one. For example, 'Q' on a strip holding O and R selects O.
        /// </summary>
        public void SelectLetter(char letter, bool internalSelect = false)
        {
            if (_letters.Count >= MIN_LETTERS_ARRAY_LENGTH)
            {
                int index = 0;
                if (CompareLetters(letter, FIRST_EFIGS_LETTER) < 0)
                {
                    index = 0;
                }
                else if (CompareLetters(letter, LAST_EFIGS_LETTER) > 0)
                {
                    index = _letters.Count - 1;
                }
                else
                {
                    char lastOrDefault = _letters.LastOrDefault(l => CompareLetters(l, letter) <= 0 && 
                                                                    CompareLetters(l, FIRST_EFIGS_LETTER) >= 0 &&
                                                                    CompareLetters(l, LAST_EFIGS_LETTER) <= 0);
                    index = _letters.IndexOf(lastOrDefault);
                }

                // An internal call (from UpdateSelected) always reselects and lets the callback
                // fire, without scrolling. An outside call acts only on a change, mutes the
                // callback and then scrolls the letter into view.
                if(internalSelect || SelectedIndex != index)
                {
                    _needHandleValueChanged = internalSelect;
                    SelectedIndex = index;
                    if (!internalSelect)
                    {
                        ScrollToIndex(index);
                    }
                }
            }
        }

        char GetLetterByIndex(int index)
        {
            if(_toggleList != null && _toggleList.Count > index)
            {
                return _toggleList[index].transform.GetComponentInChildren<Text>().text[0];
            }
            return DEFAULT_SYMBOL;
        }

        public void UpdateSelected()
        {
            if (_autoscrollInProgress)
            {
                return;
            }

            int startIndex = GetFirstVizibleIndex();
            int endIndex = GetLastVisibleIndex();

            int selectedIndex = SelectedIndex;

            // If the checked toggle has left the window, the nearest visible edge letter is
            // selected internally, which notifies the listener.
            if (selectedIndex < startIndex)
            {
                SelectLetter(_letters[startIndex], true);
            }
            else if(selectedIndex > endIndex)
            {
                SelectLetter(_letters[endIndex], true);
            }
        }

        private int GetFirstVizibleIndex()
        {
            int index = 0;
            if (LetterHeight > 0f)
            {
                // Rounds the scroll offset to whole letters, e.g. an offset of 100 with 20-unit
                // letters gives index 5.
                index = (int)Math.Round(ScrollContentOffset / LetterHeight);
            }
            return index;
        }

        private int GetLastVisibleIndex()
        {
            int index = _toggleList.Count - 1;
            if (LetterHeight > 0f)
            {
                // Viewport bottom in letters, minus one, e.g. offset 100, viewport 200 and letter
                // 20 give round(300 / 20) - 1 = 14.
                index = (int)Math.Round((ScrollContentOffset + (transform as RectTransform).rect.height) / LetterHeight) - 1;
            }
            return index;
        }

        /// <summary>
        /// Scrolls only when the letter lies outside the viewport: above it, the letter is brought
        /// to the top; below it, to the bottom. E.g. letter 20, viewport 200, offset 0, index 12:
        /// the target is 240, and 240 + 20 &gt; 200, so the strip moves to 240 - 200 + 20 = 60.
        /// </summary>
        private void ScrollToIndex(int letterIndex)
        {
            float letterHeight = LetterHeight;
            float targetPositionWithoutUserPos = letterIndex * letterHeight;
            float currentOffset = targetPositionWithoutUserPos - ScrollContentOffset;
            float scrollHeight = (transform as RectTransform).rect.height;
            if (currentOffset < 0)
            {
                PerformAutoscrollToPosition(targetPositionWithoutUserPos, AUTOSCROLL_TIME);
            }
            else if (currentOffset + letterHeight > scrollHeight)
            {
                PerformAutoscrollToPosition(targetPositionWithoutUserPos - scrollHeight + letterHeight, AUTOSCROLL_TIME);
            }
        }

        void PerformAutoscrollToPosition(float yPosition, float time)
        {
            // A running tween is killed first so two tweens never drive the anchored Y at once.
            if(_tweener != null)
            {
                _tweener.Kill();
            }

            _autoscrollInProgress = true;
            _tweener = AlphabetTransform.DOAnchorPosY(yPosition, time);
            _tweener.OnComplete(this.OnCompleteScrolling);
        }

        private void OnCompleteScrolling()
        {
            _autoscrollInProgress = false;
        }

        private int CompareLetters(char letter1, char letter2)
        {
            return string.Compare(letter1.ToString(), letter2.ToString(), true);
        }
    }
}
