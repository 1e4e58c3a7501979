/*
 * Builds the pass and play setup popup. The handler receives UI events from the prefab, plays
 * click sounds when allowed and forwards the events to the view. The view loads a
 * PassAndPlaySetupData from the serializer in OnCreate, pushes it into the widgets, keeps it in
 * step as sliders, game type and names change, and writes it back in OnDestroy. Up to four players
 * fill slots 1 to 4: players 1 and 2 are always on, player 3 can be toggled, and player 4 only
 * while player 3 is on. Pressing play creates the match, and the popup closes when the game scene
 * transition signal arrives.
 */
using System;
using System.Collections.Generic;
using Audio;
using Game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using cyteria.bellevo.framework;

/// <summary>
/// Prefab-facing handler; its lists are indexed 0 to 3 for player slots 1 to 4, and the view
/// reaches them through its index-minus-one getters.
/// </summary>
public class PassAndPlayPopupHandler : BasePopupHandler {
    public List<InputField> PlayerNames;
    public List<Toggle> PlayerToggle;
    public List<RectTransform> PlayerNameLabels;
    public Transform BestWordGroup;

    PassAndPlayPopupView PassAndPlayView {
        get {
            return View as PassAndPlayPopupView;
        }
    }

    public void OnPlayPressed() {
        PassAndPlayView.OnPlayPressed();
    }

    /// <summary>
    /// The click sound is skipped while EnableSFXSignals is false, which the view sets while it
    /// changes toggles from code.
    /// </summary>
    public void OnToggle3ValueChanged(bool value) {
        if (PassAndPlayView.EnableSFXSignals) {
            AudioSignals.Instance.Click.Send();
        }
        PassAndPlayView.OnToggle3ValueChanged(value);
    }

    public void OnToggle4ValueChanged(bool value) {
        if (PassAndPlayView.EnableSFXSignals) {
            AudioSignals.Instance.Click.Send();
        }
        PassAndPlayView.OnToggle4ValueChanged(value);
    }

    public void OnGameTypeHelpPressed() {
        PassAndPlayView.OnGameTypeHelpPressed();
    }

    public void OnTeacherHelpPressed() {
        PassAndPlayView.OnTeacherHelpPressed();
    }

    public void OnBestWordHelpPressed() {
        PassAndPlayView.OnBestWordHelpPressed();
    }

    public void OnPlayerNameChanged() {
        PassAndPlayView.OnPlayerNameChanged();
    }

    /// <summary>
    /// The slider value is dropped; the view reads the state back from its own UI property.
    /// </summary>
    public void OnTeacherSliderValue(float value) {
        PassAndPlayView.OnTeacherSliderValue();
    }

    public void OnBestWordSliderValue(float value) {
        PassAndPlayView.OnBestWordSliderValue();
    }

    public void OnGameTypeChanged() {
        PassAndPlayView.OnGameTypeChanged();
    }

    /// <summary>
    /// Passes the field being edited to MoveTextEndDelayed.
    /// </summary>
    public void OnStartTextEdit(InputField input) {
        MoveTextEndDelayed(input);
    }
}

public class PassAndPlayPopupView : GameSetupPopupView {
    /// <summary>
    /// Setup being edited; filled from the saved setup in OnCreate and saved back in OnDestroy.
    /// </summary>
    MatchSessionManager.PassAndPlaySetupData _setupData;
    StringManager _stringManager;
    /// <summary>
    /// Last accepted name per slot, index 0 to 3, restored into a field when its edit is canceled.
    /// </summary>
    string[] _cachedNames;
    /// <summary>
    /// Set by SetNoAds and passed unchanged to CreatePassAndPlayMatch.
    /// </summary>
    bool _noAdsForCoins;

    public override bool IsStatic { get { return true; } }

    PassAndPlayPopupHandler Handler {
        get {
            return ViewHandler as PassAndPlayPopupHandler;
        }
    }

