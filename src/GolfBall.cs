/*
 * Runs one pooled golf ball through a small state machine. prepareBall or copyBall sets it up,
 * launch puts it in flight, and Update then runs the flight step every frame. That step ends when
 * the ball slows to a stop, crosses the kill rectangle or is sent into the hole. While the ball is
 * in flight, a downward raycast switches drag, gravity scale and wind between ground and air
 * values, and the measured speeds set the volume of the looping roll and flight sounds. Every
 * state change goes through changeMoveState, which stops the loops and wind when leaving flight
 * and starts them at zero volume when entering it. Outcomes are reported through gameDelegate.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class GolfBall : MonoBehaviour
{
    /// <summary>
    /// Count of valid colour indexes: setColorIndex treats 0 to GolfBallColorMax - 1 as a custom
    /// colour, so ballColors and allTrails need at least this many entries.
    /// </summary>
    public static int GolfBallColorMax = 6;
    public enum BallType
    {
        Default,
        CustomColor,
        Premium,
    }

    public enum MoveState
    {
        Inactive,   // not visible
        Ready,      // static and visible
        InFlight,   // visible and moving
        InHole,     // in the hole and not visible
		Teleporting,
    }

    [TabGroup("Hidden")]
    public IGolfGameDelegate gameDelegate;
    [TabGroup("Hidden")]
	public GolfAudioModel audioModel;
    [TabGroup("Hidden")]
    public MoveState moveState = MoveState.Inactive;
    /// <summary>
    /// Seconds since the last changeMoveState. Update adds deltaTime to it, and updateFlightRB uses
    /// it to skip the first frame of a flight.
    /// </summary>
    [TabGroup("Hidden")]
    private float moveStateTime = 0;
    [TabGroup("Hidden")]
    public Color color;
    [TabGroup("Hidden")]
    public BallType ballType = BallType.Default;
    [TabGroup("Hidden")]
    public SpriteRenderer image;
    [TabGroup("Hidden")]
    public CircleCollider2D circleCollider;
    [TabGroup("Hidden")]
    public int ballColorIndex = 0;      // index into ballColors, 0 for default
    /// <summary>
    /// Last ballColorIndex seen by Update; a mismatch makes Update reapply the colour. It starts at
    /// 0, so a ball left at index 0 is not recoloured on its first frame.
    /// </summary>
    private int lastBallColor;
    [TabGroup("Hidden")]
    public Color[] ballColors;
    [TabGroup("Hidden")]
    public SpriteRenderer shadow;
    [TabGroup("Hidden")]
    public Vector2 shadowAlphaRange;
    [TabGroup("Hidden")]
    public Vector2 shadowAlphaHeight;
    [TabGroup("Hidden")]
    public TrailRenderer trail;
    [TabGroup("Hidden")]
    public TrailRenderer[] allTrails;
    private GameObject powerupObj = null;
    /// <summary>
    /// Set by launch to the force vector passed to AddForce, and copied by copyBall.
    /// </summary>
    [TabGroup("Hidden")]
    public Vector3 fireVel = Vector3.zero;
    /// <summary>
    /// Last speeds measured by updateFlightRB, on the ground (along the surface) and in the air;
    /// they keep their values after the ball stops.
    /// </summary>
    [TabGroup("Hidden")]
    public float lastGroundVel = 0;
    [TabGroup("Hidden")]
    public float lastAirVel = 0;
    /// <summary>
    /// True while the downward raycast hits ground, and forced true when leaving flight; it is
    /// passed to killBall.
    /// </summary>
    private bool nearGround = false;
    private Vector3 lastPos = Vector3.zero;
    private float lastPosTime = 0;
    /// <summary>
    /// Seconds in a row the ball has been slow enough to stop; passing resetVelTimeMax ends the
    /// flight.
    /// </summary>
    [TabGroup("Hidden")]
    public float resetVelTime;

    //--------------------------------------------------------------------------
    //
    //  Customization Methods
    //

    public static GolfBall prepareBall(GameObject obj, Vector2 size, int colorIndex = 0)
    {
        // reset runs first so the scale is back to one before scaleToSize measures the sprite
        // bounds. The colour index is applied last because reset recolours from the old type.
        var shape = obj.GetComponent<GolfBall>();
        shape.reset();
        shape.scaleToSize(size);
        shape.setColorIndex(colorIndex);
        return shape;
    }

    /// <summary>
    /// Spawns a fresh ball and copies parent, position, fireVel, kill limits, type and colour;
    /// velocity, spin and move state are not copied here.
    /// </summary>
    public static GolfBall copyBall(GolfBall shape)
    {
        var copy = GolfBallSpawner.instance.spawnBall(shape.gameDelegate, shape.audioModel);
        copy.mTransform.SetParent(shape.mTransform.parent);
        copy.mTransform.position = shape.mTransform.position;
        copy.fireVel = shape.fireVel;
        copy.killMax = shape.killMax;
        copy.killMin = shape.killMin;
        // setColorIndex overwrites ballType from the index, so a Premium source yields a
        // CustomColor copy.
        copy.ballType = shape.ballType;
        copy.setColorIndex(shape.ballColorIndex);
        return copy;
    }

    /// <summary>
    /// Brings the ball back to an inactive, motionless state with air drag, minimum angular drag,
    /// no wind, a hidden and cleared trail, and a new name.
    /// </summary>
    private void reset()
    {
        bounces = 0;
        mTransform.localScale = Vector3.one;
        mTransform.eulerAngles = Vector3.zero;
        image.transform.eulerAngles = Vector3.zero;
        moveState = MoveState.Inactive;
        moveStateTime = 0;
        mRB.velocity = Vector3.zero;
        mRB.angularVelocity = 0;
        mRB.drag = linearDragAir;
        mRB.angularDrag = angularDragMin;
        mWind.force = Vector2.zero;
        setColor();
        disableTrail();
        setName();
    }

    private void setName()
    {
        // NameIndex is static, so names count up across all balls: ball 0, ball 1, and so on.
        name = "ball " + NameIndex++;
    }

    /// <summary>
    /// An index such as -1 or 6 falls back to the white default ball at index 0; any index inside
    /// the range becomes CustomColor.
    /// </summary>
    private void setColorIndex(int index)
    {
        if(index < 0 || index >= GolfBallColorMax)
        {
            ballType = BallType.Default;
            ballColorIndex = 0;
        }
        else
        {
            ballType = BallType.CustomColor;
            ballColorIndex = index;
        }
        setColor();
    }

    /// <summary>
    /// CustomColor and Premium take both colour and trail from the arrays at ballColorIndex,
    /// turning the current trail off before switching. Default sets white and keeps whichever trail
    /// is current.
    /// </summary>
    private void setColor()
    {
        switch(ballType)
        {
            case BallType.CustomColor:
            case BallType.Premium:
                color = ballColors[ballColorIndex];
                trail.gameObject.Deactivate();
                trail = allTrails[ballColorIndex];
                trail.gameObject.Activate();
                break;
            default:
                color = Colors.white();
                break;
        }
        image.color = color;
    }

    /// <summary>
    /// Stops both the normal and the streak loops, because changeMoveState may have started either
    /// set.
    /// </summary>
    public void deactivate()
    {
        if(powerupObj != null)
        {
            powerupObj.transform.SetParent(transform.parent);
            powerupObj.SetActive(false);
            powerupObj = null;
        }

        audioModel.StopLoop(audioModel.ballRolling);
        audioModel.StopLoop(audioModel.ballInFlight);

        audioModel.StopLoop(audioModel.ballRollingStreak);
        audioModel.StopLoop(audioModel.ballInFlightStreak);

		disableTrail();
		gameObject.SetActive(false);
    }

    public void setPowerup(GameObject obj)
    {
        powerupObj = obj;
    }

    private void enableTrail()
    {
        trail.gameObject.Activate();
    }

    /// <summary>
    /// Clear drops the old trail points, so the next activation does not draw a streak from an
    /// earlier position.
    /// </summary>
    private void disableTrail()
    {
        trail.Clear();
        trail.gameObject.Deactivate();
    }

    //--------------------------------------------------------------------------
    //
    //  Events
    //

    private void Awake()
    {
        mTransform = transform;
        // GetComponentInChildren also searches this object; every physics method here needs both
        // components.
        mRB = gameObject.GetComponentInChildren<Rigidbody2D>();
        mWind = gameObject.GetComponentInChildren<ConstantForce2D>();

        disableTrail();
    }

    private void OnEnable()
    {
        // Pooled balls come back at unit scale; scaleToSize or returnToScale then apply the real
        // size.
        mTransform.localScale = Vector3.one;
    }

    //--------------------------------------------------------------------------
    //
    //  Layout Methods
    //

    public void scaleToSize(Vector3 size)
    {
        // bounds are in world space, so the measurement includes the current scale. Example: a
        // sprite 2 units wide and a size of (1,1) give a radius of 1 and a targetScale of
        // (0.5,0.5,1).
        var imageSize = image.bounds.size.x;    // circular, so doesn't matter which axis we check
        circleCollider.radius = imageSize * 0.5f;
        targetScale = new Vector3(size.x/imageSize, size.y/imageSize, 1);
        mTransform.localScale = targetScale;
    }

    /// <summary>
    /// Only the x scale values are passed to Anims.scale: a 1 s spring when bouncy, otherwise a 0.3
    /// s ease-out, both after delay. Without animation the full targetScale vector is set at once.
    /// </summary>
    public void returnToScale(bool animated=true, float delay=0, bool bouncy=false)
    {
        if(animated)
        {
            var startScale = mTransform.localScale.x;
            if(bouncy)
            {
                StartCoroutine(Anims.scale(mTransform, startScale, targetScale.x, 1, delay, Anims.Modes.Spring));
            }
            else
            {
                StartCoroutine(Anims.scale(mTransform, startScale, targetScale.x, 0.3f, delay, Anims.Modes.EaseOut));
            }
        }
        else
        {
            mTransform.localScale = targetScale;
        }
    }

    public void killAnims()
    {
        // Stops every coroutine on this ball, including scale animations from returnToScale.
        StopAllCoroutines();
    }

    //--------------------------------------------------------------------------
    //
    //  Public Methods
    //

    public void setOnTee(bool animated=false)
    {
        changeMoveState(MoveState.Ready);
    }

    /// <summary>
    /// Applies hole drag so the ball settles, then reports the ball. InHole is not InFlight, so
    /// Update no longer runs the flight step.
    /// </summary>
    public void enteredHole()
    {
        if(changeMoveState(MoveState.InHole))
        {
            mRB.angularDrag = angularDragHole;
            mRB.drag = linearDragHole;
            gameDelegate.ballEnteredHole(this);
        }
    }

    public void enteredKillZone()
    {
        // nearGround holds the value from the last flight step.
        gameDelegate.killBall(this, nearGround);
    }

    public void OnCollisionEnter2D(Collision2D coll)
    {
        // Impacts at or below collisionBounceVel are ignored. Above it the speed picks a zone:
        // above collisionBounceVelLarge gives 2, above collisionBounceVelSmall gives 1, otherwise
        // 0. With the defaults, a 15 unit/s hit is zone 1 and plays the medium sound.
        float velMag = coll.relativeVelocity.magnitude;
        if(velMag > collisionBounceVel)
        {
            int bounceZone = 0;
            // Only the first contact is fetched; its point and normal place the grass effect.
            ContactPoint2D[] colls = new ContactPoint2D[1];
            int count = coll.GetContacts(colls);
            if(count < 1)
            {
                Debug.LogWarning("OnCollisionEnter2D with no contacts??");
                return;
            }
            var con = colls[0];
            // check audio
            bool spawnAudio = gameDelegate.ballAudioActive(this);

            if(velMag > collisionBounceVelLarge)
            {
                if(spawnAudio)  {
                    audioModel.Play(audioModel.ballBouncedLG);
                }
                bounceZone = 2;
            }
            else if(velMag > collisionBounceVelSmall)
            {
                if(spawnAudio)  {
                    audioModel.Play(audioModel.ballBouncedMD);
                }
                bounceZone = 1;
            }
            else
            {
                if(spawnAudio)  {
                    audioModel.Play(audioModel.ballBouncedSM);
                }
                bounceZone = 0;
            }
            GolfBallSpawner.instance.spawnGrassBounceFX(con.point, con.normal, bounceZone);
            gameDelegate.ballBounced(this, bounceZone);
        }
    }

    public void setKillLimits(float minX, float minY, float maxX, float maxY)
    {
        // Until this is called, the limits are float min and max, so no position lies outside
        // them.
        killMin = new Vector2(minX, minY);
        killMax = new Vector2(maxX, maxY);
    }

    public Vector3 getKillMin()
    {
        return killMin;
    }

    public Vector3 getKillMax()
    {
        return killMax;
    }

    //--------------------------------------------------------------------------
    //
    //  State Management
    //

    private bool changeMoveState(MoveState toState)
    {
        // Exit step: leaving flight records the position and time, stops all four loops, removes
        // the wind and marks the ball as near ground.
        switch(moveState)
        {
            case MoveState.InFlight:
                lastPos = mTransform.position;
                lastPosTime = Time.timeSinceLevelLoad;

                audioModel.StopLoop(audioModel.ballRolling);
                audioModel.StopLoop(audioModel.ballInFlight);
                audioModel.StopLoop(audioModel.ballRollingStreak);
                audioModel.StopLoop(audioModel.ballInFlightStreak);

                mWind.force = Vector2.zero;
                nearGround = true;
                break;
            case MoveState.Inactive:
                break;
            case MoveState.Ready:
                break;
            case MoveState.InHole:
                break;
            case MoveState.Teleporting:
                break;
        }

        // Entry step: entering flight resets the stop timer, restores air physics and wind, and
        // starts one pair of loops at volume 0; updateFlightRB raises their volume each frame.
        switch(toState)
        {
            case MoveState.InFlight:
                resetVelTime = 0;
                nearGround = false;

                mWind.force = windForce;
                mRB.drag = linearDragAir;
                mRB.angularDrag = angularDragMin;
                mRB.gravityScale = gravityScaleAir;

                // The drums flag is consumed by a single launch. That flight uses the streak
                // loops, and later flights use the normal loops unless enableDrums is called
                // again.
                if (drumsActive)
                {
                    drumsActive = false;        // reset this so if the player closes the editor, the drums don't carry over
                    audioModel.PlayLoop(audioModel.ballRollingStreak);
                    audioModel.PlayLoop(audioModel.ballInFlightStreak);
                    audioModel.SetLoopVolume(audioModel.ballRollingStreak, 0);
                    audioModel.SetLoopVolume(audioModel.ballInFlightStreak, 0);
                }
                else
                {
                    audioModel.PlayLoop(audioModel.ballRolling);
                    audioModel.PlayLoop(audioModel.ballInFlight);
                    audioModel.SetLoopVolume(audioModel.ballRolling, 0);
                    audioModel.SetLoopVolume(audioModel.ballInFlight, 0);

                }
                break;
            case MoveState.Inactive:
                break;
            case MoveState.Ready:
                break;
            case MoveState.InHole:
                break;
            case MoveState.Teleporting:
                break;
        }

        // Zeroing moveStateTime arms the first-frame guard in updateFlightRB. No transition is
        // refused, so this returns true in every case and the callers' guarded blocks always run.
        moveStateTime = 0;
        moveState = toState;
        return true;
    }

    #region Drums/Fire
    private bool drumsActive = false;
    public void enableDrums(bool enabled)
    {
        drumsActive = enabled;
    }

    public void enableFire(bool enabled)
    {
    }
    #endregion

    #region Teleport
    /// <summary>
    /// Moves the ball and leaves it Inactive rather than Ready, so Update only refreshes the
    /// shadow.
    /// </summary>
    public void place(Vector3 pos)
    {
        if(changeMoveState(MoveState.Inactive))
        {
            mRB.velocity = Vector3.zero;
            mTransform.position = pos;
            // don't go to ready so that we don't get fx when teleporting via powerup
        }
    }

    /// <summary>
    /// Passes through Teleporting to Ready in one call. The scale snaps back, the trail is cleared
    /// before the move so no streak joins the two positions, and all motion is zeroed.
    /// </summary>
    public void teleport(Vector3 pos)
    {
        if(changeMoveState(MoveState.Teleporting))
        {
            DeviceMonitor.highFPS();
            returnToScale(false);
            disableTrail();
            mTransform.position = pos;
            mRB.velocity = Vector3.zero;
            mRB.angularVelocity = 0;
            changeMoveState(MoveState.Ready);
        }
    }
    #endregion

    #region LaunchRegion
    public void launch(Vector3 dir, float forcePct)
    {
        if(changeMoveState(MoveState.InFlight))
        {
            DeviceMonitor.highFPS();
            // Mathf.Lerp clamps forcePct to 0..1, and the length of dir scales the force as well.
            // With the defaults, forcePct 0.5 gives 1700, so dir (0.6,0.8) pushes with
            // (1020,1360).
            var force = new Vector2(dir.x, dir.y) * Mathf.Lerp(fireSpeedMin, fireSpeedMax, forcePct);
            mRB.AddForce(force);
            var torque = Mathf.Lerp(fireTorqueMin, fireTorqueMax, forcePct);
            // A rightward shot gets negative torque; in the same example the spin is -1700.
            if(dir.x > 0)
            {
                torque = -torque;
            }
            mRB.AddTorque(torque);
            fireVel = force;
            enableTrail();
        }
    }
    #endregion

    #region UpdateFlight
    [TabGroup("Physics")]
    private Vector3 targetScale = Vector3.one;
    [TabGroup("Physics")]
    public float scaleFire = 0.5f;
    [TabGroup("Physics")]
    public float scaleCollider = 0.5f;
    [TabGroup("Physics")]
    public float fireSpeedMin = 400;
    [TabGroup("Physics")]
    public float fireSpeedMax = 3000;
    [TabGroup("Physics")]
    public float fireTorqueMin = 400;
    [TabGroup("Physics")]
    public float fireTorqueMax = 3000;
    [TabGroup("Physics")]
    /// <summary>
    /// x: flat slope; 1, y: perpendicular to slope; 0
    /// </summary>
    public Vector2 angularSlopeRange = new Vector2(0.975f, 1);
    [TabGroup("Physics")]
    /// <summary>
    /// x: low velocity; 2, y: high velocity; 0.5
    /// </summary>
    public Vector2 angularVelRange = new Vector2(2, 0.5f);
    [TabGroup("Physics")]
    /// <summary>
    /// x: flat slope; added 0, y: perpendicular to slope; added 5
    /// </summary>
    public Vector2 angularDragSlope = new Vector2(0, 5);
    [TabGroup("Physics")]
    /// <summary>
    /// x: low velocity; added 0, y: high velocity; 2
    /// </summary>
    public Vector2 angularDragVel = new Vector2(0, 2);
    /// <summary>
    /// Base angular drag in the air and after reset, and the floor that the ground terms are added
    /// to.
    /// </summary>
    [TabGroup("Physics")]
    public float angularDragMin = 1;
    [TabGroup("Physics")]
    public float angularDragHole = 5;
    [TabGroup("Physics")]
    public float linearDragGround = 5;
    [TabGroup("Physics")]
    public float linearDragAir = 5;
    [TabGroup("Physics")]
    public float linearDragHole = 5;
    /// <summary>
    /// Length of the downward ray from the ball's position that decides nearGround.
    /// </summary>
    [TabGroup("Physics")]
    public float groundCheckDist = 0.5f;
    /// <summary>
    /// Surface speeds mapped onto rolling volume 0..1.
    /// </summary>
    [TabGroup("Physics")]
    public float groundVelMax = 20;
    [TabGroup("Physics")]
    public float groundVelMin = 5;
    /// <summary>
    /// Airborne speeds mapped onto flight volume 0..1.
    /// </summary>
    [TabGroup("Physics")]
    public float airVelMax = 50;
    [TabGroup("Physics")]
    public float airVelMin = 1;
    [TabGroup("Physics")]
    public float collisionBounceVel = 2;
    [TabGroup("Physics")]
    public float collisionBounceVelSmall = 10;
    [TabGroup("Physics")]
    public float collisionBounceVelLarge = 20;
    /// <summary>
    /// Applied through ConstantForce2D only while the ball is airborne in flight.
    /// </summary>
    [TabGroup("Physics")]
    public Vector2 windForce = Vector2.zero;
    [TabGroup("Physics")]
    public Vector2 windHeight = Vector2.zero;
    [TabGroup("Physics")]
    public float gravityScaleGround = 3;
    [TabGroup("Physics")]
    public float gravityScaleAir = 2.5f;

    /// <summary>
    /// Kill rectangle checked by checkKillLimits each flight frame.
    /// </summary>
    private Vector2 killMin = new Vector2(float.MinValue, float.MinValue);
    private Vector2 killMax = new Vector2(float.MaxValue, float.MaxValue);

    /// <summary>
    /// Normal of the last ground hit; it keeps its value while airborne and is read only when
    /// nearGround.
    /// </summary>
    private Vector2 groundNormal = Vector2.up;

    [TabGroup("Physics")]
    public float effectiveVelMin = 0.25f;
    /// <summary>
    /// Total speed that must not be reached for the ball to count as stopped.
    /// </summary>
    [TabGroup("Physics")]
    public float bounceVelMin = 1;
    /// <summary>
    /// Spin, surface speed and time limits for the stop check in updateFlightRB.
    /// </summary>
    [TabGroup("Physics")]
    public float resetAngVelMin = 0.25f;
    [TabGroup("Physics")]
    public float resetVelMin = 0.25f;
    [TabGroup("Physics")]
    public float resetVelTimeMax = 0.5f;
    [TabGroup("Physics")]
    public int bounces = 0;
    private static int NameIndex = 0;

    [TabGroup("Hidden")]
    public Transform mTransform;
    [TabGroup("Hidden")]
    public Rigidbody2D mRB;
    [TabGroup("Hidden")]
    public ConstantForce2D mWind;


    /// <summary>
    /// The comparisons are strict, so a position exactly on a limit stays alive. Returning true
    /// makes updateFlightRB skip the rest of the frame.
    /// </summary>
    private bool checkKillLimits()
    {
        if(mTransform.position.x < killMin.x || mTransform.position.x > killMax.x || mTransform.position.y < killMin.y || mTransform.position.y > killMax.y)
        {
            gameDelegate.killBall(this, nearGround);
            return true;
        }
        return false;
    }

    /// <summary>
    /// A hit within groundCheckDist switches to ground mode: ground drag and gravity, no wind, and
    /// angular drag built from slope and speed. A miss restores the air values.
    /// </summary>
    private void updateFlightFriction()
    {
        int layerMask = LayerModel.MaskIn(LayerModel.Presets.Default);

        var hit = Physics2D.Raycast(mTransform.position, Vector2.down, groundCheckDist, layerMask);
        if(hit.collider != null)
        {
            nearGround = true;
            groundNormal = hit.normal;
            mRB.drag = linearDragGround;            // air mult can be fairly extreme, so turn it off when on the ground
            mRB.gravityScale = gravityScaleGround;      // much more energetic in the air
            // With the default range, a flat normal (y 1) gives scale 1 and adds the full
            // angularDragSlope.y of 5. A normal.y of 0.9875 gives 0.5 and adds 2.5, and anything
            // at or below 0.975 adds nothing.
            var slopeScale = (hit.normal.y - angularSlopeRange.x)/(angularSlopeRange.y - angularSlopeRange.x);
            slopeScale = Mathf.Clamp01(slopeScale);
            var angularDragAmt = Mathf.Lerp(angularDragSlope.x, angularDragSlope.y, slopeScale);

            // Removes the part of the velocity along the normal, leaving the speed along the
            // surface.
            var surfaceVel = mRB.velocity - groundNormal * Vector2.Dot(groundNormal, mRB.velocity);
            // The default range runs from 2 down to 0.5, so slower rolling scores higher. A
            // surface speed of 1.25 gives 0.5, and with angularDragVel (0,2) that adds 1.
            var velScale = (surfaceVel.magnitude - angularVelRange.x)/(angularVelRange.y - angularVelRange.x);
            velScale = Mathf.Clamp01(velScale);
            var velAmt = Mathf.Lerp(angularDragVel.x, angularDragVel.y, velScale);
            // Example: flat ground at surface speed 1.25 gives 1 + 1 + 5 = 7.
            mRB.angularDrag = angularDragMin + velAmt + angularDragAmt;

            mWind.force = Vector2.zero;
        }
        else
        {
            nearGround = false;
            mRB.drag = linearDragAir;
            mRB.angularDrag = angularDragMin;
            mWind.force = windForce;
            mRB.gravityScale = gravityScaleAir;
        }
    }
    #endregion

    #region UpdateShadow
    private void disableShadow()
    {
        shadow.color = Colors.black(0);
    }

    private void updateShadow()
    {
        var posOnScreen = GolfCamera.instance.worldPosToScreen(mTransform.position);
        // Alpha follows the ball's height on screen. With shadowAlphaHeight (0.2,0.8), a ball at
        // half the screen height gets 0.5, halfway along shadowAlphaRange.
        var lerp = posOnScreen.y/Screen.height;
        var alpha = 0f;
        alpha = Mathf.Clamp01((lerp-shadowAlphaHeight.x)/(shadowAlphaHeight.y-shadowAlphaHeight.x));
        shadow.color = Colors.black(Mathf.Lerp(shadowAlphaRange.x, shadowAlphaRange.y, alpha));
    }

    #endregion

    #region GetVels
    private Vector2 computeEffectiveVel()
    {
        // this method is here to detect it getting stuck
        var effDiff = mTransform.position - lastPos;
        var timeDiff = Time.timeSinceLevelLoad - lastPosTime;
        lastPos = mTransform.position;
        lastPosTime = Time.timeSinceLevelLoad;

        if(timeDiff < Mathf.Epsilon) return mRB.velocity;
        
        var resVel = effDiff/timeDiff;
        return new Vector2(resVel.x, resVel.y);
    }
    #endregion

    #region UpdateFlight
    /// <summary>
    /// reset back to not in flight in theres isn't enough velocity
    /// </summary>
    private void updateFlightRB()
    {
        DeviceMonitor.highFPS();

        // A killed ball skips friction, audio and the stop check for this frame.
        if(checkKillLimits())
        {
            return;
        }
        updateFlightFriction();
        updateShadow();

        // guard against hyper-early state
        if(moveStateTime > Time.deltaTime)
        {
            // Reached only after the first flight frame. On that frame Update has just set
            // moveStateTime to deltaTime, and the launch force from AddForce has not yet been
            // applied by a physics step, so the velocity would still read zero.
            var vel = mRB.velocity;
            var velMag = vel.magnitude;
            var effectiveVel = velMag;

            if(nearGround)
            {
                // Motion along the ground normal is dropped; velMag below still blocks a stop
                // while the ball bounces in place.
                effectiveVel = (vel - (groundNormal * Vector2.Dot(groundNormal, vel))).magnitude;
                lastGroundVel = effectiveVel;
            }
            else
            {
                lastAirVel = velMag;
            }

            // With the defaults (5 to 20), a surface speed of 12.5 gives a rolling volume of 0.5;
            // airborne it is 0.
            var groundAudioVol = !nearGround ? 0 : Mathf.Clamp01((effectiveVel - groundVelMin)/(groundVelMax-groundVelMin));
            audioModel.SetLoopVolume(audioModel.ballRolling, groundAudioVol);
            audioModel.SetLoopVolume(audioModel.ballRollingStreak, groundAudioVol);

            // With the defaults (1 to 50), an airborne speed of 25.5 gives a flight volume of 0.5;
            // on the ground it is 0.
            var inFlightAudioVol = !nearGround ? Mathf.Clamp01((velMag - airVelMin)/(airVelMax-airVelMin)) : 0;
            audioModel.SetLoopVolume(audioModel.ballInFlight, inFlightAudioVol);
            audioModel.SetLoopVolume(audioModel.ballInFlightStreak, inFlightAudioVol);

            // All three must hold on consecutive frames. With the defaults that means surface
            // speed under 0.25, total speed under 1 and spin under 0.25 for more than 0.5 s; any
            // faster frame resets the timer.
            if(effectiveVel < resetVelMin && velMag < bounceVelMin && Mathf.Abs(mRB.angularVelocity) < resetAngVelMin)
            {
                resetVelTime += Time.deltaTime;
                if(resetVelTime > resetVelTimeMax)
                {
                    // Motion is zeroed before the state change, so the ball is at rest when
                    // ballStopped is reported.
                    mRB.velocity = Vector3.zero;
                    mRB.angularVelocity = 0;
                    if(changeMoveState(MoveState.Ready))
                    {
                        gameDelegate.ballStopped(this);
                    }
                }
            }
            else
            {
                resetVelTime = 0;
            }
        }
        else
        {
            // The stop timer stays at zero until the first-frame guard passes.
            resetVelTime = 0;
        }
    }

    private void Update()
    {
        moveStateTime += Time.deltaTime;        // careful, there's some guard code

        // Polls ballColorIndex, so a change made anywhere, including by setColorIndex or the
        // inspector, is applied on the next frame. The type is set to CustomColor even for index
        // 0, which colours the ball with ballColors[0] instead of white.
        if(lastBallColor != ballColorIndex)
        {
            lastBallColor = ballColorIndex;
            ballType = BallType.CustomColor;
            setColor();
        }

        // Only InFlight runs the flight step; every other state, Inactive included, still
        // refreshes the shadow.
        switch(moveState)
        {
            case MoveState.InFlight:
                updateFlightRB();
                break;
            default:
                updateShadow();
                break;
        }
        
    }

    #endregion
}
