/*
 * Scatters background and foreground clouds across a stretch of x from a weather seed. SpawnClouds
 * seeds the shared generator and draws one weather value that blends between sparse and dense
 * spacing ranges. For each layer it then walks right from the left edge of the camera view at that
 * layer's far depth, adding a random gap and spawning a pooled cloud at each step. Only the gaps
 * come from the seeded generator; the prefab choice and offsets come from UnityEngine.Random.
 * Update lets inspector flags spawn a single cloud on demand.
 */
using System;
using UnityEngine;

using Random = UnityEngine.Random;

public class CloudSpawner : MonoBehaviour {
    public static CloudSpawner instance;

    private PrefabPool  prefabPool;
    public int          poolSizeBG = 1;
    public int          poolSizeFG = 2;

    public GameObject[] foregroundPrefabs;
    public GameObject[] backgroundPrefabs;
    public Camera       gameCamera;

    /// <summary>
    /// Each density vector is a range of gaps in world units; Min fields apply at weather value 0
    /// and Max fields at 1.
    /// </summary>
    public Vector2      densityMinBGClouds = new Vector2(1000.0f, 10000.0f);
    public Vector2      densityMaxBGClouds = new Vector2(500.0f, 1000.0f);
    public Vector2      densityMinFGClouds = new Vector2(500.0f, 1000.0f);
    public Vector2      densityMaxFGClouds = new Vector2(100.0f, 400.0f);

    public Vector3      spawnPosMinBG = new Vector3(-100.0f, 100.0f, 900.0f);
    public Vector3      spawnPosMaxBG = new Vector3(100.0f, 100.0f, 1000.0f);
    public Vector3      spawnPosMinFG = new Vector3(-100.0f, 50.0f, 80.0f);
    public Vector3      spawnPosMaxFG = new Vector3(100.0f, 50.0f, 100.0f);

    public bool         forceSpawnBG;
    public bool         forceSpawnFG;
    public int          nextSpawnIndex = -1;
    public float        nextSpawnPos;

    void Awake() {
        instance = this;
        prefabPool = new PrefabPool(transform);

        foreach (GameObject obj in foregroundPrefabs) {
            if (obj != null) {
                prefabPool.warmup(obj, poolSizeFG);
            }
        }
        
        foreach (GameObject obj in backgroundPrefabs) {
            if (obj != null) {
                prefabPool.warmup(obj, poolSizeBG);
            }
        }
    }

    public void SpawnClouds(float weatherSeed, float maxDist) {
        MultiplayerModel.Random.SetSeed((int)Mathf.Lerp(0, int.MaxValue, weatherSeed));

        float weatherPattern = MultiplayerModel.Random.SeededValue();
        // Example: weather 0.5 gives background gaps between 750 and 5500.
        Vector2 densityRangeBG = Vector2.Lerp(densityMinBGClouds, densityMaxBGClouds, weatherPattern);
        Vector2 densityRangeFG = Vector2.Lerp(densityMinFGClouds, densityMaxFGClouds, weatherPattern);

        Vector2 cameraViewBGClouds = getCameraBoundary(spawnPosMaxBG.z);
        Vector2 cameraViewFGClouds = getCameraBoundary(spawnPosMaxFG.z);

        // The check comes before the gap is added, so the last cloud can land past maxDist: at 900
        // with maxDist 1000 and a gap of 750, it spawns at 1650.
        float cloudDist = cameraViewBGClouds.x;
        while (cloudDist < maxDist) {
            float rndCloudDist = MultiplayerModel.Random.SeededValue();
            float spacing = Mathf.Lerp(densityRangeBG.x, densityRangeBG.y, rndCloudDist);
            cloudDist += spacing;
            spawnBackground(cloudDist);
        }

        // The foreground loop draws after the background loop, so its gaps depend on how many
        // background clouds were placed.
        cloudDist = cameraViewFGClouds.x;
        while (cloudDist < maxDist) {
            float rndCloudDist = MultiplayerModel.Random.SeededValue();
            float spacing = Mathf.Lerp(densityRangeFG.x, densityRangeFG.y, rndCloudDist);
            cloudDist += spacing;
            spawnForeground(cloudDist);
        }
    }

    /// <summary>
    /// Returns the world x of the left and right screen edges at the given z depth, measured from
    /// the camera position along z.
    /// </summary>
    private Vector2 getCameraBoundary(float targetDepth) {
        float distFromCam = targetDepth - gameCamera.transform.position.z;
        Vector3 pointMin = new Vector3(0.0f, 0.0f, distFromCam);
        Vector3 pointMax = new Vector3(1.0f, 1.0f, distFromCam);

        Vector3 worldMin = gameCamera.ViewportToWorldPoint(pointMin);
        Vector3 worldMax = gameCamera.ViewportToWorldPoint(pointMax);

        return new Vector2(worldMin.x, worldMax.x);
    }

    // -----------------------------------
    protected void Update() {
        // Each flag is cleared at once, so one toggle spawns exactly one cloud; nextSpawnIndex of
        // -1 means a random prefab.
        if (forceSpawnBG) {
            forceSpawnBG = false;
            spawnBackground(nextSpawnPos, nextSpawnIndex);
        }

        if (forceSpawnFG) {
            forceSpawnFG = false;
            spawnForeground(nextSpawnPos, nextSpawnIndex);
        }
    }

    //-------------------------------
    private void spawnBackground(float xPos, int which=-1) {
        if (which < 0)
            which = Random.Range(0, backgroundPrefabs.Length);

        // Out-of-range or empty prefab slots are skipped silently.
        if (which >= 0 && backgroundPrefabs.Length > which && backgroundPrefabs[which] != null) {
            Transform tform = prefabPool.getInstance(backgroundPrefabs[which]).transform;
            // The x jitter is added on top of xPos, while y and z are absolute picks inside the
            // spawn box.
            tform.localPosition = new Vector3(Mathf.Lerp(spawnPosMinBG.x, spawnPosMaxBG.x, Random.value) + xPos,
                                                Mathf.Lerp(spawnPosMinBG.y, spawnPosMaxBG.y, Random.value),
                                                Mathf.Lerp(spawnPosMinBG.z, spawnPosMaxBG.z, Random.value));
        }
    }
    
    private void spawnForeground(float xPos, int which=-1) {
        if (which < 0)
            which = Random.Range(0, foregroundPrefabs.Length);

        if (which >= 0 && foregroundPrefabs.Length > which && foregroundPrefabs[which] != null) {
            Transform tform = prefabPool.getInstance(foregroundPrefabs[which]).transform;
            tform.localPosition = new Vector3(Mathf.Lerp(spawnPosMinFG.x, spawnPosMaxFG.x, Random.value) + xPos,
                                                Mathf.Lerp(spawnPosMinFG.y, spawnPosMaxFG.y, Random.value),
                                                Mathf.Lerp(spawnPosMinFG.z, spawnPosMaxFG.z, Random.value));
        }
    }
}
