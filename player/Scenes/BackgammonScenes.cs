// Backgammon's game scene (backgammonGameScene): the controller and the board with twelve stacks (0-5 on
// the bottom row from right to left, 6-11 on the top row from left to right, the top row turned over),
// the bars and goals, dice, score, timer, tip, dialogs, summary, help and the wipe, the checker and path prefabs
// and the FX spawners, wired as the scene holds them. Art is blank.
using System;
using UnityEngine;
using LanveZo.WordGames;
using UnityEngine.UI;

/// <summary>
/// Builds the backgammon game scene in code and hooks it to the scene name, and builds the home
/// screen's checker hop. The prefab templates are made once and shared by both.
/// </summary>
public static class BackgammonScenes
{
    /// <summary>
    /// These are canvas units: each stack is 110 by 480, stack centres are 140 apart, and the two
    /// rows sit at y = ±300.
    /// </summary>
    public const float StackWidth = 110, StackHeight = 480, StackStep = 140, RowY = 300;

    /// <summary>
    /// These are set by MakePrefabs; s_PlayerChecker also serves as its done flag.
    /// </summary>
    static GameObject s_PlayerChecker, s_ComputerChecker, s_Path, s_Fx, s_ScoreAdd, s_Streak;

    public static void Register()
    {
        // Register does not build anything itself: Game runs only when the scene named by
        // AppModel.GameScene for Backgammon is loaded.
        Build.Register(AppModel.GameScene(AppModel.GameConfig.Backgammon), Game);
    }

    // Where stack i of the classic layout stands on the board.
    public static Vector2 StackPosition(int i)
    {
        // Worked through: i = 0 gives x = 2.5 × 140 = 350, y = -300; i = 5 gives x = -350. Then i
        // = 6 gives (6 − 8.5) × 140 = -350, y = 300, and i = 11 gives x = 350.
        return i < 6 ? new Vector2((2.5f - i) * StackStep, -RowY) : new Vector2((i - 8.5f) * StackStep, RowY);
    }

