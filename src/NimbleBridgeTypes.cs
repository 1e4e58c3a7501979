/*
 * Declares the enums and callback delegate types for promoted payments, store-promotion visibility
 * and purchase completion; every delegate except the promoted-payment one also reports a
 * NimbleBridge_Error.
 */
using System.Collections.Generic;

public enum NimbleBridge_PromotedPaymentAction
{
    PROMOTED_PAYMENT_DELAY,
    PROMOTED_PAYMENT_ACKNOWLEDGED
}

public enum NimbleBridge_StorePromotionVisibility
{
    DEFAULT,
    HIDE,
    SHOW
}

/// <summary>
/// This delegate returns a value: the handler chooses, for the given sku, whether to delay or
/// acknowledge the promoted payment.
/// </summary>
public delegate NimbleBridge_PromotedPaymentAction MTXPromotedPaymentCallback( string sku );
public delegate void MTXCompletionCallback(NimbleBridge_Error error);
public delegate void MTXStorePromotionVisibilityCallback( NimbleBridge_StorePromotionVisibility visibility, NimbleBridge_Error error );
public delegate void MTXPromotedItemsCallback(List<string> skus, NimbleBridge_Error error);
