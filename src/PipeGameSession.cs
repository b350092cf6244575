/*
 * Keeps the scoring rules and progress of one pipe game on top of GameSession. Each point value
 * has a Default copy. setDefaultParams picks the defaults by whether Skillz is on and resets the
 * live values. addParams then overrides them from match parameters, so it should run after
 * setDefaultParams. The score methods add to the inherited score and return the points they added.
 * computeStageSeeds draws one seed per stage up front, and getStageSeed later hands them out by
 * stage number.
 */
using System.Collections.Generic;

public class PipeGameSession : GameSession {
    /// <summary>
    /// Hides the base property. The getter yields null when the active game is not a
    /// PipeGameSession.
    /// </summary>
    public static new PipeGameSession ActiveGame {
        get => GameSession.ActiveGame as PipeGameSession;
        set => GameSession.ActiveGame = value;
    }

    private float scorePtsGameDoneDefault = 200;
    private float scorePtsStageClearDefault = 100;
    private float scorePtsFillBonusDefault = 50;
    private float scorePtsStreakDefault = 10;
    private float scorePtsStreakPerStageDefault = 5;
    private float scorePtsPerfectFillBonusDefault = 2;
    private float scorePtsBonusShapeDefault = 1000;
    private int scoreStepBonusShapeDefault = 1;

    private float scorePtsGameDone = 200;
    private float scorePtsStageClear = 100;
    private float scorePtsStreak = 10;
    private float scorePtsStreakPerStage = 5;
    private float scorePtsFillBonus = 50; // for clearing an entire grid
    private float scorePtsPerfectFillBonus = 2;
    private float scorePtsBonusShape = 1000; // for the special shape
    private int scoreStepBonusShape = 1;
    
    /// <summary>
    /// These two private Default fields are never assigned in this class, so they stay 0. Falling
    /// back to them gives no destroy points and no per-stage fill bonus.
    /// </summary>
    private float scorePtsDestroyDefault;
    private float scorePtsFillBonusPerStageDefault;
    
    private float scorePtsDestroy;
    private float scorePtsFillBonusPerStage;
    
    public int streak;
    public int stage;
    public List<int> stageSeeds; // stage random seeds
    public float timeSeed; // random seed for match timeout (overtime)
    public int stageSeedDefault;

    public int stageMax = 3;
    public int stageMaxDefault = 3;

    public int timeoutMax = -1;
    public int timeoutMaxDefault = -1;
    
    public bool perfectBonusActive;
    
    public void addParams (
        float paramRoundTime,
        float paramScorePtsDestroy, float paramScorePtsStreak,
        float paramScorePtsStreakPerStage, float paramScorePtsStageClear,
        float paramScorePtsFillBonus, float paramScorePtsFillBonusPerStage,
        float paramScorePtsGameDone, float paramScorePtsBonusShape,
        int paramScoreStepBonusShape, int paramTimeoutMax, int paramStageMax) {
        
        // A negative value selects the default. Round time, timeout and stage count must also be
        // above 0, while score values may be 0. scorePtsPerfectFillBonus is not a parameter and
        // keeps its current value.
        roundTime = paramRoundTime > 0 ? paramRoundTime : roundTimeDefault;
        scorePtsDestroy = paramScorePtsDestroy >= 0 ? paramScorePtsDestroy : scorePtsDestroyDefault;
        scorePtsStreak = paramScorePtsStreak >= 0 ? paramScorePtsStreak : scorePtsStreakDefault;
        scorePtsStreakPerStage = paramScorePtsStreakPerStage >= 0 ? paramScorePtsStreakPerStage : scorePtsStreakPerStageDefault;
        scorePtsStageClear = paramScorePtsStageClear >= 0 ? paramScorePtsStageClear : scorePtsStageClearDefault;
        scorePtsGameDone = paramScorePtsGameDone >= 0 ? paramScorePtsGameDone : scorePtsGameDoneDefault;
        scorePtsFillBonus = paramScorePtsFillBonus >= 0 ? paramScorePtsFillBonus : scorePtsFillBonusDefault;
        scorePtsFillBonusPerStage = paramScorePtsFillBonusPerStage >= 0 ? paramScorePtsFillBonusPerStage : scorePtsFillBonusPerStageDefault;
        scorePtsBonusShape = paramScorePtsBonusShape >= 0 ? paramScorePtsBonusShape : scorePtsBonusShapeDefault;
        scoreStepBonusShape = paramScoreStepBonusShape >= 0 ? paramScoreStepBonusShape : scoreStepBonusShapeDefault;
        timeoutMax = paramTimeoutMax > 0 ? paramTimeoutMax : timeoutMaxDefault;
        stageMax = paramStageMax > 0 ? paramStageMax : stageMaxDefault;
    }
    
