/*
 * Holds a receipt check result, with cash and error code, type and field, and an HTTPGameData
 * wrapper that carries an array of these results.
 */
namespace Network
{
    public class MayhemReceiptVerificationData
    {
        public int ScrabbleCash;
        public int ErrorCode;
        public string ErrorType = string.Empty;
        public string ErrorField = string.Empty;



        public MayhemReceiptVerificationData()
        {

        }

        public MayhemReceiptVerificationData(MayhemReceiptVerificationData copy)
        {
            ScrabbleCash = copy.ScrabbleCash;
            ErrorCode = copy.ErrorCode;
            ErrorType = copy.ErrorType;
            ErrorField = copy.ErrorField;
        }
    }

    public class HTTPMayhemReceiptVerificationData : HTTPGameData
    {
        /// <summary>
        /// Has no initializer, so it stays null until an array is assigned.
        /// </summary>
        public MayhemReceiptVerificationData[] Data;
    }
}
