/*
 * Runs the tile-exchange popup. Clicks move the local player's tiles between the rack and an
 * exchange shelf, and a grid shows how many of each letter are still unseen. Create shows the
 * popup, sets the match language flag and the hint text, then lays out the count grid. OnCreate
 * links the rack to the current player and subscribes to the close signals, and OnDestroy removes
 * them. OnExchange turns the shelved tiles into a PlayData list for OnExchangePressed, while
 * cancel and the back key notify OnCancelPressed. Both paths disable tile input and post a UI
 * signal before closing.
 */
using System.Collections.Generic;
using Elements;
using Game;
using UnityEngine;
using Utils;
using Widgets;
using cyteria.bellevo.framework;

public class ExchangeDlgView : ResizablePopupView
{
    /// <summary>
    /// OnExchange invokes this with one PlayData per shelved tile; when it is null no list is
    /// built, but the dialog still closes.
    /// </summary>
    public System.Action<List<PlayData>> OnExchangePressed;
    /// <summary>
    /// Invoked on cancel and on the back key, only when set.
    /// </summary>
    public System.Action                 OnCancelPressed;

    /// <summary>
    /// Count grid layout: six cells per row, with the margins used for the first row and column and
    /// the distances used for later ones.
    /// </summary>
    private const int   TILES_IN_ROW = 6;
    private const float VERTICAL_MARGIN = 5.0f;
    private const float HORIZONTAL_MARGIN = 5.0f;
    private const float VERTICAL_TILE_DISTANCE = 10.0f;
    private const float HORIZONTAL_TILE_DISTANCE = 42.0f;
    private bool        _isClosing; // used to prevent dialog closing dublicates
    /// <summary>
    /// Set in OnShow and cleared in OnAppeared; while it is set, OnCancel returns at once, so
    /// cancel requests during the show transition are dropped.
    /// </summary>
    private bool        _isOpening;

    public override string PrefabName
    {
        get { return "Game/ExchangeDialog"; }
    }

    public override string ParentName
    {
        get { return UIUtils.GetPopupContainerPath(true); }
    }

    private ExchangeDlgHandler Handler { get { return ViewHandler as ExchangeDlgHandler; } }

