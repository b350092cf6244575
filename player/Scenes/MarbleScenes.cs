// Marble scene builder ("marbleGameScene"): a full-screen playfield holding the game controller, one
// Bezier path that the marble chain rolls along, the cannon with its side slot and the marble pool;
// the marble spawner (woken before the controller), the effects, the timer and score with its bonus
// pop-ups, the pause and end dialogs, the round summary and the transition wipe. Sizes are screen
// pixels on an overlay canvas; art is blank.
using System.Collections.Generic;
using LanveZo.WordGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds a single scene builder and the prefab templates it shares across builds; all members are
/// static, so nothing here is ever instantiated.
/// </summary>
public static class MarbleScenes
{
    public static void Register()
    {
        // Game is passed as a method, not called, so registering builds nothing; the whole scene
        // is made each time the registered builder runs.
        Build.Register("marbleGameScene", Game);
    }

    /// <summary>
    /// Prefab templates are static so they outlive one build of the scene. Prefabs fills them on
    /// its first call and later builds reuse the same objects; s_Marble doubles as the "already
    /// built" flag.
    /// </summary>
    static GameObject s_Marble, s_Spacer, s_PathBonus, s_GapShot, s_ScoreAdd, s_Bonus, s_ChainBroken;

    // The path's knots, left to right and back down the screen, in the playfield's local pixels;
    // each U-turn is one curve whose handles stand out 4/3 of the turn's radius.
    static readonly float[] s_RowsY = { 700f, 400f, 100f, -200f };
    /// <summary>
    /// PathStart (-650) lies 200 pixels left of PathLeft, so the top row runs 1100 pixels
    /// rightward. PathEnd (-300) stops the last, leftward row 150 pixels short of the left column.
    /// </summary>
    const float PathLeft = -450f, PathRight = 450f, PathStart = -650f, PathEnd = -300f;

    static void Game()
    {
        Build.MainCamera(new Vector3(0, 0, -10));

        // Must run before the spawner, effects and timer view are wired below, since they copy the
        // static prefab fields and would otherwise receive null.
        Prefabs();
        Canvas canvas = Build.Canvas("Canvas");
        GameObject spawnerGo = Build.Ui("MarbleSpawner", canvas.transform, typeof(MarbleSpawner));
        MarbleSpawner spawner = spawnerGo.GetComponent<MarbleSpawner>();
        spawner.marbleElementPrefab = s_Marble;
        spawner.spacerElementPrefab = s_Spacer;
        spawner.namedColors = new NamedColor[]
        {
            new NamedColor { name = MarbleColor.yellow, color = Color.yellow },
            new NamedColor { name = MarbleColor.red, color = Colors.red() },
            new NamedColor { name = MarbleColor.green, color = Colors.green() },
            new NamedColor { name = MarbleColor.blue, color = Colors.blue() },
        };

        // The path, cannon, next slot and pool are children of this object, so their positions are
        // in its local pixels. Stretching it to the canvas puts its centre at the screen's centre.
        GameObject game = Build.Ui("Game", canvas.transform, typeof(Image), typeof(MarbleGameController));
        Build.Stretch(game.transform);
        MarbleGameController controller = game.GetComponent<MarbleGameController>();
        controller.transitionColor = Colors.black();
        // One audio model is made here and shared with the cannon below.
        controller.audioModel = Build.Add<BackgammonAudioModel>(game);
        // The controller's movePaths array holds exactly one path.
        controller.movePaths = new MovePath[] { Path(game.transform) };

        GameObject cannonGo = Build.Ui("Cannon", game.transform, typeof(Image), typeof(Cannon));
        ((RectTransform)cannonGo.transform).anchoredPosition = new Vector2(0, -700);
        Cannon cannon = cannonGo.GetComponent<Cannon>();
        cannon.audioModel = controller.audioModel;
        cannon.shotSpeed = 2400f;
        // The next-marble slot is a sibling of the cannon under Game, not its child, so it keeps
        // its own position (160, -760) and does not follow the cannon's transform.
        cannon.nextMarbleSlot = (RectTransform)Build.Ui("NextSlot", game.transform).transform;
        cannon.nextMarbleSlot.anchoredPosition = new Vector2(160, -760);
        controller.cannon = cannon;
        // Pooled marbles are parented under Game beside the path, not under the spawner object.
        spawner.poolTransform = Build.Ui("Pool", game.transform).transform;

        // The effects object sits on the canvas outside Game and serves as its own animation
        // parent.
        GameObject fxGo = Build.Ui("MarbleFx", canvas.transform, typeof(MarbleFx));
        MarbleFx fx = fxGo.GetComponent<MarbleFx>();
        fx.animationParent = fxGo.transform;
        fx.pathBonusFxPrefab = s_PathBonus;
        fx.gapShotFxPrefab = s_GapShot;

        controller.timerView = TimerView(canvas.transform);
        // Pause and End only request; the dialogs built below carry the buttons that confirm,
        // cancel or resume.
        Build.Button("Pause", canvas.transform, controller.RequestPauseGame);
        Build.Button("End", canvas.transform, controller.RequestEndGame);

        controller.endGameDialog = Dialog("EndDialog", canvas.transform, "End the game?");
        // Confirm is wired through AddListener with a lambda, while Cancel and Resume hand the
        // controller's method straight to Build.Button.
        Build.Button("Confirm", controller.endGameDialog.dialogTransform, "End Game").onClick.AddListener(() => controller.ConfirmEndGame());
        Build.Button("Cancel", controller.endGameDialog.dialogTransform, controller.CancelEndGame);
        controller.pauseGameDialog = Dialog("PauseDialog", canvas.transform, "Game Paused");
        Build.Button("Resume", controller.pauseGameDialog.dialogTransform, controller.RequestUnpauseGame);

        // The summary is built inactive (Summary deactivates it), like both dialogs.
        controller.scoreSummaryView = Summary(canvas.transform);
        // Created last, the wipe is the canvas's final child and so draws over every piece of UI
        // built before it.
        Build.Wipe(canvas.transform);
    }

