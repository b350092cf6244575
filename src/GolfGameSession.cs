/*
 * Keeps a golf round's scoring settings, counters and level seeds on top of GameSession. Either
 * addParams or setDefaultParams should run first: they set point values, limits and a 0–1
 * difficulty, then choose the score multiplier from it. Stroke counts build up through addStroke
 * and are turned into points by scoreStageStrokes, which can also grow the streak. Each score
 * method adds multiplier-weighted points to the inherited score, and all but scoreGameDone return
 * the unweighted amount. computeStageSeeds draws one seed per stage, so it must run after stageMax
 * is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GolfGameSession : GameSession
{
    private float scorePtsGameDoneDefault;
    private float scorePtsGameDone;

    /// <summary>
    /// Unweighted time bonus from the last scoreBonusTime call; resetScore sets it back to 0.
    /// </summary>
    public float scoreFromTime;

    public int stageStrokes; // strokes on current stage
    public int allStrokes; // total strokes this round

    public int stage; // current stage number
    public int ballCount; // current ball number

    public int streak; // number of consecutive holes in one

    /// <summary>
    /// One seed per stage, filled by computeStageSeeds and read through getStageSeed.
    /// </summary>
    public List<int> stageSeeds;
    public float timeSeed, cloudSeed, clutterSeed, weatherSeed;

    public int stageSeedDefault;

    /// <summary>
    /// Hides the base property: it returns null when the base active session is not a
    /// GolfGameSession, and the setter stores the value in the base static.
    /// </summary>
    public static new GolfGameSession ActiveGame {
        get {
            GameSession baseSession = GameSession.ActiveGame;
            return (baseSession is GolfGameSession) ? (GolfGameSession)baseSession : null;
        }
        set {
            GameSession.ActiveGame = value;
        }
    }

    public void addParams(float paramRoundTime, float paramScorePtsTime,
                              float paramScorePtsStreak, float paramScorePtsGameDone, float paramScorePtsStageClear,
                              float paramScorePtsStroke1, float paramScorePtsStroke2, float paramScorePtsStroke3,
                              float paramScorePtsStroke4, float paramScorePtsStroke5, float paramScorePtsStroke6,
                              float paramScorePtsStroke7, int paramStageMax, int paramStrokeMax, int paramBallMax,
                              int paramDifficultyPlayer, int paramDifficultyMatch)
    {
        // Point values fall back to their defaults only when negative, so 0 is a valid setting,
        // while the time and the maximums need a positive value.
        roundTime = paramRoundTime > 0 ? paramRoundTime : roundTimeDefault;
        scorePtsTime = paramScorePtsTime >= 0 ? paramScorePtsTime : scorePtsTimeDefault;
        scorePtsStreak = paramScorePtsStreak >= 0 ? paramScorePtsStreak : scorePtsStreakDefault;
        scorePtsGameDone = paramScorePtsGameDone >= 0 ? paramScorePtsGameDone : scorePtsGameDoneDefault;
        scorePtsStageClear = paramScorePtsStageClear >= 0 ? paramScorePtsStageClear : scorePtsStageClearDefault;
        scorePtsStroke1 = paramScorePtsStroke1 >= 0 ? paramScorePtsStroke1 : scorePtsStroke1Default;
        scorePtsStroke2 = paramScorePtsStroke2 >= 0 ? paramScorePtsStroke2 : scorePtsStroke2Default;
        scorePtsStroke3 = paramScorePtsStroke3 >= 0 ? paramScorePtsStroke3 : scorePtsStroke3Default;
        scorePtsStroke4 = paramScorePtsStroke4 >= 0 ? paramScorePtsStroke4 : scorePtsStroke4Default;
        scorePtsStroke5 = paramScorePtsStroke5 >= 0 ? paramScorePtsStroke5 : scorePtsStroke5Default;
        scorePtsStroke6 = paramScorePtsStroke6 >= 0 ? paramScorePtsStroke6 : scorePtsStroke6Default;
        scorePtsStroke7 = paramScorePtsStroke7 >= 0 ? paramScorePtsStroke7 : scorePtsStroke7Default;
        stageMax = paramStageMax > 0 ? paramStageMax : stageMaxDefault;
        strokeMax = paramStrokeMax > 0 ? paramStrokeMax : strokeMaxDefault;
        ballMax = paramBallMax > 0 ? paramBallMax : ballMaxDefault;

        // Given: -1 or 0 (auto) or (1-10 inclusive for discrete difficulty settings)
        int difficulty1 = paramDifficultyPlayer > 0 ? paramDifficultyPlayer : difficultyDefaultPlayer;
        // A match difficulty of 0 or less reuses the player value. For example, player 8 and match
        // 0 both become 0.8, giving difficulty 0.8; player 3 and match 7 average to 0.5.
        int difficulty2 = paramDifficultyMatch > 0 ? paramDifficultyMatch : difficulty1;

        // Convert into decimal values [0.0, 1.0]
        float difficultyPct1 = Mathf.Clamp01(0.1f * difficulty1);
        // Clamp01 caps inputs above 10 at 1.0.
        float difficultyPct2 = Mathf.Clamp01(0.1f * difficulty2);

        difficulty = 0.5f * (difficultyPct1 + difficultyPct2);
            
        // Must run after difficulty is set, or scoring keeps the old multiplier.
        setDifficultyMultiplier();
    }

    public void setDefaultParams()
    {
        roundTimeDefault = 300;
        roundTime = roundTimeDefault;

        scorePtsTime = scorePtsTimeDefault;
        scorePtsStreak = scorePtsStreakDefault;
        scorePtsGameDone = scorePtsGameDoneDefault;
        scorePtsStageClear = scorePtsStageClearDefault;
        scorePtsStroke1 = scorePtsStroke1Default;
        scorePtsStroke2 = scorePtsStroke2Default;
        scorePtsStroke3 = scorePtsStroke3Default;
        scorePtsStroke4 = scorePtsStroke4Default;
        scorePtsStroke5 = scorePtsStroke5Default;
        scorePtsStroke6 = scorePtsStroke6Default;
        scorePtsStroke7 = scorePtsStroke7Default;
        stageMax = stageMaxDefault;

        strokeMax = strokeMaxDefault;
        ballMax = ballMaxDefault;

        // With the default player level of 5 this gives 0.5, the same as addParams with both
        // difficulties unset.
        difficulty = 0.1f * difficultyDefaultPlayer;
        setDifficultyMultiplier();
    }

    void setDifficultyMultiplier()
    {
        // Maps difficulty to a tier. For 0.5: (5 - 1) / 3 = 1.33, floor 1, plus 1 gives level 2
        // and multiplier 1.5. For 1.0: 9 / 3 = 3, so level 4. For 0: floor(-0.33) = -1, so level
        // 0, which falls into the first tier.
        int level = Mathf.FloorToInt((difficulty * 10 - 1) / 3) + 1;

        if (level <= 1)
            difficultyMultiplier = difficultyMult1;
        else if (level <= 2)
            difficultyMultiplier = difficultyMult2;
        else if (level <= 3)
            difficultyMultiplier = difficultyMult3;
        else
            difficultyMultiplier = difficultyMult4;
    }

    /// <summary>
    /// Adds to both the round total and the current stage count; nextStage clears only the stage
    /// count.
    /// </summary>
    public void addStroke(int strokes = 1)
    {
        allStrokes += strokes;
        stageStrokes += strokes;
    }

    public float scoreGameDone()
    {
        // Unlike the other score methods, this returns the points after the multiplier.
        float pts = difficultyMultiplier * scorePtsGameDone;
        score += pts;
        return pts;
    }

    public float scoreStageStrokes()
    {
        float pts = 0;
        // Counts from 1 to 7 map to fixed points; 0 or 8 and above fall through and score nothing.
        // A hole in one also raises streak, but other results leave it alone, so the caller must
        // call resetStreak.
        switch (stageStrokes) {
        // hole in one
        case 1:
            pts += scorePtsStroke1;
            ++streak;
            break;
        // eagle
        case 2:
            pts += scorePtsStroke2;
            break;
        // birdie
        case 3:
            pts += scorePtsStroke3;
            break;
        // par
        case 4:
            pts += scorePtsStroke4;
            break;
        // bogey
        case 5:
            pts += scorePtsStroke5;
            break;
        // double bogey
        case 6:
            pts += scorePtsStroke6;
            break;
        // triple bogey
        case 7:
            pts += scorePtsStroke7;
            break;
        }

        // The returned value is unweighted. For example, 3 strokes at multiplier 1.5 return 250
        // and add 375 to score.
        score += difficultyMultiplier * pts;
        return pts;
    }

    public void resetStreak()
    {
        streak = 0;
    }

    public float scoreStreak()
    {
        // A streak needs at least two holes in one in a row to score.
        if (streak <= 1)
            return 0;

        // For example, streak 3 gives 500 × 3 = 1500 returned, and 2250 added to score at
        // multiplier 1.5.
        float pts = scorePtsStreak * streak;

        score += difficultyMultiplier * pts;
        return pts;
    }

    public float scoreStageDone()
    {
        // add stage clear bonus to total score
        float pts = scorePtsStageClear;
        score += difficultyMultiplier * pts;

        return pts;
    }

    public float scoreBonusTime(float timeRemain, float timeMax)
    {
        // For example, 120 seconds left at 1 point each stores 120, and 180 is added at multiplier
        // 1.5.
        scoreFromTime = timeRemain * scorePtsTime;
        score += difficultyMultiplier * scoreFromTime;

        return scoreFromTime;
    }

    public int nextStage()
    {
        // The stage counter is 0 after resetScore, so the first call returns 1; the streak carries
        // across stages.
        ++stage;
        stageStrokes = 0;
        return stage;
    }

    public override void resetScore()
    {
        // The base reset runs first, then the golf counters; the seeds are kept.
        base.resetScore();

        stage = 0;
        streak = 0;
        allStrokes = 0;
        stageStrokes = 0;
        scoreFromTime = 0;
    }

	/// <summary>
	/// Default point values, used in place of any negative value passed to addParams.
	/// </summary>
	private float scorePtsStreakDefault = 500;
	private float scorePtsStageClearDefault = 100;
	private float scorePtsStroke1Default = 1000;
	private float scorePtsStroke2Default = 500;
	private float scorePtsStroke3Default = 250;
	private float scorePtsStroke4Default = 100;
	private float scorePtsStroke5Default = 50;
	private float scorePtsStroke6Default = 25;
	private float scorePtsStroke7Default = 10;
	/// <summary>
	/// Active point values, first equal to the defaults and replaced by addParams or
	/// setDefaultParams.
	/// </summary>
	private float scorePtsStreak = 500;
	private float scorePtsStageClear = 100;
	private float scorePtsStroke1 = 1000;
	private float scorePtsStroke2 = 500;
	private float scorePtsStroke3 = 250;
	private float scorePtsStroke4 = 100;
	private float scorePtsStroke5 = 50;
	private float scorePtsStroke6 = 25;
	private float scorePtsStroke7 = 10;
	private float scorePtsTime = 1;
	private float scorePtsTimeDefault = 1;

    public int strokeMax = -1;
    public int strokeMaxDefault = -1;

    public int stageMax = 5;
    public int stageMaxDefault = 5;

    public int ballMax = -1;
    public int ballMaxDefault = -1;

    public float difficulty = 0.5f; // [0, 1]
    public float difficultyTour = 0.5f;
    public float difficultyPlayer = 0.5f;

    public int difficultyDefaultPlayer = 5; // [1,10] (otherwise auto)

    /// <summary>
    /// Score multipliers for the four difficulty tiers chosen in setDifficultyMultiplier.
    /// </summary>
    private float difficultyMult1 = 1.0f;
    private float difficultyMult2 = 1.5f;
    private float difficultyMult3 = 2.0f;
    private float difficultyMult4 = 3.0f;

    /// <summary>
    /// Stays 1.0 until addParams or setDefaultParams runs.
    /// </summary>
    private float difficultyMultiplier = 1.0f;

    public void computeStageSeeds() {
        if (stageSeeds == null) {
            // The list is reused on later calls, cleared rather than replaced.
            stageSeeds = new List<int>(stageMax);
        } else {
            stageSeeds.Clear();
        }

        // Values are drawn from MultiplayerModel.Random in a fixed order: the default seed, then
        // one per stage, then the four float seeds. If stageMax is 0 or less, no stage seeds are
        // added and stageSeedsReady stays false.
        stageSeedDefault = MultiplayerModel.Random.ValueInt();
        for (int i = 0; i < stageMax; ++i) {
            stageSeeds.Add(MultiplayerModel.Random.ValueInt());
        }

        timeSeed = MultiplayerModel.Random.Value();
        cloudSeed = MultiplayerModel.Random.Value();
        clutterSeed = MultiplayerModel.Random.Value();
        weatherSeed = MultiplayerModel.Random.Value();
    }

    public int getStageSeed(int which) {
        // An index outside the list returns the default seed. Calling this before
        // computeStageSeeds throws, because stageSeeds is still null.
        if (which < 0 || which >= stageSeeds.Count) {
            return stageSeedDefault;
        }

        return stageSeeds[which];
    }

    public bool stageSeedsReady() {
        // True only when the list exists and holds at least one stage seed.
        return stageSeeds != null && stageSeeds.Count > 0;
    }
}
