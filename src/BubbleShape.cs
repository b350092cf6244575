/*
 * Runs one bubble in a bubble-shooter grid through a per-frame state machine. Spawn code calls
 * prepareBubble to reset and size it. After that, Update sends each frame to the handler for the
 * current moveState. Firing sweeps a circle cast forward, bouncing off bouncy surfaces, until it
 * meets another bubble or a non-bouncy surface. The flight history it records then lets moveToGrid
 * replay the path into a cell. changeMoveState gates every transition. Nudges live in a fixed set
 * of slots and offset the bubble either from a saved rest point or on top of a move. Game-level
 * reactions go out through gameDelegate.
 */
using System.Collections;
using UnityEngine;

public class BubbleShape : MonoBehaviour
{
    /// <summary>
    /// Update dispatches on this value; Static has no per-frame work, and Popping cannot be left
    /// once entered.
    /// </summary>
    public enum MoveState
    {
        Static,
        MoveShift,
        MoveToGrid,
        Dropping,
        Firing,
        Nudging,
        Popping
    }

    /// <summary>
    /// The integer values double as colorIndex, which indexes gameShapePrefab in consumeRainbow and
    /// picks the name in setName.
    /// </summary>
    public enum ColorType
    {
        Red,
        Orange,
        Yellow,
        Green,
        Blue,
        Purple,
        White,
        Black,
        Rainbow,
        Max
    }

    /// <summary>
    /// setPowerup uses the value minus one to index powerupShapePrefab, so Rainbow (2) reads slot
    /// 1; pop passes the raw value to spawnPowerupAnim.
    /// </summary>
    public enum PowerupType
    {
        None,
        Bomb,
        Rainbow,
        Ice,
        Bonus
    }

    public MoveState moveState;

    /// <summary>
    /// Seconds since the last accepted changeMoveState; Update advances it before dispatch, and
    /// every state animation is timed from it.
    /// </summary>
    private float moveStateTime;

    public PowerupType powerupType;
    /// <summary>
    /// Cleared by setPowerup and set by consumeRainbow, so the rainbow colour swap happens at most
    /// once per powerup.
    /// </summary>
    public bool powerupConsumed;

    //color types must match the order of the prefabs
    public Color color;
    public int colorIndex;

    public BubbleGlowView bubbleGlow;
    public SpriteRenderer image;
    public SpriteRenderer imageGlass;
    public CircleCollider2D circleCollider;
    /// <summary>
    /// Receives bubbleCollided, bubbleBounced and killShape calls from flight and drop updates.
    /// </summary>
    public IBubbleGameDelegate gameDelegate;
    public TrailRenderer trail;

    private GameObject powerupObj;

    /// <summary>
    /// Cell-sized scale computed by scaleToSize; returnToScale restores it after flight shrinks the
    /// bubble.
    /// </summary>
    private Vector3 targetScale;

    public bool moveable = true;

    // stuff for the moving into position state
    private float moveTimeTarget = 0.2f;
    /// <summary>
    /// Duration of the first leg (start to hit point) of moveToGrid; only read when hitOnLastMove
    /// is true.
    /// </summary>
    private float moveMidTimeTarget = 0.2f;
    /// <summary>
    /// updateFlight overwrites this with the current position every flight frame, so after a flight
    /// it holds where the last flight frame began.
    /// </summary>
    public Vector3 lastStartPos; // pos that the bubble was fired from
    public Vector3 lastHitPos;   // pos the bubble hit something (may not be the final pos)

    /// <summary>
    /// Set when a flight cast hits something, cleared again on bouncy surfaces; moveToGrid uses it
    /// to choose a two-leg path through lastHitPos.
    /// </summary>
    private bool hitOnLastMove;

    public Vector3 lastFinalPos; // pos where the bubble comes to rest

    public Vector3 moveStateStart;
    public Vector3 moveStateMid;
    public Vector3 moveStateTarget;

    /// <summary>
    /// Normalised every flight frame and reflected on each bounce; the delegate gets it multiplied
    /// by lastFireSpeed as the impact velocity.
    /// </summary>
    public Vector3 fireVel;

    /// <summary>
    /// The bubble shrinks from scaleStart to scaleFire times scaleStart during flight;
    /// scaleCollider shrinks the cast radius further on top of that.
    /// </summary>
    public float scaleFire = 0.5f;
    public float scaleCollider = 0.5f;

    private Vector3 scaleStart;

    /// <summary>
    /// Starts at 2000 until the first flight sets it; moveToGrid averages it with moveToGridSpeed
    /// to time the settle move.
    /// </summary>
    private float lastFireSpeed = 2000f;

    //stuff for the dropping state
    private Vector3 dropVel;
    /// <summary>
    /// Seconds left before a dropping bubble starts to fall; updateDrop counts it down and does
    /// nothing else meanwhile.
    /// </summary>
    private float dropDelay;

