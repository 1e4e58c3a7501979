/*
 * Contract for topping up one player's rack or all racks.
 */
namespace Engine
{
	public interface IRackFiller
	{
		int FillRack(string playerId, MatchData matchData);
		void FillAllRacks(int playerCount, MatchData matchData);
	}
}
