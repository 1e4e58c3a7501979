/*
 * Holds general network signals as read-only properties over fields created at initialisation.
 * Listeners and dispatchers share them through the same NetworkSignals instance.
 */
using System;
using strange.extensions.signal.impl;
using cyteria.bellevo.framework;

namespace Network
{
    public class NetworkSignals : Singleton<NetworkSignals>
    {
		private Signal _serversUrlsReceived = new Signal();
        /// <summary>
        /// Both packet signals carry one Int32 argument per dispatch, and listeners must take an
        /// Int32 parameter.
        /// </summary>
        private Signal<Int32> _netPacketSentSize = new Signal<Int32>();
        private Signal<Int32> _netPacketReceivedSize = new Signal<Int32>();

        public Signal<Int32> NetPacketSentSize { get { return _netPacketSentSize; } }
        public Signal<Int32> NetPacketReceivedSize { get { return _netPacketReceivedSize; } }
        public Signal ServersUrlsReceived {get { return _serversUrlsReceived; }}
    }
}
