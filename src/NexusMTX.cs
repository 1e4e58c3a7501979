/// <summary>
/// Callbacks for receipt refresh, local receipt validation and transactions.
/// </summary>
public delegate void MTXRefreshReceiptCallback(NimbleBridge_Error error);
public delegate void MTXTransactionCallback(NimbleBridge_MTXTransaction transaction);
public delegate void MTXValidateReceiptLocallyCallback(NimbleBridge_Error error);
