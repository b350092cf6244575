/*
 * Runs one timed bubble-shooter round: it sets up the grid, cannon and theme, reacts to shots,
 * collisions and combos, and ends the game with scoring and a summary. Awake and Start build the
 * session, solver and grid, then beginGame themes the board, fills the starting rows and loads the
 * cannon. The cannon and grid call back into bubbleCollided, processCombinations, killShape and
 * gridFilled, which update score, streak and combo meter and refill the hopper through
 * advanceStageCounter. Every ending path goes through delayedEndGame to confirmEndGame, which
 * waits for combo scoring to finish. The flags gameBegun, gameEnded, gameComboCounting, outOfMoves
 * and firstInput are the state these steps share.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

using Sirenix.OdinInspector;

public class BubbleCubeGameController : TimedGameController
	, IGameControllerDelegate
	, IInstructionViewDelegate
    , IAdDisplayDelegate
    , IBubbleGameDelegate
    , IAudioPanelDelegate
{
    /// <summary>
    /// Set in Awake to the most recently awakened controller.
    /// </summary>
    public static BubbleCubeGameController instance;
    /// <summary>
    /// The shared session from BubbleCubeGameSession.ActiveGame; it holds score, streak, stage and
    /// round parameters for this controller.
    /// </summary>
    public BubbleCubeGameSession game;

    public BubbleComboMeter comboMeter;
    public BubbleTimerView bubbleTimerView;
    public BubblePregameToaster pregameView;
    public BubbleAudioModel audioModel;
    public AudioPanel audioPanel;
    public InstructionsView helpView;
    public BubbleScoreSummaryView scoreSummaryView;

	public BubbleThemedAlertDialogView endGameDialog;
	public BubbleThemedAlertDialogView pauseGameDialog;

    public Color transitionViewColor;

    BubbleCubeSolver solver;

    /// <summary>
    /// Chosen in the inspector; Update compares it with currentGameplayVariant and reapplies the
    /// variant whenever they differ, so it can be switched while playing.
    /// </summary>
    [FoldoutGroup("Settings")]
    [ValueDropdown("gameplayVariants")]
    public VariantEnum gameplayVariant;
    /// <summary>
    /// The variant last applied by updateCurrentGameplayVariant.
    /// </summary>
    VariantEnum currentGameplayVariant;
    /// <summary>
    /// Labels and values offered by the inspector dropdown for gameplayVariant.
    /// </summary>
    ValueDropdownList<VariantEnum> gameplayVariants = new ValueDropdownList<VariantEnum>
    {
        {"Default", VariantEnum.DefaultCombo},
        {"Dlayed Combo UX", VariantEnum.DelayedCombo},
        {"Snappy Combo UX", VariantEnum.SnappyCombo},
    };

    /// <summary>
    /// These four settings and advanceDelay are overwritten by updateCurrentGameplayVariant at the
    /// start of each game, so inspector edits to them do not survive into play.
    /// </summary>
    [FoldoutGroup("Settings")]
    public bool snapToPosition;
    [FoldoutGroup("Settings")]
    public bool showShapeComboGlows;
    [FoldoutGroup("Settings")]
    public float processComboDelay = 0.2f;
    [FoldoutGroup("Settings")]
    public float advanceDelay = 0.25f;
    [FoldoutGroup("Settings")]
    public float scaleUpFactor = 1.0f;

    [FoldoutGroup("Theme Assets")]
    public Sprite[] cannonSprites;
    [FoldoutGroup("Theme Assets")]
    public Sprite[] panelSprites;
    [FoldoutGroup("Theme Assets")]
    public Sprite[] hopperSprites;
    [FoldoutGroup("Theme Assets")]
    public Sprite[] gridBackgroundSprites;
    [FoldoutGroup("Theme Assets")]
    public Sprite[] colorsBackgroundSprites;
    [FoldoutGroup("Theme Assets")]
    public Sprite[] backgroundSprites;
    [FoldoutGroup("Theme Assets")]
    public Sprite[] windowPanelSprites;
    [FoldoutGroup("Theme Assets")]
    public Color[] separatorColors;
    [FoldoutGroup("Theme Assets")]
    public ColorTheme[] colorThemes;

    public Image gridBackgroundImage;
    public Image colorsBackgroundImage;
    public Image backgroundImage;
    public Image hopperBarImage;
    public BubbleGameGrid gameGrid;
    public BubbleCannon cannon;

    /// <summary>
    /// While game.stage is below this, stages are taken in order from the per-stage arrays instead
    /// of at random.
    /// </summary>
    public int easyStages = 2;
    
    /// <summary>
    /// Number of grid rows filled with random shapes at the start of each game.
    /// </summary>
    public int startRows = 10;
    public int gridRows = 16;
    public int gridCols = 10;

    public Vector2 cubeSize;
    public Vector2 cubeSpacing;

    /// <summary>
    /// Parallel to bubblesNeededPerStage: the same stage index reads both, so this array must be at
    /// least as long.
    /// </summary>
    public int[] bubblesPerStage;
    /// <summary>
    /// Combo meter slots needed per stage; its length sets the range of random stage indices.
    /// </summary>
    public int[] bubblesNeededPerStage;

    public float gameEndDelay = 2;

    /// <summary>
    /// Upper bound on grid colors; setupGameGrid also caps it by the theme's key color count.
    /// </summary>
    public int maxGameColors = 6;

    public float scorePopDelay = 0.05f;

    public GameObject inPlayPanel;

	public bool showInstructions = true;
    public bool gameBegun;
	public bool gameEnded;
    public bool gameComboCounting;
    public bool outOfMoves;
    /// <summary>
    /// Set by fireBubble on the first shot; beginGame waits on it before starting the timer.
    /// </summary>
    public bool firstInput;

    public float gameScoreAfterCombo;
    public float gameEndScore;
    public float bubblePlaceSpeed = 0.2f;
    public Anims.Modes bubblePlaceMode = Anims.Modes.EaseOut;

    /// <summary>
    /// Starts at float.MaxValue so the first updateTimer call always sends a countdown signal.
    /// </summary>
    private float lastCountDownTime = float.MaxValue;

    /// <summary>
    /// Logs one hundred values from the shared random source, each scaled to several integer
    /// ranges, with the processor type.
    /// </summary>
    void TestRandom() {
        Debug.LogFormat("TEST RAND on system: {0}", SystemInfo.processorType);
        for (int i = 0; i < 100; i++) {
            float x = MultiplayerModel.Random.Value();
            int imax = (int)(x * int.MaxValue);
            int i1k = (int)(x * 1000f);
            int i1m = (int)(x * 1000000f);
            int i1b = (int)(x * 1000000000f);

            Debug.LogFormat("DEBUG RAND {0} = {1} as int 1k[{2}] 1m[{3}] 1b[{4}] max[{5}]", i, x, i1k, i1m, i1b, imax);
        }
    }

	/// <summary>
	/// Runs before Start; it reuses an existing active session if one is present, but still resets
	/// it to default parameters.
	/// </summary>
	void Awake() {
        gameBegun = false;

        instance = this;
        UnityEngine.Input.multiTouchEnabled = false;

        if (BubbleCubeGameSession.ActiveGame == null) { BubbleCubeGameSession.ActiveGame = new BubbleCubeGameSession(); }
        game = BubbleCubeGameSession.ActiveGame;
        // Match rules are added on top of these defaults later in getGameParameters.
        game.setDefaultParams();

        AudioModel.loadSettings();
        audioPanel.init(this);

        solver = new BubbleCubeSolver();
        solver.setupGrid(gameGrid);
        
        cannon.gameDelegate = this;

        prepareView();
	}

    /// <summary>
    /// Order matters: match parameters must be read before the grid is sized and built, and warmups
    /// run before the first game spawns anything.
    /// </summary>
    void Start() {
        if (GlobalContext.SignalManager == null) {
            GlobalContext.RegisterSignals(new BubbleSignalContext()); 
        }

        getGameParameters();

        computeBlockSize();
        setupGameGrid();

        BubbleSpawnerView.instance.warmup();
        bubbleTimerView.warmup();
        FX.instance.warmup();

        // Frames the camera on the grid, the cannon and the first seed color image.
        BubbleCamera.Instance.showGrid(gameGrid, cannon.gameObject, gameGrid.seedColors[0].gameObject);

        // These subscriptions are removed in OnDisable.
        DeviceMonitor.onResolutionChanged += resolutionChanged;
        DeviceMonitor.onOrientationChanged += orientationChanged;

        // First-time players see the forced instructions and the game starts from
        // instructionsDone; otherwise the game starts directly with input paused until beginGame
        // calls inputStart.
        if (showInstructions) { 
            viewHelp(true); 
        } else { 
            hideHelp(false);
            inputPause(true);
            StartCoroutine(beginGame()); 
        }
	}

    /// <summary>
    /// Called in Start and again in beginGame after the theme colors are set, because the color
    /// count depends on the active theme's key colors.
    /// </summary>
    void setupGameGrid() {
        gameGrid.setupGrid(this, gridCols, gridRows);
        ColorTheme colorTheme = ColorController.instance.getTheme();
        // With maxGameColors 6 and a theme of five key colors, the grid gets five colors.
        gameGrid.setColors(Mathf.Min(maxGameColors, colorTheme.keyColors.Length));
    }

    void Update () {
        // Until the first shot, keeps timeBuffer at twice the frame time.
        if (!firstInput) { timeBuffer = Time.deltaTime * 2; }
        if (gameplayVariant != currentGameplayVariant) {
            updateCurrentGameplayVariant();
        }

        if (timeFlowing) { updateTimer(); }

        // After the game ends the score can still rise; each rise refreshes the summary and
        // records the high score again.
        if (gameEnded && gameEndScore < game.score) {
            gameEndScore = game.score;
            scoreSummaryView.updateScore(Mathf.RoundToInt(game.score), recordHiScore());
        }
	}

    void OnDisable () {
        DeviceMonitor.onResolutionChanged -= resolutionChanged;
        DeviceMonitor.onOrientationChanged -= orientationChanged;
    }

    bool updateLayoutDirection () {
        return false;
    }

    void resolutionChanged (Vector2 resolution) {
    }

    void orientationChanged (DeviceOrientation orientation) {
    }

    /// <summary>
    /// Called by the base timer when time runs out; input and timer stop at once, and the game ends
    /// after gameEndDelay.
    /// </summary>
    protected override void timeout () {
        inputPause(true);
        timerPause();
        bubbleTimerView.spawnTimesUp();
        StartCoroutine(delayedEndGame(GameSession.REASON_TIMEOUT, gameEndDelay));
    }

    /// <summary>
    /// Sends one TimerCountdownSignal each time timeNow has fallen by at least one second since the
    /// last signal, carrying the truncated whole seconds.
    /// </summary>
    protected override void updateTimer () { 
        base.updateTimer();
        
        if (lastCountDownTime - timeNow >= 1) {
            int u = (int)timeNow;
            GlobalContext.Invoke<TimerCountdownSignal>(u);
            lastCountDownTime = timeNow;
        }
    }

    /// <summary>
    /// Does nothing while the instructions or the score summary are visible, so going to the
    /// background there opens no pause dialog.
    /// </summary>
    protected override void appPaused () {
        if ((helpView != null && helpView.gameObject.activeInHierarchy) ||
            (scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy)
        ) { return; }

        base.appPaused();

        audioModel.PauseMusic();
        inputPause();
        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show(false);
    }

    protected override void appResumed () {
        if ((helpView != null && helpView.gameObject.activeInHierarchy) ||
            (scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy)
        ) { return; }

        // Both foreground-resume flags are cleared before the base resume runs, so the game stays
        // behind the pause dialog opened in appPaused until the player uses requestUnpauseGame.
        audioModel.ResumeMusic(false);
        timeResumeOnForeground = false;
        inputResumeOnForeground = false;

        base.appResumed();
    }

    public void audioPanelShown () {
        inputPause();
    }

    public void audioPanelHidden () {
        inputStart();
    }

    /// <summary>
    /// Ignored while input is inactive unless forced; the dialog then stops input, timer and music
    /// together.
    /// </summary>
    public void requestPauseGame (bool forced = false) {
        if (!forced && !isInputActive()) { return; }
        audioModel.Play(audioModel.buttonTapped);
        audioModel.PauseMusic();
        inputPause();
        timerPause();

        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show(true);
    }

    /// <summary>
    /// Also closes the end-game dialog if it is open, since both dialogs can be active at once.
    /// </summary>
    public void requestUnpauseGame () {
        inputStart();
        timerStart();
        audioModel.Play(audioModel.buttonTapped);
        audioModel.ResumeMusic(true);
        cannon.aimDisabled = true;
        if (endGameDialog.gameObject.activeSelf) { endGameDialog.hide(true); }
        pauseGameDialog.hide(true);
    }

    void computeBlockSize() {
        gameGrid.setGridSize(cubeSize, cubeSpacing);
    }

    /// <summary>
    /// Resets the timer display and applies the session's round time before any game begins.
    /// </summary>
    void prepareView() {
        if (helpView != null) { helpView.gameObject.SetActive(false); }

        bubbleTimerView.setStage(0, false, Vector3.zero);
        bubbleTimerView.setScore(0, false);

        gameGrid.audioModel = audioModel;
        cannon.audioModel = audioModel;

        setRoundTime(game.roundTime);
		timerReset();
    }

    /// <summary>
    /// Restart path after an interstitial ad; shapes left in the spawner and the cannon are cleared
    /// before a new board is built.
    /// </summary>
    void resetAndBegin () {
        audioModel.StopMusic();
        firstInput = false;

        BubbleSpawnerView.instance.clearShapes();
        cannon.clearShapes();
        StartCoroutine(beginGame());
    }

    /// <summary>
    /// Writes the fixed timing and visual settings of the chosen variant into the public fields and
    /// records it as applied; an unknown value leaves the fields unchanged.
    /// </summary>
    void updateCurrentGameplayVariant () {

        switch (gameplayVariant) {
        case VariantEnum.DelayedCombo:
            processComboDelay = 0.15f;
            advanceDelay = 0.2f;
            snapToPosition = true;
            showShapeComboGlows = true;
            scaleUpFactor = 1.1f;
            break;
        case VariantEnum.DefaultCombo:
            processComboDelay = 0;
            advanceDelay = 0;
            snapToPosition = false;
            showShapeComboGlows = false;
            scaleUpFactor = 1.0f;
            break;
        case VariantEnum.SnappyCombo:
            processComboDelay = 0.05f;
            advanceDelay = 0.25f;
            snapToPosition = true;
            showShapeComboGlows = false;
            scaleUpFactor = 1.0f;
            break;
        }
        currentGameplayVariant = gameplayVariant;
    }

    /// <summary>
    /// Starts a game: resets state, picks a theme, builds the board, loads the cannon, then starts
    /// the timer only after the first shot.
    /// </summary>
    IEnumerator beginGame () {
        gameBegun = true;
        gameEnded = false;
        gameEndScore = 0;
        outOfMoves = false;

        updateCurrentGameplayVariant();

        lastCountDownTime = float.MaxValue;

        timerReset();

        game.resetScore();
        comboMeter.reset();
        bubbleTimerView.reset();
        bubbleTimerView.setScore(game.score, false);

        // Every theme array below is indexed with this value, so each needs an entry for every
        // index the range can return.
        int themeIndex = MultiplayerModel.Random.Range(0, 3);
        scoreSummaryView.applyTheme(themeIndex);
        endGameDialog.setTheme(themeIndex);
        pauseGameDialog.setTheme(themeIndex);

        ColorTheme colorTheme = colorThemes[themeIndex];
        // Theme colors must be set before setupGameGrid, which reads the active theme.
        ColorController.instance.setThemeColors(colorTheme);

        timerView.score.color = colorTheme.textPrimary;
        timerView.timer.color = colorTheme.textPrimary;

        setupGameGrid();


        // Update all panel AudioPanel View to have slider colors on
        AudioPanel dlgAudioPanel = endGameDialog.transform.GetComponentInChildren<AudioPanel>(true);
        if (dlgAudioPanel != null) {
            dlgAudioPanel.colorSliderEnabled = colorTheme.colorSliderEnabled;
            dlgAudioPanel.colorSliderDisabled = colorTheme.colorSliderDisabled;
            dlgAudioPanel.updateFromModel();
        }

        BubbleSpawnerView.instance.resetRandomSeeds();
        gridBackgroundImage.sprite = gridBackgroundSprites[themeIndex];
        colorsBackgroundImage.sprite = colorsBackgroundSprites[themeIndex];
        backgroundImage.sprite = backgroundSprites[themeIndex];
        hopperBarImage.sprite = hopperSprites[themeIndex];

        bubbleTimerView.clockPanelImage.sprite = panelSprites[themeIndex];
        bubbleTimerView.scorePanelImage.sprite = panelSprites[themeIndex];
        cannon.BackgroundImage.sprite = cannonSprites[themeIndex];

        // The theme also decides the powerup: 0 gives bombs, 1 rainbows, and any other value ice.
        switch (themeIndex) {
        case 0:
            BubbleSpawnerView.instance.activePowerup = BubbleShape.PowerupType.Bomb;
            break;
        case 1:
            BubbleSpawnerView.instance.activePowerup = BubbleShape.PowerupType.Rainbow;
            break;
        case 2:
        default:
            BubbleSpawnerView.instance.activePowerup = BubbleShape.PowerupType.Ice;
            break;
        }

        BubbleSpawnerView.instance.setCellSize(cubeSize, cubeSpacing);

        // Fills startRows rows across every column; with startRows 10 and 10 columns this places
        // 100 random shapes.
        for (int y = 0; y < startRows; y++) {
            for (int x = 0; x < gameGrid.cols; x++) { 
                BubbleShape newShape = BubbleSpawnerView.instance.spawnRandom(this, BubbleSpawnerView.RandomChannel.Grid);
                gameGrid.addShapeToGrid(newShape, x, y);
            }
        }

        // Cleared here so the wait below cannot pass on a shot fired before the board was ready.
        firstInput = false;

        StartCoroutine(loadCannon());
        StartCoroutine(pregameView.show(themeIndex, audioModel));

        switch (themeIndex) {
        case 0:
            audioModel.PlayMusic(audioModel.musicBomb, true, true, audioModel.musicBombDelay);
            break;
        case 1:
            audioModel.PlayMusic(audioModel.musicRainbow, true, true, audioModel.musicRainbowDelay);
            break;
        default:
            audioModel.PlayMusic(audioModel.musicIce, true, true, audioModel.musicIceDelay);
            break;
        }

        inputStart();

        // The timer stays stopped until fireBubble sets firstInput.
        while (!firstInput) { yield return 0; }
        timerStart();
    }

    /// <summary>
    /// After half a second, loads the first stage's bubbles into the hopper and puts the first
    /// shape into the cannon.
    /// </summary>
    IEnumerator loadCannon () {
        yield return new WaitForSeconds(0.5f);

        DeviceMonitor.highFPS();

        // The first stage is 0 whenever there are easy stages, otherwise a random index into the
        // per-stage arrays.
        int stage = easyStages > 0 ? 0 : MultiplayerModel.Random.Range(0, bubblesNeededPerStage.Length);
        comboMeter.setActiveSlots(bubblesNeededPerStage[stage], false);
        BubbleSpawnerView.instance.loadBubbles(this, bubblesPerStage[stage], audioModel);
        audioModel.Play(audioModel.loadCannonHopper);

        cannon.loadBubble(BubbleSpawnerView.instance.getNextShape());
    }

    /// <summary>
    /// Only ever pushes the input unlock time later, measured from level load; a call at time 10
    /// for 0.5 seconds sets 10.5, and a later call at 10.1 for 0.2 seconds leaves it at 10.5.
    /// </summary>
    protected override void inputDelay (float time) {
        if (time + Time.timeSinceLevelLoad > inputDelayTime) {
            inputDelayTime = time + Time.timeSinceLevelLoad;
        }
    }

    /// <summary>
    /// Acts only once the hopper is empty; returns false only when every color is cleared and the
    /// game is ending, so the caller loads no new shape.
    /// </summary>
    bool advanceStageCounter () {
        if (BubbleSpawnerView.instance.bubblesRemaining() <= 0) {
            game.nextStage();

            // One extra row per color already cleared, plus one; with 6 maximum colors and 4 still
            // valid, 3 rows are added.
            int rowsNeeded = 1 + (gameGrid.maxValidColors - gameGrid.validColors.Count);

            if (gameGrid.validColors.Count <= 0) {
                inputPause(true);
                timerPause();

                bubbleTimerView.spawnGameComplete();
                StartCoroutine(delayedEndGame(GameSession.REASON_COMPLETE, gameEndDelay));
                return false;
            }

            // If stage complete, thaw ice...
            if (comboMeter.filled >= comboMeter.needed) {
                gameGrid.spreadIce();
                audioModel.Play(audioModel.comboMeterPass);
            }
            // else add extra rows...
            else {
                audioModel.Play(audioModel.comboMeterFail);
                DeviceMonitor.highFPS();
                gameGrid.spreadIce();
                
                bool hitRow;
                float shiftDownDelay = gameGrid.shiftRowsDown(rowsNeeded, true, out hitRow);

                DeviceMonitor.highFPS(shiftDownDelay);
                StartCoroutine(gameGrid.addRowsToGrid(shiftDownDelay, 0, rowsNeeded));
                // Rows appear about 0.1 seconds apart, so with a shift delay of 0.3 and 3 rows the
                // check waits 0.3 + 0.4 = 0.7 seconds.
                float checkDelay = shiftDownDelay + (rowsNeeded + 1) * 0.1f;

                // Only when the shift reached a row is the grid checked later, and a failed check
                // ends the game as out of moves.
                if (hitRow) { StartCoroutine(checkRows(checkDelay)); }

                inputDelay(checkDelay);
            }

            DeviceMonitor.highFPS();

            // Load up more bubbles
            int stageLevel;
            // During the easy stages the stage number is used directly, clamped to the last entry;
            // with easyStages 2 and stage 1 the index is 1, and later stages are random.
            if (easyStages > game.stage) {
                stageLevel = Mathf.Min(game.stage, bubblesNeededPerStage.Length - 1);
            } else {
                stageLevel = MultiplayerModel.Random.Range(0, bubblesNeededPerStage.Length);
            }
            comboMeter.setActiveSlots(bubblesNeededPerStage[stageLevel], true);
            
			float loadedDuration = BubbleSpawnerView.instance.loadBubbles(this, bubblesPerStage[stageLevel], audioModel);

            // Input stays locked until the new bubbles have finished loading.
            inputDelay(loadedDuration);
        }
        return true;
    }

    /// <summary>
    /// Waits for the rows added in advanceStageCounter to settle before checking the grid.
    /// </summary>
    IEnumerator checkRows (float delay) {
        yield return new WaitForSeconds(delay);

        if (!gameGrid.checkRows()) { gridFilled(); }
    }

    /// <summary>
    /// Any shot attempt counts as the first input, even one rejected because input is inactive;
    /// only accepted shots play a sound and fire.
    /// </summary>
    public bool fireBubble (BubbleShape shape, Vector3 dir) {
        firstInput = true;

        if (isInputActive()) {  
            switch (shape.powerupType) {
            case BubbleShape.PowerupType.Bonus:
                audioModel.Play(audioModel.fireBubbleBonus);
                break;
            case BubbleShape.PowerupType.Bomb:
                audioModel.Play(audioModel.fireBubbleBomb);
                break;
            case BubbleShape.PowerupType.Ice:
                audioModel.Play(audioModel.fireBubbleIce);
                break;
            case BubbleShape.PowerupType.Rainbow:
                audioModel.Play(audioModel.fireBubbleRainbow);
                break;
            default:
                audioModel.Play(audioModel.fireBubble);
                break;
            }
            shape.fire(dir);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Converts the shape's world position to a grid cell, truncating to integers, and reports
    /// whether that cell is free.
    /// </summary>
    public bool getValidGridPos(BubbleShape shape, out Vector2 gridPos) {
        gridPos = gameGrid.getGridOffset(shape.mTransform.position);
        return gameGrid.checkSpotFree((int) gridPos.x, (int) gridPos.y);
    }

    /// <summary>
    /// Side bounces one and two have their own sounds; any other bounce count uses the third.
    /// </summary>
    public void bubbleBounced(BubbleShape shape, bool wall = true) {
        if (wall) {
            switch (shape.bounces) {
            case 1:
                audioModel.Play(audioModel.bubbleBounceSide1);
                break;
            case 2:
                audioModel.Play(audioModel.bubbleBounceSide2);
                break;
            default:
                audioModel.Play(audioModel.bubbleBounceSide3);
                break;
            }
        } else { 
            audioModel.Play(audioModel.bubbleBounceTop);
        }
    }

    /// <summary>
    /// Handles a shot landing: it places the shape, updates streak, combo meter and score, checks
    /// for completion, then loads the next shape.
    /// </summary>
    public void bubbleCollided(BubbleShape shape, BubbleShape otherShape, Vector3 moveDelta) {
        BubbleShape fromShape = shape;
        bool gameComplete = false;

        // A rainbow shape that hits a non-rainbow shape takes that shape's color; a copy is placed
        // in the grid and the fired original is deactivated.
        if (shape.powerupType == BubbleShape.PowerupType.Rainbow && otherShape != null && otherShape.powerupType != BubbleShape.PowerupType.Rainbow) {
            shape.colorIndex = otherShape.colorIndex;

            fromShape = BubbleShape.copyBubble(shape);

            GameObject go = FX.instance.spawnRainbowAnim();
            audioModel.Play(audioModel.powerupRainbowChange);

            if (go != null) { 
                go.transform.position = fromShape.mTransform.position;
                go.transform.rotation = Quaternion.LookRotation(Vector3.forward, moveDelta.normalized);
            }

            shape.deactivate();
        }

        audioModel.Play(audioModel.bubbleStop);
        audioModel.triggerImpact(AudioModel.Impact.Medium);

        // A true result extends the streak and fills one combo meter slot; a false result breaks
        // the streak and resets the combo multiplier.
        if (gameGrid.addShapeWithVel(fromShape, otherShape, moveDelta)) {
            game.streak++;

            comboMeter.setSlotsFilled(comboMeter.filled + 1);

            if (game.streak > 1) {
                game.scoreStreak();
                // The streak sound index starts at zero for a streak of two, so streak 4 plays
                // index 2.
                audioModel.PlayDelayed(audioModel.scoreStreaks, game.streak - 2, processComboDelay);

                bubbleTimerView.setScoreWithStreakBonus(game.score, bubbleTimerView.streakRefTransform.position, game.streak);
            }

            gameGrid.updateGridColors();

            // When the solver reports completion, the stage advance below is skipped so no new
            // shape is loaded into an ending game.
            if (solver.checkGameComplete()) {
                gameComplete = true;
                bubbleTimerView.spawnGameComplete();
                StartCoroutine(delayedEndGame(GameSession.REASON_COMPLETE, gameEndDelay));
            }
        } else {
            if (game.streak > 1) {
                bubbleTimerView.showStreakBrokenFx(bubbleTimerView.streakRefTransform.position);
                audioModel.Play(audioModel.streakBroken);
            }

            game.resetStreak();
            game.setComboMult(1);
            bubbleTimerView.setBonus(0, true);
        }

        if (!gameEnded && !gameComplete) {   // not canceled due to game completion
            if (advanceStageCounter()) {
                audioModel.Play(audioModel.loadCannonHopper);

                cannon.loadBubble(BubbleSpawnerView.instance.getNextShape());
            }
        }
	}

    /// <summary>
    /// Removes the shape from the grid before starting its drop.
    /// </summary>
    public void dropShape(BubbleShape shape, int col, int row) {
        gameGrid.removeShape(shape, col, row);
        shape.drop();
    }

    /// <summary>
    /// Called for a dropped shape: plays its drop sound, scores the drop with a floating score at
    /// the shape, and deactivates it.
    /// </summary>
    public void killShape(BubbleShape shape) {
        switch (shape.powerupType) {
        case BubbleShape.PowerupType.Bonus:
            audioModel.Play(audioModel.bubbleDropBonus);
            break;
        case BubbleShape.PowerupType.Bomb:
            audioModel.Play(audioModel.bubbleDropBomb);
            break;
        case BubbleShape.PowerupType.Ice:
            audioModel.Play(audioModel.bubbleDropIce);
            break;
        case BubbleShape.PowerupType.Rainbow:
            audioModel.Play(audioModel.bubbleDropRainbow);
            break;
        default:
            audioModel.Play(audioModel.bubbleDrop);
            break;
        }

        game.scoreDrop();
        bubbleTimerView.setScore(game.score, true, shape.mTransform.position, GameTimerView.ScoreDeltaStyle.FloatUp);
        shape.deactivate();
    }
    
    /// <summary>
    /// The outOfMoves flag makes repeated calls end the game only once.
    /// </summary>
    public void gridFilled() {
        if (!outOfMoves) {
            outOfMoves = true;
            audioModel.Play(audioModel.gridFull);
            bubbleTimerView.spawnOutOfMoves();
            StartCoroutine(delayedEndGame(GameSession.REASON_NO_MOVES, gameEndDelay));
        }
    }

    /// <summary>
    /// Counts Bonus shapes in the combo and shows a multiplier effect at each one.
    /// </summary>
    int checkForBonuses (Dictionary<BubbleShape, Vector3> shapes) {
        int bonusCount = 0;

        foreach (var kv in shapes) {
            BubbleShape shape = kv.Key;

            if (shape.powerupType == BubbleShape.PowerupType.Bonus) {
                bubbleTimerView.spawnMultiplierEffect(2, 0, shape.mTransform.position);
                bonusCount += 1;
            }
        }

        return bonusCount;
    }

    /// <summary>
    /// Scores a combo one shape at a time, scorePopDelay apart, with gameComboCounting set so
    /// delayedEndGame waits for the last pop.
    /// </summary>
    IEnumerator scoreCombos (Dictionary<BubbleShape, Vector3> shapes) {
        int bonusCount = checkForBonuses(shapes);
        if (bonusCount > 0) {
            // Each bonus shape doubles the multiplier step: two bonus shapes give a multiplier of
            // 4.
            game.setComboMult(2 * bonusCount);
            bubbleTimerView.setBonus((int) game.comboMult, true);
        } else {
            bubbleTimerView.setBonus(0, true);
            game.setComboMult(1);
        }

        gameComboCounting = true;
        
        float bonusScore = 0;
        float popBonusDelay = scorePopDelay;
        WaitForSeconds popStep = new WaitForSeconds(popBonusDelay);
        
        foreach (var kv in shapes) {
            BubbleShape shape = kv.Key;
            Vector3 gridPos = kv.Value;

            // Keeps input locked while pops continue; with scorePopDelay 0.05 and
            // processComboDelay 0.2 the value is negative and extends nothing.
            inputDelay(popBonusDelay + 0.1f - processComboDelay);

            float stepScore = game.scorePop((int) gridPos.z);
            // The part of the pop score that comes from the multiplier; a step of 30 at multiplier
            // 4 adds 30 - 7.5 = 22.5.
            bonusScore += (stepScore - (stepScore / game.comboMult));
            bubbleTimerView.setScore(game.score, true, shape.mTransform.position, GameTimerView.ScoreDeltaStyle.Default);

            shape.transform.SetAsLastSibling();
            
            Vector3 fxStartPos = shape.transform.position;
            fxStartPos.z = -5f;

            // Plain shapes fly to the seed image of their own color, so colorIndex must be a valid
            // index into seedColors.
            Vector3 fxEndPos = gameGrid.seedColors[shape.colorIndex].transform.position;
            fxEndPos.z = -5f;

            // Plain shapes shrink to 80% while flying for half a second, pop when they arrive, and
            // punch their seed image; powerup shapes pop at once.
            if (shape.powerupType == BubbleShape.PowerupType.None) {
                shape.image.sortingLayerName = "fx_over";
                StartCoroutine(Anims.move(shape.transform, fxStartPos, fxEndPos, 0.5f, 0.0f, Anims.Modes.ExpSCurve, delegate {
                    if (shape.powerupType != BubbleShape.PowerupType.Bomb) { shape.pop(); }
                }));
                StartCoroutine(Anims.scale(shape.transform, shape.transform.lossyScale.x, shape.transform.lossyScale.x * 0.8f, 0.5f, 0.0f, Anims.Modes.EaseIn, delegate {
                    Image seedColorImage = gameGrid.seedColors[shape.colorIndex];
                    seedColorImage.StartCoroutine(punchScale(seedColorImage));
                }));
            } else {
                shape.pop();
            }

            switch (shape.powerupType) {
            case BubbleShape.PowerupType.Bonus:
                audioModel.Play(audioModel.bubblePopBonus);
                break;
            case BubbleShape.PowerupType.Bomb:
                audioModel.Play(audioModel.bubblePopBomb);
                audioModel.triggerImpact(AudioModel.Impact.Heavy);
                break;
            case BubbleShape.PowerupType.Ice:
                audioModel.Play(audioModel.bubblePopIce);
                break;
            case BubbleShape.PowerupType.Rainbow:
                audioModel.Play(audioModel.bubblePopRainbow);
                break;
            default:
                audioModel.Play(audioModel.bubblePops, 0);
                audioModel.triggerImpact(AudioModel.Impact.Light);
                break;
            }

            yield return popStep;
        }

		if (bonusScore > 0) { bubbleTimerView.cashInBonus((int) bonusScore); }

        gameComboCounting = false;
    }

    /// <summary>
    /// Stops any earlier punch on the same image so repeated collects restart from scale 2 down to
    /// 1.
    /// </summary>
    protected IEnumerator punchScale (Image image) {
        audioModel.Play(audioModel.bubbleColorCollect);
        yield return new WaitForSeconds(0.1f);
        image.StopAllCoroutines();
        image.StartCoroutine(Anims.scale(image.transform, 2f, 1f, 0.3f, 0f, Anims.Modes.Linear));
    }

    void spawnRemoveParticles (Dictionary<BubbleShape, Vector3> shapes) {
        foreach (var kv in shapes) {
            BubbleShape shape = kv.Key;
            var pops = BubbleSpawnerView.instance.spawnPopParticles(shape.colorIndex);
            pops.transform.position = shape.transform.position;
        }
    }

    /// <summary>
    /// Walks the same dictionary as scoreCombos, so each bomb's nudge fires 0.1 seconds after its
    /// slot in the pop sequence, since delay grows by scorePopDelay per shape.
    /// </summary>
    int detonateBombs (Dictionary<BubbleShape, Vector3> shapes) {
        int bombCount = 0;
        float delay = 0.1f;
        foreach (var kv in shapes) {
            BubbleShape shape = kv.Key;
            Vector3 gridPos = kv.Value;

            if (shape.powerupType == BubbleShape.PowerupType.Bomb) {
                gameGrid.nudgeGrid((int) gridPos.x, (int) gridPos.y, 3, shape.mTransform.position, true, delay);
                bombCount += 1;
            }

            delay += scorePopDelay;
        }
        return bombCount;
    }

    /// <summary>
    /// Called with the shapes of a combo; bombs and particles start at once, input is locked
    /// briefly, and scoring then runs over time.
    /// </summary>
    public void processCombinations(Dictionary<BubbleShape, Vector3> shapes) {
        detonateBombs(shapes);

		spawnRemoveParticles(shapes);
        inputDelay(0.5f - processComboDelay);
        StartCoroutine(scoreCombos(shapes));
    }

    public void hideHelp (bool animated) {
        if (helpView == null) { return; }
        helpView.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ignored while input is inactive unless forced; each viewing increments the seen count that
    /// getGameParameters reads.
    /// </summary>
    public void viewHelp (bool forced = false) {
		if (helpView == null || (!isInputActive() && !forced)) { return; }

		inputPause();
        timerPause();

        LoadingScreenView.Hide();

		int instructionsSeenCount = PlayerPrefs.GetInt("FTUE_seen_BubbleCube", 0);
        PlayerPrefs.SetInt("FTUE_seen_BubbleCube", instructionsSeenCount + 1);

        showInstructions = false;
        helpView.showInstructions(this);
    }

    /// <summary>
    /// On the first viewing the game begins from here; later viewings just resume input and timer.
    /// </summary>
    public void instructionsDone() {
        if (!gameBegun) {
            StartCoroutine(beginGame());
        } else {
            inputStart();
            timerStart();
        }
    }

	/// <summary>
	/// Only opens the confirmation dialog; the game ends only if confirmEndGame is called.
	/// </summary>
	public void requestEndGame() {
        if (!isInputActive()) { return; }
        audioModel.Play(audioModel.buttonTapped);
		inputPause();
        timerPause();
        endGameDialog.gameObject.SetActive(true);
        endGameDialog.show(true);
	}

	/// <summary>
	/// Also disables cannon aiming after the dialog closes.
	/// </summary>
	public void cancelEndGame() {
		inputStart();
		timerStart();
        audioModel.Play(audioModel.buttonTapped);
        endGameDialog.hide(true);
        cannon.aimDisabled = true;
	}

    /// <summary>
    /// Stores the rounded score when it beats the saved value and returns the higher of the two.
    /// </summary>
    int recordHiScore () {
        int hiscore = PlayerPrefs.GetInt("HIGHSCORE_BubbleCube", 0);

        int gameScoreRounded = Mathf.RoundToInt(game.score);

        if (hiscore < gameScoreRounded) {
            hiscore = gameScoreRounded;
            PlayerPrefs.SetInt("HIGHSCORE_BubbleCube", gameScoreRounded);
        }

        return hiscore;
    }

    /// <summary>
    /// Waits at least minDelay and then until combo scoring stops, so the final score includes
    /// every pop.
    /// </summary>
    IEnumerator delayedEndGame (int reasonCode, float minDelay) {
        inputPause(true);
        timerPause();

        if (minDelay > 0) { yield return new WaitForSeconds(minDelay); }
        if (gameComboCounting) { yield return new WaitWhile(delegate { return gameComboCounting; }); }

        confirmEndGame(reasonCode);
    }

	/// <summary>
	/// The gameEnded guard makes this run once even if several end paths fire; an unknown reason
	/// code ends as Unknown with the manual sound.
	/// </summary>
	public void confirmEndGame(int reasonCode = -1) {
		if (gameEnded) { return; }
		gameEnded = true;

		inputPause(true);
        timerPause();
        if (endGameDialog.gameObject.activeInHierarchy) { endGameDialog.hide(true); }

        if (cannon.wallHitParticles != null) { cannon.wallHitParticles.gameObject.SetActive(false); }

        scoreSummaryView.showFinalSubtext = false;

		GameSession.EndGameReason reason;
        switch (reasonCode) {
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

        // Passes six minus the colors still valid; with 2 colors left the value is 4.
        int validColorCount = 6 - gameGrid.validColors.Count;

        // Time bonus and end-of-game scoring are added before the summary reads the final score.
        if (game.scoreBonusTime(timeNow, timeMax, validColorCount) > 0) { timerView.setScore(game.score, true, timerView.timer.transform.position); }
		if (game.scoreGameDone(validColorCount) > 0) { timerView.setScore(game.score, false); }

        gameEndScore = game.score;

        scoreSummaryView.gameObject.SetActive(true);
        scoreSummaryView.setClearedColors(gameGrid.validColors);
        scoreSummaryView.showBubble(this, reason, Mathf.RoundToInt(game.score), Mathf.RoundToInt(game.scoreFromTime), Mathf.RoundToInt(game.scoreFromBonus), Mathf.RoundToInt(game.scoreMultGameDone * 100), recordHiScore());
        
        bool isCash = false;
        float entryFee = 0;
        // Entry fee comes from the last match info, in cash or points, scaled by 100 and sent as a
        // whole number; 1.5 becomes 150.
        if (TetherSkillzDelegateCommon.lastMatchInfo != null) {
            if (TetherSkillzDelegateCommon.lastMatchInfo.IsCash != null) { isCash = (bool) TetherSkillzDelegateCommon.lastMatchInfo.IsCash; }

            if (isCash) {
                if (TetherSkillzDelegateCommon.lastMatchInfo.EntryCash != null) { entryFee = 100 * (float) TetherSkillzDelegateCommon.lastMatchInfo.EntryCash; }
            } else {
                if (TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints != null) { entryFee = 100 * (float) TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints; }
            }
        }

        Analytics.track("game Done", "score", Mathf.RoundToInt(game.score), "isCash", isCash, "entryFee", ((int) entryFee).ToString());
    }

	/// <summary>
	/// In a match the score is reported behind a blocker; otherwise the home scene loads.
	/// </summary>
	public void saveGame() {
        audioModel.StopMusic();
		GameSession.ActiveGame = game;

        if (MultiplayerModel.IsMatchInProgress()) {
            TransitionView.ShowBlocker(transitionViewColor, delegate {
                MultiplayerModel.ReportScore(Mathf.RoundToInt(game.score));
            });
        } else {
            TransitionView.LoadScene(true, AppModel.HomeScene, transitionViewColor);
        }
	}

    /// <summary>
    /// The ad callbacks restart the game, so a new game starts whether the ad shows, closes or
    /// fails.
    /// </summary>
    public void startNewGame () {
        Ads.Instance.showInterstitial(this);
    }

	public void exitGame() {
        TransitionView.LoadScene(true, AppModel.HomeScene, transitionViewColor);
	}

    /// <summary>
    /// Reads the match rules when a match is running, with -1 for any missing key, and passes all
    /// of them to the session.
    /// </summary>
    void getGameParameters () {
        if (MultiplayerModel.IsMatchInProgress()) {
            Dictionary<string, string> rules = MultiplayerModel.GetMatchRules();

            if (rules != null) {
                // bubble
                float roundTimeParam    = Tools.getFloat("RoundTime", rules, -1f);

                float scoreDrop         = Tools.getFloat("ScoreDrop", rules, -1f);
                float scorePop          = Tools.getFloat("ScorePop", rules, -1f);
                float scorePopPerDepth  = Tools.getFloat("ScorePopPerDepth", rules, -1f);
                
                float scoreClearStreak  = Tools.getFloat("ScoreClearRowStreak", rules, -1f);
                
                float scoreMultColor1   = Tools.getFloat("ScoreMultColor1", rules, -1f);
                float scoreMultColor2   = Tools.getFloat("ScoreMultColor2", rules, -1f);
                float scoreMultColor3   = Tools.getFloat("ScoreMultColor3", rules, -1f);
                float scoreMultColor4   = Tools.getFloat("ScoreMultColor4", rules, -1f);
                float scoreMultColor5   = Tools.getFloat("ScoreMultColor5", rules, -1f);
                float scoreMultColor6   = Tools.getFloat("ScoreMultColor6", rules, -1f);

                float scoreRemainingTime    = Tools.getFloat("ScoreTimeRemain", rules, -1);

                game.addParams(roundTimeParam, 
                    scoreDrop, scorePop, scorePopPerDepth, scoreClearStreak,
                    scoreMultColor1, scoreMultColor2, scoreMultColor3, scoreMultColor4, scoreMultColor5, scoreMultColor6,
                    scoreRemainingTime
                );
            }
        }

        setRoundTime(game.roundTime);

        int instructionsSeenCount = PlayerPrefs.GetInt("FTUE_seen_BubbleCube", 0);
        
        // Instructions show only when they have never been seen.
        showInstructions = instructionsSeenCount <= 0;
    }

    // Ad Display Delegate

    public void adShown () {
        // Holds music, input and timer while the interstitial is on screen.
        audioModel.PauseMusic();
        inputPause(true);
        timerPause();
    }

    public void adHidden () {
        resetAndBegin();
    }

    public void adFailed () {
        resetAndBegin();        
    }

    /// <summary>
    /// Values of the gameplay variant set in the inspector and applied by
    /// updateCurrentGameplayVariant.
    /// </summary>
    public enum VariantEnum {
        DefaultCombo = 0,
        DelayedCombo = 1,
        SnappyCombo = 2,
    }
}
