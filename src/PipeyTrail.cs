/*
 * Steers a trail-drawing object around its parent's space. It moves constantly along its local
 * moveSpeed and, at random intervals, turns by up to a right angle: back toward the centre when
 * past the outer bounds, outward when inside the inner bounds, and at random otherwise.
 */
using UnityEngine;

public class PipeyTrail : MonoBehaviour {
    Transform mTransform;
    TrailRenderer trail;
    public Vector3 globalBounds = Vector3.one * 100,
        outerBounds = Vector3.one * 500,
        innerBounds = Vector3.one * 50;
    public Vector3 moveSpeed = Vector3.right;
    public Vector2 timeToStep = Vector2.one;
    public float chanceToTurn = 0.5f;
    /// <summary>
    /// Counts down to the next turn; it starts at 0, so the first frame turns immediately.
    /// </summary>
    float timeLeft;
    public bool layerOver;

    // Use this for initialization
    void Start () {
        mTransform = transform;
        if (trail == null) {
            trail = GetComponent<TrailRenderer>();
        }
        if (trail != null) {
            trail.Clear();
            // layerOver decides whether the trail sorts on the over or the under effects layer.
            if (layerOver) {
                trail.sortingLayerName = "fx_over";
            } else {
                trail.sortingLayerName = "fx_under";
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
        timeLeft -= Time.deltaTime;
        if (timeLeft < 0) {
            // The next interval is random between timeToStep.x and timeToStep.y seconds.
            timeLeft = Mathf.Lerp(timeToStep.x, timeToStep.y, Random.value);
            processTurn();
        }

        // moveSpeed is in local axes, so each rotation changes the direction of travel.
        mTransform.localPosition +=  mTransform.TransformVector(Time.deltaTime * moveSpeed);
    }

    private void processTurn() {
        float angle = 0;
        Vector3 dir = mTransform.TransformVector(moveSpeed).normalized;
        Vector3 pos = mTransform.localPosition;

        // Screen bounds
        if (pos.x > outerBounds.x) {
            angle = Vector3.SignedAngle(dir, new Vector3(-1, 0), Vector3.forward);
        }
        else if (pos.x < -outerBounds.x) {
            angle = Vector3.SignedAngle(dir, new Vector3(1, 0), Vector3.forward);
        }
        else if (pos.y > outerBounds.y) {
            angle = Vector3.SignedAngle(dir, new Vector3(0, -1), Vector3.forward);
        }
        else if (pos.y < -outerBounds.y) {
            angle = Vector3.SignedAngle(dir, new Vector3(0, 1), Vector3.forward);
        } else {
            float absX = Mathf.Abs(pos.x);
            float absY = Mathf.Abs(pos.y);
            
            if (absX < innerBounds.x && absY < innerBounds.y) {
                // Make it move away
                float xRoom = innerBounds.x - absX;
                float yRoom = innerBounds.y - absY;
                if (xRoom < yRoom) {
                    if (pos.x > 0) {
                        angle = Vector3.SignedAngle(dir, new Vector3(1, 0), Vector3.forward);
                    } else {
                        angle = Vector3.SignedAngle(dir, new Vector3(-1, 0), Vector3.forward);
                    }
                } else {
                    if (pos.y > 0) {
                        angle = Vector3.SignedAngle(dir, new Vector3(0, 1), Vector3.forward);
                    } else {
                        angle = Vector3.SignedAngle(dir, new Vector3(0, -1), Vector3.forward);
                    }
                }
            }
            else if (Random.value <= chanceToTurn) {
                angle = (Random.value < 0.5f ? 90 : -90);
            }
        }

        // Clamp angle
        angle = Mathf.Clamp(Mathf.Round(angle), -90f, 90f);
        // The rounding and clamping above limit each turn to 90 degrees, so a full reversal past
        // an outer bound, 180 degrees in magnitude, takes two turns.
        if (Mathf.Abs(angle) > 0f) {
            mTransform.Rotate(Vector3.forward * angle);
        }
    }
}
