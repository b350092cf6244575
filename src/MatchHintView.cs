/*
 * Fades a hint in and out through its CanvasGroup alpha: show and hide set the direction, and
 * Update moves localTime up toward fadeInTime or down toward zero, deactivating the object once it
 * has fully faded out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MatchHintView : MonoBehaviour
{
    //-----------------------
    // Serialized
    //-----------------------
    public float fadeInTime = 0.4f;
    public Anims.Modes fadeInMode = Anims.Modes.EaseInOut;

    public float fadeOutTime = 0.4f;
    public Anims.Modes fadeOutMode = Anims.Modes.EaseInOut;

    public bool randomize = true;

    public Animator animator;
    public string idleState;

    //-----------------------
    // Private
    //-----------------------
    CanvasGroup canvasGroup;
    float localTime;
    bool shouldShow;

    //-----------------------
    // MonoBehaviour Funcs
    //-----------------------
    void Awake ()
    {
        localTime = 0;
        canvasGroup = gameObject.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
    }

    public void show()
    {
        shouldShow = true;
        localTime = Mathf.Max( localTime, 0.0f );

        // Starts the idle animation at a random normalized time so that several hints do not pulse
        // in step.
        if ( randomize && animator != null && idleState != string.Empty )
        {
            animator.Play( idleState, -1, UnityEngine.Random.value );
        }
    }

    public void hide()
    {
        shouldShow = false;
        // Caps localTime so the fade-out starts from at most full alpha: after 2 s shown with
        // fadeOutTime 0.4, it counts down from 0.4.
        localTime = Mathf.Min( localTime, fadeOutTime );
    }

    void Update ()
    {
        if ( shouldShow )
        {
            localTime += Time.deltaTime;
            float pct01 = Anims.getPct( localTime, fadeInTime, fadeInMode );
            canvasGroup.alpha = Mathf.Clamp01( pct01 );
        }
        else
        {
            localTime -= Time.deltaTime;
            float pct01 = Anims.getPct( localTime, fadeOutTime, fadeOutMode );
            canvasGroup.alpha = Mathf.Clamp01( pct01 );

            if ( localTime <= 0.0f )
            {
                gameObject.Deactivate();
            }
        }
    }
    
}
