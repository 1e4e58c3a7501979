/*
 * Page inside the random-match dialog. Play first checks for a random game that is already
 * waiting. If one exists, a yes/no popup offers to resume it, and either answer leaves the page.
 * Otherwise the combo box index is mapped to a speed and a random-opponent request is posted. The
 * game-scene transition listener opens the game window; it is added in OnCreate and removed in
 * OnDestroy.
 */
using System;
using System.Linq;
using Dictionary;
using cyteria.bellevo.framework;
using Game;
using Network;
using UnityEngine;
using UnityEngine.UI;

public class RandomMatchPageView : GameSetupDlgView
{
    // VIEW

    public override string PrefabName => "NewGame/RandomMatchPage";

    public override void OnCreate()
    {
        OnLanguageSelected(Singleton<Systems.GameSettings>.Instance.WordsList);
        Singleton<GameSignals>.Instance.TransitToGameScene.AddListener(TransitToGameScene);
        base.OnCreate();
    }

    public override void OnDestroy()
    {
        Singleton<GameSignals>.Instance.TransitToGameScene.RemoveListener(TransitToGameScene);
        base.OnDestroy();
    }

    public void OnPlayPressed()
    {
        // A waiting game takes precedence, so no new match is requested while one exists.
        var match = Singleton<MatchSessionManager>.Instance.GetAwaitingRandomGame();
        if (match != null)
        {
            var sm = StringManager.Instance;
            string caption = sm.Localize("CRGPP_TXT_CPTN_STRID");
            string text = sm.Localize("CRGPP_TXT_TXT_STRID");
            string yesText = sm.Localize("CRGPP_TXT_JMP_STRID");
            string noText = sm.Localize("CRGPP_TXT_CNCL_STRID");
            var popup = PopupDlgView.CreateYesNo(caption, text, yesText, noText, true, false);
            popup.OnYes = () =>
            {
                // The loading overlay is shown before resuming, so it covers the switch to the
                // game scene.
                Singleton<MatchSessionManager>.Instance.SetLoadingOverlay(true, LoadingOverlayCaptionType.loadingCaptionType);
                Singleton<MatchSessionManager>.Instance.ResumeMatch(match, MatchSessionManager.MatchResumingProps.matchResumingGoToGameScene);
                OnBack();
            };
            popup.OnNo = () =>
            {
                OnBack();
            };
        }
        else
        {
            var mode = SetupModeUI;
            // Indices below 5 play at fast speed; from 5 on, each index selects a timed speed.
            var firstTimedMode = 5;
            var speed = Network.Speed.speedFast;
            if (mode >= firstTimedMode)
            {
                // Counts back from the last Speed value: index 5 gives the last value, index 6 the
                // one before it, and so on.
                speed = (Network.Speed)(Enum.GetValues(typeof(Network.Speed)).Length - 1 - mode + firstTimedMode);
            }

            Singleton<LoadNextMatchSignals>.Instance.PlayRandomOpponent.Post(speed, false);
        }
    }

    private void TransitToGameScene()
    {
        Singleton<UISignals>.Instance.GameWindow.PostOnce();
    }

    public void OnLangSelectPressed()
    {
        LangSelectDlgView.Create(OnLanguageSelected, this);
    }

    private void OnLanguageSelected(WordsListDict type)
    {
        var langFlag = this.GetChild<Image>("Header/LangButton/Image");
        if (langFlag != null)
        {
            var flag = CountryFlagConfig.GetCountryFlag(type);
            if (flag != null)
            {
                langFlag.sprite = flag;
            }
        }
    }

    private int SetupModeUI
    {
        get
        {
            // Needs a LocalizableComboBox named "ComboBox" in the prefab, because SelectedIndex is
            // read without a null check.
            var typeCombo = PrefabObject.transform.GetComponentsInChildren<LocalizableComboBox>().FirstOrDefault(t => t.name == "ComboBox");
            return typeCombo.SelectedIndex;
        }
    }
}
