/*
 * Holds one shared set of strange Signal objects for ad events, grouped by source: native popups
 * and views, AdMob banners, IMA video ads, interstitials, ad-disabling state and full-screen
 * completion. Each signal is created once as a field initializer and exposed only through a
 * getter, so every poster and listener that goes through the single instance uses the same Signal
 * object. Listeners cannot replace a signal, only post to it or subscribe to it. In this document
 * GoogleIMAManager posts the IMA, content pause and resume, and FullScreenAdComplete signals.
 */
using UnityEngine;
using strange.extensions.signal.impl;
using cyteria.bellevo.framework;

namespace Ads
{
	/// <summary>
	/// Singleton&lt;AdSignals&gt; supplies the shared Instance that other code, such as
	/// GoogleIMAManager, uses to reach these signals.
	/// </summary>
	public class AdSignals : Singleton<AdSignals>
	{
		#region UnityNative
		private Signal _popupOpened = new Signal();
		private Signal _popupClosed = new Signal();
		
		private Signal _viewOpened = new Signal();
		private Signal _viewClosed = new Signal();
		
		private Signal _parentWindowAnimationStarted = new Signal();
		private Signal _parentWindowAnimationStopped = new Signal();

		public Signal PopupOpened { get { return _popupOpened; } }
		public Signal PopupClosed { get { return _popupClosed; } }
		public Signal ViewOpened { get { return _viewOpened; } }
		public Signal ViewClosed { get { return _viewClosed; } }
		
		public Signal ParentWindowAnimationStarted { get { return _parentWindowAnimationStarted; } }
		public Signal ParentWindowAnimationStopped { get { return _parentWindowAnimationStopped; } }
		#endregion
		
		#region Admob banner
		private Signal<string> _bannerFailedToLoad = new Signal<string>(); // Send error string from AdManager on banner error.
		
		private Signal _bannerClosed = new Signal();
		private Signal _bannerClosing = new Signal();
		private Signal _bannerLeftApplication = new Signal();
		private Signal _bannerLoaded = new Signal();
		/// <summary>
		/// Carries the new banner placement as an int payload.
		/// </summary>
		private Signal<int> _bannerPlacementChanged = new Signal<int>();
		private Signal _bannerOpened = new Signal();
		
		public Signal<string> BannerFailedToLoad { get { return _bannerFailedToLoad; } }
		public Signal BannerClosed { get { return _bannerClosed; } }
		public Signal BannerClosing { get { return _bannerClosing; } }
		public Signal BannerLeftApplication { get { return _bannerLeftApplication; } }
		public Signal BannerLoaded { get { return _bannerLoaded; } }
		public Signal BannerOpened { get { return _bannerOpened; } }
		public Signal<int> BannerPlacementChanged { get { return _bannerPlacementChanged; } }
		#endregion

		#region Admob IMA
		/// <summary>
		/// GoogleIMAManager posts the pause signal on each IMA pause request, and the resume signal
		/// only once after a pause it has seen, so listeners get matched pairs.
		/// </summary>
		private Signal _imaContentPauseRequested = new Signal();
		private Signal _imaContentResumeRequested = new Signal();
		private Signal _imaLoaded = new Signal();
		private Signal _imaOpened = new Signal();
		/// <summary>
		/// Carries the IMA error description and is posted just before FullScreenAdComplete on an
		/// IMA error.
		/// </summary>
		private Signal<string> _imaFailed = new Signal<string>();
		
		public Signal IMAContentPauseRequested { get { return _imaContentPauseRequested; } }
		public Signal IMAContentResumeRequested { get { return _imaContentResumeRequested; } }
		public Signal ImaLoaded { get { return _imaLoaded; } }
		public Signal ImaOpened { get { return _imaOpened; } }
		public Signal<string> ImaFailed { get { return _imaFailed; } }
		#endregion

		#region Admob interstitial
		private Signal<string> _interstitialFailedToLoad = new Signal<string>(); // Send error string from AdManager on interstitial error.
		
		private Signal _interstitialClosed = new Signal();
		private Signal _interstitialClosing = new Signal();
		private Signal _interstitialLeftApplication = new Signal();
		private Signal _interstitialLoaded = new Signal();
		private Signal _interstitialOpened = new Signal();

		public Signal<string> InterstitialFailedToLoad { get { return _interstitialFailedToLoad; } }
		public Signal InterstitialClosed { get { return _interstitialClosed; } }
		public Signal InterstitialClosing { get { return _interstitialClosing; } }
		public Signal InterstitialLeftApplication { get { return _interstitialLeftApplication; } }
		public Signal InterstitialLoaded { get { return _interstitialLoaded; } }
		public Signal InterstitialOpened { get { return _interstitialOpened; } }

		/// <summary>
		/// A parameterless signal, grouped with the interstitial signals.
		/// </summary>
		private Signal _blockFullScreenAdsOnce = new Signal();
		public Signal BlockFullScreenAdsOnce { get { return _blockFullScreenAdsOnce; } }
		#endregion
		
		#region Ads state
		/// <summary>
		/// Each ads-state signal carries a bool flag as its payload, except the award one below,
		/// which carries a string.
		/// </summary>
		private Signal<bool> _wasUpgradedFromPaid = new Signal<bool>();
		private Signal<bool> _temporaryDisableAds = new Signal<bool>();
		private Signal<bool> _adsDisabledBySubsciption = new Signal<bool>();

		private Signal<string> _adsDisabledByAward = new Signal<string>();
		
		public Signal<bool> WasUpgradedFromPaid { get { return _wasUpgradedFromPaid; } }
		public Signal<bool> TemporaryDisableAds { get { return _temporaryDisableAds; } }
		public Signal<bool> AdsDisabledBySubscription { get { return _adsDisabledBySubsciption; } }

		public Signal<string> AdsDisabledByAward { get { return _adsDisabledByAward; } }
		
		#endregion

		#region ads complete

		/// <summary>
		/// Posted by GoogleIMAManager when all IMA ads complete, when an ad is skipped and when an
		/// IMA error occurs, so listeners learn the full-screen ad is over whatever the outcome.
		/// </summary>
		private Signal _fullScreenAdComplete = new Signal();
		public Signal FullScreenAdComplete { get { return _fullScreenAdComplete; } }

		#endregion
	}
}
