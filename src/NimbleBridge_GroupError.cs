using UnityEngine;

/// @brief Describes a native groups error
/// @ingroup GroupsBridge
public class NimbleBridge_GroupError
{
    /// @brief The domain of native groups errors
    public const string ERROR_DOMAIN = "GroupError";

    /// @brief Error codes which may occur when using the native groups library
    public enum Code
    {
        /// <summary>
        /// Codes start at 100 and are fixed explicitly, so members may be reordered without
        /// changing their values.
        /// </summary>
        OBSOLETE_GROUP = 100,       ///< The group id contained in the request is obsolete, use the new group id.
        NETWORK_SERVICE_NOT_READY = 101,
        IDENTITY_SERVICE_NOT_READY = 102,
        ENVIRONMENT_SERVICE_NOT_READY = 103,
        ENVIRONMENT_CONFIGURATION_MISSING = 104,
        UNEXPECTED_SERVER_RESPONSE_STRUCTURE = 105,
        JSON_PARSE_ERROR = 106,
        ROLE_DOESNT_EXIST = 107,
        GROUP_DOESNT_EXIST = 108,
    }
}
