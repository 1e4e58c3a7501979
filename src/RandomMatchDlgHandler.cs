/*
 * Forwards the language-select button press to its RandomMatchDlgView.
 */
using cyteria.bellevo.framework;
using UnityEngine;

public class RandomMatchDlgHandler : BaseViewHandler
{
    ////HANDLER METHODS

    public void OnLangSelectPressed()
    {
        (View as RandomMatchDlgView).OnLangSelectPressed();
    }
}
