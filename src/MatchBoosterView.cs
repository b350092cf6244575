using UnityEngine;

/// <summary>
/// A booster button's view; the game session counts and scores boosters by its Type.
/// </summary>
public class MatchBoosterView : MonoBehaviour
{
    public enum Type
    {
        Row,
        Col,
        Cell
    }
}
