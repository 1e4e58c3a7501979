/*
 * Keeps the session token of an authenticated client fresh and adds two small JSON helpers.
 * TokenUpdater is driven by outside calls: SetMayhemClient and SetToken arm it, and Update is
 * polled. Update sends at most one token request at a time once the token has expired. The
 * IGameDataListener callbacks then apply the new key or count failures. JsonExtensions writes
 * optional properties and reads child values with a fallback.
 */
namespace Network
{
	using cyteria.bellevo.framework;
	using Game;
	using System;
	using cyteria;
	using UnityEngine;

	/// <summary>
	/// Updater MayhemToken in authenticated MayhemClient.
	/// 
	/// Requests a new token when the current one has expired.
	/// </summary>
	public class TokenUpdater : IGameDataListener, ILoggable
	{
		/// <summary>
		/// Number of counted failures before the general updater error is raised;
		/// service-unavailable and social-auth-expired errors escalate on their first occurrence.
		/// </summary>
		const int TOKEN_ERROR_LIMIT = 3;
		ServerToken _token;
		MayhemClient _client;
		/// <summary>
		/// Blocks a second request while one is in flight; every callback path clears it, so Update
		/// can send again.
		/// </summary>
		bool _tokenRequestSend;
		bool _isRunning;
		int _tokenError;

		public TokenUpdater()
		{
			_token = null;
			_client = null;
			_tokenRequestSend = false;
			_tokenError = 0;
		}

		public void SetMayhemClient(MayhemClient value)
		{
			_client = value;
		}

		/// <summary>
		/// EnabledLogglyLog always dereferences _client, and Stop does too, so SetMayhemClient must
		/// be called before SetToken.
		/// </summary>
		public void SetToken(ServerToken value, bool isLogglyEnabled = false)
		{
			_token = value;
			if(_token != null)
			{
				Start();
			}
			else
			{
				Stop();
			}
			EnabledLogglyLog(isLogglyEnabled);
		}

		/// <summary>
		/// Resets the error count and the in-flight flag; without a token it does nothing and
		/// Update stays idle.
		/// </summary>
		public void Start()
		{
			if(_token != null)
			{
				_isRunning = true;
				_tokenRequestSend = false;
				_tokenError = 0;
			}
		}

		public void Stop()
		{
			_isRunning = false;
			_tokenRequestSend = false;
			_tokenError = 0;
			_client.CancelRequests(this);
		}

		public void Clear()
		{
			SetToken(null);
		}

		public void Update()
		{
			//check MayhemToken expiration date
			if(_token != null && _client != null && _token.IsExpired && !_tokenRequestSend && _isRunning && NetworkState.IsConnectedToNetwork())
			{
				if(this.IsLogEnabled())
				{
					// A tick is 100 nanoseconds, so Ticks * 100 logs nanoseconds.
					this.Log(string.Format("Update() {0}", DateTime.UtcNow.Ticks * 100), LoggingCategory.MayhemClientsAndUsers);
				}
				_client.GetToken(this);
				_tokenRequestSend = true;
			}
		}

		public bool IsTokenRequested
		{
			get
			{
				return _tokenRequestSend;
			}
		}

		public virtual void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
		{
			if(this.IsLogEnabled())
			{
				this.Log(string.Format("OnRequestSucceed() {0}", DateTime.UtcNow.Ticks * 100));
			}
			NetworkError neterr = NetworkUtils.GetError(gameData);
			if(neterr == NetworkError.errorNone)
			{
				HTTPMayhemGetTokenData responce = gameData as HTTPMayhemGetTokenData;
				if(_token != null)
				{
					// Updates the existing token object in place, then hands the new session key
					// to the client.
					_token.Update(responce.Token.SessionKey, responce.Token.ExpirationDate);
					_client.OnClientTokenUpdate(responce.Token.SessionKey);
					//версионный лог скрабл
					EnabledLogglyLog(responce.Token.IsLogglyEnabled);
					//баланс мнекс монет
					if(DefineConstants.IsFree)
					{
						cyteria.bellevo.framework.Singleton<MTX.MTXManager>.Instance.RequestCoinsBalance();
					}
				}
				//
				_tokenError = 0;
			}
			else if(_isRunning)
			{
				// Errors that arrive after Stop are ignored; only a running updater counts them.
				OnRequestError(neterr);
			}
			//
			_tokenRequestSend = false;
		}

