/*
 * Shows a popup with the player's best word and its score, and lets the player share it. Create
 * opens the popup through ShowPopup, then pushes the word and score into both this view and its
 * handler, so they are kept for sharing and shown on screen. OnCreate and OnDestroy pair up: the
 * first subscribes to two close signals and sends manual speed on, the second unsubscribes, stops
 * the poster and sends it off. Sharing checks the network, posts through FacebookPoster and closes
 * the popup whatever the result, and OnDisappeared then runs the caller's callback.
 */
using Game;

using cyteria.bellevo.framework;

using System;

using UnityEngine;


using Network;

/// <summary>
/// A View class of "BestWordPopup".
/// </summary>
public class BestWordPopupView : PopupView
{
	/// <summary>
	/// Set by the first OnOrientationChanged, so only later orientation changes skip the popup's
	/// animation.
	/// </summary>
	private bool _firstSkipAnimationResolved = false;

	private string _bestWord;
	private int _scorePoints;

	private Action _closedCallback;

	/// <summary>
	/// Created with the view and stopped in OnDestroy, so a pending share does not outlive the
	/// popup.
	/// </summary>
	private FacebookPoster _facebookPoster = FacebookPoster.Create();

	public override string PrefabName { get { return "Popup/BestWordPopup"; } }

	public override string ParentName { get { return Utils.UIUtils.GetPopupContainerPath(); } }

	private BestWordPopupHandler Handler { get { return ViewHandler as BestWordPopupHandler; } }

	//Use this method for showing Popup in Stack
	public static BestWordPopupView Create(string bestWord, int scorePoints, Action closedCallback = null)
	{
		var view = ShowPopup<BestWordPopupView>();

		view.SetBestWord(bestWord);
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
		// Sent with true here and with false in OnDestroy, so the two calls stay paired over the
		// popup's life.
		ActivityManager.ManualSpeedSignal.Send(true);

		// Either signal closes the popup; both listeners are removed in OnDestroy so a destroyed
		// view is not called back.
		Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener(OnCloseRequested);
		Singleton<UISignals>.Instance.GameWindowStateAttached.AddListener(OnCloseRequested);

		base.OnCreate();
	}

	/// <summary>
	/// Called by Popup system right before removing View and popup from Scene.
	/// </summary>
	public override void OnDestroy()
	{
		_facebookPoster.Stop();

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
		// Runs after the popup has disappeared; a null callback is simply skipped.
		if(_closedCallback != null)
		{
			_closedCallback();
		}
	}

	private void SetBestWord(string bestWord)
	{
		this._bestWord = bestWord;
		Handler.SetBestWord(bestWord);
	}

	private void SetScorePoints(int scorePoints)
	{
		this._scorePoints = scorePoints;
		Handler.SetScorePoints(scorePoints);
	}

	public void OnShareButton()
	{
		if (!NetworkState.IsConnectedToNetwork())
		{
			Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
			return;
		}

        // The post info is built only when the poster asks for it, from the word and score stored
        // by Create.
        FacebookPoster.PreparePostDelegate preparePost = () =>
        {
            return FacebookWallPostHelper.GetBestWordPostInfo(_bestWord, _scorePoints);
        };
        _facebookPoster.TryPost(preparePost, OnPostIsShared);
	}

    private void OnPostIsShared(bool isSuccess)
    {
        // Tracking and the rate-app prompt happen only on success, but the popup closes either
        // way.
        if (isSuccess)
        {
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_SOCIAL_POSTS_INFO, "best word");
			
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
		// Moves the popup under the container found at ParentName; if none is found it keeps its
		// current parent.
		var shellTransforms = GameObject.Find(ParentName);

		if(shellTransforms != null)
		{
			Handler.gameObject.transform.SetParent(shellTransforms.transform, false);
		}

		// A screen that is portrait and also landscape-like gets the dialog shrunk to 80 percent;
		// any other shape gets full size.
		if(Singleton<DisplayManager>.Instance.IsPortrait && Singleton<DisplayManager>.Instance.IsLansdcapeLike)
		{
			AdjustHUDScale(0.8f);
		}
		else
		{
			AdjustHUDScale(1f);
		}

		// The first call only fixes layout; each later call also skips the appear animation
		// through the handler.
		if (_firstSkipAnimationResolved == false)
		{
			_firstSkipAnimationResolved = true;
			return;
		}

		Handler.OnSkipButton();
	}
}
