public class NimbleBridge_Friends2Error
{
	/// <summary>
	/// This is the error domain string for errors carrying the codes below.
	/// </summary>
	public const string ERROR_DOMAIN = "Friends2Error";

	/// <summary>
	/// The numeric values are fixed and start at 100. They must match the values produced on the
	/// native side.
	/// </summary>
	public enum Code
	{
		// Happen if the /friends/2 service is unreachable
		// for more than 5 seconds after login:
		NETWORK_SERVICE_NOT_READY = 100,

		// Error reported by IdentityService:
		IDENTITY_SERVICE_NOT_READY = 101,

		// Happen if the EnvironmentService module cannot be reached:
		ENVIRONMENT_SERVICE_NOT_READY = 102,

		// Happen if the environment variable defining the URL of the service cannot be found:
		ENVIRONMENT_CONFIGURATION_MISSING = 103,

		// Catch-all for HTTP errors. It is thus possible to have one of the NetworkError codes also:
		HTTP_ERROR = 104,

		// Class behavior or server response prevented from continuing and doing anything meaningful:
		UNEXPECTED_SERVER_RESPONSE_STRUCTURE = 105,

		// Some messages returned by the server do not pass through JSON parsers like JSON.NET (this error
		// confusingly creates a 200 OK).
		JSON_PARSE_ERROR = 106,

		// Happen when the API contract is not respected:
		SERVER_RESPONDED_WITH_ERROR = 107
	}
}
