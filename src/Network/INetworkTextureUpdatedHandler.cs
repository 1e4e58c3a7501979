/*
 * Generic callback that fires when the texture stored under an identifier of type T changes.
 */
using UnityEngine;

namespace Network
{
	internal interface INetworkTextureUpdatedHandler<T>
	{
		void OnTextureUpdated(T id, Texture2D texture);
	}
}
