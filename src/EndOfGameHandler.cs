/*
 * Drives the end-of-game popup: it counts each player's scores up digit by digit, switches between
 * the stats and board views, and closes with the action the player picked. StartScoreCounterAnim
 * pauses the animation and starts one coroutine per player, and Update lets the animation resume
 * once every total counter has finished; skipping writes the final values at once. Rows are found
 * by name under the players area, numbered from one in the order of EOGView.OrderedUsers. A button
 * press only stores the choice and starts the close animation, and OnCloseAnimFinished acts on it
 * afterward and closes the popup.
 */
using Audio;

using Game;

using Network;

using cyteria.bellevo.framework;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


public class EndOfGameHandler : BasePopupHandler
{
    /// <summary>
    /// Row i in OrderedUsers maps to this path with i + 1 appended, e.g. EOGPlayer1 for the first
    /// player.
    /// </summary>
    private const string PATH_TO_PLAYER = "EOGPlayersArea/EOGPlayer";

    private enum EOGButtonType
    {
        None,
        Rematch,
        ViewBoard,
        Close
    }

    /// <summary>
    /// Set by OnButtonPressed and OnRematch and read once the close animation finishes.
    /// </summary>
    private EOGButtonType _btnPressed;
        
    public RectTransform EndOfGameWindow;
    public RectTransform RematchButton;
    public RectTransform BoardViewStatsButton;
    public RectTransform BoardRematchButton;
    public Button FBShareButton;

    public List<Sprite> RankSprites = new List<Sprite>();

    /// <summary>
    /// Time passed to Animation.Jump when the animation is skipped.
    /// </summary>
    public float EOGClipLength = 3.56f;

    public float PlayerAreaHeight;
    
    private const float DEFAULT_COUNTER_TICK_TIME = 0.03f;

    /// <summary>
    /// True while counter coroutines run; clearing it ends their loops at the next check.
    /// </summary>
    private bool _isScoreCounting = false;
    /// <summary>
    /// Once set, a later StartScoreCounterAnim writes the final values instead of counting.
    /// </summary>
    private bool _skipScoreCounterAnim = false;

	public float ScoreCountingAnimationTickTime = DEFAULT_COUNTER_TICK_TIME;

    /// <summary>
    /// An array of structs, so counters change in place through the index; copying an element to a
    /// local and changing that would leave the array untouched.
    /// </summary>
    private ScoreCounterInfo[] _scoreCounterInfos;

    private EndOfGameView EOGView
    {
        get
        {
            return View as EndOfGameView;
        }
    }

    public void OnEOGAnimFinished()
    {
        // The back action can close the popup only from the end of the intro animation until the
        // close animation finishes.
        Singleton<UISignals>.Instance.Back.AddListener(OnCloseEOG);
        DisableFullScreenButton();
    }

    public void OnCloseAnimFinished()
    {
        Singleton<UISignals>.Instance.Back.RemoveListener(OnCloseEOG);

        // Rematch and Close call into the view; None and ViewBoard only close.
        switch(_btnPressed)
        {
            case EOGButtonType.Rematch:
            EOGView.OnRematch();
            break;

            case EOGButtonType.Close:
            EOGView.OnCloseEOG();
            break;
        }
        Animation.enabled = false;
        Close();
    }

    public void StartScoreCounterAnim()
    {
        if (!_skipScoreCounterAnim)
        {
            // Sized by the user count; a null user gets no coroutine.
            _scoreCounterInfos = new ScoreCounterInfo[EOGView.OrderedUsers.Count];
            _isScoreCounting = true;

            for (int player = 0; player < EOGView.OrderedUsers.Count; player++)
            {
                var user = EOGView.OrderedUsers[player].Key;
                if (user == null)
                {
                    continue;
                }

                _scoreCounterInfos[player].CurrentPoints = 0;
                _scoreCounterInfos[player].MaxPoints = user.ModifiedScore;

                _scoreCounterInfos[player].CurrentTilesLeft = 0;
                // The modifier counts up as a magnitude, with its sign kept in a separate flag.
                _scoreCounterInfos[player].MaxTilesLeft = Mathf.Abs(user.ScoreModifier);
                _scoreCounterInfos[player].IsTilesLeftNegative = user.ScoreModifier < 0;
				
				_scoreCounterInfos[player].CurrentTotalScore = 0;
				_scoreCounterInfos[player].MaxTotalScore = user.Points;

                StartCoroutine(UpdatePlayersScore(player));
            }
            // Holds the animation while counting; Update sets the speed back to 1 when all totals
            // are done.
            Animation.speed = 0;
        }
        else
        {
            SkipScoreCounting();
        }
    }

