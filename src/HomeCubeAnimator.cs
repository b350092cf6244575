/*
 * Spawns fly-by cubes on a timer, like a bubble spawner but with tinting and spacing. Each spawn
 * comes from the prefab list, or from cubePrefab when the list is empty, fades in under
 * cubeChannel and starts left of this object's world rect. With setRandomColors, all child Images
 * get a translucent color whose hue steps forward per cube. The height is pushed at least
 * blockZone away from the previous cube's height so consecutive cubes do not overlap vertically.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HomeCubeAnimator : MonoBehaviour
{
    public float cubeDelayMin = 1;
    public float cubeDelayMax = 2;

    public float cubeDepthMin = 30;
    public float cubeDepthMax = 50;

    float cubeHue;
    /// <summary>
    /// Hue advances by 0.05 per cube and wraps at 1, so colors cycle every 20 cubes.
    /// </summary>
    float cubeHueStep = 0.05f;
    float cubeSat = 0.9f;
    float cubeVal = 0.95f;
    float cubeAlpha = 0.3f;

    /// <summary>
    /// Minimum vertical gap between consecutive spawns, in world units.
    /// </summary>
    public float blockZone = 100f;

    public GameObject[] cubePrefabList;
    public GameObject cubePrefab;

    public Transform cubeChannel;
    float nextCubeTime;
    public bool setRandomColors = true;

    /// <summary>
    /// Height of the previous spawn; starts at 0.
    /// </summary>
    float blockHeight;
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
        GameObject obj;

        if (cubePrefabList.Length > 0)
        {
            int cubeIndex = Random.Range(0, cubePrefabList.Length);
            obj = Instantiate(cubePrefabList[cubeIndex]);
        }
        else
        {
            obj = Instantiate(cubePrefab);
        }

        Image[] images = obj.GetComponentsInChildren<Image>();

        // choose random color
        Color color;
        if (setRandomColors)
        {
            color = Color.HSVToRGB(cubeHue, cubeSat, cubeVal);
            color = Colors.alpha(color, cubeAlpha);
            // Example: hue 0.95 becomes 1.0, and the modulo wraps it to 0.
            cubeHue = (cubeHue + cubeHueStep) % 1f;
        }
        else
        {
            color = Colors.blue(cubeAlpha);
        }
        
        obj.transform.SetParent(cubeChannel);

        // have cube fly by
        StartCoroutine(Anims.fadeIn(obj, 0.3f, 0f, Anims.Modes.EaseInOut));

        // Child images are tinted only when setRandomColors is on.
        if (setRandomColors && images.Length > 0)
        {
            foreach(Image image in images)
            {
                image.color = color;
            }
        }
        
        // move into scene
        Rect screenArea = transform.worldRect();
        float yPos = Mathf.Lerp(screenArea.yMin, screenArea.yMax, Random.value);

        // Example with blockHeight 300 and blockZone 100: y 250 becomes 200, y 350 becomes 400; a
        // difference of exactly 0 goes above. The pushed value may fall outside the screen area.
        float diffPos = yPos - blockHeight;
        if(Mathf.Abs(diffPos) < blockZone)
        {
            if(diffPos < 0)
            {
                yPos = blockHeight - blockZone;
            }
            else
            {
                yPos = blockHeight + blockZone;
            }
        }
        blockHeight = yPos;

        obj.transform.position = new Vector3(screenArea.xMin - 100, yPos, 
                                             Mathf.Lerp(cubeDepthMin, cubeDepthMax, Random.value));

        ImageSorter sorter = gameObject.GetComponent<ImageSorter>();
        if(sorter != null)
        {
            sorter.sortChildren();
        }
    }
}
