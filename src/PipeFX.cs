/*
 * Spawns short visual effects for the pipe game from a PrefabPool parented under fxParent, reached
 * through the static instance set in Awake. warmup fills the pool ahead of time. Each spawn method
 * takes an instance from the pool. For the sprite effects it then runs coroutines on this
 * component that fade the sprite in and out while the effect scales and slides along a direction.
 * The time, bonus-pipe and freeze effects share one routine and the bonus motion settings, and
 * differ only in prefab.
 */
using UnityEngine;

public class PipeFX : MonoBehaviour {
    public static PipeFX instance;

    public Transform fxParent;
    private PrefabPool prefabPool;

    /// <summary>
    /// Number of bomb instances warmup creates; each other effect gets one.
    /// </summary>
    public int bombPoolSize = 10;
    public GameObject bombPrefab;

    public GameObject spillPrefab;
    /// <summary>
    /// x and y are the start and end distances along the spawn direction. spillScale likewise holds
    /// the start and end scale.
    /// </summary>
    public Vector2 spillMove;
    public Vector2 spillScale;
    public float spillMoveTime = 1f;
    public float spillScaleTime = 1f;

    public GameObject perfectPrefab;
    public Vector2 perfectMove;
    public Vector2 perfectScale;
    public float perfectMoveTime = 1f;
    public float perfectScaleTime = 1f;

    public GameObject timePrefab;
    
    public GameObject bonusPipePrefab;
    
    public GameObject freezePrefab;

    public Vector2 bonusMove;
    public Vector2 bonusScale;
    public float bonusMoveTime = 1f;
    public float bonusScaleTime = 1f;

    private void Awake () {
        instance = this;
        // The pool is built here, so warmup and the spawn methods need Awake to have run first.
        prefabPool = new PrefabPool(fxParent);
    }

    public void warmup () {
        prefabPool.warmup(bombPrefab, bombPoolSize);
        prefabPool.warmup(spillPrefab, 1);
        prefabPool.warmup(perfectPrefab, 1);
        prefabPool.warmup(timePrefab, 1);
        prefabPool.warmup(bonusPipePrefab, 1);
        prefabPool.warmup(freezePrefab, 1);
    }

    public void spawnBombEffect (Vector3 pos, Color color) {
        var fx = prefabPool.getInstance(bombPrefab);
        // getInstance may return null, and then nothing is shown.
        if (fx != null) {
            fx.transform.position = pos;
            
            var pfx = fx.GetComponent<ParticleSystem>();
            if (pfx != null) {
                // main is a module struct, but assigning startColor through the copy still changes
                // the particle system.
                var pfxMain = pfx.main;
                pfxMain.startColor = color;
            }
        }
    }

    public void spawnSpillEffect (Transform parent, Vector3 dir) {
        var fx = prefabPool.getInstance(spillPrefab);
        if (fx != null) {
            var sprite = fx.GetComponent<SpriteRenderer>();
            var fxT = fx.transform;
            fxT.position = parent.position;
            // For example, dir (0, 1, 0) with spillMove (0.5, 1.5) slides the effect from 0.5 to
            // 1.5 units above the parent.
            Vector3 s = fxT.position + dir * spillMove.x;
            Vector3 e = fxT.position + dir * spillMove.y;
            
            float FADE_IN_TIME = 0.2f;
            float fadeOutTime = 0.3f;
            float fadeOutDelay = 0.5f;
            if (sprite != null) {
                // The fade-out starts from the fade-in's completion callback, so the two run one
                // after the other. Like the scale and move coroutines, both run on this component
                // and stop if it is disabled.
                StartCoroutine(Anims.color(sprite, Colors.white(0), Colors.white(1), FADE_IN_TIME, 0, Anims.Modes.EaseInOut, () => {
                    StartCoroutine(Anims.color(sprite, Colors.white(1), Colors.white(0), fadeOutTime, fadeOutDelay, Anims.Modes.EaseInOut, () => {}));
                }));
            }
            
            var mode = Anims.Modes.Spring;
            // Scale and movement start at the same moment as the fade-in, each with its own
            // duration.
            StartCoroutine(Anims.scale(fxT, spillScale.x, spillScale.y, spillScaleTime, 0, mode));
            StartCoroutine(Anims.move(fxT, s, e, spillMoveTime, 0, Anims.Modes.EaseOut));
        }
    }
    
