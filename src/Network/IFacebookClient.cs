using Utils;

namespace Network
{
	/// <summary>
	/// Interface that defines a facebook wrapper.
	/// </summary>
	public interface IFacebookClient
	{
		User LoggedUser { get; }
		
		bool IsLoggingIn { get; }
		bool IsLoggedIn { get; }
	}
}
