/*
 * Forwards the play button press to its RandomMatchPageView.
 */
using cyteria.bellevo.framework;
using UnityEngine;

public class RandomMatchPageHandler : BaseViewHandler
{
    ////HANDLER METHODS

    public void OnPlayPressed()
    {
        (View as RandomMatchPageView).OnPlayPressed();
    }
}
