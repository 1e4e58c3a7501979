/*
 * Drives a four-card how-to-play carousel for the fall event. The card index decides which arrows,
 * dots, caption and image are shown, and on card 0 of a tiered event a tier-specific card replaces
 * the regular one. SetInitialValues must run before SetCardBasedOnIndex, because the card logic
 * reads the stored event. Previous and next presses move the index and redraw. Got It appears only
 * on the last card; it marks the tutorial done, stores a welcome flag, joins the event and closes
 * the view. The exit button is shown only after the tutorial has been completed.
 */
using Systems;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI; // Image
using cyteria.bellevo.framework;


public class HowToPlayEventHandler : BasePopupHandler 
{
    [Header ("Tiered First Card")]
    public GameObject TieredCardContainer;
    public LocalizableText TieredCaption;
    public Image TieredImage;
    public List<GameObject> TierArrows;

    [Header ("Regular Card")]
    public GameObject RegCardContainer;
    public LocalizableText RegCardCaption;
    public Image CardImage;

    [Header ("Buttons")]
    public Button ExitButton;
    public List<Image> Radials;
    public Button PrevCardHitBox;
    public RectTransform PrevCardArrow;
    public Animator PrevCardArrowAnim;
    public Button NextCardHitBox;
    public RectTransform NextCardArrow;
    public Animator NextCardArrowAnim;
    public Button GotItButton;
    public Animator GotItButtonAnim;

    [Header ("Card Possibilites")]
    public List<Sprite> PossTieredCardImages;
    public List<Sprite> PossRegCardImages;
    public List<string> PossRegCardCaptions;
    public List<Sprite> PossRadials;

    /// <summary>
    /// The cards run from 0 to 3. Radials and the regular image and caption lists are indexed up to
    /// this value, so each needs at least four entries.
    /// </summary>
    private const int LastCardIndex = 3;

    private Game.FallEventEvent _fallEvent;
    private bool hasCompletedTutorial;

    /// <summary>
    /// Starts at 0 and changes only through the previous and next handlers, whose buttons are
    /// hidden at the two ends.
    /// </summary>
    private int CurrentCardIndex;

    private HowToPlayEventView HowToPlayView { get { return View as HowToPlayEventView; } }
        
    public void OnPreviousButtonPressed()
    {
        // The previous button is hidden on card 0, and that is what keeps the index from going
        // below zero.
        --CurrentCardIndex;
        SetCardBasedOnIndex ();
    }

    public void OnNextButtonPressed()
    {
        ++CurrentCardIndex;
        SetCardBasedOnIndex ();
    }

    public void SetCardBasedOnIndex()
    {
        SetButtons ();
        SetImagesAndText ();
    }
        
