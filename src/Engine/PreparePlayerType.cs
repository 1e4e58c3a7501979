/*
 * Extension methods on PlayerType: IsAI picks out the five AI levels, and Serialize and
 * Deserialize convert between the stored integer and the enum.
 */
namespace Engine
{

	public static class PreparePlayerType {
		public static bool IsAI(this PlayerType playerType) {
			switch (playerType) {
				case PlayerType.playerTypeAIStart: 
				case PlayerType.playerTypeAImedium: 
				case PlayerType.playerTypeAIskilled: 
				case PlayerType.playerTypeAIadvanced: 
				case PlayerType.playerTypeAIExpert:
					return true;
				default:
					return false;
			}
		}
		
		/// <summary>
		/// Values at or above meDifficultyStart are raised by one, reversing the lowering Serialize
		/// applies above meDifficultyStart; an input equal to meDifficulty10 returns
		/// playerTypeAIskilled instead.
		/// </summary>
		public static PlayerType Deserialize(this PlayerType playerType) {
			if (playerType == PlayerType.meDifficulty10) {
				return PlayerType.playerTypeAIskilled;
			}
			if (playerType >= PlayerType.meDifficultyStart) {
				playerType += 1;
			}
			switch(playerType) {
				case PlayerType.playerTypeAIStart: return PlayerType.playerTypeAIStart;
				case PlayerType.playerTypeAIExpert: return PlayerType.playerTypeAIExpert;
				case PlayerType.meDifficultyStart: return PlayerType.meDifficultyStart; 
				case PlayerType.meDifficulty10: return PlayerType.meDifficulty10; 
				default: return playerType;
			}
		}

		/// <summary>
		/// playerTypeAIskilled is written as 17 and types above meDifficultyStart are lowered by
		/// one; all others keep their enum value.
		/// </summary>
		public static int Serialize(this PlayerType playerType) {
			if (playerType == PlayerType.playerTypeAIskilled) {
				return 17;
			}
			if (playerType > PlayerType.meDifficultyStart) {
				return (int)playerType - 1;
			}
			return (int)playerType;
		}
	}

}
