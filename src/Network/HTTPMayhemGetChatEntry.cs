/*
 * Holds one chat message with its sender, id and timestamps, plus an HTTPGameData wrapper that
 * carries a single entry.
 */
namespace Network
{
    public class MayhemChatEntryData
    {
        public long Date;
        public string RealLocalDate;
        public int ChatEntryID;
        public string UserId = string.Empty;
        public string Message = string.Empty;

        public MayhemChatEntryData()
        {

        }

        /// <summary>
        /// RealLocalDate starts as null, and string.Copy throws on null, so copying an entry whose
        /// RealLocalDate was never set fails.
        /// </summary>
        public MayhemChatEntryData(MayhemChatEntryData copy)
        {
            Date = copy.Date;
            UserId = string.Copy(copy.UserId);
            Message = string.Copy(copy.Message);
            ChatEntryID = copy.ChatEntryID;
            RealLocalDate = string.Copy(copy.RealLocalDate);
        }
    }

    public class HTTPMayhemChatEntryData : HTTPGameData
    {
        public MayhemChatEntryData ChatEntry = new MayhemChatEntryData();
    }
}
