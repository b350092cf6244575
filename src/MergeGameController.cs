/*
 * Runs one round of a tile-clearing puzzle in a Unity scene. It builds the board from a layout
 * catalog and a random goal, then starts input and the round timer after a pregame delay. Each tap
 * or swap goes to the fill solver, which marks clears; animateClears plays them out with refills.
 * The grid and solver call back into the scoring methods, which update the shared MatchGameSession
 * and the timer view. After each move, checkGameComplete ends the round on goal completion or on
 * running out of moves, or clears and refills a locked board. Timeout takes its own path, and
 * every ending funnels into confirmEndGame, which guards itself so a round ends once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Sirenix.OdinInspector;
using TMPro;

/// <summary>
/// Awake stores the live controller in the static instance field, and the grid, goal and solver
/// receive this object as their delegate.
/// </summary>
public class MergeGameController : TimedGameController, IGameControllerDelegate, IInstructionViewDelegate, IMatchGameDelegate, IMatchScoringDelegate {
    /// <summary>
    /// Phases of a round. isMatchInputActive is true only in Ready. AnimatingPostGame keeps
    /// shouldBoardUpdate true after checkGameComplete has paused the timer.
    /// </summary>
    public enum State {
        PreGame,
        Ready,
        SwappingTiles,
        AnimatingClears,
        AnimatingPostGame,
        GameDone,
    }

    /// <summary>
    /// Overwritten by each controller's Awake, so it points at the most recently woken one.
    /// </summary>
    public static MergeGameController instance;

    /// <summary>
    /// Awake reuses MatchGameSession.ActiveGame when one exists and creates it otherwise, then
    /// calls setDefaultParams on it. getGameParameters may add multiplayer rules afterwards.
    /// </summary>
    public MatchGameSession game;

    [FoldoutGroup("Refs")]
    public InstructionsView helpView;

    [FoldoutGroup("Refs")]
    public MatchScoreSummaryView scoreSummaryView;

    [FoldoutGroup("Refs")]
    public PauseAlertDialog endGameDialog;

    [FoldoutGroup("Refs")]
    public PauseAlertDialog pauseGameDialog;

    /// <summary>
    /// Built in Awake and bound to gameGrid before Start builds any layout. It marks and triggers
    /// clears, detects locked boards and supplies hint cells.
    /// </summary>
    private MatchGameFillSolver solver;

    [FoldoutGroup("Refs")]
    public MatchAudioModel audioModel;

    [FoldoutGroup("Refs")]
    public AudioPanel audioPanel;

    [FoldoutGroup("Refs")]
    public MatchGameGrid gameGrid;

    [FoldoutGroup("Refs")]
    public MatchGoalView goalView;

    [FoldoutGroup("Refs")]
    public MatchTimerView matchTimerView;

    [FoldoutGroup("Refs")]
    public MatchPregameGoalView pregameView;


    /// <summary>
    /// nextBoard and prevBoard set this to null before rebuilding the board.
    /// </summary>
    [FoldoutGroup("Settings")]
    public MatchGameBoardLayout debugLayout;

    /// <summary>
    /// Layout index passed to activeCatalog.getLayout. nextBoard and prevBoard turn a negative
    /// value into the index of the current layout before stepping it.
    /// </summary>
    [FoldoutGroup("Settings")]
    public int useBoardLayout = -1;

    /// <summary>
    /// setupCatalog uses this catalog only when neither multi-entry nor easy mode is set.
    /// </summary>
    [FoldoutGroup("Settings")]
    public MatchGameBoardLayoutCatalog boardCatalog;

    [FoldoutGroup("Settings")]
    public MatchGameBoardLayoutCatalog easyCatalog;

    /// <summary>
    /// Chosen whenever isMultiEntryMode is true, even if isEasyMode is also set.
    /// </summary>
    [FoldoutGroup("Settings")]
    public MatchGameBoardLayoutCatalog tourneyCatalog;

    /// <summary>
    /// Set by setupCatalog in Start. setupGrid, nextBoard and prevBoard all read it, so they must
    /// not run before Start.
    /// </summary>
    private MatchGameBoardLayoutCatalog activeCatalog;

    private int boardCatalogVersion;

    /// <summary>
    /// getGameParameters overwrites this from the session in Start, so the inspector value is
    /// replaced before the catalog is chosen.
    /// </summary>
    [FoldoutGroup("Settings")]
    public bool isMultiEntryMode;

    [FoldoutGroup("Settings")]
    public bool isEasyMode;

    /// <summary>
    /// When true, scoreExtraMoves adds the unused-move bonus during the completion animation. When
    /// false, confirmEndGame adds it on a Complete ending instead, so the bonus is scored once
    /// either way.
    /// </summary>
    [FoldoutGroup("Settings")]
    public bool showMoveBonusEarly;

    /// <summary>
    /// Replaced with a new instance each time setupGrid builds a layout.
    /// </summary>
    [HideInInspector]
    public MatchGoalInstance currentGoal;

    [FoldoutGroup("Refs")]
    public Transform animationPanel;

    [FoldoutGroup("Refs")]
    public TMP_Text inputStyleLabel;

    /// <summary>
    /// Wait after a timeout before confirming and wait after running out of moves. On goal
    /// completion it is also the target length of the whole post-game animation.
    /// </summary>
    [FoldoutGroup("Animation")]
    public float gameEndDelay = 2f;

    /// <summary>
    /// Floor on the wait left after the completion animation. With gameEndDelay 2: if powerups took
    /// 1.5 s, the wait is max(0.25, 0.5) = 0.5 s; if they took 3 s, the wait is 0.25 s.
    /// </summary>
    [FoldoutGroup("Animation")]
    public float gameEndDelayMin = 0.25f;


    /// <summary>
    /// Set by beginGame and never cleared here. instructionsDone uses it to choose between starting
    /// a round and resuming one.
    /// </summary>
    [FoldoutGroup("Status")]
    [ReadOnly]
    public bool gameBegun;

    [FoldoutGroup("Status")]
    [ReadOnly]
    public bool gameEnded;

    [FoldoutGroup("Status")]
    [ReadOnly]
    public bool timeEnded;

    /// <summary>
    /// Set when all goals complete so a pending timeoutConfirm does not also end the round as
    /// Timeout. Reset by beginGame.
    /// </summary>
    [FoldoutGroup("Status")]
    [ReadOnly]
    public bool blockTimeout;

    /// <summary>
    /// One-shot flag set by nextBoard and prevBoard so the next beginGame skips the pregame view.
    /// beginGame clears it again.
    /// </summary>
    private bool suppressPregame = false;

    private State state;

    /// <summary>
    /// False until the first select, tap or swap of a round. registerFirstInput flips it and
    /// switches the music, and Update keeps rewriting timeBuffer while it is false.
    /// </summary>
    private bool firstInput;

    /// <summary>
    /// Filled by recordHiScore and passed to the score summary.
    /// </summary>
    private int topScore;

    private int topScoreToday;

    #region Setup

    /// <summary>
    /// The session must exist before prepareView, which reads game.roundTime. The solver is bound
    /// to the grid here so Start can build the layout against it.
    /// </summary>
    private void Awake() {
        TransitionView.PrepareForGame();

        instance = this;

        // With multi-touch off, Unity reports only one touch, so a second finger cannot drive
        // input at the same time.
        Input.multiTouchEnabled = false;

        if (MatchGameSession.ActiveGame == null) {
            MatchGameSession.ActiveGame = new MatchGameSession();
        }

        game = MatchGameSession.ActiveGame;
        game.setDefaultParams();

        AudioModel.loadSettings();

        audioPanel.init(null);
        solver = new MatchGameFillSolver();
        solver.setupGrid(this, gameGrid);

        prepareView();
    }

    /// <summary>
    /// Only sets the global solver style and spawner shape count.
    /// </summary>
    private void setupSolver() {
        setSolverStyle();
    }

    /// <summary>
    /// Precedence is tourney, then easy, then the standard catalog.
    /// </summary>
    private void setupCatalog() {
        if (isMultiEntryMode) {
            activeCatalog = tourneyCatalog;
        } else if (isEasyMode) {
            activeCatalog = easyCatalog;
        } else {
            activeCatalog = boardCatalog;
        }
    }

    /// <summary>
    /// Reseeds the tile spawner, fetches the layout for the current version and index, and picks a
    /// goal for the active modes. The grid gets this controller as both delegates. A new goal
    /// instance is then bound to the same goal model and grid, so any earlier goal state is
    /// dropped.
    /// </summary>
    private void setupGrid() {
        MatchTileSpawner.instance.resetRandomSeeds();
        MatchGameBoardLayout layout = null;

        layout = activeCatalog.getLayout(boardCatalogVersion, useBoardLayout);
        MatchGoalModel goal = layout.randomGoal(isMultiEntryMode, isEasyMode);
        gameGrid.setupGrid(this, this, layout, goal);

        currentGoal = new MatchGoalInstance();
        currentGoal.setModel(this, goal, gameGrid);
        currentGoal.audioModel = audioModel;
    }

    /// <summary>
    /// Order matters here. getGameParameters sets the mode flags that setupCatalog reads, and
    /// setupGrid needs the chosen catalog. Input stays paused until beginGame reaches Ready about
    /// one second later.
    /// </summary>
    private void Start() {
        setState(State.PreGame);

        getGameParameters();
        setupSolver();
        setupCatalog();
        setupGrid();
        matchTimerView.warmup();
        hideHelp(false);

        inputPause(true);
        StartCoroutine(beginGame(1f));
    }

    /// <summary>
    /// Runs its body once per round: the first interaction swaps the pregame music for the main
    /// track.
    /// </summary>
    private void registerFirstInput() {
        if (!firstInput) {
            firstInput = true;
            audioModel.swapMusic(audioModel.music);
        }
    }

    /// <summary>
    /// Until the first input, timeBuffer is reset every frame to two frame durations (at 60 fps, 2
    /// × 0.0167 ≈ 0.033 s). After the first input, this controller stops writing it.
    /// </summary>
    private void Update() {
        if (!firstInput) {
            timeBuffer = Time.deltaTime * 2f;
        }

        if (timeFlowing) {
            updateTimer();
        }
    }

    private void setState(State newState) {
        state = newState;
    }

    #endregion

    #region Game State

    /// <summary>
    /// Flags the round as timed out and freezes input and timer. timeEnded keeps shouldBoardUpdate
    /// true so in-flight clears can finish, and it stops checkGameComplete from handing control
    /// back to the player. The end-game dialog is hidden in case it was open.
    /// </summary>
    protected override void timeout() {
        timeEnded = true;
        inputPause(true);
        timerPause();
        
        MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.OutOfTime);

        matchTimerView.spawnTimesUp();
        audioModel.Play(audioModel.timesUp, 0f);
        AudioModel.TriggerImpact(AudioModel.Impact.Medium);

        endGameDialog.hide(true);
        StartCoroutine(timeoutConfirm());
    } 

    /// <summary>
    /// Waits gameEndDelay, then polls every frame until the grid is stable, unless the round has
    /// already ended or goal completion set blockTimeout. In that case the completion path does the
    /// confirming instead.
    /// </summary>
    private IEnumerator timeoutConfirm() {
        yield return new WaitForSeconds(gameEndDelay);
        while (!blockTimeout && !gameEnded && !gameGrid.isGridStable()) {
            yield return null;
        }

        if (!blockTimeout) {
            confirmEndGame((int)GameSession.EndGameReason.Timeout);
        }
    }
    
    /// <summary>
    /// With help or the score summary open, the app pause is ignored so the pause dialog never
    /// stacks over them.
    /// </summary>
    override protected void appPaused() {
        // if helpview is up do nothing
        if ((helpView != null && helpView.gameObject.activeInHierarchy)
            || (scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy)) {
            return;
        }

        base.appPaused();

        audioModel.PauseMusic();
        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show(false);
    }

    /// <summary>
    /// Both foreground flags are cleared before base.appResumed runs. Input and timer are then
    /// restarted by requestUnpauseGame from the pause dialog that appPaused opened.
    /// </summary>
    override protected void appResumed() {
        // if helpview is up do nothing
        if ((helpView != null && helpView.gameObject.activeInHierarchy)
            || (scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy)) {
            return;
        }

        timeResumeOnForeground = false;
        inputResumeOnForeground = false;

        base.appResumed();
    }

    /// <summary>
    /// Ignored unless input is active, so it cannot open over another dialog or during clear
    /// animations.
    /// </summary>
    public void requestPauseGame() {
        if (!isInputActive())
            return;

        audioModel.Play(audioModel.buttonTapped);
        audioModel.PauseMusic();

        inputPause(true);
        conditionalTimerPause();

        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show();
    }

    // resume from pause dialog
public void requestUnpauseGame() {
        inputStart();
        timerStart();

        audioModel.Play(audioModel.buttonTapped);
        audioModel.ResumeMusic();

        if (endGameDialog.gameObject.activeInHierarchy) {
            endGameDialog.hide(false);
        }

        pauseGameDialog.hide(true);
    }

    #endregion

    #region Game Setup
    /// <summary>
    /// Hides every overlay, zeroes the timer view's stage and score, and loads the round time from
    /// the session before the first beginGame.
    /// </summary>
    private void prepareView() {
        if (helpView != null) {
            helpView.gameObject.Deactivate();
        }
        pauseGameDialog.gameObject.Deactivate();
        endGameDialog.gameObject.Deactivate();
        scoreSummaryView.gameObject.Deactivate();

        gameGrid.audioModel = audioModel;
        matchTimerView.setStage(-1, false, Vector3.zero);
        matchTimerView.setScore(0, false);

        setRoundTime(game.roundTime);
        timerReset();

        MatchGameFlavorView.Restart();
    }

    /// <summary>
    /// Shared by startNewGame and rebuildBoardLayout. It clears the board and goal progress, then
    /// starts the round with no delay.
    /// </summary>
    private void resetAndBegin() {
        setState(State.PreGame);

        audioModel.StopMusic();
        gameGrid.clearBoard(false);
        currentGoal.reset();

        MatchGameFlavorView.Restart();

        StartCoroutine(beginGame(0));
    }

    /// <summary>
    /// Resets the per-round flags, fills the board and wires the goal to the final tiles. It then
    /// resets timer and score and shows the pregame view unless suppressed. With delay 0 there is
    /// no yield, so StartCoroutine runs the whole body at once. Input, timer and the Ready state
    /// only begin at the end.
    /// </summary>
    private IEnumerator beginGame(float delay) {
        gameBegun = true;
        gameEnded = false;
        blockTimeout = false;
        timeEnded = false;
        firstInput = false;

        gameGrid.fillRandom();
        // Refills until the solver reports the board is not locked, so a round never starts
        // without a playable move. The loop has no retry limit.
        while (solver.checkBoardLocked()) {
            UnityEngine.Debug.LogFormat("BOARD LOCKED on start");
            gameGrid.clearBoard(false);
            gameGrid.fillRandom();
        }

        // Must follow the final fill, because the goal's tile counts come from the grid's current
        // objective data.
        currentGoal.setupTileCounts(gameGrid.objectiveModelCounts, gameGrid.overlayTiles, gameGrid.objectiveModels, gameGrid.spawnModel);
        goalView.show(currentGoal);
        goalView.updateGoalSprites();

        audioModel.PlayMusic(audioModel.pregameMusic);

        matchTimerView.setStage(0, false, Vector3.zero);

        timerReset();
        game.resetScore();
        game.setGoal(currentGoal.model);

        matchTimerView.setScore(game.score, false);

        if (suppressPregame) {
            suppressPregame = false;
        } else {
            pregameView.gameObject.Activate();
            pregameView.beginAnimation();
        }

        if (delay > 0) {
            yield return new WaitForSeconds(delay);
        }

        inputStart();
        timerStart();
        setState(State.Ready);
    }
    #endregion

    #region Scoring

    /// <summary>
    /// Sends the score for a finished subgoal to the timer view. The bonus animates from the goal's
    /// slot when goalView knows it, otherwise from the world position. delayIndex is 1 for a
    /// length-1 subgoal and the subgoal index otherwise: which 3 with len 1 gives 1, and with len 4
    /// gives 3.
    /// </summary>
    public void scoreSubgoalComplete(int which, int len, Vector3 pos) {
        MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.GoalCompleted, pos);

        audioModel.Play(audioModel.goalComplete);
        AudioModel.TriggerImpact(AudioModel.Impact.Light);

        int delayIndex = len == 1 ? 1 : which;
        game.scoreSubgoalComplete(len);

        Vector3 goalPos;
        if (goalView.getGoalPosition(which, out goalPos)) {
            matchTimerView.setMatchScoreWithBonus(game.score, MatchTimerView.BonusType.SubgoalComplete, delayIndex, goalPos);
        } else {
            matchTimerView.setMatchScoreWithBonus(game.score, MatchTimerView.BonusType.SubgoalComplete, delayIndex, pos);
        }
    }

    /// <summary>
    /// Same score and bonus path as scoreSubgoalComplete. Only when len is above zero does a tile
    /// fly to the goal and the advance cues play; len 0 only updates the score.
    /// </summary>
    public void scoreObjective(int which, int len, Vector3 pos, MatchGoalModel.ScoreType scoreType, MatchShapeModel tileModel = null) {
        int delayIndex = len == 1 ? 1 : which;
        game.scoreObjective(len, scoreType);

        Vector3 goalPos;
        if (goalView.getGoalPosition(which, out goalPos)) {
            matchTimerView.setMatchScoreWithBonus(game.score, MatchTimerView.BonusType.SubgoalComplete, delayIndex, goalPos);
        } else {
            matchTimerView.setMatchScoreWithBonus(game.score, MatchTimerView.BonusType.SubgoalComplete, delayIndex, pos);
        }

        if (len > 0) {
            // Spawn tile
            goalView.animateTileToGoal(which, tileModel, pos);
    
            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.GoalAdvanced, pos);
            audioModel.Play(audioModel.goalAdvance);
            AudioModel.TriggerImpact(AudioModel.Impact.Light);
        }
    }

    /// <summary>
    /// Tells the flavor view and the goal about the powerup, then scores it. Single rockets, the
    /// bomb and the spinner set showDelta false, so their points appear without a delta. The
    /// combined powerups keep it true. The single bomb plays no sound here.
    /// </summary>
    public void scorePowerup(MatchShapeModel.PowerupType powerupType, Vector3 pos) {
        MatchGameFlavorView.powerupTriggered(powerupType, pos);
        currentGoal.trackPowerup(powerupType, pos);
        game.scorePowerup(powerupType);

        bool showDelta = true;
        switch (powerupType) {
            case MatchShapeModel.PowerupType.RocketX:
            case MatchShapeModel.PowerupType.RocketY:
                showDelta = false;
                audioModel.Play(audioModel.powerupTriggerRocket);
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
                break;

            case MatchShapeModel.PowerupType.Bomb:
                showDelta = false;
                break;

            case MatchShapeModel.PowerupType.Spinner:
                showDelta = false;
                audioModel.Play(audioModel.powerupTriggerSpin);
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
                break;

            case MatchShapeModel.PowerupType.RocketDouble:
                audioModel.Play(audioModel.comboScoreRocketDouble);
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
                break;

            case MatchShapeModel.PowerupType.RocketTriple:
                audioModel.Play(audioModel.comboScoreRocketTriple);
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
                break;

            case MatchShapeModel.PowerupType.DoubleBomb:
                audioModel.Play(audioModel.comboScoreBombDouble);
                break;

            case MatchShapeModel.PowerupType.SpinnerRocket:
                audioModel.Play(audioModel.powerupTriggerSpinRocket);
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
                break;

            case MatchShapeModel.PowerupType.SpinnerBomb:
                audioModel.Play(audioModel.powerupTriggerSpinBomb);
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
                break;

            case MatchShapeModel.PowerupType.DoubleSpinner:
                audioModel.Play(audioModel.powerupTriggerSpinSpin);
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
                break;
        }

        matchTimerView.setMatchScore(game.score, pos, showDelta);
    }

    /// <summary>
    /// Picks the flavor event by the grid's cascade timing. Unlike scoreRun and scoreCross, it
    /// plays no sound or haptic.
    /// </summary>
    public void scoreFill(int len, MatchShapeModel.Type type, Vector3 pos) {
        if (gameGrid.useCascadeTiming) {
            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.CascadeMatch, pos);
        } else {
            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.Match3, pos);
        }

        game.scoreFill(len);
        matchTimerView.setMatchScore(game.score, pos, false);
    }

    /// <summary>
    /// Plays the cascade or normal match sound at a random pitch with a light haptic, then scores
    /// the run length.
    /// </summary>
    public void scoreRun(int len, MatchShapeModel.Type type, Vector3 pos) {
        if (gameGrid.useCascadeTiming) {
            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.CascadeMatch, pos);
            audioModel.PlayRandomPitch(audioModel.match3Cascade);
        } else {
            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.Match3, pos);
            audioModel.PlayRandomPitch(audioModel.match3);
        }
        AudioModel.TriggerImpact(AudioModel.Impact.Light);

        game.scoreRun(len);
        matchTimerView.setMatchScore(game.score, pos, false);
    }

    /// <summary>
    /// Same cues as scoreRun, but scored through game.scoreCross.
    /// </summary>
    public void scoreCross(int len, MatchShapeModel.Type type, Vector3 pos) {
        if (gameGrid.useCascadeTiming) {
            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.CascadeMatch, pos);
            audioModel.PlayRandomPitch(audioModel.match3Cascade);
        } else {
            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.Match3, pos);
            audioModel.PlayRandomPitch(audioModel.match3);
        }
        AudioModel.TriggerImpact(AudioModel.Impact.Light);

        game.scoreCross(len);
        matchTimerView.setMatchScore(game.score, pos, false);
    }
    #endregion

    #region Help View

    /// <summary>
    /// Does nothing when no help view is assigned.
    /// </summary>
    public void hideHelp(bool animated) {
        if (helpView == null) {
            return;
        }

        helpView.gameObject.SetActive(false);
    }

    /// <summary>
    /// forced skips the input-active check, so help can open while input is paused. Each opening
    /// increments the stored FTUE counter. Input and timer stay paused until instructionsDone.
    /// </summary>
    public void viewHelp(bool forced = false) {
        if (helpView == null || (!isInputActive() && !forced))
            return;

        inputPause(true);
        timerPause();
        LoadingScreenView.Hide(true);

        // do FTUE stuff
        int seen = PlayerPrefs.GetInt("FTUE_seen_MATCH", 0);
        PlayerPrefs.SetInt("FTUE_seen_MATCH", seen + 1);

        helpView.showInstructions(this);
    }

    /// <summary>
    /// Before the first round this starts it with no delay; afterwards it only resumes input and
    /// timer.
    /// </summary>
    public void instructionsDone() {
        if (!gameBegun) {
            StartCoroutine(beginGame(0f));
        } else {
            inputStart();
            timerStart();
        }
    }

    #endregion

    #region Game Over

    /// <summary>
    /// Same gating as requestPauseGame. The round only ends if the dialog then calls
    /// confirmEndGame.
    /// </summary>
    public void requestEndGame() {
        if (!isInputActive())
            return;

        audioModel.Play(audioModel.buttonTapped);
        audioModel.PauseMusic();

        inputPause(true);
        conditionalTimerPause();

        endGameDialog.gameObject.SetActive(true);
        endGameDialog.show();
    }

    /// <summary>
    /// Undoes requestEndGame: it restarts input and timer, resumes the music and hides the dialog.
    /// </summary>
    public void cancelEndGame() {
        inputStart();
        timerStart();

        audioModel.Play(audioModel.buttonTapped);
        audioModel.ResumeMusic();

        endGameDialog.hide(true);
    }

    /// <summary>
    /// Keeps an all-time best and a best for the current day in PlayerPrefs. The day is identified
    /// by both day-of-year and year, so a different day resets today's best to 0 before comparing.
    /// For example, with a stored day 40 and today day 41, a score of 900 becomes today's best. On
    /// the same day, 900 against a stored 1500 changes nothing.
    /// </summary>
    private int recordHiScore() {
        topScore = PlayerPrefs.GetInt("HIGHSCORE_MATCH", 0);

        // The session score is rounded, so the stored bests and the summary use the same whole
        // number.
        int score = Mathf.RoundToInt(game.score);
        if (topScore < score) {
            topScore = score;
            PlayerPrefs.SetInt("HIGHSCORE_MATCH", score);
        }

        DateTime now = DateTime.Now;
        int day = PlayerPrefs.GetInt("MATCH_TopScoreTodayDay", -1);
        int year = PlayerPrefs.GetInt("MATCH_TopScoreTodayYear", -1);
        if (now.DayOfYear != day || now.Year != year) {
            topScoreToday = 0;
        } else {
            topScoreToday = PlayerPrefs.GetInt("MATCH_TopScoreToday");
        }

        if (topScoreToday < score) {
            topScoreToday = score;
            PlayerPrefs.SetInt("MATCH_TopScoreToday", topScoreToday);
            PlayerPrefs.SetInt("MATCH_TopScoreTodayDay", now.DayOfYear);
            PlayerPrefs.SetInt("MATCH_TopScoreTodayYear", now.Year);
        }

        return topScore;
    }

    /// <summary>
    /// The gameEnded guard makes repeat calls from timeout, completion or the dialog no-ops. A
    /// Complete ending without early bonus scores the unused moves: limit 20 at stage 14 gives a
    /// bonus length of 6. Any code outside the four known reasons, including the default -1, is
    /// reported as Unknown. NoMoves plays no sound here, because checkGameComplete already played
    /// one.
    /// </summary>
    public void confirmEndGame(int reasonCode = -1) {
        if (gameEnded) {
            return;
        }
        gameEnded = true;
        setState(State.GameDone);

        inputPause(true);
        timerPause();

        if (reasonCode == (int)GameSession.EndGameReason.Complete && !showMoveBonusEarly) {
            game.stageMax = currentGoal.model.getMoveLimit();
            int scoreLen = game.stageMax - game.stage;
            game.scoreMoveBonus(scoreLen);
        }

        if (endGameDialog.gameObject.activeInHierarchy)
            endGameDialog.hide(true);

        // Transition to post game screen
        GameSession.EndGameReason endReasonCode;
        // Maps the integer code back to the enum used by the summary and analytics, and picks the
        // ending sound.
        switch (reasonCode) {
            case (int)GameSession.EndGameReason.Timeout:
                audioModel.Play(audioModel.gameDoneTimeout);
                endReasonCode = GameSession.EndGameReason.Timeout;
                break;

            case (int)GameSession.EndGameReason.NoMoves:
                endReasonCode = GameSession.EndGameReason.NoMoves;
                break;

            case (int)GameSession.EndGameReason.Manual:
                audioModel.Play(audioModel.gameDoneManual);
                endReasonCode = GameSession.EndGameReason.Manual;
                break;

            case (int)GameSession.EndGameReason.Complete:
                audioModel.Play(audioModel.gameDoneComplete);
                endReasonCode = GameSession.EndGameReason.Complete;
                break;

            default:
                audioModel.Play(audioModel.gameDoneManual);
                endReasonCode = GameSession.EndGameReason.Unknown;
                break;
        }

        audioModel.PauseMusic(true);
        scoreSummaryView.gameObject.SetActive(true);

        recordHiScore();
        scoreSummaryView.showAnimated(this, endReasonCode, game, Mathf.RoundToInt(game.score), topScore, topScoreToday);

        // track game done
        bool isCash = false;
        float entryFee = 0;
        // Missing match info or a null IsCash counts as a non-cash entry. A null fee field leaves
        // the fee at 0.
        if (TetherSkillzDelegateCommon.lastMatchInfo != null) {
            if (TetherSkillzDelegateCommon.lastMatchInfo.IsCash != null) {
                isCash = (bool)TetherSkillzDelegateCommon.lastMatchInfo.IsCash;
            }

            if (isCash) {
                if (TetherSkillzDelegateCommon.lastMatchInfo.EntryCash != null) {
                    // The fee is scaled by 100 and later truncated to an int string: an entry of
                    // 1.5 is sent as "150".
                    entryFee = 100 * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryCash;
                }
            } else {
                if (TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints != null) {
                    entryFee = 100 * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints;
                }
            }
        }

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("score", Mathf.RoundToInt(game.score));
        param.Add("moves", game.stageMax - game.movesRemain);
        param.Add("board", gameGrid.boardLayout.name);
        param.Add("goals", currentGoal.model.name);
        param.Add("reason", endReasonCode.ToString());
        param.Add("isCash", isCash);
        param.Add("entryFee", ((int)entryFee).ToString());

        Analytics.track("game Done", param);
    }


    /// <summary>
    /// During a multiplayer match, the rounded score is reported once the black blocker is up.
    /// Otherwise the app returns to the home scene.
    /// </summary>
    public void saveGame() {
        audioModel.StopMusic();

        GameSession.ActiveGame = game;
        if (MultiplayerModel.IsMatchInProgress()) {
            TransitionView.ShowBlocker(Colors.black(), () => {
                MultiplayerModel.ReportScore(Mathf.RoundToInt(game.score));
            });
        } else {
            TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black());
        }
    }

    public void startNewGame() {
        resetAndBegin();
    }

    public void exitGame() {
        TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black());
    }

    #endregion

    #region Game Events
    /// <summary>
    /// Only in a multiplayer match are the rules read. Missing keys arrive as -1 for game.addParams
    /// to interpret. The round time and both mode flags are then copied from the session, whatever
    /// the source.
    /// </summary>
    private void getGameParameters() {
        if (MultiplayerModel.IsMatchInProgress()) {
            var rules = MultiplayerModel.GetMatchRules();
            if (rules != null) {
                float roundTime = Tools.getFloat("RoundTime", rules, -1f);
                int multiEntryMode = Tools.getInt("MultiEntryMode", rules, -1);
                int easyMode = Tools.getInt("EasyTilesOnly", rules, -1);
                game.addParams(roundTime, multiEntryMode, easyMode);
            }
        }

        setRoundTime(game.roundTime);

        isMultiEntryMode = game.isMultiEntry;
        isEasyMode = game.isEasyMode;
    }

    #endregion

    #region Interface: IMatchGameDelegate

    /// <summary>
    /// The board advances while time runs, after a timeout so pending clears finish, and during the
    /// completion animation when the timer is paused.
    /// </summary>
    public bool shouldBoardUpdate() {
        // Optimization to help prevent large tilesets from lagging on single shot logic
        return (timeFlowing || timeEnded || state == State.AnimatingPostGame);
    }

    public bool isTimeFlowing() {
        return timeFlowing;
    }

    /// <summary>
    /// Requires both base-class input to be active and the Ready state, so input stays blocked
    /// during swaps, clear animations and endings.
    /// </summary>
    public bool isMatchInputActive() {
        return isInputActive() && state == State.Ready;
    }

    /// <summary>
    /// Always answers false.
    /// </summary>
    public bool useTileSwapInput() {
        return false;
    }

    public void selectTile(Vector2Int cell) {
        registerFirstInput();
    }

    /// <summary>
    /// A tap counts as a move only when it marks at least one clear. The stage then advances, the
    /// move display and warning update, and the clears animate. A tap with no clears only shakes
    /// the tile and spends nothing.
    /// </summary>
    public void tapTile(Vector2Int cell) {
        registerFirstInput();
        bool hasClears = solver.markClearsFromTile(cell) > 0;
        if (hasClears) {
            game.nextStage();
            goalView.updateMoves(game.stage);
            matchTimerView.warnMoves(game.stage, currentGoal.model.getMoveLimit(), goalView.getMovePosition());
            StartCoroutine(animateClears());
        } else {
            gameGrid.shakeTile(cell);
        }
    }

    /// <summary>
    /// Locks input for the swap's duration. It stays locked until swapReverseFinished or the clear
    /// animation ends.
    /// </summary>
    public void swapStarted() {
        registerFirstInput();
        inputPause(true);
        setState(State.SwappingTiles);
        audioModel.PlayRandomPitch(audioModel.tileSwap);
    }

    /// <summary>
    /// Returns to Ready after a failed swap has been animated back.
    /// </summary>
    public void swapReverseFinished() {
        setState(State.Ready);
        inputStart();
    }

    /// <summary>
    /// The return value reports whether the swap produced clears. A failed swap only plays the fail
    /// sound, and the stage advances only on success.
    /// </summary>
    public bool swapFinished(Vector2Int cellA, Vector2Int cellB) {
        bool ok = solver.markClearsFromTile(cellA, cellB) > 0;
        if (!ok) {
            audioModel.PlayRandomPitch(audioModel.tileSwapFail);
        } else {
            game.nextStage();
            goalView.updateMoves(game.stage);
            matchTimerView.warnMoves(game.stage, currentGoal.model.getMoveLimit(), goalView.getMovePosition());
            StartCoroutine(animateClears());
        }

        return ok;
    }
    #endregion

    #region Interface: IGameControllerDelegate

    /// <summary>
    /// Asks the solver for a pair of hint cells and highlights them on the grid.
    /// </summary>
    public void showHintTiles() {
        Vector2Int a;
        Vector2Int b;
        solver.getHintCells(out a, out b);
        gameGrid.showHintTiles(a, b);
    }
    #endregion

    #region Game Logic
    /// <summary>
    /// Marks the controller busy and clears hints. It then triggers the marked clears and refills
    /// until the grid is stable. Afterwards it re-enables cascades, marks powerup fills, updates
    /// creepers, ends the combo, and lets checkGameComplete decide what happens next. forceFirst
    /// lets the clear pass run even when the solver reports no marked clears.
    /// </summary>
    private IEnumerator animateClears(bool forceFirst = false) {
        setState(State.AnimatingClears);

        gameGrid.clearHints();

        gameGrid.setCascadeActive(false);

        int clearCount = solver.getClearCount();
        while (forceFirst || clearCount > 0) {
            forceFirst = false;
            yield return solver.triggerMarkedClears();
            goalView.updateGoal();
            do {
                gameGrid.refill();
                yield return null;
            } while (!gameGrid.isGridStable());

            gameGrid.setCascadeActive();

            solver.markTilePowerupFills();
            clearCount = 0;
        }
        if (gameGrid.updateCreepers()) {
            currentGoal.trackCreeperSpawn(gameGrid);
        }
        gameGrid.startTrackingCreeps();

        game.setComboActive(false);

        yield return checkGameComplete();
    }

    /// <summary>
    /// Endless loop of auto-marking, clearing and refilling. Only scoreBoardPowerups stops it, with
    /// StopCoroutine.
    /// </summary>
    private IEnumerator animateClearsAtEnd() {
        while (true) {
            solver.markClearsAuto();
            yield return solver.triggerMarkedClears();
            do {
                gameGrid.refill();
                yield return null;
            } while (!gameGrid.isGridStable());
        }
    }

    /// <summary>
    /// Fires each remaining powerup tile on the board, one every 0.5 s, while animateClearsAtEnd
    /// handles the resulting clears in parallel. It finishes once no powerups remain and the grid
    /// is stable. The WaitForSeconds is built once and reused.
    /// </summary>
    private IEnumerator scoreBoardPowerups() {
        gameGrid.setCascadeActive();
        float timeInterval = 0.5f;
        WaitForSeconds triggerDelay = new WaitForSeconds(timeInterval);

        Coroutine clearCoroutine = StartCoroutine(animateClearsAtEnd());
        while (gameGrid.hasPowerupTiles() || !gameGrid.isGridStable()) {
            MatchTile tile = gameGrid.findPowerupTile();
            if (tile != null) {
                gameGrid.triggerCell(tile.gridPos, MatchGameGrid.RefillLength.Short, false, false);
                yield return triggerDelay;
            } else {
                yield return null;
            }
        }
        StopCoroutine(clearCoroutine);
    }

    /// <summary>
    /// Scores the unused moves as a bonus and shows the move counter at its limit. With limit 20 at
    /// stage 14, it pauses 0.333 s and scores 6. At zero unused moves there is no pause, but a
    /// bonus of 0 is still scored and shown.
    /// </summary>
    private IEnumerator scoreExtraMoves() {
        game.stageMax = currentGoal.model.getMoveLimit();
        int len = game.stageMax;
        int scoreLen = len - game.stage;

        if (scoreLen > 0) {
            yield return new WaitForSeconds(0.333f);
        }

        goalView.updateMoves(len);
        game.scoreMoveBonus(scoreLen);
        matchTimerView.setMatchScoreWithBonus(game.score, MatchTimerView.BonusType.ExtraMoves, 1, goalView.getMovePosition());
        audioModel.Play(audioModel.moveBonus);
    }

    /// <summary>
    /// Runs after every move's clears. Goal completion comes first, then running out of moves.
    /// Otherwise, if time has not ended, a locked board is cleared and refilled until playable and
    /// input returns in Ready. After a timeout, none of the branches restores input.
    /// </summary>
    private IEnumerator checkGameComplete() {
        goalView.updateGoal();

        if (currentGoal.isComplete(game.stage)) {
            setState(State.AnimatingPostGame);
            inputPause(true);
            timerPause();
            // Stops a pending timeoutConfirm from ending this round as a Timeout.
            blockTimeout = true;

            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.GameCompleted);

            game.scoreObjectiveComplete();
            Vector3 goalPos;
            if (!goalView.getGoalPosition(-1, out goalPos)) {
                goalPos = goalView.transform.position;
            }
            // The all-goals bonus keeps the goal's height but is placed at x = 0.
            goalPos.x = 0;
            matchTimerView.setMatchScoreWithBonus(game.score, MatchTimerView.BonusType.AllGoalsComplete, 1, goalPos);

            matchTimerView.spawnGameComplete();
            audioModel.Play(audioModel.goalCompleteAll);
            AudioModel.TriggerImpact(AudioModel.Impact.Medium);

            // Time spent on powerups and the early bonus is subtracted from gameEndDelay, so the
            // total pause before the summary stays near gameEndDelay, but never below
            // gameEndDelayMin.
            float timeStart = Time.timeSinceLevelLoad;
            yield return scoreBoardPowerups();

            if (showMoveBonusEarly) {
                yield return scoreExtraMoves();
            }

            float elapsed = Time.timeSinceLevelLoad - timeStart;
            float endDelay = Mathf.Max(gameEndDelayMin, gameEndDelay - elapsed);
            if (endDelay > 0) {
                yield return new WaitForSeconds(endDelay);
            }

            confirmEndGame((int)GameSession.EndGameReason.Complete);
        } else if (currentGoal.isOutOfMoves(game.stage)) {
            inputPause(true);
            timerPause();

            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.OutOfMoves);

            matchTimerView.spawnOutOfMoves();
            audioModel.Play(audioModel.gameDoneNoMoves);
            AudioModel.TriggerImpact(AudioModel.Impact.Medium);

            yield return new WaitForSeconds(gameEndDelay);
            confirmEndGame((int)GameSession.EndGameReason.NoMoves);
        } else if (!timeEnded) {
            // Loops because a refilled board can itself be locked. Each pass shows the locked
            // notice and waits the grid's clear and refill delays.
            while (solver.checkBoardLocked()) {
                MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.BoardLocked);

                matchTimerView.spawnBoardLocked();
                yield return new WaitForSeconds(gameGrid.lockedBoardClearDelay);
                yield return gameGrid.clearLockedBoard();
                yield return new WaitForSeconds(gameGrid.lockedBoardRefillDelay);
                yield return gameGrid.refillAfterLocked();
            }

            setState(State.Ready);
            inputStart();
        }
    }

    /// <summary>
    /// Sets a static style on MatchGameSolver, which applies to every solver that reads it, not
    /// just this controller's.
    /// </summary>
    private void setSolverStyle() {
        MatchTileSpawner.instance.setShapeCount(false);

        MatchGameSolver.ActiveStyle = MatchGameSolver.Style.FillStyle;
    }

    #endregion

    #region Board Test

    /// <summary>
    /// Steps to the next layout in the active catalog and wraps at the end: with 5 layouts, index 4
    /// goes to 0. A current layout not found in the catalog is treated as index 0, so the step
    /// lands on 1.
    /// </summary>
    public void nextBoard() {
        suppressPregame = true;
        debugLayout = null;
        if (useBoardLayout < 0) {
            useBoardLayout = activeCatalog.getLayoutIndex(gameGrid.boardLayout);
            if (useBoardLayout < 0) {
                useBoardLayout = 0;
            }
        }
        useBoardLayout++;
        if (useBoardLayout >= activeCatalog.layouts.Length) {
            useBoardLayout = 0;
        }

        rebuildBoardLayout();
    }

    /// <summary>
    /// Mirror of nextBoard: index 0 wraps to the last layout.
    /// </summary>
    public void prevBoard() {
        suppressPregame = true;
        debugLayout = null;
        if (useBoardLayout < 0) {
            useBoardLayout = activeCatalog.getLayoutIndex(gameGrid.boardLayout);
            if (useBoardLayout < 0) {
                useBoardLayout = 0;
            }
        }
        useBoardLayout--;
        if (useBoardLayout < 0) {
            useBoardLayout = activeCatalog.layouts.Length - 1;
        }

        rebuildBoardLayout();
    }

    /// <summary>
    /// Resets the grid, builds the newly chosen layout and goal, then restarts the round at once.
    /// The suppressPregame flag set by the callers skips the pregame view.
    /// </summary>
    private void rebuildBoardLayout() {
        gameGrid.resetBoard();
        setupGrid();
        resetAndBegin();
    }

    #endregion
}
