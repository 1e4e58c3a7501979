/*
 * Landing page modal with an empty handler; the view sets only its prefab path and its parent
 * container.
 */
using cyteria.bellevo.framework;

public class MELandingPageHandler : BaseViewHandler
{
    
}

public class MELandingPageView : ModalView
{
    public override string PrefabName
    {
        get
        {
            return "MastersEdition/MELandingPage";
        }
    }
    public override string ParentName => "AllPanels/LeftPanel/DialogContainer";
}
