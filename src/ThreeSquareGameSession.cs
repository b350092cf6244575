/*
 * Holds the scoring rates and round time of a sliding-tile session and adds points to the
 * inherited score. addParams takes per-stage values and falls back to defaults for invalid ones;
 * setDefaultParams restores all defaults with a round time of 300. Each scoring call adds its
 * amount to score and returns that amount.
 */
using UnityEngine;

public class ThreeSquareGameSession : GameSession
{
	/// <summary>
	/// Casts with as, so it yields null when the active session is of another type.
	/// </summary>
	public new static ThreeSquareGameSession ActiveGame { 
		get { return GameSession.ActiveGame as ThreeSquareGameSession; }
		set { GameSession.ActiveGame = value; }
	}

    public float scoreFromStages;

    // Default values
    float scorePtsSpawnValueDefault;
    float scorePtsMergeValueDefault = 2; // Total = 2 * faceVal => 2 to 512 points
    float scorePtsHighValueDefault = 10;
        
    // parameters per stage
    float scorePtsSpawnValue;
    float scorePtsMergeValue = 2; // Total = 2 * faceVal => 2 to 512 points
    float scorePtsHighValue = 10;

    public void addParams(float paramRoundTime, float paramScorePtsSpawn, float paramScorePtsMerge, float paramScorePtsHighVal)
    {
        // A round time of zero or less falls back to roundTimeDefault, which becomes 300 only
        // after setDefaultParams has run.
        roundTime = paramRoundTime > 0 ? paramRoundTime : roundTimeDefault;
        // Zero is kept as a valid rate; only negative values fall back. The spawn default is never
        // assigned, so it stays at zero.
        scorePtsSpawnValue = paramScorePtsSpawn >= 0 ? paramScorePtsSpawn : scorePtsSpawnValueDefault;
        scorePtsMergeValue = paramScorePtsMerge >= 0 ? paramScorePtsMerge : scorePtsMergeValueDefault;
        scorePtsHighValue = paramScorePtsHighVal >= 0 ? paramScorePtsHighVal : scorePtsHighValueDefault;
    }

    public void setDefaultParams()
    {
        roundTimeDefault = 300;
        roundTime = roundTimeDefault;
        scorePtsSpawnValue = scorePtsSpawnValueDefault;
        scorePtsMergeValue = scorePtsMergeValueDefault;
        scorePtsHighValue = scorePtsHighValueDefault;
    }

    // score callbacks

    public float scoreSpawn(int faceValue)
    {
        // With a spawn rate of 1 and faceValue 4, this adds 4 points.
        float scoreReturned = scorePtsSpawnValue * faceValue;
        score += scoreReturned;
        return scoreReturned;
    }

    public float scoreMerge(int faceValue)
    {
        // With a merge rate of 2 and faceValue 8, this adds 16 points.
        float scoreReturned = scorePtsMergeValue * faceValue;
        score += scoreReturned;
        return scoreReturned;
    }

    public float scoreHighVal(int faceValue)
    {
        // A flat amount, for example 10, whatever the faceValue.
        float scoreReturned = scorePtsHighValue;
        score += scoreReturned;
        return scoreReturned;
    }

    public override void resetScore()
    {
        base.resetScore();
    }

}
