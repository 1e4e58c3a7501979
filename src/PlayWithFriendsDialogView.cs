/*
 * Shows a dialog where the player picks friends and a game speed, then posts a play-with-friends
 * request. On creation it sets the language flag from the current word list and embeds a
 * FriendsListView under the "Friends" child. It also subscribes to the game-scene transition
 * signal so that the game window opens when the match starts. OnDestroy removes that subscription
 * again. Pressing play turns the combo box index into a speed and posts the selected friends with
 * it.
 */
using System;
using System.Linq;
using Dictionary;
using cyteria.bellevo.framework;
using Game;
using Systems;
using UnityEngine.UI;


internal class PlayWithFriendsDialogView : GameSetupDlgView
{
    /// <summary>
    /// Created and pushed in OnCreate; OnPlayPressed reads its selection, so it must not run before
    /// creation.
    /// </summary>
    private FriendsListView _friendsListView;
    
    public override string PrefabName => "NewGame/PlayWithFriendsDialog";
    public override string ParentName => "AllPanels/LeftPanel/DialogContainer";

    public override void OnCreate()
    {
        OnLanguageSelected(Singleton<GameSettings>.Instance.WordsList);
        var viewContent = GetChild("Friends");
        _friendsListView = GlobalContext.Get().NewInstance<FriendsListView>();
        PushView(_friendsListView, viewContent);
        // Paired with the RemoveListener in OnDestroy, so the handler lives exactly as long as the
        // dialog.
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
        var mode = SetupModeUI;
        var speed = Network.Speed.speedFast;
        // Index 0 keeps speedFast. A higher index counts back from the number of Speed values:
        // with six values, index 1 gives value 5 and index 2 gives value 4.
        if (mode >= 1)
        {
            speed = (Network.Speed)(Enum.GetValues(typeof(Network.Speed)).Length - mode);
        }
        var selectedFriends = _friendsListView.SelectedFriends;
        // With no friend selected, pressing play posts nothing and gives no feedback.
        if (selectedFriends.Count > 0)
        {
            Singleton<LoadNextMatchSignals>.Instance.PlayWithFriends.Post(selectedFriends, speed, false);
        }
    }

    private void TransitToGameScene()
    {
        Singleton<UISignals>.Instance.GameWindow.Post();
    }

    public void OnLangSelectPressed()
    {
        LangSelectDlgView.Create(OnLanguageSelected, this);
    }

    private void OnLanguageSelected(WordsListDict type)
    {
        // The image lookup and the flag are both null-checked, so a missing image or a language
        // without a flag leaves the current sprite in place.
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
            // Takes the first LocalizableComboBox named "ComboBox" in the prefab. The prefab must
            // contain one, because the index is read without a null check.
            var typeCombo = PrefabObject.transform.GetComponentsInChildren<LocalizableComboBox>().FirstOrDefault(t => t.name == "ComboBox");
            return typeCombo.SelectedIndex;
        }
    }
}
