/*
 * Extends the shared game timer view with score effects: a multiplier callout, streak popups, a
 * flying time-added label and a marker for a broken streak. setScoreWithStreakBonus sets
 * currentScore at once, but the displayed score gains the points only when the streak popup is
 * removed. That removal spawns a delta that flies to the score and starts collection, which Update
 * then advances each frame. setBonus shows the Nx callout, spawnMultiplierEffect flies a marker
 * into it, and cashInBonus shrinks it away and sends its points to the score. Most animation
 * coroutines run on this component, and the callout's scale tweens run on bonusPanel so setBonus
 * can cancel them alone.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BubbleTimerView : GameTimerView
{
    [FoldoutGroup("Prefabs")]
    public GameObject streakBonusPrefab;

    [FoldoutGroup("Prefabs")]
    public GameObject streakBrokenPrefab;

    /// <summary>
    /// Scale and move settings shared by the streak popup and the broken-streak marker.
    /// </summary>
    [FoldoutGroup("Animation")]
    public float bonusScaleMax = 0.75f;
    [FoldoutGroup("Animation")]
    public float bonusScaleTime = 0.9f;
    [FoldoutGroup("Animation")]
    public Anims.Modes bonusScaleMode = Anims.Modes.Spring;

    [FoldoutGroup("Animation")]
    public float bonusMoveTime = 0.9f;
    [FoldoutGroup("Animation")]
    public Anims.Modes bonusMoveMode = Anims.Modes.EaseOut;
    [FoldoutGroup("Animation")]
    public Vector3 bonusMove = new Vector3(30, 100, 0);

    [FoldoutGroup("Animation")]
    public float minBonusTime = 0.2f;

    [FoldoutGroup("Bonuses")]
    public Color[] bonusTextColors;
    [FoldoutGroup("Bonuses")]
    public string[] bonusTextStrings;

    public UnityEngine.UI.Image clockPanelImage; 
    public UnityEngine.UI.Image scorePanelImage;

    public UnityEngine.UI.Image bonusLabel;
    public UnityEngine.UI.Image bonusPanel;
    public BonusCalloutView bonusCallout;

    public int bonusValue;

    public Transform streakRefTransform;

    public GameObject multiplierAddPrefab;
    public float multAnimTime = 0.5f;
    public float multAnimScaleMin = 0.1f;
    public float multAnimScaleMax = 1f;
    public float bonusCashInDelay = 0.5f;
    public int poolSizeMultiplier = 8;

    /// <summary>
    /// Multiplier from the last setBonus call, kept so flyBonusScore can pick its sound after the
    /// callout is reset.
    /// </summary>
    private int lastMultiplier = 0;

    /// <summary>
    /// Clears the inherited score state and hides the multiplier label.
    /// </summary>
    void Start()
    {
        this.stagesDone = 0;
        this.displayScore = 0f;
        this.currentScore = 0f;
        this.collectTarget = 0f;
        this.score.text = "0";

        this.bonusValue = 0;
        this.bonusLabel.gameObject.SetActive(false);
        this.bonusCallout.ValueText = "";
    }

    public override void warmup()
    {
        base.warmup();
        prefabPool.warmup(multiplierAddPrefab, poolSizeMultiplier);
        prefabPool.warmup(streakBonusPrefab, 10);
        prefabPool.warmup(streakBrokenPrefab, 1);
    }

    void Update()
    {
        if (this.collecting)
        {
            this.updateScoreCollection();
        }
    }

    public void reset()
    {
        setBonus(0, false);
        setStage(0, false);
    }

    /// <summary>
    /// Spaces successive effects at least minInfoEffectTime apart. If the minimum is 0.5 s and the
    /// last effect was 0.2 s ago, this one waits 0.3 s.
    /// </summary>
    protected override void spawnTimeEffect(string text)
    {
        DeviceMonitor.highFPS();

        float delay = spacedDelay(ref lastInfoEffectTime, GameTimerView.minInfoEffectTime);

        GameObject go = spawnScoreAdd();
        Transform transform = go.transform;
        Graphic got = setText(go, text);
        got.color = Colors.white(0.9f);

        Rect parRect = ((RectTransform)transform.parent).rect;
        Rect myRect = transform.screenRect(cameraUI);
        // The label starts clockAnimDist label-widths left of centre, at a height set by the
        // parent's height. It springs to the centre (mid), then exits to the mirrored point on the
        // right.
        Vector3 start = new Vector3(-clockAnimDist * myRect.width, parRect.height * clockAnimOffsetY + clockAnimOffsetYPos, 0);
        Vector3 mid = new Vector3(0, start.y, 0);
        Vector3 end = new Vector3(-start.x, start.y, 0);

        StartCoroutine(Anims.fadeIn(got, 0.25f, delay, Anims.Modes.EaseInOut, null));
        StartCoroutine(Anims.scale(transform, clockAnimScaleMin, clockAnimScaleMax, 0.25f, delay, Anims.Modes.EaseOut, null, null));
        StartCoroutine(Anims.localMove(transform, start, mid, GameTimerView.clockAnimTimeIn, delay, Anims.Modes.SpringTight, delegate
        {
            DeviceMonitor.highFPS();
            // Fade and shrink use the second half of the exit move. With clockAnimDelay 0.5 and
            // clockAnimTimeOut 0.6, the move runs from 0.5 to 1.1 s after arrival, and the fade
            // runs from 0.8 to 1.1 s.
            float fadeDelay = clockAnimDelay + clockAnimTimeOut * 0.5f;
            StartCoroutine(Anims.fadeOut(got, clockAnimTimeOut * 0.5f, fadeDelay, Anims.Modes.EaseIn, null));
            StartCoroutine(Anims.scale(transform, clockAnimScaleMax, clockAnimScaleMin, clockAnimTimeOut * 0.5f, fadeDelay, Anims.Modes.EaseIn, null, null));
            StartCoroutine(Anims.localMove(transform, mid, end, clockAnimTimeOut, clockAnimDelay, Anims.Modes.EaseIn, delegate
            {
                go.SetActive(false);
            }));
        }));
    }

    /// <summary>
    /// Values of 2 or more show the Nx label, and 0 or 1 hide it. Running tweens on bonusPanel are
    /// stopped first so an earlier grow or shrink cannot override this one.
    /// </summary>
    public void setBonus(int bonus, bool animated)
    {
        bonusValue = bonus;
        if (bonus > 1) lastMultiplier = bonus;
        this.bonusPanel.StopAllCoroutines();

        if (bonusValue > 1)
        {
            this.bonusLabel.gameObject.SetActive(true);
            this.bonusCallout.ValueText = bonusValue.ToString() + "x";
        }

        if (animated)
        {
            if (bonusValue > 1)
            {
                // Used as the duration of a one-second spring grow, not as a wait.
                float delay = 1f;
                this.bonusPanel.StartCoroutine(
                    Anims.scale(bonusCallout.transform, 0.01f, 1f, delay, 0f, Anims.Modes.Spring, null, null));
            } else
            {
                this.bonusLabel.gameObject.SetActive(false);
                this.bonusPanel.StartCoroutine(
                    Anims.scale(bonusCallout.transform, 1f, 0.01f, 0.3f, 0f, Anims.Modes.EaseIn, delegate {
                        // Once shrunk, the scale goes back to 1 and the text is cleared, so the
                        // next grow starts from a clean state.
                        this.bonusCallout.transform.localScale = Vector3.one;
                        this.bonusCallout.ValueText = "";
                    }, null));
            }
        } else
        {
            if (bonusValue < 2)
            {
                this.bonusLabel.gameObject.SetActive(false);
                this.bonusCallout.ValueText = "";
            }
        }
    }

    /// <summary>
    /// Non-positive amounts change nothing. The callout shrinks after bonusCashInDelay, and then
    /// the label fades out. The points start flying 0.5 s after the call, independently of the
    /// callout.
    /// </summary>
    public void cashInBonus(int points)
    {
        if (points <= 0)
        {
            return;
        }

        this.bonusPanel.StartCoroutine(
            Anims.scale(bonusCallout.transform, 1f, 0.01f, 0.5f, this.bonusCashInDelay, Anims.Modes.EaseIn, delegate
            {
                this.bonusCallout.ValueText = "";

                this.bonusPanel.StartCoroutine(Anims.fadeOut(this.bonusLabel, 0.3f, scoreAnimFloatDelay, Anims.Modes.EaseIn,
                    delegate ()
                    {
                        this.bonusLabel.gameObject.SetActive(false);
                        // Alpha is restored after the label is deactivated, so it is opaque the
                        // next time setBonus shows it.
                        this.bonusLabel.color = Colors.alpha(this.bonusLabel.color, 1.0f);
                    })
                );
            }, null)
        );

        StartCoroutine(flyBonusScore(points, 0.5f));
    }

    IEnumerator flyBonusScore(int points, float delay)
    {
        yield return new WaitForSeconds(delay);

        // The second argument is lastMultiplier / 2 - 1 in integer maths: 2x gives 0, 4x gives 1,
        // 6x gives 2, and 3x also gives 0.
        audioModel.Play(audioModel.scoreBonusToScore, lastMultiplier / 2 - 1);

        Color color = customScoreColors ? colorScoreAdd : Colors.green();
        spawnDeltaEffect("+" + Formatter.commaSep(points),
                                                color,
            this.bonusCallout.transform.position,
            GameTimerView.ScoreDeltaStyle.FloatThenFly);
    }

    /// <summary>
    /// The marker grows over the first half of multAnimTime and shrinks over the second, while it
    /// moves for the whole time from fromPos to the callout. With multAnimTime 0.5 it grows for
    /// 0.25 s and shrinks for 0.25 s, then it is deactivated on arrival.
    /// </summary>
    public void spawnMultiplierEffect(int bonus, float delay, Vector3 fromPos)
    {
        DeviceMonitor.highFPS();
        GameObject go = prefabPool.getInstance(multiplierAddPrefab);
        Transform transform = go.transform;
        transform.SetParent(fxParent, false);
        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;

        go.GetComponent<BonusCalloutView>().ValueText = bonus.ToString() + "x";
        Vector3 from = fromPos;
        Vector3 to = this.bonusCallout.transform.position;

        StartCoroutine(Anims.scale(transform, multAnimScaleMin, multAnimScaleMax, multAnimTime * 0.5f, delay, Anims.Modes.EaseOut, delegate
        {
            StartCoroutine(Anims.scale(transform, multAnimScaleMax, 0.01f, multAnimTime * 0.5f, 0f, Anims.Modes.EaseIn, null, null));
        }, null));

        StartCoroutine(Anims.move(transform, from, to, multAnimTime, delay, Anims.Modes.EaseInOut, delegate
        {
            go.SetActive(false);
        }));
    }

    /// <summary>
    /// rot 0 and rad 10 give an offset of (0, 10, 0), so the delta drifts 10 units straight up. The
    /// fade-out begins scoreAnimTime - scoreFadeTime after the fade-in ends.
    /// </summary>
    protected override void animateDeltaEffectStaticSpring(GameObject go, Graphic got, float delay, Vector3 fromPos)
    {
        float rad = 10;
        float rot = 0;

        Vector3 offset = new Vector3(Mathf.Sin(rot), Mathf.Cos(rot), 0) * rad;

        Vector3 start = fromPos;
        Vector3 end = start + offset;

        Anims.Modes moveMode = Anims.Modes.EaseOut;

        StartCoroutine(Anims.scale(go.transform, scoreScaleMin, scoreScaleMax, scoreScaleTime, delay, scoreScaleMode, null, null));
        StartCoroutine(Anims.move(go.transform, start, end, scoreAnimTime, delay, moveMode, null));

        StartCoroutine(Anims.fadeIn(got, scoreFadeTime, delay, Anims.Modes.EaseInOut,
            delegate
            {
                float fadeDelay = scoreAnimTime - scoreFadeTime;
                StartCoroutine(Anims.fadeOut(got, scoreFadeTime, fadeDelay, Anims.Modes.EaseIn, delegate
                {
                    go.SetActive(false);
                }));
            }));
    }

    public void showStreakBrokenFx(Vector3 startPos, float delay = 0)
    {
        GameObject go = prefabPool.getInstance(streakBrokenPrefab);

        Transform transform = go.transform;
        transform.SetParent(fxParent, false);
        transform.localScale = Vector3.one;
        transform.position = startPos;

        Vector3 offset;

        float x = 0.0f;
        x *= Mathf.Deg2Rad;
        // An angle of zero gives the unit up vector (0, 1, 0).
        offset = new Vector3(Mathf.Sin(x), Mathf.Cos(x), 0);

        // Both points lie below startPos. With bonusMove (30, 100), the marker moves from 30 units
        // below to 50 units below, so it sinks.
        Vector3 end = startPos + offset * -this.bonusMove.x;
        Vector3 mid = startPos + offset * -this.bonusMove.y * 0.5f;

        Action<Vector3, float> done = delegate (Vector3 pos, float scoreValue)
        {
            Extensions.Deactivate(go);
        };

        // form
        float formMax = 0.25f;
        float formTime = 0.15f;

        // actual score time
        float scoreTime = 0.6f;
        float scoreFadeTime = 0.4f;
        float formTimeOverlap = 0f;

        var bonusView = go.GetComponent<BackgammonStreakView>();
        bonusView.appear(
            delay, formMax, formTimeOverlap,
            this.bonusScaleMax, this.bonusScaleTime, this.bonusScaleMode);

        StartCoroutine(Anims.move(transform, end, mid, this.bonusMoveTime, delay, this.bonusMoveMode, null));

        // Removal is scheduled 1.5 s (0.6 × 2.5) after the delay, and the removal callback only
        // deactivates the object.
        bonusView.scheduleRemove(
            delay + scoreTime * 2.5f,
            this.bonusScaleMax, scoreFadeTime, formTime,
            done);
    }

    public float setScoreWithStreakBonus(float newScore, Vector3 startPos, int streak)
    {
        // An unchanged score spawns nothing and returns 0.
        if (Mathf.Abs(this.currentScore - newScore) < Mathf.Epsilon)
        {
            return 0;
        }

        // For example, going from 1200 to 1500 shows a delta of 300 in the popup. The done
        // callback adds that value to the displayed score only when the popup is removed.
        float delta = newScore - this.currentScore;

        float delay = BubbleCubeGameController.instance.processComboDelay;

        BackgammonStreakView bonusView = null;

        Action<Vector3, float> done = delegate (Vector3 pos, float scoreValue)
        {
            spawnScoreDeltaEffect(scoreValue, pos, GameTimerView.ScoreDeltaStyle.FlyToScore);
            this.startCollecting(scoreValue);
        };

        // bonusView is still null here, so a new pooled popup is always spawned.
        bonusView = spawnOrUpdateStreakEffect(delay, delta, startPos, streak, done, bonusView);

        this.currentScore = newScore;
        return delay;
    }

    BackgammonStreakView spawnOrUpdateStreakEffect(float delay, float delta, Vector3 startPos, int streak, Action<Vector3, float> onDone, BackgammonStreakView bonusView = null)
    {
        bool isViewUpdate = false;

        if (bonusView == null)
        {
            GameObject streakBonus = prefabPool.getInstance(streakBonusPrefab);
            bonusView = streakBonus.GetComponent<BackgammonStreakView>();
            bonusView.customize(Colors.white(), 1);
        } else
        {
            isViewUpdate = true;
        }

        // The streak is clamped to the last entry. With three strings, a streak of 7 uses index 2.
        int index = Mathf.Min(streak, bonusTextStrings.Length - 1);
        int colorIndex = Mathf.Min(streak, bonusTextColors.Length - 1);

        Color color = bonusTextColors[colorIndex];
        Color light = Colors.lighter(color, 2);
        string text = bonusTextStrings[index];

        bonusView.show(delta, text, "STREAK", color, light);
        animateEffect(bonusView, bonusView.gameObject, isViewUpdate, delay, startPos, onDone);

        return bonusView;
    }

    private void animateEffect(BackgammonStreakView bonusView, GameObject go, bool isViewUpdate, float delay, Vector3 startPos, Action<Vector3, float> onDone)
    {
        Transform transform = go.transform;
        transform.SetParent(fxParent, false);
        transform.localScale = Vector3.one;

        Vector3 offset;

        float x = 0.0f;
        x *= Mathf.Deg2Rad;
        offset = new Vector3(Mathf.Sin(x), Mathf.Cos(x), 0);

        // Along the up vector: with bonusMove (30, 100), the popup rises from 30 to 100 units
        // above startPos.
        Vector3 start = startPos + offset * this.bonusMove.x;
        Vector3 end = startPos + offset * this.bonusMove.y;

        // form
        float formMax = 0.25f;
        float formTime = 0.15f;

        // actual score time
        float scoreTime = 0.6f;
        float scoreFadeTime = 0.4f;
        float formTimeOverlap = 0f;

        // Cancels the popup's earlier appear and removal coroutines before new ones are scheduled,
        // so an updated popup is removed only once, on the new schedule.
        bonusView.StopAllCoroutines();

        DeviceMonitor.highFPS();

        if (!isViewUpdate)
        {
            bonusView.appear(
                delay, formMax, formTimeOverlap,
                this.bonusScaleMax, this.bonusScaleTime, this.bonusScaleMode);
        } else {
            // A popup that already exists re-forms with a 0.5 s overlap and stays where it is
            // instead of moving again.
            formTimeOverlap = 0.5f;
            bonusView.reappear(
                delay, formTimeOverlap,
                this.bonusScaleMax, this.bonusScaleTime, this.bonusScaleMode);
        }

        if (!isViewUpdate)
        {
            StartCoroutine(Anims.move(transform, start, end, this.bonusMoveTime, delay, this.bonusMoveMode, null));
        }

        bonusView.scheduleRemove(
            delay + scoreTime * 2.5f,
            this.bonusScaleMax, scoreFadeTime, formTime,
            onDone);
    }
}
