/*
 * Modal profile dialog placed under the left panel's dialog container. On creation it pushes a new
 * ProfilePageView into the object named ProfileDialog, then runs the base setup.
 */
using UnityEngine;
using Network;
using strange.extensions.mediation.impl;
using Game;
using cyteria.bellevo.framework;

public class ProfileDlgView : ModalView
{
    public override string PrefabName
    {
        get
        {
            return "MainMenu/ProfileDialog";
        }
    }
    public override string ParentName
    {
        get
        {
            return "AllPanels/LeftPanel/DialogContainer";
        }
    }
    public override void OnCreate()
    {
        PushView(GlobalContext.Get().NewInstance<ProfilePageView>(), GameObject.Find("ProfileDialog").transform);
        base.OnCreate();
    }
}
