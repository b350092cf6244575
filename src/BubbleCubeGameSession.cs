/*
 * Keeps the score of one bubble-shooter round on top of the shared session score: points for each
 * popped bubble (more the deeper it sits in the chain), for each dropped bubble, for a streak of
 * successful shots, for the time left when the board is cleared, and a closing multiplier that
 * grows with the number of colours cleared. Each *Default field is the fallback that
 * setDefaultParams copies in, and that addParams uses whenever a parameter comes in negative.
 * The point values are plain choices of this project (the game sets none of its own); tournament
 * rules can override every one of them.
 */
using UnityEngine;

public class BubbleCubeGameSession : GameSession {
    private float   scorePtsDropDefault             = 20.0f;
    private float   scorePtsPopDefault              = 10.0f;
    private float   scorePtsPopPerDepthDefault      = 5.0f;
    private float   scorePtsClearStreakDefault      = 50.0f;
    private float   scorePtsTimeRemainDefault       = 10.0f;
    private float[] scoreMultColorDefault           = { 1.1f, 1.2f, 1.35f, 1.5f, 1.75f, 2.0f };

    private float   scorePtsDrop;
    private float   scorePtsPop;
    private float   scorePtsPopPerDepth;
    private float   scorePtsClearStreak;
    private float   scorePtsTimeRemain;
    private float[] scoreMultColor = new float[6];

    public float    scoreFromTime;
    public float    scoreFromBonus;
    public float    scoreMultGameDone = 1.0f;
    public float    comboMult = 1.0f;
    public int      streak;
    public int      stage;

    public static new BubbleCubeGameSession ActiveGame {
        get {
            GameSession gameSession = GameSession.ActiveGame;
            return (gameSession is BubbleCubeGameSession) ? (BubbleCubeGameSession)gameSession : null;
        }
        set { GameSession.ActiveGame = value; }
    }

    public void addParams(float paramRoundTime,
                            float paramScoreDrop,
                            float paramScorePop,
                            float paramScorePopPerDepth,
                            float paramScoreClearStreak,
                            float paramScoreMultColor1,
                            float paramScoreMultColor2,
                            float paramScoreMultColor3,
                            float paramScoreMultColor4,
                            float paramScoreMultColor5,
                            float paramScoreMultColor6,
                            float paramScoreTimeRemain
    ) {
        roundTime = (paramRoundTime > 0.0f ? paramRoundTime : roundTimeDefault);

        scorePtsDrop = (paramScoreDrop >= 0.0f ? paramScoreDrop : scorePtsDropDefault);
        scorePtsPop = (paramScorePop >= 0.0f ? paramScorePop : scorePtsPopDefault);
        scorePtsPopPerDepth = (paramScorePopPerDepth >= 0.0f ? paramScorePopPerDepth : scorePtsPopPerDepthDefault);
        scorePtsClearStreak = (paramScoreClearStreak >= 0.0f ? paramScoreClearStreak : scorePtsClearStreakDefault);
        scorePtsTimeRemain = (paramScoreTimeRemain >= 0.0f ? paramScoreTimeRemain : scorePtsTimeRemainDefault);

        float[] mults = { paramScoreMultColor1, paramScoreMultColor2, paramScoreMultColor3,
            paramScoreMultColor4, paramScoreMultColor5, paramScoreMultColor6 };
        for (int i = 0; i < mults.Length; i++) {
            scoreMultColor[i] = (mults[i] >= 0.0f ? mults[i] : scoreMultColorDefault[i]);
        }
    }

    public void setDefaultParams() {
        roundTimeDefault = 180.0f;
        addParams(-1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1);
    }

    public void setComboMult(int mult) {
        comboMult = Mathf.Max(1, mult);
    }

    // A popped bubble at the given depth of its chain, times the combo multiplier; the part the
    // multiplier adds counts as bonus.
    public float scorePop(int depth) {
        float basePoints = scorePtsPop + depth * scorePtsPopPerDepth;
        float points = basePoints * comboMult;
        scoreFromBonus += points - basePoints;
        score += points;
        return points;
    }

    public float scoreDrop() {
        score += scorePtsDrop;
        return scorePtsDrop;
    }

    // Called from the second successful shot in a row on: each further shot is worth one more step.
    public float scoreStreak() {
        if (streak <= 1) { return 0.0f; }
        float points = scorePtsClearStreak * (streak - 1);
        score += points;
        return points;
    }

    public void resetStreak() {
        streak = 0;
    }

    public int nextStage() {
        stage++;
        return stage;
    }

    // The seconds left are paid only when every colour is cleared from the board.
    public float scoreBonusTime(float timeRemain, float timeMax, int colorsCleared) {
        scoreFromTime = 0.0f;
        if (colorsCleared >= scoreMultColor.Length && timeRemain > 0) {
            scoreFromTime = Mathf.Min(timeRemain, timeMax) * scorePtsTimeRemain;
            score += scoreFromTime;
        }
        return scoreFromTime;
    }

    // Multiplies the score by the factor for the number of colours cleared; returns the points added.
    public float scoreGameDone(int colorsCleared) {
        scoreMultGameDone = 1.0f;
        if (colorsCleared > 0) {
            scoreMultGameDone = scoreMultColor[Mathf.Min(colorsCleared, scoreMultColor.Length) - 1];
        }
        float points = score * (scoreMultGameDone - 1.0f);
        score += points;
        return points;
    }

    public override void resetScore() {
        base.resetScore();
        scoreFromTime = 0.0f;
        scoreFromBonus = 0.0f;
        scoreMultGameDone = 1.0f;
        comboMult = 1.0f;
        streak = 0;
        stage = 0;
    }
}
