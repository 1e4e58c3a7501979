/*
 * Forwards the play and language-select button presses to the PlayerMatchDlgView it is attached
 * to.
 */
using cyteria.bellevo.framework;
using UnityEngine;

public class PlayerMatchDlgHandler : BaseViewHandler
{
    public void OnPlayPressed()
    {
        (View as PlayerMatchDlgView).OnPlayPressed();
    }

    public void OnLangSelectPressed()
    {
        (View as PlayerMatchDlgView).OnLangSelectPressed();
    }
}
