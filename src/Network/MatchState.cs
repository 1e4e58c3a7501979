/*
 * Match states with implicit values: stateAwaitingUsers is 0 and stateInitializing is 5.
 */
namespace Network
{
	public enum MatchState
	{
		stateAwaitingUsers,
		stateActive,
		stateComplete,
		stateArchive,
		stateInactive,
		stateInitializing
	}
}