    public void SetInitialValues(Game.FallEventEvent fallEvent)
    {
        _fallEvent = fallEvent;
        hasCompletedTutorial = fallEvent.HasCompletedTutorial();
        ExitButton.gameObject.SetActive (hasCompletedTutorial);

        if (!hasCompletedTutorial)
        {
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_FTUE_IN_XMAS);
        }
    }

    private void SetButtons()
    {
        // Set scale to 1 for all buttons that were animated
        ResetButtonAnimation(PrevCardHitBox, PrevCardArrowAnim, PrevCardArrow);
        ResetButtonAnimation(NextCardHitBox, NextCardArrowAnim, NextCardArrow);

        // For example, on card 0 previous is hidden and next pulses. On card 3 next is hidden,
        // previous stays visible without animating, and Got It appears and pulses.
        bool prevEnabled = !(CurrentCardIndex == 0);
        PrevCardHitBox.gameObject.SetActive (prevEnabled);
        PrevCardArrow.gameObject.SetActive (prevEnabled);

        bool nextEnabled = !(CurrentCardIndex == LastCardIndex);
        NextCardHitBox.gameObject.SetActive (nextEnabled);
        NextCardArrow.gameObject.SetActive (nextEnabled);

        if (nextEnabled)
        {
            StartButtonAnimation(NextCardArrowAnim);
        }

        bool isLastCard = (CurrentCardIndex == LastCardIndex);
        // On the last card the previous arrow is shown but left idle, while Got It is the one
        // animated button.
        if (prevEnabled && !isLastCard)
        {
            StartButtonAnimation(PrevCardArrowAnim);
        }

        GotItButton.gameObject.SetActive(isLastCard);
        if (isLastCard)
        {
            // No arrow is passed here, so the Got It button's own image is set back to scale one
            // before its animator restarts.
            ResetButtonAnimation(GotItButton, GotItButtonAnim);
            StartButtonAnimation(GotItButtonAnim);
        }
    }

    private void SetImagesAndText()
    {
        // Only card 0 of a tiered event uses the tiered layout. Every other card indexes the
        // regular lists by the card index, so regular entry 0 goes unused for tiered events.
        if (_fallEvent.IsTieredEvent && CurrentCardIndex == 0)
        {
            SetActiveTieredCard(true);

            int tierLvl = _fallEvent.TierLevel;
            int tierIndex = tierLvl - 1; // The tiers go from 1-4, but the index goes from 0-3
            // For example, tier 2 gives index 1, which lights the second arrow and picks the
            // second tiered image.
            SetTieredArrows(tierIndex);

            string captionStrId = StringManager.Instance.Localize("EVENT_HOWTO_CAPTION_TIERED_CARD_STRID");
            captionStrId = captionStrId.Replace("[#_TIER]", tierLvl.ToString());

            TieredCaption.text = captionStrId;

            // For a tier outside the list, an error is logged and the previous sprite stays. The
            // caption is still updated, and no arrow is lit.
            if (tierIndex < PossTieredCardImages.Count && tierIndex >= 0)
            {
                TieredImage.sprite = PossTieredCardImages[tierIndex];
            }
            else
            {
                Debug.LogError(string.Format("Unable to show tiered image: lookig for tier {0} but length of list is only {1}", tierLvl, PossTieredCardImages.Count));
            }
        }
        else
        {
            SetActiveTieredCard(false);

            string captionStrId = PossRegCardCaptions[CurrentCardIndex];
            RegCardCaption.text = StringManager.Instance.Localize(captionStrId);

            CardImage.sprite = PossRegCardImages[CurrentCardIndex];
        }
            
        for (int i = 0; i <= LastCardIndex; ++i )
        {
            // 1 to set the active dot, 0 to set it inactive
            int activeDotSprite = (CurrentCardIndex == i) ? 1 : 0;

            Radials[i].sprite = PossRadials[activeDotSprite];
        }
    }

    private void SetActiveTieredCard(bool active)
    {
        TieredCardContainer.SetActive(active);
        RegCardContainer.SetActive(!active);
    }

    private void SetTieredArrows(int tierIndex)
    {
        for (int i = 0; i < TierArrows.Count; ++i)
        {
            bool active = (i == tierIndex);
            TierArrows[i].SetActive(active);
        }
    }

    public void OnGotItPressed()
    {
        // Only the first completion sends the exit tracking event and marks the tutorial done.
        // Later presses skip both steps.
        if (!_fallEvent.HasCompletedTutorial())
        {
            RiverManager.Instance.SimpleTrackingEvent(RiverManager.CustomEvents.EVT_FTUE_OUT_XMAS);
            _fallEvent.SetTutorialCompleted();
        }

        // The flag key is the event name followed by "_Welcome". It is written on every Got It
        // press, whether or not the tutorial was new.
        SaveManager.Instance.SetBool(_fallEvent.EventName + "_Welcome", true, true);
        _fallEvent.JoinEvent(replay: false);
        HowToPlayView.OnCancel();
    }

    /// <summary>
    /// Sets the given button back to complete scale
    /// </summary>
    private void ResetButtonAnimation(Button button, Animator anim, RectTransform arrow = null)
    {
        // Clearing Active, jumping to the start of Idle and disabling the animator stop it from
        // writing scale, so the scale of one set below holds.
        anim.SetBool ("Active", false);
        anim.Play ("Idle", -1, 0f);
        anim.enabled = false;

        // When an arrow is given, the arrow is rescaled instead of the button's image.
        if (arrow != null)
        {
            arrow.localScale = Vector3.one;
        }
        else
        {
            button.image.rectTransform.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Starts the run animation on this button
    /// </summary>
    private void StartButtonAnimation(Animator animator)
    {
        // A null animator is ignored.
        if (animator != null)
        {
            animator.enabled = true;
            animator.SetBool("Active", true);
        }
    }

    public void OnCancel()
    {
        // Does nothing while the touch listener reports a move in immersive mode. Otherwise it
        // sets the close-sound flag and closes the view.
        if(Singleton<TouchEventsListener>.Instance.IsItMoveInImmersiveMode)
            return;

        PlayCloseSoundFlag = true;
        HowToPlayView.OnCancel();
    }
}
