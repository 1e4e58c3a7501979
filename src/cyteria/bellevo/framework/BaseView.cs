using System;
using System.Collections.Generic;
using Ads;
using Game;
using UnityEngine;
using UnityEngine.EventSystems;
using strange.extensions.dispatcher.eventdispatcher.api;
using UnityEngine.UI;

namespace cyteria.bellevo.framework {
    /// <summary>
    /// Base class for all views.
    /// Remarks: Implements the common view interface and manages the child views opened from it.
    /// </summary>
    public class BaseView:IBaseView, ILifeCycleListener, ILoggable, IViewManager
    {
        #region Components

        [Inject]
        public IGameStateManager GameStateManager { get; set; }

        [Inject]
        public IViewManager RootViewManager { get; set; }

        [Inject]
        public IEventDispatcher Dispatcher { get; set; }

        [Inject]
        public ILifeCycle LifeCycle { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Set in DoCreate to the manager that pushed this view. Destroy removes the view through
        /// it.
        /// </summary>
        public IViewManager ParentViewManager { get; private set; }

        public BaseViewHandler ViewHandler { get; set; }

        public GameObject PrefabObject { get; set; }

        #endregion

        /// <summary>
        /// Children in opening order, so the last entry is the topmost. That is why the lookups
        /// scan from the end.
        /// </summary>
        private List<BaseView> _openedViews = new List<BaseView>();

        /// <summary>
        /// This and the next three calls do nothing until Init has created the handler.
        /// </summary>
        public void SetOpenAnimParam(AnimationParameter animParam)
        {
            if (ViewHandler != null)
            {
                ViewHandler.SetOpenAnimParam(animParam);
            }
        }

        public void SetCloseAnimParam(AnimationParameter animParam)
        {
            if( ViewHandler != null)
            {
                ViewHandler.SetCloseAnimParam(animParam);
            }
        }

        public void Open()
        {
            if( ViewHandler != null)
            {
                ViewHandler.Open();
            }
        }

        public void Close(Action action = null)
        {
            if( ViewHandler != null)
            {
                ViewHandler.Close(action);
            }
        }

        public void OnBack() {
            // The back key is broadcast as a UI signal, not handled here.
            Singleton<UISignals>.Instance.Back.Post();
        }

        public void OrientationChanged() {
            // This view adjusts itself before its children do.
            OnOrientationChanged();

            foreach(var window in _openedViews) {
                window.OrientationChanged();
            }
        }

        #region methods

        public virtual void OnOrientationChanged() {
            
        }

        #endregion

        #region IBaseView

        /// <summary>
        /// Gets the layer to which the canvas is assigned.
        /// The default value is <c>CanvasLayer.ModalViewLayer</c>
        /// </summary>
        public virtual CanvasLayer CanvasLayer
        {
            get { return CanvasLayer.ModalViewLayer; }
        }

        /// <summary>
        /// This is a name of the prefab which is used to create UI.
        /// </summary>
        public virtual string PrefabName
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// This is unique name of a parent object to which this view will be added.
        /// </summary>
        public virtual string ParentName
        {
            get 
            { 
                return String.Empty;
            }
        }

        /// <summary>
        /// This should return false only for splash view (the view that has to be localized before it is shown).
        /// </summary>
        public virtual bool Localizable
        {
            get
            {
                return true;
            }
        }

        public virtual bool IsStatic
        {
            get { return false; }
        }

        public void Destroy() {
            // Removal runs Shutdown before the closed signals go out.
            ParentViewManager.RemoveView(this);
            
            // Popups and other views raise different ad signals. These must stay paired with the
            // opened signals in DoCreate.
            if (this is PopupView) {
                Singleton<AdSignals>.Instance.PopupClosed.Send();
                Singleton<UISignals>.Instance.UIPopupClosed.Post();
            } else
                Singleton<AdSignals>.Instance.ViewClosed.Send();
        }

        public void DoCreate(IViewManager viewManager, Transform parent) {
            ParentViewManager = viewManager;

            // A view with an empty PrefabName gets no window, no handler and no entry in the
            // manager's list. It still runs OnCreate and sends opened signals.
            var prefabName = PrefabName;
            if(!string.IsNullOrEmpty(prefabName))
            {
                // CreateWindow runs Init, which sets ViewHandler and PrefabObject. So OnCreate
                // below can use them.
                ParentViewManager.CreateWindow(this, parent, prefabName, Localizable);
            }

            OnCreate();
            // Runs once here so the first layout matches the current orientation.
            OnOrientationChanged();
            NotifyUIAutomation();

            if (this is PopupView) {
                Singleton<AdSignals>.Instance.PopupOpened.Send();
                Singleton<UISignals>.Instance.UIPopupOpened.Post();
            } else
                Singleton<AdSignals>.Instance.ViewOpened.Send();
        }

        /// <summary>
        /// Initialize IBaseView with GameObject loaded ad drawn on the screen.
        /// </summary>
        /// <param name="window">Window.</param>
        public virtual void Init(GameObject window)
        {
            // The handler is added to the window object. Open and Close depend on it.
            ViewHandler = GlobalContext.Get().NewInstanceMonoBehaviour<BaseViewHandler>(window);
            ViewHandler.View = this;
            PrefabObject = window;
            // Receives lifecycle events until Shutdown removes it.
            LifeCycle.AddListener(this);
        }

        /// <summary>
        /// This method notifies the UI auto tester, if present in the scene, about showing up of this view.
        /// </summary>
        public void NotifyUIAutomation() {
            // Searches the scene by name each time a view is created.
            GameObject uiAutoTester = GameObject.Find("UIAutoTester");
            if (uiAutoTester != null) {
                UIAutoTester tester = uiAutoTester.GetComponent<UIAutoTester>();
                tester.PerformShowViewEvent(PrefabObject);
            }
        }

        /// <summary>
        /// Called BEFORE destroying the object.
        /// This method is used for explicit un-registering of UI element listeners and so forth. that
        /// might be registered in OnCreate(): in both OnCreate() and OnDestroy() we will keep the symmetry.
        /// Child windows are removed and the prefab object is returned to the pool.
        /// </summary>
        public virtual void Shutdown()
        {
            // Order: stop lifecycle events, let the subclass unregister while children and
            // PrefabObject still exist, close the children, then detach the handler and pool the
            // prefab.
            LifeCycle.RemoveListener(this);
            OnDestroy();
            RemoveAllViews();

            if (ViewHandler != null)
            {
                ViewHandler.View = null;
                ViewHandler = null;
            }

            if (PrefabObject != null)
            {
                // The object is pooled, not destroyed. No reference to it should be used after
                // this.
                ViewManager.GameObjectsManager.ReturnGameObjectToPool(PrefabObject);
                PrefabObject = null;
            }
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy() {
        }

        public virtual bool OnBackKey() {
            return false;
        }

        /// <summary>
        /// This method is called when it's possible to do all initial work with this view
        /// before drawing it on the root canvas.
        /// </summary>
        public virtual void OnShow()
        {
        }

        /// <summary>
        /// This method is called when this view is drawn on the canvas, so interaction and
        /// position dependent initial work can be done.
        /// </summary>
        public virtual void OnAppeared()
        {
        }

        /// <summary>
        /// This method is called when it's possible to do all initial work with this view
        /// before making it hidden.
        /// </summary>
        public virtual void OnHide()
        {
        }

        /// <summary>
        /// This method is called when this view has become hidden, so position dependent work can be done.
        /// </summary>
        public virtual void OnDisappeared()
        {
        }

        /// <summary>
		/// Gets the advertisment manager.
        /// </summary>
        /// <value>The advertisment manager.</value>
        public IAdvertismentManager AdvertismentManager
        {
            get { return RootViewManager.AdvertismentManager; }
        }
        #endregion

        #region IViewManager
        public void PushView(BaseView view, Transform parent = null)
        {
            // Only creates and registers the view. The caller still has to call Open, as ShowPopup
            // does.
            view.DoCreate(this, parent);
        }

        public void PopView(CanvasLayer canvasLayer)
        {
            // Removes only the most recently opened view on that layer.
            for (int i = _openedViews.Count - 1; i >= 0; --i)
            {
                if (_openedViews[i].CanvasLayer == canvasLayer)
                {
                    RemoveWindow(_openedViews[i]);
                    break;
                }
            }
        }

        public void RemoveView(BaseView view)
        {
            RemoveWindow(view);
        }

        /// <summary>
        /// Removes all views, from the requested layer.
        /// </summary>
        public void RemoveAllViews(CanvasLayer canvasLayer = CanvasLayer.UnknownLayer)
        {
            // Runs backwards so removals don't shift entries not yet visited. UnknownLayer, the
            // default, matches every layer.
            for (int i = _openedViews.Count - 1; i >= 0; --i)
            {
                if (_openedViews[i].CanvasLayer == canvasLayer || canvasLayer == CanvasLayer.UnknownLayer)
                {
                    RemoveWindow(_openedViews[i]);
                }
            }
        }

        public GameObject CreatePrefab(string name, bool localize = true, bool isStatic = false)
        {
            return RootViewManager.CreatePrefab(name, localize, isStatic);
        }

        public GameObject CreatePrefab(Transform parent, string name, bool localize = true, bool isStatic = false)
        {
            GameObject go = CreatePrefab(name, localize, isStatic);
            // Passing false keeps the prefab's local layout relative to the new parent.
            go.transform.SetParent(parent, false);
            return go;
        }

		public void CreateWindow(BaseView ownerView, Transform parent, string name, bool localize = true )
        {
            // The prefab is built and Init runs before any parenting.
            GameObject go = CreatePrefab(name, localize, ownerView.IsStatic);
            ownerView.Init(go);
            if (parent == null)
            {
                // what if NO parent name is specified?
                if (String.IsNullOrEmpty(ownerView.ParentName))
                {
                    // With no parent name, or a name Find can't match, the window goes under this
                    // view's own prefab.
                    parent = PrefabObject.transform;
                }
                else
                {
                    GameObject parentGameObject = GameObject.Find(ownerView.ParentName);
                    parent = parentGameObject != null ? parentGameObject.transform : PrefabObject.transform;
                }
            }

            go.transform.SetParent(parent, false);
            // List order decides which view counts as on top.
            _openedViews.Add(ownerView);
        }

        public void CreateWindow(BaseView ownerView, string name, bool localize = true)
        {
            CreateWindow(ownerView, PrefabObject.transform, name, localize);
        }

        public void RemoveWindow(BaseView ownerView)
        {
            // Shutdown runs while the view is still listed. Its own children are closed first.
            ownerView.Shutdown();
            _openedViews.Remove(ownerView);
        }

        /// <summary>
        /// Returns a window created with the name specified.
        /// </summary>
        /// <returns>The one and only Window with the requested name.</returns>
        /// <param name="name">The name of the window you want to retrieve (this is NOT the prefab name).</param>
        public BaseView GetWindow(string name)
        {
            // Depth-first search: each child, then that child's subtree, then the next sibling.
            // Matches the GameObject name.
            BaseView ret = null;
            foreach (var window in _openedViews)
            {
                if (window.PrefabObject.name.Equals(name))
                {
                    return window;
                }

                ret = window.GetWindow(name);
                if (ret != null)
                {
                    return ret;
                }
            }

            return ret;
        }

        public bool ChildrenBackKey()
        {
            var count = _openedViews.Count;
            // The topmost child gets the key first. The first child that returns true stops the
            // walk.
            while(--count >= 0)
            {
                if (_openedViews[count].OnBackKey()) return true;
            }

            return false;
        }

        public BaseView GetTopWindow(CanvasLayer canvasLayer)
        {
            for (int i = _openedViews.Count - 1; i >= 0; --i)
            {
                BaseView window = _openedViews[i];
                if (window.CanvasLayer.Equals(canvasLayer))
                {
                    return window;
                }
            }

            return null;
        }

        public BaseView GetTopWindow(string parentName)
        {
            GameObject parent = GameObject.Find(parentName);

            // Returns null when the name is empty or no object with that name is found.
            if (parent == null || string.IsNullOrEmpty(parentName))
            {
                return null;
            }
            
            for (int i = _openedViews.Count - 1; i >= 0; --i)
            {                
                BaseView window = _openedViews[i];

                // Matches only windows whose ParentName resolves to the same object. Windows
                // parented through an explicit Transform or the fallback are not matched.
                GameObject windowParent = GameObject.Find(window.ParentName);
                if (windowParent == parent)
                {
                    return window;
                }
            }
 
            return null;
        }
        #endregion

        #region ILifeCycleListener
        /// <summary>
        /// LifeCycle event: in case game goes to the pause mode.
        /// </summary>
        /// <param name="pause">If set to <c>true</c> pause.</param>
        public virtual void LC_OnPause(bool pause)
        {
            
        }

        /// <summary>
        /// LifeCycle event: in case any focus event changes.
        /// </summary>
        /// <param name="focus">If set to <c>true</c> focus.</param>
        public virtual void LC_OnFocusChanged(bool focus)
        {
            
        }

        /// <summary>
        /// LifeCycle event: in case screen size changes.
        /// </summary>
        /// <param name="screenWidth">Screen width.</param>
        /// <param name="screenHeight">Screen height.</param>
        public virtual void LC_OnScreenSizeChanged(int screenWidth, int screenHeight)
        {
            
        }

        /// <summary>
        /// LifeCycle event: in every frame update.
        /// </summary>
        public virtual void LC_OnUpdate(float dt)
        {
            
        }

        /// <summary>
        /// LifeCycle event: in every OnGUI update.
        /// </summary>
        public virtual void LC_OnUpdateGUI()
        {
            
        }

        /// <summary>
        /// LifeCycle event: before the application quits.
        /// </summary>
        public virtual void LC_OnApplicationQuit()
        {
            
        }

        /// <summary>
        /// LifeCycle event: on a touch.
        /// </summary>
        public virtual void LC_OnTouch(TouchPhase touchPhase, Vector2 position, int touchID)
        {
            
        }
        #endregion

        #region helper methods
        public Transform GetChild(string name)
        {
            // A missing or destroyed PrefabObject tests false, giving null. Transform.Find
            // searches only under this object.
            return PrefabObject ? PrefabObject.transform.Find(name) : null;
        }

        public T GetChild<T>(string name) where T : Component
        {
            Transform tr = GetChild(name);
            return tr ? tr.GetComponent<T>() : null;
        }

        public static void RemoveAllChildren(Transform target)
        {
            if (target != null)
            {
                int childCount = target.childCount;
                // Runs backwards, and each child is detached before Destroy. Destroy is deferred,
                // while detaching lowers childCount at once, and the lower indices stay valid.
                for (int i = childCount - 1; i >= 0; --i)
                {
                    Transform tr = target.GetChild(i);
                    tr.SetParent(null);
                    UnityEngine.Object.Destroy(tr.gameObject);
                }
            }
        }
        #endregion
    }
}
