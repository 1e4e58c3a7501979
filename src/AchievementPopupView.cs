/*
 * Shows an achievement popup from its prefab and fills its caption, message and button labels by
 * child path. Pressing the button or the back key closes the popup and posts
 * AchievementPopupClosed, so listeners hear of the close either way.
 */
using cyteria.bellevo.framework;
using Game;
using UnityEngine.UI;

public class AchievementPopupView : PopupView {

    public override string PrefabName { get { return "Popup/AchievementPopup"; } }

    private void SetCaption(string Caption)
    {
        this.GetChild<Text>("Frame/Caption").text = Caption;
    }

    private void SetButton(string ButtonOk)
    {
        this.GetChild<Text>("Frame/Button/Text").text = ButtonOk;
    }

    private void SetMessage(string Message)
    {
        this.GetChild<Text>("Frame/Message").text = Message;
    }



    public void OnButton()
    {
        ViewHandler.Close();
        Singleton<GameSignals>.Instance.AchievementPopupClosed.Post();
    }

    /// <summary>
    /// Closes exactly as OnButton does and posts the same signal; returning true marks the back key
    /// as handled.
    /// </summary>
    public override bool OnBackKey()
    {
        ViewHandler.Close();
        Singleton<GameSignals>.Instance.AchievementPopupClosed.Post();
        return true;
    }

    public static AchievementPopupView Create(string Caption, string Message, string ButtonOk)
    {
        // The popup is shown first and then filled, so the child texts under Frame are looked up
        // on the live popup.
        AchievementPopupView view = ShowPopup<AchievementPopupView>(null);

        view.SetCaption(Caption);
        view.SetButton(ButtonOk);
        view.SetMessage(Message);

        return view;
    }
}
