using System.Collections.Generic;

namespace Elements
{
	/// <summary>
	/// Proxy interface to access word/tile data from the element views.
	/// </summary>
	public interface IScrabbleWordProxy
	{
		List<IPlayDataProxy> PlayData { get; }
		int WordLength { get; }
		int WordPoints { get; }
	}

}
