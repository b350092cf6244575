/*
 * Decides whether a bubble round is won: the board given to setupGrid holds no coloured bubble any
 * more (its colour list, refreshed after each successful shot, is empty).
 */
public class BubbleCubeSolver {
    private BubbleGameGrid gameGrid;

    public void setupGrid(BubbleGameGrid newGrid) {
        gameGrid = newGrid;
    }

    public bool checkGameComplete() {
        return gameGrid.validColors.Count <= 0;
    }
}
