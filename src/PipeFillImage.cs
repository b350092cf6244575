/*
 * Drives the water flow through a chain of pipe shapes. A start delay counts up each frame and is
 * shown on the delay images or on the current shape. After the delay, fill advances through the
 * current shape at the current speed and carries over into the next shape that the delegate
 * returns from exitShape. setup wires the delegate and audio, setStart picks the first shape, and
 * start arms the timer and the flow. Speed is set only by the setSpeed methods, as a multiplier
 * times speedBase, and flowingFast both speeds up the delay countdown and can lift the Freeze
 * slowdown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class PipeFillImage : MonoBehaviour
{
    private IPipeDragGameDelegate gameDelegate;
    private PipeAudioModel audioModel;
    /// <summary>
    /// Fill fraction per second for the current shape. setup and start overwrite it through
    /// setSpeedNormal, so at the defaults it becomes 0.2 * 0.2 = 0.04 and one shape takes 25
    /// seconds.
    /// </summary>
    public float speed = 0.2f;
    public float speedBase = 0.2f;
    public float speedNormal = 0.2f;
    public float speedFast = 2f;
    public float speedSlow = 0.01f;
    public float speedStageMultiplier = 0.5f;
    public float speedMultFreeze = 0.5f;
    public bool freezeDuringFast = true;
    /// <summary>
    /// Seconds timeNow must pass before filling starts; timeDelayFast is the rate multiplier on
    /// that countdown while flowing fast.
    /// </summary>
    public float timeDelay = 10f;
    public float timeDelayFast = 3f;
    public bool isFlowing;
    public bool isPaused;
    private bool flowingFast;
    public float timeNow;
    public Vector2 curGridPos;
    public PipeShape curShape;
    public Anims.SlideDir curShapeFromDir;
    public Anims.SlideDir curShapeExitDir;
    /// <summary>
    /// Fill fraction, 0 to 1, of curShape; prepareCurrentShape resets it to 0 each time a new shape
    /// becomes current.
    /// </summary>
    public float shapeFillPct;
    public bool shapeFillPrimary = true;
    /// <summary>
    /// Stays true until the delay display reaches full, so flowBegins plays once after each reset
    /// or start.
    /// </summary>
    private bool delayActive = true;
    public bool useDelayImges = true;
    /// <summary>
    /// Thresholds on timeNow; crossing one plays timeStartingIn with that threshold's index.
    /// </summary>
    public float[] timeStartWarnTimes;
    public Image[] delayImages;

    //---------
    // SETUP
    //---------

    public void setup(IPipeDragGameDelegate del, PipeAudioModel newAudioModel = null, int newStage = 0)
    {
        gameDelegate = del;
        audioModel = newAudioModel;

        setSpeedNormal();
        // Starts the delay display empty: a time of 0 over a maximum of 1 gives 0%.
        setDelayProgress(0, 1);
    }

    public void setStage(int newStage)
    {

    }

    private void Update()
    {
        if (isFlowing == true && isPaused == false)
        {
            var timeBefore = timeNow;
            // Time accumulates only while flowing and not paused, but the delay display below
            // still follows timeNow every frame.
            timeNow += Time.deltaTime;

            // Once timeNow passes timeDelay the flow moves every frame. Before that, in fast mode,
            // the extra step makes the countdown run timeDelayFast times as fast, so at the
            // default 3 a real second covers 3 seconds of delay.
            if (timeNow > timeDelay)
            {
                updateMovement();
            }
            else if (flowingFast == true)
            {
                // have delay time tick up faster when warp in effect
                timeNow += Time.deltaTime * (timeDelayFast - 1f);
            }

            // warn user when the flow will be starting in the next few seconds
            if (audioModel != null)
            {
                for (int i = 0; i < timeStartWarnTimes.Length; ++i)
                {
                    // Fires on the frame timeNow crosses a threshold. The break means at most one
                    // warning per frame, and the lowest crossed index wins if a long frame skips
                    // past several thresholds.
                    if (timeNow > timeStartWarnTimes[i] && timeBefore <= timeStartWarnTimes[i])
                    {
                        audioModel.Play(audioModel.timeStartingIn, i);
                        break;
                    }
                }
            }
        }

        // visual cue for when water will begin to flow
        if (delayActive == true)
        {
            // Runs even while paused or stopped, so after reset the display drops back to empty
            // straight away.
            setDelayProgress(timeNow, timeDelay);
        }
    }

    public void setBorderColor(Color color)
    {
        if (delayImages.Length <= 0)
            return;

        foreach(var image in delayImages)
        {
            image.color = color;
        }
    }

    /// <summary>
    /// Turns time over timeMax into a 0 to 1 fraction and spreads it across the delay images in
    /// order. With 4 images and 60%, images 0 and 1 are full, image 2 is (0.6 - 0.5) / 0.25 = 0.4
    /// filled and image 3 is empty.
    /// </summary>
    private void setDelayProgress(float time, float timeMax)
    {
        // With no delay images, everything below is skipped, including the flowBegins sound and
        // the clearing of delayActive.
        if (delayImages.Length <= 0)
            return;

        float delayPct = 0f;

        if (timeMax > 0f)
        {
            delayPct = Mathf.Clamp01(time / timeMax);
        }

        if (useDelayImges == true)
        {
            float stepSize = 1f / (float)delayImages.Length;
            float val = 0;

            for (int i = 0; i < delayImages.Length; ++i)
            {
                float nextVal = val + stepSize;

                if (delayPct < val)
                {
                    delayImages[i].fillAmount = 0f;
                }
                else if (delayPct > nextVal)
                {
                    delayImages[i].fillAmount = 1f;
                }
                else
                {
                    delayImages[i].fillAmount = Mathf.Clamp01((delayPct - val) / (nextVal - val));
                }

                val = nextVal;
            }
        }
        else if (curShape != null)
        {
            // Without delay images, the delay is drawn as the current shape's own fill from its
            // entry side.
            curShape.setFill(delayPct, curShapeFromDir, shapeFillPrimary);
        }

        if (curShape != null)
        {
            curShape.setDelayFill(delayPct);
        }

        // Reaching full ends the delay phase, so later frames stop calling this method until reset
        // or start re-arms it.
        if (delayPct >= 1f)
        {
            if (audioModel != null)
                audioModel.Play(audioModel.flowBegins);
            delayActive = false;

            if (curShape != null)
                curShape.hideDelayFill(true);
        }
    }

    /// <summary>
    /// Advances the fill by this frame's step. Any step left over after a shape is full flows into
    /// the next shape.
    /// </summary>
    private void updateMovement()
    {
        if (curShape == null)
            return;

        var s = speed * Time.deltaTime;

        // Freeze slows the flow, and it also applies in fast mode only when freezeDuringFast is
        // set. The multiplier is read once from the shape current at the start of the frame.
        if (curShape.powerup == PipeShape.ShapePowerup.Freeze && (flowingFast == false || freezeDuringFast == true))
        {
            s *= speedMultFreeze;
        }

        // Example: with shapeFillPct at 0.9 and a step of 0.3, the shape is filled, 0.2 is left
        // over, the next shape is prepared at 0, and the second pass fills it to 0.2.
        while (s > 0f)
        {
            if (s + shapeFillPct >= 1f)
            {
                curShape.setFill(1f, curShapeFromDir, shapeFillPrimary);
                s = s - (1f - shapeFillPct);

                bool gameOver = false;
                var sPos = curGridPos;
                // The delegate returns the next shape, its grid position through sPos, and whether
                // the game ended.
                var nextShape = gameDelegate.exitShape(curShape, curGridPos, curShapeExitDir, out sPos, out gameOver);

                // Clearing curShape makes later frames return early, unless a next shape is also
                // returned, which then replaces it.
                if (gameOver)
                {
                    curShape = null;
                }

                if (nextShape != null)
                {
                    curShape = nextShape;
                    curGridPos = sPos;
                    // The next shape is entered from the side opposite the one the flow left by.
                    prepareCurrentShape(Anims.flip(curShapeExitDir));
                }
                else
                {
                    s = 0; // ..end stream
                }
            }
            else
            {
                shapeFillPct += s;
                curShape.setFill(shapeFillPct, curShapeFromDir, shapeFillPrimary);

                s = 0; // stream ended in current shape, break while loop
            }
        }
    }

    /// <summary>
    /// Coroutine that fills one shape from 0 to 1 at speedFast per second, ignoring speedBase, so
    /// the default takes half a second. It yields at least one frame.
    /// </summary>
    public IEnumerator fillShape(PipeShape shape, Anims.SlideDir fromDir, bool fast)
    {
        shape.setState(PipeShape.ShapeState.BoardFilling, true);

        float pct = 0f;
        do
        {
            pct = Mathf.Clamp01(pct + (speedFast * Time.deltaTime));
            shape.setFill(pct, fromDir, true);
            yield return null;
        }
        while (pct < 1);
    }

    /// <summary>
    /// Must run before the flow starts, or updateMovement does nothing because curShape is null.
    /// </summary>
    public void setStart(PipeShape startShape, Vector2 gridPos)
    {
        curGridPos = gridPos;
        curShape = startShape;
        prepareCurrentShape(curShape.fillStartDirection);
    }

    /// <summary>
    /// Shared by setStart and the shape hand-off in updateMovement. It sets the fill side, the fill
    /// direction flag and the exit side, and restarts the fill fraction.
    /// </summary>
    private void prepareCurrentShape(Anims.SlideDir fromDir)
    {
        curShape.startFilling(fromDir, out shapeFillPrimary);
        curShapeFromDir = fromDir;
        curShapeExitDir = curShape.getExitDirection(fromDir);
        shapeFillPct = 0;
    }

    /// <summary>
    /// Unlike start, leaves isFlowing and the speed untouched and only re-arms the delay.
    /// </summary>
    public void reset()
    {
        timeNow = 0;
        delayActive = true;
    }

    public void start(int newStage = 0)
    {
        isFlowing = true;
        isPaused = false;
        timeNow = 0;
        delayActive = true;

        setStage(newStage);
        setSpeedNormal();
    }

    public void pause()
    {
        isPaused = true;
    }

    public void resume()
    {
        isPaused = false;
    }

    /// <summary>
    /// Does not change speed; the new base takes effect at the next setSpeed call.
    /// </summary>
    public void setBaseSpeed(float newSpeed)
    {
        speedBase = newSpeed;
    }

    public void setSpeedSlow()
    {
        flowingFast = false;
        speed = speedSlow * speedBase;
    }

    public void setSpeedNormal()
    {
        flowingFast = false;
        speed = speedNormal * speedBase;
    }

    public void setSpeedFast()
    {
        flowingFast = true;
        speed = speedFast * speedBase;
    }

    public bool isSpeedFast()
    {
        return flowingFast;
    }
}
