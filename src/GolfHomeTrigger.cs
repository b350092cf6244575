/*
 * Reacts when a GolfBallDecoy enters the trigger; by default it calls enteredKillZone, and
 * subclasses may override doAction.
 */
using UnityEngine;

public class GolfHomeTrigger : MonoBehaviour {
	
	void OnTriggerEnter2D(Collider2D other){
		GolfBallDecoy ball = other.gameObject.GetComponent<GolfBallDecoy>();
		if(ball!=null){
			doAction(ball);
		}
	}
	
	protected virtual void doAction(GolfBallDecoy ball)
	{
		ball.enteredKillZone();
	}
	
}
