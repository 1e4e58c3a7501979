/*
 * Holds one StrangeIoC Signal object for each network error condition and exposes it through a
 * read-only property. One part of the code adds listeners through a property and another
 * dispatches through the same property, so both must reach the same NetworkErrorsStateSignals
 * instance. Each signal is created once, when its field is initialised, and no setter exists, so
 * listeners stay attached for the instance's lifetime.
 */
using cyteria.bellevo.framework;
using strange.extensions.signal.impl;

namespace Network
{
    public class NetworkErrorsStateSignals : Singleton<NetworkErrorsStateSignals>
    {
		/// <summary>
		/// These four broad error states are separate objects from the specific Mayhem signals
		/// below. Dispatching NetworkMayhemNoSuchMatch, for example, never fires
		/// NetworkMayhemErrorState unless the dispatcher also dispatches that one.
		/// </summary>
		private Signal _networkGeneralErrorState = new Signal();
        private Signal _networkFacebookErrorState = new Signal();
        private Signal _networkOriginErrorState = new Signal();
        private Signal _networkMayhemErrorState = new Signal();

        private Signal _networkFacebookSessionInvalidated = new Signal();

        private Signal _networkMayhemServiceUnavailable = new Signal();
        private Signal _networkMayhemProtocolMismatch = new Signal();
        private Signal _networkMayhemSocialAuthError = new Signal();
        private Signal _networkMayhemTokenUpdaterError = new Signal();
        private Signal _networkMayhemGetChatRoomError = new Signal();
        private Signal _networkMayhemMatchCreationLimitReachedState = new Signal();
        private Signal _networkMayhemMatchAwaitingCountLimitExceededState = new Signal();
        private Signal _networkMayhemInvalidMatchErrorState = new Signal();
        private Signal _networkMayhemCreateMatchError = new Signal();
        private Signal _networkMayhemNoSuchMatch = new Signal();
        /// <summary>
        /// This is the only signal here with a payload. Listeners must accept an Authenticator
        /// argument, and dispatch must supply one.
        /// </summary>
        private Signal<Authenticator> _networkUserNotLogged = new Signal<Authenticator>();
        /// <summary>
        /// The match update outcomes (done, failed and network error) are three separate signals. A
        /// listener that must react to every outcome has to subscribe to all three.
        /// </summary>
        private Signal _networkMayhemMatchUpdateDone = new Signal();
        private Signal _networkMayhemMatchUpdateFailed = new Signal();
        private Signal _networkMayhemMatchUpdateNetworkError = new Signal();

        /// <summary>
        /// Getters return the field object itself, so subscribing through a property changes the
        /// shared signal.
        /// </summary>
        public Signal NetworkMayhemErrorState { get { return _networkMayhemErrorState; } }
        public Signal NetworkFacebookErrorState { get { return _networkFacebookErrorState; } }
        public Signal NetworkOriginErrorState { get { return _networkOriginErrorState; } }
		public Signal NetworkGeneralErrorState { get { return _networkGeneralErrorState; } }

        public Signal NetworkFacebookSessionInvalidated { get { return _networkFacebookSessionInvalidated; } }

        public Signal NetworkMayhemServiceUnavailable { get { return _networkMayhemServiceUnavailable; } }
        public Signal NetworkMayhemProtocolMismatch { get { return _networkMayhemProtocolMismatch; } }
        public Signal NetworkMayhemSocialAuthError { get { return _networkMayhemSocialAuthError; } }
        public Signal NetworkMayhemTokenUpdaterError { get { return _networkMayhemTokenUpdaterError; } }
        public Signal NetworkMayhemGetChatRoomError { get { return _networkMayhemGetChatRoomError; } }
        public Signal NetworkMayhemMatchUpdateDone { get { return _networkMayhemMatchUpdateDone; } }
        public Signal NetworkMayhemMatchUpdateFailed { get { return _networkMayhemMatchUpdateFailed; } }
        public Signal NetworkMayhemMatchUpdateNetworkError { get { return _networkMayhemMatchUpdateNetworkError; } }
        public Signal NetworkMayhemMatchCreationLimitReachedState { get { return _networkMayhemMatchCreationLimitReachedState; } }
        public Signal NetworkMayhemMatchAwaitingCountLimitExceededState { get { return _networkMayhemMatchAwaitingCountLimitExceededState; } }
        public Signal NetworkMayhemInvalidMatchErrorState { get { return _networkMayhemInvalidMatchErrorState; } }
        public Signal NetworkMayhemCreateMatchError { get { return _networkMayhemCreateMatchError; } }
        public Signal NetworkMayhemNoSuchMatch { get { return _networkMayhemNoSuchMatch; } }

        public Signal<Authenticator> NetworkUserNotLogged { get { return _networkUserNotLogged; } }
    }
}