    private void SkipScoreCounting()
    {
        // Later starts will skip counting, and running coroutines leave their loop once the
        // counting flag is cleared.
        _skipScoreCounterAnim = true;
        _isScoreCounting = false;

        for (int i = 0; i < EOGView.OrderedUsers.Count; i++)
        {
            EOGPlayer player = GameObject.Find(PATH_TO_PLAYER + (i + 1)).GetComponent<EOGPlayer>();
            var user = EOGView.OrderedUsers[i].Key;

            player.UpdatePoints(user.ModifiedScore);
            player.UpdateScoreModifier(user.ScoreModifier);
            player.UpdateTotal(user.Points);
        }
    }

    private void Update()
    {
        if (_isScoreCounting)
        {
            bool areAllCountersFinished = true;
            for (int player = 0; player < EOGView.OrderedUsers.Count; player++)
            {
                // Only the total counter is checked, as it is the last of the three phases in each
                // coroutine.
                if (!_scoreCounterInfos[player].IsTotalScoreCounterFinished)
                    areAllCountersFinished = false;
            }

            if (areAllCountersFinished)
                Animation.speed = 1;
        }
    }

    /// <summary>
    /// Runs one player's three counters in order, points, then modifier, then total, one step per
    /// ScoreCountingAnimationTickTime, until the total is done or counting is stopped.
    /// </summary>
    private IEnumerator UpdatePlayersScore(int playerIndex)
    {
        while (!_scoreCounterInfos[playerIndex].IsTotalScoreCounterFinished && _isScoreCounting)
        {
            if (!_scoreCounterInfos[playerIndex].IsPointsCounterFinished)
            {
                UpdatePointsCounter(playerIndex);
                yield return new WaitForSeconds(ScoreCountingAnimationTickTime);
            }
            else if (!_scoreCounterInfos[playerIndex].IsTilesLeftCounterFinished)
            {
                UpdateTilesLeftCounter(playerIndex);
                yield return new WaitForSeconds(ScoreCountingAnimationTickTime);
            }
            else if (!_scoreCounterInfos[playerIndex].IsTotalScoreCounterFinished)
            {
                UpdateTotalScoreCounter(playerIndex);
                yield return new WaitForSeconds(ScoreCountingAnimationTickTime);
            }
        }

        yield return null;
    }

    /// <summary>
    /// Raises by one the most significant digit still below the target's digit. Example with target
    /// 305: 100, 200, 300, 301, 302, 303, 304, 305, eight ticks in all.
    /// </summary>
    private void UpdatePointsCounter(int playerIndex)
    {
        int digitsCount = GetDigitsCount(_scoreCounterInfos[playerIndex].MaxPoints);
        int oldNumber = _scoreCounterInfos[playerIndex].CurrentPoints;

        int[] currentDigits = GetDigits(oldNumber, digitsCount);
        int[] maxDigits = GetDigits(_scoreCounterInfos[playerIndex].MaxPoints, digitsCount);
        int digitToIncreaseIndex = GetDigitToIncreaseIndex(currentDigits, maxDigits);
        if (digitToIncreaseIndex > -1)
        {
            currentDigits[digitToIncreaseIndex] = currentDigits[digitToIncreaseIndex] + 1;
        }
        int newNumber = 0;
        for (int i = 0; i < currentDigits.Length; i++)
        {
            newNumber += currentDigits[i] * System.Convert.ToInt32(Mathf.Pow(10, currentDigits.Length - i - 1));
        }

        // Reaching or passing the target, or a step that changes nothing, ends this counter at the
        // exact target.
        if (newNumber >= _scoreCounterInfos[playerIndex].MaxPoints || oldNumber == newNumber)
        {
            newNumber = _scoreCounterInfos[playerIndex].MaxPoints;
            _scoreCounterInfos[playerIndex].IsPointsCounterFinished = true;
        }
            
        _scoreCounterInfos[playerIndex].CurrentPoints = newNumber;

        EOGPlayer player = GameObject.Find(PATH_TO_PLAYER + (playerIndex + 1)).GetComponent<EOGPlayer>();
        player.UpdatePoints(newNumber);
    }

