/*
 * Drives the in-game store popup, which has a coin-pack page and a customize page for board and
 * tile themes, plus a restore-purchases control. OnCreate rebuilds the item lists from existing
 * child objects, subscribes to game, UI and MTX signals, and picks the first page. Free builds may
 * have to wait for products and the coin balance to arrive before the coin page can show. Page
 * changes go through TogglePage and ActivatePage, which save and restore the scroll position for
 * each page. A timer in LC_OnUpdate rechecks every two seconds whether restoring purchases is
 * possible, and OnDestroy removes the subscriptions that OnCreate added.
 */
using Nimble;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using MTX;
using Network;
using UnityEngine.UI;

using strange.extensions.signal.impl;

using Game;

public class MTXStorePopupView : ResizablePopupView, IDisposable
{
    #region Interface
    private const float kDistBetweenItems = 4.0f;

    /// <summary>
    /// None is -1 and marks that no page has been shown yet; it has no entry in the scroll-position
    /// dictionary.
    /// </summary>
    public enum Page { None = -1, Coins, Customize };
    
    /// <summary>
    /// Stores a zero scroll position for Coins and Customize, so ActivatePage can read a saved
    /// position for either page before the player has scrolled it.
    /// </summary>
    public MTXStorePopupView()
    {
        foreach (Page p in Enum.GetValues(typeof(Page)))
        {
            if (p == Page.None)
                continue;
            _savedScrollPosition[p] = new Vector2();
        }
    }

    #endregion

    #region PRIVATE AND PROTECTED

    /// <summary>
    /// Period in seconds between restore-availability checks in LC_OnUpdate; it is also the delay
    /// before a restore message or spinner is cleared.
    /// </summary>
    private const float TIME_BETWEEN_CHECK_TRANSACTIONS   =     2f;

    private Page _currentPage = Page.None;
    /// <summary>
    /// Holds one content position for each real page, so switching back to a page returns to where
    /// it was scrolled.
    /// </summary>
    private Dictionary<Page, Vector2> _savedScrollPosition = new Dictionary<Page, Vector2>();

    /// <summary>
    /// Item handlers listed in the same order as their product lists; UpdateCoinPacks, UpdateBoards
    /// and UpdateTiles index them together.
    /// </summary>
    private List<CoinsPackHandler>  _coinPacks      = new List<CoinsPackHandler>();
    private List<BoardStyleHandler> _boardStyles    = new List<BoardStyleHandler>();
    private List<TilesStyleHandler> _tilesStyles    = new List<TilesStyleHandler>();

    private Signal _postToMainThread = null;

    /// <summary>
    /// Countdown for the restore check; at zero or below, LC_OnUpdate does nothing until
    /// FinalizePendingTransactions, ShowRestoreProgress or ShowRestoreInfo sets it again.
    /// </summary>
    private float  _timeToCheckTransactionsToRecover = 0f;
    /// <summary>
    /// Set when RestoreUpdate finds no network at all; the next check that has a connection
    /// finalizes pending transactions and starts a restore.
    /// </summary>
    private bool   _thereWasNoNetworkState = false;
    private bool   _checkForEventFollowup = false;

    private bool _disposed;
    private NimbleBridge_NotificationListener _nimbleNotificationListener = null;

    /// <summary>
    /// True while the coin page waits for products or the balance; the download signals and the
    /// waiter timeout read it and clear it.
    /// </summary>
    private bool _waitingSomeDataToBeDownloaded = false;

    /// <summary>
    /// Static, so every popup instance shares this signal; free builds connect it to
    /// CloseStorePopup.
    /// </summary>
    private static Signal _showServerErrorAndExit = new Signal();

    /// <summary>
    /// Last known coin balance, kept across popup instances; -1 means no balance has been received
    /// yet.
    /// </summary>
    private static int _latestCoinBallance = -1;

    public override string PrefabName
    {
        get
        {
            return "Store/MTXStorePopup";
        }
    }

    public override bool IsStatic
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Null when the attached view handler is not an MTXStorePopupHandler.
    /// </summary>
    private MTXStorePopupHandler Handler
    {
        get
        {
            return ViewHandler as MTXStorePopupHandler;
        }
    }

    public static Signal ShowServerErrorAndExit
    {
        get { return _showServerErrorAndExit; }
    }

