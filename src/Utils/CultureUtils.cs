/*
 * Picks a CultureInfo for the game's language setting and uses it to format dates for display. For
 * the English setting it asks Android whether the device uses a 24-hour clock and turns the answer
 * into en-GB or en-US. The answer is cached in static fields, so the Java query succeeds at most
 * once. Dates in the current year are printed without the year, with the time added only on
 * request.
 */
using System;
using System.Globalization;
using UnityEngine;

using cyteria.bellevo.framework;
using Systems;
using Game;

namespace Utils
{
	public static class CultureUtils
	{
        /// <summary>
        /// Result of the Android query; it is only read once _formatDefined is true.
        /// </summary>
        static bool _is24HourFormat = true;

        static bool _formatDefined;

        static void Define24HourFormat()
        {
            if (_formatDefined)
                return;

            // Any failure in the Java calls is swallowed and leaves _formatDefined false, so the
            // query runs again on the next English lookup.
            try
            {
                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                using (AndroidJavaClass jclass = new AndroidJavaClass("android.text.format.DateFormat"))
                {
                    _is24HourFormat = jclass.CallStatic<bool>("is24HourFormat", jo);
                    _formatDefined = true;
                }
            }
            catch (Exception)
            {
            }
        }

		/// <summary>
		/// Gets information about current culture choosed.
		/// </summary>
		/// <returns>Current culture.</returns>
		public static CultureInfo GetCultureInfo()
		{
			switch (Singleton<GameSettings>.Instance.LanguageID)
			{
				case LangID.ENG_US:
                    if (!_formatDefined)
                    {
                        Define24HourFormat();
                    }
                
                    if (_formatDefined)
				    {
				        // The en-GB short time pattern is 24-hour and the en-US one is 12-hour, so
				        // this choice passes the device clock setting on to the "t" and "g"
				        // formats below.
				        return _is24HourFormat ? new CultureInfo("en-GB") : new CultureInfo("en-US");
				    }
                
                    // Fallback used when the device query has not succeeded.
                    return DefineConstants.IsRalrelia ? new CultureInfo("en-US") : new CultureInfo("en-GB");
				case LangID.FRE_FR:
					return new CultureInfo("fr-fr");
				case LangID.SPA_ES:
					return new CultureInfo("es-ES");
				case LangID.ITA_IT:
					return new CultureInfo("it-IT");
				case LangID.GER_DE:
					return new CultureInfo("de-DE");
				case LangID.POR_BR:
					return new CultureInfo("pt-BR");
				// Languages without a case use the thread's current culture.
				default:
					return CultureInfo.CurrentCulture;
			}
		}

        public static string GetLocalizedDateString(System.DateTime date, bool timeInResult = true)
		{
			CultureInfo cip = GetCultureInfo();

	        string outputString;
	        // In the current year, "m" gives day and month without the year, and the short time is
	        // appended only if requested. Other years use "g", short date plus short time, so
	        // timeInResult has no effect there.
	        if (DateTime.Now.Year == date.Year)
	        {
	            outputString = date.ToString("m", cip);
	            if (timeInResult)
	            {
	                outputString += " " + date.ToString("t", cip);
	            }
	        }
	        else
	        {
	            outputString = date.ToString("g", cip);
	        }

	        return outputString;
		}

	    public static string GetLocalizedDateStringFromString(string date, bool timeInResult = true)
	    {
	        DateTime time = DateTime.Now;
	        // TryParse sets the out value to default on failure, so it is reset to now; input that
	        // cannot be parsed therefore shows the current date and time.
	        if (!DateTime.TryParse(date, out time))
	            time = DateTime.Now;

	        return GetLocalizedDateString(time, timeInResult);
	    }
	}
}