    /// <summary>
    /// Same sequence as spawnSpillEffect, but it starts from a world position and uses the perfect
    /// settings.
    /// </summary>
    public void spawnPerfectEffect (Vector3 parentPos, Vector3 dir) {
        var fx = prefabPool.getInstance(perfectPrefab);
        if (fx != null) {
            var sprite = fx.GetComponent<SpriteRenderer>();
            var fxT = fx.transform;
            fxT.position = parentPos;
            Vector3 s = fxT.position + dir * perfectMove.x;
            Vector3 e = fxT.position + dir * perfectMove.y;
            
            float FADE_IN_TIME = 0.2f;
            float fadeOutTime = 0.3f;
            float fadeOutDelay = 0.5f;
            if (sprite != null) {
                StartCoroutine(Anims.color(sprite, Colors.white(0), Colors.white(1), FADE_IN_TIME, 0, Anims.Modes.EaseInOut, () => {
                    StartCoroutine(Anims.color(sprite, Colors.white(1), Colors.white(0), fadeOutTime, fadeOutDelay, Anims.Modes.EaseInOut, () => {}));
                }));
            }
            
            var mode = Anims.Modes.Spring;
            StartCoroutine(Anims.scale(fxT, perfectScale.x, perfectScale.y, perfectScaleTime, 0, mode));
            StartCoroutine(Anims.move(fxT, s, e, perfectMoveTime, 0, Anims.Modes.EaseOut));
        }
    }
    
    /// <summary>
    /// Shared by the time, bonus-pipe and freeze effects. The prefab is whatever the caller passes,
    /// and the bonus motion settings apply to all of them.
    /// </summary>
    public void spawnBonusEffect (GameObject prefab, Vector3 parentPos, Vector3 dir) {
        var fx = prefabPool.getInstance(prefab);
        if (fx != null) {
            var sprite = fx.GetComponent<SpriteRenderer>();
            var fxT = fx.transform;
            fxT.position = parentPos;
            Vector3 s = fxT.position + dir * bonusMove.x;
            Vector3 e = fxT.position + dir * bonusMove.y;
            
            float FADE_IN_TIME = 0.2f;
            float fadeOutTime = 0.3f;
            float fadeOutDelay = 0.5f;
            if (sprite != null) {
                StartCoroutine(Anims.color(sprite, Colors.white(0), Colors.white(1), FADE_IN_TIME, 0, Anims.Modes.EaseInOut, () => {
                    StartCoroutine(Anims.color(sprite, Colors.white(1), Colors.white(0), fadeOutTime, fadeOutDelay, Anims.Modes.EaseInOut, () => {}));
                }));
            }
            
            var mode = Anims.Modes.Spring;
            StartCoroutine(Anims.scale(fxT, bonusScale.x, bonusScale.y, bonusScaleTime, 0, mode));
            StartCoroutine(Anims.move(fxT, s, e, bonusMoveTime, 0, Anims.Modes.EaseOut));
        }
    }
    
    public void spawnTimeEffect (Vector3 parentPos, Vector3 dir) {
        spawnBonusEffect(timePrefab, parentPos, dir);
    }

    public void spawnBonusPipeEffect (Vector3 parentPos, Vector3 dir) {
        spawnBonusEffect(bonusPipePrefab, parentPos, dir);
    }

    public void spawnFreezeEffect (Vector3 parentPos, Vector3 dir) {
        spawnBonusEffect(freezePrefab, parentPos, dir);
    }
}
