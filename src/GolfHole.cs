/*
 * Runs a hole's flag and its distance readout. Raising or lowering the flag rotates flagTransform
 * and enables or disables the hole trigger. Raising also starts a coroutine that sways
 * flagWaveTransform. setDistance turns the ball's horizontal offset into yards text, and
 * showDistance and hideDistance set or fade that text's alpha.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GolfHole : MonoBehaviour
{
    [SerializeField]
    public float distanceMultiplier = 1;
    [SerializeField]
    public float distanceAlpha = 0.5f;
    [SerializeField]
    public float distanceFadeTime = 0.2f;
    [SerializeField]
    public float holeWidth = 1;

    public Vector3 waveRange;
    public Vector3 waveSpeed;
    private bool flagActive;

    public Text flagNumber;
    public bool distanceShown;
    public Text distanceNumber;
    public Text distanceLabel;

    [SerializeField]
    public float currentDistance;

    [SerializeField]
    public bool currentDirection;

    [SerializeField]
    public float currentAltitude;

    [SerializeField]
    public Transform flagTransform;

    [SerializeField]
    public Transform flagWaveTransform;

    [SerializeField]
    public GolfTriggerHole holeTrigger;

    [SerializeField]
    public Vector3 anglesLowered = new Vector3(0.0f, -0.5f, -0.01f);

    [SerializeField]
    public Vector3 anglesRaised = new Vector3(0.0f, 0.5f, -0.01f);

    [SerializeField]
    public float animTimeLower = 0.5f;

    [SerializeField]
    public Anims.Modes animModeLower = Anims.Modes.EaseInOut;

    [SerializeField]
    public float animTimeRaise = 0.5f;

    [SerializeField]
    public Anims.Modes animModeRaise = Anims.Modes.EaseInOut;

    public void setHole(int number) {
        if (flagNumber != null) {
            flagNumber.text = number.ToString();
        }

        if (holeTrigger != null) {
            holeTrigger.reset();
        }
    }

    /// <summary>
    /// Applies the current distance visibility at once, then stops every coroutine on this
    /// component, including a half-done fade, the flag wave and any rotation, so nothing running
    /// can overwrite the new state.
    /// </summary>
    void resetAnimations()
    {
        // fade out distance
        if(distanceShown){
            showDistance(false);
        }else{
            hideDistance(false);
        }

        StopAllCoroutines();
        flagWaveTransform.localEulerAngles = Vector3.zero;
    }

    public void lowerFlag(bool animated)
    {
        resetAnimations();

        if(holeTrigger != null)
            holeTrigger.enabled = false;

        // animate
        if(animated){
            // Rotates from the current angles, so a lower that interrupts a raise continues
            // smoothly from mid-turn.
            StartCoroutine( Anims.rotate(flagTransform, flagTransform.eulerAngles, anglesLowered, animTimeLower, 0f, animModeLower, null) );
            return;
        }

        flagTransform.eulerAngles = anglesLowered;
    }

    public void raiseFlag(bool animated)
    {
        resetAnimations();

        if(holeTrigger != null)
            holeTrigger.enabled = true;

        // animate
        if(animated){
            // The wave starts only once the raise animation finishes, through the completion
            // callback.
            StartCoroutine(Anims.rotate(flagTransform, flagTransform.eulerAngles, anglesRaised, animTimeRaise, 0f, animModeRaise, () => {
                StartCoroutine(waveFlag());
            }));
            return;
        }

        flagTransform.eulerAngles = anglesRaised;
        // StartCoroutine fails on an inactive GameObject, so the wave is skipped when the hole is
        // hidden.
        if (gameObject.activeInHierarchy) {
            StartCoroutine(waveFlag());
        }
    }

    private IEnumerator waveFlag()
    {
        flagActive = true;

        // Nothing shown sets flagActive to false; the loop ends when resetAnimations stops all
        // coroutines.
        while(flagActive){
            float t = Time.timeSinceLevelLoad;
            // The sum of a sine and a cosine is halved to keep the factor within [-1, 1]. It uses
            // level time, so the sway phase does not depend on when the wave started.
            float mul = 0.5f * ( Mathf.Sin( t * waveSpeed.x ) + Mathf.Cos( t * waveSpeed.y ) );

            // apply
            flagWaveTransform.localEulerAngles = waveRange * mul;

            yield return null;
        }
    }

    public void hideDistance(bool animated)
    {
        distanceShown = false;

        // animate
        if(animated){
            // Fades from full distanceAlpha to zero, whatever the current alpha.
            StartCoroutine(Anims.interp(distanceFadeTime, 0f, Anims.Modes.Linear, (pct) => {
                Color c = Colors.white((1f-pct) * distanceAlpha);

                // apply
                distanceNumber.color = c;
                distanceLabel.color = c;
            }));
            return;
        }

        Color zero = Colors.white(0f);

        // apply
        distanceNumber.color = zero;
        distanceLabel.color = zero;
    }

    public void showDistance(bool animated)
    {
        distanceShown = true;

        // animate
        if(animated){
            StartCoroutine(Anims.interp(distanceFadeTime, 0f, Anims.Modes.Linear, (pct) => {
                Color c = Colors.white(pct * distanceAlpha);

                // apply
                distanceNumber.color = c;
                distanceLabel.color = c;
            }));
            return;
        }

        Color one = Colors.white(distanceAlpha);

        // apply
        distanceNumber.color = one;
        distanceLabel.color = one;
    }

    public void setDistance(Vector3 ballPos)
    {
        Vector3 relativePos = transform.position - ballPos;

        // Only the x offset counts. For example, hole x = 10, ball x = 3, holeWidth 1 and
        // multiplier 1 give 6; a ball within holeWidth clamps to 0.
        currentDistance = (Mathf.Abs(relativePos.x) - holeWidth) * distanceMultiplier;
        if (currentDistance < 0) {
            currentDistance = 0;
        }
        // True when the hole lies at greater x than the ball; a positive currentAltitude means the
        // hole is higher.
        currentDirection = transform.position.x > ballPos.x; // left or right
        currentAltitude = transform.position.y - ballPos.y;

        // set text
        if (Mathf.RoundToInt(currentDistance) == 1) {
            distanceNumber.text = "1";
            distanceLabel.text = "yd";
        } else {
            distanceNumber.text = Formatter.commaSep(currentDistance, 0);
            distanceLabel.text = "yds";
        }
    }
}
