/*
 * Popup view that loads the MainMenu/OriginLoginDialog prefab under the dialog container; Create
 * shows it and OnExit closes it.
 */
using cyteria.bellevo.framework;

public class OriginLoginDlgView : PopupView
{
    public override string PrefabName { get { return "MainMenu/OriginLoginDialog"; } }

    public override string ParentName { get { return "AllPanels/LeftPanel/DialogContainer"; } }

    public static OriginLoginDlgView Create()
    {
        OriginLoginDlgView dlg = ShowPopup<OriginLoginDlgView>();

        return dlg;
    }

    public void OnExit()
    {
        Close();
    }
}
