/*
 * Tracks one timed nudge. start records its source, power and delay, and addTime advances it,
 * spending the delay first, until elapsed time reaches a limit.
 */
using UnityEngine;

internal struct BubbleNudge {
	public Vector3 nudgeSource;
	public float nudgePower;
	public float nudgeTime;
	public float nudgeDelay;
	public bool bombNudge;
	public bool active;

	public void start( Vector3 source, float power, float delay, bool bomb ) {
		active = true;
		nudgeSource = source;
		nudgeTime = 0f;
		nudgeDelay = delay;
		nudgePower = power;
		bombNudge = bomb;
	}

	public void stop() {
		active = false;
	}

	public bool addTime( float deltaTime, float maxTime ) {
		// An inactive nudge reports itself as finished.
		if ( !active ) {
			return true;
		}

		if ( nudgeDelay > 0f ) {
			nudgeDelay -= deltaTime;
			// Leftover step time after the delay runs out counts as elapsed, e.g. delay 0.05 with
			// step 0.1 gives time 0.05.
			if ( nudgeDelay < 0f ) {
				nudgeTime += -nudgeDelay;
			}
		} else {
			nudgeTime += deltaTime;
		}

		return nudgeTime >= maxTime;
	}
}
