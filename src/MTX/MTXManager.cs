/*
 * Runs the in-app store: downloads and parses the product catalog, drives purchases and
 * transaction recovery through the NimbleBridge_MTX component, and sends receipts to the server
 * for verification before coins or items are granted. A purchase passes StartPurchase,
 * MTX_PurchaseCallback and VerifyReceipt, then OnRequestSucceed or OnRequestFailed, then
 * MTX_CoinsGranted or MTX_CoinsNotGrantedDueToError, and ends in FinalizeTransaction and
 * MTX_FinalizeCallback. IsInPurchaseProcess, the waiter view and the temporary ad block are set
 * when a purchase or resume starts and cleared on the finalize or error paths.
 * CurrentReceiptVerification ties each verification reply back to its product. Initialize must run
 * first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using cyteria.bellevo.framework;
using System;
using System.Timers;

using Network;
using RemoteConstants;
using Game;

using System.Text;

using Utils;

using Ads;

using Text = UnityEngine.UI.Text;

namespace MTX
{
    /// <summary>
    /// Lives as a singleton and is also the listener for its own web and server requests:
    /// OnRequestSucceed, OnRequestFailed and OnRequestCancelled receive the results of the catalog
    /// download, the inventory request and receipt verification, told apart by RequestType. The
    /// life-cycle hooks drive the web client and undo registrations on quit.
    /// </summary>
    public class MTXManager : Singleton<MTXManager>, IGameDataListener, ILifeCycleListener, ILoggable, IInitializable, IDisposable
    {
        /// <summary>
        /// Holds what MTX_PurchaseCallback pulls out of a transaction that has no error, before
        /// VerifyReceipt picks a platform path. On Amazon builds the receipt goes into Token and
        /// AmazonUserId comes from the additional-info JSON. On other builds it goes into Receipt,
        /// and Google Play builds may also carry PurchaseData. Fields that are not filled stay
        /// null.
        /// </summary>
        public class ReceiptCallbackData
        {
            public string SKUMId;
            public string Receipt;
            public string PurchaseData;

            public string Token;
            public string AmazonUserId;
        }

        /// <summary>
        /// Snapshot of a receipt sent for server verification, kept in CurrentReceiptVerification.
        /// Only ItemId is read back later: OnRequestSucceed and OnRequestFailed use it to find the
        /// product's SKU, so that the matching pending transaction can be granted or finalized.
        /// </summary>
        public class ReceiptVerificationData
        {
            public int ItemId;
            public string Receipt;
            public string BundleId;

            public string PurchaseData;

            public string Token;
            public string AmazonUserId;

            public ReceiptVerificationData(string receipt, int itemId, string bundleId, string purchaseData, string token, string amazonUserId)
            {
                ItemId = itemId;
                Receipt = receipt;
                BundleId = bundleId;
                PurchaseData = purchaseData;
                Token = token;
                AmazonUserId = amazonUserId;
            }
        }

        /// <summary>
        /// Catalog download address. GetItemsForSell fills {0} with the remote catalog version, so
        /// each version is fetched from its own path.
        /// </summary>
        private const string ITEMS_CATALOG_URL_TEMPLATE = "https://catalog.example/cdn-scrabble-assets/store/{0}/catalog_mobile.json.gz";

        /// <summary>
        /// PlayerPrefs key. GetItemsForSell compares the integer stored under it with the remote
        /// catalog version to decide whether a reload is needed, and reads 0 when the key is
        /// absent.
        /// </summary>
        private const string MTX_ITEMS_CATALOG_VERSION = "mtx_items_catalog_version";

        /// <summary>
        /// Notification name registered in Initialize. OnMTXNotification clears
        /// IsInRestoreTransactionProcess when a notification with this name arrives.
        /// </summary>
        private const string NIMBLE_MTX_RESTORE_PURCHASE_FINISHED = "nimble.notification.mtx.restorepurchasedtransactionsfinished";
        /// <summary>
        /// Bundle identifier passed with every receipt verification request, on all three platform
        /// paths.
        /// </summary>
        private const string MTX_BUNDLE_ID = "com.ea.game.scrabblemattel_bv";

        /// <summary>
        /// Item code strings. ParseItemCode maps the catalog's itemCode field through these, and
        /// ParseMTX_Items also uses the first seven as key names inside an item's contents object.
        /// </summary>
        public const string HEATMAP = "HEATMAP";
        public const string SPY = "SPY";
        public const string UNDOTURN = "UNDO";
        public const string EXTRATIME = "TIMEEXTENSION";
        public const string EXTRATURN = "EXTRATURN";
        public const string EXTRALIFE = "ONEFREELIFE.";
        public const string FREETILEEXHANGE = "FREETILEEXCHANGE";
        public const string TIMERMODEGAME = "TIMERMODEGAME";
        public const string TIMERMODEGAMEREFUND = "TIMERMODEGAMEREFUND";
        /// <summary>
        /// GRANT serves both as an item code and as a category string: it maps to
        /// ItemCode.GRANT_TYPE in ParseItemCode and to ProductCategory.GRANT_CATEGORY in
        /// ParseProductCategory.
        /// </summary>
        public const string GRANTTYPE = "GRANT";
        /// <summary>
        /// Category strings that ParseProductCategory matches against the catalog's category field.
        /// Any value not listed maps to ProductCategory.INVALID.
        /// </summary>
        public const string MONEYPACK = "moneyPack";
        public const string MECONSUMABLE = "meConsumable";
        public const string MEBUNDLE = "meBundle";
        public const string MELIVES = "meLives";
        public const string TIMERMODE = "timerMode";
        public const string INSUFFICIENTFUNDS = "INSUFFICIENT_BALANCE";
        /// <summary>
        /// Returned by GetItemPriceStringFromNimbleSKUM when the platform catalog has no entry for
        /// a product's SKU.
        /// </summary>
        public const string DEFAULT_PRICE_STRING = "$-.--";
        public const string ADREMOVAL = "adRemoval";

        /// <summary>
        /// Remote catalog version last requested or confirmed by GetItemsForSell. It is exposed as
        /// CurrentCatalogVersion.
        /// </summary>
        private int _catalogVersion;
        /// <summary>
        /// Set only after ParseMTX_Items completes. GetItemsForSell skips the download when this is
        /// true and the remote version matches the stored one.
        /// </summary>
        private bool _isCatalogLoaded = false;
        /// <summary>
        /// Hash of the last catalog response body. A response with the same hash is ignored, so an
        /// unchanged catalog is not parsed again.
        /// </summary>
        private int _prevHash;
        /// <summary>
        /// Counts catalog retries. HandleFailedMTX_ItemsRequest re-requests only while this is 0 or
        /// less, so a failing download is retried once. A parse failure resets it to 0 first.
        /// </summary>
        private int _retryRequestAttempts = 0;
        /// <summary>
        /// Stops catalog downloads from overlapping. It is set just before the GET request and
        /// cleared on success or in HandleFailedMTX_ItemsRequest.
        /// </summary>
        private bool _requestingItems;
        /// <summary>
        /// Web client used only for the catalog download. LC_OnUpdate calls its OnUpdate, and
        /// LC_OnApplicationQuit cancels its requests.
        /// </summary>
        private readonly WebClient _client = new WebClient(false);

        /// <summary>
        /// Becomes true after the first catalog parse that succeeds and is never reset in this
        /// class.
        /// </summary>
        private bool _MTX_ItemsReceived = false;

        /// <summary>
        /// Number of MONEYPACK items in the current product list. It is recounted from zero on each
        /// parse whose array has items.
        /// </summary>
        private int _moneyPacksCount = 0;

        /// <summary>
        /// Raw catalog JSON, kept so that OnLanguageSelected can parse it again for localized
        /// titles and descriptions without downloading it again.
        /// </summary>
        private string _fullItemsData;

        /// <summary>
        /// Products built by ParseMTX_Items. Every SKU lookup here searches this list: the
        /// grantable check, the receipt's item id and the price log.
        /// </summary>
        private readonly List<ProductToSell> _listOfProducts = new List<ProductToSell>();

        /// <summary>
        /// Transaction ids already passed to ResumeTransaction. MTX_ResumeTransaction refuses to
        /// resume the same id a second time, and MTX_FinalizeCallback removes an id once its
        /// transaction finalizes.
        /// </summary>
        private readonly List<string> _resumedTransactions = new List<string>();

        private NimbleBridge_NotificationListener _nimbleNotificationListener;

        /// <summary>
        /// Receipt that is waiting for a server answer. The VerifyReceipt_ methods set it; it is
        /// cleared when a verification response grants the purchase, reports it as already
        /// verified, or fails.
        /// </summary>
        public ReceiptVerificationData CurrentReceiptVerification { get; set; }

        /// <summary>
        /// Injected. Initialize and LC_OnApplicationQuit both use it, so it must be set before
        /// either runs.
        /// </summary>
        [Inject]
        public ILifeCycle LifeCycle { get; set; }

        public bool MTX_ItemsReceived { get { return _MTX_ItemsReceived; } }

        /// <summary>
        /// Stays -1 until an inventory or verification response for the main logged-in user
        /// supplies the coin balance.
        /// </summary>
        private int _coinsBalance = -1;
        public int CoinsBalance { get { return _coinsBalance; } }
        /// <summary>
        /// Stays -1 until a TIMERMODE catalog item with a positive cost is parsed. When several
        /// such items appear, the last one wins.
        /// </summary>
        private int _speedPlayCost = -1;
        public int SpeedPlayCost { get { return _speedPlayCost; } }

        /// <summary>
        /// Read and written from outside. Inside this class it is only cleared, by the
        /// restore-finished notification.
        /// </summary>
        public bool IsInRestoreTransactionProcess { get; set; }

        public int CurrentCatalogVersion
        {
            get { return _catalogVersion; }
        }

        /// <summary>
        /// Returns the live list, not a copy. ParseMTX_Items clears it and refills it in place.
        /// </summary>
        public List<ProductToSell> ListOfProducts { get { return _listOfProducts; } }
        public int MoneyPacksCount { get { return _moneyPacksCount; } }

        private System.Timers.Timer _subsriptionExpiredTimer;

        public MTXManager()
        {
        }

        private bool IsLogEnabled
        {
            get { return LogExtensions.IsLogEnabled(this); }
        }

        private void Log(string message, LoggingCategory category)
        {
            LogExtensions.Log(this, message, category, null);
        }

        //------------------------------------------------------
        //
        // IDisposable methods and variables
        //  
        //------------------------------------------------------
        private bool _disposed;

        /// <summary>
        /// The _disposed flag turns repeat calls into no-ops. It also makes the guarded methods
        /// below throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (!this._disposed)
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
                this._disposed = true;
            }
        }

        /// <summary>
        /// Releases the native notification listener and the timer. Signal listeners are not
        /// removed here; LC_OnApplicationQuit removes them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (null != this._nimbleNotificationListener)
                {
                    this._nimbleNotificationListener.Dispose();
                }
                if (null != this._subsriptionExpiredTimer)
                {
                    this._subsriptionExpiredTimer.Dispose();
                }
            }
        }

        //------------------------------------------------------
        //
        // IInitializable methods
        //
        //------------------------------------------------------	

        //----------------------------------------------------------
        public void Initialize(InstanceInitializedCallback initializedCallback = null)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            // Registers for life-cycle callbacks and for the game signals that start catalog
            // reloads (new remote constants, language change) and balance requests (user stats,
            // logout).
            this.LifeCycle.AddListener(this);

            var gameSignals = Singleton<GameSignals>.Instance;
            gameSignals.NewRemoteConstants.AddListener(this.OnNewRemoteConstants);
            gameSignals.UserStatsReceived.AddListener(this.OnUserStatsReceived);
            gameSignals.MayhemLogoutCompleted.AddListener(this.OnLogoutCompleted);
            gameSignals.LanguageSelected.AddListener(this.OnLanguageSelected);

            // The native listener is kept in a field so that Dispose can release it. It is
            // registered only for the restore-finished notification.
            this._nimbleNotificationListener = new NimbleBridge_NotificationListener(this.OnMTXNotification);
            NimbleBridge_NotificationCenter.RegisterListener( NIMBLE_MTX_RESTORE_PURCHASE_FINISHED, this._nimbleNotificationListener);

            // If remote constants have not arrived yet, the catalog request waits for the
            // NewRemoteConstants signal, because the download URL needs the remote catalog
            // version.
            if (Singleton<RemoteConstants.RemoteConstantsManager>.Instance.RemoteConstantsReceived)
            {
                GetItemsForSell();
            }

            // When a callback is given, it runs synchronously after all registration and receives
            // this instance.
            if (null != initializedCallback)
            {
                initializedCallback(this);
            }
        }
        //----------------------------------------------------------
        public bool IsInPurchaseProcess { set; get; }
        //----------------------------------------------------------
        public bool IsResumedTransaction(string txnId)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            // Linear scan in which an id matches only on a zero CompareTo result. This check keeps
            // a transaction from being resumed twice before it finalizes.
            foreach (string resumedTransactionId in this._resumedTransactions)
            {
                if (txnId.CompareTo(resumedTransactionId) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        //----------------------------------------------------------
        public bool IsRecoveredTransaction(string txnId)
        {
            // Each wrapper the bridge returns is disposed in the finally block. This also happens
            // when the loop returns true early.
            NimbleBridge_MTXTransaction[] pendingTransactions = NimbleBridge_MTX.GetComponent().GetRecoveredTransactions();

            try
            {
                foreach (NimbleBridge_MTXTransaction tx in pendingTransactions)
                {
                    if (txnId.CompareTo(tx.GetTransactionId()) == 0)
                    {
                        return true;
                    }
                }
            }
            finally
            {
                for (int i = 0; i < pendingTransactions.Length; ++i)
                {
                    pendingTransactions[i].Dispose();
                }
            }

            return false;
        }
        //----------------------------------------------------------
        private readonly object _closeLock = new object();
        /// <summary>
        /// Destroys the waiter view opened by StartPurchase or MTX_ResumeTransaction, if there is
        /// one. The lock and the null check make the extra calls from the many success and error
        /// paths do nothing after the first.
        /// </summary>
        private void CloseWaiter()
        {
            lock (this._closeLock)
            {
                if (null != this.openWaiter)
                {
                    this.openWaiter.Destroy();
                    this.openWaiter = null;
                }
            }
        }
        //----------------------------------------------------------
        public bool FinalizePendingCompletedTransactions(NimbleBridge_MTXTransaction[] pendingTransactions, bool ShowErrors)
        {
            var sm = StringManager.Instance;

            // Needs a server connection. Without one it returns false and leaves every pending
            // transaction untouched, showing the no-connection popup only when ShowErrors is set.
            if (!NetworkState.IsConnectedToMayhem())
            {
                if (ShowErrors)
                {
                    PopupDlgView.Create(sm.Localize("STOR_MENU_TITLE_STRID"),
                    sm.Localize("LNCH_TXT_ONNOWIFI_MSG_STRID"),
                    sm.Localize("OPTNS_BTN_CLS_STRID"), true, UnityEngine.TextAnchor.MiddleCenter, false, false);

                }

                return false;
            }

            // All-or-nothing check: finalization goes ahead only if every pending transaction is
            // COMPLETE. For example, 3 pending with 2 COMPLETE gives numCompleteTxns 2, which
            // differs from 3, so nothing is finalized and false is returned.
            int numCompleteTxns = 0;

            foreach (NimbleBridge_MTXTransaction tx in pendingTransactions)
            {
                if (IsLogEnabled) Log("MTX. Pending transaction. State is " + tx.GetTransactionState().ToString(), LoggingCategory.MTX);
                if (tx.GetTransactionState() == NimbleBridge_MTXTransaction.State.COMPLETE)
                {
                    ++numCompleteTxns;
                }
            }

            if (pendingTransactions.Length != numCompleteTxns)
            {
                if (ShowErrors)
                {
                    SignalExtensions.Post(Singleton<GameSignals>.Instance.ShowServerErrorAndExitStore);
                }

                return false;
            }

            if (IsLogEnabled) Log("MTX. Restore pending transactions: " + pendingTransactions.Length.ToString(), LoggingCategory.MTX);

            // Every transaction here is COMPLETE after the check above. Each one is finalized with
            // MTX_FinalizeCallback, and the returned error wrapper is only disposed.
            foreach (NimbleBridge_MTXTransaction tx in pendingTransactions)
            {
                if (tx.GetTransactionState() == NimbleBridge_MTXTransaction.State.COMPLETE)
                {
                    if (IsLogEnabled) Log("  MTX. FinalizePendingCompletedTransactions. State.COMPLETE. Will finalize it", LoggingCategory.MTX);
                    using (NimbleBridge_Error error = NimbleBridge_MTX.GetComponent().FinalizeTransaction(tx.GetTransactionId(), MTX_FinalizeCallback))
                    {
                    }
                }
            }

            // True only if the bridge lists no pending transactions right after the finalize
            // calls. CheckPendingAndRecoveredTransactions shows restore progress when this is
            // false.
            return NimbleBridge_MTX.GetComponent().GetPendingTransactions().Length == 0;
        }
        //----------------------------------------------------------
        public bool IsTransactionInList(NimbleBridge_MTXTransaction transaction, NimbleBridge_MTXTransaction[] transactions)
        {
            // Matches by transaction id using CompareTo. An empty transactions array gives false.
            foreach (NimbleBridge_MTXTransaction tx in transactions)
            {
                if (tx.GetTransactionId().CompareTo(transaction.GetTransactionId()) == 0)
                {
                    return true;
                }
            }

            return false;
        }
        //----------------------------------------------------------
        public bool CheckForRealRecover(NimbleBridge_MTXTransaction[] recoveredTransactions, NimbleBridge_MTXTransaction[] pendingTransactions)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            // Walks the recovered transactions. A COMPLETE one still in the pending list is
            // finalized. A COMPLETE one no longer pending, or one waiting for the platform, is
            // resumed. One waiting for the game to confirm a grant is resumed and ends the walk.
            // Only a transaction in any other state sets result, and
            // CheckPendingAndRecoveredTransactions shows the recovered-purchases popup when it is
            // true.
            bool result = false;

            foreach (NimbleBridge_MTXTransaction tx in recoveredTransactions)
            {
                if (IsLogEnabled) Log("  MTX. CheckForRealRecover. State." + tx.GetTransactionState().ToString(), LoggingCategory.MTX);
                if (tx.GetTransactionState() == NimbleBridge_MTXTransaction.State.COMPLETE)
                {
                    if (this.IsTransactionInList(tx, pendingTransactions))
                    {
                        if (IsLogEnabled) Log("  MTX. CheckForRealRecover. Transaction is in list.", LoggingCategory.MTX);

                        using (NimbleBridge_Error error = NimbleBridge_MTX.GetComponent().FinalizeTransaction(tx.GetTransactionId(), MTX_FinalizeCallback))
                        {
                        }
                    }
                    else
                    {
                        this.MTX_ResumeTransaction(tx);
                    }
                }
                else if (tx.GetTransactionState() == NimbleBridge_MTXTransaction.State.WAITING_FOR_PLATFORM_RESPONSE)
                {
                    this.MTX_ResumeTransaction(tx);
                }
                else if (tx.GetTransactionState() == NimbleBridge_MTXTransaction.State.WAITING_FOR_GAME_TO_CONFIRM_ITEM_GRANT)
                {
                    this.MTX_ResumeTransaction(tx);
                    //can be only one transactionState WAITING_FOR_GAME_TO_CONFIRM_ITEM_GRANT
                    return result;
                }
                else
                {
                    // Example: a first transaction in some other state sets result true; a second
                    // one waiting for grant confirmation is then resumed and the early return
                    // gives true.
                    result = true;
                }
            }

            return result;
        }

        //----------------------------------------------------------
        //----------------------------------------------------------
        public IEnumerator RecoverTransaction(NimbleBridge_MTXTransaction[] recoveredTransactions)
        {
            // Shows the no-connection popup and yields one frame, then goes on to the resume
            // attempts below.
            if (!NetworkState.IsConnectedToMayhem())
            {
                var sm = StringManager.Instance;

                PopupDlgView.Create(sm.Localize("STOR_MENU_TITLE_STRID"),
                sm.Localize("LNCH_TXT_ONNOWIFI_MSG_STRID"),
                sm.Localize("OPTNS_BTN_CLS_STRID"), true, TextAnchor.MiddleCenter);

                yield return null;

            }

            if (IsLogEnabled) Log("Recover transactions: " + recoveredTransactions.Length.ToString(), LoggingCategory.MTX);

            // A single recovered transaction is resumed whatever its state. With several, only the
            // first that is not COMPLETE is resumed, so at most one resume starts per call. An
            // empty array resumes nothing.
            if (recoveredTransactions.Length == 1)
            {
                this.MTX_ResumeTransaction(recoveredTransactions[0]);
            }
            else if (recoveredTransactions.Length > 1)
            {
                foreach (NimbleBridge_MTXTransaction tx in recoveredTransactions)
                {
                    if (tx.GetTransactionState() != NimbleBridge_MTXTransaction.State.COMPLETE)
                    {
                        this.MTX_ResumeTransaction(tx);
                        break;
                    }
                }
            }

            yield return null; // We need to return at least one thing, even if its null
        }
        //----------------------------------------------------------
        public void StartPurchase(string productSKU)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            if (IsLogEnabled) Log("MTX. StartPurchase. Product="+productSKU+", pendings="+NimbleBridge_MTX.GetComponent().GetPendingTransactions().Length+", "+NimbleBridge_MTX.GetComponent().GetRecoveredTransactions().Length+". WaiterLoading="+WaiterView.AreThereAnyWaiterViews, LoggingCategory.MTX);

            // Marks the flow as busy and turns ads off. They are turned back on when
            // MTX_FinalizeCallback, ReportError, or MTX_CoinsNotGrantedDueToError with no pending
            // transactions posts TemporaryDisableAds false.
            this.IsInPurchaseProcess = true;

            SignalExtensions.Post(Singleton<AdSignals>.Instance.TemporaryDisableAds, true);

            // A waiter is opened only if no waiter view is already showing. Otherwise openWaiter
            // is not assigned here.
            if (!WaiterView.AreThereAnyWaiterViews)
            {
                this.openWaiter = FrameworkWaiterView.Create(10f);
            }

            // The purchase goes on asynchronously in MTX_ReceiptCallback and MTX_PurchaseCallback.
            // A non-null error here means the request failed at once, and ReportError shows it and
            // undoes the busy state.
            using (NimbleBridge_Error error = NimbleBridge_MTX.GetComponent().PurchaseItem(productSKU, this.MTX_ReceiptCallback, this.MTX_PurchaseCallback))
            {
                if (error.IsNull() == false)
                {
                    this.ReportError(error, productSKU, null);
                }
            }
        }

        //----------------------------------------------------------
        private void MTX_ResumeTransaction(NimbleBridge_MTXTransaction tx)
        {
            string txnId = tx.GetTransactionId();

            if (IsLogEnabled) Log("MTX. ResumeTransaction: " + tx.GetTransactionId() + ". State=" + tx.GetTransactionState().ToString()+" IsResum="+IsResumedTransaction(txnId), LoggingCategory.MTX);

            // A transaction already resumed and not yet finalized is not resumed again. The store
            // is exited with a server error instead.
            if (IsResumedTransaction(txnId))
            {
                SignalExtensions.Post(Singleton<GameSignals>.Instance.ShowServerErrorAndExitStore);
                return;
            }

            // Only logs whether the transaction carries an error; that error does not change what
            // happens next.
            using (NimbleBridge_Error finalizeResumableError = tx.GetError())
            {
                if (IsLogEnabled && !finalizeResumableError.IsNull())
                {
                    Log("MTX. ResumeTransaction. Trying to finalize", LoggingCategory.MTX);
                }
            }

            this.IsInPurchaseProcess = true;

            SignalExtensions.Post(Singleton<AdSignals>.Instance.TemporaryDisableAds, true);

            if (!WaiterView.AreThereAnyWaiterViews)
            {
                this.openWaiter = FrameworkWaiterView.Create(10f);
            }

            // Unlike StartPurchase, a resume passes all four callbacks, including the item-granted
            // and finalize callbacks.
            using (NimbleBridge_Error error = NimbleBridge_MTX.GetComponent().ResumeTransaction(tx.GetTransactionId(), this.MTX_ReceiptCallback, this.MTX_PurchaseCallback, this.MTX_ItemGrantedCallback, this.MTX_FinalizeCallback))
            {
                if (IsLogEnabled) Log("MTX. Really ResumeTransaction. Error = " + (error.IsNull() ? "NO" : ("" + error.GetCode())), LoggingCategory.MTX);

                // The id is recorded whether or not the resume call returned an error. Only
                // MTX_FinalizeCallback removes it.
                this._resumedTransactions.Add(tx.GetTransactionId());

                if (error.IsNull() == false)
                {
                    this.ReportError(error, tx.GetItemSku(), txnId);
                }
            }
        }
        //----------------------------------------------------------
        private void MTX_ReceiptCallback(NimbleBridge_MTXTransaction tx)
        {
            if (IsLogEnabled) Log("MTX. ReceiptCallback. tx.State=" + tx.GetTransactionState().ToString(), LoggingCategory.MTX);
        }
        //----------------------------------------------------------
        private bool IsGrantableItem(string sku)
        {
            // Looks up the SKU in the product list. For an unknown SKU the null-conditional yields
            // null, which compares unequal to GRANT_CATEGORY, so the item counts as not grantable.
            return this.ListOfProducts.Find(x => x.NimbleSKUM == sku)?.Category == ProductCategory.GRANT_CATEGORY;
        }
        //----------------------------------------------------------
        private void MTX_PurchaseCallback(NimbleBridge_MTXTransaction tx)
        {

            if (IsLogEnabled) Log("MTX. PurchaseCallback. tx=" + tx.GetItemSku() + ", state=" + tx.GetTransactionState(), LoggingCategory.MTX);

            if (IsLogEnabled) Log("MTX. PurchaseCallback. tx=" + tx.GetItemSku() + ", pendings="+NimbleBridge_MTX.GetComponent().GetPendingTransactions().Length + ", " + NimbleBridge_MTX.GetComponent().GetRecoveredTransactions().Length+". Receipt="+tx.GetReceipt(), LoggingCategory.MTX);

            // A transaction without error becomes a ReceiptCallbackData and is then either sent
            // for verification or granted directly. A transaction with an error is finalized or
            // reported according to its code.
            using (NimbleBridge_Error error = tx.GetError())
            {
                if (error.IsNull() == true)
                {
                    ReceiptCallbackData newData = new ReceiptCallbackData();

                    // Amazon builds carry the receipt as a token, which VerifyReceipt_Amazon
                    // sends. iOS and Google Play builds use Receipt.
                    if (DefineConstants.IsAndroid && DefineConstants.IsAmazon)
                    {
                        newData.Token = tx.GetReceipt();
                    }
                    else
                    {
                        newData.Receipt = tx.GetReceipt();
                    }

                    newData.SKUMId = tx.GetItemSku();

                    // Additional info is optional JSON. When it opens, the Amazon build takes
                    // amazonUid from it and the Google Play build takes purchaseData. Each value
                    // is stored only when non-empty, so a missing key leaves the field null.
                    string info = tx.GetAdditionalInfo();

                    if (!string.IsNullOrEmpty(info))
                    {
                        if (IsLogEnabled) Log(" AddInfo="+info, LoggingCategory.MTX);

                        JSONDataReader reader = new JSONDataReader(info);
                        if (reader.Open())
                        {
                            String dataToParse = String.Empty;

                            reader.Read("purchaseData", ref dataToParse);

                            if (IsLogEnabled) { Log("  purchaseData=" + dataToParse, LoggingCategory.MTX); }

                            String token = String.Empty;
                            reader.Read("purchaseData", ref token);

                            if (IsLogEnabled) { Log("  token=" + token, LoggingCategory.MTX); }

                            if (DefineConstants.IsAndroid)
                            {
                                if (DefineConstants.IsAmazon)
                                {
                                    string amazonUserId = string.Empty;
                                    reader.Read("amazonUid", ref amazonUserId);
                                    if (!string.IsNullOrEmpty(amazonUserId))
                                    {
                                        newData.AmazonUserId = amazonUserId;
                                    }
                                }
                                else //google play
                                {
                                    string purchaseData = String.Empty;
                                    reader.Read("purchaseData", ref purchaseData);
                                    //We don't need dynamically if transaction is subscription. For all transactions pass purchase data.
                                    if (!string.IsNullOrEmpty(purchaseData))
                                    {
                                        newData.PurchaseData = purchaseData;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (IsLogEnabled) Log("  Can't open JSON!", LoggingCategory.MTX);
                        }
                    }

                    // A regular transaction sends a tracking event with the product's name, or
                    // with "unknown" when the SKU is not in the catalog list.
                    if (tx.GetTransactionType() == NimbleBridge_MTXTransaction.Type.REGULAR)
                    {
                        ProductToSell itemSku = this.ListOfProducts.Find(x => x.NimbleSKUM == tx.GetItemSku());

                        RiverManager.Instance.SimpleTrackingEvent(
                            RiverManager.CustomEvents.EVT_COINS_PURCHASE_VALID_INFO,
                            (null != itemSku) ? itemSku.NameOfItem : "unknown"
                            );
                    }


                    // A transaction waiting for the game to confirm a grant, for a GRANT-category
                    // product, skips server verification and goes straight to MTX_CoinsGranted.
                    // Every other case goes to VerifyReceipt, which grants only after the server
                    // accepts the receipt.
                    if (tx.GetTransactionState() == NimbleBridge_MTXTransaction.State.WAITING_FOR_GAME_TO_CONFIRM_ITEM_GRANT)
                    {
                        if (this.IsGrantableItem(tx.GetItemSku()))
                        {
                            this.MTX_CoinsGranted(tx.GetItemSku());
                        }
                        else
                        {
                            VerifyReceipt(newData);
                        }
                    }
                    else //all other transaction states
                    {
                        VerifyReceipt(newData);
                    }
                }
                else
                {
                    // ITEM_ALREADY_OWNED and any code not listed finalize the transaction with no
                    // message here. VERIFICATION_ERROR is reported to the user, and the
                    // transaction is not finalized in this method.
                    NimbleBridge_MTXError.Code errorCode = ((NimbleBridge_MTXError.Code)error.GetCode());
                    switch (errorCode)
                    {
                        case NimbleBridge_MTXError.Code.ITEM_ALREADY_OWNED:
                            using (NimbleBridge_Error finalizeError = NimbleBridge_MTX.GetComponent().FinalizeTransaction(tx.GetTransactionId(), MTX_FinalizeCallback))
                            {
                            }
                            break;

                        case NimbleBridge_MTXError.Code.VERIFICATION_ERROR:
                            this.ReportError(error, tx.GetItemSku(), tx.GetTransactionId());
                            break;

                        default:
                            using (NimbleBridge_Error finalizeError = NimbleBridge_MTX.GetComponent().FinalizeTransaction(tx.GetTransactionId(), this.MTX_FinalizeCallback))
                            {
                            }
                            break;
                    }
                }
            }
        }

        //----------------------------------------------------------
        private void MTX_ItemGrantedCallback(NimbleBridge_MTXTransaction tx)
        {
            if (IsLogEnabled) Log("MTX. ItemGrantedCallback. tx=" + tx.GetItemSku()+ ", pendings="+NimbleBridge_MTX.GetComponent().GetPendingTransactions().Length + ", " + NimbleBridge_MTX.GetComponent().GetRecoveredTransactions().Length+". State="+tx.GetTransactionState(), LoggingCategory.MTX);

            // Runs after ItemGranted confirms a grant. The next step is finalization, and its
            // callback ends the purchase flow.
            using (NimbleBridge_Error error = NimbleBridge_MTX.GetComponent().FinalizeTransaction(tx.GetTransactionId(), MTX_FinalizeCallback))
            {
            }
        }
        //----------------------------------------------------------
        private void MTX_FinalizeCallback(NimbleBridge_MTXTransaction tx)
        {
            // Last step of a purchase or resume: it reports unexpected errors, drops the id from
            // the resumed list, turns ads back on, closes the waiter and clears
            // IsInPurchaseProcess.
            if (IsLogEnabled) Log("MTX. FinalizeCallback. tx=" + tx.GetItemSku() + ", pendings="+NimbleBridge_MTX.GetComponent().GetPendingTransactions().Length + ", " + NimbleBridge_MTX.GetComponent().GetRecoveredTransactions().Length+". State="+tx.GetTransactionState(), LoggingCategory.MTX);

            string txnId = tx.GetTransactionId();

            using (NimbleBridge_Error error = tx.GetError())
            {
                if (error.IsNull() == true)
                {
                    if (IsLogEnabled) Log("MTX. FinalizeCallback Purchase Finalized", LoggingCategory.MTX);
                }
                else
                {
                    NimbleBridge_MTXError.Code errorCode = ((NimbleBridge_MTXError.Code)error.GetCode());

                    // These five codes end the flow without a message. Any other code goes to
                    // ReportError, which shows a popup.
                    switch (errorCode)
                    {
                        case NimbleBridge_MTXError.Code.ITEM_NOT_OWNED:
                        case NimbleBridge_MTXError.Code.VERIFICATION_ERROR:
                        case NimbleBridge_MTXError.Code.GET_NONCE_ERROR:
                        case NimbleBridge_MTXError.Code.TRANSACTION_SUPERSEDED:
                        case NimbleBridge_MTXError.Code.NON_CRITICAL_INTERRUPTION:
                            break;

                        default:
                            this.ReportError(error, tx.GetItemSku(), txnId);
                            break;
                    }
                }
            }

            // The Remove inside the foreach is followed at once by break, so the enumerator is
            // never advanced after the list has changed.
            foreach (string resumedTxId in this._resumedTransactions)
            {
                if (txnId.CompareTo(resumedTxId) == 0)
                {
                    this._resumedTransactions.Remove(resumedTxId);
                    break;
                }
            }
            SignalExtensions.Post(Singleton<AdSignals>.Instance.TemporaryDisableAds, false);

            this.CloseWaiter();
            this.IsInPurchaseProcess = false;
        }
        //----------------------------------------------------------
        private void ReportError(NimbleBridge_Error error, string productSKU, string txnId)
        {
            // The busy state is undone before any popup. That way it is cleared even for the codes
            // below that return early.
            NimbleBridge_MTXError.Code code = (NimbleBridge_MTXError.Code)error.GetCode();

            if (IsLogEnabled) Log("MTX. ReportError:" + code.ToString(), LoggingCategory.MTX);

            SignalExtensions.Post(Singleton<AdSignals>.Instance.TemporaryDisableAds, false);

            this.CloseWaiter();
            this.IsInPurchaseProcess = false;

            StringManager sm = StringManager.Instance;
            string message;
            switch (code)
            {
                case NimbleBridge_MTXError.Code.BILLING_NOT_AVAILABLE:
                    message = sm.Localize("MTX_BILLING_IS_NOT_AVAILABLE_STRID");
                    break;

                // On iOS an already-owned item gets its own popup; on other platforms the store is
                // exited with a server error. In both cases the shared popup at the end is
                // skipped.
                case NimbleBridge_MTXError.Code.ITEM_ALREADY_OWNED:
                    if (DefineConstants.IsIOS)
                    {
                        PopupDlgView.Create(sm.Localize("STOR_PP_PURCHASE_ERROR_STRID"),
                        sm.Localize("STOR_PP_PURCHASE_ALREADY_PURCHASED_STRID"),
                        sm.Localize("OPTNS_BTN_CLS_STRID"), true, TextAnchor.MiddleCenter);
                    }
                    else
                    {
                        SignalExtensions.Post(Singleton<GameSignals>.Instance.ShowServerErrorAndExitStore);
                    }
                    return;
                case NimbleBridge_MTXError.Code.ITEM_NOT_OWNED:
                    SignalExtensions.Post(Singleton<GameSignals>.Instance.ShowServerErrorAndExitStore);
                    return;

                // A user cancel shows its own popup and returns, so the generic purchase-error
                // popup is not shown as well.
                case NimbleBridge_MTXError.Code.USER_CANCELED:
                    PopupDlgView.Create(sm.Localize("STOR_PP_PURCHASE_CANCEL_STRID"),
                    sm.Localize("STOR_PP_PURCHASE_CANCEL_BODY_STRID"),
                    sm.Localize("STOR_PP_PURCHASE_CANCEL_OK_STRID"), true, TextAnchor.MiddleCenter);
                    return;

                case NimbleBridge_MTXError.Code.VERIFICATION_ERROR:
                    message = sm.Localize("MTX_ERROR_MTX_VERIFICATION_ERROR_STRID");
                    break;

                case NimbleBridge_MTXError.Code.GET_NONCE_ERROR:
                    // Codes without their own text build a message from the generic error text,
                    // the enum's integer value and a try-again line, with a blank line between
                    // them.
                    message = sm.Localize("MTX_ERROR_OTHER_STRID") + (int)code + "\n\n" + sm.Localize("MTX_ERROR_TRY_AGAIN_LATER_STRID");
                    break;

                case NimbleBridge_MTXError.Code.NON_CRITICAL_INTERRUPTION:
                    message = sm.Localize("MTX_ERROR_NON_CRITICAL_INTERRUPTION_STRID");
                    break;

                case NimbleBridge_MTXError.Code.INTERNAL_STATE:
                    message = sm.Localize("MTX_ERROR_OTHER_STRID") + (int)code + "\n\n" + sm.Localize("MTX_ERROR_TRY_AGAIN_LATER_STRID");
                    break;

                case NimbleBridge_MTXError.Code.TRANSACTION_PENDING:
                    message = sm.Localize("MTX_ERROR_TRANSACTION_PENDING_STRID");
                    break;

                case NimbleBridge_MTXError.Code.TRANSACTION_NOT_RESUMABLE:
                    message = sm.Localize("MTX_ERROR_TRANSACTION_NOT_RESUMABLE_STRID");
                    break;

                case NimbleBridge_MTXError.Code.UNRECOGNIZED_TRANSACTION_ID:
                    message = sm.Localize("MTX_ERROR_UNRECOGNIZED_TRANSACTION_ID_STRID");
                    break;

                case NimbleBridge_MTXError.Code.INVALID_TRANSACTION_STATE:
                    message = sm.Localize("MTX_ERROR_INVALID_TRANSACTION_STATE_STRID");
                    break;

                case NimbleBridge_MTXError.Code.UNABLE_TO_CONSTRUCT_REQUEST:
                    message = sm.Localize("MTX_ERROR_UNABLE_TO_CONSTRUCT_REQUEST_STRID");
                    break;

                // On iOS a platform error is shown with the billing-unavailable text.
                case NimbleBridge_MTXError.Code.PLATFORM_ERROR:
                    if (DefineConstants.IsIOS)
                    {
                        message = sm.Localize("MTX_BILLING_IS_NOT_AVAILABLE_STRID");
                    }
                    else
                    {
                        message = sm.Localize("MTX_ERROR_PLATFORM_ERROR_STRID");
                    }
                    break;

                case NimbleBridge_MTXError.Code.INVALID_SERVER_RESPONSE:
                    message = sm.Localize("MTX_ERROR_NETWORK_INVALID_SERVER_RESPONSE_STRID");
                    break;

                case NimbleBridge_MTXError.Code.GETTING_PREPURCHASE_INFO:
                    message = sm.Localize("MTX_ERROR_OTHER_STRID") + (int)code + "\n\n" + sm.Localize("MTX_ERROR_TRY_AGAIN_LATER_STRID");
                    break;

                case NimbleBridge_MTXError.Code.ITEM_UNAVAILABLE:
                    message = sm.Localize("MTX_ERROR_MTX_MTX_ITEM_UNAVAILABLE_STRID");
                    break;

                case NimbleBridge_MTXError.Code.INVALID_SKU:
                    message = sm.Localize("MTX_ERROR_OTHER_STRID") + (int)code + "\n\n" + sm.Localize("MTX_ERROR_TRY_AGAIN_LATER_STRID");
                    break;

                case NimbleBridge_MTXError.Code.TRANSACTION_DEFERRED:
                    message = sm.Localize("MTX_ERROR_TRANSACTION_DEFERRED_STRID");
                    break;

                default:
                    message = sm.Localize("MTX_ERROR_OTHER_STRID") + (int)code + "\n\n" + sm.Localize("MTX_ERROR_TRY_AGAIN_LATER_STRID");
                    break;
            }

            PopupDlgView.Create(sm.Localize("STOR_PP_PURCHASE_ERROR_STRID"),
            message,
            sm.Localize("OPTNS_BTN_CLS_STRID"), true, TextAnchor.MiddleCenter);
        }


        //----------------------------------------------------------
        private void VerifyReceipt(ReceiptCallbackData data)
        {
            // itemId stays 0 when the SKU is not in the product list, and 0 is still sent to the
            // server.
            int itemId = 0;
            foreach (var item in Singleton<MTXManager>.Instance.ListOfProducts)
            {
                if (item.NimbleSKUM.CompareTo(data.SKUMId) == 0)
                {
                    itemId = item.ItemId;
                    break;
                }
            }
            if (IsLogEnabled) Log("MTX. VerifyReceipt. data.mSKUMId=" + data.SKUMId + ". itemId=" + itemId, LoggingCategory.MTX);

            // The platform is chosen by build flags: iOS first, then Android with Amazon.
            // Everything else is treated as Google Play.
            if (DefineConstants.IsIOS)
            {
                this.VerifyReceipt_iOS(data.Receipt, itemId, MTX_BUNDLE_ID);
            }
            else if (DefineConstants.IsAndroid && DefineConstants.IsAmazon)
            {
                this.VerifyReceipt_Amazon(data.Token, itemId, MTX_BUNDLE_ID, data.AmazonUserId);
            }
            else
            {
                this.VerifyReceipt_GooglePlay(data.Receipt, itemId, MTX_BUNDLE_ID, data.PurchaseData);
            }
        }
        //----------------------------------------------------------
        private void VerifyReceipt_iOS(string receipt, int itemId, string bundleId)
        {
            // Stored before the request so that the response handlers can map ItemId back to a
            // SKU.
            ReceiptVerificationData data = new ReceiptVerificationData(receipt, itemId, bundleId, null, null, null);
            this.CurrentReceiptVerification = data;
            MayhemSocialClient client = Singleton<NetworkClient>.Instance.MainLoggedInClient;

            // An empty receipt, or no logged-in client, sends nothing and only closes the waiter.
            // The client check comes first, so Receipt is not read when there is no client.
            if (null != client && data.Receipt.Length > 0)
            {
                //hex-format, get rid of xml structure
                if (data.Receipt[0] == '<' && data.Receipt[data.Receipt.Length - 1] == '>')
                {
                    // Spaces and angle brackets are stripped, then each pair of hex digits becomes
                    // one byte. Example: "<0a1b ff>" becomes "0a1bff", giving bytes 0x0A 0x1B 0xFF
                    // and Base64 "Chv/". With an odd digit count the last digit is dropped,
                    // because the loop stops before len - 1.
                    string transByte = data.Receipt;
                    transByte = transByte.Replace(" ", String.Empty);
                    transByte = transByte.Replace("<", String.Empty);
                    transByte = transByte.Replace(">", String.Empty);

                    string transactionData = string.Empty;
                    int len = transByte.Length;
                    for (int i = 0; i < len - 1; i += 2)
                    {
                        string pairHex = transByte.Substring(i, 2);
                        int hexVal = Convert.ToInt32(pairHex, 16);
                        // Each decoded byte becomes a char in 0..255; Latin-1 below turns each
                        // char back into that one byte.
                        transactionData += ((char)hexVal);
                    }
                    byte[] bytes = System.Text.Encoding.Latin1.GetBytes(transactionData);

                    string encoded = Convert.ToBase64String(bytes);
                    if (IsLogEnabled) Log("MTX. iOS receipt is from hex-format: " + encoded, LoggingCategory.MTX);

                    client.PostMEVerifyReceipt_iOS(this, encoded, itemId, bundleId);
                }
                else
                {
                    // A receipt that is not wrapped in angle brackets is sent unchanged.
                    if (IsLogEnabled) Log("MTX. iOS receipt is encoded: " + receipt, LoggingCategory.MTX);
                    client.PostMEVerifyReceipt_iOS(this, receipt, itemId, bundleId);
                }
            }
            else
            {
                if (IsLogEnabled) Log("MTX. iOS receipt is missing.", LoggingCategory.MTX);
                this.CloseWaiter();
            }

        }
        //----------------------------------------------------------
        private void VerifyReceipt_GooglePlay(string receipt, int itemId, string bundleId, string purchaseData)
        {
            // CurrentReceiptVerification is set even when there is no logged-in client; in that
            // case no request is sent.
            ReceiptVerificationData data = new ReceiptVerificationData(receipt, itemId, bundleId, purchaseData, null, null);
            this.CurrentReceiptVerification = data;
            MayhemSocialClient client = Singleton<NetworkClient>.Instance.MainLoggedInClient;

            if (null != client)
            {
                client.PostMEVerifyReceipt_GooglePlay(this, data.Receipt, itemId, bundleId, data.PurchaseData);
            }
        }
        //----------------------------------------------------------
        private void VerifyReceipt_Amazon(string token, int itemId, string bundleId, string amazonUserId)
        {
            // Receipt is null on this path; the token and the Amazon user id are sent instead.
            ReceiptVerificationData data = new ReceiptVerificationData(null, itemId, bundleId, null, token, amazonUserId);
            this.CurrentReceiptVerification = data;
            MayhemSocialClient client = Singleton<NetworkClient>.Instance.MainLoggedInClient;

            if (null != client)
            {
                client.PostMEVerifyReceipt_Amazon(this, data.Token, itemId, bundleId, amazonUserId);
            }
        }

        //----------------------------------------------------------
        public void RequestCoinsBalance()
        {
            // One inventory request goes out for each logged-in client, and each answer arrives in
            // OnRequestSucceed. There, only the answer for the main logged-in user updates the
            // balance.
            var clientManager = Singleton<NetworkClient>.Instance.MayhemSocialClientManager;
            if (null != clientManager)
            {
                foreach (MayhemSocialClient client in clientManager.GetLoggedInClients)
                {
                    if (IsLogEnabled) Log("MTX. RequestCoinsBalance(). msc=" + client, LoggingCategory.MTX);
                    client.GetMEStoreUserInventory(this);
                }
            }
        }
        //----------------------------------------------------------

        public void GetItemsForSell()
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            // While a catalog request is in flight, further calls do nothing until it succeeds or
            // fails.
            if (this._requestingItems == true)
            {
                return;
            }

            if (IsLogEnabled) Log("MTX. RefreshAvailableCatalogItems()", LoggingCategory.MTX);

            // Example: with no stored key the version is 0. If remote constants say 12, or the
            // catalog was never loaded, the download runs with 12 in the URL. Only a matching
            // version together with a loaded catalog returns early.
            int version = PlayerPrefs.GetInt(MTX_ITEMS_CATALOG_VERSION, 0);

            if (Singleton<RemoteConstantsManager>.Instance.CatalogVersion == version && _isCatalogLoaded)
            {
                _catalogVersion = version;
                if (IsLogEnabled) Log("Already refreshed, rc.catalogVersion=" + version, LoggingCategory.MTX);
                return;
            }

            _catalogVersion = Singleton<RemoteConstantsManager>.Instance.CatalogVersion;
            _isCatalogLoaded = false;

            // The platform catalog, which GetItemPriceStringFromNimbleSKUM reads prices from, is
            // refreshed alongside the download.
            NimbleBridge_MTX.GetComponent().RefreshAvailableCatalogItems();

            string url = string.Format(ITEMS_CATALOG_URL_TEMPLATE, this._catalogVersion);

            if (IsLogEnabled) LogExtensions.LogInfo(this, string.Format("catalogVersion={0} ({1})", _catalogVersion, url), LoggingCategory.MTX);

            this._requestingItems = true;
            // The response comes back through OnRequestSucceed, OnRequestFailed or
            // OnRequestCancelled with RequestType.WEB_GENERIC.
            this._client.GETRequest(this, url, RequestType.WEB_GENERIC);
        }
        /// <summary>
        /// Life-cycle update hook. It drives the catalog web client.
        /// </summary>
        public void LC_OnUpdate(float dt)
        {
            this._client.OnUpdate();
        }
        //----------------------------------------------------------
        private void HandleFailedMTX_ItemsRequest()
        {
            // Clears the in-flight flag so that GetItemsForSell can run, then retries only if no
            // retry has been made yet. With the counter at 0 it becomes 1 and one new request
            // starts; at 1 the failure is final until something resets the counter.
            this._requestingItems = false;
            if (this._retryRequestAttempts <= 0)
            {
                this._retryRequestAttempts++;
                this.GetItemsForSell();
            }
        }
        //----------------------------------------------------------
        public virtual void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            // WEB_GENERIC without error data is the catalog download.
            if (requestType == RequestType.WEB_GENERIC && gameData.ErrorData == null)
            {
                this._requestingItems = false;

                HTTPWebRequestData webData = gameData as HTTPWebRequestData;
                // The body's hash decides whether anything changed. An identical body leaves the
                // products and the signals untouched.
                int hash = webData.rawData.GetHashCode();
                if (hash != this._prevHash)
                {
                    this._prevHash = hash;
                    this._fullItemsData = webData.rawData;

                    // A successful parse posts LoadProductsToSell and UpdateCustomizeable. A
                    // failed parse resets the counter, which allows one more retry.
                    if (this.ParseMTX_Items())
                    {
                        this._MTX_ItemsReceived = true;
                        SignalExtensions.Post(Singleton<GameSignals>.Instance.LoadProductsToSell);
                        SignalExtensions.Post(MTXSignals.UpdateCustomizeable);
                    }
                    else
                    {
                        this._retryRequestAttempts = 0;
                        this.HandleFailedMTX_ItemsRequest();
                    }
                }
            }
            else if (requestType == RequestType.MAYHEM_GET_ME_STORE_USER_INVENTORY && gameData.ErrorData == null)
            {
                // Inventory responses. The block under IsLogEnabled only logs, and treats a
                // missing SimpleInventory as empty.
                HTTPMayhemStoreUserInventoryData inventoryData = gameData as HTTPMayhemStoreUserInventoryData;

                if (IsLogEnabled)
                {
                    MayhemStoreUserInventoryData data = inventoryData.Data;
                    Dictionary<string, int> inventory = data.Inventories.SimpleInventory ?? new Dictionary<string, int>();

                    LogExtensions.LogInfo(this, string.Format("MTX. MAYHEM_GET_ME_STORE_USER_INVENTORY. Loaded inventory from Nimble user={0} creationDate={1} cash={2} adExpiryDate={3} items={4}",
                        data.UserId, data.CreationDate, data.ScrabbleCash, data.Inventories.AdRemovalAwardExpiryDate, inventory.Count), LoggingCategory.DEFAULT);

                    foreach (string name in inventory.Keys)
                    {
                        LogExtensions.LogInfo(this, string.Format("    -- name={0} count={1}", name, inventory[name]), LoggingCategory.DEFAULT);
                    }
                }

                // Several clients may answer. The balance is taken only from the response whose
                // user id equals the main client's, but the ad-removal expiry is posted for every
                // response.
                MayhemSocialClient client = Singleton<NetworkClient>.Instance.MainLoggedInClient;
                if (null != client && inventoryData.Data.UserId.Equals(client.LoggedUserMayhemId))
                {
                    this._coinsBalance = inventoryData.Data.ScrabbleCash;
                    SignalExtensions.Post(Singleton<GameSignals>.Instance.ReceivedCoinBalanceFromServer, this._coinsBalance);
                }

                SignalExtensions.Post(Singleton<AdSignals>.Instance.AdsDisabledByAward, inventoryData.Data.Inventories.AdRemovalAwardExpiryDate);
            }
            else if (requestType == RequestType.MAYHEM_POST_ME_VERIFY_RECEIPT && gameData.ErrorData == null)
            {
                HTTPMayhemReceiptVerificationData verificationData = gameData as HTTPMayhemReceiptVerificationData;

                if (IsLogEnabled && verificationData.Data.Length > 0) Log(string.Format("MTX. OnRequestSucceed. MAYHEM_POST_ME_VERIFY_RECEIPT. items={0}, mErrorCode={1}, mCoinsBalance={2}, mErrorType={3}, mErrorField={4}",
                    verificationData.Data.Length, verificationData.Data[0].ErrorCode, verificationData.Data[0].ScrabbleCash, verificationData.Data[0].ErrorType, verificationData.Data[0].ErrorField), LoggingCategory.MTX);

                // The SKU is found from the stored verification's ItemId. When nothing is stored,
                // or no product has that id, productSKU stays empty, and the grant or error paths
                // below then match no pending transaction unless one has an empty SKU.
                string productSKU = string.Empty;
                if (null != this.CurrentReceiptVerification)
                {
                    foreach (ProductToSell product in this.ListOfProducts)
                    {
                        if (product.ItemId == this.CurrentReceiptVerification.ItemId)
                        {
                            productSKU = product.NimbleSKUM;
                            break;
                        }
                    }
                }

                // First pass: each entry with ErrorCode 0 updates the balance, clears the stored
                // verification and grants the product. granted records that at least one entry
                // succeeded.
                bool granted = false;
                for (int i = 0; i < verificationData.Data.Length; ++i)
                {
                    if (verificationData.Data[i].ErrorCode == 0)
                    {
                        this._coinsBalance = verificationData.Data[i].ScrabbleCash;
                        SignalExtensions.Post(Singleton<GameSignals>.Instance.ReceivedCoinBalanceFromServer, this._coinsBalance);
                        this.CurrentReceiptVerification = null;
                        this.MTX_CoinsGranted(productSKU);
                        granted = true;
                    }
                }

                for (int i = 0; i < verificationData.Data.Length; ++i)
                {
                    if (verificationData.Data[i].ErrorCode != 0)
                    {
                        // An entry counts as already verified when its code is -1, or 409 with
                        // ErrorField equal, ignoring case, to one of the two listed texts.
                        // Example: [{0}, {409, "Duplicate transaction_id"}] grants first, then
                        // silently confirms the grant with showError false, because granted is
                        // true.
                        bool alreadyVerified = verificationData.Data[i].ErrorCode == -1
                            || (verificationData.Data[i].ErrorCode == 409
                                && (string.Compare(verificationData.Data[i].ErrorField, "Duplicate transaction_id", true) == 0
                                    || string.Compare(verificationData.Data[i].ErrorField, "original_purchase_date", true) == 0));

                        if (alreadyVerified)
                        {
                            this.CurrentReceiptVerification = null;
                            this.MTX_CoinsNotGrantedDueToError(productSKU, true, !granted);
                        }
                        else if (!granted)
                        {
                            // Any other error counts as a failed verification only when no entry
                            // succeeded. That path finalizes the matching transaction and shows
                            // the server error.
                            this.OnRequestFailed(requestType, TransmissionErrorCode.CODE_ERROR_GENERIC);
                        }
                    }
                }
            }
            else
            {
                // Every response that came back with error data, whatever its request type, is
                // logged, closes the waiter and goes through the catalog retry path.
                LogExtensions.LogError(this, string.Format("MTX. Request had error response: {0}, {1}", requestType, gameData.ToString()), LoggingCategory.MTX);
                this.CloseWaiter();
                this.HandleFailedMTX_ItemsRequest();
            }
        }
        //----------------------------------------------------------
        public virtual void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
        {
            if (IsLogEnabled) Log(string.Format("MTX. OnRequestFailed: {0} code={1}", requestType.ToString(), code.ToString()), LoggingCategory.MTX);

            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            if (requestType == RequestType.WEB_GENERIC)
            {
                this.HandleFailedMTX_ItemsRequest();
            }
            else if (requestType == RequestType.MAYHEM_GET_ME_STORE_USER_INVENTORY)
            {
                // A failed inventory request signals that the service is unavailable only in free
                // builds; otherwise it only logs.
                if (DefineConstants.IsFree)
                {
                    SignalExtensions.Post(Singleton<NetworkErrorsStateSignals>.Instance.NetworkMayhemServiceUnavailable);
                }
            }
            else if (requestType == RequestType.MAYHEM_POST_ME_VERIFY_RECEIPT)
            {
                // A failed verification finalizes the matching pending transaction without a grant
                // and exits the store with a server error, by calling
                // MTX_CoinsNotGrantedDueToError with needToSilentlyGrantTransaction false and
                // showError true.
                string productSKU = string.Empty;
                if (null != this.CurrentReceiptVerification)
                {
                    foreach (ProductToSell product in this.ListOfProducts)
                    {
                        if (product.ItemId == this.CurrentReceiptVerification.ItemId)
                        {
                            productSKU = product.NimbleSKUM;
                            break;
                        }
                    }
                }

                this.CurrentReceiptVerification = null;
                this.MTX_CoinsNotGrantedDueToError(productSKU, false, true);
            }

            // The waiter is closed for every failed request type, including types with no branch
            // above.
            this.CloseWaiter();
        }
        //----------------------------------------------------------
        public virtual void OnRequestCancelled(RequestType requestType)
        {
            if (IsLogEnabled) Log(string.Format("MTX. OnRequestCancelled: {0}", requestType.ToString()), LoggingCategory.MTX);

            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            if (requestType == RequestType.WEB_GENERIC)
            {
                this.HandleFailedMTX_ItemsRequest();
            }
            else if (requestType == RequestType.MAYHEM_POST_ME_VERIFY_RECEIPT)
            {
                // A cancelled verification is handled exactly like a failed one, with the generic
                // error code.
                this.OnRequestFailed(requestType, TransmissionErrorCode.CODE_ERROR_GENERIC);
            }

            this.CloseWaiter();
        }
        //----------------------------------------------------------
        private void OnLogoutCompleted(Authenticator authenticator, Network.MayhemLoginErrorCode errorCode)
        {
            if (IsLogEnabled) Log("MTX. OnLogoutCompleted", LoggingCategory.MTX);
            // After logout, the balance is requested again from whichever clients are still logged
            // in.
            this.RequestCoinsBalance();
        }
        //----------------------------------------------------------
        private void OnUserStatsReceived(User user)
        {
            if (IsLogEnabled) Log("MTX. OnUserStatsReceived", LoggingCategory.MTX);

            // Received user stats trigger both a balance request and a check of pending and
            // recovered transactions.
            this.RequestCoinsBalance();
            this.CheckPendingAndRecoveredTransactions();
        }
        //----------------------------------------------------------
        private void OnNewRemoteConstants()
        {
            // Remote constants carry the catalog version, so new ones can start a fresh catalog
            // download.
            this.GetItemsForSell();
        }
        //----------------------------------------------------------
        private void OnMTXNotification(string name, Dictionary<string, object> userData, NimbleBridge_NotificationListener listener)
        {
            if (name == NIMBLE_MTX_RESTORE_PURCHASE_FINISHED)
            {
                this.IsInRestoreTransactionProcess = false;
            }

            if (IsLogEnabled) Log("MTX. OnMTXNotification: " + name + ". Recovered: " + NimbleBridge_MTX.GetComponent().GetPendingTransactions().Length.ToString(), LoggingCategory.MTX);
        }
        //----------------------------------------------------------
        private void OnLanguageSelected(LangID langId)
        {
            // Parses the stored catalog again so that titles and descriptions come from the newly
            // selected language. This rebuilds ListOfProducts and the money pack count but posts
            // no signals.
            if (!string.IsNullOrEmpty(this._fullItemsData))
            {
                this.ParseMTX_Items();
            }
        }
        //----------------------------------------------------------
        public string GetItemPriceStringFromNimbleSKUM(ProductToSell product)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            // HasPriceFromNimble is reset first, so it ends up true only when the platform catalog
            // has this SKU.
            product.HasPriceFromNimble = false;
            NimbleBridge_MTXCatalogItem[] catalogItems = NimbleBridge_MTX.GetComponent().GetAvailableCatalogItems();

            try
            {
                if (IsLogEnabled) Log("GetItemPriceStringFromNimbleSKUM(" + product.NameOfItem + "=" + product.NimbleSKUM + "). NimbleCatalog.Length=" + catalogItems.Length.ToString(), LoggingCategory.MTX);

                foreach (NimbleBridge_MTXCatalogItem item in catalogItems)
                {
                    if (item.GetSku().CompareTo(product.NimbleSKUM) == 0)
                    {
                        product.HasPriceFromNimble = true;
                        return CorrectCurrencySymbols(item.GetPriceWithCurrencyAndFormat());
                    }
                }
            }
            finally
            {
                // The catalog item wrappers are disposed in finally, which also runs when the loop
                // returns a price.
                for (int i = 0; i < catalogItems.Length; ++i)
                {
                    catalogItems[i].Dispose();
                }
            }

            return DEFAULT_PRICE_STRING;
        }

        private string CorrectCurrencySymbols(string price)
        {
            // Only one symbol kind is replaced: a price with the ruble sign returns before the
            // rupee check. Example: "99 ₽" becomes "99 RUB".
            var index = price.IndexOf('₽');
            if (index >= 0)
            {
                //Note: workaround! The ruble sign is replaced with RUB.
                return price.Replace("₽", "RUB");
            }

            //Note: workaround! The rupee sign is replaced with Rs. because of problems displaying the symbol.
            index = price.IndexOf('₹');
            if (index >= 0)
            {
                return price.Replace("₹", "Rs.");
            }
            return price;
        }

        public List<ProductToSell> GetProductsCategory(ProductCategory category)
        {
            // Returns a new list filtered by category. An empty catalog gives an empty list.
            return ListOfProducts.FindAll((ProductToSell product) =>
            {
                return product.Category == category;
            });
        }

        public bool CheckPendingAndRecoveredTransactions()
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            // Returns false when restore progress or the recovered-purchases popup is shown, and
            // true otherwise. True is also returned when the bridge throws, because both exception
            // handlers only log.
            if (IsLogEnabled) Log("CheckPendingAndRecoveredTransactions...", LoggingCategory.MTX);

            try
            {
                NimbleBridge_MTXTransaction[] recoveredTransactions = NimbleBridge_MTX.GetComponent().GetRecoveredTransactions();
                NimbleBridge_MTXTransaction[] pendingTransactions = NimbleBridge_MTX.GetComponent().GetPendingTransactions();

                try
                {
                    if (IsLogEnabled) Log($"MTX. Check. pendings={pendingTransactions.Length}  recovered={recoveredTransactions.Length}.", LoggingCategory.DEFAULT);

                    // Pending transactions are finalized first. If that cannot finish, the restore
                    // progress view is shown and recovery is not attempted.
                    if (pendingTransactions.Length > 0)
                    {
                        if (!Singleton<MTXManager>.Instance.FinalizePendingCompletedTransactions(pendingTransactions, true))
                        {
                            SignalExtensions.Post(MTXSignals.ShowRestoreProgress);
                            return false;
                        }
                    }
                }
                finally
                {
                    for (int i = 0; i < pendingTransactions.Length; ++i)
                    {
                        pendingTransactions[i].Dispose();
                    }
                }

                // The pending list is fetched again after finalizing, so CheckForRealRecover
                // compares against what is still pending. The first array was disposed in the
                // finally above.
                pendingTransactions = NimbleBridge_MTX.GetComponent().GetPendingTransactions();

                try
                {
                    if (Singleton<MTXManager>.Instance.CheckForRealRecover(recoveredTransactions, pendingTransactions))
                    {
                        StringManager sm = StringManager.Instance;

                        PopupDlgView popup = PopupDlgView.Create(sm.Localize("STOR_PP_RECOVERED_TXNS_STRID"),
                        sm.Localize("STOR_PP_RECOVERED_TXNS_BODY_STRID"),
                        sm.Localize("STOR_PP_BTN_RECOVERED_TXNS_BODY_OK_STRID"), true, TextAnchor.MiddleCenter);

                        // Recovery starts only when the popup closes: restore progress is shown,
                        // and RecoverTransaction runs as a coroutine over the recovered
                        // transactions captured here.
                        popup.OnClose = new Action(() =>
                        {
                            SignalExtensions.Post(MTXSignals.ShowRestoreProgress);
                            CoroutineCreator.Instance.StartCoroutine(Singleton<MTXManager>.Instance.RecoverTransaction(recoveredTransactions));
                        });
                        return false;
                    }
                }
                catch (System.Exception excp)
                {
                    if (IsLogEnabled) Log("MTX. Exception 1: " + excp, LoggingCategory.DEFAULT);
                }
                finally
                {
                    for (int i = 0; i < pendingTransactions.Length; ++i)
                    {
                        pendingTransactions[i].Dispose();
                    }
                }
            }
            catch (System.Exception excp)
            {
                if (IsLogEnabled) Log("MTX. Exception 2: " + excp, LoggingCategory.DEFAULT);
            }

            return true;
        }
        //----------------------------------------------------------
        private void MTX_CoinsGranted(string productSKU)
        {
            if (IsLogEnabled) Log("MTX. MTX_CoinsGranted " + productSKU, LoggingCategory.MTX);

            NimbleBridge_MTXTransaction[] pendingTransactions = NimbleBridge_MTX.GetComponent().GetPendingTransactions();
            try
            {
                // Only the first pending transaction with this SKU is handled. A GRANT-category
                // product is finalized directly. Any other product is first confirmed with
                // ItemGranted as a consumable, and its callback then finalizes it.
                foreach (NimbleBridge_MTXTransaction tx in pendingTransactions)
                {
                    if (IsLogEnabled) Log("  MTX_CoinsGranted. Pending: " + tx.GetItemSku(), LoggingCategory.MTX);
                    if (productSKU.CompareTo(tx.GetItemSku()) == 0)
                    {
                        if (IsLogEnabled) Log(" MTX_CoinsGranted. Bingo!", LoggingCategory.MTX);

                        if (this.IsGrantableItem(tx.GetItemSku()))
                        {
                            if (IsLogEnabled) Log(" MTX. MTX_CoinsGranted:  AddInfo=" + tx.GetAdditionalInfo(), LoggingCategory.MTX);

                            using (NimbleBridge_Error error = NimbleBridge_MTX.GetComponent().FinalizeTransaction(tx.GetTransactionId(), MTX_FinalizeCallback))
                            {
                            }
                        }
                        else
                        {
                            LogExtensions.LogError(this, $"SKU not found or grantable: {tx.GetItemSku()}", LoggingCategory.DEFAULT);

                            using (NimbleBridge_Error error = NimbleBridge_MTX.GetComponent().ItemGranted(tx.GetTransactionId(), NimbleBridge_MTXCatalogItem.Type.CONSUMABLE, this.MTX_ItemGrantedCallback))
                            {
                                if (error.IsNull() == false)
                                {
                                    this.ReportError(error, tx.GetItemSku(), tx.GetTransactionId());
                                }
                            }
                        }

                        break;
                    }
                }
            }
            finally
            {
                for (int i = 0; i < pendingTransactions.Length; i++)
                {
                    pendingTransactions[i].Dispose();
                }
            }
        }
        //----------------------------------------------------------
        private void MTX_CoinsNotGrantedDueToError(string productSKU, bool needToSilentlyGrantTransaction, bool showError)
        {
            NimbleBridge_MTXTransaction[] pendingTransactions = NimbleBridge_MTX.GetComponent().GetPendingTransactions();
            try
            {
                // With nothing pending, no finalize callback will follow, so the busy state, the
                // ads and the waiter are reset here.
                if (pendingTransactions.Length == 0)
                {
                    SignalExtensions.Post(Singleton<AdSignals>.Instance.TemporaryDisableAds, false);
                    this.IsInPurchaseProcess = false;
                    this.CloseWaiter();
                }

                if (IsLogEnabled) Log("MTX. MTX_CoinsNotGrantedDueToError. " + productSKU + ". pendings=" + pendingTransactions.Length + ". needToSilentlyGrantTransaction=" + needToSilentlyGrantTransaction, LoggingCategory.MTX);

                foreach (NimbleBridge_MTXTransaction tx in pendingTransactions)
                {
                    if (IsLogEnabled) Log("  MTX_CoinsNotGrantedDueToError. Pending: " + tx.GetItemSku(), LoggingCategory.MTX);
                    if (productSKU.CompareTo(tx.GetItemSku()) == 0)
                    {
                        if (IsLogEnabled) Log(" MTX. Bingo!", LoggingCategory.MTX);

                        // OnRequestSucceed sets needToSilentlyGrantTransaction for receipts the
                        // server reported as already verified. The transaction is then confirmed
                        // as granted and finalized through MTX_ItemGrantedCallback, and an error
                        // is shown only if showError is set.
                        if (needToSilentlyGrantTransaction)
                        {
                            //Silently finished transaction:
                            using (NimbleBridge_Error error = NimbleBridge_MTX.GetComponent().ItemGranted(tx.GetTransactionId(), NimbleBridge_MTXCatalogItem.Type.CONSUMABLE, MTX_ItemGrantedCallback))
                            {
                                if (error.IsNull() == false && showError)
                                {
                                    this.ReportError(error, tx.GetItemSku(), tx.GetTransactionId());
                                }
                            }
                        }
                        else
                        {
                            // Otherwise the transaction is finalized without a grant, and the
                            // store exits with a server error if showError is set.
                            using (NimbleBridge_Error error = NimbleBridge_MTX.GetComponent().FinalizeTransaction(tx.GetTransactionId(), MTX_FinalizeCallback))
                            {
                            }

                            if (showError)
                            {
                                SignalExtensions.Post(Singleton<GameSignals>.Instance.ShowServerErrorAndExitStore);
                            }
                        }
                        break;
                    }
                }
            }
            finally
            {
                for (int i = 0; i < pendingTransactions.Length; ++i)
                {
                    pendingTransactions[i].Dispose();
                }
            }
        }
        //----------------------------------------------------------
        private ProductCategory ParseProductCategory(string strCategory)
        {
            if (IsLogEnabled) Log("MTX. ParseProductCategory: "+strCategory, LoggingCategory.MTX);

            // A null or unrecognized category falls to default and gives INVALID. Such a product
            // joins the list only if a platform SKU was read for it.
            switch (strCategory)
            {
                case MONEYPACK:
                    return ProductCategory.MONEYPACK;

                case MECONSUMABLE:
                    return ProductCategory.MECONSUMABLE;

                case MEBUNDLE:
                    return ProductCategory.MEBUNDLE;

                case MELIVES:
                    return ProductCategory.MELIVES;

                case TIMERMODE:
                    return ProductCategory.TIMERMODE;

                case ADREMOVAL:
                    return ProductCategory.ADREMOVAL;

                case GRANTTYPE:
                    return ProductCategory.GRANT_CATEGORY;

                default:
                    return ProductCategory.INVALID;
            }
        }

        private ItemCode ParseItemCode(string strItemCode)
        {
            if (IsLogEnabled) Log("MTX. ParseItemCode: "+strItemCode, LoggingCategory.MTX);

            // A null or unrecognized code falls to default and gives INVALID_CODE.
            switch (strItemCode)
            {
                case HEATMAP:
                    return ItemCode.HEATMAP_CODE;
                case SPY:
                    return ItemCode.SPY_CODE;
                case UNDOTURN:
                    return ItemCode.UNDOTURN_CODE;
                case EXTRATIME:
                    return ItemCode.EXTRATIME_CODE;
                case EXTRATURN:
                    return ItemCode.EXTRATURN_CODE;
                case EXTRALIFE:
                    return ItemCode.EXTRALIFE_CODE;
                case FREETILEEXHANGE:
                    return ItemCode.FREETILEEXCHANGE_CODE;
                case TIMERMODEGAME:
                    return ItemCode.TIMERMODE_GAME;
                case TIMERMODEGAMEREFUND:
                    return ItemCode.TIMERMODE_GAME_REFUND;
                case GRANTTYPE:
                    return ItemCode.GRANT_TYPE;
                default:
                    return ItemCode.INVALID_CODE;
            }
        }

        private void ModifyProductStructForBilling(ProductToSell product, string prefixToReplace)
        {
            // Keeps only the text after the last dot of the SKU, optionally with a prefix and a
            // dot in front. Example: "a.b.pack1" becomes "pack1" with a null prefix, or "p.pack1"
            // with prefix "p". A SKU without a dot is left unchanged.
            var lastDotIdx = product.NimbleSKUM.LastIndexOf('.');

            if (lastDotIdx < 0) // it's weird just in case
            {
                return;
            }

            var stripped = product.NimbleSKUM.Substring(lastDotIdx + 1);

            if (null == prefixToReplace)
            {
                product.NimbleSKUM = stripped;
            }
            else
            {
                product.NimbleSKUM = prefixToReplace + "." + stripped;
            }
        }

        private bool ParseMTX_Items()
        {
            // When there is nothing to parse, it returns false without touching the product list.
            // Any exception during parsing is logged and also gives false.
            if (null != this._fullItemsData && !string.IsNullOrEmpty(this._fullItemsData))
            {
                try
                {
                    JSONDataReader reader = new JSONDataReader(this._fullItemsData);
                    reader.Open();

                    // The list and the money pack count are cleared only when the array has items.
                    // An empty catalog therefore keeps the previous products but still counts as
                    // loaded.
                    int itemsCount = reader.OpenArray();
                    if (itemsCount > 0)
                    {
                        reader.BeginUnNamedArray();
                        _listOfProducts.Clear();
                        this._moneyPacksCount = 0;
                    }

                    // Key under product_ids that holds each product's store SKU. All three
                    // platform sections use it.
                    string KEY_PRODUCT_ID = "com.ea.game.scrabblemattel_bv";
                    //Parsing MTX Items
                    for (int i = 0; i < itemsCount; ++i)
                    {
                        ProductToSell itemSKU = new ProductToSell();
                        reader.Read("name", ref itemSKU.NameOfItem);
                        reader.Read("description", ref itemSKU.Description);
                        reader.Read("isBestValue", ref itemSKU.IsBestValue);
                        reader.Read("itemId", ref itemSKU.ItemId);
                        reader.Read("defaultValue", ref itemSKU.DefaultValue);

                        //Note: itemCode is string. Should be converted to ItemCode enum
                        string itemCode = null;
                        reader.Read("itemCode", ref itemCode);
                        itemSKU.ItemCode = this.ParseItemCode(itemCode);

                        string category = null;
                        reader.Read("category", ref category);
                        itemSKU.Category = this.ParseProductCategory(category);

                        if (IsLogEnabled) LogExtensions.LogInfo(this, string.Format("name={0}, itemId={1:D}, category={2}", itemSKU.NameOfItem, itemSKU.ItemId, category), LoggingCategory.MTX);

                        // Every Begin that succeeds is matched by an End. This keeps the reader's
                        // position balanced before it moves on to the next array element.
                        reader.Begin("price");
                        reader.Read("value", ref itemSKU.Cost);
                        reader.Read("currency", ref itemSKU.CurrencyType);
                        reader.Read("localCurrency", ref itemSKU.LocalCurrency);
                        reader.Read("localValue", ref itemSKU.LocalCost);
                        reader.End();

                        bool isOnSale = false;
                        if (reader.Begin("salePrice"))
                        {
                            isOnSale = reader.Read("value", ref itemSKU.SaleCost);
                            isOnSale = reader.Read("currency", ref itemSKU.SaleCurrencyType);
                            reader.End();
                        }
                        itemSKU.IsOnSale = isOnSale;

                        int contentQuantity = 0;

                        // Each content quantity is read under its item-code constant name and
                        // stored in the product's Contents map.
                        if (reader.Begin("contents"))
                        {
                            reader.Read(HEATMAP, ref contentQuantity);
                            itemSKU.Contents[ItemCode.HEATMAP_CODE] = contentQuantity;

                            reader.Read(SPY, ref contentQuantity);
                            itemSKU.Contents[ItemCode.SPY_CODE] = contentQuantity;

                            reader.Read(UNDOTURN, ref contentQuantity);
                            itemSKU.Contents[ItemCode.UNDOTURN_CODE] = contentQuantity;

                            reader.Read(EXTRATIME, ref contentQuantity);
                            itemSKU.Contents[ItemCode.EXTRATIME_CODE] = contentQuantity;

                            reader.Read(EXTRATURN, ref contentQuantity);
                            itemSKU.Contents[ItemCode.EXTRATURN_CODE] = contentQuantity;

                            reader.Read(EXTRALIFE, ref contentQuantity);
                            itemSKU.Contents[ItemCode.EXTRALIFE_CODE] = contentQuantity;

                            reader.Read(FREETILEEXHANGE, ref contentQuantity);
                            itemSKU.Contents[ItemCode.FREETILEEXCHANGE_CODE] = contentQuantity;

                            reader.End();
                        }

                        //Localization here and further:
                        if (reader.Begin("metainfo"))
                        {
                            if (reader.Begin("localeMetaData"))
                            {
                                // The localized title and summary replace the defaults when the
                                // current game language has an entry. Example: DefaultValue 500
                                // and summary "Get [#_COINS] coins" give "Get 500 coins".
                                string languageKey = Singleton<Systems.GameSettings>.Instance.Language;
                                if (reader.Begin(languageKey))
                                {
                                    reader.Read("title", ref itemSKU.NameOfItem);
                                    reader.Read("summary", ref itemSKU.Description);

                                    string placeHolder = "[#_COINS]";
                                    string txtToReplace = itemSKU.DefaultValue.ToString();
                                    itemSKU.Description = itemSKU.Description.Replace(placeHolder, txtToReplace);

                                    reader.End();
                                }
                                reader.End();
                            }

                            // All three platform sections are entered and closed so that the
                            // reader stays in step, but a SKU is read only from the section that
                            // matches the build flags. itemFound records whether that happened.
                            if (reader.Begin("platformMetaData"))
                            {
                                bool itemFound = false;

                                if (reader.Begin("IOS"))
                                {
                                    if (reader.Begin("properties"))
                                    {
                                        reader.Read("spriteName", ref itemSKU.SpriteName);

                                        if (reader.Begin("appstoreinfo"))
                                        {
                                            if (reader.Begin("product_ids"))
                                            {
                                                if (DefineConstants.IsIOS)
                                                {
                                                    reader.Read(KEY_PRODUCT_ID, ref itemSKU.NimbleSKUM);
                                                    itemFound = true;

                                                    if (IsLogEnabled) LogExtensions.LogInfo(this, "iOS. product.NimbleSKUM=" + itemSKU.NimbleSKUM, LoggingCategory.MTX);
                                                }
                                                reader.End();
                                            }
                                            reader.End();
                                        }
                                        reader.End();
                                    }
                                    reader.End();
                                }

                                if (reader.Begin("ANDROID"))
                                {
                                    if (reader.Begin("properties"))
                                    {
                                        if (reader.Begin("appstoreinfo"))
                                        {
                                            if (reader.Begin("product_ids"))
                                            {
                                                if (DefineConstants.IsAndroid && DefineConstants.IsGooglePlay)
                                                {
                                                    reader.Read(KEY_PRODUCT_ID, ref itemSKU.NimbleSKUM);
                                                    // Google Play keeps only the last dot-separated part
                                                    // of the SKU.
                                                    this.ModifyProductStructForBilling(itemSKU, null);
                                                    itemFound = true;

                                                    if (IsLogEnabled) LogExtensions.LogInfo(this, "GooglePlay. product.NimbleSKUM=" + itemSKU.NimbleSKUM, LoggingCategory.MTX);
                                                }
                                                reader.End();
                                            }
                                            reader.End();
                                        }
                                        reader.End();
                                    }
                                    reader.End();
                                }

                                if (reader.Begin("AMAZON"))
                                {
                                    if (reader.Begin("properties"))
                                    {
                                        if (reader.Begin("appstoreinfo"))
                                        {
                                            if (reader.Begin("product_ids"))
                                            {
                                                if (DefineConstants.IsAndroid && DefineConstants.IsAmazon)
                                                {
                                                    reader.Read(KEY_PRODUCT_ID, ref itemSKU.NimbleSKUM);
                                                    // Amazon rewrites the SKU as the product id key,
                                                    // then a dot, then that last part.
                                                    this.ModifyProductStructForBilling(itemSKU, KEY_PRODUCT_ID);
                                                    itemFound = true;

                                                    if (IsLogEnabled) LogExtensions.LogInfo(this, "AMAZON. product.NimbleSKUM=" + itemSKU.NimbleSKUM, LoggingCategory.MTX);
                                                }
                                                reader.End();
                                            }
                                            reader.End();
                                        }
                                        reader.End();
                                    }
                                    reader.End();
                                }

                                // A product is listed if its platform SKU was read, or if its
                                // category is one of the five listed. MEBUNDLE, GRANT_CATEGORY and
                                // INVALID products need a SKU. Items without metainfo or
                                // platformMetaData are never added.
                                if (itemFound ||
                                    itemSKU.Category == ProductCategory.TIMERMODE ||
                                    itemSKU.Category == ProductCategory.MONEYPACK ||
                                    itemSKU.Category == ProductCategory.MECONSUMABLE ||
                                    itemSKU.Category == ProductCategory.MELIVES ||
                                    itemSKU.Category == ProductCategory.ADREMOVAL)
                                {
                                    this._listOfProducts.Add(itemSKU);
                                    if (itemSKU.Category == ProductCategory.MONEYPACK)
                                    {
                                        ++this._moneyPacksCount;
                                    }

                                    if (itemSKU.Category == ProductCategory.TIMERMODE && itemSKU.Cost > 0)
                                    {
                                        this._speedPlayCost = itemSKU.Cost;
                                        if (IsLogEnabled) LogExtensions.LogInfo(this, " Coins for TimerMode is " + this._speedPlayCost, LoggingCategory.DEFAULT);
                                    }

                                    // The price lookup runs only when logging is on, and it sets
                                    // HasPriceFromNimble on the product as a side effect.
                                    if (IsLogEnabled) LogExtensions.LogInfo(this, " Price for " + itemSKU.NimbleSKUM + "(" + itemSKU.NameOfItem + ")+ is " + GetItemPriceStringFromNimbleSKUM(itemSKU), LoggingCategory.MTX);
                                }

                                reader.End();
                            }
                            reader.End();
                        }

                        // Moves to the next catalog element whether or not the item was added.
                        reader.GoToNextArrayElement();
                    }

                    if (itemsCount > 0)
                    {
                        reader.EndArray();
                        reader.End();
                    }

                    reader.Close();
                    // Marks the catalog as loaded, which lets GetItemsForSell skip a matching
                    // version.
                    _isCatalogLoaded = true;
                    return true;
                }
                catch (System.Exception excp)
                {
                    if (IsLogEnabled) LogExtensions.LogError(this, "Something went wrong with parsing MTX Items: " + excp.Message, LoggingCategory.MTX);
                }
            }

            return false;
        }

        public void LC_OnApplicationQuit()
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            // Cancels the catalog request and undoes the registrations made in Initialize. The
            // native notification listener is released only by Dispose.
            this._client.CancelRequests(this);
            this.LifeCycle.RemoveListener(this);

            var gameSignals = Singleton<GameSignals>.Instance;
            gameSignals.NewRemoteConstants.RemoveListener(this.OnNewRemoteConstants);
            gameSignals.UserStatsReceived.RemoveListener(this.OnUserStatsReceived);
            gameSignals.MayhemLogoutCompleted.RemoveListener(this.OnLogoutCompleted);
            gameSignals.LanguageSelected.RemoveListener(this.OnLanguageSelected);
        }
        /// <summary>
        /// The remaining life-cycle hooks do nothing here.
        /// </summary>
        public void LC_OnPause(bool pause) { }
        public void LC_OnFocusChanged(bool focus) { }
        public void LC_OnScreenSizeChanged(int screenWidth, int screenHeight) { }
        public void LC_OnUpdateGUI() { }
        public void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID) { }

        /// <summary>
        /// Waiter created by StartPurchase or MTX_ResumeTransaction. CloseWaiter destroys it under
        /// _closeLock and sets it to null.
        /// </summary>
        private FrameworkWaiterView openWaiter;
    }
}
