/*
 * Turns a finished WWW reply into game data: the reply's bytes when built for binary content,
 * otherwise the answer string, with the URL kept in both cases.
 */
using UnityEngine;

namespace Network
{
public class WebClientHTTPGameDataFactory : IHTTPGameDataFactory
{
	public WebClientHTTPGameDataFactory(bool waitingBinaryContent)
	{
		this.WaitingBinaryContent = waitingBinaryContent;
	}

	public bool WaitingBinaryContent { get; private set; }

	public HTTPGameData CreateGameData(RequestType type, string answerString, bool hasErrorAnswerInJSON, WWW client)
	{
		if (this.WaitingBinaryContent)
		{
			return new HTTPWebRequestBinaryData
			{
				rawData = client.bytes,
				url = client.url
			};
		}
		return new HTTPWebRequestData
		{
			rawData = answerString,
			url = client.url
		};
	}
}
}
