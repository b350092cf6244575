/*
 * Runs a single-player board puzzle on a Unity UI grid. SetupGrid lays out a 6x6 board, fills it
 * with dimmed random computer pieces, puts a player King in column 0 and random-walks a path from
 * it to a Goal piece. It then threads a Bezier spline through the path cells and turns sampled
 * spline points into canvas-mesh strips. RevealPath animates the strip and the pieces in, and the
 * pointer handlers select a piece, preview a target with glows while dragging, and move it on tap
 * or release. CanMoveToCell checks each move and fills movePositions with the cells to step
 * through, and one delayed MoveToGridPos coroutine per cell updates the pieces array (indexed
 * [col, row], null when empty) and raises moved signals. The King is held to the path, so
 * kingsPathIndex, the filled path mesh and the path-completed signal follow from where it lands,
 * and SetupGrid must run before RevealPath or any input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using TMPro;
using System.Collections;


namespace Chessy
{
    public class ChessyGameGrid : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened grid replaces any earlier one.
        /// </summary>
        public static ChessyGameGrid Instance;

        /// <summary>
        /// Inspector defaults only: SetupGrid overwrites both rows and cols with 6.
        /// </summary>
        [FoldoutGroup("Settings")]
        public int rows = 10;
        [FoldoutGroup("Settings")]
        public int cols = 8;
        [HideInInspector]
        public ChessPiece[,] pieces;
        [FoldoutGroup("Refs")]
        public Transform background = null;
        [FoldoutGroup("Refs")]
        public Transform backgroundFrame = null;
        /// <summary>
        /// Reference size of the background art; ComputeGridSize divides the board's pixel width by
        /// its x value to get the background scale.
        /// </summary>
        [FoldoutGroup("Refs")]
        public Vector2 backgroundSz;

        /// <summary>
        /// Flat row-major list indexed row * cols + col; it must hold at least cols * rows cells,
        /// and ConvertBackgroundCells hides any extras.
        /// </summary>
        [FoldoutGroup("Refs")]
        public Image[] backgroundCells = null;

        [FoldoutGroup("Refs")]
        public SelectionGlowView[] glows = null;
        [FoldoutGroup("Refs")]
        public SelectionCountView[] glowCounts = null;
        [FoldoutGroup("Refs")]
        public RectTransform gridFitParent = null;

        [FoldoutGroup("Refs")]
        public GameObject tilePrefab = null;
        [FoldoutGroup("Refs")]
        public Transform tileParent = null;

        [FoldoutGroup("Refs")]
        public TMP_Text pathLengthLabel = null;
        [FoldoutGroup("Refs")]
        public Slider pathLengthSlider = null;
        [FoldoutGroup("Refs")]
        public TimedGameController gameController = null;
        [FoldoutGroup("Refs")]
        public BackgammonAudioModel audioModel;

        [FoldoutGroup("Settings")]
        public Vector2 cellSize;
        [FoldoutGroup("Settings")]
        public Vector2 cellSpacing;
        /// <summary>
        /// Index in pathPositions of the King's current cell; 0 after SetupGrid and refreshed by
        /// UpdateKingsPathIndex after each King step.
        /// </summary>
        public int kingsPathIndex {get; private set; }
        /// <summary>
        /// Number of steps in a generated path, so a finished path holds pathLength + 1 cells, e.g.
        /// 21 for the value 20.
        /// </summary>
        public int pathLength { get; private set; }
        /// <summary>
        /// Scratch candidate list that path generation clears and refills at every step.
        /// </summary>
        List<GridPosition> gridPositions;
        /// <summary>
        /// Cells a move steps through, in order, written by CanMoveToCell and read by the pointer
        /// handlers to start one move coroutine per cell.
        /// </summary>
        List<GridPosition> movePositions = new List<GridPosition>(3);

        public Button nextBoardButton = null;

        public Sprite cellImage = null;
        public Color darkColor;
        public Color lightColor;

        /// <summary>
        /// King start at index 0, Goal cell last; rebuilt on each TryGeneratePath attempt.
        /// </summary>
        public List<GridPosition> pathPositions;
        private ChessyGameSession session = null;
        private RectTransform mTransform;
        public Vector3[] pathPoints;
        public BezierSpline spline;
        /// <summary>
        /// Grown a few segments per frame by RevealPath to draw the whole route.
        /// </summary>
        public CanvasMesh emptyPathCanvasMesh;
        /// <summary>
        /// Covers only the part of the route the King has covered, rebuilt by UpdateFilledPath.
        /// </summary>
        public CanvasMesh filledPathCanvasMesh;
        /// <summary>
        /// Evenly spaced spline samples; GenerateCanvasMesh reads entries i and i + 1, so a mesh
        /// can have at most Length - 1 segments.
        /// </summary>
        private Vector3[] uniformPoints;
        private ChessPiece kingPiece;
        private ChessPiece goalPiece;
        /// <summary>
        /// The Goal piece's original x scale, kept because SetupGrid shrinks it to zero and
        /// RevealPath grows it back to this size.
        /// </summary>
        private float goalScale;

        /// <summary>
        /// Target cell picked by OnDrag and used by OnPointerUp; also the fallback grid reference
        /// when the pointer is not over a cell.
        /// </summary>
        private GridPosition emptyCellPos;

        ChessPiece selectedPiece;
        private float tilePressedTime = 0f;
        private SweeperTile pressedTile;
        /// <summary>
        /// Set by OnDrag once a target preview is shown, cleared at the end of every OnPointerUp.
        /// </summary>
        private bool isDragged = false;
        private int seed;
        /// <summary>
        /// Column count the cell art is sized for; ConvertBackgroundCells scales by baseCols /
        /// cols, e.g. 8 / 6 ≈ 1.333 for the 6x6 board.
        /// </summary>
        private int baseCols = 8;

        #region Monobehaviour

        /// <summary>
        /// Caches the singleton and this RectTransform and sets the default path length before any
        /// Start or SetupGrid runs.
        /// </summary>
        void Awake()
        {
            Instance = this;

            mTransform = transform as RectTransform;

            gridPositions = new List<GridPosition>(8);
            pathLength = 20;
        }

        private void Start()
        {
            // Puts the slider at the default length before hiding it along with its label and the
            // next-board button.
            pathLengthSlider.value = pathLength;

            pathLengthSlider.gameObject.Deactivate();
            pathLengthLabel.gameObject.Deactivate();
            nextBoardButton.gameObject.Deactivate();
        }

        /// <summary>
        /// Builds a fresh board for the session: layout, random pieces, King, path, spline, Goal
        /// and removed pieces, in that order, since each step reads what the previous one set.
        /// </summary>
        public virtual void SetupGrid(ChessyGameSession session, bool reuseBoard = false)
        {
            this.session = session;

            // The board size and path length are fixed here regardless of the inspector or slider
            // values.
            rows = cols = 6;
            pathLength = 20;

            //Rescale grids
            ConvertBackgroundCells(cols, rows);
            // ConvertBackgroundCells must run first: it places and activates the cells that
            // sizing, colouring and piece spawning read.
            ComputeGridSize();
            UpdateBackgroundTextures();
            ResetGlows();

            //Setup Grid and Pieces
            pieces = new ChessPiece[cols, rows];

            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                {
                    // Every cell gets a piece at first; the empty cells are made later by removing
                    // two pieces.
                    pieces[c, r] = SpawnChessPiece(c, r);
                    // Picks a random enum value from the 1..5 range call and casts it to a piece
                    // type.
                    int rnd = MultiplayerModel.Random.Range(1, 5);
                    pieces[c, r].SetType((ChessPieceEnum)rnd);
                    pieces[c, r].SetTeam(ChessTeamEnum.Computer);
                    // Dimmed until RevealPath fades computer pieces up to full opacity.
                    pieces[c, r].canvasGroup.alpha = 0.25f;
                }


            //Place King on left side at rand row
            int randRow = MultiplayerModel.Random.Range(0, rows);
            // The King always starts in column 0, so paths begin on the left edge.
            kingPiece = pieces[0, randRow];
            kingPiece.SetType(ChessPieceEnum.King);
            kingPiece.SetTeam(ChessTeamEnum.Player);
            kingPiece.canvasGroup.alpha = 1f;
            
            bool isPathValid = false;

            // Retries until a walk completes; each failed attempt is discarded because
            // TryGeneratePath starts a new pathPositions list.
            while (isPathValid == false)
            {
                isPathValid = TryGeneratePath(kingPiece);
            }

            spline.Reset();

            //Set Start and End of splines
            GridPosition pos = pathPositions[0];
            // Control point 0 is the first path cell and point 3 the last; the loop below
            // overwrites point 3 with path cell 1 on its first pass.
            Vector3 controlPoint = backgroundCells[pos.row * cols + pos.col].transform.localPosition;
            spline.SetControlPoint(0, controlPoint, true);
            pos = pathPositions.Last();
            controlPoint = backgroundCells[pos.row * cols + pos.col].transform.localPosition;
            spline.SetControlPoint(3, controlPoint, true);

            // Each AddCurve is followed by placing control point i * 3 on path cell i, so with
            // pathLength 20 cells 1 to 20 land on points 3 to 60, and DeleteSegment is then given
            // index (20 + 1) * 3 = 63.
            for(int i = 1; i < pathPositions.Count; i++)
            {
                pos = pathPositions[i];
                controlPoint = backgroundCells[pos.row * cols + pos.col].transform.localPosition;
                spline.AddCurve();
                spline.SetControlPoint(i * 3, controlPoint, true);
            }
            spline.DeleteSegment((pathLength + 1) * 3);

            // The last path cell's piece becomes the Goal at zero scale, which RevealPath later
            // springs up to goalScale.
            GridPosition goalPos = pathPositions[pathPositions.Count - 1];
            goalPiece = pieces[goalPos.col, goalPos.row];
            goalScale = goalPiece.transform.localScale.x;
            goalPiece.SetType(ChessPieceEnum.Goal);
            goalPiece.SetTeam(ChessTeamEnum.Player);
            goalPiece.transform.localScale = Vector3.zero;
            goalPiece.canvasGroup.alpha = 1f;

            // Always remove one piece from column 1
            GridPosition randPos = GetPositionOfEmptyIn(1);
            pieces[randPos.col, randPos.row].gameObject.Deactivate();
            pieces[randPos.col, randPos.row] = null;

            // Remove one piece from column 2 as well on a 6x6 grid
            if (cols == 6)
            {
                randPos = GetPositionOfEmptyIn(2);
                pieces[randPos.col, randPos.row].gameObject.Deactivate();
                pieces[randPos.col, randPos.row] = null;
            }

            // Zero segments gives empty arrays and never touches uniformPoints, which is only
            // filled on the next line.
            GenerateCanvasMesh(filledPathCanvasMesh, 0);

            uniformPoints = spline.getUniformPoints();
            kingsPathIndex = 0;
        }

        /// <summary>
        /// Samples random rows of the column until the piece there is neither King nor Goal; every
        /// sampled row must hold a piece and at least one must qualify, or the loop cannot finish.
        /// </summary>
        public GridPosition GetPositionOfEmptyIn(int col)
        {
            ChessPiece randompiece = pieces[col, MultiplayerModel.Random.Range(0, rows)];
            
            while (randompiece.Type == ChessPieceEnum.Goal || randompiece.Type == ChessPieceEnum.King)
            {
                randompiece = pieces[col, MultiplayerModel.Random.Range(0, rows)];
            }

            return randompiece.gridPosition;
        }

        /// <summary>
        /// Grows the empty-path mesh two segments per frame, springs the Goal into view, then fades
        /// in and bounces the computer pieces row by row from the top.
        /// </summary>
        public IEnumerator RevealPath()
        {
            int numSegments = 0;

            // With 9 uniform points (8 segments) this draws 2, 4, 6 and 8 segments on four
            // successive frames.
            while (numSegments < uniformPoints.Length - 1)
            {
                numSegments += 2;

                GenerateCanvasMesh(emptyPathCanvasMesh, numSegments);

                yield return 0;
            }

            yield return StartCoroutine(Anims.scale(goalPiece.transform, 0, goalScale, 0.5f, 0f, Anims.Modes.Spring));

            // Rows are walked from rows - 1 down to 0; the bounce height 15 - row gives 10 units
            // on row 5 and 15 on row 0 of a 6-row board.
            for (int row = rows - 1; row >= 0; --row)
            {
                for (int col = 0; col < cols; ++col)
                {
                    ChessPiece chessPiece = pieces[col, row];
                    
                    if (chessPiece != null && chessPiece.Team == ChessTeamEnum.Computer)
                    {
                        StartCoroutine(FadeInCanvasGroup(chessPiece.canvasGroup, 0.3f));
                        StartCoroutine(MoveUpAndBack(chessPiece.transform as RectTransform, 15f - row));
                    }
                }
                // The pause shrinks toward the upper rows: with 6 rows it is 0.06 - 0.035 = 0.025
                // s after row 5 and 0.06 s after row 0.
                yield return new WaitForSeconds(rows / 100f - 0.007f * row);
            }
        }

        /// <summary>
        /// Raises alpha at a fixed rate so the fade takes about duration seconds from any start;
        /// from 0.25 over 0.3 s the rate is 0.75 / 0.3 = 2.5 per second.
        /// </summary>
        private IEnumerator FadeInCanvasGroup(CanvasGroup cg, float duration)
        {
            float fromAlpha = cg.alpha;
            float alphaDelta = 1f - fromAlpha;
            float step = alphaDelta / duration;

            while (cg.alpha < 1)
            {
                cg.alpha += step * Time.deltaTime;
                yield return 0;    
            }
        }

        /// <summary>
        /// Moves up by yAmount in 0.2 s, holds 0.1 s, drops back in 0.05 s, then plays the
        /// placement sound, so the sound lands as the piece returns.
        /// </summary>
        private IEnumerator MoveUpAndBack(RectTransform transform, float yAmount)
        {
            Vector3 start = transform.localPosition;
            Vector3 end = transform.localPosition + new Vector3(0f, yAmount, 0f);
            yield return Anims.localMove(transform, start, end, 0.2f, 0f, Anims.Modes.EaseOut);
            yield return new WaitForSeconds(0.1f);
            yield return Anims.localMove(transform, end, start, 0.05f, 0f, Anims.Modes.EaseIn);
            audioModel.Play(audioModel.playerCheckPlaced);
        }

        /// <summary>
        /// Rebuilds the mesh arrays for numSegments quads (4 vertices and 6 indices each) from
        /// consecutive uniform points, taking edge directions from the spline.
        /// </summary>
        [Button]
        private void GenerateCanvasMesh(CanvasMesh canvasMesh, int numSegments)
        {
            float currentLength = 0f;
            float maxLength = spline.getSampledLength();

            canvasMesh.Verts = new Vector3[numSegments * 4];
            canvasMesh.Colors = new Color32[numSegments * 4];
            canvasMesh.UVs = new Vector2[numSegments * 4];
            canvasMesh.Triangles = new int[numSegments * 6];

            // Iterate over the uniform points to generate the mesh
            for (int i = 0; i < numSegments; i++)
            {
                Vector3 start = uniformPoints[i];
                Vector3 end = uniformPoints[i + 1];

                float distance = (end - start).magnitude;
                // t is the distance walked so far over the spline's sampled length; if every chord
                // were 10 and the length 100, segment 3 would use t = 0.3 and 0.4.
                float t1 = currentLength / maxLength;
                float t2 = (currentLength + distance) / maxLength;

                Vector3 direction1 = spline.GetDirection(t1);
                Vector3 direction2 = spline.GetDirection(t2);

                // Strip width 10, so each edge is offset 5 units to either side of the centre
                // line.
                AddPathSegmentToCanvasMesh(i, canvasMesh, start, direction1, end, direction2, 10f);

                currentLength += distance;
            }
        }

        public void OnPathLengthChanged(float length)
        {
            // The slider value is truncated, so 7.9 shows and stores 7.
            pathLengthLabel.text = ((int)length).ToString();
            pathLength = (int)length;
        }

        /// <summary>
        /// Places glow glowIndex on the cell and marks it valid or not; with no piece its icon is
        /// hidden, and for an invalid move the icon is left as it was.
        /// </summary>
        public void ShowGlowAt(GridPosition gridPosition, ChessPiece piece = null, int moveCount = 0, bool isValidMove = true, int glowIndex = 0)
        {
            var glowObject = glows[glowIndex];
            glowObject.transform.position =
                backgroundCells[gridPosition.row * cols + gridPosition.col].transform.position;
            glowObject.gameObject.Activate();
            glowObject.IsValidMove = isValidMove;

            if (piece == null)
            {
                glowObject.IconImage.gameObject.Deactivate();
            }
            else
            {
                if (isValidMove)
                    glowObject.SetIconType(piece.Type);
            }

            // The move counter appears only for non-computer pieces on a valid move with a
            // positive count, 55 units above the glow.
            if (piece != null && piece.Team != ChessTeamEnum.Computer && isValidMove && moveCount > 0)
            {
                var counter = glowCounts[glowIndex];
                counter.transform.position = glowObject.transform.position + new Vector3(0, 55, 0);
                // Moving the counter to last sibling draws it above the other children of its
                // parent.
                counter.transform.SetAsLastSibling();
                counter.gameObject.Activate();
                counter.SetMoveCount(moveCount);
            }
        }

        /// <summary>
        /// Hides every glow and counter, including ones not shown by the last preview.
        /// </summary>
        public void ResetGlows()
        {
            foreach (var glow in glows)
            {
                glow.gameObject.Deactivate();
            }

            foreach (var counter in glowCounts)
            {
                counter.gameObject.Deactivate();
            }
        }

        /// <summary>
        /// Random walk over the eight neighbouring cells from the King, returning false when a step
        /// has no candidates so the caller can retry.
        /// </summary>
        private bool TryGeneratePath(ChessPiece kingPiece)
        {
            pathPositions = new List<GridPosition>(pathLength);

            GridPosition pos = kingPiece.gridPosition;
            GridPosition lastPos = pos;
            GridPosition nextPos;

            pathPositions.Add(pos);

            // The neighbour block includes the King's own cell, which RemovePathPositions drops
            // because it is already on the path.
            GetAvailableGridPositions(gridPositions, kingPiece.gridPosition);
            RemovePathPositions(gridPositions);

            int randomIndex = MultiplayerModel.Random.Range(0, gridPositions.Count);
            nextPos = gridPositions[randomIndex];

            pathPositions.Add(nextPos);

            for (int i = 1; i < pathLength; i ++)
            {
                GetAvailableGridPositions(gridPositions, nextPos);
                // Drops the previous cell and its four orthogonal neighbours; at (2,3) after
                // (1,3), the 3x3 block loses (1,3), (2,3), (1,2) and (1,4), leaving (2,2), (2,4),
                // (3,2), (3,3) and (3,4) before path cells are removed.
                RemoveAdjacentGridPositions(gridPositions, lastPos);
                RemovePathPositions(gridPositions);

                // If that rule leaves nothing, the step is retried without it, only excluding
                // cells already on the path.
                if(gridPositions.Count == 0)
                {
                    GetAvailableGridPositions(gridPositions, nextPos);
                    RemovePathPositions(gridPositions);
                }

                RemoveInvalidPositions(gridPositions, nextPos);

                if(gridPositions.Count == 0)
                {
                    return false;
                }

                lastPos = nextPos;
                randomIndex = MultiplayerModel.Random.Range(0, gridPositions.Count);
                nextPos = gridPositions[randomIndex];
                pathPositions.Add(nextPos);
            }

            // When the Goal sits one cell diagonally in from a corner, a Bishop in that corner is
            // turned into a Queen; the four checks cover the four corners.
            GridPosition goalPosition = pathPositions.Last();

            if (goalPosition.col == 1 && goalPosition.row == 1)
            {
                ChessPiece goalCornerPiece = pieces[0, 0];

                if (goalCornerPiece.Type == ChessPieceEnum.Bishop)
                    goalCornerPiece.SetType(ChessPieceEnum.Queen);
            }

            if (goalPosition.col == 1 && goalPosition.row == rows - 2)
            {
                ChessPiece goalCornerPiece = pieces[0, rows - 1];
                
                if (goalCornerPiece.Type == ChessPieceEnum.Bishop)
                    goalCornerPiece.SetType(ChessPieceEnum.Queen);
            }

            if (goalPosition.col == cols - 2 && goalPosition.row == 1)
            {
                ChessPiece goalCornerPiece = pieces[cols - 1, 0];

                if (goalCornerPiece.Type == ChessPieceEnum.Bishop)
                    goalCornerPiece.SetType(ChessPieceEnum.Queen);
            }

            if (goalPosition.col == cols - 2 && goalPosition.row == rows - 2)
            {
                ChessPiece goalCornerPiece = pieces[cols - 1, rows - 1];

                if (goalCornerPiece.Type == ChessPieceEnum.Bishop)
                    goalCornerPiece.SetType(ChessPieceEnum.Queen);
            }

            return true;
        }

        /// <summary>
        /// Fills positions with the 3x3 block around pos clipped to the board, the centre included;
        /// at corner (0,0) that is four cells.
        /// </summary>
        private void GetAvailableGridPositions(List<GridPosition> positions, GridPosition pos)
        {
            positions.Clear();

            int minCol = pos.col - 1;
            minCol = Mathf.Clamp(minCol, 0, cols - 1);

            int minRow = pos.row - 1;
            minRow = Mathf.Clamp(minRow, 0, rows - 1);

            int maxCol = pos.col + 1;
            maxCol = Mathf.Clamp(maxCol, 0, cols - 1);

            int maxRow = pos.row + 1;
            maxRow = Mathf.Clamp(maxRow, 0, rows - 1);

            for (int r = minRow; r <= maxRow; r++)
                for (int c = minCol; c <= maxCol; c++)
                    positions.Add(new GridPosition() { col = c, row = r });
        }

        /// <summary>
        /// Rebuilds the list from a copy, keeping every entry except the one at (col, row).
        /// </summary>
        private void RemoveSpecificGridPosition(List<GridPosition> gridPositions, int col, int row)
        {
            List<GridPosition> tempGridPositions = gridPositions.ToList();
            gridPositions.Clear();

            for (int i = 0; i < tempGridPositions.Count; i ++ )
            {
                if (tempGridPositions[i].row != row || tempGridPositions[i].col != col)
                    gridPositions.Add(tempGridPositions[i]);
            }
        }

        /// <summary>
        /// Keeps only candidates that match no cell in pathPositions; every pair is compared, so
        /// cost grows with list length times path length.
        /// </summary>
        private void RemovePathPositions(List<GridPosition> gridPositions)
        {
            List<GridPosition> tempGridPositions = gridPositions.ToList();
            gridPositions.Clear();

            for (int i = 0; i < tempGridPositions.Count; i++)
            {
                bool found = false;

                for (int j = 0; j < pathPositions.Count; j++)
                {
                    GridPosition pathPos = pathPositions[j];

                    if (tempGridPositions[i].row == pathPos.row && tempGridPositions[i].col == pathPos.col)
                    {
                        found = true;
                        break;
                    }
                }
                
                if(found == false)
                    gridPositions.Add(tempGridPositions[i]);
            }
        }

        /// <summary>
        /// Rebuilds the list without pos itself and its four orthogonal neighbours; diagonal
        /// neighbours of pos stay.
        /// </summary>
        private void RemoveAdjacentGridPositions(List<GridPosition> gridPositions, GridPosition pos)
        {
            List<GridPosition> tempGridPositions = gridPositions.ToList();
            gridPositions.Clear();

            for (int i = 0; i < tempGridPositions.Count; i++)
            {
                //Ignore this position and orthogonally adjacent cells
                int xDistance = Mathf.Abs(tempGridPositions[i].col - pos.col);
                int yDistance = Mathf.Abs(tempGridPositions[i].row - pos.row);

                if (tempGridPositions[i].col == pos.col && tempGridPositions[i].row == pos.row)
                    continue;
                if (xDistance == 1 && yDistance == 0)
                    continue;
                if (xDistance == 0 && yDistance == 1)
                    continue;

                gridPositions.Add(tempGridPositions[i]);
            }
        }

        /// <summary>
        /// Drops each candidate for which the step from current to it is reported by
        /// IsAlreadyInPath, logging a warning per dropped cell.
        /// </summary>
        private void RemoveInvalidPositions(List<GridPosition> gridPositions, GridPosition current)
        {
            List<GridPosition> tempGridPositions = gridPositions.ToList();
            gridPositions.Clear();

            for (int i = 0; i < tempGridPositions.Count; i++)
            {
                // Ignore segments already in the path
                if(IsAlreadyInPath(current, tempGridPositions[i]))
                {
                    Debug.LogWarning("Skipping invalid segment");
                    continue;
                }

                gridPositions.Add(tempGridPositions[i]);
            }
        }

        /// <summary>
        /// Returns false for paths of one cell or none; otherwise true when start and end, in
        /// either order, match the first path cell paired with a later path cell.
        /// </summary>
        private bool IsAlreadyInPath(GridPosition start, GridPosition end)
        {
            if (pathPositions.Count <= 1)
                return false;

            GridPosition lastPos = pathPositions[0];

            for (int i = 1; i < pathPositions.Count; i++)
            {
                GridPosition thisPos = pathPositions[i];

                if(lastPos.col == start.col && thisPos.col == end.col && 
                    lastPos.row == start.row && thisPos.row == end.row)
                {
                    return true;
                }

                if (lastPos.col == end.col && thisPos.col == start.col &&
                    lastPos.row == end.row && thisPos.row == start.row)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Draws the path between cell centres in the scene view, alternating blue and red per
        /// segment so neighbouring steps can be told apart.
        /// </summary>
        void OnDrawGizmos()
        {
            if (pathPositions != null && pathPositions.Count > 0)
            {
                GridPosition lastPos = pathPositions[0];

                for (int i = 1; i < pathPositions.Count; i++)
                {
                    GridPosition thisPos = pathPositions[i];
                    Vector3 start = backgroundCells[lastPos.row * cols + lastPos.col].transform.position;
                    Vector3 end = backgroundCells[thisPos.row * cols + thisPos.col].transform.position;

                    Color color = i % 2 == 0 ? Color.blue : Color.red;
                    Debug.DrawLine(start, end, color);

                    lastPos = thisPos;
                }
            }
        }

        /// <summary>
        /// Does nothing before the first SetupGrid; otherwise hides every piece still on the board,
        /// the Goal included, and clears the Goal reference.
        /// </summary>
        public void Reset()
        {
            if (pieces == null)
                return;

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    if(pieces[c, r] != null)
                        pieces[c, r].gameObject.Deactivate();
                }
            }

            goalPiece.gameObject.Deactivate();
            goalPiece = null;
        }

        /// <summary>
        /// The loop variable named row walks columns and col walks rows, so index = row + cols *
        /// col is the usual row-major cell index.
        /// </summary>
        private void UpdateBackgroundTextures()
        {
            for (int row = 0; row < cols; ++row)
            {
                for (int col = 0; col < rows; ++col)
                {
                    int index = row + cols * col;
                    var cellImage = backgroundCells[index];

                    cellImage.sprite = this.cellImage;
                    int count = index;
                    // For even column counts the index parity alone would repeat across rows, so
                    // the row parity is added: with 6 columns cell (0,0) is light, (1,0) dark and
                    // (0,1) gets 6 + 1 = 7, dark.
                    count += col % 2;

                    if (cols % 2 == 0)
                    {
                        cellImage.color = ((count % 2) == 1) ? darkColor : lightColor;
                    }
                    else
                    {
                        cellImage.color = ((index % 2) == 1) ? darkColor : lightColor;
                    }
                }
            }
        }

        /// <summary>
        /// Scales and places the first colsNew * rowsNew cells as a grid centred on the parent's
        /// origin, hides the rest, scales the glows to match and stores the new size.
        /// </summary>
        private void ConvertBackgroundCells(int colsNew, int rowsNew)
        {
            // rect.width ignores the cell's own localScale, so repeated calls start from the same
            // unscaled width.
            float originalScale = backgroundCells[0].rectTransform.rect.width;

            float ratio = (float)baseCols / colsNew;
            float scaleFactor = ratio * originalScale;
            // Centres the grid: with 6 columns the first cell sits at -2.5 cell pitches, so
            // columns run from -2.5 to +2.5 pitches.
            Vector3 startPos = new Vector3(scaleFactor * (-0.5f * colsNew + 0.5f), scaleFactor * (-0.5f * rowsNew + 0.5f), 0f);

            for (int y = 0; y < colsNew; y++)
            {
                for (int x = 0; x < rowsNew; x++)
                {
                    // y walks columns and x walks rows here, so y + colsNew * x matches the row *
                    // cols + col layout used elsewhere.
                    int index = y + colsNew * x;
                    var t = backgroundCells[index].transform;
                    t.localScale = new Vector3(ratio, ratio);
                    t.localPosition = startPos + new Vector3(scaleFactor * y, scaleFactor * x, 0);
                }
            }

            int useCount = colsNew * rowsNew;
            int backgroundSize = backgroundCells.Length;

            for (int i = 0; i < useCount; i++)
                backgroundCells[i].gameObject.Activate();
            for (int i = useCount; i < backgroundSize; i++)
                backgroundCells[i].gameObject.Deactivate();

            foreach (var glow in glows)
                glow.transform.localScale = new Vector3(ratio, ratio, 1f);


            cols = colsNew;
            rows = rowsNew;
        }

        /// <summary>
        /// Derives a square cell size that fits the board plus one spare cell per axis into 95% of
        /// both gridFitParent and this rect, then scales the background art to that board width.
        /// </summary>
        public void ComputeGridSize()
        {
            if (mTransform == null)
                mTransform = transform as RectTransform;
            var rect = mTransform.rect;

            var padTop = 95f;

            var padSize = 95f;

            var colN = cols + 1f;
            var rowN = rows + 1f;

            var gridRect = gridFitParent.rect;

            var availW = gridRect.width;
            var availH = gridRect.height;


            availH = Mathf.Clamp01(padTop / 100f) * gridRect.height;
            availW = Mathf.Clamp01(padSize / 100f) * gridRect.width;

            var gridW = Mathf.Clamp01(padSize / 100f) * rect.width;
            var gridH = Mathf.Clamp01(padTop / 100f) * rect.height;


            var cellW = gridW / colN;
            var cellH = gridH / rowN;

            var cellWC = availW / colN;
            var cellHC = availH / rowN;

            // Example: gridFitParent 700x900 gives 665 / 7 = 95 and 855 / 7 ≈ 122, so the limit is
            // 95; an own-rect width of 1000 gives 950 / 7 ≈ 135.7, which is larger, so the cell
            // becomes 95.
            var scaleFactor = Mathf.Min(cellWC, cellHC);
            if (cellW > scaleFactor)
            {
                cellW = Mathf.Floor(scaleFactor);
            }
            else
            {
                cellW = Mathf.Min(cellW, cellH);
            }
            cellH = cellW;

            this.cellSize = new Vector2(cellW, cellH);

            var outline = 2.5f;

            // Pitch is the cell plus a 2.5 outline, e.g. 97.5; with 6 columns and a backgroundSz.x
            // of 585 the background scale comes out as 1.
            this.cellSpacing = new Vector2(cellW + outline, cellH + outline);

            var grid = background.transform as RectTransform;

            var scaleFactorNew = (this.cellSpacing.x * cols) / backgroundSz.x;
            grid.localScale = Vector3.one * scaleFactorNew;
            backgroundFrame.localScale = grid.localScale;
        }

        ChessPiece SpawnChessPiece(int col, int row)
        {
            // Takes a piece from the spawner and matches its position and scale to the target cell
            // so it sits exactly on the board.
            var piece = ChessPieceSpawner.instance.SpawnTile();
            int index = col + cols * row;
            piece.transform.position = backgroundCells[index].transform.position;
            piece.transform.localScale = backgroundCells[index].transform.localScale;
            piece.gridPosition = new GridPosition {col = col, row = row};
            return piece;
        }

        /// <summary>
        /// Straight-line moves along a row or column; every cell from the first step through the
        /// destination must be empty, so the rook cannot land on an occupied cell.
        /// </summary>
        bool CanRookMoveTo(ChessPiece piece, GridPosition newPos)
        {
            GridPosition pos = piece.gridPosition;

            // Along a column the loop walks rows one step at a time toward the target row.
            if (newPos.col == pos.col && newPos.row != pos.row)
            {
                int step = newPos.row < pos.row ? -1 : +1;
                int row = pos.row;

                while (row != newPos.row)
                {
                    row += step;
                    if (IsCellEmpty(piece.gridPosition.col, row) == false)
                        return false;
                }
            }
            else if (newPos.col != pos.col && newPos.row == pos.row)
            {
                int step = newPos.col < pos.col ? -1 : +1;
                int col = pos.col;

                while (col != newPos.col)
                {
                    col += step;
                    if (IsCellEmpty(col, pos.row) == false)
                        return false;
                }
            }
            else
            {
                // The same cell or any off-line target is rejected.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Diagonal moves with every cell through the destination empty; when newPos is the piece's
        /// own cell, dx and dy are 0, the loop never runs and the result is true.
        /// </summary>
        bool CanBishopMoveTo(ChessPiece piece, GridPosition newPos)
        {
            GridPosition pos = piece.gridPosition;
            int dx = Mathf.Abs(newPos.col - pos.col);
            int dy = Mathf.Abs(newPos.row - pos.row);

            if(dx == dy)
            {
                int stepY = newPos.row < pos.row ? -1 : +1;
                int stepX = newPos.col < pos.col ? -1 : +1;
                int c = pos.col;
                int r = pos.row;

                while (c != newPos.col)
                {
                    c += stepX;
                    r += stepY;
                    if (IsCellEmpty(c, r) == false)
                        return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the shared movePositions field, so callers read the step list from it afterwards.
        /// </summary>
        bool CanMoveToCell(ChessPiece piece, GridPosition newPos)
        {
            return CanMoveToCell(piece, newPos, ref movePositions);
        }

        /// <summary>
        /// Checks the move for the piece type and leaves in movePositions the cells to step
        /// through; for non-King types that is just newPos, and a type no case matches returns true
        /// with that list.
        /// </summary>
        bool CanMoveToCell(ChessPiece piece, GridPosition newPos, ref List<GridPosition> movePositions)
        {
            if (piece == null)
                return false;

            movePositions.Clear();
            movePositions.Add(newPos);

            switch (piece.Type)
            {
                // Pawns and the Goal never move.
                case ChessPieceEnum.Pawn:
                case ChessPieceEnum.Goal:
                    return false;

                case ChessPieceEnum.Rook:
                    if (CanRookMoveTo(piece, newPos) == false)
                        return false;
                    break;

                case ChessPieceEnum.Bishop:
                    if (CanBishopMoveTo(piece, newPos) == false)
                        return false;
                    break;

                case ChessPieceEnum.Knight:
                    int dx = Mathf.Abs(newPos.col - piece.gridPosition.col);
                    int dy = Mathf.Abs(newPos.row - piece.gridPosition.row);

                    // Knights jump, so only the landing cell must be empty.
                    if ((dx == 1 && dy == 2) || (dx == 2 && dy == 1))
                    {
                        if (IsCellEmpty(newPos.col, newPos.row) == false)
                            return false;
                    }
                    else
                    {
                        return false;
                    }
                    break;

                case ChessPieceEnum.Queen:
                    // A Queen passes if either the rook or bishop rule allows the move.
                    if (CanRookMoveTo(piece, newPos) == false && CanBishopMoveTo(piece, newPos) == false)
                        return false;
                    break;

                //King Specific Logic
                case ChessPieceEnum.King:
                    // The King only steps along the path and its list is built from the path, so a
                    // failed check leaves movePositions empty and no glow is shown.
                    movePositions.Clear();

                    // The King may land on an empty cell or the Goal, nothing else.
                    if (IsCellEmpty(newPos.col, newPos.row) == false && pieces[newPos.col, newPos.row].Type != ChessPieceEnum.Goal)
                        return false;

                    bool hasValidMove = false;

                    if (kingsPathIndex < pathPositions.Count - 1)
                    {
                        GridPosition nextPos = pathPositions[kingsPathIndex + 1];
                        
                        if(newPos == nextPos)
                        {
                            hasValidMove = true;
                            movePositions.Add(newPos);
                        }

                        if (kingsPathIndex < pathPositions.Count - 2)
                        {
                            GridPosition nextNextPos = pathPositions[kingsPathIndex + 2];

                            bool nextEmpty = pieces[nextPos.col, nextPos.row] == null;
                            bool nextNextEmpty = pieces[nextNextPos.col, nextNextPos.row] == null;

                            // A two-cell jump is allowed when the path cell between is empty; both
                            // cells are queued so the King steps through them.
                            if (nextEmpty && newPos == nextNextPos)
                            {
                                hasValidMove = true;
                                movePositions.Add(nextPos);
                                movePositions.Add(nextNextPos);
                            }

                            // At index Count - 4 the King may go straight to the Goal if the next
                            // two path cells are empty: with 21 cells that means index 17 with 18
                            // and 19 free, queuing 18, 19 and 20.
                            if(kingsPathIndex == pathPositions.Count - 4)
                            {
                                GridPosition goalPos = pathPositions[pathPositions.Count - 1];
                                
                                if(newPos == goalPos && nextEmpty && nextNextEmpty)
                                {
                                    movePositions.Add(nextPos);
                                    movePositions.Add(nextNextPos);
                                    movePositions.Add(goalPos);
                                    hasValidMove = true;
                                }
                            }
                        }
                    }

                    // The King may also step back one cell along the path.
                    if(kingsPathIndex > 0)
                    {
                        GridPosition prevPos = pathPositions[kingsPathIndex - 1];
                        
                        if(newPos == prevPos)
                        {
                            hasValidMove = true;
                            movePositions.Add(newPos);
                        }
                    }

                    if (hasValidMove == false)
                        return false;

                    break;
            }

            return true;
        }

        /// <summary>
        /// Finds the King's cell by linear search; if it is not on the path the index stays
        /// unchanged.
        /// </summary>
        private void UpdateKingsPathIndex()
        {
            for (int i = 0; i < pathPositions.Count; i++)
            {
                if (pathPositions[i] == kingPiece.gridPosition)
                {
                    kingsPathIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Waits delaySeconds and then moves the piece, so chained steps started with growing
        /// delays run in order and each clears the cell the previous step filled.
        /// </summary>
        public IEnumerator MoveToGridPos(ChessPiece piece, GridPosition newPos, float delaySeconds = 0f, Action<GridPosition> onDone = null)
        {
            yield return new WaitForSeconds(delaySeconds);

            GridPosition prevPosition = piece.gridPosition;
            int index = newPos.col + cols * newPos.row;
            piece.transform.position = backgroundCells[index].transform.position;
            piece.transform.localScale = backgroundCells[index].transform.localScale;
            pieces[newPos.col, newPos.row] = piece;
            // The new slot is written before the old one is cleared, so moving a piece onto its
            // own cell would leave that slot null.
            pieces[piece.gridPosition.col, piece.gridPosition.row] = null;
            piece.gridPosition = newPos;

            if (piece.Type == ChessPieceEnum.King)
                UpdateKingsPathIndex();


            // The callback gets the cell the piece left, which the moved signal reports.
            if (onDone != null)
                onDone(prevPosition);
        }

        /// <summary>
        /// Returns null when the pointer is over no cell or the cell under it is empty.
        /// </summary>
        private ChessPiece GetPieceAt(PointerEventData eventData)
        {
            int row = 0;
            int col = 0;

            if (!TryGetRowCol(eventData, ref col, ref row))
                return null;

            return pieces[col, row];
        }

        /// <summary>
        /// Returns the background image under the pointer, or null when there is none.
        /// </summary>
        private Image GetCellAt(PointerEventData eventData)
        {
            int row = 0;
            int col = 0;

            if (!TryGetRowCol(eventData, ref col, ref row))
                return null;

            return backgroundCells[row * cols + col];
        }

        private bool IsCellEmpty(int col, int row)
        {
            return pieces[col, row] == null;
        }

        #endregion

        #region CanvasMesh Construction

        /// <summary>
        /// Writes one quad into slot segmentIndex: the edges are offset by size / 2 along the
        /// in-plane perpendicular of each direction (cross with forward), and UVs run 0 to 1 per
        /// segment.
        /// </summary>
        private void AddPathSegmentToCanvasMesh(int segmentIndex, CanvasMesh canvasMesh, Vector3 startPoint, Vector3 startDirection, Vector3 endPoint, Vector3 endDirection, float size)
        {
            Vector3 side1 = Vector3.Cross(startDirection, Vector3.forward).normalized * (size / 2);
            Vector3 side2 = Vector3.Cross(endDirection, Vector3.forward).normalized * (size / 2);

            var vertices = canvasMesh.Verts;
            var colors = canvasMesh.Colors;
            var triangles = canvasMesh.Triangles;
            var uvs = canvasMesh.UVs;

            int vIndex = segmentIndex * 4;
            int tIndex = segmentIndex * 6;

            vertices[vIndex + 0] = startPoint - side1;
            vertices[vIndex + 1] = startPoint + side1;
            vertices[vIndex + 2] = endPoint + side2;
            vertices[vIndex + 3] = endPoint - side2;

            colors[vIndex + 0] = Color.white;
            colors[vIndex + 1] = Color.white;
            colors[vIndex + 2] = Color.white;
            colors[vIndex + 3] = Color.white;

            uvs[vIndex + 0] = new Vector2(0, 0);
            uvs[vIndex + 1] = new Vector2(1, 0);
            uvs[vIndex + 2] = new Vector2(1, 1);
            uvs[vIndex + 3] = new Vector2(0, 1);

            // Two triangles, (0,1,2) and (2,3,0), cover the quad with the same winding.
            triangles[tIndex + 0] = vIndex;
            triangles[tIndex + 1] = vIndex + 1;
            triangles[tIndex + 2] = vIndex + 2;
            triangles[tIndex + 3] = vIndex + 2;
            triangles[tIndex + 4] = vIndex + 3;
            triangles[tIndex + 5] = vIndex + 0;
        }

        #endregion

        #region Mouse Events

        /// <summary>
        /// Turns the pointer into a grid cell by assuming a centred grid of equal cells, then
        /// confirms the hit against the cell's own rect.
        /// </summary>
        private bool TryGetRowCol(PointerEventData eventData, ref int col, ref int row)
        {
            Vector2 cPos;

            var image = backgroundCells[0];
            RectTransform cTrans = image.rectTransform;
            // Cell size on screen is the cell's sizeDelta times its scale, as set by
            // ConvertBackgroundCells.
            var cSize = new Vector2(cTrans.sizeDelta.x * cTrans.localScale.x, cTrans.sizeDelta.y * cTrans.localScale.y);

            var width = cSize.x * cols;
            var height = cSize.y * rows;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(image.transform.parent as RectTransform, eventData.position, eventData.pressEventCamera, out cPos);
            // Shifting by half the grid puts the origin at the bottom-left cell; with 100-unit
            // cells and 6 columns, local x = -250 becomes 50, column 0.
            cPos.x += width / 2;
            cPos.y += height / 2;

            // Casting to int truncates toward zero, so points just left of or below the grid also
            // map to 0; the rectangle test below rejects them.
            int x = (int)(cPos.x / cSize.x);
            int y = (int)(cPos.y / cSize.y);

            int index = y * cols + x;

            // Only the flat index is bounds-checked; an x past the last column wraps to the next
            // row's cell, which the rectangle test then rejects.
            if (index >= backgroundCells.Length || index < 0)
                return false;

            var cellImg = backgroundCells[index];

            if (cellImg == null)
                return false;

            if (RectTransformUtility.RectangleContainsScreenPoint(cellImg.rectTransform, eventData.position, eventData.pressEventCamera))
            {
                col = x;
                row = y;
                return true;
            }


            return false;
        }

        /// <summary>
        ///  Recaclutes the mesh to update the Completed Path Colors
        /// </summary>
        private void UpdateFilledPath(ChessPiece king)
        {
            // Nothing is redrawn while the King is at the start; otherwise progress is index /
            // (cells - 1), e.g. 5 / 20 = 0.25, and with 81 uniform points the mesh gets round(80 *
            // 0.25) = 20 segments.
            if (kingsPathIndex == 0)
                return;

            // Calculate Faction of completed segments of the path
            float percentageOfPathComplete = (float)kingsPathIndex / ((float)pathPositions.Count - 1f);

            // Calculate Index of the last segment position
            int pathIndex = Mathf.RoundToInt(((float)uniformPoints.Length - 1f) * percentageOfPathComplete);

            GenerateCanvasMesh(filledPathCanvasMesh, pathIndex);
        }

        /// <summary>
        /// Tapping a piece other than the Goal selects it, and tapping it again deselects; tapping
        /// anywhere else with a selection tries to move there and clears the selection either way.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if(!gameController.inputActive)
            {
                return;
            }

            var tempPiece = GetPieceAt(eventData);

            if (tempPiece != null && tempPiece != goalPiece)
            {
                if (selectedPiece == tempPiece)
                {
                    GlobalContext.Invoke<ChessPieceSignals.ChessPieceSelectedSignal>(null, selectedPiece);
                    selectedPiece = null;
                }
                else
                {
                    // The signal carries the new selection and the one it replaces.
                    GlobalContext.Invoke<ChessPieceSignals.ChessPieceSelectedSignal>(tempPiece, selectedPiece);
                    selectedPiece = tempPiece;
                }
            }
            else if (selectedPiece != null)
            {
                int row = 0;
                int col = 0;
                if (TryGetRowCol(eventData, ref col, ref row))
                {
                    GridPosition pos = new GridPosition() { col = col, row = row };

                    if (CanMoveToCell(selectedPiece, pos, ref movePositions))
                    {
                        // movePiece and the per-step locals are copied so each callback keeps its
                        // own values after selectedPiece is cleared below; the coroutine's piece
                        // argument is evaluated when StartCoroutine is called.
                        ChessPiece movePiece = selectedPiece;
                        for (int i = 0; i < movePositions.Count; i++)
                        {
                            GridPosition gridPos = movePositions[i];
                            int stepIndex = i;
                            int stepCount = movePositions.Count;
                            // Steps start 0.2 s apart, so a three-cell King move lands over 0.4 s
                            // and reports step index and count with each step.
                            StartCoroutine(MoveToGridPos(selectedPiece, gridPos, i * 0.2f, (prevPos) =>
                            {
                                GlobalContext.Invoke<ChessPieceSignals.ChessPieceMovedSignal>(new object[] {movePiece, prevPos, stepIndex, stepCount});

                                if (movePiece.Type == ChessPieceEnum.King)
                                {
                                    // After each King step the filled path is redrawn, and
                                    // reaching the last path cell raises the path-completed
                                    // signal.
                                    UpdateFilledPath(movePiece);
                                    GridPosition goalPosition = pathPositions[pathPositions.Count - 1];

                                    if (movePiece.gridPosition == goalPosition)
                                        GlobalContext.Invoke<PathCompletedSignal>();
                                }
                            }));
                        }
                    }
                }

                GlobalContext.Invoke<ChessPieceSignals.ChessPieceSelectedSignal>(null, selectedPiece);
                selectedPiece = null;

            }
        }

        /// <summary>
        /// Releasing while a target glow shows commits the move to emptyCellPos and clears glows
        /// and selection; releasing back over the dragged piece cancels the selection.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (!gameController.inputActive)
            {
                return;
            }

            //Check if empty cell is glowing
            if (glows[0].gameObject.activeSelf)
            {
                // A null selection is rejected by CanMoveToCell, so no move starts.
                if (CanMoveToCell(selectedPiece, emptyCellPos, ref movePositions))
                {
                    ChessPiece movePiece = selectedPiece;
                    for (int i = 0; i < movePositions.Count; i ++)
                    {
                        GridPosition gridPos = movePositions[i];
                        int stepIndex = i;
                        int stepCount = movePositions.Count;
                        StartCoroutine(MoveToGridPos(selectedPiece, gridPos, i * 0.2f, (prevPos) =>
                        {
                            GlobalContext.Invoke<ChessPieceSignals.ChessPieceMovedSignal>(new object[] {movePiece, prevPos, stepIndex, stepCount});

                            if (movePiece.Type == ChessPieceEnum.King)
                            {
                                UpdateFilledPath(movePiece);
                                GridPosition goalPosition = pathPositions[pathPositions.Count - 1];

                                if(movePiece.gridPosition == goalPosition)
                                    GlobalContext.Invoke<PathCompletedSignal>();
                            }
                        }));
                    }
                }
                
                ResetGlows();

                GlobalContext.Invoke<ChessPieceSignals.ChessPieceSelectedSignal>(null, selectedPiece);
                selectedPiece = null;
            }
            else
            {
                if (isDragged && RectTransformUtility.RectangleContainsScreenPoint(selectedPiece.mTransform, eventData.position, eventData.pressEventCamera))
                {
                    GlobalContext.Invoke<ChessPieceSignals.ChessPieceSelectedSignal>(null, selectedPiece);
                    selectedPiece = null;
                    ResetGlows();
                }
            }

            isDragged = false;
        }

        /// <summary>
        /// While the pointer is outside the selected piece, picks the nearest empty cell lying
        /// ahead of the drag and previews the move with glows; back over the piece, the preview is
        /// cleared.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (!gameController.inputActive)
            {
                return;
            }

            if (selectedPiece == null)
                return;

            bool isInCell = RectTransformUtility.RectangleContainsScreenPoint(selectedPiece.mTransform, eventData.position, eventData.pressEventCamera);
            var closestDistance = float.MaxValue;
            
            Vector2 cellPosition = RectTransformUtility.WorldToScreenPoint(eventData.pressEventCamera, selectedPiece.transform.position);
            int row = -1;
            int col = -1;
            // Off the grid, distances are measured from the last chosen target instead of the cell
            // under the pointer.
            if (!TryGetRowCol(eventData, ref col, ref row))
            {
                row = emptyCellPos.row;
                col = emptyCellPos.col;
            }

            if (!isInCell)
            {
                for (int j = 0; j < rows; j++)
                {
                    for (int i = 0; i < cols; i++)
                    {
                        ChessPiece piece = pieces[i, j];
                        
                        // The Goal counts as a target only once the King is within four path cells
                        // of the end, for any selected piece type.
                        if (piece == null || (piece.Type == ChessPieceEnum.Goal && kingsPathIndex >= pathPositions.Count - 4))
                        {
                            Image cellImage = backgroundCells[j * cols + i];
                            Vector2 cellScreenPos = RectTransformUtility.WorldToScreenPoint(eventData.pressEventCamera, cellImage.transform.position);
                            var distanceVector = new Vector2(i - col, j - row);
                            var distance = distanceVector.magnitude;

                            // A positive dot product keeps only cells on the side the drag is
                            // heading: a cell whose screen direction from the piece points against
                            // the drag is skipped.
                            if (Vector2.Dot(eventData.position - cellPosition, (cellScreenPos - cellPosition).normalized) > 0)
                            {
                                // Distance is in grid cells from the cell under the pointer: from
                                // (4,2), cell (4,3) at 1 beats (3,0) at about 2.24.
                                if (distance < closestDistance)
                                {
                                    closestDistance = distance;
                                    emptyCellPos.col = i;
                                    emptyCellPos.row = j;
                                }
                            }
                        }
                    }
                }

                // No cell ahead of the drag qualified, so any old preview is removed.
                if (closestDistance == float.MaxValue)
                {
                    ResetGlows();
                    return;
                }

                ResetGlows();

                bool canMove = CanMoveToCell(selectedPiece, emptyCellPos, ref movePositions);

                for(int i = 0; i < movePositions.Count; i ++)
                {
                    // Each glow's count is the session's moves since the last King move plus the
                    // step number, so a three-step move after 2 moves shows 3, 4 and 5.
                    int movesMade = (int)(session.movesSinceLastKingMove + i + 1);
                    ShowGlowAt(movePositions[i], selectedPiece, movesMade, canMove, i);
                }

                // Marks the drag so OnPointerUp can cancel the selection if released back over the
                // piece.
                isDragged = true;
            }
            else
            {
                ResetGlows();
            }
        }

        #endregion

    }
}
