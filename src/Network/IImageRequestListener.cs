/*
 * Receives the outcome of a web image download: the texture with its source image, or a failure or
 * cancellation.
 */
using UnityEngine;


namespace Network
{
	public interface IImageRequestListener
	{
		void OnAnswerReceived(Texture2D answerTexture, WebImage downloadedWebImage);
		void OnRequestFailed(WebImage failedImage);
		void OnRequestCancelled(WebImage cancelledImage);
	}
}
