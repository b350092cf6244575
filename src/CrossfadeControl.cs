using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fades the AudioSource on the same object toward a target volume with a single coroutine; a new
/// fadeTo during a fade restarts it from the current volume, and a target of zero ends by stopping
/// the source.
/// </summary>
public class CrossfadeControl : MonoBehaviour {

    private AudioSource src;

    private float fadeTarget = 1.0f;
    private float fadeStart  = 1.0f;
    private float fadeTime   = 0.0f;
    private float fadeTimeMax;

    public Anims.Modes fadeMode = Anims.Modes.EaseIn;
    private bool fadeActive;

    private void init() {
        if (src == null) {
            src = GetComponent<AudioSource>();
        }
    }

    public void fadeTo(float newTarget, float newFadeTime) {
        init();

        fadeStart   = src.volume;
        fadeTarget  = newTarget;
        fadeTime    = 0.0f;
        fadeTimeMax = newFadeTime;

        // Only one manageVolume loop ever runs; a running loop simply picks up the reset fields.
        if (!fadeActive) {
            fadeActive = true;
            StartCoroutine(manageVolume());
        }
    }

    IEnumerator manageVolume() {
        // With a fade time of 0 the loop body never runs, so the volume is left unchanged, though
        // a zero target still stops the source.
        while(fadeTime < fadeTimeMax) {
            fadeTime += Time.deltaTime;

            float pct = Anims.getPct(fadeTime, fadeTimeMax, fadeMode);

            src.volume = Mathf.Lerp(fadeStart, fadeTarget, pct);

            yield return null;
        }

        if (fadeTarget <= 0) {
            src.Stop();
        }

        fadeActive = false;
    }
}
