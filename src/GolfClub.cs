/*
 * Turns a touch or mouse drag into a golf shot. A press records the start point in both screen and
 * world space. Each held frame recomputes the force from the drag length and a direction pointing
 * away from the drag, then refreshes the arrow, the trajectory line, the cursor colour and the
 * power and angle readouts. A release with non-zero force passes both values to
 * gameDelegate.fireBall. startAim must set the start fields before computeAimPos runs, and stopAim
 * hides everything and reports a cancel whenever an aim was active.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GolfClub : MonoBehaviour {

	public IGolfGameDelegate gameDelegate;
	public GolfAudioModel audioModel;

	public SpriteRenderer aimArrow;
	public SpriteRenderer aimCursor;
	
	public TMP_Text aimPowerLabel;
	public TMP_Text aimPowerValue;
	public TMP_Text aimAngleLabel;
	public TMP_Text aimAngleValue;
	public GameObject aimCursorCanvas;

	public Camera mainCam;
	
	public GolfBall ball;
	
	public bool canFire;
	
	public bool aiming;
	public float aimTime;
	public float aimTimeMin = 0.1f;
	
	public int displayAimPower = 0;
	public int displayAimAngle = 0;
	
	public Vector3 aimPos;

	private Vector3 aimStartPos;
	private Vector2 inputStartPos;
	
	public Vector2 aimDir;

	// share line segments for trajectory line - one at start position
	public LineRenderer aimLine1;
	public bool aimDisabled=false;

	public float rescaleToSize = 32;
	
	public float aimFadeLineMin = 0.1f;
	public float aimFadeLineMax = 0.4f;
	public Anims.Modes aimCursorFadeMode = Anims.Modes.EaseOut;

	public float aimForce = 0.0f;
	public bool  aimForceTaught = false;
	/// <summary>
	/// While taut this tracks the peak force, and while loose it tracks the lowest force, so the
	/// taut/loose callbacks only fire after a swing larger than aimForceSoundChange.
	/// </summary>
	public float aimForceSoundLimit = 0.2f;
	public float aimForceSoundChange = 0.6f;
	
	public float aimAngleTickAngle = 0f;
	public float aimAngleTickTime = 0f;
	public float aimAngleTickLimit = 1f;
	public float aimAngleTickTimeLimit = 0.5f;

	private Color aimColorStart;
	private Color aimColorMid;
	private Color aimColorEnd;
	
	public Color colorCursorForceMin = Colors.grayDark();
	public Color colorCursorForceMax = Colors.redLt();
	
	/// <summary>
	/// The drag range, as a percent of the screen diagonal, that maps to force 0 through 1.
	/// </summary>
	public float aimDeltaMin = 1f;
	public float aimDeltaMax = 30f;

	/// <summary>
	/// World distance of the arrow from the start point at full force; force 0.5 puts it 10 units
	/// out.
	/// </summary>
	public float aimLineDistMax = 20f;

	/// <summary>
	/// Hysteresis bound for moving the readout panel; see setTextDirection.
	/// </summary>
	public float aimFlipAngle = -0.7f;
	
	private bool lastAimRight = true;
	
	public Vector3 statusPosRight;
	public Vector3 statusPosLeft;
	public Vector3 statusPosTop;
	public Vector3 statusPosBot;
	
	public Transform statusTextParent;
	
	public Text statusText;
	
	void Start () 
	{
		aimCursorCanvas.Deactivate();
		aimCursor.gameObject.Deactivate();
		aimArrow.gameObject.Deactivate();
		
		aimLine1.sortingLayerName = "fx_over";
		aimLine1.sortingOrder = 2;
		aimLine1.enabled = false;
		
		resetTextDirection();
	}

	void Update ()
	{
		updateInput();
	}
	
	private Vector3 convertToWorld(Vector2 inputPos)
	{
		Vector3 result = Vector3.zero;
		
		Ray inputRay = mainCam.ScreenPointToRay(inputPos);
		// Intersects the input ray with the z plane through the club. If the ray misses it, the
		// point is taken at the camera-to-club distance with z forced to the cursor depth.
		Plane gamePlane = new Plane(Vector3.back, this.transform.position); 
		float atD = 0f;
		if ( gamePlane.Raycast(inputRay, out atD) )
		{
			result = inputRay.GetPoint(atD);
		}
		else
		{
			result = inputRay.GetPoint( (this.transform.position - mainCam.transform.position).magnitude );
			result.z = aimCursor.transform.position.z;
		}
		return result;
	}
	
	
	
	/**
     * 
     * translates the input tap position to the world aim position,
     * updates the aim arrow, trajectory line and the power and angle readouts
	 */ 
	private void computeAimPos(Vector2 inputPos)
	{
		aimPos = convertToWorld(inputPos);
		// center of indicator
		aimCursor.transform.position = aimStartPos;
		
		// direction from start pos to updated aim pos
		Vector3 moveDir = (aimStartPos-aimPos);
		// shots are directed in opposite of pull direction, yo!
		
		aimLine1.SetPosition(0, aimStartPos);
	
		computeAimForce(inputPos);
		
		// Both tests matter: a drag inside aimDeltaMin can move the world point but still yields
		// force 0, and that shows no readouts.
		if ( moveDir.sqrMagnitude > 0.01f && aimForce > 0.0f )
		{
			statusTextParent.gameObject.Activate();
			
			Vector3 dirNorm = moveDir.normalized;
			
			// With a 330 px drag on a 1920x1080 screen the force is about 0.48, so the arrow sits
			// about 9.6 units out.
			aimArrow.transform.position = aimStartPos + dirNorm*aimForce*aimLineDistMax;
			aimLine1.SetPosition(1, aimArrow.transform.position);
			
			// Taking acos of y and negating it when x is positive gives a z rotation that lines
			// the sprite's local up axis up with the shot direction.
			float aimAngle = Mathf.Acos( dirNorm.y );
			if ( moveDir.x > 0 )
			{
				aimAngle = -aimAngle;
			}
			aimArrow.transform.eulerAngles = new Vector3( 0, 0, Mathf.Rad2Deg*aimAngle);
			
			// compute ball power from move distance
			displayAimPower = Mathf.RoundToInt(aimForce*100);
			aimPowerValue.text = Formatter.commaSep(displayAimPower);
			
			// compute display angle for ball shot
			float displayAngle = Mathf.Rad2Deg * Mathf.Acos( dirNorm.x );
			// The display angle is measured from +x and ranges from -180 to 180: straight up reads
			// 90 and straight down reads -90.
			if ( dirNorm.y < 0 )
			{
				displayAngle = -displayAngle;
			}
			displayAimAngle = Mathf.RoundToInt(displayAngle);
			
			// tick audio for threshold diffs
			if ( Time.timeSinceLevelLoad-aimAngleTickTime > aimAngleTickTimeLimit )
			{
				// With the default limits there is at most one tick per 0.5 s, and only after the
				// angle has moved over 1 degree from the last ticked angle; the rounded change
				// goes to clubAimUpdate.
				float angleDiff = Mathf.Abs( aimAngleTickAngle - displayAngle);
				if ( angleDiff > aimAngleTickLimit )
				{
					aimAngleTickTime = Time.timeSinceLevelLoad;
					aimAngleTickAngle = displayAngle;
					gameDelegate.clubAimUpdate(Mathf.RoundToInt(angleDiff));
				}
			}
			
			aimAngleValue.text = Formatter.commaSep(displayAimAngle);
			
			aimPowerLabel.color = Colors.white();
			aimAngleLabel.color = Colors.white();
			
		}
		else
		{
			statusTextParent.gameObject.Deactivate();
			
			// Collapses the trajectory line to zero length instead of disabling it.
			aimLine1.SetPosition(1, aimStartPos);
			
			aimPowerValue.text = string.Empty;
			aimAngleValue.text = string.Empty;
			
			aimPowerLabel.color = Colors.white(0);
			aimAngleLabel.color = Colors.white(0);
		}
		
		updateAimCursorColors();
		setTextDirection();
	}
	
	private void computeAimForce(Vector2 inputPos)
	{
		// aimDir is the screen-space pull direction, not the shot direction, and only
		// setTextDirection reads it.
		Vector2 aimDelta = inputPos - inputStartPos;
		float dPixels = aimDelta.magnitude;
		aimDir = aimDelta.normalized;
		
		// normalize pixels distance to fraction of arbitrary max screen size
		Vector2 theScreen = new Vector2(Screen.width, Screen.height);
		// The drag becomes a percent of the screen diagonal. On 1920x1080 (about 2203 px) a 330 px
		// drag is 15%, giving (15-1)/(30-1), about 0.48.
		float dRatio = 100f*dPixels/theScreen.magnitude;
		
		if ( aimDeltaMax > aimDeltaMin )
		{
			aimForce = Mathf.Clamp01((dRatio-aimDeltaMin)/(aimDeltaMax-aimDeltaMin));
		}
		else if ( dRatio > aimDeltaMax )
		{
			aimForce = 1f;
		}
		else if ( aimForce < aimDeltaMax )
		{
			aimForce = 0f;
		}
		
		// Hysteresis for the pull sounds. Starting loose with a low point of 0.1, a force of 0.75
		// exceeds it by 0.65 > 0.6 and calls clubAimTightened. After that the limit tracks the
		// peak until the force drops more than 0.6 below it.
		if ( aimForceTaught )
		{
			if ( aimForceSoundLimit < aimForce )
			{
				aimForceSoundLimit = aimForce;
			}
			if ( aimForceSoundLimit-aimForce > aimForceSoundChange )
			{
				aimForceTaught = false;
				gameDelegate.clubAimLoosened();
			}
		}
		else
		{
			if ( aimForceSoundLimit > aimForce )
			{
				aimForceSoundLimit = aimForce;
			}
			if ( aimForce-aimForceSoundLimit > aimForceSoundChange )
			{
				aimForceTaught = true;
				gameDelegate.clubAimTightened();
			}
		}
	}
	
	private void updateAimCursorColors()
	{
		// At zero force only the cursor stays visible, in the minimum colour; the arrow and line
		// become fully transparent.
		Color aimColorMid = Color.Lerp(colorCursorForceMin, colorCursorForceMax, aimForce);
		this.aimCursor.color = aimColorMid;
		if ( aimForce > 0.0 )
		{
			this.aimArrow.color = aimColorMid;
			this.aimLine1.startColor = aimColorMid;
			this.aimLine1.endColor = aimColorMid;
		}
		else
		{
			this.aimArrow.color = Colors.white(0.0f);
			this.aimLine1.startColor = this.aimArrow.color;
			this.aimLine1.endColor = this.aimArrow.color;
		}
	}
	
	private void updateInput()
	{
		// Touch takes priority over the mouse. A held press continues or starts an aim, and
		// release ends it.
		if ( gameDelegate.isShotInputActive() )
		{
			if ( !aimDisabled )
			{
				if ( aiming )
				{
					// fastest FPS you get is when you're taking shots...
					DeviceMonitor.highFPS();
					
					// continue aim
					if ( Input.touchCount > 0 )
					{
						Vector2 inputPos = Input.GetTouch(0).position;
						computeAimPos(inputPos);
					}
					else if ( Input.GetMouseButton(0) )
					{
						Vector2 inputPos = Input.mousePosition;
						computeAimPos(inputPos);
					}
					// stop aim
					else
					{
						// stopAim still runs after fireBall, so clubPullCancel follows every fired
						// shot as well.
						if ( gameDelegate != null && aimForce > 0.0 )
						{
							Vector3 moveDir = (aimStartPos-aimPos);
							gameDelegate.fireBall(moveDir.normalized, aimForce);
						}
						
						stopAim();
					}
				}
				else
				{
					if ( Input.touchCount > 0 )
					{
						Vector2 inputPos = Input.GetTouch(0).position;
						startAim(inputPos);
						computeAimPos(inputPos);
					}
					else if ( Input.GetMouseButton(0) )
					{
						Vector2 inputPos = Input.mousePosition;
						startAim(inputPos);
						computeAimPos(Input.mousePosition);
					}
				}
			}
			else if ( Input.touchCount <= 0 && !Input.GetMouseButton(0) )
			{
				// After a disabled press the club waits for every touch and button to be released,
				// so a held press can't begin an aim.
				aimDisabled = false;
			}
		}
		else
		{
			if ( Input.touchCount > 0 || Input.GetMouseButton(0) )
			{
				// A press made while shot input is inactive disables aiming unless the delegate
				// allows the input to resume.
				aimDisabled = !gameDelegate.allowInputResume();
			}
			else if ( aimDisabled )
			{
				aimDisabled = false;
			}
			// Any aim in progress is dropped whenever shot input is inactive.
			stopAim();
		}
	}
	
	private void setScaleToReference()
	{
		Vector3 screenZ = mainCam.transform.position;
		screenZ.z = aimCursor.transform.position.z;
		Vector3 leftWorld = screenZ + Vector3.left;
		Vector3 rightWorld = screenZ + Vector3.right;
		
		Vector2 leftScreen = RectTransformUtility.WorldToScreenPoint(mainCam, leftWorld);
		Vector2 rightScreen = RectTransformUtility.WorldToScreenPoint(mainCam, rightWorld);
		
		Vector2 screenScaleDelta = leftScreen-rightScreen;
		if ( screenScaleDelta.magnitude > Mathf.Epsilon )
		{
			// Keeps the cursor a fixed screen size: if 2 world units span 64 px, a rescaleToSize
			// of 32 gives scale 0.5.
			float curRscale = rescaleToSize/screenScaleDelta.magnitude;
			aimCursor.transform.localScale = curRscale*Vector3.one;
		}
	}
	
	private void startAim(Vector2 inputPos)
	{
		// fastest FPS you get is when you're taking shots...
		DeviceMonitor.highFPS();
		
		// The guard stops repeated presses from resetting the start point partway through an aim.
		if ( !aiming )
		{
			setScaleToReference();
		
			aiming = true;
			aimLine1.enabled = true;
			
			inputStartPos = inputPos;
			
			aimStartPos = convertToWorld(inputPos);
			aimTime = Time.timeSinceLevelLoad;
			aimCursor.gameObject.Activate();
			aimCursorCanvas.Activate();
			aimArrow.gameObject.Activate();
			
			aimPowerValue.text = string.Empty;
			aimAngleValue.text = string.Empty;
			
			gameDelegate.clubPullStart();
		}
	}
	
	private void stopAim()
	{
		if ( aiming )
		{
			aiming = false;
			aimLine1.enabled = false;
			aimCursor.gameObject.Deactivate();
			aimCursorCanvas.Deactivate();
			aimArrow.gameObject.Deactivate();
			
			gameDelegate.clubPullCancel();
		}
	}

	private void resetTextDirection()
	{
		lastAimRight = true;
		statusTextParent.localPosition = statusPosRight;
	}
	
	private void setTextDirection()
	{
		// The side changes only while there is force. From the right, the panel moves left once
		// the pull's x is above 0.7, and it moves back once x is below -0.7; the band in between
		// keeps the current side to stop flicker.
		if ( aimForce > 0.0f )
		{
			if ( lastAimRight )
			{
				if ( aimDir.x > -aimFlipAngle )
				{
					lastAimRight = false;
				}
			}
			else
			{
				if ( aimDir.x < aimFlipAngle )
				{
					lastAimRight = true;
				}
			}
		}
		
		if ( lastAimRight )
		{
			statusTextParent.localPosition = statusPosRight;
		}
		else
		{
			statusTextParent.localPosition = statusPosLeft;
		}
		
		// check final position after flip
		Vector3 finalPos = mainCam.WorldToScreenPoint(aimPowerValue.transform.position);
		// check end x outside virtual screen
		if ( finalPos.x < 0 )
		{
			// If the power value falls off the left or right edge, the panel moves above or below
			// the ball. Its x sits halfway between the side position and the top or bottom
			// position.
			if ( finalPos.y < Screen.height*0.5f )
			{
				statusTextParent.localPosition = new Vector3(0.5f*(statusPosRight.x+statusPosTop.x), statusPosTop.y, 0f);
			}
			else
			{
				statusTextParent.localPosition = new Vector3(0.5f*(statusPosRight.x+statusPosBot.x), statusPosBot.y, 0f);
			}
		}
		else if ( finalPos.x > Screen.width )
		{
			if ( finalPos.y < Screen.height*0.5f )
			{
				statusTextParent.localPosition = new Vector3(0.5f*(statusPosLeft.x+statusPosTop.x), statusPosTop.y, 0f);
			}
			else
			{
				statusTextParent.localPosition = new Vector3(0.5f*(statusPosLeft.x+statusPosBot.x), statusPosBot.y, 0f);
			}
		}
	}
	
	/**
	 * the ball has been dropped - wrap this up
	 **/
	public void drop()
	{
		// Ends any active aim, which hides the aiming visuals and reports a cancel.
		stopAim();
	}
}
