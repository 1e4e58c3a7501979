/**
Offline Client (LocalMoveValidator)... 

When using LocalMoveValidator, all validation signals are called on the same frame (only 1 frame is needed)

For instance:
Local Validation (when we know exactly what tile is where)
- If valid... MoveValid and ExecuteMove
- If a played word is not in the dictionary... GeneralValidationError and WordNotInDictionary
- If the move's type is unknown... MoveTypeInvalid
*/

using cyteria.bellevo.framework;
using System.Collections.Generic;
using Elements;

namespace Engine
{
    ///<summary>
    /// Inherits from interface IMoveValidator
    /// </summary>
	public class LocalMoveValidator : IMoveValidator, ILoggable
	{
		public LocalMoveValidator()
		{
		}
		
		public void ValidateMove(Move move, Rules rules)
		{				
			EngineSignals engineSignals = Singleton<EngineSignals>.Instance;
			// Every branch posts its signals at once in the same frame; no move ends up with both
			// success and error signals.
			switch(move.Type)
			{
			    case MoveType.firstType:
			    case MoveType.exchange:
			    case MoveType.forfeit:
			    case MoveType.nudge:
			    engineSignals.MoveValid.Post();
			    engineSignals.ExecuteMove.Post();
			    break;
			    case MoveType.play:				
				    List<ScrabbleWord> newWords = new List<ScrabbleWord>();
				    // The null third argument is passed as is to the rules when building the words
				    // the play forms.
				    rules.CreateWordsFromPlayMove(newWords, move, null);
				    List<ScrabbleWord> invalidWord = new List<ScrabbleWord>();
				    rules.GetInvalidWords(ref invalidWord, newWords);
				    // Posting the invalid list lets the interface mark each word that failed.
				    if(invalidWord.Count == 0)
				    {
					    engineSignals.MoveValid.Post();
					    engineSignals.ExecuteMove.Post();
				    }
				    else
				    {
					    engineSignals.GeneralValidationError.Post();
					    engineSignals.WordNotInDictionary.Post(invalidWord);
				    }
				    break;
				default:
				    if(this.IsLogEnabled())
				    {
				        this.LogError("LocalMoveValidator::ValidateMove: The move's type is invalid.");
				    }
				    engineSignals.MoveTypeInvalid.Post();
				    break;
			}
		}
	}
}
