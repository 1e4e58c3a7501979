using cyteria.bellevo.framework;

namespace Engine
{
	/// <summary>
	/// Validation FSM
	/// Runs one move through pre-validation, tile placement and full move validation. Each step is
	/// started by the signal the previous step posted; success or any error ends the validation.
	/// </summary>
	public class ValidationFSM : StateMachine
	{
		private IDataProvider _dataProvider;

		private State _prevalidating;
		private State _validatingTiles;
		private State _validatingMove;

		public IDataProvider DataProvider
		{
			get { return _dataProvider; }
			set { _dataProvider = value; }
		}

		public bool IsPrevalidating()
		{
			return IsRunning && CurrentState == _prevalidating;
		}

		public bool IsValidatingTiles()
		{
			return IsRunning && CurrentState == _validatingTiles;
		}

		public bool IsValidatingMove()
		{
			return IsRunning && CurrentState == _validatingMove;
		}

		public override void Init()
		{
			SetName("ValidationFSM");

			State idle = AddState().SetName("idle");
			_prevalidating = AddState(PrevalidatingEnter).SetName("prevalidating");
			_validatingTiles = AddState(ValidatingTilesEnter).SetName("validatingTiles");
			_validatingMove = AddState(ValidatingMoveEnter).SetName("validatingMove");
			State end = AddState(EndEnter).SetName("end");

			InitilalState = idle;

			EngineSignals signals = Singleton<EngineSignals>.Instance;

			AddTransition(idle, _prevalidating, signals.StartPremoveValidation);

			// A play has its tiles checked first; pass, exchange and resign go straight to the move check.
			AddTransition(_prevalidating, _validatingTiles, signals.MustValidateTiles);
			AddTransition(_prevalidating, _validatingMove, signals.MoveValid);
			AddTransition(_validatingTiles, _validatingMove, signals.TilesValid);
			AddTransition(_validatingMove, end, signals.MoveValid);

			State[] validating = { _prevalidating, _validatingTiles, _validatingMove };
			foreach (State state in validating)
			{
				AddTransition(state, end, signals.GeneralValidationError);
				AddTransition(state, end, signals.NotEnoughTilesInBagToExchange);
				AddTransition(state, end, signals.MoveTypeInvalid);
				AddTransition(state, end, signals.UnexpectedValidationError);
				AddTransition(state, end, signals.ValidationCancelledByUser);
				AddTransition<Move>(state, end, signals.ValidationAbortedOnRequestFailed);
			}
		}

		private void PrevalidatingEnter()
		{
			_dataProvider.Validator.PreValidateMove(_dataProvider.Move);
		}

		private void ValidatingTilesEnter()
		{
			_dataProvider.Validator.ValidateTiles(_dataProvider.Move);
		}

		private void ValidatingMoveEnter()
		{
			_dataProvider.Validator.ValidateMove(_dataProvider.Move);
		}

		private void EndEnter()
		{
			// Posted, not sent: ExecuteMove is posted right after MoveValid and must run before
			// the match clears its current move on ValidationEnded.
			Singleton<EngineSignals>.Instance.ValidationEnded.Post();
		}
	}
}
