/*
 * Gives one entry point to the three validation stages of a match: pre-validation, tile placement
 * through TilesValidator, and full move validation by the supplied IMoveValidator.
 */
using UnityEngine;

namespace Engine
{
	public class Validator : ILoggable
	{
		readonly PreValidator _preValidator;
		readonly TilesValidator _tilesValidator;
		readonly IMoveValidator _moveValidator;
		readonly Rules _rules;

		public Validator(IMoveValidator moveValidator, Match match)
		{
			_preValidator = new PreValidator(match);
			// The tile validator and the move validator share the same Rules instance from the
			// match.
			_tilesValidator = new TilesValidator(match.Rules);
			_moveValidator = moveValidator;
			_rules = match.Rules;
		}

		public void PreValidateMove(Move move)
		{
			_preValidator.PreValidateMove(move);
		}
	
		public void ValidateTiles(Move move)
		{
			_tilesValidator.ValidateTiles(move);
		}

		public void ValidateMove(Move move)
		{
			if (this.IsLogEnabled() && _moveValidator == null)
			{
				this.LogError("Move Validator is null");
			}

			_moveValidator.ValidateMove(move, _rules);
		}
	}
}