    public override void OnCreate()
    {
        _isClosing = false;
        // Every tile the rack creates gets OnTileClick as its click action, which is how tiles
        // move between the rack and the shelf.
        Handler.PlayerRack.OnTileCreated = (tile) =>
        {
            tile.DragThreshold = Vector2.one;
            tile.ClickAction = OnTileClick;
        };
        Handler.PlayerRack.RackLink = Singleton<Engine.EngineAPI>.Instance.Match.MatchData.CurrentPlayer.Rack;
        // Starts disabled; LC_OnUpdate enables it once the shelf holds at least one tile.
        Handler.ExchangeButton.interactable = false;
        // Entering the game scene closes the dialog directly, while the two UI signals go through
        // OnCancel so the cancel callback and signal still fire.
        Singleton<GameSignals>.Instance.EnteringGameScene.AddListener(OnGameLeft);
        Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener(OnCancel);
        Singleton<UISignals>.Instance.GameWindowStateAttached.AddListener(OnCancel);
        base.OnCreate();

        RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_PLAYER_EXCHANGE_OPEN_USE_INFO,
            Singleton<MatchSessionManager>.Instance.CurrentMatch.MatchID);
    }

    public override void OnDestroy()
    {
        Singleton<UISignals>.Instance.CloseAvailablePopups.RemoveListener(OnCancel);
        Singleton<UISignals>.Instance.GameWindowStateAttached.RemoveListener(OnCancel);
        Singleton<GameSignals>.Instance.EnteringGameScene.RemoveListener(OnGameLeft);
        base.OnDestroy();
    }

    public override void LC_OnUpdate(float dt)
    {
        base.LC_OnUpdate(dt);

        // Skips the update when the handler, the button or the shelf is null.
        if (Handler != null && Handler.ExchangeButton != null && Handler.TilesShelf != null)
        {
            Handler.ExchangeButton.interactable = Handler.TilesShelf.GetExchangeTiles().Count > 0 ? true : false;
        }
    }

    private void SetLanguageFlag()
    {
        Handler.FlagImage.sprite = CountryFlagConfig.GetCountryFlag(Singleton<Engine.EngineAPI>.Instance.Match.MatchDictType);
    }

    private void OnGameLeft()
    {
        Close();
    }

    /// <summary>
    /// Does nothing when the match rules forbid exchange. A tile on the shelf goes back to the
    /// rack, a tile on the rack goes to the shelf, and a tile in any other location is ignored.
    /// </summary>
    private void OnTileClick(Widgets.Tile tile)
    {
        Engine.EngineAPI engineBridge = Singleton<Engine.EngineAPI>.Instance;
        if (!engineBridge.Match.Rules.CanExchange)
        {
            return;
        }

        if (tile.Location is ExchangeRack)
        {
            Handler.TilesShelf.ExtractTile(tile);
            Handler.PlayerRack.PutTileBackInRack(tile);
        }
        else if (tile.Location is Widgets.Rack)
        {
            Handler.PlayerRack.ExtractTile(tile);
            Handler.TilesShelf.PutTileBackInRack(tile);
        }
    }

    /// <summary>
    /// Unlike OnCancel, this path has no _isClosing or _isOpening guard and leaves the closing to
    /// base.OnBackKey.
    /// </summary>
    public override bool OnBackKey()
    {
        if (OnCancelPressed != null)
            OnCancelPressed();

        DisableTileInteractions();
        Singleton<UISignals>.Instance.ExchangeCancelled.Post();

        return base.OnBackKey();
    }

    /// <summary>
    /// The guard means OnCancelPressed and ExchangeCancelled fire at most once per close, and never
    /// while the popup is still opening.
    /// </summary>
    public void OnCancel()
    {
        if (_isClosing || _isOpening)
        {
            return;
        }

        _isClosing = true;
        if (OnCancelPressed != null)
            OnCancelPressed();

        DisableTileInteractions();
        Singleton<UISignals>.Instance.ExchangeCancelled.Post();
        ViewHandler.Close();
    }

	private void DisableTileInteractions()
	{
		Handler.PlayerRack.Interactable = false;
		Handler.TilesShelf.Interactable = false;
	}

    public void OnExchange()
    {
        if (OnExchangePressed != null)
        {
            List<PlayData> exchangeList = new List<PlayData>();
            // GetExchangeTiles returns the tiles currently on the shelf.
            List<Elements.Tile> tilesToReturn = Handler.TilesShelf.GetExchangeTiles();

			Engine.EngineAPI engineBridge = Singleton<Engine.EngineAPI>.Instance;
			foreach (Elements.Tile tile in tilesToReturn)
			{
				// The letter is read from the local player's rack proxy by tile id, not from the
				// widget tile.
				char metaLetter = engineBridge.GetPlayer(engineBridge.CurrentLocalPlayerId).RackAsProxy.GetTileProxy(tile.Id).Letter;
				exchangeList.Add(new PlayData(0,0, tile.Id, metaLetter));
			}

            OnExchangePressed(exchangeList);
        }

		// Runs even when OnExchangePressed is null, so input is always disabled and the dialog
		// always closes.
		DisableTileInteractions();
        Singleton<UISignals>.Instance.ExchangeConfirmed.Post();
        ViewHandler.Close();
    }

    public void OnHelp()
    {
        StringManager mgr = StringManager.Instance;
        PopupDlgView.Create(
            mgr.Localize("EX_TXT_EXTLDSTRBTN_EPLNTNTTL_STRID"),
            mgr.Localize("EX_TXT_EXTLDSTRBTN_EPLNTNTXT_STRID"),
            StringManager.Instance.Localize("OPTNS_BTN_CLS_STRID"));
    }

    /// <summary>
    /// Places one count cell per letter. Example: with six per row, index i = 8 gives vert = 1 and
    /// hor = 2, so the cell moves right by (width + 42) * 2 and down by height + 10. Index 0 moves
    /// only by the margins, 5 right and 5 down.
    /// </summary>
    private void SetupTilesExchangeWindow(bool canExchange)
    {
        Dictionary<char, int> tilesAndCounts = new Dictionary<char, int>();
        Engine.EngineAPI engineBridge = GlobalContext.Get().GetInstance<Engine.EngineAPI>();
        // Counts the tiles not yet seen: played tiles and the local rack are taken off.
        engineBridge.ConstructTileDistribution(tilesAndCounts, useTileTracking: true);

        int i = 0;
        foreach (KeyValuePair<char, int> tile in tilesAndCounts)
        {
            GameObject newLetter = CreatePrefab(Handler.LetterPlaceholder, "Game/LetterBackExchange");
            LetterExchangeBackScript letterProperty = newLetter.GetComponent<LetterExchangeBackScript>();
            letterProperty.SetLetter(LetterUtils.ReplaceAllSpecialCharacters(tile.Key.ToString()));
            letterProperty.SetCount(tile.Value);

            int vert = i / TILES_IN_ROW;
            int hor = i - vert * TILES_IN_ROW;

            Vector3 localPos = newLetter.transform.localPosition;
            localPos.x += hor == 0 ? HORIZONTAL_MARGIN :
                (newLetter.GetComponent<RectTransform>().rect.width + HORIZONTAL_TILE_DISTANCE) * hor;
            localPos.y -= vert == 0 ? VERTICAL_MARGIN :
                (newLetter.GetComponent<RectTransform>().rect.height + VERTICAL_TILE_DISTANCE) * vert;
            newLetter.transform.localPosition = localPos;
            i++;
        }

		// When exchange is not allowed, the shelf's ClickArea, if present, and its background are
		// both disabled.
		var shelfGameObject = Handler.TilesShelf.gameObject;
		var clickArea = shelfGameObject.GetComponent<ClickArea>();
		if (clickArea != null)
		{
			clickArea.enabled = canExchange;
		}

		Handler.TilesShelfBackground.enabled = canExchange;
    }

	/// <summary>
	/// The hint text depends on canExchange. Handler fields are filled only after ShowPopup has
	/// returned the view.
	/// </summary>
	public static ExchangeDlgView Create(bool canExchange)
	{
		StringManager mgr = StringManager.Instance;
		string hintMesage = canExchange ? mgr.Localize("EX_TXT_EXDRGTLS_STRID") : mgr.Localize( "EX_TXT_NTENOUGHTLS_STRID");

		var dlgView = PopupView.ShowPopup<ExchangeDlgView>();
		dlgView.SetLanguageFlag();
		dlgView.Handler.HintMessage.text = hintMesage;
		dlgView.SetupTilesExchangeWindow(canExchange);

		return dlgView;
	}

    /// <summary>
    /// Hiding also disables tile input on the rack and the shelf.
    /// </summary>
    public override void OnHide()
    {
        Handler.PlayerRack.Interactable = false;
        Handler.TilesShelf.Interactable = false;

        base.OnHide();
    }

    public override void OnShow()
    {
        // Cleared again in OnAppeared.
        _isOpening = true;
    }

    public override void OnAppeared()
    {
        // From here on OnCancel is accepted again.
        _isOpening = false;

        Singleton<UISignals>.Instance.ExchangePopupAppeared.Post();

        base.OnAppeared();
    }
}
