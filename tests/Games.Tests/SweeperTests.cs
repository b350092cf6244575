// Sweeper, played as the player plays it: the round from `play` (opening, taps, flags, strikes, the
// summary, the next board, pause and end) and the rules it rests on.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SweeperTests : EngineTest
{
    /// <summary>
    /// Both are set by Start, once the board exists.
    /// </summary>
    SweeperGameController controller;
    SweeperGameGrid grid;

    /// <summary>
    /// Boots Sweeper and starts either practice or a tournament match. It waits 2 s for the opening
    /// move, then picks up the controller and the grid singleton.
    /// </summary>
    void Start(bool match = false)
    {
        Program.Boot(AppModel.GameConfig.Sweeper);
        Commands.Run(match ? "multiplayer" : "play");
        Engine.RunSeconds(2f);
        controller = Object.FindObjectOfType<SweeperGameController>();
        grid = SweeperGameGrid.Instance;
    }

    IEnumerable<SweeperTile> Tiles()
    {
        // tiles is a two-dimensional [col, row] array; Cast flattens it column by column.
        return grid.tiles.Cast<SweeperTile>();
    }

    /// <summary>
    /// Addresses a tile by its world position. The invariant culture keeps the decimal point a dot
    /// whatever the machine's locale.
    /// </summary>
    static string At(SweeperTile tile)
    {
        Vector3 p = tile.transform.position;
        return string.Format(CultureInfo.InvariantCulture, "Canvas/Game/Grid {0} {1}", p.x, p.y);
    }

    static void Tap(SweeperTile tile)
    {
        Commands.Run("click " + At(tile));
    }

    /// <summary>
    /// Holding for one second between down and up makes a long press.
    /// </summary>
    static void LongPress(SweeperTile tile)
    {
        Commands.Run("down " + At(tile));
        Engine.RunSeconds(1f);
        Commands.Run("up " + At(tile));
    }

    /// <summary>
    /// A bombCount of 9 marks a bomb. Returns the first hidden, unflagged tile of the kind asked
    /// for.
    /// </summary>
    SweeperTile Hidden(bool bomb)
    {
        return Tiles().First(t => !t.IsRevealed && !t.IsFlagged && (t.bombCount == 9) == bomb);
    }

    string Bombs()
    {
        return ((SweeperTimerView)controller.timerView).bombsLabel.text;
    }

    [Fact]
    public void ARoundOpensTapsFlagsAndEndsSolvedInTheSummaryThenTheNextBoard()
    {
        Start();
        Assert.True(controller.inputActive);
        // The board holds 16 bombs and the counter shows 16. The opening revealed more than one
        // tile and scored nothing.
        Assert.Equal(16, Tiles().Count(t => t.bombCount == 9));
        Assert.Equal("16", Bombs());
        int opened = Tiles().Count(t => t.IsRevealed);
        Assert.True(opened > 1);
        Assert.Equal(0f, controller.session.score);

        SweeperTile flagged = Hidden(true);
        // Flagging lowers the counter from 16 to 15.
        LongPress(flagged);
        Assert.True(flagged.IsFlagged);
        Assert.Equal("15", Bombs());

        SweeperTile number = Tiles().First(t => !t.IsRevealed && t.bombCount > 0 && t.bombCount < 9);
        // Revealing a numbered tile scores 100.
        Tap(number);
        Assert.True(number.IsRevealed);
        Assert.Equal(100f, controller.session.score);

        // Taps every remaining safe tile, one second apart, until only bombs are hidden.
        while (Tiles().Any(t => !t.IsRevealed && t.bombCount < 9))
        {
            Tap(Hidden(false));
            Engine.RunSeconds(1f);
        }
        // The clock text is read before the 6 s wait for the summary.
        string shownTime = controller.timerView.timer.text;
        Engine.RunSeconds(6f);
        SweeperScoreSummaryView summary = controller.scoreSummaryView;
        Assert.True(summary.gameObject.activeSelf);
        Assert.Equal("Game Complete", summary.windowTitle.text);
        // Each tile revealed after the opening scores 100 on a 64-tile board. If the opening
        // showed 10 tiles, the tile score is 100 × 54 = 5400.
        int tilesScore = 100 * (64 - opened);
        Assert.Equal(tilesScore, Mathf.RoundToInt(controller.session.score - controller.session.timeBonus));
        // Turns "m:ss" into seconds, so "1:23" gives 83. The bonus must lie between 4 × (seconds −
        // 1) and 4 × seconds, which allows for the shown time being rounded.
        int seconds = int.Parse(shownTime.Split(':')[1]) + 60 * int.Parse(shownTime.Split(':')[0]);
        Assert.InRange(controller.session.timeBonus, 4 * (seconds - 1), 4 * seconds);
        int final = Mathf.RoundToInt(controller.session.score);
        Assert.Equal(Formatter.commaSep(final), summary.finalValue.text);
        // The final score is saved both as the high score and as today's top score.
        Assert.Equal(final, PlayerPrefs.GetInt("HIGHSCORE_sweeper"));
        Assert.Equal(final, PlayerPrefs.GetInt("Sweeper_TopScoreToday"));
        Assert.Equal(Formatter.commaSep(final), summary.highScoreValue.text);
        Assert.Equal((64 - opened).ToString(), summary.revealedTilesLabel.text);

        // Restart hides the summary and deals a board with 80 active tiles. The new opening's
        // revealed count must match tilesRevealedByFirstMove.
        Commands.Run("press Canvas/Summary/Window/Restart");
        Engine.RunSeconds(2f);
        Assert.False(summary.gameObject.activeSelf);
        Assert.True(controller.inputActive);
        Assert.Equal(0f, controller.session.score);
        Assert.Equal(80, Tiles().Count(t => t.gameObject.activeInHierarchy));
        Assert.Equal(Tiles().Count(t => t.IsRevealed), controller.session.tilesRevealedByFirstMove);
    }

    [Fact]
    public void PauseAndEndDialogsHoldTheRoundAndEndingSubmitsTheMatchScore()
    {
        // In match mode, pausing closes input until Resume.
        Start(true);
        Commands.Run("press Canvas/Game/Pause");
        Engine.RunSeconds(0.5f);
        Assert.False(controller.inputActive);
        Assert.Equal(1f, controller.pauseGameDialog.canvasGroup.alpha, 3);
        Commands.Run("press Canvas/PauseDialog/Dialog/Resume");
        Engine.RunSeconds(0.5f);
        Assert.True(controller.inputActive);
        Assert.False(controller.pauseGameDialog.gameObject.activeSelf);

        // Cancel returns to play. While the end dialog is open a tap scores nothing, so the match
        // ends with 0.
        Commands.Run("press Canvas/Game/End");
        Commands.Run("press Canvas/EndDialog/Dialog/Cancel");
        Assert.True(controller.inputActive);
        Commands.Run("press Canvas/Game/End");
        Tap(Hidden(false));
        Assert.Equal(0f, controller.session.score);
        // Confirming shows "Game Over" with a submit button. Submitting ends the match and reports
        // 0.
        Commands.Run("press Canvas/EndDialog/Dialog/Confirm");
        Engine.RunSeconds(6f);
        Assert.Equal("Game Over", controller.scoreSummaryView.windowTitle.text);
        Assert.True(controller.scoreSummaryView.submitBtn.gameObject.activeSelf);

        Commands.Run("press Canvas/Summary/Window/Submit");
        Engine.RunSeconds(1f);
        Assert.False(MultiplayerModel.IsMatchInProgress());
        Assert.Equal(0f, SkillzCrossPlatform.FinalScore);
    }

    [Fact]
    public void ARoundThatRunsOutOfTimeEndsAsTimesUpWithNoTimeBonus()
    {
        Start();
        // 190 s runs past the round time, giving "Time's Up" and no time bonus.
        Engine.RunSeconds(190f);
        Assert.True(controller.scoreSummaryView.gameObject.activeSelf);
        Assert.Equal("Time's Up", controller.scoreSummaryView.windowTitle.text);
        Assert.Equal(0f, controller.session.timeBonus);
    }

    [Fact]
    public void BombsAndNeighbourCountsRepeatFromTheMatchSeed()
    {
        Start(true);
        // Each non-bomb cell must hold the number of bombs in its 3×3 block, clipped at the
        // board's edges; the cell itself is not a bomb and adds nothing. The tile's bombCount must
        // match as well.
        int[,] first = (int[,])grid.boardState.Clone();
        for (int c = 0; c < grid.cols; c++)
        {
            for (int r = 0; r < grid.rows; r++)
            {
                if (first[c, r] == 9)
                {
                    continue;
                }
                int around = 0;
                for (int x = c - 1; x <= c + 1; x++)
                {
                    for (int y = r - 1; y <= r + 1; y++)
                    {
                        around += x >= 0 && y >= 0 && x < grid.cols && y < grid.rows && first[x, y] == 9 ? 1 : 0;
                    }
                }
                Assert.Equal(around, first[c, r]);
                Assert.Equal(around, grid.tiles[c, r].bombCount);
            }
        }

        // A second match after a full reset must deal the identical board.
        Engine.Reset();
        SkillzCrossPlatform.Reset();
        Start(true);
        Assert.Equal(first, grid.boardState);
    }

    [Fact]
    public void TheOpeningFloodsItsZeroRegionAndItsBorderOnly()
    {
        Start();
        // Flood fill from the first tile: zero tiles spread to all eight neighbours, and numbered
        // tiles join the region but stop the spread. The revealed set must equal this region
        // exactly.
        SweeperTile start = grid.GetFirstTile();
        Assert.Equal(0, start.bombCount);
        var region = new HashSet<SweeperTile>();
        var todo = new Stack<SweeperTile>(new[] { start });
        while (todo.Count > 0)
        {
            SweeperTile t = todo.Pop();
            // Add returns false for a tile already visited, so each tile spreads at most once.
            if (!region.Add(t) || t.bombCount != 0)
            {
                continue;
            }
            for (int x = Mathf.Max(0, t.col - 1); x <= Mathf.Min(grid.cols - 1, t.col + 1); x++)
            {
                for (int y = Mathf.Max(0, t.row - 1); y <= Mathf.Min(grid.rows - 1, t.row + 1); y++)
                {
                    todo.Push(grid.tiles[x, y]);
                }
            }
        }
        // col × 100 + row gives both sets one order, assuming fewer than 100 rows.
        Assert.Equal(region.OrderBy(t => t.col * 100 + t.row), Tiles().Where(t => t.IsRevealed).OrderBy(t => t.col * 100 + t.row));
        Assert.Equal(region.Count, controller.session.tilesRevealedByFirstMove);
    }

    [Fact]
    public void AFlagTakesATapThatWouldRevealAndTheFlagButtonPlacesThem()
    {
        Start();
        SweeperTile tile = Hidden(false);
        // A long press flags even a safe tile. A later tap removes the flag without revealing, and
        // the counter goes back to 16.
        LongPress(tile);
        Assert.True(tile.IsFlagged);
        Assert.Equal("15", Bombs());

        Tap(tile);
        Assert.False(tile.IsFlagged);
        Assert.False(tile.IsRevealed);
        Assert.Equal("16", Bombs());

        // While the flag button is held, a tap places a flag instead of revealing; releasing the
        // button clears the mode.
        Commands.Run("down Canvas/Game/FlagButton 540 150");
        Assert.True(grid.isFlagPressed);
        Tap(tile);
        Assert.True(grid.isFlagPressed);
        Commands.Run("up Canvas/Game/FlagButton 540 150");
        Assert.False(grid.isFlagPressed);
        Assert.True(tile.IsFlagged);
        Assert.False(tile.IsRevealed);
        Assert.Equal("15", Bombs());
    }

    [Fact]
    public void TwoBombsAreStrikesThatOpenTheirNeighboursAndTheThirdEndsTheRound()
    {
        Start();
        SweeperTimerView view = (SweeperTimerView)controller.timerView;
        SweeperTile bomb = Hidden(true);
        // The first bomb is a strike. It lowers the counter, reveals every non-bomb neighbour and
        // scores nothing.
        Tap(bomb);
        Assert.Equal(1, controller.strikeCount);
        Assert.Equal(1, view.strikeImages.Count(s => s.activeSelf));
        Assert.Equal("15", Bombs());
        Assert.All(Tiles().Where(t => Mathf.Abs(t.col - bomb.col) <= 1 && Mathf.Abs(t.row - bomb.row) <= 1 && t.bombCount < 9),
            t => Assert.True(t.IsRevealed));
        Assert.Equal(0f, controller.session.score);

        Tap(Hidden(true));
        Assert.Equal(2, view.strikeImages.Count(s => s.activeSelf));
        Assert.False(controller.scoreSummaryView.gameObject.activeSelf);
        // The third strike ends the round as "Out of Moves". The summary shows the tiles opened by
        // bombs and gives no time bonus.
        Tap(Hidden(true));
        Engine.RunSeconds(6f);
        Assert.Equal(3, view.strikeImages.Count(s => s.activeSelf));
        Assert.Equal("Out of Moves", controller.scoreSummaryView.windowTitle.text);
        Assert.Equal(controller.session.tilesRevealedByBombs.ToString(), controller.scoreSummaryView.bombedTilesLabel.text);
        Assert.Equal(0f, controller.session.timeBonus);
    }

    [Fact]
    public void TheTimeBonusGrowsWithTheCubeOfTheTilesRevealed()
    {
        Start();
        SweeperGameSession session = controller.session;
        // With 32 of 64 tiles revealed, half are left, so the bonus is 100 × 4 × (1 − 0.5³) = 350
        // and is added to the score. With all 64 revealed nothing is left, so the bonus is 10 × 4
        // = 40.
        session.score = 0;
        session.tilesRevealed = 32;
        session.ScoreTimeBonus(100f);
        Assert.Equal(100f * 4 * (1 - 0.5f * 0.5f * 0.5f), session.timeBonus, 3);
        Assert.Equal(session.timeBonus, session.score, 3);
        session.tilesRevealed = 64;
        session.ScoreTimeBonus(10f);
        Assert.Equal(40f, session.timeBonus, 3);
    }
}
