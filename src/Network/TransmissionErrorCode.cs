/*
 * Transport result codes with explicit values, so their numbers stay fixed if the members are
 * reordered.
 */
namespace Network
{
	public enum TransmissionErrorCode
	{
		CODE_NO_ERROR = 0,
		CODE_ERROR_GENERIC = 1,
		CODE_ERROR_TIMEOUT = 2,
		CODE_ERROR_IGNORABLE = 3

	}
}
