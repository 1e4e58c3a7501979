/*
 * Keeps the server-side chat mute flag in step with login state. Init stores the social client
 * manager and subscribes to three login signals, and each of them triggers UpdateChats.
 * UpdateChats posts a mute status for the ANONYMOUS authenticator's client: muted when no social
 * client is logged in, unmuted otherwise. Each post carries a new UserMuteChatHandler, which on
 * success copies the server's IsMute onto that client's IsChatMuted. Init must run before any of
 * these signals fire, and Shutdown removes the same three listeners.
 */
using System;
using cyteria.bellevo.framework;
using Game;

namespace Network
{
    // --- HTTP Response Game Objects ----
    public class HTTPMayhemUserMuteChatStatus : HTTPGameData
    {
        /// <summary>
        /// Mute flag read from the server's reply to a mute-chat request, then copied to
        /// MayhemSocialClient.IsChatMuted.
        /// </summary>
        public bool IsMute;
    }

    public class MayhemChatStatusManager : ILoggable
    {
        private MayhemSocialClientManager _mayhemSocialClientManager;

        public MayhemChatStatusManager()
        {
        }

        public void Init(MayhemSocialClientManager mayhemSocialClientManager)
        {
            _mayhemSocialClientManager = mayhemSocialClientManager;
            // These listeners call UpdateChats, which dereferences the stored manager, so the
            // manager is assigned first.
            Singleton<GameSignals>.Instance.MayhemLoginCompleted.AddListener(OnLoginCompleted);
            Singleton<GameSignals>.Instance.MayhemLoginFailed.AddListener(OnLoginFailed);
            Singleton<GameSignals>.Instance.MayhemLogoutCompleted.AddListener(OnLogoutComplete);
        }


        public void Shutdown()
        {
            _mayhemSocialClientManager = null;
            // Removes the same method groups added in Init, so the signals no longer reach this
            // instance.
            Singleton<GameSignals>.Instance.MayhemLoginCompleted.RemoveListener(OnLoginCompleted);
            Singleton<GameSignals>.Instance.MayhemLoginFailed.RemoveListener(OnLoginFailed);
            Singleton<GameSignals>.Instance.MayhemLogoutCompleted.RemoveListener(OnLogoutComplete);
        }

        protected void UpdateChats()
        {
            // The value is the negation of the logged-in state: with one social client logged in
            // it is false, so chat is unmuted; with none it is true.
            SetChatDisabled(Authenticator.ANONYMOUS, !_mayhemSocialClientManager.IsAnySocialClientLoggedIn);
        }

        protected void SetChatDisabled(Authenticator authenticator, bool value)
        {
            // The request always goes through the client of the authenticator given, which is
            // ANONYMOUS from UpdateChats.
            MayhemSocialClient client = _mayhemSocialClientManager.GetSocialClient(authenticator);

            // If the client is missing or logged out, nothing is posted and IsChatMuted keeps its
            // old value.
            if (client != null && client.IsLoggedIn)
            {
                if(this.IsLogEnabled()) this.Log("MayhemChatStatusManager post authenticator " + authenticator.ToString() + ", value " + value.ToString());
                // One handler per request, bound to the posting client so the reply updates that
                // same client.
                UserMuteChatHandler handler = new UserMuteChatHandler(client, authenticator);
                client.PostUserChatMuteStatus(handler, value);
            }
        }

        private void OnChatStatusChanged()
        {
            UpdateChats();
        }

        private void OnLoginCompleted(Authenticator authenticator, MayhemLoginErrorCode errorCode)
        {
            UpdateChats();
        }

        private void OnLoginFailed(Authenticator authenticator, MayhemLoginErrorCode errorCode)
        {
            UpdateChats();
        }

        private void OnLogoutComplete(Authenticator authenticator, MayhemLoginErrorCode errorCode)
        {
            UpdateChats();
        }
    }

    public class UserMuteChatHandler : IGameDataListener, ILoggable
    {
        private readonly Authenticator _authenticator;
        private readonly MayhemSocialClient _client;

        public UserMuteChatHandler(MayhemSocialClient client, Authenticator authenticator)
        {
            _authenticator = authenticator;
            _client = client;
        }

        public void OnRequestCancelled(RequestType requestType)
        {
            if (this.IsLogEnabled()) this.Log("UserMuteChatHandler cancelled, auth " + _authenticator.ToString() + " requestType " + requestType.ToString());
        }

        public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
        {
            if (this.IsLogEnabled()) this.Log("UserMuteChatHandler failded, auth " + _authenticator.ToString() + " requestType " + requestType.ToString() + " : error code " + code.ToString());
        }

        public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
        {
            // Replies to other request types are ignored.
            if (requestType == RequestType.MAYHEM_POST_USER_MUTE_CHAT || requestType == RequestType.MAYHEM_GET_USER_MUTE_CHAT)
            {
                // Error data of any other type does not stop processing and falls through to the
                // status cast below.
                if (gameData != null && gameData.ErrorData != null)
                {
                    HTTPMayhemErrorData errorData = gameData.ErrorData as HTTPMayhemErrorData;
                    if (errorData != null)
                    {
                        if (this.IsLogEnabled()) this.LogError("UserMuteChatHandler request error : Field " + errorData.Field + " : Type " + errorData.Type + " : Word " + errorData.Words);
                        return;
                    }
                }

                // Null when gameData is null or of another type; the log then shows "null" and
                // IsChatMuted is left unchanged.
                HTTPMayhemUserMuteChatStatus status = gameData as HTTPMayhemUserMuteChatStatus;
                if (this.IsLogEnabled())
                    this.Log("UserMuteChatHandler  auth " + _authenticator.ToString() + " requestType " + requestType.ToString() + " : mute status is " + (status != null ? status.IsMute.ToString() : "null"));
                if (status != null)
                {
                    _client.IsChatMuted = status.IsMute;
                }
            }
        }
    }
}
