/*
 * Shows an end-of-round panel that slides and scales in, then swaps the round's title for its
 * bonus group. show() resets the score and hit count, calls Hide on the window, picks the groups
 * for the round and starts the entry coroutine. addHit and addMiss add to the totals and refresh
 * the labels. hitValue is re-pointed during setup, so the labels depend on show having run. The
 * panel's final position is kept for getBonusPosition.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PipeRoundOutro : MonoBehaviour
{
    public Image[] backgroundImages;
    public Image[] titleImages;

    public GameObject[] titleParents;
    public GameObject[] pipeBonusParents;
    public GameObject background;
    public GameObject window;

    private int activeBonus = 0;

    public Text scoreLabel;
    public Text scoreValue;
    public Text hitValue;
    public Text perfectBonusLabel;

    protected float springSpeed = 0.8f;
    protected float animSpeed = 0.2f;
    protected float postRoundDelay = 2f;

    public Vector2 endScale = Vector2.one;
    public Vector2 endMove = Vector2.zero;
    public float endScaleTime = 1f;
    public float endMoveTime = 0.6f;

    private float pipeScaleTime = 0.6f;
    private Anims.Modes pipeScaleMode = Anims.Modes.Spring;
    private Vector3 lastBonusPos;

    protected void hideComponents()
    {
        window.Hide();
    }

    protected System.Collections.IEnumerator showAnimated(Vector3 startPos, Vector3 dir)
    {
        var t = window.transform;
        var delay = 0.3f;

        StartCoroutine(window.fadeIn(0.2f, 0.0f, Anims.Modes.EaseInOut));

        t.position = startPos;

        // endMove.x is the distance along dir where the slide starts and endMove.y where it ends.
        // For example, endMove (0, 2) with dir up slides the window from startPos to two units
        // above it.
        Vector3 appearPos = t.position + (dir * endMove.x);
        Vector3 endPos = t.position + (dir * endMove.y);

        lastBonusPos = endPos;

        StartCoroutine(Anims.scale(t, endScale.x, endScale.y, endScaleTime, 0, pipeScaleMode));
        StartCoroutine(Anims.move(t, appearPos, endPos, endMoveTime, 0, Anims.Modes.EaseOut));

        // With the defaults this waits 0.15 + 0.8 = 0.95 s before the title is swapped for the
        // bonus group.
        yield return new WaitForSeconds((delay * 0.5f) + springSpeed);

        titleParents[activeBonus].Deactivate();
        StartCoroutine(pipeBonusParents[activeBonus].fadeIn(0.3f, 0.0f, Anims.Modes.EaseInOut));
        StartCoroutine(Anims.scale(pipeBonusParents[activeBonus].transform, 0.0f, 1f, pipeScaleTime, 0, pipeScaleMode));
    }

    private void setupLabels(int round)
    {
        activeBonus = round;

        foreach (GameObject gameObject in titleParents)
        {
            gameObject.Deactivate();
        }

        foreach (GameObject gameObject in pipeBonusParents)
        {
            gameObject.Deactivate();
        }

        // Rounds past the end reuse the last entry; with 3 title images, round 5 gives index 2.
        // The same index is used for titleParents and pipeBonusParents.
        activeBonus = (round < titleImages.Length) ? (round) : (titleImages.Length - 1);

        titleParents[activeBonus].Activate();
        pipeBonusParents[activeBonus].Activate();

        // The hit count is shown inside the active bonus group, and setScoreText below needs this
        // reference.
        hitValue = pipeBonusParents[activeBonus].GetComponentInChildren<Text>();

        pipeBonusParents[activeBonus].Hide();
        perfectBonusLabel.Hide();

        setScoreText();
    }


    public void setColor(Color colorBG)
    {
        foreach (Image image in backgroundImages)
        {
            image.color = colorBG;
        }
    }

    public void show(Vector3 startPos, int round, Vector3 dir)
    {
        score = 0;
        hits = 0;

        hideComponents();
        setupLabels(round);
        StartCoroutine(showAnimated(startPos, dir));
    }

    public void hide(bool animated = true)
    {
        if (animated)
        {
            // The object is deactivated only once the fade's callback runs.
            StartCoroutine(window.fadeOut(animSpeed, 0.0f, Anims.Modes.EaseOut, () => { gameObject.Deactivate(); }));
        }
        else
        {
            gameObject.Deactivate();
        }
    }

    public void hideScore()
    {
        scoreValue.text = string.Empty;
    }

    private float score = 0f;
    private int hits = 0;

    public void addMiss(int count, float scoreDelta)
    {
        // Misses change only the score, and count does not affect the hit total.
        score += scoreDelta;

        setScoreText();
    }

    public void addHit(int count, float scoreDelta)
    {
        score += scoreDelta;
        hits += count;

        setScoreText();
    }

    private void setScoreText()
    {
        // A zero score shows empty text rather than "0", while hits are always written.
        if (Mathf.Abs(score) < Mathf.Epsilon)
        {
            scoreValue.text = string.Empty;
        }
        else
        {
            scoreValue.text = Formatter.commaSep(score, 0);
        }

        hitValue.text = Formatter.commaSep(hits);
    }

    public Vector3 getBonusPosition()
    {
        return lastBonusPos;
    }
}
