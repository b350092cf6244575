/*
 * Keeps the score and statistics of one backgammon round on top of the shared GameSession. Game
 * events call the score methods, and each one updates its counters, changes score and returns the
 * change so the caller can show it. Player captures build a streak that a computer capture ends.
 * Computer captures also shrink the bonus for finishing without them, and past the tier table they
 * subtract a penalty. The end-of-round move and time bonuses pay only once every checker has
 * reached the goal, and resetScore clears all of this and restores the starting no-capture bonus.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class BackgammonGameSession : GameSession
{
    public static new BackgammonGameSession ActiveGame {
        get {
            // Returns null instead of throwing when the active session belongs to another game
            // type.
            GameSession curGame = GameSession.ActiveGame;
            if (curGame is BackgammonGameSession)
                return (BackgammonGameSession)curGame;
            return null;
        }
        set {
            GameSession.ActiveGame = value;
        }
    }

    public int stage;

    // default
    float defaultRoundTime = 240.0f;

    public float scorePtsBase {
        get { return 0; }
    }

    public float scorePtsTurn {
        get { return 0; }
    }

    // move tiers, max 50, min 30
    public int[] moveTiers = new int[] { 30, 35, 40, 45, 50 };
    /// <summary>
    /// Score paid for the moveTiers entry at the same index. scoreMoveTiers reads this array with
    /// moveTiers indices, so it must be at least as long.
    /// </summary>
    public float[] moveTierScores = new float[] { 10000, 7000, 5000, 2000, 1000 };

    // block
    public float scorePtsBlock {
        get { return 250; }
    }

    // capture
    public float scorePtsCapture {
        get { return 500; }
    }

    /// <summary>
    /// No-capture bonus by computer capture count: index 0 is the starting value set in resetScore,
    /// and index 1 applies after one computer capture. From the second capture on, the bonus is 0.
    /// </summary>
    public float[] capBonusTierScores = new float[] { 2500, 1000 };
    
    // goal player
    public float scorePtsGoalPlayer {
        get { return 50; }
    }

    // goal cpu
    public float scorePtsGoalComputer {
        get { return 0; }
    }

    // time remain * pts
    public float scorePtsTimeRemain {
        get { return 10; }
    }

    public float penaltyCpuCap {
        get { return -100; }
    }

    [FoldoutGroup("ScoreBreakdown")] public float scoreFromTime = 0;
    [FoldoutGroup("ScoreBreakdown")] public float scoreFromMoves = 0;
    [FoldoutGroup("ScoreBreakdown")] public float scoreFromBlocks = 0;
    [FoldoutGroup("ScoreBreakdown")] public float scoreFromCaps = 0;
    
    [FoldoutGroup("ScoreBreakdown")] public float scoreCapBonus = 0;
    [FoldoutGroup("ScoreBreakdown")] public float scoreCapPenalty = 0;

    [FoldoutGroup("Stats")] public int playerBlocks = 0;
    [FoldoutGroup("Stats")] public int playerCaps = 0;
    [FoldoutGroup("Stats")] public int playerGoals = 0;
    [FoldoutGroup("Stats")] public int cpuCaps = 0;
    [FoldoutGroup("Stats")] public int cpuGoals = 0;
    [FoldoutGroup("Stats")] public int capStreak = 0;
    [FoldoutGroup("Stats")] public int blockStreak = 0;
    [FoldoutGroup("Stats")] public int totalMoves = 0;
    [FoldoutGroup("Stats")] public int totalCheckers = 0;

    // update per session
    public void addParams(float paramRoundTime)
    {
        // A negative value falls back to the 240-second default, while zero is kept as given.
        roundTime = paramRoundTime >= 0 ? paramRoundTime : defaultRoundTime;
    }

    public void setDefaultParams()
    {
        roundTime = defaultRoundTime;
    }

    public float nextStage()
    {
        stage++;

        float deltaScore = scorePtsTurn;
        // Subtracts the per-turn cost, which is currently 0, and returns it negated so the result
        // is the change in score.
        score -= deltaScore;

        return -deltaScore;
    }

    public float scoreBlockForPlayer(int numBlocks)
    {
        playerBlocks += numBlocks;

        float totalDelta = 0;
        // Each block adds one to the streak and pays a flat 250, so three blocks add 750.
        for (int i = 0; i < numBlocks; i++) {
            blockStreak++;
            totalDelta += scorePtsBlock;
        }

        scoreFromBlocks += totalDelta;
        score += totalDelta;

        return totalDelta;
    }

    public float scoreCaptureForPlayer()
    {
        playerCaps++;
        capStreak++;

        // Pays 500 times the current streak, so three captures in a row earn 500, 1000 and 1500.
        float scoreD = scorePtsCapture * capStreak;
        score += scoreD;

        scoreFromCaps += scoreD;

        return scoreD;
    }

    public float scoreGoalForPlayer()
    {
        playerGoals++;

        float scoreD = scorePtsGoalPlayer;
        score += scoreD;

        return scoreD;        
    }

    public float scoreCaptureForComputer() 
    {
        capStreak = 0;
        cpuCaps++;
        
        // cpuCaps is already incremented here, so the first computer capture reads index 1 and
        // drops the bonus to 1000.
        if (cpuCaps < capBonusTierScores.Length) {
            scoreCapBonus = capBonusTierScores[cpuCaps];
        } else {
            scoreCapBonus = 0;
            // The penalty grows with each capture past the table: the third capture gives -100 and
            // the fourth -200. Each call applies only the latest penalty.
            scoreCapPenalty = Mathf.Max(cpuCaps - capBonusTierScores.Length, 0) * penaltyCpuCap;
        }

        float prevScore = score;
        // The score never drops below zero, so the returned delta can be smaller than the penalty.
        score = Mathf.Max(0, score + scoreCapPenalty);

        // delta score
        return score - prevScore;
    }

    public float scoreGoalForComputer()
    {
        cpuGoals++;

        float scoreD = scorePtsGoalComputer;
        score += scoreD;

        return scoreD;
    }

    public void resetBlockStreak()
    {
        blockStreak = 0;
    }

    public void countMoves(Checker checker, int num=1)
    {
        // Only player moves count toward the move tiers.
        if (checker.team == Checker.Team.Player) {
            totalMoves += num;
        }
    }

    public float scoreTimeRemain(float timeRemain)
    {
        // Pays nothing until every checker is in the goal. Past this check playerGoals is at least
        // totalCheckers, so the clamped ratio is 1.
        if (playerGoals < totalCheckers) {
            return 0;
        }

        float assignedPct = Mathf.Clamp01((float)playerGoals / (float)totalCheckers);

        // Only whole seconds count: 37.8 seconds left gives 37 × 10 = 370 points.
        scoreFromTime = (((int)timeRemain) * scorePtsTimeRemain) * assignedPct;
        score += scoreFromTime;
        return scoreFromTime;
    }

    public int getMoveTier()
    {
        int moveTier = 0;
        int numTiers = moveTiers.Length;
        // Counts the thresholds that totalMoves exceeds. With 37 moves it passes 30 and 35 and
        // stops at 40, giving tier 2; more than 50 moves gives 5.
        for (int i = 0; i < numTiers; i++) if (totalMoves <= moveTiers[i]) break; else moveTier = i + 1;
        return moveTier;
    }

    public float scoreMoveTiers()
    {
        if (playerGoals < totalCheckers) {
            return 0;
        }

        float scoreD = 0;
        int numTiers = moveTiers.Length;

        for (int i = 0; i < numTiers; i++) 
         {
            // The first threshold at or above totalMoves picks the score, so 37 moves earn 5000.
            // More than 50 moves leaves the score at 0.
            if (totalMoves <= moveTiers[i])
            {
                scoreD = moveTierScores[i];
                break;
            }
        }

        float assignedPct = Mathf.Clamp01((float)playerGoals / (float)totalCheckers);
        scoreD = Mathf.Round(scoreD * assignedPct);

        scoreFromMoves = scoreD;
        score += scoreD;

        return scoreD;
    }

    public float scoreNoCapsBonus()
    {
        // Pays whatever bonus is left after computer captures. Each call adds it again.
        score += scoreCapBonus;
        return scoreCapBonus;
    }

    public void undoMove(float prevScore, int prevCaps, int prevPlayerGoals)
    {
        totalMoves--;
        float undoneCaps = 0;
        // Takes back the escalating capture points earned since the earlier streak value prevCaps.
        // For example, prevCaps 1 with a streak of 3 removes 1000 + 1500 and two player captures.
        for (int i = prevCaps + 1; i <= capStreak; i++) {
            undoneCaps += scorePtsCapture * i;
            playerCaps--;
        }
        scoreFromCaps -= undoneCaps;
        capStreak = prevCaps;
        // Score and goals are restored from the caller's snapshot rather than recomputed.
        score = prevScore;
        playerGoals = prevPlayerGoals;
    }

    public override void resetScore()
    {
        base.resetScore();

        stage = 0;

        scoreFromTime = 0;
        scoreFromMoves = 0;
        scoreFromBlocks = 0;
        scoreFromCaps = 0;

        score = scorePtsBase;
        // The no-capture bonus starts at its highest tier, 2500.
        scoreCapBonus = capBonusTierScores[0];
        scoreCapPenalty = 0;

        playerCaps = 0;
        playerGoals = 0;
        playerBlocks = 0;
        cpuCaps = 0;
        cpuGoals = 0;
        capStreak = 0;
        blockStreak = 0;
        totalMoves = 0;
    }
}
