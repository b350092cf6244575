/*
 * Keeps the running score for one match round, split into summary buckets, along with booster
 * stock, a stage counter and round settings. Each scoring method looks up a fixed point value from
 * the tables below and may multiply it by a length or count. It adds the result to the inherited
 * score and to one summary field, then returns the points to the caller. scorePowerup and
 * setComboActive share the isComboTime flag, which decides which powerup bucket plain powerups
 * land in. resetScore clears every summary field, restores booster stock and clears the combo flag
 * for a new round.
 */
using System.Timers;
using UnityEngine;

public class MatchGameSession : GameSession {

    /// <summary>
    /// Narrows the shared GameSession.ActiveGame to this type. It returns null when no session is
    /// active or when the active session is a different GameSession subclass. The setter writes
    /// straight to the shared base slot.
    /// </summary>
    public static MatchGameSession ActiveGame {
        get {
            GameSession active = GameSession.ActiveGame;
            if (active is MatchGameSession) {
                return (MatchGameSession)active;
            }
            return null;
        }
        set {
            GameSession.ActiveGame = value;
        }
    }

    // Score on tile clears
    private float scorePtsFill1 = 10f;
    private float scorePtsFill2 = 15f;
    private float scorePtsFill3 = 20f;
    private float scorePtsFill4 = 25f;
    /// <summary>
    /// Exclusive upper bounds for the tiers in scoreFill. Lengths below 5 use scorePtsFill1, 5 to 6
    /// use Fill2, 7 to 8 use Fill3, and 9 and up use Fill4.
    /// </summary>
    private int fillLen1 = 5;
    private int fillLen2 = 7;
    private int fillLen3 = 9;
    /// <summary>
    /// Run points are flat per run and are not multiplied by the run length.
    /// </summary>
    private float scorePtsRun3 = 10f;
    private float scorePtsRun4 = 20f;
    private float scorePtsRun5 = 50f;
    private float scorePtsCross3 = 30f;
    private float scorePtsCross4 = 40f;
    private float scorePtsCross5 = 60f;
    /// <summary>
    /// Bonus chosen by the number passed to scoreSubgoalComplete: 1 gives 3000, 2 gives 1500, and
    /// any other number gives 1000.
    /// </summary>
    private float scorePtsSubgoal3 = 1000f;
    private float scorePtsSubgoal2 = 1500f;
    private float scorePtsSubgoal1 = 3000f;
    /// <summary>
    /// These three fields have no initializer, so they start at 0. getScoreForObjective returns
    /// that 0 for the Objective score types unless the fields are assigned.
    /// </summary>
    private float scorePtsObjectiveSm;
    private float scorePtsObjectiveMd;
    private float scorePtsObjectiveLg;
    private float scorePtsObjectiveDone = 1000f;
    private float scorePtsBoosterRow = 400f;
    private float scorePtsBoosterCol = 400f;
    private float scorePtsBoosterCell = 200f;

    /// <summary>
    /// Stock that each booster type is given back in resetScore.
    /// </summary>
    private int boostMax = 1;

    /// <summary>
    /// Per-unit values for the ladder score types; scoreObjective multiplies them by the amount.
    /// </summary>
    private float scorePtsLadder1 = 100f;
    private float scorePtsLadder2 = 50f;
    private float scorePtsLadder3 = 40f;
    private float scorePtsLadder4 = 30f;
    private float scorePtsLadder5 = 20f;
    private float scorePtsLadder6 = 10f;

    /// <summary>
    /// Points for each move left over, multiplied in scoreMoveBonus.
    /// </summary>
    private float scorePtsExtraMoves = 100f;

    // Score on powerups
    private float scorePtsRocketX = 50f;
    private float scorePtsRocketY = 50f;
    private float scorePtsRocketDouble = 250f;
    private float scorePtsRocketTriple = 500f;
    private float scorePtsBomb = 75f;
    private float scorePtsDoubleBomb = 750f;
    private float scorePtsSpinner = 150f;
    private float scorePtsSpinnerBomb = 1500f;
    private float scorePtsSpinnerRocket = 1250f;
    private float scorePtsDoubleSpinner = 2000f;

