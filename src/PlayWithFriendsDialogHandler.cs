/*
 * Forwards play and language-select presses from the prefab to the PlayWithFriendsDialogView it is
 * attached to.
 */
using cyteria.bellevo.framework;

public class PlayWithFriendsDialogHandler : BaseViewHandler {
    public void OnPlayPressed() {
        (View as PlayWithFriendsDialogView).OnPlayPressed();
    }

    public void OnLangSelectPressed() {
        (View as PlayWithFriendsDialogView).OnLangSelectPressed();
    }

}
