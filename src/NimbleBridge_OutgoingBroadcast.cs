/// <summary>
/// A plain value pair of group id and payload. It does no checking, so nulls are kept as given.
/// </summary>
public struct NimbleBridge_OutgoingBroadcast
{
    /// <summary>
    /// The id of the group to send to.
    /// </summary>
    public string groupId;

    /// <summary>
    /// The message payload.
    /// </summary>
    public string messageContent;

    public NimbleBridge_OutgoingBroadcast(string groupId, string messageContent)
    {
        this.groupId = groupId;
        this.messageContent = messageContent;
    }
}