		public virtual void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
		{
			if(this.IsLogEnabled())
			{
				this.Log("TokenUpdater::OnRequestFailed, error code:" + code.ToString(), LoggingCategory.MayhemClientsAndUsers);
			}
			// Transport failures carry no NetworkError, so they only count toward
			// TOKEN_ERROR_LIMIT. The third failure in a row raises the updater error, and since
			// the counter is not reset there, each further failure raises it again.
			OnRequestError(NetworkError.errorNone);
			_tokenRequestSend = false;
		}

		public virtual void OnRequestCancelled(RequestType requestType)
		{
			if(this.IsLogEnabled())
			{
				this.Log("TokenUpdater::OnRequestCancelled()");
			}
			Stop();
		}

		private void OnRequestError(NetworkError error)
		{
			// Grows on every error, including the kinds that escalate at once; only a success,
			// Start or Stop sets it back to zero.
			_tokenError++;
			if(error == NetworkError.errorMayhemServiceUnavailable)
			{
				if(this.IsLogEnabled())
				{
					this.Log("MayhemAuthentificationFSM: MayhemGetToken: Error: Service not available!");
				}
				NetworkErrorsStateSignals.Instance.NetworkMayhemServiceUnavailable.Post();
				_client.OnMayhemServerUnavailable();
			}
			else if(error == NetworkError.errorMayhemSocialAuthTokenExpired)
			{
				if(this.IsLogEnabled())
				{
					this.Log("MayhemAuthentificationFSM: MayhemGetToken errorMayhemSocialAuthTokenExpired happened in OnRequestSucceed()");
				}
				NetworkErrorsStateSignals.Instance.NetworkMayhemSocialAuthError.Post();
				_client.OnMayhemServerUnavailable();
			}
			else if(_tokenError >= TOKEN_ERROR_LIMIT)
			{
				if(this.IsLogEnabled())
				{
					this.Log("MayhemAuthentificationFSM: MayhemGetToken Error happened in OnRequestSucceed()");
				}
				NetworkErrorsStateSignals.Instance.NetworkMayhemTokenUpdaterError.Post();
				_client.OnMayhemServerUnavailable();
			}
		}

		private void EnabledLogglyLog(bool isEnabled)
		{
			// Only sessions with this one auth method change the Loggly switch; for any other
			// session LogglyLog keeps its current state.
			if(_client.MayhemSession != null && _client.MayhemSession.AuthMethod == "synergy_device")
			{
				LogglyLog.Instance.IsEnabled = isEnabled;
			}
		}
	}

	/// <summary>
	/// Msc utils
	/// </summary>
	internal static class JsonExtensions
	{
		/// <summary>
		/// Write value in json stream if it's available
		/// </summary>
		public static void WriteValueIfAssigned(this LitJson.JsonWriter writer, string key, string value)
		{
			// A null value omits the property entirely instead of writing a JSON null; an empty
			// string is still written.
			if(value != null)
			{
				writer.WritePropertyName(key);
				writer.Write(value);
			}
		}

		/// <summary>
		/// Reader extension for child json element
		/// </summary>
		public static string GetChildElementValue(this Utils.JSONDataReader reader, string key = null, string def = null)
		{
			string val = def;
			// On a failed read def is returned, whatever Read left in val.
			if(reader.Read(key, ref val))
			{
				return val;
			}
			return def;
		}
	}
}
