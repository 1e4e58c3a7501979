namespace Elements
{
	/// <summary>
	/// Proxy interface to access tile data from the visual objects.
	/// </summary>
	public interface ITileProxy
	{
		char Letter { get; }
		int Value { get; }
		bool IsJoker { get; }
		
		int Id { get; }
	}

}
