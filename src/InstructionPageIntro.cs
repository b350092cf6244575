/*
 * Intro instruction page that starts fully transparent and, on its first animated show, plays a
 * reveal with sounds. The cube icon drops, spins and scales in, the listed graphics fade in one by
 * one, and then the separator and button appear. A non-animated show sets everything to full
 * opacity instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class InstructionPageIntro : InstructionPage {
    
    public float animSpeed = 0.3f;
    public Image cubeIcon;
    public Graphic[] animateObjs;

    public FTUEAudioModel audioModel;

    public override void setupPage() {
        // Clearing the flag lets the next animated show replay the reveal.
        hasAnimated = false;
        preparePage(0f);
    }

    protected override void preparePage(float alpha) {
        base.preparePage(alpha);

        // Texts animate on show only
        if (cubeIcon != null) {
            // The icon is always hidden here because animatePage fades it in.
            cubeIcon.gameObject.GetComponent<CanvasGroup>().alpha = 0f;
        }
        Color c = Colors.alpha(ColorController.textPrimary(), alpha);
        if (!ignoreColorController) {
            if (separator != null) {
                separator.color = Colors.alpha(c, alpha * 0.4f);
            }
        }
        // Text and Image entries get the colour with alpha applied; other Graphic entries change
        // opacity through a CanvasGroup, and null entries are skipped.
        if (animateObjs.Length > 0) {
            foreach (var animatable in animateObjs) {
                if (animatable == null) {
                    continue;
                }

                if (animatable is Text) {
                    Text text = (Text)animatable;
                    if (!ignoreColorController) {
                        text.color = c;
                    }
                } else if (animatable is Image) {
                    Image image = (Image)animatable;
                    if (!ignoreColorController) {
                        image.color = c;
                    }
                } else {
                    CanvasGroup group = animatable.GetComponent<CanvasGroup>();
                    if (group != null) {
                        group.alpha = alpha;
                    }
                }
            }
        }
    }
    
    public override void showPage(bool animated) {
        base.showPage(animated);

        if (animated) {
            // Later animated shows of the same page leave its current state as it is.
            if (!hasAnimated) {
                hasAnimated = true;
                preparePage(0f);
                StartCoroutine(animatePage());
            }
        } else {
            preparePage(1f);
        }
    }
    
    private IEnumerator animatePage() {
        if (cubeIcon != null) {
            Vector3 endPos = cubeIcon.transform.localPosition;
            Vector3 startPos = endPos + new Vector3(0f, 50f, 0f);
            Vector3 endRot = Vector3.zero;
            Vector3 startRot = new Vector3(0f, 0f, -360f);
            CanvasGroup iconGroup = cubeIcon.gameObject.GetComponent<CanvasGroup>();
            // Over animSpeed*2 the icon moves down 50 units into its resting place and unspins
            // from -360 to 0 degrees. Its alpha reaches 1 halfway, since pct*2 is clamped; with
            // animSpeed 0.3 that is 0.6s in total and full opacity at 0.3s.
            StartCoroutine(Anims.interp(animSpeed * 2f, 0f, Anims.Modes.EaseInOut, (pct) => {
                iconGroup.alpha = Mathf.Clamp01(pct * 2f);
                cubeIcon.transform.localPosition = Vector3.Lerp(startPos, endPos, pct);
                cubeIcon.transform.eulerAngles = Vector3.Lerp(startRot, endRot, pct);
            }));

            StartCoroutine(Anims.scale(cubeIcon.transform, 0f, 1f, 1f, 0f, Anims.Modes.Spring));

            audioModel.PlayDelayed(audioModel.revealIcon, 0f);

            StartCoroutine(Anims.fadeIn(cubeIcon, animSpeed));
            // Waits three times animSpeed, for example 0.9s, before the graphics start.
            yield return new WaitForSeconds(animSpeed * 3f);
        }

        if (animateObjs.Length > 0) {
            foreach (var image in animateObjs) {
                // Each graphic gets its own reveal sound, and reveals are spaced animSpeed apart.
                audioModel.PlayDelayed(audioModel.revealText, 0f);
                StartCoroutine(Anims.fadeIn(image, animSpeed, 0f, Anims.Modes.EaseInOut));
                yield return new WaitForSeconds(animSpeed);
            }
        }

        audioModel.Play(audioModel.revealButton, 0f);

        if (separator != null) {
            // The separator fades to 0.4 alpha, the same ratio preparePage uses.
            StartCoroutine(Anims.color(separator, Colors.alpha(separator.color, 0.4f), animSpeed, 0f, Anims.Modes.EaseInOut));
        }
        StartCoroutine(Anims.fadeIn(button.gameObject, animSpeed, 0f, Anims.Modes.EaseInOut));
    }
}
