// Pipe scene builders: the round (pipeCubeGameScene), the training round (pipeCubeTrainingGameScene), the
// training menu (homeScenePipeTraining) and the tutorial pages (pipeCubeIntroScene), names from AppModel's
// Pipe scene list. The colour, tuning and training models are scene components whose values ship as JSON
// under Resources/. Views get a child object per reference field (Wire); the buttons call what the scene's
// buttons call. Art is blank.
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LanveZo.WordGames;

/// <summary>
/// Registers a builder for four of the Pipe game's scenes and, when one runs, assembles that scene
/// entirely in code: camera and canvas, data components whose serialized fields are copied from
/// Resources assets, views, and the links from controllers to views and from buttons to handlers.
/// Game builds both the scored round and the training round, branching on its flag only for the
/// intro and summary views; Training builds the level menu and Intro builds the seven tutorial
/// pages. Wire fills only serialized engine references that are still empty, so any value that must
/// win is either assigned before Wire runs or named in its skip list. The sixteen shape prefabs are
/// built once into a static cache and shared by the hand and the tutorial pages.
/// </summary>
public static class PipeScenes
{
    public static void Register()
    {
        // Only indices 1 to 4 of the list get builders here, so the list must hold at least five
        // names; entries 1 and 4 both build the round, with the training flag false and true.
        string[] scenes = AppModel.SceneList(AppModel.GameConfig.Pipe);
        Build.Register(scenes[1], () => Game(false));
        Build.Register(scenes[2], Intro);
        Build.Register(scenes[3], Training);
        Build.Register(scenes[4], () => Game(true));
    }

    // ---- helpers ----