    static void Game()
    {
        Build.MainCamera(Vector3.zero);
        GameObject audio = Build.Go("Audio", null, typeof(BackgammonAudioModel), typeof(SummaryAudioModel), typeof(FTUEAudioModel));
        BackgammonAudioModel audioModel = audio.GetComponent<BackgammonAudioModel>();
        audioModel.music = new AudioSource[] { Build.Audio(audio, "music") };
        audioModel.timesUp = Build.Audio(audio, "timesUp");
        audioModel.gameDoneComplete = Build.Audio(audio, "gameDoneComplete");
        // The prefabs must exist before the spawner below is given them.
        MakePrefabs();

        BackgammonCheckerSpawner spawner = Build.Go("CheckerSpawner", null, typeof(BackgammonCheckerSpawner)).GetComponent<BackgammonCheckerSpawner>();
        spawner.prefabPlayer = s_PlayerChecker;
        spawner.prefabComputer = s_ComputerChecker;
        spawner.prefabPath1 = s_Path;
        // Both path slots get the same template.
        spawner.prefabPath2 = s_Path;

        Canvas canvas = Build.Canvas("Canvas");
        Transform root = canvas.transform;
        // The board is built before the controller so that the controller, and the layout button's
        // listener, can be given it.
        BackgammonBoard board = Board(root, audioModel);

        BackgammonFX fx = Build.Ui("FX", root, typeof(BackgammonFX)).GetComponent<BackgammonFX>();
        fx.animationParent = fx.transform;
        // All four FX slots share the one particle prefab.
        fx.prefabPlayerCap = fx.prefabPlayerBlock = fx.prefabStackBlock = fx.prefabCPUCap = s_Fx;

        GameObject go = Build.Go("Game", null, typeof(BackgammonGameController));
        BackgammonGameController controller = go.GetComponent<BackgammonGameController>();
        controller.board = board;
        controller.audioModel = audioModel;
        board.layoutToggleButton.onClick.AddListener(board.toggleBoardLayout);

        controller.diceView = Dice(root, controller);
        controller.backgammonScoreView = ScoreView(root);
        controller.backgammonTimerView = TimerView(root);
        // Both timer fields hold the same view object.
        controller.timerView = controller.backgammonTimerView;

        BackgammonTipView tip = Build.Ui("Tip", root, typeof(BackgammonTipView)).GetComponent<BackgammonTipView>();
        tip.handGraphic = Build.Image("Image", Build.Ui("Hand", tip.transform).transform);
        tip.tapGraphic = Build.Image("Tap", tip.transform);
        tip.helpLabel = Build.Text("Label", tip.transform, "Tap a stack to move");
        controller.backgammonTipView = tip;

        // Only the Undo button is kept by the controller; Pause, End and Help are wired to their
        // callbacks and nothing else.
        controller.undoBtn = Build.Button("Undo", root, controller.requestUndo);
        Build.Button("Pause", root, controller.requestPauseGame);
        Build.Button("End", root, controller.requestEndGame);
        Build.Button("Help", root, () => controller.viewHelp());

        // The debug score labels are grouped under a "Debug" object, so their paths run through
        // it.
        Transform debug = Build.Ui("Debug", root).transform;
        controller.debugScoreCap = Build.Tmp("Cap", debug);
        controller.debugScoreBlock = Build.Tmp("Block", debug);
        controller.debugScoreGoal = Build.Tmp("Goal", debug);
        controller.debugScoreTime = Build.Tmp("Time", debug);
        controller.debugScoreMove = Build.Tmp("Move", debug);
        controller.debugCapBonus = Build.Tmp("CapBonus", debug);
        controller.debugCapPenalty = Build.Tmp("CapPenalty", debug);

        // The pause dialog has only a Resume button. The end dialog confirms with
        // GameSession.REASON_MANUAL or cancels.
        controller.pauseGameDialog = Dialog("PauseDialog", root, "Resume", controller.requestUnpauseGame, null, null);
        controller.endGameDialog = Dialog("EndDialog", root, "End", () => controller.confirmEndGame(GameSession.REASON_MANUAL),
            "Cancel", controller.cancelEndGame);
        // The summary shares the score view already given to the controller.
        controller.scoreSummaryView = Summary(root, audio.GetComponent<SummaryAudioModel>(), controller.backgammonScoreView);
        controller.helpView = Build.Help(root, audio.GetComponent<FTUEAudioModel>(), "How to play",
            "Roll, then move your checkers by the dice into the goal.", "Got it");
        controller.audioPanel = HomeScenes.SoundPanel(root, audioModel);
        Build.Wipe(root, false);
    }

    // The home logo's checker, joined to the home animator: it rests on one stack and hops onto the
    // other along a path from the checker spawner once the intro is in.
    public static void HomeChecker(HomeBackgammonAnimator animator)
    {
        // MakePrefabs makes sure s_Path exists even when the game scene was never built. This
        // spawner only gets the first path prefab.
        MakePrefabs();
        Build.Go("CheckerSpawner", null, typeof(BackgammonCheckerSpawner)).GetComponent<BackgammonCheckerSpawner>().prefabPath1 = s_Path;
        // The two stacks stand 400 apart on one level and are not turned over.
        CheckerStack from = Stack("HomeStackA", animator.transform, new Vector2(-200, 0), false);
        animator.homeStack = Stack("HomeStackB", animator.transform, new Vector2(200, 0), false);
        // The checker starts as a child of the first stack's checker parent, placed at that
        // stack's top position, and its parent field points back at that same stack.
        GameObject go = Build.Ui("HomeChecker", from.stackParent, typeof(HomeBackgammonChecker));
        go.transform.localPosition = from.topPosition(false);
        HomeBackgammonChecker checker = go.GetComponent<HomeBackgammonChecker>();
        checker.image = Build.Image("Image", go.transform);
        checker.trail = Build.Go("Trail", go.transform, typeof(TrailRenderer)).GetComponent<TrailRenderer>();
        checker.parent = from;
        animator.homeChecker = checker;
    }

    // ---- the board ----

