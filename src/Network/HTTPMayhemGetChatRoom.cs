/*
 * Holds a chat room as a list of entries, plus an HTTPGameData wrapper, with a copy constructor
 * that clones every entry.
 */
using System.Collections.Generic;

namespace Network
{
    public class MayhemChatRoomData
    {
        public List<MayhemChatEntryData> ChatEntries { get; private set; }

        public MayhemChatRoomData()
        {
            ChatEntries = new List<MayhemChatEntryData>();
        }

        public MayhemChatRoomData(MayhemChatRoomData copy)
        {
            ChatEntries = new List<MayhemChatEntryData>();

            // Each entry goes through MayhemChatEntryData's copy constructor, so that
            // constructor's requirement of a non-null RealLocalDate applies to every entry.
            copy.ChatEntries.ForEach((entry) => ChatEntries.Add(new MayhemChatEntryData(entry)));
        }
    }

    public class HTTPMayhemChatRoomData : HTTPGameData
    {
        public MayhemChatRoomData ChatRoom = new MayhemChatRoomData();
    }
}
