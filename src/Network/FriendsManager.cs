/*
 * Holds the friends of one authentication method as a UserList, filled from the UserCache when
 * constructed and rebuilt from the cache each time a downloaded friend list arrives.
 */
using cyteria.bellevo.framework;

namespace Network {
	public sealed class FriendsManager {
		private string _authentificationMethod;
		private UserList _userList = new UserList();
		public FriendsManager (string authentificationMethod) {
			_authentificationMethod = authentificationMethod;
			_userList.AddUserList(Singleton<UserCache>.Instance.GetFriendsList (_authentificationMethod));
		}

		public UserList UserList {
			get {
				return _userList;
			}
		}

		public void Shutdown () {
			Clear();
		}

		public void OnFriendsDownloaded (System.Collections.Generic.List<NimbleUserInfo> friendsInfo)
		{
			// Clearing first makes the list hold only this download, not the entries seeded in the
			// constructor or from an earlier download.
			Clear();
			// The IDs are stored before the loop, so the cache already holds the new ID list when
			// GetFriend is called for each entry.
			Singleton<UserCache>.Instance.SetFiendsIDs (_authentificationMethod, friendsInfo.AsReadOnly());
			for (int i = 0; i < friendsInfo.Count; ++i) {
				NimbleUserInfo friend = friendsInfo[i];	
				User user = Singleton<UserCache>.Instance.GetFriend (_authentificationMethod, friend);
				_userList.AddUser (user);
			}
		}
		
		public void Clear() {
			_userList.Clear();
		}
	}
}
