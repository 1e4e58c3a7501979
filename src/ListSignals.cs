using cyteria.bellevo.framework;
using strange.extensions.signal.impl;
using Network;

/// <summary>
/// Signals of the match chat (the in-game message list), shared by the chat room and the chat
/// dialog.
/// </summary>
public class ListSignals : Singleton<ListSignals>
{
    /// <summary>
    /// A new chat entry arrived in the current match's room.
    /// </summary>
    public readonly Signal<MayhemChatEntryData> ChatMessageSignal = new Signal<MayhemChatEntryData>();

    /// <summary>
    /// The whole chat room finished downloading.
    /// </summary>
    public readonly Signal ChatRoomDownloaded = new Signal();

    /// <summary>
    /// Count of unread chat messages changed.
    /// </summary>
    public readonly Signal<int> NewChatMessageCountUpdated = new Signal<int>();

    /// <summary>
    /// Chat was muted (true) or unmuted (false).
    /// </summary>
    public readonly Signal<bool> MuteStatusChanged = new Signal<bool>();
}
