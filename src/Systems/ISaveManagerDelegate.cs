/*
 * Delegate contract exposing one read-only flag, CanSave, that says whether saving may proceed.
 */
namespace Systems
{
	public interface ISaveManagerDelegate
	{
		bool CanSave { get; }
	}
}
