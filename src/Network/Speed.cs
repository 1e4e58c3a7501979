namespace Network
{
	/// <summary>
	/// Timer speeds follow the untimed ones; appending keeps existing values stable.
	/// </summary>
	public enum Speed
	{
		speedSlow,
		speedMedium,
		speedFast,
		speedTurbo,
		speedTimerFast,
		speedTimerFaster,
		speedTimerFastest,

		/// <summary>
		/// The first timed speed; every speed from here on is a timed one.
		/// </summary>
		speedBeginningOfTimeModes = speedTimerFast
	};
}
