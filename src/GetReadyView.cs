/*
 * Shows the get-ready presentation before a match. Once the game window signals it was created,
 * the view fills two player avatar cards and starts the animator. Callbacks on the handler then
 * move the avatars onto the game window's player cells, flash them and finish. OnGetReadyComplete
 * is the single exit: it stops the animator and the handler's coroutines, posts
 * NewGamePresentationComplete and closes. It is reached from the flash ending, a network-error
 * signal, the back key, a second orientation change or focus loss.
 */
using System.Collections;
using cyteria.bellevo.framework;
using Game;
using Engine;
using Game.Extensions;
using UnityEngine;
using UnityEngine.Assertions;
using Utils;

public class GetReadyView : PopupView
{
	/// <summary>
	/// The position and start arrays and the flash loop are sized by this count of two cards.
	/// </summary>
	private const int PLAYERS_COUNT = 2;

	/// <summary>
	/// Counts orientation changes: the first is ignored, and any later one ends the presentation.
	/// </summary>
	private int _orientationChangeCounter = 0;

	[SerializeField]
	private bool _localUserAlwaysLeftCard = true;

	public static GetReadyView Create()
	{
		GetReadyView view = ShowPopup<GetReadyView>();
		return view;
	}
	
	//Properties
	
	public override string PrefabName
	{
		get
		{
			return "NewGame/GetReady";
		}
	}
	
	public override string ParentName
	{
		get
		{
			return (Singleton<DisplayManager>.Instance.IsLandscape) ?  "AllPanels/CenterPanel/DialogContainer/GameWindow/PopupPlaceholder" : string.Empty;
		}
	}
	
	private GetReadyHandler Handler
	{
		get
		{
			return ViewHandler as GetReadyHandler;
		}
	}
	
	private ScrabbleMatch CurrentMatch
	{
		get
		{
			return Singleton<MatchSessionManager>.Instance.CurrentMatch;
		}
	}

	public bool LocalUserAlwaysLeftCard
	{
		get
		{
			return _localUserAlwaysLeftCard;
		}
		set
		{
			_localUserAlwaysLeftCard = value;
		}
	}

	private GameWindowView GetGameWindowView()
	{
		return ViewManager.Instance.GetWindow ("GameWindow") as GameWindowView;
	}

	public override void OnCreate()
	{
		Singleton<GameSignals>.Instance.OnGameWindowCreated.AddListener(OnGameWindowCreated);
		Singleton<NetworkErrorsSignals>.Instance.NetworkMayhemMatchCreationLimitReachedUI.AddListener(OnNetworkError);
		// Content stays hidden until OnGameWindowCreated fills the cards and shows it.
		this.Handler.GetReadyContent.SetActive (false);
		this.Handler.MainMenuMask.SetActive (Singleton<OnboardingManager>.Instance.IsOnboardingDone);
	}

	public override void OnDestroy()
	{
		Singleton<GameSignals>.Instance.OnGameWindowCreated.RemoveListener(OnGameWindowCreated);
		Singleton<NetworkErrorsSignals>.Instance.NetworkMayhemMatchCreationLimitReachedUI.RemoveListener(OnNetworkError);
	}

	void OnNetworkError()
	{
		this.OnGetReadyComplete ();
	}

	void OnGameWindowCreated()
	{
		// The listener removes itself, so the cards are filled only once even if the signal fires
		// again.
		Singleton<GameSignals>.Instance.OnGameWindowCreated.RemoveListener(OnGameWindowCreated);

		
		this.Handler.GetReadyContent.SetActive (true);
		var players = this.CurrentMatch.Users;
		// Outside pass-and-play the list is reordered so the local player comes first; in
		// pass-and-play the match's own order is kept.
		if (Singleton<EngineAPI>.Instance.MatchMode != MatchMode.gameModePassAndPlay) 
		{
			players = CurrentMatch.Users.AsLocalPlayerFirstReadOnlyList();
		}
		for (int i = 0; i < players.Count; ++i) 
		{
			var player = players [i];
			// With LocalUserAlwaysLeftCard the card follows list position, so the local player,
			// who is first outside pass-and-play, lands on "Player1". Otherwise the player's own
			// Index picks the card. For example, i = 0 maps to child "Player1".
			int playerGRIndex = LocalUserAlwaysLeftCard ? i : player.Index;

			var playerAvatarCons = this.GetChild<AvatarSquareScript> ("GRBackground/Players/Player" + (playerGRIndex + 1));

			string playerAvatarText = player.OnlinePlayerName (this.CurrentMatch, playerGRIndex);

			OnlineUser onlineUser = player as OnlineUser;
			// A player who is not an OnlineUser gets the logged-in account's picture only when
			// that player is local and a client is logged in; otherwise only the name is shown, as
			// a local avatar.
			if (onlineUser == null) 
			{
				Network.User networkUser = null;
				if (player.IsLocal && Singleton<Network.NetworkClient>.Instance.HasLoggedInClient)
				{
					networkUser=Singleton<Network.NetworkClient>.Instance.MainLoggedInClient.LoggedUser;
				}
				if (networkUser!=null) 
				{
					playerAvatarCons.UpdateAvatar (playerAvatarText, 
					                               networkUser.ProfilePictureUrl, 
					                               networkUser.SocialUser.Authenticator,
					                               player.IsLocal,
					                               false);
				}
				else
				{
					playerAvatarCons.UpdateAvatarLocal(playerAvatarText);
				}
			}
			else
			{
				playerAvatarCons.UpdateAvatar(onlineUser.AvatarDisplayText(playerAvatarText), 
				                              player.PictureProfileURL, 
				                              onlineUser.User.SocialUser.Authenticator,
				                              player.IsLocal,
				                              false);
			}

			this.GetChild<LocalizableText>( "GRBackground/Players/Player" + (playerGRIndex+1) + "Name" ).text = playerAvatarText;
		}
		this.Handler.Animation.SetBool ("Start", true);
	}

