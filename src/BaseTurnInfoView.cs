/*
 * Drives one match entry shown under a start page: it binds a ScrabbleMatch, fills the handler's
 * labels, tiles and colors through the abstract UpdateInfo, and turns a click into resuming that
 * match. Construct is the entry point; it clears OnlineMatchAttached, sets MatchAttached (which
 * refills OnlineMatchAttached only for online matches) and then calls UpdateInfo. OnCreate
 * subscribes three game signals and OnDestroy removes the same three. A resumed match or a score
 * update re-renders only the entry with the same MatchID, while a language change re-renders every
 * entry. Highlight and last-item state live in the handler's BackgroundPainter.
 */
using Engine;
using Game;
using Network;
using Audio;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using cyteria.bellevo.framework;

/// <summary>
/// Base view for CompletedTurnInfoView and LocalTurnInfoView
/// </summary>
public abstract class BaseTurnInfoView : ModalView
{
	/// <summary>
	/// Longest name TruncateName keeps; a 25-character name becomes its first 22 characters plus
	/// "...".
	/// </summary>
	private const int _MAX_CHAR_LENGTH_PLAYER_NAME = 22;
	protected const int _MAX_GAMECARDS_TILES = 6;
	/// <summary>
	/// Delay handed to ShowPendingLoadingOverlay when an online match without full data is opened.
	/// </summary>
	private const float WAIT_TIME_BEFORE_OVERLAY = 0.5f;
	/// <summary>
	/// Time delta stored each time UpdateTimeLabel writes the label, exposed read-only through
	/// LastUpdateTimeSaved.
	/// </summary>
	protected TimeSpan _lastUpdateTimeSaved;
	private ScrabbleMatch _matchAttached;

	#region ModalView overrides

	public override bool Localizable
	{
		get { return false; }
	}

	abstract protected void UpdateInfo();

	#endregion

	private BaseTurnInfoHandler Handler { get { return ViewHandler as BaseTurnInfoHandler; } }


	public ScrabbleMatch MatchAttached
	{
		get 
		{ 
			return _matchAttached;
		}
		// Assigning an offline match or null leaves OnlineMatchAttached as it was, which is why
		// Construct clears it first.
		protected set 
		{ 
			_matchAttached = value;
			if (_matchAttached != null && _matchAttached.IsOnline)
			{
				OnlineMatchAttached = _matchAttached as OnlineMatch;
			}
		}
	}

	public OnlineMatch OnlineMatchAttached { get; protected set; }

	#region ModalView overrides

	/// <summary>
	/// Subscribes the same three listeners that OnDestroy removes; strings for the handler's object
	/// load after base.OnCreate.
	/// </summary>
	public override void OnCreate()
	{
		GameSignals.Instance.OnlineMatchIsResumed.AddListener(OnOnlineMatchResumed);
		GameSignals.Instance.LanguageSelected.AddListener(OnLanguageSelected);
		GameSignals.Instance.MatchFinalScoreIsUpdated.AddListener(OnMatchFinalScoreIsUpdated);
		base.OnCreate();

		StringManager.Instance.LoadGameObjectStrings(Handler.gameObject);
	}

