/*
 * Base solver for the match grid. It holds the grid and scoring delegate passed to setupGrid, and
 * every query or action returns an empty answer. The static ActiveStyle is shared by all solvers
 * and decides whether input swaps tiles.
 */
using System.Collections;
using UnityEngine;

public class MatchGameSolver {

    public enum Style {
        SwapStyle, FillStyle
    }

    protected MatchGameGrid grid;
    protected IMatchScoringDelegate scoreDelegate;

    /// <summary>
    /// Shared across all instances; UseTileSwapInput reads it to choose swap input over fill input.
    /// </summary>
    public static Style ActiveStyle;

    public static bool UseTileSwapInput() {
        return ActiveStyle == Style.SwapStyle;
    }

    // Debug counters
    protected int checkTileCount;
    protected int checkOtherCount;
    protected float checkTime;

    public virtual void setupGrid(IMatchScoringDelegate newDel, MatchGameGrid newGrid) {
        scoreDelegate = newDel;
        grid = newGrid;
    }

    /// <summary>
    /// Prefixes the debug counters with Unity's current frame number so reports can be told apart.
    /// </summary>
    public virtual string reportCheckCounts () {
        return string.Format("{0}- Checked {1} tiles, {2} others",
            Time.frameCount, checkTileCount, checkOtherCount);
    }

    public virtual bool checkBoardLocked() {
        return false;
    }

    /// <summary>
    /// (-1, -1) in both outputs means no hint cell.
    /// </summary>
    public virtual void getHintCells(out Vector2Int tileA, out Vector2Int tileB) {
        tileA = new Vector2Int(-1, -1);
        tileB = new Vector2Int(-1, -1);
    }

    public virtual int markClearsFromTile(Vector2Int startTile) {
        return 0;
    }

    public virtual int markClearsFromTile(Vector2Int tileA, Vector2Int tileB) {
        return 0;
    }

    public virtual int markClearsAuto() {
        return 0;
    }

    public virtual int getClearCount() {
        return 0;
    }

    /// <summary>
    /// Coroutine that ends at once because the base has nothing to clear.
    /// </summary>
    public virtual IEnumerator triggerMarkedClears() {
        yield break;
    }

}
