/*
 * Pools GameObject instances per prefab, and keeps a path-to-prefab map so Resources.Load runs
 * once per path. GetFromCache treats an instance as free while its parent is this cache's
 * transform, which is where PutBack places it after deactivating it. An instance that stays under
 * the cache after being taken can therefore be handed out again. DestroyUnusedAssets destroys the
 * pooled instances that are inactive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResourceCache : SingletonMonoBehaviour<ResourceCache>
{
    private Dictionary<string, GameObject> _pathDict = new Dictionary<string, GameObject>();

    private Dictionary<GameObject, List<GameObject>> _resources = new Dictionary<GameObject, List<GameObject>>();

    public GameObject GetFromCache(GameObject prefab)
    {
        List<GameObject> cachedItems;
        if (!this._resources.TryGetValue(prefab, out cachedItems))
        {
            cachedItems = new List<GameObject>();
            this._resources.Add(prefab, cachedItems);
        }

        // The first live instance parented under this cache is reused. Destroyed entries compare
        // equal to null and are skipped.
        GameObject item = cachedItems.Find((GameObject candidate) => { return candidate != null && candidate.transform.parent == transform; });
        if (item == null)
        {
            // A fresh instance has no parent, so it does not count as free until PutBack reparents
            // it.
            item = GameObject.Instantiate(prefab);
            cachedItems.Add(item);
        }
        item.SetActive(true);

        return item;
    }

    public GameObject GetFromCache(string prefabPath)
    {
        GameObject prefab;
        if (!this._pathDict.TryGetValue(prefabPath, out prefab))
        {
            prefab = Resources.Load<GameObject>(prefabPath);
            this._pathDict.Add(prefabPath, prefab);
        }

        return GetFromCache(prefab);
    }

    public void DestroyUnusedAssets()
    {
        foreach (KeyValuePair<GameObject, List<GameObject>> pair in _resources)
        {
            List<GameObject> objects = pair.Value;
            // The loop runs from the end so that RemoveAt does not shift items that have not been
            // visited yet.
            for (int i = objects.Count; --i > -1; ) // iterate from end
            {
                GameObject go = objects[i];
                if (go == null) // already destroyed elsewhere:
                {
                    objects.RemoveAt(i);
                    continue;
                }
                if (go.activeSelf == false) // means we can delete it:
                {
                    objects.RemoveAt(i);
                    Destroy(go);
                }
            }
        }
    }

    public void PutBack(GameObject item)
    {
        item.SetActive(false);
        item.transform.SetParent(transform);
    }
}