    public void setDefaultParams () {
        // With Skillz on, the defaults are a round time of 180 and 3 stages; otherwise they are
        // 3600 and 256.
        if (AppModel.SkillzEnabled) {
            roundTimeDefault = 180;
            stageMaxDefault = 3;
        } else {
            roundTimeDefault = 3600;
            stageMaxDefault = 256;
        }
        
        roundTime = roundTimeDefault;
        scorePtsDestroy = scorePtsDestroyDefault;
        scorePtsStreak = scorePtsStreakDefault;
        scorePtsStreakPerStage = scorePtsStreakPerStageDefault;
        scorePtsStageClear = scorePtsStageClearDefault;
        scorePtsGameDone = scorePtsGameDoneDefault;
        scorePtsFillBonus = scorePtsFillBonusDefault;
        scorePtsFillBonusPerStage = scorePtsFillBonusPerStageDefault;
        scorePtsPerfectFillBonus = scorePtsPerfectFillBonusDefault;
        scorePtsBonusShape = scorePtsBonusShapeDefault;
        scoreStepBonusShape = scoreStepBonusShapeDefault;
        timeoutMax = timeoutMaxDefault;
        stageMax = stageMaxDefault;
    }

    public float scoreDestroy () {
        float s = scorePtsDestroy;
        score += s;
        return s;
    }

    public void enablePerfectFillBonus (bool enabled) {
        perfectBonusActive = enabled;
    }

    public float scoreFillBonus () {
        // For example, base 50, per-stage 0 and the perfect bonus on give (50 + 0) * 2 = 100.
        float s = scorePtsFillBonus + scorePtsFillBonusPerStage * stage;
        if (perfectBonusActive) s *= scorePtsPerfectFillBonus;
        score += s;
        return s;
    }

    public void resetStreak () {
        streak = 0;
        perfectBonusActive = false;
    }

    public void advanceStreak () {
        streak++;
    }

    /// <summary>
    /// Points per streak step. With the defaults 10 and 5, stage 1 gives 10, stage 3 gives 20 and
    /// stage 0 gives 5.
    /// </summary>
    public float getStreakBaseScore () {
        return scorePtsStreak + scorePtsStreakPerStage * (stage - 1);
    }

    public float scoreStreak () {
        if (streak <= 0) return 0;
        // Uses the same rate as getStreakBaseScore, times streak: streak 3 at stage 2 gives 3 * 15
        // = 45.
        float s = streak * (scorePtsStreak + scorePtsStreakPerStage * (stage - 1));
        score += s;
        return s;
    }

    public float scoreBonusShape () {
        // A bonus shape lengthens the streak by scoreStepBonusShape as well as paying its flat
        // points.
        streak += scoreStepBonusShape;
        float s = scorePtsBonusShape;
        score += s;
        return s;
    }

    public float scoreGameDone () {
        float s = scorePtsGameDone;
        score += s;
        return s;
    }

    public int nextStage () {
        stage++;
        return stage;
    }

    public float scoreStageClear () {
        // stage counts from 0, so with the default of 100 the first stage pays 100 and the third
        // pays 300.
        float s = scorePtsStageClear * (stage + 1);
        score += s;
        return s;
    }
    
    public override void resetScore () {
        base.resetScore();
        resetStreak();
        stage = 0;
    }
    
    public void computeStageSeeds () {
        if (stageSeeds == null) {
            stageSeeds = new List<int>(stageMax);
        } else {
            stageSeeds.Clear();
        }

        // Seeds are drawn in a fixed order: the default seed, then one per stage, then timeSeed.
        // Changing the order or the count changes which value each seed receives.
        stageSeedDefault = MultiplayerModel.Random.ValueInt();
        for (int i = 0; i < stageMax; i++) {
            stageSeeds.Add(MultiplayerModel.Random.ValueInt());
        }

        timeSeed = MultiplayerModel.Random.Value();
    }
    
    public int getStageSeed (int which) {
        // Needs computeStageSeeds to have run, since a null list throws. An index outside the list
        // returns the index itself as the seed. This includes stages beyond the list after
        // setStageMax raises stageMax, because setStageMax does not redraw the seeds.
        if (which < 0 || which >= stageSeeds.Count) return which;
        return stageSeeds[which];
    }
    
    public bool stageSeedsReady () {
        if (stageSeeds == null || stageSeeds.Count <= 0) return false;
        return true;
    }
    
    public void setStageMax (int newMax) {
        stageMax = newMax;
    }
}