    // Gives every empty reference field of c that holds an engine object a child of that name (an
    // AudioSource array gets one source); the fields named in skip stay as they are.
    static T Wire<T>(T c, params string[] skip) where T : Component
    {
        // Walks from the concrete type up through its base classes and stops before MonoBehaviour;
        // DeclaredOnly makes each level report only its own fields, so each field, private ones
        // included, is visited once.
        for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // A field is left alone if it is not serialized, is in skip, or already holds an
                // object; Unity's overloaded != treats a destroyed object as null, so a destroyed
                // reference gets replaced.
                if (!SerializedFields.IsSerialized(f) || Array.IndexOf(skip, f.Name) >= 0 || (f.GetValue(c) is UnityEngine.Object o && o != null))
                {
                    continue;
                }
                Type ft = f.FieldType;
                // Only an empty AudioSource array gets a single source; a non-empty array matches
                // none of the branches below and stays as it is.
                if (ft == typeof(AudioSource[]) && ((AudioSource[])f.GetValue(c)).Length == 0)
                {
                    f.SetValue(c, new[] { Build.Audio(c.gameObject, f.Name) });
                }
                else if (ft == typeof(AudioSource))
                {
                    f.SetValue(c, Build.Audio(c.gameObject, f.Name));
                }
                else if (ft == typeof(GameObject))
                {
                    // A GameObject field becomes a UI child carrying a CanvasGroup, so views can
                    // fade it.
                    f.SetValue(c, Build.Ui(f.Name, c.transform, typeof(CanvasGroup)));
                }
                else if (ft == typeof(Transform) || ft == typeof(RectTransform))
                {
                    f.SetValue(c, Build.Ui(f.Name, c.transform).transform);
                }
                else if (ft == typeof(Button))
                {
                    f.SetValue(c, Build.Button(f.Name, c.transform));
                }
                else if (typeof(Component).IsAssignableFrom(ft) && ft != typeof(Camera)
                    && (ft.Namespace == "UnityEngine.UI" || ft.Namespace == "TMPro" || ft == typeof(CanvasGroup)))
                {
                    // Graphic and TMP_Text are abstract and cannot be added, so Image and
                    // TextMeshProUGUI stand in; both can still be assigned to the field's type.
                    Type made = ft == typeof(Graphic) ? typeof(Image) : ft == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : ft;
                    f.SetValue(c, Build.Ui(f.Name, c.transform, made).GetComponent(made));
                }
            }
        }
        return c;
    }

    // A scene component whose serialized values are the JSON asset of that name under Resources/.
    static T Data<T>(string name) where T : Component
    {
        // The component goes on a new object of that name, and the asset is loaded by the same
        // name and type.
        T c = Build.Go(name).AddComponent<T>();
        T asset = Resources.Load<T>(name);
        // DeclaredOnly means only fields declared on T itself are copied from the asset; fields
        // inherited from a base class keep the new component's defaults.
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
            if (SerializedFields.IsSerialized(f))
            {
                f.SetValue(c, f.GetValue(asset));
            }
        }
        return c;
    }

    static RectTransform Rect(GameObject go, Vector2 size, Vector2 pos)
    {
        // The cast requires go to carry a RectTransform; sizeDelta and anchoredPosition are then
        // measured against its anchors.
        RectTransform rt = (RectTransform)go.transform;
        rt.sizeDelta = size;
        rt.anchoredPosition = pos;
        return rt;
    }

    // Camera, event system and a canvas with the transition wipe last on top.
    static Transform Canvas(out Camera camera)
    {
        // The camera sits at z = -10 so it looks toward the origin, where the UI lies.
        camera = Build.MainCamera(new Vector3(0, 0, -10));
        return Build.Canvas("Canvas").transform;
    }

    static PipeAudioModel Audio()
    {
        // Wire gives the audio model an AudioSource for each empty source field on its object.
        return Wire(Build.Go("PipeAudio").AddComponent<PipeAudioModel>());
    }

    // ---- shapes, grid, fill ----

    static GameObject[] s_Shapes;

    // The sixteen shape prefabs in ShapeType order: a 100x100 tile with its background, empty and fill
    // images (a second axis for the cross), the countdown ring on start pipes and the label on end pipes.
    static GameObject[] ShapePrefabs()
    {
        // Element 0 is checked as well because Unity objects compare equal to null once destroyed;
        // if the first prefab is gone, all sixteen are rebuilt instead of handing out dead
        // references.
        if (s_Shapes != null && s_Shapes[0] != null)
        {
            return s_Shapes;
        }
        s_Shapes = new GameObject[16];
        // Index i is cast straight to ShapeType, so the array follows the enum's first sixteen
        // values in order and each prefab is named "Pipe" plus the enum name.
        for (int i = 0; i < 16; i++)
        {
            PipeShape.ShapeType type = (PipeShape.ShapeType)i;
            GameObject go = Build.Prefab("Pipe" + type, typeof(RectTransform), typeof(Image), typeof(PipeShape));
            PipeShape shape = go.GetComponent<PipeShape>();
            shape.shapeType = type;
            shape.imageBG = Build.Image("BG", go.transform);
            shape.emptyImages = new[] { Build.Image("Empty", go.transform) };
            shape.fillImages = new[] { Build.Image("Fill", go.transform) };
            // A single threshold of 1 pairs with the single fill image.
            shape.fillImageThresholds = new[] { 1f };
            if (type == PipeShape.ShapeType.Cross)
            {
                shape.emptyImagesSecondary = new[] { Build.Image("Empty2", go.transform) };
                shape.fillImagesSecondary = new[] { Build.Image("Fill2", go.transform) };
                shape.fillImageThresholdsSecondary = new[] { 1f };
            }
            // These range tests depend on the Start and End values sitting next to each other in
            // the enum between the named bounds.
            if (type >= PipeShape.ShapeType.StartT && type <= PipeShape.ShapeType.StartL)
            {
                shape.delayImage = Build.Image("Delay", go.transform);
            }
            if (type >= PipeShape.ShapeType.EndT && type <= PipeShape.ShapeType.EndL)
            {
                shape.textLabel = Build.Text("Label", go.transform, "END");
            }
            s_Shapes[i] = go;
        }
        return s_Shapes;
    }

    // The grid (child 0 marks the top-left cell) fitted into a 1000x1000 space, its highlight and exit
    // warning, and the fill controller.
    static PipeGameGrid Grid(Transform parent, Vector2 pos, out PipeFillImage fill)
    {
        // The fill space is 1000x1000 and the grid 700x700, both centred on the same pos.
        Transform space = Rect(Build.Ui("FillSpace", parent), new Vector2(1000, 1000), pos);
        GameObject go = Build.Ui("Grid", parent, typeof(PipeGameGrid));
        Rect(go, new Vector2(700, 700), pos);
        // Anchored at the grid's top-left corner with an offset of (50, -50), this marker sits at
        // the centre of a 100-unit first cell.
        RectTransform first = Rect(Build.Ui("TopLeft", go.transform), Vector2.zero, new Vector2(50, -50));
        first.anchorMin = first.anchorMax = new Vector2(0, 1);
        PipeGameGrid grid = go.GetComponent<PipeGameGrid>();
        grid.fillSpace = (RectTransform)space;
        grid.imageBG = Build.Image("BG", go.transform);
        grid.imageHighlight = Build.Image("Highlight", go.transform);
        grid.exitObj = Build.Ui("Exit", go.transform);
        grid.imageExit = new[] { Build.Ui("Warning", grid.exitObj.transform, typeof(Image)).GetComponent<Image>() };
        // The spacing is read from gapScale as the component holds it at this point; for example a
        // gapScale of 1.1 gives (110, 110).
        grid.cellSpacing = Vector2.one * 100f * grid.gapScale;

        // The fill controller is made a sibling of the grid under parent rather than a child of
        // it.
        fill = Build.Ui("Fill", parent, typeof(PipeFillImage)).GetComponent<PipeFillImage>();
        fill.delayImages = new[] { Build.Image("Countdown", fill.transform) };
        return grid;
    }

    // The hand: a spawn panel per shape along the bottom, the pool, the shape prefabs.
    static PipeShapeSpawnerView Spawner(Transform parent, float y)
    {
        GameObject go = Build.Ui("Spawner", parent, typeof(PipeShapeSpawnerView));
        PipeShapeSpawnerView spawner = go.GetComponent<PipeShapeSpawnerView>();
        spawner.gameShapePrefabs = ShapePrefabs();
        spawner.spawnPanels = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            // The panels sit at x = -300, 0 and 300 at height y; the round passes y = -700.
            spawner.spawnPanels[i] = Rect(Build.Ui("Spawn" + i, go.transform), new Vector2(200, 200), new Vector2(300 * (i - 1), y));
        }
        spawner.poolParent = Build.Ui("Pool", go.transform).transform;
        return spawner;
    }

    // ---- pipeCubeGameScene / pipeCubeTrainingGameScene ----

    static void Game(bool training)
    {
        Transform canvas = Canvas(out Camera camera);
        // The returned data components are not kept; they exist only as objects in the scene.
        Data<PipeColorModel>("PipeColorModel");
        Data<PipeTuningModel>("PipeTuningModel");
        if (training)
        {
            Data<PipeTrainingModel>("PipeTrainingModel");
        }
        PipeAudioModel audio = Audio();
        Transform game = Build.Stretch(Build.Ui("Game", canvas).transform);
        Image background = Build.Image("Background", game);
        Build.Stretch(background.transform);

        // The board is centred at y = 150 and the hand along the bottom at y = -700.
        PipeGameGrid grid = Grid(game, new Vector2(0, 150), out PipeFillImage fill);
        Spawner(game, -700);
        // InPlay is created after the grid and the hand, so as a later sibling it draws above
        // both.
        Transform inPlay = Build.Stretch(Build.Ui("InPlay", game).transform);
        PipeFX fx = Build.Ui("FX", game, typeof(PipeFX)).GetComponent<PipeFX>();
        fx.fxParent = fx.transform;

        GameObject hud = Build.Ui("HUD", game, typeof(GameTimerView));
        Rect(hud, new Vector2(1080, 200), new Vector2(0, 840));
        // Wire is told to leave the timer's audioModel and both add prefabs; scoreAddPrefab is set
        // on the next line, while the other two get nothing from this builder.
        GameTimerView timer = Wire(hud.GetComponent<GameTimerView>(), "audioModel", "bonusAddPrefab", "scoreAddPrefab");
        timer.scoreAddPrefab = Build.Prefab("PipeScoreAdd", typeof(RectTransform), typeof(Text));

        GameObject controllerGo = Build.Ui("Controller", game, typeof(PipeGameController));
        PipeGameController controller = controllerGo.GetComponent<PipeGameController>();
        controller.isTrainingLevel = training;
        controller.allowBoardPickup = true;
        controller.allowReplace = true;
        controller.audioModel = audio;
        controller.timerView = timer;
        controller.gameGrid = grid;
        controller.fillController = fill;
        controller.inPlayPanel = inPlay;
        controller.mainCam = camera;
        controller.imageBG = background;
        // Both speed buttons call the same request; Normal starts inactive so only Fast shows at
        // first.
        controller.buttonSpeedFast = Build.Button("Fast", hud.transform, controller.requestFastForward).gameObject;
        controller.buttonSpeedNormal = Build.Button("Normal", hud.transform, controller.requestFastForward).gameObject;
        controller.buttonSpeedNormal.SetActive(false);
        controller.fastButtonBG = controller.buttonSpeedFast.GetComponent<Image>();
        controller.fastButtonHighlight = Build.Ui("FastHighlight", controller.buttonSpeedFast.transform, typeof(Image));
        Build.Button("End", hud.transform, controller.requestEndGame);
        controller.borderPulse = Build.Ui("Border", game, typeof(SpinPulse)).GetComponent<SpinPulse>();
        // With both scale and spin off, the border pulse starts idle.
        controller.borderPulse.scaleActive = false;
        controller.borderPulse.spinActive = false;

        GameObject outro = Build.Ui("RoundOutro", game, typeof(PipeRoundOutro));
        // Wire has to run before the loop below, because it creates the window object whose
        // transform becomes the parent of the titles and bonus rows; hitValue is skipped.
        PipeRoundOutro roundOutro = Wire(outro.GetComponent<PipeRoundOutro>(), "hitValue");
        roundOutro.titleImages = new Image[3];
        roundOutro.titleParents = new GameObject[3];
        roundOutro.pipeBonusParents = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            // Each of the three slots gets a fadeable title holding one image and a fadeable bonus
            // group holding one "Hits" text.
            roundOutro.titleParents[i] = Build.Ui("Title" + i, roundOutro.window.transform, typeof(CanvasGroup));
            roundOutro.titleImages[i] = Build.Image("Image", roundOutro.titleParents[i].transform);
            roundOutro.pipeBonusParents[i] = Build.Ui("Bonus" + i, roundOutro.window.transform, typeof(CanvasGroup));
            Build.Text("Hits", roundOutro.pipeBonusParents[i].transform);
        }
        controller.roundOutroView = roundOutro;

        if (training)
        {
            GameObject introGo = Build.Ui("TrainingIntro", canvas, typeof(PipeTrainingIntro));
            // inputParent is skipped so it can be set just below as a CanvasGroup child holding
            // the Start button; Wire also creates the window that the goal rows are parented to.
            PipeTrainingIntro intro = Wire(introGo.GetComponent<PipeTrainingIntro>(), "inputParent");
            intro.inputParent = Build.Ui("Input", introGo.transform, typeof(CanvasGroup));
            // Start dismisses the intro by calling hide(true) on it.
            Build.Button("Start", intro.inputParent.transform, () => intro.hide(true));
            intro.goalRowParents = new GameObject[5];
            for (int i = 0; i < intro.goalRowParents.Length; i++)
            {
                intro.goalRowParents[i] = Build.Ui("Goal" + i, intro.window.transform, typeof(CanvasGroup));
            }
            controller.trainingIntroView = intro;
            controller.trainingGoalTip = Build.Text("GoalTip", hud.transform);

            GameObject summaryGo = Build.Ui("TrainingSummary", canvas, typeof(PipeTrainingSummary));
            PipeTrainingSummary summary = summaryGo.GetComponent<PipeTrainingSummary>();
            // The summary's audio model is a second component on the summary object, wired with
            // its own sources.
            summary.audioModel = Wire(summaryGo.AddComponent<SummaryAudioModel>());
            summary.inputRow = Build.Ui("Input", summaryGo.transform, typeof(CanvasGroup));
            // The buttons are assigned before Wire(summary); otherwise Wire would fill these
            // GameObject fields with empty CanvasGroup children instead.
            summary.quitBtn = Build.Button("Quit", summary.inputRow.transform, summary.exitGame).gameObject;
            summary.restartBtn = Build.Button("Restart", summary.inputRow.transform, summary.newGame).gameObject;
            summary.nextBtn = Build.Button("Next", summary.inputRow.transform, summary.saveGame).gameObject;
            // Next and Done both call saveGame.
            summary.doneBtn = Build.Button("Done", summary.inputRow.transform, summary.saveGame).gameObject;
            Wire(summary);
            // The summary starts inactive and stays hidden until it is shown.
            summaryGo.SetActive(false);
            controller.trainingSummaryView = summary;
        }
        else
        {
            GameObject introGo = Build.Ui("RoundIntro", canvas, typeof(PipeRoundIntro));
            // inputParent is set just below; titleGlow is skipped and this builder leaves it
            // empty.
            PipeRoundIntro intro = Wire(introGo.GetComponent<PipeRoundIntro>(), "inputParent", "titleGlow");
            intro.inputParent = Build.Ui("Input", introGo.transform, typeof(CanvasGroup));
            Build.Button("Start", intro.inputParent.transform, () => intro.hide(true));
            controller.roundIntroView = intro;

            GameObject summaryGo = Build.Ui("ScoreSummary", canvas, typeof(ScoreSummaryView));
            ScoreSummaryView summary = summaryGo.GetComponent<ScoreSummaryView>();
            summary.audioModel = Wire(summaryGo.AddComponent<SummaryAudioModel>());
            summary.submitBtn = Build.Button("Submit", summaryGo.transform, summary.saveGame);
            summary.restartBtn = Build.Button("Restart", summaryGo.transform, summary.newGame);
            summary.quitBtn = Build.Button("Quit", summaryGo.transform, summary.exitGame);
            // As in the training branch, the three buttons are assigned before Wire so they are
            // kept; tm_windowTitle is skipped.
            Wire(summary, "tm_windowTitle");
            summaryGo.SetActive(false);
            controller.scoreSummaryView = summary;
        }

        // Each dialog's buttons go under its dialogTransform; Quit confirms with the argument 2.
        controller.endGameDialog = Dialog("EndGameDialog", canvas);
        Build.Button("Quit", controller.endGameDialog.dialogTransform, () => controller.confirmEndGame(2));
        Build.Button("Cancel", controller.endGameDialog.dialogTransform, controller.cancelEndGame);
        controller.pauseGameDialog = Dialog("PauseDialog", canvas);
        Build.Button("Resume", controller.pauseGameDialog.dialogTransform, controller.requestUnpauseGame);

        // musicAudioModel is skipped so it can be pointed at the same PipeAudioModel the
        // controller uses rather than left to Wire.
        controller.audioPanel = Wire(Build.Ui("AudioPanel", canvas, typeof(AudioPanel)).GetComponent<AudioPanel>(), "musicAudioModel");
        controller.audioPanel.musicAudioModel = audio;
        controller.audioPanel.gameObject.SetActive(false);
        // Wipe comes after every other child of the canvas.
        Build.Wipe(canvas);
    }

    static PauseAlertDialog Dialog(string name, Transform canvas)
    {
        // The CanvasGroup and the dialog component share one object, and canvasGroup is set to
        // that group.
        GameObject go = Build.Ui(name, canvas, typeof(CanvasGroup), typeof(PauseAlertDialog));
        // dialogTransform is skipped because Wire would otherwise give it a child named after the
        // field; it is set on the next lines to a plain "Dialog" child, and the dialog starts
        // inactive.
        PauseAlertDialog dialog = Wire(go.GetComponent<PauseAlertDialog>(), "tm_title", "dialogTransform");
        dialog.canvasGroup = go.GetComponent<CanvasGroup>();
        dialog.dialogTransform = Build.Ui("Dialog", go.transform).transform;
        go.SetActive(false);
        return dialog;
    }

    // ---- homeScenePipeTraining ----

    // A row per training level (its button opens the level), the row that unlocks tournament play when
    // all are done, reset and exit.
    static void Training()
    {
        Transform canvas = Canvas(out Camera camera);
        GameObject menu = Build.Ui("Training", canvas, typeof(PipeTrainingController));
        PipeTrainingController controller = menu.GetComponent<PipeTrainingController>();
        controller.rows = new PipeTrainingStatusRow[5];
        for (int i = 0; i < controller.rows.Length; i++)
        {
            GameObject rowGo = Build.Ui("Row" + i, menu.transform, typeof(CanvasGroup), typeof(PipeTrainingStatusRow));
            // Rows are 900x150 and step down by 200 from y = 600: 600, 400, 200, 0 and -200.
            Rect(rowGo, new Vector2(900, 150), new Vector2(0, 600 - 200 * i));
            PipeTrainingStatusRow row = controller.rows[i] = rowGo.GetComponent<PipeTrainingStatusRow>();
            // The copy gives each button its own level; capturing i directly would share the loop
            // variable, so every button would call loadTraining(5).
            int level = i;
            row.primaryButton = Build.Button("Play", rowGo.transform, () => controller.loadTraining(level));
            // The Play button's image is the row's only tinted image: white when ready and gray
            // when not.
            row.colorImages = new[] { row.primaryButton.image };
            row.colorReady = Colors.white();
            row.colorNotReady = Colors.gray();
            // Wire is told to leave titleLabel and subtitleLabel, so the rows get no labels from
            // this builder.
            Wire(row, "titleLabel", "subtitleLabel");
        }
        controller.finalRow = Build.Ui("FinalRow", menu.transform);
        Build.Button("Multiplayer", controller.finalRow.transform, controller.playMultiplayer);
        Build.Button("Reset", menu.transform, controller.resetTraining);
        Build.Button("Exit", menu.transform, controller.exit);
        Build.Wipe(canvas);
    }

    // ---- pipeCubeIntroScene ----

    static PipeShape[] Pipes(Transform parent, params PipeShape.ShapeType[] types)
    {
        PipeShape[] pipes = new PipeShape[types.Length];
        for (int i = 0; i < types.Length; i++)
        {
            // Each entry is a new instance of the cached prefab for that type, named Pipe0, Pipe1
            // and so on in argument order; SetParent with false keeps the prefab's local layout.
            GameObject go = UnityEngine.Object.Instantiate(ShapePrefabs()[(int)types[i]]);
            go.name = "Pipe" + i;
            go.transform.SetParent(parent, false);
            pipes[i] = go.GetComponent<PipeShape>();
        }
        return pipes;
    }

    static Text[] Texts(Transform parent, params string[] lines)
    {
        // Each line is used both as the object's name and as its text.
        return Array.ConvertAll(lines, line => Build.Text(line, parent, line));
    }

    static T Page<T>(Transform parent, PipeIntroController controller, int index) where T : InstructionAnimView
    {
        // Pages are named Page1 to Page7 for index 0 to 6.
        GameObject go = Build.Ui("Page" + (index + 1), parent, typeof(CanvasGroup), typeof(T));
        Build.Stretch(go.transform);
        T page = go.GetComponent<T>();
        // Only the first six pages get a Skip button; the last page has none.
        if (index < 6)
        {
            page.skipBtn = Build.Button("Skip", go.transform, controller.nextStage).gameObject;
        }
        // controller.pages must already be allocated with room for index, which Intro does before
        // the first Page call.
        controller.pages[index] = page;
        return page;
    }

    // The seven tutorial pages, the page keys, next/back/restart and the exit button. Page 6 holds a
    // 4x2 board fitted to its space at scale 1: start, a vertical pipe that blocks the way, a
    // horizontal and the end on the top row, a horizontal below to swap into the gap.
    static void Intro()
    {
        Transform canvas = Canvas(out Camera camera);
        Data<PipeColorModel>("PipeColorModel");
        GameObject root = Build.Ui("Intro", canvas, typeof(PipeIntroController));
        Build.Stretch(root.transform);
        PipeIntroController controller = root.GetComponent<PipeIntroController>();
        controller.mainCam = camera;
        controller.gradientBG = Build.Image("Gradient", root.transform);
        controller.transitionColor = Colors.black();
        // Seven slots, one per page, filled by Page in index order.
        controller.pages = new InstructionAnimView[7];
        Transform pages = Build.Stretch(Build.Ui("Pages", root.transform).transform);

        InstructionAnimViewPipe1 p1 = Page<InstructionAnimViewPipe1>(pages, controller, 0);
        p1.textPhase1 = Texts(p1.transform, "Drag pipes onto the board");
        p1.textPhase2 = Texts(p1.transform, "Water flows through them");
        p1.shapes = Pipes(p1.transform, PipeShape.ShapeType.Horizontal, PipeShape.ShapeType.Horizontal, PipeShape.ShapeType.Horizontal);
        // Page 1 shows three horizontal pipes with a flow time of up to 0.5.
        p1.flowTimeMax = 0.5f;
        Wire(p1);

        InstructionAnimViewPipe2 p2 = Page<InstructionAnimViewPipe2>(pages, controller, 1);
        p2.textPhase1 = Texts(p2.transform, "Each pipe filled scores");
        p2.textPhase2 = Texts(p2.transform, "Longer streaks score more");
        p2.shapes = Pipes(p2.transform, PipeShape.ShapeType.Vertical, PipeShape.ShapeType.CornerTR, PipeShape.ShapeType.Horizontal);
        // The three score texts line up with the three pipes on page 2.
        p2.scoreTexts = Texts(p2.transform, "+10", "+20", "+30");
        Wire(p2);

        InstructionAnimViewPipe3 p3 = Page<InstructionAnimViewPipe3>(pages, controller, 2);
        p3.phaseGroups = new InstructionAnimViewPipe3.DisplayPhaseGroup[2];
        for (int i = 0; i < 2; i++)
        {
            // Each of the two phases is one fadeable group holding a single line that is both its
            // object and its active item, with a step scale of 1.
            InstructionAnimViewPipe3.DisplayPhaseGroup group = new InstructionAnimViewPipe3.DisplayPhaseGroup();
            group.parent = Build.Ui("Phase" + i, p3.transform, typeof(CanvasGroup));
            Text line = Build.Text("Line", group.parent.transform, i == 0 ? "Three rounds" : "Each one faster");
            group.objs = new[] { line.gameObject };
            group.activeItems = new Graphic[] { line };
            group.stepScale = new[] { 1f };
            p3.phaseGroups[i] = group;
        }

        InstructionAnimViewPipe4 p4 = Page<InstructionAnimViewPipe4>(pages, controller, 3);
        p4.phase1Text = Texts(p4.transform, "Corners turn the flow");
        p4.phase1Pipes = Pipes(p4.transform, PipeShape.ShapeType.CornerBL, PipeShape.ShapeType.CornerTR);
        // The fill directions pair with the pipes by index: bottom for the first corner, top for
        // the second, and left for the cross.
        p4.phase1FillDir = new[] { Anims.SlideDir.Bottom, Anims.SlideDir.Top };
        p4.phase2Text = Texts(p4.transform, "Crosses can fill twice");
        p4.phase2Pipes = Pipes(p4.transform, PipeShape.ShapeType.Cross);
        p4.phase2FillDir = new[] { Anims.SlideDir.Left };

        InstructionAnimViewPipe5 p5 = Page<InstructionAnimViewPipe5>(pages, controller, 4);
        p5.phase1Text = Texts(p5.transform, "A closed path glows");
        p5.phase2Text = Texts(p5.transform, "Tap fast-forward to speed it up");
        p5.allPipes = Pipes(p5.transform, PipeShape.ShapeType.StartR, PipeShape.ShapeType.Horizontal, PipeShape.ShapeType.EndL);
        // One direction per pipe: none for the start, then left for the horizontal and for the
        // end.
        p5.allPipesDir = new[] { Anims.SlideDir.None, Anims.SlideDir.Left, Anims.SlideDir.Left };
        // The Speed button calls the page's toggleSpeed, and its Image is the one tinted orange.
        p5.speedFastButton = Build.Button("Speed", p5.transform, p5.toggleSpeed).image;
        p5.speedFastColor = Colors.orange();
        Wire(p5);

        InstructionAnimViewPipe6 p6 = Page<InstructionAnimViewPipe6>(pages, controller, 5);
        p6.phase1Text = Texts(p6.transform, "Now you try");
        p6.phase2Text = Texts(p6.transform, "Drag a pipe to close the path");
        GameObject space = Build.Ui("FillSpace", p6.transform);
        // 400x200 is exactly four columns and two rows of 100-unit cells.
        Rect(space, new Vector2(400, 200), Vector2.zero);
        GameObject gridGo = Build.Ui("Grid", p6.transform, typeof(PipeGameGrid));
        RectTransform first = Rect(Build.Ui("TopLeft", gridGo.transform), Vector2.zero, new Vector2(50, -50));
        first.anchorMin = first.anchorMax = new Vector2(0, 1);
        // fillSpace is skipped so it can be set to the 400x200 space rather than to a child Wire
        // would create; imageExit is given an empty array.
        p6.gameGrid = Wire(gridGo.GetComponent<PipeGameGrid>(), "fillSpace");
        p6.gameGrid.fillSpace = (RectTransform)space.transform;
        p6.gameGrid.imageExit = new Image[0];
        p6.gameGrid.cols = 4;
        p6.gameGrid.rows = 2;
        // Spacing follows the same 100 * gapScale rule as the round's grid.
        p6.gameGrid.cellSpacing = Vector2.one * 100f * p6.gameGrid.gapScale;
        p6.fillController = Build.Ui("Fill", p6.transform, typeof(PipeFillImage)).GetComponent<PipeFillImage>();
        p6.fillController.speedNormal = 1f;
        p6.fillController.speedBase = 1f;
        // The fill runs at base and normal speed 1 and starts after a delay of 2.
        p6.fillController.timeDelay = 2f;
        p6.inPlayPanel = Build.Stretch(Build.Ui("InPlay", p6.transform).transform);
        p6.allPipes = Pipes(p6.inPlayPanel, PipeShape.ShapeType.StartR, PipeShape.ShapeType.Vertical, PipeShape.ShapeType.Horizontal,
            PipeShape.ShapeType.EndL, PipeShape.ShapeType.Horizontal);
        // One position per pipe, in order: the top row's cell centres at x = -150, -50, 50 and 150
        // with y = 50, then the spare horizontal at (-50, -50), under the vertical pipe.
        p6.pipeStarts = new[] { new Vector3(-150, 50, 0), new Vector3(-50, 50, 0), new Vector3(50, 50, 0), new Vector3(150, 50, 0), new Vector3(-50, -50, 0) };
        // Index 0 is the start and index 3 the end, the first and last pipe of the top row.
        p6.startShape = p6.allPipes[0];
        p6.endShape = p6.allPipes[3];
        // Wire runs last so the grid, fill controller and panel set above are kept, and only the
        // page's remaining empty references are filled.
        Wire(p6);

        InstructionAnimViewPipe7 p7 = Page<InstructionAnimViewPipe7>(pages, controller, 6);
        p7.items = Texts(p7.transform, "Ready to play?");
        // The single item appears after 0.5, and hideAtEnd false keeps it on screen.
        p7.itemDelays = new[] { 0.5f };
        p7.hideAtEnd = false;

        Transform keys = Build.Ui("Keys", root.transform, typeof(CanvasGroup)).transform;
        // One key per page, "1" to "7".
        controller.pageKeys = Texts(keys, "1", "2", "3", "4", "5", "6", "7");
        Build.Button("Back", root.transform, controller.prevStage);
        Build.Button("Next", root.transform, controller.nextStage);
        Build.Button("Restart", root.transform, controller.restart);
        // homeLabel is the Text found under the Exit button.
        controller.homeLabel = Build.Button("Exit", root.transform, controller.exitGame).GetComponentInChildren<Text>();
        Build.Wipe(canvas);
    }
}
