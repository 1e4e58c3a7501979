/*
 * Shows the bingo popup with the bingo word, the total points, the points the word earned without
 * the bonus, and a share button. Create opens the popup, then stores the word and score and sends
 * localized texts to the handler; this relies on OnCreate having already set _stringManager, which
 * SetScorePoints uses. OnCreate and OnDestroy pair the close-signal listeners and the manual speed
 * signal. Sharing checks the network, posts through FacebookPoster and closes afterward. When the
 * popup disappears, the caller's callback is handed to the rate-app process instead of being run
 * here.
 */
using Audio;

using Game;

using cyteria.bellevo.framework;

using System;

using UnityEngine;


using Network;

/// <summary>
/// A View class of "BingoPopup".
/// </summary>
public class BingoPopupView : ResizablePopupView
{
    /// <summary>
    /// Bonus counted into every bingo score: OnCreate puts it in the caption and SetScorePoints
    /// subtracts it to get the word's own points.
    /// </summary>
    private const int BONUS_BINGO_POINTS = 50;

    private StringManager _stringManager;

    private string _bingoWord;
    private int _scorePoints;

	private bool _firstSkipAnimationResolved = false;

    private Action _closedCallback;

    private FacebookPoster _facebookPoster = FacebookPoster.Create();

    public override string PrefabName { get { return "Popup/BingoPopup"; } }

    public override string ParentName { get { return Utils.UIUtils.GetPopupContainerPath(); } }

    private BingoPopupHandler Handler { get { return ViewHandler as BingoPopupHandler; } }

    //Use this method for showing Popup in Stack
    public static BingoPopupView Create(string bingoWord, int scorePoints, Action closedCallback = null)
    {
        var view = ShowPopup<BingoPopupView>();

        view.SetBingoWord(bingoWord);
        view.SetScorePoints(scorePoints);
        view._closedCallback = closedCallback;

        return view;
    }

    /// <summary>
    /// Called by Popup system after loading prefab and creating View in Scene.
    /// After that all ui elements is initialized and availables in Handler.
    /// </summary>
    public override void OnCreate()
    {
        ActivityManager.ManualSpeedSignal.Send(true);

        Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener(OnCloseRequested);
        Singleton<UISignals>.Instance.GameWindowStateAttached.AddListener(OnCloseRequested);

        // Must be set before SetScorePoints runs, since that method localizes through it.
        _stringManager = StringManager.Instance;
        string bingoEarnedText = _stringManager.Localize("BINGO_EARNED_BNG_STRID");
        // The localized caption holds a placeholder that is replaced with the bonus, 50.
        bingoEarnedText = bingoEarnedText.Replace("[#_BINGO_POINTS]", BONUS_BINGO_POINTS.ToString());
        Handler.SetBingoPointsText(bingoEarnedText);

		base.OnCreate();
    }

    /// <summary>
    /// Called by Popup system right before removing View and popup from Scene.
    /// </summary>
    public override void OnDestroy()
    {
        // Stopped before the listeners go, so a pending share does not outlive the popup.
        _facebookPoster.Stop();

        // Removes the same listeners OnCreate added, so a destroyed view is not called back.
        Singleton<UISignals>.Instance.CloseAvailablePopups.RemoveListener(OnCloseRequested);
        Singleton<UISignals>.Instance.GameWindowStateAttached.RemoveListener(OnCloseRequested);

        ActivityManager.ManualSpeedSignal.Send(false);

		base.OnDestroy();
    }

    private void OnCloseRequested()
    {
        Close();
    }

    public override void OnDisappeared()
    {
        // The closed callback is passed on rather than called here, so when it runs is up to
        // RateAppManager.
        Singleton<Systems.RateAppManager>.Instance.StartRateAppProcess(Systems.RateAppManager.ImpressionType.Bingo, _closedCallback);
    }

    private void SetBingoWord(string bingoWord)
    {
        this._bingoWord = bingoWord;
        Handler.SetBingoWordText(bingoWord);
    }

    private void SetScorePoints(int scorePoints)
    {
        this._scorePoints = scorePoints;

        // Example: a score of 80 shows 80 as the total and 30 as the word's own points, once the
        // 50 bonus is taken off.
        var totalScoreText = _stringManager.Localize("FBPSTSPP_TXT_BINGO_VALUE_STRID");
        totalScoreText = totalScoreText.Replace("[#_POINTS_SCORED]", scorePoints.ToString());
        Handler.SetTotalPoints(totalScoreText);

        var bingoPointsText = _stringManager.Localize("WORD_EARNED_PTS_STRID");
        bingoPointsText = bingoPointsText.Replace("[#_POINTS_SCORED]", (scorePoints - BONUS_BINGO_POINTS).ToString());
        Handler.SetOriginalPoints(bingoPointsText);
    }

    public void OnShareButton()
    {
        if (!NetworkState.IsConnectedToNetwork())
        {
            Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
            return;
        }

        // Built only when the poster asks for it, from the stored word and score.
        FacebookPoster.PreparePostDelegate preparePost = () =>
        {
            return FacebookWallPostHelper.GetBingoPostInfo(_bingoWord, _scorePoints);
        };
        _facebookPoster.TryPost(preparePost, OnPostIsShared);
    }

    private void OnPostIsShared(bool isSuccess)
    {
        // On success the share is tracked and the rate-app process starts with the share
        // impression; the popup closes in every case.
        if (isSuccess)
        {
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_SOCIAL_POSTS_INFO, "bingo");
            Singleton<Systems.RateAppManager>.Instance.StartRateAppProcess(Systems.RateAppManager.ImpressionType.Share);
        }

        Close();
    }

	private void AdjustHUDScale(float bodyScale)
	{
        var ourContainer = Handler.DialogContainer;

        ourContainer.localScale = new Vector2(bodyScale, bodyScale);
	}

	public override void OnOrientationChanged()
	{
		// The base handling runs first, then the dialog scale is set.
		base.OnOrientationChanged();

		// Portrait and landscape-like at once scales the dialog to 0.8; any other shape uses 1.
		if(Singleton<DisplayManager>.Instance.IsPortrait && Singleton<DisplayManager>.Instance.IsLansdcapeLike)
		{
			AdjustHUDScale(0.8f);
		}
		else
		{
			AdjustHUDScale(1f);
		}

		// The first orientation change only sets the scale; each later one also skips the popup
		// animation.
		if (_firstSkipAnimationResolved == false)
		{
			_firstSkipAnimationResolved = true;
			return;
		}

		Handler.OnSkipButton();
	}
}
