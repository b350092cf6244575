/*
 * Pools visual-effect instances keyed by their prefab. warmup must run after Awake has created the
 * dictionary; it instantiates each configured prefab a fixed number of times as inactive children
 * of this object. A spawn call hands back the first inactive instance after activating it, or
 * creates and records a new one when all are busy. Callers return an effect to its pool simply by
 * deactivating it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

//-------------------------------------------
public class FX : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so the last FX to wake is the one reached through this field.
    /// </summary>
    public static FX instance;

    public GameObject[] popAnims;
    public GameObject[] dropAnims;
    public GameObject[] powerupAnims;
    public GameObject   bombAnim;
    public GameObject   rainbowAnim;

    public int          poolSizePopAnims = 32;
    public int          poolSizeDropAnims = 16;
    public int          poolSizePowerupAnims = 8;
    public int          poolSizeBomb                = 8;
    public int          poolSizeRainbow             = 8;

    protected Dictionary<GameObject, List<GameObject>> poolDic;

    //-------------------------------
    void Awake() {
        instance = this;
        poolDic = new Dictionary<GameObject, List<GameObject> >();
    }

    /// <summary>
    /// Returns an empty list for a non-positive size.
    /// </summary>
    protected List<GameObject> warmup(GameObject prefab, int poolSize) {
        if (poolSize <= 0)
            return new List<GameObject>();

        List<GameObject> newPool = new List<GameObject>(poolSize);
        for (int i=0; i < poolSize; i++) {
            GameObject newObj = Instantiate(prefab);

            newObj.transform.SetParent(this.transform, false);
            newObj.SetActive(false);
            
            newPool.Add(newObj);
        }

        return newPool;
    }

    protected GameObject getPrefabFromPool(GameObject prefab) {
        // A prefab that was never warmed up still gets an instance, but it isn't recorded, so it
        // never comes back for reuse.
        if (!poolDic.ContainsKey(prefab)) {
            Debug.LogFormat("ERROR with pool - prefab not in pool: {0}", prefab);
            return Instantiate(prefab);
        }

        List<GameObject> prefabList = poolDic[prefab];
        foreach(GameObject prefabObject in prefabList) {
            if (!prefabObject.activeSelf) {
                prefabObject.SetActive(true);
                return prefabObject;
            }
        }

        // Overflow instances are created unparented, unlike warmed-up ones, and are kept in the
        // list; nothing here removes them.
        GameObject newObj = Instantiate(prefab);
        prefabList.Add(newObj);
        return newObj;
    }

    //--------------------------------
    public void warmup() {
        foreach (GameObject prefab in popAnims) {
            poolDic[prefab] = warmup(prefab, poolSizePopAnims);
        }

        foreach (GameObject prefab in dropAnims) {
            poolDic[prefab] = warmup(prefab, poolSizeDropAnims);
        }

        foreach (GameObject prefab in powerupAnims) {
            if (prefab != null)
                poolDic[prefab] = warmup(prefab, poolSizePowerupAnims);
        }

        if (bombAnim != null) {
            poolDic[bombAnim] = warmup(bombAnim, poolSizeBomb);
        }

        if (rainbowAnim != null) {
            poolDic[rainbowAnim] = warmup(rainbowAnim, poolSizeRainbow);
        }
    }

    public GameObject spawnPopAnim(int index=-1) {
        // A negative index picks a random variant and an index past the end is clamped: with 3
        // variants, 7 becomes 2.
        if (index < 0)
            index = UnityEngine.Random.Range(0, popAnims.Length);
        else if (index >= popAnims.Length)
            index = popAnims.Length-1;

        return getPrefabFromPool(popAnims[index]);
    }

    public GameObject spawnDropAnim(int index=-1) {
        if (index < 0)
            index = UnityEngine.Random.Range(0, dropAnims.Length);
        else if (index >= dropAnims.Length)
            index = dropAnims.Length-1;

        return getPrefabFromPool(dropAnims[index]);
    }

    public GameObject spawnBombAnim() {
        if (bombAnim == null)
            return null;

        return getPrefabFromPool(bombAnim);
    }

    public GameObject spawnRainbowAnim() {
        if (rainbowAnim == null)
            return null;

        return getPrefabFromPool(rainbowAnim);
    }

    /// <summary>
    /// Returns null when the slot is past the end or empty, the same slots warmup skips.
    /// </summary>
    public GameObject spawnPowerupAnim(int index) {
        if (index >= powerupAnims.Length || powerupAnims[index] == null)
            return null;

        return getPrefabFromPool(powerupAnims[index]);
    }
}
