/*
 * Spawns pooled checker and move-path objects through one scene instance, which Awake stores in a
 * static field so other code can call Spawn or use instance without holding a reference. Each
 * checker is scaled so its rect width matches a shared target width, and it is returned
 * unselected.
 */
using UnityEngine;

public class BackgammonCheckerSpawner : MonoBehaviour
{
    public static BackgammonCheckerSpawner instance;

    public GameObject prefabPlayer;
    public GameObject prefabComputer;

    public GameObject prefabPath1;
    public GameObject prefabPath2;

    /// <summary>
    /// Target width for every spawned checker. setSize changes it only for checkers spawned
    /// afterwards.
    /// </summary>
    static float checkSize = 64.0f;

    PrefabPool prefabPool;

    void Awake()
    {
        instance = this;

        prefabPool = new PrefabPool(transform);

        prefabPool.warmup(prefabPlayer, 10);
        prefabPool.warmup(prefabComputer, 1);

        prefabPool.warmup(prefabPath1, 1);
        prefabPool.warmup(prefabPath2, 1);
    }

    public GameObject spawnChecker(Checker.Team team)
    {
        GameObject checkInstObj;
        if (team == Checker.Team.Player) {
            checkInstObj = prefabPool.getInstance(prefabPlayer);
        }
        else {
            checkInstObj = prefabPool.getInstance(prefabComputer);
        }

        RectTransform rectTransform = (RectTransform)checkInstObj.transform;
        // Example: a prefab rect 128 wide with checkSize 64 gives a scale of 0.5.
        float scale = checkSize / rectTransform.rect.width;
        
        Checker checker = checkInstObj.GetComponentInChildren<Checker>();
        checker.setScale(scale);
        checker.setSelected(false);

        return checkInstObj;
    }

    public GameObject getMovePath(int stops)
    {
        // Zero or fewer stops picks the first path prefab. Any positive count picks the second.
        if (stops <= 0)
            return prefabPool.getInstance(prefabPath1);
        return prefabPool.getInstance(prefabPath2);
    }

    public static void setSize(float sz) {
        checkSize = sz;
    }

    public static GameObject Spawn(Checker.Team team)
    {
        // Returns null when no spawner has run Awake yet.
        if (instance != null)
            return instance.spawnChecker(team);

        return null;
    }
}
