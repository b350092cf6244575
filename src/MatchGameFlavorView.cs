using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The flavour of a match round: a record of the moments the game calls out (matches, cascades,
/// goals, powerups, the end), in order, cleared when a round restarts.
/// </summary>
public class MatchGameFlavorView : MonoBehaviour
{
    public enum Event
    {
        OutOfTime,
        GoalCompleted,
        GoalAdvanced,
        CascadeMatch,
        Match3,
        GameCompleted,
        OutOfMoves,
        BoardLocked,
        PowerupCreatedRocket,
        PowerupCreatedBomb,
        PowerupCreatedSpin,
        SpinComboCompleted,
        PregameTipsShow,
        PregameTipsHide
    }

    public static readonly List<Event> events = new List<Event>();
    public static readonly List<MatchShapeModel.PowerupType> powerups = new List<MatchShapeModel.PowerupType>();

    public static void Restart()
    {
        events.Clear();
        powerups.Clear();
    }

    public static void triggerEvent(Event evt, Vector3 pos = default)
    {
        events.Add(evt);
    }

    public static void powerupTriggered(MatchShapeModel.PowerupType powerupType, Vector3 pos)
    {
        powerups.Add(powerupType);
    }
}
