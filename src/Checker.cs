/*
 * Drives one board checker as a UI element: it reacts to drag and click events, passes drag
 * decisions to the game controller, and animates itself toward its stack's target position. A
 * small state machine chooses the motion run each frame in Update: a spring for drops, SmoothDamp
 * for shifts within a stack, and a curve from the spawner's path pool for moves between stacks.
 * addToStack has to come before either movement, because it records the new and previous stacks
 * and the target position the animations head for. Reaching the Static state reparents the checker
 * under its stack, shows the goal image when that stack is a goal, and asks the stack to reorder.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Sirenix.OdinInspector;

public class Checker : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerDownHandler, IPointerClickHandler
{
    public enum State { Static, Moving, Shifting, MovingAlongPath }
    public enum Team { Player, Computer }

    /// <summary>
    /// Finger id of the touch dragging this checker, or -1 when no finger is tracked.
    /// </summary>
    int dragFinger = -1;

    [FoldoutGroup("Refs"), SerializeField]
    public Image image;
    [FoldoutGroup("Refs"), SerializeField]
    public Image imageGoal;
    [FoldoutGroup("Refs")]
    public GameObject highlight;
    [FoldoutGroup("Refs")]
    public GameObject shadow;
    [FoldoutGroup("Refs")]
    public TrailRenderer trail;

    [FoldoutGroup("Refs")]
    public Canvas imageCanvas;

    /// <summary>
    /// x is the canvas sorting order when the checker is unselected, and y when it is selected.
    /// </summary>
    [FoldoutGroup("Refs")]
    public Vector2Int imageCanvasOrder;
    [FoldoutGroup("Refs")]
    public GameObject interactiveGlow;

    [HideInInspector]
    public Transform mTransform;
    [HideInInspector]
    public Animator mAnimator;

    [FoldoutGroup("Settings")]
    public Vector2 size, sizeGoal;

    float targetScale = 1.0f;

    [FoldoutGroup("Status")]
    public CheckerStack parent;
    [FoldoutGroup("Status")]
    public CheckerStack parentPrev;
    [FoldoutGroup("Status")]
    public Team team;

    public bool isPlayer { get { return team == Team.Player; } }
    public bool isComputer { get { return team == Team.Computer; } }

    public bool isSelected
    {
        get;
        private set;
    }

    [FoldoutGroup("Status")]
    public State state;

    // target pos for moving.
    Vector3 targetPos;

    /** move **/
    [FoldoutGroup("Animation"), Title("Moving")]
    public float moveSpringDeltaTimeMax = 0.333f;
    [FoldoutGroup("Animation")]
    public float moveSpringStiffness = 10.0f;
    [FoldoutGroup("Animation")]
    public float moveSpringDamping = -0.8f;
    [FoldoutGroup("Animation")]
    public float moveSpringMinDist = 0.01f;

    Vector3 moveVel;

    /** shift **/
    [FoldoutGroup("Animation"), Title("Shifting")]
    public float shiftTime = 0.3f;
    [FoldoutGroup("Animation")]
    public float shiftDistMin = 1.0f;

    Vector3 shiftVel;

    /** move along path **/
    
    static Vector2 pathMoveOffset = new Vector2(200.0f, 200.0f);
    BezierSpline movePath;
    float pathMoveTime;
    float pathMoveSpeed;
    float pathTimeDelta;
    /// <summary>
    /// Maps path length to speed: 400 units or shorter moves at 1500 units per second, 800 or
    /// longer at 2000, and lengths in between scale linearly.
    /// </summary>
    static Vector2 pathSpeedDist = new Vector2(400, 800);
    static Vector2 pathSpeedRange = new Vector2(1500, 2000);
    static Anims.Modes pathMoveMode = Anims.Modes.EaseInOut;

	/// <summary>
	/// When false, all three drag handlers return at once.
	/// </summary>
	public bool draggingEnabled = true; 

    void Awake()
    {
        // Caches the transform and animator that are used every frame.
        mTransform = transform;
        state = State.Static;
        mAnimator = GetComponent<Animator>();

        setSelected(false);
        setInteractive(false);
        image.gameObject.Activate();
        trail.gameObject.Deactivate();
        if (imageGoal != null) {
            imageGoal.gameObject.Deactivate();
        }
    }

	public void reset()
	{
        // Clears the stack links, selection and glow, restores the normal image and then
        // deactivates the checker. State and position are left as they are.
        parent = null;
        parentPrev = null;
        isSelected = false;
        setInteractive(false);
        image.gameObject.Activate();
        if (imageGoal != null) {
            imageGoal.gameObject.Deactivate();
        }
		gameObject.Deactivate();
	}

    public void setSelected(bool value)
    {
        if (value)
        {
            highlight.Activate();
            // Swaps the canvas sorting order between the two configured values.
            if (imageCanvas != null)
                imageCanvas.sortingOrder = imageCanvasOrder.y;
        }
        else
        {
            highlight.Deactivate();
            if (imageCanvas != null)
                imageCanvas.sortingOrder = imageCanvasOrder.x;
        }

        isSelected = value;
    }

    public void setInteractive(bool value)
    {
        if (interactiveGlow == null)
            return;

        if (value)
        {
            interactiveGlow.Activate();
        }
        else
        {
            interactiveGlow.Deactivate();
            // Moves the glow back under this checker as its first child, so it draws behind the
            // checker's other children.
            interactiveGlow.transform.SetParent(mTransform);
            interactiveGlow.transform.SetAsFirstSibling();
        }
    }

    /** State Handling **/
    void setState(State newState)
    {
        State prevState = state;

        // Leaving a path move hides the path object.
        switch (prevState)
        {
            case State.MovingAlongPath:
                movePath.gameObject.Deactivate();
                break;
        }

        switch (newState)
        {
            case State.Moving:
                trail.gameObject.Activate();
                trail.Clear();
                break;

            case State.Static:
            case State.Shifting:
                trail.gameObject.Deactivate();
                trail.Clear();

                // Reading parent.isGoal here requires a parent stack whenever a goal image is
                // assigned.
                if (imageGoal != null)
                {
                    if (parent.isGoal)
                    {
                        image.gameObject.Deactivate();
                        imageGoal.gameObject.Activate(); 
                        shadow.Deactivate();
                    }
                    else
                    {
                        image.gameObject.Activate();
                        imageGoal.gameObject.Deactivate();
                        shadow.Activate();
                    }
                }
                break;
        }

        state = newState;
    }

    /** getters and setters **/
    
    public Vector3 getPosition()
    {
        return mTransform.position;
    }

    public void setScale(float newScale)
    {
        targetScale = newScale;
        mTransform.localScale = Vector3.one * targetScale;
    }

    /** placement **/    

    // handle adding or removing from a stack
    public void addToStack(CheckerStack stack)
    {
        // Keeping the old stack lets pathMoveToStack draw a curve from it.
        parentPrev = parent;
        parent = stack;
        setState(State.Moving);

        // The target is computed once here. Later changes within the stack reach it through
        // shiftOnStack.
        targetPos = stack.topPosition(true);

        // Moves the checker under the shared animation panel as its last child, keeping its world
        // position, so it draws above the board while travelling. AnimationPanel must be set
        // before the first move.
        mTransform.SetParent(AnimationPanel, true);
        mTransform.SetAsLastSibling();
    }

    public void shiftOnStack(Vector3 localPos)
    {
        // While the checker is already travelling, only the target changes, so the running move
        // lands on the new slot.
        if (state == State.Moving || state == State.MovingAlongPath)
        {
            targetPos = parent.transform.TransformPoint(localPos);
        }
        else
        {
            // Velocity is reset only on entering Shifting. A shift already under way keeps its
            // velocity so the motion stays smooth.
            if (state != State.Shifting)
            {
                setState(State.Shifting);
                shiftVel = Vector3.zero;
            }

            targetPos = parent.transform.TransformPoint(localPos);
        }
    }

    System.Action onPathMoveDone;
    public bool isDragging;
    public static Transform AnimationPanel;

    public void pathMoveToStack(System.Action onDone = null)
    {
        // Needs the stack the checker came from. Without it, the checker stays in its current
        // state.
        if (parentPrev == null) {
            return;
        }

        this.onPathMoveDone = onDone;

        GameObject pathObjInst = BackgammonCheckerSpawner.instance.getMovePath(0);
        movePath = pathObjInst.GetComponentInChildren<BezierSpline>();
        
        setState(State.MovingAlongPath);
        // Resampling is paused while the four control points are set, then done once by
        // resampleCurve.
        movePath.pauseResampling();

        Vector3 posStart = mTransform.position;
        Vector3 posTarget = targetPos;

        movePath.SetControlPoint(0, posStart, false);
        movePath.SetControlPoint(3, posTarget, false);

        // A stack whose up vector points down is on the top side of the board.
        bool isStartTopSide  = parentPrev.transform.up.y < 0;
        bool isTargetTopSide = parent.transform.up.y < 0;

        Vector3 posCtrlStart = posStart;
        Vector3 posCtrlEnd = posTarget;

        // When both stacks are on the same side, both inner points move 200 units in y, down for
        // top-side stacks and up for bottom-side ones, which forms an arc.
        if (isStartTopSide == isTargetTopSide)
        {
            posCtrlStart.y += isStartTopSide ? -pathMoveOffset.y : pathMoveOffset.y;
            posCtrlEnd.y += isTargetTopSide ? -pathMoveOffset.y : pathMoveOffset.y;
        }
        else
        {
            int lastStackIndex = BackgammonBoard.instance.getStackIndex(parentPrev);
            int stackIndex = BackgammonBoard.instance.getStackIndex(parent);

            // If either stack has no board index, the same vertical offsets as the same-side case
            // are used.
            if (lastStackIndex < 0 || stackIndex < 0)
            {
                posCtrlStart.y += isStartTopSide ? -pathMoveOffset.y : pathMoveOffset.y;
                posCtrlEnd.y += isTargetTopSide ? -pathMoveOffset.y : pathMoveOffset.y;
            }
            else
            {
                // When crossing sides, the start handle leaves at the stack's angle for this team
                // and is always 200 units long. At 0 degrees it points straight along y, and at 90
                // degrees straight along +x.
                float angle = (team == Team.Player) ? (parentPrev.pathAnglePlayer) : (parentPrev.pathAngleCPU);

                float xScale = Mathf.Sin(Mathf.Deg2Rad * angle);
                float yScale = Mathf.Cos(Mathf.Deg2Rad * angle);

                posCtrlStart += new Vector3(xScale, 
                                            isStartTopSide ? -yScale : yScale,
                                            0.0f) * pathMoveOffset.x;
                posCtrlEnd.y += isTargetTopSide ? -pathMoveOffset.y : pathMoveOffset.y;
            }
        }

        movePath.SetControlPoint(1, posCtrlStart, false);
        movePath.SetControlPoint(2, posCtrlEnd, false);
        movePath.resampleCurve();

        pathMoveTime = 0.0f;

        // compute speed based on path length
        float length = movePath.getLength();
        float assignedPct = Mathf.InverseLerp(pathSpeedDist.x, pathSpeedDist.y, length);
        pathMoveSpeed = Mathf.Lerp(pathSpeedRange.x, pathSpeedRange.y, assignedPct);

        // pathTimeDelta is the fraction of the curve covered per second, so the trip takes length
        // divided by speed. A 600-unit path runs at 1750 and takes about 0.34 seconds.
        pathTimeDelta = pathMoveSpeed / length;

        // Tells the animator which side the launch starts from.
        mAnimator.SetBool("IsTop", isStartTopSide);
        mAnimator.SetTrigger("LaunchTrigger");
    }

    void updateMovePath()
    {
        pathMoveTime += Time.deltaTime * pathTimeDelta;

        float pctMoved = Anims.getPct(pathMoveTime, 1.0f, pathMoveMode);
        Vector3 pos = movePath.GetPoint(pctMoved, ignoreT: true);
        mTransform.position = pos;

        // On arrival the checker snaps to targetPos and is reparented under its stack before the
        // callback runs, so the callback sees it settled.
        if (Mathf.Approximately(pctMoved, 1.0f))
        {
            mTransform.SetParent(parent.stackParent, true);
            mTransform.position = targetPos;

            setState(State.Static);
            parent.updateStackOrder();

            bool isTopSide = parent.stackParent.transform.up.y < 0;
            mAnimator.SetBool("IsTop", isTopSide);
            mAnimator.SetTrigger("LandTrigger");

            if (onPathMoveDone != null) {
                // Cleared after the call so the callback fires only once.
                onPathMoveDone(); onPathMoveDone = null;
            }

            movePath.gameObject.Deactivate();
        }
    }

    void updateMove()
    {
        Vector3 deltaPos = targetPos - mTransform.position;

        // spring physics
        float newDeltaPos = Mathf.Min(moveSpringDeltaTimeMax, Time.deltaTime);
        // The terms reduce to moveVel = moveVel × (1 + damping) + deltaPos × stiffness. With the
        // defaults, each frame keeps 20% of the velocity and adds ten times the remaining offset.
        // Frame time is capped at 0.333 s.
        Vector3 velK = deltaPos * (moveSpringStiffness / newDeltaPos);
		Vector3 velD = moveVel * (moveSpringDamping / newDeltaPos);
		Vector3 velSpring = velK + velD;
		moveVel += velSpring * newDeltaPos;

        // Step length for this frame. Starting from rest 100 units away at 0.016 s, the velocity
        // becomes 1000 and the step is 16.
        float velMagnitude = moveVel.magnitude * newDeltaPos;
        float deltaMagnitude = deltaPos.magnitude;

        // Snaps to the target once the remaining distance is within the minimum or within this
        // frame's step, so the checker never overshoots.
        if (deltaMagnitude > Mathf.Max(moveSpringMinDist, velMagnitude))
        {
            // Moves along the straight line to the target. The velocity sets only the step length,
            // not the direction.
            mTransform.position += deltaPos * (velMagnitude / deltaMagnitude);
        } else {
            finishDrop();
        }
    }

    public void finishDrop()
    {
        mTransform.SetParent(parent.stackParent, true);
        mTransform.position = targetPos;

        setState(State.Static);
        parent.updateStackOrder();

        isDrag = false;
    }

    void updateShift()
    {
        // SmoothDamp approaches the target over roughly shiftTime seconds.
        mTransform.position = Vector3.SmoothDamp(mTransform.position, targetPos, ref shiftVel, shiftTime);

        Vector3 dpos = (mTransform.position - targetPos);
        float mag = dpos.magnitude;

        // Finishes within shiftDistMin units instead of waiting for an exact match.
        if (mag <= shiftDistMin)
        {
            mTransform.position = targetPos;
            setState(State.Static);
        }
    }

    void Update()
    {
        // Static does nothing. Each other state advances its own motion once per frame.
        switch (state)
        {
            case State.MovingAlongPath:
                updateMovePath();
                break;

            case State.Moving:
                updateMove();
                break;

            case State.Shifting:
                updateShift();
                break;
        }
    }

    public Vector2 getDragScreenPos()
    {
        if (Input.touchCount > 0)
        {
            for (int fingerIndex = 0; fingerIndex < Input.touchCount; fingerIndex++)
            {
                Touch touch = Input.touches[fingerIndex];
                // Returns the touch of the tracked finger, or the first touch when no finger is
                // tracked yet.
                if (dragFinger < 0 || touch.fingerId == dragFinger) {
                    return touch.position;
                }
            }

            // If the tracked finger has lifted, falls back to the newest touch.
            Touch latestTouch = Input.touches[Input.touchCount - 1];
            return latestTouch.position;
        }

        return Input.mousePosition;
    }

    #region EventHandlers
    public void drag(Camera eventCamera)
    {
        Vector3 position;
        Vector2 screenPos = getDragScreenPos();
        // Maps the screen point onto the plane of the checker's own rect, so the checker follows
        // the pointer in world space.
        RectTransformUtility.ScreenPointToWorldPointInRectangle(((RectTransform)mTransform), screenPos, eventCamera, out position);
        mTransform.position = position;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!draggingEnabled)
            return;

        BackgammonGameController controller = BackgammonGameController.instance;
        // The controller decides whether this checker may be picked up. If it refuses, OnDrag and
        // OnEndDrag ignore the gesture.
        isDragging = controller.pickupChecker(this);
    }

    bool isDrag = false;

    public void OnDrag(PointerEventData eventData)
    {
		if (!draggingEnabled)
			return;

        if (!isDragging)
            return;

        // A touch drag starts only when the newest touch has moved, and that finger is then
        // tracked. With a mouse, dragging lasts while the left button is held.
        if (Input.touchCount > 0)
        {
            Touch touch = Input.touches[Input.touchCount - 1];
            if (touch.phase == TouchPhase.Moved)
            {
                isDrag = true;
                dragFinger = touch.fingerId;
            }
        } else {
            isDrag = Input.GetMouseButton(0);
        }

        if (isDrag)
        {
            BackgammonGameController.instance.dragChecker(this, eventData.pressEventCamera);
            return;
        }

        // Not dragging this frame, so the tracked finger is forgotten.
        dragFinger = -1;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
		if (!draggingEnabled)
			return;

        if (!isDragging)
            return;

        // The drop uses the camera of the object under the pointer, while dragging uses the camera
        // from the press.
        BackgammonGameController.instance.dropChecker(this, eventData.enterEventCamera);
        isDragging = false;
        isDrag = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A click that was not part of a drag is passed to the parent stack's click handler, so
        // tapping a checker acts like tapping its stack.
        if (!isDrag && parent != null)
            ExecuteEvents.pointerClickHandler(parent, eventData);
    }
    #endregion
}
