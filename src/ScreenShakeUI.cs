// System
using System;
using System.Collections.Generic;
using System.Collections;

// UnityEngine
using UnityEngine;
using UnityEngine.UI;

// Sirenix
using Sirenix.OdinInspector;

/// <summary>
/// Shakes each listed transform around the position it had at Start, running one coroutine per
/// transform while a shake is active.
/// </summary>
public class ScreenShakeUI : MonoBehaviour {
// Singleton
    public static ScreenShakeUI instance;
    /// <summary>
    /// In each Vector2 tuning field, x holds the small-shake value and y the large-shake value.
    /// </summary>
    public Vector2 shakeTimeRange = new Vector2(0.3f, 1f);

    [Tooltip("How far to shake on small/large")]
    public Vector2 shakeRange = new Vector2(0.05f, 0.0667f);
    float currentShakeRange = 0.05f;

    [Tooltip("How long between shake changes on small/large")]
    public Vector2 shakeDelay = new Vector2(0.1f, 0.1f);
    float currentShakeDelay = 0.1f;
    
    [Tooltip("How smooth should the shake be")]
    public Vector2 shakeSmoothSpeed = new Vector2(0.2f, 0.3f);
    float currentShakeSmoothSpeed = 0.2f;
    
    public Vector3 shakeScale = Vector3.one;

    float shakeTime;

    public Transform[] shakeParents;
    public Vector3[] shakePositions;
    bool shakeActive = false;
    bool activeShakeLarge = false;
    [Button(ButtonSizes.Large)] void testSmall() {
        startShake(false);
    }
    [Button(ButtonSizes.Large)] void testLarge() {
        startShake(true);
    }

    void Awake() {
        // The last instance to awake receives all static startShake calls.
        instance = this;
    }

    // Use this for initialization
    void Start () {
        int count = shakeParents.Length;
        // Rest positions are captured once here and restored after each shake.
        shakePositions = new Vector3[count];
        for(int i=0; i<count; ++i) {
            shakePositions[i] = shakeParents[i].position;
        }
    }

    public static void startShake(bool isLarge) {
        if(instance!=null) {
            instance._startShake(isLarge);
        }
    }

    public void _startShake(bool isLarge) {
        // A large request always applies large settings; a small one applies only when idle or
        // when the running shake is small, so it never downgrades a large shake.
        if(isLarge) {
            activeShakeLarge = true;
            shakeTime = shakeTimeRange.y;
            currentShakeSmoothSpeed = shakeSmoothSpeed.y;
            currentShakeDelay = shakeDelay.y;
            currentShakeRange = shakeRange.y;
        } else if(!shakeActive || !activeShakeLarge) {
            activeShakeLarge = false;
            shakeTime = shakeTimeRange.x;
            currentShakeSmoothSpeed = shakeSmoothSpeed.x;
            currentShakeDelay = shakeDelay.x;
            currentShakeRange = shakeRange.x;
        }

        // While a shake runs, a new request only resets the shared timer and settings, which the
        // running coroutines read each frame.
        if(!shakeActive) {
            int count = shakeParents.Length;
            for(int i=0; i<count; ++i) {
                StartCoroutine( updateShake(shakeParents[i],shakePositions[i]) );
            }
        }
    }

    IEnumerator updateShake(Transform tf,  Vector3 posStart) {
        shakeActive = true;

        float timeToNew = 0.0f;
        Vector3 shakeTarget = Vector3.zero;
        Vector3 shakeVel = Vector3.zero;
        Vector3 shakeNow = Vector3.zero;

        while(shakeTime>0.0f) {
            float dt = Time.deltaTime;
            // Only the first transform's coroutine decrements the shared timer, so the timer runs
            // at real speed and all transforms stop together.
            if(tf==shakeParents[0]) {
                shakeTime -= dt;
            }

            if(timeToNew<=0) {
                // A negative pick means a new target is chosen on the next frame.
                timeToNew = UnityEngine.Random.Range(-currentShakeDelay,currentShakeDelay);
                // Flipping the sign on each pick, with x drawn from 0 to the range, puts
                // successive horizontal targets on alternating sides.
                shakeScale.x = shakeScale.x * -1;
                shakeTarget = new Vector3(
                    UnityEngine.Random.Range(0.0f,currentShakeRange) * shakeScale.x,
                    UnityEngine.Random.Range(-currentShakeRange,currentShakeRange) * shakeScale.y,
                    UnityEngine.Random.Range(-currentShakeRange,currentShakeRange) * shakeScale.z
                );
            } else {
                timeToNew -= dt;
            }

            // Speed is unlimited; the smooth time alone sets how fast the offset chases the
            // target.
            shakeNow = Vector3.SmoothDamp(shakeNow,shakeTarget,ref shakeVel,currentShakeSmoothSpeed,float.MaxValue,dt);
            tf.position = posStart + shakeNow;
            yield return null;
        }

        // Restoring the captured position clears any leftover offset.
        tf.position = posStart;
        shakeActive = false;
    }
}
