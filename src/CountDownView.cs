/*
 * After Start binds this view to global signals, each TimerCountdownSignal from 5 down to 1 shows
 * its number, plays the countdown tick, then fades in, spring-scales the number and fades it out.
 */
using SimpleSignals;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CountDownView : MonoBehaviour
{
    public TMP_Text Label;
    public BubbleAudioModel audioModel;

    void Start()
    {
        GlobalContext.BindSignals(this);
        this.Label.text = "";
    }

    [ListenTo(typeof(TimerCountdownSignal))]
    public void OnTimerCountdownSignal(Int32 secondsRemaining)
    {
        // Only 1 to 5 are shown; 0 and larger values leave the label unchanged.
        if (secondsRemaining < 6 && secondsRemaining > 0)
        {
            this.Label.text = secondsRemaining.ToString();
            StartCoroutine(AnimateIn());
        }
    }

    IEnumerator AnimateIn()
    {
        audioModel.Play(audioModel.countdownSeconds);
        StartCoroutine(Anims.fadeIn(Label, 0.1f, 0f, Anims.Modes.EaseInOut, null));
        yield return Anims.scale(this.Label.transform, 0.2f, 1f, 0.7f, 0f, Anims.Modes.SpringTight, null, null);
        yield return Anims.fadeOut(Label, 0.3f, 0f, Anims.Modes.EaseInOut, null);
    }

}
