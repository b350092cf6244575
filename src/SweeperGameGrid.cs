/*
 * Builds and runs a minesweeper-style board as a UI component. setupGrid lays out and scales the
 * background cells, spawns one SweeperTile per cell, places 16 bombs and fills boardState with
 * neighbour counts, where 9 marks a bomb. boardState and tiles are both indexed [col, row] and
 * must stay in step with the backgroundCells index col + cols * row. Pointer handlers map screen
 * points to tiles, tell a short tap from a hold that fills placeFlagView, and treat a press that
 * hits no tile as turning flag mode on. Flood fill, bomb-neighbour reveal and the solved check all
 * read boardState, so setupGrid must run before them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using SimpleSignals;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SweeperGameGrid : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    public static SweeperGameGrid Instance;

    [FoldoutGroup("Settings")]
    public int rows = 10;

    [FoldoutGroup("Settings")]
    public int cols = 8;
    /// <summary>
    /// Holds the inspector column count captured in Awake; convertBackgroundCells scales cells
    /// against it when cols changes.
    /// </summary>
    int baseCols = 8;

    //Locals
    [HideInInspector]
    public SweeperTile[,] tiles;

    //BoardState is a 2D grid that is representing the current state of the board
    [HideInInspector]
    public int[,] boardState;

    public Sprite cellImage;
    public Color darkColor;
    public Color lightColor;

    private int bombsPlaced;
    public int BombsPlaced => this.bombsPlaced;

    public int threeBeeVeeCount;

    [FoldoutGroup("Refs")]
    public Transform background;

    [FoldoutGroup("Refs")]
    public Transform backgroundFrame;

    [FoldoutGroup("Refs")]
    public Vector2 backgroundSz;

    [FoldoutGroup("Refs")]
    public Image[] backgroundCells;

    [FoldoutGroup("Refs")]
    public RectTransform gridFitParent;

    [FoldoutGroup("Refs")]
    public GameObject tilePrefab;

    [FoldoutGroup("Refs")]
    public Transform tileParent;

    [FoldoutGroup("Refs")]
    public PlaceFlagView placeFlagView;

    [FoldoutGroup("Refs")]
    public SweeperGameController gameController;

    [FoldoutGroup("Refs")]
    public Image flagButton;

    [FoldoutGroup("Refs")]
    public Image flagButtonGlow;

    [FoldoutGroup("Settings")]
    public Vector2 cellSize;

    [FoldoutGroup("Settings")]
    public Vector2 cellSpacing;

    /// <summary>
    /// Reused scratch list for flood fills; setupGrid allocates it, and each fill clears it first.
    /// </summary>
    private List<SweeperTile> floodedTiles;
    private RectTransform mTransform;

    /// <summary>
    /// Pointer id that opened flag mode, so only that pointer's release closes it.
    /// </summary>
    private int flagButtonId;
    private float tilePressedTime;
    private SweeperTile pressedTile;
    public bool isFlagPressed { get; private set; }

    void Awake()
    {
        Instance = this;
        this.mTransform = (RectTransform)transform;
        baseCols = cols;
        isFlagPressed = false;
        // Hides the flag glow at once, with zero duration, before any input arrives.
        flagButtonGlow.CrossFadeAlpha(0, 0, true);
    }

    void Start()
    {
        // Binds the ListenTo methods here, such as OnFlagPlacedSignal, to the game controller's
        // signal manager.
        SignalManager.BindSignals(SweeperGameController.SignalManager, this);
    }

    private void FloodFillFrom(int col, int row, List<SweeperTile> floodedTiles)
    {
        // Every reached tile is added, numbered ones too, so a fill includes the border of numbers
        // around an empty area.
        var tile = tiles[col, row];
        if (floodedTiles.Contains(tile))
        {
            return;
        }
        else
        {
            floodedTiles.Add(tile);
        }

        // Only tiles with no neighbouring bombs spread the fill, which stops the recursion at the
        // numbered border.
        if (boardState[col, row] != 0)
        {
            return;
        }

        // colStart and rowStart hold the clamped row range, and colEnd and rowEnd hold the column
        // range, of the 3×3 block around the cell.
        var colStart = row - 1;
        var rowStart = row + 1;        
        var colEnd = col -1;
        var rowEnd = col + 1;

        colStart = Mathf.Clamp(colStart, 0, rows - 1 );
        rowStart = Mathf.Clamp(rowStart, 0, rows - 1);
        colEnd = Mathf.Clamp(colEnd, 0, cols - 1);
        rowEnd = Mathf.Clamp(rowEnd, 0, cols - 1);

        for (var y = colStart; y <= rowStart; y++)
        {
            for (var x = colEnd; x <= rowEnd; x++)
            {
                if(row == y && col == x)
                {
                    continue;
                }

                FloodFillFrom(x, y, floodedTiles);
            }
        }
    }

    public virtual void setupGrid()
    {
        threeBeeVeeCount = 0;
        // Order matters: convertBackgroundCells sets cols and rows and positions the cells that
        // computeGridSize, the texture pass and spawnTile then rely on.
        convertBackgroundCells(cols, rows);
        computeGridSize();
        updateBackgroundTextures();

        tiles = new SweeperTile[cols, rows];
        floodedTiles = new List<SweeperTile>(cols * rows);

        //Create the tiles and position them
        for (var row = 0; row < rows; row++)
        {
            for(var col = 0; col < cols; col++)
            {
                //Get a tile from the tile pool and position it
                var tile = spawnTile(col, row);
                tiles[col, row] = tile;
            }
        }

        //---------------
        //Create the board State
        boardState = new int[cols, rows];

        bombsPlaced = 0;
        //Place a number of bombs
        var numBombs = 16;

        for (int i = 0; i < numBombs; i++)
        {
            // Maps a random value in [0, 1) to a flat cell index. With cols 8, index 27 gives row
            // 3 and col 3.
            var index = (int)(MultiplayerModel.Random.Value() * rows * cols);
            var row = index / cols;
            var col = index - (row * cols);

            if(boardState[col, row] == 9)
            {
                // Repeats this bomb's iteration on a taken cell, so exactly numBombs distinct
                // cells end up holding 9.
                i--; //Try again -- there was a bomb there
                continue;
            }

            boardState[col, row] = 9;
            bombsPlaced++;
        }

        //Setup the numbers 
        for (var row = 0; row < rows; row++)
        {
            for (var col = 0; col < cols; col++)
            {
                // Bomb cells keep 9, and every other cell becomes its neighbour bomb count from 0
                // to 8.
                if (boardState[col, row] != 9)
                {
                    var bombCount = getBombCount(col, row);
                    boardState[col, row] = bombCount;
                    this.tiles[col, row].numberLabel.text = bombCount.ToString();
                }

                this.tiles[col, row].SetBombCount(boardState[col, row]);
            }
        }
    }

    public SweeperTile GetFirstTile()
    {
        // Stores, per cell, the 1-based number of the flood group that reached it, or 0 if none
        // did.
        var visitedTiles = new int[cols, rows];
        var floodGroups = new List<List<SweeperTile>>();

        for (var row = 0; row < rows; row++)
        {
            for (var col = 0; col < cols; col++)
            {
                if (boardState[col, row] == 0 && visitedTiles[col, row] == 0)
                {
                    var groupNum = floodGroups.Count + 1;

                    floodedTiles.Clear();
                    FloodFillFrom(col, row, floodedTiles);
                    for (var i = 0; i < floodedTiles.Count; ++i)
                    {
                        var t = floodedTiles[i];
                        visitedTiles[t.col, t.row] = groupNum;
                    }

                    // Copies the shared scratch list, because the next flood fill clears it.
                    floodGroups.Add(floodedTiles.ToList());
                }
            }
        }

        // Each empty area counts as one click, plus one for every non-bomb cell outside all areas;
        // the total is only logged here.
        var threeBV = floodGroups.Count;
        for (var row = 0; row < rows; row++)
        {
            for (var col = 0; col < cols; col++)
            {
                if (boardState[col, row] == 9) continue;

                if (visitedTiles[col, row] == 0)
                {
                    threeBV++;
                }
            }
        }
        Debug.Log("3bv: " + threeBV);

        if (floodGroups.Count > 0)
        {
            // Sorting by size ascending puts the largest empty area last.
            floodGroups.Sort((f1, f2) => { return f1.Count.CompareTo(f2.Count); });

            // Keeps only the zero cells of that area, dropping its numbered border, so the chosen
            // start tile opens the whole area.
            var bestGroup = floodGroups.Last().Where(t => t.bombCount == 0).ToList();
            var center = tiles[cols / 2, rows / 2].transform;
            // Among those cells, the one nearest the middle tile is returned.
            bestGroup.Sort((t1, t2) =>
            {
                var a = Vector3.Distance(t1.transform.position, center.position);
                var b = Vector3.Distance(t2.transform.position, center.position);
                return a.CompareTo(b);
            });

            return bestGroup.First();
        }

        // A board with no empty cell falls back to the corner tile.
        return(tiles[0, 0]);
    }

    public void Reset()
    {
        // Skips the loop before setupGrid has ever built the tiles.
        if (tiles == null)
        {
            return;
        }

        for (var row = 0; row < rows; row++)
        {
            for (var col = 0; col < cols; col++)
            {
                tiles[col, row].gameObject.Deactivate();
            }
        }
    }

    private int getBombCount(int col, int row)
    {
        var colStart = row - 1;
        var rowStart = row + 1;
        var colEnd = col - 1;
        var rowEnd = col + 1;

        colStart = Mathf.Clamp(colStart, 0, rows - 1);
        rowStart = Mathf.Clamp(rowStart, 0, rows - 1);
        colEnd = Mathf.Clamp(colEnd, 0, cols - 1);
        rowEnd = Mathf.Clamp(rowEnd, 0, cols - 1);

        int count = 0;

        // Scans up to 8 neighbours, clamped at the edges; a corner cell such as (0, 0) checks only
        // 3.
        for (var y = colStart; y <= rowStart; y++)
        {
            for (var x = colEnd; x <= rowEnd; x++)
            {
                if (row == y && col == x)
                {
                    continue;
                }

                count += this.boardState[x, y] == 9 ? 1 : 0;
            }
        }

        return count;
    }

    private SweeperTile spawnTile(int col, int row)
    {
        var newTileObj = SweeperTileSpawner.instance.SpawnTile();

        // Uses the same flat index as convertBackgroundCells, so each tile lands on its own
        // background cell.
        var index = col + (this.cols * row);
        newTileObj.transform.position = backgroundCells[index].transform.position;

        var newTile = newTileObj.GetComponent<SweeperTile>();
        newTile.col = col;
        newTile.row = row;

        return newTile;
    }

    private void updateBackgroundTextures()
    {
        for (var col = 0; col < cols; col++)
        {
            for (var row = 0; row < rows; row++)
            {
                var index = col + (this.cols * row);
                backgroundCells[index].sprite = cellImage;

                // col + row % 2 flips parity on odd rows and gives a checkerboard: (1, 0) and (0,
                // 1) are dark, and (0, 0) and (1, 1) are light.
                var parity = col;
                parity += row % 2;
                backgroundCells[index].color = parity % 2 == 1? darkColor : lightColor;
            }
        }
    }
    private void convertBackgroundCells(int colsNew, int rowsNew)
    {
        float wOrig = this.backgroundCells[0].rectTransform.rect.width;
        // Shrinks cells as columns grow. With baseCols 8 and 10 columns, the scale is 0.8 of the
        // original width.
        float scale = (baseCols) / (float)colsNew;
        float wNew = scale * wOrig;

        // Offsets the first cell by half the grid so the layout is centred on the parent. For 10
        // columns, x runs from -4.5 to +4.5 cell widths.
        Vector3 topLeft = new Vector3(wNew * (-0.5f * colsNew + 0.5f), wNew * (-0.5f * rowsNew + 0.5f), 0);

        for (int col = 0; col < colsNew; ++col)
        {
            for (int row = 0; row < rowsNew; ++row)
            {
                int index = col + colsNew * row;

                Transform t = backgroundCells[index].transform;
                t.localScale = new Vector3(scale, scale);

                t.localPosition = topLeft + new Vector3(wNew * col, wNew * row, 0);
            }
        }

        // Only the first cols × rows cells are shown, and the rest of the pool is hidden; the
        // array must hold at least that many.
        int countNew = colsNew * rowsNew;
        int length = backgroundCells.Length;
        for (int i = 0; i < countNew; i++)
        {
            backgroundCells[i].gameObject.Activate();
        }
        for (int i = countNew; i < length; i++)
        {
            backgroundCells[i].gameObject.Deactivate();
        }

        cols = colsNew;
        rows = rowsNew;
    }

    public void computeGridSize()
    {
        if (this.mTransform == null)
        {
            this.mTransform = (RectTransform)transform;
        }

        var bgRect = mTransform.rect;
        var heightPercent = 95;
        var widthPercent = 95;

        // The extra cell on each axis leaves half a cell of margin on every side.
        var cellCountX = cols + 1;
        var cellCountY = rows + 1;
        var fitRect = gridFitParent.rect;

        var gridHeight = Mathf.Clamp01(heightPercent / 100.0f) * fitRect.height;
        var gridWidth = Mathf.Clamp01(widthPercent / 100.0f) * fitRect.width;

        var maxWidth = Mathf.Clamp01(widthPercent / 100.0f) * bgRect.width;
        var maxHeight = Mathf.Clamp01(heightPercent / 100.0f) * bgRect.height;

        var cellWidth = maxWidth / cellCountX;
        var cellHeight = maxHeight / cellCountY;

        var fitWidthCell = gridWidth / cellCountX;
        var fitHeightCell = gridHeight / cellCountY;

        // Uses the smaller per-cell size that fits the fit parent, so the grid fits both its width
        // and its height.
        var widthCell = Mathf.Min(fitWidthCell, fitHeightCell);

        // For example, an 800 × 1000 fit parent with 8 × 10 cells gives about 84.4, and a larger
        // own rect gives 105.6, so the width is floored to 84.
        if(cellWidth > widthCell)
        {
            cellWidth = Mathf.Floor(widthCell);
        }
        else
        {
            cellWidth = Mathf.Min(cellWidth, cellHeight);
        }

        cellHeight = cellWidth;

        cellSize = new Vector2(cellWidth, cellHeight);

        var lineSpacing = 2.5f;
        // The 2.5 gap is added to the pitch; GetTileAt divides by this pitch to find a cell.
        cellSpacing = new Vector2(cellWidth + lineSpacing, cellHeight + lineSpacing);

        var bgRef = background.transform as RectTransform;

        // Scales the background art so its reference width spans all columns at the new pitch.
        var bgScale = (cellSpacing.x * cols) / backgroundSz.x;
        bgRef.transform.localScale = Vector3.one * bgScale;
        backgroundFrame.localScale = bgRef.transform.localScale;
    }

    private SweeperTile GetTileAt(PointerEventData eventData)
    {
        Vector2 pos;
        var bg = (RectTransform) backgroundCells[0].transform;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(bg, eventData.position, eventData.pressEventCamera, out pos);

        // Shifts the point from the first cell's centre to its corner and applies the background
        // scale, so dividing by the pitch yields a column and row.
        pos.x += bg.sizeDelta.x / 2;
        pos.y += bg.sizeDelta.y / 2;
        pos.x *= background.localScale.x;
        pos.y *= background.localScale.y;
        var x = (int)(pos.x / cellSpacing.x);
        var y = (int)(pos.y / cellSpacing.y);

        //Check bounds and return if not found but could be found in the future
        if (x >= 0 && x < cols && y >= 0 && y < rows)
        {
            //Get the tile at the position
            var tile = tiles[x, y];
            // Rejects points that fall in the gaps between tile images, not just points outside
            // the grid.
            if(!RectTransformUtility.RectangleContainsScreenPoint(tile.tileImage.rectTransform, eventData.position, eventData.pressEventCamera))
            {
                return null;
            }

            return tile;
        }

        return null;
    }

    [ListenTo(typeof(FlagPlacedSignal), SimpleSignals.ListenerType.Every)]
    public void OnFlagPlacedSignal(SweeperTile flagTile)
    {
        // Clearing the press means the following pointer-up does not also run the tile's action.
        this.pressedTile = null;
    }

    public bool TryToFloodFill(SweeperTile tile, ref Coroutine fillCoroutine)
    {
        fillCoroutine = null;
        //This is where we flood fill / reveal all the tiles 
        floodedTiles.Clear();
        FloodFillFrom(tile.col, tile.row, floodedTiles);

        // The start tile is dropped, so a numbered tile, whose fill holds only itself, returns
        // false.
        floodedTiles.Remove(tile);
        if(floodedTiles.Count == 0)
        {
            return false;
        }

        var firstTile = floodedTiles[0].transform;
        // Sorts by distance from the first neighbour reached, so later delays ripple outward from
        // it.
        floodedTiles.Sort((t1, t2) =>
        {
            var a = Vector3.Distance(t1.transform.position, firstTile.position);
            var b = Vector3.Distance(t2.transform.position, firstTile.position);
            return a.CompareTo(b);
        });

        for(int i = 0; i < floodedTiles.Count; i++)
        {
            var floodTile = floodedTiles[i];
            if (floodTile.IsRevealed)
            {
                continue;
            }

            // Staggers reveals by 0.008 s per place in the order, so the 50th tile starts after
            // 0.4 s. The ref keeps the last and longest-delayed coroutine.
            fillCoroutine = StartCoroutine(DelayReveal(i * 0.008f, floodTile));
        }

        return fillCoroutine != null;
    }

    public bool IsBoardSolved()
    {
        for (var row = 0; row < this.rows; row++)
        {
            for (var col = 0; col < this.cols; col++)
            {
                var tile = this.tiles[col, row];
                // Flags do not count; the board is solved once every non-bomb cell is revealed.
                if(boardState[col, row] != 9 && !tile.IsRevealed)
                {
                    return false;
                }
            }
        }

        return true;
    }

    public void DoBombReveal(SweeperTile tile)
    {
        var colStart = tile.row - 1;
        var rowStart = tile.row + 1;
        var colEnd = tile.col - 1;
        var rowEnd = tile.col + 1;

        colStart = Mathf.Clamp(colStart, 0, rows - 1);
        rowStart = Mathf.Clamp(rowStart, 0, rows - 1);
        colEnd = Mathf.Clamp(colEnd, 0, cols - 1);
        rowEnd = Mathf.Clamp(rowEnd, 0, cols - 1);

        for (var y = colStart; y <= rowStart; y++)
        {
            for (var x = colEnd; x <= rowEnd; x++)
            {
                if (tile.row == y && tile.col == x)
                {
                    continue;
                }

                var revealTile = this.tiles[x, y];
                // Checks the tile's own bombCount here rather than boardState, and skips cells
                // that are already open.
                if (revealTile.bombCount != 9 && !revealTile.IsRevealed)
                {
                    revealTile.Reveal(EnumRevealedBy.Bomb);
                }
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!gameController.inputActive)
        {
            return;
        }

        var tile = GetTileAt(eventData);
        if (tile != null)
        {
            this.tilePressedTime = Time.timeSinceLevelLoad;
            tile.SetPressed(true);
            this.pressedTile = tile;

            // Only tiles in the Default state start the hold-to-flag fill.
            if (pressedTile.State == EnumTileState.Default)
            {
                this.placeFlagView.BeginFilling(pressedTile);
                this.placeFlagView.transform.position = tile.transform.position;
            }
        }
        else
        {
            pressedTile = null;
            // A press that hits no tile turns flag mode on once and remembers which pointer did
            // it.
            if (this.isFlagPressed == false)
            {
                this.isFlagPressed = true;
                this.flagButtonId = eventData.pointerId;
                this.flagButton.CrossFadeAlpha(0.5f, 0, true);
                this.flagButtonGlow.CrossFadeAlpha(1, 0.1f, true);
                HapticManager.TriggerSelectionChange();

                for (int row = 0; row < rows; ++row)
                {
                    for (int col = 0; col < cols; ++col)
                    {
                        tiles[col, row].ShowFlagMode(true);
                    }
                }
            }
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!gameController.inputActive)
        {
            return;
        }

        var tile = GetTileAt(eventData);
        if (this.pressedTile != null)
        {
            // A hold longer than 0.15 s acts only if released on the same tile while the flag fill
            // is not still running; otherwise the press is cancelled.
            if ((Time.timeSinceLevelLoad - this.tilePressedTime) > 0.15)
            {
                if (this.pressedTile == tile && !this.placeFlagView.IsProgressing)
                {
                    this.pressedTile.DoAction();
                }
                else
                {
                    this.tilePressedTime = 0;
                    this.pressedTile.SetPressed(false);
                }
            }
            else
            {
                // A quick tap runs the action wherever the pointer is released.
                this.pressedTile.DoAction();
            }

            this.pressedTile = null;
            this.placeFlagView.Reset();
        }

        if (this.isFlagPressed == true)
        {
            // A different pointer lifting leaves flag mode on.
            if (eventData.pointerId == this.flagButtonId)
            {
                this.isFlagPressed = false;
                this.flagButtonId = -1;
                this.flagButton.CrossFadeAlpha(1, 0, true);
                this.flagButtonGlow.CrossFadeAlpha(0, 0, true);

                for (int row = 0; row < rows; ++row)
                {
                    for (int col = 0; col < cols; ++col)
                    {
                        tiles[col, row].ShowFlagMode(false);
                    }
                }
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!gameController.inputActive)
        {
            return;
        }

        var seconds = Time.timeSinceLevelLoad - this.tilePressedTime;
        var tile = GetTileAt(eventData);
        if (this.pressedTile != null)
        {
            if (seconds > 0.15)
            {
                // After the 0.15 s hold threshold, a pointer dragged back onto its unpressed tile
                // presses it again and restarts the hold timer.
                var shouldPress = this.pressedTile == tile;
                if (shouldPress || this.pressedTile.IsPressed == false)
                {
                    if(shouldPress == true && this.pressedTile.IsPressed == false)
                    {
                        this.pressedTile.SetPressed(true);
                        this.tilePressedTime = Time.timeSinceLevelLoad;
                    }
                }
            }
        }
    }


    private IEnumerator DelayReveal(float seconds, SweeperTile tile)
    {
        yield return new WaitForSeconds(seconds);
        // Shows the pressed look for one frame before the reveal. The reveal uses the Game kind,
        // which SweeperGameSession.ScoreTileRevealed scores at 100 points.
        tile.SetPressed(true);
        yield return null;
        tile.Reveal(EnumRevealedBy.Game);
    }
}
