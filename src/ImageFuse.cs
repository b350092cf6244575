/*
 * Runs a countdown that drains or fills fuseImage through fillAmount and invokes a callback at
 * zero. startFuse restarts the single updateFuse coroutine, and pause, resume and stop act on it
 * through the shared time and flags.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An Image Fuse starts a fuse animation any number of seconds after a call to startFuse
/// The fuse can be terminated early with a call to stop
/// </summary>
public class ImageFuse : MonoBehaviour
{
    public float time;
    public bool  timeFlowing;
    public bool  timePaused;

    public Image fuseImage;
    public GameObject fuseParent;

    public float timeMax = 4;
    public bool  burnDown = true;
    public float timeDelayDefault=2;

    System.Action onDone;

    public void startFuse(System.Action actionOnDone=null)
    {
        startFuse (timeMax, timeDelayDefault, actionOnDone);
    }

    /// <summary>
    /// time starts at duration plus delay while the fill is clamped to 1: duration 4, delay 2 gives
    /// 2 s full, then 4 s draining. StopAllCoroutines prevents two countdowns running.
    /// </summary>
    public void startFuse(float duration, float delay, System.Action actionOnDone)
    {
        timeMax = duration;
        time = timeMax + delay;

        onDone = actionOnDone;

        fuseParent.Activate();
        updateFuseGraphic(1);

        StopAllCoroutines();
        StartCoroutine(updateFuse());
    }

    /// <summary>
    /// Cancelling the coroutine means onDone never runs; reset then refills time to timeMax if it
    /// fell below.
    /// </summary>
    public void stop(bool resetTime=true)
    {
        timeFlowing = false;
        StopAllCoroutines();
        if (resetTime)
            reset();
    }

    public void reset()
    {
        if (time < timeMax)
            time = timeMax;
    }

    public void pause()
    {
        timePaused = true;
    }
    public void resume()
    {
        timePaused = false;
    }

    /// <summary>
    /// Paused, the loop still redraws and yields every frame; onDone runs once, after time reaches
    /// zero or less.
    /// </summary>
    IEnumerator updateFuse()
    {
        timeFlowing = true;
        while (time>0)
        {
            // update
            if (!timePaused && timeFlowing)
                time -= Time.deltaTime;

            updateFuseGraphic(Mathf.Clamp01(time / timeMax));

            yield return null;
        }

        if (onDone!=null)
            onDone.Invoke();
        
    }

    void updateFuseGraphic(float pct)
    {
        if (burnDown)
            fuseImage.fillAmount = pct;
        else
            fuseImage.fillAmount = 1 - pct;
    }

}
