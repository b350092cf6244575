/*
 * Base instruction page. It colours its texts and separator from the primary text colour at a
 * given opacity and, when shown, switches hideObjs off and showObjs on through their CanvasGroup
 * alpha, either at once or with short fades.
 */
using UnityEngine;
using UnityEngine.UI;

public class InstructionPage : MonoBehaviour {

    public Text title;
    public Text subtitle;
    public Text body;
    public Image separator;
    public Button button;

    public GameObject[] hideObjs;
    public GameObject[] showObjs;

    /// <summary>
    /// InstructionPageIntro uses this flag so its entry animation plays only once per setup.
    /// </summary>
    public bool hasAnimated = false;

    public bool ignoreColorController = false;

    public virtual void setupPage() {
        preparePage(1f);
    }

    /// <summary>
    /// Title and body use the given alpha, the subtitle gets alpha*0.667 and the separator
    /// alpha*0.4; with alpha 0.5 that is 0.33 and 0.2.
    /// </summary>
    protected virtual void preparePage(float alpha) {
        if (!ignoreColorController) {
            Color c = Colors.alpha(ColorController.textPrimary(), alpha);
            if (title != null) {
                title.color = c;
            }
            if (subtitle != null) {
                subtitle.color = Colors.alpha(c, alpha * 0.667f);
            }
            if (body != null) {
                body.color = c;
            }
            if (separator != null) {
                separator.color = Colors.alpha(c, alpha * 0.4f);
            }
        }

        // Set button alpha
        button.GetComponent<CanvasGroup>().alpha = alpha;
    }
    
    public virtual void showPage(bool animated) {
        // Animated mode fades over 0.1s only the objects not already at the target alpha; objects
        // without a CanvasGroup are left alone in both modes.
        if (animated) {

            // Make changes
            if (hideObjs.Length > 0) {
                foreach (var obj in hideObjs) {
                    CanvasGroup group = obj.GetComponent<CanvasGroup>();
                    if (group != null && group.alpha > 0f) {
                        StartCoroutine(Anims.fadeOut(obj, 0.1f, 0f, Anims.Modes.EaseInOut));
                    }
                }
            }
            if (showObjs.Length > 0) {
                foreach (var obj in showObjs) {
                    CanvasGroup group = obj.GetComponent<CanvasGroup>();
                    if (group != null && group.alpha < 1f) {
                        StartCoroutine(Anims.fadeIn(obj, 0.1f, 0f, Anims.Modes.EaseInOut));
                    }
                }
            }

        } else {

            // Make changes
            if (hideObjs.Length > 0) {
                foreach (var obj in hideObjs) {
                    CanvasGroup group = obj.GetComponent<CanvasGroup>();
                    if (group != null) {
                        group.alpha = 0f;
                    }
                }
            }
            if (showObjs.Length > 0) {
                foreach (var obj in showObjs) {
                    CanvasGroup group = obj.GetComponent<CanvasGroup>();
                    if (group != null) {
                        group.alpha = 1f;
                    }
                }
            }

        }
    }
}
