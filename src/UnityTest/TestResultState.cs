namespace UnityTest
{
	/// <summary>
	/// Outcome of a test run
	/// </summary>
	public enum TestResultState : byte
	{
		/// <summary>
		/// Inconclusive is 0, so a freshly default-initialized result reads as Inconclusive until
		/// it is set.
		/// </summary>
		Inconclusive = 0,
		NotRunnable = 1,
		Skipped = 2,
		Ignored = 3,
		Success = 4,
		Failure = 5,
		Error = 6,
		Cancelled = 7,
	}
}
