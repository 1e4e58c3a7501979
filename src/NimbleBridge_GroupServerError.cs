using UnityEngine;

/// @brief Group server error HTTP code and error description
/// @ingroup GroupsBridge
public class NimbleBridge_GroupServerError
{
    /// @brief The domain of group server errors
    public const string ERROR_DOMAIN = "GroupServerError";
}
