/*
 * Makes one on-screen playing card draggable, tappable and animated. Unity's drag and click
 * callbacks check whether a pickup is allowed, then pass tap, pickup, drag and drop decisions to
 * gameDelegate. pickup, drag and the drop methods then move the card or the childStack it carries.
 * Update runs one per-frame motion at a time, in priority order: a throw or spring drop, then the
 * lift while dragging, then a shake. The timed flip, bounce and drop-and-flip motions run as
 * coroutines instead. Drops end in finishDrop, which parents the card to parentStack and asks that
 * stack to reorder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PlayingCard : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler {

  /// <summary>
  /// Static tuning values shared by every card, so changing one affects all instances at once.
  /// </summary>
  public static float HighlightUpdateStep = 0.2f;
  public static float HighlightTimeDefault = 2f;
  public static float pickupTapTime = 0.3f;
  public static float dragVertical = -50f;
  public static float throwTimeDeltaMax = 0.333f;
  public static float throwTiltInterp = 0.333f;
  public static float throwTiltSpeedMin = 10f;
  public static float throwTiltSpeedMax = 100f;
  public static float throwTiltLeanMax = 0.8f;
  public static float throwSpin = 1000f;
  public static float throwGravity = 5f;
  public static float throwFriction = -10f;
  /// <summary>
  /// Throw launch ranges: x and y are fractions of screen width and height, z is used directly;
  /// dropThrow picks a random point between min and max on each axis.
  /// </summary>
  public static Vector3 throwJumpMin = new Vector3(-0.6f, 1.0f, -300f);
  public static Vector3 throwJumpMax = new Vector3(0.6f, 1.5f, -100f);

  public Card model;

  public CardStack originStack;

  public Image front;
  public Text frontText;
  public Image back;
  public bool faceUp = true;
  private GameObject highlightObj;
  private float highlightTime;
  public bool highlightActive;
  public bool selected;
  private bool shaking;
  private float shakeStart;
  private Vector3 shakePosStart;
  private float shakeMax = 0.15f;
  private float shakeMag = 12f;
  private float shakeSpeed = 60f;

  public bool dragging;
  private Vector2 dragOffset;
  private Vector3 dragVel;

  private Vector3 lastDragPos;
  private float pickupTime;
  /// <summary>
  /// -1 until a touch drag records a finger; getDragInputPos falls back to the last touch when this
  /// finger is not found.
  /// </summary>
  private int dragFinger = -1;
  private float dragVertTime2 = 0.1f;

  /// <summary>
  /// Drop state: dropping makes Update run the throw or spring motion, dropDone marks that the
  /// approach has ended and only the hand-off to parentStack remains, and dropAnimating marks a
  /// coroutine-driven dropAndFlip.
  /// </summary>
  public bool dropping;
  public bool dropThrown;
  public bool dropThrownApproaching;
  public bool dropDone;
  public bool dropAnimating;
  private Vector3 dropPos;
  private Vector3 dropVel;
  private Vector3 dropTarget;

  public float dropDelay;
  public float springTimeDeltaMax = 0.333f;
  public float springStiffness = 12f;
  public float springDamping = -0.8f;
  public float springRestVel = 3f;

  public float slideFriction = 500f;
  public float slidePixelRef = 640f;

  private Vector3 tiltSideVel;
  private Vector3 tiltVel;
  private Vector3 tiltPos;
  private Vector3 tiltLook;

  public ICardGameDelegate gameDelegate;

  private float flipSpeed = 0.25f;

  private float bounceStall = 0.0667f;
  private float bounceStackSpeed = 0.667f;
  private float bounceCardSpeed = 1.333f;
  private Vector3 bounceRot = new Vector3(0f, 0f, 360f);
  private Anims.Modes bounceStackMode = Anims.Modes.Linear;
  private Anims.Modes bounceCardMode = Anims.Modes.Linear;

  /// <summary>
  /// World-space size measured in Awake; scaleToSize divides by it, so it must be set before any
  /// scaling.
  /// </summary>
  private Vector2 baseSize = new Vector2(0f, 0f);
  public bool moveable = true;

  public CardStack parentStack;
  public CardStack childStack;

  /// <summary>
  /// Shows the front only when the camera lies opposite the front's forward axis, and toggles
  /// objects only when the visible side actually changes.
  /// </summary>
  private void setVisibleSide(Camera useCam=null) {
    Vector3 camPos = Vector3.zero;
    if (useCam != null) {
      camPos = useCam.transform.position;
    } else {
      camPos = Camera.main.transform.position;
    }
    Vector3 ptToCam = camPos - front.transform.position;
    if (Vector3.Dot(ptToCam, front.transform.forward) < 0) {
      if (!front.gameObject.activeSelf) {
        front.gameObject.SetActive(true);
        back.gameObject.SetActive(false);
      }
    } else {
      if (front.gameObject.activeSelf) {
        front.gameObject.SetActive(false);
        back.gameObject.SetActive(true);
      }
    }
  }

  /// <summary>
  /// The early return skips the tint write when nothing changes; unmoveable cards get a slightly
  /// bluish front colour.
  /// </summary>
  public void setMoveable(bool val) {
    if (val == moveable) {
      return;
    }
    moveable = val;
    // set front Image's shade
    front.color = moveable ? Colors.white() : new Color(0.9f, 0.95f, 1f);
  }

  public void setOrigin(CardStack stack) {
    originStack = stack;
  }

  /// <summary>
  /// faceUp is set before the animation starts, so a second call during the flip returns at once
  /// instead of stacking a second coroutine.
  /// </summary>
  public void showFace(bool animated, bool yaxis=false, bool ccw=false, float delay=0f) {
    if (faceUp) {
      return;
    }
    faceUp = true;

    if (animated) {
      float target = ccw ? -180f : 180f;
      Rect frontRect = front.transform.worldRect();
      float posMax = yaxis ? frontRect.height : frontRect.width;   // max adjust for the 
      // Rotates from plus or minus 180 back to 0 while pushing z negative by half the card width
      // times the sine of the angle; at 90 degrees a 100-wide card sits 50 units out, so the
      // edge-on card does not cut through its neighbours.
      StartCoroutine(Anims.interp(flipSpeed, delay, Anims.Modes.EaseOut, pct => {
        float rotPct = Mathf.Lerp(target, 0f, pct);
        Vector3 axis = yaxis ? Vector3.right : Vector3.up;
        transform.eulerAngles = rotPct * axis;
        Vector3 pos = transform.position;
        pos.z = -0.5f * Mathf.Abs(Mathf.Sin(rotPct * Mathf.Deg2Rad) * posMax);
        transform.position = pos;

        setVisibleSide();
      }));
    } else {
      // With no animation the card simply snaps flat and swaps which side object is active.
      transform.eulerAngles = Vector3.zero;
      front.gameObject.SetActive(faceUp);
      back.gameObject.SetActive(!faceUp);
    }
  }

  /// <summary>
  /// Mirror of showFace: rotates from 0 out to plus or minus 180, using the same z lift, and snaps
  /// to a 180-degree y rotation when not animated.
  /// </summary>
  public void hideFace(bool animated, bool yaxis=false, bool ccw=false, float delay=0f) {
    if (!faceUp) {
      return;
    }
    faceUp = false;

    if (animated) {
      float target = ccw ? -180f : 180f;
      Rect frontRect = front.transform.worldRect();
      float posMax = yaxis ? frontRect.height : frontRect.width;   // max adjust for the 
      StartCoroutine(Anims.interp(flipSpeed, delay, Anims.Modes.EaseOut, pct => {
        float rotPct = Mathf.Lerp(0f, target, pct);
        Vector3 axis = yaxis ? Vector3.right : Vector3.up;
        transform.eulerAngles = rotPct * axis;
        Vector3 pos = transform.position;
        pos.z = -0.5f * Mathf.Abs(Mathf.Sin(rotPct * Mathf.Deg2Rad) * posMax);
        transform.position = pos;

        setVisibleSide();
      }));
    } else {
      transform.eulerAngles = new Vector3(0f, 180f, 0f);
      front.gameObject.SetActive(faceUp);
      back.gameObject.SetActive(!faceUp);
    }
  }

  /// <summary>
  /// Captures the starting position for tilt tracking and the unscaled size that scaleToSize
  /// depends on.
  /// </summary>
  void Awake() {
    dragVel = Vector3.zero;
    dropVel = Vector3.zero;
    resetTilt();
    setBaseSize();
  }

  /// <summary>
  /// Taps arriving mid-drag are ignored, and the delegate alone decides what a tap means.
  /// </summary>
  public void OnPointerClick(PointerEventData eventData) {
    // not allowed to tap while dragging
    if (dragging) {
      return;
    }
    // if not dragging then this is a tap
    DeviceMonitor.highFPS();

    // the game delegate decides what to do when a playing card is tapped
    if (gameDelegate != null) {
      gameDelegate.tapCard(this);
    }
  }

  /// <summary>
  /// The newest touch is taken as the dragging finger; with a mouse dragFinger keeps whatever value
  /// it already had.
  /// </summary>
  public void OnBeginDrag(PointerEventData eventData) {
    // dragging gets canceled if we find out it's really a tap
    if (Input.touchCount > 0) {
      dragFinger = Input.touches[Input.touchCount-1].fingerId;
    }

    // drag only allowed on top card
    if (parentStack == null) {
      dragging = true;
    } else {
      // Permission is checked in order: the stack first, then the delegate, which can veto a drag
      // the stack allowed.
      dragging = parentStack.canPickup(this);
    }
    // in case a delegate can cancel the drag
    if (dragging && gameDelegate != null) {
      dragging = gameDelegate.pickupCard(this);
    }
  }

  /// <summary>
  /// Converts a screen position to the card's parent space, using childStack's parent when a stack
  /// is being carried. Trace: screen 2000 wide and canvas 1000 wide give scale 0.5, so input x 1500
  /// becomes (1500-500)*0.5 = 500.
  /// </summary>
  private Vector2 getLocalInputPos(Vector2 inputPos) {
    RectTransform canvasRect = transform.parent as RectTransform;
    if (childStack != null) {
      canvasRect = childStack.transform.parent as RectTransform;
    }
    Rect canvasSize = canvasRect.worldRect();
    Vector2 screenScale = new Vector2(canvasSize.width/Screen.width, canvasSize.height/Screen.height);

    // transform mouse from screen to canvas scale, recentered to card's parent
    Vector2 posOnParent = new Vector2(inputPos.x - 0.5f*canvasSize.width, inputPos.y - 0.5f*canvasSize.height);
    posOnParent.x = posOnParent.x * screenScale.x;
    posOnParent.y = posOnParent.y * screenScale.y;
    return posOnParent;
  }

  /// <summary>
  /// Follows the recorded finger so a second touch does not steal the drag.
  /// </summary>
  private Vector2 getDragInputPos() {
    if (Input.touchCount > 0) {
      for (int ndx=0; ndx<Input.touchCount; ++ndx) {
        Touch touch = Input.touches[ndx];
        if (touch.fingerId == dragFinger) {
          return touch.position;
        }
      }
      Touch lastTouch = Input.touches[Input.touchCount-1];
      return lastTouch.position;
    } else {
      return Input.mousePosition;
    }
  }

  /// <summary>
  /// Cards without a CanvasGroup are left unchanged.
  /// </summary>
  private void allowRaycasts(bool enabled) {
    var group = GetComponent<CanvasGroup>();
    if (group == null) {
      return;
    }
    group.blocksRaycasts = enabled;
  }

  /// <summary>
  /// Cancels any drop or shake in progress so they stop fighting the drag, then stores the pickup
  /// time that both the lift ramp and tap detection in drop measure from.
  /// </summary>
  public bool pickup(Transform newParent) {
    DeviceMonitor.highFPS();
    // clear any animations
    if (dropping) {
      dropping = false;
      dropDone = false;
    }
    if (shaking) {
      // Position is not restored here because the drag is about to move the card anyway.
      stopShake();
    }

    pickupTime = Time.timeSinceLevelLoad;

    Vector2 inputPos = getDragInputPos();

    // change parent to card tray so we can stack above focused stack
    if (newParent != transform.parent && (newParent != null)) {
      // Reparents while keeping the world position, so the card does not jump.
      transform.SetParent(newParent, true);
    }

    // drag receiver should also reference this
    // this could instead be managed by a listening drag manager
    // organize: table -> playing card holders -> animation holders -> card

    Vector2 posOnParent = getLocalInputPos(inputPos);
    // Keeps the grab point under the finger instead of snapping the card's centre to it.
    dragOffset = new Vector2(transform.position.x - posOnParent.x, transform.position.y - posOnParent.y);
    lastDragPos = transform.position;
    resetTilt();

    var layout = GetComponent<LayoutElement>();
    if (layout != null) {
      // Stops a layout group from pulling the card back into place while it is dragged; finishDrop
      // turns layout back on.
      layout.ignoreLayout = true;
    }
    // The moving card stops blocking raycasts, so pointer events reach what lies beneath it until
    // a drop turns them back on.
    allowRaycasts(false);
    return true;
  }

  /// <summary>
  /// Only drags that OnBeginDrag accepted reach the delegate.
  /// </summary>
  public void OnDrag(PointerEventData eventData) {
    if (!dragging) {
      return;
    }

    // delegate can reject the drag
    if (gameDelegate != null) {
      gameDelegate.dragCard(this);
    }
  }

  /// <summary>
  /// deltaTime is clamped to 1/60 to 0.5 s so very short or very long frames do not distort the
  /// speed. Example: 10 units in a 0.005 s frame gives 600 instead of 2000.
  /// </summary>
  private void computeDragVel() {
    Vector3 fromLast = transform.position - lastDragPos;
    lastDragPos = transform.position;
    float deltaT = Mathf.Clamp(Time.deltaTime, 0.01667f, 0.5f);
    dragVel = fromLast / deltaT;
  }

  /// <summary>
  /// Moves the carried childStack if there is one, otherwise the card itself. z is kept so that
  /// updateDragHeight alone controls depth, and the speed it records here becomes the starting
  /// velocity of the next spring drop.
  /// </summary>
  public void drag() {
    DeviceMonitor.highFPS();
    Vector2 inputPos = getDragInputPos();

    Vector2 posOnParent = getLocalInputPos(inputPos);

    // allow offset from local touch point
    posOnParent += dragOffset;

    if (childStack != null) {
      Vector3 offPos = new Vector3(posOnParent.x, posOnParent.y, childStack.transform.position.z);
      childStack.transform.position = offPos;
    } else {
      Vector3 offPos = new Vector3(posOnParent.x, posOnParent.y, transform.position.z);
      transform.position = offPos;
    }
    computeDragVel();
  }

  /// <summary>
  /// Ramps z from 0 to dragVertical over dragVertTime2 after pickup. Example: 0.05 s into a 0.1 s
  /// ramp gives -25. This is the same negative-z direction the flips use to lift the card.
  /// </summary>
  private void updateDragHeight() {
    DeviceMonitor.highFPS();
    float move = 0f;
    if (dragVertTime2 <= 0f) {
      move = dragVertical;
    } else {
      move = dragVertical * Mathf.Clamp01((Time.timeSinceLevelLoad - pickupTime)/dragVertTime2);
    }

    if (childStack != null) {
      Vector3 offPos = childStack.transform.position;
      offPos.z = move;
      childStack.transform.position = offPos;
    } else {
      Vector3 offPos = transform.position;
      offPos.z = move;
      transform.position = offPos;
    }
  }

  /// <summary>
  /// The delegate decides where and how the released card drops.
  /// </summary>
  public void OnEndDrag(PointerEventData eventData) {
    if (!dragging) {
      return;
    }
    if (gameDelegate != null) {
      gameDelegate.dropCard(this);
    }
  }

  /// <summary>
  /// Removes the highlight at once and restores the tint that setMoveable would give.
  /// </summary>
  public void clearHighlight() {
    highlightActive = false;
    highlightTime = 0f;
    if (highlightObj != null) {
      Destroy(highlightObj);
      highlightObj = null;
    }
    front.color = moveable ? Colors.white() : new Color(0.9f, 0.95f, 1f);
  }

  /// <summary>
  /// Each call pushes the expiry out again; only the first call creates the highlight object and
  /// starts its polling coroutine. A time of zero or less uses HighlightTimeDefault.
  /// </summary>
  public void setHighlight(float time=0f) {
    float useTime = (time > 0f) ? time : HighlightTimeDefault;
    highlightTime = Time.timeSinceLevelLoad + useTime;
    if (!highlightActive) {
      highlightActive = true;
      highlightObj = Instantiate(VisibleCards.instance.cardHighlight);
      highlightObj.transform.SetParent(transform, false);
      // As first child the highlight draws behind the card's own images.
      highlightObj.transform.SetAsFirstSibling();
      
      // lose the blue shade
      front.color = Colors.white();

      StartCoroutine(updateHighlight());
    }
  }

  /// <summary>
  /// selected keeps updateHighlight from expiring the highlight however long ago it was set.
  /// </summary>
  public void setSelected() {
    setHighlight(0f);
    selected = true;
  }

  public void clearSelected() {
    clearHighlight();
    selected = false;
  }

  public void stopDrop() {
  }

  /// <summary>
  /// Duration scales with distance relative to the screen diagonal. Example: 1920x1080 has a
  /// diagonal of about 2203, so 500 units takes 500/(1.333*2203), about 0.17 s. The return value
  /// lets callers time follow-up work, and zero distance calls onDone at once.
  /// </summary>
  public float bounceToCard(PlayingCard card, System.Action onDone) {
    Vector3 startPos = transform.position;
    Vector3 midPos = card.transform.position;
    Vector3 delta = startPos - midPos;
    if (delta.magnitude <= Mathf.Epsilon) {
      if (onDone != null) {
        onDone();
      }
      return 0f;
    }

    Vector2 parentSize = new Vector2(Screen.width, Screen.height);
    // target speed is transit+settle within one height change per X seconds
    float duration = delta.magnitude / (bounceCardSpeed * parentSize.magnitude);

    // Clears tilt history so the first spin frame does not read a stale position as a sudden jump.
    resetTilt();
    StartCoroutine(Anims.interp(duration, 0f, bounceCardMode, pct => {
        transform.position = Vector3.Lerp(startPos, midPos, pct);
        updateSpinTilt(throwSpin);
        setVisibleSide();
    }, null, () => {
      if (onDone != null) {
        onDone();
      }
    }));

    return duration;
  }

  /// <summary>
  /// Travels to the stack's top position, pauses there and returns to the start, spinning except
  /// during the pause; timing follows the same diagonal rule as bounceToCard but at
  /// bounceStackSpeed.
  /// </summary>
  public float bounceOffStack(CardStack stack, System.Action onDone) {
    Vector3 startPos = transform.position;
    Vector3 midPos = Vector3.zero;
    Vector3 rot = Vector3.zero;
    stack.topPosition(out midPos, out rot);
    rot = bounceRot;

    Vector3 delta = startPos - midPos;
    if (delta.magnitude <= Mathf.Epsilon) {
      if (onDone != null) {
        onDone();
      }
      return 0f;
    }

    Vector2 parentSize = new Vector2(Screen.width, Screen.height);
    // target speed is transit+settle within one height change per X seconds
    float duration = delta.magnitude / (bounceStackSpeed * parentSize.magnitude);

    resetTilt();
    StartCoroutine(Anims.interp(duration, 0f, bounceStackMode, pct => {
        // With a stall of 0.0667, travel uses the first 43.3 percent of the time and the hold
        // lasts until 56.7 percent. Example: pct 0.2 gives nearPct 0.2/0.433, about 0.46.
        float nearBeg = 0.5f - bounceStall;
        float nearEnd = 0.5f + bounceStall;
        float spinSpeed = throwSpin;
        if (pct < nearBeg) {
          float nearPct = pct / nearBeg;
          transform.position = Vector3.Lerp(startPos, midPos, nearPct);
        } else if (pct < nearEnd) {
          // ignore pct for this portion and hold at near pos
          transform.position = midPos;
          spinSpeed = 0f;
        } else {
          float nearPct = (pct-nearEnd)/(1f-nearEnd);
          transform.position = Vector3.Lerp(midPos, startPos, nearPct);
        }

        updateSpinTilt(spinSpeed);
        setVisibleSide();
    }, null, () => {
      if (onDone != null) {
        onDone();
      }
    }));
    return duration;
  }

  /// <summary>
  /// drop sets up the target and parent first, and the throw flags then switch Update from the
  /// spring to the throw motion. The launch velocity is random: x within plus or minus 0.6 screen
  /// widths, y 1 to 1.5 screen heights, z -300 to -100.
  /// </summary>
  public void dropThrow(CardStack stack=null, bool animated=true, float delay=0f, Transform travelTransform=null) {
    drop(stack, animated, delay, travelTransform);

    dropThrown = true;
    dropThrownApproaching = false;
    float x = Mathf.Lerp(throwJumpMin.x, throwJumpMax.x, Random.value) * Screen.width;
    float y = Mathf.Lerp(throwJumpMin.y, throwJumpMax.y, Random.value) * Screen.height;
    float z = Mathf.Lerp(throwJumpMin.z, throwJumpMax.z, Random.value);
    dropVel = new Vector3(x, y, z);
    // handle y move allowed to up by height
    resetTilt();
    allowRaycasts(false);
  }

  /// <summary>
  /// When the stack changes, the card leaves its old stack and that stack flips its new top if this
  /// card was on top. When the stack does not change, a drag released under pickupTapTime, 0.3 s,
  /// is offered to the delegate as a tap, and accepting it returns early with dragging still set.
  /// </summary>
  public void drop(CardStack stack=null, bool animated=true, float delay=0f, Transform travelTransform=null) {
    DeviceMonitor.highFPS();
    dropThrown = false;
    clearHighlight();

    // reassigning the stack may no longer be valid here
    if (stack != null && stack != parentStack) {
      // remove from old stack
      if (parentStack != null) {
        bool wasTop = parentStack.isTop(this);
        parentStack.removeCard(this, ignoreUpdate:false);
        if (wasTop) {
          parentStack.flipTop();    // will animate
        }
      }
      parentStack = stack;
    } 
    // we can get a drop without pickup, stack must not have been decided yet
    // in that case use same position calc here
    else if (dragging && Time.timeSinceLevelLoad-pickupTime < pickupTapTime) {
      // if no card movement AND quick interval, let the game decide to treat as a tap
      if (gameDelegate != null && gameDelegate.tapCard(this)) {
        // this tap stopped the drop
        return;
      }
    }

    dragging = false;

    // Without a stack there is nowhere to drop, so motion just stops and the card stays where it
    // is.
    if (parentStack == null) {
      dropping = false;
      dropDone = false;
    } else {
      // stop dragging and tell stack to take us back
      Vector3 rot = Vector3.zero;
      parentStack.cardPosition(this, out dropTarget, out rot);
      transform.eulerAngles = rot;
      // The spring starts from the card's last drag speed, so a flicked card carries its momentum
      // into the settle.
      dropVel = dragVel;        // inherit drag vel at time of drop
      dragVel = Vector3.zero;
      if (animated) {
        if (travelTransform != null && (travelTransform != transform.parent)) {
          // Animated drops can travel under a separate transform; finishDrop later parents the
          // card to the stack.
          transform.SetParent(travelTransform, true);
        }
        dropping = true;
        dropThrown = false;
        dropDone = false;
        dropDelay = delay;
      } else {
        dropping = false;
        dropDone = false;
        dropAnimating = false;
        transform.position = dropTarget;
        if (parentStack.transform != transform.parent) {
          transform.SetParent(parentStack.transform, true);
        }
      }
    }
    // Drawn last among its siblings so the dropped card appears above them.
    transform.SetAsLastSibling();
    allowRaycasts(true);
  }

  /// <summary>
  /// Repeats drop's stack hand-off without the tap check, then moves the card to its slot with a
  /// coroutine over flipSpeed. dropping is left false so Update's spring never runs; dropAnimating
  /// marks the coroutine motion instead.
  /// </summary>
  public void dropAndFlip(CardStack stack=null, float delay=0f, bool endFaceUp=false, bool yaxis=false, bool ccw=false, bool bottomSorted=false) {
    DeviceMonitor.highFPS();

    // reassigning the stack may no longer be valid here
    if (stack != null && stack != parentStack) {
      // remove from old stack
      if (parentStack != null) {
        bool wasTop = parentStack.isTop(this);
        parentStack.removeCard(this, ignoreUpdate:false);
        if (wasTop) {
          parentStack.flipTop();    // will animate
        }
      }
      parentStack = stack;
    } 

    dragging = false;

    if (parentStack == null) {
      dropping = false;
      dropDone = false;
    } else {
      // stop dragging and tell stack to take us back
      Vector3 rot = Vector3.zero;
      parentStack.cardPosition(this, out dropTarget, out rot);
      transform.eulerAngles = rot;
      dropVel = dragVel;        // inherit drag vel at time of drop
      dragVel = Vector3.zero;

      dropAnimating = true;
      dropping = false;
      dropDone = false;
      dropDelay = delay;
    }

    // bottomSorted lets a card land beneath its siblings instead of on top.
    if (bottomSorted) {
      transform.SetAsFirstSibling();
    } else {
      transform.SetAsLastSibling();
    }
    allowRaycasts(true);

    Vector3 startPos = transform.position;
    Vector3 endPos = dropTarget;

    // The flip rotates and lerps the position together, using the same sine z lift as showFace and
    // hideFace; with no side change the card only slides, and both paths end in finishDrop.
    if (endFaceUp != faceUp) {
      faceUp = endFaceUp;
      float target = ccw ? -180f : 180f;
      Rect frontRect = front.transform.worldRect();
      float posMax = yaxis ? frontRect.height : frontRect.width;   // max adjust for the 
      StartCoroutine(Anims.interp(flipSpeed, delay, Anims.Modes.EaseOut, pct => {
        float rotPct = 0f;
        if (endFaceUp) {
          rotPct = Mathf.Lerp(target, 0f, pct);
        } else {
          rotPct = Mathf.Lerp(0f, target, pct);
        }
        Vector3 axis = yaxis ? Vector3.right : Vector3.up;
        transform.eulerAngles = rotPct * axis;
        Vector3 pos = Vector3.Lerp(startPos, endPos, pct);
        pos.z = -0.5f * Mathf.Abs(Mathf.Sin(rotPct * Mathf.Deg2Rad) * posMax);
        transform.position = pos;

        setVisibleSide();
      }, null, () => {
        finishDrop();
      }));
    } else {
      setVisibleSide();
      StartCoroutine(Anims.interp(flipSpeed, delay, Anims.Modes.EaseOut, pct => {
        transform.position = Vector3.Lerp(startPos, endPos, pct);
      }, null, () => {
        finishDrop();
      }));
    }
  }

  /// <summary>
  /// Changes of 1 unit and 1 degree or less snap instead of animating. A card already dropping is
  /// retargeted, so its motion continues toward the new slot, and both velocities are cleared so a
  /// stack reflow starts from rest.
  /// </summary>
  public void updateStackPosition(CardStack stack, Vector3 pos, Vector3 rot, bool animated=true) {
    Vector3 moveDelta = pos - transform.position;
    Vector3 rotDelta = rot - transform.eulerAngles;
    if (moveDelta.magnitude <= 1f && rotDelta.magnitude <= 1f) {
      animated = false;
    }

    dropVel = Vector3.zero;
    dragVel = Vector3.zero;

    // start a move animation, but whether a timed or drop-sprint is another matter
    if (dropping || animated) {
      dropping = true;
      dropThrown = false;
      dropDone = false;
      dropTarget = pos;
      transform.eulerAngles = rot;
    } else {
      dropping = false;
      transform.position = pos;
      transform.eulerAngles = rot;
    }
  }

  /// <summary>
  /// Throw physics: the card is pulled toward the target with a force scaled by screen height and
  /// slowed by friction; throwFriction is negative, so friction opposes velocity. The approach
  /// phase ends once the velocity has turned toward the target and the card then passes it.
  /// </summary>
  private void updateThrowTransition() {
    DeviceMonitor.highFPS();
    // dropDelay counts down first, so staggered drops wait without moving.
    if (dropDelay > 0f) {
      dropDelay -= Time.deltaTime;
      // not time yet
      return;
    }

    // assumes target already set
    if (!dropDone) {
      Vector3 toTarget = (dropTarget - transform.position).normalized;
      if (Vector3.Dot(toTarget, dropVel) >= 0) {
        dropThrownApproaching = true;
      }
      // Caps the step at throwTimeDeltaMax so a long frame cannot fling the card far past the
      // target.
      float deltaLimit = Mathf.Min(throwTimeDeltaMax, Time.deltaTime);

      // drop implements velocity-based gravity and friction to get closer and slow
      Vector3 gravity = toTarget * throwGravity * Screen.height;
      Vector3 friction = dropVel * throwFriction * deltaLimit;

      dropVel += (gravity + friction) * deltaLimit;
      transform.position += dropVel * deltaLimit;

      // throw ends when past target
      if (dropThrownApproaching) {
        Vector3 toTargetReal = dropTarget - transform.position;
        if (Vector3.Dot(toTargetReal, dropVel) < 0) {
          dropDone = true;
        }
      }

      updateSpinTilt(throwSpin);
    } else {
      // After the pass the card slides straight in at its current speed, clamped so it cannot
      // overshoot, while any leftover z spin runs at 600 degrees per second.
      Vector3 toTarget = dropTarget - transform.position;
      float distMove = toTarget.magnitude;
      float moveSpeed = dropVel.magnitude;
      float deltaMove = moveSpeed * Time.deltaTime;   // unclamped

      // make sure we don't move beyond the target in one frame
      if (distMove > deltaMove) {
        transform.position += toTarget.normalized * moveSpeed * Time.deltaTime;
      } else {
        transform.position = dropTarget;
      }

      Vector3 rot = transform.eulerAngles;
      if (rot.z > Mathf.Epsilon) {
        Vector3 spin = new Vector3(0f, 0f, 600f) * Time.deltaTime;
        // snap to aligned bounce order in the no rotation case to avoid repeatedly flipping upsides
        if (spin.z + rot.z > 360f) {
          transform.eulerAngles = Vector3.zero;
        } else {
          transform.eulerAngles = rot + spin;
        }
      }
    }

    // finish when insides and outsides synchronize and give to parent
    if (dropDone) {
      // The stack decides when the card may be handed over; until then the card keeps updating
      // each frame without finishing.
      if (parentStack.canTransition(this)) {
        finishDrop();
      }
    }
  }

  /// <summary>
  /// Shrinks side tilt by a quarter plus 2 each call. Example: 10 becomes 5.5; anything under about
  /// 2.67 drops to zero.
  /// </summary>
  private void decaySideTilt() {
    float decayRate = 0.75f;
    float minDecay = 2f;
    float curMag = tiltSideVel.magnitude;
    float minTilt = curMag * decayRate - minDecay;
    if (minTilt < 0f) {
      tiltSideVel = Vector3.zero;
    } else {
      tiltSideVel *= (minTilt/curMag);
    }
  }

  /// <summary>
  /// Leans the card toward sideways motion. Velocity comes from the position change since the last
  /// call, with z dropped, and the part across the previous direction builds up into tiltSideVel.
  /// </summary>
  private void updateSpinTilt(float spinSpeed) {
    float startZ = transform.eulerAngles.z;

    // reset velocity
    Vector3 tiltVelNew = (transform.position - tiltPos) / Time.deltaTime;
    tiltVelNew = new Vector3(tiltVelNew.x, tiltVelNew.y, 0f);

    // decay in place before computing any new deltas
    decaySideTilt();

    if (tiltVel.magnitude > Mathf.Epsilon) {
      Vector3 moveDir = tiltVel.normalized;
      float forwardAmount = Vector3.Dot(moveDir, tiltVelNew);
      Vector3 sideVel = tiltVelNew - moveDir * forwardAmount;
      tiltSideVel += sideVel;
    }

    // compute how much to lean
    float tiltPct = Mathf.Clamp01((tiltSideVel.magnitude-throwTiltSpeedMin) / (throwTiltSpeedMax-throwTiltSpeedMin));
    float tiltLean = throwTiltLeanMax * tiltPct;
    Vector3 tiltForward = (Vector3.forward - tiltSideVel.normalized * tiltLean);
    tiltForward.Normalize();

    // move to updated tilt
    tiltLook = Vector3.Lerp(tiltLook, tiltForward, throwTiltInterp);
    tiltLook.Normalize();
    Quaternion quat = new Quaternion();
    quat.SetLookRotation(tiltLook, Vector3.up);
    transform.rotation = quat;

    // override rotation if we're still spinning
    if (Mathf.Abs(spinSpeed) > Mathf.Epsilon) {
      // Rebuilds z from the angle before the look rotation, so the spin carries on. Example: 1000
      // deg/s over 0.016 s adds 16 degrees.
      Vector3 euler = transform.eulerAngles;
      Vector3 spin = new Vector3(euler.x, euler.y, startZ+spinSpeed*Time.deltaTime);
      transform.eulerAngles = spin;
    }

    // record previous transform for front tilt vel
    tiltVel = tiltVelNew;
    tiltPos = transform.position;
  }

  /// <summary>
  /// Must run before each new motion, because updateSpinTilt measures velocity from tiltPos.
  /// </summary>
  private void resetTilt() {
    tiltVel = Vector3.zero;
    tiltSideVel = Vector3.zero;
    tiltPos = transform.position;
    tiltLook = Vector3.forward;
  }

  /// <summary>
  /// Spring drop toward dropTarget, with the same delay countdown and stack hand-off as the throw.
  /// </summary>
  private void updateSpringTransition() {
    DeviceMonitor.highFPS();
    if (dropDelay > 0f) {
      dropDelay -= Time.deltaTime;
      // not time yet
      return;
    }

    // assumes target already set
    if (!dropDone) {
      Vector3 deltaTarget = dropTarget - transform.position;

      // use physics with spring constant, damping via velocity and reverse dt
      // timeDeltaMax indicates speed. . .for larger, it produces separate motions
      float deltaLimit = Mathf.Min(springTimeDeltaMax, Time.deltaTime);

      // Dividing by the step and then multiplying by it again makes each frame's velocity 0.2
      // times the old one plus 12 times the remaining offset, whatever the frame length; the
      // position then advances by velocity times the step.
      Vector3 stiff = deltaTarget * (springStiffness / deltaLimit);
      Vector3 damp = dropVel * (springDamping / deltaLimit);
      Vector3 accel = stiff + damp;

      dropVel += accel * deltaLimit;
      transform.position += dropVel * deltaLimit;

      // need two thresholds, a distance and a velocity for capture
      if (dropVel.magnitude < springRestVel) {
        dropDone = true;
      }
    }

    // finish when insides and outsides synchronize and give to parent
    if (dropDone) {
      if (parentStack.canTransition(this)) {
        finishDrop();
      }
    }
  }

  /// <summary>
  /// Final hand-off: snaps to target with zero rotation, reparents to parentStack, asks it to
  /// reorder, and re-enables layout and raycasts that pickup turned off.
  /// </summary>
  public void finishDrop() {
    transform.position = dropTarget;
    transform.eulerAngles = Vector3.zero;
    dropAnimating = false;
    dropping = false;
    transform.SetParent(parentStack.transform, true);
    parentStack.requestReorder();
    var layout = GetComponent<LayoutElement>();
    if (layout != null) {
      layout.ignoreLayout = false;
    }
    allowRaycasts(true);
  }

  /// <summary>
  /// Refused while any other motion runs, so only Update's shake branch moves the card.
  /// </summary>
  public void shake() {
    // stop dragging and dropping
    if (dragging || dropping || shaking) {
      return;
    }
    shaking = true;
    shakeStart = Time.timeSinceLevelLoad;
    shakePosStart = transform.position;
  }

  private void stopShake(bool setPos=false) {
    if (shaking) {
      shaking = false;
      if (setPos) {
        transform.position = shakePosStart;
      }
    }
  }

  /// <summary>
  /// Sideways sine wobble of 12 units lasting 0.15 s; at 60 rad/s that is 9 radians, about 1.4
  /// cycles, and the card returns to its start when the time runs out.
  /// </summary>
  private void updateShaking() {
    DeviceMonitor.highFPS();
    float aliveTime = Time.timeSinceLevelLoad - shakeStart;
    if (aliveTime > shakeMax) {
      stopShake(setPos:true);
      return;
    }

    Vector3 shake = Vector3.right * Mathf.Sin(aliveTime*shakeSpeed) * shakeMag;
    transform.position = shakePosStart + shake;
  }

  /// <summary>
  /// Scale is reset to one before the new scale is computed from baseSize. Example: base 100x140
  /// and size 50x70 give a scale of 0.5.
  /// </summary>
  public void scaleToSize(Vector2 size) {
    // not just (size/baseSize) because we need to adjust first
    transform.localScale = Vector3.one;
    Vector3 desired = new Vector3(size.x, size.y, 1f);
    transform.localScale = new Vector3(desired.x / baseSize.x, desired.y / baseSize.y, 1f);
  }

  /// <summary>
  /// Reads the current world rect, so calling it while the card is scaled records the scaled size.
  /// </summary>
  public void setBaseSize() {
    Rect selfRect = transform.worldRect();
    baseSize = selfRect.size;
  }

  /// <summary>
  /// Polls every HighlightUpdateStep, so expiry can come up to 0.2 s late; clearHighlight also ends
  /// the loop by clearing highlightActive.
  /// </summary>
  private IEnumerator updateHighlight() {
    WaitForSeconds waiter = new WaitForSeconds(HighlightUpdateStep);
    do {
      if (!selected && Time.timeSinceLevelLoad > highlightTime) {
        highlightActive = false;
      }
      yield return waiter;
    } while (highlightActive);

    if (highlightObj != null) {
      Destroy(highlightObj);
      highlightObj = null;
    }
  }

  // Start is called before the first frame update
  void Start()
  {
      
  }

  // Update is called once per frame
  void Update()
  {
    // Only one per-frame motion runs: a drop outranks the drag lift, which outranks a shake.
    if (dropping) {
      if (dropThrown) {
        updateThrowTransition();
      } else {
        updateSpringTransition();
      }
    } else if (dragging) {
      updateDragHeight();
    } else if (shaking) {
      updateShaking();
    }
  }

  public static void reportMovements() {
  }
}
