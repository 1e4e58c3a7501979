// Stands in for the Nimble SDK's store (MTX) data: error codes, platform catalog items and
// transactions. This host has no billing, so the store stand-in (NimbleBridge_MTX) lists none of
// them unless a test sets catalog items itself.
using System;

public static class NimbleBridge_MTXError
{
    public enum Code
    {
        BILLING_NOT_AVAILABLE = 1,
        ITEM_ALREADY_OWNED,
        ITEM_NOT_OWNED,
        USER_CANCELED,
        VERIFICATION_ERROR,
        GET_NONCE_ERROR,
        NON_CRITICAL_INTERRUPTION,
        INTERNAL_STATE,
        TRANSACTION_PENDING,
        TRANSACTION_NOT_RESUMABLE,
        UNRECOGNIZED_TRANSACTION_ID,
        INVALID_TRANSACTION_STATE,
        UNABLE_TO_CONSTRUCT_REQUEST,
        PLATFORM_ERROR,
        INVALID_SERVER_RESPONSE,
        GETTING_PREPURCHASE_INFO,
        ITEM_UNAVAILABLE,
        INVALID_SKU,
        TRANSACTION_DEFERRED,
        TRANSACTION_SUPERSEDED,
    }

    /// <summary>An error of the store with this code.</summary>
    public static NimbleBridge_Error Make(Code code)
    {
        return new NimbleBridge_Error((int)code, code.ToString());
    }
}

/// <summary>
/// One item of the platform store's catalog: its SKU and the price the store shows for it.
/// </summary>
public class NimbleBridge_MTXCatalogItem : IDisposable
{
    public enum Type
    {
        CONSUMABLE,
    }

    private readonly string _sku;
    private readonly string _price;

    public NimbleBridge_MTXCatalogItem(string sku, string priceWithCurrencyAndFormat)
    {
        _sku = sku;
        _price = priceWithCurrencyAndFormat;
    }

    public string GetSku()
    {
        return _sku;
    }

    public string GetPriceWithCurrencyAndFormat()
    {
        return _price;
    }

    public void Dispose()
    {
    }
}

/// <summary>
/// A purchase known to the platform store. None exist on this host (nothing is ever bought).
/// </summary>
public class NimbleBridge_MTXTransaction : IDisposable
{
    public enum State
    {
        WAITING_FOR_PLATFORM_RESPONSE,
        WAITING_FOR_GAME_TO_CONFIRM_ITEM_GRANT,
        COMPLETE,
    }

    public enum Type
    {
        REGULAR,
    }

    private readonly string _transactionId;
    private readonly string _itemSku;
    private readonly State _state;
    private readonly NimbleBridge_MTXError.Code? _error;

    internal NimbleBridge_MTXTransaction(string transactionId, string itemSku, State state, NimbleBridge_MTXError.Code? error)
    {
        _transactionId = transactionId;
        _itemSku = itemSku;
        _state = state;
        _error = error;
    }

    public string GetTransactionId()
    {
        return _transactionId;
    }

    public string GetItemSku()
    {
        return _itemSku;
    }

    /// <summary>No receipt: nothing was paid.</summary>
    public string GetReceipt()
    {
        return string.Empty;
    }

    public string GetAdditionalInfo()
    {
        return string.Empty;
    }

    public State GetTransactionState()
    {
        return _state;
    }

    public Type GetTransactionType()
    {
        return Type.REGULAR;
    }

    public NimbleBridge_Error GetError()
    {
        return _error.HasValue ? NimbleBridge_MTXError.Make(_error.Value) : new NimbleBridge_Error();
    }

    public void Dispose()
    {
    }
}
