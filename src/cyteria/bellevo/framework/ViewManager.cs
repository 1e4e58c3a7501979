/*
 * Loads UI prefabs from Resources through a shared pool manager, parents them under a resolved
 * transform and keeps a list of open views ordered back to front by canvas layer. Lookups, pops,
 * back-key handling and orientation updates walk that list from its end, so the topmost view is
 * seen first. Initialize subscribes to advertisement failure and orientation signals and pre-fills
 * pools; Shutdown removes those listeners, clears the pool caches and resets Instance.
 */
using UnityEngine;
using System.Collections.Generic;

namespace cyteria.bellevo.framework
{
	public class ViewManager : MonoBehaviour, IViewManager, IInitializable, ILoggable
	{
		// PrivateVars

        private IAdvertismentManager _advertismentManager = null;

        /// <summary>
        /// Ordered back to front; MoveOnTop keeps views with lower or equal CanvasLayer values
        /// before the view being inserted.
        /// </summary>
        private List<BaseView> _openedViews = new List<BaseView>();

        /// <summary>
        /// Static, so every ViewManager shares one cache; Shutdown clears it, which drops the pools
        /// filled in Initialize.
        /// </summary>
        private static GameObjectPoolManager _gameObjectsManager = new GameObjectPoolManager();
        private static ViewManager _instance;

        #region Constructor
        public ViewManager()
		{
            // Instance points at the most recently constructed ViewManager until Shutdown sets it
            // back to null.
            _instance = this;
		}
        #endregion
        #region GettersSetters
        public static GameObjectPoolManager GameObjectsManager
		{
			get { return _gameObjectsManager; }
		}

        public IAdvertismentManager AdvertismentManager
        {
            get { return _advertismentManager; }
        }

        public static ViewManager Instance
        {
            get { return _instance; }
        }
        #endregion

        #region IInitializable implementation
        public void Initialize(InstanceInitializedCallback initializedCallback = null)
        {
            _advertismentManager = GlobalContext.Get().GetNullableInstance<IAdvertismentManager>();
            if (_advertismentManager != null)
            {
                _advertismentManager.BannerFailedToLoad.AddListener(OnBannerFailedToLoad);
                _advertismentManager.InterstitialFailedToLoad.AddListener(OnInterstitialFailedToLoad);
            }

            Game.UISignals.Instance.OrientationChanged.AddListener(OrientationChanged);

            if (initializedCallback != null)
            {
                // The callback runs before the pools below are created.
                initializedCallback(this);
            }

            // These keys resolve to paths like Prefabs/UI/MainMenu/ProfilePopup; CreatePrefab
            // passes no subtype, so a request for "MainMenu/ProfilePopup" builds the same key and
            // takes the pooled instance.
            _gameObjectsManager.CreatePoolInstances(FullPrefabName("ProfilePopup", "MainMenu"), 1);
            _gameObjectsManager.CreatePoolInstances(FullPrefabName("OptionsPopup", "MainMenu"), 1);
            _gameObjectsManager.CreatePoolInstances(FullPrefabName("DictionaryDialog", "Game"), 1);
        }

        public void Shutdown()
        {
            if (_advertismentManager != null)
            {
                _advertismentManager.BannerFailedToLoad.RemoveListener(OnBannerFailedToLoad);
                _advertismentManager.InterstitialFailedToLoad.RemoveListener(OnInterstitialFailedToLoad);
            }

            Game.UISignals.Instance.OrientationChanged.RemoveListener(OrientationChanged);

            _gameObjectsManager.Shutdown();
            _instance = null;
        }
        #endregion

        public virtual void PushView(BaseView view, Transform parent = null)
        {
            view.DoCreate(this, parent);
        }

        public virtual void PopView(CanvasLayer canvasLayer)
        {
            // Scanning from the end removes only the topmost view on that layer.
            for (int i = _openedViews.Count - 1; i >= 0; --i)
            {
                if (_openedViews[i].CanvasLayer == canvasLayer)
                {
                    RemoveWindow(_openedViews[i]);
                    break;
                }
            }
        }