    /// <summary>
    /// Default values that setGoal overwrites from the goal model.
    /// </summary>
    public int goalCount = 3;
    public int stageMax = 50;

    public bool allowBoost;

    public int boostRemainRow;
    public int boostRemainCol;
    public int boostRemainCell;

    public int stage;

    /// <summary>
    /// Set by setComboActive or by scorePowerup on a combo type. While set, single powerups score
    /// into scoreFromComboPups instead of scoreFromPups.
    /// </summary>
    private bool isComboTime;

    // public vars for easier summary reporting
    public float scoreFromClear;   // triggers during board clear
    public float scoreFromPups;    // powerup activation not in a combo
    public float scoreFromComboPups;  // powerups involved in a combo

    public float scoreFromGoal;    // completed part of the objective
    public bool goalScored1;
    public bool goalScored2;
    public bool goalScored3;

    public float scoreFromBonusMove;  // extra moves bonus
    /// <summary>
    /// Holds the last count passed to scoreMoveBonus, not a running total.
    /// </summary>
    public int movesRemain;

    public float scoreFromBonusBoost;   // boosters bonus
    /// <summary>
    /// Set by scoreBooster: Col sets flag 1, Cell sets flag 2, and Row (or any other type) sets
    /// flag 3.
    /// </summary>
    public bool boostScored1;
    public bool boostScored2;
    public bool boostScored3;

    public bool isMultiEntry;
    public bool isEasyMode;
    
    /// <summary>
    /// A round time of zero or less falls back to roundTimeDefault, so that default must already be
    /// set. The two int flags count as true when positive. Example: (0, 1, 0) gives the default
    /// time with multi-entry on and easy mode off.
    /// </summary>
    public void addParams(float paramRoundTime, int paramMultiEntry, int paramEasyMode) {
        roundTime = paramRoundTime > 0 ? 
            paramRoundTime : roundTimeDefault;
        isMultiEntry = paramMultiEntry > 0;
        isEasyMode = paramEasyMode > 0;
    }

    /// <summary>
    /// roundTimeDefault is assigned before roundTime because roundTime copies it, and addParams
    /// later reads it as the fallback.
    /// </summary>
    public void setDefaultParams() {
        roundTimeDefault = 180f;
        roundTime = roundTimeDefault;
        isMultiEntry = false;
        isEasyMode = false;
    }

    /// <summary>
    /// Any score type not listed here yields 0 points.
    /// </summary>
    public float getScoreForObjective(MatchGoalModel.ScoreType type) {
        switch (type) {
            case MatchGoalModel.ScoreType.ObjectiveLarge: 
                return scorePtsObjectiveLg;
            case MatchGoalModel.ScoreType.ObjectiveMedium:
                return scorePtsObjectiveMd;
            case MatchGoalModel.ScoreType.ObjectiveSmall:
                return scorePtsObjectiveSm;
            case MatchGoalModel.ScoreType.Ladder1: 
                return scorePtsLadder1;
            case MatchGoalModel.ScoreType.Ladder2: 
                return scorePtsLadder2;
            case MatchGoalModel.ScoreType.Ladder3: 
                return scorePtsLadder3;
            case MatchGoalModel.ScoreType.Ladder4: 
                return scorePtsLadder4;
            case MatchGoalModel.ScoreType.Ladder5: 
                return scorePtsLadder5;
            case MatchGoalModel.ScoreType.Ladder6: 
                return scorePtsLadder6;
        }
        return 0f;
    }

    /// <summary>
    /// Multiplies the per-unit value by len. Example: Ladder2 with len 3 gives 50 × 3 = 150, added
    /// to both score and scoreFromGoal.
    /// </summary>
    public float scoreObjective(int len, MatchGoalModel.ScoreType type) {
        float pts = 0f;
        pts = getScoreForObjective(type);
        pts *= len;
        score += pts;
        scoreFromGoal += pts;
        return pts;
    }

    /// <summary>
    /// Example: 4 leftover moves give 100 × 4 = 400.
    /// </summary>
    public float scoreMoveBonus(int len) {
        float pts = scorePtsExtraMoves * len;
        score += pts;
        movesRemain = len;
        scoreFromBonusMove += pts;
        return pts;
    }