    /// <summary>
    /// The getter reads slots 1 to 4 in order and stops at the first toggle that is off, so only a
    /// leading run of enabled players is returned. Example: slots 1 and 2 on and slot 3 off gives
    /// two names, even if slot 4 holds text.
    /// </summary>
    public List<string> PlayerNamesUI {
        get {
            List<string> result = new List<string>();
            for (int i = 0; i < 4; i++) {
                string playerName = string.Empty;
                var idx = (i + 1);
                Toggle toggle = GetToggleFieldByIndex(idx);
                if (toggle.isOn) {
                    InputField checkItem = GetNameFieldByIndex(idx);
                    playerName = checkItem.text;
                } else {
                    break;
                }
                result.Add(playerName);
            }
            return result;
        }
        set {
            // Sounds are muted while toggles are set from code; more than four names are cut to
            // the first four.
            EnableSFXSignals = false;
            var names = value;
            if (value.Count > 4) {
                names = value.GetRange(0, 4);
            }

            // Starts from the two-player default, then turns on one slot per name; with zero or
            // one name, slots 1 and 2 stay on from the reset.
            ResetPlayerNames();

            for (int i = 0; i < names.Count; i++) {
                var playerNum = i + 1; // index starts from 1
                Transform playerNameLabel = GetNameLabelByIndex(playerNum);
                playerNameLabel.gameObject.SetActive(false);

                InputField playerNameField = GetNameFieldByIndex(playerNum);
                playerNameField.gameObject.SetActive(true);
                playerNameField.interactable = true;

                Toggle toggleField = GetToggleFieldByIndex(playerNum);
                toggleField.isOn = true;

                // For the second and third names (i of 1 and 2) the next slot's toggle is
                // unlocked. Example: three names unlock toggle 3 at i 1 and toggle 4 at i 2.
                if (i + 1 < 4 && i + 1 > 1)
                {
                    Toggle toggleField1 = GetToggleFieldByIndex(playerNum + 1);
                    toggleField1.interactable = true;
                }

                // Empty names and names equal to the field's placeholder text are not written, so
                // the field stays blank from the reset.
                if (!string.IsNullOrEmpty(names[i]) && !string.Equals(names[i], (playerNameField.placeholder as Text).text)) {
                    SetPlayerNameUI(playerNum, names[i]);
                }
            }
            EnableSFXSignals = true;
        }
    }

    public override string PrefabName { get { return "NewGame/PassNPlayPopup"; } }

    /// <summary>
    /// Defaults for teacher off and best word on are set before deserialization, and the widgets
    /// are filled before the listener is added and base.OnCreate runs.
    /// </summary>
    public override void OnCreate() {
        _cachedNames = new string[4];
        _stringManager = StringManager.Instance;
        _setupData = new MatchSessionManager.PassAndPlaySetupData();
        _setupData.IsTeacherEnabled = false;
        _setupData.IsBestWordEnabled = true;
        Serializer.DeserializeGameSetup(MatchMode.gameModePassAndPlay, _setupData);
        RefreshUIFromData(_setupData);

        EnableSFXSignals = true;

        UISignals.Instance.CloseAvailablePopups.AddListener(OnCloseAvailablePopups);

        base.OnCreate();
    }

    public override void OnDestroy() {
        // Sync setup data with UI widgets
        RefreshDataFromUI();
        // Serialize data back
        Serializer.SerializeGameSetup(MatchMode.gameModePassAndPlay, _setupData);

        UISignals.Instance.CloseAvailablePopups.RemoveListener(OnCloseAvailablePopups);

        base.OnDestroy();
    }

    private void OnCloseAvailablePopups() {
        Close();
    }

    public void SetNoAds(bool noAdsForCoins) {
        _noAdsForCoins = noAdsForCoins;
    }
    /// <summary>
    /// Syncs the widgets into the setup first, and subscribes to the transit signal before creating
    /// the match so a signal sent during creation is still caught.
    /// </summary>
    public void OnPlayPressed() {
        RefreshDataFromUI();
        GameSignals.Instance.TransitToGameScene.AddListener(TransitToGameScene);
        MatchSessionManager.Instance.CreatePassAndPlayMatch(_setupData, _noAdsForCoins);
    }

