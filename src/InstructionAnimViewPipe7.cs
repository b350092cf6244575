/*
 * Fades in an optional background, then the view, then each item in turn with its own delay. It
 * then enables skipping, optionally runs a fuse for endPageDelay and hides itself at the end if
 * hideAtEnd is set.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class InstructionAnimViewPipe7 : InstructionAnimView {
    
    public float imageBGSpeed = 1f;
    public float imageBGDelay = 1f;

    public Graphic[] items;
    /// <summary>
    /// Parallel to items: itemDelays[i] is the wait after item i starts fading, so it needs at
    /// least as many entries as items.
    /// </summary>
    public float[] itemDelays;
    public ImageFuse nextFuse;
    public Image imageBG;

    public bool hideAtEnd = true;

    public override void reset () {
        base.reset();

        skipAllowed = false;

        for (int i = 0; i < items.Length; i++) {
            Tools.Hide(items[i]);
            items[i].gameObject.Deactivate();
        }
        if (nextFuse != null) {
            nextFuse.stop(true);
            nextFuse.gameObject.Deactivate();
        }

        // The whole view is hidden here only when a background exists, because show fades the
        // background in first.
        if (imageBG != null) {
            Tools.Hide(gameObject);
            Tools.Hide(imageBG);
        }

        // Hide the skip button
        Tools.Hide(skipBtn);
    }

    public override IEnumerator show() {

        if (imageBG != null) {
            StartCoroutine(Anims.fadeIn(imageBG, imageBGSpeed, 0f, Anims.Modes.EaseInOut));
            yield return new WaitForSeconds(imageBGDelay);
        }

        StartCoroutine(Anims.fadeIn(gameObject, animSpeed, 0f, Anims.Modes.EaseInOut));
        yield return new WaitForSeconds(animSpeed);

        for (int i = 0; i < items.Length; i++) {
            items[i].gameObject.Activate();
            StartCoroutine(Anims.fadeIn(items[i], animSpeed, 0f, Anims.Modes.EaseInOut));
            yield return new WaitForSeconds(itemDelays[i]);
        }

        // Skipping opens only after every item has appeared.
        skipAllowed = true;
            
        if (nextFuse != null) {
            nextFuse.gameObject.Activate();
            // The fuse is given endPageDelay, the same wait used below before hiding.
            nextFuse.startFuse(endPageDelay, 0f, null);
        }

        yield return new WaitForSeconds(endPageDelay);

        if (hideAtEnd) {
            yield return hide(false);
        }
    }
}
