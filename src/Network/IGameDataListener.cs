/*
 * Receives the outcome of a game-data request: its data, a failure code, or cancellation.
 */
namespace Network
{
	public interface IGameDataListener
	{
		void OnRequestSucceed(RequestType requestType, Network.HTTPGameData gameData);
		void OnRequestFailed(RequestType requestType, TransmissionErrorCode code);
		void OnRequestCancelled(RequestType requestType);
	}
}
