/*
 * Rocks the flag by setting its rotation each frame to waveRange times the average of a sine and a
 * cosine of level time, a factor between -1 and 1.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class GolfFlag : MonoBehaviour
{
    public Vector3 waveRange;
    public Vector3 waveSpeed;

    [TabGroup("Hidden")]
    private Transform mTransform;

    private void Start()
    {
        mTransform = transform;
    }

    private void Update()
    {
        var time = Time.timeSinceLevelLoad;
        var interp = 0.5f * (Mathf.Sin(time * waveSpeed.x) + Mathf.Cos(time * waveSpeed.y));
        mTransform.eulerAngles = waveRange * interp;
    }
}
