/*
 * Base for request builders: it holds the session, game-data factory and header builder a subclass
 * supplies, and turns an HTTP description into a queued request. A subclass builds an
 * HTTPDescription and calls CreateAndRegisterRequest, which adds headers and wraps the listener
 * before inserting the request into the shared RequestsListManager. OnUpdate must be called
 * regularly to drive that manager. Logout, Shutdown and CancelRequests cancel work through the
 * same manager. Session, GameDataFactory and HeadersBuilder start null, so a subclass assigns them
 * before creating requests.
 */
using cyteria.bellevo.framework;

namespace Network
{
	public abstract class ClientRequestBuilder
	{
		private INimbleManager _nimbleManager = null;
		private NetworkSession _session = null;
		private IHTTPGameDataFactory _HTTPGameDataFactory = null;
		private IHTTPHeadersBuilder _HTTPHeadersBuilder = null;
		private RequestsListManager _requestsListManager = new RequestsListManager();

		protected ClientRequestBuilder()
		{
			// The manager is resolved once, at construction; DeviceUid, SellId and every server
			// URL helper read through this instance.
			_nimbleManager = GlobalContext.Get().GetInstance<INimbleManager>();
		}

		public INimbleManager NimbleManager
		{
			get
			{
				return _nimbleManager;
			}
		}

		protected virtual void LogoutImpl()
		{
		}

		protected NetworkSession Session
		{
			get
			{
				return _session;
			}
			set
			{
				 _session = value;
			}
		}

		protected IHTTPGameDataFactory GameDataFactory
		{
			get
			{ 
				return _HTTPGameDataFactory;
			}
			set
			{ 
				_HTTPGameDataFactory = value;
			}
		}

		protected IHTTPHeadersBuilder HeadersBuilder
		{
			get
			{ 
				return _HTTPHeadersBuilder;
			}
			set
			{ 
				_HTTPHeadersBuilder = value;
			}
		}

		protected string DeviceUid
		{
			get
			{
				return _nimbleManager.DeviceID;
			}
		}

		protected string SellId
		{
			get
			{
				return _nimbleManager.SellId;
			}
		}

		protected string AppLang
		{
			get
			{
				return Singleton<Systems.GameSettings>.Instance.Language;
			}
		}

		public bool RequestManagerRunning
		{
			get
			{
				return _requestsListManager.IsRunning;
			}
		}

		public virtual void Shutdown()
		{
			CancelAllRequests(true);
		}

		public virtual void CancelAllRequests(bool force)
		{
			_requestsListManager.CancelAllRequests(force);
		}

		public void OnClientTokenUpdate(string token)
		{
			_requestsListManager.OnClientTokenUpdate(token);
		}

		public virtual bool IsTokenAvailable { get { return true; } }

		public virtual bool IsRequestRetryNeeded(IRequest request, RequestType requestType, HTTPGameData gameData)
		{
			return false;
		}

		public void Logout()
		{
			// Queued requests are cancelled without force first, then the subclass hook runs, then
			// the session, if any, is logged out.
			_requestsListManager.CancelAllRequests(false);
			LogoutImpl();
			if (_session != null)
			{
				_session.Logout();
			}
		}

		public virtual void OnUpdate()
		{
			_requestsListManager.OnUpdate();
		}

		protected void AddHeaders(RequestType type, HTTPDescription httpDesc)
		{
			_HTTPHeadersBuilder.Build(httpDesc.Headers, type, _session, httpDesc.HTTPMethod);
		}

		protected string GetServerURL(ServerAPI serverIndex)
		{
			return _nimbleManager.GetServerUrl(serverIndex);
		}

		protected string GetServerURL_v2(ServerAPI serverIndex)
		{
			return _nimbleManager.GetServerUrl_v2(serverIndex);
		}

		protected string GetServerURL_v3(ServerAPI serverIndex)
		{
			return _nimbleManager.GetServerUrl_v3(serverIndex);
		}

		protected void CreateAndRegisterRequest(RequestType type, HTTPDescription description, IGameDataListener listener, ServerToken token = null)
		{
			// A null description fails at once: the listener, if given, receives
			// CODE_ERROR_GENERIC and nothing is queued.
			if (description == null)
			{
				if (listener != null)
				{
					listener.OnRequestFailed(type, TransmissionErrorCode.CODE_ERROR_GENERIC);
				}
				return;
			}
			// Headers go onto the description before HTTPRequest is built from it.
			AddHeaders(type, description);
			HTTPRequest request = new HTTPRequest(type, description, new GameDataRequestWrapper(this, listener, GameDataFactory), token);
			RegisterRequest(request, listener);
		}

		public void CancelRequests(IGameDataListener listener)
		{
			_requestsListManager.CancelRequestsForListener(listener);
		}

		/// <summary>
		/// The listener is stored with the request so CancelRequests(listener) can find it later.
		/// </summary>
		protected void RegisterRequest(IRequest request, object listener)
		{
			_requestsListManager.InsertRequest(request, listener);
		}
	}
}
