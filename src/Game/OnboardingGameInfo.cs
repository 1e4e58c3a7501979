namespace Game
{
	/// <summary>
	/// What the tutorial game has already shown, kept across tutorial games so a hint is not
	/// repeated.
	/// </summary>
	public class OnboardingGameInfo
	{
		public bool CrossAnimationWasShown { get; set; }

		public bool ExchangeWasShown { get; set; }
	}
}
