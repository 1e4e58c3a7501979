/*
 * Nudge states; nudgeUnavailable is 0, so a default value means unavailable.
 */
namespace Network
{
	public enum NudgeStatus
	{
		nudgeUnavailable,
		nudgeNormal,
		nudgeForceForfeit
	};
}
