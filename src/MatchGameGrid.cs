/*
 * Runs a match-tile board as a Unity component. It lays out and skins the background cells, and
 * keeps per-cell state, tile, overlay and refill-timer arrays indexed [col, row], with row 0 at
 * the bottom. It turns pointer presses and drags into selection, double taps and adjacent swaps,
 * and moves tiles down and spawns new ones when gameplay code empties cells. setupGrid must run
 * first: it allocates the arrays and, when given a layout, resizes the background. fillRandom then
 * populates the board; later, triggerCell, clearCell, removeCell and collapseCells open cells and
 * refill lets tiles fall. Update advances actors, retires tiles that have settled and times hint
 * display; isGridStable reports when no actors, moving tiles, pending refills or live powerups
 * remain.
 */
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The pointer and drag interfaces let the event system deliver presses and drags over the grid's
/// rect straight to this component, which maps them to cells with gridCell.
/// </summary>
public class MatchGameGrid : MonoBehaviour,
    IBeginDragHandler, IDragHandler, IEndDragHandler,
    IPointerUpHandler, IPointerDownHandler
{
    /// <summary>
    /// Refill spawns only into OpenCanFill cells, and gravity moves only tiles in Filled cells.
    /// OutsideGrid is never stored in the states array; getState returns it for coordinates off the
    /// board.
    /// </summary>
    public enum GridState
    {
        OpenCanFill,			// is open and may be refilled
        OpenPassthru,			// open for movement, refill ignored
        Solid,					// currently occupied by solid object, can't fill or move
        Filled,					// filled with tile
        OutsideGrid,			// query was outside the bounds of the grid
        /// <summary>
        /// Set by blockSpawns while the layout is applied. fillRandom leaves these cells empty and
        /// then turns them back into OpenCanFill, so a later refill can fill them from the top.
        /// </summary>
        BlockStartingFill,		// don't fill (on setup)
    }

    /// <summary>
    /// Mapped to refillDelayShort, refillDelayMedium and refillDelayLong by updateRefillTimer and
    /// getRefillTime. A longer delay keeps a cleared cell empty for longer before refill may spawn
    /// into it.
    /// </summary>
    public enum RefillLength
    {
        Short,
        Medium,
        Long
    }

    /// <summary>
    /// Assigned in Awake, so with several grids the one that woke last is the one stored here.
    /// </summary>
    public static MatchGameGrid Instance;

    [FoldoutGroup("Refs")]
    public Camera mCam;

    [FoldoutGroup("Refs")]
    public Transform background;
    [FoldoutGroup("Refs")]
    public Vector2 backgroundSz;

    /// <summary>
    /// Ordered as cols*rows interior cells at index col + cols*row, then left/right pairs for rows
    /// -1 through rows, then bottom/top pairs for each column. That makes (cols+2)*(rows+2) entries
    /// in use, and the array must hold at least that many.
    /// </summary>
    [FoldoutGroup("Refs")]
    public UnityEngine.UI.Image[] backgroundCells;

    [FoldoutGroup("Refs")]
    public Transform overlayPareny;
    [FoldoutGroup("Refs")]
    public RectTransform gridFitParent;

    /// <summary>
    /// Both delegates are supplied by setupGrid. Input handlers and updateActors call gameDelegate,
    /// and Update only runs the actors once it is set.
    /// </summary>
    private IMatchGameDelegate gameDelegate;
    private IMatchScoringDelegate scoreDelegate;

    /// <summary>
    /// rows and cols are overwritten by convertBackgroundCells when a layout is supplied, and every
    /// array is sized from them afterwards.
    /// </summary>
    [FoldoutGroup("Settings")]
    public int rows = 8;
    [FoldoutGroup("Settings")]
    public int cols = 8;
    /// <summary>
    /// Holds the inspector column count captured in Awake, before any layout changes cols.
    /// convertBackgroundCells divides it by the new column count to get the cell scale.
    /// </summary>
    private int baseCols = 8;

    [FoldoutGroup("Background")]
    public Sprite[] backgroundImages;
    [FoldoutGroup("Background")]
    public Sprite[] borderImages;
    [FoldoutGroup("Background")]
    public Color backgroundColorOdd;
    [FoldoutGroup("Background")]
    public Color backgroundColorEven;
    [FoldoutGroup("Settings")]
    public float gapSz = 2.5f;
    [FoldoutGroup("Settings")]
    public Vector2 cellSize;
    [FoldoutGroup("Settings")]
    public Vector2 cellSpacing;
    /// <summary>
    /// Distance above its final cell from which a newly spawned tile starts its fall, in spawnTile
    /// and fillRandom.
    /// </summary>
    [FoldoutGroup("Settings")]
    public float tileStartOffset = 100;

    /// <summary>
    /// Longest time between two presses on the same cell that updateTapTime still counts as a
    /// double tap.
    /// </summary>
    [FoldoutGroup("Settings")]
    public float doubleTapTimeMax = 0.25f;
    /// <summary>
    /// Fraction of the horizontal cell spacing that a drag may stray from the selected cell's
    /// centre, on both axes, before the drag variant of gridCell reports a new cell.
    /// </summary>
    [FoldoutGroup("Settings")]
    public float dragToleranceRatio = 0.6f;

    /// <summary>
    /// hintShowDelay is the idle time on a stable board before the delegate is asked for hints;
    /// hintShowDuration is how long the shown hints stay before clearHints hides them.
    /// </summary>
    [TitleAttribute("Hints")]
    [FoldoutGroup("Settings")]
    public float hintShowDelay = 1.0f;
    [FoldoutGroup("Settings")]
    public float hintShowDuration = 1.0f;

    /// <summary>
    /// Idle seconds that updateHints accumulates while the board is stable and no hints are shown;
    /// clearHints sets it back to zero.
    /// </summary>
    private float lastInputTime;
    /// <summary>
    /// Seconds the current hints have been visible; each spawnHint resets it, so the duration
    /// counts from the latest hint.
    /// </summary>
    private float hintShownTime;
    private List<MatchHintView> activeHints = new List<MatchHintView>();

    // tile animation
    [FoldoutGroup("Animation")]
    public float swapTime = 0.2f;
    /// <summary>
    /// Swap animation settings passed to animateTo in swapCells; the tile moving from the first
    /// cell gets swapScaleUp and the other gets swapScaleDown.
    /// </summary>
    [FoldoutGroup("Animation")]
    public Anims.Modes swapMode = Anims.Modes.EaseInOut;
    [FoldoutGroup("Animation")]
    public AnimationCurve swapCurve;
    [FoldoutGroup("Animation")]
    public float swapScaleUp = 1.2f;
    [FoldoutGroup("Animation")]
    public float swapScaleDown = 0.8f;

    /// <summary>
    /// Constant added to every delay from getTileFallDelay before the cascade scale is applied.
    /// </summary>
    [FoldoutGroup("Animation")]
    public float tileFallDelayBase = 0;
    /// <summary>
    /// Values that getTileGravity returns when cascade timing is off.
    /// </summary>
    [TitleAttribute("Tiles Falling")]
    [FoldoutGroup("Animation")]
    public float tileGravity = 100;
    [FoldoutGroup("Animation")]
    public float tileGravityDelayed = 10;
    /// <summary>
    /// Together with tileFallDelayPerRowMax, sets how the per-row fall delay grows in
    /// getTileFallDelay; the longest delay is the product of the two.
    /// </summary>
    [FoldoutGroup("Animation")]
    public float tileFallDelayPerRow = 0.05f;
    [FoldoutGroup("Animation")]
    public float tileFallDelayPerRowMax = 10;
    /// <summary>
    /// When true, getTileGravity and getTileFallDelay use the cascade values below;
    /// setCascadeActive sets it.
    /// </summary>
    public bool useCascadeTiming;
    [Tooltip("Auto values used duruing cascades, when tiles clear automatically, not from user input")]
    [FoldoutGroup("Animation")]
    public float tileCascadeGravity = 100;
    [Tooltip("Auto values used duruing cascades, when tiles clear automatically, not from user input")]
    [FoldoutGroup("Animation")]
    public float tileCascadeGravityDelayed = 10;
    [Tooltip("Auto values used duruing cascades, when tiles clear automatically, not from user input")]
    [FoldoutGroup("Animation")]
    public float tileCascadeFallScale = 0.8f;

    [FoldoutGroup("Animation")]
    public float tileBounceDampConst = 5;
    [FoldoutGroup("Animation")]
    public float tileBounceDampFrac = 0.1f;

    [TitleAttribute("Tiles Landing")]

    [FoldoutGroup("Animation")]
    public bool tileLandAnim = true;

    [FoldoutGroup("Animation")]
    public Vector2 landAnimSpeedMinMax = new Vector2(10, 100);
    [FoldoutGroup("Animation")]
    public Vector2 landAnimTimeMinMax = new Vector2(10, 100);
    [FoldoutGroup("Animation")]
    public Vector2 landAnimScaleMin = new Vector2(0.95f, 1.1f);
    [FoldoutGroup("Animation")]
    public Vector2 landAnimScaleMax = new Vector2(0.9f, 1.3f);

    [TitleAttribute("Tiles Bouncing")]
    [FoldoutGroup("Animation")]
    public bool tileLandBounce;
    [FoldoutGroup("Animation")]
    public AnimationCurve landAnimWidthCurve;
    [FoldoutGroup("Animation")]
    public AnimationCurve landAnimHeightCurve;

    [TitleAttribute("Locked Transitions")]

    [FoldoutGroup("Animation")]
    public float lockedBoardClearDelay = 0.3f;
    [FoldoutGroup("Animation")]
    public float lockedBoardRefillDelay = 0.3f;
    [FoldoutGroup("Animation")]
    public float tileScaleDelayPerTile = 0.01f;
    /// <summary>
    /// Pause between rows in the clearLockedBoard and refillAfterLocked coroutines, which staggers
    /// the row-by-row transitions.
    /// </summary>
    [FoldoutGroup("Animation")]
    public float tileScaleDelayPerRow = 0.05f;

    [FoldoutGroup("Animation")]
    public float lockedTransAnimInTime;
    [FoldoutGroup("Animation")]
    public Anims.Modes lockedTransInMode;
    [FoldoutGroup("Animation")]
    public AnimationCurve lockedTransInCurve;
    [FoldoutGroup("Animation")]
    public float lockedTransAnimOutTime;
    [FoldoutGroup("Animation")]
    public Anims.Modes lockedTransOutMode;
    [FoldoutGroup("Animation")]
    public AnimationCurve lockedTransOutCurve;

    /// <summary>
    /// Delays picked by RefillLength in updateRefillTimer and getRefillTime.
    /// </summary>
    [TitleAttribute("Refills")]
    [FoldoutGroup("Animation")]
    public float refillDelayShort = 0.1f;
    [FoldoutGroup("Animation")]
    public float refillDelayMedium = 0.25f;
    [FoldoutGroup("Animation")]
    public float refillDelayLong = 0.5f;

    [FoldoutGroup("Powerups")]
    public float powerupScale = 2.0f;
    [FoldoutGroup("Powerups")]
    public float powerupScaleTime = 0.4f;
    [FoldoutGroup("Powerups")]
    public int bombRadius = 1;
    [FoldoutGroup("Powerups")]
    public int bombDoubleRadius = 3;

    /// <summary>
    /// (-1, -1) means no cell is selected. dragCell receives the cell under the pointer, and
    /// lastTapCell is the cell of the previous press for double-tap detection.
    /// </summary>
    private Vector2Int activeCell = new Vector2Int(-1, -1);
    private Vector2Int dragCell = new Vector2Int(-1, -1);
    private Vector2Int lastTapCell = new Vector2Int(-1, -1);

    public Vector2 basePos;
    private Transform mTransform;
    private Transform hintTransform;

    [HideInInspector]
    public MatchAudioModel audioModel;
    /// <summary>
    /// states, tiles, tileRefillTimer and overlays are allocated together in setupGrid as [cols,
    /// rows] and always share that shape.
    /// </summary>
    [HideInInspector]
    public GridState[,] states;
    [HideInInspector]
    public MatchTile[,] tiles;
    /// <summary>
    /// Time since level load before which refill will not spawn into the cell. updateRefillTimer
    /// only pushes it later; setRefillTimer may move it either way.
    /// </summary>
    [HideInInspector]
    public float[,] tileRefillTimer;
    [HideInInspector]
    public MatchGridOverlay[,] overlays;
    /// <summary>
    /// Parallel to objectiveModels: entry i counts the tiles of objectiveModels[i]. Both lists are
    /// rebuilt by collectObjectives.
    /// </summary>
    [Sirenix.OdinInspector.ReadOnly]
    public List<int> objectiveModelCounts = new List<int>();
    [Sirenix.OdinInspector.ReadOnly]
    public List<MatchShapeModel> objectiveModels = new List<MatchShapeModel>();

    /// <summary>
    /// Per-column counters that each refill call recomputes. colRefills counts empty fillable
    /// cells, and colSpawns counts those ready to receive a new tile.
    /// </summary>
    private int[] colRefills;
    private int[] colSpawns;

    /// <summary>
    /// Tiles in motion or just placed. updateActiveTiles drops each one once it reports ready, and
    /// isGridStable waits for this list to be empty.
    /// </summary>
    private List<MatchTile> activeTiles;
    /// <summary>
    /// creeperTiles holds the creeper tiles on the board. creepDirs is filled in the order up,
    /// down, left, right. The two indices advance on each updateCreepers call, so the starting
    /// direction and the starting creeper rotate from turn to turn.
    /// </summary>
    private List<MatchTile> creeperTiles;
    private List<Vector2Int> creepDirs;
    private int creepDirIndex;
    private int creepTileIndex;

    /// <summary>
    /// Actors move from gridActors to offGridActors when updateOnGrid returns false, and leave
    /// offGridActors when updateOffGrid returns false.
    /// </summary>
    private List<MatchGridActor> gridActors = new List<MatchGridActor>(16);
    private List<MatchGridActor> offGridActors = new List<MatchGridActor>(16);
    
    private List<MatchPowerup> gridPowerups = new List<MatchPowerup>(16);

    /// <summary>
    /// Count of cells that still need a tile. It goes up when a cell becomes OpenCanFill and down
    /// when a tile is spawned into one, and isGridStable requires it to be zero or less.
    /// </summary>
    [Sirenix.OdinInspector.ReadOnly]
    public int refillTiles;

    [Sirenix.OdinInspector.ReadOnly]
    public MatchShapeModel spawnModel;
    
    [Sirenix.OdinInspector.ReadOnly]
    public int overlayTiles;

    public MatchGameBoardLayout boardLayout;

    private bool dragging;
    private float lastTapTime;
    /// <summary>
    /// Reset by startTrackingCreeps and raised by trackTileRemoved for each creeper removed. Any
    /// non-zero value stops updateCreepers from spreading that turn.
    /// </summary>
    private int creepsHitThisTurn;

    private void Awake()
    {
        Instance = this;
        mTransform = transform;

        // Hints are parented to the background cells' parent, so they draw among the background.
        hintTransform = backgroundCells[0].transform.parent;

        // remember where we started to compute grid spacing to use for
        // scaling additional grid sizes
        baseCols = cols;
    }

    /// <summary>
    /// Order matters here. convertBackgroundCells runs first because it rewrites cols and rows,
    /// which size every array. Then every cell starts OpenCanFill, with refillTiles equal to
    /// rows*cols. applyBoardLayout then removes cells, and computeGridSize runs last because it
    /// uses the final dimensions. No tiles are spawned here; fillRandom does that.
    /// </summary>
    public virtual void setupGrid(
        IMatchGameDelegate newDel, IMatchScoringDelegate newScoreDel,
        MatchGameBoardLayout newBoardLayout, MatchGoalModel newGoal)
    {
        gameDelegate = newDel;
        scoreDelegate = newScoreDel;
        boardLayout = newBoardLayout;

        // new layout, apply dims then refill
        if (boardLayout != null)
        {
            // Replaces cols and rows with the layout's width and height.
            convertBackgroundCells(boardLayout.width, boardLayout.height);
        }

        // create the structure for the grid
        int total = rows * cols;
        states = new GridState[cols, rows];
        tiles = new MatchTile[cols, rows];
        tileRefillTimer = new float[cols, rows];

        overlays = new MatchGridOverlay[cols, rows];

        activeTiles = new List<MatchTile>(total);
        colSpawns = new int[cols];
        colRefills = new int[cols];

        creeperTiles = new List<MatchTile>(10);
        creepDirs = new List<Vector2Int>(4);
        creepDirIndex = 0;
        creepTileIndex = 0;

        // This order is the rotation that tryToCreep cycles through, starting from creepDirIndex.
        creepDirs.Add(Vector2Int.up);
        creepDirs.Add(Vector2Int.down);
        creepDirs.Add(Vector2Int.left);
        creepDirs.Add(Vector2Int.right);

        refillTiles = 0;

        // Each cell starts empty and fillable, so refillTiles ends at rows*cols, e.g. 64 for an
        // 8x8 board.
        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                states[col, row] = GridState.OpenCanFill;
                tiles[col, row] = null;
                overlays[col, row] = null;
                tileRefillTimer[col, row] = 0.0f;
                refillTiles++;
            }
        }

        // if there's a layout, go through and do remove rows/cells to limit board
        // and fill rows with blocks, etc
        if (boardLayout != null)
        {
            if (MatchTileSpawner.instance != null)
            {
                // adjust the min swap and tap tiles by the layout
                int adjustSwap = Mathf.Min(newGoal.adjustSwapTiles, newBoardLayout.adjustTilesSwap);
                int adjustTap = Mathf.Min(newGoal.adjustTapTiles, newBoardLayout.adjustTilesTap);
                MatchTileSpawner.instance.setTileAdjust(adjustSwap, adjustTap);
            }

            // Runs only when a layout was given. Without one, the board stays fully open and the
            // background keeps its existing textures.
            applyBoardLayout();
        }

        computeGridSize();
    }

    /// <summary>
    /// The grid cell positions were initialized at startup for the default shape
    /// (probably 8x8 on the current device).  If this level has a different board
    /// shape - larger or smaller or just rectangular - average out the cell positions
    /// and size the cells up or down to match.
    /// </summary>
    /// <param name="colsNew"></param>
    /// <param name="rowsNew"></param>
    private void convertBackgroundCells(int colsNew, int rowsNew)
    {
        // the size of the existing background cells
        float img_sz = backgroundCells[0].rectTransform.rect.width;

        // this is what the scale is already, set by baseCols
        float baseScale = (float)baseCols / (float)colsNew;

        // spacing for this grid size
        float cellSpacingNew = baseScale * img_sz;

        // the bottom left will be at 0
        Vector3 sp = new Vector3(
            cellSpacingNew * (-0.5f * colsNew + 0.5f),
            cellSpacingNew * (-0.5f * rowsNew + 0.5f),
            0);

        // interior - grid cells
        for (int row = 0; row < rowsNew; row++)
        {
            // Each interior cell sits at sp plus column and row multiples of the new spacing. For
            // example, with baseCols 8 and colsNew 10, baseScale is 0.8, and cell (0,0) sits 4.5
            // spacings left of and below the parent origin, which centres the board. The scale
            // comes from columns alone, so rows use the same square spacing.
            for (int col = 0; col < colsNew; col++)
            {
                int cidx = col + colsNew * row;
                Transform btrans = backgroundCells[cidx].transform;
                btrans.localScale = new Vector3(baseScale, baseScale);
                btrans.localPosition = sp + new Vector3(cellSpacingNew * col, cellSpacingNew * row, 0);
            }
        }

        // boundaries - left, right
        int boundaryIndex = colsNew * rowsNew;
        // Edge cells take indices after the cols*rows interior cells. Rows -1 and rowsNew include
        // the four corners, so this loop uses 2*(rowsNew+2) entries.
        for (int row = -1; row <= rowsNew; row++)
        {
            Transform btrans = backgroundCells[boundaryIndex++].transform;
            btrans.localScale = new Vector3(baseScale, baseScale);
            btrans.localPosition = sp + new Vector3(cellSpacingNew * -1, cellSpacingNew * row, 0);

            btrans = backgroundCells[boundaryIndex++].transform;
            btrans.localScale = new Vector3(baseScale, baseScale);
            btrans.localPosition = sp + new Vector3(cellSpacingNew * colsNew, cellSpacingNew * row, 0);
        }
        // boundaries - bottom, top
        for (int col = 0; col < colsNew; col++)
        {
            // The bottom and top strips skip the corners already placed, using 2*colsNew more
            // entries.
            Transform btrans = backgroundCells[boundaryIndex++].transform;
            btrans.localScale = new Vector3(baseScale, baseScale);
            btrans.localPosition = sp + new Vector3(cellSpacingNew * col, cellSpacingNew * -1, 0);

            btrans = backgroundCells[boundaryIndex++].transform;
            btrans.localScale = new Vector3(baseScale, baseScale);
            btrans.localPosition = sp + new Vector3(cellSpacingNew * col, cellSpacingNew * rowsNew, 0);
        }

        // top equals the number of entries placed above. Entries past it are hidden, so spare
        // cells from a larger default grid do not show on a smaller board.
        int top = (colsNew + 2) * (rowsNew + 2);
        int max = backgroundCells.Length;

        for (int i = 0; i < top; i++)
        {
            // this makes sure everything is activated, to
            // fix up the order from sorting elsewhere
            backgroundCells[i].gameObject.Activate();
        }

        for (int i = top; i < max; i++)
        {
            backgroundCells[i].gameObject.Deactivate();
        }

        // Written last, after the placement loops have used the new size.
        cols = colsNew;
        rows = rowsNew;
    }

    /// <summary>
    /// Lock removed rows, columns, and specific cells based on a specific
    /// board size configuration from the tiles.json to work with the larger
    /// board sizes forced by information overlays that subtract usable
    /// space from the temp layout.
    /// </summary>
    private void applyBoardLayout()
    {
        // Each removed cell becomes OpenPassthru and loses its background cell. refillTiles drops
        // only when the cell was still OpenCanFill, so a cell named by both a removed row and a
        // removed column is counted once.
        if (boardLayout.removeRows != null)
        {
            int count = boardLayout.removeRows.Length;
            for (int i = 0; i < count; i++)
            {
                int row = boardLayout.removeRows[i];
                for (int col = 0; col < cols; col++)
                {
                    if (states[col,row] == GridState.OpenCanFill)
                    {
                        refillTiles--;
                    }
                    states[col, row] = GridState.OpenPassthru;
                    int cidx = col + cols * row;
                    // updateBackgroundTextures may reactivate this cell later if it needs a border
                    // sprite.
                    backgroundCells[cidx].gameObject.Deactivate();
                }
            }
        }
        if (boardLayout.removeCols != null)
        {
            int count = boardLayout.removeCols.Length;
            for (int i = 0; i < count; i++)
            {
                int col = boardLayout.removeCols[i];
                for (int row = 0; row < rows; row++)
                {
                    if (states[col, row] == GridState.OpenCanFill)
                    {
                        refillTiles--;
                    }
                    states[col, row] = GridState.OpenPassthru;
                    int cidx = col + cols * row;
                    backgroundCells[cidx].gameObject.Deactivate();
                }
            }
        }
        if (boardLayout.removeCells != null)
        {
            int count = boardLayout.removeCells.Length;
            for (int i = 0; i < count; i++)
            {
                Vector2Int pos = boardLayout.removeCells[i];
                int col = pos.x;
                int row = pos.y;
                if (states[col, row] == GridState.OpenCanFill)
                {
                    refillTiles--;
                }
                states[col, row] = GridState.OpenPassthru;
                int cidx = col + cols * row;
                backgroundCells[cidx].gameObject.Deactivate();
            }
        }

        // Textures are chosen before checkSupports. The bottom runs of passthru cells are
        // therefore still drawn as empty board edge, even though checkSupports then turns them
        // Solid.
        updateBackgroundTextures();
        checkSupports();
    }

    /// <summary>
    /// Go through all possible colums to see if a column's bottom contains
    /// solid grid cells.  Mark from the bottom up to protect
    /// them for background tile placement.
    /// </summary>
    private void checkSupports()
    {
        for (int col = 0; col < cols; col++)
        {
            for (int row = 0; row < rows; row++)
            {
                if (states[col, row] != GridState.OpenPassthru)
                {
                    break;
                }
                states[col, row] = GridState.Solid;
            }
        }
    }

    /// <summary>
    /// Return true if this specific location tile is filled.  A location off
    /// the edge of the grid always counts as not filled.
    /// </summary>
    /// <param name="col"></param>
    /// <param name="row"></param>
    /// <returns></returns>
    private bool borderFilled(int col, int row)
    {
        // if this tile is off the edge of the grid around
        // the margin, never fill it
        if (col < 0 || col >= cols || row < 0 || row >= rows)
            return false;

        return states[col, row] != GridState.OpenPassthru;
    }

    /// <summary>
    /// Used only when none of the four orthogonal neighbours is filled. Each combination of the
    /// four diagonal neighbours maps to one sprite from borderImages, and the case with no filled
    /// diagonal returns null.
    /// </summary>
    private Sprite getBorderCorner(bool fillUL, bool fillUR, bool fillDL, bool fillDR)
    {
        //  - - -   - - -   0 1 -   - - -   - - 6   0 1 6   - - 6   0 1 6   - - -   0 1 -   - - -   0 1 -   - - 6   0 1 6
        //  - - 3 | - - 4 2 - 3 | - - 4   - - 4 | - - 4   2 - 4 | 2 - 4   3 - -   3 - - | 3 - -   2 - - | 2 - -   3 - 6 | 3 - 6
        //  - 0 - | - 7 - | - 1 - | - 6 - | - 2 - | - 8 - | - - - | - - - | - - - | - - - | - - - | - - - | - - - | - - - | - - - | - - -
        if (fillDR)
        {
            if (fillDL)
            {
                if (fillUL)
                {
                    if (fillUR)
                    {
                        return borderImages[23];
                    }
                    else
                    {
                        return borderImages[27];
                    }
                }
                else
                {
                    if (fillUR)
                    {
                        return borderImages[26];
                    }
                    else
                    {
                        return borderImages[9];
                    }
                }
            }
            else
            {
                if (fillUL)
                {
                    if (fillUR)
                    {
                        return borderImages[25];
                    }
                    else
                    {
                        return borderImages[28];
                    }
                }
                else
                {
                    if (fillUR)
                    {
                        return borderImages[18];
                    }
                    else
                    {
                        return borderImages[0];
                    }
                }
            }
        }
        else
        {
            if (fillDL)
            {
                if (fillUL)
                {
                    if (fillUR)
                    {
                        return borderImages[24];
                    }
                    else
                    {
                        return borderImages[12];
                    }
                }
                else
                {
                    if (fillUR)
                    {
                        return borderImages[29];
                    }
                    else
                    {
                        return borderImages[2];
                    }
                }
            }
            else
            {
                if (fillUL)
                {
                    if (fillUR)
                    {
                        return borderImages[15];
                    }
                    else
                    {
                        return borderImages[4];
                    }
                }
                else
                {
                    if (fillUR)
                    {
                        return borderImages[6];
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }
    }

    // 0, 3 or 4  -->  0 or 2
    private int checkSideCornerTop(bool fillDL, bool fillDR)
    {
        // two cases - a corner on the bottom
        int ret = -1;
        if (fillDL)
        {
            if (fillDR)
            {
                ret = 30;
            }
            else
            {
                ret = 31;
            }
        }
        else
        {
            if (fillDR)
            {
                ret = 32;
            }
            else
            {
                ret = 5;
            }
        }

        return ret;
    }

    /// <summary>
    /// Used when only the cell below is filled; the two upper diagonals pick the index, and every
    /// branch assigns one.
    /// </summary>
    private int checkSideCornerBot(bool fillUL, bool fillUR)
    {
        int ret = -1;
        if (fillUL)
        {
            if (fillUR)
            {
                ret = 33;
            }
            else
            {
                ret = 34;
            }
        }
        else
        {
            if (fillUR)
            {
                ret = 35;
            }
            else
            {
                ret = 1;
            }
        }
        return ret;
    }

    /// <summary>
    /// Used when only the left cell is filled; the two right-hand diagonals pick the index.
    /// </summary>
    private int checkSideCornerLeft(bool fillUR, bool fillDR)
    {
        int ret = -1;
        if (fillUR)
        {
            if (fillDR)
            {
                ret = 36;
            }
            else
            {
                ret = 37;
            }
        }
        else
        {
            if (fillDR)
            {
                ret = 38;
            }
            else
            {
                ret = 3;
            }
        }
        return ret;
    }

    /// <summary>
    /// Used when only the right cell is filled; the two left-hand diagonals pick the index.
    /// </summary>
    private int checkSideCornerRight(bool fillUL, bool fillDL)
    {
        int ret = -1;
        if (fillUL)
        {
            if (fillDL)
            {
                ret = 39;
            }
            else
            {
                ret = 40;
            }
        }
        else
        {
            if (fillDL)
            {
                ret = 41;
            }
            else
            {
                ret = 7;
            }
        }
        return ret;
    }

    /// <summary>
    /// Based on the occupancy of the cells aound the given cell, select an appropriate
    /// sprite texture to overlay on the background tile.  Return null for no tile.
    /// </summary>
    /// <param name="col"></param>
    /// <param name="row"></param>
    /// <returns></returns>
    private Sprite getBorderTexture(int col, int row)
    {
        // get the state for the cells around this,
        // true for any that aren't open for movement, and false if out of bounds
        bool bdU = borderFilled(col, row + 1);      //  0
        bool bdL = borderFilled(col - 1, row);      // 1 2
        bool bdR = borderFilled(col + 1, row);      //  3
        bool bdD = borderFilled(col, row - 1);

        bool bdLU = borderFilled(col - 1, row + 1); // 0 - 1
        bool bdLD = borderFilled(col - 1, row - 1); // - - -
        bool bdRU = borderFilled(col + 1, row + 1); // 2 - 3
        bool bdRD = borderFilled(col + 1, row - 1);

        // 42 "textures" -- 4 corners and 38 walls
        int index = -1;

        // The four orthogonal neighbours are tested first. When exactly one of them is filled, the
        // diagonals on the far side choose among variants through the checkSideCorner helpers.
        // When none is filled, getBorderCorner decides from all four diagonals and its result is
        // returned directly.
        if (bdU)
        {
            //  - - -       F F F       F F F       F E F           - - -       - - -       - - -       - - -       - - -       - - -       F E F       F E F       F 6 F       F 6 F
            //  - 0 - |     A - A |     B 0 - |     C 7 C |     D 1 - |     E 2 - |     - - - |     - - - |     - - - |     - - - |     E 3 - |     E 4 E |     6 2 - |     6 4 6 |
            //  - 3 - |     A - A |     B 1 - |     C - C |     D 0 - |     E 0 - |     - 2 - |     - 2 - |     - 7 - |     - 6 - |     E 2 - |     E 1 E |     8 - 6 |     8 - 6 |
            if (bdD)
            {
                if (bdL)
                {
                    if (bdR)
                    {
                        index = 20;
                    }
                    else
                    {
                        index = 13;
                    }
                }
                else
                {
                    if (bdR)
                    {
                        index = 19;
                    }
                    else
                    {
                        index = 22;
                    }
                }
            }
            else
            {
                if (bdL)
                {
                    if (bdR)
                    {
                        index = 16;
                    }
                    else
                    {
                        index = 14;
                    }
                }
                else
                {
                    if (bdR)
                    {
                        index = 17;
                    }
                    else
                    {
                        index = checkSideCornerTop(bdLD, bdRD);
                    }
                }
            }
        }
        else
        {
            //  - - -       F F F       F E F       F E F           - - -       - - -       - - -       - - -       - - -       - - -       F E F       F E F       F 6 F       F 6 F
            //  - 0 - |     A F A |     B 0 F |     C 1 C |     D - - |     E - - |     - - - |     - - - |     - - - |     - - - |     - - - |     - - - |     - - - |     - - - |
            //  - 3 - |     - - - |     - 1 - |     - - - |     - 0 - |     - - - |     - 2 - |     - 2 - |     - 7 - |     - 6 - |     - - - |     - - - |     - - - |     - - - |
            if (bdD)
            {
                if (bdL)
                {
                    if (bdR)
                    {
                        index = 10;
                    }
                    else
                    {
                        index = 11;
                    }
                }
                else
                {
                    if (bdR)
                    {
                        index = 8;
                    }
                    else
                    {
                        index = checkSideCornerBot(bdLU, bdRU);
                    }
                }
            }
            else
            {
                if (bdL)
                {
                    if (bdR)
                    {
                        index = 21;
                    }
                    else
                    {
                        index = checkSideCornerLeft(bdRU, bdRD);
                    }
                }
                else
                {
                    if (bdR)
                    {
                        index = checkSideCornerRight(bdLU, bdLD);
                    }
                    else
                    {
                        return getBorderCorner(bdLU, bdRU, bdLD, bdRD);
                    }
                }
            }
        }

        // A negative index means the cell gets no border sprite.
        if (index < 0)
        {
            return null;
        }
        else if (index >= borderImages.Length)
        {
            Debug.Break();
        }
        return borderImages[index];
    }

    /// <summary>
    /// Return a texture for the given cell position if
    /// it should have a border, otherwise return null.
    /// </summary>
    /// <param name="col"></param>
    /// <param name="row"></param>
    /// <returns></returns>
    private Sprite getTextureForOpen(int col, int row)
    {
        bool u = indexInRange(col, row + 1);
        bool l = indexInRange(col - 1, row);
        bool r = indexInRange(col + 1, row);
        bool d = indexInRange(col, row - 1);
        if (u)
        {
            u = states[col, row + 1] != GridState.OpenPassthru;
        }
        if (l)
        {
            l = states[col - 1, row] != GridState.OpenPassthru;
        }
        if (r)
        {
            r = states[col + 1, row] != GridState.OpenPassthru;
        }
        if (d)
        {
            d = states[col, row - 1] != GridState.OpenPassthru;
        }

        int index = 0;
        if (u)
        {
            if (d)
            {
                if (l)
                {
                    if (r)
                    {
                        index = 18;
                    }
                    else
                    {
                        index = 13;
                    }
                }
                else
                {
                    if (r)
                    {
                        index = 17;
                    }
                    else
                    {
                        index = 0;
                    }
                }
            }
            else
            {
                if (l)
                {
                    if (r)
                    {
                        index = 15;
                    }
                    else
                    {
                        index = 14;
                    }
                }
                else
                {
                    if (r)
                    {
                        index = 16;
                    }
                    else
                    {
                        index = 0;
                    }
                }
            }
        }
        else
        {
            if (d)
            {
                if (l)
                {
                    if (r)
                    {
                        index = 11;
                    }
                    else
                    {
                        index = 12;
                    }
                }
                else
                {
                    if (r)
                    {
                        index = 10;
                    }
                    else
                    {
                        index = 0;
                    }
                }
            }
            else
            {
                index = 0;
            }
        }

        if (index == 0)
        {
            return null;
        }

        return backgroundImages[index];
    }

    /// <summary>
    /// Checkerboard over backgroundImages[0] and [1] by the parity of col + row; for example (2,3)
    /// sums to 5 and gives index 1.
    /// </summary>
    private Sprite getTextureForCell(int col, int row)
    {
        // alternate tiles in a grid
        int index = (col + row) & 0x01;

        return backgroundImages[index];
    }

    /// <summary>
    /// Assign a sprite to the background cell at the given position including
    /// edges that are border cells.
    /// </summary>
    /// <param name="col"></param>
    /// <param name="row"></param>
    /// <param name="bgIndex"></param>
    private void assignBorderTexture(int col, int row, int bgIndex)
    {
        Sprite sp = getBorderTexture(col, row);
        if (sp != null)
        {
            backgroundCells[bgIndex].sprite = sp;
            backgroundCells[bgIndex].gameObject.Activate();
        }
        else
        {
            backgroundCells[bgIndex].gameObject.Deactivate();
        }

        // Addition binds tighter than &, so this tests the parity of col + row. For col -1 and row
        // 0, the sum is -1, and -1 & 1 is 1 in two's complement, so the cell takes the odd colour.
        if ((col + row & 1) == 1)
        {
            backgroundCells[bgIndex].color = backgroundColorOdd;
        }
        else
        {
            backgroundCells[bgIndex].color = backgroundColorEven;
        }
    }

    /// <summary>
    /// Go throug all of the positions and cells in the grid and pick an underlying
    /// background texture based on the occupancy of the surrounding cells.
    /// </summary>
    private void updateBackgroundTextures()
    {
        // do the cells inside the grid first, then loop through the background
        // cells on the perimeter, and go backwards, to activate in the same order
        // as redrawing every tile when tapped
        for (int col = 0; col < cols; col++)
        {
            for (int row = 0; row < rows; row++)
            {
                int index = col + cols * row;
                if (states[col, row] == GridState.OpenPassthru)
                {
                    Sprite sp = getBorderTexture(col, row);
                    if (sp != null)
                    {
                        backgroundCells[index].sprite = sp;
                        backgroundCells[index].gameObject.Activate();
                    }
                }
                else
                {
                    backgroundCells[index].sprite = getTextureForCell(col, row);
                }

                // odd                      // even
                if ((col + row & 1) == 1)
                {
                    backgroundCells[index].color = backgroundColorOdd;
                }
                else
                {
                    backgroundCells[index].color = backgroundColorEven;
                }
            }
        }

        // Perimeter indices start right after the interior block, so each sprite lands on the cell
        // that convertBackgroundCells placed at that spot.
        int bgIndex = cols * rows;

        // now the strips along the left and right edges
        for (int row = -1; row <= rows; row++)
        {
            assignBorderTexture(-1, row, bgIndex++);
            assignBorderTexture(cols, row, bgIndex++);
        }
        // and now cover the top and bottom of the grid
        for (int col = 0; col < cols; col++)
        {
            assignBorderTexture(col, -1, bgIndex++);
            assignBorderTexture(col, rows, bgIndex++);
        }
    }

    /// <summary>
    /// Cells are square, and one extra slot per axis (cols + 1, rows + 1) is kept as margin. For
    /// example, with cols and rows 8 and a 1000x1200 fit rect: sw is 950 and sh is 1140, the
    /// per-slot sizes are about 105.6 and 126.7, and dim is 105.6. If the grid's own rect allows a
    /// wider cell, the cell is floored to 105; otherwise the smaller of the own-rect width and
    /// height per slot is used.
    /// </summary>
    public void computeGridSize()
    {
        // Caches the transform if Awake has not done so yet.
        if (mTransform == null)
        {
            mTransform = transform;
        }

        // par is this grid's own rect and fit is gridFitParent's rect; both are reduced to 95%
        // below.
        Rect par = ((RectTransform)mTransform).rect;

        float heightPercent = 95;
        float widthPercent = 95;

        // compute cell dims
        float colSlots = cols + 1;
        float rowSlots = rows + 1;

        // only take up X% of screen
        Rect fit = gridFitParent.rect;
        float sw = fit.width;
        float sh = fit.height;
        sh = Mathf.Clamp01(heightPercent / 100) * fit.height;
        sw = Mathf.Clamp01(widthPercent / 100) * fit.width;

        float maxWidth = Mathf.Clamp01(widthPercent / 100) * par.width;
        float maxHeight = Mathf.Clamp01(heightPercent / 100) * par.height;

        // square box, use larger of the two as base size
        float cellWidth = maxWidth / colSlots;
        float cellHeight = maxHeight / rowSlots;
        float fitCellWidth = sw / colSlots;
        float fitCellHeight = sh / rowSlots;
        float dim = Mathf.Min(fitCellWidth, fitCellHeight);
        if (cellWidth > dim)
        {
            cellWidth = Mathf.Floor(dim);
        }
        else
        {
            cellWidth = Mathf.Min(cellWidth, cellHeight);
        }
        cellHeight = cellWidth;

        cellSize = new Vector2(cellWidth, cellHeight);
        cellSpacing = new Vector2(cellWidth + gapSz, cellHeight + gapSz);
        // basePos is the local position of cell (0,0). For 8 columns it lies 3.5 spacings left of
        // centre, which centres the board on this transform.
        basePos = new Vector3(
            cellSpacing.x * -((float)cols / 2.0f - 0.5f),
            cellSpacing.y * -((float)rows / 2.0f - 0.5f),
            0);

        RectTransform bgParent = background.transform as RectTransform;
        // Scales the background so its width matches the board. For example, a spacing of 107.5
        // over 8 columns against a backgroundSz.x of 860 gives a scale of 1.
        float bgScale = cellSpacing.x * cols / backgroundSz.x;
        bgParent.localScale = Vector3.one * bgScale;
    }

    /// <summary>
    /// Has no bounds check, so -1, cols or rows give positions just outside the board; refill uses
    /// rows and above as spawn positions.
    /// </summary>
    public Vector3 localPosition(int col, int row)
    {
        return new Vector2(
            basePos.x + ((float)col) * cellSpacing.x,
            basePos.y + ((float)row) * cellSpacing.y);
    }

    public Vector3 worldPosition(int col, int row)
    {
        return mTransform.TransformPoint(localPosition(col, row));
    }

    /// <summary>
    /// Rounds to the nearest cell centre without clamping. For example, a point 1.6 spacings above
    /// basePos gives row 2. refill uses it to find the row just above the highest tile in a column.
    /// </summary>
    private Vector2Int gridCellUnbounded(Vector3 worldPos)
    {
        Vector3 lp = mTransform.InverseTransformPoint(worldPos);
        Vector2 lp2 = new Vector2(
            lp.x - basePos.x,
            lp.y - basePos.y);

        int col = Mathf.RoundToInt(lp2.x / cellSpacing.x);
        int row = Mathf.RoundToInt(lp2.y / cellSpacing.y);

        return new Vector2Int(col, row);
    }

    /// <summary>
    /// Always writes the rounded cell, even when it is off the board, and returns whether it lies
    /// inside.
    /// </summary>
    public bool gridCellStrict(Vector3 worldPos, out Vector2Int cell)
    {
        Vector3 lp = mTransform.InverseTransformPoint(worldPos);
        Vector2 lp2 = new Vector2(
            lp.x - basePos.x,
            lp.y - basePos.y);

        int col = Mathf.RoundToInt(lp2.x / cellSpacing.x);
        int row = Mathf.RoundToInt(lp2.y / cellSpacing.y);
        cell = new Vector2Int(col, row);

        return col >= 0 && row >= 0 && col < cols && row < rows;
    }

    /// <summary>
    /// Points that round to one cell outside an edge snap onto the edge cell, which gives a border
    /// of slack. Anything further out returns false with cell set to zero.
    /// </summary>
    public bool gridCell(Vector3 worldPos, out Vector2Int cell)
    {
        Vector3 lp = mTransform.InverseTransformPoint(worldPos);
        Vector2 lp2 = new Vector2(
            lp.x - basePos.x,
            lp.y - basePos.y);

        int col = Mathf.RoundToInt(lp2.x / cellSpacing.x);
        int row = Mathf.RoundToInt(lp2.y / cellSpacing.y);

        if (col == -1)
        {
            col = 0;
        }

        if (col == cols)
        {
            col = cols - 1;
        }

        if (row == -1)
        {
            row = 0;
        }

        if (row == rows)
        {
            row--;
        }

        if (col >= 0 && row >= 0 && col < cols && row < rows)
        {
            cell = new Vector2Int(col, row);
            return true;
        }

        cell = Vector2Int.zero;
        return false;
    }

    /// <summary>
    /// Casts the screen ray onto the plane through the grid's position with a normal along
    /// Vector3.back. It then rounds and snaps the same way as the world-space overload, and returns
    /// false if the ray misses the plane.
    /// </summary>
    public bool gridCell(Vector2 screenPos, out Vector2Int cell, float tolerance = 0.0f)
    {
        cell = Vector2Int.zero;

        Ray ray = mCam.ScreenPointToRay(screenPos);
        Plane plane = new Plane(Vector3.back, mTransform.position);
        float enter = 0;
        if (plane.Raycast(ray, out enter))
        {
            Vector3 hitPoint = ray.GetPoint(enter);

            Vector3 lp = mTransform.InverseTransformPoint(hitPoint);
            Vector2 lp2 = new Vector2(
                lp.x - basePos.x,
                lp.y - basePos.y);

            int col = Mathf.RoundToInt(lp2.x / cellSpacing.x);
            int row = Mathf.RoundToInt(lp2.y / cellSpacing.y);

            if (col == -1)
            {
                col = 0;
            }

            if (col == cols)
            {
                col = cols - 1;
            }

            if (row == -1)
            {
                row = 0;
            }

            if (row == rows)
            {
                row--;
            }

            if (col >= 0 && col < cols && row >= 0 && row < rows)
            {
                cell = new Vector2Int(col, row);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Drag variant. After the same raycast and snapping, it compares the cell with lastCell to
    /// damp jitter and force single-axis moves.
    /// </summary>
    public bool gridCell(Vector2 screenPos, out Vector2Int cell, Vector2Int lastCell)
    {
        cell = Vector2Int.zero;

        Ray ray = mCam.ScreenPointToRay(screenPos);
        Plane plane = new Plane(Vector3.back, mTransform.position);
        float enter = 0;
        if (plane.Raycast(ray, out enter))
        {
            Vector3 hitPoint = ray.GetPoint(enter);

            Vector3 lp = mTransform.InverseTransformPoint(hitPoint);
            Vector2 lp2 = new Vector2(
                lp.x - basePos.x,
                lp.y - basePos.y);

            int col = Mathf.RoundToInt(lp2.x / cellSpacing.x);
            int row = Mathf.RoundToInt(lp2.y / cellSpacing.y);

            if (col == -1)
            {
                col = 0;
            }

            if (col == cols)
            {
                col = cols - 1;
            }

            if (row == -1)
            {
                row = 0;
            }

            if (row == rows)
            {
                row--;
            }

            if (col >= 0 && col < cols && row >= 0 && row < rows)
            {
                cell = new Vector2Int(col, row);

                // Within dragToleranceRatio of lastCell's centre on both axes, the result stays
                // lastCell. For example, with spacing 100 and ratio 0.6, a pointer 80 right and 55
                // up of (3,3) is outside the 60 tolerance on x and rounds to (4,4). That is
                // diagonal and x dominates, so y is held at 3 and the result is (4,3). Straight
                // moves are returned as rounded, and canSwap later rejects any that are not
                // adjacent.
                if (cell != lastCell)
                {
                    Vector3 lastPos = new Vector3(
                        basePos.x + lastCell.x * cellSpacing.x,
                        basePos.y + lastCell.y * cellSpacing.y,
                        0);
                    float dx = lastPos.x - lp.x;
                    float dy = lastPos.y - lp.y;
                    float tol = cellSpacing.x * dragToleranceRatio;
                    if (Mathf.Abs(dx) <= tol && Mathf.Abs(dy) <= tol)
                    {
                        // reset to start cell
                        cell = lastCell;
                    }
                    else if (cell.x != lastCell.x && cell.y != lastCell.y)
                    {
                        // moving on both axis
                        if (Mathf.Abs(dx) > Mathf.Abs(dy))
                        {
                            // move on x only after clamping y
                            cell.y = lastCell.y;
                            int diff = cell.x - lastCell.x;
                            if (diff < -1)
                            {
                                cell.x = lastCell.x - 1;
                            }
                            else if (diff > 1)
                            {
                                cell.x = lastCell.x + 1;
                            }
                        }
                        else
                        {
                            // move on y only after clamping x
                            cell.x = lastCell.x;
                            int diff = cell.y - lastCell.y;
                            if (diff < -1)
                            {
                                cell.y = lastCell.y - 1;
                            }
                            else if (diff > 1)
                            {
                                cell.y = lastCell.y + 1;
                            }
                        }
                    }
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Drops all tracked tiles, creepers and powerups, deactivates every actor, then calls
    /// clearBoard(true). With true, every cell, including passthru and Solid ones, returns to
    /// OpenCanFill, and refillTiles becomes rows*cols.
    /// </summary>
    public void resetBoard()
    {
        audioModel.resetTileLandTime();

        activeTiles.Clear();
        creeperTiles.Clear();
        gridPowerups.Clear();

        int count = gridActors.Count;
        for (int i = 0; i < count; i++)
        {
            gridActors[i].deactivate(false);
        }

        gridActors.Clear();

        count = offGridActors.Count;
        for (int i = 0; i < count; i++)
        {
            offGridActors[i].deactivate(false);
        }

        offGridActors.Clear();

        clearBoard(true);
    }

    /// <summary>
    /// Reset all tiles to open for refill
    /// </summary>
    public void clearBoard(bool clearAll = false)
    {
        clearHints();
        refillTiles = 0;
        creeperTiles.Clear();
        for (int col = 0; col < cols; col++)
        {
            for (int row = 0; row < rows; row++)
            {
                if (clearAll || (states[col, row] != GridState.OpenPassthru && states[col, row] != GridState.Solid))
                {
                    if (overlays[col, row] != null)
                    {
                        overlays[col, row].gameObject.Deactivate();
                        overlays[col, row] = null;
                    }
                    if (tiles[col, row] != null)
                    {
                        tiles[col, row].gameObject.Deactivate();
                        tiles[col, row] = null;
                    }
                    states[col, row] = GridState.OpenCanFill;
                    tileRefillTimer[col, row] = 0.0f;
                    refillTiles++;
                }
                else
                {
                    MatchTile tile = tiles[col, row];
                    if (tile != null)
                    {
                        tile.restart();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Coroutine that clears one row per tileScaleDelayPerRow. Tiles that agree to leave start
    /// their outgoing transition and are reported to trackTileRemoved. Tiles that stay keep their
    /// cell. refillTiles ends as the number of non-passthru, non-Solid cells left without a tile,
    /// including ones that were already empty.
    /// </summary>
    public IEnumerator clearLockedBoard()
    {
        refillTiles = 0;

        clearHints();

        // maintain round trip communication, but don't wait for all tiles to be removed
        // since we're going to refill after - just pace them
        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                MatchTile tile = tiles[col,row];
                bool clearTile = true;
                if (tile != null)
                {
                    if (tile.shouldRemoveOnLocked())
                    {
                        tile.beginTransition(false);
                        trackTileRemoved(tile);
                        tiles[col, row] = null;
                    }
                    else
                    {
                        clearTile = false;
                    }
                }

                if (clearTile && states[col, row] != GridState.OpenPassthru && states[col, row] != GridState.Solid)
                {
                    states[col, row] = GridState.OpenCanFill;
                    tileRefillTimer[col, row] = 0.0f;
                    refillTiles++;
                }
            }

            yield return new WaitForSeconds(tileScaleDelayPerRow);
        }
    }

    /// <summary>
    /// Returns the gravity for the current timing mode; delayed tiles use the separate delayed
    /// value.
    /// </summary>
    public float getTileGravity(bool isDelayed)
    {
        if (isDelayed)
        {
            return useCascadeTiming ? tileCascadeGravityDelayed : tileGravityDelayed;
        }
        return useCascadeTiming ? tileCascadeGravity : tileGravity;
    }

    /// <summary>
    /// The delay grows with the square root of the row offset, capped at the max. With the defaults
    /// (base 0, 0.05 per row, max 10): offset 0 gives sqrt(0.1) * 0.5 ≈ 0.16 s, offset 9 or more
    /// gives 0.5 s, and offset -1 or lower gives 0. Cascade timing then multiplies the result by
    /// tileCascadeFallScale.
    /// </summary>
    private float getTileFallDelay(int rowOffset)
    {
        float cascadeScale = useCascadeTiming 
            ? tileCascadeFallScale : 1.0f;

        // tiles above the top when filling in are having a smaller delay per row
        // so they're falling by the time they stop being invisible
        float maxTileScale = tileFallDelayPerRowMax;
        float maxScale = Mathf.Clamp01((1 + rowOffset) / maxTileScale);

        // these rate values look nicer if they're square root values, for whatever reason
        float tileFallDelayPerRowSqrt = Mathf.Sqrt(maxScale);

        float tileFallDelayPerRowMaxDelay = tileFallDelayPerRow * tileFallDelayPerRowMax;
        float computedFallDelay = tileFallDelayPerRowSqrt * tileFallDelayPerRowMaxDelay;

        // add the base tile fall delay even after this
        return cascadeScale * (tileFallDelayBase + computedFallDelay);
    }

    /// <summary>
    /// Does nothing unless the cell is OpenCanFill, so overlapping layout entries keep the first
    /// tile. Creepers and blockFall tiles appear in place. Movable tiles fall from tileStartOffset
    /// above, with a row-based delay. Models that cannot move make the cell Solid.
    /// </summary>
    private void spawnTile(int col, int row, MatchShapeModel model, bool blockFall = false)
    {
        if (states[col, row] != GridState.OpenCanFill)
        {
            return;
        }

        if (model.spawnOnDamage != null)
        {
            spawnModel = model.spawnOnDamage;
        }

        // Balances the increment made when this cell was opened.
        refillTiles--;

        // instantiate the block
        MatchTile tile = (MatchTileSpawner.instance.spawnShape(model));
        tiles[col, row] = tile;

        // specify final location then set to a starting location off-screen
        // and let gravity+float delay move it on-screen
        Vector3 pos = worldPosition(col, row);

        tile.scaleToSize(cellSize);

        // track creepers in case we need to move them around at end of turn
        if (model.willCreep)
        {
            creeperTiles.Add(tile);
            // Creepers are forced not to fall, so a creeper appears directly in the cell it
            // spreads into.
            blockFall = true;
        }

        if (model.canMove)
        {
            states[col, row] = GridState.Filled;
            if (blockFall)
            {
                tile.addToGrid(this, mTransform, pos, pos, new Vector2Int(col, row));
            }
            else
            {
                Vector3 startPos = pos + Vector3.up * tileStartOffset;
                tile.addToGrid(this, mTransform, startPos, pos, new Vector2Int(col, row));
                tile.setFallDelay(getTileFallDelay(row));
            }
        }
        else
        {
            states[col, row] = GridState.Solid;
            tile.addToGrid(this, mTransform, pos, pos, new Vector2Int(col, row));
        }

        if (model.willCreep)
        {
            tile.creeperSpawn();
        }
    }

    /// <summary>
    /// Overlays are parented under overlayPareny rather than the grid transform. A second call for
    /// a cell that already has one is ignored.
    /// </summary>
    private void spawnOverlay(int col, int row)
    {
        if (overlays[col, row] != null)
        {
            // only spawn each overlay once
            return;
        }

        GameObject go = MatchTileSpawner.instance.spawnGridOverlay();
        MatchGridOverlay over = go.GetComponent<MatchGridOverlay>();
        overlays[col, row] = over;
        Vector3 pos = worldPosition(col, row);

        over.scaleToSize(cellSize);
        over.addToGrid(this, overlayPareny, pos, new Vector2Int(col, row));
    }

    /// <summary>
    /// Only OpenCanFill cells change, so cells already holding layout blocks or removed by the
    /// layout keep their state. The cell still counts in refillTiles.
    /// </summary>
    private void blockSpawns(int col, int row)
    {
        if (states[col, row] == GridState.OpenCanFill)
        {
            states[col, row] = GridState.BlockStartingFill;
        }
    }

    /// <summary>
    /// Count objective blocks of each type that need to be hit.  These numbers are
    /// fixed at level load, and counted down as they're destroyed by their health > 0.
    /// As long as there is one, the level doesn't have enough stars to win, but the
    /// objectives may be covered by other non-destructible tiles or overlays that swap
    /// out and damage when the gameplay reaches them.
    /// </summary>
    private void collectObjectives()
    {
        overlayTiles = 0;
        objectiveModelCounts.Clear();
        objectiveModels.Clear();
        for (int col = 0; col < cols; col++)
        {
            for (int row = 0; row < rows; row++)
            {
                MatchTile tile = tiles[col, row];
                if (tile != null)
                {
                    MatchShapeModel model = tile.model;
                    if (model.type == MatchShapeModel.Type.ObjectiveBlock)
                    {
                        if (objectiveModels.Contains(model))
                        {
                            int idx = objectiveModels.IndexOf(model);
                            objectiveModelCounts[idx]++;
                        }
                        else
                        {
                            objectiveModels.Add(model);
                            objectiveModelCounts.Add(1);
                        }
                    }
                }

                if (overlays[col, row] != null)
                {
                    overlayTiles++;
                }
            }
        }
    }

    /// <summary>
    /// Intialize the tile layout based on the level's layout configuration,
    /// including any initial states for dynamic environment elements like
    /// random exploding bombs or moving boulders.
    /// </summary>
    private void fillLayoutTiles()
    {
        if (boardLayout == null)
        {
            return;
        }

        // build extra tiles with blank starting states
        if (boardLayout.spawnBlocks != null)
        {
            int count = boardLayout.spawnBlocks.Length;
            for (int i = 0; i < count; i++)
            {
                MatchGameBoardLayout.SpawnBlocks block = boardLayout.spawnBlocks[i];
                if (block.rows != null)
                {
                    int rcount = block.rows.Length;
                    for (int r = 0; r < rcount; r++)
                    {
                        int row = block.rows[r];
                        for (int col = 0; col < cols; col++)
                        {
                            // spawnTile skips cells that are not OpenCanFill, so where rows,
                            // columns or cells overlap, the first entry to reach a cell wins.
                            spawnTile(col, row, block.model, false);
                        }
                    }
                }
                if (block.cols != null)
                {
                    int rcount = block.cols.Length;
                    for (int r = 0; r < rcount; r++)
                    {
                        int col = block.cols[r];
                        for (int row = 0; row < rows; row++)
                        {
                            spawnTile(col, row, block.model, false);
                        }
                    }
                }
                if (block.cells != null)
                {
                    int rcount = block.cells.Length;
                    for (int r = 0; r < rcount; r++)
                    {
                        Vector2Int pos = block.cells[r];
                        spawnTile(pos.x, pos.y, block.model, false);
                    }
                }
            }
        }

        // build overlays
        if (boardLayout.overlayRows != null)
        {
            int count = boardLayout.overlayRows.Length;
            for (int i = 0; i < count; i++)
            {
                int row = boardLayout.overlayRows[i];
                for (int col = 0; col < cols; col++)
                {
                    spawnOverlay(col, row);
                }
            }
        }
        if (boardLayout.overlayCols != null)
        {
            int count = boardLayout.overlayCols.Length;
            for (int i = 0; i < count; i++)
            {
                int col = boardLayout.overlayCols[i];
                for (int row = 0; row < rows; row++)
                {
                    spawnOverlay(col, row);
                }
            }
        }
        if (boardLayout.overlayCells != null)
        {
            int count = boardLayout.overlayCells.Length;
            for (int i = 0; i < count; i++)
            {
                Vector2Int pos = boardLayout.overlayCells[i];
                spawnOverlay(pos.x, pos.y);
            }
        }

        // block random spawn cells
        if (boardLayout.blockRows != null)
        {
            int count = boardLayout.blockRows.Length;
            for (int i = 0; i < count; i++)
            {
                int row = boardLayout.blockRows[i];
                for (int col = 0; col < cols; col++)
                {
                    blockSpawns(col, row);
                }
            }
        }
        if (boardLayout.blockCols != null)
        {
            int count = boardLayout.blockCols.Length;
            for (int i = 0; i < count; i++)
            {
                int col = boardLayout.blockCols[i];
                for (int row = 0; row < rows; row++)
                {
                    blockSpawns(col, row);
                }
            }
        }
        if (boardLayout.blockCells != null)
        {
            int count = boardLayout.blockCells.Length;
            for (int i = 0; i < count; i++)
            {
                Vector2Int pos = boardLayout.blockCells[i];
                blockSpawns(pos.x, pos.y);
            }
        }
    }

    /// <summary>
    /// Completely fill the grid immediately without tween or animation.
    /// This only occurs on game load.
    /// </summary>
    public void fillRandom()
    {
        int leftType = -1;
        int downType = -1;

        if (boardLayout != null)
        {
            fillLayoutTiles();
            collectObjectives();
        }

        // Filling rows from the bottom and columns from the left guarantees that the two cells to
        // the left and the two below are already decided when each cell is picked.
        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                // if the last two tiles to the left are the same, calc difference
                if (col > 1 && tiles[col - 1, row] != null &&
                    tiles[col - 2, row] != null &&
                    tiles[col - 1, row].model.type == tiles[col - 2, row].model.type)
                {
                    leftType = (int)tiles[col - 1, row].model.type;
                }
                else
                {
                    leftType = -1;
                }

                if (row > 1 && tiles[col, row - 1] != null &&
                    tiles[col, row - 2] != null &&
                    tiles[col, row - 1].model.type == tiles[col, row - 2].model.type)
                {
                    downType = (int)tiles[col, row - 1].model.type;
                }
                else
                {
                    downType = -1;
                }

                // default to spawning on open cells, only blocked off ones skip
                if (states[col, row] == GridState.OpenCanFill)
                {
                    // pick random type not from the above or below, unless above/below
                    // is an open-passthru tile - in that case, pick something if it's
                    // different from what's in the next cell over
                    MatchTile tile = MatchTileSpawner.spawnRandom(col, leftType, downType);
                    states[col, row] = GridState.Filled;
                    refillTiles--;
                    tiles[col, row] = tile;
                    tile.scaleToSize(cellSize);

                    Vector3 pos = worldPosition(col, row);
                    Vector3 startPos = pos + Vector3.up * tileStartOffset;
                    tile.addToGrid(this, mTransform, startPos, pos, new Vector2Int(col, row));
                    tile.setFallDelay(getTileFallDelay(row));
                }
                else if (states[col, row] == GridState.BlockStartingFill)
                {
                    // allow refill, but from spawn, inside the top of grid
                    states[col, row] = GridState.OpenCanFill;
                }
            }
        }
    }

    /// <summary>
    /// Fill all the empty cells with new tiles that fall in from the top.  This second variant
    /// takes effect when the game is locked, due to reaching a star milestone.  The first
    /// batch of filled tiles to distribute top-down are sent off the screen to subtly clean up
    /// any promising matches. The layout then looks like a freshly started level, but with fewer
    /// clusters already built into it.
    /// </summary>
    public IEnumerator refillAfterLocked()
    {
        // the last two tiles to the left or above are the same, pick a new type
        int leftType = -1;
        int downType = -1;

        // iterate rows and columns on the outer loop to animate spawns from the top
        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                // if the last two tiles to the left are the same, calc difference
                if (col > 1 && tiles[col - 1, row] != null &&
                    tiles[col - 2, row] != null &&
                    tiles[col - 1, row].model.type == tiles[col - 2, row].model.type)
                {
                    leftType = (int)tiles[col - 1, row].model.type;
                }
                else
                {
                    leftType = -1;
                }

                if (row > 1 && tiles[col, row - 1] != null &&
                    tiles[col, row - 2] != null &&
                    tiles[col, row - 1].model.type == tiles[col, row - 2].model.type)
                {
                    downType = (int)tiles[col, row - 1].model.type;
                }
                else
                {
                    downType = -1;
                }

                // default to spawning on open cells, only blocked off ones skip
                if (states[col, row] == GridState.OpenCanFill)
                {
                    // pick random type not from the above or below, unless above/below
                    // is an open-passthru tile - in that case, pick something if it's
                    // different from what's in the next cell over
                    MatchTile tile = MatchTileSpawner.spawnRandom(col, leftType, downType);
                    states[col, row] = GridState.Filled;
                    refillTiles--;
                    tiles[col, row] = tile;

                    Vector3 pos = worldPosition(col, row);
                    tile.scaleToSize(cellSize);

                    tile.addToGrid(this, mTransform, pos, pos, new Vector2Int(col, row));
                    tile.beginTransition(true);
                }
            }

            yield return new WaitForSeconds(tileScaleDelayPerRow);
        }
    }

    /// <summary>
    /// Deselects the visual of the selected tile if it is still there, then always clears
    /// activeCell.
    /// </summary>
    private void unselectCell()
    {
        if (activeCell.x >= 0 && activeCell.y >= 0)
        {
            if (tiles[activeCell.x, activeCell.y] != null)
            {
                tiles[activeCell.x, activeCell.y].setSelected(false);
            }
        }
        activeCell = new Vector2Int(-1, -1);
    }

    /// <summary>
    /// Clearing first means at most one tile is ever selected. A target that is off the board,
    /// Solid, passthru, empty or not selectable leaves nothing selected.
    /// </summary>
    private void selectCell(int col, int row)
    {
        unselectCell();

        if (!indexInRange(col, row))
        {
            return;
        }

        GridState state = states[col, row];
        MatchTile tile = tiles[col, row];
        if (state == GridState.Solid || state == GridState.OpenPassthru || tile == null ||
            !tile.model.canSelect)
        {
            return;
        }
        activeCell = new Vector2Int(col, row);
        tiles[col, row].setSelected(true);
    }

    /// <summary>
    /// Same test as selectCell, without changing the selection.
    /// </summary>
    private bool canSelectCell(int col, int row)
    {
        if (!indexInRange(col, row))
        {
            return false;
        }
        GridState state = states[col, row];
        MatchTile tile = tiles[col, row];
        if (state == GridState.Solid || state == GridState.OpenPassthru || tile == null ||
            !tile.model.canSelect)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Both cells must be on the board, neither Solid nor passthru, and both must hold a selectable
    /// tile. They must also be exactly one step apart on one axis: (3,4) and (4,4) pass, while
    /// (3,4) and (4,5) or a cell with itself fail.
    /// </summary>
    private bool canSwap(Vector2Int cellA, Vector2Int cellB)
    {
        if (!indexInRange(cellA) || !indexInRange(cellB))
        {
            return false;
        }

        GridState stateA = getState(cellA);
        GridState stateB = getState(cellB);
        MatchTile tileA = tiles[cellA.x, cellA.y];
        MatchTile tileB = tiles[cellB.x, cellB.y];

        if (stateA == GridState.Solid || stateB == GridState.Solid ||
            stateA == GridState.OpenPassthru || stateB == GridState.OpenPassthru ||
            tileA == null || (tileA != null && !tileA.model.canSelect) ||
            tileB == null || (tileB != null && !tileB.model.canSelect)
            )
        {
            return false;
        }

        Vector2Int dcell = new Vector2Int(
            Mathf.Abs(cellA.x - cellB.x),
            Mathf.Abs(cellA.y - cellB.y));
        if ((dcell.x == 0 && dcell.y == 1) ||
            (dcell.x == 1 && dcell.y == 0))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The arrays are swapped before animating, so the delegate judges the board with the swap
    /// applied. Both animations start, but only the first is awaited, since both use swapTime. If
    /// swapFinished rejects the move, the arrays are restored and the tiles animate back. Clearing
    /// dragging stops the same drag from starting a second swap.
    /// </summary>
    private IEnumerator swapCells(Vector2Int cellA, Vector2Int cellB)
    {
        if (!canSwap(cellA, cellB))
        {
            // Any failed swap, including a second press on the selected cell, just deselects.
            unselectCell();
            yield break;
        }

        Vector3 posA = worldPosition(cellA.x, cellA.y);
        Vector3 posB = worldPosition(cellB.x, cellB.y);
        MatchTile sa = tiles[cellA.x, cellA.y];
        MatchTile sb = tiles[cellB.x, cellB.y];
        sa.setSelected(false);
        sb.setSelected(false);
        tiles[cellA.x, cellA.y] = sb;
        tiles[cellB.x, cellB.y] = sa;
        unselectCell();
        dragging = false;

        gameDelegate.swapStarted();
        StartCoroutine(sb.animateTo(posA, cellA, swapTime, swapMode, swapCurve, swapScaleDown));
        yield return sa.animateTo(posB, cellB, swapTime, swapMode, swapCurve, swapScaleUp);

        if (!gameDelegate.swapFinished(cellA, cellB))
        {
            // swap back
            tiles[cellA.x, cellA.y] = sa;
            tiles[cellB.x, cellB.y] = sb;
            StartCoroutine(sa.animateTo(posA, cellA, swapTime, swapMode, swapCurve, swapScaleDown));
            yield return sb.animateTo(posB, cellB, swapTime, swapMode, swapCurve, swapScaleUp);
            gameDelegate.swapReverseFinished();
        }
    }

    /// <summary>
    /// lastTapTime updates on every press, on or off the board. A double tap needs the same cell as
    /// the previous press within doubleTapTimeMax. For example, presses at 10.00 and 10.20 on one
    /// cell with a max of 0.25 return true.
    /// </summary>
    private bool updateTapTime(bool onGrid, Vector2Int cell)
    {
        float tnow = Time.timeSinceLevelLoad;
        float dt = tnow - lastTapTime;
        lastTapTime = tnow;

        if (!onGrid || cell != lastTapCell)
        {
            lastTapCell = cell;
            return false;
        }

        return dt <= doubleTapTimeMax;
    }

    /// <summary>
    /// In swap mode, a double tap is reported first. If a tile is already selected, the press tries
    /// a swap with the pressed cell; otherwise it selects the cell if allowed. Pressing off the
    /// board deselects. In tap mode, every press on the board is passed to tapTile.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!gameDelegate.isMatchInputActive())
        {
            unselectCell();
            dragging = false;
            return;
        }

        bool onGrid = gridCell(eventData.position, out dragCell);
        if (gameDelegate.useTileSwapInput())
        {
            if (updateTapTime(onGrid, dragCell))
            {
                gameDelegate.tapTile(dragCell);
            }
            // A press while a drag is still marked active starts no new selection or swap.
            if (dragging)
            {
                return;
            }
            dragging = true;

            if (onGrid)
            {
                // select
                if (activeCell.x >= 0 && activeCell.y >= 0)
                {
                    StartCoroutine(swapCells(activeCell, dragCell));
                }
                else if (canSelectCell(dragCell.x, dragCell.y))
                {
                    gameDelegate.selectTile(dragCell);
                    selectCell(dragCell.x, dragCell.y);
                }
                else
                {
                    dragging = false;
                }
            }
            else
            {
                unselectCell();
            }
        }
        else
        {
            if (onGrid)
            {
                gameDelegate.tapTile(dragCell);
            }
        }
    }

    /// <summary>
    /// Ends the drag but keeps the selection, so a following press on a neighbour can complete a
    /// swap.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (dragging)
        {
            dragging = false;
        }
    }

    /// <summary>
    /// Empty handlers that complete the drag interfaces; the drag logic is in OnDrag.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Acts only while a press has started a drag. It uses the tolerance variant of gridCell with
    /// activeCell, so small wobbles stay on the selected tile and diagonal drags resolve to one
    /// neighbour. Reaching another cell starts a swap, and leaving the board cancels the selection.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (!gameDelegate.isMatchInputActive())
        {
            unselectCell();
            dragging = false;
            return;
        }

        if (gameDelegate.useTileSwapInput())
        {
            if (!dragging)
            {
                return;
            }
            bool onGrid = gridCell(eventData.position, out dragCell, activeCell);
            if (onGrid)
            {
                if (dragCell != activeCell)
                {
                    StartCoroutine(swapCells(activeCell, dragCell));
                }
            }
            else
            {
                unselectCell();
                dragging = false;
            }
        }
    }

    public void cancelSelection()
    {
        unselectCell();
        dragging = false;
    }


    /// <summary>
    /// Vector2Int converts implicitly to Vector2, so the public helpers that take Vector2Int check
    /// bounds through this overload.
    /// </summary>
    public bool indexInRange(Vector2 cell)
    {
        if (cell.x < 0 || cell.x >= cols || cell.y < 0 || cell.y >= rows)
        {
            return false;
        }
        return true;
    }

    private bool indexInRange(int col, int row)
    {
        if (col < 0 || col >= cols || row < 0 || row >= rows)
        {
            return false;
        }
        return true;
    }

    public GridState getState(Vector2Int cell)
    {
        if (!indexInRange(cell))
        {
            return GridState.OutsideGrid;
        }

        return states[cell.x, cell.y];
    }

    public MatchTile getTile(Vector2Int cell)
    {
        if (!indexInRange(cell))
        {
            return null;
        }

        return tiles[cell.x, cell.y];
    }

    public MatchTile getTile(int col, int row)
    {
        if (!indexInRange(col, row))
        {
            return null;
        }

        return tiles[col, row];
    }

    public void shakeTile(Vector2Int cell)
    {
        if (!indexInRange(cell))
        {
            return;
        }

        MatchTile tile = tiles[cell.x, cell.y];
        if (tile == null)
        {
            return;
        }

        tile.shake();
    }

    /// <summary>
    /// PowerupType None gives Short, the listed rocket types and DoubleBomb give Long, and every
    /// other type gives Medium.
    /// </summary>
    public RefillLength getRefillForPowerup(MatchShapeModel.PowerupType powerupType)
    {
        switch (powerupType)
        {
            case MatchShapeModel.PowerupType.None:
                return RefillLength.Short;
            case MatchShapeModel.PowerupType.RocketX:
            case MatchShapeModel.PowerupType.RocketDouble:
            case MatchShapeModel.PowerupType.RocketTriple:
            case MatchShapeModel.PowerupType.DoubleBomb:
                return RefillLength.Long;
            default:
                return RefillLength.Medium;
        }
    }

    /// <summary>
    /// Only ever pushes the ready time later. For example, a Medium hit at time 20 stamps 20.25,
    /// but an earlier Long hit that stamped 20.5 keeps the cell waiting until 20.5.
    /// </summary>
    private void updateRefillTimer(Vector2Int cell, RefillLength refill)
    {
        float dt = refill == RefillLength.Medium ? refillDelayMedium :
            (refill == RefillLength.Long ? refillDelayLong : refillDelayShort);
        float maxStampTime = Time.timeSinceLevelLoad + dt;

        tileRefillTimer[cell.x, cell.y] = Mathf.Max(maxStampTime, tileRefillTimer[cell.x, cell.y]);
    }

    /// <summary>
    /// Overwrite the refill delay on the tile postion - used when a bombed tile regenerates
    /// so it can be possibly damaged a second time after regeneration
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="refillTime"></param>
    public void setRefillTimer(Vector2Int cell, float refillTime)
    {
        tileRefillTimer[cell.x, cell.y] = refillTime;
    }

    /// <summary>
    /// Same delay choice as updateRefillTimer, but the absolute time is returned instead of stored.
    /// </summary>
    public float getRefillTime(RefillLength refill)
    {
        float dt = refill == RefillLength.Medium ? refillDelayMedium :
            (refill == RefillLength.Long ? refillDelayLong : refillDelayShort);

        return Time.timeSinceLevelLoad + dt;
    }

    /// <summary>
    /// Returns true for any cell on the board, including an empty one.
    /// </summary>
    public bool beginCellSpinning(Vector2Int cell)
    {
        if (!indexInRange(cell))
        {
            return false;
        }

        MatchTile tile = tiles[cell.x, cell.y];
        if (tile != null)
        {
            tile.beginSpinAnimation();
        }

        return true;
    }

    /// <summary>
    /// Hit the tile at the given poisition with a powerup and possibly spawn another powerup
    /// </summary>
    /// <param name="cell"></param>
    /// <returns></returns>
    public bool triggerCell(Vector2Int cell, 
        RefillLength refill = RefillLength.Short,
        bool applySplashDamage = false,
        bool isPowerupDamage = false)
    {
        if (!indexInRange(cell))
        {
            return false;
        }

        MatchTile tile = tiles[cell.x, cell.y];
        bool overlayHit = false;

        if (tile != null)
        {
            // clearCell hits the overlay itself whenever it returns true here
            overlayHit = clearCell(cell, refill, applySplashDamage, isPowerupDamage);

            // decide if we should spawn another powerup - could cascade
            if (!tile.powerupDefused && tile.model.powerup != MatchShapeModel.PowerupType.None)
            {
                GameObject powerupObject = MatchTileSpawner.instance.spawnPowerup(tile.model.powerup);
                if (powerupObject != null)
                {
                    MatchPowerup p = powerupObject.GetComponentInChildren<MatchPowerup>();

                    Vector3 pos = worldPosition(cell.x, cell.y);
                    p.spawn(this, scoreDelegate, pos, cell, 
                        tile.model.type, tile.model.powerup, tile);
                }
            }
        }

        MatchGridOverlay over = overlays[cell.x, cell.y];
        if (!overlayHit && over != null && over.applyDamage(1, isPowerupDamage))
        {
            over.collect();
            overlays[cell.x, cell.y] = null;
        }

        return true;
    }

    /// <summary>
    /// A defused tile spawns no powerup when triggerCell later hits it.
    /// </summary>
    public void defuseCell(Vector2Int cell)
    {
        if (!indexInRange(cell))
        {
            return;
        }

        MatchTile tile = tiles[cell.x, cell.y];
        if (tile != null)
        {
            tile.powerupDefused = true;
        }
    }

    /// <summary>
    /// Remove a tile from the given position - should only be from a powerup, which will trigger another
    /// powerup if the tile is also a powerup
    /// </summary>
    /// <param name="cell"></param>
    public bool removeCellViaMerge(MatchTile tile, Vector2Int cell, RefillLength refill = RefillLength.Short)
    {
        if (!indexInRange(cell))
        {
            return false;
        }

        MatchGridOverlay over = overlays[cell.x, cell.y];
        if (over != null && over.applyDamage(1, true))
        {
            over.collect();
            overlays[cell.x, cell.y] = null;
        }

        // if the target tile doesn't match the current tile at the position
        // we're removing, it means the tile at this position is no longer
        // adjacent to the tile that's triggering the clear, so skip
        // removing it so we don't remove longer-lived environment tiles
        // that weren't associated with this powerup
        MatchTile atPos = tiles[cell.x, cell.y];
        if (tile != null && tile != atPos)
        {
            return false;
        }
        return removeCell(cell, refill, true);
    }

    /// <summary>
    /// Remove a tile from the given position - should only be from a powerup, which will trigger another
    /// powerup if the tile is also a powerup
    /// </summary>
    /// <param name="cell"></param>
    public bool removeCell(Vector2Int cell, RefillLength refill = RefillLength.Short, bool isMerge = false)
    {
        if (!indexInRange(cell))
        {
            return false;
        }

        // reset refill timer on any possible hit
        updateRefillTimer(cell, refill);

        MatchTile tile = tiles[cell.x, cell.y];

        if (tile == null)
        {
            return true;
        }

        trackTileRemoved(tile);
        tile.remove(isMerge);
        tiles[cell.x, cell.y] = null;
        states[cell.x, cell.y] = GridState.OpenCanFill;
        refillTiles++;

        return true;
    }

    /// <summary>
    /// Clear the tile at the given cell like a pop
    /// </summary>
    /// <param name="cell"></param>
    /// <returns></returns>
    public bool clearCell(Vector2Int cell, 
        RefillLength refill = RefillLength.Short,
        bool applySplashDamage = false,
        bool isPowerupDamage = false,
        bool isCreepClear = false)
    {
        if (!indexInRange(cell))
        {
            return false;
        }

        // reset refill timer on any possible hit
        updateRefillTimer(cell, refill);

        MatchTile tile = tiles[cell.x, cell.y];

        if (tile == null)
        {
            return true;
        }

        if (tile.model.type == MatchShapeModel.Type.BlockNoBreak)
        {
            return false;
        }

        // only clear if the tile has reached the bottom (or bottom of any
        // overlays for immediate pops like the forest seed)
        if (tile.model.popAtBottom && !isBottom(cell))
        {
            return false;
        }

        bool clearTile = false;

        if (!isCreepClear)
        {
            MatchGridOverlay over = overlays[cell.x, cell.y];
            if (over != null)
            {
                if (over.applyDamage(1, isPowerupDamage))
                {
                    over.collect();
                    overlays[cell.x, cell.y] = null;    // shouldn't be more than 1 per cell
                }
            }

            if (tile.model.canDamage)
            {
                damageCell(cell.x, cell.y, refill, isPowerupDamage);
            }
            else
            {
                clearTile = true;
                tile.collect();
            }
        }
        else
        {
            tile.remove(true);
            clearTile = true;
        }

        if (clearTile)
        {
            trackTileRemoved(tile);
            tiles[cell.x, cell.y] = null;
            states[cell.x, cell.y] = GridState.OpenCanFill;
            refillTiles++;
        }

        // Splash reaches the four orthogonal neighbours, and damageCell ignores any that are off
        // the board, empty or undamageable.
        if (applySplashDamage)
        {
            damageCell(cell.x - 1, cell.y, refill, false);
            damageCell(cell.x + 1, cell.y, refill, false);
            damageCell(cell.x, cell.y - 1, refill, false);
            damageCell(cell.x, cell.y + 1, refill, false);
        }

        return true;
    }


    /// <summary>
    /// A tile destroyed by the hit is collected and its cell reopens with a fresh refill stamp. A
    /// surviving tile with swapOnDamage is replaced in place, unless its model accepts only powerup
    /// damage and this hit is not one.
    /// </summary>
    private void damageCell(int col, int row, RefillLength refill, bool isPowerupDamage = false)
    {
        if (!indexInRange(col, row))
        {
            return;
        }

        MatchTile tile = tiles[col, row];
        if (tile == null || !(tile.model).canDamage)
        {
            return;
        }

        // do visual transition for damages and swaps, destroy on collection
        if (tile.applyDamage(1, isPowerupDamage))
        {
            trackTileRemoved(tile);
            tile.collect();
            tiles[col, row] = null;
            states[col, row] = GridState.OpenCanFill;
            updateRefillTimer(new Vector2Int(col, row), refill);
            refillTiles++;
        }
        else if (tile.model.swapOnDamage != null && (!tile.model.powerupDamageOnly || isPowerupDamage))
        {
            MatchTile tileNew = (MatchTileSpawner.instance.spawnShape(tile.model.swapOnDamage));
            tileNew.scaleToSize(cellSize);

            // swap out each tile, need to keep dictionaries or game state
            tiles[col, row] = tileNew;

            // attach one in place of the other
            Vector3 pos = tile.mTransform.position;
            // The replacement takes the old tile's position and grid cell, and the cell state is
            // not changed, so it stays Filled or Solid.
            tileNew.addToGrid(this, mTransform, pos, pos, tile.gridPos);

            // Keeps activeTiles pointing at the live tile, so isGridStable still waits for the
            // replacement to settle.
            if (activeTiles.Contains(tile))
            {
                activeTiles.Remove(tile);
                activeTiles.Add(tileNew);
            }

            tile.remove(false);
        }
    }

    /// <summary>
    /// The tile animates toward toCell's position as it leaves, and its own cell reopens. toCell
    /// only supplies a position and is not bounds-checked. Splash works as in clearCell.
    /// </summary>
    public void collapseCells(Vector2Int cell, Vector2Int toCell, 
        RefillLength refill = RefillLength.Medium, bool applySplashDamage = false)
    {
        if (!indexInRange(cell))
        {
            return;
        }

        updateRefillTimer(cell, refill);

        MatchTile tile = tiles[cell.x, cell.y];

        if (tile == null)
        {
            return;
        }

        Vector3 pos = worldPosition(toCell.x, toCell.y);

        trackTileRemoved(tile);

        tile.collapse(pos, true);
        tiles[cell.x, cell.y] = null;
        states[cell.x, cell.y] = GridState.OpenCanFill;
        refillTiles++;
        if (applySplashDamage)
        {
            damageCell(cell.x - 1, cell.y, refill, false);
            damageCell(cell.x + 1, cell.y, refill, false);
            damageCell(cell.x, cell.y - 1, refill, false);
            damageCell(cell.x, cell.y + 1, refill, false);
        }
    }

    /// <summary>
    /// Free up any expiring decals on previously marked cells, before leaving the stage
    /// </summary>
    /// <param name="cell"></param>
    public void clearCellForPowerup(Vector2Int cell)
    {
        if (!indexInRange(cell))
        {
            return;
        }

        MatchTile tile = tiles[cell.x, cell.y];
        if (tile != null)
        {
            tile.overrideDecal(null);
        }
    }

    /// <summary>
    /// Decorate a cell with a powerup decal pip as a visual hit indicator that clears after 
    /// a while
    /// </summary>
    /// <param name="tile"></param>
    /// <param name="type"></param>
    public void markCellForPowerup(MatchTile tile, MatchShapeModel.PowerupType type)
    {
        if (type != MatchShapeModel.PowerupType.None)
        {
            MatchShapeModel decal = MatchTileSpawner.instance.getPowerupModel(type);
            if (decal != null)
            {
                tile.overrideDecal(decal.decalSprite);
                return;
            }
        }

        tile.overrideDecal(null);
    }

    /// <summary>
    /// Start tracking creeper spawns each time a shape is matched, clearing a
    /// creeper off the board
    /// </summary>
    public void startTrackingCreeps()
    {
        creepsHitThisTurn = 0;
    }

    /// <summary>
    /// Each tile-removal path in this class calls this. Removing a tile that is not in creeperTiles
    /// leaves the list unchanged.
    /// </summary>
    public void trackTileRemoved(MatchTile tile)
    {
        if (tile.model.willCreep)
        {
            creepsHitThisTurn++;
            creeperTiles.Remove(tile);
        }
    }

    /// <summary>
    /// Update the creepers by stepping all creepers in a consistent direction
    /// </summary>
    public bool updateCreepers()
    {
        int count = creeperTiles.Count;

        // there were some creepers that were hit, we saw a creeper
        // spawed and spreaded in a turn, or there are no creepers
        if (creepsHitThisTurn > 0 || count <= 0)
        {
            return false;
        }

        // use the first creeper, and try to move in all directions, if
        // it doesn't fit, try the next one
        creepDirIndex = (creepDirIndex + 1) % creepDirs.Count;
        // Taking the modulus of the current count keeps the index valid even if creepers were
        // removed since the last call.
        creepTileIndex = (creepTileIndex + 1) % count;
        for (int i = 0; i < count; i++)
        {
            int creepInd = (creepTileIndex + i) % count;
            if (tryToCreep(creepInd))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A creeper may spread into an empty cell that is neither passthru nor Solid, or onto a tile
    /// whose canCreeperEat allows it.
    /// </summary>
    private bool canCreepInto(Vector2Int cell)
    {
        if (!indexInRange(cell.x, cell.y))
        {
            return false;
        }

        GridState state = states[cell.x, cell.y];
        if (state == GridState.OpenPassthru || state == GridState.Solid ||
            state == GridState.OutsideGrid)
        {
            return false;
        }

        MatchTile tile = tiles[cell.x, cell.y];
        if (tile == null)
        {
            return true;
        }
        else if (!tile.canCreeperEat())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Directions are tried starting at creepDirIndex. On success, the target is cleared as a creep
    /// clear, which removes its tile and reopens the cell. A new creeper tile is then spawned there
    /// without falling, and spawnTile adds it to creeperTiles.
    /// </summary>
    private bool tryToCreep(int which)
    {
        MatchTile tile = creeperTiles[which];
        int dirCount = creepDirs.Count;
        for (int i = 0; i < dirCount; i++)
        {
            int dirIndex = (creepDirIndex + i) % dirCount;
            Vector2Int target = tile.gridPos + creepDirs[dirIndex];
            if (canCreepInto(target))
            {
                tile.creepTo(creepDirs[dirIndex]);

                clearCell(target, RefillLength.Short, false, false, true);
                spawnTile(target.x, target.y, tile.model, true);
                return true;
            }
        }

        return false;
    }

    public int countAllCreepers(int currentOrMax)
    {
        return creeperTiles.Count;
    }

    /// <summary>
    /// Calls setSpawnComplete on every tile whose model spawns on damage.
    /// </summary>
    public void deactivateTileSpawers()
    {
        for (int col = 0; col < cols; col++)
        {
            for (int row = 0; row < rows; row++)
            {
                MatchTile tile = tiles[col, row];
                if (tile != null && tile.model.spawnOnDamage != null)
                {
                    tile.setSpawnComplete();
                }
            }
        }
    }

    /// <summary>
    /// Counts any tile carrying a powerup, whatever state the tile is in.
    /// </summary>
    public bool hasPowerupTiles()
    {
        for (int col = 0; col < cols; col++)
        {
            for (int row = 0; row < rows; row++)
            {
                MatchTile tile = tiles[col, row];
                if (tile != null && tile.model.powerup != MatchShapeModel.PowerupType.None)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first Ready tile carrying a powerup, scanning column by column from the
    /// bottom-left, or null if there is none.
    /// </summary>
    public MatchTile findPowerupTile(bool marked = false)
    {
        for (int col = 0; col < cols; col++)
        {
            for (int row = 0; row < rows; row++)
            {
                MatchTile tile = tiles[col, row];
                if (tile != null && tile.state == MatchTile.State.Ready && 
                    tile.model.powerup != MatchShapeModel.PowerupType.None)
                {
                    return tile;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Requires pos to be OpenCanFill, otherwise it logs and returns null. Rockets, bombs and
    /// spinners fire a flavour event and a sound; other types are silent.
    /// </summary>
    public MatchTile spawnPowerupTile(Vector2Int pos, MatchShapeModel.Type type, MatchShapeModel.PowerupType powerupType)
    {
        if (states[pos.x, pos.y] != GridState.OpenCanFill)
        {
            Debug.LogFormat("Wrong cell state {0} at {1}", states[pos.x, pos.y], pos);
            return null;
        }
        MatchTile tile = MatchTileSpawner.instance.spawnShape((int)type, powerupType);
        switch (powerupType)
        {
            case MatchShapeModel.PowerupType.RocketX:
            case MatchShapeModel.PowerupType.RocketY:
                MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.PowerupCreatedRocket);
                audioModel.Play(audioModel.powerupCreateRocket);
                break;
            case MatchShapeModel.PowerupType.Bomb:
                MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.PowerupCreatedBomb);
                audioModel.Play(audioModel.powerupCreateBomb);
                break;
            case MatchShapeModel.PowerupType.Spinner:
                MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.PowerupCreatedSpin);
                audioModel.Play(audioModel.powerupCreateSpin);
                break;
        }

        // find the lowest open cell below the spawn position by going
        // down the column through passthru cells
        Vector2Int c2 = pos;
        int col = pos.x;
        for (int row = pos.y; row >= 0; row--)
        {
            if (states[col, row] == GridState.OpenCanFill)
            {
                c2.y = row;
            }
            else if (states[col, row] != GridState.OpenPassthru)
            {
                break;
            }
        }

        states[c2.x, c2.y] = GridState.Filled;
        tiles[c2.x, c2.y] = tile;
        refillTiles--;
        Vector3 pos2 = worldPosition(pos.x, pos.y);
        Vector3 posStart = worldPosition(c2.x, c2.y);

        tile.scaleToSize(cellSize);
        tile.addToGrid(this, mTransform, pos2, posStart, c2);
        tile.setFallDelay(getTileFallDelay(0));

        // Tracked as active so the board is not stable until it lands.
        activeTiles.Add(tile);

        return tile;
    }

    public void setCascadeActive(bool active = true)
    {
        useCascadeTiming = active;
    }

    public void tileLanded(MatchTile tile)
    {
        audioModel.PlayButNotTooMuch(audioModel.tileLanded);
    }

    /// <summary>
    /// Plays a crack sound only for models that break in one hit; powerup-only models use a
    /// different sound.
    /// </summary>
    public void tileDamaged(MatchTile tile)
    {
        if (tile.model.hitsToBreak == 1)
        {
            if (tile.model.powerupDamageOnly)
            {
                audioModel.PlayButNotTooMuch(audioModel.objectivePowerupDamageHit);
            }
            else
            {
                audioModel.PlayButNotTooMuch(audioModel.objectiveIceCrack);
            }
        }
    }

    /// <summary>
    /// Gravity logic - go column by column and bubble air from the bottom of the pile to the
    /// top, then after gravity is settled and there are tiles that are not attached to the
    /// top of the grid - spawn new tiles that fall in, then go column by column from the
    /// top row to the bottom & fill in from the bottom to the top
    /// </summary>
    public void refill()
    {
        float tsl = Time.timeSinceLevelLoad;

        // apply gravity column by column on existing tiles
        for (int col = 0; col < cols; col++)
        {
            colSpawns[col] = 0;
            colRefills[col] = 0;
            // lowerOpenPos is the lowest row a falling tile may land on. It moves above each
            // Filled tile and skips passthru cells.
            int lowerOpenPos = 0;
            for (int row = 0; row < rows; row++)
            {
                MatchTile tile = tiles[col, row];
                // An open cell still waiting on its refill timer acts as a floor: colSpawns
                // resets, and lowerOpenPos moves above it, so tiles above stay put until it is
                // ready.
                if (states[col,row] == GridState.OpenCanFill)
                {
                    // count how many spaces need to be filled - we'll track
                    // vertical pop off the screen again for spawns
                    colRefills[col]++;
                    // if it's clear for the refill timer to reach, stamp it as
                    // available for a spawn
                    if (tsl >= tileRefillTimer[col,row])
                    {
                        colSpawns[col]++;
                    }
                    else
                    {
                        colSpawns[col] = 0;
                        lowerOpenPos = row;

                        // skip rows until we find an open cell or the end of the grid
                        do
                        {
                            lowerOpenPos++;
                            if (lowerOpenPos >= rows)
                            {
                                break;
                            }
                        }
                        while (states[col, lowerOpenPos] == GridState.OpenPassthru);
                    }
                }
                else if (states[col, row] != GridState.OpenPassthru)
                {
                    // A Solid cell or a tile that cannot fall also acts as a floor. The open cells
                    // below it drop out of both counts, since nothing can fall past it.
                    if (states[col, row] == GridState.Solid || (tile != null && !tile.canFall()))
                    {
                        // no more spawning on this column, it's got a solid
                        // entry right above its lowest open point
                        colRefills[col] = 0;
                        colSpawns[col] = 0;

                        lowerOpenPos = row;
                        // skip rows until we find an open cell or the end of the grid
                        do
                        {
                            lowerOpenPos++;
                            if (lowerOpenPos >= rows)
                            {
                                break;
                            }
                        }
                        while (states[col, lowerOpenPos] == GridState.OpenPassthru);
                    }
                    else if (states[col, row] == GridState.Filled)
                    {
                        // fill from the bottom up
                        if (lowerOpenPos < row)
                        {
                            // swap the states where fill is lower
                            states[col, lowerOpenPos] = states[col, row];
                            tiles[col, lowerOpenPos] = tile;
                            states[col, row] = GridState.OpenCanFill;
                            tiles[col, row] = null;
                            Vector3 newPos = worldPosition(col, lowerOpenPos);
                            tile.fallTo(newPos, new Vector2Int(col, lowerOpenPos));
                            activeTiles.Add(tile);
                        }

                        // skip rows until we find an open cell or the end of the grid
                        do
                        {
                            lowerOpenPos++;
                        }
                        while (lowerOpenPos < rows && states[col, lowerOpenPos] == GridState.OpenPassthru);
                    }
                }
            }
        }

        // spawn tiles where there are remaining refills at the top of the column, based
        // on the refills-per-column counter without refill yet
        int refillsAtStart = refillTiles;
        int colRefillTotal = 0;
        for (int col = 0; col < cols; col++)
        {
            int topFilledY = 0;
            colRefillTotal += colRefills[col];
            float maxY = float.MinValue;
            for (int row = 0; row < rows; row++)
            {
                MatchTile tile = tiles[col, row];
                if (tile != null)
                {
                    maxY = Mathf.Max(maxY, tile.getPosition().y);
                }
            }

            // Spawn positions start at the row above the highest tile's current y, or at rows if
            // that is higher, so new tiles begin above both the board and any tile still falling.
            Vector3 wp = worldPosition(col, 0);
            wp.y = maxY;
            Vector2Int spawnCell = gridCellUnbounded(wp);
            spawnCell.y = Mathf.Max(spawnCell.y + 1, rows);
            for (int i = colSpawns[col]; i > 0; i--)
            {
                // find a cell that's open and ripe to spawn on
                bool foundOpenCell = false;
                // Scanning down from the top, through open-and-ready and passthru cells, leaves
                // topFilledY at the lowest ready cell in the top run, so spawns fill that run
                // bottom-up. With 4 rows and rows 2 and 3 open, the first spawn goes to row 2 and
                // the next to row 3.
                for (int row = rows - 1; row >= 0; row--)
                {
                    if (states[col, row] == GridState.OpenCanFill && tsl >= tileRefillTimer[col,row])
                    {
                        topFilledY = row;
                        foundOpenCell = true;
                    }
                    else if (states[col, row] != GridState.OpenPassthru)
                    {
                        break;
                    }
                }

                // if we saw an open cell in there, pick a random tile color
                if (foundOpenCell)
                {
                    // pick color not to the left or below, unless left or below is open passthru
                    int spawnIndex = topFilledY++;
                    MatchTile tile = MatchTileSpawner.spawnRandom(col, -1, -1);
                    states[col, spawnIndex] = GridState.Filled;
                    tiles[col, spawnIndex] = tile;
                    refillTiles--;

                    Vector3 oldPos = worldPosition(col, spawnCell.y);
                    Vector3 newPos = worldPosition(col, spawnIndex);
                    tile.scaleToSize(cellSize);
                    tile.addToGrid(this, mTransform, oldPos, newPos, new Vector2Int(col, spawnIndex));
                    // The delay grows with how far above the board the spawn starts, and each
                    // later spawn in the column starts one row higher.
                    tile.setFallDelay(getTileFallDelay(spawnCell.y - rows));
                    activeTiles.Add(tile);

                    spawnCell.y++;
                }
            }
        }

        // If the first pass's total of open cells differs from refillTiles as it stood before
        // spawning, refillTiles is set to that total. Cells below a Solid cell or a tile that
        // cannot fall are not in that total.
        if (colRefillTotal != refillsAtStart)
        {
            refillTiles = colRefillTotal;
        }
    }

    /// <summary>
    /// True only when no actors, moving tiles, pending refills or registered powerups remain.
    /// updateHints waits for it before counting idle time.
    /// </summary>
    public bool isGridStable()
    {
        return (gridActors.Count <= 0 && activeTiles.Count <= 0 && refillTiles <= 0 && gridPowerups.Count <= 0);
    }

    public void registerPowerup(MatchPowerup pup)
    {
        gridPowerups.Add(pup);
    }

    public void deregisterPowerup(MatchPowerup pup)
    {
        gridPowerups.Remove(pup);
    }

    public void registerActor(MatchGridActor act)
    {
        gridActors.Add(act);
    }

    /// <summary>
    /// Both lists are walked backwards so RemoveAt does not skip entries. On-grid actors update
    /// only while the delegate allows board updates; off-grid actors update every frame until they
    /// finish.
    /// </summary>
    private void updateActors()
    {
        if (gameDelegate.shouldBoardUpdate())
        {
            for (int i = gridActors.Count - 1; i >= 0; i--)
            {
                if (gridActors[i].updateOnGrid() == false)
                {
                    gridActors[i].deactivate(true);
                    offGridActors.Add(gridActors[i]);
                    gridActors.RemoveAt(i);
                }
            }
        }


        for (int i = offGridActors.Count - 1; i >= 0; i--)
        {
            if (offGridActors[i].updateOffGrid() == false)
            {
                offGridActors[i].deactivate(false);
                offGridActors.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Scans the cells below. Any open or Filled cell, or a Solid cell holding a tile that can be
    /// damaged, moved or merged, means it is not the bottom. Passthru, BlockStartingFill and inert
    /// Solid cells are skipped. Row 0 is always the bottom.
    /// </summary>
    private bool isBottom(Vector2Int cell)
    {
        int col = cell.x;
        for (int row = cell.y - 1; row >= 0; row--)
        {
            GridState state = states[col, row];
            switch (state)
            {
                case MatchGameGrid.GridState.OpenCanFill:
                case MatchGameGrid.GridState.Filled:
                    return false;
                case MatchGameGrid.GridState.Solid:
                    MatchTile tile = tiles[col, row];
                    if (tile != null)
                    {
                        if (tile.model.canDamage ||
                            tile.model.canMove ||
                            tile.model.canMerge)
                        {
                            return false;
                        }
                    }
                    break;
            }
        }
        return true;
    }

    /// <summary>
    /// Drops each tile once it reports ready. A popAtBottom tile that has settled on the bottom is
    /// cleared right away.
    /// </summary>
    private void updateActiveTiles()
    {
        for (int i = activeTiles.Count - 1; i >= 0; i--)
        {
            MatchTile tile = activeTiles[i];
            if (tile.isReady())
            {
                activeTiles.RemoveAt(i);
                if (tile.model.popAtBottom && isBottom(tile.gridPos))
                {
                    clearCell(tile.gridPos, RefillLength.Short, false, false, false);
                }
            }
        }
    }

    /// <summary>
    /// A negative coordinate in either cell skips that hint.
    /// </summary>
    public void showHintTiles(Vector2Int tileA, Vector2Int tileB)
    {
        if (tileA.x >= 0 && tileA.y >= 0)
        {
            spawnHint(worldPosition(tileA.x, tileA.y));
        }
        if (tileB.x >= 0 && tileB.y >= 0)
        {
            spawnHint(worldPosition(tileB.x, tileB.y));
        }
    }

    /// <summary>
    /// Parented without keeping world position, then moved to the cell's world position.
    /// SetAsLastSibling draws it above the background cells.
    /// </summary>
    private void spawnHint(Vector3 pos)
    {
        hintShownTime = 0.0f;
        GameObject go = MatchTileSpawner.instance.spawnTileHint();
        Transform trans = go.transform;
        trans.SetParent(hintTransform, false);
        trans.SetAsLastSibling();
        trans.position = pos;
        MatchHintView hint = go.GetComponent<MatchHintView>();
        hint.show();
        activeHints.Add(hint);
    }

    /// <summary>
    /// Also restarts the idle timer, so hints wait a full hintShowDelay again after any clear.
    /// </summary>
    public void clearHints()
    {
        lastInputTime = 0.0f;
        int count = activeHints.Count;
        if (count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                activeHints[i].hide();
            }
            activeHints.Clear();
        }
    }

    /// <summary>
    /// The idle timer grows only while no hints are shown and the board is stable. For example,
    /// with a delay of 1.0 and 0.3 s frames, it reads 0.3, 0.6, 0.9, then 1.2, and the delegate is
    /// asked once. The timer then stays past the delay until clearHints resets it. Shown hints are
    /// hidden after hintShowDuration.
    /// </summary>
    private void updateHints()
    {
        int count = activeHints.Count;
        if (lastInputTime < hintShowDelay && count <= 0 && isGridStable())
        {
            lastInputTime += Time.deltaTime;
            if (lastInputTime > hintShowDelay)
            {
                gameDelegate.showHintTiles();
            }
        }
        else if (count > 0)
        {
            hintShownTime += Time.deltaTime;
            if (hintShownTime >= hintShowDuration)
            {
                clearHints();
            }
        }
    }

    private void Update()
    {
        // Actors need the delegate from setupGrid; tile settling and hints run every frame.
        if (gameDelegate != null)
        {
            updateActors();
        }
        updateActiveTiles();

        updateHints();
    }
}