    private void UpdateTilesLeftCounter(int playerIndex)
    {
        // The digits step toward MaxTilesLeft, and the row always shows the final modifier.
        int digitsCount = GetDigitsCount(_scoreCounterInfos[playerIndex].MaxTilesLeft);
        int oldNumber = _scoreCounterInfos[playerIndex].CurrentTilesLeft;

        int[] currentDigits = GetDigits(_scoreCounterInfos[playerIndex].CurrentTilesLeft, digitsCount);
        int[] maxDigits = GetDigits(_scoreCounterInfos[playerIndex].MaxTilesLeft, digitsCount);
        int digitToIncreaseIndex = GetDigitToIncreaseIndex(currentDigits, maxDigits);
        if (digitToIncreaseIndex > -1)
        {
            currentDigits[digitToIncreaseIndex] = currentDigits[digitToIncreaseIndex] + 1;
        }
        int newNumber = 0;
        for (int i = 0; i < currentDigits.Length; i++)
        {
            newNumber += currentDigits[i] * System.Convert.ToInt32(Mathf.Pow(10, currentDigits.Length - i - 1));
        }

        if (newNumber >= _scoreCounterInfos[playerIndex].MaxTilesLeft || oldNumber == newNumber)
        {
            newNumber = _scoreCounterInfos[playerIndex].MaxTilesLeft;
            _scoreCounterInfos[playerIndex].IsTilesLeftCounterFinished = true;
        }

        _scoreCounterInfos[playerIndex].CurrentTilesLeft = newNumber;

        EOGPlayer player = GameObject.Find(PATH_TO_PLAYER + (playerIndex + 1)).GetComponent<EOGPlayer>();
        player.UpdateScoreModifier((_scoreCounterInfos[playerIndex].IsTilesLeftNegative ? -1 : 1) * _scoreCounterInfos[playerIndex].MaxTilesLeft);
    }

    private void UpdateTotalScoreCounter(int playerIndex)
    {
        int digitsCount = GetDigitsCount(_scoreCounterInfos[playerIndex].MaxTotalScore);
        int[] currentDigits = GetDigits(_scoreCounterInfos[playerIndex].CurrentTotalScore, digitsCount);
        int[] maxDigits = GetDigits(_scoreCounterInfos[playerIndex].MaxTotalScore, digitsCount);
        int digitToIncreaseIndex = GetDigitToIncreaseIndex(currentDigits, maxDigits);
        if (digitToIncreaseIndex > -1)
        {
            currentDigits[digitToIncreaseIndex] = currentDigits[digitToIncreaseIndex] + 1;
        }
        // Rebuilt from the raised digits, then clamped to the target and marked finished once it
        // reaches it.
        _scoreCounterInfos[playerIndex].CurrentTotalScore = 0;
        for (int i = 0; i < currentDigits.Length; i++)
        {
            _scoreCounterInfos[playerIndex].CurrentTotalScore += currentDigits[i] * System.Convert.ToInt32(Mathf.Pow(10, currentDigits.Length - i - 1));
        }

        if (_scoreCounterInfos[playerIndex].CurrentTotalScore >= _scoreCounterInfos[playerIndex].MaxTotalScore)
        {
            _scoreCounterInfos[playerIndex].CurrentTotalScore = _scoreCounterInfos[playerIndex].MaxTotalScore;
            _scoreCounterInfos[playerIndex].IsTotalScoreCounterFinished = true;
        }

        EOGPlayer player = GameObject.Find(PATH_TO_PLAYER + (playerIndex + 1)).GetComponent<EOGPlayer>();
        player.UpdateTotal(_scoreCounterInfos[playerIndex].CurrentTotalScore);
    }

    private int GetDigitsCount(int number)
    {
        // Counts the decimal digits of the absolute value, e.g. 305 gives 3.
        int digitsCount = (int)(Mathf.Log10(Mathf.Abs(number))).Floor() + 1;
        return digitsCount;
    }

    /// <summary>
    /// Returns digits most significant first, padded with leading zeros up to digitsNeeded: a
    /// stack's ToArray yields the last pushed first, which is the highest digit. Example: 42 with 3
    /// needed gives [0, 4, 2].
    /// </summary>
    private int[] GetDigits(int number, int digitsNeeded)
    {
        Stack<int> digitsStack = new Stack<int>();
        for (int n = number; n != 0; n /= 10)
        {
            digitsStack.Push(n % 10);
        }

        while (digitsStack.Count < digitsNeeded)
        {
            digitsStack.Push(0);
        }

        int[] digitsArray = digitsStack.ToArray();
        return digitsArray;
    }

