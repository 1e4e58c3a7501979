namespace Elements
{
	/// <summary>
	/// Proxy interface to access tile/position data from the element views.
	/// </summary>
	public interface IPlayDataProxy
	{
		/// <summary>
		/// Column and Row are board coordinates of the tile with TileId.
		/// </summary>
		int TileId { get; }
		int Column { get; }
		int Row { get; }
		char Letter { get; }
	}
}
