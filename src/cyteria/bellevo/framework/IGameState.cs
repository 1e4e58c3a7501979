namespace cyteria.bellevo.framework
{
	/// <summary>
	/// Interface class for GameState.
	/// when extends it, child class can implement OnCreate() and OnDestroy() methods.
	/// The implemented methods is executed automatically when SetState is executed in <c>IGameStateManager</c>
	/// </summary>
	public interface IGameState
	{
		/// <summary>
		/// OnCreate() -> Implementation Method
		/// </summary>
		void OnCreate();

		/// <summary>
		/// OnDestroy() -> Implementation Method
		/// - Only call once at same time when<c>OnCreate</c> is called.
		/// </summary>
		void OnDestroy();
	}
}
