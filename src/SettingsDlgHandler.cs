/*
 * Holds the settings dialog's buttons, sliders and connection sprites, and turns UI events into
 * calls on the owning SettingsPageView. The three legal-link buttons instead open a localized URL
 * directly through Application.OpenURL. SettingsView casts the handler's View, so the forwarding
 * callbacks require that view to be a SettingsPageView.
 */
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;

/// <summary>
/// Implement Settings dialog MVC handler.
/// </summary>
public class SettingsDlgHandler : BaseViewHandler
{
    #region Component references
    public Button FBButton;
    public Button OriginButton;
    public Button LanguageSelectButton;
    public Slider EffectsSlider;
    /// <summary>
    /// A Slider used as a switch; OnShareSwitchChanged passes its float value on unchanged.
    /// </summary>
    public Slider ShareSwitch;
    public Sprite ConnectedOnSprite;
    public Sprite ConnectedOffSprite;
    #endregion Component references

    #region Callbacks
    public SettingsPageView SettingsView { get { return View as SettingsPageView; } }
    #region UI Callbacks
    public void OnEffectsChanged(float value)
    {
        SettingsView.OnEffectsChanged(value);
    }

    public void OnShareSwitchChanged(float value)
    {
        SettingsView.OnShareSwitchChanged(value);
    }

    public void OnEULAPressed()
    {
        // The URL is looked up as a localized string, so each language can point to its own page.
        Application.OpenURL(StringManager.Instance.Localize("LNK_TXT_UA_STRID"));
    }

    public void OnPACPressed()
    {
        Application.OpenURL(StringManager.Instance.Localize("LNK_TXT_PRVCYPLCY_STRID"));
    }

    public void OnTOSPressed()
    {
        Application.OpenURL(StringManager.Instance.Localize("LNK_TXT_TOS_STRID"));
    }

    public void OnMenuLanguagePressed()
    {
        SettingsView.OnMenuLanguagePressed();
    }

    public void OnStorePressed()
    {
        SettingsView.OnStorePressed();
    }

    public void OnHelpPressed()
    {
        SettingsView.OnHelpPressed();
    }

    public void OnFBConnectPressed()
    {
        SettingsView.OnFBConnectPressed();
    }

    public void OnOriginConnectPressed()
    {
        SettingsView.OnOriginConnectPressed();
    }
    public void OnAboutPressed()
    {
        SettingsView.OnAboutPressed();
    }

    public void OnCreditsPressed()
    {
        SettingsView.OnCreditsPressed();
    }

    public void OnShareSwitchInfoPressed()
    {
        SettingsView.OnShareSwitchInfoPressed();
    }
    #endregion UI Callbacks

    #endregion Callbacks
}