    /// <summary>
    /// Besides the bonus, this marks the next unset star flag in order 1, 2, 3. A third or later
    /// call keeps setting goalScored3. The star marked depends only on call order, not on num.
    /// </summary>
    public float scoreSubgoalComplete(int num) {
        float pts;
        switch (num) {
            case 1: {
                    pts = scorePtsSubgoal1;
                } break;
            case 2: {
                    pts = scorePtsSubgoal2;
                } break;
            default: {
                    pts = scorePtsSubgoal3;
                } break;
        }

        // index of starred goals
        if (!goalScored1) {
            goalScored1 = true;
        } else if (!goalScored2) {
            goalScored2 = true;
        }  else { 
            goalScored3 = true;
        }

        score += pts;
        scoreFromGoal += pts;
        return pts;
    }

    /// <summary>
    /// Flat bonus for finishing the whole objective, also counted in scoreFromGoal.
    /// </summary>
    public float scoreObjectiveComplete() {
        float pts = scorePtsObjectiveDone;
        score += pts;
        scoreFromGoal += pts;
        return pts;
    }

    // Scoring for clearing tiles

    public float scoreFill(int len) {
        // The tier is picked by comparing len with fillLen1 to fillLen3, then multiplied by len.
        // Example: len 6 is not below 5 but is below 7, so it scores 15 × 6 = 90. Len 9 reaches
        // the top tier and scores 25 × 9 = 225.
        float pts;
        if (len < fillLen1) {
            pts = scorePtsFill1;
        } else if (len < fillLen2) {
            pts = scorePtsFill2;
        } else if (len < fillLen3) {
            pts = scorePtsFill3;
        } else {
            pts = scorePtsFill4;
        }
        pts *= len;
        score += pts;
        scoreFromClear += pts;
        return pts;
    }

    /// <summary>
    /// Example: len 3 gives 10 and len 4 gives 20. Any other length, including 5 or more, gives 50.
    /// </summary>
    public float scoreRun(int len) {
        float pts;
        switch (len) {
            case 3: pts = scorePtsRun3; break;
            case 4: pts = scorePtsRun4; break;
            default: pts = scorePtsRun5; break;
        }
        score += pts;
        scoreFromClear += pts;
        return pts;
    }

    /// <summary>
    /// Tiered by len, then multiplied by it. Example: len 4 gives 40 × 4 = 160, and len 6 gives 60
    /// × 6 = 360.
    /// </summary>
    public float scoreCross(int len) {
        float pts;
        if (len >= 5) {
            pts = scorePtsCross5;
        } else if (len >= 4) {
            pts = scorePtsCross4;
        } else {
            pts = scorePtsCross3;
        }
        pts *= len;
        score += pts;
        scoreFromClear += pts;
        return pts;
    }

    public void setComboActive(bool isActive) {
        isComboTime = isActive;
    }

