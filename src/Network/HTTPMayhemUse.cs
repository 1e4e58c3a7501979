/*
 * Holds the result of using an item: error details and the updated inventories, with an
 * HTTPGameData wrapper.
 */
namespace Network
{
    public class MayhemUseData
    {
        public int ErrorCode;
        public MayhemStoreUserInventories Inventories = new MayhemStoreUserInventories();
        public string ErrorType = string.Empty;
        public string ErrorField = string.Empty;

        public MayhemUseData()
        {
        }

        public MayhemUseData(MayhemUseData copy)
        {
            // Rebuilds the inventories, so the copy gets its own item dictionary instead of
            // sharing the source's.
            Inventories = new MayhemStoreUserInventories( copy.Inventories );
            ErrorCode = copy.ErrorCode;
            ErrorType = copy.ErrorType;
            ErrorField = copy.ErrorField;
        }
    }

    public class HTTPMayhemUseData : HTTPGameData
    {
        public MayhemUseData Data = new MayhemUseData();
    }
}
