/*
 * Wires the age-gate screen's buttons. Yes passes the typed age to AgeGateView for checking. No
 * and Back switch between the normal body and an issue body that shows a localized message. The
 * three link buttons open URLs taken from localized strings.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using cyteria.bellevo.framework;

public class AgeGateHandler : BaseViewHandler
{
    public GameObject BodyNormal;
    public GameObject BodyIssue;

    public InputField ageTextEdit;
    public Text issueText;


    public AgeGateView SettingsView
    {
        get
        {
            return View as AgeGateView;
        }
    }

    public void OnYesButtonPressed()
    {
        SettingsView.OnYesButtonPressed();
    }

    /// <summary>
    /// The issue message is set before the issue body is shown, so it never shows stale text.
    /// </summary>
    public void OnNoButtonPressed()
    {
        issueText.text = StringManager.Instance.Localize("COPPA_SCRN3_MSG_STRID");
        EnableIssueBodyView(true);
    }

    public void OnBackButtonPressed()
    {
        EnableIssueBodyView(false);
    }

    public void OnTOSPressed()
    {
        Application.OpenURL(StringManager.Instance.Localize("LNK_TXT_TOS_STRID"));
    }

    public void OnPCPPressed()
    {
        Application.OpenURL(StringManager.Instance.Localize("LNK_TXT_PRVCYPLCY_STRID"));
    }

    public void OnEALAPressed()
    {
        Application.OpenURL(StringManager.Instance.Localize("LNK_TXT_UA_STRID"));
    }

    /// <summary>
    /// Keeps exactly one of the two bodies active: true shows the issue body and hides the normal
    /// one.
    /// </summary>
    public void EnableIssueBodyView(bool enable)
    {
        BodyIssue.SetActive(enable);
        BodyNormal.SetActive(!enable);
    }

}
