/*
 * Fills the card for one online match, and holds the options popup's callbacks. UpdateInfo first
 * releases any earlier no-ads badge. It then builds a description from the newest move that yields
 * text and fills the score, word tiles, time label, rival name and avatar, selection and, when it
 * applies, the time chart. All widgets are read through Handler. OptionsPopupHandler passes UI
 * events to its OptionsPopupView and opens localized links itself.
 */
using UnityEngine;
using UnityEngine.UI;
using Game;
using Game.Extensions;
using Utils;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using Engine;

#region View

public class OnlineTurnInfoView : BaseTurnInfoView 
{
	private TurnInfoBadgeNoAds _badgeNoAds = null;

	/// <summary>
	/// Chooses between the my-turn and their-turn prefab paths by the value of MyTurn.
	/// </summary>
	public override string PrefabName
	{
		get 
		{
			return MyTurn? "MainMenu/GameInfoOld/MyTurnInfo" : "MainMenu/GameInfoOld/TheirTurnInfo";
		}
	}

	/// <summary>
	/// The cast gives null when the attached handler is not an OnlineTurnInfoHandler, so every
	/// Handler.* access below relies on that type being attached.
	/// </summary>
	private BaseTurnInfoHandler Handler
	{
		get 
		{
			return ViewHandler as OnlineTurnInfoHandler;
		}
	}

	public bool MyTurn
	{
		get;
		set;
	}

	protected override void UpdateInfo()
	{
		ReleaseResources ();
		
		if (OnlineMatchAttached == null) {
			return;
		}
		OnlineUser user = null;

		IList<Move> turns = MatchAttached.Properties.Moves;
		Move move = null;
		// A null move list gives n = 0, so the loop is skipped and move and user stay null.
		int n = turns != null? turns.Count : 0;

		string moveString = string.Empty;

		// scans history from end to start until a not-empty string is composed
		while (string.IsNullOrEmpty(moveString) && n > 0) {
			// The scan walks backwards. With three moves where the last one yields an empty
			// string, index 2 and then index 1 are tried. user ends up as the author of the last
			// move examined, and it is reused as the rival at 696.
			move = turns[--n];

			user = MatchAttached.GetUser(move.PlayerId) as OnlineUser;
			bool logged = user.IsLoggedUser;
			
			string localUserName = logged ? UserExtensions.LocalPlayerName(false) : user.Username;
			string localFullName = logged ? UserExtensions.LocalPlayerName(true) : user.Username;

			moveString = StringUtils.GetLastPlayedMoveString(move.Type, localUserName, localFullName, 
			                                                 OnlineMatchAttached.IsMyTurn, turns.Count, 
			                                                 move.GetTilesExchangedCount(), move.GetMoveScore());
		}

		// 1st turn by player, Query + Player Avatar + VS
		if (string.IsNullOrEmpty(moveString)) {
			// The "started" text is used when there are no moves, or when the oldest move reached
			// is not a play. The placeholder takes the first user's name, or the local name if
			// that user is logged in. An empty play move leaves the text empty.
			if (move == null || move.Type != MoveType.play){	
				moveString = StringManager.Instance.Localize("MENU_TXT_GMCRD_STRTD_STRID").Replace("[PLAYER_NAME]", ((OnlineUser)MatchAttached.GetUserByIndex(0)).IsLoggedUser ? UserExtensions.LocalPlayerName(false) : MatchAttached.GetUserByIndex(0).Username);
			}
		}
		
		UpdateScoreString();

		Handler.Description.text = moveString;
		// The description object is hidden whenever no text was composed.
		Handler.Description.gameObject.SetActive(!string.IsNullOrEmpty(moveString));
		
		// last turn
		UpdateWordTiles (move);

		// time
		UpdateTimeLabel ();
		
		// Rival
		OnlineUser rival = null;
		
		// On my turn the rival is the author of the last scanned move, or the second user when
		// there are no moves. Otherwise it is the next user to play.
		if (OnlineMatchAttached.IsMyTurn) 
		{
			if (move != null)
			{
				rival = user;
			}
			else
			{
				rival = MatchAttached.Users.Count > 1? MatchAttached.Users[1] as OnlineUser : null;
			}
		}
		else
		{
			rival = OnlineMatchAttached.GetNextUserToPlay();
		}

		string rival_name = string.Empty, picture_url = string.Empty;
		Authenticator auth = Authenticator.NONE;

		// A null rival leaves an empty name and URL and Authenticator.NONE, and the avatar is
		// still updated with those values.
		if (rival == null)
		{
			if (this.IsLogEnabled())
			{
				this.LogError("User should never be NULL here!");
			}
		}
		else
		{
			
			rival_name = TruncateName(rival.OnlinePlayerName(OnlineMatchAttached));
			picture_url = rival.PictureProfileURL;
			auth = rival.IsFacebookUser ? Authenticator.FACEBOOK : rival.IsOriginUser ? Authenticator.ORIGIN : Authenticator.ANONYMOUS;			
		}

		LocalizableText rivalName = Handler.RivalName;
		rivalName.text = rival_name;
		Handler.Avatar.UpdateSocialAvatar(auth, rival_name, picture_url);
		
		UpdateSelection();	

		// The chart is shown in timer mode, or while waiting on the opponent in a match that is
		// not completed.
		bool chartEnabled = OnlineMatchAttached.IsTimerMode() || (!OnlineMatchAttached.IsMyTurn && !OnlineMatchAttached.IsCompleted);
		if (chartEnabled)
		{
			UpdateTimeChart();
		}

		if (OnlineMatchAttached.AreAdsDisabled) {
			// The no-ads badge is only created in builds where IsPaid is false.
			if (!DefineConstants.IsPaid) {
				_badgeNoAds = TurnInfoBadgeNoAds.Create(Handler.transform);
			}
		}
	}

