/*
 * Shows floating score pop-ups over the game timer for gap shots, chain and combo bonuses and
 * broken chains. Each SetScoreWith method records the new score at once. It then reserves a
 * display slot from getBonusDelayTime, so pop-ups land at least minBonusTime apart. It also hands
 * the pop-up a callback that, on removal, spawns the flying score delta and starts collecting it.
 * Chain and combo pop-ups are kept in fields while on screen, so further bonuses update the same
 * view instead of spawning another.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

public class MarbleTimerView : GameTimerView
{
    [Title("Scoring Bonuses")]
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
    /// <summary>
    /// In animateEffect, x is the start offset and y the end offset along the move direction. The
    /// broken-chain effect uses only y, downward.
    /// </summary>
    [FoldoutGroup("Animation")]
    public Vector3 bonusMove = new Vector3(30f, 100.0f, 0.0f);

    /// <summary>
    /// The time at which the next pop-up slot opens. getBonusDelayTime moves it forward by
    /// minBonusTime for each request.
    /// </summary>
    float nextBonusTime = 0.0f;

    /// <summary>
    /// The views currently on screen. Their onDone callbacks set these back to null, so the next
    /// bonus spawns a new view.
    /// </summary>
    BackgammonStreakView comboBonusView;
    BackgammonStreakView streakBonusView;

    [FoldoutGroup("Prefabs")]
    public GameObject bonusPrefabText;
    [FoldoutGroup("Prefabs")]
    public GameObject chainBrokenPrefab;

    [FoldoutGroup("Bonuses")]
    public Color[] comboTextColors;
    [FoldoutGroup("Bonuses")]
    public string[] comboTextStrings;

    [FoldoutGroup("Animation")]
    public float minBonusTime = 1f;
    
    float getBonusDelayTime()
    {
        float delay = 0f;
        float timeNow = Time.timeSinceLevelLoad;
        // With minBonusTime 1 and an idle timer, a request at 10.0 gets delay 0 and pushes the
        // slot to 11. A request at 10.2 then waits 0.8 and pushes it to 12, and one at 10.3 waits
        // 1.7.
        if (nextBonusTime < timeNow)
        {
            delay = 0f;
            nextBonusTime = timeNow + minBonusTime;
        }
        else
        {
            delay = nextBonusTime - timeNow;
            nextBonusTime += minBonusTime;
        }
        return delay;
    }

    public void SpawnStreakBokenEffect(Vector3 startPos)
    {
        GameObject bonus = prefabPool.getInstance(chainBrokenPrefab);
        bonus.transform.position = startPos;

        Vector3 pos1 = startPos;
        Vector3 pos2 = startPos + Vector3.down * bonusMove.y;
        float imageOutDur = 0.2f;

        // The effect drops bonusMove.y units below its spawn point while its scale animation runs.
        // The instance is deactivated when that scale animation completes.
        StartCoroutine(Anims.move(bonus.transform, pos1, pos2, this.bonusMoveTime, 0f, this.bonusMoveMode));
        StartCoroutine(Anims.scale(bonus.transform, this.bonusScaleMax, 0f, imageOutDur, 1.5f, Anims.Modes.EaseIn, () =>
        {
            bonus.Deactivate();
        }));
    }

    public float SetScoreWithGapShot(float newScore, Vector3 startPos)
    {
        // An unchanged score returns 0 before getBonusDelayTime is called, so no pop-up is shown
        // and no slot is used.
        if (Mathf.Abs(this.currentScore - newScore) < Mathf.Epsilon)
            return 0f;

        // The delta must be taken before currentScore is overwritten below. The amount is passed
        // on only later, when the pop-up's removal calls onDone.
        float delta = newScore - this.currentScore;
        float delay = getBonusDelayTime();

        System.Action<Vector3, float> onDone = (pos, scoreValue) =>
        {

            spawnScoreDeltaEffect(scoreValue, pos, ScoreDeltaStyle.FlyToScore);
            startCollecting(scoreValue);
        };

        SpawnGapBonusEffect(delay, delta, startPos, onDone);

        this.currentScore = newScore;
        return delay;
    }

    public float SetScoreWithStreakBonus(float newScore, Vector3 startPos, int streak)
    {
        if (Mathf.Abs(this.currentScore - newScore) < Mathf.Epsilon)
            return 0f;

        float delta = newScore - this.currentScore;
        float delay = getBonusDelayTime();

        System.Action<Vector3, float> onDone = (pos, scoreValue) =>
                        {
                spawnScoreDeltaEffect(scoreValue, pos, ScoreDeltaStyle.FlyToScore);
                this.startCollecting(scoreValue);
                this.streakBonusView = null;
            };

        // Passing the current view makes a chain bonus that arrives while the last one is still
        // showing update it instead of stacking a second pop-up.
        this.streakBonusView = this.SpawnOrUpdateStreakEffect(delay, delta, startPos, streak, false, onDone, this.streakBonusView);
        this.currentScore = newScore;
        return delay;
    }

    public float SetScoreWithComboBonus(float newScore, Vector3 startPos, int streak, bool moveDown = false)
    {
        // score update?
        if (Mathf.Abs(this.currentScore - newScore) < Mathf.Epsilon)
            return 0f;

        float delta = newScore - this.currentScore;

        float delay = getBonusDelayTime();

        // The caller's startPos is replaced, so combo pop-ups always start at the fxParent
        // position.
        startPos = fxParent.transform.position;

        System.Action<Vector3, float> onDone = (pos, scoreValue) =>
        {
            spawnScoreDeltaEffect(scoreValue, pos, ScoreDeltaStyle.FlyToScore);
            this.startCollecting(scoreValue);
            this.comboBonusView = null;
        };

        this.comboBonusView = this.SpawnOrUpdateComboEffect(delay, delta, startPos, streak, moveDown, onDone, this.comboBonusView);
        this.currentScore = newScore;
        return delay;
    }


    void SpawnGapBonusEffect(float delay, float delta, Vector3 startPos, System.Action<Vector3, float> onDone)
    {
        GameObject go = prefabPool.getInstance(this.bonusPrefabText);
        BackgammonStreakView bonusView = go.GetComponent<BackgammonStreakView>();

        bonusView.customize(Colors.white(), 1f);

        // This reads entry 24, so comboTextColors needs at least 25 colors or this line throws.
        var bgTextColor = this.comboTextColors[24];
        var borderColor = Colors.lighter(bgTextColor, 2);

        go.transform.position = startPos;

        // Gap pop-ups are never reused. Each one stays at startPos without moving, and its removal
        // is scheduled 1.5 seconds (0.6 × 2.5) after its delay.
        bonusView.show(delta, "GAP SHOT", "BONUS", bgTextColor, borderColor, false);

        float imageInDur = 0.25f;
        float imageInDelay = 0.15f;
        float imageDelay = 0.6f;
        float imageOutDur = 0.4f;
        float soundDelay = 0f;

        bonusView.StopAllCoroutines();
        DeviceMonitor.highFPS();
        bonusView.appear(delay, imageInDur, soundDelay, this.bonusScaleMax, this.bonusScaleTime, this.bonusScaleMode);
        bonusView.scheduleRemove(delay + imageDelay * 2.5f, this.bonusScaleMax, imageOutDur, imageInDelay, onDone);
    }

    BackgammonStreakView SpawnOrUpdateComboEffect(float delay, float delta, Vector3 startPos, int streak, bool moveDown, System.Action<Vector3, float> onDone, BackgammonStreakView bonusView = null)
    {
        bool isViewUpdate = false;
        if (bonusView == null)
        {
            GameObject go = prefabPool.getInstance(this.bonusPrefabText);
            bonusView = go.GetComponent<BackgammonStreakView>();

            bonusView.customize(Colors.white(), 1f);
        }
        else
        {
            isViewUpdate = true;
        }

        // Streaks past the end of a table reuse its last entry: with ten strings, streak 14 picks
        // index 9. Strings and colors are clamped separately, so the two tables may differ in
        // length.
        var comboClamped = Mathf.Min(streak, this.comboTextStrings.Length - 1);

        var colorsClamped = Mathf.Min(streak, this.comboTextColors.Length - 1);

        var bgTextColor = this.comboTextColors[colorsClamped];
        var borderColor = Colors.lighter(bgTextColor, 2);

        var comboTextString = this.comboTextStrings[comboClamped];

        bonusView.show(delta, comboTextString, "COMBO", bgTextColor, borderColor, isViewUpdate);

        animateEffect(bonusView, bonusView.gameObject, isViewUpdate, delay, startPos, moveDown, onDone);

        return bonusView;
    }

    BackgammonStreakView SpawnOrUpdateStreakEffect(float delay, float delta, Vector3 startPos, int streak, bool moveDown, System.Action<Vector3, float> onDone, BackgammonStreakView bonusView)
    {
        bool isViewUpdate = false;
        if (bonusView == null)
        {
            GameObject go = prefabPool.getInstance(this.bonusPrefabText);
            bonusView = go.GetComponent<BackgammonStreakView>();

            bonusView.customize(Colors.white(), 1f);
        }
        else
        {
            isViewUpdate = true;
        }

        // This reads entry 8, so comboTextColors needs at least nine colors.
        var bgTextColor = this.comboTextColors[8];
        var borderColor = Colors.lighter(bgTextColor, 2);

        // streak bonus
        bonusView.show(delta, "CHAIN", "BONUS", bgTextColor, borderColor, isViewUpdate);

        animateEffect(bonusView, bonusView.gameObject, isViewUpdate, delay, startPos, moveDown, onDone);

        return bonusView;
    }

    void animateEffect(BackgammonStreakView bonusView, GameObject go, bool isViewUpdate, float delay, Vector3 startPos, bool moveDown, System.Action<Vector3, float> onDone)
    {
        Transform tx = go.transform;
        // Passing false keeps the local values instead of preserving world position, and scale is
        // then reset to one under fxParent.
        tx.SetParent(this.fxParent, false);
        tx.localScale = Vector3.one;

        // calc the right angle
        Vector3 dir;
        float angleDeg;
        if (moveDown)
        {
            angleDeg = 180f;
        }
        else // up
        {
            angleDeg = 0f;
        }

        float angle = angleDeg * Mathf.Deg2Rad;
        // Angle 0 gives (0, 1, 0), straight up. Angle 180 gives (0, -1, 0) up to float rounding,
        // straight down.
        dir = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0f);

        // With the default bonusMove, the pop-up travels from 30 to 100 units along dir.
        Vector3 pos1 = startPos + dir * this.bonusMove.x;
        Vector3 pos2 = startPos + dir * this.bonusMove.y;

        float imageInDur = 0.25f;
        float imageInDelay = 0.15f;
        float imageDelay = 0.6f;
        float imageOutDur = 0.4f;
        float soundDelay = 0f;

        bonusView.StopAllCoroutines();
        DeviceMonitor.highFPS();

        // A new view appears with its sound right away. An updated view reappears in place with
        // its sound 0.5 seconds later, and it is not moved again.
        if (!isViewUpdate)
            bonusView.appear(delay, imageInDur, soundDelay, this.bonusScaleMax, this.bonusScaleTime, this.bonusScaleMode);
        else
        {
            soundDelay = 0.5f;
            bonusView.reappear(delay, soundDelay, this.bonusScaleMax, this.bonusScaleTime, this.bonusScaleMode);
        }

        if (!isViewUpdate)
            StartCoroutine(Anims.move(tx, pos1, pos2, this.bonusMoveTime, delay, this.bonusMoveMode));
        // Removal is scheduled again on every update, 1.5 seconds after the latest delay, so each
        // new bonus keeps the view up longer.
        bonusView.scheduleRemove(delay + imageDelay * 2.5f, this.bonusScaleMax, imageOutDur, imageInDelay, onDone);
    }


}