    static BackgammonBoard Board(Transform root, BackgammonAudioModel audioModel)
    {
        GameObject go = Build.Ui("Board", root, typeof(BackgammonBoard));
        ((RectTransform)go.transform).sizeDelta = new Vector2(1080, 1200);
        BackgammonBoard board = go.GetComponent<BackgammonBoard>();
        board.audioModel = audioModel;
        board.stacks = new CheckerStack[12];
        for (int i = 0; i < 12; i++)
        {
            // Stacks 6 to 11 are built turned over. The bottom row sets the player's path angle to
            // -30 and the top row sets the computer's; the other angle is left at its default.
            board.stacks[i] = Stack("Stack" + i, go.transform, StackPosition(i), i >= 6);
            if (i < 6)
            {
                board.stacks[i].pathAnglePlayer = -30;
            }
            else
            {
                board.stacks[i].pathAngleCPU = -30;
            }
        }
        // side = 3 × 140 + 110 = 530, one step and a stack width beyond the outermost stack centre
        // at 350.
        float side = 3 * StackStep + StackWidth;
        // The player's goal is top right and the computer's bar top left, both turned like the top
        // row. The computer's goal is bottom right and the player's bar bottom left.
        board.playerGoalStack = Stack("PlayerGoal", go.transform, new Vector2(side, RowY), true);
        board.playerGoalStack.isGoal = true;
        board.computerBarStack = Stack("ComputerBar", go.transform, new Vector2(-side, RowY), true);
        board.computerBarStack.isBar = true;
        board.computerGoalStack = Stack("ComputerGoal", go.transform, new Vector2(side, -RowY), false);
        board.computerGoalStack.isGoal = true;
        board.playerBarStack = Stack("PlayerBar", go.transform, new Vector2(-side, -RowY), false);
        board.playerBarStack.isBar = true;
        board.playerGoalStackBG = Build.Ui("PlayerGoalBG", go.transform).GetComponent<RectTransform>();
        board.computerBarStackBG = Build.Ui("ComputerBarBG", go.transform).GetComponent<RectTransform>();
        board.computerGoalStackBG = Build.Ui("ComputerGoalBG", go.transform).GetComponent<RectTransform>();
        board.playerBarStackBG = Build.Ui("PlayerBarBG", go.transform).GetComponent<RectTransform>();

        // The highlight follows the player's goal stack. Its top and bottom groups reuse the same
        // child names, so only the parent names tell their paths apart.
        CheckerGoalHighlight highlight = Build.Ui("GoalHighlight", go.transform, typeof(CheckerGoalHighlight)).GetComponent<CheckerGoalHighlight>();
        highlight.goalCheckerStack = board.playerGoalStack;
        highlight.topParent = Build.Ui("Top", highlight.transform);
        highlight.topMoveBubble = Build.Ui("Bubble", highlight.topParent.transform);
        highlight.topMoveBubbleSingle = Build.Ui("BubbleSingle", highlight.topParent.transform);
        highlight.topLabel = Build.Tmp("Label", highlight.topParent.transform);
        highlight.bottomParent = Build.Ui("Bottom", highlight.transform);
        highlight.bottomMoveBubble = Build.Ui("Bubble", highlight.bottomParent.transform);
        highlight.bottomMoveBubbleSingle = Build.Ui("BubbleSingle", highlight.bottomParent.transform);
        highlight.bottomLabel = Build.Tmp("Label", highlight.bottomParent.transform);
        board.goalHighlight = highlight;
        board.goalClosedParent = Build.Ui("GoalClosed", go.transform);
        board.goalOpenParents = new GameObject[] { Build.Ui("GoalOpen", go.transform) };

        // The layout button hangs from the canvas root, not from the board, so its path does not
        // run through Board.
        board.layoutToggleButton = Build.Button("Layout", root);
        board.layoutIcon = Build.Ui("Icon", board.layoutToggleButton.transform, typeof(Image));
        board.layoutLabel = Build.Tmp("Label", board.layoutToggleButton.transform);
        board.noCapsFxPosition = Build.Ui("NoCapsFx", go.transform).GetComponent<RectTransform>();
        board.animationPanel = Build.Ui("AnimationPanel", go.transform).transform;
        return board;
    }

