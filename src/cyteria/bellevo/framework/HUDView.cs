using UnityEngine;
using UnityEngine.UI;

namespace cyteria.bellevo.framework {

    /// <summary>
    /// HUD layer. Back is not handled, so the key passes to the views below.
    /// </summary>
    public class HUDView : BaseView
    {
        public override CanvasLayer CanvasLayer
        {
            get { return CanvasLayer.HUDViewLayer; }
        }

        /// <summary>
        /// Defines HUD's response on the back key
        /// </summary>
        /// <returns><c>true</c>, if key was handled, <c>false</c> otherwise.</returns>
        public override bool OnBackKey()
        {
            return false;
        }
    }

}
