/*
 * Decides whether a sliding grid has any moves left. checkGameComplete asks the grid given to
 * setupGrid how many rows can move in each direction, and reports completion only when all four
 * counts are zero.
 */
using UnityEngine;

public class ThreeSquareSolver
{
    SlidingGameGrid gameGrid;
    
    public void setupGrid(SlidingGameGrid newGrid)
    {
        gameGrid = newGrid;
    }

    public bool checkGameComplete()
    {
        int numRows = 0;
        numRows = 0;
		// Returns as soon as one direction can move, so the remaining directions are not checked.
		gameGrid.computeMoveableRows(Anims.SlideDir.Right, out numRows);
		if(numRows > 0) {
			return false;
		}
		
		numRows = 0;
		gameGrid.computeMoveableRows(Anims.SlideDir.Left, out numRows);
		if(numRows > 0) {
			return false;
		}

        numRows = 0;
		gameGrid.computeMoveableRows(Anims.SlideDir.Down, out numRows);
		if(numRows > 0) {
			return false;
		}

        numRows = 0;
		gameGrid.computeMoveableRows(Anims.SlideDir.Up, out numRows);
		if(numRows > 0) {
			return false;
		}

        return true;
    }
}
