// Stands in for the Google IMA video-ad bridge. No ad is ever loaded on this host: a load request
// is logged and stays unanswered, so none of the events is raised.
using System;

namespace GoogleIMA.Api
{
    public class ImaErrorEventArgs : EventArgs
    {
        public string ErrorDescription { get; set; }
    }

    public class GoogleImaManager
    {
        public event EventHandler<EventArgs> ImaAdLoaded;
        public event EventHandler<EventArgs> ImaAllAdsCompleted;
        public event EventHandler<EventArgs> ImaClicked;
        public event EventHandler<EventArgs> ImaCompleted;
        public event EventHandler<EventArgs> ImaContentPauseRequested;
        public event EventHandler<EventArgs> ImaContentResumeRequested;
        public event EventHandler<ImaErrorEventArgs> ImaError;
        public event EventHandler<EventArgs> ImaFirstQuartile;
        public event EventHandler<EventArgs> ImaMidPoint;
        public event EventHandler<EventArgs> ImaPaused;
        public event EventHandler<EventArgs> ImaResumed;
        public event EventHandler<EventArgs> ImaSkipped;
        public event EventHandler<EventArgs> ImaStarted;
        public event EventHandler<EventArgs> ImaThirdQuartile;

        public void SwitchExtendedLogging(bool enabled)
        {
        }

        public void LoadAd(string adTagUrl)
        {
            UnityEngine.Debug.Log("Google IMA (stand-in): no ad for " + adTagUrl);
        }

        public void Show(int skipButtonDelayInSeconds)
        {
        }

        public void Dismiss()
        {
        }
    }
}