    static CheckerStack Stack(string name, Transform board, Vector2 position, bool top)
    {
        // Each stack has its own Image, and its checkers go under a separate "Checkers" child.
        GameObject go = Build.Ui(name, board, typeof(Image), typeof(CheckerStack));
        RectTransform rt = (RectTransform)go.transform;
        rt.anchoredPosition = position;
        rt.sizeDelta = new Vector2(StackWidth, StackHeight);
        // Turning a stack 180 degrees flips its children along with it.
        rt.localEulerAngles = new Vector3(0, 0, top ? 180 : 0);
        CheckerStack stack = go.GetComponent<CheckerStack>();
        stack.stackParent = Build.Ui("Checkers", go.transform).transform;
        stack.stackHighlight = Build.Ui("Highlight", go.transform, typeof(Image));
        stack.dragTargetGlow = Build.Ui("DragGlow", go.transform, typeof(Image));
        stack.stackMoveBubbleSingle = Build.Ui("MoveSingle", go.transform, typeof(Image));
        stack.stackMoveBubbleDouble = Build.Ui("MoveDouble", go.transform, typeof(Image));
        stack.stackMoveLabel = Build.Tmp("MoveLabel", go.transform);
        // The highlight, the drag glow and both move bubbles start hidden; the move label is left
        // as built.
        stack.stackHighlight.SetActive(false);
        stack.dragTargetGlow.SetActive(false);
        stack.stackMoveBubbleSingle.SetActive(false);
        stack.stackMoveBubbleDouble.SetActive(false);
        return stack;
    }

    // ---- prefabs ----

    static void MakePrefabs()
    {
        // The prefabs are made once per run, whichever of Game or HomeChecker asks first.
        if (s_PlayerChecker != null)
        {
            return;
        }
        // Inside this class the name Checker also names the method below, so global:: is used here
        // to reach the Checker type.
        s_PlayerChecker = Checker("CheckerPlayer", global::Checker.Team.Player);
        s_ComputerChecker = Checker("CheckerComputer", global::Checker.Team.Computer);
        s_Path = Build.Prefab("Path", typeof(BezierSpline));
        s_Fx = Build.Prefab("Fx", typeof(RectTransform), typeof(ParticleSystem));
        s_ScoreAdd = Build.Prefab("ScoreAdd", typeof(RectTransform), typeof(CanvasGroup));
        Build.Text("Text", s_ScoreAdd.transform);
        // The streak prefab is kept as its GameObject for the timer view's bonus text.
        s_Streak = Build.StreakPrefab("Streak").gameObject;
    }

    static GameObject Checker(string name, Checker.Team team)
    {
        GameObject go = Build.Prefab(name, typeof(RectTransform), typeof(Animator), typeof(Checker));
        ((RectTransform)go.transform).sizeDelta = new Vector2(StackWidth, StackWidth);
        Checker checker = go.GetComponent<Checker>();
        checker.team = team;
        checker.image = Build.Image("Image", go.transform);
        checker.highlight = Build.Ui("Highlight", go.transform, typeof(Image));
        checker.shadow = Build.Ui("Shadow", go.transform, typeof(Image));
        checker.trail = Build.Go("Trail", go.transform, typeof(TrailRenderer)).GetComponent<TrailRenderer>();
        checker.interactiveGlow = Build.Ui("Glow", go.transform, typeof(Image));
        return go;
    }

    // ---- views ----

    static BackgammonDiceView Dice(Transform root, BackgammonGameController controller)
    {
        GameObject go = Build.Ui("Dice", root, typeof(Animator), typeof(BackgammonDiceView));
        ((RectTransform)go.transform).anchoredPosition = new Vector2(0, -800);
        BackgammonDiceView dice = go.GetComponent<BackgammonDiceView>();
        dice.diceViewAnimator = go.GetComponent<Animator>();
        // Six blank sprites are made for each side, named die1 to die6 and dieCPU1 to dieCPU6.
        dice.spriteDiePlayer = new Sprite[6];
        dice.spriteDieComputer = new Sprite[6];
        for (int i = 0; i < 6; i++)
        {
            dice.spriteDiePlayer[i] = Build.BlankSprite("die" + (i + 1));
            dice.spriteDieComputer[i] = Build.BlankSprite("dieCPU" + (i + 1));
        }
        // Four die slots are built, Die0 to Die3, each with its own Image.
        dice.diceParents = new GameObject[4];
        dice.diceImages = new Image[4];
        for (int i = 0; i < 4; i++)
        {
            dice.diceParents[i] = Build.Ui("Die" + i, go.transform);
            dice.diceImages[i] = Build.Image("Image", dice.diceParents[i].transform);
        }
        Button roll = Build.Button("Roll", go.transform, "Roll");
        // The Roll button gets a CanvasGroup. The view keeps the button's GameObject, and a click
        // calls requestRoll on the controller.
        roll.gameObject.AddComponent<CanvasGroup>();
        roll.onClick.AddListener(controller.requestRoll);
        dice.rollButton = roll.gameObject;
        return dice;
    }

