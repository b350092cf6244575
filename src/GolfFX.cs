/*
 * Spawns short pop-up effects from a shared prefab pool under fxParent and animates them with
 * coroutines that run on this component. The ready, hole and fore effects fade in, hold and fade
 * out while they scale and move at the same time; the bomb effect is only placed. GolfFX.instance
 * is set in Awake, and warmup pre-creates each prefab in the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class GolfFX : MonoBehaviour
{
    public float readyAnimTime = 0.6f;
    public Vector3 readyScaleMin = Vector3.one;
    public Vector3 readyScaleMax = Vector3.one;
    public Vector3 readyMoveMin = Vector3.zero;
    public Vector3 readyMoveMax = Vector3.up;

    public float holeDelay = 1f;
    public Vector3 holeMoveMin = Vector3.zero;
    public Vector3 holeMoveMax = Vector3.up;

    public float foreAnimTime = 0.6f;
    public float foreScaleTime = 0.6f;
    public Vector2 foreScale = Vector2.one;
    public Vector2 foreMove = Vector3.zero;
    public Anims.Modes foreScaleMode = Anims.Modes.EaseOut;
    public Anims.Modes foreMoveMode = Anims.Modes.SpringTight;

    public static GolfFX instance;
    public Transform fxParent;          // this seems weird versus pooling but i don't want to roundtrip the script just to find fxParent
    private PrefabPool prefabPool;

    public GameObject readyPrefab;
    public GameObject holePrefab;
    public GameObject bombPrefab;
    public GameObject forePrefab;
    public int readyPoolSize;

    private void Awake()
    {
        // The last GolfFX to wake becomes the shared instance.
        instance = this;
        prefabPool = new PrefabPool(fxParent);
    }

    public void warmup()
    {
        // All four prefabs are pre-created with the same readyPoolSize count.
        prefabPool.warmup(readyPrefab, readyPoolSize);
        prefabPool.warmup(holePrefab, readyPoolSize);
        prefabPool.warmup(bombPrefab, readyPoolSize);
        prefabPool.warmup(forePrefab, readyPoolSize);
    }

    public void spawnReadyEffect(Transform parent)
    {
        GameObject copy = prefabPool.getInstance(readyPrefab);
        // When the pool returns null, nothing is shown.
        if(copy != null)
        {
            var image = copy.GetComponent<SpriteRenderer>();
            var trans = copy.transform;
            trans.position = parent.position;

            var minPos = trans.position + readyMoveMin;
            var maxPos = trans.position + readyMoveMax;

            var minColor = Colors.white(0f);
            var maxColor = Colors.white(1f);

            // The fade-out starts from the fade-in's callback after a 0.5 s delay, so the sprite
            // goes 0.2 s in, 0.5 s hold and 0.3 s out, about 1 s in all.
            var fadeInTime = 0.2f;
            var fadeOutTime = 0.3f;
            var fadeOutDelay = 0.5f;

            if(image != null)
            {
                StartCoroutine(Anims.color(image, minColor, maxColor, fadeInTime, 0, Anims.Modes.EaseInOut, delegate {
                    StartCoroutine(Anims.color(image, maxColor, minColor, fadeOutTime, fadeOutDelay, Anims.Modes.EaseInOut, delegate {
                        // noop
                    }));
                }));
            }

            var animTime = 1f;
            var animMode = Anims.Modes.Spring;

            // Only the x parts of readyScaleMin and readyScaleMax are passed, over a fixed 1 s
            // spring, while the move uses readyAnimTime, so the two can end at different times.
            StartCoroutine(Anims.scale(trans, readyScaleMin.x, readyScaleMax.x, animTime, 0, animMode));
            StartCoroutine(Anims.move(trans, minPos, maxPos, readyAnimTime, 0, Anims.Modes.EaseOut));
        }
    }

    public void spawnHoleEffect(Transform parent, int stage)
    {
        GameObject copy = prefabPool.getInstance(holePrefab);
        if(copy != null)
        {
            var image = copy.GetComponent<SpriteRenderer>();
            var label = copy.GetComponentInChildren<Text>();             // careful, this broke when it was lowercased '<text>()' while the star '<Image>' was not...
            var trans = copy.transform;
            trans.position = parent.position;

            var minPos = trans.position + holeMoveMin;
            var maxPos = trans.position + holeMoveMax;

            var minColor = Colors.white(0f);
            var maxColor = Colors.white(1f);

            var fadeInTime = 0.2f;
            var fadeOutTime = 0.3f;
            var fadeOutDelay = 0.5f;

            if(image != null)
            {
                StartCoroutine(Anims.color(image, minColor, maxColor, fadeInTime, 0, Anims.Modes.EaseInOut, delegate {
                    StartCoroutine(Anims.color(image, maxColor, minColor, fadeOutTime, fadeOutDelay, Anims.Modes.EaseInOut, delegate {
                        // noop
                    }));
                }));
            }

            if(label != null)
            {
                // The label shows stage and fades with the same timings as the sprite.
                label.text = stage.ToString();
                StartCoroutine(Anims.color(label, minColor, maxColor, fadeInTime, 0, Anims.Modes.EaseInOut, delegate {
                    StartCoroutine(Anims.color(label, maxColor, minColor, fadeOutTime, fadeOutDelay, Anims.Modes.EaseInOut, delegate {
                        // noop
                    }));
                }));
            }

            var animTime = 1f;
            var animMode = Anims.Modes.Spring;

            // The path comes from holeMoveMin and holeMoveMax, but the scale and timing use the
            // ready values.
            StartCoroutine(Anims.scale(trans, readyScaleMin.x, readyScaleMax.x, animTime, 0, animMode));
            StartCoroutine(Anims.move(trans, minPos, maxPos, readyAnimTime, 0, Anims.Modes.EaseOut));
        }
    }

    public void spawnBombEffect(Vector3 position)
    {
        GameObject copy = prefabPool.getInstance(bombPrefab);
        if(copy != null)
        {
            // Only positioned here; no coroutine is started for this effect.
            copy.transform.position = position;
        }
    }

    public void spawnForeEffect(Vector3 pos, Vector3 dir)
    {
        GameObject copy = prefabPool.getInstance(forePrefab);
        if(copy != null)
        {
            var image = copy.GetComponent<SpriteRenderer>();
            var trans = copy.transform;
            trans.position = pos;

            // Travel is along dir. With foreMove (0,2) and dir (1,0,0), the effect moves from pos
            // to pos + (2,0,0), and a longer dir stretches the distance.
            var minPos = pos + dir * foreMove.x;
            var maxPos = pos + dir * foreMove.y;

            var minColor = Colors.white(0f);
            var maxColor = Colors.white(1f);

            var fadeInTime = 0.2f;
            var fadeOutTime = 0.3f;
            var fadeOutDelay = 0.5f;

            if(image != null)
            {
                StartCoroutine(Anims.color(image, minColor, maxColor, fadeInTime, 0, Anims.Modes.EaseInOut, delegate {
                    StartCoroutine(Anims.color(image, maxColor, minColor, fadeOutTime, fadeOutDelay, Anims.Modes.EaseInOut, delegate {
                        // noop
                    }));
                }));
            }

            // Scale and move each use their own time and mode, so they can finish apart.
            StartCoroutine(Anims.scale(trans, foreScale.x, foreScale.y, foreScaleTime, 0, foreScaleMode));
            StartCoroutine(Anims.move(trans, minPos, maxPos, foreAnimTime, 0, foreMoveMode));
        }
    }
}
