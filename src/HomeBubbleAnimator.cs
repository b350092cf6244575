/*
 * Spawns a randomly chosen prefab under cubeChannel whenever time since level load passes
 * nextCubeTime, then schedules the next spawn 1 to 2 seconds later by default. Each spawn starts
 * just left of this object's world rect at a random height and depth, gets its HomeCubeMover trail
 * reset if it has one, and is followed by a child re-sort when this object carries an ImageSorter.
 */
using System.Collections.Generic;
using UnityEngine;

public class HomeBubbleAnimator : MonoBehaviour
{
    public float cubeDelayMin = 1;
    public float cubeDelayMax = 2;

    public float cubeDepthMin = 30;
    public float cubeDepthMax = 50;

    public GameObject[] cubePrefabList;
    public Transform cubeChannel;
    float nextCubeTime;
    public bool setRandomColors = true;


    List<GameObject> activeCubes;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if(Time.timeSinceLevelLoad > nextCubeTime)
        {
            spawnCube();
        }
    }

    void spawnCube()
    {
        // reset delay
        nextCubeTime = Time.timeSinceLevelLoad + Mathf.Lerp(cubeDelayMin, cubeDelayMax, Random.value);

        // create cube
        int cubeIndex = Random.Range(0, cubePrefabList.Length);
        // Random.Range with ints excludes the upper bound, so the index runs 0 to Length-1; the
        // list must not be empty.
        GameObject obj = Instantiate(cubePrefabList[cubeIndex]);
        obj.transform.SetParent(cubeChannel);
        
        // move into scene
        Rect screenArea = transform.worldRect();
        // 100 units left of the area's left edge, at a random height within the area and depth
        // between 30 and 50 by default.
        obj.transform.position = new Vector3(screenArea.xMin - 100, Mathf.Lerp(screenArea.yMin, screenArea.yMax, Random.value), 
                                             Mathf.Lerp(cubeDepthMin, cubeDepthMax, Random.value));

        // set reset trail
        HomeCubeMover mover = obj.GetComponent<HomeCubeMover>();

        if (mover != null)
        {
            mover.reset();
        }

        // Sorting runs after the new cube is parented so it is included.
        ImageSorter sorter = gameObject.GetComponent<ImageSorter>();
        if (sorter != null)
        {
            sorter.sortChildren();
        }
    }
}