    /// <summary>
    /// Removes its own listener so it runs once per play press, then opens the game window once and
    /// closes.
    /// </summary>
    private void TransitToGameScene() {
        GameSignals.Instance.TransitToGameScene.RemoveListener(TransitToGameScene);
        UISignals.Instance.GameWindow.PostOnce();
        Close();
    }

    /// <summary>
    /// Player 4 can only be switched while player 3 is on.
    /// </summary>
    public void OnToggle3ValueChanged(bool value) {
        UpdateToggle(3, value);
        Toggle toggleField = GetToggleFieldByIndex(4);
        toggleField.interactable = value;
    }

    /// <summary>
    /// While player 4 is on, player 3's toggle is locked, keeping the enabled players contiguous
    /// for PlayerNamesUI.
    /// </summary>
    public void OnToggle4ValueChanged(bool value) {
        UpdateToggle(4, value);
        Toggle toggleField = GetToggleFieldByIndex(3);
        toggleField.interactable = !value;
    }

    /// <summary>
    /// Switching a slot either way clears its name and cache, then shows the editable field when on
    /// or the label when off.
    /// </summary>
    private void UpdateToggle(int index, bool value) {
        InputField playerNameField = GetNameFieldByIndex(index);
        Transform playerNameLabel = GetNameLabelByIndex(index);
        playerNameField.interactable = value;
        SetPlayerNameUI(index, string.Empty);
        playerNameField.gameObject.SetActive(value);
        playerNameLabel.gameObject.SetActive(!value);
    }

    public void RefreshDataFromUI() {
        _setupData.SetupMode = SetupModeUI;
        _setupData.IsBestWordEnabled = IsBestWordEnabledUI;
        _setupData.IsTeacherEnabled = IsTeacherEnabledUI;
        _setupData.PlayerNames = PlayerNamesUI;
    }

    /// <summary>
    /// The best word group is hidden for setup75Points, and only when the handler has one assigned.
    /// </summary>
    public void RefreshUIFromData(MatchSessionManager.PassAndPlaySetupData data) {
        SetupModeUI = data.SetupMode;
        if (Handler.BestWordGroup != null) {
            Handler.BestWordGroup.gameObject.SetActive(SetupModeUI != MatchSetupMode.setup75Points);
        }

        IsBestWordEnabledUI = data.IsBestWordEnabled;
        IsTeacherEnabledUI = data.IsTeacherEnabled;
        PlayerNamesUI = data.PlayerNames;
    }

    /// <summary>
    /// Default layout: slots 1 and 2 on with locked toggles, slot 3 off with a free toggle, slot 4
    /// off and locked until slot 3 is on. All names and cached names are cleared.
    /// </summary>
    public void ResetPlayerNames() {
        for (int i = 0; i < 4; i++) {
            var playerNum = i + 1; // index starts from 1
            var playerNameLabel = GetNameLabelByIndex(playerNum);
            var playerNameField = GetNameFieldByIndex(playerNum);

            SetPlayerNameUI(playerNum, string.Empty);
            var toggleField = GetToggleFieldByIndex(playerNum);

            switch (i) {
                case 0:
                case 1:
                    toggleField.isOn = true;
                    playerNameField.gameObject.SetActive(true);
                    playerNameField.interactable = true;
                    toggleField.interactable = false;
                    break;
                case 2:
                    toggleField.isOn = false;
                    playerNameField.interactable = false;
                    toggleField.interactable = true;
                    playerNameField.gameObject.SetActive(false);
                    playerNameLabel.gameObject.SetActive(true);
                    break;
                default:
                    toggleField.isOn = false;
                    playerNameField.interactable = false;
                    toggleField.interactable = false;
                    playerNameField.gameObject.SetActive(false);
                    playerNameLabel.gameObject.SetActive(true);
                    break;
            }
        }
    }