    static BackgammonScoreView ScoreView(Transform root)
    {
        BackgammonScoreView view = Build.Ui("Score", root, typeof(BackgammonScoreView)).GetComponent<BackgammonScoreView>();
        Transform t = view.transform;
        view.moveBarSlider = Build.Ui("MoveBar", t, typeof(Slider)).GetComponent<Slider>();
        view.moveBarFill = Build.Image("Fill", view.moveBarSlider.transform);
        view.moveBarMedal1 = Build.Tmp("Medal1", t);
        view.moveBarMedal2 = Build.Tmp("Medal2", t);
        view.moveBarMedal3 = Build.Tmp("Medal3", t);
        view.moveBarMedal4 = Build.Tmp("Medal4", t);
        view.moveBarMedal5 = Build.Tmp("Medal5", t);
        // There are six colour tiers against five medal labels.
        view.colorTiers = new Color[] { Colors.green(), Colors.yellowLt(), Colors.orangeLt(), Colors.orange(), Colors.red(), Colors.black() };
        view.activeColor = Colors.white();
        view.labelCapPlayer = Build.Tmp("Caps", t);
        view.labelBlocks = Build.Tmp("Blocks", t);
        view.labelTotalMoves = Build.Tmp("Moves", t);
        view.labelNextBonusThreshold = Build.Tmp("NextBonus", t);
        view.separatorNextBonusThreshold = Build.Image("Separator", t);
        view.parentCapPlayer = Build.Ui("CapIcons", t).transform;
        view.parentBlockPlayer = Build.Ui("BlockIcons", t).transform;
        // The score view's player prefab is the shared particle prefab.
        view.prefabPlayer = s_Fx;
        return view;
    }

    static BackgammonTimerView TimerView(Transform root)
    {
        BackgammonTimerView view = Build.Ui("Timer", root, typeof(BackgammonTimerView)).GetComponent<BackgammonTimerView>();
        view.score = Build.Text("Score", view.transform);
        view.timer = Build.Text("Time", view.transform);
        view.fxParent = Build.Ui("FxParent", view.transform).transform;
        // All five score-pop slots share one template.
        view.scoreAddPrefab = view.bonusAddPrefab = s_ScoreAdd;
        view.noMovePrefab = view.blockBreakPrefab = view.capBreakPrefab = s_ScoreAdd;
        view.bonusPrefabText = s_Streak;
        // The three colour fields share one array holding only white, so a change to one changes
        // all three.
        view.bonusTextColors = view.blockTextColors = view.noCapTextColors = new Color[] { Colors.white() };
        // The first entry in each bonus and block string list is empty.
        view.bonusTextStrings = new string[] { "", "x2", "x3", "x4" };
        view.blockTextStrings = new string[] { "", "x2", "x3", "x4" };
        view.noCapTextStrings = new string[] { "NO CAPS", "ONE CAP" };
        return view;
    }

    static PauseAlertDialog Dialog(string name, Transform root, string yes, UnityEngine.Events.UnityAction onYes, string no,
        UnityEngine.Events.UnityAction onNo)
    {
        PauseAlertDialog dialog = Build.Dialog(name, root, "Window");
        dialog.title = Build.Text("Title", dialog.dialogTransform);
        Build.Button(yes, dialog.dialogTransform, onYes);
        // A second button, wired to onNo, is built only when a text for it is given.
        if (no != null)
        {
            Build.Button(no, dialog.dialogTransform, onNo);
        }
        // Dialogs start hidden.
        dialog.gameObject.SetActive(false);
        return dialog;
    }

