/*
 * Declares what an AI player must provide: setup and shutdown, word searches, board and rack
 * updates, and a thinking state that can be reset or ended early.
 */
using System.Collections.Generic;
using Elements;

namespace AI
{
	public interface IAIBase
	{
		void Init();
		void Shutdown();

		void FindTeacherWord();
		void FindBestWord(); 
		void FindCheatBestWord(int bestScoreLimit);  
		void FindAIMove();
		void PreComputeBestWord();

		bool IsThinking { get; }

		void UpdateCrossChecks(List<PlayData> playedData);
		void UpdateRack();
		void UpdateStrengthMeter(List<PlayData> lastMove);

		void ResetThinkingFlow();
		void ForceEndThinking();//makes AI stop thinking (if it's the case)

		bool HasFoundBestWord { get; }
		int BestWordFoundScore { get; }
		
		void SetDictionary(Dictionary.Dictionary dictionary);
		
		void SetLevelInfo(LevelInfo info);
	}
	
	public enum PlayerAIDictType 
	{ 
		Common=0, 
		Exotic=1, 
		/// <summary>
		/// Count is 2, the number of dictionary kinds before it.
		/// </summary>
		Count=2 
	} 
}
