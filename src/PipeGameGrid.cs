/*
 * Keeps a row-major grid of slots for pipe shapes and maps between slot indices, grid positions (x
 * is the column, y is the row) and transform positions. setupGrid sizes the board at 100 units per
 * cell, reopens every slot through reset, takes the first child as the origin cell and scales the
 * board to fit fillSpace. The position queries depend on that first child and on the cell sizes
 * computed there. Placement checks read slot state, and the highlight and exit warning marker are
 * moved onto cells with getLocalPos.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class PipeGridSlot
{
    public PipeGameGrid.GridState state;
    public PipeShape shape;
    public int row;
    public int col;

    /// <summary>
    /// Takes a shape only when the slot is not already Filled, so placing onto a filled slot keeps
    /// the first shape; a Blocked slot becomes Filled.
    /// </summary>
    public void setShape(PipeShape shapeToSet)
    {
        if (state != PipeGameGrid.GridState.Filled)
        {
            state = PipeGameGrid.GridState.Filled;
            shape = shapeToSet;
        }
    }

    /// <summary>
    /// Always leaves the slot Open and empty. deactivate also hides the removed shape's object,
    /// which reset and clearSlot request and removeShape does not.
    /// </summary>
    public void setOpen(bool deactivate = false)
    {
        if (state != PipeGameGrid.GridState.Open)
        {
            state = PipeGameGrid.GridState.Open;
        }

        if (shape != null)
        {
            if (deactivate == true)
            {
                shape.gameObject.Deactivate();
            }

            shape = null;
        }
    }

    public bool isOpen()
    {
        return state == PipeGameGrid.GridState.Open;
    }

    /// <summary>
    /// True for an empty slot whatever its state, or for a shape still in BoardDynamic or
    /// DroppingToBoard.
    /// </summary>
    public bool canReplace()
    {
        if (shape == null || shape.state == PipeShape.ShapeState.BoardDynamic || shape.state == PipeShape.ShapeState.DroppingToBoard)
            return true;

        return false;
    }
}

public class PipeGameGrid : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it holds whichever grid woke last.
    /// </summary>
    public static PipeGameGrid instance;
    public RectTransform fillSpace;
    public Image imageBG;
    public Image imageHighlight;
    public Image[] imageExit;
    public GameObject exitObj;
    private Vector2 imageExitPos;

    public int rowsMax = 10;
    public int colsMax = 10;
    public int rows;
    public int cols;
    public float gapScale = 0.05f;
    public Vector2 boardFrameSizeDelta = Vector2.zero;

    public Vector2 dragSize;
    public Vector2 cellSize;
    public Vector2 cellSizePadded;
    public Vector2 cellSpacing;

    public int startSlot;
    public int endSlot;

    public PipeAudioModel audioModel;

    public enum GridState
    {
        Open,
        Filled,
        Blocked,
    }

    /// <summary>
    /// Allocated once at colsMax * rowsMax; slot index is row * cols + col, so rows * cols must fit
    /// within it.
    /// </summary>
    public PipeGridSlot[] slots;

    private Transform firstChild;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Reuses the slot objects, creating any that are missing. It records each slot's row and
    /// column and reopens it, hiding any shape. The start and end slots return to index 0.
    /// </summary>
    public void reset()
    {
        imageHighlight.gameObject.Deactivate();
        exitObj.Deactivate();

        startSlot = 0;
        endSlot = 0;

        this.transform.position = fillSpace.position;

        int index = 0;

        for (int r = 0; r < rows; ++r)
        {
            for (int c = 0; c < cols; ++c)
            {
                if (slots[index] == null)
                    slots[index] = new PipeGridSlot();

                slots[index].row = r;
                slots[index].col = c;
                slots[index].setOpen(true);
                ++index;
            }
        }
    }

    public virtual void setupGrid(int newCols, int newRows)
    {
        if (newCols != cols || newRows != rows)
        {
            cols = newCols;
            rows = newRows;
        }

        if (slots == null)
            slots = new PipeGridSlot[colsMax * rowsMax];

        // Lays the board out at 100 units per cell, for example 7 by 5 cells gives 700 by 500,
        // before computeGridSize scales it.
        GetComponent<RectTransform>().sizeDelta = new Vector2(cols * 100, rows * 100);

        reset();

        // The first child marks cell (0, 0); getGridPos, getWorldPos and getLocalPos all measure
        // from its local position.
        firstChild = this.transform.GetChild(0);
        computeGridSize();
    }

    /// <summary>
    /// Example: a height of 1000 with gapScale 0.05 leaves a gap of 50, so 10 rows give cellH 95
    /// while cellSizePadded is 100.
    /// </summary>
    public void computeGridSize()
    {
        var rt = (RectTransform)this.transform;
        var sizeHeight = rt.rect.height;
        var gapHeight = sizeHeight * gapScale;
        var cellH = (sizeHeight - gapHeight) / (float)rows;

        var sizeWidth = rt.rect.width;
        var gapWidth = sizeWidth * gapScale;
        var cellW = (sizeWidth - gapWidth) / (float)cols;

        var rtScreen = transform.screenRect(Camera.main);
        var gridScreenSize = fillSpace.screenRect(Camera.main);

        // Ratios of fillSpace's screen size to the board's. The smaller one is used so the board
        // fits both ways. It multiplies the existing scale because the ratio is measured against
        // the board's current on-screen size.
        float scaleW = gridScreenSize.width / rtScreen.width;
        float scaleH = gridScreenSize.height / rtScreen.height;

        if (scaleW < scaleH)
        {
            cellSize = Vector2.one * cellW;
            cellSizePadded = Vector2.one * (sizeWidth / (float)cols);

            this.transform.localScale *= scaleW;
        }
        else
        {
            cellSize = Vector2.one * cellH;
            cellSizePadded = Vector2.one * (sizeHeight / (float)rows);

            this.transform.localScale *= scaleH;
        }

        // Cell size in world units after scaling; the z value is dropped when it is stored in a
        // Vector2.
        dragSize = new Vector3(cellSize.x * this.transform.localScale.x, cellSize.y * this.transform.localScale.y, 1f);

        this.transform.position = fillSpace.position;
    }


    public void setColor(Color colorBG, Color colorHighlight, Color colorWarn)
    {
        imageBG.color = colorBG;
        imageHighlight.color = colorHighlight;

        foreach (var i in imageExit)
        {
            i.color = colorWarn.alpha(i.color.a);
        }
    }

    public void removeShape(PipeShape shape, Vector2 gridPos)
    {
        // Opens the slot only if it still holds this shape, and leaves the shape's object active.
        var slot = ((int)gridPos.y * cols) + (int)gridPos.x;

        if (slots[slot].shape == shape)
        {
            slots[slot].setOpen();
        }
    }

    public bool clearSlot(Vector2 gridPos)
    {
        var slot = ((int)gridPos.y * cols) + (int)gridPos.x;
        // True when the slot was Filled or Blocked before being cleared.
        bool res = !slots[slot].isOpen();

        slots[slot].setOpen(true);

        return res;
    }

    public void placeStart(PipeShape shape, int col, int row)
    {
        startSlot = (row * cols) + col;
        slots[startSlot].setShape(shape);
    }

    public void placeEnd(PipeShape shape, int col, int row)
    {
        endSlot = (row * cols) + col;
        slots[endSlot].setShape(shape);
    }

    public float placeShape(PipeShape shape, Vector2 gridPos)
    {
        var x = (int)gridPos.x;
        var slot = ((int)gridPos.y * cols) + x;
                
        slots[slot].setShape(shape);

        // A squared distance under 1 means the same cell for whole-number positions, so filling
        // the warned cell hides the warning and shows the end shape's text. The method always
        // returns 0.
        if ((gridPos - imageExitPos).sqrMagnitude < 1f)
        {
            hideExitWarning();

            if (slots[endSlot].shape != null)
                slots[endSlot].shape.showText(true);
        }

        return 0;
    }

    public Vector2 getPosForSlot(int slot)
    {
        Vector2 ret = new Vector2();
        // Inverse of the slot index: with 7 columns, slot 17 gives row 17 / 7 = 2 and column 17 -
        // 14 = 3.
        ret.y = Mathf.FloorToInt(slot / cols);
        ret.x = slot - (ret.y * cols);
        return ret;
    }

    public Vector2 getGridPos(PipeShape shape)
    {
        Vector3 sPos = shape.transform.position;
        Vector3 sPosLocal = this.transform.InverseTransformPoint(sPos);
        Vector3 posFirst = firstChild.localPosition;

        var sPosDif = sPosLocal - posFirst;

        // Inverse of getWorldPos: the local offset from the first cell is divided by cell size
        // plus spacing and rounded. y is negated because rows run downward.
        int x = Mathf.RoundToInt(sPosDif.x / (cellSize.x + cellSpacing.x));
        int y = Mathf.RoundToInt(-sPosDif.y / (cellSize.y + cellSpacing.y));


        return new Vector2(x, y);
    }

    public bool isCorner(int cell)
    {
        // The four corner indices; for 5 columns and 4 rows these are 0, 4, 15 and 19.
        if (cell == 0 || cell == cols - 1 || cell == cols * (rows - 1) || cell == (cols * rows) - 1)
            return true;

        return false;
    }

    public bool isPosOnGrid(Vector2 gridPos)
    {
        if (gridPos.x >= cols || gridPos.y >= rows || gridPos.x < 0f || gridPos.y < 0f)
            return false;

        return true;
    }

    public bool isShapeOnGrid(PipeShape shape)
    {
        Vector2 gridPos = this.getGridPos(shape);
        return isPosOnGrid(gridPos);
    }

    public bool canPlaceShape(PipeShape shape, Vector2 gridPos, bool allowReplace = false)
    {
        if (isPosOnGrid(gridPos) == false)
        {
            return false;
        }

        var slot = ((int)gridPos.y * cols) + (int)gridPos.x;
        
        if (slots[slot].isOpen() || (allowReplace == true && slots[slot].canReplace()))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Does not look at its shape argument. It scans every slot in use and counts any empty slot,
    /// or one with a replaceable shape.
    /// </summary>
    public bool canPlaceShapeAnywhere(PipeShape shape)
    {
        int slot = 0;

        for (int r = 0; r < rows; ++r)
        {
            for (int c = 0; c < cols; ++c)
            {
                if (slots[slot].isOpen() || slots[slot].canReplace())
                {
                    return true;
                }

                ++slot;
            }
        }

        return false;
    }

    public Vector3 getWorldPos(Vector2 gridPos)
    {
        Vector3 first = firstChild.localPosition;
        // Uses cellSize plus cellSpacing as the step, and returns world space.
        Vector3 delta = (new Vector3(gridPos.x * (cellSize.x + cellSpacing.x), -gridPos.y * (cellSize.y + cellSpacing.y) ,0f));
        Vector3 dropPosLocal = first + delta;
        return this.transform.TransformPoint(dropPosLocal);
    }

    public Vector3 getLocalPos(int col, int row)
    {
        // Steps by cellSizePadded in the board's local space; the highlight and exit marker are
        // placed this way.
        Vector3 delta = new Vector3(col * cellSizePadded.x, -row * cellSizePadded.y, 0f);
        return firstChild.localPosition + delta;
    }

    public PipeShape getShapeAtPos(Vector2 gridPos)
    {
        // Off-board positions give null instead of indexing past the row.
        if (gridPos.x >= cols || gridPos.y >= rows || gridPos.x < 0 || gridPos.y < 0)
        {
            return null;
        }
        else
        {
            int slot = (int)gridPos.x + ((int)gridPos.y * cols);
            return slots[slot].shape;
        }
    }

    //******
    // TOOLS
    //******
    public void showHighlight(PipeShape shape)
    {
        Vector3 gridPos = this.getGridPos(shape);

        if (isPosOnGrid(gridPos) == false)
        {
            hideHighlight();
            return;
        }

        imageHighlight.gameObject.Activate();
        imageHighlight.transform.localPosition = getLocalPos((int)gridPos.x, (int)gridPos.y);
    }

    public void hideHighlight()
    {
        imageHighlight.gameObject.Deactivate();
    }

    public void showExitWarning(int cell)
    {
        exitObj.Activate();

        // The cell is remembered so placeShape can tell when it gets filled.
        imageExitPos = getPosForSlot(cell);
        exitObj.transform.localPosition = getLocalPos((int)imageExitPos.x, (int)imageExitPos.y);
    }

    public void hideExitWarning()
    {
        exitObj.Deactivate();
    }
}
