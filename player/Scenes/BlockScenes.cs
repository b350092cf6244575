// Scene builders of the block and sliding puzzles: cubeCubeGameScene (CubeCube), threeSquareGameScene
// (ThreeSQ) and twoSquareGameScene (TwoSQ). Each holds a camera, the event system, a ColorController
// and one canvas: the spawner view (first, so its Awake runs before the controller's), the game
// controller with its board, timer view and Pause/End/Help buttons, then the pause and end dialogs,
// the score summary, the help overlay, the sound panel, the transition wipe and the loading overlay.
// The overlays start inactive. Art is blank; sounds are blank clips named after their fields.
using System;
using System.Reflection;
using LanveZo.WordGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builders are registered by scene name and run when that scene is built; the prefab templates in
/// the static fields are made only while they are null, so later builds reuse the ones already
/// made.
/// </summary>
public static class BlockScenes
{
    /// <summary>
    /// Both sliding scenes share one builder and differ only in the controller type and the triple
    /// flag, which also picks the help text and whether a grid swipe steps one slot.
    /// </summary>
    public static void Register()
    {
        Build.Register(AppModel.GameScene(AppModel.GameConfig.CubeCube), Cube);
        Build.Register(AppModel.GameScene(AppModel.GameConfig.ThreeSQ), () => Sliding(typeof(ThreeSquareGameController), true));
        Build.Register(AppModel.GameScene(AppModel.GameConfig.TwoSQ), () => Sliding(typeof(TwoSquareGameController), false));
    }

    /// <summary>
    /// The fields are filled in groups under one null check each: s_Shape with s_Cell and s_Splash,
    /// s_Tile alone, and s_ScoreAdd with s_BonusAdd; the others in a group are taken to exist
    /// whenever the checked one does.
    /// </summary>
    static GameObject s_Shape, s_Cell, s_Splash, s_Tile, s_ScoreAdd, s_BonusAdd;

    // ---- cubeCubeGameScene ----

