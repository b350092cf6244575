/*
 * Answers two questions about the current board: whether play is stuck, and where a pipe path
 * starting at a position stops. setupGrid must supply a PipeGameGrid before either method runs.
 * checkGameComplete also reads the waiting shapes from PipeShapeSpawnerView.instance.
 */
using UnityEngine;

public class PipeSolver {
    private PipeGameGrid gameGrid;

    public void setupGrid (PipeGameGrid newGrid) {
        gameGrid = newGrid;
    }

    /// <summary>
    /// True only when shapes are waiting and none of them fits anywhere. With no waiting shapes it
    /// returns false.
    /// </summary>
    public bool checkGameComplete () {
        if (PipeShapeSpawnerView.instance.shapes.Count > 0) {
            foreach (PipeShape shape in PipeShapeSpawnerView.instance.shapes) {
                if (gameGrid.canPlaceShapeAnywhere(shape)) {
                    return false;
                }
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the grid index of the first cell that is empty or cannot be entered from enterDir,
    /// or -1 when the walk reaches endPos. The limit of rows * cols steps stops a closed loop of
    /// pipes from running forever.
    /// </summary>
    public int findPathExitCell (Anims.SlideDir enterDir, Vector2 leadPos, Vector2 endPos) {
        Vector2 testPos = leadPos;
        int loopLimit = gameGrid.rows * gameGrid.cols;
        int gridIndex;

        do {
            // The index is column + cols * row, with both clamped into the grid: with cols 5,
            // position (2, 3) gives 17.
            gridIndex = (int) Mathf.Clamp(testPos.x, 0, gameGrid.cols - 1) +
                        gameGrid.cols * ((int) Mathf.Clamp(testPos.y, 0, gameGrid.rows - 1));
            var testShape = gameGrid.getShapeAtPos(testPos);
            if (testShape == null) { // empty, no pipe
                return gridIndex;
            } else if (!testShape.canEnter(enterDir)) { // blocked pipe
                return gridIndex;
            } else if ((testPos - endPos).sqrMagnitude < 0.1f) {
                return -1;
            } else {
                var exitDir = testShape.getExitDirection(enterDir);
                // The next cell is entered through the side opposite this exit. Top lowers y, so
                // row 0 is the top row.
                enterDir = Anims.flip(exitDir);
                switch (exitDir) {
                    case Anims.SlideDir.Top:
                        testPos.y -= 1;
                        break;
                    case Anims.SlideDir.Bottom:
                        testPos.y += 1;
                        break;
                    case Anims.SlideDir.Left:
                        testPos.x -= 1;
                        break;
                    case Anims.SlideDir.Right:
                        testPos.x += 1;
                        break;
                }
            }
        } while (--loopLimit > 0);

        return gridIndex;
    }
}
