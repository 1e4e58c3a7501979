using System;
using Elements;

namespace Engine
{
	/// <summary>
	/// Any use raises a compiler warning pointing callers to Player.
	/// </summary>
	[Obsolete("Use Player interface instead")]
	public interface IPlayerProxy
	{
		bool HasForfeited { get; }
		
		PlayerType PlayerType { get; }
		
		string PlayerId { get; }
		
		// Use this method with caution -
        // Never add or remove any tile returned by this
		// method - use RackController for that.
		IRackProxy RackAsProxy { get; }
		
		bool IsRemote { get; }
		bool IsLocal { get; }
		bool IsAI { get; }
	}
}
