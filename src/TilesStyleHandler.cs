/*
 * Shows one tile theme in a list row and lets the player make it the stored tileset. SetTheme
 * stores the theme and calls UpdateInfo, which fills in the icon and localized text, shows either
 * the active marker or the use button, and starts the highlight coroutine. Both button handlers
 * play the click sound and go through SetGameSettings, which saves and broadcasts only when the
 * stored choice actually changes.
 */
using UnityEngine;
using UnityEngine.UI;
using strange.extensions.signal.impl;
using Audio;
using Systems;
using cyteria.bellevo.framework;
using System.Collections;
using System.Collections.Generic;

public class TilesStyleHandler : MonoBehaviour
{
    public Image TileIcon;
    public GameObject TileIconHighlight;
    public LocalizableText Name;
    public LocalizableText Description;
    public RectTransform Active;
    public Button UseButton;
    public Animator UseButtonHighlightAnimator;
    public Image Alarm;
    
    private Game.TileTheme _theme;

    [HideInInspector]
    public bool IsThemeNew = false;

    #region private_interface

    /// <summary>
    /// Does nothing when no theme is set or the theme is already stored, so repeated taps don't
    /// resave settings, repost the update signal or send a second tracking event.
    /// </summary>
    private void SetGameSettings()
    {
        GameSettings gameSettings = Singleton<GameSettings>.Instance;

        if(_theme != null
           && gameSettings.StoreTileset != _theme.ThemeId)
        {
            gameSettings.StoreTileset = _theme.ThemeId;
            gameSettings.SaveSettings(true);
            MTX.MTXSignals.UpdateCustomizeable.Post();
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_CUSTOM_SKIN_INFO, _theme.Name);
        }
    }

    #endregion

    #region public_interface

    public void OnUseButton()
    {
        Singleton<AudioSignals>.Instance.Button.Send();

        SetGameSettings();
    }

    public void OnMainButton()
    {
        Singleton<AudioSignals>.Instance.Button.Send();

        SetGameSettings();
    }

    public void SetTheme(Game.TileTheme theme)
    {
        this._theme = theme;
        UpdateInfo();
    }

    public void UpdateInfo()
    {
        if(_theme != null)
        {
            // Exactly one of the active marker and the use button ends up visible, decided by
            // whether the stored tileset id equals this theme's id.
            bool active = Singleton<GameSettings>.Instance.StoreTileset == _theme.ThemeId;

            TileIcon.sprite = _theme.Icon;

            Name.stringID = _theme.NameStringID;
            Description.stringID = _theme.DescriptionStringID;
            
            IsThemeNew = Singleton<Game.ThemeManager>.Instance.IsTilesetNew(_theme);
            CoroutineCreator.Instance.StartCoroutine(CheckIfNeedEventHighlight(IsThemeNew, _theme, active));

            Active.gameObject.SetActive(active);
            UseButton.gameObject.SetActive(!active);
        }
        else
        {
            // With no theme, both the string ids and the displayed text are cleared, and neither
            // the marker nor the use button is shown.
            TileIcon.sprite = null;
            Name.stringID = string.Empty;
            Name.text = string.Empty;
            Description.stringID = string.Empty;
            Description.text = string.Empty;
            Active.gameObject.SetActive(false);
            UseButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Highlights only a theme that is new, flagged HighlightIfNew and not in use; the icon
    /// highlight switches at once, while the animator's "Active" flag is set after the end of the
    /// frame.
    /// </summary>
    private IEnumerator CheckIfNeedEventHighlight(bool newTheme, Game.TileTheme theme, bool currentlyInUse)
    {
        var highlight = false;
        if (newTheme && theme.HighlightIfNew && !currentlyInUse)
        {
            highlight = true;
        }

        TileIconHighlight.SetActive(highlight);

        yield return new WaitForEndOfFrame();
        UseButtonHighlightAnimator.SetBool("Active", highlight);
    }
    #endregion
}