        public virtual void RemoveView(BaseView view)
        {
            RemoveWindow(view);
        }

        public virtual void RemoveAllViews(CanvasLayer canvasLayer)
        {
            // Iterating backwards keeps the remaining indices valid while RemoveWindow shrinks the
            // list.
            for (int i = _openedViews.Count - 1; i >= 0; --i)
            {
                if (_openedViews[i].CanvasLayer == canvasLayer)
                {
                    RemoveWindow(_openedViews[i]);
                }
            }
        }

        private static string FullPrefabName(string name, string subtype = null)
		{
            // For example ("ProfilePopup", "MainMenu") gives Prefabs/UI/MainMenu/ProfilePopup, and
            // ("ProfilePopup") gives Prefabs/UI/ProfilePopup.
            return string.IsNullOrEmpty(subtype) ? string.Format("Prefabs/UI/{0}", name) : string.Format("Prefabs/UI/{0}/{1}", subtype, name);
		}

        public GameObject CreatePrefab(Transform parent, string name, bool localize = true, bool isStatic = false)
		{
			GameObject go = CreatePrefab(name, localize, isStatic);
			// worldPositionStays is false, so the prefab keeps its local position, rotation and
			// scale under the new parent.
			go.transform.SetParent(parent, false);
			return go;
		}

        public GameObject CreatePrefab(string name, bool localize = true, bool isStatic = false)
		{
			// According to: http://docs.unity3d.com/Documentation/Components/Resources.html I shouldnt call
			// this so often.
			string fullPrefabName = FullPrefabName(name);
			// Once a path has been cached, later requests are served by the pool manager without
			// touching Resources again.
			GameObject go = _gameObjectsManager.GetGameObject(fullPrefabName);
			if (go == null)
			{
				GameObject prefab = Resources.Load(fullPrefabName) as GameObject;
				if (prefab == null)
				{
					// Falls back to treating the name as a complete Resources path; the cache
					// entry is then stored under that raw name.
					fullPrefabName = name;
					prefab = Resources.Load(fullPrefabName) as GameObject;
				}
				
				// Unity's bool conversion on Object is false for a missing asset.
				if (!prefab)
				{
					this.LogError("Resource not found");
					return null;
				}
				
				go = _gameObjectsManager.CreateGameObject(fullPrefabName, prefab, isStatic);
			}

			if (localize)
			{
				StringManager.Instance.LoadGameObjectStrings(go);
			}

            // Instantiate appends "(Clone)" to the name, so this restores the prefab's own name.
            go.name = go.name.Replace("(Clone)", string.Empty);
            return go;
		}

        public virtual void CreateWindow(BaseView ownerView, Transform parent, string name, bool localize = true)
        {
            GameObject go = CreatePrefab(name, localize, ownerView.IsStatic);
            ownerView.Init(go);

            // Parent resolution order: an explicit parent, then a scene object named by
            // ParentName, then this manager's own transform.
            if (parent == null)
            {
                if (string.IsNullOrEmpty(ownerView.ParentName))
                {
                    parent = transform;
                }
                else
                {
                    GameObject parentGo = GameObject.Find(ownerView.ParentName);
                    parent = parentGo != null ? parentGo.transform : transform;
                }
            }

            go.transform.SetParent(parent, false);

            MoveOnTop(ownerView);
        }

