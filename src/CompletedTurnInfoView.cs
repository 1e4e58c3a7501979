/*
 * Renders a finished online match entry. UpdateInfo fills time, scores, a won, lost or draw
 * description, a place icon, the opponent's name and avatar, and an unreviewed marker, then
 * refreshes selection. Removing asks for confirmation in a yes/no popup and, on yes, hides the
 * match through the parent start page. A click clears the unreviewed marker when Mayhem is
 * reachable, then the base click handling runs.
 */
using Network;
using Game;
using Game.Extensions;
using Audio;
using Utils;
using Systems;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;

/// <summary>
/// View for CompletedTurnInfoView prefab
/// </summary>
public class CompletedTurnInfoView : BaseTurnInfoView
{
	public override string PrefabName
	{
		get { return "MainMenu/GameInfoOld/CompletedTurnInfo"; }
	}

	public CompletedTurnInfoHandler Handler { get { return ViewHandler as CompletedTurnInfoHandler; } }
	
	/// <summary>
	/// Without a Mayhem connection only the no-network UI is shown; nothing is hidden until the
	/// user picks the remove option.
	/// </summary>
	public void OnRemove()
	{
		if (!NetworkState.IsConnectedToMayhem())
		{
			NetworkErrorsSignals.Instance.NoNetworkUI.Post();
			return;
		}
		string caption = StringManager.Instance.Localize(StringConstants.CTIH_DLG_REMOVE_TITLE_STRID);
		string message = StringManager.Instance.Localize(StringConstants.CTIH_DLG_REMOVE_MESSAGE_STRID);
		string optionYes = StringManager.Instance.Localize(StringConstants.CTIH_DLG_REMOVE_REMOVE_STRID);
		string optionNo = StringManager.Instance.Localize(StringConstants.CTIH_DLG_REMOVE_CANCEL_STRID);
		var popup = PopupDlgView.CreateYesNo(caption, message, optionYes, optionNo, true, false);
		popup.OnYes = () =>
		{
			(ViewHandler.GetComponentInParent<StartPageHandler>().View as StartPageView).HideMatch(OnlineMatchAttached);
		};
	}

	public override void OnClick()
	{
		if ((ViewHandler.GetComponentInParent<StartPageHandler>().View as StartPageView).Handler.ScrollArea.IsScrollingPerformed)
			return;

		// The marker is cleared before base.OnClick, whose own guards may still stop the resume.
		if (NetworkState.IsConnectedToMayhem())
		{
			Handler.UnreviewedImg.gameObject.SetActive(false);
		}

		base.OnClick();
	}

	protected override void UpdateInfo()
	{
		// Offline matches leave the entry unchanged, since every field below comes from an online
		// match.
		if (OnlineMatchAttached == null)
		{
			return;
		}

		OnlineUser you = MatchAttached.FindUser( scrabbleUser => scrabbleUser.IsLocal ) as OnlineUser;
		OnlineUser opponentUser = MatchAttached.FindUser( scrabbleUser => scrabbleUser.IsRemote ) as OnlineUser;
		
		if (opponentUser == null || you == null )
		{
			if (this.IsLogEnabled())
			{
				this.LogError("user should never be NULL here!");
			}
			return;
		}
		
		UpdateTimeLabel();
		UpdateScoreString();
		
		// The first ranking entry counts as the winner; a tie overrides both won and lost and also
		// hides the place icon.
		var ranking = ScrabblePlayerHelper.GetPlayersRanking(OnlineMatchAttached);
		bool IsLocalPlayerWinning = ranking.First().Key == you;
		bool IsTie = ScrabblePlayerHelper.IsTieGame(ranking);

		Text description = Handler.Description;
		if (IsTie)
		{
			description.text = StringManager.Instance.Localize(StringConstants.CTIH_STR_MATCHSTATE_DRAW_STRID);
		}
		else if (IsLocalPlayerWinning)
		{
			description.text = StringManager.Instance.Localize(StringConstants.CTIH_STR_MATCHSTATE_WON_STRID);
		}
		else
		{
			description.text = StringManager.Instance.Localize(StringConstants.CTIH_STR_MATCHSTATE_LOST_STRID);
		}

		Image placeIcon = Handler.PlaceIcon;
		placeIcon.gameObject.SetActive(!IsTie);
		if (!IsTie)
		{
			// The local player's ranking position picks the sprite, e.g. index 1 shows
			// PlaceSprites[1]; an index outside the list keeps the previous sprite.
			int index = ranking.FindIndex(player => player.Key == you);
			if (0 <= index && index < Handler.PlaceSprites.Count)
			{
				placeIcon.sprite = Handler.PlaceSprites[index];
			}
		}

		// PlayerName
		string opponentPlayerName = PlayerName(opponentUser);
		Handler.RivalName.text = opponentPlayerName;

		// set avatar
		Authenticator authMethod = opponentUser.IsFacebookUser ? Authenticator.FACEBOOK : (opponentUser.IsOriginUser ? Authenticator.ORIGIN : Authenticator.ANONYMOUS );
		var avatar = Handler.Avatar;
		avatar.UpdateSocialAvatar(authMethod, opponentPlayerName, opponentUser.PictureProfileURL);

		// Unreviewed means the match is not in the recently completed list and is not the match
		// currently in session.
		bool unread =
			!Singleton<GamesListSettings>.Instance.IsGameInRecentlyCompleted(MatchAttached.MatchID) &&
			(Singleton<MatchSessionManager>.Instance.CurrentMatch == null ||
			 Singleton<MatchSessionManager>.Instance.CurrentMatch.MatchID != MatchAttached.MatchID);

		Handler.UnreviewedImg.gameObject.SetActive(unread);
		
		UpdateSelection();
	}

	/// <summary>
	/// The delete button hides only in landscape while this entry's match is current.
	/// </summary>
	protected override void UpdateSelectionInternal()
	{
		bool isLandscape = Singleton<DisplayManager>.Instance.IsLandscape;
		var match = Singleton<MatchSessionManager>.Instance.CurrentMatch;
		bool isCurrentMatchSelected = match == MatchAttached;
		bool marginIsEnabled = isLandscape && isCurrentMatchSelected;
		if (Handler.DeleteButton != null)
		{
			Handler.DeleteButton.SetGameObjectActive(!marginIsEnabled);
		}
	}

	/// <summary>
	/// Same as the base version except that the label uses the ended-time wording.
	/// </summary>
	protected override void UpdateTimeLabel()
	{
		if (MatchAttached != null && MatchAttached.IsOnline)
		{
			LocalizableText text = Handler.Time;
			if (text != null)
			{
				text.text = StringUtils.GetEndedTimeString(MatchAttached.LastUpdateTimeDelta);
			}

			_lastUpdateTimeSaved = MatchAttached.LastUpdateTimeDelta;
		}
	}

	/// <summary>
	/// The logged-in user gets the local player name; other names are patched when empty, then
	/// truncated to 22 characters plus an ellipsis.
	/// </summary>
	private string PlayerName(OnlineUser user)
	{
		string userName = (user.IsLoggedUser) ?
			UserExtensions.LocalPlayerName(false):
				TruncateName(user.Username.PatchEmptyPlayerName(user.Index, user.MayhemID));

		return userName;
	}
}
