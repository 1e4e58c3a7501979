/*
 * Intro dialog for the Masters Edition, shown as a modal in the left panel's dialog container.
 * Pressing Enter goes from the handler to the view, which posts the signal for the landing page
 * window.
 */
using cyteria.bellevo.framework;
using Game;

public class MEIntroDlgHandler : BaseViewHandler
{
    public void OnEnterPressed()
    {
        (View as MEIntroDlgView).OnEnterPressed();
    }
}

public class MEIntroDlgView : ModalView
{
    public override string PrefabName
    {
        get
        {
            return "MastersEdition/MEIntroDialog";
        }
    }
    public override string ParentName => "AllPanels/LeftPanel/DialogContainer";

    public void OnEnterPressed()
    {
        Singleton<UISignals>.Instance.MELandingPageWindow.Post();
    }
}