    // The path: its spline (held by the scene, so Reset can read it before MovePath.Start) and the
    // canvas mesh that draws its track.
    static MovePath Path(Transform parent)
    {
        // Spline, renderer, mesh and mover share one object; the CanvasMesh draws through this
        // object's CanvasRenderer, assigned below.
        GameObject go = Build.Ui("Path", parent, typeof(BezierSpline), typeof(CanvasRenderer), typeof(CanvasMesh), typeof(MovePath));
        BezierSpline spline = go.GetComponent<BezierSpline>();
        // r is half the row spacing: (700 - 400) / 2 = 150, so each U-turn drops 2r = 300 pixels,
        // landing exactly on the next row. The handles then stand out h = 200 pixels.
        float r = (s_RowsY[0] - s_RowsY[1]) / 2f;
        float h = r * 4f / 3f;
        // The points form a chain of cubic segments: one start knot, then two handles and an end
        // knot per segment, each segment's end knot serving as the next one's start.
        List<Vector3> points = new List<Vector3> { new Vector3(PathStart, s_RowsY[0]) };
        for (int row = 0; row < s_RowsY.Length; row++)
        {
            // Even rows run right and odd rows run left, so the path snakes down the screen.
            bool right = row % 2 == 0;
            float from = points[points.Count - 1].x;
            // Trace: row 0 goes -650 → 450; row 1 goes 450 → -450; row 2 goes -450 → 450; row 3
            // stops at PathEnd, -300.
            float to = row == s_RowsY.Length - 1 ? PathEnd : (right ? PathRight : PathLeft);
            float y = s_RowsY[row];
            // Handles at one and two thirds of the way along the row keep each row's segment a
            // straight line.
            points.Add(new Vector3(Mathf.Lerp(from, to, 1f / 3f), y));
            points.Add(new Vector3(Mathf.Lerp(from, to, 2f / 3f), y));
            points.Add(new Vector3(to, y));
            // The last row gets no turn, so the path ends at its knot.
            if (row < s_RowsY.Length - 1)
            {
                // The turn bulges outward past the column. From (450, 700), the handles are (650,
                // 700) and (650, 400), ending at (450, 400) directly below.
                float side = right ? h : -h;
                points.Add(new Vector3(to + side, y));
                points.Add(new Vector3(to + side, y - 2f * r));
                points.Add(new Vector3(to, y - 2f * r));
            }
        }
        // With four rows and three turns this is 1 + 4·3 + 3·3 = 22 points.
        spline.points = points.ToArray();

        CanvasMesh mesh = go.GetComponent<CanvasMesh>();
        mesh.CanvasRenderer = go.GetComponent<CanvasRenderer>();
        mesh.Material = new Material();
        MovePath path = go.GetComponent<MovePath>();
        path.spline = spline;
        path.canvasMesh = mesh;
        path.restitution = 2f;
        return path;
    }

