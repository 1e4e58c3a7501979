/// <summary>
/// Names the error domain for inbox failures and lists its codes, which run consecutively from 100
/// (service not ready) to 107.
/// </summary>
public class NimbleBridge_InboxError
{
    public const string ERROR_DOMAIN = "InboxError";

    public enum Code
    {
        INBOX_SERVICE_NOT_READY = 100,
        INBOX_SERVER_CONNECTION_ERROR = 101,
        INBOX_SERVER_ERROR = 102,
        INBOX_SERVER_UNAUTHORIZED = 103,
        INBOX_SERVER_MESSAGE_INVALID = 104,
        INBOX_SERVER_RATE_LIMIT_REACHED = 105,
        INBOX_MESSAGE_PARSE_ERROR = 106,
        NEXUS_PERSONA_FETCH_FAILURE = 107,
    }
}
