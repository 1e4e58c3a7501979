/*
 * Exposes read-only ad settings. These cover global switches, banner unit ids and a vertical
 * alignment for each screen and orientation, and the interstitial settings for three play modes:
 * Normal, Speed and MultiAI. Each mode has its own values for cellular connections.
 */
namespace Ads
{
	public interface IAdConstants
	{
		bool 	AdsEnabled							{ get; }
		int 	AdsDelayOnError						{ get; }
		
		bool 	AdsExtendedLogging 					{ get; }
		
		int 	AdsBannerCycleTime					{ get; }		
		string 	AdsBannerPortraitUnitId				{ get; }		
		string 	AdsBannerLandscapeUnitId			{ get; }		
		
		/// <summary>
		/// Only five screen and orientation pairs have a banner alignment here.
		/// </summary>
		Utils.UIUtils.VerticalAlignment AdsBannerLandscapeMainMenuPosition 		{ get; }
		Utils.UIUtils.VerticalAlignment AdsBannerPortraitMainMenuPosition 		{ get; }
		Utils.UIUtils.VerticalAlignment AdsBannerPortraitGameBoardPosition 		{ get; }
		Utils.UIUtils.VerticalAlignment AdsBannerLandscapeDictionaryPosition 	{ get; }
		Utils.UIUtils.VerticalAlignment AdsBannerPortraitDictionaryPosition 	{ get; }
		
		int 	AdsInterstitialSecondsBeforeSkip  	{ get; }
		string 	AdsInterstitialUnitId 				{ get; }
		bool 	AdsImaEnabled 						{ get; }
		string 	AdsImaTag 							{ get; }
		int		AdsInterstitialLoadinScreenWatchdogTime { get; }
		
		/// <summary>
		/// The Normal, Speed and MultiAI blocks each have the same six members, two switches and
		/// four counts. A new mode needs all six, including the cellular variants.
		/// </summary>
		bool 	AdsNormalImaEnabledCellular 				{ get; }
		bool 	AdsNormalInterstitialEnabledCellular 		{ get; }
		
		int 	AdsNormalInterstitialTurnsPerAd 			{ get; }		
		int 	AdsNormalInterstitialTurnsPerAdCellular 	{ get; }		
		int 	AdsNormalInterstitialStandardToIma	 		{ get; }			
		int 	AdsNormalInterstitialStandardToImaCellular 	{ get; }			
		

		bool 	AdsSpeedImaEnabledCellular  				{ get; }		
		bool 	AdsSpeedInterstitialEnabledCellular 		{ get; }
		
		int 	AdsSpeedInterstitialTurnsPerAd 				{ get; }		
		int 	AdsSpeedInterstitialTurnsPerAdCellular 		{ get; }		
		int 	AdsSpeedInterstitialStandardToIma	 		{ get; }			
		int 	AdsSpeedInterstitialStandardToImaCellular	{ get; }			
		

		bool 	AdsMultiAIImaEnabledCellular  				{ get; }		
		bool 	AdsMultiAIInterstitialEnabledCellular 		{ get; }		
		int 	AdsMultiAIInterstitialTurnsPerAd 			{ get; }	
		int 	AdsMultiAIInterstitialTurnsPerAdCellular 	{ get; }	
		int 	AdsMultiAIInterstitialStandardToIma	 		{ get; }		
		int 	AdsMultiAIInterstitialStandardToImaCellular { get; }		
	}
}