    static MarbleTimerView TimerView(Transform canvas)
    {
        GameObject go = Build.Ui("TimerView", canvas, typeof(MarbleTimerView));
        Build.Stretch(go.transform);
        MarbleTimerView view = go.GetComponent<MarbleTimerView>();
        // Score and timer sit 880 pixels above centre, 300 pixels left and right of it
        // respectively.
        view.score = Build.Text("Score", go.transform, "0");
        ((RectTransform)view.score.transform).anchoredPosition = new Vector2(-300, 880);
        view.timer = Build.Text("Timer", go.transform, "0:00");
        ((RectTransform)view.timer.transform).anchoredPosition = new Vector2(300, 880);
        view.fxParent = Build.Ui("Fx", go.transform).transform;
        view.scoreAddPrefab = s_ScoreAdd;
        view.bonusPrefabText = s_Bonus;
        view.chainBrokenPrefab = s_ChainBroken;
        // The 25 colours step the hue evenly by 1/25 = 0.04 at saturation 0.7 and full value. For
        // example, i = 0 gives hue 0, i.e. RGB (1, 0.3, 0.3).
        view.comboTextColors = new Color[25];
        for (int i = 0; i < view.comboTextColors.Length; i++)
        {
            view.comboTextColors[i] = Color.HSVToRGB(i / 25f, 0.7f, 1f);
        }
        view.comboTextStrings = new string[] { "NICE", "GREAT", "SUPER", "AMAZING", "INCREDIBLE" };
        return view;
    }

    static PauseAlertDialog Dialog(string name, Transform canvas, string title)
    {
        PauseAlertDialog dialog = Build.Dialog(name, canvas, "Window");
        Build.Stretch(dialog.transform);
        // The dialog window gets an Image of its own, and the title sits inside it.
        Build.Add<Image>(dialog.dialogTransform.gameObject);
        dialog.title = Build.Text("Title", dialog.dialogTransform, title);
        // Dialogs start hidden and are shown only through the controller.
        dialog.gameObject.SetActive(false);
        return dialog;
    }

