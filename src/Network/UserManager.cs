/*
 * Queues requests to download user info and runs them one batch at a time through a single, lazily
 * created MayhemUserDownloaderFSM. User lookups and creation go to the shared UserCache, scoped by
 * the client's authentication method. The batch at the head of the queue is the active one, and
 * GetUsersToDownload, DownloadSocialUsers and the completion and failure handlers all read it.
 * Finishing, failing or cancelling that batch dequeues it and starts the next, so batches run in
 * the order they were queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using cyteria.bellevo.framework;
using strange.extensions.signal.impl;

namespace Network
{
public sealed class UserManager : ILoggable
{
	public UserManager(MayhemSocialClient client)
	{
		this._client = client;
	}

	/// <summary>
	/// Drops the active batch, then stops and discards the machine, so a later download builds a
	/// fresh one.
	/// </summary>
	public void Shutdown()
	{
		this.StopActiveDownload();
		if (this._mayhemUserDownloaderFSM != null)
		{
			this._mayhemUserDownloaderFSM.Stop();
			this._mayhemUserDownloaderFSM.Shutdown();
			this._mayhemUserDownloaderFSM = null;
		}
	}

	/// <summary>
	/// Any cached user with this social ID is passed to the cache's CreateUser; null is passed when
	/// there is none. The ID is then stamped on the result and the result is added to the cache.
	/// </summary>
	public User CreateUserFromSocialUserID(string socialId)
	{
		User user = this.FindUserBySocialUserID(socialId);
		User user2 = this.CreateUser(user);
		user2.SocialUserID = socialId;
		this.AddUser(user2);
		return user2;
	}

	public User CreateUserFromMayhemID(string mayhemUserId)
	{
		User user = this.FindUserByMayhemID(mayhemUserId);
		User user2 = this.CreateUser(user);
		user2.MayhemID = mayhemUserId;
		this.AddUser(user2);
		return user2;
	}

	public void RemoveUser(User user)
	{
		Singleton<UserCache>.Instance.RemoveUser(user);
	}

	public void Clean()
	{
		Singleton<UserCache>.Instance.Clean(this._client.AuthentificationMethod);
	}

	public User FindUserByMayhemID(string mayhemID)
	{
		return Singleton<UserCache>.Instance.FindUserByMayhemID(this._client.AuthentificationMethod, mayhemID);
	}

	public User FindUserBySocialUserID(string socialID)
	{
		return Singleton<UserCache>.Instance.FindUserBySocialUserID(this._client.AuthentificationMethod, socialID);
	}

	public User FindUserByNucleusID(string nucleusID)
	{
		return Singleton<UserCache>.Instance.FindUserByNucleusID(this._client.AuthentificationMethod, nucleusID);
	}

	/// <summary>
	/// Returns the batch id, which starts at 1, or 0 when nothing needed downloading; for 0 the
	/// listener hears of success before this returns. Waiting users, loaded users and users with no
	/// MayhemID are left out, and a user passed twice is queued once. Example: a first call returns
	/// 1 and starts at once, and a second call made while it runs returns 2 and waits.
	/// </summary>
	public int DownloadUsersInfo(IUserManagerListener listener, List<User> users)
	{
		List<User> list = new List<User>();
		foreach (User user in users)
		{
			if (!user.IsWaitingUser && !user.IsLoaded)
			{
				if (this.IsLogEnabled() && string.IsNullOrEmpty(user.MayhemID))
				{
					this.LogAssert("You can't download social info without mayhem id!!", 0, null);
				}
				if (!string.IsNullOrEmpty(user.MayhemID) && !list.Contains(user))
				{
					list.Add(user);
				}
			}
		}
		if (!list.Empty<User>())
		{
			// Read before enqueueing: a non-empty queue means a batch is already running and will
			// start this one when it ends.
			bool downloadRunning = this._downloadBatches.Count > 0;
			UserManager.UserBatch userBatch = new UserManager.UserBatch();
			userBatch.Id = this._nextDownloadId;
			userBatch.Listener = listener;
			userBatch.UsersToDownload = list;
			this._downloadBatches.Enqueue(userBatch);
			this._nextDownloadId++;
			if (!downloadRunning)
			{
				this.BeginNextDownload();
			}
			return userBatch.Id;
		}
		this.OnActiveDownloadSuccess(listener);
		return 0;
	}

	/// <summary>
	/// The active batch is stopped and the next one started. Any other id is removed by rebuilding
	/// the queue in order, and an unknown id leaves the queue as it was.
	/// </summary>
	public void CancelUsersInfoDownload(int identifier)
	{
		if (this._downloadBatches.Count > 0 && this._downloadBatches.Peek().Id == identifier)
		{
			this.StopActiveDownload();
			this.BeginNextDownload();
		}
		else
		{
			Queue<UserManager.UserBatch> queue = new Queue<UserManager.UserBatch>();
			while (this._downloadBatches.Count > 0)
			{
				UserManager.UserBatch userBatch = this._downloadBatches.Peek();
				if (userBatch.Id != identifier)
				{
					queue.Enqueue(userBatch);
				}
				this._downloadBatches.Dequeue();
			}
			this._downloadBatches = queue;
		}
	}

	/// <summary>
	/// Needs a queued batch, because Queue.Peek throws on an empty queue.
	/// </summary>
	public List<User> GetUsersToDownload()
	{
		return this._downloadBatches.Peek().UsersToDownload;
	}

	/// <summary>
	/// Entries whose MayhemID matches no cached user are skipped. An empty SocialUserID is filled
	/// with the MayhemID before the data is applied.
	/// </summary>
	public void OnMayhemUserDownloaded(MayhemPostUserListData mayhemUsersData)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append("OnMayhemUserDownloaded...\n");
		for (int i = 0; i < mayhemUsersData.List.Count; i++)
		{
			User user = this.FindUserByMayhemID(mayhemUsersData.List[i].MayhemUserID);
			if (user != null)
			{
				stringBuilder.Append("===============================================================\n");
				stringBuilder.Append("mMayhemUserId: ").Append(mayhemUsersData.List[i].MayhemUserID).Append("\n");
				stringBuilder.Append("mSocialUserId: ").Append(mayhemUsersData.List[i].SocialUserID).Append("\n");
				stringBuilder.Append("mSignupDate: ").Append(mayhemUsersData.List[i].SignupTime).Append("\n");
				if (!string.IsNullOrEmpty(mayhemUsersData.List[i].MayhemUserID))
				{
					if (string.IsNullOrEmpty(mayhemUsersData.List[i].SocialUserID))
					{
						mayhemUsersData.List[i].SocialUserID = mayhemUsersData.List[i].MayhemUserID;
					}
					user.SetMayhemUserData(mayhemUsersData.List[i]);
				}
			}
		}
		stringBuilder.Append("...OnMayhemUserDownloaded\n");
		if (this.IsLogEnabled())
		{
			this.Log(stringBuilder.ToString(), LoggingCategory.MayhemClientsAndUsers, null);
		}
	}

	/// <summary>
	/// Works on the active batch. A user the client manager knows by MayhemID is re-added from that
	/// client user. Otherwise, if the user has a social ID, the friend info is fetched and applied
	/// to the cached user with that friend's UserID. Every user in the batch then gets
	/// ForceGuestIdentityIfNeeded.
	/// </summary>
	public void DownloadSocialUsers()
	{
		List<User> usersToDownload = this.GetUsersToDownload();
		if (usersToDownload.Count > 0)
		{
			List<NimbleUserInfo> list = new List<NimbleUserInfo>();
			foreach (User user in usersToDownload)
			{
				User clientUserByMayhemID = this._client.ClientManager.GetClientUserByMayhemID(user.MayhemID);
				if (clientUserByMayhemID != null)
				{
					this.AddUser(clientUserByMayhemID);
				}
				else
				{
					string socialUserID = user.SocialUserID;
					if (!string.IsNullOrEmpty(socialUserID))
					{
						NimbleUserInfo friendByApplicationID = this._client.NimbleManager.GetFriendByApplicationID(socialUserID);
						if (this.IsLogEnabled())
						{
							this.Log(string.Format("DownloadSocialUsersEnter: {0}", friendByApplicationID.ToString()), LoggingCategory.MayhemClientsAndUsers, null);
						}
						list.Add(friendByApplicationID);
						User user2 = this.FindUserBySocialUserID(friendByApplicationID.UserID);
						if (user2 != null)
						{
							user2.UpdateSocialData(friendByApplicationID);
						}
					}
				}
			}
			this.ForceGuestIdentityForUnknownUser();
		}
	}

	/// <summary>
	/// The listener hears of success now, but the dequeue and the next start wait one frame, so
	/// GetUsersToDownload still returns this batch until then.
	/// </summary>
	public void UsersDownloadProcessCompleted()
	{
		this.OnActiveDownloadSuccess(this._downloadBatches.Peek().Listener);
		CoroutineCreator.Instance.DelayActionOneFrame(delegate {
			this.StopActiveDownload();
			this.BeginNextDownload();
		});
	}

	/// <summary>
	/// Unlike completion, the failed batch is dropped and the next one started within this call.
	/// </summary>
	public void UsersDownloadProcessFailed(Signal signal)
	{
		UserManager.UserBatch userBatch = this._downloadBatches.Peek();
		if (userBatch.Listener != null)
		{
			userBatch.Listener.OnUsersDownloadFailure(signal);
		}
		this.StopActiveDownload();
		this.BeginNextDownload();
	}

	private User CreateUser(User existingUser)
	{
		return Singleton<UserCache>.Instance.CreateUser(this._client.AuthentificationMethod, existingUser);
	}

	/// <summary>
	/// The first user's ID check only asserts when logging is enabled and does not block the start.
	/// The machine is built and initialized once and then reused; each batch only calls Start.
	/// </summary>
	private void BeginNextDownload()
	{
		if (this._downloadBatches.Count > 0)
		{
			List<User> usersToDownload = this._downloadBatches.Peek().UsersToDownload;
			bool hasMayhemId = !string.IsNullOrEmpty(usersToDownload[0].MayhemID);
			bool hasSocialUserId = !string.IsNullOrEmpty(usersToDownload[0].SocialUserID);
			if (this.IsLogEnabled() && !hasMayhemId && !hasSocialUserId)
			{
				this.LogAssert("You need at least ayhemID OR appID to download user's info.", 0, null);
			}
			if (this._mayhemUserDownloaderFSM == null)
			{
				this._mayhemUserDownloaderFSM = new MayhemUserDownloaderFSM(this._client, this);
				this._mayhemUserDownloaderFSM.Init();
			}
			this._mayhemUserDownloaderFSM.Start();
		}
	}

	private void OnActiveDownloadSuccess(IUserManagerListener listener)
	{
		if (listener != null)
		{
			listener.OnUsersDownloadSuccess();
		}
	}

	private void ForceGuestIdentityForUnknownUser()
	{
		List<User> usersToDownload = this._downloadBatches.Peek().UsersToDownload;
		foreach (User user in usersToDownload)
		{
			user.ForceGuestIdentityIfNeeded();
		}
	}

	private void AddUser(User user)
	{
		Singleton<UserCache>.Instance.AddUser(user);
	}

	/// <summary>
	/// The cancel, completion and failure paths call BeginNextDownload after this to keep the queue
	/// moving.
	/// </summary>
	private void StopActiveDownload()
	{
		if (this._downloadBatches.Count > 0)
		{
			this._downloadBatches.Dequeue();
		}
		if (this._mayhemUserDownloaderFSM != null && this._mayhemUserDownloaderFSM.IsRunning)
		{
			this._mayhemUserDownloaderFSM.Stop();
		}
	}

	private MayhemUserDownloaderFSM _mayhemUserDownloaderFSM;

	private Queue<UserManager.UserBatch> _downloadBatches = new Queue<UserManager.UserBatch>();

	private int _nextDownloadId = 1;

	private MayhemSocialClient _client;

	private class UserBatch
	{
		public UserBatch()
		{
			this.Listener = null;
		}

		public int Id;

		public IUserManagerListener Listener;

		public List<User> UsersToDownload = new List<User>();
	}
}
}
