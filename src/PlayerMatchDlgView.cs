/*
 * Dialog view for the player-match screen, placed in the left panel's dialog container. Pressing
 * play subscribes a listener to the game-scene transition, and that listener removes itself on the
 * first transition. The language button opens the language picker with this view as owner.
 */
using Dictionary;
using cyteria.bellevo.framework;
using Game;

public class PlayerMatchDlgView : ModalView
{
    public override string PrefabName => "NewGame/PlayerMatchDialog";
    public override string ParentName => "AllPanels/LeftPanel/DialogContainer";

    public void OnPlayPressed()
    {
        // Each press adds the listener again; it is removed only when a transition actually fires.
        Singleton<GameSignals>.Instance.TransitToGameScene.AddListener(TransitToGameScene);
    }

    private void TransitToGameScene()
    {
        Singleton<GameSignals>.Instance.TransitToGameScene.RemoveListener(TransitToGameScene);
    }

    public void OnLangSelectPressed()
    {
        LangSelectDlgView.Create(OnLanguageSelected, this);
    }

    private void OnLanguageSelected(WordsListDict type)
    {
    }
    
}
