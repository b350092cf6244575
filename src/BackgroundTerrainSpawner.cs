/*
 * Tiles copies of one prefab along the x axis in slots prefabWidth wide, so the ground follows the
 * camera. Each frame it measures the camera's visible x span at the spawner's depth, deactivates
 * tiles whose slot lies outside that span and fills every slot inside it from the pool.
 * activePrefabs maps slot index to tile, so no slot is filled twice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class BackgroundTerrainSpawner : MonoBehaviour {
    private PrefabPool  prefabPool;

    public int          poolSize = 4;
    public GameObject   prefab;
    public Camera       gameCamera;
    public float        prefabWidth = 100;

    public Dictionary<int, Transform> activePrefabs;
    public List<int>    removeList;

    void Awake() {
        prefabPool = new PrefabPool(transform);
        prefabPool.warmup(prefab, poolSize);

        removeList = new List<int>();
        activePrefabs = new Dictionary<int, Transform>();
    }

    void Update() {
        if (gameCamera != null) {
            float distFromCam = transform.position.z - gameCamera.transform.position.z;
            Vector3 pointMin = new Vector3(0.0f, 0.0f, distFromCam);
            Vector3 pointMax = new Vector3(1.0f, 1.0f, distFromCam);

            Vector3 worldMin = gameCamera.ViewportToWorldPoint(pointMin);
            Vector3 worldMax = gameCamera.ViewportToWorldPoint(pointMax);

            // The span is rounded outward to whole slots: width 100 and a view from -130 to 250
            // give slots -2 through 3.
            int destroyMin = Mathf.FloorToInt(worldMin.x / prefabWidth);
            int spawnMax = Mathf.CeilToInt(worldMax.x / prefabWidth);

            if (activePrefabs.Count > 0) {
                // Keys are gathered first because the dictionary can't be changed while it is
                // being enumerated.
                removeList.Clear();

                foreach(KeyValuePair<int, Transform> entry in activePrefabs) {
                    if (entry.Key < destroyMin || entry.Key > spawnMax) {
                        removeList.Add(entry.Key);
                    }
                }

                if (removeList.Count > 0) {
                    foreach(int key in removeList) {
                        activePrefabs[key].gameObject.Deactivate();
                        activePrefabs.Remove(key);
                    }
                }
            }

            for (int ii=destroyMin; ii <= spawnMax; ii++) {
                spawnForStage(ii);
            }
        }
    }

    public void spawnForStage(int stageIndex) {
        if (!activePrefabs.ContainsKey(stageIndex)) {
            GameObject newObject = prefabPool.getInstance(prefab);
            newObject.name = "Background Stage " + stageIndex;
            Transform newTransform = newObject.transform;
            // Slot n sits at n times the width along local x.
            newTransform.localPosition = new Vector3(stageIndex * prefabWidth, 0.0f, 0.0f);
            activePrefabs[stageIndex] = newTransform;
        }
    }
}
