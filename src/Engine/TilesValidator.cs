/*
 * Turns the tile-placement verdict from Rules into engine signals. ValidateTiles asks Rules for
 * the first placement error of a move and maps each known ValidationError to its own signal on the
 * EngineSignals singleton. Any error also posts GeneralValidationError before the specific signal,
 * while a valid placement posts only TilesValid.
 */
using UnityEngine.Assertions;
using cyteria.bellevo.framework;

namespace Engine
{
	public class TilesValidator : ILoggable
	{
		readonly Rules _rules;

		public TilesValidator(Rules rules)
		{
			_rules = rules;
		}

		// ValidateTiles receives a play, validates it and posts
		// the respective signal with the play validation results.
		public virtual void ValidateTiles(Move move)
		{
			EngineSignals signals = Singleton<EngineSignals>.Instance;
			strange.extensions.signal.impl.Signal playValidationResult = null;

			// No board is passed, so Rules falls back to the current match board for every check.
			ValidationError validationError = _rules.GetTilePlacementError(move);
			switch (validationError)
			{
				case ValidationError.noError:
				{
					playValidationResult = signals.TilesValid;
					break;
				}
				case ValidationError.playingTilesMustBeOnSameAxis:
				{
					playValidationResult = signals.TilesMustBeOnSameAxis;
					break;
				}
				case ValidationError.playingTilesMustFormAWord:
				{
					playValidationResult = signals.TilesMustFormAWord;
					break;
				}
				case ValidationError.firstWordMustTouchCenter:
				{
					playValidationResult = signals.FirstWordMustTouchCenter;
					break;
				}
				case ValidationError.firstWordMustContainMoreThanOneLetter:
				{
					playValidationResult = signals.FirstWordMustContainMoreThanOneLetter;
					break;
				}
				case ValidationError.playingTilesMustTouchExistingTile:
				{
					playValidationResult = signals.TilesMustTouchExistingTile;
					break;
				}
				case ValidationError.playingTilesCountInvalid:
				{
					playValidationResult = signals.PlayingTilesCountInvalid;
					break;
				}
				case ValidationError.playingTilesOverlapExistingTile:
				{
					playValidationResult = signals.PlayingTilesOverlapExistingTile;
					break;
				}
				case ValidationError.playingTilesOverlapEachOther:
				{
					playValidationResult = signals.PlayingTilesOverlapEachOther;
					break;
				}
				// Values the switch does not list, such as moveTypeInvalid (returned when the move
				// is not a play), land here and post UnexpectedValidationError.
				default:
				{
					if(this.IsLogEnabled())
					{
						this.LogError("TilesValidator::ValidateTiles: Unexpected validationError value.");
					}
					playValidationResult = signals.UnexpectedValidationError;
					break;
				}
			}

			// Posting the general signal first means listeners see it before the specific one.
			if (validationError != ValidationError.noError)
			{
				signals.GeneralValidationError.Post();
			}

			playValidationResult.Post();
		}
	}
}
