/*
 * Checks the age typed into the age gate. A number that parses marks the gate validated, saves an
 * estimated birth year and calls OnComplete. Any other text shows the issue body with a localized
 * prompt. The back key leaves the issue body, or suspends the application from the normal body.
 */
using UnityEngine;
using Game;
using cyteria.bellevo.framework;
using System;
using Systems;

public class AgeGateView : WaiterView
{
    [Inject]
    public IAudioPlayer audioPlayer { get; set; }

    public override string PrefabName { get { return "AgeGate/AgeGate"; } }

    public AgeGateHandler Handler { get { return ViewHandler as AgeGateHandler; } }

    public Action OnComplete;

    private int _age;

    public void OnYesButtonPressed()
    {
        // TryParse writes the value into _age; empty or non-numeric text fails and takes the else
        // branch.
        if (int.TryParse(Handler.ageTextEdit.text, out _age) == true)
        {
            SaveManager.Instance.SetBool("CoppaValidated", true, true);
            // The birth year is estimated from the current year alone; an age of 12 subtracts 12
            // from it.
            int year = System.DateTime.Now.Year - _age;
            SaveManager.Instance.SetInt("CoppaYearOfBirth", year, true);

            if (OnComplete != null)
                OnComplete();

        }
        else
        {
            Handler.issueText.text = StringManager.Instance.Localize("COPPA_SCRN1_TXT_LBL_STRID");
            Handler.EnableIssueBodyView(true);
        }
    }


    public override bool OnBackKey()
    {
        // An inactive normal body means the issue body is showing.
        if (!Handler.BodyNormal.activeSelf)
        {
            Handler.EnableIssueBodyView(false);
        }
        else
        {
            GlobalContext.Get().GetInstance<ILifeCycle>().SuspendApplication();
        }
        return true;
    }
}
