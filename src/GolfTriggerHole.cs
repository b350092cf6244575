/*
 * Tells a GolfBall that enters this trigger that it reached the hole.
 */
using UnityEngine;

public class GolfTriggerHole : GolfTrigger {

	protected override void doAction(GolfBall ball)
	{
		ball.enteredHole();
	}
}
