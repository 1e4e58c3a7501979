/*
 * Login outcome codes; ErrorNone is 0, so a default-initialized value means no error.
 */
namespace Network
{
	public enum MayhemLoginErrorCode
	{
		ErrorNone,
		ErrorUnknow,
		NoNetwork,
		UserEmpty,
		UserIdEmpty,
	}
}
