/*
 * Forwards the popup's button press to its AchievementPopupView.
 */
using cyteria.bellevo.framework;

public class AchievementPopupHandler : BaseViewHandler
{
    public void OnButton()
    {
        (View as AchievementPopupView).OnButton();
    }
}
