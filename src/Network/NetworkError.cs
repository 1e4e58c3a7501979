/*
 * Network error kinds with implicit values. errorUnknow is 0, so a default NetworkError means
 * unknown, not errorNone, which is 1. Reordering the members shifts every value.
 */
namespace Network
{
    public enum NetworkError
    {
	    errorUnknow,
        errorNone,
        errorMayhemMatchCreationLimitReached,
        errorMayhemTokenInvalid,
        errorMayhemServiceUnavailable,
        errorMayhemNoSuchResource,
        errorMayhemSocialAuthTokenExpired,
		errorMayhemProtocolMismatch,
        errorMayhemNoSuchMatchID,
        errorMayhemMatchesAwaitingCountLimitExceeded,
        errorMayhemApiUrlFormatInvalid,
    }
}
