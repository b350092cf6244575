/*
 * Keeps one instance that pools the marble and spacer prefabs and maps MarbleColor to NamedColor.
 * It fills the path color queue and the cannon hopper from two seeded random sequences. Path
 * filling reorders chainLengths and namedColors in place.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Random = UnityEngine.Random;
using System.Collections;
using System.Collections.Generic;

public class MarbleSpawner: MonoBehaviour {

    public static MarbleSpawner instance;

    [Title("Prefabs")]
    public GameObject marbleElementPrefab;

    public GameObject spacerElementPrefab;

    [Title("Pool")]
    public Transform poolTransform;

    PrefabPool prefabPool;

    public NamedColor[] namedColors = new NamedColor[]{
      new NamedColor{
          color = Color.yellow,
          name = MarbleColor.yellow
      }
    };

    /// <summary>
    /// Candidate run lengths for path sets; populatePath reorders this array in place.
    /// </summary>
    public int[] chainLengths = { 1, 2, 3, 4};
    public int randomPoolSize = 20;

    /// <summary>
    /// Two separate sequences, so drawing hopper colors does not shift the values used to fill the
    /// path. ResetRandomSeeds reseeds both.
    /// </summary>
    SeededRandomSequence randomValuesPath;
    SeededRandomSequence randomValuesHopper;

    /// <summary>
    /// Side length of a spawned marble in rect units; its radius is half of this.
    /// </summary>
    public int marbleSize = 50;

    void Awake(){
        if(instance != null){
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;
        this.prefabPool = new PrefabPool(poolTransform);
        randomValuesPath = new SeededRandomSequence(randomPoolSize);
        randomValuesHopper = new SeededRandomSequence(randomPoolSize);
    }

    public void ResetRandomSeeds(){
        randomValuesPath.setSeed(MultiplayerModel.Random.ValueInt());
        randomValuesHopper.setSeed(MultiplayerModel.Random.ValueInt());
    }

    void Start(){
        // Pre-instantiates 75 marbles and 25 spacers.
        prefabPool.warmup(marbleElementPrefab, 75);
        prefabPool.warmup(spacerElementPrefab, 25);
    }

    Queue<Color> pathColorQueue;
    /// <summary>
    /// Colors not in the palette fall back to a new white NamedColor.
    /// </summary>
    public NamedColor GetNamedColor(MarbleColor marbleColor){
        for(int i = 0; i < namedColors.Length; i++){
            var namedColor = namedColors[i];
            if(namedColor.name == marbleColor){
                return namedColor;
            }
        }
        return new NamedColor{
            color = Color.white,
            name = MarbleColor.white
        };
    }

    /// <summary>
    /// For each set, the run length and color indices come from next() scaled by Length-1 and
    /// truncated, so values below 1 never pick the last slot. The chosen entry is then swapped into
    /// that slot, so the next set cannot reuse it. Example: {1,2,3,4} with a draw of 0.5 picks
    /// index 1 (length 2) and leaves {1,4,3,2}. MovePath reads the list from the end.
    /// </summary>
    public void populatePath(MovePath movePath, int numSets){
        movePath.pathColorQueue.Clear();
        for (int i = 0; i < numSets; i++){
            int chainLengthIndex = (int)(randomValuesPath.next() * (chainLengths.Length-1));
            int lotLength = chainLengths[chainLengthIndex];

            int lastChainLengthIndex = chainLengths.Length-1;
            int temp = chainLengths[lastChainLengthIndex];
            chainLengths[lastChainLengthIndex] = chainLengths[chainLengthIndex];
            chainLengths[chainLengthIndex] = temp;
            NamedColor nextNamedColor;

            int lastColorIndex = namedColors.Length-1;
            int randomColorIndex = (int)(randomValuesPath.next() * (lastColorIndex));

            nextNamedColor = namedColors[randomColorIndex];
            NamedColor temp2 = namedColors[lastColorIndex];
            namedColors[lastColorIndex] = namedColors[randomColorIndex];
            namedColors[randomColorIndex] = temp2;

           for (int j = 0; j < lotLength; j++){
               movePath.pathColorQueue.Add(nextNamedColor);
           }
        }
    }

    /// <summary>
    /// Enqueues 50 colors drawn across the whole palette. No swap is made here, so repeats are
    /// allowed.
    /// </summary>
    public void populateHopper(Cannon cannon){
        cannon.hopperColorQueue.Clear();
        var count = 50;
        for (int i = 0; i < count; i++){
           int randomColorIndex = (int)(randomValuesHopper.next() * namedColors.Length);
           NamedColor nextNamedColor = namedColors[randomColorIndex];
           cannon.hopperColorQueue.Enqueue(nextNamedColor);
        }
    }

    /// <summary>
    /// Resets size, scale, radius, pathPosition and path on a pooled marble; the caller sets the
    /// color.
    /// </summary>
    public MarbleElement SpawnMarble(MovePath movePath){
        var instanceGameObject = this.prefabPool.getInstance(marbleElementPrefab);
        var newInstance = instanceGameObject.GetComponent<MarbleElement>();
        newInstance.mTransform.sizeDelta = new Vector2(marbleSize, marbleSize);
        newInstance.mTransform.localScale = Vector3.one;
        newInstance.radius = (marbleSize/2f);
        newInstance.pathPosition = 0;
        newInstance.movePath = movePath;
        return newInstance;
    }

    /// <summary>
    /// Only the path is set; the caller sets the other spacer fields.
    /// </summary>
    public SpacerElement SpawnSpacer(MovePath movePath){
        var instanceGameObject = this.prefabPool.getInstance(spacerElementPrefab);
        SpacerElement spacerElement = instanceGameObject.GetComponent<SpacerElement>();
        spacerElement.movePath = movePath;
        return spacerElement;
    }
}
