using UnityEngine;

namespace cyteria.bellevo.framework
{
	/// <summary>
	/// used to construct/load things that we don't want to load until we need them
	/// (as opposed to every time we launch the app)
	/// </summary>
	public interface IInitializable
	{
		/// <summary>
		/// used to load things on demand vs at startup. See LocStringDatabase and ImageCache
		/// </summary>
		void Initialize(InstanceInitializedCallback initializedCallback = null);
	}
}
