/*
 * Controls banner and interstitial ads: it loads settings, loads and shows or hides ads, and
 * reports each ad's lifecycle through signals, while also listening to application lifecycle
 * events.
 */
using UnityEngine;
using strange.extensions.signal.impl;

namespace cyteria.bellevo.framework
{
	public interface IAdvertismentManager : ILifeCycleListener
	{
		/// <summary>
		/// The two failed-to-load signals carry a string; every other signal here carries no
		/// payload.
		/// </summary>
		Signal<string>					BannerFailedToLoad			{ get; }
		Signal							BannerClosed				{ get; }
		Signal							BannerClosing				{ get; }
		Signal							BannerLeftApplication		{ get; }
		Signal							BannerLoaded				{ get; }
		Signal							BannerOpened				{ get; }

		Signal<string>					InterstitialFailedToLoad	{ get; }
		Signal							InterstitialClosed			{ get; }
		Signal							InterstitialClosing			{ get; }
		Signal							InterstitialLeftApplication	{ get; }
		Signal							InterstitialLoaded			{ get; }
		Signal							InterstitialOpened			{ get; }

		void LoadSettings();

		void LoadBanner ();
		void ShowBanner ();
		void HideBanner ();

		void LoadInterstitial ();
		void ShowInterstitial ();
		void ShowIMA ();

		void Destroy ();
	}
}