    static BackgammonScoreSummaryView Summary(Transform root, SummaryAudioModel audioModel, BackgammonScoreView scoreView)
    {
        GameObject go = Build.Ui("Summary", root, typeof(BackgammonScoreSummaryView));
        BackgammonScoreSummaryView view = go.GetComponent<BackgammonScoreSummaryView>();
        view.audioModel = audioModel;
        view.backgammonScoreView = scoreView;
        view.background = Build.Ui("Background", go.transform, typeof(Image));
        view.popupWindow = Build.Ui("Window", go.transform, typeof(CanvasGroup));
        Transform w = view.popupWindow.transform;
        view.windowTitle = Build.Text("Title", w);
        view.scoreWindow = Build.Ui("Scores", w, typeof(CanvasGroup));
        Transform s = view.scoreWindow.transform;
        // Each row comes from Build.SummaryRow, which returns the value and hands the label back
        // through the out parameter.
        view.scoreValue = Build.SummaryRow(s, "Score", "Score", out view.scoreLabel, "");
        view.moveBonusValue = Build.SummaryRow(s, "MoveBonus", "Move Bonus", out view.moveBonusLabel, "");
        view.timeValue = Build.SummaryRow(s, "Time", "Time Bonus", out view.timeLabel, "");
        view.timeSubtext = Build.Text("TimeSubtext", s);
        view.finalSeparator = Build.Image("Separator", s);
        view.finalValue = Build.SummaryRow(s, "Final", "Final Score", out view.finalLabel, "");
        view.finalSubtext = Build.Text("FinalSubtext", s);
        view.dayScoreValue = Build.SummaryRow(s, "Today", "Today's Best", out view.dayScoreLabel, "");
        view.dayScoreNew = Build.Text("TodayNew", s, "New");
        view.highScoreValue = Build.SummaryRow(s, "High", "High Score", out view.highScoreLabel, "");
        view.highScoreNew = Build.Text("HighNew", s, "New");
        view.statsWindow = Build.Ui("Stats", w, typeof(CanvasGroup));
        Transform st = view.statsWindow.transform;
        view.statParentCap = Build.Ui("Caps", st, typeof(CanvasGroup));
        view.labelCaps = Build.Text("Value", view.statParentCap.transform);
        view.statParentBlock = Build.Ui("Blocks", st, typeof(CanvasGroup));
        view.labelBlocks = Build.Text("Value", view.statParentBlock.transform);
        view.statParentGoals = Build.Ui("Goals", st, typeof(CanvasGroup));
        view.labelGoals = Build.Text("Value", view.statParentGoals.transform);
        view.statParentMoves = Build.Ui("Moves", st, typeof(CanvasGroup));
        view.labelMoves = Build.Text("Value", view.statParentMoves.transform);
        view.labelProgressTitle = Build.Text("Title", view.statParentMoves.transform, "Total Moves");
        view.imageProgress = Build.Ui("Progress", st, typeof(Slider)).GetComponent<Slider>();
        // The move progress bar runs from its default minimum to a maximum of 60.
        view.imageProgress.maxValue = 60;
        view.imageBarRemaining = Build.Image("Bar", view.imageProgress.transform);
        view.progressFx = Build.Ui("ProgressFx", st);
        view.moveBarMedal1 = Build.Tmp("Medal1", st);
        view.moveBarMedal2 = Build.Tmp("Medal2", st);
        view.moveBarMedal3 = Build.Tmp("Medal3", st);
        view.moveBarMedal4 = Build.Tmp("Medal4", st);
        view.moveBarMedal5 = Build.Tmp("Medal5", st);
        view.submitBtn = Build.Button("Submit", w, "Submit Score");
        // Submit calls saveGame, Quit calls exitGame and Play Again calls newGame.
        view.submitBtn.onClick.AddListener(view.saveGame);
        view.quitBtn = Build.Button("Quit", w, view.exitGame);
        view.restartBtn = Build.Button("Restart", w, "Play Again");
        view.restartBtn.onClick.AddListener(view.newGame);
        // The summary starts hidden.
        go.SetActive(false);
        return view;
    }
}
