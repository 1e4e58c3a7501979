namespace cyteria.bellevo.framework
{
	/// <summary>
	/// IGameStateManager Interface has one variable, <c>CurrentState</c> and one function, <c>SetState()</c>.
	/// Add to Child's interface class for Switching GameTitle's State.
	/// </summary>
	public interface IGameStateManager
	{
		/// <summary>
		/// CurrentState (read only variable)
		/// - Can check a current state.
		/// </summary>
		GameState CurrentState { get; }

		/// <summary>
		/// SetState(NewState)
		/// - Method to change ChildClass's state.
		/// - Input a new state as parameter.
		/// </summary>
		/// <param name="newState">New state.</param>
		void SetState(GameState newState);
	}
}
