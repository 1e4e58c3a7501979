/*
 * Contract for filling an HTTPHeaders object from the request type, session and HTTP method.
 */
using UnityEngine;

namespace Network
{
	public interface IHTTPHeadersBuilder
	{
		void Build(HTTPHeaders headers, RequestType requestType, NetworkSession session, HTTPMethod httpMethod);
	}
}
