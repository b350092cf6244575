/*
 * Pools and spawns draggable shapes into spawn panels and keeps the list of shapes on offer. Awake
 * sets the static instance, builds the pool and warms up splash effects; warmup pre-creates shape
 * and cell objects. spawnShapes clears old shapes, builds one random shape per spawn panel from
 * the stored cell size and spacing, positions it, and slides it in with a staggered delay and
 * sound.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShapeSpawnerView : MonoBehaviour
{
    public static ShapeSpawnerView instance;
    public CubeCubeAudioModel audioModel;
    public GameObject[] imageCellPrefab;
    public GameObject gameShapePrefab;
    public Transform[] spawnPanels;
    public Transform poolParent;
    public GameObject cubeSplashPrefab;
    public Transform fxParent;
    public List<GameShape> shapes;
    public int maxShapes;
    public Vector2 cellSize;
    public Vector2 cellSpacing;
    PrefabPool prefabPool;
    public int poolSizeGameShape = 4;
    /// <summary>
    /// Count per prefab: each image cell prefab gets 32 pooled copies.
    /// </summary>
    public int poolSizeImageCell = 16 * 2;

    void Awake()
    {
        instance = this;
        prefabPool = new PrefabPool(poolParent);
        prefabPool.warmup(cubeSplashPrefab, 10);
    }
    public virtual void warmup()
    {
        prefabPool.warmup(gameShapePrefab, poolSizeGameShape);
        foreach (var prefab in imageCellPrefab)
        {
            prefabPool.warmup(prefab, poolSizeImageCell);
        }
    }
    /// <summary>
    /// pattern indexes imageCellPrefab directly, so it must lie within the array's length.
    /// </summary>
    public GameObject getImageObject(int pattern)
    {
        return prefabPool.getInstance(imageCellPrefab[pattern]);
    }
    /// <summary>
    /// Reparents under poolParent and resets position, rotation and scale before deactivating, so a
    /// reused object starts from a default transform.
    /// </summary>
    public void releaseImageObject(GameObject obj)
    {
        var trans = obj.transform;
        trans.SetParent(poolParent, false);
        trans.localPosition = Vector3.zero;
        trans.eulerAngles = Vector3.zero;
        trans.localScale = Vector3.one;
        obj.SetActive(false);
    }
    public void dropShape(GameShape shape)
    {
    }
    public void placeShape(GameShape shape)
    {
        shapes.Remove(shape);
        var cntLeft = shapes.Count;
    }
    public void clearShapes()
    {
        // Removes from the front until the list is empty, deactivating each shape.
        while(shapes.Count > 0)
        {
            var shape = shapes[0];
            shapes.Remove(shape);
            shape.deactivate();
        }
    }
    public void pickupShape(GameShape shape)
    {

    }
    /// <summary>
    /// spawnShapes reads both values for layout, so call this before spawning.
    /// </summary>
    public void setCellSize(Vector2 sz, Vector2 spacing)
    {
        cellSize = sz;
        cellSpacing = spacing;
    }
    public void spawnShapes(IDragGameDelegate del, int stage)
    {
        clearShapes();
        var width = cellSize.x + cellSpacing.x;
        var height = cellSize.y + cellSpacing.y;
        for (int i = 0; i < spawnPanels.Length; i += 1)
        {
            var shape = DraggableShape.randomShape(prefabPool.getInstance(gameShapePrefab), stage, cellSize, cellSpacing);
            shape.gameDelegate = del;
            shapes.Add(shape);

            // position at spawn point
            shape.transform.SetParent(spawnPanels[i], false);
            shape.SetRootPosition();
            // Offsets by a quarter of the shape's span: a 3-wide shape with 1.0 cell plus spacing
            // moves x by -(2 * 1.0) * 0.25 = -0.5; y moves up by the same rule.
            var pos = new Vector3(
                ((((shape.width - 1) * width)) * -0.25f),
                ((((shape.height - 1) * height)) * 0.25f),
                0
            );
            shape.transform.localPosition = pos;
            shape.UpdateRootPosition();  // must set here for start position calcs
            // Each panel's shape starts 0.2 s after the previous one: 0, 0.2, 0.4 for three
            // panels.
            var delay = 0.2f * i;
            StartCoroutine(Anims.slideIn(shape.transform, Anims.SlideDir.Down, 0.3f, delay));
            audioModel.Play(audioModel.shapeAppear, i, delay);
        }
    }
    public void spawnSplash(Vector3 pos, Color color, float ang)
    {
        var splashobj = prefabPool.getInstance(cubeSplashPrefab);
        var view = splashobj.GetComponent<CubeSplashView>();
        view.show(pos, cellSize, color, ang);
    }
}
