/// <summary>
/// Kinds of Aruba service event; Undefined is zero, the default value.
/// </summary>
public enum NimbleBridge_ArubaEventType
{
    Undefined,
    LoadComplete,
    ShowComplete,
    MessageDismissed,
    TrackComplete,
    MessageReady,
    MultipleMessages,
    StoreShowBegin,
    StoreShowComplete,
    Error,
};