    /// <summary>
    /// The _disposed flag makes repeat calls do nothing; once it is set, the public entry points
    /// throw ObjectDisposedException.
    /// </summary>
    public void Dispose()
    {
        if (!_disposed)
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            _disposed = true;
        }
    }

    /// <summary>
    /// Only the managed path releases the Nimble notification listener; the listener is
    /// unregistered separately in OnDestroy.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (_nimbleNotificationListener != null)
            {
                _nimbleNotificationListener.Dispose();
            }
        }
    }

    /// <summary>
    /// The flag is read in OnDestroy, which then shows the event follow-up prompt once the store
    /// closes.
    /// </summary>
    public void SetCheckForEventFollowupPrompt()
    {
        if (this._disposed)
        {
            throw new ObjectDisposedException(this.GetType().Name);
        }
        this._checkForEventFollowup = true;
    }

    /// <summary>
    /// Each call builds a new one-shot signal with the action as its only listener and posts it, so
    /// the UI change runs from the signal dispatch and not inside the caller.
    /// </summary>
    private void PostToMainThread(Action action)
    {
        if (_postToMainThread != null)
        {
            _postToMainThread = null;
        }
        _postToMainThread = new Signal();
        _postToMainThread.AddListener(action);
        _postToMainThread.PostOnce();
    }

    /// <summary>
    /// Runs the same exit steps as the close button, then lets the base popup handle the back key.
    /// </summary>
    public override bool OnBackKey()
    {
        CheckDisposed();
        ProcessExitFromStore();
        return base.OnBackKey();
    }

    /// <summary>
    /// Exit steps run before the view closes: the label-size list is cleared, waiter views are
    /// asked to close, and the store-exit signal is posted.
    /// </summary>
    private void CloseStorePopup()
    {
        CheckDisposed();
        ProcessExitFromStore();
        ViewHandler.Close();
    }

    public void OnBackButton()
    {
        if (this._disposed)
        {
            throw new ObjectDisposedException(this.GetType().Name);
        }
        CloseStorePopup();
    }

    public void OnMisclick()
    {
        if (this._disposed)
        {
            throw new ObjectDisposedException(this.GetType().Name);
        }
        this.CloseStorePopup();
    }

    /// <summary>
    /// Offline, a dialog is shown and no restore starts. Otherwise a restore starts only when
    /// MTXManager's pending/recovered check returns true. Its result comes back through
    /// OnMTXNotification.
    /// </summary>
    public void OnClickRestorePurchases()
    {
        if (this._disposed)
        {
            throw new ObjectDisposedException(this.GetType().Name);
        }

        StringManager strMng = StringManager.Instance;

        if (!NetworkState.IsConnectedToMayhem())
        {
            PopupDlgView.Create(strMng.Localize("STOR_MENU_TITLE_STRID"), strMng.Localize("LNCH_TXT_ONNOWIFI_MSG_STRID"), strMng.Localize("OPTNS_BTN_CLS_STRID"), true);
            return;
        }

        if (Singleton<MTXManager>.Instance.CheckPendingAndRecoveredTransactions())
        {
            Singleton<MTXManager>.Instance.IsInRestoreTransactionProcess = true;
            NimbleBridge_MTX.GetComponent().RestorePurchasedTransactions();
            this.ShowRestoreProgress();
        }
    }

    /// <summary>
    /// Listener for the restore-finished notification. A missing result key counts as success, and
    /// only the value "1" counts when it is present. The list counts as empty when userData is
    /// non-null with no entries, or when the bridge reports no pending transactions. Each outcome
    /// shows one localized message through PostToMainThread.
    /// </summary>
    private void OnMTXNotification(string name, Dictionary<string, object> userData, NimbleBridge_NotificationListener listener)
    {

        bool containsResult = userData != null && userData.ContainsKey("result");
        string result = containsResult ? (string)userData["result"] : string.Empty;
        bool succeeded = containsResult ? result.Equals("1") : true;
        bool emptyTransactionList = userData != null && userData.Count == 0 || NimbleBridge_MTX.GetComponent().GetPendingTransactions().Length == 0;

        if (!succeeded)
        {
            PostToMainThread(() => ShowRestoreInfo(
                StringManager.Instance.Localize("STOR_PP_PURCHASE_RESTORE_FAILURE_STRID", true)
            ));
        }
        else if (emptyTransactionList)
        {
            PostToMainThread(() => ShowRestoreInfo(
                StringManager.Instance.Localize("STOR_PP_PURCHASE_RESTORE_EMPTY_STRID", true)
            ));
        }
        else
        {
            PostToMainThread(() => ShowRestoreInfo(
                StringManager.Instance.Localize("STOR_PP_RECOVERED_TXNS_RESTORED_STRID", true)
            ));
        }
    }

    /// <summary>
    /// Clears the label-size controller so the coin-pack labels are no longer registered, closes
    /// any waiter view, and posts the exit signal.
    /// </summary>
    private void ProcessExitFromStore()
    {
        Handler.LabelSizeEqualityController.ClearList();
        Singleton<UISignals>.Instance.CloseWaiterView.Send();
        Singleton<UISignals>.Instance.MTXStoreWindowExit.Post();
    }

    private void OnCloseAvailablePopups()
    {
        Close();
    }

    /// <summary>
    /// The item lists are rebuilt first, so the later resizes count the objects already under each
    /// section. In free builds, being offline or having new themes or tilesets opens Customize and
    /// finalizes pending transactions. Otherwise the balance label falls back to the cached value
    /// and Coins opens, which may start a wait for data. Paid builds hide the balance and toggles.
    /// The restore controls start hidden and disabled until the timer check turns them on.
    /// </summary>
    public override void OnCreate()
    {
        CheckDisposed();
        UpdateCoinsPackList();
        UpdateBoardList();
        UpdateTilesList();

        UISignals UI_signals = Singleton<UISignals>.Instance;

        if (DefineConstants.IsFree)
        {
            GameSignals g_signals = Singleton<GameSignals>.Instance;
            g_signals.LoadProductsToSell.AddListener(LoadProductsToSell);
            g_signals.ReceivedCoinBalanceFromServer.AddListener(OnReceivedCoinBalanceFromServer);
            g_signals.ShowServerErrorAndExitStore.AddListener(OnShowServerErrorAndExitStore);
            UI_signals.FrameworkWaiterTimeExpired.AddListener(OnFrameworkWaiterTimeExpired);
            UI_signals.CloseWaiterView.AddListener(OnCloseWaiterView);
            ShowServerErrorAndExit.AddListener(CloseStorePopup);

            if (!NetworkState.IsConnectedToMayhem() || Singleton<ThemeManager>.Instance.HasNewThemes || Singleton<ThemeManager>.Instance.HasNewTilesets)
            {
                if (Singleton<MTXManager>.Instance.CoinsBalance >= 0)
                {
                    this.SetCoinsBalanceLabel(Singleton<MTXManager>.Instance.CoinsBalance);
                }
                this.TogglePage(Page.Customize);
                this.FinalizePendingTransactions();
            }
            else
            {
                this.SetCoinsBalanceLabel(-1);
                this.TogglePage(Page.Coins);
            }
        }
        else
        {
            Handler.BalanceArea.SetActive(false);
            Handler.TogglesArea.SetActive(false);
            Handler.PaidCaption.SetActive(true);
            this.TogglePage(Page.Customize);
        }

        MTXSignals.UpdateCustomizeable.AddListener(UpdateCustomizeItems);
        UI_signals.CloseAvailablePopups.AddListener(OnCloseAvailablePopups);
        Handler.RestorePurchasesProgress.SetActive(false);
        Handler.RestorePurchasesInfoText.SetGameObjectActive(false);
        Handler.RestorePurchasesButton.interactable = false;

        _nimbleNotificationListener = new NimbleBridge_NotificationListener(OnMTXNotification);
        NimbleBridge_NotificationCenter.RegisterListener("nimble.notification.mtx.restorepurchasedtransactionsfinished", _nimbleNotificationListener);

        base.OnCreate();
    }

    /// <summary>
    /// Removes the same subscriptions OnCreate added for the build type; free builds also clear the
    /// coin-pack children. All themes are marked known before the settings are saved.
    /// </summary>
    public override void OnDestroy()
    {
        UISignals UI_signals = Singleton<UISignals>.Instance;

        CheckDisposed();
        if (DefineConstants.IsFree)
        {
            GameSignals g_signals = Singleton<GameSignals>.Instance;
            g_signals.LoadProductsToSell.RemoveListener(LoadProductsToSell);
            g_signals.ReceivedCoinBalanceFromServer.RemoveListener(OnReceivedCoinBalanceFromServer);
            g_signals.ShowServerErrorAndExitStore.RemoveListener(OnShowServerErrorAndExitStore);
            UI_signals.FrameworkWaiterTimeExpired.RemoveListener(OnFrameworkWaiterTimeExpired);
            UI_signals.CloseWaiterView.RemoveListener(OnCloseWaiterView);
            BaseView.RemoveAllChildren(Handler.PageCoins);
            ShowServerErrorAndExit.RemoveListener(CloseStorePopup);
        }
        MTXSignals.UpdateCustomizeable.RemoveListener(UpdateCustomizeItems);
        UI_signals.CloseAvailablePopups.RemoveListener(OnCloseAvailablePopups);
        Singleton<ThemeManager>.Instance.MarkAllThemesKnown();

        if (_checkForEventFollowup)
        {
            Singleton<Events_Manager>.Instance.ShowFollowupPrompt();
        }

        Singleton<Systems.GameSettings>.Instance.SaveSettings();
        NimbleBridge_NotificationCenter.UnregisterListener(_nimbleNotificationListener);

        base.OnDestroy();
    }
    #endregion

    #region Private Functions
    /// <summary>
    /// Handler for the products-loaded signal. It finishes a pending wait only if the balance is
    /// already known (&gt;= 0), and then re-enters the coin page through TogglePage.
    /// </summary>
    private void LoadProductsToSell()
    {
        if (_waitingSomeDataToBeDownloaded && Singleton<MTXManager>.Instance.CoinsBalance >= 0)
        {
            _waitingSomeDataToBeDownloaded = false;
            if (cyteria.bellevo.framework.WaiterView.AreThereAnyWaiterViews)
            {
                RootViewManager.PopView(cyteria.bellevo.framework.CanvasLayer.WaiterViewLayer);
            }
            TogglePage(Page.Coins);
        }
    }
    
    /// <summary>
    /// A non-negative value is shown and cached in the static field. A negative value shows the
    /// cached balance if one exists, or else an empty label. For example, -1 after an earlier 250
    /// shows "250".
    /// </summary>
    private void SetCoinsBalanceLabel(int coins = -1)
    {
        Text coinsBalanceLabel = Handler.CoinsBalance;
        if (coinsBalanceLabel != null)
        {
            if (coins >= 0)
            {
                coinsBalanceLabel.text = Convert.ToString(coins);
                _latestCoinBallance = coins;
            }
            else if (_latestCoinBallance >= 0)
            {
                coinsBalanceLabel.text = Convert.ToString(_latestCoinBallance);
            }
            else
            {
                coinsBalanceLabel.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// The label is always updated. A pending wait ends only if the product items have also
    /// arrived, which mirrors LoadProductsToSell, so whichever of the two arrives last switches to
    /// the coin page.
    /// </summary>
    private void OnReceivedCoinBalanceFromServer(int coins)
    {
        SetCoinsBalanceLabel(coins);

        if (Singleton<MTXManager>.Instance.MTX_ItemsReceived && _waitingSomeDataToBeDownloaded)
        {
            _waitingSomeDataToBeDownloaded = false;
            if (cyteria.bellevo.framework.WaiterView.AreThereAnyWaiterViews)
            {
                RootViewManager.PopView(cyteria.bellevo.framework.CanvasLayer.WaiterViewLayer);
            }
            TogglePage(Page.Coins);
        }
    }

    /// <summary>
    /// On timeout, an open waiter view is popped first. Only when none is left and data was still
    /// awaited does the store give up and fall back to the Customize page.
    /// </summary>
    private void OnFrameworkWaiterTimeExpired()
    {        
        if (cyteria.bellevo.framework.WaiterView.AreThereAnyWaiterViews)
        {
            RootViewManager.PopView(cyteria.bellevo.framework.CanvasLayer.WaiterViewLayer);
        }
        else if (_waitingSomeDataToBeDownloaded)
        {
            _waitingSomeDataToBeDownloaded = false;
            TogglePage(Page.Customize);
        }
    }

    private void OnCloseWaiterView()
    {
        if (cyteria.bellevo.framework.WaiterView.AreThereAnyWaiterViews)
        {
            RootViewManager.PopView(cyteria.bellevo.framework.CanvasLayer.WaiterViewLayer);
        }
    }

    /// <summary>
    /// Instantiates a coin-pack prefab under the coin page and appends its handler, so the list
    /// order follows creation order.
    /// </summary>
    private CoinsPackHandler AddCoinPack()
    {
        GameObject coinPack = CreatePrefab(Handler.PageCoins, "Store/CoinsPack");
        CoinsPackHandler coinPackHandler = coinPack.GetComponent<CoinsPackHandler>();
        _coinPacks.Add(coinPackHandler);
        return coinPackHandler;
    }

    /// <summary>
    /// Removes the handler from the list and returns its object to the shared pool instead of
    /// destroying it.
    /// </summary>
    private void RemoveCoinPack(CoinsPackHandler coinPack)
    {
        _coinPacks.Remove(coinPack);
        cyteria.bellevo.framework.ViewManager.GameObjectsManager.ReturnGameObjectToPool(coinPack.gameObject);
    }


    private BoardStyleHandler AddBoardStyle()
    {
        GameObject boardStyle = CreatePrefab(Handler.BoardsSection, "Store/StoreBoard");
        BoardStyleHandler boardStyleHandler = boardStyle.GetComponent<BoardStyleHandler>();
        _boardStyles.Add(boardStyleHandler);
        return boardStyleHandler;
    }

    private void RemoveBoardStyle(BoardStyleHandler boardStyle)
    {
        _boardStyles.Remove(boardStyle);
        cyteria.bellevo.framework.ViewManager.GameObjectsManager.ReturnGameObjectToPool(boardStyle.gameObject);
    }

    private TilesStyleHandler AddTilesStyle()
    {
        GameObject tilesStyle = CreatePrefab(Handler.TilesSection, "Store/StoreTiles");
        TilesStyleHandler tilesStyleHandler = tilesStyle.GetComponent<TilesStyleHandler>();
        _tilesStyles.Add(tilesStyleHandler);
        return tilesStyleHandler;
    }

    private void RemoveTilesStyle(TilesStyleHandler tilesStyle)
    {
        _tilesStyles.Remove(tilesStyle);
        cyteria.bellevo.framework.ViewManager.GameObjectsManager.ReturnGameObjectToPool(tilesStyle.gameObject);
    }

    /// <summary>
    /// Collects the handlers already present as children of the coin page. Children without the
    /// component are skipped, so list indexes may differ from child indexes.
    /// </summary>
    private void UpdateCoinsPackList()
    {
        _coinPacks.Clear();
        for (int i = 0; i < Handler.PageCoins.childCount; i++)
        {
            CoinsPackHandler coinPack = Handler.PageCoins.GetChild(i).GetComponent<CoinsPackHandler>();
            if (coinPack != null)
            {
                _coinPacks.Add(coinPack);
            }
        }
    }

    private void UpdateBoardList()
    {
        _boardStyles.Clear();
        for (int i = 0; i < Handler.BoardsSection.childCount; i++)
        {
            BoardStyleHandler boardStyle = Handler.BoardsSection.GetChild(i).GetComponent<BoardStyleHandler>();
            if (boardStyle != null)
            {
                _boardStyles.Add(boardStyle);
            }
        }
    }
    
    private void UpdateTilesList()
    {
        _tilesStyles.Clear();
        for (int i = 0; i < Handler.TilesSection.childCount; i++)
        {
            TilesStyleHandler tilesStyle = Handler.TilesSection.GetChild(i).GetComponent<TilesStyleHandler>();
            if (tilesStyle != null)
            {
                _tilesStyles.Add(tilesStyle);
            }
        }
    }

    #region Update items
    /// <summary>
    /// Resizes the pack list to the product count. Extra packs are removed from the end backwards,
    /// so each remaining index stays valid. For example, 5 packs and 3 products removes index 4,
    /// then index 3. Each label is then registered with the size controller, and SetMinSize runs
    /// after all packs are added.
    /// </summary>
    private void UpdateCoinPacks()
    {
        List<ProductToSell> products = Singleton<MTXManager>.Instance.GetProductsCategory(ProductCategory.MONEYPACK);
        if (products.Count != _coinPacks.Count)
        {
            if (products.Count > _coinPacks.Count)
            {
                for (int i = _coinPacks.Count; i < products.Count; i++)
                {
                    AddCoinPack();
                }
            }
            else
            {
                for (int i = _coinPacks.Count - 1; i >= products.Count; i--)
                {
                    RemoveCoinPack(_coinPacks[i]);
                }
            }
        }

        Handler.LabelSizeEqualityController.ClearList();
        for (int i = 0; i < products.Count; i++)
        {
            ProductToSell curProduct = products[i];
            CoinsPackHandler curCoinPack = _coinPacks[i];
            Handler.LabelSizeEqualityController.AddLabelItem(curCoinPack.equalLabelSizeItem);
            curCoinPack.SetProduct(curProduct);
        }
        Handler.LabelSizeEqualityController.SetMinSize();
    }

    /// <summary>
    /// Matches the board slots to the board themes the same way as the coin packs. If a theme is
    /// new, the scroll area moves to its share of all customize items. The last new index wins. For
    /// example, index 3 with 4 tile themes and 6 boards gives 3/10 = 0.3 and a position of 0.7. A
    /// new theme at index 0 leaves the scroll position unchanged.
    /// </summary>
    private void UpdateBoards()
    {
        List<BoardTheme> products = Singleton<ThemeManager>.Instance.GetBoardThemes();
        if (products.Count != _boardStyles.Count)
        {
            if (products.Count > _boardStyles.Count)
            {
                for (int i = _boardStyles.Count; i < products.Count; i++)
                {
                    AddBoardStyle();
                }
            }
            else
            {
                for (int i = _boardStyles.Count - 1; i >= products.Count; i--)
                {
                    RemoveBoardStyle(_boardStyles[i]);
                }
            }
        }

        int newThemeIndex = -1;
        for (int i = 0; i < products.Count; i++)
        {
            _boardStyles[i].SetTheme(products[i]);
            if (_boardStyles[i].IsThemeNew)
            {
                newThemeIndex = i;
            }
        }

        if (newThemeIndex > 0 && Handler.ResizableScrollArea != null)
        {
            List<TileTheme> tileThemes = Singleton<ThemeManager>.Instance.GetTilesThemes();
            float offset = (float)newThemeIndex / (tileThemes.Count + products.Count);
            Handler.ResizableScrollArea.verticalNormalizedPosition = 1.0f - offset;
        }

    }

    /// <summary>
    /// Same resizing for tile themes. Any new tileset sets the vertical normalized position to 0,
    /// the bottom of a Unity ScrollRect. Because UpdateCustomizeItems runs this after UpdateBoards,
    /// it overrides the board scroll position.
    /// </summary>
    private void UpdateTiles()
    {
        List<TileTheme> products = Singleton<ThemeManager>.Instance.GetTilesThemes();
        if (products.Count != _tilesStyles.Count)
        {
            if (products.Count > _tilesStyles.Count)
            {
                for (int i = _tilesStyles.Count; i < products.Count; i++)
                {
                    AddTilesStyle();
                }
            }
            else
            {
                for (int i = _tilesStyles.Count - 1; i >= products.Count; i--)
                {
                    RemoveTilesStyle(_tilesStyles[i]);
                }
            }
        }

        bool renewScrollPosition = false;
        for (int i = 0; i < products.Count; i++)
        {
            _tilesStyles[i].SetTheme(products[i]);
            if (_tilesStyles[i].IsThemeNew)
            {
                renewScrollPosition = true;
            }
        }

        if (renewScrollPosition && Handler.ResizableScrollArea != null)
        {
            Handler.ResizableScrollArea.verticalNormalizedPosition = 0;
        }
    }

    private void UpdateCustomizeItems()
    {
        UpdateBoards();
        UpdateTiles();
    }
    #endregion

    /// <summary>
    /// Every element is disposed, so the caller must not use the array afterwards.
    /// </summary>
    private static void DisposeTransactions(NimbleBridge_MTXTransaction[] transactions)
    {
        for (int i = 0; i < transactions.Length; i++)
        {
            transactions[i].Dispose();
        }
    }

    /// <summary>
    /// Pending transactions are finalized and disposed first. Recovered and pending transactions
    /// are then fetched again, and nested finally blocks dispose both arrays even if the recovery
    /// check throws. A confirmed recovery shows a dialog. The restore timer is armed at the end.
    /// </summary>
    private void FinalizePendingTransactions()
    {
        NimbleBridge_MTXTransaction[] pendingTransactions = NimbleBridge_MTX.GetComponent().GetPendingTransactions();
        try
        {
            if (pendingTransactions.Length > 0)
            {
                Singleton<MTXManager>.Instance.FinalizePendingCompletedTransactions(pendingTransactions, true);
            }
        }
        finally
        {
            DisposeTransactions(pendingTransactions);
        }

        StringManager strMng = StringManager.Instance;
        NimbleBridge_MTXTransaction[] recoveredTransactions = NimbleBridge_MTX.GetComponent().GetRecoveredTransactions();
        try
        {
            pendingTransactions = NimbleBridge_MTX.GetComponent().GetPendingTransactions();
            try
            {
                if (Singleton<MTXManager>.Instance.CheckForRealRecover(recoveredTransactions, pendingTransactions))
                {
                    PopupDlgView popupView = PopupDlgView.Create(strMng.Localize("STOR_PP_RECOVERED_TXNS_STRID"), strMng.Localize("STOR_PP_RECOVERED_TXNS_BODY_STRID"), strMng.Localize("STOR_PP_BTN_RECOVERED_TXNS_BODY_OK_STRID"), true);
                    // Recovery starts only after the player dismisses the dialog.
                    // recoveredTransactions is disposed by then, so the recovered list is fetched
                    // again for the coroutine.
                    popupView.OnClose = () =>
                    {
                        ViewHandler.StartCoroutine(Singleton<MTXManager>.Instance.RecoverTransaction(NimbleBridge_MTX.GetComponent().GetRecoveredTransactions()));
                    };
                }
            }
            finally
            {
                DisposeTransactions(pendingTransactions);
            }
        }
        finally
        {
            DisposeTransactions(recoveredTransactions);
        }

        _timeToCheckTransactionsToRecover = TIME_BETWEEN_CHECK_TRANSACTIONS;
    }

    /// <summary>
    /// Enshures that CoinsBalance and MTX items are downloaded from the server within 5 addition secs if needed.
    /// </summary>
    /// <returns>MTX items(MTXManager.MTX_ItemsReceived) and CoinsBalance(MTXManager.CoinsBalance) are set.</returns>
    private bool EnshureMTXItemsAndBalance()
    {
        // Items are requested first. The balance request is made only after the items exist, and
        // each missing piece starts a 5-second waiter and sets the waiting flag. A false result
        // means the coin page is not shown yet; LoadProductsToSell or
        // OnReceivedCoinBalanceFromServer re-enters it later.
        if (!Singleton<MTXManager>.Instance.MTX_ItemsReceived)
        {
            Singleton<MTXManager>.Instance.GetItemsForSell();

            _waitingSomeDataToBeDownloaded = true;
            FrameworkWaiterView.Create(5f);
            return false;
        }

        Singleton<MTXManager>.Instance.RequestCoinsBalance();
        if (Singleton<MTXManager>.Instance.CoinsBalance < 0)
        {
            _waitingSomeDataToBeDownloaded = true;
            FrameworkWaiterView.Create(5f);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Succeeds only in free builds once the data is present. firstTime is read before
    /// UpdateCoinPacks fills the list, so pending transactions are finalized only on the first fill
    /// of the coin page.
    /// </summary>
    private bool SetPageCoins()
    {
        if (DefineConstants.IsFree && EnshureMTXItemsAndBalance())
        {
            Handler.PageCustomize.gameObject.SetActive(false);
            Handler.PageCoins.gameObject.SetActive(true);

            SetCoinsBalanceLabel(Singleton<MTXManager>.Instance.CoinsBalance);

            bool firstTime = _coinPacks.Empty();
            UpdateCoinPacks();

            if (firstTime)
            {
                FinalizePendingTransactions();
            }
            _currentPage = Page.Coins;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Switches the active page objects and refreshes the boards and tiles each time the page is
    /// shown.
    /// </summary>
    private void SetPageCustomize()
    {
        Handler.PageCoins.gameObject.SetActive(false);
        Handler.PageCustomize.gameObject.SetActive(true);

        UpdateCustomizeItems();
        _currentPage = Page.Customize;
    }

    private void CheckDisposed()
    {
        if (this._disposed)
        {
            throw new ObjectDisposedException(this.GetType().Name);
        }
    }

    /// <summary>
    /// Turns the target toggle on before calling ActivatePage, so its toggle-off check passes. Any
    /// page other than Coins uses the customize toggle.
    /// </summary>
    private void TogglePage(Page page)
    {
        if (page == Page.Coins)
        {
            Handler.CoinsToggle.isOn = true;
        }
        else
        {
            Handler.CustomizeToggle.isOn = true;
        }
        ActivatePage(page);
    }
    #endregion

    #region Public functions
    /// <summary>
    /// A call whose page toggle is off returns at once, so a toggle switching off does not change
    /// the page. page must be Coins or Customize, since only those have saved scroll entries. The
    /// scroll position is saved and restored before the page content is updated.
    /// UpdateScrollingDelayed is skipped when the coin page must wait for data.
    /// </summary>
    public void ActivatePage(Page page)
    {
        CheckDisposed();
        bool coinsToggleOff = page == Page.Coins && !Handler.CoinsToggle.isOn;
        bool customizeToggleOff = page == Page.Customize && !Handler.CustomizeToggle.isOn;
        if (coinsToggleOff || customizeToggleOff)
        {
            return;
        }

        // show to player the error message only if network connection is on during accessing to store and mayhem is not available at that moment
        if (DefineConstants.IsFree && page == Page.Coins && !NetworkState.IsConnectedToMayhem())
        {
            Singleton<NetworkErrorsSignals>.Instance.NoNetworkUI.Send();
            return;
        }

        if (Handler.ResizableScrollArea != null && Handler.ResizableScrollArea.content != null)
        {
            if (_currentPage != Page.None)
                _savedScrollPosition[_currentPage] = Handler.ResizableScrollArea.content.localPosition;
            Handler.ResizableScrollArea.content.localPosition = _savedScrollPosition[page];
        }

        switch (page)
        {
            case Page.Coins:
                {
                    if (!SetPageCoins())
                    {
                        return;
                    }
                    break;
                }
            case Page.Customize:
                {
                    this.SetPageCustomize();
                    break;
                }
        }

        UpdateScrollingDelayed();
    }
    
    /// <summary>
    /// Opens the customize page directly, without the toggles or saved scroll positions, then
    /// finalizes pending transactions and arms the restore timer.
    /// </summary>
    public void DisplayMTXCustomizePage()
    {
        CheckDisposed();
        SetPageCustomize();
        FinalizePendingTransactions();
    }

    /// <summary>
    /// Closes the store, then yields once so the coroutine ends on the next frame.
    /// </summary>
    private IEnumerator CloseStoreAction()
    {
        CloseStorePopup();
        yield return null;
    }

    /// <summary>
    /// Closing happens only after the player dismisses the server-down dialog, through a coroutine
    /// on the handler.
    /// </summary>
    private void OnShowServerErrorAndExitStore()
    {
        StringManager strMng = StringManager.Instance;
        PopupDlgView popupDialog = PopupDlgView.Create(strMng.Localize("STOR_PP_SERVER_DOWN_STRID"), strMng.Localize("STOR_PP_SERVER_DOWN_BODY_STRID"), strMng.Localize("STOR_PP_BTN_SERVER_DOWN_OK_STRID"), true);
        popupDialog.OnClose = () => Handler.StartCoroutine(CloseStoreAction());
    }

    /// <summary>
    /// Returns whether the restore button should be enabled, checking the conditions in order. A
    /// missing network records the interruption. Ongoing purchases or receipt checks block it. An
    /// active restore or data wait shows the spinner. After an interruption, pending transactions
    /// must finalize before a restore starts. If they cannot, the flag stays set and the next tick
    /// retries. Open waiter views also keep the button off.
    /// </summary>
    private bool RestoreUpdate()
    {
        // Check is connected to any networks type 
        // in case of state which switch in airplane mode
        // or the internet connection is absent
        if (!NetworkState.IsConnectedToNetwork())
        {
            _thereWasNoNetworkState = true;
            return false;
        }

        // an assumption is that when network is available in airplane mode 
        // a first app usage in game (a first NetworkState.IsConnectedToMayhem request) can fail 
        // because NetworkState hasn't been initialized first time yet
        if (!NetworkState.IsConnectedToMayhem())
        {
            return false;
        }

        if (Singleton<MTXManager>.Instance.IsInPurchaseProcess ||
            Singleton<MTXManager>.Instance.CurrentReceiptVerification != null)
        {
            return false;
        }

        if (Singleton<MTXManager>.Instance.IsInRestoreTransactionProcess)
        {
            this.ShowRestoreProgress();
            return false;
        }

        if (_waitingSomeDataToBeDownloaded)
        {
            this.ShowRestoreProgress();
            return false;
        }

        if (_thereWasNoNetworkState)
        {
            NimbleBridge_MTXTransaction[] pendingTransactions = NimbleBridge_MTX.GetComponent().GetPendingTransactions();
            try
            {
                if (this.IsLogEnabled()) this.Log("MTX. After network interrupt. pendingTransactions.Length=" + pendingTransactions.Length);
                if (pendingTransactions.Length > 0 && !Singleton<MTXManager>.Instance.FinalizePendingCompletedTransactions(pendingTransactions, false))
                {
                    if (this.IsLogEnabled()) this.Log("MTX. After network interrupt. Can't finalize. return");
                    return false;
                }
            }
            finally
            {
                DisposeTransactions(pendingTransactions);
            }

            _thereWasNoNetworkState = false;
            if (this.IsLogEnabled()) this.Log("MTX. After network interrupt or at the enter. Will call RestorePurchasedTransactions");
            Singleton<MTXManager>.Instance.IsInRestoreTransactionProcess = true;
            NimbleBridge_MTX.GetComponent().RestorePurchasedTransactions();
            return false;
        }
        
        if (cyteria.bellevo.framework.WaiterView.AreThereAnyWaiterViews)
        {
            // we will show the 'restore phrase' (info text or progress spinner) 
            // only after a 'waiting phrase' (WaiterView)
            return false;
        }

        return true;
    }

    /// <summary>
    /// Shows the spinner and restarts the timer, so the spinner stays up for at least one full
    /// period before the next check clears it.
    /// </summary>
    private void ShowRestoreProgress()
    {
        Handler.RestorePurchasesInfoText.SetGameObjectActive(false);
        Handler.RestorePurchasesProgress.SetActive(true);
        Handler.RestorePurchasesButton.interactable = false;
        _timeToCheckTransactionsToRecover = TIME_BETWEEN_CHECK_TRANSACTIONS;
    }

    /// <summary>
    /// The message stays visible until the next timer expiry, about two seconds, when LC_OnUpdate
    /// hides it again.
    /// </summary>
    private void ShowRestoreInfo(string info)
    {
        Handler.RestorePurchasesInfoText.SetGameObjectActive(true);
        Handler.RestorePurchasesInfoText.text = info;
        Handler.RestorePurchasesProgress.SetActive(false);
        Handler.RestorePurchasesButton.interactable = false;
        _timeToCheckTransactionsToRecover = TIME_BETWEEN_CHECK_TRANSACTIONS;
    }


    /// <summary>
    /// Counts down only while the timer is armed. For example, with 2 s left and frames of 0.5 s,
    /// the fourth frame reaches zero. It then re-arms to 2 s, hides the spinner and message, and
    /// sets the button from RestoreUpdate, which may show the spinner again.
    /// </summary>
    public override void LC_OnUpdate(float dt)
    {
        this.CheckDisposed();
        if (_timeToCheckTransactionsToRecover <= 0)
        {
            return;
        }
        _timeToCheckTransactionsToRecover -= dt;
        if (_timeToCheckTransactionsToRecover > 0)
        {
            return;
        }

        _timeToCheckTransactionsToRecover = TIME_BETWEEN_CHECK_TRANSACTIONS;
        Handler.RestorePurchasesProgress.SetActive(false);
        Handler.RestorePurchasesInfoText.SetGameObjectActive(false);
        bool restorePurchasesButtonInteractable = this.RestoreUpdate();
        Handler.RestorePurchasesButton.interactable = restorePurchasesButtonInteractable;
        base.LC_OnUpdate(dt);
    }
    #endregion

}
