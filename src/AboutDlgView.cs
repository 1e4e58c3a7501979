/*
 * Modal dialog shell placed under the left panel's dialog container; on creation it pushes a fresh
 * AboutPageView onto itself before running the base creation step.
 */
using UnityEngine;
using UnityEngine.UI;

using cyteria.bellevo.framework;

public class AboutDlgHandler : BaseViewHandler
{
}

public class AboutDlgView: ModalView
{
    public AboutDlgView()
    {
    }

    public override string PrefabName
    {
        get { return "MainMenu/AboutDialog"; }
    }

    public override string ParentName 
    { 
        get { return "AllPanels/LeftPanel/DialogContainer"; }   
    }

    public override void OnCreate() 
    { 
        PushView(this.GlobalContext().NewInstance<AboutPageView>());     
     	base.OnCreate();
    }
}
