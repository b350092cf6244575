// Pipe scene builders: the round (pipeCubeGameScene), the training round (pipeCubeTrainingGameScene), the
// training menu (homeScenePipeTraining) and the tutorial pages (pipeCubeIntroScene), names from AppModel's
// Pipe scene list. The colour, tuning and training models are scene components whose values ship as JSON
// under Resources/. Views get a child object per reference field (Wire); the buttons call what the scene's
// buttons call. Art is blank.
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LanveZo.WordGames;

public static class PipeScenes
{
    public static void Register()
    {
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
        for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!SerializedFields.IsSerialized(f) || Array.IndexOf(skip, f.Name) >= 0 || (f.GetValue(c) is UnityEngine.Object o && o != null))
                {
                    continue;
                }
                Type ft = f.FieldType;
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
                    Type made = ft == typeof(Graphic) ? typeof(Image) : ft == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : ft;
                    f.SetValue(c, Build.Ui(f.Name, c.transform, made).GetComponent(made));
                }
            }
        }
        return c;
    }

    // A scene component whose serialized values are the JSON asset of that name under Resources/.
    static T Data<T>(string name, Transform parent = null) where T : Component
    {
        T c = Build.Go(name, parent).AddComponent<T>();
        T asset = Resources.Load<T>(name);
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
            if (SerializedFields.IsSerialized(f))
            {
                f.SetValue(c, f.GetValue(asset));
            }
        }
        return c;
    }

    static Button Button(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
    {
        Button b = Build.Button(name, parent, name);
        b.onClick.AddListener(onClick);
        return b;
    }

    static RectTransform Rect(GameObject go, Vector2 size, Vector2 pos)
    {
        RectTransform rt = (RectTransform)go.transform;
        rt.sizeDelta = size;
        rt.anchoredPosition = pos;
        return rt;
    }

    static Transform Stretch(GameObject go)
    {
        RectTransform rt = (RectTransform)go.transform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        return rt;
    }

    // Camera, event system and a canvas with the transition wipe last on top.
    static Transform Canvas(out Camera camera)
    {
        GameObject cam = Build.Go("Main Camera", null, typeof(Camera));
        cam.tag = "MainCamera";
        camera = cam.GetComponent<Camera>();
        camera.orthographic = true;
        cam.transform.position = new Vector3(0, 0, -10);
        Build.Go("EventSystem", null, typeof(EventSystem));
        return Build.Canvas("Canvas").transform;
    }

    static void Transition(Transform canvas)
    {
        GameObject wipe = Build.Ui("Transition", canvas, typeof(CanvasGroup), typeof(Image), typeof(TransitionView));
        Stretch(wipe);
        TransitionView transition = wipe.GetComponent<TransitionView>();
        transition.canvasGroup = wipe.GetComponent<CanvasGroup>();
        transition.image = wipe.GetComponent<Image>();
    }

    static PipeAudioModel Audio(Transform parent)
    {
        return Wire(Build.Go("PipeAudio", parent).AddComponent<PipeAudioModel>());
    }

    // ---- shapes, grid, fill ----

    static GameObject[] s_Shapes;

    // The sixteen shape prefabs in ShapeType order: a 100x100 tile with its background, empty and fill
    // images (a second axis for the cross), the countdown ring on start pipes and the label on end pipes.
    static GameObject[] ShapePrefabs()
    {
        if (s_Shapes != null)
        {
            return s_Shapes;
        }
        s_Shapes = new GameObject[16];
        for (int i = 0; i < 16; i++)
        {
            PipeShape.ShapeType type = (PipeShape.ShapeType)i;
            GameObject go = Build.Prefab("Pipe" + type, typeof(RectTransform), typeof(Image), typeof(PipeShape));
            PipeShape shape = go.GetComponent<PipeShape>();
            shape.shapeType = type;
            shape.imageBG = Build.Image("BG", go.transform);
            shape.emptyImages = new[] { Build.Image("Empty", go.transform) };
            shape.fillImages = new[] { Build.Image("Fill", go.transform) };
            shape.fillImageThresholds = new[] { 1f };
            if (type == PipeShape.ShapeType.Cross)
            {
                shape.emptyImagesSecondary = new[] { Build.Image("Empty2", go.transform) };
                shape.fillImagesSecondary = new[] { Build.Image("Fill2", go.transform) };
                shape.fillImageThresholdsSecondary = new[] { 1f };
            }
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
        Transform space = Rect(Build.Ui("FillSpace", parent), new Vector2(1000, 1000), pos);
        GameObject go = Build.Ui("Grid", parent, typeof(PipeGameGrid));
        Rect(go, new Vector2(700, 700), pos);
        RectTransform first = Rect(Build.Ui("TopLeft", go.transform), Vector2.zero, new Vector2(50, -50));
        first.anchorMin = first.anchorMax = new Vector2(0, 1);
        PipeGameGrid grid = go.GetComponent<PipeGameGrid>();
        grid.fillSpace = (RectTransform)space;
        grid.imageBG = Build.Image("BG", go.transform);
        grid.imageHighlight = Build.Image("Highlight", go.transform);
        grid.exitObj = Build.Ui("Exit", go.transform);
        grid.imageExit = new[] { Build.Ui("Warning", grid.exitObj.transform, typeof(Image)).GetComponent<Image>() };
        grid.cellSpacing = Vector2.one * 100f * grid.gapScale;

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
            spawner.spawnPanels[i] = Rect(Build.Ui("Spawn" + i, go.transform), new Vector2(200, 200), new Vector2(300 * (i - 1), y));
        }
        spawner.poolParent = Build.Ui("Pool", go.transform).transform;
        return spawner;
    }

    // ---- pipeCubeGameScene / pipeCubeTrainingGameScene ----

    static void Game(bool training)
    {
        Transform canvas = Canvas(out Camera camera);
        Data<PipeColorModel>("PipeColorModel");
        Data<PipeTuningModel>("PipeTuningModel");
        if (training)
        {
            Data<PipeTrainingModel>("PipeTrainingModel");
        }
        PipeAudioModel audio = Audio(null);
        Transform game = Stretch(Build.Ui("Game", canvas));
        Image background = Build.Image("Background", game);
        Stretch(background.gameObject);

        PipeGameGrid grid = Grid(game, new Vector2(0, 150), out PipeFillImage fill);
        Spawner(game, -700);
        Transform inPlay = Stretch(Build.Ui("InPlay", game));
        PipeFX fx = Build.Ui("FX", game, typeof(PipeFX)).GetComponent<PipeFX>();
        fx.fxParent = fx.transform;

        GameObject hud = Build.Ui("HUD", game, typeof(GameTimerView));
        Rect(hud, new Vector2(1080, 200), new Vector2(0, 840));
        GameTimerView timer = Wire(hud.GetComponent<GameTimerView>(), "audioModel", "bonusAddPrefab", "scoreAddPrefab");
        timer.scoreAddPrefab = Build.Prefab("PipeScoreAdd", typeof(RectTransform), typeof(Text));

        GameObject controllerGo = Build.Ui("Controller", game, typeof(PipeGameController));
        PipeGameController controller = controllerGo.GetComponent<PipeGameController>();
        controller.isTrainingLevel = training;
        controller.audioModel = audio;
        controller.timerView = timer;
        controller.gameGrid = grid;
        controller.fillController = fill;
        controller.inPlayPanel = inPlay;
        controller.mainCam = camera;
        controller.imageBG = background;
        controller.buttonSpeedFast = Button("Fast", hud.transform, controller.requestFastForward).gameObject;
        controller.buttonSpeedNormal = Button("Normal", hud.transform, controller.requestFastForward).gameObject;
        controller.buttonSpeedNormal.SetActive(false);
        controller.fastButtonBG = controller.buttonSpeedFast.GetComponent<Image>();
        controller.fastButtonHighlight = Build.Ui("FastHighlight", controller.buttonSpeedFast.transform, typeof(Image));
        Button("End", hud.transform, controller.requestEndGame);
        controller.borderPulse = Build.Ui("Border", game, typeof(SpinPulse)).GetComponent<SpinPulse>();
        controller.borderPulse.scaleActive = false;
        controller.borderPulse.spinActive = false;

        GameObject outro = Build.Ui("RoundOutro", game, typeof(PipeRoundOutro));
        PipeRoundOutro roundOutro = Wire(outro.GetComponent<PipeRoundOutro>(), "hitValue");
        roundOutro.titleImages = new Image[3];
        roundOutro.titleParents = new GameObject[3];
        roundOutro.pipeBonusParents = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            roundOutro.titleParents[i] = Build.Ui("Title" + i, roundOutro.window.transform, typeof(CanvasGroup));
            roundOutro.titleImages[i] = Build.Image("Image", roundOutro.titleParents[i].transform);
            roundOutro.pipeBonusParents[i] = Build.Ui("Bonus" + i, roundOutro.window.transform, typeof(CanvasGroup));
            Build.Text("Hits", roundOutro.pipeBonusParents[i].transform);
        }
        controller.roundOutroView = roundOutro;

        if (training)
        {
            GameObject introGo = Build.Ui("TrainingIntro", canvas, typeof(PipeTrainingIntro));
            PipeTrainingIntro intro = Wire(introGo.GetComponent<PipeTrainingIntro>(), "inputParent");
            intro.inputParent = Build.Ui("Input", introGo.transform, typeof(CanvasGroup));
            Button("Start", intro.inputParent.transform, () => intro.hide(true));
            intro.goalRowParents = new GameObject[5];
            for (int i = 0; i < intro.goalRowParents.Length; i++)
            {
                intro.goalRowParents[i] = Build.Ui("Goal" + i, intro.window.transform, typeof(CanvasGroup));
            }
            controller.trainingIntroView = intro;
            controller.trainingGoalTip = Build.Text("GoalTip", hud.transform);

            GameObject summaryGo = Build.Ui("TrainingSummary", canvas, typeof(PipeTrainingSummary));
            PipeTrainingSummary summary = summaryGo.GetComponent<PipeTrainingSummary>();
            summary.audioModel = Wire(summaryGo.AddComponent<SummaryAudioModel>());
            summary.inputRow = Build.Ui("Input", summaryGo.transform, typeof(CanvasGroup));
            summary.quitBtn = Button("Quit", summary.inputRow.transform, summary.exitGame).gameObject;
            summary.restartBtn = Button("Restart", summary.inputRow.transform, summary.newGame).gameObject;
            summary.nextBtn = Button("Next", summary.inputRow.transform, summary.saveGame).gameObject;
            summary.doneBtn = Button("Done", summary.inputRow.transform, summary.saveGame).gameObject;
            Wire(summary);
            summaryGo.SetActive(false);
            controller.trainingSummaryView = summary;
        }
        else
        {
            GameObject introGo = Build.Ui("RoundIntro", canvas, typeof(PipeRoundIntro));
            PipeRoundIntro intro = Wire(introGo.GetComponent<PipeRoundIntro>(), "inputParent", "titleGlow");
            intro.inputParent = Build.Ui("Input", introGo.transform, typeof(CanvasGroup));
            Button("Start", intro.inputParent.transform, () => intro.hide(true));
            controller.roundIntroView = intro;

            GameObject summaryGo = Build.Ui("ScoreSummary", canvas, typeof(ScoreSummaryView));
            ScoreSummaryView summary = summaryGo.GetComponent<ScoreSummaryView>();
            summary.audioModel = Wire(summaryGo.AddComponent<SummaryAudioModel>());
            summary.submitBtn = Button("Submit", summaryGo.transform, summary.saveGame);
            summary.restartBtn = Button("Restart", summaryGo.transform, summary.newGame);
            summary.quitBtn = Button("Quit", summaryGo.transform, summary.exitGame);
            Wire(summary, "tm_windowTitle");
            summaryGo.SetActive(false);
            controller.scoreSummaryView = summary;
        }

        controller.endGameDialog = Dialog("EndGameDialog", canvas);
        Button("Quit", controller.endGameDialog.dialogTransform, () => controller.confirmEndGame(2));
        Button("Cancel", controller.endGameDialog.dialogTransform, controller.cancelEndGame);
        controller.pauseGameDialog = Dialog("PauseDialog", canvas);
        Button("Resume", controller.pauseGameDialog.dialogTransform, controller.requestUnpauseGame);

        controller.audioPanel = Wire(Build.Ui("AudioPanel", canvas, typeof(AudioPanel)).GetComponent<AudioPanel>(), "musicAudioModel");
        controller.audioPanel.musicAudioModel = audio;
        controller.audioPanel.gameObject.SetActive(false);
        Transition(canvas);
    }

    static PauseAlertDialog Dialog(string name, Transform canvas)
    {
        GameObject go = Build.Ui(name, canvas, typeof(CanvasGroup), typeof(PauseAlertDialog));
        PauseAlertDialog dialog = Wire(go.GetComponent<PauseAlertDialog>(), "tm_title", "dialogTransform");
        dialog.canvasGroup = go.GetComponent<CanvasGroup>();
        dialog.dialogTransform = Build.Ui("Dialog", go.transform).transform;
        go.SetActive(false);
        return dialog;
    }

    // ---- homeScenePipeTraining ----

    static void Training()
    {
    }

    // ---- pipeCubeIntroScene ----

    static void Intro()
    {
    }
}
