/*
 * Moves one board checker between stacks and settles it in place. addToStack records the old and
 * new stack, aims at the new stack's top position, fits a four-point Bezier path from a pooled
 * path object and lifts the checker onto the shared AnimationPanel. Update then advances the path
 * each frame; on arrival the checker joins the stack's hierarchy and turns Static. shiftOnStack
 * retargets a checker within its stack, either redirecting a flight in progress or starting a
 * SmoothDamp slide. setState runs exit work for the old state before entry work for the new one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class HomeBackgammonChecker : MonoBehaviour
{
    /// <summary>
    /// x is the length of the tilted first handle used when a checker changes board sides; y is the
    /// vertical handle offset used in every other case.
    /// </summary>
    static Vector2 pathMoveOffset = new Vector2(200f, 200f);
    /// <summary>
    /// Path lengths from 400 to 800 map linearly onto speeds 1500 to 2000; InverseLerp clamps, so
    /// shorter or longer paths get the end speeds.
    /// </summary>
    static Vector2 pathSpeedDist = new Vector2(400, 800);
    static Vector2 pathSpeedRange = new Vector2(1500, 2000);
    static Anims.Modes pathMoveMode = Anims.Modes.EaseInOut;

    [Title("Shifting")]
    [FoldoutGroup("Animation")]
    public float shiftTime = 0.3f;
    [FoldoutGroup("Animation")]
    public float shiftDistMin = 1f;

    [FoldoutGroup("Refs")]
    public Image image;
    [FoldoutGroup("Refs")]
    public TrailRenderer trail;
    [FoldoutGroup("Refs")]
    public Canvas imageCanvas;
    [FoldoutGroup("Refs")]
    public Vector2Int imageCanvasOrder;

    [HideInInspector]
    public Transform mTransform;

    [FoldoutGroup("Settings")]
    public Vector2 size;

    [FoldoutGroup("Status")]
    public CheckerStack parent;
    [FoldoutGroup("Status")]
    public CheckerStack parentPrev;
    [FoldoutGroup("Status")]
    public State state;
    Vector3 targetPos;
    float targetScale = 1f;

    Vector3 moveVel;
    /// <summary>
    /// Zeroed only when a shift starts, so retargeting during a shift keeps the motion continuous.
    /// </summary>
    Vector3 shiftVel;

    BezierSpline movePath;
    /// <summary>
    /// Normalized progress before easing, advanced each second by pathTimeDelta, which is speed
    /// divided by path length.
    /// </summary>
    float pathMoveTime;
    float pathMoveSpeed;
    float pathTimeDelta;

    public static Transform AnimationPanel;

    #region Setup
    void Awake()
    {
        mTransform = transform;
        state = State.Static;

        image.gameObject.Activate();
        trail.gameObject.Deactivate();
    }

    public void reset()
    {
        parent = null;
        parentPrev = null;

        image.gameObject.Activate();
        gameObject.Deactivate();
    }
    #endregion

    #region Update State
    /// <summary>
    /// Leaving MovingAlongPath hides the path object; entering Static or Shifting hides and clears
    /// the trail so no old points linger.
    /// </summary>
    void setState(State newState)
    {
        State oldState = state;
        switch (state)
        {
            case State.Shifting:
            {
                break;
            }

            case State.MovingAlongPath:
            {
                movePath.gameObject.Deactivate();
                break;
            }
        }

        switch (newState)
        {
            case State.Static:
            {
                trail.gameObject.Deactivate();
                trail.Clear();
                break;
            }
            case State.Shifting:
            {
                trail.gameObject.Deactivate();
                trail.Clear();
                break;
            }
            case State.MovingAlongPath:
            {
                break;
            }
        }
        state = newState;
    }
    #endregion

    #region Get
    public Vector3 getPosition()
    {
        return mTransform.position;
    }
    #endregion

    #region Set

    public void setScale(float newScale)
    {
        targetScale = newScale;
        mTransform.localScale = Vector3.one * targetScale;
    }

    /// <summary>
    /// Both stack links must be set before pathMoveToStack, which reads the orientation of both;
    /// world position is kept on reparenting so the flight starts where the checker was.
    /// </summary>
    public void addToStack(CheckerStack stack)
    {
        parentPrev = parent;
        parent = stack;

        targetPos = stack.topPosition(true);

        pathMoveToStack();

        mTransform.SetParent(AnimationPanel, true);
        mTransform.SetAsLastSibling();
    }

    /// <summary>
    /// localPos is in the parent stack's space. During a flight only the target changes: the curve
    /// keeps its old end, and the arrival snap in updateMovePath lands on the new target.
    /// </summary>
    public void shiftOnStack(Vector3 localPos)
    {
        if (state == State.MovingAlongPath)
        {
            targetPos = parent.transform.TransformPoint(localPos);
            return;
        }

        // shifting out of the way
        if (state != State.Shifting)
        {
            setState(State.Shifting);
            shiftVel = Vector3.zero;
        }
        targetPos = parent.transform.TransformPoint(localPos);
    }

    #endregion

    #region Path To Stack
    public void pathMoveToStack()
    {
        // With no previous stack no path is built and the state is left unchanged.
        if (parentPrev == null)
        {
            return;
        }

        // create path
        GameObject obj = BackgammonCheckerSpawner.instance.getMovePath(0);

        movePath = obj.GetComponentInChildren<BezierSpline>();

        setState(State.MovingAlongPath);
        movePath.pauseResampling();

        Vector3 P0 = mTransform.position;
        Vector3 P3 = targetPos;
        
        movePath.SetControlPoint(0, P0);
        movePath.SetControlPoint(3, P3);

        // A stack whose up vector points downward counts as top side, and its handle points down.
        // Example: P0.y = 100 on a top-side stack gives P1.y = -100.
        bool prevIsFromTop = parentPrev.transform.up.y < 0;
        bool newIsFromTop = parent.transform.up.y < 0;

        Vector3 P1 = P0;
        Vector3 P2 = P3;

        if (prevIsFromTop == newIsFromTop)
        {
            P1.y += prevIsFromTop ? -pathMoveOffset.y : pathMoveOffset.y;
            P2.y += newIsFromTop ? -pathMoveOffset.y : pathMoveOffset.y;
        }
        else
        {
            // When sides differ and both stacks are on the board, the first handle tilts by the
            // old stack's pathAnglePlayer: angle 0 gives a 200-unit vertical handle, angle 90 a
            // 200-unit handle along +x.
            int index = BackgammonBoard.instance.getStackIndex(parentPrev);
            int newIndex = BackgammonBoard.instance.getStackIndex(parent);
            if(index < 0 || newIndex < 0)
            {
                P1.y += prevIsFromTop ? -pathMoveOffset.y : pathMoveOffset.y;
                P2.y += newIsFromTop ? -pathMoveOffset.y : pathMoveOffset.y;
            }
            else
            {
                float angle = parentPrev.pathAnglePlayer;
                float inX = Mathf.Sin(Mathf.Deg2Rad * angle);
                float inY = Mathf.Cos(Mathf.Deg2Rad * angle);

                P1 += new Vector3(inX, prevIsFromTop ? -inY : inY, 0f) * pathMoveOffset.x;
                P2.y += newIsFromTop ? -pathMoveOffset.y : pathMoveOffset.y;
            }
        }

        movePath.SetControlPoint(1, P1);
        movePath.SetControlPoint(2, P2);

        movePath.resampleCurve();

        // distance speed adjust
        pathMoveTime = 0f;
        float len = movePath.getLength();
        float pct = Mathf.InverseLerp(pathSpeedDist.x, pathSpeedDist.y, len);
        pathMoveSpeed = Mathf.Lerp(pathSpeedRange.x, pathSpeedRange.y, pct);
        // Example: length 600 gives pct 0.5, speed 1750 and delta about 2.92, so the trip lasts
        // about 0.34 s; length 300 gives speed 1500, delta 5 and 0.2 s.
        pathTimeDelta = pathMoveSpeed / len;
    }


    #endregion

    #region Update
    void Update()
    {
        switch (state)
        {
            case State.Shifting:
            {
                updateShift();
                break;
            }

            case State.MovingAlongPath:
            {
                updateMovePath();
                break;
            }
        }
    }


    void updateMovePath()
    {
        pathMoveTime += Time.deltaTime * pathTimeDelta;

        float pct = Anims.getPct(pathMoveTime, 1f, pathMoveMode);
        Vector3 pos = movePath.GetPoint(pct, true, true);
        mTransform.position = pos;

        // The stack reorders its children only after the checker is snapped into place and Static.
        if (Mathf.Approximately(pct, 1f))
        {
            mTransform.SetParent(parent.stackParent, true);
            mTransform.position = targetPos;
            setState(State.Static);
            parent.updateStackOrder();
            movePath.gameObject.Deactivate();
        }
    }

    void updateShift()
    {
        mTransform.position = Vector3.SmoothDamp(mTransform.position, targetPos, ref shiftVel, shiftTime);
        
        // Snapping within shiftDistMin (default 1 unit) ends the slide instead of letting
        // SmoothDamp creep forever.
        if ((mTransform.position - targetPos).magnitude <= shiftDistMin)
        {
            mTransform.position = targetPos;
            setState(State.Static);
        }
    }

    #endregion


    public enum State
    {
        Static,
        Shifting,
        MovingAlongPath,
    }
}