    static void Cube()
    {
        Transform canvas = Frame();
        ShapeSpawnerView spawner = Build.Stretch(Build.Ui("Spawner", canvas, typeof(ShapeSpawnerView)).transform).GetComponent<ShapeSpawnerView>();
        spawner.poolParent = Build.Ui("Pool", spawner.transform).transform;
        spawner.fxParent = Build.Ui("FX", spawner.transform).transform;
        spawner.spawnPanels = new Transform[3];
        // The three hand panels sit at x = (i - 1) * 340 and y = -700, so i = 0, 1, 2 gives x =
        // -340, 0 and 340 relative to the spawner.
        for (int i = 0; i < 3; i++)
        {
            spawner.spawnPanels[i] = Build.Ui("Hand" + i, spawner.transform).transform;
            ((RectTransform)spawner.spawnPanels[i]).anchoredPosition = new Vector2((i - 1) * 340, -700);
        }
        // The shape, cell and splash templates are built on the first CubeCube build only and are
        // then handed to every later spawner.
        if (s_Shape == null)
        {
            s_Shape = Build.Prefab("Shape", typeof(RectTransform), typeof(CanvasGroup), typeof(LayoutElement), typeof(DraggableShape));
            // The pickup helper is an Image child of the shape template, so each shape made from
            // it carries its own helper.
            s_Shape.GetComponent<DraggableShape>().pickupHelper = Build.Image("PickupHelper", s_Shape.transform);
            s_Cell = Build.Prefab("Cell", typeof(RectTransform), typeof(Image));
            s_Splash = Build.Prefab("Splash", typeof(RectTransform), typeof(CubeSplashView));
            // The splash gets a one-element particle array holding a ParticleSystem on its own
            // child.
            s_Splash.GetComponent<CubeSplashView>().particleSystems = new[] { Build.Go("Particles", s_Splash.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>() };
        }
        spawner.gameShapePrefab = s_Shape;
        spawner.imageCellPrefab = new[] { s_Cell };
        spawner.cubeSplashPrefab = s_Splash;

        GameObject game = Build.Stretch(Build.Ui("Game", canvas, typeof(CubeCubeGameController)).transform).gameObject;
        CubeCubeGameController controller = game.GetComponent<CubeCubeGameController>();
        controller.audioModel = Sounds(Build.Go("Audio", game.transform, typeof(CubeCubeAudioModel)).GetComponent<CubeCubeAudioModel>());
        GameObject grid = Build.Ui("Grid", game.transform, typeof(Image), typeof(GridLayoutGroup), typeof(GameGrid));
        ((RectTransform)grid.transform).sizeDelta = new Vector2(1000, 1000);
        ((RectTransform)grid.transform).anchoredPosition = new Vector2(0, 150);
        // The slot count comes from the controller's gridRows and gridCols as they stand right
        // after the component is added; rows and cols of 8 would give 64 slots. No positions are
        // set here, since the GridLayoutGroup on the grid lays the slots out.
        for (int i = 0; i < controller.gridRows * controller.gridCols; i++)
        {
            GridSlot slot = Build.Ui("Slot" + i, grid.transform, typeof(Image), typeof(GridSlot)).GetComponent<GridSlot>();
            // Each slot's image is the Image on the slot's own object.
            slot.image = slot.GetComponent<Image>();
        }
        controller.gameGrid = grid.GetComponent<GameGrid>();
        controller.gridLayout = grid.GetComponent<GridLayoutGroup>();
        controller.inPlayPanel = Build.Stretch(Build.Ui("InPlay", game.transform).transform);
        // One timer view fills both fields: the typed cubeTimerView and the base timerView.
        CubeCubeTimerView timer = TimerView<CubeCubeTimerView>(game.transform);
        controller.cubeTimerView = timer;
        controller.timerView = timer;
        Build.Button("Pause", game.transform, controller.requestPauseGame);
        Build.Button("End", game.transform, controller.requestEndGame);
        Build.Button("Help", game.transform, () => controller.viewHelp());

        // Each dialog comes from Dialog with one button; the end dialog then gets a second Confirm
        // button on its window that calls confirmEndGame with 2.
        controller.pauseGameDialog = Dialog("PauseDialog", canvas, "Resume", controller.requestUnpauseGame);
        controller.endGameDialog = Dialog("EndDialog", canvas, "Cancel", controller.cancelEndGame);
        Build.Button("Confirm", controller.endGameDialog.dialogTransform, "End game").onClick.AddListener(() => controller.confirmEndGame(2));
        CubeScoreSummaryView summaryView = Build.Ui("Summary", canvas, typeof(CubeScoreSummaryView)).GetComponent<CubeScoreSummaryView>();
        // The method groups are read from summaryView here, so each delegate is bound to this
        // summary instance.
        SummaryButtons(summaryView, summaryView.saveGame, summaryView.exitGame, summaryView.newGame);
        controller.scoreSummaryView = summaryView;
        // Help reads lines[0] to lines[2], so exactly three lines are passed, one per page.
        controller.helpView = Help(canvas, "Drag the pieces from your hand onto the board.",
            "Fill a row or a column to clear it; clear several at once for a combo.", "The round ends when no piece fits or the time runs out.");
        // The sound panel is bound to the same audio model the controller plays through.
        controller.audioPanel = HomeScenes.SoundPanel(canvas, controller.audioModel);
        Overlays(canvas);
    }

    // ---- threeSquareGameScene and twoSquareGameScene ----

    // The two sliding controllers hold the same fields by name; ThreeSquare also has its own audio
    // model and sound panel, while TwoSquare's grid holds the audio model the scene gives it.
    static void Sliding(Type controllerType, bool triple)
    {
        Transform canvas = Frame();
        // The colour controller sits at the scene root, outside the canvas.
        Build.Go("ColorController", null, typeof(ColorController));
        // The Next spawner's Image and GridLayoutGroup are reused below as the grid's gridBGNext
        // and the controller's nextLayout.
        SlidingShapeSpawnerView spawner = Build.Ui("Next", canvas, typeof(Image), typeof(GridLayoutGroup), typeof(SlidingShapeSpawnerView)).GetComponent<SlidingShapeSpawnerView>();
        ((RectTransform)spawner.transform).anchoredPosition = new Vector2(0, 700);
        spawner.spawnPanel = Build.Ui("Slot", spawner.transform).transform;
        spawner.useTripleStyle = triple;
        // The tile template is built once: its background is its own Image, and Refs then fills
        // every UI field that is still empty with a named child.
        if (s_Tile == null)
        {
            s_Tile = Build.Prefab("Tile", typeof(RectTransform), typeof(Image), typeof(SlidingShape));
            SlidingShape tile = s_Tile.GetComponent<SlidingShape>();
            tile.background = tile.GetComponent<Image>();
            Refs(tile);
        }
        spawner.gameShapePrefab = s_Tile;

        GameObject game = Build.Stretch(Build.Ui("Game", canvas, controllerType).transform).gameObject;
        // The controller is dynamic, so every assignment on it is looked up by name at run time; a
        // field the chosen controller lacks throws a RuntimeBinderException while the scene is
        // built, not at compile time.
        dynamic controller = game.GetComponent(controllerType);
        // Both sliding scenes create this audio model and give it to the grid; only ThreeSquare
        // also gets it on its controller, further down.
        ThreesqAudioModel audio = Sounds(Build.Go("Audio", game.transform, typeof(ThreesqAudioModel)).GetComponent<ThreesqAudioModel>());
        GameObject gridGo = Build.Ui("Grid", game.transform, typeof(Image), typeof(GridLayoutGroup), typeof(SlidingGameGrid));
        ((RectTransform)gridGo.transform).sizeDelta = new Vector2(1000, 1000);
        SlidingGameGrid grid = gridGo.GetComponent<SlidingGameGrid>();
        grid.audioModel = audio;
        grid.slideOneSlot = triple;   // ThreeSquare steps a slot a swipe; TwoSquare slides all the way
        // The rows and cols come back from the dynamic controller and are converted to int on
        // assignment.
        int rows = controller.gridRows, cols = controller.gridCols;
        grid.slots = new SlidingGridSlot[rows * cols];
        for (int i = 0; i < grid.slots.Length; i++)
        {
            grid.slots[i] = Build.Ui("Slot" + i, gridGo.transform, typeof(Image), typeof(SlidingGridSlot)).GetComponent<SlidingGridSlot>();
            grid.slots[i].image = grid.slots[i].GetComponent<Image>();
            // Slots are placed by hand, 220 apart and centred on the grid, with row 0 at the top;
            // for 4 by 4, i = 5 is column 1 and row 1 (integer division), so x = (1 - 1.5) * 220 =
            // -110 and y = (1.5 - 1) * 220 = 110.
            grid.slots[i].transform.localPosition = new Vector3((i % cols - 0.5f * (cols - 1)) * 220, (0.5f * (rows - 1) - i / cols) * 220, 0);
        }
        // The outer background is the grid's own Image, the inner one a new child Image, and the
        // next one the spawner's Image.
        grid.gridBGOuter = gridGo.GetComponent<Image>();
        grid.gridBGInner = Build.Image("Inner", gridGo.transform);
        grid.gridBGNext = spawner.GetComponent<Image>();
        controller.gameGrid = grid;
        controller.gridLayout = gridGo.GetComponent<GridLayoutGroup>();
        controller.nextLayout = spawner.GetComponent<GridLayoutGroup>();
        // Here inPlayPanel takes the GameObject, where the cube controller takes the Transform.
        controller.inPlayPanel = Build.Stretch(Build.Ui("InPlay", game.transform).transform).gameObject;
        controller.scorePanel = (RectTransform)Build.Ui("ScorePanel", game.transform).transform;
        controller.timerView = TimerView<GameTimerView>(game.transform);
        // The controller is kept as a Component, and each button casts it back to dynamic, so the
        // method is looked up when the button is clicked.
        Component c = (Component)controller;
        Build.Button("Pause", game.transform, () => ((dynamic)c).requestPauseGame());
        Build.Button("End", game.transform, () => ((dynamic)c).requestEndGame());
        Build.Button("Help", game.transform, () => ((dynamic)c).viewHelp(false));

        controller.pauseGameDialog = Dialog("PauseDialog", canvas, "Resume", () => ((dynamic)c).requestUnpauseGame());
        // The end dialog is kept in a local so the Confirm button can be added before the dialog
        // is handed to the controller.
        AlertDialog end = Dialog("EndDialog", canvas, "Cancel", () => ((dynamic)c).cancelEndGame());
        Build.Button("Confirm", end.dialogTransform, "End game").onClick.AddListener(() => ((dynamic)c).confirmEndGame(2));
        controller.endGameDialog = end;
        ScoreSummaryView summaryView = Build.Ui("Summary", canvas, typeof(ScoreSummaryView)).GetComponent<ScoreSummaryView>();
        SummaryButtons(summaryView, summaryView.saveGame, summaryView.exitGame, summaryView.newGame);
        controller.scoreSummaryView = summaryView;
        controller.helpView = triple
            ? Help(canvas, "Swipe to move every tile one space; the next tile slides in.", "1 and 2 make 3; from 3 up, equal tiles merge into double.",
                "Bigger tiles score more; play until no swipe moves or the time runs out.")
            : Help(canvas, "Swipe to slide every tile as far as it goes; a new tile comes in.", "Two equal tiles that meet merge into one tile of their sum.",
                "Build the biggest tile you can before the board locks or the time runs out.");
        // The type test runs on the runtime type behind the dynamic value. Only ThreeSquare gets
        // the audio model and the sound panel; TwoSquare reaches its sounds through the grid.
        if (controller is ThreeSquareGameController three)
        {
            three.audioModel = audio;
            three.audioPanel = HomeScenes.SoundPanel(canvas, audio);
        }
        Overlays(canvas);
    }

    // ---- shared pieces ----

    // Camera, event system and the canvas the scene's views go on.
    static Transform Frame()
    {
        // The camera sits 10 units in front of the origin, looking along +z at the canvas.
        Build.MainCamera(new Vector3(0, 0, -10));
        return Build.Canvas("Canvas").transform;
    }

    // The transition wipe and the loading overlay, on top of everything.
    static void Overlays(Transform canvas)
    {
        Build.Wipe(canvas);
        GameObject loading = Build.Stretch(Build.Ui("Loading", canvas, typeof(CanvasGroup), typeof(LoadingScreenView)).transform).gameObject;
        LoadingScreenView view = loading.GetComponent<LoadingScreenView>();
        // canvasGroup is set before Refs, and Refs skips fields that already hold an object, so no
        // extra child is made for it.
        view.canvasGroup = loading.GetComponent<CanvasGroup>();
        Refs(view);
    }

    // A timer view with its labels, effect layer, score and bonus effect prefabs and badge sprites.
    static T TimerView<T>(Transform parent) where T : GameTimerView
    {
        // The score and bonus effect templates are shared by every timer view; the bonus
        // template's Badge has its UI fields filled and a linear scale curve from 0 to 1.
        if (s_ScoreAdd == null)
        {
            s_ScoreAdd = Build.Prefab("ScoreAdd", typeof(RectTransform), typeof(Text));
            s_BonusAdd = Build.Prefab("BonusAdd", typeof(RectTransform));
            Refs(Build.Ui("Badge", s_BonusAdd.transform, typeof(CubeBonusView)).GetComponent<CubeBonusView>()).scaleCurve = AnimationCurve.Linear(0, 0, 1, 1);
        }
        // The generic type lets the cube scene get a CubeCubeTimerView with its own extra fields,
        // while the sliding scenes use the base GameTimerView.
        T view = Build.Ui("Timer", parent, typeof(T)).GetComponent<T>();
        view.fxParent = Build.Stretch(Build.Ui("FX", view.transform).transform);
        view.scoreAddPrefab = s_ScoreAdd;
        view.bonusAddPrefab = s_BonusAdd;
        view.comboSprites = new[] { Build.BlankSprite("combo1"), Build.BlankSprite("combo2"), Build.BlankSprite("combo3") };
        view.streakSprites = new[] { Build.BlankSprite("streak1"), Build.BlankSprite("streak2"), Build.BlankSprite("streak3") };
        // The timer's audio model sits on the timer view's own object.
        view.audioModel = Sounds(view.gameObject.AddComponent<TimerAudioModel>());
        // Refs runs last, so the fields set above are kept and only the UI fields still empty get
        // named children.
        return Refs(view);
    }

    // A closed dialog (its own CanvasGroup, a "Dialog" window with the texts) with one button.
    static PauseAlertDialog Dialog(string name, Transform canvas, string button, UnityEngine.Events.UnityAction action)
    {
        // Build.Dialog gives the dialog and its dialogTransform window; the dialog is then
        // stretched over the canvas, and its three texts and single button go on the window.
        PauseAlertDialog dialog = Build.Dialog(name, canvas, "Dialog");
        Build.Stretch(dialog.transform);
        dialog.title = Build.Text("Title", dialog.dialogTransform);
        dialog.bodyPaused = Build.Text("BodyPaused", dialog.dialogTransform);
        dialog.bodyNoPause = Build.Text("BodyNoPause", dialog.dialogTransform);
        Build.Button(button, dialog.dialogTransform, action);
        // The dialog is deactivated, so it stays hidden until the controller opens it.
        dialog.gameObject.SetActive(false);
        return dialog;
    }

    // A summary's audio model and its Submit, Quit and Restart buttons on its window; the summary
    // starts closed.
    static void SummaryButtons(Component view, UnityEngine.Events.UnityAction save, UnityEngine.Events.UnityAction exit, UnityEngine.Events.UnityAction restart)
    {
        // The summary is dynamic because the cube and sliding summary views are passed in as
        // Component but have the same field names.
        dynamic summary = view;
        summary.audioModel = Sounds(view.gameObject.AddComponent<SummaryAudioModel>());
        // popupWindow is the GameObject with a CanvasGroup; the buttons go on its transform.
        summary.popupWindow = Build.Ui("Window", view.transform, typeof(CanvasGroup));
        Transform window = summary.popupWindow.transform;
        summary.submitBtn = Build.Button("Submit", window, "Submit");
        summary.quitBtn = Build.Button("Quit", window, "Quit");
        summary.restartBtn = Build.Button("Restart", window, "Play again");
        summary.submitBtn.onClick.AddListener(save);
        summary.quitBtn.onClick.AddListener(exit);
        summary.restartBtn.onClick.AddListener(restart);
        // Refs runs after the explicit fields, so it only adds children for the UI fields still
        // empty.
        Refs(view);
        view.gameObject.SetActive(false);
    }

    // The help overlay: an intro page and two rule pages in a paged scroll view, each titled with one of
    // the lines and with a Done button.
    static InstructionsView Help(Transform canvas, params string[] lines)
    {
        GameObject go = Build.Stretch(Build.Ui("Help", canvas, typeof(CanvasGroup), typeof(InstructionsView)).transform).gameObject;
        InstructionsView help = go.GetComponent<InstructionsView>();
        help.audioModel = Sounds(go.AddComponent<FTUEAudioModel>());
        // maxPages matches the three pages created below.
        help.scrollView = Build.Stretch(Build.Ui("Pages", go.transform, typeof(PagedScrollView)).transform).GetComponent<PagedScrollView>();
        help.scrollView.content = (RectTransform)Build.Ui("Content", help.scrollView.transform).transform;
        help.scrollView.maxPages = 3;
        help.pages = new InstructionPage[3];
        for (int i = 0; i < help.pages.Length; i++)
        {
            // Page 0 gets InstructionPageIntro, which GetComponent<InstructionPage> also returns,
            // so every page goes into the same array.
            GameObject page = Build.Ui("Page" + i, help.scrollView.content, i == 0 ? typeof(InstructionPageIntro) : typeof(InstructionPage));
            ((RectTransform)page.transform).anchoredPosition = new Vector2(i * Screen.width, 0);
            // Refs runs before the title and button are used, since it is what creates them.
            help.pages[i] = Refs(page.GetComponent<InstructionPage>());
            help.pages[i].title.text = lines[i];
            help.pages[i].button.gameObject.AddComponent<CanvasGroup>();
            help.pages[i].button.onClick.AddListener(help.hideInstructions);
            // Only the intro page shares the help's audio model, gets a CanvasGroup on its cube
            // icon and animates its title and body.
            if (page.GetComponent<InstructionPageIntro>() is InstructionPageIntro intro)
            {
                intro.audioModel = help.audioModel;
                intro.cubeIcon.gameObject.AddComponent<CanvasGroup>();
                intro.animateObjs = new Graphic[] { intro.title, intro.body };
            }
        }
        return help;
    }

    // Fills the component's empty UI references (public or [SerializeField]) with child objects
    // named after the fields, as a scene would hold them.
    static T Refs<T>(T component) where T : Component
    {
        // GetFields on the runtime type returns public fields and that type's own non-public
        // fields; private fields declared in base classes are not included.
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            // A private field is filled only if it has [SerializeField]. The "as
            // UnityEngine.Object != null" test uses Unity's overloaded equality, so a destroyed
            // object counts as empty, and a field of a non-Object type always gets to the type
            // checks below.
            if ((!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) || field.GetValue(component) as UnityEngine.Object != null)
            {
                continue;
            }
            Type t = field.FieldType;
            if (t == typeof(GameObject))
            {
                // A GameObject field gets a child with an Image and a CanvasGroup; fields of other
                // types not listed here are left alone.
                field.SetValue(component, Build.Ui(field.Name, component.transform, typeof(Image), typeof(CanvasGroup)));
            }
            else if (t == typeof(Transform) || t == typeof(RectTransform))
            {
                field.SetValue(component, Build.Ui(field.Name, component.transform).transform);
            }
            else if (t == typeof(Button))
            {
                field.SetValue(component, Build.Button(field.Name, component.transform));
            }
            else if (t == typeof(TMP_Text))
            {
                field.SetValue(component, Build.Ui(field.Name, component.transform, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>());
            }
            else if (t == typeof(Text) || t == typeof(Image))
            {
                field.SetValue(component, Build.Ui(field.Name, component.transform, t).GetComponent(t));
            }
        }
        return component;
    }

    // Gives every sound of the model a blank clip named after its field.
    static T Sounds<T>(T model) where T : AudioModel
    {
        // Only public fields are read; a sound array gets a one-element array, where
        // BubbleScenes.Sounds gives three clips.
        foreach (FieldInfo field in model.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (field.FieldType == typeof(AudioSource))
            {
                field.SetValue(model, Build.Audio(model.gameObject, field.Name));
            }
            else if (field.FieldType == typeof(AudioSource[]))
            {
                field.SetValue(model, new[] { Build.Audio(model.gameObject, field.Name) });
            }
        }
        return model;
    }
}
