// Match-3 and Merge, driven as the player drives them: a tournament round from the home scene, then
// pointer commands on the grid (cell (c, r) is at x = 190 + 100c, y = 610 + 100r); then the rules the
// rounds rest on. Boards are repainted in place (tile models swapped) to set up a position.
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MatchTests : EngineTest
{
    /// <summary>
    /// This is the scene path that every pointer command targets. The coordinates in At are
    /// relative to it.
    /// </summary>
    const string Grid = "Canvas/Board/Grid";

    static MatchGameGrid Board
    {
        get { return MatchGameGrid.Instance; }
    }

    static MatchGameController Match
    {
        get { return MatchGameController.instance; }
    }

    // The text the round's callout showed last.
    static string Callout
    {
        get { return Commands.Find("Canvas/Flavor").GetComponent<MatchGameFlavorView>().FlavorLabel.text; }
    }

    // The input style is static and Merge leaves it at FillStyle; a fresh app starts in SwapStyle.
    public MatchTests()
    {
        // The style is reset in the constructor, which xUnit runs once for each test.
        MatchGameSolver.ActiveStyle = MatchGameSolver.Style.SwapStyle;
    }

    // Boots the title, starts a tournament match and waits out the pregame cards until the board takes input.
    static void StartRound(AppModel.GameConfig title = AppModel.GameConfig.MatchGame)
    {
        Program.Boot(title);
        Commands.Run("multiplayer");
        IMatchGameDelegate game = title == AppModel.GameConfig.MergeGame ? (IMatchGameDelegate)MergeGameController.instance : Match;
        // The loop steps frame by frame, up to 3600 frames, so a slow pregame still finishes. Once
        // that many frames pass, the assertion below fails with a message.
        for (int i = 0; i < 3600 && !game.isMatchInputActive(); i++)
        {
            Engine.Step();
        }
        Assert.True(game.isMatchInputActive(), "the board never took input");
    }

    static string At(int col, int row)
    {
        // For example, cell (3, 2) becomes "490 810".
        return (190 + 100 * col) + " " + (610 + 100 * row);
    }

    static void Tap(int col, int row)
    {
        Commands.Run("click " + Grid + " " + At(col, row));
    }

    static void Swap(int col, int row, int col2, int row2)
    {
        Commands.Run("drag " + Grid + " " + At(col, row) + " " + At(col2, row2));
    }

    static MatchShapeModel Shape(char kind)
    {
        MatchTileSpawner spawner = MatchTileSpawner.instance;
        switch (kind)
        {
            case 'X': return spawner.shapeCommonRow;
            case 'Y': return spawner.shapeCommonCol;
            case 'B': return spawner.shapeCommonBomb;
            case 'S': return spawner.shapeCommonSpinner;
            // Digits '1' to '6' map to model indices 0 to 5. Any other character is also passed
            // through as kind - '1'.
            default: return spawner.getModel(kind - '1');
        }
    }

    // Repaints the board: every cell from a pattern of four kinds with no run, no pair and no swap that
    // makes a run, then the given cells ("c,r=k", k: '1'-'6' a tile kind, X/Y rockets, B bomb, S spinner).
    static void Paint(params string[] cells)
    {
        for (int c = 0; c < Board.cols; c++)
        {
            for (int r = 0; r < Board.rows; r++)
            {
                // Kind is (c + 2r) mod 4, so row 0 reads 1,2,3,4,1,... and row 1 reads
                // 3,4,1,2,3,.... Only kinds 1 to 4 are used, so painted 5s and 6s never join the
                // background.
                Board.tiles[c, r].setModel(Shape((char)('1' + (c + 2 * r) % 4)));
            }
        }
        foreach (string cell in cells)
        {
            // Only single-digit column and row positions are read, at characters 0, 2 and 4 of
            // "c,r=k".
            Board.tiles[cell[0] - '0', cell[2] - '0'].setModel(Shape(cell[4]));
        }
    }

    static MatchShapeModel.PowerupType PowerupAt(int col, int row)
    {
        return Board.tiles[col, row].model.powerup;
    }

    static bool OnBoard(MatchShapeModel.PowerupType type)
    {
        foreach (MatchTile tile in Board.tiles)
        {
            // Null tiles are skipped, because cells can be empty while the board is refilling.
            if (tile != null && tile.model.powerup == type)
            {
                return true;
            }
        }
        return false;
    }

    // ---- the jobs, one test each ----

    [Fact]
    public void ASwapThatMakesARunClearsScoresRefillsAndUsesAMove()
    {
        StartRound();
        // 64 tiles make the 8 by 8 board that the painting loops and coordinates assume.
        Assert.Equal(64, Board.transform.GetComponentsInChildren<MatchTile>().Length);
        // Swapping the 5 at (4, 1) up to (4, 0) completes a row-0 run of three 5s at columns 2 to
        // 4.
        Paint("2,0=5", "3,0=5", "4,1=5");
        Swap(4, 1, 4, 0);
        Engine.RunSeconds(3);

        Assert.Equal(1, Match.game.stage);
        // A run of three scores 10, matching the session's scoreRun(3).
        Assert.Equal(10f, Match.game.scoreFromClear);
        Assert.True(Board.isGridStable());
        for (int c = 0; c < 8; c++)
        {
            Assert.NotNull(Board.tiles[c, 0]);
        }
        // The round starts with 30 moves, and one swap uses one.
        Assert.Equal("29", Match.goalView.labelMoves.text);
        Assert.True(Match.isMatchInputActive());
    }

    [Fact]
    public void AnOverlayUnderARunTakesOneHitPerClearAndGoesWhenBroken()
    {
        StartRound();
        // The overlay is built bare and put straight into the grid's overlay array at (3, 0),
        // under the middle of the run.
        MatchGridOverlay overlay = new GameObject("overlay", typeof(UnityEngine.UI.Image), typeof(MatchGridOverlay)).GetComponent<MatchGridOverlay>();
        overlay.hitsToBreak = 3;
        Board.overlays[3, 0] = overlay;
        for (int clear = 1; clear <= 3; clear++)
        {
            Assert.Same(overlay, Board.overlays[3, 0]);
            Paint("2,0=5", "3,0=5", "4,1=5");
            Swap(4, 1, 4, 0);
            // Each pass repaints and repeats the same clear. Each clear removes one of the three
            // hits.
            Engine.RunSeconds(3);
        }
        Assert.Null(Board.overlays[3, 0]);
        Assert.False(overlay.gameObject.activeSelf);
    }

    [Fact]
    public void TheFlavorCalloutShowsAMomentsTextWhereItHappenedThenFades()
    {
        StartRound();
        MatchGameFlavorView flavor = Commands.Find("Canvas/Flavor").GetComponent<MatchGameFlavorView>();
        Paint("2,0=5", "3,0=5", "4,1=5");
        Swap(4, 1, 4, 0);
        Engine.RunSeconds(0.5f);
        Assert.Equal("Nice!", flavor.FlavorLabel.text);
        Assert.Equal(1f, flavor.CanvasGroup.alpha);
        // The callout is placed at (4, 0), where the swapped tile landed.
        Assert.Equal(Board.worldPosition(4, 0), flavor.transform.position);

        Engine.RunSeconds(3);
        Assert.Equal(0f, flavor.CanvasGroup.alpha);
        Commands.Run("press Canvas/Goal/Tip");
        Engine.RunSeconds(0.5f);
        // Pressing Tip after the callout has faded does not bring it back.
        Assert.Equal(0f, flavor.CanvasGroup.alpha);
    }

    [Fact]
    public void ASwapThatClearsNothingSwapsBackAndKeepsTheMove()
    {
        StartRound();
        // The bare pattern has no run, so swapping (0, 0) and (1, 0) clears nothing.
        Paint();
        MatchTile a = Board.tiles[0, 0], b = Board.tiles[1, 0];
        Commands.Run("click " + Grid + " " + At(0, 0));
        Commands.Run("click " + Grid + " " + At(1, 0));
        Engine.RunSeconds(0.1f);
        // A tenth of a second in, the tile is mid-swap. After two seconds it is back in the same
        // cell and position.
        Assert.NotEqual(Board.worldPosition(0, 0), a.transform.position);
        Engine.RunSeconds(2);

        Assert.Same(a, Board.tiles[0, 0]);
        Assert.Same(b, Board.tiles[1, 0]);
        Assert.Equal(new Vector2Int(0, 0), a.gridPos);
        Assert.Equal(Board.worldPosition(0, 0), a.transform.position);
        Assert.Equal(0, Match.game.stage);
        Assert.Equal(0f, Match.game.score);
        Assert.True(Match.isMatchInputActive());
    }

    [Fact]
    public void FillStyleTapClearsAGroupAndALoneTileOnlyShakes()
    {
        // The pref is set before boot so the round starts with fill (tap) input.
        PlayerPrefs.SetInt("MATCH_USE_FILL_SOLVER", 1);
        StartRound();
        Assert.False(Match.useTileSwapInput());
        Paint("0,0=5", "1,0=5", "1,1=5");
        // Tapping a lone tile does nothing, and the stage stays 0.
        Tap(5, 5);
        Engine.RunSeconds(1);
        Assert.Equal(0, Match.game.stage);

        Tap(0, 0);
        Engine.RunSeconds(3);
        Assert.Equal(1, Match.game.stage);
        // The L of three 5s scores 30.
        Assert.Equal(30f, Match.game.scoreFromClear);
        Assert.True(Match.isMatchInputActive());
    }

    [Fact]
    public void APowerupDoubleTappedFiresAndScores()
    {
        StartRound();
        Paint("3,3=X");
        // Two taps are needed: the first selects the rocket and the second fires it.
        Tap(3, 3);
        Tap(3, 3);
        Engine.RunSeconds(4);

        Assert.Equal("Zap!", Callout);
        // The row rocket scores 50 on its own, which matches scorePowerup(RocketX).
        Assert.Equal(50f, Match.game.scoreFromPups);
        Assert.Equal(1, Match.game.stage);
        Assert.NotEqual(MatchShapeModel.PowerupType.RocketX, PowerupAt(3, 3));
        Assert.True(Board.isGridStable());
    }

    [Fact]
    public void AfterTheIdleDelayAHintMarksTheOnlySwapThatMakesARun()
    {
        StartRound();
        // The only swap that makes a run is (2, 1) up into (2, 0), which completes row 0 at
        // columns 0 to 2.
        Paint("0,0=5", "1,0=5", "2,1=5");
        Engine.RunSeconds(2.5f);
        Vector3[] cells = { Board.worldPosition(2, 1), Board.worldPosition(2, 0) };
        int most = 0;
        for (int frame = 0; frame < 180; frame++)
        {
            Engine.Step();
            MatchHintView[] hints = Board.background.GetComponentsInChildren<MatchHintView>();
            foreach (MatchHintView hint in hints)
            {
                // Every hint shown over the next 180 frames must sit on one of those two cells.
                Assert.Contains(hint.transform.position, cells);
            }
            most = Mathf.Max(most, hints.Length);
        }
        // At most two hints appear at once, one on each cell.
        Assert.Equal(2, most);
    }

    [Fact]
    public void ABoardLeftWithNoSwapIsClearedAndRefilled()
    {
        StartRound();
        Paint("2,0=5", "3,0=5", "4,1=5");
        Swap(4, 1, 4, 0);
        bool full = false;
        for (int frame = 0; frame < 120 && !full; frame++)
        {
            Engine.Step();
            // The loop waits, up to 120 frames, until the clear has counted and columns 2 to 4 are
            // filled at both the top and bottom rows. Repainting before that could be overwritten
            // by the refill.
            full = Match.game.stage == 1 && Array.TrueForAll(new[] { 2, 3, 4 }, c => Board.tiles[c, 0] != null && Board.tiles[c, 7] != null);
        }
        // The bare pattern leaves no move, which triggers the shuffle.
        Paint();
        Engine.RunSeconds(5);

        Assert.Equal("Shuffle!", Callout);
        MatchGameRunSolver solver = new MatchGameRunSolver();
        solver.setupGrid(Match, Board);
        // A fresh solver confirms the shuffled board has a move again.
        Assert.False(solver.checkBoardLocked());
        Assert.True(Match.isMatchInputActive());
    }

    [Fact]
    public void TheLastGoalTileEndsTheRoundWithTheSummaryTheHighScoreAndASubmittedScore()
    {
        StartRound();
        MatchGoalInstance goal = Match.currentGoal;
        // Two subgoals of 15 each. Setting the progress to 15 and 14 leaves one tile of the second
        // type to go.
        Assert.Equal(new[] { 15, 15 }, goal.subgoalCounts);
        Assert.Equal("15", Match.goalView.subgoalViews[0].countLabel.text);
        goal.subgoalProgress[0] = 15;
        goal.subgoalProgress[1] = 14;
        char kind = (char)('1' + (int)goal.randomTypes[1]);
        // The tile at (2, 7) must differ from the goal kind, so the only run is the one made by
        // the swap.
        char other = kind == '6' ? '5' : '6';
        // Row 7 holds the goal kind at columns 0 and 1, and (2, 6) holds it above (2, 7). Swapping
        // them makes a run of three in row 7.
        Paint("0,7=" + kind, "1,7=" + kind, "2,6=" + kind, "2,7=" + other);
        Swap(2, 6, 2, 7);
        Engine.RunSeconds(12);

        Assert.True(goal.isComplete(Match.game.stage));
        Assert.Equal("All Goals Complete!", Callout);
        MatchScoreSummaryView summary = Match.scoreSummaryView;
        Assert.True(summary.gameObject.activeSelf);
        Assert.Equal("Game Complete", summary.windowTitle.text);
        int score = Mathf.RoundToInt(Match.game.score);
        // The 29 unused moves pay 100 each as the end bonus.
        Assert.Equal(29 * 100f, Match.game.scoreFromBonusMove);
        Assert.Equal(score, PlayerPrefs.GetInt("HIGHSCORE_MATCH"));
        Assert.Equal(score, PlayerPrefs.GetInt("MATCH_TopScoreToday"));
        // The day key stores the day of the year the score was set.
        Assert.Equal(DateTime.Now.DayOfYear, PlayerPrefs.GetInt("MATCH_TopScoreTodayDay"));
        Assert.Equal(score.ToString("N0", System.Globalization.CultureInfo.InvariantCulture), summary.finalScoreLabel.text);
        Assert.False(summary.restartBtn.gameObject.activeSelf);

        // After the replacement the path is Canvas/Summary/mainWindow/Popup/Submit.
        Commands.Run("press Canvas/Summary/Main Window/Popup/Submit".Replace("Main Window", "mainWindow"));
        Engine.RunSeconds(2);
        Assert.Equal(score, SkillzCrossPlatform.FinalScore);
        Assert.False(MultiplayerModel.IsMatchInProgress());
    }

    [Fact]
    public void TheSummarysRatingFormSendsTheRoundsFeedback()
    {
        // The backend is started before the round so the form's request is captured. Its written
        // text is what the last assertions search.
        StringWriter server = StartBackend();
        StartRound();
        Commands.Run("press Canvas/Game/End");
        Commands.Run("press Canvas/EndDialog/Window/EndGame");
        Engine.RunSeconds(6);
        const string Form = "Canvas/Summary/mainWindow/Popup/Rating/";
        Commands.Run("press Canvas/Summary/mainWindow/Popup/Rate");
        Commands.Run("press " + Form + "ThumbUp");
        Engine.RunSeconds(1);
        Commands.Run("press " + Form + "Detail/Feel4");
        Commands.Run("press " + Form + "Detail/TooEasy");
        Commands.Run("type " + Form + "Detail/Note too short");
        Commands.Run("press " + Form + "Detail/Send");

        Assert.Contains("Recorded feedback, good", Debug.Lines);
        // Moves used is the stage maximum minus the moves remaining, and the score is rounded.
        Assert.Contains("notes=too short board=" + Board.boardLayout.name + " goal=" + Match.currentGoal.model.name
            + " score=" + Mathf.RoundToInt(Match.game.score) + " moves=" + (Match.game.stageMax - Match.game.movesRemain)
            + " goalComplete=", server.ToString());
        Assert.Contains("thumbsUp=1 feel=4 tooEasy=1", server.ToString());
    }

    [Fact]
    public void TheLastMoveEndsTheRoundOutOfMoves()
    {
        StartRound();
        // Setting stage 29 makes this swap the 30th and last move.
        Match.game.stage = 29;
        Paint("2,0=5", "3,0=5", "4,1=5");
        Swap(4, 1, 4, 0);
        Engine.RunSeconds(8);
        Assert.Equal("Out of Moves!", Callout);
        Assert.Equal("Out of Moves", Match.scoreSummaryView.windowTitle.text);
        Assert.False(Match.isMatchInputActive());
    }

    [Fact]
    public void PauseBackgroundHelpAndTheMoveWarning()
    {
        StartRound();
        Commands.Run("press Canvas/Game/Pause");
        Assert.True(Match.pauseGameDialog.gameObject.activeSelf);
        Assert.False(Match.isMatchInputActive());
        Commands.Run("press Canvas/PauseDialog/Window/Resume");
        Assert.True(Match.isMatchInputActive());

        Engine.SetApplicationPaused(true);
        // Backgrounding the app stops time, and on return the pause dialog holds input until
        // Resume.
        Assert.False(Match.timeFlowing);
        Engine.SetApplicationPaused(false);
        Assert.False(Match.isMatchInputActive());
        Commands.Run("press Canvas/PauseDialog/Window/Resume");
        Assert.True(Match.isMatchInputActive());

        Commands.Run("press Canvas/Game/Help");
        Assert.True(Match.helpView.gameObject.activeSelf);
        // Opening help marks the first-time help as seen.
        Assert.Equal(1, PlayerPrefs.GetInt("FTUE_seen_MATCH"));
        Commands.Run("press Canvas/Help/Pages/Content/Page/Done");
        Engine.RunSeconds(1);
        Assert.False(Match.helpView.gameObject.activeSelf);
        Assert.True(Match.isMatchInputActive());

        // With stage 19 the next swap is move 20, which leaves 10 moves and triggers the warning
        // and its sound.
        Match.game.stage = 19;
        Paint("2,0=5", "3,0=5", "4,1=5");
        Swap(4, 1, 4, 0);
        Engine.RunSeconds(0.5f);
        MatchMoveWarningView warning = Match.matchTimerView.fxParentBonus.GetComponentInChildren<MatchMoveWarningView>();
        Assert.Equal("10", warning.labelCount.text);
        Assert.True(Match.audioModel.warnMoves10.isPlaying);
    }

    [Fact]
    public void TheGoalsTipShowsTheRoundsMechanicUntilClosed()
    {
        StartRound();
        Engine.RunSeconds(3);
        Commands.Run("press Canvas/Goal/Tip");
        Engine.RunSeconds(15);
        Assert.True(Commands.Find("Canvas/Pregame").activeSelf);
        // The tip adds a cloned explainer under the pregame canvas. Closing it hides the whole
        // pregame.
        Assert.True(Commands.Find("Canvas/Pregame/Explainer/TipMatch3(Clone)").activeSelf);
        Commands.Run("press Canvas/Pregame/Explainer/TipMatch3(Clone)/Close");
        Engine.RunSeconds(1);
        Assert.False(Commands.Find("Canvas/Pregame").activeSelf);
    }

    [Fact]
    public void MergeTapsAndMarksTheComingPowerupOnBigGroups()
    {
        StartRound(AppModel.GameConfig.MergeGame);
        MergeGameController merge = MergeGameController.instance;
        Assert.False(merge.useTileSwapInput());
        // Five 5s at the bottom left form one group, and seven 6s at the top right form another.
        Paint("0,0=5", "1,0=5", "0,1=5", "1,1=5", "2,0=5", "5,5=6", "6,5=6", "7,5=6", "5,6=6", "6,6=6", "7,6=6", "5,7=6");
        Tap(0, 0);
        Engine.RunSeconds(3);

        Assert.Equal(1, merge.game.stage);
        // Tapping the group of five clears five tiles at 15 each and leaves a rocket in the tapped
        // cell.
        Assert.Equal(5 * 15f, merge.game.scoreFromClear);
        Assert.Contains(PowerupAt(0, 0), new[] { MatchShapeModel.PowerupType.RocketX, MatchShapeModel.PowerupType.RocketY });
        Sprite bomb = MatchTileSpawner.instance.shapeCommonBomb.decalSprite;
        // The group of seven already shows the bomb decal on its members before it is tapped. The
        // tile at (4, 4), outside the group, does not.
        Assert.Same(bomb, Board.tiles[6, 6].decal.sprite);
        Assert.Same(bomb, Board.tiles[5, 7].decal.sprite);
        Assert.NotSame(bomb, Board.tiles[4, 4].decal.sprite);
    }

    [Fact]
    public void MergeTilesOutsideAGroupShowNoPowerupDecal()
    {
        StartRound(AppModel.GameConfig.MergeGame);
        // Three taps at random boards change the groups, to catch decals left over from a group
        // that has broken up.
        foreach (int col in new[] { 2, 0, 2 })
        {
            Tap(col, 4);
            Engine.RunSeconds(3);
        }
        int stale = 0;
        for (int c = 0; c < Board.cols; c++)
        {
            for (int r = 0; r < Board.rows; r++)
            {
                MatchTile tile = Board.tiles[c, r];
                // A tile is lone if no in-range orthogonal neighbour has its model. The range
                // check stops out-of-board lookups.
                bool lone = Array.TrueForAll(new[] { (c - 1, r), (c + 1, r), (c, r - 1), (c, r + 1) }, n => !Board.indexInRange(new Vector2Int(n.Item1, n.Item2))
                    || Board.tiles[n.Item1, n.Item2].model != tile.model);
                // A lone tile whose decal is not its own model's decal still shows a powerup
                // marker. Any such tile is counted.
                stale += lone && tile.decal.sprite != tile.model.decalSprite ? 1 : 0;
            }
        }
        Assert.Equal(0, stale);
    }

    // ---- the rules ----

    [Fact]
    public void RunsOfFourAndFiveAndCrossesMakeTheirPowerups()
    {
        StartRound();
        // Moving the 5 from (2, 1) into (2, 0) makes a row-0 run of four, which gives a column
        // rocket worth 20.
        Paint("0,0=5", "1,0=5", "3,0=5", "2,1=5");
        Swap(2, 1, 2, 0);
        Engine.RunSeconds(3);
        Assert.Equal(MatchShapeModel.PowerupType.RocketY, PowerupAt(2, 0));
        Assert.Equal(20f, Match.game.scoreFromClear);

        // Column 7 gets 5s at rows 2, 3, 5 and 6. Moving (6, 4) into the gap makes a vertical run
        // of five, which gives a spinner.
        Paint("7,2=5", "7,3=5", "7,5=5", "7,6=5", "6,4=5");
        Swap(6, 4, 7, 4);
        Engine.RunSeconds(3);
        Assert.True(OnBoard(MatchShapeModel.PowerupType.Spinner));

        // Swapping (4, 7) into (3, 7) makes a row-7 run at columns 1 to 3 crossing the column-3
        // run at rows 5 to 7, which gives a bomb.
        Paint("3,5=6", "3,6=6", "1,7=6", "2,7=6", "4,7=6");
        Swap(4, 7, 3, 7);
        Engine.RunSeconds(3);
        Assert.True(OnBoard(MatchShapeModel.PowerupType.Bomb));
    }

    [Fact]
    public void SwappingTwoPowerupsCombinesThem()
    {
        StartRound();
        Paint("3,3=X", "4,3=B");
        Swap(3, 3, 4, 3);
        Engine.RunSeconds(5);
        Assert.Equal("Zap Bomb!", Callout);
        // Combining a rocket with a bomb scores 500 as a combo.
        Assert.Equal(500f, Match.game.scoreFromComboPups);
    }

    [Fact]
    public void FillGroupsOfFiveSevenAndNineMakeRocketBombAndSpinner()
    {
        PlayerPrefs.SetInt("MATCH_USE_FILL_SOLVER", 1);
        StartRound();
        // Seven 5s in row 0 make a fill group of seven, which gives a bomb at the tapped cell and
        // scores 7 × 20.
        Paint("0,0=5", "1,0=5", "2,0=5", "3,0=5", "4,0=5", "5,0=5", "6,0=5");
        Tap(3, 0);
        Engine.RunSeconds(3);
        Assert.Equal(MatchShapeModel.PowerupType.Bomb, PowerupAt(3, 0));
        Assert.Equal(7 * 20f, Match.game.scoreFromClear);

        // Eight 6s along row 7 plus (7, 6) make a group of nine, which gives a spinner.
        Paint("0,7=6", "1,7=6", "2,7=6", "3,7=6", "4,7=6", "5,7=6", "6,7=6", "7,7=6", "7,6=6");
        Tap(0, 7);
        Engine.RunSeconds(3);
        Assert.Equal(MatchShapeModel.PowerupType.Spinner, PowerupAt(0, 7));

        Paint("2,4=B", "3,4=B");
        // Tapping one of two adjacent bombs fires both together.
        Tap(2, 4);
        Engine.RunSeconds(5);
        Assert.Equal("Double Boom!", Callout);
    }

    [Fact]
    public void ABoardIsLockedOnlyWhenNoSwapMakesARun()
    {
        StartRound();
        MatchGameRunSolver solver = new MatchGameRunSolver();
        // The solver is set up before painting and still sees the repainted tiles, because Paint
        // swaps models in place.
        solver.setupGrid(Match, Board);
        Paint();
        Assert.True(solver.checkBoardLocked());
        Paint("0,0=5", "1,0=5", "2,1=5");
        Assert.False(solver.checkBoardLocked());
    }

    [Fact]
    public void TheSessionScoresRunsCrossesFillsPowerupsAndSubgoals()
    {
        MatchGameSession game = new MatchGameSession();
        Assert.Equal(10f, game.scoreRun(3));
        Assert.Equal(20f, game.scoreRun(4));
        Assert.Equal(50f, game.scoreRun(6));
        // Crosses pay more than plain runs: scoreCross(3) gives 90 against scoreRun(3)'s 10.
        Assert.Equal(90f, game.scoreCross(3));
        Assert.Equal(300f, game.scoreCross(5));
        Assert.Equal(40f, game.scoreFill(4));
        Assert.Equal(75f, game.scoreFill(5));
        Assert.Equal(140f, game.scoreFill(7));
        Assert.Equal(225f, game.scoreFill(9));
        Assert.Equal(50f, game.scorePowerup(MatchShapeModel.PowerupType.RocketX));
        // The rocket's 50 counts toward the single-powerup total.
        Assert.Equal(50f, game.scoreFromPups);
        Assert.Equal(2000f, game.scorePowerup(MatchShapeModel.PowerupType.DoubleSpinner));
        game.scorePowerup(MatchShapeModel.PowerupType.Bomb);
        // After the double spinner and bomb calls the combo total is 2075.
        Assert.Equal(2075f, game.scoreFromComboPups);
        Assert.Equal(3000f, game.scoreSubgoalComplete(1));
        Assert.Equal(1000f, game.scoreSubgoalComplete(3));
        // Completing subgoals sets the second-goal flag.
        Assert.True(game.goalScored2);
    }
}
