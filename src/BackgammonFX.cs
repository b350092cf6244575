/*
 * Plays pooled one-shot board effects for captures, goals and blocks, placing each instance at a
 * given world position. Awake stores the instance in a static field and warms one of each prefab
 * into a pool parented under animationParent, so the first spawn of each effect already has an
 * object ready. Callers reach these methods through instance, which stays null until Awake has
 * run.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.UI;

public class BackgammonFX : MonoBehaviour
{
    public static BackgammonFX instance;

    [FoldoutGroup("Refs")]
    public Transform animationParent;

    [FoldoutGroup("Prefabs")]
    public GameObject prefabPlayerCap;
    [FoldoutGroup("Prefabs")]
    public GameObject prefabPlayerGoal;
    [FoldoutGroup("Prefabs")]
    public GameObject prefabPlayerBlock;
    [FoldoutGroup("Prefabs")]
    public GameObject prefabStackBlock;
    [FoldoutGroup("Prefabs")]
    public GameObject prefabCPUCap;
    [FoldoutGroup("Prefabs")]
    public GameObject prefabCPUGoal;

    PrefabPool prefabPool;

    void Awake()
    {
        instance = this;

        prefabPool = new PrefabPool(animationParent);

        prefabPool.warmup(prefabPlayerCap, 1);
        prefabPool.warmup(prefabPlayerGoal, 1);
        prefabPool.warmup(prefabPlayerBlock, 1);

        prefabPool.warmup(prefabStackBlock, 1);

        prefabPool.warmup(prefabCPUCap, 1);
        prefabPool.warmup(prefabCPUGoal, 1);
    }

    public void spawnCapture(Checker.Team team, Vector3 pos)
    {
        GameObject capObjInst;

        if (team == Checker.Team.Player) {
            capObjInst = prefabPool.getInstance(prefabPlayerCap);
        } else {
            capObjInst = prefabPool.getInstance(prefabCPUCap);
        }

        capObjInst.transform.position = pos;
    }

    public GameObject spawnGoal(Checker.Team team, Vector3 pos)
    {
        // Stays null when the team's goal prefab is not assigned, and that null is returned, so
        // callers must handle a missing effect.
        GameObject goalObjInst = null;

        if (team == Checker.Team.Player) {
            if (prefabPlayerGoal != null)
                goalObjInst = prefabPool.getInstance(prefabPlayerGoal);
        } else {
            if (prefabCPUGoal != null)
                goalObjInst = prefabPool.getInstance(prefabCPUGoal);
        }

        if (goalObjInst != null) {
            goalObjInst.transform.position = pos;
        }

        return goalObjInst;
    }

    public void spawnBlock(Checker.Team team, Vector3 pos)
    {
        // The player block prefab is used for both teams, and the team argument is not read.
        GameObject blockObjInst = prefabPool.getInstance(prefabPlayerBlock);
        blockObjInst.transform.position = pos;
    }

    public void spawnStackBlock(Checker.Team team, CheckerStack stack)
    {
        Vector3 pos = stack.transform.position;
        GameObject blockObjInst = prefabPool.getInstance(prefabStackBlock);
        blockObjInst.transform.position = pos;

        // A stack whose up vector points downward is flipped, so the effect is turned 180 degrees
        // about z to match it. The rotation is written in both branches, so the result depends
        // only on this stack.
        if (stack.transform.up.y < 0)
        {
            blockObjInst.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 180.0f);
        }
        else
        {
            blockObjInst.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
        }
    }
}
