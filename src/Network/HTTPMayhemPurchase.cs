/*
 * Holds a purchase result: item key, cash, error code, type and field, and the resulting
 * inventories, with an HTTPGameData wrapper.
 */
namespace Network
{
    public class MayhemPurchaseData
    {
        public int ItemKey;
        public int ScrabbleCash;
        public int ErrorCode;
        public string ErrorType = string.Empty;
        public string ErrorField = string.Empty;
        public MayhemStoreUserInventories Inventories = new MayhemStoreUserInventories();

        public MayhemPurchaseData()
        {
        }

        public MayhemPurchaseData(MayhemPurchaseData copy)
        {
            ItemKey = copy.ItemKey;
            ScrabbleCash = copy.ScrabbleCash;
            ErrorCode = copy.ErrorCode;
            ErrorType = copy.ErrorType;
            ErrorField = copy.ErrorField;

            // The inventories are rebuilt so that the copy's item dictionary is separate from the
            // source's.
            Inventories = new MayhemStoreUserInventories( copy.Inventories );
        }
    }

    public class HTTPMayhemPurchaseData : HTTPGameData
    {
        public MayhemPurchaseData Data = new MayhemPurchaseData();
    }
}
