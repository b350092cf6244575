/*
 * Scoring callbacks for a match board, each with a position: objectives and subgoals by index and
 * length, powerups, and fill, run and cross matches by tile type.
 */
using UnityEngine;

public interface IMatchScoringDelegate
{
    void scoreObjective(int which, int len, Vector3 pos, MatchGoalModel.ScoreType scoreType, MatchShapeModel tileModel = null);
    void scoreSubgoalComplete(int which, int len, Vector3 pos);
    void scorePowerup(MatchShapeModel.PowerupType powerupType, Vector3 pos);
    void scoreFill(int len, MatchShapeModel.Type type, Vector3 pos);
    void scoreRun(int len, MatchShapeModel.Type type, Vector3 pos);
    void scoreCross(int len, MatchShapeModel.Type type, Vector3 pos);
}
