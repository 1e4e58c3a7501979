/*
 * Modal view that supplies only its profile page prefab name.
 */
using Network;
using cyteria.bellevo.framework;

public class ProfilePageView : ModalView
{
    public override string PrefabName
    {
        get
        {
            return "MainMenu/ProfilePage";
        }
    }
}
