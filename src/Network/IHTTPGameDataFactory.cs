namespace Network
{
	/// <summary>
	/// Interface for multi part processor factory for game specific data information.
	/// Interface created for control inversion and testability.
	/// </summary>
	public interface IHTTPGameDataFactory
	{
		HTTPGameData CreateGameData(RequestType type, string answerString, bool hasErrorAnswerInJSON, UnityEngine.WWW client);
	}
}
