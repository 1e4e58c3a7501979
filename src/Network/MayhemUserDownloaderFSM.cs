/*
 * Init builds a chain of states that starts at the server-data download, and each signal moves it
 * one step along. The download step sends the request through the client with this object as its
 * listener, so the three IGameDataListener callbacks decide whether it moves on or fails. Leaving
 * that step cancels any request still open for this listener. Only that step can fail, and the
 * failed state hands _errorMessageSignal to the user manager.
 */
using cyteria.bellevo.framework;
using strange.extensions.signal.impl;

namespace Network
{
	/// <summary>
	/// Downloads the head batch of the user manager: first the users' server data by Mayhem id,
	/// then their social data, then reports success or failure back to the user manager. Started
	/// again for each batch.
	/// </summary>
	public class MayhemUserDownloaderFSM : StateMachine, IGameDataListener, ILoggable
	{
		private MayhemSocialClient _client;
		private UserManager _userManager;
		/// <summary>
		/// Error message signal handed to the batch's listener when the download fails.
		/// </summary>
		private Signal _errorMessageSignal;

		private Signal _mayhemUsersDownloadedSignal = new Signal();
		private Signal _socialUsersDownloadedSignal = new Signal();
		private Signal _failedSignal = new Signal();

		public MayhemUserDownloaderFSM(MayhemSocialClient client, UserManager userManager)
		{
			_client = client;
			_userManager = userManager;
		}

		public override void Init()
		{
			SetName("MayhemUserDownloaderFSM");

			State downloadMayhemUsers = AddState(DownloadMayhemUsersEnter, DownloadMayhemUsersExit);
			State downloadSocialUsers = AddState(DownloadSocialUsersEnter, null);
			State completed = AddState(CompletedEnter, null);
			State failed = AddState(FailedEnter, null);

			AddTransition(downloadMayhemUsers, downloadSocialUsers, _mayhemUsersDownloadedSignal);
			AddTransition(downloadMayhemUsers, failed, _failedSignal);
			// The social step has no path to failed, so once the server data is in, the batch
			// always ends as completed.
			AddTransition(downloadSocialUsers, completed, _socialUsersDownloadedSignal);

			InitilalState = downloadMayhemUsers;
		}

		private void DownloadMayhemUsersEnter()
		{
			// Cleared on each run so an earlier batch's error can't leak into this one; every
			// failure path sets it before posting _failedSignal.
			_errorMessageSignal = null;
			// Nothing is sent when every user of the batch is already loaded.
			if (!_client.DownloadMayhemUsersByMayhemID(this, _userManager.GetUsersToDownload()))
			{
				_mayhemUsersDownloadedSignal.Post();
			}
		}

		private void DownloadMayhemUsersExit()
		{
			_client.CancelRequests(this);
		}

		private void DownloadSocialUsersEnter()
		{
			_userManager.DownloadSocialUsers();
			// Posted right after the call returns, so the machine moves to completed at once.
			_socialUsersDownloadedSignal.Post();
		}

		private void CompletedEnter()
		{
			_userManager.UsersDownloadProcessCompleted();
		}

		private void FailedEnter()
		{
			_userManager.UsersDownloadProcessFailed(_errorMessageSignal);
		}

		#region IGameDataListener implementation
		public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
		{
			// Success needs both a response without error and a user list payload; anything else
			// fails with the default message for that error.
			NetworkError error = NetworkUtils.GetError(gameData);
			HTTPMayhemPostUserListData userListData = gameData as HTTPMayhemPostUserListData;
			if (error == NetworkError.errorNone && userListData != null)
			{
				_userManager.OnMayhemUserDownloaded(userListData.Users);
				_mayhemUsersDownloadedSignal.Post();
			}
			else
			{
				if (this.IsLogEnabled())
				{
					this.LogError("MayhemUserDownloaderFSM: user list error " + error);
				}
				_errorMessageSignal = NetworkUtils.GetDefaultErrorMsg(error);
				_failedSignal.Post();
			}
		}

		public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
		{
			if (this.IsLogEnabled())
			{
				this.Log("MayhemUserDownloaderFSM: user list request failed " + code, LoggingCategory.MayhemClientsAndUsers);
			}
			// A transport failure and a cancellation both report the generic game-server error
			// state.
			_errorMessageSignal = Singleton<NetworkErrorsStateSignals>.Instance.NetworkMayhemErrorState;
			_failedSignal.Post();
		}

		public void OnRequestCancelled(RequestType requestType)
		{
			_errorMessageSignal = Singleton<NetworkErrorsStateSignals>.Instance.NetworkMayhemErrorState;
			_failedSignal.Post();
		}
		#endregion
	}
}
