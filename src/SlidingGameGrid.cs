/*
 * Runs a tile grid that the player drags one direction at a time, shifting or combining tiles
 * along rows or columns and spawning new tiles on the edge a move leaves behind. Slots are stored
 * row-major, so the cell at column c and row r is slots[r * cols + c]. OnBeginDrag picks the
 * direction and hands the event to the delegate, and beginDrag, drag and dropGrid are the grid's
 * start, move and release steps. A release either commits through mergeGridOne or mergeGridAll, or
 * snaps tiles back through releaseGrid. lastMoveDir and lastMoveMask outlive the drag and are read
 * again by addShape through findSpawnPos, so a spawn after a move uses that move's direction and
 * lines.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using static Anims;

/////////////////////////////////////////////////////////////////////////////////////////////////
public class SlidingGameGrid : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public enum GridColorState
	{
		Paused,
		Ready,
		Done
	};

	////////////////////////////////////////////////////////////////////////////
	public int maxValue;
	public int rows;
	public int cols;
	public Vector2 cellSize;
	public Vector2 cellSpacing;
	public ISlidingGameDelegate gameDelegate;
	public Image gridBGOuter;
	public Image gridBGInner;
	public Image gridBGNext;
	public Color openColor = Colors.gray(1.0f);
	/// <summary>
	/// Selects the commit rule in dropGrid: true shifts each tile at most one slot through
	/// mergeGridOne, false slides tiles as far as they go through mergeGridAll.
	/// </summary>
	public bool slideOneSlot = true;
	public ThreesqAudioModel audioModel;

	///////////////////////////////////////
	public SlidingGridSlot[] slots;
	static float inputAccelX = 1.25f;
	static float inputAccelY = 1.75f;
    /// <summary>
    /// Direction chosen when the latest drag began; it stays set after the drop so findSpawnPos and
    /// addShape place and animate the next tile from the opposite edge.
    /// </summary>
    SlideDir lastMoveDir = SlideDir.None;
	Vector2  firstDragPos = Vector2.zero;
	Vector2  lastDragPos = Vector2.zero;
	/// <summary>
	/// Pointer velocity in input units per second from the latest drag sample, used by dropGrid to
	/// project a flick forward by dragVelTime seconds.
	/// </summary>
	Vector2 dragVel = Vector2.zero;
	public float dragVelTime = 0.1f;
    /// <summary>
    /// One bit per line along the drag axis (rows for Left and Right, columns for Up and Down, bit
    /// 0 for index 0); a set bit means that line can move, and zero means the drag moves nothing.
    /// </summary>
    int  lastMoveMask;

	public float mergeScaleMin = 0.5f;
	public float mergeScaleSpeed = 1.0f;
	public float addScaleMin = 0.1f;
	public float addScaleSpeed = 1.0f;
	public Vector3 slideSquishH = Vector3.one;
	public Vector3 slideSquishV = Vector3.one;

	public float bounceScaleS = 0.95f;
	public float bounceScaleL = 0.8f;
	public float bounceSpeedS = 0.5f;
	public float bounceSpeedL = 0.667f;

	public Color gridColorPaused = Colors.gray(1.0f);
    public Color gridColorReady  = Colors.blue(1.0f);
    public Color gridColorDone   = Colors.redLt(1.0f);

	/////////////////////////////////////////////////////////////////////////////////////////////////
	public void setupGrid(ISlidingGameDelegate del, int cols, int rows)
	{
		// Resets each slot for a new board: row and column tags, Open state (destroying a held
		// shape only if the slot was not already Open), and neighbor flags that are true only
		// toward existing neighbors, so slot (0, 0) gets just the right and down flags.
		this.gameDelegate = del;
		this.cols = cols;
		this.rows = rows;
		this.maxValue = 0;
		int i = 0;
		for (int r = 0; r < rows; ++r)
			for (int c = 0; c < cols; ++c)
			{
				slots[i].row = r;
				slots[i].col = c;
				slots[i].setOpen(true);
				slots[i].setMerge(c > 0, c < cols - 1, r > 0, r < rows - 1);
				++i;
			}
	}

    /////////////////////////////////////////////////////////////////////////////////////////////////
    public void updateShapeColors()
    {
        // Shapes equal to maxValue get setColorByValue(true, true), all others (false, false);
        // empty slots are skipped.
        for (int i = 0; i < slots.Length; ++i)
            if (slots[i].heldShape != null)
			{
				if (slots[i].heldShape.faceValue == maxValue)
					slots[i].heldShape.setColorByValue(true, true);
					else slots[i].heldShape.setColorByValue(false, false);
			}
    }

    public void setGridSize(Vector2 newSize, Vector2 newSpacing)
    {
        this.cellSize = newSize;
        this.cellSpacing = newSpacing;
    }

	public enum GridState
	{
		Open,
		Filled,
		Blocked
	};


	public int countCells(GridState state)
    {
        int i = 0;
        foreach(var c in slots)
            if (c.state == state)
                ++i;
        return i;
    }

    ////////////////////////////////////////////////////////////////////////////
    /// <summary>Converts point to local coordinates.</summary>
    private Vector2 getLocalInputPos(Vector2 inputPos)
    {
        RectTransform selfTransform = (RectTransform)transform.parent;
        Rect selfRect = selfTransform.worldRect();
        Vector2 conversion = new Vector2(selfRect.width / Screen.width, selfRect.height / Screen.height);
        float numerator = selfTransform.anchorMax.x - selfTransform.anchorMin.x;
        if (numerator > 0.0f)
            conversion.x /= numerator;
        numerator = selfTransform.anchorMax.y - selfTransform.anchorMin.y;
        if (numerator > 0.0f)
            conversion.y /= numerator;
        conversion.x *= inputAccelX;
        conversion.y *= inputAccelY;
        Vector2 localPos = new Vector2(inputPos.x - (0.5f * selfRect.width), inputPos.y - (0.5f * selfRect.height));
        localPos.x *= conversion.x;
        localPos.y *= conversion.y;
        return localPos;
	}

    /////////////////////////////////////////////////////////////////////////////////////////////////
    public void OnBeginDrag(PointerEventData eventData)
    {
		// The larger absolute component of the first pointer delta picks the axis, and a tie goes
		// vertical; delta (3, -5) gives Down, and a zero delta also gives Down. Ignored while a
		// drag is active or without a delegate.
		if (!dragging && gameDelegate != null)
		{
			if (Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y))
			{
				if (eventData.delta.x > 0.0f)
					lastMoveDir = SlideDir.Right;
					else lastMoveDir = SlideDir.Left;
			}
			else
			{
				if (eventData.delta.y > 0.0f)
					lastMoveDir = SlideDir.Up;
					else lastMoveDir = SlideDir.Down;
			}
			gameDelegate.beginDrag(this);
		}
    }

	public bool dragging;
	public bool dropping;

	public void beginDrag()
    {
		// Both anchors start at the current input position so the first offset is zero. The
		// moveable-line scan runs once per drag, so the slot flags read by slideGrid and the mask
		// read by dropGrid stay fixed until the next drag begins.
		DeviceMonitor.highFPS();
		dragging = true;
		if (dropping)
			dropping = false;

        Vector2 localInputPos;
		localInputPos = Tools.getDragInputPos();
		firstDragPos = localInputPos;
		lastDragPos = localInputPos;
        computeMoveableRows(lastMoveDir, out lastMoveMask);
        // The start sound plays only when at least one line can move.
        if (lastMoveMask > 0)
            audioModel.Play(audioModel.boardSlideStart);
	}

    /// <summary>
    /// For each line, scans from the leading edge backward for the first filled slot whose shape
    /// canMerge accepts the slot ahead of it; that slot and all behind it get only this direction's
    /// flag, slots ahead are cleared, and the line's bit is set. Example, Right with cols 4: col 3
    /// is the edge and is cleared; if col 2 is filled and canMerge accepts col 3, cols 2, 1 and 0
    /// are flagged.
    /// </summary>
    public void computeMoveableRows(SlideDir dir, out int newMask)
    {
        // sweep the board to mark the slots you can drag this shape
        newMask = 0;
        int mask = 1;
        switch (dir)
        {
            case SlideDir.Right:
                for (int row = 0; row < rows; ++row)
                {
                    bool first = false;
                    for (int col = cols - 1; col >= 0; --col)
                    {
                        int index = row * cols + col;
                        int index2 = index + 1;
                        // Once a movable slot is found, everything behind it is flagged even when
                        // empty, so the line moves as a block; slideGrid only moves slots that
                        // hold a shape.
                        if (first)
                            slots[index].setMerge(dir, true, true);
						else if (slots[index].state != SlidingGameGrid.GridState.Open && col < cols - 1 && slots[index].heldShape.canMerge(slots[index2].heldShape, true))
                        {
                            slots[index].setMerge(dir, true, true);
                            first = true;
                            newMask |= mask;
                        }
                        else slots[index].clearMerge();
                    }
                    // The next line uses the next higher bit: row 0 is 1, row 1 is 2, row 2 is 4.
                    mask <<= 1;
                }
                break;
            case SlideDir.Left:
                for (int row = 0; row < rows; ++row)
                {
                    bool first = false;
                    for (int col = 0; col < cols; ++col)
                    {
                        int index = row * cols + col;
                        int index2 = index - 1;
                        if (first)
                            slots[index].setMerge(dir, true, true);
						else if (slots[index].state != SlidingGameGrid.GridState.Open && (col > 0) && slots[index].heldShape.canMerge(slots[index2].heldShape, true))
                        {
                            slots[index].setMerge(dir, true, true);
                            first = true;
                            newMask |= mask;
                        }
                        else slots[index].clearMerge();
                    }
                    mask <<= 1;
                }
                break;
            // Down moves toward higher row indices, so the scan starts at the last row and
            // compares each slot with the one a row below, index + cols.
            case SlideDir.Down:
                for (int col = 0; col < cols; ++col)
                {
                    bool first = false;
                    for (int row = rows - 1; row >= 0; --row)
                    {
                        int index = row * cols + col;
                        int index2 = index + cols;
                        if (first)
                            slots[index].setMerge(dir, true, true);
						else if (slots[index].state != SlidingGameGrid.GridState.Open && (row < rows - 1) && slots[index].heldShape.canMerge(slots[index2].heldShape, true))
                        {
                            slots[index].setMerge(dir, true, true);
                            first = true;
                            newMask |= mask;
                        }
                        else slots[index].clearMerge();
                    }
                    mask <<= 1;
                }
                break;
            // Up and any other value scan from row 0, comparing each slot with the one a row
            // above, index - cols.
            case SlideDir.Up: default:
                for (int col = 0; col < cols; ++col)
                {
                    bool first = false;
                    for (int row = 0; row < rows; ++row)
                    {
                        int index = row * cols + col;
                        int index2 = index - cols;
                        if (first)
                            slots[index].setMerge(dir, true, true);
						else if (slots[index].state != SlidingGameGrid.GridState.Open && (row > 0) && slots[index].heldShape.canMerge(slots[index2].heldShape, true))
                        {
                            slots[index].setMerge(dir, true, true);
                            first = true;
                            newMask |= mask;
                        }
                        else slots[index].clearMerge();
                    }
                    mask <<= 1;
                }
                break;
        }
    }

    /////////////////////////////////////////////////////////////////////////////////////////////////
    public Vector2 limitMovement(Vector2 delta)
    {
        // Keeps only the drag-axis component and clamps it between zero and one cell pitch in the
        // drag's sign, so tiles never move backward or past the next slot. With cellSize 100 and
        // cellSpacing 10 moving Right, (150, 20) becomes (110, 0) and (-30, 5) becomes (0, 0).
        Vector2 cellDims = cellSize + cellSpacing;
        switch (lastMoveDir)
        {
            case SlideDir.Right:
                delta.x = Mathf.Clamp(delta.x, 0.0f, cellDims.x);
                delta.y = 0.0f;
				break;
            case SlideDir.Left:
                delta.x = Mathf.Clamp(delta.x, -cellDims.x, 0.0f);
                delta.y = 0.0f;
                break;
            case SlideDir.Down:
                delta.x = 0.0f;
                delta.y = Mathf.Clamp(delta.y, -cellDims.y, 0.0f);
                break;
            // Up and any other direction clamp y to the positive range.
            default:
                delta.x = 0.0f;
				delta.y = Mathf.Clamp(delta.y, 0.0f, cellDims.y);
				break;
        }
        return delta;
    }

    /////////////////////////////////////////////////////////////////////////////////////////////////
    public void OnDrag(PointerEventData eventData)
    {
		// Move events reach the delegate only while a drag begun by beginDrag is active.
		if (dragging && gameDelegate != null)
			gameDelegate.dragGrid(this);
    }

	int dragFrame;

	public void drag()
    {
		DeviceMonitor.highFPS();
			Vector2 localInputPos;
			localInputPos = Tools.getDragInputPos();
			// Velocity comes from the previous sample, while the displayed offset is always
			// measured from the first position; dragFrame marks this sample so dropGrid can tell
			// whether the velocity is fresh.
			dragVel = (localInputPos - lastDragPos) / Time.deltaTime;
			dragFrame = Time.frameCount;

			Vector2 delta2 = limitMovement(localInputPos - firstDragPos);
			lastDragPos = localInputPos;
			slideGrid(lastMoveDir, delta2);
    }

    /////////////////////////////////////////////////////////////////////////////////////////////////
    public void OnEndDrag(PointerEventData eventData)
    {
		if (dragging && gameDelegate != null)
			gameDelegate.dropGrid(this);
    }

    public bool dropGrid()
    {
		// Returns false with no sound when no line could move, since no tile was offset. Otherwise
		// the final offset and a velocity-projected offset are each tested against half a cell
		// pitch; passing either commits and returns the merge result, which is always true, and
		// failing both snaps tiles back and returns false.
		dragging = false;

		if (lastMoveMask <= 0)
			return false;

		Vector2 delta = limitMovement(lastDragPos - firstDragPos);
		Vector2 localDelta;
		int dframe = Time.frameCount;
		// A sample older than the previous frame means the pointer has been still, so its velocity
		// is ignored. Example: pitch 110 gives threshold 55; a 40-unit drag at 300 per second with
		// dragVelTime 0.1 projects to 70 and commits.
		if (dragFrame < dframe - 1)
			localDelta = lastDragPos;
			else localDelta = lastDragPos + (dragVel * dragVelTime);

		Vector2 delta2 = limitMovement(localDelta - firstDragPos);
        Vector2 cellDims = cellSize + cellSpacing;
        bool positiveDelta = Mathf.Abs(delta.x) >= (cellDims.x * 0.5f) || Mathf.Abs(delta.y) >= (cellDims.y * 0.5f);
        bool positiveVel = Mathf.Abs(delta2.x) >= (cellDims.x * 0.5f) || Mathf.Abs(delta2.y) >= (cellDims.y * 0.5f);
        // Logs a release that commits on distance alone, such as a slow drag or a backward flick
        // whose projection falls under the threshold.
        if(positiveDelta && !positiveVel) 
        {
            Debug.Log("NOT Moving by VEL");
        }
		// lastMoveMask is already positive here, so either test alone commits.
		if (lastMoveMask > 0 && positiveDelta || positiveVel)
        {
            audioModel.Play(audioModel.boardSlideEnd);

			if (slideOneSlot)
				return mergeGridOne(lastMoveDir);
				else return mergeGridAll(lastMoveDir);
        }
        // Not far enough: every held shape eases back to its slot over 0.3 seconds.
        releaseGrid(true);
		audioModel.Play(audioModel.boardSlideDrop);

		return false;
    }

    private Vector2 findSpawnPos(bool anyPos = false)
    {
        // Returns (col, row), or (-1, -1) when nothing fits. With anyPos it picks among all open
        // slots; otherwise among the trailing-edge slots of lines whose bit is set in
        // lastMoveMask.
        if (anyPos)
        {
            int numOpen = 0;
            foreach (SlidingGridSlot slot in slots)
                if (slot.state == GridState.Open)
                    ++numOpen;

            // pick counts down across open slots in row-major order, so pick 0 returns the first
            // open slot; with no open slot the walk finds nothing and falls through to (-1, -1).
            int pick = MultiplayerModel.Random.Range(0, numOpen);
            int i = 0;
            for (int row = 0; row < rows; ++row)
                for (int col = 0; col < cols; ++col)
				{
					if (slots[i].state == GridState.Open)
					{
						if (pick > 0)
							--pick;
							else return new Vector2(col, row);
					}
					++i;
				}
		}
		else
		{
        	// discover available spawn points
        	int[] slotsToSpawn = new int[Mathf.Max(rows, cols)];
        	// slotsToSpawn holds row or column indices, so Mathf.Max(rows, cols) entries fit
        	// either axis.
        	int slotCount = 0;
        	int mask = 1;
        	// The trailing edge is opposite the move: column 0 for Right, the last column for
        	// Left, row 0 for Down, the last row for Up.
        	switch (lastMoveDir)
        	{
            	case SlideDir.Right:
                	for (int row = 0; row < rows; ++row)
                	{
                    	if ((lastMoveMask & mask) > 0)
						{
                        	int index = row * cols;
                        	if (slots[index].state == GridState.Open)
                        	{
                            	slotsToSpawn[slotCount] = row;
                            	++slotCount;
                        	}
                    	}
                    	mask <<= 1;
                	}
                	break;
            	case SlideDir.Left:
                	for (int row = 0; row < rows; ++row)
                	{
                    	if ((lastMoveMask & mask) > 0)
						{
                        	int index = row * cols + (cols - 1);
                        	if (slots[index].state == GridState.Open)
                        	{
                            	slotsToSpawn[slotCount] = row;
                            	++slotCount;
                        	}
                    	}
                    	mask <<= 1;
                	}
                	break;
            	case SlideDir.Down:
                	for (int col = 0; col < cols; ++col)
                	{
                    	if ((lastMoveMask & mask) > 0)
						{
                        	int index = col;
                        	if (slots[index].state == GridState.Open)
                        	{
                            	slotsToSpawn[slotCount] = col;
                            	++slotCount;
                        	}
                    	}
                    	mask <<= 1;
                	}
                	break;
            	case SlideDir.Up: default:
                	for (int col = 0; col < cols; ++col)
                	{
                    	if ((lastMoveMask & mask) > 0)
						{
                        	int index = (rows - 1) * cols + col;
                        	if (slots[index].state == GridState.Open)
                        	{
                            	slotsToSpawn[slotCount] = col;
                            	++slotCount;
                        	}
                    	}
                    	mask <<= 1;
                	}
                	break;
			}
		
        	// Example: Right on 4 rows with mask 5 (rows 0 and 2) and both their column-0 slots
        	// open gives slotsToSpawn {0, 2}, so the result is (0, 0) or (0, 2).
        	if (slotCount > 0)
        	{
            	// pick one
            	int pick = MultiplayerModel.Random.Range(0, slotCount);

            	// return col/row
            	int row, col;
            	switch (lastMoveDir)
            	{
                	case SlideDir.Right:
                    	col = 0;
                    	row = slotsToSpawn[pick];
                    	break;
                	case SlideDir.Left:
                    	col = cols - 1;
                    	row = slotsToSpawn[pick];
                    	break;
                	case SlideDir.Down:
                    	col = slotsToSpawn[pick];
                    	row = 0;
                    	break;
                	case SlideDir.Up: default:
                    	col = slotsToSpawn[pick];
                    	row = rows - 1;
                    	break;
            	}
            	return new Vector2(col, row);
        	}
        	else Debug.Log("ERROR: No open slots after movement... ");
        }
        return new Vector2(-1.0f, -1.0f);
    }

	////////////////////////////////////////////////////////////////////////////////
	public void addShape(SlidingShape shape, bool anyPos = false, int animationStyle = 1, float delay = 0.0f)
    {
		// findSpawnPos only returns open slots, so setFilled takes the shape. animationStyle 1
		// slides it in along the flipped last direction over 0.3 seconds; any other value springs
		// it up from addScaleMin.
		Vector2 colRow = findSpawnPos(anyPos);
        if (colRow.x >= 0.0f && colRow.y >= 0.0f)
        {
            // colRow is (col, row), so the row-major index is cols * row + col.
            int index = cols * (int)colRow.y + (int)colRow.x;
            slots[index].setFilled(shape, true, lastMoveDir);
			shape.transform.position = slots[index].transform.position;

			if (animationStyle == 1)
			{
				StartCoroutine(Anims.slideIn(shape.transform, Anims.flip(lastMoveDir), 0.3f, delay,
					Anims.Modes.EaseInOut, null));
			}
			else
			{
				StartCoroutine(Anims.scale(shape.transform, addScaleMin, addScaleSpeed, 1.0f, delay,
	         		Anims.Modes.Spring, null, null));
			}

			gameDelegate.scoreSpawn(shape.faceValue, shape.transform.position);

			// A spawned tile can set a new high, reported after the spawn score.
			if (maxValue < shape.faceValue)
			{
				maxValue = shape.faceValue;
				gameDelegate.scoreHighValue(maxValue, shape.transform.position);
			}
		}
		else Debug.LogFormat("Error - spawn pos returns invalid entry {0}", colRow);
    }

	void slideGrid(SlideDir dir, Vector2 delta2)
    {
		// Each flagged shape is placed at its slot position plus the offset, never relative to its
		// last frame, so repeated calls do not accumulate.
		Vector3 delta = new Vector3(delta2.x, delta2.y, 0.0f);

        // sweep the board to peform the actual slide
        for (int row = 0; row < rows; ++row)
            for (int col = 0; col < cols; ++col)
            {
                int index = row * cols + col;
                SlidingShape shape = slots[index].heldShape;
                if (shape != null && slots[index].checkMerge(dir))
                {
                    shape.transform.position = slots[index].transform.position + delta;
                }
            }
    }

	////////////////////////////////////////////////////////////////////////////
    public void updateIndicators()
    {
        // Checks canMerge with false against neighbors at column - 1, column + 1, row - 1 and row
        // + 1; a neighbor off the board yields false before any out-of-row index is read.
        for (int row = 0; row < rows; ++row)
            for (int col = 0; col < cols; ++col)
            {
                int index = row * cols + col;
                SlidingShape shape = slots[index].heldShape;
                if (shape != null)
					shape.setIndicators(col > 0 && shape.canMerge(slots[index - 1].heldShape, false),
						col < cols - 1 && shape.canMerge(slots[index + 1].heldShape, false),
						row > 0 && shape.canMerge(slots[index - cols].heldShape, false),
						row < rows - 1 && shape.canMerge(slots[index + cols].heldShape, false));
            }
    }


    public void releaseGrid(bool animated)
    {
        // Ends any drag and returns each held shape to its slot, eased over 0.3 seconds or placed
        // at once.
        dragging = false;
        for (int row = 0; row < rows; ++row)
            for (int col = 0; col < cols; ++col)
            {
                int index = row * cols + col;
                SlidingShape shape = slots[index].heldShape;
                if (shape != null)
                {
					Vector3 endPos = slots[index].transform.position;
					if (animated)
						StartCoroutine(Anims.move(shape.transform,
							shape.transform.position, endPos, 0.3f, 0.0f, Anims.Modes.EaseOut));
					else shape.transform.position = endPos;
				}
            }
    }

	int mergeSlots(int slot, int next)
    {
		// Moves the shape one step into next. Returns 0 for an empty slot, a plain move or a
		// blocked shape, 1 for a merge and 2 for a merge setting a new maxValue; callers sum
		// these.
		if (slots[slot].state == GridState.Open)
			return 0;
		
		SlidingShape shape = slots[slot].heldShape;
		if (slots[next].state == GridState.Open)
		{
			// No destroy here because the same shape object moves to next.
			slots[slot].setOpen();
			slots[next].setFilled(shape, true);
			shape.place(slots[next].transform.position);
		}
        else
        {
            // check neighbor for similar value
			bool canMerge = shape.canMerge(slots[next].heldShape, true);
			if (canMerge)
            {
				slots[slot].setOpen();
				// mergeShape destroys next's old shape and keeps this one as the result, so the
				// score and maxValue checks read the merged value.
				slots[next].mergeShape(shape, true);
				shape.place(slots[next].transform.position);
				StartCoroutine(Anims.scale(shape.transform, mergeScaleMin, mergeScaleSpeed, 1.0f, 0.0f,
                        Anims.Modes.Spring, null, null));
                gameDelegate.scoreMerge(slots[next].heldShape.faceValue, slots[next].transform.position);
                if (maxValue < slots[next].heldShape.faceValue)
	            {
	                maxValue = slots[next].heldShape.faceValue;
	                gameDelegate.scoreHighValue(maxValue, slots[next].transform.position);
					return 2;
	            }
				return 1;
            }
			else shape.drop();
		}
		return 0;
    }
    
	private bool mergeGridOne(SlideDir dir)
	{
		// Shifts each line by at most one slot, walking from the slot beside the leading edge back
		// to the trailing edge so a freed slot is open for the shape behind it. Example, Right
		// with cols 3 and row [a, b, empty]: b moves to col 2, then a to col 1, giving [empty, a,
		// b].
		int totalMerges = 0;
		switch (dir)
        {
            case SlideDir.Right:
                for (int row = 0; row < rows; ++row)
                {
					for (int col = cols - 1 - 1; col >= 0; --col)
                    {
                        int index = row * cols + col;
						totalMerges += mergeSlots(index, index + 1);
                    }
                }
                break;
            case SlideDir.Left:
                for (int row = 0; row < rows; ++row)
                {
					for (int col = 1; col < cols; ++col)
                    {
                        int index = row * cols + col;
						totalMerges += mergeSlots(index, index - 1);
                    }
                }
				break;

            case SlideDir.Down:
                for (int col = 0; col < cols; ++col)
                {
                    for (int row = rows - 1 - 1; row >= 0; --row)
                    {
                        int index = row * cols + col;
						totalMerges += mergeSlots(index, index + cols);
                    }
                }
                break;

            case SlideDir.Up: default:
                for (int col = 0; col < cols; ++col)
                {
                    for (int row = 1; row < rows; ++row)
                    {
                        int index = row * cols + col;
						totalMerges += mergeSlots(index, index - cols);
                    }
                }
                break;
        }
		// The sound plays only after a merge; its second argument is the summed count less one,
		// where a new high counts as two.
		if (totalMerges > 0)
			audioModel.Play(audioModel.tileMerged, totalMerges - 1);
        updateIndicators();
        updateShapeColors();
        return true;
	}

    private int mergeDirection(int slot, int delta, int limit, ref bool canCombine)
    {
		// Slides the shape along delta, stopping before limit, the index one step past the line's
		// end. Each open slot passed overwrites firstEmpty, so it ends at the farthest open slot
		// before the first filled one. That filled shape is merged with only if canCombine is
		// still true and canMerge accepts it, and a merge clears canCombine so each line merges at
		// most once per move.
		if (slots[slot].state == GridState.Open)
			return 0;
		
		int firstEmpty = -1;
		SlidingShape shape = slots[slot].heldShape;

		// With cols 4: Right in row 1 from index 4 visits 5, 6, 7 and stops at 8; Up uses col -
		// cols, a negative index reached exactly one step past row 0.
		for (int i = slot + delta; i != limit; i += delta)
        {
			
			if (slots[i].state == GridState.Open)
			{
				firstEmpty = i;
				continue;
			}
			   
			if (!canCombine || !shape.canMerge(slots[i].heldShape, true))
				break;

            canCombine = false;
			slots[slot].setOpen();
			slots[i].mergeShape(shape, true);
			shape.place(slots[i].transform.position);
			StartCoroutine(Anims.scale(shape.transform, mergeScaleMin, mergeScaleSpeed, 1.0f, 0.0f,
                    Anims.Modes.Spring, null, null));
			gameDelegate.scoreMerge(slots[i].heldShape.faceValue, slots[i].transform.position);
			if (maxValue < slots[i].heldShape.faceValue)
                {
                    maxValue = slots[i].heldShape.faceValue;
                    gameDelegate.scoreHighValue(maxValue, slots[i].transform.position);
					return 2;
                }
			return 1;
        }

        // if no tile merge, try sliding
			if (firstEmpty > -1)
			{
				slots[slot].setOpen();
				slots[firstEmpty].setFilled(shape, true);
				shape.place(slots[firstEmpty].transform.position);
			}
			else shape.drop();
		return 0;
    }


    private bool mergeGridAll(SlideDir dir)
    {
		// canCombine resets per line and each line is walked from the leading edge backward, so
		// nearer shapes settle first. Example, Right with cols 4 and row [a, empty, b, empty]: b
		// slides to col 3, then a passes cols 1 and 2 and merges into col 3 if canMerge accepts b,
		// otherwise stops at col 2. Always returns true.
		bool canCombine = true;
		int totalMerges = 0;
        // sweep the board to peform the actual slide
        switch (dir)
        {
            case SlideDir.Right:
                // start at far edge, verify that you can slot into the end of the row
                // new order, deactivate empty space
                for (int row = 0; row < rows; ++row)
                {
                    canCombine = true;
					for (int col = cols - 1 - 1; col >= 0; --col)
                    {
                        int index = row * cols + col;
                        totalMerges += mergeDirection(index, 1, (row + 1) * cols, ref canCombine);
                    }
                }
                break;
            case SlideDir.Left:
                // start at far edge, verify that you can slot into the end of the row
                // new order, deactivate empty space
                for (int row = 0; row < rows; ++row)
                {
                    canCombine = true;
					for (int col = 1; col < cols; ++col)
                    {
                        int index = row * cols + col;
                        // Left's limit row * cols - 1 is the previous row's last slot, or -1 for
                        // row 0.
                        totalMerges += mergeDirection(index, -1, (row) * cols - 1, ref canCombine);
                    }
                }
				break;

            case SlideDir.Down:
                // start at far edge, verify that you can slot into the end of the row
                // new order, deactivate empty space
                for (int col = 0; col < cols; ++col)
                {
                    canCombine = true;
                    for (int row = rows - 1 - 1; row >= 0; --row)
                    {
                        int index = row * cols + col;
                        // Down's limit rows * cols + col is one row past this column's bottom
                        // slot.
                        totalMerges += mergeDirection(index, cols, rows * cols + col, ref canCombine);
                    }
                }
                break;

            case SlideDir.Up: default:
                // start at far edge, verify that you can slot into the end of the row
                // new order, deactivate empty space
                for (int col = 0; col < cols; ++col)
                {
                    canCombine = true;
                    for (int row = 1; row < rows; ++row)
                    {
                        int index = row * cols + col;
                        totalMerges += mergeDirection(index, -cols, col - cols, ref canCombine);
                    }
                }
                break;
        }
		if (totalMerges > 0)
			audioModel.Play(audioModel.tileMerged, totalMerges - 1);
        updateIndicators();
        updateShapeColors();
        return true;
    }

    ////////////////////////////////////////////////////////////////////////////
    public void bounceGrid(int size = 0)
    {
        float scale;
        float speed;
        // Any positive size picks the large scale and speed pair, zero or less the small pair.
        if (size > 0)
        {
            scale = bounceScaleL;
            speed = bounceSpeedL;
        }
        else
        {
            scale = bounceScaleS;
            speed = bounceSpeedS;
        }
        StartCoroutine(Anims.scale(gridBGOuter.transform, scale, 1.0f, speed, 0.0f,
                        Anims.Modes.Spring, null, null));
    }

    //////////////////////////////////////////////////////////////////////////////	
    public void setGridColor(GridColorState which)
    {
        Color col;
        // Ready and any unlisted value use gridColorReady; gridBGInner is left unchanged.
        switch (which)
        {
            case GridColorState.Done:
                col = gridColorDone;
                break;
            case GridColorState.Paused:
                col = gridColorPaused;
                break;
            case GridColorState.Ready: default:
                col = gridColorReady;
                break;
        }
        gridBGOuter.color = col;
        gridBGNext.color = col;
    }
}

/////////////////////////////////////////////////////////////////////////////////////////////////
public class SlidingGridSlot : MonoBehaviour
{
	/// <summary>
	/// setFilled and setOpen keep this in step with heldShape: Filled with a shape, Open with null.
	/// </summary>
	public SlidingGameGrid.GridState state;
    public Image image;
    public SlidingShape heldShape;
    public int row;
    public int col;

    /// <summary>
    /// One flag per direction, indexed by (int)dir in setMerge and checkMerge and as left, right,
    /// up, down by the four-argument setMerge; slideGrid moves a shape only when its flag for the
    /// drag direction is set.
    /// </summary>
    private bool[] canMerge;

	private void Awake()
    {
		canMerge = new bool[4];
		clearMerge();
	}
	public void clearMerge()
    {
		for (int i = 0; i < 4; ++i)
			canMerge[i] = false;
	}
	public void setMerge(SlideDir dir, bool val, bool exclusive = false)
    {
		// Exclusive clears all four first, leaving only dir set, as computeMoveableRows needs.
		if (exclusive)
			clearMerge();
		canMerge[(int)dir] = val;
	}
	public void setMerge(bool left, bool right, bool up, bool down)
    {
		canMerge[0] = left;
		canMerge[1] = right;
		canMerge[2] = up;
		canMerge[3] = down;
	}
	public bool checkMerge(SlideDir dir)    {
		return canMerge[ (int) dir];
	}
    public void setColor(Color color)
    {
        image.color = color;
    }

    public void setFilled(SlidingShape newShape, bool animated, SlideDir animDir = SlideDir.Down)
    {
		// Does nothing when already Filled, so an existing shape is never replaced.
		if (state != SlidingGameGrid.GridState.Filled)
		{
			state = SlidingGameGrid.GridState.Filled;
			heldShape = newShape;
			heldShape.updateRootPosition(transform.position);
		}
	}

	public void mergeShape(SlidingShape newShape, bool animated)
    {
		// newShape absorbs the current shape, takes this slot's position and becomes heldShape
		// while the old shape's object is destroyed; state stays Filled, so the slot must already
		// hold a shape.
		newShape.mergeShape(heldShape, animated);
		newShape.updateRootPosition(transform.position);
		Destroy(heldShape.gameObject);
		heldShape = newShape;
    }

	public void setOpen(bool destroy = false)
    {
		// No effect on an already Open slot; without destroy the shape object survives for the
		// caller to place elsewhere.
		if (state != SlidingGameGrid.GridState.Open)
		{
			state = SlidingGameGrid.GridState.Open;
	        if (destroy && heldShape != null)
			    Destroy(heldShape.gameObject);
            heldShape = null;
		}
    }
}