        public void MoveOnTop(BaseView ownerView)
        {
            // Removing first keeps a view from appearing twice when it is moved again.
            if (_openedViews.Contains(ownerView))
            {
                _openedViews.Remove(ownerView);
            }

            int topMostMatchingLayer = -1;
            int siblingIndex = -1;

            // Scanning from the top, the first view whose layer is at or below the new view's
            // layer sets the insert position, and the first such view with the same ParentName
            // sets the sibling index. Example: list [A layer 0, B layer 1] and a new layer-0 view
            // sharing A's parent: B is skipped, A gives insert index 1 and sibling index A+1,
            // giving [A, new, B].
            for (int i = _openedViews.Count - 1; i >= 0; --i)
            {
                if (_openedViews[i].CanvasLayer <= ownerView.CanvasLayer)
                {
                    if (topMostMatchingLayer == -1)
                    {
                        topMostMatchingLayer = i;
                    }

                    if (_openedViews[i].ParentName == ownerView.ParentName)
                    {
                        siblingIndex = _openedViews[i].PrefabObject.transform.GetSiblingIndex() + 1;
                        break;
                    }
                }
            }

            GameObject go = ownerView.ViewHandler.gameObject;
            if (topMostMatchingLayer >= 0)
            {
                if (siblingIndex != -1)
                {
                    go.transform.SetSiblingIndex(siblingIndex);
                }
                _openedViews.Insert(topMostMatchingLayer + 1, ownerView);
            }
            else
            {
                // No open view is on the same or a lower layer, so the view goes to the front of
                // both the hierarchy and the list.
                go.transform.SetSiblingIndex(0);
                _openedViews.Insert(0, ownerView);
            }
        }

        public virtual void CreateWindow(BaseView ownerView, string name, bool localize = true)
		{
			CreateWindow(ownerView, transform, name, localize);
		}

		public virtual void RemoveWindow(BaseView ownerView)
		{
			// The view is shut down before it is dropped from the list.
			ownerView.Shutdown();
            _openedViews.Remove(ownerView);
		}

		public virtual BaseView GetWindow(string name)
		{
			// Searches front to back, checking each view's name before its children, and returns
			// the first match.
			foreach (BaseView window in _openedViews)
			{
				if (window.PrefabObject.name.Equals(name))
				{
					return window;
				}

				BaseView childWindow = window.GetWindow(name);
				if (childWindow != null)
				{
					return childWindow;
				}
			}

			return null;
		}

        public virtual BaseView GetTopWindow(CanvasLayer canvasLayer)
        {
            for (int i = _openedViews.Count - 1; i >= 0; i--)
            {
                BaseView window = _openedViews[i];
                if (window.CanvasLayer.Equals(canvasLayer))
                {
                    return window;
                }
            }

            return null;
        }

        public virtual BaseView GetTopWindow(string parentName)
        {
            // Views match when their ParentName resolves to the same scene object, even if the
            // name strings differ.
            var parent = GameObject.Find(parentName);
            if (parent == null || string.IsNullOrEmpty(parentName))
            {
                return null;
            }

            for (int i = _openedViews.Count - 1; i >= 0; i--)
            {
                BaseView window = _openedViews[i];
                var windowParent = GameObject.Find(window.ParentName);
                if (windowParent == parent)
                {
                    return window;
                }
            }

            return null;
        }

        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                // Topmost views get the Escape press first; children are asked before their owner,
                // and the first view returning true consumes it.
                for (int i = _openedViews.Count - 1; i >= 0; i--)
                {
                    var controller = _openedViews[i];
                    if (controller.ChildrenBackKey() || controller.OnBackKey())
                    {
                        return;
                    }
                }

                // Posted only when no open view handled the back key.
                Game.UISignals.Instance.BackKey.Post();
            }
        }
        #region Callbacks

        private void OnBannerFailedToLoad(string message)
        {
            this.LogError("Banner failed to load with message: " + message);
        }

        private void OnInterstitialFailedToLoad(string message)
        {
            this.LogError("Interstitial failed to load with message: " + message);
        }


        public void OrientationChanged()
        {
            // Every open view is notified, topmost first.
            for (int i = _openedViews.Count - 1; i >= 0; i--)
            {
                _openedViews[i].OrientationChanged();
            }
        }
        #endregion
    }
}
