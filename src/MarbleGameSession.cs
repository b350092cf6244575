/*
 * Holds the marble-mode score and the bonus rules on top of GameSession. Combo, chain, gap and
 * path bonuses each add to score and to their own running total.
 */
using UnityEngine;

public class MarbleGameSession : GameSession{
    public float maxTimeBonus = 1000;
    public int comboStreak;
    public int chainCount;
    public int chainStreak;
    public int scoreFromTime;
    public float pathBonus;
    public float playerComboBonus;
    public float playerChainBonus;
    public float playerGapShotBonus;

    /// <summary>
    /// Hides the base property. It returns null when the active session is another session type.
    /// </summary>
    public new static MarbleGameSession ActiveGame{
        get{
            if (GameSession.ActiveGame is MarbleGameSession){
                return (MarbleGameSession) GameSession.ActiveGame;
            }else{
                return null;
            }
        }
        set
        {
            GameSession.ActiveGame = value;
        }
    }

    /// <summary>
    /// scoreFromTime is not reset here; scoreBonusTime overwrites it.
    /// </summary>
    public override void resetScore(){
        base.resetScore();
        comboStreak = 0;
        chainStreak= 0;
        chainCount= 0;

        pathBonus= 0;
        playerComboBonus = 0;
        playerChainBonus= 0;
        playerGapShotBonus = 0;
    }

    public void ScorePathBonus(){
        score += 100;
        pathBonus += 100;
    }

    public void ScoreSetElement(){
        score += 10;
    }

    /// <summary>
    /// Each combo in a row is worth 100 more: 100, 200, 300, until resetComboStreak is called.
    /// </summary>
    public void ScoreCombo(){
        comboStreak++;
        score += comboStreak * 100;
        playerComboBonus += comboStreak * 100;
    }

    /// <summary>
    /// The first four calls after a reset score nothing. From the fifth call on, the awards are
    /// 100, then 110, 120 and so on.
    /// </summary>
    public bool TryScoreChainStreak(){
        chainCount++;
        if(chainCount >= 5){
            if(chainStreak == 0){
                score += 100;
                playerChainBonus += 100;
            }else{
                score += 100 + chainStreak * 10;
                playerChainBonus += 100 + chainStreak * 10;
            }
            chainStreak++;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The bonus per gap depends on the shortest gap measured in marbles. Under 2 marbles gives
    /// 500, 10 or more gives 10, and values in between fall linearly. Example: marbleSize 50 and a
    /// gap of 300 give (300-100)/400 = 0.5, so a bonus of 250, multiplied by numGaps.
    /// </summary>
    public bool TryScoreGapBonus(int numGaps, float shortestGapLength){
        if(numGaps > 0){
            var minEdgeDistance = 2;
            var maxEdgeDistance = 10;
            var bonus = 10f;
            var marbleSize = MarbleSpawner.instance.marbleSize;
            var tooCloseThreshold = shortestGapLength;
            if( tooCloseThreshold < minEdgeDistance * marbleSize){
                bonus = 500;
            }else if(tooCloseThreshold < marbleSize * maxEdgeDistance){
                tooCloseThreshold -= marbleSize * minEdgeDistance;
                var percent = tooCloseThreshold / ( marbleSize * (maxEdgeDistance - minEdgeDistance));
                bonus = Mathf.Clamp(((1-percent) * 500), 10, 500);
            }
            score += bonus * numGaps;
            playerGapShotBonus += bonus * numGaps;
            return true;
        }
        return false;
    }

    public void resetComboStreak(){
        comboStreak = 0;
    }

    public void resetChainStreak(){
        chainCount = 0;
        chainStreak = 0;
    }

    /// <summary>
    /// Example: 30 of 60 seconds left with maxTimeBonus 1000 gives 500.
    /// </summary>
    public int scoreBonusTime(float timeRemaining, float timeMax){
        scoreFromTime = Mathf.RoundToInt(timeRemaining/timeMax*maxTimeBonus);
        score += scoreFromTime;
        return scoreFromTime;
    }
}