    /// <summary>
    /// index is 1-based, so slot 1 is list entry 0. Writes both the field and the cache so a later
    /// cancel restores this value.
    /// </summary>
    private void SetPlayerNameUI(int index, string name) {
        Handler.PlayerNames[index - 1].text = name;
        _cachedNames[index - 1] = name;
    }

    private InputField GetNameFieldByIndex(int index) {
        return Handler.PlayerNames[index - 1];
    }

    private Toggle GetToggleFieldByIndex(int index) {
        return Handler.PlayerToggle[index - 1];
    }

    private RectTransform GetNameLabelByIndex(int index) {
        return Handler.PlayerNameLabels[index - 1];
    }

    internal void OnGameTypeHelpPressed() {
        string text = _stringManager.Localize("HLP_TXT_GMMDS_GSTYL_TTL_STRID");
        string helpText = _stringManager.Localize("HLP_TXT_GMMDS_GSTYL_MSG_STRID");
        string okButtonText = "OK";

        PopupDlgView popupDlgView = PopupDlgView.Create(text, helpText, okButtonText);
    }

    internal void OnTeacherHelpPressed() {
        string text = _stringManager.Localize("HLP_TXT_TCHR_TTL_STRID");
        string helpText = _stringManager.Localize("HLP_TXT_TCHR_MSG1_STRID");
        string okButtonText = "OK";

        PopupDlgView popupDlgView = PopupDlgView.Create(text, helpText, okButtonText);
    }

    internal void OnBestWordHelpPressed() {
        string text = _stringManager.Localize("HLP_TXT_BSTWRD_TTL_STRID");
        string helpText = _stringManager.Localize("HLP_TXT_BSTWRD_MSG_STRID");
        string okButtonText = "OK";

        PopupDlgView popupDlgView = PopupDlgView.Create(text, helpText, okButtonText);
    }

    /// <summary>
    /// Runs over all four fields: a canceled edit gets its cached name back in both the field and
    /// its text component before the caching step.
    /// </summary>
    public void OnPlayerNameChanged() {
        for (int i = 0; i < 4; i++) {
            InputField playerName = Handler.PlayerNames[i];
            if (playerName == null) {
                continue;
            }

            if (playerName.wasCanceled) {
                string savedName = _cachedNames[i];
                playerName.text = savedName;
                playerName.textComponent.text = savedName;
            }
            //Caching the name only for active toggles, so when the toggle changes to inactive, 
            //we can input a new name without the other one getting its name
            if (playerName.IsActive()) {
                _cachedNames[i] = playerName.text;
            }
        }
        // The setup's name list is rebuilt from the toggles after each change.
        _setupData.PlayerNames = PlayerNamesUI;
    }

    /// <summary>
    /// Keeps the best word group's visibility and the stored mode in step with the game type
    /// widget.
    /// </summary>
    public void OnGameTypeChanged() {
        if (Handler.BestWordGroup != null) {
            Handler.BestWordGroup.gameObject.SetActive(SetupModeUI != MatchSetupMode.setup75Points);
        }
        _setupData.SetupMode = SetupModeUI;
    }

    /// <summary>
    /// Plays the on or off slider sound only while sounds are enabled, then stores the new teacher
    /// state.
    /// </summary>
    public void OnTeacherSliderValue() {
        bool value = IsTeacherEnabledUI;
        if (EnableSFXSignals) {
            if (value) {
                AudioSignals.Instance.SliderOn.Send();
            } else {
                AudioSignals.Instance.SliderOff.Send();
            }
        }
        _setupData.IsTeacherEnabled = value;
    }

    /// <summary>
    /// Same as the teacher slider, for the best word option.
    /// </summary>
    public void OnBestWordSliderValue() {
        bool value = IsBestWordEnabledUI;
        if (EnableSFXSignals) {
            if (value) {
                AudioSignals.Instance.SliderOn.Send();
            } else {
                AudioSignals.Instance.SliderOff.Send();
            }
        }
        _setupData.IsBestWordEnabled = value;
    }
}
