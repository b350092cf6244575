/*
 * Spawns pooled bubble objects and picks each one's colour and power-up from two seeded random
 * sequences, one for the board grid and one for the cannon hopper. Keeping two sequences lets each
 * channel's draws be replayed from its seed without the other channel shifting them. Awake must
 * run before any spawn, and resetRandomSeeds sets both seeds in a fixed order. loadBubbles fills a
 * queue of hopper bubbles laid out in spawnPanel, and getNextShape hands out the front bubble and
 * slides the rest forward. dontSpawn advances the grid sequence by the same draws a grid spawn
 * would use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BubbleSpawnerView : MonoBehaviour
{
    public enum RandomChannel
    {
        None,
        Grid,
        Hopper
    }

    /// <summary>
    /// Assigned in Awake, so it points at whichever spawner woke last.
    /// </summary>
    public static BubbleSpawnerView instance;

    public int poolSizeGameShape = 50;
    public int poolSizePowerup = 20;

    public BubbleGameGrid grid;

    public GameObject[] gameShapePrefab;
    public GameObject[] powerupShapePrefab;
    public Sprite[] bonusSprites;
    public Sprite[] bombSprites;
    public GameObject[] bubblePopParticles;

    public Sprite rainbowSprite;

    public Transform spawnPanel;

    private PrefabPool prefabPool;

    public int colorCount = 6;
    public int maxShapes;

    public Vector2 cellSize;
    public Vector2 cellSpacing;

    public int randomPoolSize = 20;
    /// <summary>
    /// Hopper bubbles in firing order; the front entry is the bubble currently in the cannon.
    /// </summary>
    Queue<GameObject> nextShapes;

    public float powerupGridPercentActive;
    public float powerupCannonPercentActive;

    public float powerupGridPercentBonus;
    public float powerupCannonPercentBonus;

    public BubbleShape.PowerupType activePowerup;

    private SeededRandomSequence randomValuesGrid;
    private SeededRandomSequence randomValuesHopper;

    void Awake()
    {
        instance = this;
        nextShapes = new Queue<GameObject>();
        prefabPool = new PrefabPool(transform);

        // Each sequence is built with randomPoolSize, and its seed is set later by
        // resetRandomSeeds.
        randomValuesGrid = new SeededRandomSequence(randomPoolSize);
        randomValuesHopper = new SeededRandomSequence(randomPoolSize);
    }

    public virtual void warmup()
    {
        foreach (GameObject prefab in gameShapePrefab)
        {
            prefabPool.warmup(prefab, poolSizeGameShape);
        }

        foreach (GameObject prefab in powerupShapePrefab)
        {
            prefabPool.warmup(prefab, poolSizePowerup);
        }

        foreach (GameObject prefab in bubblePopParticles)
        {
            prefabPool.warmup(prefab, poolSizePowerup);
        }
    }

    public void resetRandomSeeds()
    {
        // Grid is seeded before hopper, so swapping these lines changes which shared random value
        // each channel gets.
        randomValuesGrid.setSeed(MultiplayerModel.Random.ValueInt());
        randomValuesHopper.setSeed(MultiplayerModel.Random.ValueInt());
    }

    /// <summary>
    /// Deactivates every queued bubble, emptying the queue, then also deactivates any BubbleShape
    /// still parented under this spawner.
    /// </summary>
    public void clearShapes()
    {
        if (nextShapes != null)
        {
            while (nextShapes.Count > 0)
            {
                nextShapes.Dequeue().SetActive(false);
            }
        }

        BubbleShape[] childShapes = gameObject.GetComponentsInChildren<BubbleShape>();
        if (childShapes.Length > 0)
        {
            for (int i = 0; i < childShapes.Length; i++)
            {
                childShapes[i].gameObject.SetActive(false);
            }
        }
    }

    public void setCellSize(Vector2 sz, Vector2 spacing)
    {
        this.cellSize = sz;
        this.cellSpacing = spacing;
    }

    /// <summary>
    /// Lerp clamps its t to 0..1, so the result lies between 0 and validColors.Count inclusive. For
    /// example, 4 valid colours and a draw of 0.6 give floor(2.4) = 2. Count itself is reached only
    /// by a draw of 1, and 0 is returned when the list is empty. spawnRandom rejects both cases. An
    /// unrecognised channel falls back to the grid sequence.
    /// </summary>
    public int getRandomIndex(RandomChannel channel)
    {
        switch (channel)
        { 
            case RandomChannel.Grid:
                return Mathf.FloorToInt(Mathf.Lerp(0f, grid.validColors.Count, randomValuesGrid.next()));
            case RandomChannel.Hopper:
                return Mathf.FloorToInt(Mathf.Lerp(0f, grid.validColors.Count, randomValuesHopper.next()));
            default:
                return Mathf.FloorToInt(Mathf.Lerp(0f, grid.validColors.Count, randomValuesGrid.next()));
        }
    }

    public GameObject spawnPopParticles(int colorIndex)
    {
        return prefabPool.getInstance(bubblePopParticles[colorIndex]);
    }

    /// <summary>
    /// The thresholds add up. With active 5 and bonus 10, rnd 3 returns the active power-up, rnd 12
    /// returns Bonus and rnd 40 returns None. Bonus can only come out while a power-up is active.
    /// One draw is always consumed, even when nothing can result.
    /// </summary>
    public BubbleShape.PowerupType getPowerupIndex(bool gridType)
    {
        float rnd;
        if (gridType)
        {
            rnd = 100f * randomValuesGrid.next();
        }
        else
        {
            rnd = 100f * randomValuesHopper.next();
        }

        float i = 0f;

        if (activePowerup != BubbleShape.PowerupType.None)
        {
            i += (gridType ? this.powerupGridPercentActive : this.powerupCannonPercentActive);
            if (rnd <= i)
            {
                return activePowerup;
            }

            i += (gridType ? this.powerupGridPercentBonus : this.powerupCannonPercentBonus);
            if (rnd <= i)
            {
                return BubbleShape.PowerupType.Bonus;
            }
        }

        return BubbleShape.PowerupType.None;
    }

    public BubbleShape spawnRandom(IBubbleGameDelegate del, RandomChannel channel)
    {
        bool gridType = channel == RandomChannel.Grid;
        int colorIndex = getRandomIndex(channel);

        // Catches the Lerp upper edge and an empty validColors list; nothing is spawned, and the
        // colour draw has still been consumed.
        if (colorIndex >= grid.validColors.Count)
        {
            // EMERGENCY BAIL
            return null;
        }

        // Turns the position in validColors into the actual palette index used for prefabs,
        // sprites and colours.
        colorIndex = grid.validColors[colorIndex];

        BubbleShape.PowerupType powerup = getPowerupIndex(gridType);
        if (powerup == BubbleShape.PowerupType.None)
        {
            return spawnRegular(del, colorIndex);
        }
        else
        {
            return spawnPowerup(del, colorIndex, powerup);
        }
    }

    public BubbleShape spawnRegular(IBubbleGameDelegate del, int colorIndex)
    {
        GameObject go = prefabPool.getInstance(gameShapePrefab[colorIndex]);

        if (go == null)
        {
            return null;
        }

        BubbleShape shape = BubbleShape.prepareBubble(go, cellSize, cellSpacing);

        shape.setColor(colorIndex, ColorController.keyColor(colorIndex));
        shape.gameDelegate = del;

        shape.GetComponent<Collider2D>().enabled = true;
        shape.image.sortingLayerName = "Default";

        return shape;
    }

    /// <summary>
    /// powerupShapePrefab is indexed by enum value minus one, so its order must follow PowerupType
    /// starting at value 1. Rainbow and unlisted types use a standalone prefab. Bomb, Ice and Bonus
    /// put an overlay child onto a normal coloured bubble, and the Bomb and Bonus overlays swap in
    /// the sprite for that colour.
    /// </summary>
    public BubbleShape spawnPowerup(IBubbleGameDelegate del, int colorIndex, BubbleShape.PowerupType powerupType)
    {
        GameObject gameObj = null;
        GameObject pwObj = null;

        int pwIndex = (int)powerupType;
        switch (powerupType)
        {
            case BubbleShape.PowerupType.None:
            case BubbleShape.PowerupType.Rainbow:
            default:
                gameObj = prefabPool.getInstance(powerupShapePrefab[pwIndex - 1]);
                break;

            case BubbleShape.PowerupType.Bomb:
            case BubbleShape.PowerupType.Ice:
            case BubbleShape.PowerupType.Bonus:
                gameObj = prefabPool.getInstance(gameShapePrefab[colorIndex]);
                pwObj = prefabPool.getInstance(powerupShapePrefab[pwIndex - 1]);

                if (pwObj != null && gameObj != null)
                {
                    pwObj.transform.SetParent(gameObj.transform);
                    // Centres the overlay on its parent bubble at unit scale, so it lines up
                    // whatever transform the pooled object had before.
                    pwObj.transform.localPosition = Vector3.zero;
                    pwObj.transform.localScale = Vector3.one;

                    if (powerupType == BubbleShape.PowerupType.Bomb)
                    {
                        pwObj.GetComponentInChildren<SpriteRenderer>().sprite = this.bombSprites[colorIndex];
                    }
                    else if (powerupType == BubbleShape.PowerupType.Bonus)
                    {
                        pwObj.GetComponentInChildren<SpriteRenderer>().sprite = this.bonusSprites[colorIndex];
                    }
                }
                break;
        }

        // Without a bubble to carry it, the overlay is deactivated and nothing is returned.
        if (gameObj == null)
        {
            if (pwObj != null)
            {
                pwObj.SetActive(false);
            }
            return null;
        }

        BubbleShape shape = BubbleShape.prepareBubble(gameObj, cellSize, cellSpacing);
        shape.setPowerup(powerupType, pwObj);
        shape.setColor(colorIndex, ColorController.keyColor(colorIndex));
        shape.gameDelegate = del;

        shape.GetComponent<Collider2D>().enabled = true;
        shape.image.sortingLayerName = "Default";

        return shape;
    }

    /// <summary>
    /// Each skipped spawn makes the same two grid draws as spawnRandom with the Grid channel
    /// (colour, then power-up), so later grid spawns come out as if the skipped ones had happened.
    /// </summary>
    public void dontSpawn(int spawns)
    {
        for (int i = 0; i < spawns; i++)
        {
            this.getRandomIndex(RandomChannel.Grid);
            this.getPowerupIndex(true);
        }
    }

    public float loadBubbles(IBubbleGameDelegate del, int num, BubbleAudioModel audioModel, bool animated = true)
    {
        // Chooses between the two load sounds by comparing num with
        // audioModel.loadCannonBigNumber.
        if (num > audioModel.loadCannonBigNumber)
        {
            audioModel.Play(audioModel.loadCannonSmall);
        } else
        {
            audioModel.Play(audioModel.loadCannonBig);
        }

        float delay = 0f;
        float delayPer = 0.02f;
        // Clear only drops the references; bubbles that were queued stay active unless clearShapes
        // hid them.
        nextShapes.Clear();

        for (int i = 0; i < num; i++)
        {
            BubbleShape shape = spawnRandom(del, RandomChannel.Hopper);
            if (shape == null)
            {
                // A failed spawn repeats the same slot, so the queue ends with exactly num
                // bubbles.
                i--;
            }
            else
            {
                nextShapes.Enqueue(shape.gameObject);
                shape.mTransform.SetParent(spawnPanel, false);
                shape.disableCollision();
                // x = -(i - 1) steps of cell plus spacing. Bubble 0 sits one step to the right of
                // the panel origin, bubble 1 sits at 0, bubble 2 at -1 step, and so on leftward.
                shape.mTransform.localPosition = new Vector3((cellSize.x + cellSpacing.x) * -(i - 1), 0, 0);

                // The first bubble appears in place. Each later one has its particles stopped and
                // slides in after a delay 0.02 s longer than the one before. With num = 5, four
                // bubbles animate and 0.08 is returned.
                if (animated && i > 0)
                {
                    ParticleSystem[] pss = shape.GetComponentsInChildren<ParticleSystem>(true);
                    foreach (ParticleSystem ps in pss)
                    {
                        ps.Stop();
                    }

                    StartCoroutine(loadMove(shape.mTransform, delay));
                    delay += delayPer;
                }
            }
        }

        return delay;
    }

    IEnumerator loadMove(Transform tf, float delay)
    {
        Vector3 start = tf.localPosition;
        // The bubble starts 200 local units left of its slot and eases into place over 0.3 s.
        Vector3 offset = start + Vector3.left * 200f;

        yield return Anims.localMove(tf, offset, start, 0.3f, delay, Anims.Modes.EaseOut, null);
    }

    public int bubblesRemaining()
    {
        return nextShapes.Count;
    }

    /// <summary>
    /// Returns the live queue, so changes a caller makes to it change the hopper too.
    /// </summary>
    public Queue<GameObject> getAllShapes()
    {
        return this.nextShapes;
    }

    /// <summary>
    /// Dequeue throws on an empty queue, so check bubblesRemaining first. The remaining bubbles
    /// move in world space to spawnPanel.position and step leftward from there, with the step
    /// scaled by the panel's x scale. The new front bubble lands at the origin, not one step right
    /// as it did on load.
    /// </summary>
    public BubbleShape getNextShape()
    {
        GameObject go = nextShapes.Dequeue();

        BubbleShape shape = go.GetComponent<BubbleShape>();
        if (shape != null)
        {
            shape.killAnims();
        }

        if (nextShapes.Count > 0)
        {
            Vector3 position = spawnPanel.position;

            foreach (GameObject shape2 in nextShapes)
            {
                StartCoroutine(Anims.move(shape2.transform, shape2.transform.position, position, 0.3f, 0f, Anims.Modes.EaseOut, null));
                position.x -= (cellSize.x + cellSpacing.x) * spawnPanel.localScale.x;
            }
        }

        return go.GetComponent<BubbleShape>();
    }

}
