/*
 * Holds one shared set of signals for debug cheats and for simulated login, friends-list and
 * server failures. Each signal is created with the instance and exposed through a get-only
 * property, so senders and listeners always reach the same object. Only two signals carry data:
 * CheatBestWord carries an int, and CheatOnlineMatch carries a CheatsForOnlineGames value. Every
 * other signal carries none.
 */
using strange.extensions.signal.impl;

namespace Game
{
    /// <summary>
    /// Reached through Singleton&lt;CheatsSignals&gt;.Instance, which is where AIController adds
    /// and removes its CheatBestWord listener.
    /// </summary>
    public class CheatsSignals : cyteria.bellevo.framework.Singleton<CheatsSignals>
    {
        /// <summary>
        /// The int is a best-word limit. AIController runs its normal search for 9999 and passes
        /// any other value on as a cap to FindCheatBestWord.
        /// </summary>
        Signal<int> _cheatBestWord = new Signal<int>();
        Signal _cheatWinOfflineMatch = new Signal();
        Signal _cheatLooseOfflineMatch = new Signal();
        Signal _cheatShowRateAppBingoType = new Signal();
        Signal _cheatRateAppResetProgress = new Signal();
        Signal _cheatShowLegalPopup = new Signal();
        Signal _cheatResetLegalProgressPopup = new Signal();
        /// <summary>
        /// Carries a CheatsForOnlineGames value, which tells listeners which online-match cheat was
        /// requested.
        /// </summary>
        Signal<Network.MayhemClient.CheatsForOnlineGames> _cheatOnlineMatch = new Signal<Network.MayhemClient.CheatsForOnlineGames>();
        /// <summary>
        /// From here down, each field is a payload-free signal. A listener learns only that the
        /// named failure simulation was requested, with no details about it.
        /// </summary>
        Signal _simulationNimbleLoginError = new Signal();
        Signal _simulationNimbleLogoutError = new Signal();
        Signal _simulationPersonaUpdateFailed = new Signal();
        Signal _simulationKwyjiboFriendsAccessError = new Signal();
        Signal _simulationKwyjiboFriendsAppIDEmty = new Signal();
        Signal _simulationFBFriendsListError = new Signal();
        Signal _simulationFBInvFriendsError = new Signal();
        Signal _simulationOriginFriendsError = new Signal();
        Signal _simulationOriginGetSynergyIdsError = new Signal();
        Signal _simulationOriginFriendsTokenError = new Signal();
        Signal _simulationMayhemGetTokenError = new Signal();
        Signal _simulationMayhemGetUserError = new Signal();
        Signal _simulationMayhemDownloadUserError = new Signal();
        Signal _simulationMayhemDownloadStatsError = new Signal();

        /// <summary>
        /// These getters return the same signal objects every time and have no setters. A listener
        /// added once therefore stays attached for as long as the instance exists, until it is
        /// removed.
        /// </summary>
        public Signal<int> CheatBestWord { get { return _cheatBestWord; } }
        public Signal CheatWinOfflineMatch { get { return _cheatWinOfflineMatch; } }
        public Signal CheatLooseOfflineMatch { get { return _cheatLooseOfflineMatch; } }
        public Signal CheatShowRateAppBingoType { get { return _cheatShowRateAppBingoType; } }
        public Signal CheatRateAppResetProgress { get { return _cheatRateAppResetProgress; } }
        public Signal CheatShowLegalPopup { get { return _cheatShowLegalPopup; } }
        public Signal CheatResetLegalProgressPopup { get { return _cheatResetLegalProgressPopup; } }
        public Signal<Network.MayhemClient.CheatsForOnlineGames> CheatOnlineMatch { get { return _cheatOnlineMatch; } }
        public Signal SimulationNimbleLoginError { get { return _simulationNimbleLoginError; } }
        public Signal SimulationNimbleLogoutError { get { return _simulationNimbleLogoutError; } }
        public Signal SimulationPersonaUpdateFailed { get { return _simulationPersonaUpdateFailed; } }
        public Signal SimulationKwyjiboFriendsAccessError { get { return _simulationKwyjiboFriendsAccessError; } }
        public Signal SimulationKwyjiboFriendsAppIDEmty { get { return _simulationKwyjiboFriendsAppIDEmty; } }
        public Signal SimulationFBFriendsListError { get { return _simulationFBFriendsListError; } }
        public Signal SimulationFBInvFriendsError { get { return _simulationFBInvFriendsError; } }
        public Signal SimulationOriginFriendsError { get { return _simulationOriginFriendsError; } }
        public Signal SimulationOriginGetSynergyIdsError { get { return _simulationOriginGetSynergyIdsError; } }
        public Signal SimulationOriginFriendsTokenError { get { return _simulationOriginFriendsTokenError; } }
        public Signal SimulationMayhemGetTokenError { get { return _simulationMayhemGetTokenError; } }
        public Signal SimulationMayhemGetUserError { get { return _simulationMayhemGetUserError; } }
        public Signal SimulationMayhemDownloadUserError { get { return _simulationMayhemDownloadUserError; } }
        public Signal SimulationMayhemDownloadStatsError { get { return _simulationMayhemDownloadStatsError; } }
    }
}
