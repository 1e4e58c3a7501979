using GoogleMobileAds.Api;

namespace Ads
{
	/// <summary>
	/// Shared pieces of the Google ad code: the request every load sends and the banner positions.
	/// </summary>
	public static class GoogleAdsUtils
	{
		/// <summary>
		/// Where a banner sits: the screen edge in portrait, the side and edge in landscape.
		/// </summary>
		public enum BannerPosition
		{
			PortraitTop,
			PortraitBottom,
			LandscapeLeftTop,
			LandscapeLeftBottom,
			LandscapeRightTop,
			LandscapeRightBottom
		}

		/// <summary>
		/// An ad request carrying the game's mediation extras.
		/// </summary>
		public static AdRequest CreateAdRequest()
		{
			return new AdRequest.Builder()
				.AddMediationExtras(new MediationExtrasScrabble())
				.Build();
		}
	}
}
