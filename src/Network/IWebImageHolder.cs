/*
 * Receivers of downloaded textures; the feedback variant is also told about failed or cancelled
 * requests.
 */
using UnityEngine;


namespace Network
{
	public interface IWebImageHolder
	{
		void TextureUpdated(Texture2D texture);
	};

	public interface IWebImageHolderWithFeedback : IWebImageHolder
	{
		void OnRequestFailed();
		void OnRequestCancelled();
	};
}
