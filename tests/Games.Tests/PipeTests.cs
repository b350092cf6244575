// Pipe, driven as the player drives it: the round, a training level, the training menu and the tutorial
// pages, then the rules they rest on (path search, placement, stage clear and grid bonus, training goals).
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PipeTests : EngineTest
{
    /// <summary>
    /// Static fields outlive a single test, so each test starts here from stage -1, with forced
    /// play off, settings reloaded and all training progress cleared. Leftovers from an earlier
    /// test would otherwise change which rows unlock or which level loads.
    /// </summary>
    public PipeTests()
    {
        PipeTrainingModel.currentStage = -1;
        PipeIntroController.forcedPlay = false;
        PipeTrainingProgressModel.LoadSettings();
        PipeTrainingProgressModel.instance.resetAll();
    }

    static string PathOf(Transform t)
    {
        // Builds the full hierarchy path by recursing up to the root and joining names with
        // slashes. For example, a shape named Shape under Panel under Canvas yields
        // "Canvas/Panel/Shape", the form the press and drag commands take.
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    static string F(float v)
    {
        // The invariant culture always prints a dot as the decimal mark, so 12.5 stays "12.5"
        // under a comma-decimal culture and the drag command receives the numbers it was built
        // with.
        return v.ToString(CultureInfo.InvariantCulture);
    }

    // Drags a shape so that it lands on that cell: the shape follows the pointer 1.15x across and
    // 1.33x up, lifted 50 px.
    static void DragTo(PipeShape shape, PipeGameGrid grid, int col, int row)
    {
        Vector3 from = shape.transform.position;
        Vector3 to = grid.getWorldPos(new Vector2(col, row));
        // The pointer end point undoes the scaling and lift described above. Horizontally, with
        // from.x 100 and target 215, the pointer ends at 100 + 115 / 1.15 = 200. Vertically, with
        // from.y 0 and target 183, it ends at (183 - 50) / 1.33 = 100, and 100 × 1.33 + 50 gives
        // back 183.
        Commands.Run("drag " + PathOf(shape.transform) + " " + F(from.x) + " " + F(from.y) + " "
            + F(from.x + (to.x - from.x) / 1.15f) + " " + F(from.y + (to.y - from.y - 50f) / 1.33f));
    }

    static PipeShape Hand(int i)
    {
        // Returns whatever shape sits under spawn panel i. Unity's GetComponentInChildren gives
        // null when the panel is empty, which the Assert.NotSame check at the board-static drop
        // relies on.
        return PipeShapeSpawnerView.instance.spawnPanels[i].GetComponentInChildren<PipeShape>();
    }

    static void StartRound(string intro)
    {
        // Fixed waits around the Start press: 6 s for the named intro (TrainingIntro or
        // RoundIntro) to be pressable, then 3 s for the round to begin.
        Engine.RunSeconds(6);
        Commands.Run("press Canvas/" + intro + "/Input/Start");
        Engine.RunSeconds(3);
    }

    // Training level 0: start at (0,2) facing right, end at (4,2), three straight pipes in the hand.
    static void PlayFirstLevel(bool spare = false)
    {
        StartRound("TrainingIntro");
        PipeGameGrid grid = PipeGameGrid.instance;
        for (int i = 0; i < 3; i++)
        {
            // Hand slots 0 to 2 go to cells (1,2), (2,2) and (3,2), closing the straight path
            // between start and end.
            DragTo(Hand(i), grid, i + 1, 2);
        }
        // The spare vertical pipe at (0,0) sits off the path. It is placed straight on the grid
        // instead of dragged, so the hand is left untouched.
        if (spare)
        {
            PipeShape extra = PipeShapeSpawnerView.instance.spawnShape(PipeShape.ShapeType.Vertical);
            grid.placeShape(extra, new Vector2(0, 0));
            extra.place(grid, new Vector2(0, 0));
        }
        // Fast fill plus 20 s is enough for the flow to run the whole path and show the level's
        // outcome.
        Commands.Run("press Canvas/Game/HUD/Fast");
        Engine.RunSeconds(20);
    }

    [Fact]
    public void ARoundStartsFromItsIntroPlacesDraggedPipesAndEndsInTheSummary()
    {
        Program.Boot(AppModel.GameConfig.Pipe);
        Commands.Run("play");
        Engine.RunSeconds(1);
        StartRound("RoundIntro");
        PipeGameGrid grid = PipeGameGrid.instance;

        PipeShape start = grid.slots[grid.startSlot].shape;
        Assert.NotNull(start);
        Assert.NotNull(grid.slots[grid.endSlot].shape);
        Assert.Equal(3, PipeShapeSpawnerView.instance.shapes.Count);

        // Finds the cell next to the start pipe. The step vector's y is negated because grid rows
        // run opposite to it. For a start at (2,3) exiting right, the step is (1,0) and the cell
        // is (3,3).
        Anims.SlideDir exit = start.getExitDirection(Anims.SlideDir.None);
        Vector3 step = Anims.toVector(exit);
        Vector2 cell = grid.getPosForSlot(grid.startSlot) + new Vector2(step.x, -step.y);
        // Picks a hand shape whose open side faces back toward the start, meaning it accepts the
        // flipped exit direction.
        PipeShape fit = PipeShapeSpawnerView.instance.shapes.Find(s => s.canEnter(Anims.flip(exit)));
        DragTo(fit, grid, (int)cell.x, (int)cell.y);
        Assert.Same(fit, grid.getShapeAtPos(cell));
        // The hand drops from three shapes to two right after the drop.
        Assert.Equal(2, PipeShapeSpawnerView.instance.shapes.Count);

        Commands.Run("press Canvas/Game/HUD/Fast");
        Assert.True(PipeGameController.instance.fillController.isSpeedFast());
        Engine.RunSeconds(4);
        Assert.True(PipeGameController.instance.game.score > 0);

        // A pause and resume of the application must leave the pause dialog up and the fill
        // paused; only the dialog's Resume button restarts the fill.
        Engine.SetApplicationPaused(true);
        Engine.SetApplicationPaused(false);
        Assert.True(Commands.Find("Canvas/PauseDialog").activeSelf);
        Assert.True(PipeGameController.instance.fillController.isPaused);
        Commands.Run("press Canvas/PauseDialog/Dialog/Resume");
        Assert.False(PipeGameController.instance.fillController.isPaused);

        Commands.Run("press Canvas/Game/HUD/End");
        Commands.Run("press Canvas/EndGameDialog/Dialog/Quit");
        Engine.RunSeconds(3);
        Assert.True(Commands.Find("Canvas/ScoreSummary").activeSelf);
        // The high score is stored rounded to an int, with today's day-of-year stored alongside it
        // as the day of the top score.
        Assert.Equal(Mathf.RoundToInt(PipeGameController.instance.game.score), PlayerPrefs.GetInt("HIGHSCORE_pipeV2"));
        Assert.Equal(DateTime.Now.DayOfYear, PlayerPrefs.GetInt("PIPE_TopScoreTodayDay"));

        // Restart returns to the round intro with a zeroed score. A second End and Quit then lead
        // through the summary back to the home scene.
        Commands.Run("press Canvas/ScoreSummary/Restart");
        Engine.RunSeconds(1);
        Assert.True(Commands.Find("Canvas/RoundIntro").activeSelf);
        Assert.Equal(0f, PipeGameController.instance.game.score);
        Commands.Run("press Canvas/Game/HUD/End");
        Commands.Run("press Canvas/EndGameDialog/Dialog/Quit");
        Engine.RunSeconds(3);
        Commands.Run("press Canvas/ScoreSummary/Quit");
        Engine.RunSeconds(1);
        Assert.True(SceneRequested(AppModel.HomeScene));
    }

    [Fact]
    public void ATrainingLevelChecksItsGoalSavesProgressAndNextOpensTheFollowingLevel()
    {
        Program.Boot(AppModel.GameConfig.Pipe);
        Commands.Run("load pipeCubeTrainingGameScene");
        PlayFirstLevel();

        Assert.True(Commands.Find("Canvas/TrainingSummary").activeSelf);
        // With the default Finish goal, level 0 is marked done and its best score of 650 is saved.
        Assert.Equal("Goal Complete", Commands.Find("Canvas/TrainingSummary/windowTitle").GetComponent<Text>().text);
        Assert.Equal(1, PlayerPrefs.GetInt("PIPE_TrainingDone_0"));
        Assert.Equal(650, PlayerPrefs.GetInt("PIPE_TrainingBest_0"));

        Commands.Run("press Canvas/TrainingSummary/Input/Next");
        Engine.RunSeconds(3);
        // Next advances to stage index 1. The intro shows it one-based as "2", along with the new
        // level's pipe-count goal.
        Assert.Equal(1, PipeTrainingModel.currentStage);
        Assert.Equal("2", Commands.Find("Canvas/TrainingIntro/roundNumber").GetComponent<Text>().text);
        Assert.Equal("Fill 7 pipes", PipeGameController.instance.trainingGoalTip.text);
    }

    [Fact]
    public void TheTrainingMenuUnlocksRowsInOrderResetsAndStartsATournamentWhenAllAreDone()
    {
        Program.Boot(AppModel.GameConfig.Pipe);
        // Completing level 0 unlocks Row1 only. The final row stays hidden until all five levels
        // are done, and opening the menu records that it was seen.
        PipeTrainingProgressModel.instance.completeLevel(0, 100);
        Commands.Run("load homeScenePipeTraining");
        Engine.Step();
        Assert.True(Commands.Find("Canvas/Training/Row1/Play").GetComponent<Button>().interactable);
        Assert.False(Commands.Find("Canvas/Training/Row2/Play").GetComponent<Button>().interactable);
        Assert.False(Commands.Find("Canvas/Training/FinalRow").activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("TRAINING_seen_pipe"));

        // Reset locks Row1 again and clears the saved done flag for level 0.
        Commands.Run("press Canvas/Training/Reset");
        Assert.False(Commands.Find("Canvas/Training/Row1/Play").GetComponent<Button>().interactable);
        Assert.Equal(0, PlayerPrefs.GetInt("PIPE_TrainingDone_0"));

        // With levels 0 to 4 complete, the final row appears and its Multiplayer button starts a
        // match.
        for (int i = 0; i < 5; i++)
        {
            PipeTrainingProgressModel.instance.completeLevel(i, 100);
        }
        Commands.Run("load homeScenePipeTraining");
        Engine.Step();
        Commands.Run("press Canvas/Training/FinalRow/Multiplayer");
        Engine.RunSeconds(1);
        Assert.True(MultiplayerModel.IsMatchInProgress());

        Commands.Run("load homeScenePipeTraining");
        // Pressing a row's Play sets the training stage to that row's index and requests the
        // training game scene.
        Commands.Run("press Canvas/Training/Row3/Play");
        Engine.RunSeconds(1);
        Assert.Equal(3, PipeTrainingModel.currentStage);
        Assert.True(SceneRequested("pipeCubeTrainingGameScene"));
    }

    [Fact]
    public void TheHomeScreensButtonsOpenTheTrainingMenuAndTheTutorialWhichLeadBackHome()
    {
        Program.Boot(AppModel.GameConfig.Pipe);
        Commands.Run("press Canvas/Home/Training");
        Engine.RunSeconds(1);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<PipeTrainingController>());
        Commands.Run("press Canvas/Training/Exit");
        Engine.RunSeconds(1);
        Commands.Run("press Canvas/Home/Tutorial");
        Engine.RunSeconds(1);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<PipeIntroController>());
    }

    [Fact]
    public void TutorialPagesStepBackAndRestartAndPageSixWaitsForThePathToBeClosed()
    {
        // Pages are given 2.5 s before each press. Back from Page2 returns to Page1, and five
        // Nexts from there reach Page6 and set the first-time-use flag.
        Program.Boot(AppModel.GameConfig.Pipe);
        Commands.Run("load pipeCubeIntroScene");
        Engine.RunSeconds(2.5f);
        Commands.Run("press Canvas/Intro/Next");
        Engine.RunSeconds(2.5f);
        Commands.Run("press Canvas/Intro/Back");
        Assert.True(Commands.Find("Canvas/Intro/Pages/Page1").activeSelf);
        for (int i = 0; i < 5; i++)
        {
            Engine.RunSeconds(2.5f);
            Commands.Run("press Canvas/Intro/Next");
        }
        Assert.Equal(1, PlayerPrefs.GetInt("FTUE_seen_pipe"));
        Engine.RunSeconds(20);
        Assert.True(Commands.Find("Canvas/Intro/Pages/Page6").activeSelf);

        // Page6 only moves on after pipe 4 is dragged to (1,0) on the page's own grid, closing its
        // path; Page7 shows 12 s later.
        InstructionAnimViewPipe6 page = (InstructionAnimViewPipe6)PipeIntroController.instance.pages[5];
        DragTo(page.allPipes[4], page.gameGrid, 1, 0);
        Engine.RunSeconds(12);
        Assert.True(Commands.Find("Canvas/Intro/Pages/Page7").activeSelf);

        // Restart goes back to Page1. Exit goes home without a match unless forcedPlay is set, in
        // which case Exit starts one.
        Commands.Run("press Canvas/Intro/Restart");
        Assert.True(Commands.Find("Canvas/Intro/Pages/Page1").activeSelf);
        Commands.Run("press Canvas/Intro/Exit");
        Engine.RunSeconds(1);
        Assert.True(SceneRequested(AppModel.HomeScene));
        Assert.False(MultiplayerModel.IsMatchInProgress());

        PipeIntroController.forcedPlay = true;
        Commands.Run("load pipeCubeIntroScene");
        Commands.Run("press Canvas/Intro/Exit");
        Engine.RunSeconds(1);
        Assert.True(MultiplayerModel.IsMatchInProgress());
    }

    // ---- rules ----

    static PipeShape Put(PipeShape.ShapeType type, int col, int row, PipeShape.ShapeState state = PipeShape.ShapeState.BoardDynamic)
    {
        // Places a shape without using the hand. placeShape records it in the grid slot, place
        // positions the shape, and setState makes it movable (BoardDynamic) or fixed
        // (BoardStatic).
        PipeShape shape = PipeShapeSpawnerView.instance.spawnShape(type);
        PipeGameGrid.instance.placeShape(shape, new Vector2(col, row));
        shape.place(PipeGameGrid.instance, new Vector2(col, row));
        shape.setState(state);
        return shape;
    }

    [Fact]
    public void TheSolverFindsWhereThePathStopsAndWhenNoShapeFitsAnywhere()
    {
        Program.Boot(AppModel.GameConfig.Pipe);
        Commands.Run("load pipeCubeTrainingGameScene");
        StartRound("TrainingIntro");
        PipeGameGrid grid = PipeGameGrid.instance;
        // findPathExitCell returns the slot index where the path stops, counted as row * 5 + col,
        // or -1 once the path reaches the end. On the empty grid the path stops at (1,2), which is
        // 2 * 5 + 1 = 11.
        PipeSolver solver = new PipeSolver();
        solver.setupGrid(grid);
        Vector2 start = new Vector2(0, 2), end = new Vector2(4, 2);

        Assert.Equal(11, solver.findPathExitCell(Anims.SlideDir.None, start, end));
        PipeShape vertical = Put(PipeShape.ShapeType.Vertical, 1, 2);
        // A vertical pipe at (1,2) cannot be entered from the left, so the stop cell stays 11.
        Assert.Equal(11, solver.findPathExitCell(Anims.SlideDir.None, start, end));
        grid.clearSlot(new Vector2(1, 2));
        Put(PipeShape.ShapeType.CornerBL, 1, 2);
        Put(PipeShape.ShapeType.CornerTR, 1, 3);
        // CornerBL at (1,2) turns the flow down to the CornerTR at (1,3), which turns it right.
        // The path stops at (2,3), which is 3 * 5 + 2 = 17.
        Assert.Equal(17, solver.findPathExitCell(Anims.SlideDir.None, start, end));
        grid.clearSlot(new Vector2(1, 2));
        grid.clearSlot(new Vector2(1, 3));
        for (int col = 1; col < 4; col++)
        {
            Put(PipeShape.ShapeType.Horizontal, col, 2);
        }
        Assert.Equal(-1, solver.findPathExitCell(Anims.SlideDir.None, start, end));

        // The check stays false while any cell is open. It turns true only after every open cell
        // holds a static block and every replaceable shape is made static, leaving nowhere a shape
        // can go.
        Assert.False(solver.checkGameComplete());
        for (int cell = 0; cell < 25; cell++)
        {
            if (grid.slots[cell].isOpen())
            {
                Put(PipeShape.ShapeType.Block, cell % 5, cell / 5, PipeShape.ShapeState.BoardStatic);
            }
            else if (grid.slots[cell].canReplace())
            {
                grid.slots[cell].shape.setState(PipeShape.ShapeState.BoardStatic);
            }
        }
        Assert.True(solver.checkGameComplete());
    }

    [Fact]
    public void PlacementNeedsAnOpenCellOnTheGridOrAMovablePipeToReplace()
    {
        Program.Boot(AppModel.GameConfig.Pipe);
        Commands.Run("load pipeCubeTrainingGameScene");
        StartRound("TrainingIntro");
        PipeGameGrid grid = PipeGameGrid.instance;
        PipeShape hand = Hand(0);

        // (1,2) is open. (5,2) and (1,-1) lie off the five-wide grid, so they are refused even
        // with replacing allowed.
        Assert.True(grid.canPlaceShape(hand, new Vector2(1, 2)));
        Assert.False(grid.canPlaceShape(hand, new Vector2(5, 2), true));
        Assert.False(grid.canPlaceShape(hand, new Vector2(1, -1), true));
        Put(PipeShape.ShapeType.Vertical, 1, 2);
        // An occupied cell is refused unless replacing is allowed. The start cell (0,2) is refused
        // even then.
        Assert.False(grid.canPlaceShape(hand, new Vector2(1, 2)));
        Assert.True(grid.canPlaceShape(hand, new Vector2(1, 2), true));
        Assert.False(grid.canPlaceShape(hand, new Vector2(0, 2), true));

        // Once the pipe at (1,2) is static, a drag onto it leaves the vertical in place and does
        // not seat the hand shape.
        grid.getShapeAtPos(new Vector2(1, 2)).setState(PipeShape.ShapeState.BoardStatic);
        DragTo(Hand(1), grid, 1, 2);
        Assert.NotSame(Hand(1), grid.getShapeAtPos(new Vector2(1, 2)));
        Assert.Equal(PipeShape.ShapeType.Vertical, grid.getShapeAtPos(new Vector2(1, 2)).shapeType);

        // Reading slots as row * 5 + col, slots 30 and 34 are (0,6) and (4,6), the bottom corners.
        // Slot 28 is (3,6), an edge cell that is not a corner.
        grid.setupGrid(5, 7);
        Assert.True(grid.isCorner(30));
        Assert.False(grid.isCorner(28));
        Assert.True(grid.isCorner(34));
    }

    [Fact]
    public void ClearingAStagePaysTheFillBonusDoubledOnlyForAPerfectFitAndOpensTheNextStage()
    {
        Program.Boot(AppModel.GameConfig.Pipe);
        Commands.Run("load pipeCubeTrainingGameScene");
        // A stage maximum of 2 means clearing stage 0 opens stage 1 instead of ending the level.
        PipeGameController.instance.game.setStageMax(2);
        PlayFirstLevel(true);

        PipeGameSession game = PipeGameController.instance.game;
        // The unfilled spare at (0,0) leaves the perfect bonus off. The score is 400, the spare is
        // cleared from the grid, and the next stage's intro shows instead of the summary.
        Assert.Equal(400f, game.score);
        Assert.False(game.perfectBonusActive);
        Assert.Equal(1, game.stage);
        Assert.Null(PipeGameGrid.instance.getShapeAtPos(new Vector2(0, 0)));
        Assert.True(Commands.Find("Canvas/TrainingIntro").activeSelf);
        Assert.False(Commands.Find("Canvas/TrainingSummary").activeSelf);
    }

    [Fact]
    public void TrainingGoalsAreScorePipeCountAndCrossFill()
    {
        Program.Boot(AppModel.GameConfig.Pipe);
        Commands.Run("load pipeCubeTrainingGameScene");
        PipeTrainingModel.Settings level = PipeTrainingModel.instance.settings[0];
        // Each entry gives a goal type, a threshold and the expected result text. The straight
        // first level scores 650 and fills five pipes (start, three straights, end), so 651 points
        // and 6 pipes fail while 5 pipes succeeds. The cross-fill goal fails even at 0.
        var goals = new[]
        {
            (PipeTrainingModel.GoalType.Score, 651, "NOPE"),
            (PipeTrainingModel.GoalType.PipeCount, 5, "SUCCESS"),
            (PipeTrainingModel.GoalType.PipeCount, 6, "NOPE"),
            (PipeTrainingModel.GoalType.CrossFill, 0, "NOPE"),
        };
        // settings[0] is shared model state. The finally block restores the Finish goal with
        // threshold 0 even if an assertion throws, so the play below and later tests see the
        // default.
        try
        {
            foreach (var goal in goals)
            {
                level.goalType = goal.Item1;
                level.goalThreshold = goal.Item2;
                PlayFirstLevel();
                Assert.Equal(goal.Item3, Commands.Find("Canvas/TrainingSummary/goalResultText").GetComponent<Text>().text);
                Assert.Equal(goal.Item3 == "SUCCESS" ? 1 : 0, PlayerPrefs.GetInt("PIPE_TrainingDone_0"));
                // The best score of 650 is saved whether or not the goal was met.
                Assert.Equal(650, PlayerPrefs.GetInt("PIPE_TrainingBest_0"));
                Commands.Run("press Canvas/TrainingSummary/Input/Restart");
                // Progress and the saved best are cleared so each goal starts from zero.
                PipeTrainingProgressModel.instance.resetAll();
                PlayerPrefs.SetInt("PIPE_TrainingBest_0", 0);
            }
        }
        finally
        {
            level.goalType = PipeTrainingModel.GoalType.Finish;
            level.goalThreshold = 0;
        }
        // With the default goal restored, Quit from the summary requests the training menu scene.
        PlayFirstLevel();
        Commands.Run("press Canvas/TrainingSummary/Input/Quit");
        Engine.RunSeconds(1);
        Assert.True(SceneRequested("homeScenePipeTraining"));
    }

    [Fact]
    public void ATimeOutInTheSpillSafeFirstRoundEndsTheGame()
    {
        // The round time rule is set before boot so the multiplayer round runs for five seconds.
        SkillzCrossPlatform.Rules["RoundTime"] = "5";
        Program.Boot(AppModel.GameConfig.Pipe);
        Commands.Run("multiplayer");
        Engine.RunSeconds(1);
        StartRound("RoundIntro");
        PipeGameGrid grid = PipeGameGrid.instance;
        PipeShape start = grid.slots[grid.startSlot].shape;
        Anims.SlideDir exit = start.getExitDirection(Anims.SlideDir.None);
        Vector3 step = Anims.toVector(exit);
        Vector2 cell = grid.getPosForSlot(grid.startSlot) + new Vector2(step.x, -step.y);
        DragTo(PipeShapeSpawnerView.instance.shapes.Find(s => s.canEnter(Anims.flip(exit))), grid, (int)cell.x, (int)cell.y);
        // The first round is spill-safe. Even so, running well past the round time brings up the
        // score summary.
        Assert.True(PipeGameController.instance.spillSafe);
        Engine.RunSeconds(30);
        Assert.True(Commands.Find("Canvas/ScoreSummary").activeSelf);
    }

    [Fact]
    public void APipeOnTheBoardCanBeMovedAndAHandPipeDroppedOnItReplacesIt()
    {
        Program.Boot(AppModel.GameConfig.Pipe);
        Commands.Run("multiplayer");
        Engine.RunSeconds(1);
        StartRound("RoundIntro");
        // The seeded first stage: start (3,2) facing right; the hand holds a horizontal and a vertical.
        PipeGameGrid grid = PipeGameGrid.instance;
        // The vertical is dragged to (4,2) and then again from the board to (4,4). The slot it
        // left is empty afterward.
        PipeShape vertical = PipeShapeSpawnerView.instance.shapes.Find(s => s.shapeType == PipeShape.ShapeType.Vertical);
        PipeShape horizontal = PipeShapeSpawnerView.instance.shapes.Find(s => s.shapeType == PipeShape.ShapeType.Horizontal);
        DragTo(vertical, grid, 4, 2);
        DragTo(vertical, grid, 4, 4);
        Assert.Same(vertical, grid.getShapeAtPos(new Vector2(4, 4)));
        Assert.Null(grid.getShapeAtPos(new Vector2(4, 2)));

        // Dropping the horizontal on the movable vertical replaces it. After a second the
        // vertical's GameObject is inactive.
        DragTo(horizontal, grid, 4, 4);
        Engine.RunSeconds(1);
        Assert.Same(horizontal, grid.getShapeAtPos(new Vector2(4, 4)));
        Assert.False(vertical.gameObject.activeSelf);
    }

    [Fact]
    public void RestartAfterAClearedStageStartsAgainAtTheFirstStagesSpeed()
    {
        Program.Boot(AppModel.GameConfig.Pipe);
        Commands.Run("play");
        Engine.RunSeconds(1);
        StartRound("RoundIntro");
        // The seeded first stage: start (2,3) facing right, end (2,6) open to the left.
        Put(PipeShape.ShapeType.CornerBL, 3, 3);
        // The path runs right into (3,3), down to (3,4), left through (2,4) to (1,4), down through
        // (1,5) to (1,6), then right into the end at (2,6).
        Put(PipeShape.ShapeType.CornerTL, 3, 4);
        Put(PipeShape.ShapeType.Horizontal, 2, 4);
        Put(PipeShape.ShapeType.CornerBR, 1, 4);
        Put(PipeShape.ShapeType.Vertical, 1, 5);
        Put(PipeShape.ShapeType.CornerTR, 1, 6);
        Commands.Run("press Canvas/Game/HUD/Fast");
        Engine.RunSeconds(20);
        // Clearing the first stage moves to stage 1 and raises the fill base speed from 1 to 1.5.
        Assert.Equal(1, PipeGameController.instance.game.stage);
        Assert.Equal(1.5f, PipeGameController.instance.fillController.speedBase);

        Commands.Run("press Canvas/RoundIntro/Input/Start");
        Engine.RunSeconds(3);
        Commands.Run("press Canvas/Game/HUD/End");
        Commands.Run("press Canvas/EndGameDialog/Dialog/Quit");
        Engine.RunSeconds(3);
        // Restarting after the cleared stage shows the speed as "Normal" with a base of 1, not the
        // raised 1.5.
        Commands.Run("press Canvas/ScoreSummary/Restart");
        Engine.RunSeconds(1);
        Assert.Equal("Normal", Commands.Find("Canvas/RoundIntro/speedValue").GetComponent<Text>().text);
        Assert.Equal(1f, PipeGameController.instance.fillController.speedBase);
    }

    [Fact]
    public void TheScorePageCountsEveryPipeWhenShownAgainAfterBeingLeftMidFlow()
    {
        Program.Boot(AppModel.GameConfig.Pipe);
        Commands.Run("load pipeCubeIntroScene");
        Engine.RunSeconds(2.5f);
        // The score page is left 4 s into its animation, then shown again. After 7 s its total
        // reads 60 and the first score text is visible.
        Commands.Run("press Canvas/Intro/Next");
        Engine.RunSeconds(4);
        Commands.Run("press Canvas/Intro/Back");
        Engine.RunSeconds(2.5f);
        Commands.Run("press Canvas/Intro/Next");
        Engine.RunSeconds(7);
        InstructionAnimViewPipe2 page = (InstructionAnimViewPipe2)PipeIntroController.instance.pages[1];
        Assert.True(Commands.Find("Canvas/Intro/Pages/Page2").activeSelf);
        Assert.Equal("60", page.totalScore.text);
        Assert.True(page.scoreTexts[0].color.a > 0);
    }
}
