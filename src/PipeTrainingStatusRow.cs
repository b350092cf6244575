/*
 * Shows one training step as a row with a done or not-done icon and labels, plus a ready state
 * that drives its button, colour and visibility.
 */
using UnityEngine;
using UnityEngine.UI;

public class PipeTrainingStatusRow : MonoBehaviour {
    public Text titleLabel, subtitleLabel;
    public GameObject imageNotDone, imageDone;
    public CanvasGroup canvasGroup;
    public GameObject parentReady;
    public GameObject parentNotReady;
    public Color colorReady, colorNotReady;
    public Image[] colorImages;
    public Button primaryButton;

    private bool isReady, isDone;

    /// <summary>
    /// Sets the labels, skipping any that are unassigned, and the icons, but unlike the
    /// single-argument overload it leaves isDone unchanged.
    /// </summary>
    public void setup(string title, string subtitle, bool done) {
        if (titleLabel != null) { titleLabel.text = title; }
        if (subtitleLabel != null) { subtitleLabel.text = subtitle; }

        if (done) {
            imageNotDone.Deactivate();
            imageDone.Activate();
        } else {
            imageNotDone.Activate();
            imageDone.Deactivate();
        }
    }

    public void setup(bool done) {
        isDone = done;
        if (done) {
            imageNotDone.Deactivate();
            imageDone.Activate();
        } else {
            imageNotDone.Activate();
            imageDone.Deactivate();
        }
    }

    public void setReady(bool ready, bool animated) {
        if (isReady != ready) {
            isReady = ready;
        }
        // The button follows ready directly, while the ready panel also needs the step to be not
        // done, so a done row keeps its not-ready panel yet still takes the ready colour.
        primaryButton.interactable = ready;

        // If not done, this can be switched ready state 
        if (isReady && !isDone) {
            parentReady.Activate();
            parentNotReady.Deactivate();
        } else {
            parentReady.Deactivate();
            parentNotReady.Activate();
        }
        setColor(isReady ? colorReady : colorNotReady);

        // Animated changes fade the whole row in or out over 0.3 s; otherwise alpha is set to 1 at
        // once, whatever the ready state.
        if (animated) {
            if (isReady) {
                StartCoroutine(Anims.fadeIn(this.gameObject, 0.3f));
            } else {
                StartCoroutine(Anims.fadeOut(this.gameObject, 0.3f));
            }
        } else {
            canvasGroup.alpha = 1;
        }
    }

    void setColor(Color color) {
        foreach (Image img in colorImages) {
            img.color = color;
        }
    }
}
