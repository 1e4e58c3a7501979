using System.Collections.Generic;

namespace MTX
{
    /// <summary>
    /// One item of the store catalog. The catalog parser fills the fields by reference, so they
    /// are fields, not properties; strings start empty so an item missing a key still compares
    /// and formats.
    /// </summary>
    public class ProductToSell
    {
        public string NameOfItem = string.Empty;
        public string Description = string.Empty;
        public bool IsBestValue;
        public int ItemId;
        /// <summary>
        /// Number of coins the item gives, shown in place of [#_COINS] in the description.
        /// </summary>
        public int DefaultValue;
        public ItemCode ItemCode = ItemCode.INVALID_CODE;
        public ProductCategory Category = ProductCategory.INVALID;

        /// <summary>
        /// Price in CurrencyType units.
        /// </summary>
        public int Cost;
        public string CurrencyType = string.Empty;
        public double LocalCost;
        public string LocalCurrency = string.Empty;

        public bool IsOnSale;
        public int SaleCost;
        public string SaleCurrencyType = string.Empty;

        /// <summary>
        /// Quantity of each consumable the item holds.
        /// </summary>
        public Dictionary<ItemCode, int> Contents = new Dictionary<ItemCode, int>();

        public string SpriteName = string.Empty;

        /// <summary>
        /// SKU of the item in the platform store; empty when the store does not sell it.
        /// </summary>
        public string NimbleSKUM = string.Empty;

        /// <summary>
        /// Set by MTXManager.GetItemPriceStringFromNimbleSKUM: whether the platform store gave a
        /// price for NimbleSKUM.
        /// </summary>
        public bool HasPriceFromNimble;
    }
}
