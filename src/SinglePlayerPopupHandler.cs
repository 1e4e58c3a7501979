/*
 * Holds the inspector references for the single-player popup and forwards UI events to
 * SinglePlayerPopupView. These references are the difficulty combo, best-word group, play button,
 * opponent-count images and toggle container. The slider handlers play on or off sounds based on
 * the view's current teacher and best-word state. They do so only while the view's
 * EnableSFXSignals is set, which the view turns on after filling the UI in OnCreate.
 */
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.UI;

public class SinglePlayerPopupHandler : BasePopupHandler
{
    public SimpleComboBox DifficultyComboBox;
    public Transform BestWordGroup;
    public Button PlayButton;
    /// <summary>
    /// Image i is shown only when the opponent count is i + 1; see OnOpponentsCountChanged.
    /// </summary>
    public GameObject[] AciveStateImages;
    public Transform ToggleTransform;

    private SinglePlayerPopupView SinglePlayerView => View as SinglePlayerPopupView;

    public void OnPlayPressed()
    {
        SinglePlayerView.OnPlayPressed();
    }

    public void OnOpponentsCountChanged(int opponentsCount)
    {
        SinglePlayerView.OnOpponentsCountChanged(opponentsCount);
    }

    public void OnGameTypeHelpPressed()
    {
        SinglePlayerView.OnGameTypeHelpPressed();
    }

    public void OnTeacherHelpPressed()
    {
        SinglePlayerView.OnTeacherHelpPressed();
    }

    public void OnBestWordHelpPressed()
    {
        SinglePlayerView.OnBestWordHelpPressed();
    }

    public void OnDifficultyHelpPressed()
    {
        SinglePlayerView.OnDifficultyHelpPressed();
    }

    /// <summary>
    /// The sound follows the view's IsTeacherEnabledUI state, read at the moment of the change.
    /// </summary>
    public void OnTeacherSliderValue(float value)
    {
        if (SinglePlayerView.EnableSFXSignals)
        {
            if (SinglePlayerView.IsTeacherEnabledUI == true)
            {
                (cyteria.bellevo.framework.Singleton<Audio.AudioSignals>.Instance.SliderOn).Send();
            }
            else
            {
                (cyteria.bellevo.framework.Singleton<Audio.AudioSignals>.Instance.SliderOff).Send();
            }
        }
    }

    public void OnBestWordSliderValue(float value)
    {
        if (SinglePlayerView.EnableSFXSignals)
        {
            if (SinglePlayerView.IsBestWordEnabledUI == true)
            {
                (cyteria.bellevo.framework.Singleton<Audio.AudioSignals>.Instance.SliderOn).Send();
            }
            else
            {
                (cyteria.bellevo.framework.Singleton<Audio.AudioSignals>.Instance.SliderOff).Send();
            }
        }
    }
    
    /// <summary>
    /// Hides the best-word options in 75-points mode, the same rule that RefreshUIFromData applies.
    /// </summary>
    public void OnGameTypeChanged()
    {
        if (BestWordGroup != null)
        {
            BestWordGroup.gameObject.SetActive(SinglePlayerView.SetupModeUI != Utils.MatchSetupMode.setup75Points);
        }
    }
}
