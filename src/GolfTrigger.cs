/*
 * Base trigger for GolfBall colliders: subclasses override doAction, which runs only while hitMax
 * is negative or hitCount is below hitMax.
 */
using UnityEngine;

public class GolfTrigger : MonoBehaviour {
	
	public int hitCount = 0;
	public int hitMax = 1;
	
	void Start () {
		reset();
	}
	
	public void reset(){
		hitCount = 0;
	}
	
	void OnTriggerEnter2D(Collider2D other){
		if(hitMax < 0 || hitCount < hitMax){
			GolfBall ball = other.gameObject.GetComponent<GolfBall>();
			if(ball!=null){
				hitCount++;
				doAction(ball);
			}
		}
	}
	
	protected virtual void doAction(GolfBall ball)
	{
		
	}
}
