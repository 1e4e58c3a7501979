/*
 * Configures a single-player match against AI opponents. OnCreate builds setup data with best word
 * and teacher on and loads the saved offline setup into it. It shows that setup, lets onboarding
 * adjust it while onboarding is unfinished, then shows it again. RefreshDataFromUI copies the UI
 * back into the data before play and on destroy, and the data is saved only after onboarding. Play
 * either builds the player names and creates the match, or hands the data to the onboarding
 * manager. The back key is ignored during onboarding.
 */
using Game;
using UnityEngine;
using Utils;
using cyteria.bellevo.framework;
using UnityEngine.UI;

public class SinglePlayerPopupView : GameSetupPopupView
{
    /// <summary>
    /// Difficulty indices outside 0..4 are reset to 0 when read.
    /// </summary>
    private const int DIFFICULTIES_COUNT = 5;
    /// <summary>
    /// Created in OnCreate and filled from the UI by RefreshDataFromUI; it is what gets saved and
    /// sent to match creation.
    /// </summary>
    private MatchSessionManager.SinglePlayerSetupData _setupData;
    private StringManager _stringManager;
    private bool _noAdsForCoins;

    //VIEW
    
    public override bool IsStatic => true;
    private SinglePlayerPopupHandler Handler => ViewHandler as SinglePlayerPopupHandler;

    public int AiPlayerCount
    {
        get
        {
            var toggleParent = Handler.ToggleTransform;
            // Returns the 1-based position of the first toggle that is on, so an active third
            // child gives 3.
            for (int i = 0; i < toggleParent.childCount; i++)
            {
                var toggle = toggleParent.GetChild(i).GetComponent<Toggle>();
                if (toggle.isOn)
                {
                    return i + 1;
                }
            }

            // If no toggle is on, the count falls back to 1.
            return 1;
        }
        set
        {
            var toggleParent = Handler.ToggleTransform;
            // Values outside 1..childCount become 1. With three toggles, 0 or 5 both turn on the
            // first toggle.
            value = value <= toggleParent.childCount && value >= 1 ? value : 1;
            var child = toggleParent.GetChild(value - 1);
            if (child != null)
            {
                var toggle = toggleParent.GetChild(value - 1).GetComponent<Toggle>();
                toggle.isOn = true;
            }
        }
    } 

    public int AiDifficultyUI
    {
        get
        {
            var typeCombo = Handler.DifficultyComboBox;  
            if (typeCombo != null)
            {
                // Reading has a side effect: an out-of-range index such as 7 is written back to
                // the combo as 0 before it is returned.
                if (typeCombo.SelectedIndex < 0 || typeCombo.SelectedIndex >= DIFFICULTIES_COUNT)
                {
                    typeCombo.SelectedIndex = 0;
                }
                return typeCombo.SelectedIndex;
            }
            else
            {
                return 0;
            }
        }
        set
        {
            var combo = Handler.DifficultyComboBox;
            if (combo != null)
            {
                // Written without range checking; the getter corrects a bad value on the next
                // read.
                combo.SelectedIndex = value;
            }
        }
    }

    public override string PrefabName => "NewGame/SinglePlayerPopup";

    public override void OnCreate()
    {
        _stringManager = StringManager.Instance;
        _setupData = new MatchSessionManager.SinglePlayerSetupData();
        // Set before the saved setup is read into the same object.
        _setupData.IsBestWordEnabled = true;
        _setupData.IsTeacherEnabled = true;
        Game.Serializer.DeserializeGameSetup(Utils.MatchMode.gameModeOfflineStart, _setupData, false);
        RefreshUIFromData(_setupData);
        
        if(!Singleton<OnboardingManager>.Instance.IsOnboardingDone)
        {
            // Onboarding can change or replace the setup through the ref, so the UI is refreshed
            // again afterwards.
            Singleton<OnboardingManager>.Instance.UpdateSinglePlayerData(ref _setupData);
        }
    
        RefreshUIFromData(_setupData);
        
        // Turned on only after the UI has been filled, so the handler's slider sounds follow
        // changes made after this point.
        EnableSFXSignals = true;
        Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener(OnCloseAvailablePopups);
        
        base.OnCreate();
    }

    public override void OnDestroy()
    {
        // Captures the final UI state so that it can be saved.
        RefreshDataFromUI();
        // The setup is saved only after onboarding, so onboarding values are never persisted.
        if (Singleton<OnboardingManager>.Instance.IsOnboardingDone)
        {
            Game.Serializer.SerializeGameSetup(Utils.MatchMode.gameModeOfflineStart, _setupData);
        }
        
        Handler.PlayButton.interactable = true;
        Singleton<UISignals>.Instance.CloseAvailablePopups.RemoveListener(OnCloseAvailablePopups);
        base.OnDestroy();
    }

    private void OnCloseAvailablePopups()
    {
        Close();
    }

    public void SetNoAds(bool noAdsForCoins)
    {
        _noAdsForCoins = noAdsForCoins;
    }

