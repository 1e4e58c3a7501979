/*
 * Button script for one timed speed. It shows a localized label with that speed's duration in
 * minutes and forwards presses to the parent SpeedPlayPopupView. The Speed setter ignores any
 * value whose integer is below 4. _speed therefore stays at a timed value, and the label is
 * refreshed only when the speed actually changes.
 */
using cyteria.bellevo.framework;
using RemoteConstants;
using UnityEngine;
using UnityEngine.UI;
using Network;

public class SpeedPlayButtonScript : MonoBehaviour
{
    const string _textTemplate = "GSET_BTN_SPDPLAY_NMIN_STRID";
    const string _replaceString = "[DURATION]"; 
    const int _minTimedSpeedValue = 4;
    
    public Text TextField;
    public SpeedPlayPopupView Parent;

    private Network.Speed _speed = Network.Speed.speedTimerFast;

    // SPEED

    public Network.Speed Speed
    {
        get { return _speed; }
        set
        {
            // Values below 4 are ignored, so the label and speed stay unchanged.
            if ((int)value >= _minTimedSpeedValue)
            {
                _speed = value;
                UpdateText();
            }
        }
    }

    // LIFECYCLE

    public void Awake()
    {
        // Renders the label for the default speed until Speed is assigned.
        UpdateText();
    }

    // SIGNAL RECEIVERS

    public void OnPlayPressed()
    {
        // Ignored when there is no parent or the speed is not a timed one.
        if (Parent != null && (int)_speed >= _minTimedSpeedValue)
        {
            Singleton<Audio.AudioSignals>.Instance.ButtonYes.Send();
            Parent.OnPlayPressed(_speed);
        }
    }

    private void UpdateText()
    {
        // Divided by 60000, the number of milliseconds per minute, to get minutes: 300000 gives 5.
        var totalMinutes = Singleton<RemoteConstantsManager>.Instance.GetTimeValue(_speed) / 60000;
        if (TextField != null)
        {
            // Replaces the "[DURATION]" placeholder in the localized template with the minute
            // count.
            TextField.text = StringManager.Instance.Localize(_textTemplate).Replace(_replaceString, totalMinutes.ToString());
        }
    }
}
