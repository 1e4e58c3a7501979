/**
 * This file defines the public errors for having subscription,
 * unsubscribe to channels, publish messages to channel.
 */
public class NimbleBridge_MessagingError
{
    /* Common for all messaging errors. */
    public const string ERROR_DOMAIN = "MessagingError";

    /* Detail error codes. */
    public enum Code
    {
        /// <summary>
        /// Codes start at 100 and go up by one; each value should stay fixed because it is matched
        /// against codes reported in the ERROR_DOMAIN domain.
        /// </summary>
        IDENTITY_SERVICE_NOT_READY = 100,
        ENVIRONMENT_SERVICE_NOT_READY = 101,
        ENVIRONMENT_CONFIGURATION_MISSING = 102,
        INVALID_CONNECT_REQUEST = 103,
        MESSAGING_SERVICE_NOT_CONNECTED = 104,
        INVALID_SEND_MESSAGE_DATA = 105,
        INVALID_MUTE_USER_TARGET = 106,
        SOCKET_CONNECTION_ERROR = 107,
        SOCKET_REQUEST_TIMEOUT = 108,
        INVALID_SOCKET_SERVER_RESPONSE = 109,
        SOCKET_SERVER_REQUEST_FAILURE = 110,
        UNEXPECTED_MUTE_USER_SERVER_ERROR = 111,
        UNAUTHORIZED_MUTE_USER_REQUEST = 112,
        PRESENCE_UPDATE_ERROR = 113,
        PRESENCE_SUBSCRIBE_ERROR = 114,
        UNSUPPORTED_OPERATION_FOR_CHANNEL_TYPE = 115,
    };
}
