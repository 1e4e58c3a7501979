/*
 * Contract for checking a move against the given rules.
 */
namespace Engine
{
	public interface IMoveValidator
	{
		void ValidateMove(Move move, Rules rules);
	}
}
