using cyteria.bellevo.framework;
using UnityEngine;

namespace Network
{
	/// <summary>
	/// Whether the device has a network, and whether the game server can be used: the network is
	/// there and a player is signed in to it.
	/// </summary>
	public static class NetworkState
	{
		public static bool IsConnectedToNetwork()
		{
			return Application.internetReachability != NetworkReachability.NotReachable;
		}

		public static bool IsConnectedToMayhem()
		{
			if (!IsConnectedToNetwork())
			{
				return false;
			}

			NetworkClient networkClient = Singleton<NetworkClient>.Instance;
			return networkClient != null && networkClient.HasLoggedInClient;
		}
	}
}
