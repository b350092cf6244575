/*
 * Runs one round of a timed match-three game in a Unity scene. It picks a board layout and goal,
 * fills the grid, and routes tile taps or swaps through the active solver. It then animates
 * clear-and-refill cascades and checks for a win, running out of moves, or a locked board. Scoring
 * callbacks from the grid and goal pass counts to the shared session object, then drive the timer
 * view's score display, flavor events, sounds and haptic impacts. The State value, the input and
 * timer pauses from the timed base class, and the gameBegun, gameEnded, timeEnded and blockTimeout
 * flags together decide when input is accepted and when the board keeps animating. Awake binds the
 * session and builds both solvers, then Start reads match rules and sets up solver, catalog and
 * grid in that order before starting the beginGame coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

using TMPro;
using Sirenix.OdinInspector;
using Firebase.Analytics;

/// <summary>
/// Implements the delegate interfaces so the grid, goal instance and solvers can call back into
/// this controller; setupGrid passes this object as both of the first two arguments to
/// gameGrid.setupGrid.
/// </summary>
public class MatchGameController : TimedGameController, IGameControllerDelegate, IInstructionViewDelegate, IMatchGameDelegate, IMatchScoringDelegate
{
    /// <summary>
    /// Assigned in Awake, so the most recently woken controller replaces any earlier one.
    /// </summary>
    public static MatchGameController instance = null;

    /// <summary>
    /// Taken from MatchGameSession.ActiveGame, which Awake creates only when it is null, so an
    /// existing session is reused; saveGame also publishes it as GameSession.ActiveGame.
    /// </summary>
    public MatchGameSession game = null;

    [FoldoutGroup("Refs")]
    public InstructionsView helpView = null;

    [FoldoutGroup("Refs")]
    public MatchScoreSummaryView scoreSummaryView = null;

    [FoldoutGroup("Refs")]
    public PauseAlertDialog endGameDialog;

    [FoldoutGroup("Refs")]
    public PauseAlertDialog pauseGameDialog;

    /// <summary>
    /// Points at either runSolver or fillSolver, as chosen by setSolverStyle; both are built in
    /// Awake against the same grid, so switching style never constructs a new solver.
    /// </summary>
    private MatchGameSolver solver;
    private MatchGameRunSolver runSolver;
    private MatchGameFillSolver fillSolver;

    [FoldoutGroup("Refs")]
    public MatchAudioModel audioModel = null;

    [FoldoutGroup("Refs")]
    public AudioPanel audioPanel = null;

    [FoldoutGroup("Refs")]
    public MatchGameGrid gameGrid = null;

    [FoldoutGroup("Refs")]
    public MatchGoalView goalView = null;

    [FoldoutGroup("Refs")]
    public MatchTimerView matchTimerView = null;

    [FoldoutGroup("Refs")]
    public MatchPregameGoalView pregameView = null;

    [FoldoutGroup("Animation")]
    public float gameEndDelay = 2.0f;

    [FoldoutGroup("Animation")]
    public float gameEndDelayMin = 0.25f;

    /// <summary>
    /// nextBoard and prevBoard set this to null before stepping through layouts.
    /// </summary>
    [FoldoutGroup("Settings")]
    public MatchGameBoardLayout debugLayout = null;

    [FoldoutGroup("Settings")]
    public MatchGameBoardLayoutCatalog boardCatalog = null;

    [FoldoutGroup("Settings")]
    public MatchGameBoardLayoutCatalog easyCatalog;

    [FoldoutGroup("Settings")]
    public MatchGameBoardLayoutCatalog tourneyCatalog; 

    private MatchGameBoardLayoutCatalog activeCatalog;
    private int boardCatalogVersion;

    /// <summary>
    /// A negative value means no fixed index; nextBoard and prevBoard first replace it with the
    /// index of the layout currently on the grid before stepping.
    /// </summary>
    [FoldoutGroup("Settings")]
    public int useBoardLayout = -1;

    [FoldoutGroup("Settings")]
    public bool isMultiEntryMode = false;

    [FoldoutGroup("Settings")]
    public bool isEasyMode = false;

    /// <summary>
    /// When true the move bonus is scored with its own animation in checkGameComplete; when false
    /// confirmEndGame adds it for reason code 3 instead, so a won round gets the bonus once either
    /// way.
    /// </summary>
    [FoldoutGroup("Settings")]
    public bool showMoveBonusEarly = false;    

    [HideInInspector]
    public MatchGoalInstance currentGoal;

    [FoldoutGroup("Refs")]
    public Transform animationPanel = null;

    [FoldoutGroup("Refs")]
    public TMP_Text inputStyleLabel = null;

    /// <summary>
    /// Only Ready lets isMatchInputActive return true; AnimatingPostGame keeps shouldBoardUpdate
    /// true after the timer is paused for a win.
    /// </summary>
    public enum State
    {
        PreGame,
        Ready,
        SwappingTiles,
        AnimatingClears,
        AnimatingPostGame,
        GameDone
    }

    [FoldoutGroup("Status"), ReadOnly]
    public bool gameBegun = false;

    [FoldoutGroup("Status"), ReadOnly]
    public bool gameEnded = false;

    /// <summary>
    /// Set at timeout before the timer pauses, so shouldBoardUpdate still lets running cascades
    /// finish.
    /// </summary>
    [FoldoutGroup("Status"), ReadOnly]
    public bool timeEnded = false;

    /// <summary>
    /// Set once a win starts its post-game sequence, so a pending timeoutConfirm stops waiting and
    /// does not end the round with its own reason code.
    /// </summary>
    [FoldoutGroup("Status"), ReadOnly]
    public bool blockTimeout = false;


    private bool suppressPregame = false;   // for when Next Board changes where the animation stops
    private State state;
    /// <summary>
    /// False until the first tile selection, tap or swap; while false, Update rewrites timeBuffer
    /// every frame and the pregame music keeps playing.
    /// </summary>
    private bool firstInput;
    /// <summary>
    /// Filled by recordHiScore just before they are handed to the score summary view.
    /// </summary>
    private int topScore;
    private int topScoreToday;


    // Initialization
    void Awake()
    {
        TransitionView.PrepareForGame();

        MatchGameController.instance = this;

        // don't allow multi-touch -- it's a recipe for disaster in this app
        Input.multiTouchEnabled = false;

        if (MatchGameSession.ActiveGame == null)
        {
            MatchGameSession.ActiveGame = new MatchGameSession();
        }
        game = MatchGameSession.ActiveGame;
        // Defaults are applied first; getGameParameters in Start later layers any match rules on
        // top of them.
        game.setDefaultParams();

        AudioModel.loadSettings();
        audioPanel.init(null);

        // Both solvers are bound to the grid here so that Start's setupSolver only has to choose
        // one.
        runSolver = new MatchGameRunSolver();
        runSolver.setupGrid(this, gameGrid);

        fillSolver = new MatchGameFillSolver();
        fillSolver.setupGrid(this, gameGrid);

        // Hides the dialogs and resets the timer using the default round time; Start sets the
        // round time again once match rules are known.
        prepareView();
    }

    private void setupSolver()
    {
        // A saved preference overrides the current static style, which only supplies the default.
        // Example: ActiveStyle is FillStyle and no preference is stored, so the default is 1 and
        // fill style is kept.
        bool useFill = (MatchGameSolver.ActiveStyle == MatchGameSolver.Style.FillStyle);
        int useAlt = PlayerPrefs.GetInt("MATCH_USE_FILL_SOLVER", useFill ? 1 : 0);
        setSolverStyle(useAlt > 0);
    }

    private void setupCatalog()
    {
        // Multi-entry mode takes precedence over easy mode; with neither flag set the regular
        // catalog is used.
        if (isMultiEntryMode)
        {
            this.activeCatalog = tourneyCatalog;
        }
        else if (isEasyMode)
        {
            this.activeCatalog = easyCatalog;
        }
        else
        {
            this.activeCatalog = boardCatalog;
        }
    }

    private void setupGrid()
    {
        // Spawner seeds are reset before a layout is chosen, on every grid setup including board
        // changes.
        MatchTileSpawner.instance.resetRandomSeeds();

        MatchGameBoardLayout layout = null;
        layout = activeCatalog.getLayout(this.boardCatalogVersion, useBoardLayout);
        
        // The goal is drawn from the chosen layout and depends on the two mode flags, so
        // setupCatalog and getGameParameters must already have run.
        MatchGoalModel goalModel = layout.randomGoal(isMultiEntryMode, isEasyMode);

        // The grid is set up before the goal instance because setModel receives the configured
        // grid.
        gameGrid.setupGrid(this, this, layout, goalModel);

        this.currentGoal = new MatchGoalInstance();
        this.currentGoal.setModel(this, goalModel, gameGrid);
        this.currentGoal.audioModel = audioModel;
    }

    // Start is called before the first frame update
    void Start()
    {
        // PreGame keeps isMatchInputActive false until beginGame switches to Ready.
        setState(State.PreGame);

        // Must precede setupCatalog, which reads the mode flags this call copies from the session.
        getGameParameters();

        // adjust the dependent game components
        setupSolver();
        setupCatalog();
        setupGrid();

        this.matchTimerView.warmup();

        // Input stays paused until beginGame resumes it after its one-second delay.
        hideHelp(false);
        inputPause(true);

        StartCoroutine(beginGame(1.0f));
    }

    /// <summary>
    /// Only the first call after beginGame swaps from the pregame track to the main music; later
    /// calls do nothing until beginGame clears firstInput again.
    /// </summary>
    void registerFirstInput()
    {
        if (!firstInput)
        {
            firstInput = true;

            audioModel.swapMusic(audioModel.music);
        }
    }

    void Update()
    {
        if (!firstInput)
        {
            // offset time until game begins
            timeBuffer = Time.deltaTime * 2.0f;
        }

        // The timer advances only while the base class reports time flowing, so pausing the timer
        // also stops timeout from being reached.
        if (timeFlowing)
        {
            updateTimer();
        }
    }

    private void setState(State newState)
    {
        this.state = newState;
    }


    // Timer callbacks
    protected override void timeout()
    {
        // Input and timer are paused at once, but the game only ends after timeoutConfirm has let
        // the board settle.
        timeEnded = true;

        inputPause(true);
        timerPause();

        MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.OutOfTime);
        matchTimerView.spawnTimesUp();
        audioModel.Play(audioModel.timesUp);
        AudioModel.TriggerImpact(AudioModel.Impact.Medium);

        // show the end dialog silently
        this.endGameDialog.hide(true);

        // confirm end game after the animations & UI is done
        StartCoroutine(timeoutConfirm());
    }

    /// <summary>
    /// Waits gameEndDelay, then polls each frame until the grid is stable. It exits early if a win
    /// has set blockTimeout or the game has already ended, and confirms with reason code 0 only
    /// when no win is in progress.
    /// </summary>
    IEnumerator timeoutConfirm()
    {
        yield return new WaitForSeconds(gameEndDelay);
        while (!blockTimeout && !gameEnded && !gameGrid.isGridStable())
        {
            yield return null;
        }
        if (!blockTimeout)
        {
            confirmEndGame(reasonCode:0);
        }
    }

    /// <summary>
    /// Backgrounding while the help or score summary is visible does nothing, so the pause dialog
    /// never opens over them.
    /// </summary>
    protected override void appPaused()
    {
        if ((helpView != null && helpView.gameObject.activeInHierarchy) || 
            (scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy))
        {
            return;
        }

        base.appPaused();

        audioModel.PauseMusic(false);

        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show(false);
    }

    protected override void appResumed()
    {
        if ((helpView != null && helpView.gameObject.activeInHierarchy) || 
            (scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy))
        {
            return;
        }

        // Both resume flags are cleared before the base handler runs, leaving input and timer to
        // be restarted by requestUnpauseGame from the pause dialog.
        timeResumeOnForeground = false;
        inputResumeOnForeground = false;

        base.appResumed();
    }

    /// <summary>
    /// Ignored while input is inactive, such as during clear animations or while another dialog is
    /// open, so pause requests cannot stack.
    /// </summary>
    public void requestPauseGame()
    {
        if (!isInputActive())
        {
            return;
        }

        audioModel.Play(audioModel.buttonTapped);
        audioModel.PauseMusic(false);

        inputPause(true);
        conditionalTimerPause();

        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show(true);
    }

    public void requestUnpauseGame()
    {
        inputStart();
        timerStart();

        audioModel.Play(audioModel.buttonTapped);
        audioModel.ResumeMusic(true);

        // Unpausing also closes an open end-game dialog, so both dialogs are dismissed together.
        if (endGameDialog.gameObject.activeInHierarchy)
        {
            endGameDialog.hide(false);
        }
        pauseGameDialog.hide(true);
    }

    
    private void prepareView()
    {
        if (helpView != null)
        {
            helpView.gameObject.Deactivate();
        }
        this.pauseGameDialog.gameObject.Deactivate();
        this.endGameDialog.gameObject.Deactivate();
        this.scoreSummaryView.gameObject.Deactivate();

        gameGrid.audioModel = audioModel;

        matchTimerView.setStage(-1, false);
        matchTimerView.setScore(0, false);

        setRoundTime(game.roundTime);
        timerReset();

        MatchGameFlavorView.Restart();
    }

    /// <summary>
    /// Shared by startNewGame, swapSolverStyle and rebuildBoardLayout: stops music, empties the
    /// board, resets goal progress and starts beginGame with no delay.
    /// </summary>
    private void resetAndBegin()
    {
        setState(State.PreGame);

        audioModel.StopMusic(false);

        gameGrid.clearBoard(false);
        currentGoal.reset();

        MatchGameFlavorView.Restart();
        StartCoroutine(beginGame(delay:0));
    }

    /// <summary>
    /// Clears the round flags, fills the board, and resets score and timer. Input, timer and Ready
    /// state come only after the optional delay.
    /// </summary>
    private IEnumerator beginGame(float delay)
    {
        gameBegun = true;
        gameEnded = false;
        blockTimeout = false;
        timeEnded = false;
        firstInput = false;

        gameGrid.fillRandom();
        // Refills from scratch until the solver finds a playable board; there is no limit on how
        // many attempts this makes.
        while (this.solver.checkBoardLocked())
        {
            Debug.LogFormat("BOARD LOCKED on start");
            gameGrid.clearBoard(false);
            gameGrid.fillRandom();
        }

        // Tile counts are read only after the final fill, so the goal reflects the board the
        // player actually gets.
        currentGoal.setupTileCounts(
            gameGrid.objectiveModelCounts, 
            gameGrid.overlayTiles,
            gameGrid.objectiveModels,
            gameGrid.spawnModel
        );

        goalView.show(currentGoal);
        goalView.updateGoalSprites();

        audioModel.PlayMusic(audioModel.pregameMusic, true, true);

        matchTimerView.setStage(0, false);
        timerReset();

        game.resetScore();
        game.setGoal(this.currentGoal.model);
        matchTimerView.setScore(game.score, false);

        // The flag is consumed here, so only the first start after a board change skips the
        // pregame animation.
        if (suppressPregame)
        {
            // don't show the pregame animation (for changing which board we're on)
            suppressPregame = false;
        }
        else if (pregameView.readyToShow())
        {
            pregameView.gameObject.Activate();
            pregameView.beginAnimation();
        }
        else
        {
            pregameView.gameObject.Deactivate();
        }

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        inputStart();
        timerStart();
        setState(State.Ready);
    }


    // Scoring
    public void scoreSubgoalComplete(int which, int len, Vector3 pos)
    {
        MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.GoalCompleted, pos);
        audioModel.Play(audioModel.goalComplete);
        AudioModel.TriggerImpact(AudioModel.Impact.Light);

        int effect = len == 1 ? 1 : which;

        game.scoreSubgoalComplete(len);

        Vector3 pos2;
        if (goalView.getGoalPosition(which, out pos2))
        {
            matchTimerView.setMatchScoreWithBonus(game.score, MatchTimerView.BonusType.SubgoalComplete, effect, pos2);
        }
        else
        {
            matchTimerView.setMatchScoreWithBonus(game.score, MatchTimerView.BonusType.SubgoalComplete, effect, pos);
        }
    }

    /// <summary>
    /// Always updates the score and bonus display; the tile-to-goal animation, flavor event and
    /// sounds run only when len is positive, so len 0 changes score alone.
    /// </summary>
    public void scoreObjective(int which, int len, Vector3 pos, MatchGoalModel.ScoreType scoreType, MatchShapeModel tileModel = null)
    {
        int effect = (len == 1) ? 1 : which;

        game.scoreObjective(len, scoreType);

        {
            Vector3 pos2;
            if (goalView.getGoalPosition(which, out pos2))
            {
                matchTimerView.setMatchScoreWithBonus(game.score, MatchTimerView.BonusType.SubgoalComplete, effect, pos2);
            }
            else
            {
                matchTimerView.setMatchScoreWithBonus(game.score, MatchTimerView.BonusType.SubgoalComplete, effect, pos);
            }
        }

        if (len > 0)
        {
            goalView.animateTileToGoal(which, tileModel, pos);

            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.GoalAdvanced, pos);
            audioModel.Play(audioModel.goalAdvance);
            AudioModel.TriggerImpact(AudioModel.Impact.Light);
        }
    }

    /// <summary>
    /// The powerup is tracked against the goal before the session scores it. The score ping is
    /// turned off for rockets, bombs and spinners because those play their own sounds. Combo
    /// powerups and any type not listed keep the ping.
    /// </summary>
    public void scorePowerup(MatchShapeModel.PowerupType powerupType, Vector3 pos)
    {
        MatchGameFlavorView.powerupTriggered(powerupType, pos);

        currentGoal.trackPowerup(powerupType, pos);

        game.scorePowerup(powerupType);

        bool ping = true;

        switch (powerupType)
        {
            case MatchShapeModel.PowerupType.RocketX:
            case MatchShapeModel.PowerupType.RocketY:
                ping = false; // the rocket sound handles its own callout, so suppress the score ping
                audioModel.Play(audioModel.powerupTriggerRocket);
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
                break;

            case MatchShapeModel.PowerupType.Bomb:
                ping = false;
                // bombs have their own sound per-tile, and no need for a special triggered sound
                break;

            case MatchShapeModel.PowerupType.Spinner:
                ping = false;
                audioModel.Play(audioModel.powerupTriggerSpin);
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
                break;

            case MatchShapeModel.PowerupType.RocketDouble:
                audioModel.Play(audioModel.comboScoreRocketDouble);
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
                break;

            case MatchShapeModel.PowerupType.RocketTriple:
                {
                    audioModel.Play(audioModel.comboScoreRocketTriple);
                    AudioModel.TriggerImpact(AudioModel.Impact.Light);
                }
                break;

            case MatchShapeModel.PowerupType.DoubleBomb:
                {
                    audioModel.Play(audioModel.comboScoreBombDouble);
                }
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

        matchTimerView.setMatchScore(game.score, pos, ping);
    }

    /// <summary>
    /// Unlike scoreRun and scoreCross, fill matches only raise a flavor event and play no sound or
    /// haptic.
    /// </summary>
    public void scoreFill(int len, MatchShapeModel.Type type, Vector3 pos)
    {
        if (gameGrid.useCascadeTiming)
        {
            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.CascadeMatch, pos);
        }
        else
        {
            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.Match3, pos);
        }

        game.scoreFill(len);
        matchTimerView.setMatchScore(game.score, pos, false);
    }

    /// <summary>
    /// The cascade variant of the sound and event is chosen from the grid's cascade timing flag,
    /// which animateClears turns on after its first pass.
    /// </summary>
    public void scoreRun(int len, MatchShapeModel.Type type, Vector3 pos)
    {
        if (gameGrid.useCascadeTiming)
        {
            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.CascadeMatch, pos);
            audioModel.PlayRandomPitch(audioModel.match3Cascade);
        }
        else
        {
            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.Match3, pos);
            audioModel.PlayRandomPitch(audioModel.match3);
        }
        AudioModel.TriggerImpact(AudioModel.Impact.Light);

        game.scoreRun(len);
        matchTimerView.setMatchScore(game.score, pos, false);
    }

    public void scoreCross(int len, MatchShapeModel.Type type, Vector3 pos)
    {
        if (gameGrid.useCascadeTiming)
        {
            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.CascadeMatch, pos);
            audioModel.PlayRandomPitch(audioModel.match3Cascade);
        }
        else
        {
            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.Match3, pos);
            audioModel.PlayRandomPitch(audioModel.match3);
        }
        AudioModel.TriggerImpact(AudioModel.Impact.Light);

        game.scoreCross(len);
        matchTimerView.setMatchScore(game.score, pos, false);
    }

    // Instructions and help FTUE
    public void hideHelp(bool animated)
    {
        // The animated argument is not used; the view is always deactivated immediately.
        if (helpView == null)
        {
            return;
        }
        helpView.gameObject.SetActive(false);
    }

    /// <summary>
    /// forced bypasses the input check so the help can open while input is paused. Each opening
    /// adds one to the stored seen count.
    /// </summary>
    public void viewHelp(bool forced = false)
    {
        if (helpView == null || (!isInputActive() && !forced))
        {
            return;
        }

        inputPause(true);
        timerPause();

        LoadingScreenView.Hide(true);

        int seen = PlayerPrefs.GetInt("FTUE_seen_MATCH", 0);
        PlayerPrefs.SetInt("FTUE_seen_MATCH", seen + 1);

        helpView.showInstructions(this);
    }

    /// <summary>
    /// Starts the round if it has not begun yet, otherwise resumes the input and timer that
    /// viewHelp paused.
    /// </summary>
    public void instructionsDone()
    {
        if (!gameBegun)
        {
            StartCoroutine(beginGame(0));
        }
        else
        {
            inputStart();
            timerStart();
        }
    }


    // Game exit confirmation
    public void requestEndGame()
    {
        // Ignored while input is inactive, matching requestPauseGame.
        if (!isInputActive())
        {
            return;
        }

        audioModel.Play(audioModel.buttonTapped);
        audioModel.PauseMusic(false);

        inputPause(true);
        conditionalTimerPause();

        endGameDialog.gameObject.SetActive(true);
        endGameDialog.show(true);
    }

    public void cancelEndGame()
    {
        inputStart();
        timerStart();

        audioModel.Play(audioModel.buttonTapped);
        audioModel.ResumeMusic(true);

        endGameDialog.hide(true);
    }

    /// <summary>
    /// Keeps an all-time best and a best for the current calendar day. The day is keyed by
    /// day-of-year plus year, so a new day starts with a today-best of 0. Example: stored day 45,
    /// today day 46, score 300, so today's best becomes 300 and all three keys are rewritten.
    /// </summary>
    private int recordHiScore()
    {
        topScore = PlayerPrefs.GetInt("HIGHSCORE_MATCH", 0);
        int score = Mathf.RoundToInt(game.score);
        if (topScore < score)
        {
            topScore = score;
            PlayerPrefs.SetInt("HIGHSCORE_MATCH", score);
        }

        System.DateTime now = DateTime.Now;
        int topScoreTodayDay = PlayerPrefs.GetInt("MATCH_TopScoreTodayDay", -1);
        int topScoreTodayYear = PlayerPrefs.GetInt("MATCH_TopScoreTodayYear", -1);
        if (now.DayOfYear != topScoreTodayDay || now.Year != topScoreTodayYear)
        {
            topScoreToday = 0;
        }
        else
        {
            topScoreToday = PlayerPrefs.GetInt("MATCH_TopScoreToday");
        }
        if (topScoreToday < score)
        {
            topScoreToday = score;
            PlayerPrefs.SetInt("MATCH_TopScoreToday", topScoreToday);
            PlayerPrefs.SetInt("MATCH_TopScoreTodayDay", now.DayOfYear);
            PlayerPrefs.SetInt("MATCH_TopScoreTodayYear", now.Year);
        }

        return topScore;
    }

    /// <summary>
    /// The gameEnded guard makes later calls return at once, so a timeout and a win finishing
    /// together end the round only once.
    /// </summary>
    public void confirmEndGame(int reasonCode = -1)
    {
        if (gameEnded)
        {
            return;
        }

        gameEnded = true;

        setState(State.GameDone);

        inputPause(true);
        timerPause();

        // Example: move limit 20 and stage 14 give a bonus length of 6 scored here; with
        // showMoveBonusEarly set, scoreExtraMoves has already scored it.
        if (reasonCode == 3 && !showMoveBonusEarly)
        {
            game.stageMax = currentGoal.model.getMoveLimit();
            int bonusLen = game.stageMax - game.stage;
            game.scoreMoveBonus(bonusLen);
        }

        if (endGameDialog.gameObject.activeInHierarchy)
        {
            endGameDialog.hide(true);
        }

        GameSession.EndGameReason reason;
        switch (reasonCode)
        {
            case GameSession.REASON_TIMEOUT:
                audioModel.Play(audioModel.gameDoneTimeout);
                reason = GameSession.EndGameReason.Timeout;
                break;
            case GameSession.REASON_NO_MOVES:
                reason = GameSession.EndGameReason.NoMoves;
                break;
            case GameSession.REASON_MANUAL:
                audioModel.Play(audioModel.gameDoneManual);
                reason = GameSession.EndGameReason.Manual;
                break;
            case GameSession.REASON_COMPLETE:
                audioModel.Play(audioModel.gameDoneComplete);
                reason = GameSession.EndGameReason.Complete;
                break;
            default:
                audioModel.Play(audioModel.gameDoneManual);
                reason = GameSession.EndGameReason.Unknown;
                break;
        }
        audioModel.PauseMusic(true);

        scoreSummaryView.gameObject.SetActive(true);

        // Must run before the summary view is shown because it fills topScore and topScoreToday.
        recordHiScore();

        scoreSummaryView.showAnimated(this, reason, game, 
            Mathf.RoundToInt(game.score),
            topScore, topScoreToday);

        // The entry fee is scaled by 100 and later truncated to an int string. Example: an
        // EntryCash of 1.5 gives 150, and 20 entry points give 2000; with no match info it stays
        // 0.
        bool isCash = false;
        float entryFee = 0f;
        var matchInfo = TetherSkillzDelegateCommon.lastMatchInfo;
        if (matchInfo != null)
        {
            if (matchInfo.IsCash.HasValue)
            {
                isCash = matchInfo.IsCash.Value;
            }
            if (isCash)
            {
                if (matchInfo.EntryCash.HasValue)
                {
                    entryFee = 100f * (float)matchInfo.EntryCash.Value;
                }
            }
            else if (matchInfo.EntryPoints.HasValue)
            {
                entryFee = 100f * matchInfo.EntryPoints.Value;
            }
        }

        var eventAttributes = new Dictionary<string, object>
        {
            {"score", Mathf.RoundToInt(game.score)},
            {"moves", game.stageMax - game.movesRemain},
            {"board", gameGrid.boardLayout.name},
            {"goals", currentGoal.model.name},
            {"reason", reason.ToString()},
            {"isCash", isCash},
            {"entryFee", ((int)entryFee).ToString()}
        };
        Analytics.track("game Done", eventAttributes);
    }

    /// <summary>
    /// In a multiplayer match the rounded score is reported once the black blocker is shown;
    /// otherwise the home scene is loaded.
    /// </summary>
    public void saveGame()
    {
        audioModel.StopMusic(false);

        GameSession.ActiveGame = game;

        if (MultiplayerModel.IsMatchInProgress())
        {
            TransitionView.ShowBlocker(Colors.black(1f), () => {
                MultiplayerModel.ReportScore(Mathf.RoundToInt(game.score));
            });
        }
        else
        {
            TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black(1f));
        }
    }

    public void startNewGame()
    {
        resetAndBegin();
    }

    public void exitGame()
    {
        TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black(1f));
    }


    /// <summary>
    /// Missing rule keys are passed as -1 to addParams. The session's resulting round time and mode
    /// flags are then copied onto this controller.
    /// </summary>
    private void getGameParameters()
    {
        if (MultiplayerModel.IsMatchInProgress())
        {
            var rules = MultiplayerModel.GetMatchRules();
            if (rules != null)
            {
                float timeVal = Tools.getFloat("RoundTime", rules, -1f);
                int multiVal = Tools.getInt("MultiEntryMode", rules, -1);
                int easyVal = Tools.getInt("EasyTilesOnly", rules, -1);
                game.addParams(timeVal, multiVal, easyVal);
            }
        }
        setRoundTime(game.roundTime);
        isMultiEntryMode = game.isMultiEntry;
        isEasyMode = game.isEasyMode;
    }

    public bool shouldBoardUpdate()
    {
        // True after time runs out or during the post-game animation, even though the timer is
        // paused then, so cascades can finish.
        return timeFlowing || timeEnded || state == State.AnimatingPostGame;
    }

    public bool isTimeFlowing()
    {
        return timeFlowing;
    }

    public bool isMatchInputActive()
    {
        return isInputActive() && state == State.Ready;
    }    

    // Tile input

    public bool useTileSwapInput()
    {
        return MatchGameSolver.ActiveStyle == MatchGameSolver.Style.SwapStyle;
    }

    public void selectTile(Vector2Int cell)
    {
        registerFirstInput();
    }

    /// <summary>
    /// In tap style a tap that marks at least one clear uses up a move and starts the clear
    /// animation; a tap with no clears only shakes the tile. animateClears sets AnimatingClears
    /// before its first yield, so match input is blocked at once.
    /// </summary>
    public void tapTile(Vector2Int cell)
    {
        registerFirstInput();
        
        if (solver.markClearsFromTile(cell) > 0)
        {
            game.nextStage();
            goalView.updateMoves(game.stage);
            matchTimerView.warnMoves(game.stage, currentGoal.model.getMoveLimit(), goalView.getMovePosition());
            StartCoroutine(animateClears());
        }
        else
        {
            gameGrid.shakeTile(cell);
        }
    }


    /// <summary>
    /// Input stays paused from here until either swapReverseFinished or the end of
    /// checkGameComplete restores it.
    /// </summary>
    public void swapStarted()
    {
        registerFirstInput();

        inputPause(true);
        setState(State.SwappingTiles);
        audioModel.PlayRandomPitch(audioModel.tileSwap);
    }

    public void swapReverseFinished()
    {
        setState(State.Ready);
        inputStart();
    }

    /// <summary>
    /// A swap that marks no clears returns false without using a move. A successful swap uses one
    /// move and hands control to animateClears.
    /// </summary>
    public bool swapFinished(Vector2Int cellA, Vector2Int cellB)
    {
        if (solver.markClearsFromTile(cellA, cellB) == 0)
        {
            audioModel.PlayRandomPitch(audioModel.tileSwapFail);
            return false;
        }

        game.nextStage();
        goalView.updateMoves(game.stage);
        matchTimerView.warnMoves(game.stage, currentGoal.model.getMoveLimit(), goalView.getMovePosition());
        StartCoroutine(animateClears());
        return true;
    }

    public void showHintTiles()
    {
        Vector2Int cellA;
        Vector2Int cellB;
        solver.getHintCells(out cellA, out cellB);
        gameGrid.showHintTiles(cellA, cellB);
    }

    // Game end conditions

    private IEnumerator animateClears(bool forceFirst = false)
    {
        setState(State.AnimatingClears);

        gameGrid.clearHints();

        gameGrid.setCascadeActive(active:false);

        int count = solver.getClearCount();
        while (forceFirst || count > 0)
        {
            forceFirst = false; // if forced into a fake pass with 0 clears, don't force on subsequent passes otherwise we'll infinitely loop
            
            yield return solver.triggerMarkedClears();

            goalView.updateGoal();

            do
            {
                gameGrid.refill();
                yield return null;
            }
            while (!gameGrid.isGridStable());
            
            gameGrid.setCascadeActive(active:true);

            count = solver.markClearsAuto();
        }

        // Creepers advance only after the board has fully settled, and their spawn is tracked
        // against the goal.
        if (gameGrid.updateCreepers())
        {
            currentGoal.trackCreeperSpawn(gameGrid);
        }
        gameGrid.startTrackingCreeps();

        game.setComboActive(false);

        yield return checkGameComplete();
    }

    /// <summary>
    /// Loops forever matching and refilling; scoreBoardPowerups stops it with StopCoroutine.
    /// </summary>
    private IEnumerator animateClearsAtEnd()
    {
        while (true)
        {
            solver.markClearsAuto();
            yield return solver.triggerMarkedClears();
            do
            {
                gameGrid.refill();
                yield return null;
            }
            while (!gameGrid.isGridStable());
        }
    }

    /// <summary>
    /// Fires one marked powerup every half second while the background clear loop keeps matching
    /// and refilling. It finishes once the grid has no powerups left and is stable.
    /// </summary>
    private IEnumerator scoreBoardPowerups()
    {
        // enable cascading since we're simulating cascade-chains (which are our only way to get powerup chains near the end)
        gameGrid.setCascadeActive(active:true);

        float triggerFrequency = 0.5f;
        var triggerDelay = new WaitForSeconds(triggerFrequency);

        var clearCoroutine = StartCoroutine(this.animateClearsAtEnd());

        while (gameGrid.hasPowerupTiles() || !gameGrid.isGridStable())
        {
            MatchTile tile = gameGrid.findPowerupTile(marked:true);   // only use marked powerups, because it preserves matches for bonus multipliers
            if (tile == null)
            {
                yield return null;
                continue;
            }

            // trigger the tile to explode
            gameGrid.triggerCell(tile.gridPos, MatchGameGrid.RefillLength.Short, false, false);
            
            // wait between triggers so we can let some chain-reactions have a chance to trigger a connected powerup
            yield return triggerDelay;
        }

        StopCoroutine(clearCoroutine);
    }

    /// <summary>
    /// Example: limit 20 and stage 14 give a bonus length of 6 after a short pause. The counter is
    /// shown at the limit, and scoreMoveBonus is called even when the length is 0 or less.
    /// </summary>
    private IEnumerator scoreExtraMoves()
    {
        game.stageMax = currentGoal.model.getMoveLimit();
        var len = game.stageMax;
        var scoreLen = len - game.stage;
        if (scoreLen > 0)
        {
            yield return new WaitForSeconds(0.333f);
        }

        goalView.updateMoves(len);
        game.scoreMoveBonus(scoreLen);
        matchTimerView.setMatchScoreWithBonus(game.score, MatchTimerView.BonusType.ExtraMoves, 1, goalView.getMovePosition());
        audioModel.Play(audioModel.moveBonus);
    }

    /// <summary>
    /// The win check comes first, so completing the goal on the last move counts as a win rather
    /// than running out of moves. If time has already ended, nothing happens here and
    /// timeoutConfirm finishes the round.
    /// </summary>
    private IEnumerator checkGameComplete()
    {
        goalView.updateGoal();

        if (currentGoal.isComplete(game.stage))
        {
            setState(State.AnimatingPostGame);

            inputPause(true);
            timerPause();

            blockTimeout = true;

            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.GameCompleted);

            // bonus: game complete bonus
            game.scoreObjectiveComplete();

            Vector3 pos;
            if (!goalView.getGoalPosition(-1, out pos))
            {
                pos = goalView.transform.position;
            }
            pos.x = 0; // force this to the center of the screen
            matchTimerView.setMatchScoreWithBonus(game.score, MatchTimerView.BonusType.AllGoalsComplete, 1, pos);
            matchTimerView.spawnGameComplete();
            audioModel.Play(audioModel.goalCompleteAll);
            AudioModel.TriggerImpact(AudioModel.Impact.Medium);

            // wait a per-frame delay until the grid is clear and refilled, or the time runs out
            var timeStart = Time.timeSinceLevelLoad;
            yield return scoreBoardPowerups();

            if (showMoveBonusEarly)
            {
                yield return scoreExtraMoves();
            }

            // let the final animations finish
            var remainingDelay = Mathf.Max(gameEndDelayMin, gameEndDelay - (Time.timeSinceLevelLoad - timeStart));
            if (remainingDelay > 0)
            {
                yield return new WaitForSeconds(remainingDelay);
            }

            confirmEndGame(reasonCode:3);
        }
        else if (currentGoal.isOutOfMoves(game.stage))
        {
            inputPause(true);
            timerPause();

            MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.OutOfMoves);
            matchTimerView.spawnOutOfMoves();
            audioModel.Play(audioModel.gameDoneNoMoves);
            AudioModel.TriggerImpact(AudioModel.Impact.Medium);

            yield return new WaitForSeconds(gameEndDelay);

            confirmEndGame(reasonCode:1);
        }
        else if (!timeEnded)
        {
            // allow looping in case fixing the board creates more matches
            while (solver.checkBoardLocked())
            {
                MatchGameFlavorView.triggerEvent(MatchGameFlavorView.Event.BoardLocked);
                matchTimerView.spawnBoardLocked();
                yield return new WaitForSeconds(gameGrid.lockedBoardClearDelay);
                yield return gameGrid.clearLockedBoard();
                yield return new WaitForSeconds(gameGrid.lockedBoardRefillDelay);
                yield return gameGrid.refillAfterLocked();
            }

            // Ready state and input return only after the board has been unlocked.
            setState(State.Ready);
            inputStart();
        }
    }

    // Developer debug menu below ----------------------------------------------------------

    public void swapSolverStyle()
    {
        bool useFill = (MatchGameSolver.ActiveStyle == MatchGameSolver.Style.FillStyle);
        setSolverStyle(!useFill);
        resetAndBegin();
    }

    private void setSolverStyle(bool setFillStyle)
    {
        PlayerPrefs.SetInt("MATCH_USE_FILL_SOLVER", setFillStyle ? 1 : 0);
        // Passes true to the spawner for swap style and false for fill style.
        MatchTileSpawner.instance.setShapeCount(setFillStyle == false);

        if (setFillStyle)
        {
            MatchGameSolver.ActiveStyle = MatchGameSolver.Style.FillStyle;
            solver = fillSolver;

            if (inputStyleLabel != null)
            {
                inputStyleLabel.text = "TAP";
            }
        }
        else
        {
            MatchGameSolver.ActiveStyle = MatchGameSolver.Style.SwapStyle;
            solver = runSolver;

            if (inputStyleLabel != null)
            {
                inputStyleLabel.text = "SWAP";
            }
        }
    }

    /// <summary>
    /// A layout not found in the catalog counts as index 0, so the next board becomes 1. Stepping
    /// past the last index wraps to 0. Example: 5 layouts at index 4 gives 0.
    /// </summary>
    public void nextBoard()
    {
        suppressPregame = true;

        this.debugLayout = null;

        if (useBoardLayout < 0)
        {
            useBoardLayout = activeCatalog.getLayoutIndex(gameGrid.boardLayout);
            if (useBoardLayout < 0)
            {
                useBoardLayout = 0;
            }
        }

        this.useBoardLayout++;
        if (useBoardLayout >= activeCatalog.layouts.Length)
        {
            useBoardLayout = 0;
        }

        rebuildBoardLayout();
    }

    /// <summary>
    /// Stepping below 0 wraps to the last layout. Example: 5 layouts at index 0 gives 4.
    /// </summary>
    public void prevBoard()
    {
        suppressPregame = true;

        debugLayout = null;

        if (useBoardLayout < 0)
        {
            useBoardLayout = activeCatalog.getLayoutIndex(gameGrid.boardLayout);
            if (useBoardLayout < 0)
            {
                useBoardLayout = 0;
            }
        }

        this.useBoardLayout--;
        if (useBoardLayout < 0)
        {
            useBoardLayout = activeCatalog.layouts.Length - 1;
        }

        rebuildBoardLayout();
    }

    /// <summary>
    /// setupGrid picks the layout now at useBoardLayout along with a new goal. resetAndBegin then
    /// restarts, skipping the pregame animation because both callers set suppressPregame.
    /// </summary>
    private void rebuildBoardLayout()
    {
        gameGrid.resetBoard();
        setupGrid();
        resetAndBegin();
    }
}
