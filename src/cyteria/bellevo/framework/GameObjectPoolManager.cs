using System.Collections.Generic;
using UnityEngine;

namespace cyteria.bellevo.framework
{
    /// <summary>
    /// Keeps prefab instances keyed by resource path so that closed views can be reused instead of
    /// loaded and instantiated again.
    /// </summary>
    public class GameObjectPoolManager : ILoggable
    {
        /// <summary>
        /// The game object pool transform.
        /// </summary>
        private Transform _gameObjectPoolTransform;

        /// <summary>
        /// PrefabList of already cached objects including pools.
        /// </summary>
        private Dictionary<string, CachedObject> _cachedObjects = new Dictionary<string, CachedObject>();

        /// <summary>
        /// Instances arent saving their original name.
        /// We need to know which instance is instance of which type to easilly
        /// assigned it to its pool.
        /// </summary>
        private Dictionary<GameObject, string> _originalNames = new Dictionary<GameObject, string>();



        /// <summary>
        /// Created lazily and made inactive, so pooled instances parented under it neither render
        /// nor update. Unity's null check also recreates it if the scene unload destroyed it.
        /// </summary>
        private Transform GameObjectsPoolTransform
        {
            get
            {
                if (_gameObjectPoolTransform == null)
                {
                    GameObject go = new GameObject("GameObjectsPool");
                    go.SetActive(false);
                    _gameObjectPoolTransform = go.transform;
                }

                return _gameObjectPoolTransform;
            }
        }

        /// <summary>
        /// Clears only the bookkeeping. Instances already under the pool root stay in the scene.
        /// </summary>
        public void Shutdown()
        {
            _originalNames.Clear();
            _cachedObjects.Clear();
        }

        /// <summary>
        /// Gets the game object from cache by its fileName.
        /// </summary>
        /// <returns>The game object.</returns>
        /// <param name="fileName">File name.</param>
        public GameObject GetGameObject(string fileName)
        {
            CachedObject cachedObject;
            // An unknown name returns null, which tells callers to load the prefab themselves.
            if (_cachedObjects.TryGetValue(fileName, out cachedObject))
            {
                return cachedObject.GetObject();
            }

            return null;
        }

        /// <summary>
        /// Creates the game object. It will also cache the object if isStaticGameObject is set to <c>true</c>. isStaticGameObject is false by default.
        /// </summary>
        /// <returns>The game object.</returns>
        /// <param name="fileName">Filename.</param>
        /// <param name="prefab">GameObject.</param>
        /// <param name="isStaticGameObject">If set to <c>true</c> object will be cached.</param>
        public GameObject CreateGameObject(string fileName, GameObject prefab, bool isStaticGameObject = false)
        {
            if (string.IsNullOrEmpty(fileName) || prefab == null)
            {
                return null;
            }

            // Replaces any earlier entry for the same fileName, so the pool and instances held by
            // that entry are dropped from the cache.
            CachedObject cachedObject = new CachedObject(prefab, isStaticGameObject);
            _cachedObjects[fileName] = cachedObject;

            GameObject gameObject = cachedObject.GetObject();
            // Only static objects are mapped back to their name. Any other instance is destroyed
            // by ReturnGameObjectToPool instead of being pooled.
            if (isStaticGameObject == true)
            {
                _originalNames[gameObject] = fileName;
            }

            return gameObject;
        }

        /// <summary>
        /// Creates the pool instances. All instances will be deactivated directly when created.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="count">Count.</param>
        public void CreatePoolInstances(string fileName, int count)
        {
            // A name that fails to load leaves the cache unchanged. A count of zero or less
            // registers an empty pool.
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            GameObject resourceObject = Resources.Load(fileName) as GameObject;
            if (resourceObject != null)
            {
                CachedObject cachedObject = new CachedObject(resourceObject, true);
                _cachedObjects[fileName] = cachedObject;

                for (int i = 0; i < count; i++)
                {
                    GameObject gameObject = GameObject.Instantiate(resourceObject, resourceObject.transform.position, resourceObject.transform.rotation) as GameObject;
                    // The name must be recorded before the instance can be routed back to this
                    // pool later.
                    _originalNames[gameObject] = fileName;
                    cachedObject.ReturnObject(gameObject);
                    // Passing false keeps the prefab's local transform values instead of
                    // converting them to preserve world position.
                    gameObject.transform.SetParent(GameObjectsPoolTransform, false);
                }
            }
        }

        /// <summary>
        /// Returns the game object to pool. When CachedObject doesnt have its pool. The object will be destroyed.
        /// </summary>
        /// <param name="gameObject">Game object.</param>
        public void ReturnGameObjectToPool(GameObject gameObject)
        {
            string originalName;
            // Objects never registered here, such as non-static views, are destroyed rather than
            // kept.
            if (_originalNames.TryGetValue(gameObject, out originalName))
            {
                _cachedObjects[originalName].ReturnObject(gameObject);
                gameObject.transform.SetParent(GameObjectsPoolTransform, false);
            }
            else
            {
                GameObject.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Holds one prefab plus an optional stack of inactive instances. The stack is absent when
        /// pooling was not requested.
        /// </summary>
        private class CachedObject
        {
            /// <summary>
            /// The prefab.
            /// </summary>
            private GameObject gameObject;

            /// <summary>
            /// The pool.
            /// </summary>
            private Stack<GameObject> gameObjectPool;

            public CachedObject(GameObject _gameObject, bool poolRequired = false)
            {
                gameObject = _gameObject;

                if (poolRequired)
                {
                    gameObjectPool = new Stack<GameObject>();
                }
            }

            /// <summary>
            /// Gets the object. When pool is used. A gameObject will be taken from pool and instantiated prefab otherwise.
            /// </summary>
            /// <returns>The object.</returns>
            public GameObject GetObject()
            {
                GameObject instance = null;
                // The stack gives LIFO reuse, so the most recently returned instance comes back
                // first. It is reactivated but stays under the pool root until the caller
                // reparents it.
                if (gameObjectPool != null && gameObjectPool.Count > 0)
                {
                    instance = gameObjectPool.Pop();
                    instance.SetActive(true);
                }
                else
                {
                    instance = GameObject.Instantiate(gameObject, gameObject.transform.position, gameObject.transform.rotation) as GameObject;
                }

                return instance;
            }

            /// <summary>
            /// Returns the object to pool.
            /// </summary>
            /// <param name="retObject">Ret object.</param>
            public void ReturnObject(GameObject retObject)
            {
                if (gameObjectPool != null)
                {
                    // Deactivated before being stored so a pooled object never runs while idle.
                    retObject.SetActive(false);
                    gameObjectPool.Push(retObject);
                }
                else
                {
                    // No pool is specified. Destroying instance directly.
                    GameObject.Destroy(gameObject);
                }
            }
        }

        
    }
}
