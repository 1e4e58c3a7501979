/*
 * Callback pair reporting whether a user download succeeded, with a strange Signal passed on
 * failure.
 */
using strange.extensions.signal.impl;


namespace Network
{
	public interface IUserManagerListener
	{
		void OnUsersDownloadSuccess();
		void OnUsersDownloadFailure(Signal signal);
	};
}
