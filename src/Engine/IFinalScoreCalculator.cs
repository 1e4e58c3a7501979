/*
 * Contract for the step that computes the final scores.
 */
namespace Engine
{
	public interface IFinalScoreCalculator 
	{
		void CalculateFinalScore();
	}
}
