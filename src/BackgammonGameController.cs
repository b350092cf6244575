/*
 * Runs one timed backgammon round in Unity: the player plays against a computer that moves a
 * single checker, and this one controller drives the board, dice, score views, audio and dialogs.
 * Awake and Start prepare the session and board, then beginGame spawns the checkers and enters
 * PlayerRoll. requestRoll fills the shared dice and moveTaken arrays, and taps or drags feed
 * animateChecker, which uses up dice until every slot is taken. Control then passes to a coroutine
 * chain that rolls for the computer, moves its checker, awards block points and returns to
 * beginPlayerTurn. An undo entry is pushed for each die the player uses, and the stack is cleared
 * when the player's turn ends. A timeout, a finished board and a manual end all reach
 * confirmEndGame, which adds the final bonuses, saves high scores and shows the summary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

/// <summary>
/// Subclasses TimedGameController, which supplies the timer and input pause helpers used throughout
/// (inputPause, inputStart, timerStart, isInputActive). The two delegate interfaces let the board
/// and the instructions view call back into this class; prepareBoard registers this object with the
/// board, and viewHelp passes it to the help view.
/// </summary>
public class BackgammonGameController : TimedGameController, IGameControllerDelegate, IInstructionViewDelegate
{
    /// <summary>
    /// Assigned in Awake, so it points to the controller that awoke most recently; other components
    /// reach the running controller through it.
    /// </summary>
    public static BackgammonGameController instance;

    [FoldoutGroup ("Refs")]
    public BackgammonGameSession game;
    [FoldoutGroup ("Refs")]
    public InstructionsView helpView;
    [FoldoutGroup ("Refs")]
    public BackgammonScoreSummaryView scoreSummaryView;
    [FoldoutGroup ("Refs")]
    public PauseAlertDialog endGameDialog;
    [FoldoutGroup ("Refs")]
    public PauseAlertDialog pauseGameDialog;
    [FoldoutGroup ("Refs")]
    public BackgammonAudioModel audioModel;
    [FoldoutGroup ("Refs")]
    public AudioPanel audioPanel;
    [FoldoutGroup ("Refs")]
    public BackgammonDiceView diceView;
    [FoldoutGroup ("Refs")]
    public BackgammonBoard board;
    [FoldoutGroup ("Refs")]
    public BackgammonScoreView backgammonScoreView;
    [FoldoutGroup ("Refs")]
    public BackgammonTimerView backgammonTimerView;
    [FoldoutGroup ("Refs")]
    public BackgammonTipView backgammonTipView;

    [FoldoutGroup ("Settings")]
    public float gameEndDelay = 2;
    [FoldoutGroup ("Settings")]
    public float cpuRollDelay = 1;
    [FoldoutGroup ("Settings")]
    public float cpuPostMoveDelay = 0.5f;
    [FoldoutGroup ("Settings")]
    public bool showInstructions = true;
    [FoldoutGroup ("Settings")]
    public Color transitionColor = Colors.black ();
    [FoldoutGroup ("Settings")]
    public bool stopComputerOnGoal;

    [FoldoutGroup ("Status")]
    public bool gameBegun;
    [FoldoutGroup ("Status")]
    public bool gameEnded;

    [Title ("Rolling")]
    [FoldoutGroup ("Status")]
    public bool canRoll;
    [FoldoutGroup ("Status")]
    public bool dicePaired;
    [FoldoutGroup ("Status")]
    public int[] dice = new int[4]; // a+b+a+b for doubles

    [Title ("Moving")]
    [FoldoutGroup ("Status")]
    public bool canMove;
    [FoldoutGroup ("Status")]
    public bool[] moveTaken = new bool[4];

    /// <summary>
    /// Filled by recordHiScore from PlayerPrefs and passed to the score summary.
    /// </summary>
    int topScore, topScoreToday;
    /// <summary>
    /// Incremented once per computer turn in beginComputerTurn and passed with block effects, so
    /// the view can group blocks by turn.
    /// </summary>
    int turnId;
    /// <summary>
    /// Stays false from beginGame until the first roll. While it is false, Update keeps rewriting
    /// timeBuffer, and requestRoll uses the false value to start the tips only once per round.
    /// </summary>
    bool firstInput;

    /// <summary>
    /// The handlers check these values: requestRoll acts only in PlayerRoll, and tapStack and
    /// pickupChecker act only in PlayerMove. The computer coroutines set ComputerRoll and
    /// ComputerMove so that player input is rejected during them.
    /// </summary>
    public enum State
    {
        SettingBoard,
        PlayerRoll,
        PlayerMove,
        ComputerRoll,
        ComputerMove,
        GameDone,
    }
    [FoldoutGroup ("Status")]
    public State state;
    [FoldoutGroup ("Status")]
    public float stateTime;

    [FoldoutGroup ("Checker Movement")]
    public Vector2 checkerPathMoveOffset = new Vector2 (100, 100);
    [FoldoutGroup ("Checker Movement")]
    public Vector2 pathSpeedDist = new Vector2 (100, 200);
    [FoldoutGroup ("Checker Movement")]
    public Vector2 pathSpeedRange = new Vector2 (1.0f, 2f);
    [FoldoutGroup ("Checker Movement")]
    public Anims.Modes pathMoveMode = Anims.Modes.EaseInOut;

    /// <summary>
    /// Screen distance in world units; waitToSpawnCaptureFx holds back the capture effect until the
    /// moving checker is within this distance of the captured one.
    /// </summary>
    float capFxDistance = 150;

    [FoldoutGroup ("Animation")]
    public float blockRepeatTime = 0.4f;

    /// <summary>
    /// A snapshot of one die's worth of player movement. It records the checker, where it came from
    /// and went, which dice slot it used, whether it landed on a lone computer checker, and the
    /// score, goal count and capture streak before the move, so undoMoveAction can restore them.
    /// </summary>
    private struct UndoAction
    {
        public int die;
        public bool didCapture;
        public Checker checker;
        public CheckerStack fromStack;
        public CheckerStack toStack;
        public float scoreStart;
        public int playerGoalsStart;
        public int capStreakStart;
    }

    [FoldoutGroup ("Undo")]
    public UnityEngine.UI.Button undoBtn;
    [FoldoutGroup ("Undo")]
    public float undoMoveDelay = .2f;

    /// <summary>
    /// Last in, first out, so moves are undone in reverse order. It is cleared at the end of the
    /// player's turn and on reset, so only the current turn's moves can be undone.
    /// </summary>
    Stack<UndoAction> undoActions = new Stack<UndoAction> ();

    /// <summary>
    /// Passed by reference to Tools.getDelayTime to space out the goal sounds when several goals
    /// come close together; reset to zero in beginGame.
    /// </summary>
    float lastScoreTime;

    #region Debug
    [FoldoutGroup ("Debug")]
    public TMP_Text debugScoreCap;
    [FoldoutGroup ("Debug")]
    public TMP_Text debugScoreBlock;
    [FoldoutGroup ("Debug")]
    public TMP_Text debugScoreGoal;
    [FoldoutGroup ("Debug")]
    public TMP_Text debugScoreTime;
    [FoldoutGroup ("Debug")]
    public TMP_Text debugScoreMove;
    [FoldoutGroup ("Debug")]
    public TMP_Text debugCapBonus;
    [FoldoutGroup ("Debug")]
    public TMP_Text debugCapPenalty;

    #endregion

    /// <summary>
    /// The order matters: the session must exist and hold default parameters before prepareView
    /// reads game.roundTime, and the board loads its settings before prepareBoard resets it.
    /// </summary>
    void Awake ()
    {
        instance = this;
        // With multi-touch off, only one finger drives taps and drags, so two checkers cannot be
        // picked up at once.
        Input.multiTouchEnabled = false;

        // always need session to prevent null ref exceptions. (when launching from these scenes during live reloading)
        if (BackgammonGameSession.ActiveGame == null) {
            BackgammonGameSession.ActiveGame = new BackgammonGameSession ();
        }

        // The controller keeps a reference to the shared session object, so score changes made
        // here are seen by anything else that reads ActiveGame.
        game = BackgammonGameSession.ActiveGame;
        game.setDefaultParams ();

        AudioModel.loadSettings ();
        audioPanel.init (null);
        board.loadSettings ();
        prepareView ();
        prepareBoard ();
    }

    /// <summary>
    /// Registers this controller as the board's delegate, so board taps and drags come back here.
    /// The dice view gets its audio model before reset, so any sound played during reset has a
    /// source.
    /// </summary>
    void prepareBoard ()
    {
        board.setDelegate (this);
        board.reset ();

        diceView.audioModel = audioModel;
        diceView.reset ();
    }

    // Use this for initialization
    void Start ()
    {
        // This call sets showInstructions from the stored tutorial counter, replacing the
        // inspector value, so it must come before the branch below.
        getGameParameters ();

        // warmup
        timerView.warmup ();

        backgammonScoreView.reset ();

        // With instructions shown, the round begins only when the help view calls
        // instructionsDone. Otherwise input is paused and beginGame runs after one second.
        if (showInstructions) {
            viewHelp (true);
        } else {
            hideHelp (false);
            inputPause (true);
            StartCoroutine (beginGame (1.0f));
        }
    }

    /// <summary>
    /// Writes each score component to its debug label. The goal line is computed here as goals
    /// times points per goal instead of being read from a stored total.
    /// </summary>
    public void updateScoreDebug ()
    {
        debugScoreCap.text = Formatter.commaSep(game.scoreFromCaps);
        debugScoreBlock.text = Formatter.commaSep(game.scoreFromBlocks);
        debugScoreGoal.text = Formatter.commaSep(game.playerGoals * game.scorePtsGoalPlayer);
        debugScoreTime.text = Formatter.commaSep(game.scoreFromTime);
        debugScoreMove.text = Formatter.commaSep(game.scoreFromMoves);
        debugCapBonus.text = Formatter.commaSep(game.scoreCapBonus);
        debugCapPenalty.text = Formatter.commaSep(game.scoreCapPenalty);
    }

    void Update ()
    {
        // Until the first roll, timeBuffer is set every frame to twice the frame time; after
        // firstInput becomes true it is left to the base timer.
        if (!firstInput) {
            timeBuffer = Time.deltaTime * 2;
        }

        // The timer only advances while time is flowing, so pauses, dialogs and animations that
        // call timerPause stop the countdown.
        if (timeFlowing) {
            updateTimer ();
        }
    }

    /// <summary>
    /// Records the new state and restarts stateTime at zero. The bool result is always true and no
    /// caller in this class reads it.
    /// </summary>
    bool setState (State newState)
    {
        state = newState;
        stateTime = 0;
        return true;
    }

    // triggers
    protected override void timeout ()
    {
        // Input and the timer stop first so no move lands after time runs out. tapStack(null)
        // clears any board selection, and any open end-game dialog is closed. confirmEndGame waits
        // gameEndDelay seconds so the times-up effect and sound can play.
        inputPause (true);
        timerPause ();
        board.tapStack (null);
        timerView.spawnTimesUp ();
        audioModel.Play (audioModel.timesUp);

        endGameDialog.hide ();
        StartCoroutine (Anims.delay (gameEndDelay, () => {
            confirmEndGame (GameSession.REASON_TIMEOUT);
        }));
    }

    /// <summary>
    /// If the help or summary view is showing, that view already holds the game paused, so
    /// backgrounding the app does nothing more. Otherwise the base pause runs and the pause dialog
    /// is shown over the board.
    /// </summary>
    protected override void appPaused ()
    {
        // while any other modal dialog up don't pause
        if (helpView != null && helpView.gameObject.activeInHierarchy
            || scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy) {
            return;
        }
        base.appPaused ();

        audioModel.PauseMusic (false);
        pauseGameDialog.gameObject.SetActive (true);
        pauseGameDialog.show ();
    }

    protected override void appResumed ()
    {
        // while any other modal dialog up don't unpause
        if (helpView != null && helpView.gameObject.activeInHierarchy
            || scoreSummaryView != null && scoreSummaryView.gameObject.activeInHierarchy) {
            return;
        }

        // Both resume-on-foreground flags are cleared before the base call. The pause dialog
        // opened in appPaused then stays up, and the player resumes through requestUnpauseGame,
        // which restarts input and the timer.
        timeResumeOnForeground = false;
        inputResumeOnForeground = false;
        base.appResumed ();
    }

    #region Pause Game
    /// <summary>
    /// Does nothing while input is inactive, so a pause cannot be requested during animations or
    /// while another dialog has input paused.
    /// </summary>
    public void requestPauseGame ()
    {
        if (!isInputActive ()) {
            return;
        }
        audioModel.Play (audioModel.buttonTapped);

        audioModel.PauseMusic (false);
        inputPause (true);
        // conditionalTimerPause is the base class's pause helper, used here instead of timerPause.
        conditionalTimerPause ();

        pauseGameDialog.gameObject.SetActive (true);
        pauseGameDialog.show (true);
    }

    /// <summary>
    /// Restarts input, the timer and the music. If the end-game dialog was open underneath, it is
    /// hidden without animation.
    /// </summary>
    public void requestUnpauseGame ()
    {
        inputStart ();
        timerStart ();
        audioModel.Play (audioModel.buttonTapped);
        audioModel.ResumeMusic ();

        if (endGameDialog.gameObject.activeInHierarchy) {
            endGameDialog.hide (false);
        }
        pauseGameDialog.hide ();
    }
    #endregion

    /// <summary>
    /// The timer view gets stage -1 here, before any round; beginGame later sets stage 0. The undo
    /// stack is emptied so the undo button starts disabled.
    /// </summary>
    void prepareView ()
    {
        if (helpView != null) {
            helpView.gameObject.Deactivate ();
        }

        timerView.setStage (-1, false, Vector3.zero);
        timerView.setScore (0, false);
        setRoundTime (game.roundTime);
        timerReset ();
        undoTrackClear ();
    }

    /// <summary>
    /// Used by startNewGame: the board, dice, score view and undo stack are reset and the new round
    /// begins at once, with no delay.
    /// </summary>
    void resetAndBegin ()
    {
        audioModel.StopMusic ();
        board.reset ();
        diceView.reset ();
        backgammonScoreView.reset ();
        undoTrackClear ();

        StartCoroutine (beginGame (0));
    }

    /// <summary>
    /// The status flags are reset before any yield, so handlers called during the delay see a fresh
    /// round. The score is reset and shown before the checkers spawn. The state moves to PlayerRoll
    /// only after the dice button has appeared, and input and the timer start last.
    /// </summary>
    IEnumerator beginGame (float delay)
    {
        gameBegun = true;
        gameEnded = false;
        firstInput = false;
        lastScoreTime = 0;

        setState (State.SettingBoard);

        timerView.setStage (0, false, Vector3.zero);
        timerReset ();
        game.resetScore ();
        timerView.setScore (game.score, false);

        backgammonScoreView.showTotalMoves (game);

        updateScoreDebug ();

        if (delay > 0) {
            yield return new WaitForSeconds (delay);
        }

        // music starts loading
        audioModel.PlayMusic (audioModel.music, true, true);

        // board spawns
        yield return board.spawnCheckers ();

        // Counted after spawnCheckers completes, because the spawn decides how many player
        // checkers are on the board.
        game.totalCheckers = board.playerCheckerCount ();

        // first dice
        yield return diceView.showButton ();
        setState (State.PlayerRoll);

        inputStart ();
        timerStart ();
    }

    #region Checker Movement

    /// <summary>
    /// The computer-turn partner of setMoveTaken. It marks the die as used so later checks skip it,
    /// plays the block animation on the computer checker and shows the die as blocked.
    /// </summary>
    void setMoveBlocked (int index)
    {
        board.computerChecker.mAnimator.SetTrigger("BlockTrigger");

        moveTaken [index] = true;
        diceView.setDieBlocked (index);
    }

    void setMoveTaken (int index)
    {
        moveTaken [index] = true;
        diceView.setDieUsed (index);
    }

    #endregion

    /// <summary>
    /// Each dice step the player takes calls this once with the default count of one, and the total
    /// on screen is refreshed right away.
    /// </summary>
    void countTotalMoves (Checker checker, int moves = 1)
    {
        game.countMoves (checker, moves);
        backgammonScoreView.showTotalMoves (game);
    }

    #region Drag n Drop

    /// <summary>
    /// The state changes to PlayerMove before the dice roll, so a second tap on the roll button is
    /// ignored.
    /// </summary>
    public void requestRoll ()
    {
        if (state != State.PlayerRoll)
            return;

        if (!firstInput) {
            backgammonTipView.StartTips ();
        }
        firstInput = true;

        setState (State.PlayerMove);

        dice [0] = DiceModel.roll ();
        dice [1] = DiceModel.roll ();

        // A roll of 4 and 4 becomes dice 4,4,4,4 with all four slots free, giving the player four
        // steps of 4.
        if (dice [0] == dice [1]) {
            // doubles - show them all, all UP for use - move to next stack
            dicePaired = true;

            moveTaken [0] = moveTaken [1] = moveTaken [2] = moveTaken [3] = false;
            dice [2] = dice [0];
            dice [3] = dice [0];

            diceView.showDice (Checker.Team.Player, dice [0], dice [1], dice [2], dice [3]);
        } else {
            // singles, first one in use, second ready for use - stay on same stack
            dicePaired = false;
            // On a non-double, slots 2 and 3 are marked used, so the turn ends once dice 0 and 1
            // are spent.
            moveTaken [0] = moveTaken [1] = false;
            moveTaken [2] = moveTaken [3] = true;
            diceView.showDice (Checker.Team.Player, dice [0], dice [1]);
        }

        // buffer possible moves based on dice result
        if (board.checkerOnBar (Checker.Team.Player)) {
            board.selectBar (Checker.Team.Player);
        } else {
            board.showValidMoves ();
        }
    }

    /// <summary>
    /// Taps are accepted only with input active and during PlayerMove. Any tip on screen is
    /// dismissed first.
    /// </summary>
    public void tapStack (CheckerStack stack)
    {
        if (!isInputActive ())
            return;

        if (state != State.PlayerMove)
            return;

        if (backgammonTipView.isShowingTips) {
            backgammonTipView.Dismiss ();
        }

        if (!board.tapStack (stack)) {
            // couldn't select - disallowed.
            Vector3 dir = stack.transform.up.y < 0 ? Vector3.down : Vector3.up;
            backgammonTimerView.spawnCantMove (stack.topPosition (true), dir);
            audioModel.PlayRandomPitch (audioModel.noMove);
        }
    }


    /// <summary>
    /// Returns whether a drag may begin. Only the top checker of a stack can be lifted. A checker
    /// with no parent stack is allowed without the board check. A refused pickup shows the
    /// can't-move marker and restores the stack's draw order.
    /// </summary>
    public bool pickupChecker (Checker checker)
    {
        if (!isInputActive ())
            return false;

        if (state != State.PlayerMove)
            return false;

        CheckerStack stack = checker.parent;
        if (stack != null) {
            if (stack.getTop () != checker) {
                // only drag from top of stack
                return false;
            }


            if (!board.pickupChecker (checker)) {
                // couldn't select - disallowed.
                Vector3 dir = stack.transform.up.y < 0 ? Vector3.down : Vector3.up;
                backgammonTimerView.spawnCantMove (stack.topPosition (true), dir);
                audioModel.PlayRandomPitch (audioModel.noMove);
                stack.updateStackOrder ();
                return false;
            }

            // If the picked-up checker was not selected yet, its stack is tapped so the board
            // selects it and shows its moves.
            if (!checker.isSelected) {
                tapStack (stack);
            }
        }

        return true;
    }

    /// <summary>
    /// Every stack's glow is turned off on every drag frame, so only the current nearest stack is
    /// lit.
    /// </summary>
    public void dragChecker (Checker checker, Camera eventCamera)
    {
        // drag the checker
        checker.drag (eventCamera);

        // reset all the stacks
        for (int i = 0; i < board.stacks.Length; i++) {
            board.stacks [i].setDragTargetGlow (false);
        }

        // have a stack to drop? show UI indicating valid stack
        CheckerStack nearest = board.getNearestStack(checker, eventCamera);
        if (nearest != null) {
            nearest.setDragTargetGlow (true);
        }
    }

    /// <summary>
    /// The move distance is the difference between stack indices. For a goal drop it is the number
    /// of stacks minus the start index; with N stacks and a checker on stack i, animateChecker
    /// receives N - i. If no stack is near, nothing happens here.
    /// </summary>
    public void dropChecker (Checker checker, Camera eventCamera)
    {
        int checkerStackIndex = board.getStackIndex (checker.parent);

        // have a stack to drop? check it out..
        CheckerStack nearest = board.getNearestStack(checker, eventCamera);
        if (nearest != null) {
            // goal stack?
            if (nearest.isGoal) {
                StartCoroutine(animateChecker(checker, checkerStackIndex, board.stacks.Length - checkerStackIndex));
                return;
            }

            // non-goal, see if valid move
            int distance = board.getStackIndex(nearest) - checkerStackIndex;
            CheckerStack nearestStack = nearest;
            board.clearStackSelection();
            if (distance > 0) {
                StartCoroutine(animateChecker(checker, checkerStackIndex, distance));
                return;
            } 

            // same stack!? shake & return
            StartCoroutine(animateCheckerOneStack(checker, nearestStack, true));
        } 
    }

    /// <summary>
    /// Squashes the top checker of the stack to 60% height and shifts it left by 15% and right by
    /// 25% of its width, then back, over about a quarter second. Input is paused while it runs.
    /// </summary>
    public IEnumerator shudderChecker(int stackIndex) {
        CheckerStack stack = board.getStack(stackIndex);
        Checker checker = stack.getTop();

        Vector2 startScale = new Vector2 (checker.transform.localScale.x, checker.transform.localScale.y);
        Vector2 squashedScale = new Vector3 (startScale.x, startScale.y * 0.6f);
        Vector3 checkerPos = checker.transform.localPosition;
        Vector3 shudderLeft = checkerPos + (checker.transform as RectTransform).rect.width * 0.15f * Vector3.left;
        Vector3 shudderRight = checkerPos + (checker.transform as RectTransform).rect.width * 0.25f * Vector3.right;

        inputPause (true);

        StartCoroutine (Anims.scale2 (checker.transform, startScale, squashedScale, 0.1f, 0f, Anims.Modes.EaseIn));
        yield return Anims.localMove (checker.transform, checkerPos, shudderLeft, 0.03f, 0f, Anims.Modes.EaseIn);
        yield return Anims.localMove (checker.transform, shudderLeft, shudderRight, 0.06f, 0f, Anims.Modes.Linear);
        StartCoroutine (Anims.localMove (checker.transform, shudderRight, checkerPos, 0.03f, 0f, Anims.Modes.EaseOut));  
        yield return Anims.scale2 (checker.transform, squashedScale, startScale, 0.1f, 0f, Anims.Modes.EaseIn);

        inputStart ();
    }

    #endregion

    public void movePlayerChecker (int fromIndex, int distance)
    {
        // Input stays paused until animateChecker either restarts it or hands the turn to the
        // computer.
        inputPause (true);
        Checker checker = board.getStack (fromIndex).getTop (true);
        StartCoroutine (animateChecker (checker, fromIndex, distance));
    }

    /// <summary>
    /// Turns a requested distance into dice use, sets the used dice, records undo entries, runs the
    /// checker animation and then decides whether the player moves again, the round ends, or the
    /// computer's turn starts.
    /// </summary>
    IEnumerator animateChecker (Checker checker, int fromStack, int distance)
    {
        board.clearStackSelection ();

        // doubles - pick the only legit one

        // check dice 1 then 2 for match		
        if (dicePaired) {
            // On doubles the free slots are used in order, and each step moves the checker by one
            // die until it reaches the target. From stack 5 with doubles of 3 and a distance of 6,
            // the first step lands on 8 and the second on 11, which is the target; the loop breaks
            // and slots 2 and 3 stay free.
            int stackIndex = fromStack;

            for (int i = 0; i < 4; i++) {

                if (!moveTaken [i]) {
                    setMoveTaken (i);

                    stackIndex += dice [i];
                    countTotalMoves (checker);

                    // last xover?
                    bool lastMove = stackIndex >= fromStack + distance;
                    CheckerStack stack = board.getStack (stackIndex);
                    undoTrackMove (checker, stack, i);
                    yield return animateCheckerOneStack (checker, stack, lastMove);
                    if (lastMove)
                        break;
                }
            }
        } else {
            // singles - pick the matching die
            CheckerStack stack = board.getStack (fromStack + distance);

            // test die 1, then die 2
            if (!moveTaken [0] && distance == dice [0]) {
                setMoveTaken (0);
                countTotalMoves (checker);
                undoTrackMove (checker, stack, 0);
                yield return animateCheckerOneStack (checker, stack, true);
            } else if (!moveTaken [1] && distance == dice [1]) {
                setMoveTaken (1);
                countTotalMoves (checker);
                undoTrackMove (checker, stack, 1);
                yield return animateCheckerOneStack (checker, stack, true);
            } else if (stack.isGoal) {

                // bearing off - use whichever dice is less (perfect play)
                if (!moveTaken [0] && distance < dice [0]) {
                    setMoveTaken (0);
                    countTotalMoves (checker);
                    undoTrackMove (checker, stack, 0);
                    yield return animateCheckerOneStack (checker, stack, true);
                } else if (!moveTaken [1] && distance < dice [1]) {
                    setMoveTaken (1);
                    countTotalMoves (checker);
                    undoTrackMove (checker, stack, 1);
                    yield return animateCheckerOneStack (checker, stack, true);
                }
                // if odds are equal and second dice is enough, then both used
                else if (!moveTaken [0] && !moveTaken [1] && distance == dice [0] + dice [1]) {
                    yield return animateCheckerTwoMoves (checker, fromStack, stack);
                } 
                else {
                    Debug.LogFormat ("ERROR - bearing off from {0} but not sure which to use {1}-{2} OR {3}:{4}",
                        fromStack, dice [0], (moveTaken [0]), dice [1], (moveTaken [1]));
                }
            } else {
                // A move that is not to the goal and matches neither die alone is taken as the sum
                // of both dice.
                yield return animateCheckerTwoMoves (checker, fromStack, stack);
            }
        }

        checker.setSelected (false);

        // can move any? if so, select bar or highlight valid moves
        bool tryAnother = false;
        // The player may keep moving if any slot is still free.
        for (int i = 0; i < 4; i++) {
            if (!moveTaken [i]) {
                tryAnother = true;
                break;
            }
        }

        // A finished board ends the round with reason complete, even if dice remain. The
        // few-captures bonus adds to the final score only; the sound chosen depends on whether the
        // computer made zero captures or more.
        if (board.isGameDone()) {
            timerView.spawnGameComplete();

            // bonus for few captures - doesn't set the score, just adds to final
            if (game.scoreNoCapsBonus () > 0) {
                AudioModel.TriggerImpact(AudioModel.Impact.Medium);
                if (game.cpuCaps <= 0) {
                    audioModel.Play(audioModel.bonusNoCap);
                } else {
                    audioModel.Play(audioModel.bonusOneCap);
                }
                Vector3 bonusPosition = board.noCapsFxPosition.position;
                backgammonTimerView.setScoreWithStreakBonus(game.score, bonusPosition, null, game.cpuCaps, Backgammon.EffectType.Bonus, false);
            }

            StartCoroutine (delayedEndGame (GameSession.REASON_COMPLETE, gameEndDelay));
        } else {
            // if nothing more then set first spot to valid
            board.updateGoalOpen ();

            if (tryAnother) {
                if (board.checkerOnBar (Checker.Team.Player)) {
                    board.selectBar (Checker.Team.Player);
                } else {
                    board.showValidMoves ();
                }
                inputStart ();

            } else {
                finishPlayerTurn ();
            }
        }
    }

    /// <summary>
    /// Input and the timer stop at once, so nothing changes while the last animations finish.
    /// minDelay is only waited when it is positive.
    /// </summary>
    IEnumerator delayedEndGame (int reasonCode, float minDelay)
    {
        inputPause (true);
        timerPause ();

        // make sure any animation has time to complete..
        if (minDelay > 0) {
            yield return new WaitForSeconds (minDelay);
        }
        confirmEndGame (reasonCode);
    }

    /// <summary>
    /// Picks the middle landing for a move that uses both dice. If stackB.isCapture is true, die
    /// 1's stack is visited first; otherwise die 0's is. Both paths end at stackC, the sum of both
    /// dice. From 4 with dice 2 and 5, A is 6, B is 9 and C is 11. The undo entries always record
    /// slot 0 first, then slot 1.
    /// </summary>
    IEnumerator animateCheckerTwoMoves (Checker checker, int fromStack, CheckerStack toStack)
    {

        CheckerStack stackA = board.getStack (fromStack + dice [0]);
        CheckerStack stackB = board.getStack (fromStack + dice [1]);
        CheckerStack stackC = board.getStack (fromStack + dice [0] + dice [1]);

        if(stackB.isCapture(checker)) {
            // capture on Far end so animate that first
            setMoveTaken (0);
            countTotalMoves (checker);
            undoTrackMove (checker, stackB, 0);
            yield return animateCheckerOneStack (checker, stackB, false);

            setMoveTaken (1);
            countTotalMoves (checker);
            undoTrackMove (checker, toStack, 1);
            yield return animateCheckerOneStack (checker, stackC, true);
        }
        else {
            // capture on close end so animate that first or 
            setMoveTaken (0);
            countTotalMoves (checker);
            undoTrackMove (checker, stackA, 0);
            yield return animateCheckerOneStack (checker, stackA, false);

            setMoveTaken (1);
            countTotalMoves (checker);
            undoTrackMove (checker, toStack, 1);
            yield return animateCheckerOneStack (checker, stackC, true);
        }
    }

     /// <summary>
     /// The checker is removed from its old stack and added to the new one before it animates, so
     /// stack contents are current while it travels. Undo moves skip the highlight. With
     /// returnEarly the coroutine yields a single frame so the next move can overlap. Otherwise it
     /// waits until the checker is Static, then handles goal scoring and captures.
     /// </summary>
     IEnumerator animateCheckerOneStack (Checker checker, CheckerStack toStack, bool returnEarly, bool isUndo = false)
    {
        // clear from old stack
        if (checker.parent != null) {
            checker.parent.remove (checker);
        }

        // add to new position
        if (!isUndo) {
            toStack.setHighlighted (true);
        }
        toStack.add (checker);

        // Runs when the checker lands. A landing on the bar plays its sound only for player
        // checkers; the computer's bar arrivals are silent.
        checker.pathMoveToStack(() => {
            if(!toStack.isBar) {
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
                audioModel.Play(checker.isPlayer ? audioModel.playerCheckPlaced : audioModel.cpuCheckPlaced);
            }
            else {
                if(checker.isPlayer) {
                    AudioModel.TriggerImpact (AudioModel.Impact.Light);
                    audioModel.Play (audioModel.playerCheckPlacedInBar);
                }
            }
        });

        // checker slide sound
        audioModel.Play(audioModel.checkMoved);

        // don't wait for animation to complete to allow overlap of moves into capture's
        if (returnEarly) {
            yield return null;
        } else {
            // wait for animation to complete before turning off glow and checking for capture
            while (checker.state != Checker.State.Static) {
                yield return null;
            }
        }

        toStack.setHighlighted (false);

        // GOAL! Score & IDLEPOP
        if (toStack.isGoal && checker.isPlayer) {
            game.scoreGoalForPlayer ();
            float delayTime = Tools.getDelayTime (ref lastScoreTime, audioModel.checkScoredDelay);
            audioModel.PlayDelayed (audioModel.checkScored, game.playerGoals - 1, delayTime);
            AudioModel.TriggerImpact (AudioModel.Impact.Medium);

            updateScoreDebug ();

            // fireworks FX - get the pos under final checker, then reverse since the stack is inverted
            Vector3 fxPosition = toStack.topPosition(true);
            GameObject obj = BackgammonFX.instance.spawnGoal(Checker.Team.Player, fxPosition);
            if (obj != null) {
                ParticleSystem [] systems = obj.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem each in systems) {
                    // The particle x-scale is mirrored when the goal is on the right, so the
                    // effect faces into the board.
                    each.transform.localScale = new Vector3 (board.IsGoalOnRight ? -1 : 1, 1, 1);
                }
            }

            timerView.setScore(game.score, true, fxPosition);
            backgammonScoreView.showGoal(checker.team, game.playerGoals);
        }

        // check for capture!
        if (toStack.isCaptureReady()) {
            yield return captureChecker (checker, toStack);
        }
    }

    /// <summary>
    /// The computer's path into its goal. It works like animateCheckerOneStack with a full wait and
    /// no goal scoring, because scoreComputerGoal runs before it. Bar arrivals make no sound.
    /// </summary>
    IEnumerator animateCheckerThruStack (Checker checker, CheckerStack toStack, CheckerStack thruStack)
    {
        // clear from old stack
        if (checker.parent != null) {
            checker.parent.remove (checker);
        }			

        // add to new position
        toStack.setHighlighted (true);
        toStack.add (checker);

        checker.pathMoveToStack(() => {
            if(!toStack.isBar) {
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
                audioModel.Play(checker.isPlayer ? audioModel.playerCheckPlaced : audioModel.cpuCheckPlaced);
            }
        });

        // checker slide sound
        audioModel.Play(audioModel.checkMoved);

        // wait for animation to complete before turning off glow and checking for capture
        while (checker.state != Checker.State.Static) {
            yield return null;
        }

        toStack.setHighlighted (false);

        // check for capture!
        if (toStack.isCaptureReady()) {
            yield return captureChecker (checker, toStack);
        } 
    }

    IEnumerator waitToSpawnCaptureFx(Checker checker, Vector3 fxPosition)
    {
        // Starting at MaxValue forces at least one frame of waiting. After that the distance is
        // checked each frame until the mover is within capFxDistance of the target position.
        float distance = float.MaxValue;
        while (distance > capFxDistance) {
            
            yield return 0;
            distance = Vector3.Distance(checker.mTransform.position, fxPosition);
        }

        BackgammonFX.instance.spawnCapture(checker.team, fxPosition);
        AudioModel.TriggerImpact(AudioModel.Impact.Medium);
        audioModel.Play(audioModel.captureStreak, game.capStreak);
    }

    IEnumerator captureChecker(Checker checker, CheckerStack toStack)
    {
        // The captured checker is read from the bottom of the destination stack.
        Checker capChecker = toStack.getBot(true);

        // record score in 1 spot, remove player from stack
        if (checker.isPlayer) {
            // Player capture: the score is updated first, then the effect waits for the mover to
            // arrive. A streak above one shows the streak bonus text; otherwise only the plain
            // score is shown. The captured checker then goes to the computer's bar.
            game.scoreCaptureForPlayer ();
            updateScoreDebug ();

            yield return StartCoroutine (waitToSpawnCaptureFx (checker, capChecker.mTransform.position));

            if (game.capStreak > 1) {
                backgammonTimerView.setScoreWithStreakBonus(game.score, capChecker.mTransform.position, toStack, game.capStreak, Backgammon.EffectType.Streak, false);
            } else {
                timerView.setScore (game.score, true, capChecker.mTransform.position);
            }

            backgammonScoreView.showCap (checker.team, game.capStreak);

            // animate the capture to the bar..
            yield return animateCheckerOneStack(capChecker, board.computerBarStack, true);
        }
        // otherwise record penalty, bail out the player
        else {
            // get the position of the captured checker before it moves to the bar
            Vector3 fxPosition = capChecker.mTransform.position;

            // A break marker is shown only if the player had a capture streak going, checked
            // before scoreCaptureForComputer runs.
            if (game.capStreak > 0) {

                Vector3 dir = Vector3.up;
                if (capChecker.parent != null) {

                    // if the cap is upside down then the text needs to be too
                    if (capChecker.parent.transform.up.y < 0) { dir.y = -dir.y; }
                }
                backgammonTimerView.spawnCapBreak(fxPosition, dir);
            }

            AudioModel.TriggerImpact(AudioModel.Impact.Medium);
            audioModel.PlayRandomPitch(audioModel.playerCaptured);
            game.scoreCaptureForComputer ();
            updateScoreDebug ();

            // reset player blocks after a cap
            game.resetBlockStreak();
            backgammonScoreView.clearBlocks();

            BackgammonFX.instance.spawnCapture(checker.team, fxPosition);
            timerView.setScore(game.score, true, fxPosition);
            backgammonScoreView.showCap(checker.team, game.cpuCaps);

            yield return animateCheckerOneStack(capChecker, board.playerBarStack, true);

            // With a player checker now on the bar, the goal's open state is recomputed.
            board.updateGoalOpen();
        }
    }

    #region Computer Play

    void finishPlayerTurn ()
    {
        diceView.hideDice ();
        board.hideValidMoves ();
        // Undo is cleared here, so moves from a finished turn can never be undone once the
        // computer plays.
        undoTrackClear ();
        StartCoroutine (beginComputerTurn ());
    }

    IEnumerator beginComputerTurn()
    {
        // Waits one frame before the computer turn starts, letting the player-turn teardown above
        // take effect first.
        yield return 0;

        turnId++;

        yield return showComputerRoll();
        yield return showComputerMove ();
    }

    /// <summary>
    /// Fills dice and moveTaken with the same rules as requestRoll, then waits cpuRollDelay seconds
    /// so the computer's roll is visible before it moves.
    /// </summary>
    IEnumerator showComputerRoll()
    {
        setState(State.ComputerRoll);

        dice [0] = DiceModel.roll ();
        dice [1] = DiceModel.roll ();

        if (dice [0] == dice [1]) {
            // doubles - show them all, all UP
            dicePaired = true;

            // use all four
            moveTaken [0] = moveTaken [1] = moveTaken [2] = moveTaken [3] = false;
            dice [2] = dice [0];
            dice [3] = dice [0];

            diceView.showDice (Checker.Team.Computer, dice [0], dice [1], dice [2], dice [3]);
        } else {
            // singles, first one in use, second ready for use - stay on same stack
            moveTaken [0] = moveTaken [1] = false;
            moveTaken [2] = moveTaken [3] = true;
            dicePaired = false;
            diceView.showDice (Checker.Team.Computer, dice [0], dice [1]);
        }

        yield return new WaitForSeconds(cpuRollDelay);
    }

    /// <summary>
    /// A computer goal ends the player's block streak, with a break effect only if the streak was
    /// above zero. The goal is then scored and shown.
    /// </summary>
    void scoreComputerGoal(Vector3 pos) {
        if (game.blockStreak > 0) {
            backgammonTimerView.spawnBlockBreak(backgammonScoreView.parentBlockPlayer.position, Vector3.right);
        }

        // reset player blocks after a cap
        game.resetBlockStreak();
        backgammonScoreView.clearBlocks();

        BackgammonFX.instance.spawnGoal(Checker.Team.Computer, pos);
        game.scoreGoalForComputer();
        updateScoreDebug();
        timerView.setScore(game.score, true, pos);
        backgammonScoreView.showGoal(Checker.Team.Computer, game.cpuGoals);
    }

    /// <summary>
    /// The computer moves toward lower indices; from the bar it starts at the number of stacks. A
    /// target below zero is its goal: a checker on stack 3 that rolls 5 targets -2.
    /// </summary>
    IEnumerator showComputerMove()
    {
        setState(State.ComputerMove);

        // computer's side of the board goes in reverse
        Checker checker = board.computerChecker;

        if (dicePaired) {
            for (int i = 0; i < 4; i++) {
                // Each doubles slot is tried from the checker's position at that moment, so
                // successful steps add up. A blocked slot scores a player block and the loop goes
                // on to the next slot.
                int index = checker.parent.isBar ? board.stacks.Length : board.getStackIndex(checker.parent);
                int myIndex = index - dice[i];
                bool isGoal = myIndex < 0;

                // if available, slide to it
                if (board.canComputerMove (myIndex)) {
                    setMoveTaken (i);

                    CheckerStack toStack = board.getStack (myIndex, Checker.Team.Computer);
                    toStack.setMoveCount (dice [i]);

                    if(isGoal) {
                        scoreComputerGoal (toStack.topPosition (true));
                        yield return animateCheckerThruStack(checker, toStack, board.computerGoalStack);
                    }
                    else {
                        yield return animateCheckerOneStack (checker, toStack, false);
                    }
                }
                else {
                    setMoveBlocked (i);
                    yield return scorePlayerBlock(diceView.getDiePos(i), myIndex);
                }
            }

        } else {
            // Three targets are worked out: A after die 0, B after die 1 and C after both. From 20
            // with dice 2 and 6, A is 18, B is 14 and C is 12.
            int index = checker.parent.isBar ? board.stacks.Length : board.getStackIndex(checker.parent);
            int indexA = index - dice [0];
            int indexB = index - dice [1];
            int indexC = index - (dice [0] + dice [1]);
            bool isGoalA = indexA < 0;
            bool isGoalB = indexB < 0;
            bool isGoalC = indexC < 0;

            CheckerStack stackA = board.getStack (indexA, Checker.Team.Computer);
            CheckerStack stackB = board.getStack (indexB, Checker.Team.Computer);
            CheckerStack stackC = board.getStack (index - (dice [0] + dice [1]), Checker.Team.Computer);

            stackA.setMoveCount (dice [0]);
            stackB.setMoveCount (dice [1]);
            stackC.setMoveCount (dice [0], dice [1]);

            // Priority order: a capture reached with die 0, then a capture with die 1, then a
            // plain move with die 0, then with die 1. If none apply, both dice are blocked.
            if (stackA.isCapture(checker)) {
                setMoveTaken (0);

                if (isGoalA) {
                    scoreComputerGoal (stackA.topPosition (true));
                    yield return animateCheckerThruStack(checker, stackA, board.computerGoalStack);
                }
                else {
                    yield return animateCheckerOneStack(checker, stackA, false);
                }

                if (board.canComputerMove(indexC)) {
                    setMoveTaken(1);

                    // The goal is scored at C only if the first step did not already reach the
                    // goal, so a checker cannot score twice.
                    if (!isGoalA && isGoalC) {
                        scoreComputerGoal (stackC.topPosition (true));
                        yield return animateCheckerThruStack(checker, stackC, board.computerGoalStack);
                    }
                    else {
                        yield return animateCheckerOneStack(checker, stackC, false);
                    }
                } else {
                    // A half-interval pause separates the first move from the block effect of the
                    // second die.
                    yield return new WaitForSeconds(blockRepeatTime * 0.5f);
                    setMoveBlocked (1);
                    yield return scorePlayerBlock(diceView.getDiePos(1), indexC);
                }
            } else if (stackB.isCapture(checker)) {
                setMoveTaken (1);
                if (isGoalB) {
                    scoreComputerGoal (stackB.topPosition (true));
                    yield return animateCheckerThruStack(checker, stackB, board.computerGoalStack);
                }
                else {
                    yield return animateCheckerOneStack(checker, stackB, false);
                }
                if (board.canComputerMove(indexC)) {
                    setMoveTaken(0);
                    if (!isGoalB && isGoalC) {
                        scoreComputerGoal (stackC.topPosition (true));
                        yield return animateCheckerThruStack(checker, stackC, board.computerGoalStack);
                    }
                    else {
                        yield return animateCheckerOneStack(checker, stackC, false);
                    }
                } else {
                    yield return new WaitForSeconds(blockRepeatTime * 0.5f);
                    setMoveBlocked (0);
                    yield return scorePlayerBlock(diceView.getDiePos(0), indexC);
                }
            } else if (stackA.canAdd(checker)) {
                setMoveTaken (0);
                if (isGoalA) {
                    scoreComputerGoal (stackA.topPosition (true));
                    yield return animateCheckerThruStack(checker, stackA, board.computerGoalStack);
                }
                else {
                    yield return animateCheckerOneStack(checker, stackA, false);
                }
                if (stackC.canAdd(checker)) {
                    setMoveTaken(1);

                    if (!isGoalA && isGoalC) {
                        scoreComputerGoal (stackC.topPosition (true));
                        yield return animateCheckerThruStack(checker, stackC, board.computerGoalStack);
                    }
                    else {
                        yield return animateCheckerOneStack(checker, stackC, false);
                    }
                } else {
                    yield return new WaitForSeconds(blockRepeatTime * 0.5f);
                    setMoveBlocked (1);
                    yield return scorePlayerBlock(diceView.getDiePos(1), indexC);
                }
            } else if (stackB.canAdd(checker)) {
                setMoveTaken (1);

                if (isGoalB) {
                    scoreComputerGoal (stackB.topPosition (true));
                    yield return animateCheckerThruStack(checker, stackB, board.computerGoalStack);
                }
                else {
                    yield return animateCheckerOneStack(checker, stackB, false);
                }
                if (stackC.canAdd(checker)) {
                    setMoveTaken (0);

                    if (!isGoalB && isGoalC) {
                        scoreComputerGoal (stackC.topPosition (true));
                        yield return animateCheckerThruStack(checker, stackC, board.computerGoalStack);
                    }
                    else {
                        yield return animateCheckerOneStack(checker, stackC, false);
                    }
                } else {
                    yield return new WaitForSeconds(blockRepeatTime * 0.5f);
                    setMoveBlocked (0);
                    yield return scorePlayerBlock(diceView.getDiePos(0), indexC);
                }
            }
            // not able to move either single
            else {
                // With neither die playable, the player earns two block points, one for each
                // target.
                setMoveBlocked (0);
                yield return scorePlayerBlock(diceView.getDiePos(0), indexA);
                setMoveBlocked (1);
                yield return scorePlayerBlock(diceView.getDiePos(1), indexB);
            }
        }

        // small delay after computer move
        yield return new WaitForSeconds (cpuPostMoveDelay);

        yield return beginPlayerTurn ();
    }

    /// <summary>
    /// Scores one block for the player. The effect sits on the top checker of the blocked stack
    /// when that stack exists, and on the computer checker otherwise; it is flipped for upside-down
    /// stacks. The sound variant is blockStreak - 1. Waiting blockRepeatTime spaces out consecutive
    /// blocks.
    /// </summary>
    IEnumerator scorePlayerBlock (Vector3 diePos, int stackIndex)
    {
        game.scoreBlockForPlayer (1);
        updateScoreDebug ();

        Vector3 fxPosition = board.computerChecker.getPosition();
        bool fxFlipped = false;
        CheckerStack stackBlocked = board.getStack (stackIndex, Checker.Team.Computer);
        if (stackBlocked != null) {
            fxPosition = stackBlocked.getTop().getPosition();

            if (stackBlocked.transform.up.y < 0) {
                fxFlipped = true;
            }

            BackgammonFX.instance.spawnStackBlock (Checker.Team.Player, stackBlocked);
        }

        BackgammonFX.instance.spawnBlock (Checker.Team.Player, diePos);

        backgammonTimerView.setScoreWithStreakBonus(game.score, fxPosition, stackBlocked, game.blockStreak, Backgammon.EffectType.Block, fxFlipped, turnId);

        AudioModel.TriggerImpact (AudioModel.Impact.Light);
        audioModel.Play (audioModel.blockCombo, game.blockStreak - 1);

        backgammonScoreView.showBlock (game.blockStreak);

        yield return new WaitForSeconds (blockRepeatTime);
    }       

    #endregion

    IEnumerator beginPlayerTurn()
    {
        // The dice and move highlights are cleared before the stage advances and the roll button
        // comes back.
        diceView.hideDice ();
        board.hideValidMoves ();

        // next turn
        game.nextStage ();

        // reset player blocks after a cap
        game.resetBlockStreak();
        backgammonScoreView.clearBlocks();

        timerView.setScore (game.score, true);
        updateScoreDebug ();

        yield return diceView.showButton ();
        setState (State.PlayerRoll);

        inputStart();
    }

    #region Help
    /// Put the game into a simple mode without the timer or anything that can affect the board etc.
    public void hideHelp(bool animated)
    {
        // Does nothing when no help view is assigned.
        if (helpView == null) {
            return;
        }
        helpView.gameObject.SetActive(false);
    }

    /// <summary>
    /// forced skips the input-active check; Start uses it to show help before input has begun. The
    /// help view itself is still required.
    /// </summary>
    public void viewHelp(bool forced = false)
    {
        if ((helpView == null) || (!isInputActive () && !forced)) {
            return;
        }

        inputPause(true);
        timerPause ();
        LoadingScreenView.Hide (true);

        // load count and increment
        int count = PlayerPrefs.GetInt ("FTUE_seen_backgammon_v2");
        PlayerPrefs.SetInt ("FTUE_seen_backgammon_v2", count + 1);

        showInstructions = false;

        helpView.showInstructions (this);
    }

    /// <summary>
    /// On the first viewing the round begins with no delay; on later viewings input and the timer
    /// simply resume.
    /// </summary>
    public void instructionsDone ()
    {
        if (!gameBegun) {
            StartCoroutine (beginGame (0));
        } else {
            inputStart ();
            timerStart ();
        }
    }
    #endregion

    #region Undo
    /// <summary>
    /// Score, goal count and capture streak are restored first. The checker then returns to its
    /// source stack without a highlight, its die slot is freed, and any checker it captured is
    /// brought back.
    /// </summary>
    IEnumerator undoMoveAction (UndoAction act)
    {
        inputPause (true);
        board.clearStackSelection ();

        // check for capture - modify before reverse checker movement -putting the captured guy back
        // don't need to worry about capStreakStart since it only resets at the beginning of a new computer turn which isn't undoable
        game.undoMove (act.scoreStart, act.capStreakStart, act.playerGoalsStart);
        backgammonScoreView.showCap (Checker.Team.Player, game.capStreak);

        // A checker that came off the bar returns there deselected; the bar is reselected below if
        // a player checker is still on it.
        if (act.fromStack.isBar) {
            act.fromStack.setSelected (false);
        }

        yield return animateCheckerOneStack (act.checker, act.fromStack, false, true);

        backgammonScoreView.showTotalMoves (game);

        // battery back
        diceView.setDieReady (act.die);
        moveTaken [act.die] = false;

        // was a capture, need to move the cap back to the player's bar
        if (act.didCapture) {
            // The captured checker is taken from the bottom of the computer's bar and returned to
            // the stack where the capture happened.
            Checker checkerCap = board.computerBarStack.getBot(true);
            if (checkerCap != null) {
                yield return animateCheckerOneStack (checkerCap, act.toStack, true, true);

                backgammonScoreView.showTotalMoves (game);
            }
        }

        if (board.checkerOnBar (Checker.Team.Player)) {
            board.selectBar (Checker.Team.Player);
        }

        timerView.setScore (game.score, true);

        // The button stays enabled while earlier moves from this turn can still be undone.
        undoBtn.interactable = undoActions.Count > 0;

        updateScoreDebug ();

        inputStart ();
    }

    /// <summary>
    /// Must be called before the checker leaves its stack, because fromStack is read from
    /// checker.parent. didCapture is set when the destination holds exactly one checker and it is a
    /// computer checker.
    /// </summary>
    void undoTrackMove (Checker checker, CheckerStack toStack, int die)
    {
        UndoAction act = new UndoAction ();
        act.checker = checker;
        act.fromStack = checker.parent;
        act.toStack = toStack;

        // info to allow regresh if undone
        act.die = die;
        act.scoreStart = game.score;
        act.playerGoalsStart = game.playerGoals;
        act.capStreakStart = game.capStreak;

        // there can only be one capture..
        if (toStack.checkers.Count == 1 && toStack.checkers [0].isComputer) {
            act.didCapture = true;
        }

        undoActions.Push (act);
        undoBtn.interactable = true;
    }

    void undoTrackClear ()
    {
        undoActions.Clear ();
        undoBtn.interactable = false;
    }

    public void undoLastAction ()
    {
        // Ignored while input is inactive. Moves and undos pause input, so a second undo cannot
        // start during an animation.
        if (!isInputActive () || undoActions.Count <= 0)
            return;

        UndoAction act = undoActions.Pop ();
        StartCoroutine (undoMoveAction (act));
    }

    public void requestUndo ()
    {
        // Forwards to undoLastAction.
        undoLastAction ();
    }

    #endregion

    #region Game End/New

    public void requestEndGame ()
    {
        // Like requestPauseGame: ignored while input is inactive, then input and timer are paused
        // before the confirm dialog shows.
        if (!isInputActive ()) {
            return;
        }
        audioModel.Play (audioModel.buttonTapped);

        inputPause (true);
        conditionalTimerPause ();

        endGameDialog.gameObject.SetActive (true);
        endGameDialog.show (true);
    }

    public void cancelEndGame ()
    {
        // Resumes input and the timer and closes the confirm dialog, returning to the round in
        // progress.
        inputStart ();
        timerStart ();
        audioModel.Play (audioModel.buttonTapped);

        endGameDialog.hide ();
    }

    /// <summary>
    /// The score is rounded before comparing. The all-time best updates only when beaten. Today's
    /// best is valid only if the stored day of year and year match the current ones; otherwise it
    /// counts as zero, so the first game on a new day always sets it and stores the new day and
    /// year.
    /// </summary>
    int recordHiScore ()
    {
        topScore = PlayerPrefs.GetInt ("BACKGAMMON_hs");
        int gameScore = Mathf.RoundToInt (game.score);

        if (topScore < gameScore) {
            topScore = gameScore;
            PlayerPrefs.SetInt ("BACKGAMMON_hs", gameScore);
        }
        System.DateTime now = System.DateTime.Now;

        int storedTopScoreTodayDay = PlayerPrefs.GetInt ("BACKGAMMON_TopScoreTodayDay", -1);
        int storedTopScoreTodayYear = PlayerPrefs.GetInt ("BACKGAMMON_TopScoreTodayYear", -1);

        if (now.DayOfYear != storedTopScoreTodayDay || now.Year != storedTopScoreTodayYear) {
            topScoreToday = 0;
        } else {
            topScoreToday = PlayerPrefs.GetInt ("BACKGAMMON_TopScoreToday");
        }
        if (topScoreToday < gameScore) {
            topScoreToday = gameScore;
            PlayerPrefs.SetInt ("BACKGAMMON_TopScoreToday", topScoreToday);
            PlayerPrefs.SetInt ("BACKGAMMON_TopScoreTodayDay", now.DayOfYear);
            PlayerPrefs.SetInt ("BACKGAMMON_TopScoreTodayYear", now.Year);
        }
        return topScore;
    }

    public void confirmEndGame (int reasonCode = -1)
    {
        // The gameEnded guard means a timeout, a finished board or a manual end can close the
        // round only once.
        if (gameEnded)
            return;
        gameEnded = true;

        inputPause (true);
        timerPause ();

        if (endGameDialog.gameObject.activeInHierarchy) {
            endGameDialog.hide ();
        }

        // add time left - which may include an end-of-game timeout bonus
        game.scoreTimeRemain (timeNow);
        timerView.setScore (game.score, true);

        // get bonus for moves made
        game.scoreMoveTiers ();
        timerView.setScore (game.score, true);

        updateScoreDebug ();

        GameSession.EndGameReason gameEndReason;

        // end game sound
        switch (reasonCode) {
        case GameSession.REASON_TIMEOUT:
            audioModel.Play (audioModel.gameDoneTimeout);
            gameEndReason = GameSession.EndGameReason.Timeout;
            break;
        case GameSession.REASON_NO_MOVES:
            audioModel.Play (audioModel.gameDoneNoMoves);
            gameEndReason = GameSession.EndGameReason.NoMoves;
            break;
        case GameSession.REASON_MANUAL:
            audioModel.Play (audioModel.gameDoneManual);
            gameEndReason = GameSession.EndGameReason.Manual;
            break;
        case GameSession.REASON_COMPLETE:
            audioModel.Play (audioModel.gameDoneComplete);
            gameEndReason = GameSession.EndGameReason.Complete;
            break;
        default:
            audioModel.Play (audioModel.gameDoneManual);
            gameEndReason = GameSession.EndGameReason.Unknown;
            break;
        }

        // stop music, demote, 
        audioModel.PauseMusic (true);

        recordHiScore ();

        scoreSummaryView.gameObject.SetActive (true);
        scoreSummaryView.showAnimated (
            this,
            gameEndReason,
            game,
            Mathf.RoundToInt (game.score),
            Mathf.RoundToInt (game.scoreFromTime),
            Mathf.RoundToInt (game.scoreFromMoves),
            topScore,
            topScoreToday);

        // Reads the last match's cash flag and entry amount, multiplies the amount by 100 and
        // truncates it to an int for analytics, so 1.5 becomes 150. Null values leave isCash false
        // and the fee at zero.
        bool isCash = false;
        float entryFee = 0;
        if (TetherSkillzDelegateCommon.lastMatchInfo != null) {
            if (TetherSkillzDelegateCommon.lastMatchInfo.IsCash != null) {
                isCash = (bool)TetherSkillzDelegateCommon.lastMatchInfo.IsCash;

            }

            if (isCash) {
                if (TetherSkillzDelegateCommon.lastMatchInfo.EntryCash != null) {
                    entryFee = 100 * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryCash;
                }
            } else {
                if (TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints != null) {
                    entryFee = 100 * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints;
                }
            }
        }

        Analytics.track ("game Done", "score", Mathf.RoundToInt (game.score),
            "isCash", isCash,
            "entryFee", ((int)entryFee).ToString ()
        );
    }

    /// <summary>
    /// During a multiplayer match, the score is reported once the transition blocker shows;
    /// otherwise the home scene loads.
    /// </summary>
    public void saveGame ()
    {
        // stop music
        audioModel.StopMusic ();

        // save game state so it can be resumed - NOTE - don't reset the exit counter... 
        GameSession.ActiveGame = game;

        // leave scene
        if (MultiplayerModel.IsMatchInProgress ()) {
            TransitionView.ShowBlocker(transitionColor, () => {
                MultiplayerModel.ReportScore(Mathf.RoundToInt(game.score));
            });
        } else {
            TransitionView.LoadScene (true, AppModel.HomeScene, transitionColor);
        }
    }

    public void startNewGame ()
    {
        resetAndBegin ();
    }

    public void exitGame ()
    {
        TransitionView.LoadScene (true, AppModel.HomeScene, transitionColor);
    }

    #endregion


    #region Parameters

    void getGameParameters ()
    {
        // RoundTime comes from the match rules when a match is in progress, defaulting to -1 when
        // absent, and is passed to the session before the round time is applied.
        if (MultiplayerModel.IsMatchInProgress ()) {

            Dictionary<string, string> rules = MultiplayerModel.GetMatchRules ();
            if (rules != null) {
                float roundTime = Tools.getFloat ("RoundTime", rules, -1.0f);
                game.addParams (roundTime);
            }
        }

        setRoundTime (game.roundTime);

        // only show instructions until the tutorial has been seen
        int tutorialSeenCount = PlayerPrefs.GetInt("FTUE_seen_backgammon_v2");
        // Instructions are shown only while the tutorial counter is zero or below; viewHelp raises
        // it each time.
        showInstructions = tutorialSeenCount <= 0;
    }

    #endregion

}
