/*
 * Periodically fetches a best word with its score, dictionary and player from the network, and
 * tells one listener whether the feature is enabled and has a word. Initialize subscribes to
 * remote-constants changes and to the life cycle. On each frame, LC_OnUpdate sends a request when
 * the feature is enabled, the client is connected and logged in, no request is pending, and the
 * refresh timeout has passed. The request callbacks store the result, clear _requestSent and set
 * _lastReceivedTime, which schedules the next request; backdating that time forces a quick retry.
 * LifeCycle must be injected before Initialize runs.
 */
using System;
using System.Collections.Generic;
using strange.extensions.signal.impl;
using cyteria.bellevo.framework;
using Network;
using RemoteConstants;
using Systems;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Manages BestWord retrieval
    /// </summary>
    public class TBWOTD_Manager : Singleton<TBWOTD_Manager>, IInitializable, ILifeCycleListener, ILoggable, IGameDataListener, IUserManagerListener
    {
        #region Constants

        /// <summary>
        /// Seconds to wait before retrying after a failed, cancelled, invalid or empty response.
        /// </summary>
        private const int RESEND_TIME_AFTER_FAILURE = 15;

        #endregion Constants

        #region Private Fields

        private bool _enabled = false;
        /// <summary>
        /// True while a request is outstanding, so only one is sent at a time.
        /// </summary>
        private bool _requestSent = false;
        /// <summary>
        /// Time.time of the last accepted response. Zero means none yet, which lets the first
        /// request go out at once.
        /// </summary>
        private float _lastReceivedTime = 0.0f;
        private IBestWordListener _listener;

        #endregion // Private Fields

        #region Constructor

        public TBWOTD_Manager() : base()
        {}

        #endregion // Constructor

        #region Public Properties

        [Inject]
        public ILifeCycle LifeCycle { get; set; }

        /// <summary>
        /// False until remote constants enable the feature and a word with a positive score has
        /// been received.
        /// </summary>
        private bool EnabledAndHasWord
        {
            get
            {
                return _enabled && BestWordScore > 0;
            }
        }
        public int BestWordScore { get; private set; }
        public string BestWord { get; private set; }
        public string MayhemID { get; private set; }
        public string BestWordDictionary { get; private set; }
        public User BestWordUser { get; private set; }

        /// <summary>
        /// Replaces any previous listener and notifies the new one immediately with the current
        /// state.
        /// </summary>
        public void SetBestWordListener(IBestWordListener listener)
        {
            _listener = listener;
            NotifyListener();
        }

        #endregion // Public Properties

        #region IInitializable methods
        /// <summary>
        /// Applies remote constants at once if they have already arrived, because their signal may
        /// have fired before this listener was added.
        /// </summary>
        public void Initialize(InstanceInitializedCallback initializedCallback = null)
        {
            GameSignals.Instance.NewRemoteConstants.AddListener(OnNewRemoteConstants);

            if (RemoteConstantsManager.Instance.RemoteConstantsReceived)
                OnNewRemoteConstants();

            LifeCycle.AddListener(this);

            if (initializedCallback != null)
                initializedCallback(this);
        }

        public override void Shutdown()
        {
            GameSignals.Instance.NewRemoteConstants.RemoveListener(OnNewRemoteConstants);
            base.Shutdown();
        }

        /// <summary>
        /// Only ever turns the feature on, and only for a user who is not underage; nothing in this
        /// class sets _enabled back to false.
        /// </summary>
        public void OnNewRemoteConstants()
        {
            if ((RemoteConstantsManager.Instance.BestWord_Enabled) && (AgeComplianceManager.Instance.IsUserUnderage() == false))
            {
                _enabled = true;
                NotifyListener();
            }
        }

        #endregion

        #region IGameDataListener implementation

        /// <summary>
        /// Every rejected response below backdates _lastReceivedTime so the refresh check expires
        /// after RESEND_TIME_AFTER_FAILURE seconds. Example: with a 10-minute refresh timeout (600
        /// s) at Time.time 1000, the value becomes 1000 - 600 + 15 = 415, and LC_OnUpdate waits
        /// until Time.time passes 1015.
        /// </summary>
        public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
        {
            HTTPMayhemGetBestWord bestWordGameData = gameData as HTTPMayhemGetBestWord;
            if (bestWordGameData == null)
            {
                // Invalid response, retry after RESEND_TIME_AFTER_FAILURE seconds
                _lastReceivedTime = Time.time - RemoteConstantsManager.Instance.BestWord_RefreshTimeout * 60 + RESEND_TIME_AFTER_FAILURE;
                _requestSent = false;
                return;
            }

            NetworkError transmissionError = NetworkUtils.GetError(bestWordGameData);
            if (transmissionError != NetworkError.errorNone)
            {
                if (this.IsLogEnabled())
                    this.Log("ERROR. HTTPMayhemGetBestWord::OnRequestSucceed(): " + transmissionError.ToString());

                // Invalid response, retry after RESEND_TIME_AFTER_FAILURE seconds
                _lastReceivedTime = Time.time - RemoteConstantsManager.Instance.BestWord_RefreshTimeout * 60 + RESEND_TIME_AFTER_FAILURE;
                _requestSent = false;
                return;
            }

            // A missing word or a non-positive score is treated like a failure, so the old values
            // are kept and a retry follows shortly.
            if (string.IsNullOrEmpty(bestWordGameData.BestWord) || bestWordGameData.Score <= 0)
            {
                // No back end data, sleep 15 seconds
                _lastReceivedTime = Time.time - RemoteConstantsManager.Instance.BestWord_RefreshTimeout * 60 + RESEND_TIME_AFTER_FAILURE;
                _requestSent = false;
                return;
            }

            BestWord = string.Copy(bestWordGameData.BestWord);
            BestWordScore = bestWordGameData.Score;
            BestWordDictionary = string.Copy(bestWordGameData.Dictionary);

            // Creates and downloads the player only when the id changes. MayhemID is updated
            // afterwards, so a repeated id skips the download. If no client is logged in, MayhemID
            // stays unchanged and a later response tries again.
            if ((MayhemID != bestWordGameData.MayhemID) && !string.IsNullOrEmpty(bestWordGameData.MayhemID) && (NetworkClient.Instance.MainLoggedInClient != null))
            {
                BestWordUser = NetworkClient.Instance.MainLoggedInClient.CreateUserFromMayhemID(bestWordGameData.MayhemID);

                List<User> usersToDownload = new List<User>();
                usersToDownload.Add(BestWordUser);
                NetworkClient.Instance.MainLoggedInClient.DownloadUsersInfo(this, usersToDownload);

                MayhemID = string.Copy(bestWordGameData.MayhemID);
            }

            NotifyListener();

            // Marks a successful response, which delays the next request by the full refresh
            // timeout.
            _lastReceivedTime = Time.time;
            _requestSent = false;
        }

        /// <summary>
        /// Both failure callbacks use the same backdating as invalid responses, so a retry follows
        /// after RESEND_TIME_AFTER_FAILURE seconds.
        /// </summary>
        public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
        {
            _requestSent = false;
            _lastReceivedTime = Time.time - RemoteConstantsManager.Instance.BestWord_RefreshTimeout * 60 + RESEND_TIME_AFTER_FAILURE;
        }

        public void OnRequestCancelled(RequestType requestType)
        {
            _requestSent = false;
            _lastReceivedTime = Time.time - RemoteConstantsManager.Instance.BestWord_RefreshTimeout * 60 + RESEND_TIME_AFTER_FAILURE;
        }

        #endregion // IGameDataListener implementation

        #region Private methods

        private void NotifyListener()
        {
            if (_listener != null)
                _listener.BestWordEnabledAndHasWord(EnabledAndHasWord);
        }
        #endregion //Private methods

        #region IUserManagerListener implementation

        /// <summary>
        /// User download results are ignored; BestWordUser is exposed whether or not its info has
        /// arrived.
        /// </summary>
        public void OnUsersDownloadSuccess()
        {
            // no need
        }

        public void OnUsersDownloadFailure(Signal signal)
        {
            // no need
        }

        #endregion // IUserManagerListener implementation

        #region ILifeCycleListener implementation

        /// <summary>
        /// Removes itself from the life cycle on quit so no further updates reach it.
        /// </summary>
        public void LC_OnApplicationQuit()
        {
            this.LifeCycle.RemoveListener(this);
        }

        public void LC_OnPause(bool pause)
        {}

        public void LC_OnFocusChanged(bool focus)
        {}

        public void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
        {}

        public void LC_OnUpdate(float dt)
        {
            if ((_enabled == false) || (NetworkState.IsConnectedToMayhem() == false))
                return;

            if (NetworkClient.Instance.MainLoggedInClient == null)
                return;

            if (_requestSent)
                return;

            // Skips while the last response is younger than the refresh timeout, which is given in
            // minutes and converted to seconds here.
            if ((Math.Abs(_lastReceivedTime) >= float.Epsilon) && (Time.time - _lastReceivedTime <= RemoteConstantsManager.Instance.BestWord_RefreshTimeout * 60))
                return;

            // Set before sending so later frames do not send again; every request callback clears
            // it.
            _requestSent = true;
            NetworkClient.Instance.MainLoggedInClient.GetBestWord(this);
        }

        public void LC_OnUpdateGUI()
        {}

        public void LC_OnTouch (TouchPhase touchPhase, Vector2 position, int touchID)
        {}

        #endregion ILifeCycle implementation

        #region interface IBestWordListener

        /// <summary>
        /// Implemented by whatever shows or hides the best-word feature; it receives
        /// EnabledAndHasWord.
        /// </summary>
        public interface IBestWordListener
        {
            void BestWordEnabledAndHasWord(bool isEnabled);
        }

        #endregion // IBestWordListener
    }
}
