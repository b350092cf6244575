/*
 * Plays the opening card of a training round in a timed sequence. The background, window, round
 * number and that round's goal row appear first, then a title whose overlay is wiped away.
 * showBackground can bring the background up early, in which case show skips its fade. hide fades
 * everything out and tells the delegate to begin the round, but only on the animated path, so
 * setup must supply the delegate and audio model before hide(true) runs.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PipeTrainingIntro : MonoBehaviour {
    private IPipeRoundIntroDelegate gameDelegate;

    // Components
    public PipeAudioModel audioModel;
    public Text[] foregroundText;
    public Graphic[] backgroundText;
    public Image[] foregroundImages;
    public Image[] backgroundImages;

    // UI Elements
    public GameObject background;
    public GameObject window;
    public GameObject titleParent;
    public Image titleGlow, titleOverlay;
    public Text roundNumber;
    public GameObject inputParent;
    public GameObject[] goalRowParents;

    // State
    private int whichRoundParent;
    /// <summary>
    /// Set by showBackground so the next showAnimated leaves the background as it is instead of
    /// fading it in; cleared once used.
    /// </summary>
    private bool backgroundActive = false;

    //--------------------------------------------------------------------------------------
	protected float springSpeed = 0.8f;
	protected float animSpeed = 0.25f;
    protected float postRoundDelay = 0.25f;

    protected void hideComponents() {
        window.Hide();
        titleParent.Hide();
        // The overlay starts fully filled so the title stays covered until the wipe at the end of
        // showAnimated.
        titleOverlay.fillAmount = 1;
        roundNumber.Hide();

        inputParent.Hide();
    }

	protected IEnumerator showAnimated() {
        // Show bg if show() was called directly
        if (backgroundActive) {
            backgroundActive = false;

            // Special case - make sure canvas group alpha = 1
            CanvasGroup group = background.GetComponent<CanvasGroup>();
            if (group != null) {
                group.alpha = 1;
            }
        }
        else {
            StartCoroutine(Anims.fadeIn(background, animSpeed, 0f, Anims.Modes.EaseInOut));
        }

        audioModel.Play (audioModel.roundIntroShow, animSpeed);
        StartCoroutine(Anims.fadeIn(window, animSpeed, animSpeed, Anims.Modes.EaseInOut));
        StartCoroutine(Anims.scale (window.transform, 0.3f, 1, springSpeed, 0, Anims.Modes.SpringTight));
        StartCoroutine(Anims.fadeIn(roundNumber, animSpeed, 0f, Anims.Modes.EaseInOut));

        // With animSpeed 0.25, the goal row starts at 0.75 s, the title at 1.75 s and the input at
        // 2.125 s, then the wipe runs.
        yield return new WaitForSeconds(animSpeed);

        float delay = 0.5f;
        yield return new WaitForSeconds(delay);
        audioModel.Play (audioModel.roundIntroLine, 0);
        StartCoroutine(Anims.fadeIn(goalRowParents[whichRoundParent], animSpeed * 2, 0f, Anims.Modes.EaseInOut));


        yield return new WaitForSeconds(animSpeed * 4);
        audioModel.Play(audioModel.roundIntroLine, 1);
        titleOverlay.fillAmount = 1;
        StartCoroutine(Anims.fadeIn(titleParent, animSpeed * 2, 0f, Anims.Modes.EaseInOut));

        yield return new WaitForSeconds(animSpeed * 1.5f);
        StartCoroutine(Anims.fadeIn(inputParent, animSpeed, 0f, Anims.Modes.EaseInOut));

        // Transition
        float titleSpeed = 0.7f;
        // Drains the overlay at 0.7 per second, about 1.43 s from full to empty; Clamp01 stops it
        // at exactly 0 so the loop ends.
        while (titleOverlay.fillAmount > 0) {
            titleOverlay.fillAmount = Mathf.Clamp01(titleOverlay.fillAmount - (titleSpeed * Time.deltaTime));
            yield return null;
        }
    }

    private void setupLabels(int round) {
        // Make display round #s start at 1
        roundNumber.text = Formatter.commaSep(round + 1);

        // round indexes goalRowParents directly, so it must be below that array's length or
        // showAnimated will index past the end.
        whichRoundParent = round;
        for (int i=0; i<goalRowParents.Length; i++) {
            // Every row is hidden first so the selected one starts from nothing when showAnimated
            // fades it in; the other rows are also deactivated.
            goalRowParents [i].Hide();
            if (i == whichRoundParent) {
                goalRowParents [i].Activate ();
            } else {
                goalRowParents [i].Deactivate ();
            }
        }
    }

    public void setColor(Color colorFG, Color colorBG) {
        foreach (Text t in foregroundText) { t.color = colorFG; }
        foreach (Graphic g in backgroundText) { g.color = colorBG; }
        foreach (Image i in foregroundImages) { i.color = colorFG; }
        foreach (Image i in backgroundImages) { i.color = colorBG; }

        // Tint round #
        float h, s, v;
        // Only the hue of colorFG is passed on, together with the round number's current colour.
        Color.RGBToHSV(colorFG, out h, out s, out v);
        roundNumber.color = Colors.hue(roundNumber.color, h);
    }

    //--------------------------------------------------------------------------------------
    public void setup(IPipeRoundIntroDelegate del, PipeAudioModel newAudioModel) {
        gameDelegate = del;
        audioModel = newAudioModel;
    }

    public void showBackground() {
        hideComponents();
        backgroundActive = true;
    }

    /// <summary>
    /// Resets the components and picks the goal row before the coroutine starts, since showAnimated
    /// reads whichRoundParent.
    /// </summary>
    public void show(int round) {
        hideComponents();
        setupLabels(round);
        StartCoroutine(showAnimated());
    }

    public void hide(bool animated) {
        if (animated) {
            audioModel.Play (audioModel.roundIntroHide, 0);
            StartCoroutine(Anims.fadeOut(window, animSpeed));
            StartCoroutine(Anims.fadeOut(inputParent, animSpeed));
            // beginRound fires only after the background fade completes; the non-animated branch
            // deactivates without calling it.
            StartCoroutine(Anims.fadeOut(background, animSpeed, 0f, Anims.Modes.EaseOut, () => {
                gameDelegate.beginRound();
                gameObject.Deactivate();
            }));
        }
        else
        {
            gameObject.Deactivate();
        }
    }
}
