/*
 * Forwards the FB and Origin button presses to the login popup view, then plays the yes-button
 * sound for each press.
 */
using UnityEngine.UI;
using cyteria.bellevo.framework;
using Audio;

public class PleaseLoginPopupHandler : BasePopupHandler
{
    #region UI Components
    public Button FBButton;
    public Button OriginButton;
#endregion

    #region Callbacks
    public void OnFBButtonPressed()
    {
        (View as PleaseLoginPopupView).OnFBButtonPressed();
        Singleton<AudioSignals>.Instance.ButtonYes.Send();
    }

    public void OnOriginButtonPressed()
    {
        (View as PleaseLoginPopupView).OnOriginButtonPressed();
        Singleton<AudioSignals>.Instance.ButtonYes.Send();
    }
    #endregion
}
