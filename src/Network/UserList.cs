/*
 * Wraps a list of users that can be filled one at a time or in bulk, cleared, or told to run each
 * user's friend check in turn.
 */
using System.Collections.Generic;

namespace Network
{
public class UserList
{
	private List<User> _users = new List<User>();

	public List<User> Users {
		get {
			return this._users;
		}
	}

	public void AddUser(User user)
	{
		this._users.Add(user);
	}

	public void AddUserList(List<User> users)
	{
		this._users.AddRange(users);
	}

	public void Clear()
	{
		this._users.Clear();
	}

	public void CheckAndTreatAsFriends()
	{
		foreach (User user in this._users)
		{
			user.CheckAndTreatAsFriend();
		}
	}
}
}
