namespace Elements
{
	/// <summary>
	/// Proxy interface to access rack elements from the visual objects.
	/// </summary>
	public interface IRackProxy
	{
		int Size { get; }
		
		int Points { get; }
	
		/// <summary>
		/// Looks up by tile id; GetTileProxyAtPosition looks up by rack slot index, which is a
		/// different number.
		/// </summary>
		ITileProxy GetTileProxy(int tileId);
		
		ITileProxy GetTileProxyAtPosition(int rackIndex);
		bool IsTileInRack(int tileId);
	}
}
