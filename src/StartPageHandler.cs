/*
 * Start page handler that forwards tab and swipe input to its StartPageView, refreshes that view
 * every five seconds and recalculates localized texts after a requested number of frames.
 */
using DG.Tweening;
using strange.extensions.signal.impl;
using UnityEngine;
using Network;
using Game;
using Systems;
using cyteria.bellevo.framework;
using Utils;

public class StartPageHandler : BaseViewHandler
{
	private const float REFRESH_TIME = 5.0f;

	public Transform ConstContent;

	public Transform GamesListPlaceholder;

	public NetworkRefreshableScrollRect ScrollArea;

	public Transform ScrollCache;

	public GameObject GamesListUpdater;

	/// <summary>
	/// Frames left before texts are recalculated; zero means nothing is pending.
	/// </summary>
	int _needUpdateTextsCounter = 0;

	private float _refreshCountdown = REFRESH_TIME;

	public void SetNeedUpdateTextsCounter(int value)
	{
		_needUpdateTextsCounter = value;
	}

	public void OpenTab(int Tab)
	{
		(View as StartPageView).OpenTab((MainMenuView.Tab)((int)Tab));
	}

	public void OnSwipeLeft()
	{
		(View as StartPageView).OnSwipeLeft();		
	}
	
	public void Update()
	{
		_refreshCountdown -= Time.deltaTime;
		if (_refreshCountdown <= 0)
		{
			// The countdown resets to the full interval, so time past zero is dropped.
			_refreshCountdown = REFRESH_TIME;
			(View as StartPageView).Refresh();
		}
		// A counter set to 2 recalculates on the second following Update.
		if (_needUpdateTextsCounter > 0)
		{
			_needUpdateTextsCounter--;
			if (_needUpdateTextsCounter == 0)
				LocalizableText.RecalculateTexts(gameObject);
		}
	}
}
