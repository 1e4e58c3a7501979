using cyteria.bellevo.framework;
using System.Collections.Generic;
using Elements;

namespace Engine
{
    /// <summary>
    /// Run at end of match to perform any final adjustments to player score
    /// </summary>
	public class LocalFinalScoreCalculator : IFinalScoreCalculator
	{
		public LocalFinalScoreCalculator()
		{
		}
        /// <summary>
        /// Called when close match / quit 
        /// We check below if the player has empty rack, and then gives the sum of the leftover letters to him as a bonus
        /// </summary>
		public void CalculateFinalScore()
		{		
			// Scores change only in default match setup, but GameEndUpdateCompleted is posted in
			// every mode.
			EngineAPI eAPI = Singleton<EngineAPI>.Instance;
			if(eAPI.MatchSetupMode == Utils.MatchSetupMode.defaultMatchSetup)
			{
				List<int> deltaScore = new List<int>();
				int idxOfWinner = -1;
				int scoreOfWinner = 0;
				int playerCount = eAPI.PlayerCount;
				for(int j = 0; j < playerCount; j++)
				{
					IRackProxy rack = eAPI.GetPlayerByIndex(j).RackAsProxy;
					// Each player loses the points left in their rack, and the total of all racks
					// is kept as the bonus.
					int rackScore = rack.Points;
					int deltaS = -rackScore;
					scoreOfWinner += rackScore;
					if(rackScore == 0)
					{
						// If more than one rack is empty, only the last one found gets the bonus.
						idxOfWinner = j;
					}
					deltaScore.Add(deltaS);
				}
				if(idxOfWinner != -1)
				{
					// The player with the empty rack gets the total of all racks, replacing the 0
					// penalty. Example: racks of 0, 5 and 3 points give +8, -5 and -3.
					deltaScore[idxOfWinner] = scoreOfWinner;
				}
				for(int j = 0; j < playerCount; j++)
				{
					eAPI.UpdatePlayerScoreWithModifier(j, deltaScore[j]);
				}
			}	
					
			Singleton<EngineSignals>.Instance.GameEndUpdateCompleted.Post();
		}

	}
}
