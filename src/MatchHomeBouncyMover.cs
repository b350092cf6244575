/*
 * Drops an object under gravity after a frame delay and bounces it off a fixed ground height
 * forever, playing a squash-and-stretch scale animation on each landing. The coroutine drives the
 * position and starts the landing animation by setting landAnimActive. Update then advances that
 * animation on its own until it ends and resets the scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MatchHomeBouncyMover : MonoBehaviour
{
	public float startVel = -100f;
	public float gravity;
	public float bounceVel = 100f;
	public float groundHeight = -100f;

	public int delayFrames = 5;

	public float landAnimTime = 0.45f;
	public float landAnimTimeMax = 0.45f;
	public Vector2 landAnimScale = Vector3.one;

	public int bounceDelayFrames3 = 0;

	Vector3 vel;
	Transform mTransform;

	void Awake()
	{
		mTransform = transform;
	}

	void Start()
	{
		vel.y = startVel;
		StartCoroutine( updateAnimation() );
	}

	void Update()
	{
		if( landAnimActive ) updateLandAnimation();
	}


	IEnumerator updateAnimation()
	{
		while( delayFrames > 0 )
		{
            delayFrames--;
			yield return null;
		}

		while(true)
		{
			Vector3 pos = mTransform.localPosition;
			// Only the y velocity changes; with the default positive bounceVel, gravity must be
			// negative to bring the object back down.
			vel.y += gravity * Time.deltaTime;
			pos += vel * Time.deltaTime;

			if( (pos.y - groundHeight) < 0 )
			{
				pos.y = groundHeight;
				vel.y = bounceVel;
				beginLandAnimation();
                // While these frames pass, the clamped position is not yet written, so the object
                // holds still.
                int bounceDelay = bounceDelayFrames3;
				while( bounceDelay > 0 ) { bounceDelay--; yield return null; }
			}
			mTransform.localPosition = pos;
			yield return null;
		}
	}


	////////////////////////////////////////////////////////////	Land Animation

	bool landAnimActive;
	public AnimationCurve landAnimWidthCurve;
	public AnimationCurve landAnimHeightCurve;

	void beginLandAnimation()
	{
		landAnimActive = true;
		landAnimTime = 0;
	}

	void updateLandAnimation()
	{
		landAnimTime += Time.deltaTime;

		if( landAnimTime >= landAnimTimeMax )
		{
			landAnimActive = false;
			mTransform.localScale = Vector3.one;
			return;
		}

		float t = Anims.getPct( landAnimTime, landAnimTimeMax, Anims.Modes.Linear );
		float wt = Anims.getPct( t, 1, Anims.Modes.CustomCurve, landAnimWidthCurve );
		float ht = Anims.getPct( t, 1, Anims.Modes.CustomCurve, landAnimHeightCurve );
		// The width and height curves give separate lerp factors between landAnimScale.x and
		// landAnimScale.y; e.g. with scale (1, 1.3), a width curve value of 1 gives an x scale of
		// 1.3.
		mTransform.localScale = new Vector3( 
			Mathf.Lerp( landAnimScale.x, landAnimScale.y, wt ),
			Mathf.Lerp( landAnimScale.x, landAnimScale.y, ht ),
			1 );
	}
}
