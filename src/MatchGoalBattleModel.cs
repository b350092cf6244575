/*
 * Battle goal asset that adds an enemy icon sprite.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Match Battle Goal", menuName = "Tether/Match/New Battle")]
public class MatchGoalBattleModel : MatchGoalModel
{
    
    [Space]

    public Sprite battleEnemyIcon;

}
