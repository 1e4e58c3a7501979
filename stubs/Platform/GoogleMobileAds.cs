// Stands in for the Google Mobile Ads SDK (interstitials and mediation extras). No ad is ever
// loaded on this host: a load request is logged and stays unanswered, IsLoaded is always false.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    /// <summary>Message names the ad network that filled the request.</summary>
    public class AdLoadedEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class AdRequest
    {
        private readonly List<Mediation.MediationExtras> _mediationExtras;

        private AdRequest(List<Mediation.MediationExtras> mediationExtras)
        {
            _mediationExtras = mediationExtras;
        }

        public List<Mediation.MediationExtras> MediationExtras
        {
            get { return _mediationExtras; }
        }

        public class Builder
        {
            private readonly List<Mediation.MediationExtras> _mediationExtras = new List<Mediation.MediationExtras>();

            public Builder AddMediationExtras(Mediation.MediationExtras extras)
            {
                _mediationExtras.Add(extras);
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest(new List<Mediation.MediationExtras>(_mediationExtras));
            }
        }
    }

    public class InterstitialAd
    {
        private readonly string _adUnitId;

        public event EventHandler<AdLoadedEventArgs> AdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
        public event EventHandler<EventArgs> AdOpened;
        public event EventHandler<EventArgs> AdClosing;
        public event EventHandler<EventArgs> AdClosed;
        public event EventHandler<EventArgs> AdLeftApplication;

        public InterstitialAd(string adUnitId)
        {
            _adUnitId = adUnitId;
        }

        public void SwitchExtendedLogging(bool enabled)
        {
        }

        public void LoadAd(AdRequest request)
        {
            UnityEngine.Debug.Log("Google Mobile Ads (stand-in): no ad for " + _adUnitId);
        }

        public bool IsLoaded()
        {
            return false;
        }

        public void Show()
        {
        }

        public void Destroy()
        {
        }
    }
}

namespace GoogleMobileAds.Api.Mediation
{
    /// <summary>
    /// Extra parameters for a mediation network, built on the device by the named native class.
    /// </summary>
    public abstract class MediationExtras
    {
        public Dictionary<string, string> Extras { get; protected set; }

        public abstract string AndroidMediationExtraBuilderClassName { get; }

        public abstract string IOSMediationExtraBuilderClassName { get; }
    }
}
