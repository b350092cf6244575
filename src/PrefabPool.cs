// System
using System.Collections.Generic;

// UnityEngine
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps instances per prefab asset, keyed by the prefab itself, and reuses any instance whose own
/// active flag is off.
/// </summary>
public class PrefabPool {
    /// <summary>
    /// Each list holds every instance created or gathered for that prefab, active or not; nothing
    /// here ever removes an entry.
    /// </summary>
    private Dictionary<GameObject,List<GameObject>> poolDic;
    Transform parent;

    public PrefabPool(Transform poolParent) {
        poolDic = new Dictionary<GameObject, List<GameObject>>();
        parent = poolParent;
    }

    /// <summary>
    /// Tops the prefab's list up to poolSize entries, counting ones already there; e.g. 3 existing
    /// and poolSize 5 creates 2 more. A null prefab or a size of zero or less does nothing.
    /// </summary>
    public void warmup(GameObject prefab, int poolSize) {
        if(prefab==null || poolSize<=0) { return; }
        if(!poolDic.ContainsKey(prefab)) { poolDic[prefab] = new List<GameObject>(poolSize); }
        for(int i=poolDic[prefab].Count; i<poolSize; ++i) {
            GameObject instance = GameObject.Instantiate<GameObject>(prefab);
            // Passing false keeps the instance's local position, rotation and scale instead of
            // preserving its world placement.
            instance.transform.SetParent(parent,false);
            instance.Deactivate();
            poolDic[prefab].Add(instance);
        }
    }

    /// <summary>
    /// Adds objects created elsewhere as they are, without activating, deactivating or reparenting
    /// them.
    /// </summary>
    public void gatherPrefabs(GameObject prefab, GameObject[] pool) {
        if(!poolDic.ContainsKey(prefab)) {
            poolDic[prefab] = new List<GameObject>();
        }

        poolDic[prefab].AddRange(pool);
    }

    public void gatherPrefab(GameObject prefab, GameObject poolItem) {
        if(!poolDic.ContainsKey(prefab)) {
            poolDic[prefab] = new List<GameObject>();
        }

        poolDic[prefab].Add(poolItem);
    }

    public GameObject getInstance(GameObject prefab) {
        if(prefab==null) {
            return null;
        }

        if(!poolDic.ContainsKey(prefab)) {
            poolDic[prefab] = new List<GameObject>();

            GameObject newItem = GameObject.Instantiate<GameObject>(prefab);
            newItem.transform.SetParent(parent,false);
            newItem.Activate();
            poolDic[prefab].Add(newItem);
            return newItem;

        } else {
            List<GameObject> cur = poolDic[prefab];

            // The first inactive entry wins; only activeSelf is checked, so an active instance
            // under an inactive parent still counts as in use.
            foreach(GameObject item in cur) {
                if(!item.activeSelf) {
                    item.Activate();
                    return item;
                }
            }

            // No free entry was found, so the pool grows by one.
            GameObject instanceNew = GameObject.Instantiate<GameObject>(prefab);
            instanceNew.transform.SetParent(parent,false);
            instanceNew.Activate();
            cur.Add(instanceNew);
            return instanceNew;
        }
    }

    /// <summary>
    /// Deactivates and reparents every instance of that prefab under the pool parent; a prefab with
    /// no list is ignored.
    /// </summary>
    public void deactivateAll(GameObject prefab) {
        if(prefab==null) {
            return;
        }

        if(poolDic.ContainsKey(prefab)) {
            foreach(GameObject item in poolDic[prefab]) {
                item.Deactivate();
                item.transform.SetParent(parent,false);
            }
        }
    }

}
