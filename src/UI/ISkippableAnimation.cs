namespace UI
{
	/// <summary>
	/// Describes an animation that can be skipped to goto final state
	/// </summary>
	public interface ISkippableAnimation
	{
		/// <summary>
		/// Tells if the animation is going
		/// NB: it does not tell if there is an animation to be played: 
		/// (Can be true for one frame, or even less, hence the automated skipping that must be setup)
		/// </summary>
		bool IsAnimationGoing
		{
			// Getter only, so callers can test for a running animation and skip it, but cannot set
			// this state directly.
			get;
		}

		/// <summary>
		/// Skip the animation if there is any going
		/// Post condition: IsAnimationGoing must be false
		/// </summary>
		void SkipAnimation();
	}
}