    public void OnPlayPressed()
    {
        if (Singleton<OnboardingManager>.Instance.IsOnboardingDone)
        {
            RefreshDataFromUI();
            Singleton<GameSignals>.Instance.TransitToGameScene.AddListener(TransitToGameScene);
            // Cleared first so repeated presses do not add more names.
            _setupData.PlayerNames.Clear();
            _setupData.PlayerNames.Add(Game.Extensions.UserExtensions.AvatarYouText());
            // There are always four names. With one opponent the list is you, AI 1, AI 2, AI 3;
            // with more opponents it is you, AI 0, AI 2, AI 3.
            if (AiPlayerCount > 1)
            {
                _setupData.PlayerNames.Add(Game.Extensions.UserExtensions.AvatarAiUserText(null, 0));
            }
            else
            {
                _setupData.PlayerNames.Add(Game.Extensions.UserExtensions.AvatarAiUserText(null, 1));
            }
            _setupData.PlayerNames.Add(Game.Extensions.UserExtensions.AvatarAiUserText(null, 2));
            _setupData.PlayerNames.Add(Game.Extensions.UserExtensions.AvatarAiUserText(null, 3));

            Singleton<MatchSessionManager>.Instance.CreateSinglePlayerMatch(_setupData, _noAdsForCoins);
        }
        else
        {
           // During onboarding the UI is not copied back, so the match uses the data prepared in
           // OnCreate, and the popup closes at once.
           Singleton<OnboardingManager>.Instance.CreateSinglePlayerMatch(_setupData);
           Close();
        }
    }

    /// <summary>
    /// Runs once per subscription. The get-ready view appears only for a single opponent.
    /// </summary>
    private void TransitToGameScene()
    {
        Singleton<GameSignals>.Instance.TransitToGameScene.RemoveListener(TransitToGameScene);
        Singleton<UISignals>.Instance.GameWindow.PostOnce();
        if (AiPlayerCount == 1)
        {
            GetReadyView.Create();
        }
        Close();
    }
    
    public void RefreshDataFromUI()
    {
        _setupData.SetupMode = SetupModeUI;
        _setupData.IsBestWordEnabled = IsBestWordEnabledUI;
        _setupData.IsTeacherEnabled = IsTeacherEnabledUI;
        _setupData.AiDifficulty = AiDifficultyUI;
        _setupData.AiPlayerCount = AiPlayerCount;
    }

    public void RefreshUIFromData(MatchSessionManager.SinglePlayerSetupData data)
    {
        SetupModeUI = data.SetupMode;
        if (Handler.BestWordGroup != null)
        {
            // The best-word group is hidden in 75-points mode.
            Handler.BestWordGroup.gameObject.SetActive(SetupModeUI != Utils.MatchSetupMode.setup75Points);
        }
        IsBestWordEnabledUI = data.IsBestWordEnabled;
        IsTeacherEnabledUI = data.IsTeacherEnabled;
        AiDifficultyUI = data.AiDifficulty;
        // The setter clamps the value, so OnOpponentsCountChanged receives the count read back
        // from the toggles and the images match them.
        AiPlayerCount = data.AiPlayerCount;
        OnOpponentsCountChanged(AiPlayerCount);
    }

    public void OnOpponentsCountChanged(int opponentsCount)
    {
        for (int i = 0; i < Handler.AciveStateImages.Length; i++)
        {
             // Exactly one image is shown, the one at count - 1. A count of 2 shows only image 1,
             // and a count outside the range shows none.
             Handler.AciveStateImages[i].SetActive(i + 1 == opponentsCount);
        }
    }

    public void OnGameTypeHelpPressed()
    {
        // Each help popup has a localized caption and text with a fixed "OK" button.
        string caption = _stringManager.Localize("HLP_TXT_GMMDS_GSTYL_TTL_STRID");
        string text = _stringManager.Localize("HLP_TXT_GMMDS_GSTYL_MSG_STRID");
        string btnOk = "OK";
        PopupDlgView.Create(caption, text, btnOk, true, TextAnchor.MiddleCenter, false, false);
    }

    public void OnTeacherHelpPressed()
    {
        string caption = _stringManager.Localize("HLP_TXT_TCHR_TTL_STRID");
        string text = _stringManager.Localize("HLP_TXT_TCHR_MSG1_STRID");
        string btnOk = "OK";
        PopupDlgView.Create(caption, text, btnOk, true, TextAnchor.MiddleCenter, false, false);
    }

    public void OnBestWordHelpPressed()
    {
        string caption = _stringManager.Localize("HLP_TXT_BSTWRD_TTL_STRID");
        string text = _stringManager.Localize("HLP_TXT_BSTWRD_MSG_STRID");
        string btnOk = "OK";
        PopupDlgView.Create(caption, text, btnOk, true, TextAnchor.MiddleCenter, false, false);
    }

    public void OnDifficultyHelpPressed()
    {
        string caption = _stringManager.Localize("HLP_TXT_DFFCLTY_TTL_STRID");
        string text = _stringManager.Localize("HLP_TXT_DFFCLTY_MSG_STRID");
        string btnOk = "OK";
        PopupDlgView.Create(caption, text, btnOk, true, TextAnchor.MiddleCenter, false, false);
    }

    public override void OnAppeared()
    {
        // Posted before the base handling, on every appearance.
        Singleton<UISignals>.Instance.SinglePlayerPopupAppeared.Post();

        base.OnAppeared();
    }

    public override bool OnBackKey()
    {
        if (Singleton<OnboardingManager>.Instance.IsOnboardingDone)
        {
            return base.OnBackKey();
        }
        else
        {
            // While onboarding is unfinished the base back-key handling is skipped and false is
            // returned.
            return false;
        }
    }
}
