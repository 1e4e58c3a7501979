/*
 * Issues GET requests for web content and images, using common HTTP headers and a factory that
 * keeps replies as text or as raw bytes depending on the constructor flag.
 */
namespace Network
{
public class WebClient : ClientRequestBuilder
{
	public WebClient(bool waitingBinaryContent = false)
	{
		base.HeadersBuilder = new CommonHTTPHeadersBuilder();
		base.GameDataFactory = new WebClientHTTPGameDataFactory(waitingBinaryContent);
	}

	public void GETRequest(IGameDataListener listener, string url, RequestType requestType = RequestType.WEB_GENERIC)
	{
		HTTPDescription description = new HTTPDescription(url, HTTPMethod.METHOD_GET);
		base.CreateAndRegisterRequest(requestType, description, listener, null);
	}

	/// <summary>
	/// The request is built here rather than through CreateAndRegisterRequest so that the reply
	/// goes to a WebImageRequestWrapper, which returns the texture together with this WebImage.
	/// </summary>
	public void RequestImage(IImageRequestListener listener, string url, WebImage image)
	{
		HTTPDescription description = new HTTPDescription(url, HTTPMethod.METHOD_GET);
		base.AddHeaders(RequestType.WEB_GENERIC, description);
		HTTPRequest request = new HTTPRequest(RequestType.WEB_GENERIC, description, new WebImageRequestWrapper(listener, image), null);
		this.RegisterRequest(request, listener);
	}

	protected override void LogoutImpl()
	{
	}
}
}
