using UnityEngine;

namespace cyteria.bellevo.framework {
    /// <summary>
    /// Waiter layer. A static count of open waiters rises in OnCreate and falls in OnDestroy.
    /// Unlike the popup count, it is not clamped at zero.
    /// </summary>
    public class WaiterView : BaseView
    {
        #region properties
        /// <summary>
        /// The number of opened waiter views.
        /// </summary>
        private static int _numberOfWaiterViews = 0;

        /// <summary>
        /// Whether any waiter view is currently open.
        /// </summary>
        /// <value><c>true</c> if are there any waiter views; otherwise, <c>false</c>.</value>
        public static bool AreThereAnyWaiterViews
        {
            get { return _numberOfWaiterViews > 0; }
        }
        #endregion

        #region methods

        public override void OnCreate()
        {
            ++WaiterView._numberOfWaiterViews;
            base.OnCreate();
        }

        public override void OnDestroy()
        {
            --WaiterView._numberOfWaiterViews;
            base.OnDestroy();
        }

        public override CanvasLayer CanvasLayer
        {
            get { return CanvasLayer.WaiterViewLayer; }
        }

        public override bool OnBackKey()
        {
            // Back is swallowed while a waiter is open, so nothing beneath reacts.
            return true;
        }

        /// <summary>
        /// Show waiter
        /// </summary>
        /// <returns>Instance of waiter</returns>
        public static T ShowWaiter<T>() where T : WaiterView, new()
        {
            T view = GlobalContext.Get().NewInstance<T>();
            // Always pushed onto the root manager.
            view.RootViewManager.PushView(view);

            return view;
        }
        #endregion
    }
}
