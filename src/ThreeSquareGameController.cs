/*
 * Runs one timed round of a sliding-number puzzle on top of the timer and input gating inherited
 * from TimedGameController. Awake binds the shared session, solver and grid. Start reads match
 * rules and then either shows help or starts the round, and beginGame deals the opening shapes
 * before it enables input. Each successful drop on the grid triggers spawnNextShape, which places
 * the queued shape, queues another and asks the solver whether any move remains. Pause, help,
 * end-game and ad callbacks all toggle the inherited input and timer flags together with the grid
 * colour, and confirmEndGame records scores and opens the summary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ThreeSquareGameController : TimedGameController, IGameControllerDelegate, IInstructionViewDelegate, IAdDisplayDelegate, ISlidingGameDelegate, IAudioPanelDelegate, ITimerViewDelegate
{
    /// <summary>
    /// Static handle set in Awake; the last controller to wake overwrites it.
    /// </summary>
    public static ThreeSquareGameController instance;
    /// <summary>
    /// Taken from ThreeSquareGameSession.ActiveGame, which is created only when that slot is empty.
    /// </summary>
    public ThreeSquareGameSession game;

    public bool layoutTall = true;

    public int gridRows = 4;
    public int gridCols = 4;

    public float cubeW = 100f;
    public float cubeH = 100f;

    public InstructionsView helpView;
    public ScoreSummaryView scoreSummaryView;
    public AlertDialog endGameDialog;
    public AlertDialog pauseGameDialog;

    public float gameEndDelay = 2f;
    public float gameStartDelayStep = .2f;

    /// <summary>
    /// Built in Awake against gameGrid and queried after every spawn to detect the no-moves ending.
    /// </summary>
    ThreeSquareSolver solver;

    public ThreesqAudioModel audioModel;
    public AudioPanel audioPanel;
    public SlidingGameGrid gameGrid;

    public float blockW;
    public float blockH;

    public UnityEngine.UI.GridLayoutGroup gridLayout;
    public UnityEngine.UI.GridLayoutGroup nextLayout;

    public Vector2 cubeSize;
    public Vector2 cubeSpacing;

    public RectTransform scorePanel;

    public GameObject inPlayPanel;

    public float gridWidthPct = 95f;
    public float gridHeightPct = 95f;

    public float gridWidthPctWide = 95f;
    public float gridHeightPctWide = 22f;

    /// <summary>
    /// Number of cells that must fit across the limiting dimension; computeBlockSize divides by it.
    /// </summary>
    public float fitCubeStackCount = 5;

    /// <summary>
    /// Stays false until the first drag; while it is false, Update keeps refilling the timer's
    /// grace buffer so the clock does not run.
    /// </summary>
    public bool firstInput = false;

    /// <summary>
    /// Set as soon as beginGame starts, before its delay, so instructionsDone and appResumed treat
    /// the round as under way.
    /// </summary>
    public bool gameBegun = false;

    public bool showInstructions = true;

    /// <summary>
    /// Best score for the current calendar day, read from PlayerPrefs and reset to 0 when the
    /// stored day or year differs from today.
    /// </summary>
    private int topScoreToday;

    void Awake()
    {
        instance = this;
        Input.multiTouchEnabled = false;

        // Reuse any session left in the static slot; setDefaultParams then reapplies the defaults,
        // and match rules are layered on later in Start through getGameParameters.
        if (ThreeSquareGameSession.ActiveGame == null)
        {
            ThreeSquareGameSession.ActiveGame = new ThreeSquareGameSession();
        }

        game = ThreeSquareGameSession.ActiveGame;
        game.setDefaultParams();

        AudioModel.loadSettings();
        audioPanel.init(this);

        solver = new ThreeSquareSolver();
        solver.setupGrid(gameGrid);

        timerView.setDelegate(this);
        // prepareView sets the timer from the default round time; if match rules change that time
        // in Start, the new value takes effect at the timerReset inside beginGame.
        prepareView();
    }

    void Start()
    {
        getGameParameters();
        setupGameGrid();
        computeBlockSize();
        timerView.warmup();
        DeviceMonitor.onResolutionChanged += resolutionChanged;
        DeviceMonitor.onOrientationChanged += orientationChanged;

        // getGameParameters has just recomputed showInstructions from the help-seen counter, and
        // viewHelp has to be forced because input is not active yet.
        if (showInstructions)
        {
            viewHelp(true);
        }
        else
        {
            hideHelp(false);
            // Input stays off through the one-second delay and the opening deal; beginGame turns
            // it on at the end.
            inputPause();
            StartCoroutine(beginGame(1f));
        }
    }

    void setupGameGrid()
    {
        gameGrid.audioModel = audioModel;
        gameGrid.setupGrid(this, gridCols, gridRows);
        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Paused);
    }

    void Update()
    {
        if (!firstInput)
        {
            // Holding the buffer at two frames' worth means updateTimer subtracts one frame and
            // still leaves a positive buffer, so timeNow does not move until the first drag.
            // Example: at 0.016s per frame the buffer is 0.032, drops to 0.016 and is refilled on
            // the next frame.
            timeBuffer = Time.deltaTime * 2;
        }
        if (timeFlowing)
        {
            updateTimer();
        }

        // Space pauses the Editor via Debug.Break; in a player build the call does nothing.
        if (Input.GetKeyDown("space"))
        {
            Debug.Break();
        }
    }

    void OnDisable()
    {
        // Removes the handlers that Start subscribed.
        DeviceMonitor.onResolutionChanged -= resolutionChanged;
        DeviceMonitor.onOrientationChanged -= orientationChanged;
    }

    //////////////////////////////////////////
    //     Device/OS INTERACTION            //

    void resolutionChanged(Vector2 resolution)
    {
        // Cell sizes depend on the current rect sizes, so they are recomputed whenever the
        // resolution changes.
        computeBlockSize();
    }

    void orientationChanged(DeviceOrientation orientation)
    {
    }

    //////////////////////////////////////////
    //       GLOBAL GAME FUNCTIONS          //

    override protected void timeout()
    {
        // Called from updateTimer when the clock reaches 0. The grid shows Done, and the summary
        // opens after gameEndDelay seconds with the complete reason.
        inputPause();
        timerPause();

        timerView.spawnGameComplete();
        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Done);

        StartCoroutine(Anims.delay(gameEndDelay, delegate ()
        {
            confirmEndGame(GameSession.REASON_COMPLETE);
        }));
    }

    //////////////////////////////////////////
    //       PAUSE/RESUME GAME-APP EVENTS   //

    override protected void appPaused()
    {
        // While help or the score summary is on screen the game is already halted, so both the
        // base bookkeeping and the pause dialog are skipped.
        if (helpView != null && helpView.gameObject.activeInHierarchy || scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy)
        {
            return;
        }
        base.appPaused();
        audioModel.PauseMusic(false);

        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show(false);
    }

    override protected void appResumed()
    {
        if (helpView != null && helpView.gameObject.activeInHierarchy || scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy)
        {
            return;
        }
        // Clearing these stops the base class from restarting input and timer by itself; if a
        // round has begun, requestUnpauseGame resumes both and closes the pause dialog shown on
        // suspend.
        timeResumeOnForeground = false;
        inputResumeOnForeground = false;
        base.appResumed();
        if(gameBegun)
        {
            requestUnpauseGame();
        }
    }

    public void audioPanelShown()
    {
        // Input is paused with allowResume false while the audio panel is open; inputStart reopens
        // it unconditionally when the panel closes.
        inputPause(false);
    }

    public void audioPanelHidden()
    {
        inputStart();
    }

    public void requestPauseGame()
    {
        // Refuses while input is off, which covers the opening deal, open dialogs and the end of a
        // round.
        if (!this.isInputActive())
        {
            return;
        }
        audioModel.Play(audioModel.buttonTapped);
        audioModel.PauseMusic(false);
        
        inputPause();
        timerPause();

        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show();
        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Paused);
    }

    public void requestUnpauseGame()
    {
        // Restarts input and timer whatever their state was before the pause, and also closes any
        // end-game dialog stacked on top.
        inputStart();
        timerStart();
        audioModel.Play(audioModel.buttonTapped);
        audioModel.ResumeMusic(true);

        if (endGameDialog.gameObject.activeInHierarchy == true)
        {
            endGameDialog.hide(false);
        }
        pauseGameDialog.hide();
        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Ready);
    }

    //////////////////////////////////////////
    //          VIEW PREPARATION            //

    void computeBlockSize()
    {
        // Cell size is the smaller of two limits: the width share of the visible area divided into
        // fitCubeStackCount cells, and the shorter side of the grid share divided the same way and
        // floored. Example: an area 1000 wide at 95% gives visW 950 and cubes of 190; a tall grid
        // rect of 800x900 gives 760x855, limit 152, so cubes become 152. Spacing is the leftover
        // width (50) over fitCubeStackCount+2 (7), floored to 7.
        RectTransform area = (RectTransform) transform;
        Rect visAreaRect = area.rect;
        float w = Screen.width;
        float h = Screen.height;

        RectTransform gridRT = (RectTransform)gameGrid.transform;

        if (layoutTall)
        {
            h = Mathf.Clamp01(gridHeightPct / 100f) * gridRT.rect.height;
            w = Mathf.Clamp01(gridWidthPct / 100f) * gridRT.rect.width;
        }
        else
        {
            h = Mathf.Clamp01(gridHeightPctWide / 100f) * gridRT.rect.height;
            w = Mathf.Clamp01(gridWidthPctWide / 100f) * gridRT.rect.width;
        }

        float visW = Mathf.Clamp01(gridWidthPct / 100f) * visAreaRect.width;

        cubeW = cubeH = visW / fitCubeStackCount;

        float minSpace = Mathf.Min(w, h) / fitCubeStackCount;
        if (cubeW > minSpace)
        {
            cubeW = cubeH = Mathf.Floor(minSpace);
        }

        cubeSize = new Vector2(cubeW, cubeH);
        float marginW = (visAreaRect.width - visW) / (fitCubeStackCount + 2);
        cubeSpacing = new Vector2(Mathf.Floor(marginW), Mathf.Floor(marginW));

        gridLayout.cellSize = cubeSize;
        gridLayout.spacing = cubeSpacing;

        nextLayout.cellSize = cubeSize;
        nextLayout.spacing = cubeSpacing;

        // Both layout groups and the grid get the same size and spacing, so the board and the
        // next-shape area line up.
        gameGrid.setGridSize(cubeSize, cubeSpacing);
    }

    void prepareView()
    {
        if (helpView != null)
        {
            helpView.gameObject.SetActive(false);
        }

        // Runs from Awake, so the HUD shows stage 0, score 0 and a full clock before Start.
        timerView.setStage(0, false);
        timerView.setScore(0, false);
        setRoundTime(game.roundTime);
        timerReset();
    }

    void resetAndBegin()
    {
        // Clearing firstInput freezes the clock again until the next first drag. The grid is
        // rebuilt and leftover spawner shapes are discarded before a fresh deal with no delay.
        firstInput = false;
        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Paused);
        setupGameGrid();
        audioModel.StopMusic(false);
        SlidingShapeSpawnerView.instance.clearShapes();
        StartCoroutine(beginGame(0f));
    }

    IEnumerator beginGame(float delay)
    {
        gameBegun = true;

        if (delay > 0)
            yield return new WaitForSeconds(delay);

        audioModel.PlayMusic(audioModel.music, true);

        timerView.setStage(0, false);
        timerReset();
        game.resetScore();
        timerView.setScore(game.score, false);
        timerStart();

        SlidingShapeSpawnerView spawner = SlidingShapeSpawnerView.instance;
        spawner.setCellSize(cubeSize, cubeSpacing);

        // Deals eight opening shapes with a spawn maximum of 20, one every gameStartDelayStep
        // seconds, each placed on the board with the board spawn sound.
        int numShapes = 8;
        int startingMax = 20; 
        for (int i = 0; i < numShapes; i++)
        {
            spawner.spawnNextShape(startingMax);
            SlidingShape shape = spawner.getNextShape(true);
            shape.transform.SetParent(inPlayPanel.transform, true);
            shape.transform.localScale = Vector3.one;
            gameGrid.addShape(shape, true, 0);
            gameGrid.updateIndicators();
            playShapeSpawn(shape.faceValue, false);
            yield return new WaitForSeconds(gameStartDelayStep);
        }
        // Queues the first next-shape for the player; spawnNextShape hands it over on the first
        // drop.
        spawner.spawnNextShape(startingMax, true);

        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Ready);
        // Input opens only after the deal finishes, so isInputActive refuses drags made during the
        // animation.
        inputStart();
    }

    /// <summary>
    /// Maps a face value to a sound index: 1 gives 0, 2 gives 1, and any other value gives 2 plus
    /// the value divided by 3 in integer division, for example 3 gives 3, 6 gives 4 and 12 gives 6.
    /// side chooses between the side-spawn and board-spawn clip sets.
    /// </summary>
    void playShapeSpawn(int shapeValue, bool side = true)
    {
        int soundIndex = 0;
        switch (shapeValue)
        {
            case 1:
                soundIndex = 0;
                break;
            case 2:
                soundIndex = 1;
                break;
            case 3:
            default:
                soundIndex = 2 + Mathf.FloorToInt(shapeValue/3);
                break;
        }

        if (side)
        {
            audioModel.Play(audioModel.tileSpawnedSide, soundIndex);
        }
        else
        {
            audioModel.Play(audioModel.tileSpawnedBoard, soundIndex);
        }
    }

    //////////////////////////////////////////
    //             GAME INTERACTION         //

    public Transform getAnimationPanel()
    {
        return inPlayPanel.transform;
    }

    /// <summary>
    /// Returns false to refuse a drag while input is inactive; otherwise it records the first
    /// input, which lets the clock start counting.
    /// </summary>
    public bool beginDrag(SlidingGameGrid grid)
    {
        if (!isInputActive())
        {
            return false;
        }
        firstInput = true;

        grid.beginDrag();
        return true;
    }
    public void dragGrid(SlidingGameGrid grid)
    {
        if (!isInputActive())
        {
            return;
        }
        grid.drag();
    }

    public void dropGrid(SlidingGameGrid grid)
    {
        if (!isInputActive())
        {
            // A drop while input is off still releases the grid, with true passed, so a drag begun
            // earlier is ended.
            grid.releaseGrid(true);
            return;
        }
        if(gameGrid.dropGrid())
        {
            //if true, a target was dropped, so spawn a new shape
            spawnNextShape();
        }
    }

    /// <summary>
    /// Each scoring callback updates the session score and animates the HUD score from the given
    /// position.
    /// </summary>
    public void scoreSpawn(int value, Vector3 pos)
    {
        game.scoreSpawn(value);
        timerView.setScore(game.score, true, pos);
    }

    public void scoreMerge(int value, Vector3 pos)
    {
        game.scoreMerge(value);
        timerView.setScore(game.score, true, pos);
    }

    public void scoreHighValue(int value, Vector3 pos)
    {
        game.scoreHighVal(value);
        timerView.setScore(game.score, true, pos);
    }

    public void warnTime(int mins, int secs)
    {
        // With under a minute left (mins at 0) the grid bounces with argument 1, otherwise with 0.
        if (mins <= 0)
        {
            gameGrid.bounceGrid(1);
        }
        else
        {
            gameGrid.bounceGrid(0);
        }
    }

    public void hideHelp(bool animated)
    {
        if (helpView == null) { return; }

        helpView.gameObject.SetActive(false);
    }

    public void viewHelp(bool forced = false)
    {
        // Without forced, help opens only while input is active, so it cannot interrupt the deal
        // or a dialog.
        if (helpView == null || !isInputActive() && !forced) { return; }

        inputPause();
        timerPause();
        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Paused);

        LoadingScreenView.Hide(true);

        // Each showing raises the help-seen counter, and getGameParameters auto-shows help only
        // while that counter is 0.
        int count = PlayerPrefs.GetInt("FTUE_seen_countingcube", 0);
        PlayerPrefs.SetInt("FTUE_seen_countingcube", (count + 1));

        showInstructions = false;

        helpView.showInstructions(this);
    }

    public void instructionsDone()
    {
        // The first dismissal starts the round; later ones resume the paused round.
        if (!gameBegun)
        {
            StartCoroutine(beginGame(0f));
        }
        else
        {
            gameGrid.setGridColor(SlidingGameGrid.GridColorState.Ready);
            inputStart();
            timerStart();
        }
    }

    void spawnNextShape()
    {
        SlidingShapeSpawnerView spawner = SlidingShapeSpawnerView.instance;
        // Stops any spawn still in progress so the queued shape can be taken now; if none is
        // queued, one is spawned on the spot using the grid's current maximum value.
        spawner.StopAllCoroutines();
        SlidingShape shape = spawner.getNextShape(true);
        if (shape == null) //in case it's taking a while to get next shape spawned, spawn one to make sure something in there
        {
            spawner.spawnNextShape(gameGrid.maxValue, true);
            shape = spawner.getNextShape(true);
        }
        if (shape == null)
        {
            Debug.Log("ERROR: Failed to spawn a new shape");
        }
        else
        {
            shape.transform.SetParent(inPlayPanel.transform, true);
            shape.transform.localScale = Vector3.one;
            gameGrid.addShape(shape, false, 1);
            gameGrid.updateIndicators();
            
            playShapeSpawn(shape.faceValue);

            // Queues the next shape straight away so the following drop has one ready.
            spawner.spawnNextShape(gameGrid.maxValue, true);
        }

        // The solver is consulted after every drop, even if spawning failed; when it reports no
        // moves, the round ends after gameEndDelay with the no-moves reason.
        if (solver.checkGameComplete())
        {
            //no moves available, so hint and confirm
            inputPause();
            timerPause();
            gameGrid.setGridColor(SlidingGameGrid.GridColorState.Done);
            timerView.spawnOutOfMoves();
            audioModel.Play(audioModel.cantPlace);
            StartCoroutine(Anims.delay(gameEndDelay, delegate ()
            {
                confirmEndGame(GameSession.REASON_NO_MOVES);
            }));
        }
    }

    //////////////////////////////////////////
    //              MENU/GAME ACTION        //

    public void requestEndGame()
    {
        if (!this.isInputActive()) { return; }

        audioModel.Play(audioModel.buttonTapped);
        inputPause();
        timerPause();
        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Paused);

        endGameDialog.gameObject.SetActive(true);
        endGameDialog.show();
    }

    public void cancelEndGame()
    {
        // Resumes input and timer unconditionally, undoing what requestEndGame paused.
        inputStart();
        timerStart();
        audioModel.Play(audioModel.buttonTapped);

        endGameDialog.hide();
        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Ready);
    }

    /// <summary>
    /// Rounds the score, raises the stored all-time high if it is beaten, and returns that high.
    /// Today's best resets to 0 when the stored day-of-year or year differs from now, and it is
    /// rewritten with today's stamp only when beaten; for example, a stored day 40 with today at
    /// day 41 makes any positive score today's best.
    /// </summary>
    private int recordHiScore()
    {
        int hiScoreShow = PlayerPrefs.GetInt("HIGHSCORE_countingcube", 0);
        int intScore = Mathf.RoundToInt(game.score);
        if (hiScoreShow < intScore)
        {
            hiScoreShow = intScore;
            PlayerPrefs.SetInt("HIGHSCORE_countingcube", intScore);
        }

        System.DateTime cur = System.DateTime.Now;
        int day = PlayerPrefs.GetInt("ThreeSQ_TopScoreTodayDay", -1);
        int year = PlayerPrefs.GetInt("ThreeSQ_TopScoreTodayYear", -1);
        int nDayOfYear = cur.DayOfYear;
        int nYear = cur.Year;
        if (nDayOfYear != day || nYear != year)
        {
            topScoreToday = 0;
        }
        else
            topScoreToday = PlayerPrefs.GetInt("ThreeSQ_TopScoreToday");

        if (topScoreToday < intScore)
        {
            topScoreToday = intScore;
            PlayerPrefs.SetInt("ThreeSQ_TopScoreToday", topScoreToday);
            PlayerPrefs.SetInt("ThreeSQ_TopScoreTodayDay", nDayOfYear);
            PlayerPrefs.SetInt("ThreeSQ_TopScoreTodayYear", nYear);
        }
        return hiScoreShow;
    }

    public void confirmEndGame(int reasonCode = -1)
    {
        // Pauses input and timer itself, so it does not rely on the caller having done so.
        inputPause();
        timerPause();
        gameGrid.setGridColor(SlidingGameGrid.GridColorState.Done);

        if (endGameDialog.gameObject.activeSelf)
        {
            endGameDialog.hide();
        }

        // Each reason code picks a closing sound and the enum passed to the summary; unrecognised
        // codes play the manual sound and report Unknown.
        GameSession.EndGameReason reason = 0;
        switch (reasonCode)
        {
            case GameSession.REASON_TIMEOUT:
                audioModel.Play(audioModel.gameDoneTimeout);
                reason = GameSession.EndGameReason.Timeout;
                break;
            case GameSession.REASON_NO_MOVES:
                audioModel.Play(audioModel.gameDoneNoMoves);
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
        // recordHiScore runs as an argument, and C# evaluates arguments left to right, so
        // topScoreToday is already updated when the next argument reads it.
        scoreSummaryView.show(this, reason, Mathf.RoundToInt(game.score), 0, 0, recordHiScore(), this.topScoreToday);

        // The entry fee sent to analytics is the last match's cash or points entry times 100, cast
        // to int; it stays 0 when there is no match info or the relevant value is missing.
        bool isCash = false;
        float entryFee = 0;
        if (TetherSkillzDelegateCommon.lastMatchInfo != null)
        {
            if (TetherSkillzDelegateCommon.lastMatchInfo.IsCash.HasValue)
            {
                isCash = TetherSkillzDelegateCommon.lastMatchInfo.IsCash.Value;
            }
            if (isCash)
            {
                if (TetherSkillzDelegateCommon.lastMatchInfo.EntryCash.HasValue)
                {
                    entryFee = ((float)TetherSkillzDelegateCommon.lastMatchInfo.EntryCash.Value) * 100;
                }
            }
            else
            {
                if (TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints != null)
                {
                    entryFee = (TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints.Value) * 100;
                }
            }
        }

        Analytics.track("game Done", "score", Mathf.RoundToInt(game.score), "isCash", isCash, "entryFee", ((int)entryFee).ToString());
    }

    public void saveGame()
    {
        audioModel.StopMusic(false);
        GameSession.ActiveGame = game;

        // Inside a match the rounded score is reported behind a white blocker; otherwise the home
        // scene loads.
        if (MultiplayerModel.IsMatchInProgress())
        {
            TransitionView.ShowBlocker(Colors.white(), delegate
            {
                MultiplayerModel.ReportScore(Mathf.RoundToInt(game.score));
            });
        }
        else
        {
            TransitionView.LoadScene(true, AppModel.HomeScene, Colors.white());
        }
    }

    public void startNewGame()
    {
        // The new round starts from the ad callbacks, since adHidden and adFailed both call
        // resetAndBegin.
        Ads.Instance.showInterstitial(this);
    }

    public void exitGame()
    {
        TransitionView.LoadScene(true, AppModel.HomeScene, Colors.white());
    }

    //////////////////////////////////////////
    //             SERVER INTERACTION       //

    void getGameParameters()
    {
        if (MultiplayerModel.IsMatchInProgress())
        {
            Dictionary<string, string> rules = MultiplayerModel.GetMatchRules();
            if (rules != null)
            {
                // Missing rule keys come through as -1.
                float rt = Tools.getFloat("RoundTime", rules, -1);
                float svs = Tools.getFloat("ScoreSpawnValue", rules, -1);
                float svm = Tools.getFloat("ScoreMergeValue", rules, -1);
                float svh = Tools.getFloat("ScoreHighValue", rules, -1);

                game.addParams(rt, svs, svm, svh);
            }
        }

        // Reapplies the round time, which the match rules may have just changed.
        setRoundTime(game.roundTime);

        int val = PlayerPrefs.GetInt("FTUE_seen_countingcube", 0);
        // Help shows automatically only when the counter has never been raised.
        showInstructions = (val <= 0);

        System.DateTime cur = System.DateTime.Now;
        // The same day check as recordHiScore, but with 0 instead of -1 as the default for a
        // missing value.
        int day = PlayerPrefs.GetInt("ThreeSQ_TopScoreTodayDay", 0);
        int year = PlayerPrefs.GetInt("ThreeSQ_TopScoreTodayYear", 0);
        int nDayOfYear = cur.DayOfYear;
        int nYear = cur.Year;
        if (nDayOfYear != day || nYear != year)
        {
            topScoreToday = 0;
        }
        else
        {
            topScoreToday = PlayerPrefs.GetInt("ThreeSQ_TopScoreToday", 0);
        }
    }
    //////////////////////////////////////////
    //            AD INTERACTION            //

    public void adShown()
    {
        // Freezes music, input and clock while the interstitial is on screen.
        audioModel.PauseMusic(false);
        inputPause();
        timerPause();
    }

    public void adHidden()
    {
        resetAndBegin();
    }

    public void adFailed()
    {
        resetAndBegin();
    }
}
