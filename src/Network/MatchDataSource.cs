/*
 * Where match data came from: cached storage, a partial update or a full update.
 */
namespace Network
{
	public enum MatchDataSource
	{
		CachedStorage,
		PartlyUpdate,
		FullUpdate
	}
}