    //stuff for the nudging state
    private BubbleNudge[] nudges;
    /// <summary>
    /// Count of active slots in nudges; nudgePosStart is the rest position that absolute nudging
    /// offsets from and stopNudge snaps back to.
    /// </summary>
    private int activeNudges;
    private int maxNudges = 4;
    private Vector3 nudgePosStart;

    // max number of nudges in creases performance cost, they should only be added if the existing
    // nudge has time remaining, or is bigger

    //stats and profiling
    public int bounces; // records the number of bounces this round

    /// <summary>
    /// Cached in Awake; copyBubble and prepareBubble use it, so it must be set before either runs.
    /// </summary>
    public Transform mTransform;

    /// <summary>
    /// Tuning shared by all bubbles. Flight speed ramps linearly from 1500 to 5000 over 0.5 s, so
    /// at 0.25 s a bubble moves at 3250 units per second.
    /// </summary>
    private static float hitRewindDist = 2f;
    private static float moveShiftSpeed = 500f;
    private static float moveToGridSpeed = 500f;
    private static float fireSpeedMin = 1500f;
    private static float fireSpeedMax = 5000f;
    private static float fireTimeMax = 0.2f;
    private static float fireTimeSpeedMax = 0.5f;
    private static bool dropSpin = true;
    private static float dropSpinSpeed = 500f;
    private static float dropGravity = 1000f;
    private static float nudgeBombDistMin = 5f;
    private static float nudgeBombDistMax = 30f;
    private static float nudgeDistMin = 1f;
    private static float nudgeDistMax = 15f;
    private static float nudgeDepthMax = 3f;
    private static float nudgeDelayPerDepth = 0.02f;
    private static float nudgeTimeMax = 0.3f;
    // NOTE: let these nudge the bubble around even after it drops
    private static float nudgeDropPower = 500f;

    /// <summary>
    /// Counter shared by all bubbles so each name gets a distinct suffix; it grows on every reset.
    /// </summary>
    private static int NameIndex;

    /// <summary>
    /// Expects a BubbleShape component on obj. reset runs first so the scale is back to one before
    /// scaleToSize measures the sprite bounds.
    /// </summary>
    public static BubbleShape prepareBubble(GameObject obj, Vector2 cellSize, Vector2 cellSpacing)
    {
        BubbleShape shape = obj.GetComponent<BubbleShape>();
        shape.reset();
        shape.scaleToSize(cellSize);
        return shape;
    }

    /// <summary>
    /// Spawns a same-coloured bubble beside the original and copies its flight history, so a
    /// moveToGrid on the copy replays the same start, hit and speed. Powerup and move state are not
    /// copied here.
    /// </summary>
    public static BubbleShape copyBubble(BubbleShape shape)
    {
        BubbleShape newShape = BubbleSpawnerView.instance.spawnRegular(shape.gameDelegate, shape.colorIndex);
        (newShape).mTransform.SetParent(shape.mTransform.parent);
        (newShape).mTransform.position = shape.mTransform.position;
        newShape.lastStartPos = shape.lastStartPos;
        newShape.lastHitPos = shape.lastHitPos;
        newShape.lastFinalPos = shape.lastFinalPos;
        newShape.hitOnLastMove = shape.hitOnLastMove;
        newShape.fireVel = shape.fireVel;
        newShape.lastFireSpeed = shape.lastFireSpeed;
        return newShape;
    }

    /// <summary>
    /// Returns a pooled bubble to a neutral state. It is unparented without keeping world position,
    /// flattened to unit scale and rotation, and left collidable with no powerup. Its trail is
    /// reattached as a hidden child. stopNudge clears nudges and snaps the bubble to its last nudge
    /// rest point.
    /// </summary>
    private void reset()
    {
        bounces = 0;
        mTransform.SetParent(null, false);
        mTransform.localScale = Vector3.one;
        mTransform.eulerAngles = Vector3.zero;
        image.transform.eulerAngles = Vector3.zero;

        // attachTrail runs before disableTrail so a trail left detached by stopFiring comes back
        // under this bubble before it is hidden.
        enableCollision();
        setPowerup(PowerupType.None, null);

        moveState = MoveState.Static;
        moveStateTime = 0f;
        hitOnLastMove = false;

        attachTrail();
        disableTrail();
        stopNudge();
        setName();
    }

