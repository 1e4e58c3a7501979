namespace cyteria.bellevo.framework
{
	/// <summary>
	/// Provide generic display operation and can be used in many special game title.
	/// </summary>
	public interface IDisplayManager
	{
		/// <summary>
		/// current width
		/// </summary>
		int Width { get; }

		/// <summary>
		/// current height
		/// </summary>
		int Height { get; }

		/// <summary>
		/// current orientation
		/// </summary>
		bool IsPortrait { get; }

		/// <summary>
		/// current orientation
		/// </summary>
		bool IsLandscape { get; }
	}
}
