/*
 * Bridges an HTTP request to an image listener. The texture is captured when data arrives, a
 * missing texture asks for a retry, and a restart clears it. Success, failure and cancellation are
 * passed on with the WebImage given at construction.
 */
using UnityEngine;

namespace Network
{
public class WebImageRequestWrapper : IHTTPRequestListener, ILoggable
{
	public WebImageRequestWrapper(IImageRequestListener listener, WebImage image)
	{
		this._context = image;
		this._imageListener = listener;
	}

	public void OnDataReceived(RequestType request, WWW client, ref string text, uint requestId, bool hasErrorAnswerInJSON)
	{
		this._texture = client.texture;
	}

	public bool IsRetryNeeded(IRequest request, RequestType requestType)
	{
		return this._texture == null;
	}

	public void OnRequestSucceed(RequestType requestType)
	{
		this._imageListener.OnAnswerReceived(this._texture, this._context);
	}

	public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
	{
		this._imageListener.OnRequestFailed(this._context);
	}

	public void OnRequestCancelled(RequestType requestType)
	{
		this._imageListener.OnRequestCancelled(this._context);
	}

	public void OnRestart()
	{
		this._texture = null;
	}

	private Texture2D _texture;

	private IImageRequestListener _imageListener;

	private WebImage _context;
}
}
