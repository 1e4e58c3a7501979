/*
 * Adapts HTTP request listener callbacks to an IGameDataListener. The response text is turned into
 * an HTTPGameData by the factory and kept; that object then feeds the client's retry decision and
 * is passed on when the request succeeds. Failure and cancellation forward only the request type
 * and error code. OnRestart drops the kept data, so a restarted request starts again from null.
 */
using UnityEngine;
using cyteria;
namespace Network {
	public class GameDataRequestWrapper : IHTTPRequestListener
	{
		private HTTPGameData _gameData;
		private IGameDataListener _gameDataListener;
		private IHTTPGameDataFactory _gameDataFactory;
		private ClientRequestBuilder _client;
		
		public GameDataRequestWrapper (ClientRequestBuilder client, IGameDataListener listener, IHTTPGameDataFactory readFactory)
		{
			_client = client;
			_gameDataListener = listener;
			_gameDataFactory = readFactory;
			_gameData = null;
		}

		public void OnDataReceived (RequestType request, UnityEngine.WWW client, ref string text, uint requestId, bool hasErrorAnswerInJSON)
		{
			// Overwrites any earlier result; IsRetryNeeded and OnRequestSucceed read this field
			// afterwards, and they see null if no data arrived since construction or the last
			// restart.
			_gameData = _gameDataFactory.CreateGameData (request, text, hasErrorAnswerInJSON, client);
		}
		
		public bool IsRetryNeeded (IRequest request, RequestType requestType)
		{
			return _client.IsRequestRetryNeeded (request, requestType, _gameData);
		}
		
		public void OnRequestSucceed (RequestType requestType)
		{
			_gameDataListener.OnRequestSucceed (requestType, _gameData);
		}
		
		public void OnRequestFailed (RequestType requestType, TransmissionErrorCode code)
		{
			_gameDataListener.OnRequestFailed (requestType, code);
		}
		
		public void OnRequestCancelled (RequestType requestType)
		{
			_gameDataListener.OnRequestCancelled (requestType);
		}
			#region implemented abstract members of IHTTPRequestListener
		public void OnRestart ()
		{
			_gameData = null;
		}		
		#endregion
	}
}
