/*
 * Runs one timed round of the sliding cube game. It builds or reuses the shared session, sizes the
 * grid cells to the screen, deals the opening cubes, passes scoring from the grid to the session
 * and timer view, and ends the round on timeout, when the solver finds no moves, or on request.
 * Input and timer are paused and restarted together at every gate (help, pause dialog, end dialog,
 * ad, end of game), and the grid colour follows that state. Start relies on the session, solver
 * and timer delegate that Awake sets up. Playing again goes through the ad delegate callbacks,
 * which rebuild the grid and begin a new round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TwoSquareGameController : TimedGameController, IGameControllerDelegate, IInstructionViewDelegate, IAdDisplayDelegate, ISlidingGameDelegate, ITimerViewDelegate {
    /// <summary>
    /// Overwritten in Awake by each new controller, so it points at the most recently awakened one.
    /// </summary>
    public static TwoSquareGameController instance;
    /// <summary>
    /// Points at the static TwoSquareGameSession.ActiveGame, so the session object outlives this
    /// controller across scene loads.
    /// </summary>
    public TwoSquareGameSession game;

    public InstructionsView helpView;
    public ScoreSummaryView scoreSummaryView;
    public AlertDialog endGameDialog;
    public AlertDialog pauseGameDialog;

    private TwoSquareSolver solver;

    /// <summary>
    /// Chooses which pair of grid percentages feeds the cube size cap in computeBlockSize.
    /// </summary>
    public bool layoutTall = true;

    public SlidingGameGrid gameGrid;
    public int gridRows = 4;
    public int gridCols = 4;
    public float blockW = 10f;
    public float blockH = 10f;
    public GridLayoutGroup gridLayout;
    public GridLayoutGroup nextLayout;
    /// <summary>
    /// Also recomputed on every resolution change.
    /// </summary>
    public float cubeW = 100f; // default, are computed in start
    public float cubeH = 100f;
    public Vector2 cubeSize;
    public Vector2 cubeSpacing;

    public RectTransform scorePanel;
    public GameObject inPlayPanel;

    /// <summary>
    /// Seconds between the grid turning Done and the score summary appearing, for both timeout and
    /// no moves.
    /// </summary>
    public float gameEndDelay = 2.0f;
    public float gameStartDelayStep = 0.2f;

    public float gridWidthPct = 95.0f;
    public float gridHeightPct = 95.0f;
    public float gridWidthPctWide = 95.0f;
    public float gridHeightPctWide = 22.0f;

    /// <summary>
    /// Number of cubes that must fit across the width; computeBlockSize divides both the cell size
    /// and the spacing by it.
    /// </summary>
    public float fitCubeStackCount = 5.0f;

    /// <summary>
    /// Set at the top of beginGame, before any delay, so instructionsDone cannot start a second
    /// round while the first is still waiting.
    /// </summary>
    public bool gameBegun = false;
    /// <summary>
    /// Recomputed in getGameParameters from the stored help counter, so the inspector value is
    /// replaced before Start reads it.
    /// </summary>
    public bool showInstructions = true;

    // --------------------

    void Awake() {
        TwoSquareGameController.instance = this;
        // Only single touches are delivered, so a drag follows one finger.
        Input.multiTouchEnabled = false;

        // An existing static session is reused and one is created only when none exists;
        // setDefaultParams runs on it each time.
        if (TwoSquareGameSession.ActiveGame == null) {
            TwoSquareGameSession.ActiveGame = new TwoSquareGameSession();
        }
        game = TwoSquareGameSession.ActiveGame;
        game.setDefaultParams();

        // The solver is bound to the grid here so spawnNextShape can ask it whether any move is
        // left.
        solver = new TwoSquareSolver();
        solver.setupGrid(gameGrid);

        timerView.setDelegate(this);

        // Resets the timer view and sets the round time from the default parameters;
        // getGameParameters in Start may replace it.
        prepareView();
    }

    void Start() {
        // Order matters: match rules and the help flag load first, then the grid is built, and
        // only then is the cell size computed from the grid's rect.
        getGameParameters();
        setupGameGrid();
        computeBlockSize();

        DeviceMonitor.onResolutionChanged += new Action<Vector2>(resolutionChanged);
        DeviceMonitor.onOrientationChanged += new Action<DeviceOrientation>(orientationChanged);

        // First-time players see help first, and its instructionsDone callback starts the round;
        // others wait one second with input blocked before the opening cubes are dealt.
        if (showInstructions) {
            // forced is needed because input is not active yet, and viewHelp otherwise returns
            // early.
            viewHelp(true);
        }
        else {
            hideHelp(false);

            inputPause(true);
            StartCoroutine(beginGame(1f));
        }
    }

    private void setupGameGrid() {
        gameGrid.setupGrid(this, gridCols, gridRows);
        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Paused);
    }

    // Update is called once per frame
    void Update() {
        if (timeFlowing) {
            updateTimer();
        }

        // debug check
        if (Input.GetKeyDown(KeyCode.Space)) {
            Debug.Break();
        }
    }

    void OnDisable() {
        // The device events are static, so without unsubscribing they would keep calling this
        // controller after it is disabled.
        DeviceMonitor.onResolutionChanged -= resolutionChanged;
        DeviceMonitor.onOrientationChanged -= orientationChanged;
    }

    /// <summary>
    /// A resolution change recomputes cube size and spacing; orientation changes do nothing here.
    /// </summary>
    void resolutionChanged(Vector2 resolution) {
        computeBlockSize();
    }

    void orientationChanged(DeviceOrientation orientation) {
    }

    protected override void timeout() {
        // Freezes play and shows the finished grid, then after gameEndDelay seconds ends with
        // reason code 0, which confirmEndGame maps to Timeout.
        inputPause(true);
        timerPause();

        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Done);

        StartCoroutine(Anims.delay(gameEndDelay, delegate () {
            confirmEndGame(GameSession.REASON_TIMEOUT);
        }));

    }

    protected override void appPaused() {
        // Backgrounding while help or the score summary is up leaves them as they are, with no
        // pause dialog on top.
        if ((helpView != null && helpView.gameObject.activeInHierarchy) ||
            (scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy)) {
            return;
        }

        base.appPaused();

        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show(false);
    }

    protected override void appResumed() {
        if ((helpView != null && helpView.gameObject.activeInHierarchy) ||
            (scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy)) {
            return;
        }

        // The inherited resume flags are cleared before the base handler runs; resuming play is
        // left to requestUnpauseGame from the pause dialog.
        timeResumeOnForeground = false;
        inputResumeOnForeground = false;

        base.appResumed();
    }

    public void requestPauseGame() {
        // Ignored while input is already paused, such as during help, dialogs, the opening deal or
        // the end of a round.
        if (!isInputActive()) {
            return;
        }

        inputPause(true);
        timerPause();

        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show(true);

        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Paused);
    }

    public void requestUnpauseGame() {
        inputStart();
        timerStart();

        pauseGameDialog.hide(true);

        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Ready);
    }

    /// <summary>
    /// Cell size is the panel width times gridWidthPct divided by fitCubeStackCount. It is capped
    /// by the smaller of the scaled grid width and height divided by the same count, and spacing
    /// splits the leftover panel width into fitCubeStackCount + 2 gaps. Example: panel width 1000,
    /// grid rect 1000 by 1200, tall layout at 95%: pctSize 950, cube 190, cap min(950, 1140) / 5 =
    /// 190 so no change, spacing floor(50 / 7) = 7.
    /// </summary>
    void computeBlockSize() {
        Rect panelRect = GetComponent<RectTransform>().rect;
        float screenW = Screen.width;
        float screenH = Screen.height;
        Rect gridRect = gameGrid.GetComponent<RectTransform>().rect;

        // Scale on whichever axis is smaller
        if (layoutTall) {
            // Clamp01 keeps each percentage within 0..100, so values above 100 act as 100.
            screenH = Mathf.Clamp01(gridHeightPct / 100f) * gridRect.height;
            screenW = Mathf.Clamp01(gridWidthPct / 100f) * gridRect.width;
        } else {
            screenH = Mathf.Clamp01(gridHeightPctWide / 100f) * gridRect.height;
            screenW = Mathf.Clamp01(gridWidthPctWide / 100f) * gridRect.width;
        }

        // This uses gridWidthPct against the panel in either layout; the wide percentages only
        // affect the cap below.
        float pctSize = Mathf.Clamp01(gridWidthPct / 100f) * panelRect.width;
        cubeW = cubeH = pctSize / fitCubeStackCount;

        float szFactor = Mathf.Min(screenW, screenH) / fitCubeStackCount;
        if (cubeW > szFactor) {
            // The size is floored to whole units only when capped, so an uncapped size may be
            // fractional.
            cubeW = cubeH = Mathf.Floor(szFactor);
        }

        cubeSize = new Vector2(cubeW, cubeH);

        float spacing = Mathf.Floor((panelRect.width - pctSize) / (fitCubeStackCount + 2));
        cubeSpacing = new Vector2(spacing, spacing);

        // The board layout, the next-shape layout and the grid all share one cell size and
        // spacing.
        gridLayout.cellSize = cubeSize;
        gridLayout.spacing = cubeSpacing;

        nextLayout.cellSize = cubeSize;
        nextLayout.spacing = cubeSpacing;

        gameGrid.setGridSize(cubeSize, cubeSpacing);
    }

    private void prepareView() {
        if (helpView != null) {
            helpView.gameObject.SetActive(false);
        }

        timerView.setStage(0, false, Vector3.zero);
        timerView.setScore(0f, false);

        setRoundTime(game.roundTime);
        timerReset();
    }

    /// <summary>
    /// Runs after an interstitial closes or fails: it rebuilds the grid, empties the spawner and
    /// starts a new round with no delay.
    /// </summary>
    void resetAndBegin() {
        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Paused);
        setupGameGrid();

        SlidingShapeSpawnerView.instance.clearShapes();
        StartCoroutine(beginGame(0));
    }

    // delay to let loading screen fade first
    IEnumerator beginGame(float delay) {
        gameBegun = true;

        if (delay > 0f) {
            yield return new WaitForSeconds(delay);
        }

        // The timer starts before the opening cubes are dealt, so with four shapes and
        // gameStartDelayStep 0.2, about 0.8 seconds of round time pass before input opens.
        timerView.setStage(0, false, Vector3.zero);

        timerReset();

        game.resetScore();
        timerView.setScore(game.score, false);
        timerStart();

        SlidingShapeSpawnerView spawner = SlidingShapeSpawnerView.instance;
        spawner.setCellSize(cubeSize, cubeSpacing);

        // Four opening cubes, each generated with 20 passed to the spawner as the value cap.
        int numShapes = 4;
        int startingMax = 20;

        for (int ii = 0; ii < numShapes; ii++) {
            // Each pass generates a shape without the true flag, takes it from the spawner, moves
            // it onto the play panel at unit scale and adds it to the grid, waiting
            // gameStartDelayStep between cubes.
            spawner.spawnNextShape(startingMax, false);

            SlidingShape shape = spawner.getNextShape(true);
            shape.transform.SetParent(inPlayPanel.transform, true);
            shape.transform.localScale = Vector3.one;
            gameGrid.addShape(shape, true);
            gameGrid.updateIndicators();

            yield return new WaitForSeconds(gameStartDelayStep);
        }

        // One more shape is queued with the true flag, so a cube is already waiting when the first
        // drop calls spawnNextShape.
        spawner.spawnNextShape(startingMax, true);
        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Ready);

        inputStart();
    }

    // ISlidingGameDelegate
    public Transform getAnimationPanel() {
        // sets merge layer
        return inPlayPanel.transform;
    }

    // ISlidingGameDelegate
    public bool beginDrag(SlidingGameGrid grid) {
        // Refuses the drag while input is paused; otherwise the grid's own beginDrag runs.
        if (!isInputActive()) {
            return false;
        }

        grid.beginDrag();
        return true;
    }

    // ISlidingGameDelegate
    public void dragGrid(SlidingGameGrid grid) {
        if (!isInputActive()) {
            return;
        }

        grid.drag();
    }

    // ISlidingGameDelegate
    public void dropGrid(SlidingGameGrid grid) {
        if (!isInputActive()) {
            grid.releaseGrid(true);
            return;
        }

        // dropGrid() returns TRUE if we can spawn a new block
        if (gameGrid.dropGrid()) {
            spawnNextShape();
        }
    }

    // IGameControllerDelegate
    public void scoreSpawn(int value, Vector3 pos) {
        // Each scoring hook adds to the session score and shows the new total animated from the
        // cube's position.
        game.scoreSpawn(value);
        timerView.setScore(game.score, true, pos);
    }

    // IGameControllerDelegate
    public void scoreMerge(int value, Vector3 pos) {
        game.scoreMerge(value);
        timerView.setScore(game.score, true, pos);
    }

    // IGameControllerDelegate
    public void scoreHighValue(int value, Vector3 pos) {
        game.scoreHighVal(value);
        timerView.setScore(game.score, true, pos);
    }

    public void warnTime(int mins, int secs) {
        // Bounce style 0 while whole minutes remain, style 1 in the last minute.
        if (mins > 0) {
            gameGrid.bounceGrid(0);
        }
        else {
            gameGrid.bounceGrid(1);
        }
    }

    public void hideHelp(bool animated) {
        if (helpView == null) {
            return;
        }

        helpView.gameObject.SetActive(false);
    }

    public void viewHelp(bool forced = false) {
        // Unforced calls work only while input is active, so help cannot open over a dialog or the
        // end of a round.
        if (helpView == null || (!isInputActive() && !forced)) {
            return;
        }

        inputPause(true);
        timerPause();

        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Paused);

        LoadingScreenView.Hide(true);

        // Counts every help view in PlayerPrefs; any value above zero makes getGameParameters skip
        // automatic help on later loads.
        int hlpSeen = PlayerPrefs.GetInt("FTUE_seen_countingcube");
        PlayerPrefs.SetInt("FTUE_seen_countingcube", hlpSeen + 1);
        showInstructions = false;

        helpView.showInstructions(this);
    }

    public void instructionsDone() {
        // Before the first round, help leads straight into beginGame; mid-round it only resumes
        // grid, input and timer.
        if (!gameBegun) {
            StartCoroutine(beginGame(0));
        }
        else {
            gameGrid.setGridColor(SlidingGameGrid.GridColorState.Ready);

            inputStart();
            timerStart();
        }
    }

    /// <summary>
    /// Takes the queued shape, or generates one capped by the grid's maxValue when none is waiting,
    /// places it and queues the next, then asks the solver whether the board is finished.
    /// </summary>
    void spawnNextShape() {
        SlidingShapeSpawnerView spawner = SlidingShapeSpawnerView.instance;
        SlidingShape shape = spawner.getNextShape(true);

        if (shape == null) {
            spawner.spawnNextShape(gameGrid.maxValue, true);
            shape = spawner.getNextShape(true);
        }

        // If both attempts yield no shape, only a log line is written; the end-of-game check below
        // still runs.
        if (shape == null) {
            Debug.Log("ERROR: Failed to spawn a new shape");
        }
        else {
            shape.transform.SetParent(inPlayPanel.transform, true);
            shape.transform.localScale = Vector3.one;
            gameGrid.addShape(shape, true);
            gameGrid.updateIndicators();

            spawner.spawnNextShape(gameGrid.maxValue, true);
        }

        // check for end of game
        if (solver.checkGameComplete()) {
            inputPause(true);
            timerPause();

            gameGrid.setGridColor(SlidingGameGrid.GridColorState.Done);
            timerView.spawnInfoEffect("No Moves Left", 1);

            StartCoroutine(Anims.delay(gameEndDelay, delegate () {
                confirmEndGame(GameSession.REASON_NO_MOVES);
            }));
        }
    }

    public void requestEndGame() {
        if (!isInputActive()) {
            return;
        }

        // Freezes play and shows the end dialog; cancelEndGame restores input, timer and the Ready
        // colour.
        inputPause(true);
        timerPause();

        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Paused);

        endGameDialog.gameObject.SetActive(true);
        endGameDialog.show(true);
    }

    public void cancelEndGame() {
        inputStart();
        timerStart();

        endGameDialog.hide(true);

        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Ready);
    }

    /// <summary>
    /// Rounds the score to an int and keeps the larger of it and the stored best. Example: a stored
    /// 120 and a score of 131.6 store and return 132; a score of 95 leaves and returns 120.
    /// </summary>
    int recordHiScore() {
        int hiScore = PlayerPrefs.GetInt("HIGHSCORE_countingcube", 0);
        int finalScore = Mathf.RoundToInt(game.score);

        if (hiScore < finalScore) {
            hiScore = finalScore;
            PlayerPrefs.SetInt("HIGHSCORE_countingcube", finalScore);
        }

        return hiScore;
    }

    /// <summary>
    /// The default -1 and any code outside 0..2 report Unknown.
    /// </summary>
    public void confirmEndGame(int reasonCode = -1) {
        inputPause(true);
        timerPause();

        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Done);

        // Closes the confirm dialog if it is still open when the round ends.
        if (endGameDialog.gameObject.activeSelf) {
            endGameDialog.hide(true);
        }

        GameSession.EndGameReason reason;
        switch (reasonCode) {
            case GameSession.REASON_TIMEOUT:
                reason = GameSession.EndGameReason.Timeout;
                break;
            case GameSession.REASON_NO_MOVES:
                reason = GameSession.EndGameReason.NoMoves;
                break;
            case GameSession.REASON_MANUAL:
                reason = GameSession.EndGameReason.Manual;
                break;
            default:
                reason = GameSession.EndGameReason.Unknown;
                break;
        }

        scoreSummaryView.gameObject.SetActive(true);
        // recordHiScore runs here as an argument, so the new best is saved before the summary
        // appears; the other numeric slots are passed as 0.
        scoreSummaryView.show(this, reason,
            Mathf.RoundToInt(game.score),
            0, 0, recordHiScore(), 0);

        // Sent once per round end, with multiplayer as 1 or 0 and the rounded score.
        Analytics.track("game Done", "multiplayer", (game.multiplayer) ? 1 : 0, "score", Mathf.RoundToInt(game.score));
    }

    public void saveGame() {
        // Stores this session as the shared GameSession; during a match the score is reported
        // inside the blocker's callback, otherwise the home scene loads.
        GameSession.ActiveGame = game;

        if (MultiplayerModel.IsMatchInProgress()) {
            TransitionView.ShowBlocker(Colors.white(), () => {
                MultiplayerModel.ReportScore(Mathf.RoundToInt(game.score));
            });
        } else {
            TransitionView.LoadScene(true, AppModel.HomeScene, Colors.white());
        }
    }

    public void startNewGame() {
        // Playing again goes through the ad: adShown pauses, and adHidden or adFailed rebuild the
        // board and start a new round.
        Ads.Instance.showInterstitial(this);
    }

    public void exitGame() {
        TransitionView.LoadScene(true, AppModel.HomeScene, Colors.white());
    }

    // -------------------------------------------

    void getGameParameters() {
        // Match rules override the session parameters, and -1 is passed for any missing key.
        if (MultiplayerModel.IsMatchInProgress()) {
            Dictionary<string, string> rules = MultiplayerModel.GetMatchRules();
            if (rules != null) {
                float roundTime = Tools.getFloat("RoundTime", rules, -1f);
                float boxSpawn = Tools.getFloat("ScoreSpawnValue", rules, -1f);
                float boxMerge = Tools.getFloat("ScoreMergeValue", rules, -1f);
                float boxHigh = Tools.getFloat("ScoreHighValue", rules, -1f);

                game.addParams(roundTime, boxSpawn, boxMerge, boxHigh);
            }
        }

        // Applied again here so a round time from the match rules replaces the default set in
        // prepareView.
        setRoundTime(game.roundTime);

        int hlpSeen = PlayerPrefs.GetInt("FTUE_seen_countingcube");
        // Help shows automatically only when the counter is 0 or unset, since GetInt returns 0 for
        // a missing key.
        showInstructions = (hlpSeen <= 0);
    }

    // -------------------------------------------

    public void adShown() {
        inputPause(true);
        timerPause();
    }

    public void adHidden() {
        resetAndBegin();
    }

    public void adFailed() {
        resetAndBegin();
    }
}
