/*
 * Ladder goal asset that adds a tile count per ladder.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Match Ladder Goal", menuName = "Tether/Match/New Ladder")]
public class MatchGoalLadderModel : MatchGoalModel {
    public int tilesInLadder = 3;
}
