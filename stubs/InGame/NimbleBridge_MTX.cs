// Stands in for the Nimble SDK's store component (NimbleBridge_MTX). This host has no billing, so
// the store answers unpaid: no owned, pending or recovered purchases; a purchase fails with
// BILLING_NOT_AVAILABLE; a restore finishes with nothing restored. The platform catalog (the items
// the store shows a price for) is empty unless a test sets it with SetAvailableCatalogItems.
// Compiled into the game assembly because it takes the game's MTXTransactionCallback.
using System.Collections.Generic;

public class NimbleBridge_MTX
{
    /// <summary>Notification posted when a restore of purchases has finished.</summary>
    public const string NOTIFICATION_RESTORE_PURCHASED_TRANSACTIONS_FINISHED = "nimble.notification.mtx.restorepurchasedtransactionsfinished";

    private static readonly NimbleBridge_MTX s_component = new NimbleBridge_MTX();

    private static readonly object s_lock = new object();
    private static KeyValuePair<string, string>[] s_catalog = new KeyValuePair<string, string>[0];

    public static NimbleBridge_MTX GetComponent()
    {
        return s_component;
    }

    /// <summary>
    /// For tests: the SKUs the platform store lists, each with the price text it shows (e.g.
    /// "USD4.99"). Purchases still fail with BILLING_NOT_AVAILABLE.
    /// </summary>
    public static void SetAvailableCatalogItems(Dictionary<string, string> pricesBySku)
    {
        lock (s_lock)
        {
            s_catalog = pricesBySku != null ? new List<KeyValuePair<string, string>>(pricesBySku).ToArray() : new KeyValuePair<string, string>[0];
        }
    }

    public NimbleBridge_MTXTransaction[] GetPendingTransactions()
    {
        return new NimbleBridge_MTXTransaction[0];
    }

    public NimbleBridge_MTXTransaction[] GetRecoveredTransactions()
    {
        return new NimbleBridge_MTXTransaction[0];
    }

    /// <summary>A fresh copy each call; the caller disposes the items.</summary>
    public NimbleBridge_MTXCatalogItem[] GetAvailableCatalogItems()
    {
        lock (s_lock)
        {
            NimbleBridge_MTXCatalogItem[] items = new NimbleBridge_MTXCatalogItem[s_catalog.Length];
            for (int i = 0; i < s_catalog.Length; i++)
            {
                items[i] = new NimbleBridge_MTXCatalogItem(s_catalog[i].Key, s_catalog[i].Value);
            }
            return items;
        }
    }

    public void RefreshAvailableCatalogItems()
    {
    }

    /// <summary>Finishes at once with success and nothing restored.</summary>
    public void RestorePurchasedTransactions()
    {
        UnityEngine.Debug.Log("Nimble MTX (no billing): restore finished, nothing to restore");
        Dictionary<string, object> userData = new Dictionary<string, object>();
        userData["result"] = "1";
        NimbleBridge_NotificationCenter.Post(NOTIFICATION_RESTORE_PURCHASED_TRANSACTIONS_FINISHED, userData);
    }

    public NimbleBridge_Error PurchaseItem(string sku, MTXTransactionCallback receiptCallback, MTXTransactionCallback purchaseCallback)
    {
        UnityEngine.Debug.Log("Nimble MTX (no billing): purchase of " + sku + " -> BILLING_NOT_AVAILABLE");
        return NimbleBridge_MTXError.Make(NimbleBridge_MTXError.Code.BILLING_NOT_AVAILABLE);
    }

    /// <summary>No transaction exists, so any id is unknown.</summary>
    public NimbleBridge_Error FinalizeTransaction(string transactionId, MTXTransactionCallback finalizeCallback)
    {
        return NimbleBridge_MTXError.Make(NimbleBridge_MTXError.Code.UNRECOGNIZED_TRANSACTION_ID);
    }

    public NimbleBridge_Error ResumeTransaction(string transactionId, MTXTransactionCallback receiptCallback, MTXTransactionCallback purchaseCallback, MTXTransactionCallback itemGrantedCallback, MTXTransactionCallback finalizeCallback)
    {
        return NimbleBridge_MTXError.Make(NimbleBridge_MTXError.Code.UNRECOGNIZED_TRANSACTION_ID);
    }

    public NimbleBridge_Error ItemGranted(string transactionId, NimbleBridge_MTXCatalogItem.Type itemType, MTXTransactionCallback itemGrantedCallback)
    {
        return NimbleBridge_MTXError.Make(NimbleBridge_MTXError.Code.UNRECOGNIZED_TRANSACTION_ID);
    }
}
