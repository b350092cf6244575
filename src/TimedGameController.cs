/*
 * Base controller that owns a countdown clock and an input gate for timed games. updateTimer first
 * spends a grace buffer, then counts timeNow down to 0 and calls the timeout hook; subclasses
 * drive, pause and gate through the protected virtual methods. OnApplicationPause routes to
 * appPaused and appResumed, which remember whether input and time were running and restore them,
 * while GameSession.appInForeground keeps a transition from being handled twice.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Sirenix.OdinInspector;

public class TimedGameController : MonoBehaviour {
    [FoldoutGroup("Refs")]
    public EventSystem eventSystem;
    [FoldoutGroup("Refs")]
    public GameTimerView timerView;

    [FoldoutGroup("Settings")]
    public float              timeBufferMax        = 2f;
     /// <summary>
     /// Grace period in seconds that is used up before timeNow starts falling; timerReset refills
     /// it from timeBufferMax.
     /// </summary>
     protected float          timeBuffer           = 2f;
    [FoldoutGroup("Settings")]
    public bool               useRealTime;
     /// <summary>
     /// Round length; timeNow counts down from it.
     /// </summary>
     protected float          timeMax              = 300f;
    protected float          timeNow;

    [FoldoutGroup("Settings")]
    public bool allowTimePause                      = true;

    [HideInInspector]
    public float inputDelayTime = 0f;

    [HideInInspector]
    public bool inputAllowResume = false;

    [HideInInspector]
    public bool inputActive = false;

    [HideInInspector]
    public bool timeFlowing = false;

    [HideInInspector]
    public bool inputResumeOnForeground = false;

    [HideInInspector]
    public bool timeResumeOnForeground = false;

    /// <summary>
    /// Real time when the app was suspended, used only when allowTimePause is false so that
    /// background time can be charged on resume.
    /// </summary>
    private float lastPauseTime = 0;

    //////////////////////////////////////////
    //        HELPER/VIRTUAL FUNCTIONS      //

    virtual protected void appPaused()
    {
        if(GameSession.appInForeground)
        {
            GameSession.appInForeground = false;
            inputResumeOnForeground = inputActive; 
            timeResumeOnForeground = timeFlowing;
            if (allowTimePause)
            {
                timerPause();
            }
            else
            {
                lastPauseTime = Time.realtimeSinceStartup;
            }
            inputPause();
        }
    }

    virtual protected void appResumed()
    {
        if (!GameSession.appInForeground)
        {
            GameSession.appInForeground = true;
            if(allowTimePause)
            {
                if (timeResumeOnForeground)
                {
                    timerStart();
                }
            }
            else if (timeFlowing)
            {
                // With time pause disallowed, background time is charged against the buffer first
                // and any overrun comes off the clock; with no buffer it comes straight off the
                // clock. Example: buffer 1 and 3s away leave the buffer at -2, and timeNow loses
                // 2.
                float delta = Time.realtimeSinceStartup - lastPauseTime;
                if (timeBuffer > 0)
                {
                    timeBuffer -= delta;
                    if (timeBuffer < 0)
                    {
                        timeNow += timeBuffer;
                    }
                }
                else
                {
                    timeNow -= delta;
                }
            }
            if (inputResumeOnForeground)
            {
                inputStart();
            }
        }
    }

    public virtual bool isInputActive()
    {
        // Input counts as active only once the delay deadline, measured from level load, has
        // passed.
        return inputActive && (Time.timeSinceLevelLoad >= inputDelayTime);
    }

    public bool allowInputResume()
    {
        return inputAllowResume;
    }

    virtual protected void inputDelay(float time)
    {
        inputDelayTime = time + Time.timeSinceLevelLoad;
    }

    virtual protected void inputPause(bool allowResume = true)
    {
        inputAllowResume = allowResume;
        inputActive = false;
    }

    virtual protected void inputStart()
    {
        inputDelayTime = 0f;
        inputActive = true;
        inputAllowResume = true;
    }

    virtual protected void conditionalTimerPause()
    {
        if (allowTimePause)
        {
            timeFlowing = false;
        }
    }

    virtual protected void timerPause()
    {
        timeFlowing = false;
    }

    virtual protected void timerStart()
    {
        timeFlowing = true;
    }

    virtual protected void setRoundTime(float newTimeMax)
    {
        timeMax = newTimeMax;
    }

    virtual protected void timerReset()
    {
        timeNow = timeMax;
        timeBuffer = timeBufferMax;
        timerView.setTimer(timeNow, timeMax, false);
        inputDelayTime = 0f;
    }

    virtual protected void timeout()
    {
    }

    virtual protected bool canTimeout()
    {
        return true;
    }

    virtual protected void updateTimer()
    {
        if (timeFlowing)
        {
            if (timeBuffer > 0)
            {
                timeBuffer -= Time.deltaTime;
                if (timeBuffer < 0)
                {
                    // Only the part of this frame beyond the buffer comes off the clock: buffer
                    // 0.01 and delta 0.016 give a buffer of -0.006, timeNow gains 0.01 here and
                    // loses 0.016 below, a net loss of 0.006.
                    timeNow += timeBuffer + Time.deltaTime;
                    timeBuffer = 0;
                }
            }
            if (timeBuffer <= 0)
            {
                timeNow -= Time.deltaTime;
                if (timeNow <= 0)
                {
                    timeNow = 0;
                    // timeout runs before the pause calls, so an override still sees timer and
                    // input running.
                    if (canTimeout())
                    {
                        timeout();
                        timerPause();
                        inputPause();
                    }
                }
            }
        }
        // The view is refreshed on every call, including the call that stops the clock at 0.
        timerView.setTimer(timeNow, timeMax, true);
    }

    void Update ()
    {
        if (timeFlowing)
        {
            updateTimer();
        }
    }

    void OnApplicationPause(bool status)
    {
        if (status)
        {
            appPaused();
        }
        else
        {
            appResumed();
        }
    }
}
