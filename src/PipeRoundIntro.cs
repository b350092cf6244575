/*
 * Plays the animated intro card shown before each round. show hides every part, fills in the
 * labels for the round and runs showAnimated. That coroutine fades and springs in the window,
 * round text, time, speed, spill and score rows and the tip in a timed sequence, then wipes the
 * title overlay away. Without waitForInput it waits until GameSession reports the app in the
 * foreground and calls hide(true), whose background fade ends by calling the delegate's beginRound
 * and deactivating this object. setup must supply the delegate and audio model that these steps
 * call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PipeRoundIntro : MonoBehaviour
{
    private IPipeRoundIntroDelegate gameDelegate;
    public PipeAudioModel audioModel;

    public Image[] foregroundImages;
    public Graphic[] backgroundImages;

    public GameObject background;
    public GameObject window;

    public GameObject titleParent;
    public Image titleGlow;
    public Image titleOverlay;

    public Text roundLabel;
    public Text roundValue;

    public Text roundNumber;
    public GameObject speedParent;
    public Text speedLabel;
    public Text speedValue;
    public GameObject[] speedIconParents;

    public GameObject scoreParent;
    public Text scoreLabel;
    public Text scoreValue;
    public GameObject[] scoreIconParents;

    public GameObject spillParent;
    public Text spillLabel;
    public Text spillValue;
    public GameObject[] spillIconParents;

    public GameObject timeParent;
    public Text timeLabel;
    public Text timeValue;

    public Text tipLabel;

    public GameObject inputParent;
    public bool waitForInput = true;

    private int whichRoundParent;
    /// <summary>
    /// Set by showBackground so the next showAnimated shows the background at once instead of
    /// fading it in; the flag is cleared as it is used.
    /// </summary>
    private bool backgroundActive = false;

    protected float springSpeed = 0.8f;
    protected float animSpeed = 0.25f;
    protected float postRoundDelay = 0.25f;

    protected void hideComponents()
    {
        Tools.Hide(window);
        Tools.Hide(titleParent);
        // Overlay starts fully filled so the title wipe in showAnimated begins covered.
        titleOverlay.fillAmount = 1;

        Tools.Hide(roundLabel);
        Tools.Hide(roundValue);

        Tools.Hide(speedParent);
        Tools.Hide(scoreParent);
        Tools.Hide(spillParent);
        Tools.Hide(timeParent);

        Tools.Hide(tipLabel);

        Tools.Hide(inputParent);
    }

    protected IEnumerator showAnimated()
    {
        if (backgroundActive == true)
        {
            backgroundActive = false;

            var group = background.GetComponent<CanvasGroup>();

            // With no CanvasGroup the background is left as it is.
            if (group != null)
                group.alpha = 1;
        }
        else StartCoroutine(Anims.fadeIn(background, animSpeed));

        audioModel.Play(audioModel.roundIntroShow, animSpeed);

        StartCoroutine(Anims.fadeIn(window, animSpeed, animSpeed));
        StartCoroutine(Anims.scale(window.transform, 0.3f, 1f, springSpeed, 0f, Anims.Modes.SpringTight));

        StartCoroutine(Anims.fadeIn(roundLabel, animSpeed));
        StartCoroutine(Anims.fadeIn(roundValue, animSpeed));

        // At the defaults the rows start after 0.25 + 0.25 + 0.5 = 1 second, then speed, spill and
        // score appear 0.8 * 0.85 = 0.68 seconds apart.
        yield return new WaitForSeconds(animSpeed);

        StartCoroutine(Anims.fadeIn(timeParent, animSpeed));

        yield return new WaitForSeconds(animSpeed * 1f);

        float delay = 0.5f;
        yield return new WaitForSeconds(delay);

        float animSpeedScale = 0.8f;
        var animScaleMode = Anims.Modes.Spring;

        audioModel.Play(audioModel.roundIntroLine, 0);

        StartCoroutine(Anims.fadeIn(speedParent, animSpeed));
        StartCoroutine(Anims.scale(speedParent.transform, 0f, 1f, animSpeedScale, 0f, animScaleMode));

        yield return new WaitForSeconds(animSpeedScale * 0.85f);

        audioModel.Play(audioModel.roundIntroLine, 1);

        StartCoroutine(Anims.fadeIn(spillParent, animSpeed));
        StartCoroutine(Anims.scale(spillParent.transform, 0f, 1f, animSpeedScale, 0f, animScaleMode));

        yield return new WaitForSeconds(animSpeedScale * 0.85f);

        audioModel.Play(audioModel.roundIntroLine, 1);

        StartCoroutine(Anims.fadeIn(scoreParent, animSpeed));
        StartCoroutine(Anims.scale(scoreParent.transform, 0f, 1f, animSpeedScale, 0f, animScaleMode));

        yield return new WaitForSeconds(animSpeedScale * 0.85f);

        audioModel.Play(audioModel.roundIntroLine, 2);

        if (tipLabel != null)
        {
            StartCoroutine(Anims.fadeIn(tipLabel, animSpeed));
        }

        titleOverlay.fillAmount = 1; // hide

        if (waitForInput == true)
        {
            StartCoroutine(Anims.fadeIn(inputParent, 0.3f));
        }

        StartCoroutine(Anims.fadeIn(titleParent, animSpeed * 2f));

        yield return new WaitForSeconds(animSpeed * 1.5f);

        float titleSpeed = 0.7f;
        // Drains the overlay at 0.7 per second from 1, so the wipe takes about 1.43 seconds of
        // frames.
        do
        {
            titleOverlay.fillAmount -= titleSpeed * Time.deltaTime;
            titleOverlay.fillAmount = Mathf.Clamp01(titleOverlay.fillAmount);

            yield return null;

        } while (titleOverlay.fillAmount > 0);
        
        // With waitForInput set, the coroutine ends here and nothing in it calls hide.
        if (waitForInput == false)
        {
            yield return new WaitForSeconds(postRoundDelay);

            while (GameSession.appInForeground == false)
            {
                yield return null;
            }

            //round start here.. vvv
            hide(true);
        }
    }

    private void setupLabels(int round, int roundMax, float speed, int score, float time)
    {
        // Rounds are zero-based, so round 2 of 5 shows "3 OF 5".
        roundNumber.text = Formatter.commaSep(round + 1);
        roundValue.text = roundNumber.text + " OF " + Formatter.commaSep(roundMax);

        setTip(string.Empty);

        whichRoundParent = round;

        switch (round)
        {
            case 0:
                speedValue.text = "Normal";
                scoreValue.text = "Normal";
                spillValue.text = "Safe";
                break;
            case 1:
                speedValue.text = "Faster";
                scoreValue.text = "Double";
                spillValue.text = "Danger";
                break;
            case 2:
            // Every round from 2 on uses the third tier, and whichRoundParent is clamped to 2 so
            // one icon set still matches.
            default:
                speedValue.text = "Fastest";
                scoreValue.text = "Triple";
                spillValue.text = "Danger";
                whichRoundParent = 2;
                break;
        }

        // Loops over speedIconParents and indexes the spill and score arrays at the same index, so
        // those need at least as many entries.
        for (int i = 0; i < speedIconParents.Length; ++i)
        {
            if (i == whichRoundParent)
            {
                speedIconParents[i].gameObject.Activate();
                spillIconParents[i].gameObject.Activate();
                scoreIconParents[i].gameObject.Activate();
            }
            else
            {
                speedIconParents[i].gameObject.Deactivate();
                spillIconParents[i].gameObject.Deactivate();
                scoreIconParents[i].gameObject.Deactivate();
            }
        }

        // Splits time into whole minutes and leftover seconds, padding seconds under 10: 125.7
        // shows "2:05", 42 shows ":42" and 9 shows ":09".
        var mins = Mathf.FloorToInt(time / 60f);
        var secs = time - (mins * 60f);

        if (mins > 0f)
        {
            if (secs >= 10f)
            {
                timeValue.text = mins.ToString() + ":" + ((int)secs).ToString();
            }
            else
            {
                timeValue.text = mins.ToString() + ":0" + ((int)secs).ToString();
            }
        }
        else
        {
            if (secs >= 10f)
            {
                timeValue.text = ":" + ((int)secs).ToString();
            }
            else
            {
                timeValue.text = ":0" + ((int)secs).ToString();
            }
        }
    }

    public void setColor(Color colorFG, Color colorBG)
    {
        foreach (var i in foregroundImages)
        {
            i.color = colorFG;
        }

        foreach (var i in backgroundImages)
        {
            i.color = colorBG;
        }

        float colH, colS, colV;
        // Only the foreground hue is used, so each label takes that hue through the hue extension.
        Color.RGBToHSV(colorFG, out colH, out colS, out colV);

        roundLabel.color = roundLabel.color.hue(colH);
        roundValue.color = roundValue.color.hue(colH);

        speedLabel.color = speedLabel.color.hue(colH);
        spillLabel.color = spillLabel.color.hue(colH);
        scoreLabel.color = scoreLabel.color.hue(colH);
        timeLabel.color = timeLabel.color.hue(colH);
    }

    //**********
    // INTERFACE
    //**********
    public void setup(IPipeRoundIntroDelegate del, PipeAudioModel newAudioModel)
    {
        gameDelegate = del;
        audioModel = newAudioModel;
    }

    public void showBackground()
    {
        hideComponents();
        // Only sets the flag; the background itself is shown when show runs next.
        backgroundActive = true;
    }

    public void show(int round, int roundMax, float speed, int score, float time)
    {
        hideComponents();
        setupLabels(round, roundMax, speed, score, time);
        StartCoroutine(showAnimated());
    }

    public void setTip(string text)
    {
        if (tipLabel == null)
            return;

        tipLabel.text = text;
    }

    public void hide(bool animated)
    {
        // Only the animated path calls beginRound; the instant path just deactivates this object.
        if (animated == true)
        {
            audioModel.Play(audioModel.roundIntroHide);
            StartCoroutine(Anims.fadeOut(window, animSpeed));
            StartCoroutine(Anims.fadeOut(background, animSpeed, 0f, Anims.Modes.EaseOut, () => { gameDelegate.beginRound(); this.gameObject.Deactivate(); }));
        }
        else
        {
            this.gameObject.Deactivate();
        }
    }
}
