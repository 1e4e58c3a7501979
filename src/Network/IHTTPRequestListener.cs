/*
 * Callbacks a request owner gets: success, failure with a transmission code, cancellation, and a
 * retry decision. Raw response text arrives by ref, so an implementation can replace it before
 * later use.
 */
using UnityEngine;

namespace Network
{
	public interface IHTTPRequestListener
	{
		void OnRequestSucceed(RequestType requestType);
		void OnRequestFailed(RequestType requestType, TransmissionErrorCode code);
		void OnRequestCancelled(RequestType requestType);
		void OnDataReceived(RequestType request, WWW client, ref string text, uint requestId, bool hasErrorAnswerInJSON);
		bool IsRetryNeeded(IRequest request, RequestType requestType);
		void OnRestart();
	}
}
