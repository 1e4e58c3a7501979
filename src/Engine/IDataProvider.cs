/*
 * Gives the engine the current game's move, validator, settings, match data and players. It also
 * covers advancing the turn, refilling racks, recording how the game ended, and computing final
 * scores.
 */
using Utils;

namespace Engine
{
	public interface IDataProvider
	{
		#region game data access
		
		Move Move { get; set; }
		Validator Validator { get; set; }
		void SetSettings(Settings value);
		
		bool IsDuplicateMode { get; }
		bool IsTeacherEnabled { get; }
		MatchMode MatchMode{ get; }
		void SetMatchData(MatchData value);
		
		#endregion
		
		#region player management operations

		string CurrentPlayerId { get; }
		int CurrentPlayerIndex{ get; }
		Player GetPlayer(string playerId);
		int PlayerCount { get; }
		
		void IncreaseCurrentPlayer();
		void RefillRackFromBag(string playerId);
		void RefillAllRacks();

        void SetGameCompleted(EndGameCondition completedCondition);
        EndGameCondition GetEndGameCondition();
        void CalculateFinalScore();

		#endregion
	}
}
