/*
 * Plays a looping tutorial of a hand aiming and shooting. show activates the view and runs
 * beginAnim, which waits animStartDelay and then plays a shoot sequence followed by a cancel
 * sequence tipRepeats times, calling initStage before each. Each sequence is a timeline of waits
 * plus coroutines started without waiting on them, which fade, rotate and move the pointer, aim
 * cursor, arrow and labels. The wait lengths therefore decide how much those animations overlap.
 * hide stops every one of these coroutines at once and deactivates the object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GolfPregameTipView : MonoBehaviour
{
  /// <summary>
  /// Assigned in Awake, so it refers to the most recent instance that woke.
  /// </summary>
  public static GolfPregameTipView instance;

  // labels that we toggle as we go through the anim
  public Text dragText;
  public Text dragCancelText;
  public Text shootText;
  public Text cancelText;

  /// <summary>
  /// The hand is moved through this transform's local position, while its tilt is set on pointer's
  /// own transform.
  /// </summary>
  public Transform pointerMover;

  public SpriteRenderer pointerPressed;
  public SpriteRenderer pointer;

  public SpriteRenderer aimCursor;
  public SpriteRenderer aimArrow;

  public LineRenderer aimLine;

  /// <summary>
  /// Each repeat plays both the shoot and the cancel sequence, so the default of 5 gives ten
  /// sequences in total.
  /// </summary>
  public int tipRepeats = 5; // how many times to repeat the sequence

  public float animStartDelay = 2f; // how long to wait before the first tutorial run
  public float dragStartDelay = 0.667f; // how long to wait between showing the shot text and starting

  public float handRotateTime = 0.5f;
  public float handRotateDelay = 2f;
  public Vector3 handRotateStart = new Vector3(0f, 0f, 20f);

  public Anims.Modes handRotateMode = Anims.Modes.EaseOut;

  public float handDragTime = 2f;
  public float handCancelTime = 1f;

  public Anims.Modes handDragMode = Anims.Modes.EaseOut;
  public Anims.Modes handCancelMode = Anims.Modes.EaseOut;

  public float handDragDist = 150f;

  public float dragHoldDelay = 4f;
  public float dragCancelDelay = 2f;

  public float postDragDelay = 1f;

  public float postReleaseFade = 1f;

  void Awake()
  {
    instance = this;

    // Starting inactive keeps the tutorial hidden until show is called.
    gameObject.Deactivate();
  }

  // cancel the current animation, hide this view
  public void hide()
  {
    // This also cuts off any fades still running, which can leave sprites half-visible; the next
    // show calls initStage before anything else.
    StopAllCoroutines();

    gameObject.Deactivate();
  }

  // start the animation, show the view
  public void show()
  {
    gameObject.Activate();

    StartCoroutine(beginAnim());
  }

  void Update()
  {
  
  }

  /// <summary>
  /// Resets the stage to its opening state. The cursor is active, the arrow and line are inactive
  /// until a drag starts, and the hand is at its origin, tilted by handRotateStart. Every sprite
  /// and label is then hidden so each sequence can fade in only what it needs.
  /// </summary>
  void initStage()
  {
    aimCursor.gameObject.Activate();

    aimLine.gameObject.Deactivate();
    aimArrow.gameObject.Deactivate();

    pointer.gameObject.Activate();

    pointerMover.transform.localPosition = Vector3.zero;
    
    pointer.transform.eulerAngles = handRotateStart;

    Tools.Hide(pointer);
    Tools.Hide(aimCursor);
    Tools.Hide(pointerPressed);
    Tools.Hide(dragText);
    Tools.Hide(shootText);
    Tools.Hide(dragCancelText);
    Tools.Hide(cancelText);
  }

  IEnumerator beginAnim()
  {
    initStage();

    yield return new WaitForSeconds(animStartDelay);

    // With the defaults, the first hand appears after 2 s, and each loop plays shoot then cancel.
    for (int remain = tipRepeats; remain > 0; remain--)
    {
      // initialize the tutorial
      initStage();

      // proceed with shoot animation
      yield return animateShoot();

      // Reset again before the cancel run, because the shoot run ends with the hand tilted back
      // and the sprites fading.
      initStage();

      // proceed with cancel animation
      yield return animateCancel();
    }
  }

  IEnumerator animateShoot()
  {
    StartCoroutine(Anims.fadeIn(dragText, 1f, 0f, Anims.Modes.EaseInOut));

    yield return new WaitForSeconds(dragStartDelay);

    // show the crosshair and initial hand
    StartCoroutine(Anims.fadeIn(pointer, 0.2f, 0f, Anims.Modes.EaseInOut));

    // rotate the hand a little
    StartCoroutine(Anims.rotate(pointer.transform, handRotateStart, Vector3.zero, handRotateTime, 0, handRotateMode));

    // show the pressed
    StartCoroutine(Anims.fadeIn(pointerPressed, 0.2f, handRotateTime - 0.1f, Anims.Modes.EaseInOut));

    // show the crosshair
    StartCoroutine(Anims.fadeIn(aimCursor, 0.2f, handRotateTime - 0.1f, Anims.Modes.EaseInOut));

    // probably the important part is the drag movement
    yield return new WaitForSeconds(handRotateDelay);

    // The arrow and the hand move by the same amount in opposite directions from the cursor. With
    // a distance of 150, the arrow reaches (150, 150) and the hand reaches (-150, -150) in local
    // units.
    Vector3 arrowPos = new Vector3(handDragDist, handDragDist, 0);
    Vector3 handPos = new Vector3(-handDragDist, -handDragDist, 0);

    // LerpUnclamped lets an easing mode that overshoots carry the hand and arrow past their end
    // points. The aim line is redrawn on every step so it tracks the moving arrow.
    StartCoroutine(Anims.interp(handDragTime, 0, handDragMode, (pct) => {
      // move the hand
      pointerMover.localPosition = Vector3.LerpUnclamped(Vector3.zero, handPos, pct);

      // move the aim
      aimArrow.transform.localPosition = Vector3.LerpUnclamped(Vector3.zero, arrowPos, pct);

      // update the aim line
      updateAimLine();
    }, (pct) => {
      aimArrow.gameObject.Activate();
      aimLine.gameObject.Activate();
    }));

    // The drag text starts fading out halfway through the drag, which is 1 s with the default 2 s
    // drag. The shoot text starts fading in at handDragTime - 1, so the two labels cross over.
    StartCoroutine(Anims.fadeOut(dragText, 0.5f, handDragTime * 0.5f, Anims.Modes.EaseInOut));

    StartCoroutine(Anims.fadeIn(shootText, 1f, handDragTime - 1f, Anims.Modes.EaseInOut));

    // wait a bit until the drag stops
    yield return new WaitForSeconds(dragHoldDelay);

    // release the shot, rotate back
    StartCoroutine(Anims.rotate(pointer.transform, Vector3.zero, handRotateStart, handRotateTime, 0, handRotateMode));

    // fade the pressed
    StartCoroutine(Anims.fadeOut(pointerPressed, 0.2f, 0, Anims.Modes.EaseIn, () => {
      // The arrow and line are deactivated only when the pressed sprite has finished fading, so
      // the aim stays visible until the finger lifts.
      aimArrow.gameObject.Deactivate();
      aimLine.gameObject.Deactivate();
    }));

    yield return new WaitForSeconds(postReleaseFade);

    // fade out the crosshair and finger
    StartCoroutine(Anims.fadeOut(aimCursor, 0.3f, 0f, Anims.Modes.EaseInOut));

    // The cursor, the hand and the label start fading 0, 0.3 and 0.6 s after this point, so they
    // leave one after another. postDragDelay then leaves the stage empty before the next sequence.
    StartCoroutine(Anims.fadeOut(pointer, 0.3f, 0.3f, Anims.Modes.EaseInOut));

    // fade out the text
    StartCoroutine(Anims.fadeOut(shootText, 0.3f, 0.6f, Anims.Modes.EaseInOut));

    // wait
    yield return new WaitForSeconds(postDragDelay);
  }

  /// <summary>
  /// The first half matches animateShoot; after the hold, the hand and arrow are pulled back to the
  /// cursor instead of being released.
  /// </summary>
  IEnumerator animateCancel()
  {
    // fade in the drag text
    StartCoroutine(Anims.fadeIn(dragCancelText, 1f, 0f, Anims.Modes.EaseInOut));

    // wait a beat
    yield return new WaitForSeconds(dragStartDelay);

    // make the finger come up
    StartCoroutine(Anims.fadeIn(pointer, 0.2f, 0f, Anims.Modes.EaseInOut));

    // rotate the hand a little
    StartCoroutine(Anims.rotate(pointer.transform, handRotateStart, Vector3.zero, handRotateTime, 0, handRotateMode));

    // show the pressed
    StartCoroutine(Anims.fadeIn(pointerPressed, 0.2f, handRotateTime - 0.1f, Anims.Modes.EaseInOut));

    // show the crosshair
    StartCoroutine(Anims.fadeIn(aimCursor, 0.2f, handRotateTime - 0.1f, Anims.Modes.EaseInOut));

    // probably the important part is the drag movement
    yield return new WaitForSeconds(handRotateDelay);

    Vector3 arrowPos = new Vector3(handDragDist, handDragDist, 0);
    Vector3 handPos = new Vector3(-handDragDist, -handDragDist, 0);

    StartCoroutine(Anims.interp(handDragTime, 0, handDragMode, (pct) => {
      // move the hand
      pointerMover.localPosition = Vector3.LerpUnclamped(Vector3.zero, handPos, pct);

      // move the aim
      aimArrow.transform.localPosition = Vector3.LerpUnclamped(Vector3.zero, arrowPos, pct);

      // update the aim line
      updateAimLine();
    }, (pct) => {
      aimArrow.gameObject.Activate();
      aimLine.gameObject.Activate();
    }));

    StartCoroutine(Anims.fadeOut(dragCancelText, 0.5f, handDragTime * 0.5f, Anims.Modes.EaseInOut));

    StartCoroutine(Anims.fadeIn(cancelText, 1f, handDragTime - 1f, Anims.Modes.EaseInOut));

    // wait a bit until the drag stops
    yield return new WaitForSeconds(dragHoldDelay);

    // move the hand back to the left
    StartCoroutine(Anims.interp(handCancelTime, 0, handCancelMode, (pct) => {
      // move the hand
      pointerMover.localPosition = Vector3.LerpUnclamped(Vector3.zero, handPos, 1f - pct);

      // move the aim
      aimArrow.transform.localPosition = Vector3.LerpUnclamped(Vector3.zero, arrowPos, 1f - pct);

      // update the aim line
      updateAimLine();
    }, null, () => {
      // The arrow and line are turned off once the hand has returned to the cursor.
      aimArrow.gameObject.Deactivate();
      aimLine.gameObject.Deactivate();
    }));

    // The default 2 s wait covers the default 1 s return before the hand tilts back.
    yield return new WaitForSeconds(dragCancelDelay);

    // rotate the hand back
    StartCoroutine(Anims.rotate(pointer.transform, Vector3.zero, handRotateStart, handRotateTime, 0, handRotateMode));

    // hide the pressed
    StartCoroutine(Anims.fadeOut(pointerPressed, 0.2f, 0, Anims.Modes.EaseIn, () => {
      // The same deactivation as after the return; it mirrors the shoot sequence's release.
      aimArrow.gameObject.Deactivate();
      aimLine.gameObject.Deactivate();
    }));

    yield return new WaitForSeconds(postReleaseFade);

    // fade out the crosshair and finger
    StartCoroutine(Anims.fadeOut(aimCursor, 0.3f, 0f, Anims.Modes.EaseInOut));

    StartCoroutine(Anims.fadeOut(pointer, 0.3f, 0.3f, Anims.Modes.EaseInOut));

    // fade out the text
    StartCoroutine(Anims.fadeOut(cancelText, 0.3f, 0.6f, Anims.Modes.EaseInOut));

    yield return new WaitForSeconds(postDragDelay);
  }

  /// <summary>
  /// Copies the world positions of the cursor and the arrow into the line's two points; it is
  /// called on each drag step so the line follows the arrow.
  /// </summary>
  void updateAimLine()
  {
    aimLine.SetPosition(0, aimCursor.transform.position);
    aimLine.SetPosition(1, aimArrow.transform.position);
  }
}