    static MarbleScoreSummaryView Summary(Transform canvas)
    {
        // The summary's audio model lives on the same object as the view.
        GameObject go = Build.Ui("ScoreSummary", canvas, typeof(SummaryAudioModel), typeof(MarbleScoreSummaryView));
        Build.Stretch(go.transform);
        MarbleScoreSummaryView view = go.GetComponent<MarbleScoreSummaryView>();
        view.audioModel = go.GetComponent<SummaryAudioModel>();
        view.background = Build.Image("Background", go.transform).gameObject;
        view.popupWindow = Build.Image("Window", go.transform).gameObject;
        Transform window = view.popupWindow.transform;
        view.windowTitle = Build.Text("Title", window);

        view.statsWindow = Build.Ui("Stats", window, typeof(CanvasGroup));
        // Each Stat call returns the row object and hands back its value label through the out
        // parameter, so one line fills two view fields.
        view.statParentChain = Stat(view.statsWindow.transform, "Chain", "Chain bonus", out view.chainScoreLabel);
        view.statParentCombo = Stat(view.statsWindow.transform, "Combo", "Combo bonus", out view.comboScoreLabel);
        view.statParentGap = Stat(view.statsWindow.transform, "Gap", "Gap shots", out view.gapScoreLabel);
        view.statParentPath = Stat(view.statsWindow.transform, "Path", "Path bonus", out view.pathScoreLabel);

        view.scoreWindow = Build.Ui("Scores", window, typeof(CanvasGroup));
        Transform scores = view.scoreWindow.transform;
        // SummaryRow follows the same pattern: the return value and the out label fill two fields.
        view.scoreValue = Build.SummaryRow(scores, "Score", "Score", out view.scoreLabel);
        view.timeValue = Build.SummaryRow(scores, "Bonus", "Bonus", out view.timeLabel);
        view.finalSeparator = Build.Image("Separator", scores);
        view.finalValue = Build.SummaryRow(scores, "Final", "Final Score", out view.finalLabel);
        view.dayScoreValue = Build.SummaryRow(scores, "Day", "Today's Best", out view.dayScoreLabel);
        view.dayScoreNew = Build.Text("DayNew", scores, "New!");
        view.highScoreValue = Build.SummaryRow(scores, "High", "High Score", out view.highScoreLabel);
        view.highScoreNew = Build.Text("HighNew", scores, "New!");

        view.submitBtn = Build.Button("Submit", window, "Submit Score");
        view.submitBtn.onClick.AddListener(view.saveGame);
        view.restartBtn = Build.Button("NewGame", window, "New Game");
        view.restartBtn.onClick.AddListener(view.newGame);
        view.quitBtn = Build.Button("Exit", window, view.exitGame);
        // The summary is deactivated once fully wired, so it starts hidden.
        go.SetActive(false);
        return view;
    }

    static GameObject Stat(Transform parent, string name, string label, out TMP_Text value)
    {
        // Each stat row gets a CanvasGroup. Its label text is fixed here, and the value text is
        // left for the view to fill.
        GameObject row = Build.Ui(name, parent, typeof(CanvasGroup));
        Build.Tmp("Label", row.transform).text = label;
        value = Build.Tmp("Value", row.transform);
        return row;
    }

    // The prefabs, made once for the run: a marble (image, animator, shot behaviour), a spacer with
    // its own spline, the two path effects, the score label and the bonus pop-ups.
    static void Prefabs()
    {
        // Guard so the templates are built only once, however many times the scene is built.
        if (s_Marble != null)
        {
            return;
        }
        s_Marble = Build.Prefab("Marble", typeof(RectTransform), typeof(Image), typeof(Animator), typeof(MarbleElement), typeof(ShootBehavior));
        MarbleElement marble = s_Marble.GetComponent<MarbleElement>();
        marble.marbleImage = s_Marble.GetComponent<Image>();
        marble.animator = s_Marble.GetComponent<Animator>();
        marble.shootBehavior = s_Marble.GetComponent<ShootBehavior>();
        // The shot behaviour gets a back-reference to the marble on the same prefab.
        marble.shootBehavior.pathElement = marble;

        s_Spacer = Build.Prefab("Spacer", typeof(RectTransform), typeof(BezierSpline), typeof(SpacerElement));
        // Each spacer carries its own spline, separate from the path's spline.
        s_Spacer.GetComponent<SpacerElement>().spline = s_Spacer.GetComponent<BezierSpline>();

        s_PathBonus = Build.Prefab("PathBonusFx", typeof(RectTransform), typeof(Image));
        s_GapShot = Build.Prefab("GapShotFx", typeof(RectTransform), typeof(Image));
        s_ScoreAdd = Build.Prefab("ScoreAdd", typeof(RectTransform), typeof(Text));
        s_ChainBroken = Build.Prefab("ChainBroken", typeof(RectTransform), typeof(Image));
        // The "CHAIN BROKEN" text is a child of the pop-up image, not a component on it.
        Build.Text("Label", s_ChainBroken.transform, "CHAIN BROKEN");

        s_Bonus = Build.StreakPrefab("Bonus").gameObject;
    }
}
