using strange.extensions.context.api;
using UnityEngine;
using UnityEngine.UI;
using Ads;

namespace cyteria.bellevo.framework {
    /// <summary>
    /// Popup layer. A static counter tracks open popups across all instances.
    /// </summary>
    public class PopupView : BaseView
    {

        #region properties
        /// <summary>
        /// Gets the number of opened popup dlgs.
        /// </summary>
        /// <value>The number of opened popup dlgs.</value>
        private static int _numberOfPopupDlgs = 0;
        /// <summary>
        /// The counter rises in OnCreate and falls in OnDestroy. An override of either that skips
        /// base throws the count off.
        /// </summary>
        public bool EnableSFXSignals { get; protected set; }

        /// <summary>
        /// In case of e.g. screenshot taking routine (to not disturb image with and needed to take a screenshot)
        /// </summary>
        /// <value><c>true</c> if are there any popup dlgs; otherwise, <c>false</c>.</value>
        public static bool AreThereAnyPopupDlgs {
            get { return NumberOfOpenedPopups > 0; }
        }

        public static int NumberOfOpenedPopups {
            get { return _numberOfPopupDlgs; }
        }

        #endregion

        #region methods

        public override void OnCreate()
        {
            ++PopupView._numberOfPopupDlgs;
            base.OnCreate();
        }

        public override void OnDestroy()
        {
            --PopupView._numberOfPopupDlgs;

            // Below zero means a destroy without a matching create. The reset to 0 lets
            // AreThereAnyPopupDlgs recover.
            if (PopupView._numberOfPopupDlgs < 0)
            {
                if(this.IsLogEnabled())
                    this.LogError("There was no base.OnCreate() in some derived class!");
                PopupView._numberOfPopupDlgs = 0;
            }

            base.OnDestroy();
        }

        public override CanvasLayer CanvasLayer
        {
            get { return CanvasLayer.PopupViewLayer; }
        }

        /// <summary>
        /// Defines Popup's response on the back key
        /// </summary>
        /// <returns><c>true</c>, if key was handled, <c>false</c> otherwise.</returns>
        public override bool OnBackKey()
        {
            if (ViewHandler != null)
            {
                // A popup always reports back as handled, even without a handler, so views beneath
                // never get the key.
                ViewHandler.Close();
            }

            return true;
        }

        /// <summary>
        /// Show popup
        /// </summary>
        /// <returns>Instance of popup</returns>
        /// <param name="parent">Optional parent view.</param>
        public static T ShowPopup<T>(BaseView parent = null) where T : PopupView, new()
        {
            // Created through the context so injected properties are filled in.
            T view = GlobalContext.Get().NewInstance<T>();
            if(parent != null) {
                parent.PushView(view);
            } else {
                ViewManager.Instance.PushView(view);
            }

            // Open comes after the push, since the handler exists only once DoCreate has built the
            // window.
            view.Open();

            return view;
        }
        #endregion
    }
}
