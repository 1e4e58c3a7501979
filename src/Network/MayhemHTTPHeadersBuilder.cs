namespace Network
{
	/// <summary>
	/// Headers for the game server: the common ones, the session key once the session holds one,
	/// and the sign-in method, its parameters and the device id on token requests.
	/// </summary>
	public class MayhemHTTPHeadersBuilder : CommonHTTPHeadersBuilder
	{
		public const string SESSION_KEY_HEADER = "mh_session_key";

		protected override void BuildImpl(HTTPHeaders headers, RequestType requestType, NetworkSession session)
		{
			MayhemSession mayhemSession = session as MayhemSession;
			if (mayhemSession == null)
			{
				return;
			}

			if (!string.IsNullOrEmpty(mayhemSession.Token))
			{
				headers.SetHeader(SESSION_KEY_HEADER, mayhemSession.Token);
			}

			if (requestType == RequestType.MAYHEM_GET_TOKEN)
			{
				headers.SetHeader("mh_auth_method", mayhemSession.AuthMethod);
				headers.SetHeader("mh_auth_params", mayhemSession.AuthParams);
				headers.SetHeader("mh_device_id", mayhemSession.EADeviceID);
			}
		}

		protected override bool IsJSONBodyRequest(RequestType requestType)
		{
			return requestType == RequestType.MAYHEM_POST_USER_MUTE_CHAT || base.IsJSONBodyRequest(requestType);
		}

		protected override bool IsJSONBodyAccept(RequestType requestType)
		{
			return requestType == RequestType.MAYHEM_POST_USER_MUTE_CHAT || requestType == RequestType.MAYHEM_GET_USER_MUTE_CHAT || base.IsJSONBodyAccept(requestType);
		}
	}
}
