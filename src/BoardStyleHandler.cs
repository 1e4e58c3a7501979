/*
 * Drives one board-theme entry in a customization list. SetTheme stores the theme, and UpdateInfo
 * fills the icon, texts and buttons from it and from the saved store theme. The use handlers first
 * ask BoardsLocked, which shows a popup and blocks selection while an unfinished fall event the
 * player has not opted out of is running. Otherwise SetGameSettings saves the theme as the store
 * theme, signals the change and sends a tracking event.
 */
using cyteria.bellevo.framework;
using Game;
using MTX;
using Systems;
using UnityEngine;
using UnityEngine.UI;

public class BoardStyleHandler : MonoBehaviour 
{
    public Image BoardIcon;
    public GameObject BoardIconHighlight;
    public LocalizableText Name;
    public LocalizableText Description;
    public RectTransform Active;
    public Button UseButton;
    public Animator UseButtonHighlightAnimator;
    public Button EventUseButton;
    public Image Alarm;
    BoardTheme mTheme;

    [HideInInspector]
    public bool IsThemeNew;

    /// <summary>
    /// Does nothing when no theme is set or the theme is already the stored one, so tapping the
    /// active entry again neither re-saves nor re-tracks.
    /// </summary>
    private void SetGameSettings()
    {
        GameSettings instance = Singleton<GameSettings>.Instance;
        if (mTheme != null && instance.StoreTheme != mTheme.ThemeId)
        {
            instance.StoreTheme = mTheme.ThemeId;
            instance.SaveSettings(true);
            MTXSignals.UpdateCustomizeable.Send();
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_CUSTOM_BOARDS_INFO, mTheme.Name);
        }
    }

    public void OnUseButton()
    {
		if (!BoardsLocked())
		{
			SetGameSettings();
		}
        Singleton<Audio.AudioSignals>.Instance.Button.Send();
    }

    /// <summary>
    /// Only shows the locked popup when the event conditions hold; the result is discarded and no
    /// setting changes.
    /// </summary>
    public void OnActiveButton()
    {
		BoardsLocked();
        Singleton<Audio.AudioSignals>.Instance.Button.Send();
    }

    private bool BoardsLocked()
    {
        FallEventEvent ev = Singleton<Events_Manager>.Instance.FallEvent;
        if (ev != null && ev.IsEventGoing && !Systems.SaveManager.Instance.GetBool(ev.EventName + "_OptedOut", false))
        {
            // Tiered events unlock once every tier is fully completed; other events unlock once
            // all tasks are completed.
            bool locked = ev.IsTieredEvent ? !ev.AllTiersFullyCompleted : !ev.AllTasksCompleted;
            if (locked)
            {
                StringManager sm = StringManager.Instance;

                string header = sm.Localize("WE_2016_TXT_EVENT_NAME_STRID");
                string message = sm.Localize("EVENT_BOARDS_LOCKED_STRID");
                string ok = sm.Localize("DIAG_GOTIT_STRID");

                PopupDlgView.Create(header, message, ok, true, TextAnchor.MiddleCenter);
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Same as OnUseButton, except the button sound plays before the lock check and any popup.
	/// </summary>
	public void OnMainButton()
    {
        Singleton<Audio.AudioSignals>.Instance.Button.Send();
		if (!BoardsLocked())
		{
			SetGameSettings();
		}
    }

    public void SetTheme(BoardTheme theme)
    {
        mTheme = theme;
        UpdateInfo();
    }

    public void UpdateInfo()
    {
        if (mTheme != null)
        {
            // A theme counts as used when its id equals the saved store theme; this drives the
            // Active marker, the buttons and the highlight.
            bool usedTheme = (Singleton<GameSettings>.Instance.StoreTheme == mTheme.ThemeId);
            BoardIcon.sprite = mTheme.Icon;
            Name.stringID = mTheme.NameStringID;
            Description.stringID = mTheme.DescriptionStringID;

            IsThemeNew = ThemeManager.Instance.IsThemeNew(mTheme);
            CoroutineCreator.Instance.StartCoroutine(CheckIfNeedEventHighlight(IsThemeNew, mTheme, usedTheme));

            Active.gameObject.SetActive(usedTheme);
            UseButton.gameObject.SetActive(!usedTheme);
        }
        else
        {
            BoardIcon.sprite = null;

            Name.stringID = string.Empty;
            Name.text = string.Empty;

            Description.stringID = string.Empty;
            Description.text = string.Empty;

            Active.gameObject.SetActive(false);
            UseButton.gameObject.SetActive(false);
        }

        // This block runs after both branches and overrides UseButton. During a running, not
        // opted-out event whose tasks are not all completed, the event button replaces the normal
        // use button. Either button is shown only while the Active marker is hidden.
        FallEventEvent ev = Singleton<Events_Manager>.Instance.FallEvent;
        if (ev != null && ev.IsEventGoing && !Systems.SaveManager.Instance.GetBool(ev.EventName + "_OptedOut", false) && !ev.AllTasksCompleted)
        {
            EventUseButton.gameObject.SetActive(!Active.gameObject.activeSelf);
            UseButton.gameObject.SetActive(false);
        }
        else
        {
            EventUseButton.gameObject.SetActive(false);
            UseButton.gameObject.SetActive(!Active.gameObject.activeSelf);
        }
    }

    System.Collections.IEnumerator CheckIfNeedEventHighlight(bool newTheme, BoardTheme theme, bool currentlyInUse)
    {
        bool highlight = false;
        // Highlights only a new theme flagged HighlightIfNew that is not already in use.
        if (newTheme && theme.HighlightIfNew == true && !currentlyInUse)
        {
            highlight = true;
        }
        BoardIconHighlight.SetActive(highlight);

        // The icon highlight is set at once, but the button animator bool waits until the end of
        // the frame.
        yield return new WaitForEndOfFrame();

        UseButtonHighlightAnimator.SetBool("Active", highlight);
    }
}
