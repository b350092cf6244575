// System

// UnityEngine
using UnityEngine;
using UnityEngine.UI;

// Sirenix
using Sirenix.OdinInspector;

/// <summary>
/// Moves the local position between start and end with Anims easing, choosing the looping,
/// repeating or one-shot path every frame.
/// </summary>
public class SimpleMover : MonoBehaviour {
    public bool reflected = false;
    public bool loop = false;
    public bool autoplay = true;
    public float timeMax = 1.0f;
    public Anims.Modes mode = Anims.Modes.EaseOut;

    public Vector3 start = Vector3.zero;
    public Vector3 end = Vector3.zero;

    float timeNow = 0.0f;
    Vector3 startPos;

    void initAnim() {
        timeNow = 0.0f;
        // Capturing startPos on enable makes each one-shot move an offset from where the object
        // stood.
        startPos = this.transform.localPosition;
    }

    void Start () {
        initAnim();	
    }

    void OnEnable () {
        initAnim();
    }
	
	void Update () {
        if(reflected) {
            updateReflected();
        } else if(loop) {
            updateRepeating();
        } else {
            updateOnce();
        }
    }

    // Based on Time
    void updateReflected() {
        // Even cycles play forward and odd cycles backward; e.g. timeMax 1 at 2.25 seconds is
        // cycle 2, forward, with t 0.25.
        float t = (Time.timeSinceLevelLoad % timeMax);
        float p;

        if((Mathf.FloorToInt(Time.timeSinceLevelLoad / timeMax) & 1) == 1) {
            p = Anims.getPct( (timeMax-t), timeMax, mode );
        } else {
            p = Anims.getPct( t, timeMax, mode );
        }
        // Here start and end are absolute local positions, unlike updateOnce.
        Vector3 res = Vector3.LerpUnclamped(start,end,p);

        this.transform.localPosition = res;
    }

    // Based on Time
    void updateRepeating() {
        // Each cycle restarts from its first value, so the position jumps back from end to start.
        float p = Anims.getPct( Time.timeSinceLevelLoad % timeMax, timeMax, mode );
        Vector3 res = Vector3.LerpUnclamped(start,end,p);

        this.transform.localPosition = res;
    }

    // Based on time
    void updateOnce() {
        // Once timeNow reaches timeMax the last position stays; the final step may pass timeNow
        // beyond timeMax to getPct.
        if(timeNow < timeMax) {
            timeNow += Time.deltaTime;
            float p = Anims.getPct( timeNow, timeMax, mode );
            Vector3 res = Vector3.LerpUnclamped(start,end,p);

            this.transform.localPosition = startPos + res;
        }
    }
}