    /// <summary>
    /// Uses whatever colorIndex holds at the time of the call. For example, with Blue and NameIndex
    /// 7 the name is "bubble BLUE 7" and the counter becomes 8.
    /// </summary>
    private void setName()
    {
        switch (colorIndex)
        {
            case (int)ColorType.Red:
                name = "bubble RED " + NameIndex++;
                break;
            case (int)ColorType.Orange:
                name = "bubble ORANGE " + NameIndex++;
                break;
            case (int)ColorType.Yellow:
                name = "bubble YELLOW " + NameIndex++;
                break;
            case (int)ColorType.Green:
                name = "bubble GREEN " + NameIndex++;
                break;
            case (int)ColorType.Blue:
                name = "bubble BLUE " + NameIndex++;
                break;
            case (int)ColorType.Purple:
                name = "bubble PURPLE " + NameIndex++;
                break;
            case (int)ColorType.White:
                name = "bubble WHITE " + NameIndex++;
                break;
            case (int)ColorType.Black:
                name = "bubble BLACK " + NameIndex++;
                break;
            case (int)ColorType.Rainbow:
                name = "bubble RAINBOW " + NameIndex++;
                break;
            default:
                name = "bubble " + NameIndex++;
                break;
        }
    }

    /// <summary>
    /// The powerup object is moved up to this bubble's parent before being disabled, so it stops
    /// being a child of the bubble.
    /// </summary>
    public void deactivate()
    {
        if (powerupObj != null)
        {
            powerupObj.transform.SetParent(transform.parent);
            powerupObj.SetActive(false);
            powerupObj = null;
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// The previous powerup object is deactivated before the new one is stored. Only Rainbow
    /// changes the sprite; other types keep the current image.
    /// </summary>
    public void setPowerup(PowerupType type, GameObject obj)
    {
        powerupType = type;
        powerupConsumed = false;

        if (powerupObj != null)
        {
            powerupObj.Deactivate();
        }
        powerupObj = obj;

        // set image
        if (type == PowerupType.Rainbow)
        {
            image.sprite = BubbleSpawnerView.instance.powerupShapePrefab[(int)type - 1].GetComponent<BubbleShape>().image.sprite;
        }
    }

    /// <summary>
    /// Re-parents while keeping world position, so the trail stays where the bubble stopped and can
    /// fade out there.
    /// </summary>
    private void detachTrail()
    {
        if (trail.transform.parent == transform)
        {
            trail.transform.SetParent(transform.parent, true);
        }
    }

    /// <summary>
    /// Only acts when detached; it zeroes local position and unit scale so the trail follows the
    /// bubble's centre again.
    /// </summary>
    private void attachTrail()
    {
        if (trail.transform.parent != transform)
        {
            trail.transform.SetParent(transform, true);
            trail.transform.localPosition = Vector3.zero;
            trail.transform.localScale = Vector3.one;
        }
    }

    private void disableTrail()
    {
        trail.gameObject.SetActive(false);
    }

    /// <summary>
    /// Puts the trail on the fx_under sorting layer and allocates maxNudges (4) nudge slots that
    /// addNudge fills.
    /// </summary>
    private void Awake()
    {
        mTransform = transform;

        trail.sortingLayerName = "fx_under";
        trail.sortingOrder = 2;

        trail.gameObject.SetActive(false);

        nudges = new BubbleNudge[maxNudges];
        activeNudges = 0;
    }

    /// <summary>
    /// Resets scale on every enable; scaleToSize or returnToScale must run afterwards to give the
    /// bubble its cell size.
    /// </summary>
    private void OnEnable()
    {
        mTransform.localScale = Vector3.one;
    }

    /// <summary>
    /// unitSize comes from the sprite's world bounds, so it reflects the current scale. For
    /// example, bounds 1 unit wide and a cell 64 wide give a scale of 64 and a collider radius of
    /// 0.5.
    /// </summary>
    public void scaleToSize(Vector3 size)
    {
        float unitSize = image.bounds.size.x;
        circleCollider.radius = unitSize * 0.5f;
        targetScale = new Vector3(size.x / unitSize, size.y / unitSize, 1f);
        mTransform.localScale = targetScale;
    }

    /// <summary>
    /// Only the x scale is read, so the bubble is treated as uniformly scaled; a bouncy return
    /// springs over 1 s, otherwise it eases out over 0.3 s.
    /// </summary>
    public void returnToScale(bool animated = true, float delay = 0f, bool bouncy = false)
    {
        if (animated)
        {
            float curScale = mTransform.localScale.x;
            if (bouncy)
            {
                StartCoroutine(Anims.scale(mTransform, curScale, targetScale.x, 1f, delay, Anims.Modes.Spring));
            }
            else
            {
                StartCoroutine(Anims.scale(mTransform, curScale, targetScale.x, 0.3f, delay, Anims.Modes.EaseOut));
            }
        }
        else
        {
            mTransform.localScale = targetScale;
        }
    }

    /// <summary>
    /// The sprite carries the colour, so the image tint is reset to white. The trail gets the
    /// colour at zero alpha unless the bubble is a rainbow, whose trail colours are left as they
    /// are.
    /// </summary>
    public void setColor(int index, Color color)
    {
        colorIndex = index;
        image.color = Colors.white();
        this.color = color;

        if (powerupType != PowerupType.Rainbow)
        {
            color.a = 0f; // Set it to invisible first. Set the final color later
            trail.startColor = color;
            trail.endColor = color;
        }
    }

    /// <summary>
    /// updateFlight builds its cast mask without the IgnoreRaycast layer, so a bubble marked this
    /// way is not hit by fired bubbles.
    /// </summary>
    public void disableCollision()
    {
        gameObject.layer = Layers.MaskAdd(gameObject.layer, Layers.Preset.IgnoreRaycast);
        circleCollider.enabled = false;
    }

    public void enableCollision()
    {
        gameObject.layer = Layers.MaskOut(gameObject.layer, Layers.Preset.IgnoreRaycast);
        circleCollider.enabled = true;
    }

    public void killAnims()
    {
        StopAllCoroutines();
    }

    // when going into the on deck position
    public void setOnDeck(bool animated = false)
    {
        // Collision is disabled so a queued bubble is invisible to the fired bubble's casts.
        disableCollision();
    }

    // when in the zappable position
    public void setReady(bool animated = false)
    {
        disableCollision();
    }

    /// <summary>
    /// Returns true on the first call, recolouring the bubble and swapping in the plain sprite for
    /// the new colour; every later call returns false and changes nothing.
    /// </summary>
    public bool consumeRainbow(int newColorIndex, Color newColor)
    {
        if (powerupConsumed)
        {
            return false;
        }

        powerupConsumed = true;

        // Replace image with the originally colored one
        setColor(newColorIndex, newColor);
        image.sprite = BubbleSpawnerView.instance.gameShapePrefab[newColorIndex].GetComponent<BubbleShape>().image.sprite;

        return true; // Return true to attach powerupObj
    }

    /// <summary>
    /// Returns false to refuse a transition. Popping refuses everything, and the moving states
    /// (shift, grid, drop, fire) refuse Nudging. Static accepts all. Leaving Nudging for Static,
    /// Dropping or Firing stops nudges and snaps back to nudgePosStart. Going to MoveShift,
    /// MoveToGrid or Popping keeps them running.
    /// </summary>
    private bool changeMoveState(MoveState toState)
    {
        switch (moveState)
        {
            case MoveState.MoveShift:
                if (toState == MoveState.Nudging)
                    return false;
                break;
            case MoveState.MoveToGrid:
                if (toState == MoveState.Nudging)
                    return false;
                break;
            case MoveState.Dropping:
                if (toState == MoveState.Nudging)
                    return false;
                break;
            case MoveState.Firing:
                if (toState == MoveState.Nudging)
                    return false;
                break;
            case MoveState.Nudging:
                //stop the active nudge if were not going back to a nudge state
                if (toState != MoveState.Nudging && toState != MoveState.MoveShift && toState != MoveState.MoveToGrid && toState != MoveState.Popping)
                {
                    stopNudge();
                }
                break;
            case MoveState.Popping:
                return false;
        }

        switch (toState)
        {
            case MoveState.MoveShift:
                break;
            case MoveState.MoveToGrid:
                break;
            case MoveState.Dropping:
                break;
            case MoveState.Firing:
                break;
            case MoveState.Nudging:
                break;
            case MoveState.Popping:
                break;
        }

        moveStateTime = 0f;
        moveState = toState;

        return true;
    }


    /// <summary>
    /// Does nothing if the transition is refused, which happens only from Popping.
    /// </summary>
    public void place(Vector3 pos)
    {
        if (changeMoveState(MoveState.Static))
        {
            mTransform.position = pos;
        }
    }

    /// <summary>
    /// The state change happens when the delay ends, so a transition made in between can be
    /// overridden by this shift.
    /// </summary>
    public void moveShift(Vector3 pos, float delay = 0f)
    {
        StartCoroutine(delayedMoveShif(pos, delay));
    }

    private IEnumerator delayedMoveShif(Vector3 pos, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);
        if (changeMoveState(MoveState.MoveShift))
        {
            DeviceMonitor.highFPS();
            returnToScale(false, 0f, false);
            if (trail.gameObject.activeSelf)
            {
                trail.gameObject.SetActive(false);
            }

            moveStateTarget = pos;
            moveStateStart = mTransform.position;
            mTransform.position = moveStateStart;

            Vector3 diff = moveStateStart - moveStateTarget;
            // Travel time is distance over 500; for example, a 100-unit shift takes 0.2 s.
            moveTimeTarget = diff.magnitude / moveShiftSpeed;
        }
    }

    /// <summary>
    /// Starts from lastStartPos, the start of the last flight frame. With a recorded hit the move
    /// goes there, then to the hit point, then to the cell. Each leg lasts 2d/(lastFireSpeed+500),
    /// which is the time at the average of flight speed and grid speed. For example, a 60-unit leg
    /// after a 3500 flight takes 120/4000 = 0.03 s.
    /// </summary>
    public void moveToGrid(Vector3 pos, float speedScale = 1f)
    {
        if (changeMoveState(MoveState.MoveToGrid))
        {
            DeviceMonitor.highFPS();
            returnToScale(false, 0f, false);
            moveStateTarget = pos;
            moveStateStart = lastStartPos;
            mTransform.position = moveStateStart;

            if (hitOnLastMove)
            {
                moveStateMid = lastHitPos;

                Vector3 diff = moveStateStart - moveStateMid;
                Vector3 diff2 = moveStateMid - moveStateTarget;

                moveMidTimeTarget = 2f * diff.magnitude / (lastFireSpeed + moveToGridSpeed);
                moveTimeTarget = 2f * diff2.magnitude / (lastFireSpeed + moveToGridSpeed);
            }
            else
            {
                Vector3 diff = moveStateStart - moveStateTarget;
                moveTimeTarget = 2f * diff.magnitude / (lastFireSpeed + moveToGridSpeed);
            }
            // Values above 1 slow the settle and values below speed it up; the mid time is scaled
            // even when no hit leg is used.
            moveMidTimeTarget *= speedScale;
            moveTimeTarget *= speedScale;
        }
    }

    public void drop(float delay = 0f)
    {
        // The nudge velocity is sampled before the state change, because leaving Nudging clears
        // the nudges and resets position.
        Vector3 nudgeVel = sumNudges(); // NOTE nudges add to the drop velocity

        if (changeMoveState(MoveState.Dropping))
        {
            DeviceMonitor.highFPS();
            dropVel = nudgeVel;
            dropDelay = delay;
            disableCollision();
        }
    }

    /// <summary>
    /// Captures the scale that the flight shrink starts from and turns on the trail. Collision is
    /// disabled so casts from the bubble's own position do not hit itself.
    /// </summary>
    public void fire(Vector3 dir)
    {
        if (changeMoveState(MoveState.Firing))
        {
            DeviceMonitor.highFPS();
            fireVel = dir;
            scaleStart = mTransform.localScale;
            trail.gameObject.SetActive(true);

            disableCollision();
        }
    }

    /// <summary>
    /// The trail is left in the world for trail.time seconds to fade, then reattached and hidden.
    /// Collision comes back on so later shots can hit this bubble.
    /// </summary>
    private void stopFiring()
    {
        if (changeMoveState(MoveState.Static))
        {
            detachTrail();
            StartCoroutine(Anims.delay(trail.time, () =>
            {
                attachTrail();
                disableTrail();
            }));
            enableCollision();
        }
    }

    /// <summary>
    /// Picks the effect in order: the powerup animation for any non-rainbow type (None included),
    /// then the bomb or colour pop animation if that returned null. The bubble then shrinks to half
    /// size and fades over 0.25 s before deactivate.
    /// </summary>
    public void pop()
    {
        GameObject obj = null;

        if (powerupType != PowerupType.Rainbow)
        {
            obj = FX.instance.spawnPowerupAnim((int)powerupType);
        }

        if (obj == null)
        {
            if (powerupType == PowerupType.Bomb)
            {
                obj = FX.instance.spawnBombAnim();
            }
            else
            {
                obj = FX.instance.spawnPopAnim(colorIndex);
            }
        }

        if (obj != null)
        {
            obj.transform.position = mTransform.position;
        }

        disableCollision();
        var startScale = mTransform.localScale.x;
        var endScale = mTransform.localScale.x * 0.5f;
        StartCoroutine(Anims.interp(0.25f, 0f, Anims.Modes.Linear, delegate (float pct)
        {
            mTransform.localScale = Vector3.one * Mathf.Lerp(startScale, endScale, pct);
            image.color = Colors.alpha(image.color, 1f - pct);
            if (imageGlass != null)
            {
                imageGlass.color = Colors.alpha(imageGlass.color, 1f - pct);
            }
        }, null, delegate
        {
            deactivate();
        }));
    }

    // depth should be a fraction of the distance that the nudge perticle traveled
    public void addNudge(Vector3 pos, float depth, bool bomb = false, float delay = 0f)
    {
        if (depth <= 0f || activeNudges >= nudges.Length)
        {
            return;
        }

        // The result is ignored; a moving bubble stays in its move state and the nudge is applied
        // additively by Update.
        changeMoveState(MoveState.Nudging);

        // The rest point is captured only by the first nudge, so overlapping nudges share one
        // origin.
        if (activeNudges <= 0)
        {
            nudgePosStart = mTransform.position;
        }

        for (int i = 0; i < maxNudges; i++)
        {
            if (!nudges[i].active)
            {
                // close nudges (small depth) make the biggest difference
                nudges[i].start(pos, 1f - Mathf.Clamp01((depth - 1f) / nudgeDepthMax), delay + nudgeDelayPerDepth * (depth - 1f), bomb);
                activeNudges++;
                break;
            }
        }
    }

    /// <summary>
    /// Snaps the bubble back to its rest point and frees every slot.
    /// </summary>
    private void stopNudge()
    {
        if (activeNudges > 0)
        {
            activeNudges = 0;
            mTransform.position = nudgePosStart;

            for (int i = 0; i < maxNudges; i++)
            {
                nudges[i].stop();
            }
        }
    }

    /// <summary>
    /// Each active nudge contributes 500 × power away from its source, so a full-power nudge starts
    /// a drop at 500 units per second away from it.
    /// </summary>
    private Vector3 sumNudges()
    {
        if (activeNudges <= 0)
            return Vector3.zero;

        Vector3 offset = Vector3.zero;

        for (int i = 0; i < maxNudges; i++)
        {
            if (nudges[i].active)
            {
                offset += ((mTransform.position - nudges[i].nudgeSource).normalized * nudgeDropPower * nudges[i].nudgePower);
            }
        }

        return offset;
    }

    /// <summary>
    /// Each nudge pushes away from its source by an eased triangle: the offset reaches the full
    /// distance at pct 0.5 and returns to zero at 1. Non-bomb distance lerps 1 to 15, so power 0.5
    /// peaks at 8 units; bomb distance lerps 5 to 30, peaking at 17.5 units. A nudge counts as
    /// finished when addTime reports it expired.
    /// </summary>
    private void updateNudge()
    {
        if (activeNudges > 0)
        {
            var offset = Vector3.zero;

            for (int i = 0; i < maxNudges; i++)
            {
                if (nudges[i].active)
                {
                    if (nudges[i].addTime(Time.deltaTime, nudgeTimeMax))
                    {
                        nudges[i].stop();
                        activeNudges--;
                    }
                    else
                    {
                        var pct = Anims.getPct(nudges[i].nudgeTime, nudgeTimeMax, Anims.Modes.EaseOut);
                        var nudgeDist =
                            nudges[i].bombNudge ?
                            Mathf.Lerp(nudgeBombDistMin, nudgeBombDistMax, nudges[i].nudgePower) :
                            Mathf.Lerp(nudgeDistMin, nudgeDistMax, nudges[i].nudgePower);
                        var nudgeDir = (nudgePosStart - nudges[i].nudgeSource).normalized;

                        if (pct < 0.5f)
                        {
                            offset += (nudgeDir * nudgeDist) * (pct * 2f);
                        }
                        else
                        {
                            offset += (nudgeDir * nudgeDist) * ((1f - pct) * 2f);
                        }
                    }
                }
            }

            // Absolute placement: the summed offset replaces the position instead of accumulating
            // on it.
            mTransform.position = nudgePosStart + offset;
        }
        // From Popping this transition is refused, so a popping bubble only stops moving here.
        if (moveState == MoveState.Nudging && activeNudges <= 0)
            changeMoveState(MoveState.Static);
    }

    // adds the nudge offset to whatever the bubble position would be without it
    private void updateNudgeAdditive()
    {
        if (activeNudges <= 0)
            return;

        Vector3 offset = Vector3.zero;

        for (int i = 0; i < maxNudges; i++)
        {
            if (nudges[i].active)
            {
                if (nudges[i].addTime(Time.deltaTime, nudgeTimeMax))
                {
                    nudges[i].stop();
                    activeNudges--;
                }
                else
                {
                    var pct = Anims.getPct(nudges[i].nudgeTime, nudgeTimeMax, Anims.Modes.EaseOut);
                    var nudgeDist =
                        nudges[i].bombNudge ?
                        Mathf.Lerp(nudgeBombDistMin, nudgeBombDistMax, nudges[i].nudgePower) :
                        Mathf.Lerp(nudgeDistMin, nudgeDistMax, nudges[i].nudgePower);
                    var nudgeDir = (nudgePosStart - nudges[i].nudgeSource).normalized;

                    if (pct < 0.5f)
                    {
                        offset += (nudgeDir * nudgeDist) * (pct * 2f);
                    }
                    else
                    {
                        offset += (nudgeDir * nudgeDist) * ((1f - pct) * 2f);
                    }
                }
            }
        }

        mTransform.position += offset;
    }

    /// <summary>
    /// Spins the image at 500 degrees per second and adds gravity of 1000 to the velocity before
    /// moving, then checks the kill plane. It circle-casts from the pre-move position along the
    /// move against boundaries. A wall hit reflects the velocity scaled by bounciness: at 1 the
    /// normal speed is reversed, at 0.5 it becomes zero.
    /// </summary>
    private void updateDrop()
    {
        if (dropDelay > 0f)
        {
            dropDelay -= Time.deltaTime;
            return;
        }

        if (dropSpin)
        {
            var euler = image.transform.eulerAngles;
            euler.z = (euler.z + (dropSpinSpeed * Time.deltaTime)) % 360f;
            image.transform.eulerAngles = euler;
        }

        Vector3 pos = mTransform.position;

        //apply gravity
        dropVel += Vector3.down * dropGravity * Time.deltaTime;

        //calculate move vec
        Vector3 moveVec = dropVel * Time.deltaTime;
        // move
        mTransform.position += moveVec;
        if (mTransform.position.y < -1000f)
        {
            deactivate();
        }

        if (transform.position.y < BubbleCubeGameController.instance.gameGrid.dropBubbleKillPlane.position.y)
        {
            FX.instance.spawnDropAnim(colorIndex).transform.position = mTransform.position;
            gameDelegate.killShape(this);
            return;
        }

        int boundaryLayer = Layers.MaskIn(Layers.Preset.Boundary);
        var hit = Physics2D.CircleCast(pos, (circleCollider.radius * mTransform.localScale.x), moveVec.normalized, moveVec.magnitude, boundaryLayer);
        if (hit.collider != null)
        {
            var boundary = hit.collider.gameObject.GetComponent<BubbleBoundary>();
            if (boundary != null)
            {
                if (boundary.type == BubbleBoundary.Type.Wall)
                {
                    var mag = Vector3.Dot(dropVel, hit.normal);
                    //only bounce towards the wall
                    if (mag < 0f)
                    {
                        // Snaps to the cast's contact centre because the bubble was already moved
                        // past the wall this frame.
                        mTransform.position = hit.centroid;
                        dropVel += hit.collider.sharedMaterial.bounciness * -2f * mag * new Vector3(hit.normal.x, hit.normal.y, 0f);
                    }
                }
                else if (boundary.type == BubbleBoundary.Type.Kill)
                {
                    FX.instance.spawnDropAnim(colorIndex).transform.position = mTransform.position;
                    gameDelegate.killShape(this);
                }
            }
        }
    }

    /// <summary>
    /// Each frame the bubble shrinks, the speed ramps up, and the loop spends this frame's distance
    /// across as many bounces as occur. lastStartPos and lastFinalPos are refreshed to the current
    /// position every frame. Contact with a bubble or a non-bouncy surface stops the flight and
    /// calls the delegate.
    /// </summary>
    private void updateFlight()
    {
        DeviceMonitor.highFPS();

        lastStartPos = lastFinalPos = mTransform.position;
        hitOnLastMove = false;

        var fireScalePct = Anims.getPct(moveStateTime, fireTimeMax, Anims.Modes.Linear);
        mTransform.localScale = Vector3.Lerp(scaleStart, scaleFire * scaleStart, fireScalePct);

        var speedPct = Anims.getPct(moveStateTime, fireTimeSpeedMax, Anims.Modes.Linear);
        lastFireSpeed = Mathf.Lerp(fireSpeedMin, fireSpeedMax, speedPct);
        var fireDist = lastFireSpeed * Time.deltaTime;
        fireVel.Normalize();

        int raycastMask = Layers.MaskOut(Layers.All, Layers.Preset.IgnoreRaycast);

        do
        {
            // The radius is shrunk by scaleCollider so shots can pass closer to bubbles than their
            // drawn size.
            var hits = Physics2D.CircleCastAll(mTransform.position, (circleCollider.radius * mTransform.localScale.x * scaleCollider), fireVel, fireDist, raycastMask);

            if (hits == null || hits.Length == 0)
            {
                //update pos
                mTransform.position += fireVel * fireDist;
                fireDist = 0f;
            }
            else
            {
                // Hit something!
                Vector3 priorPos = mTransform.position;
                var priorDist = fireDist;
                bool continueCast = false;

                foreach (var hit in hits)
                {
                    hitOnLastMove = true;
                    lastHitPos = hit.centroid;

                    // Advance back a little bit to avoid overlap collision
                    Vector3 relLastHitPos = lastHitPos - mTransform.position;
                    relLastHitPos.z = 0;
                    var diff = relLastHitPos.magnitude - hitRewindDist;
                    if (diff > Mathf.Epsilon)
                    {
                        mTransform.position = priorPos + fireVel * diff;
                        fireDist = priorDist - diff;
                    }
                    else
                    {
                        mTransform.position = priorPos;
                        fireDist = priorDist;
                    }

                    continueCast = true;
                    // Bubble collision
                    var otherShape = hit.collider.gameObject.GetComponent<BubbleShape>();
                    if (otherShape != null)
                    {
                        fireDist = 0f;
                        stopFiring();
                        gameDelegate.bubbleCollided(this, otherShape, fireVel * lastFireSpeed);
                    }
                    else
                    {
                        // Bounces are not recorded as a hit, so moveToGrid plans its path only
                        // through bubble or non-bouncy contacts.
                        hitOnLastMove = false;
                        if (hit.collider.sharedMaterial.bounciness > 0f)
                        {
                            var mag = Vector3.Dot(fireVel, hit.normal);
                            //only bounce towards the wall
                            if (mag < 0f)
                            {
                                fireVel += -2f * mag * new Vector3(hit.normal.x, hit.normal.y, 0f);
                                fireVel.Normalize();
                                bounces++;
                                gameDelegate.bubbleBounced(this, true);
                            }
                            else
                            {
                                // We're doing nothing!
                                continueCast = false;
                            }
                        }
                        else
                        {
                            fireDist = 0f;
                            stopFiring();
                            gameDelegate.bubbleBounced(this, false);
                            gameDelegate.bubbleCollided(this, null, fireVel * lastFireSpeed);
                        }


                    }
                    if (continueCast)
                        break;
                }

                // When no hit stopped or reflected the bubble, it moves the whole distance,
                // undoing any retreat applied above.
                if (!continueCast)
                {
                    mTransform.position = priorPos + fireVel * priorDist;
                    fireDist = 0f;
                }
            }
        } while (fireDist > 0f);
    }

    /// <summary>
    /// Eases in and out along a straight line. If nudges are still running when it arrives, their
    /// rest point moves to the new spot so they continue from there.
    /// </summary>
    private void updateMoveShift()
    {
        Anims.Modes mode = Anims.Modes.EaseInOut;
        var pct = Anims.getPct(moveStateTime, moveTimeTarget, mode);
        mTransform.position = Vector3.Lerp(moveStateStart, moveStateTarget, pct);

        if (pct >= 1f)
        {
            if (activeNudges > 0)
            {
                nudgePosStart = mTransform.position;
                changeMoveState(MoveState.Nudging);
            }
            else
            {
                changeMoveState(MoveState.Static);
            }
        }
    }

    /// <summary>
    /// The first leg to the hit point is linear, continuing at flight pace; the second leg eases
    /// out into the cell. Completion hands over to Nudging or Static as in updateMoveShift.
    /// </summary>
    private void updateMoveToGrid()
    {
        Anims.Modes mode = Anims.Modes.EaseOut;

        var move_complete = false;
        if (hitOnLastMove)
        {
            moveStateMid = lastHitPos;
            if (moveStateTime <= moveMidTimeTarget)
            {
                var pct = Anims.getPct(moveStateTime, moveMidTimeTarget, Anims.Modes.Linear);
                mTransform.position = Vector3.Lerp(moveStateStart, moveStateMid, pct);
            }
            else
            {
                var pct = Anims.getPct(moveStateTime - moveMidTimeTarget, moveTimeTarget, mode);
                mTransform.position = Vector3.Lerp(moveStateMid, moveStateTarget, pct);
                if (pct >= 1f)
                {
                    move_complete = true;
                }
            }
        }
        else
        {
            var pct = Anims.getPct(moveStateTime, moveTimeTarget, mode);
            mTransform.position = Vector3.Lerp(moveStateStart, moveStateTarget, pct);
            if (pct >= 1f)
            {
                move_complete = true;
            }
        }
        if (move_complete)
        {
            if (activeNudges > 0)
            {
                nudgePosStart = mTransform.position;
                changeMoveState(MoveState.Nudging);
            }
            else
            {
                changeMoveState(MoveState.Static);
            }
        }
    }

    /// <summary>
    /// Move updates run before the additive nudge so the offset lands on top of this frame's move
    /// position. Firing and Dropping do not run nudges, and Static has no per-frame work. The glow
    /// is moved to follow the bubble each frame it is active.
    /// </summary>
    private void Update()
    {
        moveStateTime += Time.deltaTime;

        //NOTE: first update the move state, then calculate the nudge offset
        switch (moveState)
        {
            case MoveState.MoveShift:
                updateMoveShift();
                updateNudgeAdditive();
                break;
            case MoveState.MoveToGrid:
                updateMoveToGrid();
                updateNudgeAdditive();
                break;
            case MoveState.Firing:
                updateFlight();
                break;
            case MoveState.Dropping:
                updateDrop();
                break;
            case MoveState.Nudging:
            case MoveState.Popping:
                updateNudge();
                break;
        }

        if (bubbleGlow != null && bubbleGlow.gameObject.activeSelf)
            bubbleGlow.transform.position = transform.position;
    }
}