    /// <summary>
    /// Returns the first position, from the most significant, whose digit is below the target's, or
    /// -1 if there is none.
    /// </summary>
    private int GetDigitToIncreaseIndex(int[] currentDigits, int[] maxDigits)
    {
        for (int i = 0; i < maxDigits.Length; i++)
        {
            if (currentDigits[i] < maxDigits[i])
            {
                return i;
            }
        }
        return -1;
    }

    public void OnRematch()
    {
        var match = MatchSessionManager.Instance.CurrentMatch;
        // For an online match with no connection, only the no-network message is shown and no
        // rematch starts.
        if (match != null && match.IsOnline && !NetworkState.IsConnectedToMayhem())
        {
            NetworkErrorsSignals.Instance.NoNetworkUI.Post();
        }
        else
        {
            // From the board view the choice is stored and the close animation started here;
            // otherwise OnButtonPressed does the same.
            if (Animation.GetBool("ViewBoard"))
            {
                _btnPressed = EOGButtonType.Rematch;
                Animation.SetBool("CloseEOG", true);
            }
            else
            {
                OnButtonPressed(EOGButtonType.Rematch);
            }
            AudioSignals.Instance.ButtonYes.Send();
        }
    }

    public void OnViewBoard()
    {    
        // Showing the board removes the gray mask over the main menu, and OnViewStats sets it
        // again.
        EOGView.OnViewBoard();
        GameSignals.Instance.RemoveGrayMaskOverMainMenu.Send();
        Animation.SetBool("ViewStats", false);
        Animation.SetBool("ViewBoard", true);
        AudioSignals.Instance.Button.Send();
    }

    public void OnViewStats()
    {    
        EOGView.OnViewStats();

        Animation.SetBool("ViewBoard", false);
        Animation.SetBool("ViewStats", true);
        AudioSignals.Instance.Button.Send();
        GameSignals.Instance.SetGrayMaskOverMainMenu.Send();
    }

    public void OnFBShare()
    {
        EOGView.OnFBShare();
        AudioSignals.Instance.ButtonYes.Send();
    }

    public override void OnMisclick()
    {
        // Touches that are part of an immersive-mode move are ignored.
        if (TouchEventsListener.Instance.IsItMoveInImmersiveMode)
            return;

        // While the board is shown, a click outside does not close the popup, though the
        // close-sound flag is still set.
        if (!Animation.GetBool("ViewBoard"))
        {
            OnCloseEOG();
        }
        PlayCloseSoundFlag = true;
    }

    public void OnCloseEOG()
    {
        OnButtonPressed(EOGButtonType.Close);
        AudioSignals.Instance.Button.Send();
        PlayCloseSoundFlag = true;
    }
		
	private void  OnButtonPressed(EOGButtonType button)
	{
		_btnPressed = button;
		Animation.SetBool("CloseEOG", true);
	}

    /// <summary>
    /// Closes with no follow-up action, since None matches no case in OnCloseAnimFinished.
    /// </summary>
    public void ForceClose()
    {
        OnButtonPressed(EOGButtonType.None);   
        PlayCloseSoundFlag = true;
    }

    /// <summary>
    /// Ends everything at once: hides the full-screen button, writes the final scores, sets normal
    /// speed and jumps to EOGClipLength.
    /// </summary>
    public override void SkipAnimation()
    {
        DisableFullScreenButton();
        SkipScoreCounting();

        Animation.speed = 1;
        Animation.Jump(EOGClipLength);
    }

    private void DisableFullScreenButton()
    {
        // Found by name and may already be gone, in which case nothing happens.
        var fullScreenButton = GameObject.Find("EOGFullScreenButton");
        if (fullScreenButton != null)
        {
            fullScreenButton.SetActive(false);
        }
    }

    /// <summary>
    /// One player's three counters: current and target values with a finished flag for each, and
    /// the modifier's sign stored apart.
    /// </summary>
    private struct ScoreCounterInfo
    {
        public int CurrentPoints;
        public int MaxPoints;
        public int CurrentTilesLeft;
        public int MaxTilesLeft;
        public bool IsTilesLeftNegative;
        public int CurrentTotalScore;
        public int MaxTotalScore;

        public bool IsPointsCounterFinished;
        public bool IsTilesLeftCounterFinished;
        public bool IsTotalScoreCounterFinished;
    }
}
