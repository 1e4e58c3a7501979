/*
 * Forwards a texture update to its handler along with the id it was created with.
 */
using UnityEngine;

namespace Network
{
	internal class NetworkSpriteListener<T> : IWebImageHolder
	{
		private INetworkTextureUpdatedHandler<T> _parent;

		private T _id;

		public NetworkSpriteListener(INetworkTextureUpdatedHandler<T> parent, T id)
		{
			_parent = parent;
			_id = id;
		}

		public void TextureUpdated(Texture2D texture)
		{
			_parent.OnTextureUpdated(_id, texture);
		}
	}
}
