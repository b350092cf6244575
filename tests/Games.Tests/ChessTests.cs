// Chessy and Chess Blitz, played from the start through the player's scene builders and typed commands:
// a Chessy round to the goal, a Chess Blitz round with turns, a capture, pause and the end dialog, the
// time out of both, and the move rules, path generation and bonuses the rounds rest on.
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Chessy;
using ChessBlitz;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ChessTests : EngineTest
{
    /// <summary>
    /// Board of the current round, indexed [col, row]; Start takes it from the title's grid
    /// singleton, and Clear and Put edit it directly.
    /// </summary>
    ChessPiece[,] pieces;
    /// <summary>
    /// Background cells in a flat array, row by row: cell (col, row) is at row * cols + col.
    /// </summary>
    Image[] cells;
    int cols;

    void Start(AppModel.GameConfig title, string command = "play")
    {
        // The grids are read only after the two seconds, once the command has brought up the
        // board.
        Program.Boot(title);
        Commands.Run(command);
        Engine.RunSeconds(2f);
        if (title == AppModel.GameConfig.Chessy)
        {
            pieces = ChessyGameGrid.Instance.pieces;
            cells = ChessyGameGrid.Instance.backgroundCells;
            cols = ChessyGameGrid.Instance.cols;
        }
        else
        {
            pieces = ChessBlitzGameGrid.Instance.pieces;
            cells = ChessBlitzGameGrid.Instance.backgroundCells;
            cols = ChessBlitzGameGrid.Instance.cols;
        }
    }

    string At(GridPosition p)
    {
        Vector3 w = cells[p.row * cols + p.col].transform.position;
        // Invariant culture keeps a dot as the decimal mark, so the two numbers stay apart in the
        // command text.
        return string.Format(CultureInfo.InvariantCulture, "{0} {1}", w.x, w.y);
    }

    static GridPosition P(int col, int row)
    {
        return new GridPosition { col = col, row = row };
    }

    // Taps the piece, then the cell (or drags it there); true when the piece stands there afterwards.
    // A piece the taps left selected is tapped once more, which deselects it.
    bool Move(GridPosition from, GridPosition to, bool drag = false)
    {
        ChessPiece piece = pieces[from.col, from.row];
        if (drag)
        {
            // One drag from cell centre to cell centre; the other branch taps both cells instead.
            Commands.Run("drag Canvas/Board " + At(from) + " " + At(to));
        }
        else
        {
            Commands.Run("click Canvas/Board " + At(from));
            Commands.Run("click Canvas/Board " + At(to));
        }
        Engine.RunSeconds(0.8f);
        // A six-column board is treated as Chessy's, any other as Chess Blitz's.
        MonoBehaviour grid = cols == 6 ? (MonoBehaviour)ChessyGameGrid.Instance : ChessBlitzGameGrid.Instance;
        // selectedPiece is private, so it is read by reflection; a refused move can leave a piece
        // selected, and tapping it again clears that so the next Move starts clean.
        ChessPiece selected = (ChessPiece)grid.GetType().GetField("selectedPiece", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(grid);
        if (selected != null)
        {
            Commands.Run("click Canvas/Board " + At(selected.gridPosition));
        }
        // Both the board slot and the piece's own gridPosition must show the move; a refused move
        // leaves pieces[to] empty or holding another piece.
        return pieces[to.col, to.row] == piece && piece.gridPosition == to;
    }

    // Takes every piece off the board but those kept.
    void Clear(params ChessPiece[] keep)
    {
        for (int c = 0; c < pieces.GetLength(0); c++)
        {
            for (int r = 0; r < pieces.GetLength(1); r++)
            {
                // Kept pieces are compared by reference; the others are hidden and their slots
                // nulled, so the grid sees empty cells.
                if (pieces[c, r] != null && System.Array.IndexOf(keep, pieces[c, r]) < 0)
                {
                    pieces[c, r].gameObject.SetActive(false);
                    pieces[c, r] = null;
                }
            }
        }
    }

    // A pooled piece put on a cell as the boards put theirs.
    ChessPiece Put(int col, int row, ChessPieceEnum type, ChessTeamEnum team = ChessTeamEnum.Computer)
    {
        // A spawned piece is placed on the cell's world position and entered in pieces so the move
        // rules see it.
        ChessPiece piece = ChessPieceSpawner.instance.SpawnTile();
        piece.transform.position = cells[row * cols + col].transform.position;
        piece.gridPosition = P(col, row);
        piece.SetType(type);
        piece.SetTeam(team);
        pieces[col, row] = piece;
        return piece;
    }

    static string Text(string path)
    {
        return Commands.Find(path).GetComponent<Text>().text;
    }

    [Fact]
    public void ChessyRoundMovesUndoesAndWalksTheKingToTheGoalForTheBonuses()
    {
        Start(AppModel.GameConfig.Chessy);
        ChessyGameController game = Object.FindObjectOfType<ChessyGameController>();
        TMPro.TMP_Text movesLeft = ((ChessTimerView)game.timerView).movesValue;
        // A Chessy round starts with 100 moves.
        Assert.Equal("100", movesLeft.text);
        List<GridPosition> path = ChessyGameGrid.Instance.pathPositions;
        Assert.Equal(ChessPieceEnum.King, pieces[path[0].col, path[0].row].Type);

        // Some piece can slide into one of the two empty cells.
        GridPosition from = default, to = default;
        bool moved = false;
        // Tries every piece but king and goal against every empty cell until one move is accepted;
        // refused taps use no moves, since the counter then reads 99.
        for (int i = 0; i < cols * cols && !moved; i++)
        {
            from = P(i % cols, i / cols);
            ChessPiece piece = pieces[from.col, from.row];
            if (piece == null || piece.Type == ChessPieceEnum.King || piece.Type == ChessPieceEnum.Goal)
            {
                continue;
            }
            for (int e = 0; e < cols * cols && !moved; e++)
            {
                to = P(e % cols, e / cols);
                moved = pieces[to.col, to.row] == null && Move(from, to);
            }
        }
        Assert.True(moved);
        Assert.Equal("99", movesLeft.text);
        Assert.Equal(1, game.session.totalMoves);
        Assert.True(game.undoButton.interactable);

        // Undo puts the piece back, returns the move and disables the button; the same move is
        // then made again by dragging.
        Commands.Run("press Canvas/Undo");
        Engine.RunSeconds(0.5f);
        Assert.Null(pieces[to.col, to.row]);
        Assert.Equal("100", movesLeft.text);
        Assert.False(game.undoButton.interactable);
        Assert.True(Move(from, to, true));

        // The way cleared, the king walks two path cells a tap up to the goal.
        ChessPiece king = pieces[path[0].col, path[0].row];
        ChessPiece goal = pieces[path[20].col, path[20].row];
        Clear(king, goal);
        float before = game.session.score;
        // Each tap sends the king two path cells ahead and i follows kingsPathIndex, so i runs 0,
        // 2, ..., 18 and the king ends on the goal cell path[20].
        for (int i = 0; i < 20; i = ChessyGameGrid.Instance.kingsPathIndex)
        {
            Assert.True(Move(path[i], path[i + 2]));
        }
        // Twenty path cells score: the first, one move after the piece move, 500, and the other 19
        // 800 each, by the tiers the last test lists; the end bonuses are taken out before
        // comparing.
        Assert.Equal(before + 500 + 800 * 19, game.session.score - game.session.timeBonus - game.session.movesBonus, 0);
        Engine.RunSeconds(3f);
        Assert.Equal("Game Complete", Text("Canvas/Summary/Window/Title"));
        Assert.True(game.session.timeBonus > 0);
        // 100 moves less the one piece move and the 20 king steps leaves 79, times 100 is 7,900,
        // shown with a thousands separator.
        Assert.Equal(100 * (100 - 1 - 20), game.session.movesBonus);
        Assert.Equal("7,900", Text("Canvas/Summary/Window/MoveValue"));
        // The rounded final score is stored under this high-score key.
        Assert.Equal(Mathf.RoundToInt(game.session.score), PlayerPrefs.GetInt("HIGHSCORE_sweeper"));
    }

    [Fact]
    public void ChessBlitzRoundTakesTurnsCapturesPausesAndEndsOnTheEndGameSignal()
    {
        Start(AppModel.GameConfig.ChessBlitz);
        TMPro.TMP_Text turn = Object.FindObjectOfType<TurnIndicator>().TurnValueLabel;
        Assert.Equal("PLAYER", turn.text);
        // The player moves first, so a computer pawn on row 6 cannot be moved.
        Assert.False(Move(P(4, 6), P(4, 4)));

        // A player pawn may step two from its first row; the turn then passes.
        Assert.True(Move(P(4, 1), P(4, 3)));
        Assert.Equal("COMPUTER", turn.text);
        // Keeps the player pawn at (1, 1), the pawn just moved and the pieces at (3, 7) and (4,
        // 7), then adds a computer bishop on (3, 5).
        Clear(pieces[1, 1], pieces[4, 3], pieces[3, 7], pieces[4, 7]);
        ChessPiece bishop = Put(3, 5, ChessPieceEnum.Bishop);
        // Player pieces cannot move on the computer's turn; the bishop's diagonal to (0, 2)
        // crosses the empty (2, 4) and (1, 3).
        Assert.False(Move(P(1, 1), P(1, 2)));
        Assert.True(Move(P(3, 5), P(0, 2)));
        Assert.Equal("PLAYER", turn.text);

        // The pawn takes the bishop diagonally, and the taken piece is hidden.
        Assert.True(Move(P(1, 1), P(0, 2), true));
        Assert.False(bishop.gameObject.activeSelf);
        Assert.Equal("COMPUTER", turn.text);

        ChessBlitzGameController game = Object.FindObjectOfType<ChessBlitzGameController>();
        // While paused the dialog is fully shown and the clock, already below 3:00, stays put for
        // five seconds; resuming hides the dialog and gives input back.
        Commands.Run("press Canvas/Pause");
        CanvasGroup pause = Commands.Find("Canvas/PauseDialog").GetComponent<CanvasGroup>();
        Assert.Equal(1f, pause.alpha);
        string clock = game.timerView.timer.text;
        Assert.NotEqual("3:00", clock);
        Engine.RunSeconds(5f);
        Assert.Equal(clock, game.timerView.timer.text);
        Commands.Run("press Canvas/PauseDialog/Dialog/Resume");
        Engine.RunSeconds(1f);
        Assert.Equal(0f, pause.alpha);
        Assert.True(game.isInputActive());

        // The end button asks for confirmation; confirming ends the round with a final value of 0.
        Commands.Run("press Canvas/End");
        Engine.RunSeconds(0.5f);
        Assert.Equal(1f, Commands.Find("Canvas/EndDialog").GetComponent<CanvasGroup>().alpha);
        Commands.Run("press Canvas/EndDialog/Dialog/Confirm");
        Engine.RunSeconds(3f);
        Assert.Equal("Game Over", Text("Canvas/Summary/Window/Title"));
        Assert.Equal("0", Text("Canvas/Summary/Window/FinalValue"));
    }

    [Fact]
    public void ChessBlitzSecondRoundAfterQuittingHomeShowsWhoseTurnItIs()
    {
        // Ends a round, quits home from the summary and plays again; the new round's turn label
        // must read PLAYER.
        Start(AppModel.GameConfig.ChessBlitz);
        Commands.Run("press Canvas/End");
        Commands.Run("press Canvas/EndDialog/Dialog/Confirm");
        Engine.RunSeconds(3f);
        Commands.Run("press Canvas/Summary/Window/Quit");
        Engine.RunSeconds(3f);
        Commands.Run("play");
        Engine.RunSeconds(2f);
        Assert.Equal("PLAYER", Object.FindObjectOfType<TurnIndicator>().TurnValueLabel.text);
    }

    [Fact]
    public void BothRoundsEndOnTimeOutWithTheSummary()
    {
        foreach (AppModel.GameConfig title in new[] { AppModel.GameConfig.Chessy, AppModel.GameConfig.ChessBlitz })
        {
            // Each title starts from a reset engine.
            Engine.Reset();
            Start(title);
            // 185 s outruns the 3:00 Chess Blitz clock, and Chessy's round ends the same way, with
            // time and move values of 0.
            Engine.RunSeconds(185f);
            Assert.Equal("Time's Up", Text("Canvas/Summary/Window/Title"));
            Assert.Equal("0", Text("Canvas/Summary/Window/TimeValue"));
            Assert.Equal("0", Text("Canvas/Summary/Window/MoveValue"));
        }
    }

    [Fact]
    public void ChessyPiecesSlideLikeChessPiecesIntoEmptyCellsOnly()
    {
        Start(AppModel.GameConfig.Chessy);
        // An empty board with four pieces: rook (0, 5), knight (0, 3), bishop (1, 4), queen (2,
        // 3).
        Clear();
        Put(0, 5, ChessPieceEnum.Rook);
        Put(0, 3, ChessPieceEnum.Knight);
        Put(1, 4, ChessPieceEnum.Bishop);
        Put(2, 3, ChessPieceEnum.Queen);
        // The rook cannot pass the knight at (0, 3), leave its lines for (2, 4) or land on a
        // piece; (5, 5) along its row is open.
        Assert.False(Move(P(0, 5), P(0, 2)));
        Assert.False(Move(P(0, 5), P(2, 4)));
        Assert.False(Move(P(0, 5), P(0, 3)));
        Assert.True(Move(P(0, 5), P(5, 5)));

        // The knight moves only in an L: (1, 5) is one column and two rows away, (1, 2) is not,
        // and the queen's cell is taken.
        Assert.False(Move(P(0, 3), P(1, 2)));
        Assert.True(Move(P(0, 3), P(1, 5)));
        Assert.False(Move(P(1, 5), P(2, 3)));

        // The bishop's way to (4, 1) is blocked by the queen at (2, 3); (0, 5), emptied by the
        // rook, is one diagonal step.
        Assert.False(Move(P(1, 4), P(4, 1)));
        Assert.True(Move(P(1, 4), P(0, 5)));
        // (3, 5) is on no line from the queen; (0, 1) is two diagonal steps over the empty (1, 2),
        // and from there (0, 4) is straight up over cells the knight left.
        Assert.False(Move(P(2, 3), P(3, 5)));
        Assert.True(Move(P(2, 3), P(0, 1)));
        Assert.True(Move(P(0, 1), P(0, 4)));
    }

    [Fact]
    public void ChessyKingWalksOnlyAlongThePath()
    {
        // The callouts stay bound only in this game type.
        SkillzCrossPlatform.Rules["gameType"] = "NoMoveBonus";
        Start(AppModel.GameConfig.Chessy, "multiplayer");
        List<GridPosition> path = ChessyGameGrid.Instance.pathPositions;
        ChessPiece king = pieces[path[0].col, path[0].row];
        Clear(king, pieces[path[20].col, path[20].row]);
        // A rook on the first path cell keeps the king from that cell and from passing it to
        // path[2].
        ChessPiece rook = Put(path[1].col, path[1].row, ChessPieceEnum.Rook);
        Assert.False(Move(path[0], path[1]));
        Assert.False(Move(path[0], path[2]));
        rook.gameObject.SetActive(false);
        pieces[path[1].col, path[1].row] = null;

        // Three cells ahead is too far, and an adjacent cell off the path is refused.
        Assert.False(Move(path[0], path[3]));
        List<GridPosition> off = new List<GridPosition>();
        for (int i = 0; i < cols * cols; i++)
        {
            GridPosition p = P(i % cols, i / cols);
            if (!path.Contains(p) && Mathf.Abs(p.col - path[0].col) <= 1 && Mathf.Abs(p.row - path[0].row) <= 1)
            {
                off.Add(p);
            }
        }
        Assert.NotEmpty(off);
        Assert.False(Move(path[0], off[0]));
        // The king may step back along the path and take two cells in one move, which leaves
        // kingsPathIndex at 2.
        Assert.True(Move(path[0], path[1]));
        Assert.True(Move(path[1], path[0]));
        Assert.True(Move(path[0], path[2]));
        Assert.Equal(2, ChessyGameGrid.Instance.kingsPathIndex);

        // A king move straight after one that earned 300 (its first step counted as a move) is called
        // out with the third tier's text.
        Assert.True(Move(path[2], path[3]));
        Assert.Equal("GREAT", Commands.Find("Canvas/MoveCallout/Flavor").GetComponent<TMPro.TMP_Text>().text);
    }

    [Fact]
    public void ChessBlitzUndoGivesTheMoveBack()
    {
        Start(AppModel.GameConfig.ChessBlitz);
        ChessBlitzGameController game = Object.FindObjectOfType<ChessBlitzGameController>();
        TMPro.TMP_Text turn = Object.FindObjectOfType<TurnIndicator>().TurnValueLabel;
        ChessPiece pawn = pieces[4, 1];
        // Undo returns the same pawn to (4, 1), gives the turn back and disables itself; a
        // one-step pawn move is then allowed.
        Assert.True(Move(P(4, 1), P(4, 3)));
        Assert.True(game.undoButton.interactable);
        Commands.Run("press Canvas/Undo");
        Engine.RunSeconds(0.8f);
        Assert.Same(pawn, pieces[4, 1]);
        Assert.Equal("PLAYER", turn.text);
        Assert.False(game.undoButton.interactable);
        Assert.True(Move(P(4, 1), P(4, 2)));
        Assert.Equal("COMPUTER", turn.text);
    }

    [Fact]
    public void ChessBlitzPiecesMoveAndCaptureByChessRules()
    {
        Start(AppModel.GameConfig.ChessBlitz);
        Clear();
        ChessPiece knight = Put(0, 2, ChessPieceEnum.Knight);
        Put(1, 1, ChessPieceEnum.Pawn, ChessTeamEnum.Player);
        Put(1, 3, ChessPieceEnum.Rook);
        Put(6, 6, ChessPieceEnum.Pawn);
        Put(4, 0, ChessPieceEnum.King, ChessTeamEnum.Player);
        ChessPiece bishop = Put(1, 5, ChessPieceEnum.Bishop, ChessTeamEnum.Player);
        Put(3, 5, ChessPieceEnum.Queen);

        // Player: a pawn goes forward, two only from its first row, and sideways only to capture.
        Assert.False(Move(P(1, 1), P(1, 0)));
        // (1, 0) is backwards, (2, 2) a sideways step onto nothing, and the two-step to (1, 3)
        // lands on the rook, which is not taken straight ahead; (0, 2) takes the knight.
        Assert.False(Move(P(1, 1), P(2, 2)));
        Assert.False(Move(P(1, 1), P(1, 3), true));
        Assert.True(Move(P(1, 1), P(0, 2), true));
        Assert.False(knight.gameObject.activeSelf);

        // Computer: its pawns go down the board.
        Assert.False(Move(P(6, 6), P(6, 7)));
        // (6, 6) is this pawn's first row, so it may step two down to (6, 4).
        Assert.True(Move(P(6, 6), P(6, 4)));

        // On the player's turn, the pawn now at (0, 2) may not step two, and the king moves one
        // cell, here diagonally to (5, 1).
        Assert.False(Move(P(0, 2), P(0, 4)));
        Assert.False(Move(P(4, 0), P(4, 2)));
        Assert.True(Move(P(4, 0), P(5, 1)));

        // Computer: a rook stops at the first piece, takes it if it is the other side's, never its own.
        Assert.False(Move(P(1, 3), P(1, 7), true));
        Assert.False(Move(P(1, 3), P(3, 5), true));
        Assert.True(Move(P(1, 3), P(1, 5), true));
        Assert.False(bishop.gameObject.activeSelf);
        Assert.False(Move(P(1, 5), P(3, 5), true));
    }

    [Fact]
    public void ChessyPathRepeatsFromItsSeedAndStepsLikeAKing()
    {
        List<GridPosition>[] paths = new List<GridPosition>[2];
        // Two runs, each from a reset engine and reset platform state, boot Chessy in multiplayer
        // and copy the path.
        for (int run = 0; run < 2; run++)
        {
            Engine.Reset();
            SkillzCrossPlatform.Reset();
            Program.Boot(AppModel.GameConfig.Chessy);
            Commands.Run("multiplayer");
            Engine.RunSeconds(2f);
            paths[run] = new List<GridPosition>(ChessyGameGrid.Instance.pathPositions);
        }
        // Both paths match: 21 cells starting in column 0, none repeated, each one king step (one
        // cell in any of eight directions) from the last.
        Assert.Equal(paths[0], paths[1]);
        List<GridPosition> path = paths[0];
        Assert.Equal(21, path.Count);
        Assert.Equal(0, path[0].col);
        Assert.Equal(path.Count, new HashSet<GridPosition>(path).Count);
        for (int i = 1; i < path.Count; i++)
        {
            Assert.True(Mathf.Abs(path[i].col - path[i - 1].col) <= 1 && Mathf.Abs(path[i].row - path[i - 1].row) <= 1);
        }
    }

    [Fact]
    public void ChessyKingBonusFallsWithTheMovesSinceTheLastKingMoveAndEndBonusesPayTimeAndMovesLeft()
    {
        ChessyGameSession session = new ChessyGameSession();
        session.InitializeMoveTiers(ChessyGameController.GameTypeEnum.Default);
        List<int> bonuses = new List<int>();
        List<int> penalties = new List<int>();
        // For 0 to 7 moves since the last king move, records what a piece move and a king advance
        // each score.
        for (int moves = 0; moves < 8; moves++)
        {
            session.countMoves(moves);
            penalties.Add(session.ScorePieceMoved());
            bonuses.Add(session.ScoreKingAdvanced());
        }
        // A piece move costs nothing up to four moves, then 50 or 100; a king advance pays 800,
        // 500, 300, 200, 100 for 0 to 4 moves and after that the piece-move penalty.
        Assert.Equal(new[] { 0, 0, 0, 0, 0, -50, -100, -100 }, penalties);
        Assert.Equal(new[] { 800, 500, 300, 200, 100, -50, -100, -100 }, bonuses);
        // 1650 is the sum of the king list: 1900 in bonuses less 250 in penalties.
        Assert.Equal(1650f, session.score);

        // 10 s left pays 150 and 7 moves left 700, both added to the score: 1650 + 150 + 700 =
        // 2500.
        session.ScoreTimeBonus(10f);
        session.ScoreMovesBonus(7);
        Assert.Equal(150f, session.timeBonus);
        Assert.Equal(700f, session.movesBonus);
        Assert.Equal(2500f, session.score);
    }
}
