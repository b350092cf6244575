/*
 * Tells a GolfBall that enters this trigger that it entered a kill zone.
 */
using UnityEngine;

public class GolfTriggerKill : GolfTrigger {

	protected override void doAction(GolfBall ball)
	{
		ball.enteredKillZone();
	}
}