    /// <summary>
    /// The first switch raises the combo flag for the two-piece powerup types before any scoring
    /// happens. That flag stays set after this call returns. So later single RocketX, RocketY, Bomb
    /// or Spinner scores also go to scoreFromComboPups until setComboActive(false) or resetScore
    /// clears it.
    /// </summary>
    public float scorePowerup(MatchShapeModel.PowerupType powerupType) {
        float pts = 0f;
        switch (powerupType) {
            case MatchShapeModel.PowerupType.RocketDouble:
            case MatchShapeModel.PowerupType.RocketTriple:
            case MatchShapeModel.PowerupType.DoubleBomb:
            case MatchShapeModel.PowerupType.SpinnerBomb:
            case MatchShapeModel.PowerupType.SpinnerRocket:
            case MatchShapeModel.PowerupType.DoubleSpinner:
                setComboActive(true);
                break;
        }
        // Combo types always credit scoreFromComboPups. Single types go to whichever bucket the
        // combo flag selects.
        switch (powerupType) {
            case MatchShapeModel.PowerupType.RocketX: {
                    pts = scorePtsRocketX;
                    if (isComboTime) scoreFromComboPups += pts; else scoreFromPups += pts;
                }
                break;
            case MatchShapeModel.PowerupType.RocketY: {
                    pts = scorePtsRocketY;
                    if (isComboTime) scoreFromComboPups += pts; else scoreFromPups += pts;
                }
                break;
            case MatchShapeModel.PowerupType.RocketDouble: {
                    pts = scorePtsRocketDouble;
                    scoreFromComboPups += pts;
                    setComboActive(true);
                }
                break;
            case MatchShapeModel.PowerupType.RocketTriple: {
                    pts = scorePtsRocketTriple;
                    scoreFromComboPups += pts;
                }
                break;
            case MatchShapeModel.PowerupType.Bomb: {
                    pts = scorePtsBomb;
                    if (isComboTime) scoreFromComboPups += pts; else scoreFromPups += pts;
                }
                break;
            case MatchShapeModel.PowerupType.DoubleBomb: {
                    pts = scorePtsDoubleBomb;
                    scoreFromComboPups += pts;
                }
                break;
            case MatchShapeModel.PowerupType.Spinner: {
                    pts = scorePtsSpinner;
                    if (isComboTime) scoreFromComboPups += pts; else scoreFromPups += pts;
                }
                break;
            case MatchShapeModel.PowerupType.SpinnerBomb: {
                    pts = scorePtsSpinnerBomb;
                    scoreFromComboPups += pts;
                }
                break;
            case MatchShapeModel.PowerupType.SpinnerRocket: {
                    pts = scorePtsSpinnerRocket;
                    scoreFromComboPups += pts;
                }
                break;
            case MatchShapeModel.PowerupType.DoubleSpinner: {
                    pts = scorePtsDoubleSpinner;
                    scoreFromComboPups += pts;
                }
                break;
        }
        // A type matched by no case adds 0 and touches no bucket.
        score += pts;
        return pts;
    }

    /// <summary>
    /// Row and any type not listed decrement the row stock.
    /// </summary>
    public void useBooster(MatchBoosterView.Type which)
    {
        switch(which)
        {
            case MatchBoosterView.Type.Cell:
                boostRemainCell--;
                break;
            case MatchBoosterView.Type.Col:
                boostRemainCol--;
                break;
            case MatchBoosterView.Type.Row:
            default:
                boostRemainRow--;
                break;
        }
    }

    /// <summary>
    /// Points and the star flag depend on the booster type. Row and any unlisted type fall through
    /// to the row case, worth 400.
    /// </summary>
    public float scoreBooster(MatchBoosterView.Type which)
    {
        float pts = 0;
        switch (which)
        {
            case MatchBoosterView.Type.Cell:
                pts = scorePtsBoosterCell;
                boostScored2 = true;
                break;
            case MatchBoosterView.Type.Col:
                pts = scorePtsBoosterCol;
                boostScored1 = true;
                break;
            case MatchBoosterView.Type.Row:
            default:
                pts = scorePtsBoosterRow;
                boostScored3 = true;
                break;
        }
        score += pts;
        scoreFromBonusBoost += pts;
        return pts;
    }

    /// <summary>
    /// Pre-increments, so the first call after resetScore returns 1.
    /// </summary>
    public int nextStage() {
        stage++;
        return stage;
    }

    /// <summary>
    /// goalCount becomes the model's subgoal count, and stageMax becomes its move limit.
    /// </summary>
    public void setGoal(MatchGoalModel model) {

        // set number of checkpoint stars
        goalCount = model.subgoals.Length;

        // allow time per stage for ladders
        stageMax = model.getMoveLimit();
    }

    /// <summary>
    /// The base reset runs first, then this class's own state. Each booster stock returns to
    /// boostMax (1), and the combo flag is cleared so powerups in the next round start in the plain
    /// bucket.
    /// </summary>
    public override void resetScore() {
        base.resetScore();
        stage = 0;
        // give additional boosters
        boostRemainRow = boostMax;
        boostRemainCol = boostMax;
        boostRemainCell = boostMax;
        // reset summary points
        movesRemain = 0;
        boostScored1 = false;
        boostScored2 = false;
        boostScored3 = false;
        goalScored1 = false;
        goalScored2 = false;
        goalScored3 = false;
        scoreFromClear = 0;
        scoreFromPups = 0;
        scoreFromComboPups = 0;
        scoreFromGoal = 0;
        scoreFromBonusMove = 0;
        scoreFromBonusBoost = 0;
        setComboActive(false);
    }

}