	/// <summary>
	/// Releases the resources.
	/// </summary>
	private void ReleaseResources()
	{
		if (_badgeNoAds != null) {
			_badgeNoAds.Release();
			_badgeNoAds = null;
		}
	}

	/// <summary>
	/// Updates the time chart.
	/// </summary>
	private void UpdateTimeChart()
	{
		TimeChartScript timeChart = Handler.TimeChart;
		if (timeChart != null)
		{
			timeChart.AttachedMatch = OnlineMatchAttached;
			timeChart.SetGameObjectActive(true);
		}
	}
}
#endregion

#region Handler

public class OnlineTurnInfoHandler : BaseTurnInfoHandler 
{

}
#endregion

/// <summary>
/// Slider callbacks pass the raw float value on to the view. The link buttons localize a key to get
/// the URL, so each language can open its own page.
/// </summary>
public class OptionsPopupHandler : BasePopupHandler 
{
	public Button FBButton;
	public Button OriginButton;
	
	public Button LanguageSelectButton;
	
	public Slider EffectsSlider;
	public Slider MusicSlider;
	public GameObject MusicSliderCover;
	
	public Slider ShareSwitch;
	public Slider NotificationSwitch;
	public Slider OpponentAnimationSwitch;
	
	public Sprite ConnectedOnSprite;
	public Sprite ConnectedOffSprite;

	public GameObject NotificationOptionsContainer;
	public GameObject ShareOptionsContainer;

	public OptionsPopupView OptionsView
	{
		get 
		{
			return View as OptionsPopupView;
		}
	}
	
	public void OnEffectsChanged(float value)
	{
		OptionsView.OnEffectsChanged(value);
	}
	
	public void OnMusicChanged(float value)
	{
		OptionsView.OnMusicChanged(value);
	}
	
	public void OnShareSwitchChanged(float value)
	{
		OptionsView.OnShareSwitchChanged(value);
	}
	
	public void OnNotificationSwitchChanged(float value)
	{
		OptionsView.OnNotificationSwitchChanged(value);
	}
	
	public void OnOpponentAnimationSwitchChanged(float value)
	{
		OptionsView.OnOpponentAnimationSwitchChanged(value);
	}

	public void OnUAPressed()
	{
		Application.OpenURL (StringManager.Instance.Localize ("LNK_TXT_UA_STRID"));
	}

	public void OnPACPressed()
	{
		Application.OpenURL (StringManager.Instance.Localize ("LNK_TXT_PRVCYPLCY_STRID"));
	}

	public void OnTOSPressed()
	{
		Application.OpenURL (StringManager.Instance.Localize ("LNK_TXT_TOS_STRID"));
	}
	
	public void OnMenuLanguagePressed()
	{
		OptionsView.OnMenuLanguagePressed();
	}
	
	public void OnStorePressed()
	{
		OptionsView.OnStorePressed();
	}
	
	public void OnHelpPressed()
	{
		OptionsView.OnHelpPressed();	
	}

	public void OnFBConnectPressed()
	{
		OptionsView.OnFBConnectPressed();
	}
	
	public void OnOriginConnectPressed()
	{
		OptionsView.OnOriginConnectPressed();
	}
	
	
	public void OnAboutPressed()
	{
		OptionsView.OnAboutPressed();
	}
	
	public void OnCreditsPressed()
	{
		OptionsView.OnCreditsPressed();
	}
	
	public void OnShareSwitchInfoPressed()
	{
		OptionsView.OnShareSwitchInfoPressed();
	}
	
	public void OnOpponentAnimationSwitchInfoPressed()
	{
		OptionsView.OnOpponentAnimationSwitchInfoPressed();
	}
	
	public void OnNotificationSwitchInfoPressed()
	{
		OptionsView.OnNotificationSwitchInfoPressed();
	}
		
	public void SetMusicSliderActive(bool active)
	{
		// The cover is shown exactly when the slider is made non-interactable, and each object is
		// touched only if it is assigned.
		if (MusicSliderCover != null) {
			MusicSliderCover.gameObject.SetActive (!active);
		}
		if (MusicSlider != null) {
			MusicSlider.interactable = active;
		}
	}
}
