/*
 * Runs an interactive pipe-game tutorial step: texts fade in, then a start shape, an end shape and
 * the remaining pipes are placed on the grid, and the player drags pieces until fill flows from
 * start to end. reset builds the grid, the solver and the starting pipe layout that later calls
 * rely on. The drag callbacks clear pathClosed while a piece moves, and each drop reruns the
 * solver. updateFlow checks pathClosed every frame to pause or resume the fill. exitShape steps
 * the fill from cell to cell and sets fillComplete on reaching the end shape, which releases show
 * to display the final text and hide.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class InstructionAnimViewPipe6 : InstructionAnimView, IPipeDragGameDelegate {

    public float flowSpeedFast = 1f;
    /// <summary>
    /// Seconds to wait after the phase-1 texts before startGrid begins placing shapes.
    /// </summary>
    public float pipeShowStartBefore = 1f;
    public float pipeShowStartAfter = 1f;
    public float pipeShowStep = 0.3f;
    /// <summary>
    /// Seconds between starting the flow and showing the phase-2 texts; the flow keeps running in
    /// parallel.
    /// </summary>
    public float pipeShowAllAfter = 1f;
    /// <summary>
    /// Seconds the final text stays visible before the view hides.
    /// </summary>
    public float endGameDelay = 2f;
    public float pipeSlideSpeed = 0.5f;
    /// <summary>
    /// pipeFadeTime is each shape's fade length, and pipeFadeDelay is the gap before the next shape
    /// starts, so fades overlap when the delay is shorter.
    /// </summary>
    public float pipeFadeTime = 0.5f;
    public float pipeFadeDelay = 0.25f;

    public Text[] phase1Text;
    public Text[] phase2Text;

    public PipeShape[] allPipes;
    /// <summary>
    /// Read as pipeStarts[i] for allPipes[i] in reset, so it needs at least as many entries as
    /// allPipes.
    /// </summary>
    public Vector3[] pipeStarts;
    
    public Text textFinal;

    // Pipe shapes
    public PipeShape startShape;
    public PipeShape endShape;

    /// <summary>
    /// Set by exitShape when the fill reaches the end shape; show and updateFlow both loop until it
    /// turns true.
    /// </summary>
    private bool fillComplete = false;
    /// <summary>
    /// True only after updateSolver finds a closed path; pickup and drag set it false so the fill
    /// pauses while a piece is in motion.
    /// </summary>
    private bool pathClosed = false;
    private PipeShape heldShape;

    public PipeGameGrid gameGrid;
    public PipeFillImage fillController;

    private Vector2 endGridPos;
    private Vector2 startGridPos;

    public Transform inPlayPanel;
    private PipeSolver solver;

    // Tap hand hint
    public GameObject tapHandParent;
    /// <summary>
    /// Once true, the tap-hand hint is not shown again until reset.
    /// </summary>
    private bool tapDone = false;

    /// <summary>
    /// Returns the step to its starting state and rebuilds the grid, so it has to run before show
    /// starts.
    /// </summary>
    public override void reset () {
        base.reset();

        skipAllowed = false;

        fillComplete = false;
        pathClosed = false;

        tapDone = false;
        tapHandParent.Deactivate();

        // Hide the text
        foreach (var text in phase1Text) { Tools.Hide(text); }
        foreach (var text in phase2Text) { Tools.Hide(text); }
        Tools.Hide(textFinal);

        // Setup the grid
        gameGrid.setupGrid(gameGrid.cols, gameGrid.rows);
        // The solver is created once and then only re-pointed at the rebuilt grid on each reset.
        if (solver == null) {
            solver = new PipeSolver();
        }
        solver.setupGrid(gameGrid);
        fillController.setup(this);
        // Kept paused so nothing fills before updateFlow starts the flow.
        fillController.pause();

        // Reset shapes
        for (int i = 0; i < allPipes.Length; i++) {
            var pipe = allPipes[i];
            pipe.resetFills(true);
            // worldPositionStays is false, so pipeStarts[i] is applied as a position local to
            // inPlayPanel.
            pipe.transform.SetParent(inPlayPanel, false);
            pipe.transform.localPosition = pipeStarts[i];
            pipe.gameDelegate = this;
            // Pipes stay inactive until startGrid turns them on one at a time.
            pipe.gameObject.Deactivate();
        }

        // Set the colors
        setColors();

        // Hide the skip button
        Tools.Hide(skipBtn);
    }

    private void setColors() {
        // All pipes, the grid and the fill border share the colour block derived from base 0.
        var color = PipeColorModel.instance.getColorBlockFromBase(0);
        for (int i = 0; i < allPipes.Length; i++) {
            allPipes[i].setColors(color);
        }
        gameGrid.setColor(color.gridBG, color.gridHighlight, color.shapeFill);
        fillController.setBorderColor(color.shapeFill);
    }

    public override IEnumerator show() {

        if (skipBtn != null) {
            // Skipping is enabled only when the skip button's fade finishes.
            StartCoroutine(Anims.fadeIn(skipBtn, skipShowSpeed, skipDelay, Anims.Modes.EaseInOut, () => skipAllowed = true));
        }

        // Fade the thing in
        StartCoroutine(Anims.fadeIn(gameObject, animSpeed, 0f, Anims.Modes.EaseInOut));
        yield return new WaitForSeconds(animSpeed);
        foreach (var text in phase1Text) {
            StartCoroutine(Anims.fadeIn(text, animSpeed, 0f, Anims.Modes.EaseInOut));
            yield return new WaitForSeconds(animSpeed);
        }

        // Animate the pipes in
        yield return new WaitForSeconds(pipeShowStartBefore);
        // Yielding the nested coroutine waits until every shape has been placed and faded in.
        yield return startGrid();

        // Fill the pipes
        StartCoroutine(updateFlow());
        yield return new WaitForSeconds(pipeShowAllAfter);

        // Show the text
        foreach (var text in phase2Text) {
            StartCoroutine(Anims.fadeIn(text, animSpeed, 0f, Anims.Modes.EaseInOut));
            yield return new WaitForSeconds(animSpeed);
        }

        // Animate the hand
        if (!tapDone) {
            tapHandParent.Activate();
            StartCoroutine(Anims.fadeIn(tapHandParent, 0.3f));
        }

        // Polls once per frame until exitShape reports that the fill reached the end shape.
        while (!fillComplete) { yield return null; }

        // Show the final text
        StartCoroutine(Anims.fadeIn(textFinal, animSpeed, 0f, Anims.Modes.EaseInOut));
        yield return new WaitForSeconds(endGameDelay);

        yield return hide(false);
    }

    private void updateSolver() {

        // A negative result counts as a closed path; for example, -1 lets the fill resume, while 0
        // or more keeps it paused.
        var result = solver.findPathExitCell(Anims.SlideDir.None, startGridPos, endGridPos);
        pathClosed = result < 0;
    }

    private IEnumerator updateFlow() {

        fillComplete = false;

        // Starts the fill; the loop below decides every frame whether it may advance.
        fillController.start();

        while (!fillComplete) {
            if (!pathClosed) {
                fillController.pause();
            } else {
                fillController.resume();
            }
            yield return null;
        }

        // After completion the end shape itself is filled, entering from the Left.
        yield return fillController.fillShape(endShape, Anims.SlideDir.Left, true);
    }

    private IEnumerator startGrid() {

        startShape.gameObject.Activate();
        // Each shape's grid cell comes from where it already sits in the layout, so pieces are
        // authored in place.
        startGridPos = gameGrid.getGridPos(startShape);
        // Only once the place animation finishes does the callback fix the start shape, register
        // it with the grid and give it to the fill controller as the source.
        startShape.place(gameGrid, startGridPos, false, false, () => {
            startShape.setState(PipeShape.ShapeState.BoardStatic, false);
            gameGrid.placeStart(startShape, (int)startGridPos.x, (int)startGridPos.y);
            fillController.setStart(startShape, startGridPos);
        });
        StartCoroutine(Anims.fadeIn(startShape.gameObject, pipeFadeTime, 0f, Anims.Modes.EaseInOut));
        yield return new WaitForSeconds(pipeFadeDelay);

        endShape.gameObject.Activate();
        endGridPos = gameGrid.getGridPos(endShape);
        endShape.place(gameGrid, endGridPos, false, false, () => {
            endShape.setState(PipeShape.ShapeState.BoardStatic, false);
            gameGrid.placeEnd(endShape, (int)endGridPos.x, (int)endGridPos.y);
        });

        StartCoroutine(Anims.fadeIn(endShape.gameObject, pipeFadeTime, 0f, Anims.Modes.EaseInOut));
        yield return new WaitForSeconds(pipeFadeDelay);

        for (int i = 0; i < allPipes.Length; i++) {
            PipeShape shape = allPipes[i];
            // The start and end shapes may also be in allPipes, so they are skipped here to avoid
            // placing them twice.
            if (shape != startShape && shape != endShape) {
                shape.gameObject.Activate();
                Vector2 gridPos = gameGrid.getGridPos(shape);
                // shape and gridPos are declared inside the loop body, so each callback keeps its
                // own values.
                shape.place(gameGrid, gridPos, false, false, () => {
                    gameGrid.placeShape(shape, gridPos);
                });
                StartCoroutine(Anims.fadeIn(shape.gameObject, pipeFadeTime, 0f, Anims.Modes.EaseInOut));
                yield return new WaitForSeconds(pipeFadeDelay);
            }
        }
    }

    /** IPipeDragGameDelegate Methods **/

    private void hideTouchHint() {
        // Hide this anim if the user starts interacting
        if (!tapDone) {
            // Setting the flag first makes the hint fade out only once, even though every drag
            // event calls this.
            tapDone = true;
            if (tapHandParent.activeInHierarchy) {
                StartCoroutine(Anims.fadeOut(tapHandParent, animSpeed, 0f, Anims.Modes.EaseInOut, () => {
                    tapHandParent.Deactivate();
                }));
            }
        }
    }

    // Drops the shape being held, if there is one.
    private void dropHeldShape() {

        hideTouchHint();

        if (heldShape != null) {
            // A piece lifted from the board snaps back to its grid cell; any other piece goes back
            // to the spawner and is dropped.
            if (heldShape.state == PipeShape.ShapeState.DraggingFromBoard) {
                heldShape.returnToGrid(gameGrid, true, (gridPos) => {
                    gameGrid.placeShape(heldShape, gridPos);
                    heldShape = null;
                });
            } else {
                PipeShapeSpawnerView.instance.dropShape(heldShape); // Put the shape back in the spawner
                heldShape.drop(true);
                heldShape = null;
            }
        }

        updateSolver();
    }

    public bool pickupShape(PipeShape shape, bool forced = false) {

        hideTouchHint();

        // Always accepts the pickup and remembers the piece so a drop can clear it.
        heldShape = shape;

        shape.pickup(inPlayPanel, gameGrid.dragSize);

        gameGrid.showHighlight(shape);

        // Recheck 
        pathClosed = false;

        return true;
    }

    public void dragShape(PipeShape shape) {

        hideTouchHint();

        gameGrid.showHighlight(shape);
        shape.drag();

        // Recheck 
        pathClosed = false;
    }

    public void dropShape(PipeShape shape) {

        hideTouchHint();

        // Clears heldShape only if the dropped piece is the one picked up.
        if (heldShape == shape) {
            heldShape = null;
        }

        gameGrid.hideHighlight();

        Vector2 gridPos = gameGrid.getGridPos(shape);

        // Free target cell: the piece is registered at once and then animated into place.
        if (gameGrid.canPlaceShape(shape, gridPos)) {

            // Place the shape
            gameGrid.placeShape(shape, gridPos);

            // Animate the shape
            shape.place(gameGrid, gridPos, true, false);

        } else {

            // Can't place, return to grid or drop
            if (shape.state == PipeShape.ShapeState.DraggingFromBoard) {

                // Attempt swap
                if (gameGrid.canPlaceShape(shape, gridPos, true)) {

                    // Get existing shape
                    Vector2 existingGridPos = shape.lastGridPos;
                    // A swap sends the occupant to the cell the dragged piece came from, its
                    // lastGridPos.
                    PipeShape existingShape = gameGrid.getShapeAtPos(gridPos);

                    // The occupant is removed before the dragged piece is placed in the same cell,
                    // then put back at the other cell.
                    gameGrid.removeShape(existingShape, gridPos);
                    gameGrid.placeShape(shape, gridPos);
                    gameGrid.placeShape(existingShape, existingGridPos);

                    shape.place(gameGrid, gridPos, false, false);
                    existingShape.place(gameGrid, existingGridPos, true, true);

                } else {
                    // No swap is possible, so the piece animates back to a cell and is registered
                    // there when it lands.
                    shape.returnToGrid(gameGrid, true, (snapGridPos) => {
                        gameGrid.placeShape(shape, snapGridPos);
                    });
                }
            } else {
                // A piece that did not come from the board is simply dropped.
                shape.drop(true);
            }
        }

        // Every drop reruns the solver, so pathClosed matches the new layout.
        updateSolver();
    }

    /// <summary>
    /// Finds the cell the fill enters after leaving gridPos in direction exitDir; y grows downward,
    /// so Top is y-1. Example: leaving (2,3) to the Right gives (3,3) with incoming Left. Returns
    /// the neighbour if it accepts that side; stopFill stays false.
    /// </summary>
    public PipeShape exitShape(PipeShape shape, Vector2 gridPos, Anims.SlideDir exitDir, out Vector2 nextGridPos, out bool stopFill) {
        stopFill = false;
        nextGridPos = gridPos;
        switch (exitDir) {
            case Anims.SlideDir.Top: nextGridPos.y -= 1; break;
            case Anims.SlideDir.Bottom: nextGridPos.y += 1; break;
            case Anims.SlideDir.Left: nextGridPos.x -= 1; break;
            case Anims.SlideDir.Right: nextGridPos.x += 1; break;
        }

        Anims.SlideDir incomingDir = Anims.flip(exitDir);
        
        // Grid positions are float vectors, so equality is tested with a small tolerance.
        if ((nextGridPos - endGridPos).sqrMagnitude < 0.1f) {
            if (endShape.canEnter(incomingDir)) {
                // Reaching the end cell sets completion but still returns null, so no further
                // shape is filled.
                fillComplete = true;
            }
        } else {
            PipeShape nextShape = gameGrid.getShapeAtPos(nextGridPos);
            if (nextShape != null) {
                if (nextShape.canEnter(incomingDir)) {
                    return nextShape;
                }
            }
        }

        return null;
    }
}
