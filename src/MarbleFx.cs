/*
 * Keeps one instance that spawns pooled effect prefabs at a world position. One instance of each
 * prefab is warmed up in Awake.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class MarbleFx : MonoBehaviour
{
    public static MarbleFx instance;
    PrefabPool prefabPool;

    [FoldoutGroup("Refs")]
    public Transform animationParent;

    [FoldoutGroup("Prefabs")]
    public GameObject pathBonusFxPrefab;
    [FoldoutGroup("Prefabs")]
    public GameObject gapShotFxPrefab;

    private void Awake(){
        // A later duplicate destroys its own GameObject and keeps the first instance.
        if(instance != null){
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;
        prefabPool = new PrefabPool(animationParent);
        prefabPool.warmup(pathBonusFxPrefab, 1);
        prefabPool.warmup(gapShotFxPrefab, 1);
    }

    /// <summary>
    /// Only the position of the pooled instance is set; returning it to the pool is not handled
    /// here.
    /// </summary>
    public void spawnPathBonus(Vector3 pos){
        GameObject fxInstance = prefabPool.getInstance(pathBonusFxPrefab);
        fxInstance.transform.position = pos;
    }

    public void spawnGapShotFx(Vector3 pos){
        GameObject fxInstance = prefabPool.getInstance(gapShotFxPrefab);
        fxInstance.transform.position = pos;
    }

}
