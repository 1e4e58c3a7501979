/*
 * Shows a locally stored Scrabble match as a turn-info card in the game list, built from the
 * match's most recent moves. Init attaches a LocalTurnInfoHandler to the window before the base
 * class runs, so the Handler property can find it. Construct loads the full match data when the
 * racks are still empty, before base construction. UpdateInfo then rebuilds the description, word
 * tiles, score, rival name, avatar and optional no-ads badge. Each UpdateInfo call first releases
 * the badge created by the previous call.
 */
using Engine;
using Game;
using Game.Extensions;
using UnityEngine;
using Utils;
using cyteria.bellevo.framework;

public class LocalTurnInfoView : BaseTurnInfoView
{
	private TurnInfoBadgeNoAds _badgeNoAds;

	public LocalTurnInfoView()
	{
	}

	public override string PrefabName
	{
		get
		{
			return "MainMenu/GameInfoOld/LocalGameInfo";
		}
	}

	/// <summary>
	/// Casts ViewHandler to LocalTurnInfoHandler, so it yields null if Init has not attached that
	/// handler.
	/// </summary>
	private BaseTurnInfoHandler Handler
	{
		get
		{
			return this.ViewHandler as LocalTurnInfoHandler;
		}
	}

	public override void Init(GameObject window)
	{
		// The handler component must exist on the window before base.Init runs, which is why it is
		// created first.
		GlobalContext.Get().NewInstanceMonoBehaviour<LocalTurnInfoHandler>(window);
		base.Init(window);
	}

	public override void Construct(ScrabbleMatch match)
	{
		// An empty rack list means only a light form of the match has been loaded, so all match
		// data is deserialized before the base class reads it.
		if (global::ListExtensions.Empty<System.Collections.Generic.List<int>>(match.Properties.Racks) && global::Game.Serializer.IsValidMatch(match))
		{
			global::Game.Serializer.DeserializeAllMatchData(ref match);
		}
		base.Construct(match);
	}

	/// <summary>
	/// When highlighted, all three labels switch to LightTextColor; otherwise name and scores share
	/// one colour and the description uses its own.
	/// </summary>
	protected override void UpdateTextColor(bool highlight)
	{
		this.Handler.RivalName.color = ((!highlight) ? this.Handler.RivalNameAndScoreTextColor : this.Handler.LightTextColor);
		this.Handler.Description.color = ((!highlight) ? this.Handler.DescriptionTextColor : this.Handler.LightTextColor);
		this.Handler.MatchScores.color = ((!highlight) ? this.Handler.RivalNameAndScoreTextColor : this.Handler.LightTextColor);
	}

	protected override void UpdateInfo()
	{
		// Drops the badge from the previous call so repeated updates never stack badges.
		this.ReleaseResources();
		if (this.MatchAttached == null)
		{
			return;
		}
		ScrabbleUser scrabbleUser = null;
		System.Collections.Generic.IList<Move> moves = this.MatchAttached.Properties.Moves;
		Move move = null;
		int moveIndex = moves.Count;
		string descriptionText = null;
		// Walks the move list backwards and stops at the first play (with an empty description) or
		// once a description has been built. For example, with moves [play, pass], the index goes
		// 2 to 1, the pass is read, and, when LastMove is set, its text ends the loop with move
		// still pointing at the pass.
		while (string.IsNullOrEmpty(descriptionText) && moveIndex > 0)
		{
			moveIndex--;
			move = moves[moveIndex];
			if (move != null && move.Type == MoveType.play)
			{
				descriptionText = string.Empty;
				break;
			}
			if (this.MatchAttached.LastMove != null)
			{
				// The name comes from LastMove's player, while the move type and counts come from
				// the move found by the walk.
				scrabbleUser = this.MatchAttached.GetUser(this.MatchAttached.LastMove.PlayerId);
				string lastMoverName = scrabbleUser.GameListDisplayText(this.MatchAttached.SessionType);
				descriptionText = StringUtils.GetLastPlayedMoveString(move.Type, lastMoverName, lastMoverName, true, moves.Count, move.GetTilesExchangedCount(), move.GetMoveScore());
			}
		}

		if (move == null || move.Type != MoveType.play)
		{
			// The "game started" text is used only when no play and no move description was found.
			// Its [PLAYER_NAME] token is filled with the first user's username.
			if (string.IsNullOrEmpty(descriptionText) && this.MatchAttached.UsersCount > 0)
			{
				string oldValue = "[PLAYER_NAME]";
				string username = this.MatchAttached.GetUserByIndex(0).Username;
				descriptionText = StringManager.Instance.Localize("MENU_TXT_GMCRD_STRTD_STRID");
				descriptionText = descriptionText.Replace(oldValue, username);
			}
		}

		this.UpdateWordTiles(move);
		this.UpdateScoreString();

		LocalizableText description = this.Handler.Description;
		description.text = descriptionText;
		// Hides the description label when the text is null or empty, for example when the latest
		// move is a play.
		description.SetGameObjectActive(!string.IsNullOrEmpty(description.text));

		// With no moves, the first user stands in for the mover.
		ScrabbleUser scrabbleUser2 = (move == null) ? this.MatchAttached.GetUserByIndex(0) : this.MatchAttached.GetUser(move.PlayerId);
		string overrideName = scrabbleUser2.AvatarDisplayText(this.MatchAttached.SessionType);
		this.Handler.RivalName.text = this.TruncateName(overrideName);

		Network.User user = (!Singleton<Network.NetworkClient>.Instance.HasLoggedInClient) ? null : Singleton<Network.NetworkClient>.Instance.MainLoggedInClient.LoggedUser;
		// The social avatar is used only outside pass-and-play, for the local player, while a
		// client is logged in. Guest users are shown with the display name instead of their
		// username.
		if (this.MatchAttached.SessionType != Utils.MatchMode.gameModePassAndPlay && scrabbleUser2.IsLocal && user != null)
		{
			this.Handler.Avatar.UpdateSocialAvatar(user.SocialUser.Authenticator, (!user.IsGuestUser) ? user.Username : overrideName, user.ProfilePictureUrl);
		}
		else
		{
			this.Handler.Avatar.UpdateLocalAvatar(scrabbleUser2.OnlinePlayerName(this.MatchAttached, -1, true));
		}
		this.UpdateSelection();

		// The badge is parented under the handler and released by ReleaseResources on the next
		// update.
		if (this.MatchAttached.AreAdsDisabled && !DefineConstants.IsPaid)
		{
			this._badgeNoAds = TurnInfoBadgeNoAds.Create(this.Handler.transform);
		}
	}

	private void ReleaseResources()
	{
		if (this._badgeNoAds != null)
		{
			this._badgeNoAds.Release();
			this._badgeNoAds = null;
		}
	}
}
