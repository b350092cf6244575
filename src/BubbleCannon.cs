/*
 * Turns touch or mouse input into aiming and firing for the bubble currently loaded into the
 * cannon. Each frame Update polls input; while the pointer is held, computeAimPos maps it to a
 * world point, then updateAimCursor fades in the cursor and dots, and projectAimLines casts
 * against the boundaries to lay out a dotted path, straight or with one bounce. On release the
 * loaded shape is handed to gameDelegate.fireBubble if the aim angle is within aimAngLimit.
 * loadBubble must supply nextShape first, because setAim refuses to start aiming without one.
 * aimPos, aiming, aimTime and the pooled dots array are shared between these steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class BubbleCannon : MonoBehaviour
{
	public Sprite[] reticleSprites;

	public IBubbleGameDelegate gameDelegate;
	public BubbleAudioModel audioModel;
	public SpriteRenderer aimCursor;
    public BubbleShape nextShape;

	public Image BackgroundImage;

	public bool canFire;
	public bool aiming;
	public float aimTime;
	public float aimTimeMin = 0.1f;
	public float aimFadeLineMin = 0.1f;
	public float aimFadeLineMax = 0.4f;
	public Anims.Modes aimCursorFadeMode = Anims.Modes.EaseOut;

	public ParticleSystem wallHitParticles;

	public GameObject dotPrefab;

	public SpriteRenderer[] dots;
	public Gradient aimDotsGradient;
	public Vector3 aimPos;

	public LineRenderer aimLine1;
	public bool aimDisabled;

	public float aimLimit = 10;
	/// <summary>
	/// Maximum aim angle in degrees, measured from straight up.
	/// </summary>
	public float aimAngLimit = 85;

	public Color colorCursorGood = Colors.grayDark(1f);
	public Color colorCursorBad = Colors.redLt(1f);

	Color aimColorStart;
	Color aimColorMid;
	Color aimColorEnd;

	public float aimDirFingerSize = 60;

	public float aimLineDepth = 5;
	public float aimLineDistMin = 80;
	public float aimLineDistMax = 500;
	public float aimLineBounceDistance = 100;
	/// <summary>
	/// Length of the circle cast that looks for boundaries; the dotted line itself is limited by
	/// aimLineDistMin and aimLineDistMax.
	/// </summary>
	public float aimLineCheck = 2000;
	public Text statusText;

	void Start()
	{
		if (aimCursor.gameObject.activeInHierarchy)
		{
			aimCursor.gameObject.SetActive (false);
		}
		aimLine1.sortingLayerName = "fx_under";
		aimLine1.sortingOrder = 2; 

		aimLine1.enabled = false;

		if (wallHitParticles != null)
		{
			wallHitParticles.gameObject.SetActive (false);
		}
	}

	void Update()
	{
		updateInput();
	}

	public void clearShapes()
	{
		if (nextShape != null)
		{
            nextShape.deactivate();
			nextShape = null;
		}

		BubbleShape[] childShapes = gameObject.GetComponentsInChildren<BubbleShape>();
		if (childShapes.Length > 0)
		{
			for (int i = 0; i < childShapes.Length; i++)
			{
                childShapes[i].deactivate();
			}
		}

		if (wallHitParticles != null)
		{
			wallHitParticles.gameObject.SetActive (false);
		}
	}

	void projectAimLines()
	{
		Vector3 dir = aimPos - transform.position;
		Vector3 dirNorm = dir.normalized;

		Vector3 aimLineDepthVec = Vector3.forward * aimLineDepth;

		float hitDist = aimLineDistMax;
		Vector3 bounceHitPt = Vector3.zero;
		Vector3 bounceHitPt2 = Vector3.zero;

		float castRad = 50;

		if(nextShape != null)
		{
			// Casts with the bubble's actual fired radius, so the line ends where the bubble's
			// edge, not its centre, would touch a wall.
			castRad = nextShape.scaleCollider * nextShape.scaleFire * nextShape.transform.localScale.x * nextShape.circleCollider.radius;
		}
		
		int layerMask = Layers.MaskIn(Layers.Preset.Boundary);
		
		RaycastHit2D hit = Physics2D.CircleCast(transform.position, castRad, dirNorm, aimLineCheck, layerMask);

		float bounceLength = 0;

		if(hit.collider != null)
		{
			BubbleBoundary baseboundary = hit.collider.gameObject.GetComponent<BubbleBoundary>();

			// Only Base boundaries produce a bounce segment; any other boundary just shortens the
			// line.
			if(baseboundary != null && baseboundary.type == BubbleBoundary.Type.Base)
			{
				if(hit.distance < aimLineDistMax)
				{
					hitDist = hit.distance - castRad;

					float impactDot = Vector3.Dot(dirNorm, hit.normal);
					// Reflects the direction about the hit normal, d - 2b(d·n)n, scaled by the
					// collider material's bounciness b; with b = 1 this is a mirror reflection.
					Vector3 dirReflect = dirNorm + hit.collider.sharedMaterial.bounciness * -2f * impactDot * new Vector3(hit.normal.x, hit.normal.y, 0);
					Vector3 hitCenter = new Vector3(hit.centroid.x, hit.centroid.y, aimLineDepth);
					float bounceDist = aimLineDistMax - hit.distance;

					bounceHitPt = hitCenter;
					// The bounce segment is at least aimLineBounceDistance long, even when the hit
					// is close to aimLineDistMax.
					bounceLength = Mathf.Max(aimLineBounceDistance, bounceDist);
					bounceHitPt2 = hitCenter + dirReflect * bounceLength;
				}
			}
			else if(hit.distance < aimLineDistMax)
			{
				// Stops two radii short of non-bouncing boundaries, so the line ends clearly
				// before the obstacle.
				hitDist = hit.distance - castRad * 2;
			}
		}
	
		// If the path is shorter than aimLineDistMin, nothing is recomputed and the previous dots
		// stay as they were.
		if (hitDist > aimLineDistMin)
		{
			Vector3 from = transform.position + dirNorm * (aimLineDistMin) + aimLineDepthVec;
			Vector3 to = transform.position + dirNorm * (hitDist) + aimLineDepthVec;

			Vector3 delta = to - from;
			float dist = delta.magnitude * 0.5f;

			Vector3 mid = from + delta.normalized * dist;

			Vector3[] pts = null;

			// bounceHitPt stays at Vector3.zero when there was no bounce, so zero works as the "no
			// bounce" marker here and below.
			if(bounceHitPt == Vector3.zero)
			{
				from.z = 0;
				mid.z = 0;
				to.z = 0;

				pts = new Vector3[] { from, mid, to };

				if (wallHitParticles != null)
				{
					wallHitParticles.gameObject.SetActive (false);
				}
			}
			else
			{
				from.z = 0;
				bounceHitPt.z = 0;
				bounceHitPt2.z = 0;

				
				pts = new Vector3[] { from, bounceHitPt, bounceHitPt2};


				if (wallHitParticles != null)
				{
					wallHitParticles.transform.position = bounceHitPt + new Vector3 (0, wallHitParticles.shape.radius);
					wallHitParticles.gameObject.SetActive (true);
				}

			}
			
			// Twenty is the capacity of the line; it is trimmed to the number of points actually
			// placed. Resetting it each call keeps the dots check below from rebuilding the pool
			// after the last frame's trim.
			aimLine1.positionCount = 20;
			
			if (dots == null || dots.Length != aimLine1.positionCount)
			{
				dots = new SpriteRenderer[aimLine1.positionCount];
				
				for (int i = 0; i < dots.Length; i++)
				{
					dots[i] = (Instantiate(dotPrefab, Vector3.zero, Quaternion.identity) as GameObject).GetComponent<SpriteRenderer>();
					dots[i].color = dots[i].color.alpha(0);
				}
			}
		
			// With defaults the dot spacing is 500 / 20 = 25 units; a bounce spreads the combined
			// length over the same 20 slots.
			float dotW = (aimLineDistMax) / aimLine1.positionCount;
			
			if(bounceHitPt != Vector3.zero)
			{
				float totalBounceDist = aimLineDistMax + bounceLength;
				dotW = totalBounceDist / aimLine1.positionCount;
			}
			
			int curPos = 1;
			aimLine1.SetPosition (0, from);
			float remDist = 0;
			
			// Walks each segment and drops a point every dotW. remDist carries the leftover into
			// the next segment, so spacing stays even around the bounce corner. Example: pdist 60
			// and dotW 25 give points at 25 and 50, then remDist becomes 50 - 60 = -10, so the
			// next segment's first point sits 15 along it.
			for (int p = 0; p < pts.Length-1; p++)
			{
				Vector3 pdir = (pts [p + 1] - pts [p]);
				float pdist = pdir.magnitude;
				
				pdir.Normalize ();
				
				// Stops a full spacing before the segment end, so no dot lands exactly on the wall
				// point.
				while (remDist < pdist - dotW)
				{
					remDist += dotW;
					aimLine1.SetPosition (curPos, pts [p] + (remDist  * pdir));
					curPos++;
				}
				
				remDist = dotW - (pdist - remDist);
				remDist -= dotW;
			}
			
			// Trims the line to the points placed; index 0 is the start point set above.
			aimLine1.positionCount = curPos;
			
			
			for (int i = 0; i < aimLine1.positionCount; i++)
			{
				dots[i].transform.position = aimLine1.GetPosition(i);
				dots[i].gameObject.Activate();
			}
			
			//hide extra dots for bounce
			if(bounceHitPt != Vector3.zero)
			{ 
				if((aimLine1.GetPosition(aimLine1.positionCount-1) - bounceHitPt).magnitude < dotW)
				{
					dots[aimLine1.positionCount-1].gameObject.Deactivate();
				}
			}

			// Hides pooled dots beyond the points used this frame.
			for (int i = aimLine1.positionCount; i < dots.Length; i++)
			{
				dots[i].gameObject.Deactivate();
			}
		}
	}
	
	void updateAimCursor()
	{
		// Seconds since aiming started, recorded by setAim. The cursor stays invisible for the
		// first aimTimeMin seconds (0.1 by default), so quick taps don't flash it.
		float aimPct = Time.timeSinceLevelLoad - aimTime;
		
		if (aimPct > aimTimeMin)
		{
			aimCursor.color = aimCursor.color.alpha(1);
		}
		else
		{
			aimCursor.color = aimCursor.color.alpha(0);
		}
		
		float endPct = Anims.getPct(aimPct - aimFadeLineMin, aimFadeLineMax, aimCursorFadeMode);
		
		aimColorMid = aimColorMid.alpha(endPct);

        if(dots.Length >= aimLine1.positionCount)
        {
            // Counts the active dots and colours the first dotCount of them; projectAimLines
            // activates dots from index 0 upward, so these are the visible ones.
            int dotCount = dots.Where(d => d.gameObject.activeSelf).Count();
            for (int i = 0; i < dotCount; i++)
            {
                // Spreads the gradient across the visible dots, then fades them from transparent
                // by endPct.
                dots[i].color = aimDotsGradient.Evaluate((float)i / dotCount);
                dots[i].color = Color.Lerp(dots[i].color.alpha(0), dots[i].color, endPct);
            }
        }
	}
	void computeAimPos(Vector2 inputPos)
	{
		Ray screenPos = Camera.main.ScreenPointToRay(inputPos);
	
		// A plane facing the camera through the cannon, so aimPos gets the cannon's depth.
		Plane pointerPlane = new Plane(Vector3.back, transform.position);

		float dist = 0;

		if(pointerPlane.Raycast(screenPos, out dist))
		{
			aimPos = screenPos.GetPoint(dist);
		}
		else
		{
			Vector3 camToPtrDiff = transform.position - Camera.main.transform.position;
			aimPos = screenPos.GetPoint(camToPtrDiff.magnitude);

			float zValue = aimCursor.transform.position.z;

			aimPos.z = zValue;
		}
	
		Vector3 aimDirToAimPos = aimPos - transform.position;
		Vector3 aimDirToAimPosNormal = aimDirToAimPos.normalized;
		
		// Places the cursor aimDirFingerSize units (60 by default) further along the aim
		// direction, beyond the pointer itself.
		aimCursor.transform.position = aimPos + aimDirToAimPosNormal * aimDirFingerSize;

		
		// acos of the normalized direction's y is the angle from straight up; aiming horizontally
		// gives 90°, which is at least the default 85 and so marks the aim as bad and hides the
		// line.
		if (Mathf.Acos(aimDirToAimPosNormal.y) * Mathf.Rad2Deg >= aimAngLimit)
		{
			aimCursor.color = colorCursorBad;
			aimLine1.enabled = false; 
		}
		else if (nextShape != null)
		{
			aimCursor.color = nextShape.color;

			// Rainbow powerups get a white cursor instead of the shape colour.
			if (nextShape.powerupType == BubbleShape.PowerupType.Rainbow)
			{
				aimCursor.color = Color.white;
			}

        }
		else
		{
			aimCursor.color = colorCursorGood;
		}
		
		updateAimCursor();
		projectAimLines();
	}

	void updateInput()
	{
		if (gameDelegate.isInputActive())
		{
			if (!aimDisabled)
			{
				// While aiming, holding a touch or the mouse keeps updating the aim; letting go
				// falls through to the release branch.
				if (aiming)
				{
					DeviceMonitor.highFPS();

					if(Input.touchCount > 0)
					{
						computeAimPos(Input.GetTouch(0).position);
					}
					else if(Input.GetMouseButton(0))
					{
						computeAimPos(Input.mousePosition);
					}
					else	//release aim 
					{
						Vector3 aimDirToAimPos = aimPos - transform.position;
						
						// Fires only within the angle limit. nextShape is cleared only when
						// fireBubble returns true, so a refused shot leaves the bubble loaded, and
						// aiming ends either way.
						if (Mathf.Acos(aimDirToAimPos.normalized.y) * Mathf.Rad2Deg < aimAngLimit && gameDelegate != null && nextShape != null && gameDelegate.fireBubble(nextShape, aimDirToAimPos.normalized))
						{
							nextShape = null;
						}

						setAim(false);
					}
				}
				else if(Input.touchCount > 0)
				{
					setAim(true);
					
					computeAimPos(Input.GetTouch(0).position);
				}
				else if(Input.GetMouseButton(0))
				{
					setAim(true);

					computeAimPos(Input.mousePosition);
				}
			}
			else if(Input.touchCount <= 0 && !Input.GetMouseButton(0)) //clear out false input from control
			{
				aimDisabled = false;
			}
		}
		else
		{
			// A press made while input is inactive disables aiming unless allowInputResume says
			// otherwise, so that press must be lifted before a new aim can start.
			if(Input.touchCount > 0 || Input.GetMouseButton(0)) //need release aim after clicked
			{
				aimDisabled = !gameDelegate.allowInputResume();
			}
			else if(aimDisabled)
			{
				aimDisabled = false;
			}
			
			if (aiming)
			{
				setAim(false);
			}
		}
	}

	void setAim(bool enabled)
	{
		// Wall particles are hidden on every disable call, even when aiming was already off.
		if (enabled)
		{
			DeviceMonitor.highFPS();
        }
        else if (wallHitParticles != null)
		{
			wallHitParticles.gameObject.SetActive (false);
        }

        if (enabled != aiming)
		{
			// Aiming cannot begin without a loaded shape.
			if (nextShape == null && enabled)
			{
				aiming = false;
			}
			else
			{
				aiming = enabled;
			}
			
			aimCursor.gameObject.SetActive(aiming);
			
			if (aiming)
			{
				aimCursor.color = aimCursor.color.alpha(0);
				
				// Start time used by updateAimCursor for its fade-in timing.
				aimTime = Time.timeSinceLevelLoad;
			}
			else
			{
				foreach (SpriteRenderer dot in dots)
				{
					dot.color = dot.color.alpha(0);
					dot.gameObject.Deactivate();
				}
			}
		}
	}

	public void loadBubble(BubbleShape shape)
	{
        nextShape = shape;
		// Parents the shape to the cannon while keeping its world position, then moves it onto the
		// cannon.
		nextShape.transform.SetParent(transform, true);
		nextShape.moveShift(transform.position, 0);
        nextShape.returnToScale(true, 0, false);
        nextShape.disableCollision();

		aimLine1.colorGradient = shape.trail.colorGradient;

		// Takes the colour keys from the shape's trail but keeps the dot gradient's own alpha
		// keys.
		aimDotsGradient.SetKeys(shape.trail.colorGradient.colorKeys, aimDotsGradient.alphaKeys);
		
		// The true argument includes particle systems on inactive children.
		ParticleSystem[] pSys = nextShape.GetComponentsInChildren<ParticleSystem>(true);
		
		foreach (ParticleSystem pSy in pSys)
		{
			pSy.Play();
		}
        
        if (shape.powerupType == BubbleShape.PowerupType.Rainbow)
		{
			// Rainbow shapes use the last reticle sprite; other shapes pick their sprite by
			// colorIndex.
			aimCursor.sprite = reticleSprites.Last();
			aimColorStart = aimLine1.colorGradient.colorKeys.First().color;
			aimColorEnd = aimLine1.colorGradient.colorKeys.Last().color;
			aimColorStart = aimColorStart.alpha(0);
			aimColorEnd = aimColorEnd.alpha(0);
        }
        else
		{
            aimCursor.sprite = reticleSprites[shape.colorIndex];

            // GradientColorKey is a struct, so the edited copies must be written back into the
            // array and passed to SetKeys. The gradient's transparency still comes from the kept
            // alphaKeys.
            GradientColorKey [] gck = aimDotsGradient.colorKeys;
            GradientColorKey gc1 = gck.First();
            GradientColorKey gc2 = gck.Last();

			aimColorStart = shape.color.alpha(0);
            aimColorEnd = aimColorStart.alpha(0);

			gc1.color = aimColorStart;
			gc2.color = aimColorStart;
			gck[0] = gc1;
			gck[gck.Length - 1] = gc2;
			aimDotsGradient.SetKeys(gck, aimDotsGradient.alphaKeys);
		}
	}

}
