// System

// UnityEngine
using UnityEngine;
using UnityEngine.UI;

public class Pulser : MonoBehaviour {
    public Vector3 scaleMin;
    public Vector3 scaleMax;
    public float speed = 1.0f;

    void Update () {
        // p runs from -1 to 1, so the unclamped lerp goes past scaleMin by the same span on the
        // negative half; p=0 gives scaleMin.
        float p = Mathf.Sin( Time.timeSinceLevelLoad * speed );
        gameObject.transform.localScale = Vector3.LerpUnclamped( scaleMin, scaleMax, p );
    }
}
