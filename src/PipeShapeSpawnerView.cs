/*
 * Deals pipe shapes into a row of spawn panels from a seeded, shuffled bag of nine shape types,
 * and refills the bag whenever it runs out so that clients drawing with the same seed see the same
 * order. Shapes come from a prefab pool keyed by the prefab array, and each is sized and coloured
 * from the cell size and colour block set beforehand. A shared totalDrawn counter caps the round
 * at maxShapes across both the random and the training spawn paths, and resetShapes rewinds it.
 * Awake must run before warmup or any spawn, because it creates the pool and the bag.
 */
#pragma warning disable 0649

using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PipeShapeSpawnerView : MonoBehaviour {
    /* PARAMS */

    // Each horizontal line or cross adds a chance for the next shape to be a cross
    // All other shapes are distributed evenly
    public float vertCrossChance = 2;
    public float horizCrossChance = 2;
    /// <summary>
    /// Number of instances of each shape prefab that warmup creates ahead of time.
    /// </summary>
    public int poolSizeGameShape = 4;
    
    /* GLOBAL */
    public static PipeShapeSpawnerView instance;
    public PipeAudioModel audioModel;
    public GameObject[] gameShapePrefabs;
    public Transform[] spawnPanels;
    public Transform poolParent;
    public List<PipeShape> shapes;
    /// <summary>
    /// Shuffled bag of shape types. randomSetDrawn indexes its next entry, and totalDrawn counts
    /// every shape handed out since the last reset.
    /// </summary>
    List<PipeShape.ShapeType> randomSet;
    int totalDrawn, randomSetDrawn;
    /// <summary>
    /// Cap on shapes per round; spawning stops once totalDrawn reaches it.
    /// </summary>
    int maxShapes;
    public Vector2 cellSize;
    public Vector2 cellSpacing;
    public Vector2 paddedCellSize;

    public PipeColorModel.ColorBlock colorBlock;
    private PrefabPool prefabPool;

    void Awake() {
        // Static handle to the spawner that woke most recently.
        instance = this;
        prefabPool = new PrefabPool (poolParent);
        randomSet = new List<PipeShape.ShapeType> ();
        randomSetDrawn = 0;
        totalDrawn = 0;
    }

    /// <summary>
    /// Relies on Awake having created the pool; prewarms poolSizeGameShape instances of every
    /// prefab.
    /// </summary>
    public virtual void warmup() {
        foreach (GameObject prefab in gameShapePrefabs) {
            prefabPool.warmup (prefab, poolSizeGameShape);
        }
    }

    public void checkRebuildStatus() {
        // Only logs whether the bag is used up, in which case the next random draw will rebuild
        // it.
        if (randomSetDrawn >= randomSet.Count) {
            Debug.LogFormat ("Drawn {0} - NATURAL reset", randomSetDrawn);
        } else {
            Debug.LogFormat ("Drawn {0} - NO reset", randomSetDrawn);
        }
    }

    public void rebuildRandomSet() {
        randomSet.Clear ();
        randomSetDrawn = 0;

        randomSet.Add(PipeShape.ShapeType.CornerTL);
        randomSet.Add(PipeShape.ShapeType.CornerTR);
        randomSet.Add(PipeShape.ShapeType.CornerBL);
        randomSet.Add(PipeShape.ShapeType.CornerBR);
        randomSet.Add(PipeShape.ShapeType.Cross);
        randomSet.Add(PipeShape.ShapeType.Horizontal);
        randomSet.Add(PipeShape.ShapeType.Vertical);

        // Each vert line gives a chance to throw another cross in
        float val = (100f * MultiplayerModel.Random.SeededValue());
        // One roll decides both extra entries, so the bag always holds nine. With both chances at
        // 2, a roll of 1.5 adds Cross and Horizontal, 3 adds Vertical and Cross, and 50 adds
        // Vertical and Horizontal.
        if (val < vertCrossChance) {
            Debug.LogFormat ("Bonus Cross for Vert {0}", val);
            randomSet.Add (PipeShape.ShapeType.Cross);
            randomSet.Add (PipeShape.ShapeType.Horizontal);
        } else {
            randomSet.Add (PipeShape.ShapeType.Vertical);

            // If not a cross, then consider horiz
            if (val < vertCrossChance + horizCrossChance) {
                Debug.LogFormat ("Bonus Cross for Horiz {0}", val);
                randomSet.Add (PipeShape.ShapeType.Cross);
            } else {
                randomSet.Add (PipeShape.ShapeType.Horizontal);
            }
        } 
        
        // All seeded for multiplayer synchronization
        Tools.ShuffleListSeeded<PipeShape.ShapeType>(randomSet);
    }
    
    public void dropShape(PipeShape shape) {
        
    }

    public void placeShape(PipeShape shape) {
        shapes.Remove(shape);
        int shapesLeft = shapes.Count;
    }

    public void clearShapes() {
        // Removes from the front until the list is empty and parks each shape, inactive, under the
        // pool parent; passing false keeps its local transform values rather than its world
        // position.
        while (shapes.Count > 0) {
            PipeShape shape = shapes [0];
            shapes.Remove (shape);
            shape.gameObject.Deactivate();
            shape.mTransform.SetParent(poolParent, false);
        }
    }

    public void resetShapes() {
        clearShapes ();

        totalDrawn = 0;
        randomSetDrawn = 0;

        // Reshuffles the existing bag without rebuilding it, so its two extra entries stay the
        // same until the bag next runs out.
        Tools.ShuffleListSeeded<PipeShape.ShapeType> (randomSet);
    }

    public void pickupShape(PipeShape shape) {
    }

    public void setMaxShapes(int count) {
        maxShapes = count;
    }

    public void setCellSize(Vector2 sz, Vector2 spacing) {
        cellSize = sz;
        cellSpacing = spacing;
        // Padded size adds the spacing to the cell size: 100 by 100 cells with 10 spacing give 110
        // by 110.
        paddedCellSize = sz + spacing;
    }

    public void setColors(PipeColorModel.ColorBlock newBlock) {
        colorBlock = newBlock;
    }

    // This is for TRAINING ONLY - no random shapes
    public PipeShape spawnShape(PipeShape.ShapeType type) {
        // The prefab is picked by the enum's integer value, so gameShapePrefabs must list one
        // prefab per ShapeType in declaration order.
        GameObject tsObj = prefabPool.getInstance (gameShapePrefabs [(int)type]);
        PipeShape shape = tsObj.GetComponent<PipeShape> ();
        shape.setup (type);
        shape.scaleToSize (cellSize);
        shape.setColors (colorBlock);
        return shape;
    }

    PipeShape randomShape()
    {
        // The refill happens before the draw, so an empty bag, as left by Awake, is built on the
        // first call.
        if (randomSetDrawn >= randomSet.Count) {
            rebuildRandomSet();
        }

        PipeShape.ShapeType type = randomSet [randomSetDrawn++];

        GameObject tsObj = prefabPool.getInstance (gameShapePrefabs [(int)type]);
        PipeShape shape = tsObj.GetComponent<PipeShape> ();
        shape.setup (type);
        shape.scaleToSize (cellSize);
        shape.setColors (colorBlock);
        totalDrawn++;

        return shape;
    }

    public int spawnShapes(IPipeDragGameDelegate del, int stage) {
        int dropped = 0;
        clearShapes();
        // Current shapes are cleared even when the cap is already reached, which leaves the panels
        // empty and returns 0.
        if (totalDrawn >= maxShapes) {
            return dropped;
        }

        for (var i=0; i<spawnPanels.Length; i++) {
            PipeShape shape = randomShape();
            shape.gameDelegate = del;
            shapes.Add(shape);
            shape.transform.SetParent(spawnPanels[i], false);
            shape.transform.localPosition = Vector3.zero;
            shape.setSpawnParent();

            // Staggers each panel's appearance and sound by 0.2 seconds: with three panels the
            // delays are 0, 0.2 and 0.4.
            float delay = 0.2f * i;
            shape.spawn(delay);
            audioModel.Play(audioModel.shapeAppear, i, delay);

            dropped++;
            // Checked after each spawn so the last row can be partial: with maxShapes 10,
            // totalDrawn 9 and three panels, one shape spawns and 1 is returned.
            if (totalDrawn >= maxShapes) {
                break;
            }
        }

        return dropped;
    }

    // TRAINING ONLY - Supplied list of shapes
    public int spawnShapes(IPipeDragGameDelegate del, PipeTrainingModel.Settings trainingData) {
        int dropped = 0;
        clearShapes();
        if (totalDrawn >= maxShapes) {
            return dropped;
        }

        for (var i=0; i<spawnPanels.Length; i++) {
            // totalDrawn doubles as the read position in the supplied order, so the run ends once
            // the list is used up, even if panels remain.
            if (totalDrawn >= trainingData.shapeOrder.Length) {
                return dropped;
            }

            PipeShape.ShapeType type = (PipeShape.ShapeType)trainingData.shapeOrder[totalDrawn++];
            PipeShape shape = spawnShape(type);
            shape.gameDelegate = del;
            shapes.Add(shape);
            shape.transform.SetParent(spawnPanels[i], false);
            shape.transform.localPosition = Vector3.zero;
            shape.setSpawnParent();

            float delay = 0.2f * i;
            shape.spawn(delay);
            audioModel.Play(audioModel.shapeAppear, i, delay);

            dropped++;
            if (totalDrawn >= maxShapes) {
                break;
            }
        }

        return dropped;
    }
}
