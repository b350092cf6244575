/*
 * Lays out an 8x8 board of UI cells, places player and computer pieces on it, checks moves for
 * each piece type, and turns taps and drags into moves. SetupGrid must run before any input: it
 * places, sizes and colours the cells, clears highlights and fills `pieces`. Pieces are indexed
 * [col, row], while background cells use the flat index col + cols * row. A tap or drag selects a
 * piece of session.currentTurnTeam into selectedPiece; a drag picks a target in emptyCellPos, and
 * pointer-up commits it. Moves run as coroutines that update `pieces` and raise capture and move
 * signals through GlobalContext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using static Anims;

namespace ChessBlitz {

public class ChessBlitzGameGrid : MonoBehaviour,
	IPointerDownHandler, IPointerUpHandler,
	IDragHandler {

	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened grid.
	/// </summary>
	public static ChessBlitzGameGrid Instance;


	/// <summary>
	/// SetupGrid and ConvertBackgroundCells overwrite this and cols with 8, so the inspector values
	/// do not last past setup.
	/// </summary>
	[FoldoutGroup("Settings")]
	public int rows = 10;
	[FoldoutGroup("Settings")]
	public int cols = 8;

	[FoldoutGroup("Refs")]
	public Transform background;
	[FoldoutGroup("Refs")]
	public Transform backgroundFrame;
	[FoldoutGroup("Refs")]
	public Vector2 backgroundSz;
	/// <summary>
	/// Flat array read as col + cols * row, with row 0 at the bottom. It must hold at least cols *
	/// rows entries; ConvertBackgroundCells deactivates the rest.
	/// </summary>
	[FoldoutGroup("Refs")]
	public Image[] backgroundCells;
	/// <summary>
	/// Indexed in parallel with glowCounts by glowIndex. OnPointerUp treats an active glows[0] as
	/// the sign that a drag found a target cell.
	/// </summary>
	[FoldoutGroup("Refs")]
	public SelectionGlowView[] glows;
	[FoldoutGroup("Refs")]
	public SelectionCountView[] glowCounts;
	[FoldoutGroup("Refs")]
	public RectTransform gridFitParent;
	[FoldoutGroup("Refs")]
	public Transform tileParent;
	[FoldoutGroup("Refs")]
	public TimedGameController gameController;
	[FoldoutGroup("Refs")]
	public BackgammonAudioModel audioModel;

	[FoldoutGroup("Settings")]
	public Vector2 cellSize;
	[FoldoutGroup("Settings")]
	public Vector2 cellSpacing;

	/// <summary>
	/// Indexed [col, row]; null marks an empty square. MoveToGridPos keeps it in step with each
	/// piece's gridPosition.
	/// </summary>
	[HideInInspector]
	public ChessPiece[,] pieces;

	private Vector3[] uniformPoints;
	private ChessPiece selectedPiece;
	private List<GridPosition> gridPositions;
	/// <summary>
	/// Drag target chosen in OnDrag and committed in OnPointerUp; the code lets it hold an occupied
	/// cell, which makes a capture.
	/// </summary>
	private GridPosition emptyCellPos;
	private ChessBlitzGameSession session;
	/// <summary>
	/// Shared buffer that CanMoveToCell clears and refills with only the destination, so it holds
	/// one entry after each call.
	/// </summary>
	private List<GridPosition> movePositions = new List<GridPosition>(3);

	private RectTransform mTransform;

	private float tilePressedTime;
	private SweeperTile pressedTile;
	/// <summary>
	/// Set when OnDrag shows a target and cleared at the end of every pointer-up that passes the
	/// input check.
	/// </summary>
	private bool isDragged;
	private int seed;

	public Button nextBoardButton;
    public Sprite cellImage;
    public Color darkColor, lightColor;
    /// <summary>
    /// Column count at which cells keep their authored size; ConvertBackgroundCells scales cells by
    /// baseCols / cols, which is 1 for 8 columns.
    /// </summary>
    private int baseCols = 8;

	void Awake() {
		Instance = this;
		// The cast needs the component to sit on a RectTransform; ComputeGridSize repeats it in
		// case it runs before Awake.
		mTransform = (RectTransform) transform;
		gridPositions = new List<GridPosition>(8);
	}

	void Start() {
	}

	/// <summary>
	/// Rebuilds the board from scratch for a session and ignores reuseBoard. The player fills rows
	/// 0 and 1, and the computer gets a queen, a king and five random pieces on rows 5 to 7.
	/// </summary>
	public virtual void SetupGrid(ChessBlitzGameSession session, bool reuseBoard = false) {

		this.session = session;

		// Settings
		cols = rows = 8;
		// Must come before piece spawning, because SpawnChessPiece copies each cell's position and
		// scale, and before the colouring, which reads cols and rows.
		ConvertBackgroundCells(cols, rows);
		ComputeGridSize();

        // Board background settings
        UpdateBackgroundTextures();

		// Reset glows
		ResetGlows();

		// Reset the current board
		pieces = new ChessPiece[cols, rows];

		// Paint the board
		var r = 1;

        // Pawn Row
        for (var c = 0; c < cols; c++) {
            // Player pawns fill row 1, which is the starting row that CanPawnMoveTo requires for a
            // double step.
            AddChessPieceToBoard(c, r, ChessPieceEnum.Pawn, ChessTeamEnum.Player);
        }

        // The player's back rank is row 0.
        r = 0;

		// Spawn Rooks
		AddChessPieceToBoard(0, r, ChessPieceEnum.Rook, ChessTeamEnum.Player);
		AddChessPieceToBoard(7, r, ChessPieceEnum.Rook, ChessTeamEnum.Player);

		// Spawn knights
		AddChessPieceToBoard(1, r, ChessPieceEnum.Knight, ChessTeamEnum.Player);
		AddChessPieceToBoard(6, r, ChessPieceEnum.Knight, ChessTeamEnum.Player);

		// Spawn Bishops
		AddChessPieceToBoard(2, r, ChessPieceEnum.Bishop, ChessTeamEnum.Player);
		AddChessPieceToBoard(5, r, ChessPieceEnum.Bishop, ChessTeamEnum.Player);

		// Spawn Queen, King
		AddChessPieceToBoard(3, r, ChessPieceEnum.King, ChessTeamEnum.Player);
		// The player's king is on column 3 and queen on column 4; the computer's pair on row 7 is
		// swapped, with the queen on 3 and the king on 4.
		AddChessPieceToBoard(4, r, ChessPieceEnum.Queen, ChessTeamEnum.Player);

        // Goal
        AddChessPieceToBoard(3, 7, ChessPieceEnum.Queen, ChessTeamEnum.Computer);
        AddChessPieceToBoard(4, 7, ChessPieceEnum.King, ChessTeamEnum.Computer);

		// Hidden pieces
		var emptyPositions = new List<GridPosition>();
		// Eight candidate squares around the computer's king and queen; five are drawn below, so
		// three stay empty.
		emptyPositions.Add(new GridPosition{ col = 2, row = 7 });
		emptyPositions.Add(new GridPosition{ col = 5, row = 7 });
        emptyPositions.Add(new GridPosition{ col = 2, row = 6 });
        emptyPositions.Add(new GridPosition{ col = 3, row = 6 });
        emptyPositions.Add(new GridPosition{ col = 4, row = 6 });
        emptyPositions.Add(new GridPosition{ col = 5, row = 6 });
        emptyPositions.Add(new GridPosition{ col = 3, row = 5 });
        emptyPositions.Add(new GridPosition{ col = 4, row = 5 });

		// Each pass draws a square and a piece type, places a computer piece there and removes the
		// square from the candidates.
		for (int n = 0; n < 5; n++) {
            var i = MultiplayerModel.Random.Range(0, emptyPositions.Count);
            var p = emptyPositions[i];
            var type = (ChessPieceEnum) MultiplayerModel.Random.Range(0, 4);
            AddChessPieceToBoard(p.col, p.row, type, ChessTeamEnum.Computer);
            // Removing the used square keeps later draws from placing two pieces on one cell.
            emptyPositions.Remove(p);
        }
	}

	/// <summary>
	/// Returns a random cell in column col that is empty or holds a piece other than Goal or King.
	/// The column needs at least one such cell, or the reroll loop never ends.
	/// </summary>
	public GridPosition GetPositionOfEmptyIn(int col) {
        var row = MultiplayerModel.Random.Range(0, rows);
        var empty = pieces[col, row];
        while (empty != null && (empty.Type == ChessPieceEnum.Goal || empty.Type == ChessPieceEnum.King)) {
            row = MultiplayerModel.Random.Range(0, rows);
            empty = pieces[col, row];
        }
        return new GridPosition{ col = col, row = row };
    }

	/// <summary>
	/// Raises alpha at a fixed rate of (1 - start) / duration per second. For example, start 0.25
	/// and duration 0.5 gives 1.5 per second, so alpha reaches 1 in about half a second. An alpha
	/// already at 1 ends the fade at once.
	/// </summary>
	IEnumerator FadeInCanvasGroup(CanvasGroup cg, float duration) {
		var start = cg.alpha;
		var delta = 1.0f - start;
		var step = delta / duration;
		while (cg.alpha < 1.0f) {
			cg.alpha += step * Time.deltaTime;
			yield return 0;
		}
	}
	/// <summary>
	/// Lifts the rect by yAmount over 0.2 s with ease-out, holds for 0.1 s, drops back over 0.05 s
	/// with ease-in, and then plays the placed sound.
	/// </summary>
	IEnumerator MoveUpAndBack(RectTransform transform, float yAmount) {
		var start = transform.localPosition;
		var end = transform.localPosition + new Vector3(0, yAmount, 0);
		yield return Anims.localMove(transform, start, end, 0.2f, 0, Modes.EaseOut);
		yield return new WaitForSeconds(0.1f);
		yield return Anims.localMove(transform, end, start, 0.05f, 0, Modes.EaseIn);
        audioModel.Play(audioModel.playerCheckPlaced);
	}

	// --------------------------------//
	// 				Glows 			   //
	// --------------------------------//
	public void ShowGlowAt(GridPosition gridPosition, ChessPiece piece = null, int moveCount = 0, bool isValidMove = true, int glowIndex = 0) {
		// Puts glow glowIndex over the cell at row * cols + col and stores whether the move is
		// valid. A count badge appears only for a piece with a team, a valid move and a positive
		// moveCount.
		var glow = glows[glowIndex];
		var bgPos = gridPosition;
		glow.transform.position = backgroundCells[bgPos.row * cols + bgPos.col].transform.position;
		glow.gameObject.Activate();
		glow.IsValidMove = isValidMove;

		// Soft deactivate of the icon
		if (piece == null) {
			// With a piece but an invalid move, the icon keeps whatever state it had before.
			glow.IconImage.gameObject.Deactivate();
		} else {
            if (isValidMove) {
                glow.SetIconType(piece.Type);
            }
		}

		// The badge is never hidden here, so callers call ResetGlows first to clear stale badges.
		if (piece != null && piece.Team != ChessTeamEnum.Null && isValidMove && moveCount > 0) {
			var glowCount = glowCounts[glowIndex];
			// The badge sits 55 units above the glow; SetAsLastSibling makes it draw over the
			// sibling glows.
			glowCount.transform.position = glow.transform.position + new Vector3(0, 55, 0);
			glowCount.transform.SetAsLastSibling();
			glowCount.gameObject.Activate();
			glowCount.SetMoveCount(moveCount);
		}
	}

	public void ResetGlows() {
		foreach (var glow in glows) {
			glow.gameObject.Deactivate();
		}
		foreach (var glowCount in glowCounts) {
			glowCount.gameObject.Deactivate();
		}
	}

	/// <summary>
	/// Fills positions with the 3x3 block around pos, pos included, clipped to the board edges, in
	/// rows from bottom to top. For example, pos (0,0) gives only (0,0), (1,0), (0,1) and (1,1).
	/// </summary>
	private void GetAvailableGridPositions(List<GridPosition> positions, GridPosition pos) {
		positions.Clear();
		var left = pos.col - 1;
		left = Mathf.Clamp(left, 0, cols - 1);
		var bot = pos.row - 1;
		bot = Mathf.Clamp(bot, 0, rows - 1);
		var right = pos.col + 1;
		right = Mathf.Clamp(right, 0, cols - 1);
		var top = pos.row + 1;
		top = Mathf.Clamp(top, 0, rows - 1);

		for (int r = bot; r <= top; r++) {
			for (int c = left; c <= right; c++) {
				positions.Add(new GridPosition{ col = c, row = r });
			}
		}
	}

	/// <summary>
	/// Rebuilds the list from a copy and drops every entry equal to (col, row), duplicates
	/// included.
	/// </summary>
	private void RemoveSpecificGridPosition(List<GridPosition> gridPositions, int col, int row) {
		var temp = gridPositions.ToList();
		gridPositions.Clear();
		for (int i = 0; i < temp.Count; i++) {
			if (temp[i].row != row || temp[i].col != col) {
				gridPositions.Add(temp[i]);
			}
		}
	}

	/// <summary>
	/// Drops pos and its four orthogonal neighbours and keeps diagonals and farther cells. Applied
	/// to the 3x3 block around (4,4), only the four corners remain.
	/// </summary>
	private void RemoveAdjacentGridPositions(List<GridPosition> gridPositions, GridPosition pos) {
		var temp = gridPositions.ToList();
		gridPositions.Clear();
		for (int i = 0; i < temp.Count; i++) {
			var xdiff = Mathf.Abs(temp[i].col - pos.col);
			var ydiff = Mathf.Abs(temp[i].row - pos.row);
			if (temp[i].col != pos.col || temp[i].row != pos.row) {
				if (xdiff != 1 || ydiff != 0) {
					if (xdiff != 0 || ydiff != 1) {
						gridPositions.Add(temp[i]);
					}
				}
			}
		}
	}

    void OnDrawGizmos() {
	}

	/// <summary>
	/// Hides every piece object but leaves them in `pieces`. The null check also covers calls made
	/// before SetupGrid has built the array.
	/// </summary>
	public void Reset() {

		if (pieces == null) {
			return;
		}

		for (var row = 0; row < rows; row++) {
			for (var col = 0; col < cols; col++) {
				if (pieces[col, row] != null) {
					pieces[col, row].gameObject.Deactivate();
				}
			}
		}
	}

    /// <summary>
    /// With an even column count, the parity of i + y % 2 equals the parity of x + y, which gives a
    /// checkerboard. For example, (1,0) has i = 1 and is dark, (0,1) has 8 + 1 = 9 and is dark, and
    /// (0,0) is light. With odd counts, i alone alternates between rows.
    /// </summary>
    void UpdateBackgroundTextures() {
        for (int x = 0; x < cols; x++) {
            for (int y = 0; y < rows; y++) {
                var i = x + cols * y;
                backgroundCells[i].sprite = cellImage;
                var factor = i;
                factor += y % 2;
                if (cols % 2 == 0) {
                    backgroundCells[i].color = (factor % 2 == 1) ? darkColor : lightColor;
                } else {
                    backgroundCells[i].color = (i % 2 == 1) ? darkColor : lightColor;
                }
            }
        }
    }

    /// <summary>
    /// Rect width ignores localScale, so the base size read from cell 0 stays the same over
    /// repeated calls and scaling does not build up.
    /// </summary>
    private void ConvertBackgroundCells(int colsNew, int rowsNew) {
        
        // Loop through the background cells, converting its location and size accordingly
        var cellSzOrig = backgroundCells[0].rectTransform.rect.width;
        // With 8 columns the factor is 8 / 8 = 1, so cells keep their authored size.
        var factor = (float) baseCols / (float) colsNew;
        var cellSzNew = factor * cellSzOrig;
        // Centres the grid on the parent's origin. For 8 columns and 100-unit cells, the first
        // column sits at 100 * (-4 + 0.5) = -350, and the columns step up to +350.
        var bottomLeft = new Vector3(cellSzNew * (-0.5f * (colsNew) + 0.5f), cellSzNew * (-0.5f * (rowsNew) + 0.5f), 0);
        for (int x = 0; x < colsNew; x++) {
            for (int y = 0; y < rowsNew; y++) {
                var i = x + colsNew * y;
                var t = backgroundCells[i].transform;
                t.localScale = new Vector3(factor, factor);
                t.localPosition = bottomLeft + new Vector3(cellSzNew * x, cellSzNew * y, 0);
            }
        }

        // Deactivate the extras
        var len = colsNew * rowsNew;
		// Only the first colsNew * rowsNew cells are active, which matches the indexing used
		// everywhere else.
		var count = backgroundCells.Length;
		for (int i = 0; i < len; i++) {
			backgroundCells[i].gameObject.Activate();
		}
		for (int i = len; i < count; i++) {
			backgroundCells[i].gameObject.Deactivate();
		}

        // Glows take the same scale as the cells so they cover exactly one cell.
        foreach (var glow in glows) {
            glow.transform.localScale = new Vector3(factor, factor, 1);
        }

        // The fields are updated last; the loops above use the parameters.
        cols = colsNew;
        rows = rowsNew;
    }


	/// <summary>
	/// Takes 95% of both this rect and gridFitParent and divides by cols + 1 and rows + 1, which
	/// leaves one cell of margin. The resulting cell side also sets the background scale.
	/// </summary>
	public void ComputeGridSize() {
		if (mTransform == null) {
			mTransform = (RectTransform) transform;
		}
		var ownMeasures = mTransform.rect;

		// overFill applies to heights and additionalFill to widths; both are 95, so both sides use
		// 95%.
		var overFill = 95f;
		var additionalFill = 95f;
		var vCellLen = cols + 1;
		var hCellLen = rows + 1;

		var fitParentRect = gridFitParent.rect;

		var gridW = fitParentRect.width;
		var gridH = fitParentRect.height;
		gridH = Mathf.Clamp01(overFill / 100f) * fitParentRect.height;
		gridW = Mathf.Clamp01(additionalFill / 100f) * fitParentRect.width;

		var wViable = Mathf.Clamp01(additionalFill / 100f) * ownMeasures.width;
		var hViable = Mathf.Clamp01(overFill / 100f) * ownMeasures.height;

		var hCell = wViable / vCellLen;
		var vCell = hViable / hCellLen;

		var hCell2 = gridW / vCellLen;
		var vCell2 = gridH / hCellLen;
		var csz = Mathf.Min(hCell2, vCell2);

		// Example with own rect 800x1000, fit parent 760x900 and 8x8 cells: hCell = 760 / 9 ≈
		// 84.4, the fit-parent cells are 722 / 9 ≈ 80.2 and 855 / 9 = 95, and csz = 80.2. Since
		// 84.4 > 80.2, the cell becomes floor(80.2) = 80.
		if (hCell > csz) {
			hCell = Mathf.Floor(csz);
		} else {
			hCell = Mathf.Min(hCell, vCell);
		}
		vCell = hCell;

		this.cellSize = new Vector2(hCell, vCell);

		// Spacing is the cell side plus 2.5 units, so 80 gives 82.5.
		var cellPadding = 2.5f;

		this.cellSpacing = new Vector2(hCell + cellPadding, vCell + cellPadding);

		// Background
		var bgTransform = background.transform as RectTransform;
        // Scales the background so its native width backgroundSz.x spans cols * spacing; the frame
        // copies that scale.
        var wRatio = (cellSpacing.x * cols) / backgroundSz.x;
        bgTransform.localScale = Vector3.one * wRatio;
        backgroundFrame.localScale = bgTransform.localScale;

	}

	/// <summary>
	/// Takes a piece from the spawner and gives it the cell's world position, scale and grid
	/// position. The caller writes it into `pieces`.
	/// </summary>
	private ChessPiece SpawnChessPiece(int col, int row) {

		var piece = ChessPieceSpawner.instance.SpawnTile();
		var i = col + cols * row;
		piece.transform.position = backgroundCells[i].transform.position;
		piece.transform.localScale = backgroundCells[i].transform.localScale;

		// Set the grid position
		piece.gridPosition = new GridPosition{col = col, row = row};

		// Alpha is forced to 1 so the piece shows whatever alpha it came with.
		piece.canvasGroup.alpha = 1;

		return piece;
	}

	/// <summary>
	/// Overwrites any piece already stored at (col, row) without hiding it.
	/// </summary>
	private void AddChessPieceToBoard(int col, int row, ChessPieceEnum type, ChessTeamEnum team) {
		pieces[col, row] = SpawnChessPiece(col, row);
		pieces[col, row].SetType(type);
		pieces[col, row].SetTeam(team);
	}

	// --------------------------------//
	//				Movement		   //
	// --------------------------------//
	private bool CanPawnMoveTo(ChessPiece piece, GridPosition newPos) {
		// Player pawns move toward higher rows and computer pawns toward lower rows. A double step
		// is allowed only from row 1 or row 6. Example: a player pawn moving from (2,1) to (2,3)
		// has ydiff 2 on row 1, so it needs (2,3) empty and the middle cell (2,2) empty.
		var oldPos = piece.gridPosition;
		var xdiff = Mathf.Abs(newPos.col - oldPos.col);
		var ydiff = newPos.row - oldPos.row;

		if (piece.Team == ChessTeamEnum.Player) {
			if (ydiff < 1) {
				return false;
			} else if (ydiff > 2) {
				return false;
			} else {
				if (ydiff == 2 && oldPos.row != 1) {
					return false;
				}
			}
		} else if (piece.Team == ChessTeamEnum.Computer) {
			if (ydiff > -1) {
				return false;
			} else if (ydiff < -2) {
				return false;
			} else {
				if (ydiff == -2 && oldPos.row != 6) {
					return false;
				}
			}
		}

		// A sideways step of one column is a capture: it needs an enemy on the target and only a
		// single forward row.
		var dest = pieces[newPos.col, newPos.row];
		if (Mathf.Abs(xdiff) > 1) {
			return false;
		} else if (Mathf.Abs(xdiff) == 1) {
			if (dest == null || piece.Team == dest.Team || Mathf.Abs(ydiff) == 2) {
				return false;
			}
		} else if (xdiff == 0) {
			if (dest != null) {
				return false;
			}
			// ydiff / 2 is +1 or -1, which selects the square being passed over.
			if (Mathf.Abs(ydiff) == 2 && !IsCellEmpty(oldPos.col, oldPos.row + ydiff / 2)) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Validation of moving a rook to a position
	/// </summary>
	/// <param name="piece"></param>
	/// <param name="newPos"></param>
	/// <returns></returns>
	private bool CanRookMoveTo(ChessPiece piece, GridPosition newPos) {
		// Walks cell by cell from the start toward newPos along one row or column. The first
		// occupied cell fails the move if it holds a friendly piece, and stops the walk if it
		// holds an enemy. Moves that are neither straight nor off the start cell fail.
		var oldPos = piece.gridPosition;

		ChessPiece otherPiece = null;
		if (newPos.col == oldPos.col && newPos.row != oldPos.row) {
			var dir = newPos.row < oldPos.row ? -1 : 1;
			var row = oldPos.row;
			while (row != newPos.row) {
				row += dir;
				if (!IsCellEmpty(oldPos.col, row)) {
					otherPiece = pieces[oldPos.col, row];
					if (otherPiece.Team != piece.Team) {
						break;
					}
					return false;
				}

			}
		} else if (newPos.col != oldPos.col && newPos.row == oldPos.row) {
			var dir = newPos.col < oldPos.col ? -1 : 1;
			var col = oldPos.col;
			while (col != newPos.col) {
				col += dir;
				if (!IsCellEmpty(col, oldPos.row)) {
					otherPiece = pieces[col, oldPos.row];
					if (otherPiece.Team != piece.Team) {
						break;
					}
					return false;
				}
			}
		} else {
			return false;
		}

		// An enemy met on the way must sit on the target itself. For example, moving a rook from
		// (0,0) to (0,5) past an enemy at (0,3) fails.
		if (otherPiece != null) {
			if (otherPiece.gridPosition != newPos) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Uses the same walk-and-capture rule as the rook, but along a diagonal, where the column and
	/// row distances must be equal.
	/// </summary>
	private bool CanBishopMoveTo(ChessPiece piece, GridPosition newPos) {
		ChessPiece otherPiece = null;
		var oldPos = piece.gridPosition;
		var xdiff = Mathf.Abs(newPos.col - oldPos.col);
		var ydiff = Mathf.Abs(newPos.row - oldPos.row);
		if (xdiff == ydiff) {
			var yDir = newPos.row < oldPos.row ? -1 : 1;
			var xDir = newPos.col < oldPos.col ? -1 : 1;
			var col = oldPos.col;
			var row = oldPos.row;
			while (col != newPos.col) {
				col += xDir;
				row += yDir;
				if (!IsCellEmpty(col, row)) {
					otherPiece = pieces[col, row];
					if (otherPiece.Team != piece.Team) {
						break;
					}
					return false;
				}
			}
		} else {
			return false;
		}

		if (otherPiece != null) {
			if (otherPiece.gridPosition != newPos) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Allows any L-shaped jump onto an empty cell or an enemy. No path is checked, so pieces in
	/// between do not matter.
	/// </summary>
	private bool CanKnightMoveTo(ChessPiece piece, GridPosition newPos) {
		var xdiff = Mathf.Abs(newPos.col - piece.gridPosition.col);
		var ydiff = Mathf.Abs(newPos.row - piece.gridPosition.row);
		if ((xdiff == 1 && ydiff == 2)
			|| (xdiff == 2 && ydiff == 1)
			) {
			if (!IsCellEmpty(newPos.col, newPos.row)
				&& pieces[newPos.col, newPos.row].Team == piece.Team) {
				return false;
			}
		} else {
			return false;
		}

		return true;
	}

	/// <summary>
	/// A queen move is valid if either the rook rule or the bishop rule passes.
	/// </summary>
	private bool CanQueenMoveTo(ChessPiece piece, GridPosition newPos) {
		if (!CanRookMoveTo(piece, newPos) && !CanBishopMoveTo(piece, newPos)) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Allows one step in any direction onto an empty cell or an enemy.
	/// </summary>
	private bool CanKingMoveTo(ChessPiece piece, GridPosition newPos) {
		var oldPos = piece.gridPosition;
		var xdiff = Mathf.Abs(newPos.col - oldPos.col);
		var ydiff = Mathf.Abs(newPos.row - oldPos.row);
		if (xdiff > 1 || ydiff > 1) {
			return false;
		}

		if (!IsCellEmpty(newPos.col, newPos.row)
			&& pieces[newPos.col, newPos.row].Team == piece.Team) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Overload that fills the shared movePositions buffer.
	/// </summary>
	private bool CanMoveToCell(ChessPiece piece, GridPosition newPos) {
		return CanMoveToCell(piece, newPos, ref movePositions);
	}

	/// <summary>
	/// Returns false for a null piece. Types without a case in the switch, such as Goal, pass for
	/// any destination.
	/// </summary>
	private bool CanMoveToCell(ChessPiece piece, GridPosition newPos, ref List<GridPosition> movePositions) {
		if (piece == null) {
			return false;
		}

		// The destination is stored before validation, so it remains in the list even when the
		// result is false; OnDrag relies on this to mark an invalid target.
		movePositions.Clear();
		movePositions.Add(newPos);

		// Validate a move to destination
		switch (piece.Type) {
			case ChessPieceEnum.Pawn:
				if (!CanPawnMoveTo(piece, newPos)) {
					return false;
				}
				break;
			case ChessPieceEnum.Rook:
				if (!CanRookMoveTo(piece, newPos)) {
					return false;
				}
				break;
			case ChessPieceEnum.Bishop:
				if (!CanBishopMoveTo(piece, newPos)) {
					return false;
				}
				break;
			case ChessPieceEnum.Knight:
				if (!CanKnightMoveTo(piece, newPos)) {
					return false;
				}
				break;
			case ChessPieceEnum.Queen:
				if (!CanQueenMoveTo(piece, newPos)) {
					return false;
				}
				break;
			case ChessPieceEnum.King:
				if (!CanKingMoveTo(piece, newPos)) {
					return false;
				}
				break;
		}

		return true;
	}

	// ----------------------------------- //
	// 			Generic Movement		   //
	// ----------------------------------- //
	public IEnumerator MoveToGridPos(ChessPiece piece, GridPosition newPos, float delaySeconds = 0, Action<GridPosition> onDone = null) {

		// The delay staggers chained steps. Even a delay of 0 yields at least once, so callers can
		// finish their own state changes before the move applies.
		yield return new WaitForSeconds(delaySeconds);

		var oldPos = piece.gridPosition;

		// Spatial difference
		var i = newPos.col + cols * newPos.row;
		piece.transform.position = backgroundCells[i].transform.position;
		piece.transform.localScale = backgroundCells[i].transform.localScale;

		// logical position
		var prevPiece = pieces[newPos.col, newPos.row];
		pieces[newPos.col, newPos.row] = piece;
		// piece.gridPosition still holds the old cell here; it is updated on the next line.
		pieces[piece.gridPosition.col, piece.gridPosition.row] = null;
		piece.gridPosition = newPos;

		if (prevPiece != null) {
			GlobalContext.Invoke<ChessPieceSignals.ChessPieceCapturedSignal>(prevPiece, piece);
		}

		if (onDone != null) {
			onDone(oldPos);
		}
	}

	// ---------------------------------------- //
	// 			Grid queries and updates	    //
	// ---------------------------------------- //
	private ChessPiece GetPieceAt(PointerEventData eventData) {
		// Returns null both for pointers off the board and for empty cells.
		if (!TryGetRowCol(eventData, out int col, out int row)) {
			return null;
		}
		return pieces[col, row];
	}

	private Image GetCellAt(PointerEventData eventData) {
		if (!TryGetRowCol(eventData, out int col, out int row)) {
			return null;
		}
		// row * cols + col is the same flat index as col + cols * row.
		return backgroundCells[row * cols + col];
	}

	private bool IsCellEmpty(int col, int row) {
		return pieces[col, row] == null;
	}

	/// <summary>
	/// Writes segment n as one quad at vertices 4n to 4n+3 and triangle indices 6n to 6n+5; segment
	/// 2, for example, uses vertices 8 to 11. The mesh arrays must already be large enough.
	/// </summary>
	private void AddPathSegmentToCanvasMesh(int segmentIndex,
		CanvasMesh canvasMesh,
		Vector3 startPoint, Vector3 startDirection,
		Vector3 endPoint, Vector3 endDirection,
		float size) {

		// Crossing a direction with forward gives its in-plane perpendicular, scaled to half of
		// size, so each end of the quad is size units wide.
		var righttangentSource = Vector3.Cross(startDirection, Vector3.forward).normalized * size / 2;
		var rightTangent = Vector3.Cross(endDirection, Vector3.forward).normalized * size / 2;

		var verts = canvasMesh.Verts;
		var colors = canvasMesh.Colors;
		var tris = canvasMesh.Triangles;
		var uvs = canvasMesh.UVs;

		var vertIndex = segmentIndex * 4;
		var triIndex = segmentIndex * 6;

		verts[vertIndex] = startPoint - righttangentSource;
		verts[vertIndex + 1] = startPoint + righttangentSource;
		verts[vertIndex + 2] = endPoint + rightTangent;
		verts[vertIndex + 3] = endPoint - rightTangent;

		colors[vertIndex] = Color.white;
		colors[vertIndex + 1] = Color.white;
		colors[vertIndex + 2] = Color.white;
		colors[vertIndex + 3] = Color.white;

		uvs[vertIndex] = new Vector2(0, 0);
		uvs[vertIndex + 1] = new Vector2(1, 0);
		uvs[vertIndex + 2] = new Vector2(1, 1);
		uvs[vertIndex + 3] = new Vector2(0, 1);

		// Two triangles, (0,1,2) and (2,3,0), relative to the segment's first vertex, cover the
		// quad.
		tris[triIndex] = vertIndex; tris[triIndex + 1] = vertIndex + 1; tris[triIndex + 2] = vertIndex + 2;
		tris[triIndex + 3] = vertIndex + 2; tris[triIndex + 4] = vertIndex + 3; tris[triIndex + 5] = vertIndex;
	}


    // --------------------------------------------------- //
    //                      Touching                       //
    // --------------------------------------------------- //

	private bool TryGetRowCol(PointerEventData eventData, out int col, out int row) {
		
		// Maps the pointer into the cells' parent space, shifts the origin to the bottom-left
		// corner and divides by the scaled cell size. For 8 columns of 100 units, local x = -350
		// becomes 50, which is column 0. Every failure sets col and row to 0.
		RectTransform gridRect = backgroundCells[0].rectTransform;
        Vector2 cellSize = new Vector2(gridRect.sizeDelta.x * gridRect.localScale.x, gridRect.sizeDelta.y * gridRect.localScale.y);

        float gridWidth  = cellSize.x * cols;
        float gridHeight = cellSize.y * rows;

		RectTransformUtility.ScreenPointToLocalPointInRectangle(
			backgroundCells[0].transform.parent as RectTransform, eventData.position,
			eventData.pressEventCamera, out Vector2 localPos
		);

		// The half-grid shift matches the centring done in ConvertBackgroundCells.
		localPos.x += gridWidth / 2f;
        localPos.y += gridHeight / 2f;

		// The int cast truncates toward zero, so points up to one cell left of or below the board
		// still give 0; the containment test below rejects them.
		int _col = (int) (localPos.x / cellSize.x);
		int _row = (int) (localPos.y / cellSize.y);

		var i = _row * cols + _col;

			int j = i;
			if (j >= backgroundCells.Length || j < 0) { col = 0; row = 0; return false; }
			var bgCell = backgroundCells[j];
			if (bgCell == null) { col = 0; row = 0; return false; }
			// This final hit test also rejects indices that wrap into another row, such as column
			// -1 on row 1, which gives index 7.
			if (RectTransformUtility.RectangleContainsScreenPoint(bgCell.rectTransform, eventData.position, eventData.pressEventCamera)) {
				col = _col;
				row = _row;
				return true;
			}
		col = 0; row = 0;

		return false;
	}

	/// <summary>
	/// A tap on one of the mover's pieces selects it, or deselects it if it is already selected.
	/// With a piece selected, a tap on any other cell tries a move and then always clears the
	/// selection.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData) {

		if (!gameController.inputActive) {
            return;
        }

		// Check if this matches a currently selected piece
		var piece = GetPieceAt(eventData);
		// Example: with a player piece selected, a tap on a computer piece fails this test and
		// falls through to the move branch, where it becomes a capture attempt.
		if (piece != null && (selectedPiece == null || piece.Team == session.currentTurnTeam)) {
			if (piece.Team != session.currentTurnTeam) {
				return;
			}
			// Both signal arguments carry the new and the previous selection, so listeners can
			// update both.
			if (selectedPiece == piece) {
				// Deselect the current piece
				GlobalContext.Invoke<ChessPieceSignals.ChessPieceSelectedSignal>(
					(ChessPiece) null, selectedPiece);
				selectedPiece = null;
			} else {
				// Select the current piece
				GlobalContext.Invoke<ChessPieceSignals.ChessPieceSelectedSignal>(piece, selectedPiece);
				selectedPiece = piece;
			}
		} else if (selectedPiece != null) {

			// Taps off the board make no move but still clear the selection.
			if (TryGetRowCol(eventData, out int col, out int row)) {
				GridPosition gridPos = new GridPosition { col = col, row = row };

				// Move to cell
				if (CanMoveToCell(selectedPiece, gridPos, ref movePositions)) {
					{
						// The callbacks capture movePiece because selectedPiece is set to null
						// below, before the delayed coroutines finish.
						var movePiece = selectedPiece;
						var moveCount = movePositions.Count;
						for (int m = 0; m < movePositions.Count; m++) {
							var pos = movePositions[m];
							// A for-loop variable is shared by all closures, so step copies it;
							// each callback then reports its own index.
							var step = m;
							StartCoroutine(MoveToGridPos(
								selectedPiece, 
								pos, 
								delaySeconds: m * 0.2f,
								onDone: (prevPos) => {
									GlobalContext.Invoke<ChessPieceSignals.ChessPieceMovedSignal>(movePiece, prevPos, step, moveCount);
								}));
						}
					}
				}
			}
			// Runs whether or not the move was valid.
			GlobalContext.Invoke<ChessPieceSignals.ChessPieceSelectedSignal>((ChessPiece) null, selectedPiece);
			selectedPiece = null;
		}
	}

	/// <summary>
	/// If OnDrag left glows[0] active, the drag target in emptyCellPos is checked again and moved
	/// to. If the drag instead ended back over the selected piece, the selection is dropped. A
	/// plain tap with no drag keeps the selection.
	/// </summary>
	public void OnPointerUp(PointerEventData eventData) {

		if (!gameController.inputActive) {

			return;
		}

		// Check if we are currently pointing at a cell
		if (glows[0].gameObject.activeSelf) {
			// Snap to cell
			if (CanMoveToCell(selectedPiece, emptyCellPos, ref movePositions)) {
				{
					// Same staggered move and signal pattern as in OnPointerDown.
					var movePiece = selectedPiece;
					var moveCount = movePositions.Count;
					for (int m = 0; m < movePositions.Count; m++) {
						var pos = movePositions[m];
						var step = m;
						StartCoroutine(MoveToGridPos(
							selectedPiece, 
							pos, 
							delaySeconds: m * 0.2f,
							onDone: (prevPos) => {
								GlobalContext.Invoke<ChessPieceSignals.ChessPieceMovedSignal>(movePiece, prevPos, step, moveCount);
							}));
					}
				}
			}
			// Glows and selection are cleared even when the move is rejected.
			ResetGlows();
			GlobalContext.Invoke<ChessPieceSignals.ChessPieceSelectedSignal>((ChessPiece) null, selectedPiece);
			selectedPiece = null;
		} else if (isDragged && RectTransformUtility.RectangleContainsScreenPoint(selectedPiece.mTransform, eventData.position, eventData.pressEventCamera)) {
			// Deselect the currently selected piece if we are still on the current cell and are coming from a drag event
			GlobalContext.Invoke<ChessPieceSignals.ChessPieceSelectedSignal>((ChessPiece) null, selectedPiece);
			selectedPiece = null;
			ResetGlows();
		}
		// Reset so the next press starts without a drag.
		isDragged = false;
	}

	/// <summary>
	/// Picks the target cell for a drag and shows its glow, coloured by whether the move is valid.
	/// Nothing is shown while the pointer is over the selected piece.
	/// </summary>
	public void OnDrag(PointerEventData eventData) {
		if (!gameController.inputActive) {
			return;
		}
		if (selectedPiece == null) {
			return;
		}

		// Hit test against the selected piece's own rect; while true, the glows are cleared
		// instead of choosing a target.
		bool pointingAtCurrentPiece = RectTransformUtility.RectangleContainsScreenPoint(selectedPiece.mTransform, eventData.position, eventData.pressEventCamera);

		float minDist = Single.MaxValue;
		var screenPos = RectTransformUtility.WorldToScreenPoint(eventData.pressEventCamera, selectedPiece.transform.position);
		
		int row = -1;
		int col = -1;
		// Off the board, the search falls back to the last target cell.
		if (!TryGetRowCol(eventData, out col, out row)) {
			row = emptyCellPos.row;
			col = emptyCellPos.col;
		}

		// Scans every cell and keeps those that lie, on screen, in the direction from the piece
		// toward the pointer (positive dot product). Among them it picks the one nearest in grid
		// units to the pointer's cell; ties go to the first found, scanning rows from the bottom.
		// Example: piece at (3,1) and pointer over (3,4): that cell is ahead with distance 0, so
		// it wins.
		if (!pointingAtCurrentPiece) {
			for (int r = 0; r < rows; r++) {
				for (int c = 0; c < cols; c++) {
					var cell = backgroundCells[r * cols + c];
					var cellScreenPos = RectTransformUtility.WorldToScreenPoint(eventData.pressEventCamera, cell.transform.position);
					var diff = new Vector2(c - col, r - row);
					var dist = diff.magnitude;

					var dir = eventData.position - screenPos;
					var diff2 = cellScreenPos - screenPos;
					var dot = Vector2.Dot(dir.normalized, diff2.normalized);

					// A cell exactly sideways or behind has a dot product of 0 or less and is
					// skipped.
					if (dot > 0 && dist < minDist) {
							minDist = dist;
							emptyCellPos.col = c;
							emptyCellPos.row = r;
					}
				}
			}
			// No cell ahead, for example when the pointer sits exactly on the piece's screen
			// point, so no target is shown.
			if (minDist == Single.MaxValue) {
				ResetGlows();
				return;
			}
		} else {
			ResetGlows();
			return;
		}

		ResetGlows();

		// Check if there are any validations
		bool valid = CanMoveToCell(selectedPiece, emptyCellPos, ref movePositions);
		// movePositions always holds the target after the check, so a glow appears even for
		// invalid moves.
		for (int i = 0; i < movePositions.Count; i++) {
			// The badge shows session.movesSinceLastKingMove + i + 1; for example, 2 moves since
			// the king last moved gives 3 for the first entry.
			var moveCount = (int) (session.movesSinceLastKingMove + i + 1);
			ShowGlowAt(movePositions[i], selectedPiece, moveCount, valid, glowIndex: i);
		}
		// Lets OnPointerUp recognise a drag that ends back on the piece.
		isDragged = true;
	}
}
}
