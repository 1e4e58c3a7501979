// Stands in for the Nimble SDK's tracking switch (NimbleBridge_Tracking) and application
// environment (NimbleBridge_ApplicationEnvironment). Tracking only records whether it is on and
// logs changes; the language is the host's UI language.
using System.Globalization;

public class NimbleBridge_Tracking
{
    private static readonly NimbleBridge_Tracking s_component = new NimbleBridge_Tracking();

    private bool _enabled;

    public static NimbleBridge_Tracking GetComponent()
    {
        return s_component;
    }

    public bool IsEnabled()
    {
        return _enabled;
    }

    public void SetEnabled(bool enable)
    {
        if (_enabled != enable)
        {
            UnityEngine.Debug.Log("Nimble tracking (stand-in): " + (enable ? "enabled" : "disabled"));
        }
        _enabled = enable;
    }
}

public class NimbleBridge_ApplicationEnvironment
{
    private static readonly NimbleBridge_ApplicationEnvironment s_component = new NimbleBridge_ApplicationEnvironment();

    public static NimbleBridge_ApplicationEnvironment GetComponent()
    {
        return s_component;
    }

    /// <summary>Two-letter code of the host's UI language, e.g. "en" or "fr".</summary>
    public string GetApplicationLanguageCode()
    {
        return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
    }
}
