/*
 * Keeps the score of one block-puzzle round on top of the shared session score, with tunable point
 * values, a running clear streak and a stage counter. Each *Default field is the fallback that
 * setDefaultParams copies in, and that addParams uses whenever a parameter comes in negative.
 * Calling setDefaultParams first therefore also makes its 180-second round time the fallback for
 * addParams. Every score method adds its points to the inherited score and returns them, and
 * resetScore clears the extra counters along with the score.
 */
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class CubeCubeGameSession : GameSession {
    private float   scorePtsGameDoneDefault         = 200.0f;
    private float   scorePtsStageClearDefault       = 30.0f;
    private float   scorePtsPlaceDefault            = 10.0f;
    private float   scorePtsClearDefault            = 100.0f;
    private float   scorePtsClearComboDefault       = 50.0f;
    private float   scorePtsClearStreakDefault      = 100.0f;

    /// <summary>
    /// Live values read by the score methods; setDefaultParams or addParams overwrite them before
    /// play.
    /// </summary>
    private float   scorePtsGameDone                = 200.0f;
    private float   scorePtsStageClear              = 4.0f;
    private float   scorePtsPlace                   = 10.0f;
    private float   scorePtsClear                   = 100.0f;
    private float   scorePtsClearCombo              = 50.0f;
    private float   scorePtsClearStreak             = 100.0f;

    public float    scoreFromStages;
    public int      streak;
    public int      stage;

    public int      timeoutMax = -1;
    public int      timeoutMaxDefault = -1;

    /// <summary>
    /// Returns null instead of throwing when the active session is of another session type; the
    /// setter writes straight to the base slot.
    /// </summary>
    public static new CubeCubeGameSession ActiveGame {
        get {
            GameSession gameSession = GameSession.ActiveGame;
            return (gameSession is CubeCubeGameSession) ? (CubeCubeGameSession)gameSession: null;
        }
        set { GameSession.ActiveGame = value; }
    }

    public void addParams(float paramRoundTime,
                            float paramScorePtsPlace, 
                            float paramScorePtsClear,
                            float paramScorePtsClearCombo,
                            float paramScorePtsClearStreak,
                            float paramScorePtsGameDone,
                            float paramScorePtsStageClear,
                            int paramTimeoutMax
    ) {
        // Round time and timeoutMax need a strictly positive value to override, while point values
        // accept zero. A caller can switch a bonus off with 0 and fall back to the default with
        // any negative number.
        roundTime = (paramRoundTime > 0.0f                  ? paramRoundTime            : roundTimeDefault);
    
        scorePtsPlace  = (paramScorePtsPlace >= 0.0f        ? paramScorePtsPlace        : scorePtsPlaceDefault);
        scorePtsClear  = (paramScorePtsClear >= 0.0f        ? paramScorePtsClear        : scorePtsClearDefault);
        scorePtsClearCombo = (paramScorePtsClearCombo >= 0.0f    ? paramScorePtsClearCombo   : scorePtsClearComboDefault);
        scorePtsClearStreak = (paramScorePtsClearStreak >= 0.0f   ? paramScorePtsClearStreak  : scorePtsClearStreakDefault);
        scorePtsGameDone = (paramScorePtsGameDone >= 0.0f   ? paramScorePtsGameDone    : scorePtsGameDoneDefault);
        scorePtsStageClear = (paramScorePtsStageClear >= 0.0f        ? paramScorePtsStageClear        : scorePtsStageClearDefault);

        timeoutMax = (paramTimeoutMax > 0 ? paramTimeoutMax : timeoutMaxDefault);
    }

    public void setDefaultParams() {
        roundTimeDefault = 180.0f;
        
        MultiplayerModel.IsMatchInProgress();
        roundTime = roundTimeDefault;

        scorePtsPlace  = scorePtsPlaceDefault;
        scorePtsClear  = scorePtsClearDefault;
        scorePtsClearCombo = scorePtsClearComboDefault;
        scorePtsClearStreak = scorePtsClearStreakDefault;
        scorePtsGameDone = scorePtsGameDoneDefault;
        scorePtsStageClear = scorePtsStageClearDefault;

        timeoutMax = timeoutMaxDefault;
    }

    public float scorePlace(int cubes) {
        float points = cubes * scorePtsPlace;
        score += points;
        return points;
    }
    /// <summary>
    /// Every clearing call bumps the streak, even for a single row; only resetStreak and resetScore
    /// zero it. Each row earns the base plus one combo step per extra row: 3 rows at 100 and 50
    /// give rowAtRate 200 and 600 points.
    /// </summary>
    public float scoreRowsClear(int rows) {
        float points;
        if (rows <= 0) {
            points = 0;
        } else {
            streak++;
            float rowAtRate = scorePtsClear + (rows-1) * scorePtsClearCombo;
            points = rows * rowAtRate;
            score += points;
        }
        return points;
    }
    public void resetStreak() {
        streak = 0;
    }
    public float scoreStreak() {
        if (streak <= 0)
            return 0.0f;

        // Full bonus per streak step plus half a bonus for each step after the first: streak 3 at
        // 100 gives 300 + 100 = 400.
        float points = scorePtsClearStreak * streak + 0.5f * scorePtsClearStreak * (streak-1);
        score += points;
        return points;
    }
    public float scoreGameDone() {
        float points = scorePtsGameDone;
        score += points;
        return points;
    }
    public int nextStage() {
        stage++;
        return stage;
    }
    public float scoreStagesClear() {
        // scoreFromStages is overwritten with the product for the current stage rather than
        // accumulated, and score receives that full product on every call.
        scoreFromStages = scorePtsStageClear * stage;
        score += scoreFromStages;
        return scoreFromStages;
    }

    public override void resetScore() {
        base.resetScore();
        scoreFromStages = 0.0f;
        streak = 0;
        stage = 0;
    }
}