	public override void OnDestroy()
	{
		GameSignals.Instance.OnlineMatchIsResumed.RemoveListener(OnOnlineMatchResumed);
		GameSignals.Instance.LanguageSelected.RemoveListener(OnLanguageSelected);
		GameSignals.Instance.MatchFinalScoreIsUpdated.RemoveListener(OnMatchFinalScoreIsUpdated);
		base.OnDestroy();
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Clearing OnlineMatchAttached first keeps a reused view from holding a previous online match
	/// when the new one is offline or null. UpdateInfo then renders from the fresh state.
	/// OnOnlineMatchResumed calls this again to rebind.
	/// </summary>
	public virtual void Construct(ScrabbleMatch match)
	{
		OnlineMatchAttached = null;
		MatchAttached = match;

		UpdateInfo();
	}

	/// <summary>
	/// Guards run in order and each returns early: a scroll in progress on the parent start page
	/// swallows the click, then three network checks may post an error signal. Otherwise selection
	/// refreshes and the match may be resumed.
	/// </summary>
	public virtual void OnClick()
	{
		StartPageView parentView = ViewHandler.GetComponentInParent<StartPageHandler>().View as StartPageView;
		if (parentView != null && parentView.Handler.ScrollArea.IsScrollingPerformed)
			return;

		// Reached only when the device has network but no Mayhem connection. The not-logged signal
		// is posted only for cached-storage matches with a MayhemSocialClientManager; otherwise
		// control falls through to the next check, which then shows the no-network UI.
		if (MatchAttached.IsOnline && NetworkState.IsConnectedToNetwork() && !NetworkState.IsConnectedToMayhem())
		{
			var onlineMatch = MatchAttached as OnlineMatch;
			if (onlineMatch != null && onlineMatch.MayhemMatch != null && onlineMatch.MayhemMatch.MatchData.MatchDataSrc == MatchDataSource.CachedStorage) {
				var networkClient = Singleton<NetworkClient>.Instance;
				if (networkClient.MayhemSocialClientManager != null) {
					Singleton<NetworkErrorsStateSignals>.Instance.NetworkUserNotLogged.Post(Authenticator.ANONYMOUS);
					return;
				}
			}
		}

		if ((MatchAttached.IsOnline || MatchAttached.IsCompleted) && (!NetworkState.IsConnectedToMayhem()))
		{
			NetworkErrorsSignals.Instance.NoNetworkUI.Post();
			return;
		}
			
		// Online and completed matches already returned above, so this only catches an unfinished
		// local match in the free build that was never paid, while Mayhem is unreachable.
		if (DefineConstants.IsFree && !MatchAttached.IsCompleted && !NetworkState.IsConnectedToMayhem() && !CurrentDefines.WasThisPaidVersionBefore)
		{
			NetworkErrorsSignals.Instance.NoNetworkUI.Post();
			return;
		}

		UpdateSelection();

		// In landscape, clicking the match that is already current only re-highlights it; portrait
		// or a different match triggers the resume.
		if (Singleton<DisplayManager>.Instance.IsPortrait || MatchSessionManager.Instance.CurrentMatch != MatchAttached)
		{
			AudioSignals.Instance.ButtonYes.Send();
			GameSignals.Instance.SetTransparentMaskOverMainMenu.Post();

			// The loading overlay is scheduled only for online matches whose Mayhem data is not
			// full.
			if (MatchAttached.IsOnline)
			{
				OnlineMatch onlineMatch = MatchAttached as OnlineMatch;
				if (!onlineMatch.MayhemMatch.MatchData.IsFullData)
				{
					MatchSessionManager.Instance.ShowPendingLoadingOverlay(WAIT_TIME_BEFORE_OVERLAY, LoadingOverlayCaptionType.loadingCaptionType);
				}
			}

			// ResumeMatch runs one frame later, after the sound, mask signal and selection update
			// above.
			CoroutineCreator.Instance.DelayActionOneFrame(()=>{
				MatchSessionManager.Instance.ResumeMatch(MatchAttached, MatchSessionManager.MatchResumingProps.matchResumingGoToGameScene);
			});
		}
	}

	public TimeSpan LastUpdateTimeSaved
	{
		get { return _lastUpdateTimeSaved; }
	}

	/// <summary>
	/// Landscape highlights the entry whose match is current. Portrait highlights it only while the
	/// parent window reports an in-game window, and leaves IsHighlighted unchanged if ParentWindow
	/// is not found. Text colors, the subclass hook and the handler refresh follow in that order.
	/// </summary>
	public void UpdateSelection()
	{
		var pMenu = ViewManager.Instance.GetWindow("ParentWindow") as ParentWindowView;
		if (Singleton<DisplayManager>.Instance.IsLandscape)
		{
			IsHighlighted = MatchSessionManager.Instance.CurrentMatch == MatchAttached;
		}
		else if (pMenu != null)
		{
			IsHighlighted = pMenu.IsInGameWindow && MatchSessionManager.Instance.CurrentMatch == MatchAttached;
		}

		UpdateTextColor(IsHighlighted);

		UpdateSelectionInternal();

		if (Handler != null)
		{
			Handler.RefreshView();
		}
	}

	/// <summary>
	/// Both this and IsHighlighted store their value in the handler's BackgroundPainter, so they
	/// need a live Handler.
	/// </summary>
	public bool IsLastItem
	{
		get
		 {
			return Handler.BackgroundPainter.IsLast;
		}
		set
		{
			Handler.BackgroundPainter.IsLast = value;
		}
	}

	public bool IsHighlighted
	{
		get
		{
			return Handler.BackgroundPainter.IsHighlighted;
		}
		set
		{
			Handler.BackgroundPainter.IsHighlighted = value;
		}
	}

	public void Refresh()
	{
		UpdateTimeLabel();
	}
	#endregion

	/// <summary>
	/// Only online matches get a time label; for others neither the label nor _lastUpdateTimeSaved
	/// changes.
	/// </summary>
	protected virtual void UpdateTimeLabel()
	{
		if (MatchAttached != null && MatchAttached.IsOnline)
		{
			LocalizableText text = Handler.Time;
			if (text != null)
			{
				text.text = Utils.StringUtils.GetLastTimeString(MatchAttached.LastUpdateTimeDelta);
			}

			_lastUpdateTimeSaved = MatchAttached.LastUpdateTimeDelta;
		}
	}

	protected virtual void UpdateScoreString()
	{
		Handler.MatchScores.text = CreateScoresString();
	}

	#region Name and Descr

	/// <summary>
	/// Expects a non-null name; names of 22 characters or fewer come back unchanged.
	/// </summary>
	protected string TruncateName(string originalName)
	{
		if (originalName.Length > _MAX_CHAR_LENGTH_PLAYER_NAME)
		{
			return originalName.Substring(0, _MAX_CHAR_LENGTH_PLAYER_NAME) + "...";
		}
		return originalName;
	}

	/// <summary>
	/// Highlighted entries use LightTextColor for all four labels; otherwise each label gets its
	/// own normal color.
	/// </summary>
	protected virtual void UpdateTextColor(bool highlight)
	{
		Handler.RivalName.color = highlight ? Handler.LightTextColor : Handler.RivalNameAndScoreTextColor;
		Handler.Description.color = highlight ? Handler.LightTextColor : Handler.DescriptionTextColor;
		Handler.MatchScores.color = highlight ? Handler.LightTextColor : Handler.RivalNameAndScoreTextColor;
		Handler.Time.color = highlight ? Handler.LightTextColor : Handler.TimeTextColor;
	}

	protected virtual void UpdateSelectionInternal() {}
	#endregion

	/// <summary>
	/// With no last move, a non-play move or zero words played, the description is shown and the
	/// tiles get an empty word with score 0. Otherwise the description hides and the tiles show the
	/// played word, its score, and whether the local user made it (false with no local user).
	/// </summary>
	protected void UpdateWordTiles(Move lastMove)
	{
		if (lastMove == null || lastMove.Type != MoveType.play || lastMove.PlayedWordCount == 0)
		{
			Handler.Description.SetGameObjectActive(true);
			Handler.SetWord(string.Empty, 0);
		}
		else
		{
			Handler.Description.SetGameObjectActive(false);
			ScrabbleUser localUser = MatchAttached.LocalUser;
			int moveScore = lastMove.GetMoveScore();
			Handler.SetWord(lastMove.PlayedWord.ToString(), moveScore, localUser != null ? lastMove.PlayerId == localUser.PlayerId : false);
		}
	}

	#region Scores

	/// <summary>
	/// True as soon as one user has ModifiedScore above zero; a null match or all-zero scores
	/// yields false.
	/// </summary>
	private bool AnyPlayerHasScore()
	{
		if (MatchAttached == null)
		{
			return false;
		}

		for(int i = 0; i < MatchAttached.UsersCount; i++)
		{
			ScrabbleUser user = MatchAttached.GetUserByIndex(i);
			if (user != null && user.ModifiedScore > 0)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Builds the score line by repeated substitution: each step replaces [OPPONENT_SCORE] with the
	/// localized mask, with one user's points in [PLAYER_SCORE]. Later steps only have something to
	/// replace if the mask itself contains [OPPONENT_SCORE]. Example: local 120, one opponent 95
	/// gives the mask with 120 for [PLAYER_SCORE] and 95 for its [OPPONENT_SCORE]. Returns empty
	/// when nobody has scored.
	/// </summary>
	protected string CreateScoresString()
	{
		if (MatchAttached == null || !AnyPlayerHasScore())
		{
			return string.Empty;
		}

		string color = StringManager.Instance.Localize(StringConstants.CTIH_STR_MATCHSCORE_MASK_STRID);
		string result = "[OPPONENT_SCORE]";
		List<ScrabbleUser> users = new List<ScrabbleUser>(MatchAttached.Users);

		if (MatchAttached.SessionType != Utils.MatchMode.gameModePassAndPlay)
		{
			// Outside pass-and-play the local user's score goes first and is removed from the
			// list, so the loop covers opponents only; in pass-and-play every user stays in list
			// order.
			var localUser = users.Find(u => u.IsLocal);
			users.Remove(localUser);
			result = result.Replace("[OPPONENT_SCORE]", color.Replace("[PLAYER_SCORE]", localUser.Points.ToString()));
		}

		for (int i = 0; i < users.Count - 1; i++)
		{
			ScrabbleUser user = users[i];
			result = result.Replace("[OPPONENT_SCORE]", color.Replace("[PLAYER_SCORE]", user.Points.ToString()));
		}

		// The last user's points go in as plain text, closing the chain.
		result = result.Replace("[OPPONENT_SCORE]", users[users.Count - 1].Points.ToString());
		return result;
	}

	#endregion

	#region GameSignals listeners

	/// <summary>
	/// Rebuilds only for the same MatchID and only while the resumed match is not completed;
	/// Construct then rebinds to the incoming match object.
	/// </summary>
	private void OnOnlineMatchResumed(OnlineMatch match)
	{
		if (MatchAttached != null && MatchAttached.MatchID == match.MatchID && !match.IsCompleted)
		{
			Construct(match);
		}
	}

	private void OnLanguageSelected(LangID langID)
	{
		UpdateInfo();
	}

	private void OnMatchFinalScoreIsUpdated(ScrabbleMatch match)
	{
		if (MatchAttached != null && MatchAttached.MatchID == match.MatchID)
		{
			UpdateScoreString();
		}
	}

	#endregion GameSignals listeners
}
