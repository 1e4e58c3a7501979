/*
 * Maps a proposed move to the EngineSignals signal that decides what happens next: MoveValid, a
 * request to validate tiles, a not-enough-tiles reply or an invalid-type reply.
 */
using cyteria.bellevo.framework;
using strange.extensions.signal.impl;
using Utils;

namespace Engine
{

	public class PreValidator : ILoggable {
		private readonly Match _match;

		public PreValidator(Match match) {
			_match = match;
		}

		public virtual void PreValidateMove(Move move) {
			Signal signal = null;
			var signals = Singleton<EngineSignals>.Instance;
			switch(move.Type) {
				case MoveType.firstType:
					if (_match.Rules.CanPass)
						signal = signals.MoveValid;
					break;
				case MoveType.exchange:
					if (CanExchangeInME || _match.Rules.CanExchange)
						signal = signals.MoveValid;
					else
						signal = signals.NotEnoughTilesInBagToExchange;
					break;
				case MoveType.play:
					if (_match.Rules.CanPlay)
						signal = signals.MustValidateTiles;
					break;
				// Resign, nudge and a nudge that forces the forfeit are always accepted.
				case MoveType.forfeit:
				case MoveType.nudge:
				case MoveType.nudge_forfeit:
					signal = signals.MoveValid;
					break;
				default:
					if(this.IsLogEnabled())
						this.LogError("PreValidator::PreValidateMove: The move's type is invalid.");
					signal = signals.MoveTypeInvalid;
					break;
			}
			// Stays null when the rules forbid a pass or a play, and then nothing is posted.
			if(signal != null)
				signal.Post();
		}
		
		/// <summary>
		/// True only in master edition mode when the level info yields a non-empty BagContent value
		/// and the bag still holds tiles; it lets an exchange through even when Rules.CanExchange
		/// is false.
		/// </summary>
		private bool CanExchangeInME {
			get {
				if(_match.MatchMode == Utils.MatchMode.gameModeMasterEdition) {
					string bagContent = string.Empty;
					var levelInfo = _match.LevelInfo;
					if(levelInfo != null)
						levelInfo.GetParam("BagContent", ref bagContent);
					if(bagContent.Length > 0)
						return (_match.MatchData.Bag.Size > 0);
				}
				return false;
			}
		}
	}

}