	public void OnPresentationFinished()
	{
		RectTransform avatar = this.GetChild ("GRBackground/Players/Player1/Image") as RectTransform;
		avatar.localPosition = new Vector3(0, 300f, 0);
		this.Handler.Animation.SetBool ("Start", false);
		this.Handler.Animation.SetBool ("Close", true);
	}

	public IEnumerator MoveAvatarsToPlayerCards()
	{
		float currentTime = 0;

		// The mask is turned off so avatars stay visible while they travel outside the masked
		// content area.
		this.Handler.GetReadyContentMask.enabled = false;

		GameWindowView gameWindow = GetGameWindowView();
		var playerAvatarTransformsInGameWindow = gameWindow.GetPlayerBackTransforms();
		var playerAvatarTransforms = this.Handler.Players;

		Vector3[] targetPositions = new Vector3[PLAYERS_COUNT];
		Vector3[] startPositions = new Vector3[PLAYERS_COUNT];
		Vector3 startScale = Vector3.one;
		Vector3 targetScale = Vector3.one;

		Vector3 headerScale = gameWindow.Handler.Header.transform.localScale;

		int playerCount = playerAvatarTransformsInGameWindow.Count;
		for (int i = 0; i<playerCount; i++) 
		{
			RectTransform playerCell = playerAvatarTransformsInGameWindow[i];
			RectTransform playerAvatar = playerAvatarTransforms[i];
			startPositions[i] = playerAvatar.localPosition;
			startScale = playerAvatar.localScale;

			Vector3 pos = playerCell.localPosition;
			// Converts the cell position from its parent's space to world space and then into the
			// avatar parent's local space, so the avatar and the cell can live in different
			// hierarchies.
			pos = playerCell.parent.TransformPoint(pos);
			pos = playerAvatar.parent.InverseTransformPoint(pos);

			targetPositions[i] = pos;
			// Start and target scale are overwritten on each pass, so the last player's values
			// apply to both avatars. For example, header scale 1, cell height 60 and avatar height
			// 120 give a target scale of 0.5.
			targetScale = headerScale*playerCell.rect.height/playerAvatar.rect.height;
		}

		while (currentTime < this.Handler.MoveAvatarsDuration) 
		{
			currentTime+=Time.deltaTime;
			for (int i = 0; i< 2; ++i) 
			{
				// Position eases by the square root of progress (fast start) and scale by its
				// square (slow start): halfway through, position is about 0.71 of the way and
				// scale 0.25. Progress can pass 1 on the last frame, but Vector3.Lerp clamps it,
				// so the avatars end exactly on target.
				playerAvatarTransforms[i].localPosition = Vector3.Lerp(startPositions[i], targetPositions[i], Mathf.Sqrt(currentTime/ this.Handler.MoveAvatarsDuration));
				playerAvatarTransforms[i].localScale = Vector3.Lerp(startScale, targetScale, Mathf.Pow(currentTime/ this.Handler.MoveAvatarsDuration, 2));
			}
			
			
			yield return null;
		}

		// The flash coroutine also runs on the handler, so StopAllCoroutines in OnGetReadyComplete
		// can cancel it.
		this.Handler.StartCoroutine (this.MakeAvatarsFlash());
	}

	private IEnumerator MakeAvatarsFlash()
	{
		for (int i = 1; i<=PLAYERS_COUNT; ++i) 
		{
			this.GetChild<Animator> ("GRBackground/Players/Player" + i +"/Image").SetBool ("Flash", true);
		}
		yield return new WaitForSeconds(this.Handler.AvatarFlashDuration);

		OnGetReadyComplete ();
	}

	public void OnGetReadyComplete()
	{
		this.Handler.Animation.enabled = false;
		
		// Stopping the move and flash coroutines here prevents a pending flash from calling
		// completion a second time after an early exit.
		this.Handler.StopAllCoroutines();
		
		Singleton<UISignals>.Instance.NewGamePresentationComplete.Post();

		Close();
		
	}

	public override void OnOrientationChanged()
	{
		if (_orientationChangeCounter > 0) 
		{
			OnGetReadyComplete ();
		}
		_orientationChangeCounter++;
	}

	public override bool OnBackKey()
	{
		// The popup is closed first, and then the base back-key result is returned.
		OnGetReadyComplete ();
		return base.OnBackKey ();
	}
}
