/*
 * Calls shakeActivated on shakeDelegate when a smoothed frame-to-frame change in
 * Input.acceleration passes shakeThreshold, then ignores input for shakeDelay seconds; with no
 * delegate nothing is measured.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShakeDetector : MonoBehaviour
{
    public float inputFilterWidthInSeconds = 1;

    public float shakeThreshold = 1;
    public float sampleRateMin = 0.5f;
    public float sampleRateMax = 0.0167f;

    float shakeDelay = 0.5f;

    // Debug Values
    public Text outputVal;
    public Text outputVec;

    public IShakeDelegate shakeDelegate;

    private Vector3 inputBuffer;
    private Vector3 lastAccel;

    private float shakeTimer;

    // Use this for initialization
    void Start()
    {
        inputBuffer = Vector3.zero;
        lastAccel = Vector3.zero;
        shakeTimer = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (shakeTimer > 0)
            shakeTimer -= Time.deltaTime;
        else if (shakeDelegate != null)
        {
            // Frame time is clamped between the two sample rates in either order, then divided by
            // the filter width: at 60 fps with defaults the buffer moves about 1.7% toward the
            // latest change.
            float delta = Mathf.Clamp(Time.deltaTime, Mathf.Min(sampleRateMin, sampleRateMax), Mathf.Max(sampleRateMin, sampleRateMax)) / inputFilterWidthInSeconds;

            var cur = Input.acceleration;
            var diff = cur - lastAccel;
            inputBuffer = Vector3.Lerp(inputBuffer, diff, delta);

            // sqrMagnitude is compared directly, so the threshold is in squared units.
            if (inputBuffer.sqrMagnitude > shakeThreshold)
            {
                shakeDelegate.shakeActivated();
                inputBuffer = Vector3.zero;
                shakeTimer = shakeDelay;
            }
        }

        // lastAccel updates during the cooldown too, so the first reading afterwards is a
        // one-frame change.
        lastAccel = Input.acceleration;

        if (outputVal != null)
            outputVal.text = Mathf.FloorToInt(inputBuffer.sqrMagnitude * 100).ToString();
        if (outputVec != null)
            outputVec.text = inputBuffer.ToString();
    }
}
