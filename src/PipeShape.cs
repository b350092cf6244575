/*
 * Implements one draggable pipe tile for a grid puzzle, moving it between a spawn slot, the
 * player's finger and the board. Unity pointer and drag events are forwarded to gameDelegate,
 * which calls back into pickup, drag, drop, place or returnToGrid. Every move passes through
 * setState, whose exit and entry actions update the board and background colour. Update runs the
 * per-frame lift while dragging and the spring motion back to the slot. The path methods say which
 * sides flow may enter and leave by, and setFill spreads the flow's progress over threshold-split
 * fill images on one axis, or two for a Cross, while coroutines pulse the colours when a path
 * closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PipeShape : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerUpHandler, IPointerDownHandler
{
	/// <summary>
	/// Counter shared by all instances; setName reads it and then increments it, so every reset
	/// gives a new name, and nothing shown sets it back to zero.
	/// </summary>
	static int NameIndex = 0;

    #region Instance

    /// <summary>
    /// Lifecycle of a tile. Update, setState, pickup and the input handlers branch on these values,
    /// so a new state needs a decision in each of them.
    /// </summary>
    public enum ShapeState
    {
        None,
        Spawning,
        Ready,
        BoardDynamic,
        BoardStatic,
        BoardFilling,
        BoardDone,
        DraggingFromSpawn,
        DraggingFromBoard,
        DroppingToSpawn,
        DroppingToBoard
    }

    /// <summary>
    /// The order of members matters: getRandomShape draws ordinals from 0 and getRandomStart adds
    /// 7, so reordering this enum changes which pieces are dealt.
    /// </summary>
    public enum ShapeType
    {
        Horizontal,
        Vertical,
        Cross,
        CornerTL,
        CornerTR,
        CornerBL,
        CornerBR,
        StartT,
        StartR,
        StartB,
        StartL,
        EndT,
        EndR,
        EndB,
        EndL,
        Block
    }

    public enum ShapePowerup
    {
        None,
        Freeze,
        BonusTime,
        BonusScore,
        Teleport
    }

    #endregion Instance

    #region Statics

	/// <summary>
	/// The four Start members sit at ordinals 7 to 10, so adding 7 maps a draw of 0 to 3 onto
	/// StartT, StartR, StartB and StartL.
	/// </summary>
	public static ShapeType getRandomStart()
	{
		return (ShapeType) (MultiplayerModel.Random.SeededRange(0, 4) + 7);
	}

	/// <summary>
	/// Ordinals 0 to 6 are Horizontal through CornerBR, the plain path pieces; the draw starts at
	/// ordinal 0.
	/// </summary>
	public static ShapeType getRandomShape()
	{
		return (ShapeType) MultiplayerModel.Random.SeededRange(0, 7);
	}

    #endregion Statics

    #region UI

    /// <summary>
    /// Cached in Awake and used in place of transform throughout.
    /// </summary>
    public Transform mTransform;

    public ShapeType shapeType;
    public ShapePowerup powerup;
    public ShapeState state;

    /// <summary>
    /// Spawn slot recorded by setSpawnParent. An animated drop springs toward its world position
    /// and finishDrop reparents into it, so setSpawnParent must run before any drop.
    /// </summary>
    private Transform startParent;

    /// <summary>
    /// Cell set by place. returnToGrid moves back to it, and setState removes the tile from the
    /// grid at this cell when it leaves BoardDynamic.
    /// </summary>
    public Vector2 lastGridPos;

    public Text textLabel;
    public Image imageBG;
    /// <summary>
    /// Null until setColors runs. setColorHighlight returns early while it is null, but setState
    /// reads it on BoardStatic and BoardFilling changes.
    /// </summary>
    private PipeColorModel.ColorBlock colorBlock;

    /// <summary>
    /// Primary images carry a tile's only path or a Cross's left-right path; the Secondary sets
    /// carry a Cross's top-bottom path (see isPrimaryAxis).
    /// </summary>
    public Image[] emptyImages;
    public Image[] emptyImagesSecondary;

    public Image delayImage;

    /// <summary>
    /// Parallel arrays: fillImageThresholds[i] is the overall progress at which fillImages[i]
    /// becomes full, so the thresholds must ascend, end at 1 and match the image count.
    /// </summary>
    public Image[] fillImages;
    public float[] fillImageThresholds;
    public Image[] fillImagesSecondary;
    public float[] fillImageThresholdsSecondary;

    /// <summary>
    /// Side from which the authored, unreversed fill images fill; orientFillsToDir flips the images
    /// when flow arrives from any other side.
    /// </summary>
    public Anims.SlideDir fillStartDirection = Anims.SlideDir.None;
    public Anims.SlideDir fillStartDirectionSecondary = Anims.SlideDir.None;

    /// <summary>
    /// Index of the primary fill image grown by scale instead of fillAmount; -1 matches no index,
    /// so every image uses fillAmount.
    /// </summary>
    public int scaleFillIndex = -1;
    public Anims.Modes scaleFilleMode = Anims.Modes.EaseOut;

    /// <summary>
    /// True while the matching images have their origin or direction flipped; resetFills(true)
    /// reads these to flip them back.
    /// </summary>
    private bool fillReversed = false;
    private bool fillReversedSecondary = false;

    /// <summary>
    /// Set by startFilling as soon as flow enters an axis; isFullyFilled reads them.
    /// </summary>
    private bool filledPrimary = false;
    private bool filledSecondary = false;

    #endregion UI

    #region Drag Vars

    /// <summary>
    /// Gap between the tile and the converted pointer position at pickup, so the tile keeps its
    /// grip point instead of jumping under the finger.
    /// </summary>
    Vector2 dragOffset;
    /// <summary>
    /// Speed in world units per second from computeDragVel; drop hands it to the spring as the
    /// starting velocity.
    /// </summary>
    Vector3 dragVel;

    Vector3 lastDragPos;
    Vector2 lastDragInput;

    /// <summary>
    /// Finger id tracked by getDragInputPos; -1 matches no touch.
    /// </summary>
    private int dragFinger = -1;

    float pickupTime = 0f;

    /// <summary>
    /// Length of the lift and scale change both at pickup and at the start of a drop; zero or less
    /// makes the change immediate.
    /// </summary>
    static float dragVertTime = 0.1f;
    /// <summary>
    /// Multipliers of baseSize: restingScale in the slot, dragScale while held (computed in
    /// pickup).
    /// </summary>
    float restingScale = 1.0f;
    float dragScale = 1.00f;

    /// <summary>
    /// Once the lift finishes, the tile rides this far above the pointer so the finger does not
    /// cover it.
    /// </summary>
    float dragOffsetYMax = 50f;
    float dragOffsetY;

    #endregion Drag Vars

    #region Drop Vars

    Vector3 dropPos;
    Vector3 dropVel;
    Vector3 dropTarget;
    float dropDelay;

    /// <summary>
    /// Applied once per frame in updateDropTransition: velocity gains 12 times the remaining offset
    /// and loses 80 percent of itself, and the drop ends when speed falls below 3.
    /// </summary>
    static float springStiffness = 12.0f;
    static float springDamping = -0.8f;
    static float springRestVel = 3f;

    float dropTime = 0f;

    #endregion Drop Vars

    #region callback

    /// <summary>
    /// All input handlers return at once while this is null, so an unassigned tile ignores touches.
    /// </summary>
    public IPipeDragGameDelegate gameDelegate;

    #endregion callback

    #region Accessors

    /// <summary>
    /// Rect size read in Awake; scaleToSize divides by it, so both components must be non-zero.
    /// </summary>
    private Vector2 baseSize;
    private Vector2 targetSize;

    /// <summary>
    /// Multiply the screen-to-parent scale in getLocalInputPos, so the tile moves 1.15 times the
    /// pointer horizontally and 1.33 times vertically.
    /// </summary>
    static float inputAccelX = 1.15f;
    static float inputAccelY = 1.33f;

    #endregion Accessors

    #region Highlighting

    /// <summary>
    /// Active is true while a highlight coroutine runs, so setClosed only moves its time window
    /// instead of starting a second one. Front is true until the pulse first reaches full strength.
    /// </summary>
    bool highlightActivePrimary = false;
    bool highlightActiveSecondary = false;

    bool highlightFrontPrimary = false;
    bool highlightFrontSecondary = false;

    /// <summary>
    /// Highlight window bounds in Time.timeSinceLevelLoad seconds, written by setClosed.
    /// </summary>
    float highlightEndPrimary = 1.0f;
    float highlightEndSecondary = 1.0f;

    float highlightStartPrimary = 0f;
    float highlightStartSecondary = 0f;

    /// <summary>
    /// Whether each axis belongs to a closed path; they choose the closed palette in
    /// setColorHighlight and are exchanged by swapPathStatus.
    /// </summary>
    bool pathClosedPrimary = false;
    bool pathClosedSecondary = false;

    #endregion Highlighting

    /// <summary>
    /// Changes the type and then runs reset, so a pooled tile comes back in Ready state,
    /// unparented, with empty fills and an open path.
    /// </summary>
    public void setup(ShapeType type)
	{
		this.shapeType = type;
		reset();
	}

    /// <summary>
    /// Stores the palette and applies the base colours. Until this runs, colour highlights do
    /// nothing because setColorHighlight needs colorBlock.
    /// </summary>
    public void setColors(PipeColorModel.ColorBlock newBlock)
    {
        this.colorBlock = newBlock;

        imageBG.color = colorBlock.shapeBG;

        if (textLabel != null)
            textLabel.color = colorBlock.goalText;

        if (delayImage != null)
        {
            delayImage.color = colorBlock.shapeFill;
        }

        for (int i = 0; i < emptyImages.Length; ++i)
        {
            emptyImages[i].color = colorBlock.shapeEmpty;
        }

        for (int i = 0; i < emptyImagesSecondary.Length; ++i)
        {
            emptyImagesSecondary[i].color = colorBlock.shapeEmpty;
        }

        for (int i = 0; i < fillImages.Length; ++i)
        {
            fillImages[i].color = colorBlock.shapeFill;
        }

        for (int i = 0; i < fillImagesSecondary.Length; ++i)
        {
            fillImagesSecondary[i].color = colorBlock.shapeFill;
        }
    }

    /// <summary>
    /// Switches the tile to the done palette using the stored block, so setColors must have run.
    /// </summary>
    public void setDoneColors()
    {
        if (textLabel != null)
            textLabel.color = colorBlock.goalText;

        imageBG.color = colorBlock.shapeBGDone;

        for (int i = 0; i < emptyImages.Length; ++i)
        {
            emptyImages[i].color = colorBlock.shapeDoneEmpty;
        }

        for (int i = 0; i < emptyImagesSecondary.Length; ++i)
        {
            emptyImagesSecondary[i].color = colorBlock.shapeDoneEmpty;
        }

        for (int i = 0; i < fillImages.Length; ++i)
        {
            fillImages[i].color = colorBlock.shapeDone;
        }

        for (int i = 0; i < fillImagesSecondary.Length; ++i)
        {
            fillImagesSecondary[i].color = colorBlock.shapeDone;
        }
    }

    /// <summary>
    /// End pieces get a half-alpha background, which keeps the existing RGB, so call after
    /// setColors.
    /// </summary>
    public void setInitialColor()
    {
        if (shapeType == ShapeType.EndB ||
            shapeType == ShapeType.EndT ||
            shapeType == ShapeType.EndL ||
            shapeType == ShapeType.EndR)
        {
            imageBG.color = imageBG.color.alpha(0.5f);
        }
    }

    /// <summary>
    /// Animated mode activates the label before fading it in over 0.3 s, because a coroutine cannot
    /// make an inactive object visible.
    /// </summary>
    public void showText(bool animated)
    {
        if(textLabel == null)  return;

        if (animated)
        {
            textLabel.gameObject.Activate();
            StartCoroutine(Anims.fadeIn(textLabel, 0.3f, 0f, Anims.Modes.EaseInOut));
        }
        else
        {
            textLabel.gameObject.Activate();
        }
    }

    /// <summary>
    /// Animated mode fades only an active label and deactivates it when the fade ends; an inactive
    /// label is left as it is.
    /// </summary>
    public void hideText(bool animated = false)
    {
        if(textLabel == null)  return;

        if (animated)
        {
            if (textLabel.gameObject.activeSelf)
            {
                StartCoroutine(Anims.fadeOut(textLabel, 0.3f, 0f, Anims.Modes.EaseInOut,
                    ()=> { textLabel.gameObject.Deactivate ();}));
            }
        }
        else
        {
            textLabel.gameObject.Deactivate ();
        }
    }

    #region Highlighting

    /// <summary>
    /// Resets both highlight windows and flags, then paints both axes with closed false and pct 0,
    /// which gives the plain unhighlighted colours.
    /// </summary>
    void clearColorHighlight()
    {
        highlightStartPrimary = 0f;
        highlightEndPrimary = 1f;

        highlightStartSecondary = 0f;
        highlightEndSecondary = 1f;

        highlightActivePrimary = false;
        highlightActiveSecondary = false;

        setColorHighlight(false, 0f, true, true);
    }

    /// <summary>
    /// Paints one or both axes for a closed or open path at pulse strength pct from 0 to 1. At 0
    /// each target keeps its base colour, and at 1 the background reaches shapeBGFill (when
    /// closed), empty images reach shapeFill and fill images reach the lighter shapeFill. For
    /// example, pct 0.5 puts each colour halfway between the two.
    /// </summary>
    void setColorHighlight(bool closed, float pct, bool setPrimary, bool setSecondary)
    {
        if (colorBlock == null) return; //this shape isn't setup yet in spawn queue

        Color fillColor;
        Color emptyColor;

        if (closed)
        {
            fillColor = colorBlock.shapeBGFill;

            if (state == ShapeState.BoardFilling)
            {
                emptyColor = colorBlock.shapeBGFill;
            }
            else if (highlightFrontPrimary || highlightFrontSecondary)
            {
                emptyColor = colorBlock.shapeBG;
            }
            else
            {
                emptyColor = colorBlock.shapeBGClosed;
            }

            // imageBG is shared by both axes, so a call for one axis overwrites the background set
            // by a call for the other.
            imageBG.color = Color.Lerp(emptyColor, fillColor, pct);
        }
        else
        {
            // For an open path only BoardFilling gets a different background; BoardStatic and
            // every other state use shapeBG.
            if (state == ShapeState.BoardStatic)
            {
                imageBG.color = colorBlock.shapeBG;
            }
            else if (state == ShapeState.BoardFilling)
            {
                imageBG.color = colorBlock.shapeBGFill;
            }
            else
            {
                imageBG.color = colorBlock.shapeBG;
            }
        }

        fillColor = colorBlock.shapeFill;

        if (setPrimary)
        {
            // During the rising front the empty images blend from the normal empty colour; after
            // the front they blend from the closed-path colour.
            if (closed && !highlightFrontPrimary)
            {
                emptyColor = Color.Lerp(colorBlock.shapeEmptyClosed, fillColor, pct);
            }
            else
            {
                emptyColor = Color.Lerp(colorBlock.shapeEmpty, fillColor, pct);
            }

            for (int i = 0; i < emptyImages.Length; ++i)
            {
                emptyImages[i].color = emptyColor;
            }
        }

        if (setSecondary)
        {
            if (closed && !highlightFrontSecondary)
            {
                emptyColor = Color.Lerp(colorBlock.shapeEmptyClosed, fillColor, pct);
            }
            else
            {
                emptyColor = Color.Lerp(colorBlock.shapeEmpty, fillColor, pct);
            }

            for (int i = 0; i < emptyImagesSecondary.Length; ++i)
            {
                emptyImagesSecondary[i].color = emptyColor;
            }
        }

        // Fill images are lit toward a brightened shapeFill so that filled pipe still stands out
        // against the highlighted empty pipe.
        fillColor = colorBlock.shapeFill.lighter(2);
        Color finalColor = Color.Lerp(colorBlock.shapeFill, fillColor, pct);

        if (setPrimary)
        {
            for (int i = 0; i < fillImages.Length; ++i)
            {
                fillImages[i].color = finalColor;
            }
        }

        if (setSecondary)
        {
            for (int i = 0; i < fillImagesSecondary.Length; ++i)
            {
                fillImagesSecondary[i].color = finalColor;
            }
        }
    }

    /// <summary>
    /// Turns the time inside the window into a pulse strength. With t as the elapsed fraction: for
    /// t below 0.2 it eases up from 0 to 1, from 0.2 to 0.6 it holds at 1, and after that it eases
    /// back down to 0. For a 1 s window, 0.1 s gives the eased value of 0.5 on the way up, and 0.8
    /// s gives (1-0.8)/0.4 = 0.5 eased on the way down. Before a delayed start t clamps to 0.
    /// </summary>
    float getHighlightPercent(float timeStart, float timeEnd)
    {
        float highlightLeadIn = 0.2f;
        float highlightHoldStart = 0.6f;

        float elapsed = Time.timeSinceLevelLoad - timeStart;

        float duration = timeEnd - timeStart;
        float pct = Mathf.Clamp01(elapsed / duration);

        if (pct < highlightLeadIn)
        {
            pct = Anims.getPct(pct / highlightLeadIn, 1f, Anims.Modes.EaseOut);
        }
        else if (pct < highlightHoldStart)
        {
            pct = 1f;
        }
        else 
        {
            pct = Anims.getPct((1-pct)/(1f- highlightHoldStart), 1f, Anims.Modes.EaseIn);
        }

        return pct;
    }

    /// <summary>
    /// Repaints the primary axis every frame until the window ends. It reads the window fields each
    /// frame, so a later setClosed can extend or shift a pulse already running. It finishes by
    /// painting pct 0 and clearing the Active flag.
    /// </summary>
    IEnumerator animateHighlightPrimary()
    {
        highlightActivePrimary = true;
        highlightFrontPrimary = true;

        float pct;

        do
        {
            pct = getHighlightPercent(highlightStartPrimary, highlightEndPrimary);

            // Once full strength is reached the front phase ends, and the rest of the pulse uses
            // the closed palette.
            if (pct >= 1.0f)
                highlightFrontPrimary = false;

            setColorHighlight(pathClosedPrimary, pct, true, false);

            yield return null;
        }
        while (Time.timeSinceLevelLoad < highlightEndPrimary);

        highlightFrontPrimary = false;
        setColorHighlight(pathClosedPrimary, 0f, true, false);

        highlightActivePrimary = false;
    }

    /// <summary>
    /// Same as animateHighlightPrimary for the secondary axis and its window.
    /// </summary>
    IEnumerator animateHighlightSecondary()
    {
        highlightActiveSecondary = true;
        highlightFrontSecondary = true;

        float pct;

        do
        {
            pct = getHighlightPercent(highlightStartSecondary, highlightEndSecondary);

            if (pct >= 1.0f)
                highlightFrontSecondary = false;

            setColorHighlight(pathClosedSecondary, pct, false, true);

            yield return null;
        }
        while (Time.timeSinceLevelLoad < highlightEndSecondary);

        highlightFrontSecondary = false;
        setColorHighlight(pathClosedSecondary, 0f, false, true);

        highlightActiveSecondary = false;
    }

    /// <summary>
    /// Marks one axis as part of a closed path and schedules its pulse: at time 10 with delay 0.5
    /// and duration 1, the window runs from 10.5 to 11.5. If that axis's coroutine is already
    /// running, only the window moves.
    /// </summary>
    public void setClosed(bool isPrimary, float duration, float delay)
    {
        if (isPrimary)
        {
            pathClosedPrimary = true;

            highlightStartPrimary =  Time.timeSinceLevelLoad + delay;
            highlightEndPrimary = highlightStartPrimary + duration;

            if (!highlightActivePrimary)
                StartCoroutine(animateHighlightPrimary());
        }
        else
        {
            pathClosedSecondary = true;

            highlightStartSecondary = Time.timeSinceLevelLoad + delay; 
            highlightEndSecondary = highlightStartSecondary + duration;

            if (!highlightActiveSecondary)
                StartCoroutine(animateHighlightSecondary());
        }
    }

    /// <summary>
    /// Clears the highlight flags and repaints first, then drops both closed flags and resets the
    /// windows.
    /// </summary>
    public void setOpen()
    {
        stopColorAnimation();

        pathClosedPrimary = false;
        pathClosedSecondary = false;

        clearColorHighlight();
    }

    /// <summary>
    /// Clears the flags and paints both axes at rest for their current closed state. It does not
    /// stop coroutines; pickup calls StopAllCoroutines first and then this, so the Active flags a
    /// stopped coroutine would have cleared are reset and a later setClosed can start a new one.
    /// </summary>
    public void stopColorAnimation()
    {
        highlightFrontPrimary = false;
        highlightFrontSecondary = false;
        highlightActivePrimary = false;
        highlightActiveSecondary = false;

        setColorHighlight(pathClosedPrimary, 0f, true, false);
        setColorHighlight(pathClosedSecondary, 0f, false, true);
    }

    /// <summary>
    /// Exchanges closed-path status with another tile and repaints only the axes whose status
    /// changed. A Vertical's top-bottom path is its primary axis but a Cross's is its secondary, so
    /// for a Cross and Vertical pair primary is crossed with secondary; every other pair swaps like
    /// for like.
    /// </summary>
    public void swapPathStatus(PipeShape other)
    {
        if (((this.shapeType == ShapeType.Cross && other.shapeType == ShapeType.Vertical) ||
            (other.shapeType == ShapeType.Cross && this.shapeType == ShapeType.Vertical)))
        {
            if (pathClosedPrimary != other.pathClosedSecondary)
            {
                bool oldPrimary = pathClosedPrimary;
                pathClosedPrimary = other.pathClosedSecondary;
                other.pathClosedSecondary = oldPrimary;

                setColorHighlight(pathClosedPrimary, 0f, true, false);
                other.setColorHighlight(other.pathClosedSecondary, 0f, false, true);
            }

            if (pathClosedSecondary != other.pathClosedPrimary)
            {
                bool oldSecondary = pathClosedSecondary;
                pathClosedSecondary = other.pathClosedPrimary;
                other.pathClosedPrimary = oldSecondary;

                setColorHighlight(pathClosedSecondary, 0f, false, true);
                other.setColorHighlight(other.pathClosedPrimary, 0f, true, false);
            }
        }
        else
        {
            if (pathClosedPrimary != other.pathClosedPrimary)
            {
                bool oldPrimary = pathClosedPrimary;
                pathClosedPrimary = other.pathClosedPrimary;
                other.pathClosedPrimary = oldPrimary;

                setColorHighlight(pathClosedPrimary, 0f, true, false);
                other.setColorHighlight(other.pathClosedPrimary, 0f, true, false);
            }

            if (pathClosedSecondary != other.pathClosedSecondary)
            {
                bool oldSecondary = pathClosedSecondary;
                pathClosedSecondary = other.pathClosedSecondary;
                other.pathClosedSecondary = oldSecondary;

                setColorHighlight(pathClosedSecondary, 0f, false, true);
                other.setColorHighlight(other.pathClosedSecondary, 0f, false, true);
            }
        }
    }

    #endregion Highlighting

    public void setPowerup(PipeShape.ShapePowerup which)
    {
        powerup = which;
    }

    /// <summary>
    /// Forced so the state change runs even when the state is already Ready. Unparenting with
    /// worldPositionStays false and resetting scale and rotation make a reused tile start from a
    /// known transform.
    /// </summary>
    void reset()
    {
        setState(ShapeState.Ready, true);

        mTransform.SetParent(null, false);
        mTransform.localScale = Vector3.one;
        mTransform.eulerAngles = Vector3.zero;

        // true also flips back any fill images left reversed by the last fill.
        resetFills (true);

        setName();

        pathClosedPrimary = false;
        pathClosedSecondary = false;

        clearColorHighlight();
    }

    void setName()
    {
        name = "pipeShape " + (NameIndex++);
    }

    /// <summary>
    /// The cast requires a RectTransform; the initial rect size becomes baseSize, which every later
    /// scale is measured against.
    /// </summary>
    void Awake()
    {
        mTransform = transform;

        dragVel = Vector3.zero;
        dropVel = Vector3.zero;

        RectTransform rT = (RectTransform)mTransform;

        setBaseSize(rT.rect.size);
    }

    /// <summary>
    /// Takes a Vector3 but stores into a Vector2, so z is dropped.
    /// </summary>
    public void setBaseSize(Vector3 size)
    {
        baseSize = size;
    }

    /// <summary>
    /// Wraps the target in a Vector3 with z 1 and passes it to the Vector3 overload.
    /// </summary>
    public void scaleToSize(Vector2 size)
    {
		Vector3 scaleSize = new Vector3 (size.x, size.y, 1f);
			
        scaleToSize(scaleSize);
    }

    /// <summary>
    /// Scale is the target divided by baseSize per axis: base 100 by 100 and target 80 by 120 give
    /// scale 0.8 by 1.2.
    /// </summary>
    public void scaleToSize(Vector3 size)
    {
        mTransform.localScale = new Vector3(size.x / baseSize.x, size.y / baseSize.y, 1f);
    }

    /// <summary>
    /// Call after the tile is parented into its spawn slot: it sets the resting scale and records
    /// the current parent as the slot that drops return to.
    /// </summary>
    public void setSpawnParent()
    {
        scaleToSize(baseSize * restingScale);

        startParent = mTransform.parent;
    }

	/// <summary>
	/// Corners count as one turn and every other type as none.
	/// </summary>
	public int turnCount()
	{
		switch (shapeType) 
		{
			case ShapeType.CornerTL:
			case ShapeType.CornerTR:
			case ShapeType.CornerBL:
			case ShapeType.CornerBR:
				return 1;
		}

		return 0;
	}

    /// <summary>
    /// World position of the middle of the edge that flow enters through: half of baseSize in that
    /// direction in local space, transformed by the tile's scale and rotation. None or any other
    /// value gives the centre.
    /// </summary>
    public Vector3 getStart(Anims.SlideDir fromDir)
    {
        Vector3 slideOffset = Vector3.zero;

        switch (fromDir)
        {
            case Anims.SlideDir.Bottom:
                slideOffset = Vector3.down * baseSize.y;
                break;
            case Anims.SlideDir.Left:
                slideOffset = Vector3.left * baseSize.x;
                break;
            case Anims.SlideDir.Right:
                slideOffset = Vector3.right * baseSize.x;
                break;
            case Anims.SlideDir.Top:
                slideOffset = Vector3.up * baseSize.y;
                break;
        }

        return mTransform.TransformPoint(slideOffset * 0.5f);
    }

    /// <summary>
    /// World position of the middle of the edge flow leaves by when it entered from fromDir; End
    /// pieces and Block have no exit, so this gives the centre.
    /// </summary>
    public Vector3 getEnd(Anims.SlideDir fromDir)
    {
        Anims.SlideDir exitDir = getExitDirection(fromDir);

        Vector3 exitOffset = Vector3.zero;

        switch (exitDir)
        {
            case Anims.SlideDir.Top:
                exitOffset = Vector3.up * baseSize.y;
                break;
            case Anims.SlideDir.Bottom:
                exitOffset = Vector3.down * baseSize.y;
                break;
            case Anims.SlideDir.Left:
                exitOffset = Vector3.left * baseSize.x;
                break;
            case Anims.SlideDir.Right:
                exitOffset = Vector3.right * baseSize.x;
                break;
        }

        return mTransform.TransformPoint(exitOffset * 0.5f);
    }

    #region Path

    /// <summary>
    /// fromDir is the side flow enters by. Start pieces ignore it and always leave by their named
    /// side. For two-sided pieces, entering from the named side leaves by the other one, and any
    /// other input leaves by the named side, so callers should check canEnterFromDir first.
    /// </summary>
    public Anims.SlideDir getExitDirection(Anims.SlideDir fromDir)
    {

        switch (shapeType)
        {
            case ShapeType.StartT:
                return Anims.SlideDir.Top;

            case ShapeType.StartB:
                return Anims.SlideDir.Bottom;

            case ShapeType.StartR:
                return Anims.SlideDir.Right;

            case ShapeType.StartL:
                return Anims.SlideDir.Left;

            case ShapeType.EndT:
            case ShapeType.EndR:
            case ShapeType.EndB:
            case ShapeType.EndL:
                return Anims.SlideDir.None;

            case ShapeType.CornerBL:
                if (fromDir == Anims.SlideDir.Bottom )
                    return Anims.SlideDir.Left;
                else
                    return Anims.SlideDir.Bottom;

            case ShapeType.CornerBR:
                if (fromDir == Anims.SlideDir.Bottom)
                    return Anims.SlideDir.Right;
                else
                    return Anims.SlideDir.Bottom;

            case ShapeType.CornerTL:
                if (fromDir == Anims.SlideDir.Top)
                    return Anims.SlideDir.Left;
                else
                    return Anims.SlideDir.Top;

            case ShapeType.CornerTR:
                if (fromDir == Anims.SlideDir.Top)
                    return Anims.SlideDir.Right;
                else
                    return Anims.SlideDir.Top;


            case ShapeType.Horizontal:
                if (fromDir == Anims.SlideDir.Left )
                    return Anims.SlideDir.Right;
                else
                    return Anims.SlideDir.Left;

            case ShapeType.Vertical:
                if (fromDir == Anims.SlideDir.Top)
                    return Anims.SlideDir.Bottom;
                else
                    return Anims.SlideDir.Top;


            // Flow goes straight through; Top and any other value leave by Bottom.
            case ShapeType.Cross:
                if (fromDir == Anims.SlideDir.Left)
                    return Anims.SlideDir.Right;
                else if (fromDir == Anims.SlideDir.Right)
                    return Anims.SlideDir.Left;
                else if (fromDir == Anims.SlideDir.Bottom)
                    return Anims.SlideDir.Top;
                else
                    return Anims.SlideDir.Bottom;

            case ShapeType.Block:
            default:
                return Anims.SlideDir.None;
        }
    }

    /// <summary>
    /// Start pieces accept only None, meaning flow starts inside them. End pieces accept only their
    /// named side, Cross accepts every side, and Block accepts none.
    /// </summary>
    public bool canEnterFromDir(Anims.SlideDir fromDir)
    {
        switch (shapeType)
        {
            case ShapeType.EndT:
                return (fromDir == Anims.SlideDir.Top);

            case ShapeType.EndB:
                return (fromDir == Anims.SlideDir.Bottom);

            case ShapeType.EndL:
                return (fromDir == Anims.SlideDir.Left);

            case ShapeType.EndR:
                return (fromDir == Anims.SlideDir.Right);

            case ShapeType.StartT:
            case ShapeType.StartR:
            case ShapeType.StartB:
            case ShapeType.StartL:
                return (fromDir == Anims.SlideDir.None);

            case ShapeType.CornerBL:
                return ((fromDir == Anims.SlideDir.Bottom) || (fromDir == Anims.SlideDir.Left));

            case ShapeType.CornerBR:
                return ((fromDir == Anims.SlideDir.Bottom) || (fromDir == Anims.SlideDir.Right));

            case ShapeType.CornerTL:
                return ((fromDir == Anims.SlideDir.Top) || (fromDir == Anims.SlideDir.Left));

            case ShapeType.CornerTR:
                return ((fromDir == Anims.SlideDir.Top) || (fromDir == Anims.SlideDir.Right));

            case ShapeType.Horizontal:
                return ((fromDir == Anims.SlideDir.Left) || (fromDir == Anims.SlideDir.Right));

            case ShapeType.Vertical:
                return ((fromDir == Anims.SlideDir.Top) || (fromDir == Anims.SlideDir.Bottom));

            case ShapeType.Cross:
                return true;

            case ShapeType.Block:
            default:
                return false;
        }
    }

    /// <summary>
    /// A Cross counts as full only after flow has entered both axes; every other type needs only
    /// the primary axis.
    /// </summary>
    public bool isFullyFilled()
    {
        if (shapeType == ShapeType.Cross)
            return filledPrimary && filledSecondary;
        else
            return filledPrimary;
    }

    #endregion Path

    /// <summary>
    /// Gives the same answer as canEnterFromDir.
    /// </summary>
    public bool canEnter(Anims.SlideDir fromDir)
    {
        if (!canEnterFromDir(fromDir))
            return false;

        return true;
    }

    /// <summary>
    /// Only tiles resting on the board, whether dynamic or static, report that they can move.
    /// </summary>
    public bool canMove()
    {
        if (state == ShapeState.BoardDynamic || state == ShapeState.BoardStatic)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only a Cross entered from Top or Bottom uses the secondary axis; every other type and
    /// direction uses the primary.
    /// </summary>
    public bool isPrimaryAxis(Anims.SlideDir fromDir)
    {
        if (shapeType == ShapeType.Cross)
        {
            if (fromDir == Anims.SlideDir.Top || fromDir == Anims.SlideDir.Bottom)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Toggles the flag and each image's fill direction. Linear fills swap fillOrigin between 0 and
    /// 1, which are the two ends; radial fills keep their origin and reverse their winding. Because
    /// it is a toggle, a second call restores the authored direction.
    /// </summary>
    void reversePrimaryImages()
    {
        fillReversed = !fillReversed;

        for (int i = 0; i < fillImages.Length; ++i)
        {
            Image img = fillImages[i];

            switch (img.fillMethod)
            {
                case Image.FillMethod.Vertical:
                case Image.FillMethod.Horizontal:
                    img.fillOrigin = img.fillOrigin == 0 ? 1 : 0;
                    break;

                case Image.FillMethod.Radial90:
                case Image.FillMethod.Radial180:
                case Image.FillMethod.Radial360:
                    img.fillClockwise = !img.fillClockwise;
                    break;
            }
        }
    }

    void reverseSecondaryImages()
    {
        fillReversedSecondary = !fillReversedSecondary;

        for (int i = 0; i < fillImagesSecondary.Length; ++i)
        {
            Image img = fillImagesSecondary[i];

            switch (img.fillMethod)
            {
                case Image.FillMethod.Vertical:
                case Image.FillMethod.Horizontal:
                    img.fillOrigin = img.fillOrigin == 0 ? 1 : 0;
                    break;

                case Image.FillMethod.Radial90:
                case Image.FillMethod.Radial180:
                case Image.FillMethod.Radial360:
                    img.fillClockwise = !img.fillClockwise;
                    break;
            }
        }
    }

    /// <summary>
    /// When flow arrives from the authored start side, the flag is cleared and the images are left
    /// as they are; from any other side the images are flipped. This works from the authored
    /// orientation that resetFills(true) restores.
    /// </summary>
    public void orientFillsToDir(Anims.SlideDir fromDir, bool primary)
    {
        if (primary && fromDir == fillStartDirection)
        {
            fillReversed = false;

            return;
        }

        if ((!primary) && fromDir == fillStartDirectionSecondary)
        {
            fillReversedSecondary = false;

            return;
        }

        if (primary)
        {
            reversePrimaryImages();
        }
        else
        {
            reverseSecondaryImages();
        }
    }

    /// <summary>
    /// isPrimary is given a value before the state check so the out parameter is set on every
    /// return. The axis is marked filled as flow enters, not when its fill animation completes.
    /// </summary>
    public bool startFilling(Anims.SlideDir fromDir, out bool isPrimary)
    {
        isPrimary = true;

        if (!setState(ShapeState.BoardFilling))
        {
            Debug.Log("ERROR: Unable to set shape to filling state");

            return false;
        }

        isPrimary = isPrimaryAxis(fromDir);

        orientFillsToDir(fromDir, isPrimary);

        if (isPrimary)
            filledPrimary = true;
        else
            filledSecondary = true;

        return true;
    }

    /// <summary>
    /// Zeroes every fill, the delay image and both filled flags. Primary images also get scale one
    /// because the scaleFillIndex image grows by scale. reorient flips back reversed images so the
    /// next orientFillsToDir starts from the authored direction.
    /// </summary>
    public void resetFills(bool reorient = false)
    {
        if (reorient)
        {
            if (fillReversed)
                reversePrimaryImages();

            if (fillReversedSecondary)
                reverseSecondaryImages();
        }

        if (delayImage != null)
        {
            delayImage.fillAmount = 0f;
        }

        filledPrimary = false;
        filledSecondary = false;

        for (int i = 0; i < fillImages.Length; ++i)
        {
            fillImages[i].fillAmount = 0f;
            fillImages[i].transform.localScale = Vector3.one;
        }

        for (int i = 0; i < fillImagesSecondary.Length; ++i)
        {
            fillImagesSecondary[i].fillAmount = 0f;
        }
    }

    /// <summary>
    /// Animated mode fades over 0.2 s and then deactivates the delay image.
    /// </summary>
    public void hideDelayFill(bool animated)
    {
        if (animated)
        {
            StartCoroutine(Anims.fadeOut(delayImage, 0.2f, 0f, Anims.Modes.EaseOut, 
                        () => { delayImage.gameObject.Deactivate(); }));
        }
        else
        {
            delayImage.gameObject.Deactivate();
        }
    }

    /// <summary>
    /// Activates the delay image at full alpha and shows pct as its fill amount; a tile without a
    /// delay image ignores this.
    /// </summary>
    public void setDelayFill(float pct)
    {
        if (delayImage != null)
        {
            delayImage.gameObject.Activate();
            Tools.setAlpha(delayImage, 1f);
            delayImage.fillAmount = pct;
        }
    }

    /// <summary>
    /// pct is the overall progress of flow along one axis, from 0 to 1; the reversed flag chosen by
    /// orientFillsToDir picks the image order.
    /// </summary>
    public void setFill(float pct, Anims.SlideDir fromDir, bool primary = true)
    {
        if (primary)
        {
            if (fillReversed)
            {
                setFillPrimaryReversed(pct, fromDir);
            }
            else
            {
                setFillPrimary(pct, fromDir);
            }
        }
        else
        {
            if (fillReversedSecondary)
            {
                setFillSecondaryReversed(pct, fromDir);
            }
            else
            {
                setFillSecondary(pct, fromDir);
            }
        }
    }

    /// <summary>
    /// Splits overall progress across images by cumulative thresholds. With thresholds [0.3, 1.0]
    /// and pct 0.5: image 0 covers 0 to 0.3, so it is full; image 1 covers 0.3 to 1.0, so it gets
    /// (0.5-0.3)/0.7, about 0.29. A zero-width span stays empty.
    /// </summary>
    void setFillPrimary(float pct, Anims.SlideDir fromDir)
    {
        float minPct = 0f;

        for (int i = 0; i < fillImages.Length; ++i)
        {
            float maxPct = fillImageThresholds[i];
            float thisPct = 0f;

            if (pct <= minPct)
            {
                thisPct = 0f;
            }
            else if (pct >= maxPct)
            {
                thisPct = 1f;
            }
            else
            {
                float totalDif = maxPct - minPct;

                if (totalDif <= 0f)
                    thisPct = 0f;
                else
                    thisPct = (pct - minPct) / totalDif;
            }

            // The scale image is kept at full fillAmount and grows by eased scale instead.
            if (i == scaleFillIndex)
            {
                fillImages[i].transform.localScale = Vector3.one * Anims.getPct(thisPct, 1f, scaleFilleMode);
                fillImages[i].fillAmount = 1f;
            }
            else
            {
                fillImages[i].fillAmount = thisPct;
            }

            minPct = maxPct;
        }
    }

    /// <summary>
    /// Fills from the last image to the first, reusing each image's span width in reverse order:
    /// the last image starts at 0 with width t[last]-t[last-1], and image 0 takes what is left up
    /// to 1. With [0.3, 1.0] and pct 0.5, image 1 covers 0 to 0.7, giving about 0.71, and image 0
    /// covers 0.7 to 1, giving 0.
    /// </summary>
    void setFillPrimaryReversed(float pct, Anims.SlideDir fromDir)
    {
        float maxPct = 0f;
        float minPct = 0f;

        for (int i = fillImages.Length - 1; i >= 0; --i)
        {
            if (i == 0)
            {
                maxPct = 1f;
            }
            else
            {
                maxPct = minPct + (fillImageThresholds[i] - fillImageThresholds[i-1]);
            }

            float thisPct = 0f;

            if (pct <= minPct)
            {
                thisPct = 0f;
            }
            else if (pct >= maxPct)
            {
                thisPct = 1f;
            }
            else
            {
                float totalDif = maxPct - minPct;

                if (totalDif <= 0f)
                    thisPct = 0f;
                else
                    thisPct = (pct - minPct) / totalDif;
            }

            if (i == scaleFillIndex)
            {
                // Unlike the forward fill, scale follows the raw fraction here with no easing.
                fillImages[i].transform.localScale = Vector3.one *  thisPct;
                fillImages[i].fillAmount = 1f;
            }
            else
            {
                fillImages[i].fillAmount = thisPct;
            }

            minPct = maxPct;
        }
    }


    /// <summary>
    /// Same cumulative threshold split as setFillPrimary, over the secondary images, with no scale
    /// image.
    /// </summary>
    void setFillSecondary(float pct, Anims.SlideDir fromDir)
    {
        float minPct = 0f;

        for (int i = 0; i < fillImagesSecondary.Length; ++i)
        {
            float maxPct = fillImageThresholdsSecondary[i];

            if (pct <= minPct)
            {
                fillImagesSecondary[i].fillAmount = 0f;
            }
            else if (pct >= maxPct)
            {
                fillImagesSecondary[i].fillAmount = 1f;
            }
            else
            {
                float totalDif = maxPct - minPct;
                if (totalDif <= 0f)
                    fillImagesSecondary[i].fillAmount = 0f;
                else
                    fillImagesSecondary[i].fillAmount = (pct - minPct) / (totalDif);
            }

            minPct = maxPct;
        }
    }

    /// <summary>
    /// Reverse-order split as in setFillPrimaryReversed, over the secondary images and thresholds.
    /// </summary>
    void setFillSecondaryReversed(float pct, Anims.SlideDir fromDir)
    {
        float maxPct = 0f;
        float minPct = 0f;

        for (int i = fillImagesSecondary.Length - 1; i >= 0; --i)
        {
            if (i == 0)
            {
                maxPct = 1f;
            }
            else
            {
                maxPct = minPct + (fillImageThresholdsSecondary[i] - fillImageThresholdsSecondary[i - 1]);
            }

            if (pct <= minPct)
            {
                fillImagesSecondary[i].fillAmount = 0f;
            }
            else if (pct >= maxPct)
            {
                fillImagesSecondary[i].fillAmount = 1f;
            }
            else
            {
                float totalDif = maxPct - minPct;
                if (totalDif <= 0f)
                    fillImagesSecondary[i].fillAmount = 0f;
                else
                    fillImagesSecondary[i].fillAmount = (pct - minPct) / (totalDif);
            }

            minPct = maxPct;
        }
    }

    /// <summary>
    /// Runs exit actions for the old state, then entry actions, then stores the new state; every
    /// path shown returns true. Moving to the current state is skipped unless forced.
    /// </summary>
    public bool setState(ShapeState newState, bool forced = false)
    {
        if (!forced && state == newState) return true;

        switch(state)
        {
            case ShapeState.BoardDone:
                break;

            // Leaving the board by dragging, dropping or reset removes the tile from the grid at
            // lastGridPos; becoming static or filling keeps it in place.
            case ShapeState.BoardDynamic:
                if (newState != ShapeState.BoardStatic && newState != ShapeState.BoardFilling)
                {
                    PipeGameGrid.instance.removeShape(this, lastGridPos);
                }

                break;

            case ShapeState.BoardStatic:
            case ShapeState.BoardFilling:
                {
                    imageBG.color = colorBlock.shapeBG;
                }
                break;

            default:
                break;
        }

        // This runs after the exit action, so going from BoardStatic to BoardFilling ends with the
        // fill background, not shapeBG.
        if (newState == ShapeState.BoardFilling)
        {
            imageBG.color = colorBlock.shapeBGFill;

            hideText(true);
        }

        state = newState;

        return true;
    }

    /// <summary>
    /// Converts a screen pointer position into the parent's coordinate space. The scale is the
    /// parent's world rect size over the screen size, divided by the anchor span when the parent
    /// stretches (a span of 0 is skipped), then multiplied by the input acceleration. Half the
    /// parent's world rect size is subtracted before scaling. With a 1080-wide world rect on a
    /// 1080-pixel screen and anchors 0 to 1, the x scale is 1 × 1.15.
    /// </summary>
    Vector2 getLocalInputPos(Vector2 inputPos)
    {
        RectTransform rT = (RectTransform)mTransform.parent;
        Rect wRect = rT.worldRect();

        Vector2 scaleDif = new Vector2(wRect.width / Screen.width, 
                                       wRect.height / Screen.height);

        float wD = (rT.anchorMax.x - rT.anchorMin.x);

        if (wD > 0f) scaleDif.x /= wD;

        float hD = (rT.anchorMax.y - rT.anchorMin.y);

        if (hD > 0f) scaleDif.y /= hD;

        scaleDif.x *= inputAccelX; 
        scaleDif.y *= inputAccelY; 

        Vector2 centerOfferPos = new Vector2(inputPos.x - 0.5f * wRect.width,
                                     inputPos.y - 0.5f * wRect.height);

        centerOfferPos.x *= scaleDif.x;
        centerOfferPos.y *= scaleDif.y;

        return centerOfferPos;
    }

    /// <summary>
    /// Prefers the touch whose id matches dragFinger. If that finger is gone it falls back to the
    /// last touch in the list, and with no touches it uses the mouse.
    /// </summary>
    Vector2 getDragInputPos()
    {
        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; ++i)
            {
                Touch touch = Input.touches[i];

                if (touch.fingerId == dragFinger)
                    return touch.position;
            }

            Touch firstTouch = Input.touches[Input.touchCount - 1];

            return firstTouch.position;
        }

        return Input.mousePosition;
    }
    #region Input Handlers
    /// <summary>
    /// Picks the tile up on press rather than waiting for the drag threshold, but only from the
    /// spawn slot (Ready) or a movable board cell.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
	{
		if (gameDelegate == null) return;

        if (state != PipeShape.ShapeState.Ready && state != ShapeState.BoardDynamic)
            return;

		gameDelegate.pickupShape (this, false);
	}

	/// <summary>
	/// Releasing without a drag still drops a tile picked up by OnPointerDown.
	/// </summary>
	public void OnPointerUp(PointerEventData eventData)
	{
		if (gameDelegate == null) return;

		if (state == PipeShape.ShapeState.DraggingFromBoard 
			|| state == PipeShape.ShapeState.DraggingFromSpawn)
		{
			gameDelegate.dropShape(this);
		} 
	}


    /// <summary>
    /// Refuses tiles that are animating, fixed or filling. The newest touch is taken as the
    /// dragging finger.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (gameDelegate == null) return;

        if (state == PipeShape.ShapeState.Spawning ||
            state == PipeShape.ShapeState.BoardStatic ||
            state == PipeShape.ShapeState.BoardFilling ||
            state == PipeShape.ShapeState.DroppingToSpawn ||
            state == PipeShape.ShapeState.DroppingToBoard)
        {
            return;
        }

        if (Input.touchCount > 0)
        {
            dragFinger = Input.touches[Input.touchCount - 1].fingerId;
        }

        gameDelegate.pickupShape (this, false);
    }

    #endregion Input Handlers

    /// <summary>
    /// Spawning blocks pickup until the 0.25 s slide finishes and the tile becomes Ready.
    /// </summary>
    public void spawn(float delay)
    {
        setState(ShapeState.Spawning);

        StartCoroutine(Anims.slideIn(mTransform, Anims.SlideDir.Down, 0.25f, delay, Anims.Modes.EaseInOut, () =>
        {
            setState(ShapeState.Ready);
        }));
    }

    #region Drag

    /// <summary>
    /// Ignores tiles already held or still spawning. A board tile becomes DraggingFromBoard, which
    /// through setState removes it from the grid; anything else becomes DraggingFromSpawn.
    /// </summary>
    public void pickup(Transform newParent, Vector2 scaleSize)
	{
		if (state == ShapeState.DraggingFromBoard || 
            state == ShapeState.DraggingFromSpawn ||
            state == ShapeState.Spawning)
		{
			return;
		}

        if (state == ShapeState.BoardDynamic)
        {
			if (!setState(ShapeState.DraggingFromBoard))
			{
				return;
			}
		}

		else if (!setState(ShapeState.DraggingFromSpawn))
		{
			return;
		}

        // Stops slides, fades and highlight coroutines, then resets the highlight flags those
        // coroutines would have cleared.
        StopAllCoroutines();
        stopColorAnimation();

        DeviceMonitor.highFPS();

		pickupTime = Time.timeSinceLevelLoad;

        Vector2 inputPos = getDragInputPos();

        // Uniform target scale from width only, reached by updateDragOffsets over dragVertTime.
        dragScale = scaleSize.x / baseSize.x;

        if (newParent != mTransform.parent && newParent != null)
        {
            // worldPositionStays true keeps the tile where it is on screen while moving it to the
            // drag layer; SetAsLastSibling draws it above its siblings.
            mTransform.SetParent(newParent, true);
        }

        mTransform.SetAsLastSibling();

        Vector2 local = getLocalInputPos(inputPos);
        lastDragInput = local;

        // The tile's current world position minus the converted pointer position, added back in
        // every drag frame; lastDragPos seeds the velocity estimate.
        dragOffset = new Vector2(mTransform.position.x - local.x, mTransform.position.y - local.y);

        lastDragPos = mTransform.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (gameDelegate == null) return;

        if (state == PipeShape.ShapeState.DraggingFromBoard || state == PipeShape.ShapeState.DraggingFromSpawn) 
		{
			gameDelegate.dragShape(this);
		}
        
    }

    /// <summary>
    /// Frame time is clamped to between 0.01667 s and 0.5 s, so a very short frame cannot inflate
    /// the velocity: 10 units in a 0.005 s frame gives 600 per second, not 2000.
    /// </summary>
    void computeDragVel()
    {
        Vector3 diff = mTransform.position - lastDragPos;
        lastDragPos = mTransform.position;

        float elapsed = Mathf.Clamp(Time.deltaTime, 0.01667f, 0.50f);

        dragVel = diff / elapsed;
    }

	/// <summary>
	/// Called through gameDelegate.dragShape; places the tile at the converted pointer plus the
	/// grip offset and the current lift, then updates the velocity for a later drop.
	/// </summary>
	public void drag()
	{
        DeviceMonitor.highFPS();

        Vector2 inputPos = getDragInputPos();
        Vector2 local = getLocalInputPos(inputPos);

        lastDragInput = local;

        Vector2 dragPos = local + dragOffset + Vector2.up * dragOffsetY;

        Vector3 modDragPos = new Vector3(dragPos.x, dragPos.y, mTransform.position.z);
        mTransform.position = modDragPos;

        computeDragVel();
    }

    /// <summary>
    /// Runs every frame while held. Over dragVertTime it raises the lift from 0 to dragOffsetYMax
    /// and the scale from resting to drag: 0.05 s into 0.1 s gives a lift of 25 and a scale halfway
    /// between the two. It repositions from the last input so the lift shows even when the pointer
    /// is still.
    /// </summary>
    void updateDragOffsets()
    {
        DeviceMonitor.highFPS();

        float elapsed = Time.timeSinceLevelLoad - pickupTime;

        if (dragVertTime <= 0 || elapsed > dragVertTime)
        {
            dragOffsetY = dragOffsetYMax;

            scaleToSize(baseSize * dragScale);
        }
        else
        {
            float pct = Mathf.Clamp01(elapsed / dragVertTime);
            dragOffsetY = dragOffsetYMax * pct;

            float scalePct = Mathf.Lerp(restingScale, dragScale, pct);
            scaleToSize(baseSize * scalePct);
        }

        Vector2 dragPos = lastDragInput + dragOffset + Vector2.up * dragOffsetY;

        Vector3 modDragPos = new Vector3(dragPos.x, dragPos.y, mTransform.position.z);
        mTransform.position = modDragPos;
    }

    #endregion Drag

    #region OnDone

    public void OnEndDrag(PointerEventData eventData)
    {
        if (gameDelegate == null) return;

        if (state == PipeShape.ShapeState.DraggingFromBoard ||
            state == PipeShape.ShapeState.DraggingFromSpawn) 
		{
			gameDelegate.dropShape(this);
		} 
    }

    /// <summary>
    /// Animated mode springs back to the slot from the release velocity while Update drives it;
    /// travelTransform is an optional layer to fly across, joined keeping world position. Otherwise
    /// it snaps to the slot's origin at once.
    /// </summary>
    public void drop(bool animated = true, float delay = 0f, Transform travelTransform = null)
    {
        DeviceMonitor.highFPS();

		if (animated) 
		{
            setState(ShapeState.DroppingToSpawn);

			dropVel = dragVel;
            dropTarget = startParent.position;
			dropDelay = delay;
			dropTime = Time.timeSinceLevelLoad;

            if (travelTransform != null && travelTransform != mTransform.parent)
            {
                mTransform.SetParent(travelTransform, true);
                mTransform.SetAsLastSibling();
            }


            return;
		}

        setState(ShapeState.Ready, false);

        if (mTransform.parent != startParent)
        {
            mTransform.SetParent(startParent, true);
        }

        mTransform.localPosition = Vector3.zero;		
    }

    /// <summary>
    /// Puts the tile into grid cell gridPos: it joins the grid keeping world position, then scales
    /// to the cell size. An animated slide lasts slideTime times the eased distance, which is
    /// measured as a fraction of screen width and clamped to 1. onDone is called at once, not when
    /// the slide ends.
    /// </summary>
    public void place(PipeGameGrid gameGrid, Vector2 gridPos, bool animated = false, bool slow = false, System.Action onDone = null)
    {
        DeviceMonitor.highFPS();

        if (!setState(ShapeState.BoardDynamic))
        {
            return;
        }

        lastGridPos = gridPos;

        // Grid coordinates are cast to int, so fractional values are truncated.
        Vector3 localPos = gameGrid.getLocalPos((int)gridPos.x, (int)gridPos.y);

        mTransform.SetParent(gameGrid.transform, true);
        scaleToSize(gameGrid.cellSize);

        if (animated)
        {
            Vector3 dif = mTransform.localPosition - localPos;
            float slideTime = slow ? 0.4f : 0.25f;

            float pct = Anims.getPct( Mathf.Clamp01(dif.magnitude / Screen.width), 1f, Anims.Modes.Sqrt) * slideTime;

            StartCoroutine(Anims.localMove(mTransform, mTransform.localPosition, localPos, pct, 0.0f, Anims.Modes.EaseOut, null));
        }
        else
        {
            mTransform.localPosition = localPos;
        }

        if (onDone != null) onDone();
    }

    /// <summary>
    /// Sends a tile back to lastGridPos over a fixed 0.2 s and passes that cell to onDone at once.
    /// </summary>
    public void returnToGrid (PipeGameGrid gameGrid, bool animated, System.Action<Vector2> onDone)
    {
        DeviceMonitor.highFPS();

        if (!setState(ShapeState.BoardDynamic))
        {
            return;
        }

        Vector3 localPos = gameGrid.getLocalPos((int)lastGridPos.x, (int)lastGridPos.y);

        mTransform.SetParent(gameGrid.transform, true);
        scaleToSize(gameGrid.cellSize);

        if (animated)
        {
            StartCoroutine(Anims.localMove(mTransform, mTransform.localPosition, localPos, 0.2f, 0.0f, Anims.Modes.EaseOut, null));
        }
        else
        {
            mTransform.localPosition = localPos;
        }

        if (onDone != null) onDone (lastGridPos);
    }

    /// <summary>
    /// While a delay remains it only counts it down and keeps resetting dropTime, so the scale
    /// change starts after the delay. Then the per-frame spring runs: a tile 100 units from the
    /// slot at rest gains 12 × 100 = 1200 speed and moves 1200 × 0.0167 ≈ 20 units in a 60 fps
    /// frame. Next frame, 0.2 of that speed remains, plus 12 times the new offset. The drop ends
    /// once speed is below 3.
    /// </summary>
    void updateDropTransition()
    {
        DeviceMonitor.highFPS();

        if (dropDelay > 0f)
        {
            dropDelay -= Time.deltaTime;
            dropTime = Time.timeSinceLevelLoad;

            return;
        }

        float elapsed = Time.timeSinceLevelLoad - dropTime;

        if (dragVertTime <= 0 || elapsed > dragVertTime)
        {
            dragOffsetY = 0;

            scaleToSize(baseSize * restingScale);
        }
        else
        {
            float pct = Mathf.Clamp01(elapsed / dragVertTime);

            float scalePct = Mathf.Lerp(dragScale, restingScale, pct);
            scaleToSize(baseSize * scalePct);
        }

        Vector3 springAccel = (dropTarget - mTransform.position) * springStiffness / Time.deltaTime;
        Vector3 dampAccel = dropVel * springDamping / Time.deltaTime;

        Vector3 totalAccel = springAccel + dampAccel;

        dropVel += totalAccel * Time.deltaTime; 

        mTransform.position += dropVel * Time.deltaTime;

        if (dropVel.magnitude < springRestVel)
        {
            finishDrop();
        }
    }

    /// <summary>
    /// Reparenting with worldPositionStays false keeps the local values, and the zero local
    /// position centres the tile in its slot.
    /// </summary>
    void finishDrop()
    {
        setState(ShapeState.Ready, false);

        scaleToSize(baseSize * restingScale);

        mTransform.SetParent(startParent, false);

        mTransform.localPosition = Vector3.zero;
    }

    #endregion OnDone

    /// <summary>
    /// Per-frame work only happens while the tile is held or dropping back to the slot; placements
    /// and slides run as coroutines.
    /// </summary>
    void Update()
    {

        switch (state)
        {
            case ShapeState.DraggingFromSpawn:
            case ShapeState.DraggingFromBoard:
            {
                    updateDragOffsets();
                    break;
            }

            case ShapeState.DroppingToSpawn:
                {
                    updateDropTransition();
                    break;
                }
        }
    }
}
