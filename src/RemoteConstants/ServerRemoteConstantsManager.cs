using System.Collections;
using cyteria.bellevo.framework;
using SimpleJSON;
using strange.extensions.signal.impl;
using UnityEngine;

namespace RemoteConstants
{
	/// <summary>
	/// Settings announced by the game server (its "constants" reply); no maintenance unless the
	/// server says so. They are read at start and again on request; NewServerConstants is sent
	/// whenever the values have been (re)read.
	/// </summary>
	public class ServerRemoteConstantsManager : Singleton<ServerRemoteConstantsManager>, IInitializable, ILoggable
	{
		private static Signal _newServerConstants = new Signal();

		public static Signal NewServerConstants
		{
			get { return _newServerConstants; }
		}

		public bool MaintenanceMode { get; private set; }

		public void Initialize(InstanceInitializedCallback initializedCallback = null)
		{
			RequestConstants();

			if (initializedCallback != null)
			{
				initializedCallback(this);
			}
		}

		/// <summary>
		/// Reads the values again; listeners learn the outcome from NewServerConstants.
		/// </summary>
		public void RequestConstants()
		{
			CoroutineCreator.Instance.StartCoroutine(ReadConstants());
		}

		/// <summary>
		/// An unanswered request leaves the values as they were and sends nothing.
		/// </summary>
		private IEnumerator ReadConstants()
		{
			string url = GlobalContext.Get().GetInstance<INimbleManager>().GetServerUrl(ServerAPI.SERVER_MAYHEM);
			WWW www = new WWW(url.TrimEnd('/') + "/constants");
			yield return www;

			JSONNode json = string.IsNullOrEmpty(www.error) ? JSON.Parse(www.text) : null;
			if (json == null || !json.IsObject)
			{
				if (this.IsLogEnabled())
				{
					this.LogWarning("ServerRemoteConstantsManager: no constants from the server: " + www.error);
				}
				yield break;
			}

			MaintenanceMode = json["MaintenanceMode"].AsBool;
			NewServerConstants.Post();
		}
	}
}
