/*
 * Runs one round of a timed shape-placing game. It sets up the session, grid, solver and timer
 * view, then sends drags from the shape spawner through the grid for placement, row fills, scoring
 * and streaks. Pausing through the pause button, the end-game button, help or app backgrounding
 * spends a limited timeout count that the dialogs also display. A round ends once, through
 * confirmEndGame, either after the timer expires or when the solver finds no move after a
 * placement. It then records all-time and daily bests in PlayerPrefs, shows the summary and logs
 * analytics, and a new game goes through an interstitial ad whose callbacks reset and begin the
 * next round.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Linq;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine.UI;

public class CubeCubeGameController : TimedGameController, IGameControllerDelegate, IInstructionViewDelegate, IAdDisplayDelegate, IDragGameDelegate {
    /// <summary>
    /// Set in Awake, so the most recent controller to wake replaces any earlier one.
    /// </summary>
    public static CubeCubeGameController instance;

    [FoldoutGroup("Refs")]
    public CubeCubeTimerView cubeTimerView;

    public CubeCubeGameSession game;
    public InstructionsView helpView;
    public CubeScoreSummaryView scoreSummaryView;

    public PauseAlertDialog endGameDialog;
    public PauseAlertDialog pauseGameDialog;

    /// <summary>
    /// Created in Awake and bound to gameGrid. After each placement, checkGameComplete decides
    /// whether the round ends for lack of moves.
    /// </summary>
    private CubeCubeSolver solver;

    public CubeCubeAudioModel audioModel;
    public AudioPanel audioPanel;
    public GameGrid gameGrid;
    /// <summary>
    /// The shape currently being dragged, or null. Timeout and out-of-moves handling use it to send
    /// a shape still in hand back to the spawner.
    /// </summary>
    private DraggableShape heldShape = null;

    public int forceShape = -1;

    public float blockW = 0f;
    public float blockH = 0f;

    public int gridRows = 10;
    public int gridCols = 10;

    public bool layoutTall = true;

    public UnityEngine.UI.GridLayoutGroup gridLayout;

    public float cubeW = 45f;
    public float cubeH = 45f;
    public Vector2 cubeSize = new Vector2(50f, 50f);
    public Vector2 cubeSpacing = new Vector2(5f, 5f);

    public float gameEndDelay = 2f;

    public Transform inPlayPanel;

    public float gridWidthPct = 95f;
    public float gridHeightPct = 95f;

    public float gridWidthPctWide = 95f;
    public float gridHeightPctWide = 22f;

    /// <summary>
    /// Number of cubes that must fit across the usable grid span. computeBlockSize divides widths
    /// by it to get the cube size.
    /// </summary>
    public float fitCubeStackCount = 10f;

    public bool gameBegun = false;
    public bool gameEnded = false;

    public bool showInstructions = true;

    public int timeoutMax = 5;
    /// <summary>
    /// Counts down from timeoutMax as pauses are taken. At 0 pausing is refused, and a negative
    /// value is never decremented, so it allows pausing without limit.
    /// </summary>
    public int timeoutRemain = 5;

    /// <summary>
    /// False until the first shape pickup of a round. While false, Update keeps timeBuffer at two
    /// frames' worth and the pregame music stays on.
    /// </summary>
    private bool firstInput = false;

    private int shapesPlaced = 0;

    /// <summary>
    /// Filled by recordHiScore. The Old copies hold the stored bests from before this round so the
    /// summary can compare them with the new ones.
    /// </summary>
    private int topScore = 0;
    private int topScoreToday = 0;
    private int topScoreOld = 0;
    private int topScoreTodayOld = 0;
    
    private void Awake() {
        CubeCubeGameController.instance = this;

        // Only one touch is tracked, so only one shape can be dragged at a time.
        Input.multiTouchEnabled = false;

        // An existing ActiveGame session is reused across scene loads, and a new one is created
        // only when none exists. Its default parameters are restored either way before Start
        // applies any match rules.
        if (CubeCubeGameSession.ActiveGame == null) {
            CubeCubeGameSession.ActiveGame = new CubeCubeGameSession();
        }

        this.game = CubeCubeGameSession.ActiveGame;
        this.game.setDefaultParams();

        AudioModel.loadSettings();
        this.audioPanel.init(null);

        this.solver = new CubeCubeSolver();
        this.solver.setupGrid(this.gameGrid);

        this.prepareView();
    }

    private void Start() {
        // Order matters here. Match rules must be read before the grid is built and cubes are
        // sized, and the timer view is arranged only after the grid exists.
        this.getGameParameters();
        this.setupGameGrid();
        this.computeBlockSize();

        ShapeSpawnerView.instance.warmup();
        this.cubeTimerView.warmup();
        this.cubeTimerView.arrangeGrid(this.gameGrid);

        // Unsubscribed in OnDisable, so a disabled controller stops receiving device changes.
        DeviceMonitor.onResolutionChanged += resolutionChanged;
        DeviceMonitor.onOrientationChanged += orientationChanged;

        // First-time players see the instructions, and the round starts from instructionsDone.
        // Everyone else starts after a one-second delay, with input paused in the meantime.
        if (this.showInstructions) {
            this.viewHelp(true);
        }
        else {
            this.hideHelp(false);

            this.inputPause(true);
            StartCoroutine(this.beginGame(1f));
        }
    }

    private void setupGameGrid() {
        this.gameGrid.setupGrid(this.gridCols, this.gridRows, this.game);
    }

    /* *** FUNCTIONS :: Update ********************************************* */

    private void Update() {
        // Until the first pickup, timeBuffer is refreshed every frame to twice the frame time.
        if (!this.firstInput) {
            this.timeBuffer = Time.deltaTime * 2f;
        }

        if (this.timeFlowing) {
            this.updateTimer();
        }
    }

    private void OnDisable() {
        DeviceMonitor.onResolutionChanged -= resolutionChanged;
        DeviceMonitor.onOrientationChanged -= orientationChanged;
    }

    /* *** FUNCTIONS :: State / Setup ************************************** */

    private bool updateLayoutDirection() {
        return false;
    }

    /// <summary>
    /// Cube size is recomputed from the new rects. updateLayoutDirection's result is not used.
    /// </summary>
    private void resolutionChanged(Vector2 resolution) {
        this.updateLayoutDirection();
        this.computeBlockSize();
    }

    private void orientationChanged(DeviceOrientation orientation) {
    }

    /* *** FUNCTIONS :: GameController parent overrides ******************** */

    private void consumeTimeout() {
        // A timeout is spent only while time is flowing, so pausing an already paused game costs
        // nothing. For example, with 1 left, pausing is allowed and the count drops to 0; the next
        // call while running sets allowTimePause to false. Both dialogs are refreshed even when
        // nothing was spent.
        if (this.timeFlowing) {
            if (this.timeoutRemain == 0) {
                this.allowTimePause = false;
            }
            else {
                this.allowTimePause = true;

                if (this.timeoutRemain > 0) {
                    this.timeoutRemain--;
                }

                this.cubeTimerView.setStage(this.timeoutRemain, false, Vector3.zero, 0f);
            }
        }

        this.endGameDialog.setTimeouts(this.timeoutRemain, this.allowTimePause);
        this.pauseGameDialog.setTimeouts(this.timeoutRemain, this.allowTimePause);
    }

    /// <summary>
    /// Called when the round timer runs out. Input and timer stop, any shape in hand goes back to
    /// the spawner with its highlight cleared, and the times-up effect plays. After gameEndDelay
    /// the round ends with reason code 0.
    /// </summary>
    protected override void timeout() {
        this.consumeTimeout();

        this.inputPause(true);
        this.timerPause();

        if (this.heldShape != null) {
            ShapeSpawnerView.instance.dropShape(this.heldShape);
            this.heldShape.drop(true);
            this.heldShape = null;
            this.gameGrid.clearDragCells();
        }

        this.cubeTimerView.spawnTimesUp(null);
        this.audioModel.Play(this.audioModel.timesUp, 0f);

        // Hides the end-game dialog in case it was open when time ran out.
        this.endGameDialog.hide(true);

        StartCoroutine(Anims.delay(this.gameEndDelay, () => {
            confirmEndGame(GameSession.REASON_TIMEOUT);
        }));
    }

    /// <summary>
    /// Backgrounding is ignored while the help or summary view is up. Otherwise it costs a timeout
    /// and opens the pause dialog without animation.
    /// </summary>
    protected override void appPaused() {
        if ((this.helpView != null && this.helpView.gameObject.activeInHierarchy) ||
            this.scoreSummaryView != null && this.scoreSummaryView.gameObject.activeInHierarchy) {
            return;
        }

        this.consumeTimeout();

        base.appPaused();

        this.audioModel.PauseMusic();

        this.pauseGameDialog.gameObject.SetActive(true);
        this.pauseGameDialog.show(false);
    }

    protected override void appResumed() {
        if ((this.helpView != null && this.helpView.gameObject.activeInHierarchy) ||
            this.scoreSummaryView != null && this.scoreSummaryView.gameObject.activeInHierarchy) {
            return;
        }

        // Both resume-on-foreground flags are cleared before the base handler runs. Resuming is
        // left to requestUnpauseGame from the pause dialog that appPaused opened.
        this.timeResumeOnForeground = false;
        this.inputResumeOnForeground = false;

        base.appResumed();
    }

    /* *** FUNCTIONS :: Game state ***************************************** */

    public void requestPauseGame() {
        // Ignored while input is paused, so a repeated tap cannot spend a second timeout.
        if (!this.isInputActive()) { return; }

        this.audioModel.Play(this.audioModel.buttonTapped);
        this.audioModel.PauseMusic();

        this.consumeTimeout();

        this.inputPause(true);
        this.conditionalTimerPause();

        this.pauseGameDialog.gameObject.SetActive(true);
        this.pauseGameDialog.show(true);
    }

    /// <summary>
    /// Shared exit from the pause dialog. It also closes the end-game dialog if that is still open.
    /// </summary>
    public void requestUnpauseGame() {
        this.inputStart();
        this.timerStart();

        this.audioModel.Play(this.audioModel.buttonTapped);
        this.audioModel.ResumeMusic();

        if (this.endGameDialog.gameObject.activeInHierarchy) {
            this.endGameDialog.hide(false);
        }

        this.pauseGameDialog.hide();
    }

    /// <summary>
    /// Cube size starts from the controller's own width and is capped by the smaller side of the
    /// usable grid area; percentages are clamped to 0 to 100%. Example: with gridWidthPct 95 on a
    /// 1000-wide controller, 950/10 gives 95. A tall 800 by 600 grid rect at 95% gives 760 by 570,
    /// so the cap is 57 and cubes become 57 by 57. Nothing changes if the grid has no
    /// RectTransform.
    /// </summary>
    private void computeBlockSize() {
        Rect rect = (base.transform as RectTransform).rect;
        float width = Screen.width;
        float height = Screen.height;

        if (this.gameGrid.transform as RectTransform != null) {
            Rect gridRect = (this.gameGrid.transform as RectTransform).rect;

            if (this.layoutTall) {
                height = Mathf.Clamp01(this.gridHeightPct / 100f) * gridRect.height;
                width = Mathf.Clamp01(this.gridWidthPct / 100f) * gridRect.width;
            }
            else {
                height = Mathf.Clamp01(this.gridHeightPctWide / 100f) * gridRect.height;
                width = Mathf.Clamp01(this.gridWidthPctWide / 100f) * gridRect.width;
            }

            var clampedWidth = Mathf.Clamp01(this.gridWidthPct / 100f) * rect.width;

            this.cubeW = this.cubeH = clampedWidth / fitCubeStackCount;

            var limitedWidth = Mathf.Min(width, height) / fitCubeStackCount;

            if (this.cubeW > limitedWidth) {
                this.cubeW = this.cubeH = Mathf.Floor(limitedWidth);
            }

            this.cubeSize = new Vector2(this.cubeW, this.cubeH);

            // Spacing is fixed at 2.5, and the layout group and gameGrid receive the same size and
            // spacing.
            var cubeSpacingSize = 2.5f;

            this.cubeSpacing = new Vector2(cubeSpacingSize, cubeSpacingSize);

            this.gridLayout.cellSize = this.cubeSize;
            this.gridLayout.spacing = this.cubeSpacing;

            this.gameGrid.setGridSize(this.cubeSize, this.cubeSpacing);
        }
    }

    /// <summary>
    /// Hides help, shares the audio model with the grid and spawner, and shows stage -1 with a
    /// score of 0. It also loads the session's round time and resets the timer; Start sets the
    /// round time again once match rules are read.
    /// </summary>
    private void prepareView() {
        if (this.helpView != null) {
            this.helpView.gameObject.SetActive(false);
        }

        this.gameGrid.audioModel = this.audioModel;
        ShapeSpawnerView.instance.audioModel = this.audioModel;

        this.cubeTimerView.setStage(-1, false, Vector3.zero, 0f);
        this.cubeTimerView.setScore(0f);

        this.setRoundTime(this.game.roundTime);

        this.timerReset();
    }

    /// <summary>
    /// Used after the interstitial closes or fails. Clearing firstInput brings back the pregame
    /// music until the next pickup, and the grid is rebuilt with leftover shapes and highlights
    /// removed before beginGame runs.
    /// </summary>
    private void resetAndBegin() {
        this.firstInput = false;

        this.audioModel.StopMusic();

        this.setupGameGrid();
        ShapeSpawnerView.instance.clearShapes();
        this.gameGrid.clearDragCells();

        StartCoroutine(beginGame());
    }

    /// <summary>
    /// Flags, the placement count and timeouts are reset at once, before the optional delay. Score,
    /// timer and the first shape set at stage 0 come after the delay, and input and time start
    /// last, once shapes exist.
    /// </summary>
    private IEnumerator beginGame(float delay = 0f) {
        this.gameBegun = true;
        this.gameEnded = false;

        this.shapesPlaced = 0;

        this.timeoutRemain = this.timeoutMax;

        if (delay > 0f) {
            yield return new WaitForSeconds(delay);
        }

        this.audioModel.PlayMusicPregame();

        this.cubeTimerView.setStage(this.timeoutRemain, false, Vector3.zero, 0f);

        this.timerReset();

        this.game.resetScore();
        this.cubeTimerView.setScore(this.game.score);

        // The spawner gets the current cube size before spawning, so new shapes match the grid
        // cubes.
        ShapeSpawnerView.instance.setCellSize(this.cubeSize, this.cubeSpacing);
        ShapeSpawnerView.instance.spawnShapes(this, 0);

        this.inputStart();
        this.timerStart();
    }

    /// <summary>
    /// Only the first pickup of a round switches from pregame to game music.
    /// </summary>
    private void registerFirstInput() {
        if (!this.firstInput) {
            this.firstInput = true;
            this.audioModel.swapToGameMusic();
        }
    }

    /// <summary>
    /// Snaps the position with nudgeGridPos, the same way dropShape does, so the highlight marks
    /// where a drop would land.
    /// </summary>
    private void updateGridDragHighlight(GameShape shape) {
        Vector2 gridPos = this.gameGrid.getGridPos(shape);

        gridPos = this.gameGrid.nudgeGridPos(shape, gridPos);

        this.gameGrid.updateDragCells(shape, gridPos);
    }

    /* *** FUNCTIONS :: IDragGameDelegate ********************************** */

    public bool pickupShape(DraggableShape shape, bool forced = false) {
        // Returns false and takes no shape while input is paused.
        if (!this.isInputActive()) {
            return false;
        }

        this.registerFirstInput();

        this.heldShape = shape;

        shape.pickup(this.inPlayPanel);

        this.audioModel.Play(this.audioModel.shapePickup);

        // start highlighting the target panels
        this.updateGridDragHighlight(shape);

        return true;
    }

    public void dragShape(DraggableShape shape) {
        // While input is paused, a dragged shape is dropped back, but the highlight is still
        // updated.
        if (!this.isInputActive()) {
            shape.drop(true);
        }
        else {
            shape.drag();
        }

        this.updateGridDragHighlight(shape);
    }

    /// <summary>
    /// heldShape is cleared only when it is this shape. The snapped grid position decides the
    /// outcome. If the shape fits, the place animation runs and its callback commits the shape to
    /// gameGrid, scores it, checks fills, hands the slot back to the spawner and runs the solver.
    /// Otherwise the shape returns to the spawner.
    /// </summary>
    public void dropShape(DraggableShape shape, bool onlyToParent = false) {
        if (this.heldShape == shape) {
            this.heldShape = null;
        }

        this.gameGrid.clearDragCells();

        Vector2 shapePos = this.gameGrid.getGridPos(shape);

        shapePos = this.gameGrid.nudgeGridPos(shape, shapePos);

        if (this.gameGrid.canPlaceShape(shape, shapePos)) {
            this.shapesPlaced++;

            this.audioModel.Play(this.audioModel.shapePlaced);

            shape.place(this.gameGrid, shapePos, false, 0f, () => {
                float offset = this.gameGrid.placeShape(shape, shapePos, this.inPlayPanel);

                this.cubeTimerView.setScore(this.game.score, true, shape.transform.position);

                // Gets the offset returned by placeShape, and its result is used as the number of
                // fills.
                int fills = this.gameGrid.checkFills(offset);

                if (fills > 0) {
                    // For a combo, several fills at once show a bonus of fills-1 and play bonus
                    // sound fills-2; for example, 3 rows give bonus level 2 and sound index 1. A
                    // single fill shows the plain score.
                    if (fills > 1) {
                        this.cubeTimerView.setCubeScoreWithBonus(this.game.score, fills - 1, true);
                        this.audioModel.Play(this.audioModel.scoreBonuses, fills - 2);
                    }
                    else {
                        this.cubeTimerView.setScore(this.game.score, true, shape.transform.position);
                    }

                    // The streak bonus applies only from a streak of 2 upward, with display and
                    // sound index streak-2, so a streak of 3 uses index 1. A placement with no
                    // fill resets the streak.
                    if (this.game.streak > 1) {
                        this.game.scoreStreak();
                        this.cubeTimerView.setCubeScoreWithBonus(this.game.score, this.game.streak - 2);
                        this.audioModel.Play(this.audioModel.scoreStreaks, this.game.streak - 2);
                    }
                }
                else {
                    this.game.resetStreak();
                }

                ShapeSpawnerView.instance.placeShape(shape);

                // Runs after the spawner has taken the shape, so the solver checks the remaining
                // hand.
                this.updateBlocksMoved();

                shape.deactivate();
            });
        }
        else {
            // The shape's cells value is passed along with the drop sound.
            this.audioModel.Play(this.audioModel.shapeDropped, shape.cells);

            ShapeSpawnerView.instance.dropShape(shape);
            shape.drop(true);
        }
    }

    /// <summary>
    /// Always returns false, so taps do nothing.
    /// </summary>
    public bool tapShape(DraggableShape shape) {
        return false;
    }

    public void hideHelp(bool animated) {
        if (this.helpView == null) { return; }

        this.helpView.gameObject.SetActive(false);
    }

    /// <summary>
    /// Does nothing when there is no help view, or when input is paused and the call is not forced.
    /// A voluntary view costs a timeout, while the forced first-run view does not. Every view
    /// raises the seen counter, which getGameParameters reads to skip the instructions next time.
    /// </summary>
    public void viewHelp(bool forced = false) {
        if (this.helpView == null || (!this.isInputActive() && !forced)) {
            return;
        }

        if (!forced) {
            this.consumeTimeout();
        }

        this.inputPause(true);
        this.timerPause();

        LoadingScreenView.Hide();

        int seenCount = PlayerPrefs.GetInt("FTUE_seen_cubecube", 0);
        PlayerPrefs.SetInt("FTUE_seen_cubecube", seenCount + 1);

        this.showInstructions = false;

        this.helpView.showInstructions(this);
    }

    public void instructionsDone() {
        // After the first-run help the round begins; otherwise play simply resumes.
        if (!this.gameBegun) {
            StartCoroutine(this.beginGame());
            return;
        }

        this.inputStart();
        this.timerStart();
    }

    private void updateBlocksMoved() {
        this.updateSolver();
    }

    /// <summary>
    /// When the hand is empty, a new set is spawned at the session's stage and the check repeats
    /// through updateBlocksMoved, so the end check always runs on a non-empty hand. If the solver
    /// reports no move, play stops, any held shape goes back, and after gameEndDelay the round ends
    /// with reason code 1.
    /// </summary>
    private void updateSolver(bool skipAutoSolve = false) {
        if (ShapeSpawnerView.instance.shapes.Count < 1) {
            ShapeSpawnerView.instance.spawnShapes(this, this.game.stage);
            this.updateBlocksMoved();
            return;
        }

        if (this.solver.checkGameComplete()) {
            this.inputPause(true);
            this.timerPause();

            if (this.heldShape != null) {
                ShapeSpawnerView.instance.dropShape(this.heldShape);
                heldShape.drop(true);
                this.heldShape = null;
            }

            this.cubeTimerView.spawnOutOfMoves(null);
            this.audioModel.Play(this.audioModel.cantPlace);

            StartCoroutine(Anims.delay(this.gameEndDelay, () => {
                confirmEndGame(GameSession.REASON_NO_MOVES);
            }));
        }
    }

    /// <summary>
    /// Opening the end-game dialog also spends a timeout; cancelEndGame resumes input and timer.
    /// </summary>
    public void requestEndGame() {
        if (!this.isInputActive()) { return; }

        this.audioModel.Play(this.audioModel.buttonTapped);

        this.consumeTimeout();

        this.inputPause(true);
        this.conditionalTimerPause();

        this.endGameDialog.gameObject.SetActive(true);
        this.endGameDialog.show(true);
    }

    public void cancelEndGame() {
        this.inputStart();
        this.timerStart();

        this.audioModel.Play(this.audioModel.buttonTapped);

        this.endGameDialog.hide();
    }

    /// <summary>
    /// Inspector button that deletes the stored all-time and daily best keys.
    /// </summary>
    [Button(ButtonSizes.Large)]
    private void clearHighScores() {
        PlayerPrefs.DeleteKey("HIGHSCORE_cubecube");
        PlayerPrefs.DeleteKey("CUBECUBE_TopScoreTodayDay");
        PlayerPrefs.DeleteKey("CUBECUBE_TopScoreTodayYear");
        PlayerPrefs.DeleteKey("CUBECUBE_TopScoreToday");
    }

    /// <summary>
    /// Compares the rounded score with the stored bests. The daily best counts only when the stored
    /// day of year and year match today; otherwise it starts at 0. Example: a best saved on day 45
    /// is ignored on day 46, so any positive score becomes the new daily best, stamped with day 46.
    /// Day and year are written only when the daily best is beaten.
    /// </summary>
    private int recordHiScore() {
        this.topScore = PlayerPrefs.GetInt("HIGHSCORE_cubecube", 0);
        this.topScoreOld = this.topScore;

        int intScore = Mathf.RoundToInt(this.game.score);

        if (this.topScore < intScore) {
            this.topScore = intScore;
            PlayerPrefs.SetInt("HIGHSCORE_cubecube", intScore);
        }

        var dateTime = DateTime.Now;

        var topScoreTodayDay = PlayerPrefs.GetInt("CUBECUBE_TopScoreTodayDay", -1);
        var topScoreTodayYear = PlayerPrefs.GetInt("CUBECUBE_TopScoreTodayYear", -1);

        if (dateTime.DayOfYear != topScoreTodayDay || dateTime.Year != topScoreTodayYear) {
            // definitely do not have a score yet for today
            this.topScoreToday = 0;
        }
        else {
            // may or may not have a score for today
            this.topScoreToday = PlayerPrefs.GetInt("CUBECUBE_TopScoreToday");
        }

        this.topScoreTodayOld = this.topScoreToday;

        if (this.topScoreToday < intScore) {
            this.topScoreToday = intScore;

            PlayerPrefs.SetInt("CUBECUBE_TopScoreToday", this.topScoreToday);

            PlayerPrefs.SetInt("CUBECUBE_TopScoreTodayDay", dateTime.DayOfYear);
            PlayerPrefs.SetInt("CUBECUBE_TopScoreTodayYear", dateTime.Year);
        }

        return this.topScore;
    }

    public void confirmEndGame(int reasonCode = -1) {
        // The gameEnded guard makes this run once per round, since the timer and out-of-moves
        // paths each schedule a delayed call.
        if (this.gameEnded) { return; }

        this.gameEnded = true;

        this.inputPause(true);
        this.timerPause();

        if (this.endGameDialog.gameObject.activeInHierarchy) {
            this.endGameDialog.hide();
        }

        GameSession.EndGameReason reason;

        // Codes 0 to 3 map to Timeout, NoMoves, Manual and Complete. Any other code is Unknown and
        // plays the manual sound.
        switch (reasonCode) {
            case GameSession.REASON_TIMEOUT:
                this.audioModel.Play(this.audioModel.gameDoneTimeout);
                reason = GameSession.EndGameReason.Timeout;
                break;

            case GameSession.REASON_NO_MOVES:
                this.audioModel.Play(this.audioModel.gameDoneNoMoves);
                reason = GameSession.EndGameReason.NoMoves;
                break;

            case GameSession.REASON_MANUAL:
                this.audioModel.Play(this.audioModel.gameDoneManual);
                reason = GameSession.EndGameReason.Manual;
                break;

            case GameSession.REASON_COMPLETE:
                this.audioModel.Play(this.audioModel.gameDoneComplete);
                reason = GameSession.EndGameReason.Complete;
                break;

            default:
                this.audioModel.Play(this.audioModel.gameDoneManual);
                reason = GameSession.EndGameReason.Unknown;
                break;
        }

        this.audioModel.PauseMusic(true);

        this.recordHiScore();

        this.scoreSummaryView.gameObject.SetActive(true);

        this.scoreSummaryView.show(
            this,
            reason,
            Mathf.RoundToInt(this.game.score),
            this.topScore, this.topScoreOld,
            this.topScoreToday, this.topScoreTodayOld
        );

        // The entry fee comes from the last match info, as cash or points depending on IsCash. It
        // is multiplied by 100 and truncated for analytics, so 1.5 becomes "150". Missing values
        // leave it at 0.
        var isCash = false;
        var entryFee = 0f;

        if (TetherSkillzDelegateCommon.lastMatchInfo != null) {
            if (TetherSkillzDelegateCommon.lastMatchInfo.IsCash != null) {
                isCash = (bool)TetherSkillzDelegateCommon.lastMatchInfo.IsCash;
            }

            if (isCash) {
                if (TetherSkillzDelegateCommon.lastMatchInfo.EntryCash != null) {
                    entryFee = 100f * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryCash;
                }
            }
            else {
                if (TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints != null) {
                    entryFee = 100f * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints;
                }
            }
        }

        Analytics.track("game Done", "score", Mathf.RoundToInt(this.game.score), "isCash", isCash, "entryFee", ((int)entryFee).ToString());
    }

    /// <summary>
    /// Hands the session to GameSession.ActiveGame. During a match the score is reported once the
    /// black blocker is shown; otherwise the home scene loads.
    /// </summary>
    public void saveGame() {
        this.audioModel.StopMusic();

        GameSession.ActiveGame = this.game;

        if (MultiplayerModel.IsMatchInProgress()) {
            TransitionView.ShowBlocker(Colors.black(1f), () => {
                MultiplayerModel.ReportScore(Mathf.RoundToInt(this.game.score));
            });
        }
        else {
            TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black(1f));
        }
    }

    /// <summary>
    /// adHidden and adFailed both call resetAndBegin, so the next round begins whether or not the
    /// ad shows.
    /// </summary>
    public void startNewGame() {
        Ads.Instance.showInterstitial(this);
    }

    public void exitGame() {
        TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black(1f));
    }

    /// <summary>
    /// Match rules override session parameters, each read with -1 when absent and passed to
    /// addParams as read. timeoutMax and round time are then copied from the session, so without a
    /// match the session values apply. Instructions show only when the seen counter is 0 or less.
    /// </summary>
    private void getGameParameters() {
        if (MultiplayerModel.IsMatchInProgress()) {
            var matchRules = MultiplayerModel.GetMatchRules();
            
            if (matchRules != null) {
                float roundTime = Tools.getFloat("RoundTime", matchRules, -1f);
                float scorePlaceCube = Tools.getFloat("ScorePlaceCube", matchRules, -1f);
                float scoreClearRow = Tools.getFloat("ScoreClearRow", matchRules, -1f);
                float scoreClearRowCombo = Tools.getFloat("ScoreClearRowCombo", matchRules, -1f);
                float scoreClearRowStreak = Tools.getFloat("ScoreClearRowStreak", matchRules, -1f);
                float scoreGameDone = Tools.getFloat("ScoreGameDone", matchRules, -1f);
                float scoreStageClear = Tools.getFloat("ScoreStageClear", matchRules, -1f);
                int timeoutMax = Tools.getInt("TimeoutMax", matchRules, -1);

                this.game.addParams(
                    roundTime, scorePlaceCube, scoreClearRow, scoreClearRowCombo,
                    scoreClearRowStreak, scoreGameDone, scoreStageClear, timeoutMax
                );
            }
        }

        this.timeoutMax = this.game.timeoutMax;

        this.setRoundTime(this.game.roundTime);

        int seenCount = PlayerPrefs.GetInt("FTUE_seen_cubecube", 0);
        this.showInstructions = seenCount <= 0;
    }

    /// <summary>
    /// Music, input and timer stay paused while the ad is on screen.
    /// </summary>
    public void adShown() {
        this.audioModel.PauseMusic();

        this.inputPause(true);
        this.timerPause();
    }

    public void adHidden() {
        this.resetAndBegin();
    }

    public void adFailed() {
        this.resetAndBegin();
    }
}
