// Game scene builders of MatchGame (matchGameScene) and MergeGame (mergeGameScene): one layout, with
// the controller of each. The camera that renders the canvas (the screen's height is 10 world units,
// as the game's speeds and gravity are set in world units), the tile spawner with its
// tile, hint, powerup and rocket prefabs, the board (an 8x8 grid of 100-pixel cells centred on the
// screen: cell (c, r) is at x = 190 + 100c, y = 610 + 100r), the timer and score HUD, the goal HUD,
// the pregame goal cards, the help pages, the pause and end dialogs, the sound panel and the score
// summary with its rating form. Shapes, goal, board and catalog come from Resources/Match. Art is blank.
using System;
using System.Reflection;
using LanveZo.BoardGames;
using LanveZo.WordGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class MatchScenes
{
    /// <summary>
    /// Both scene names share Game and differ only in the controller type handed to it.
    /// </summary>
    public static void Register()
    {
        // The lambdas defer the build, so nothing is created until a scene's builder runs.
        Build.Register("matchGameScene", () => Game(typeof(MatchGameController)));
        Build.Register("mergeGameScene", () => Game(typeof(MergeGameController)));
    }

    // Children named after the component's fields, one each, of the field's type: an Image, a text or
    // a CanvasGroup on a UI object, else the UI object itself (GameObject, Transform).
    static void Leaves(Component owner, params string[] fields)
    {
        foreach (string name in fields)
        {
            // Only public instance fields are found. A name that matches none leaves f null, and
            // the next line then throws a NullReferenceException.
            FieldInfo f = owner.GetType().GetField(name);
            Type type = f.FieldType;
            // A TMP_Text field gets a TextMeshProUGUI at creation, since TMP_Text is abstract and
            // cannot be added itself; every other type gets a plain UI object.
            GameObject go = Build.Ui(name, owner.transform, type == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : null);
            // Image, Text and CanvasGroup fields get their component added after creation.
            if (type == typeof(Image) || type == typeof(Text) || type == typeof(CanvasGroup))
            {
                go.AddComponent(type);
            }
            // Picks what to store for each field type: the object itself for GameObject, its text
            // component for TMP_Text, its transform for Transform or RectTransform, and otherwise
            // GetComponent of the field's type. For example, "labelCount" of type TMP_Text yields
            // a child named labelCount holding a TextMeshProUGUI.
            f.SetValue(owner, type == typeof(GameObject) ? go : type == typeof(TMP_Text) ? go.GetComponent<TMP_Text>()
                : type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : (object)go.GetComponent(type));
        }
    }

    // Every sound of an audio model, each a blank clip named after its field.
    static T Sounds<T>(GameObject owner) where T : AudioModel
    {
        T model = owner.AddComponent<T>();
        // Only public fields of type AudioSource are filled. Other fields, such as the tile sound
        // arrays, are set by callers (see the Match audio setup).
        foreach (FieldInfo f in typeof(T).GetFields())
        {
            if (f.FieldType == typeof(AudioSource))
            {
                f.SetValue(model, Build.Audio(owner, f.Name));
            }
        }
        return model;
    }

    // Out and back: ends at both ends, peak half way.
    static AnimationCurve Bump(float ends, float peak)
    {
        // Bump(0, 1) runs 0 → 1 → 0, as used for the landing curves; Bump(1, 1.3f) scales 1 → 1.3
        // → 1.
        return new AnimationCurve(new Keyframe(0, ends), new Keyframe(0.5f, peak), new Keyframe(1, ends));
    }

    static GameObject TextPrefab(string name, params Type[] more)
    {
        // Every text prefab has a RectTransform and a legacy Text; the extra types are added after
        // them.
        GameObject go = Build.Prefab(name, typeof(RectTransform), typeof(Text));
        foreach (Type t in more)
        {
            go.AddComponent(t);
        }
        return go;
    }

    static GameObject s_Tile, s_Hint, s_Rocket, s_RocketBlank, s_TileCollected, s_ScoreAdd, s_ScoreCombo, s_Locked, s_Warn, s_Bonus;
    static GameObject[] s_Powerups;
    /// <summary>
    /// One slot per tip prefab, matched by index to the explainer view's GameObject fields in Game
    /// and filled lazily there.
    /// </summary>
    static readonly GameObject[] s_Tips = new GameObject[19];

    // The prefabs, built once for the run, like the assets of the project.
    static void Prefabs()
    {
        // s_Tile doubles as the "built" flag; the first call builds every template below.
        if (s_Tile != null)
        {
            return;
        }
        s_Tile = Build.Prefab("MatchTile", typeof(RectTransform), typeof(MatchTile));
        MatchTile tile = s_Tile.GetComponent<MatchTile>();
        // baseSize of 100 matches the board's 100-pixel cells.
        tile.baseSize = new Vector2(100, 100);
        // Image and decal sit under the Anim child, while highlight sits directly under the tile,
        // so changes to Anim's transform carry image and decal but not the highlight.
        GameObject anim = Build.Ui("Anim", s_Tile.transform);
        tile.image = Build.Image("Image", anim.transform);
        tile.decal = Build.Image("Decal", anim.transform);
        tile.highlight = Build.Image("Highlight", s_Tile.transform);

        s_Hint = Build.Prefab("MatchHint", typeof(RectTransform), typeof(CanvasGroup), typeof(Image), typeof(MatchHintView));

        // The ten prefabs follow the order of names; Game wires them by index (0 is RocketX, 9 is
        // SpinSpin).
        s_Powerups = new GameObject[10];
        string[] names = { "RocketX", "RocketY", "RocketDouble", "RocketTriple", "Bomb", "DoubleBomb", "Spin", "SpinRocket", "SpinBomb", "SpinSpin" };
        for (int i = 0; i < names.Length; i++)
        {
            s_Powerups[i] = Build.Prefab("Powerup" + names[i], typeof(RectTransform), typeof(MatchPowerup), typeof(DestroyFuse));
        }
        // Both rockets move at speed 20; the blank one has no Image.
        s_Rocket = Build.Prefab("Rocket", typeof(RectTransform), typeof(Image), typeof(MatchGridActor));
        s_Rocket.GetComponent<MatchGridActor>().moveSpeed = 20;
        s_RocketBlank = Build.Prefab("RocketBlank", typeof(RectTransform), typeof(MatchGridActor));
        s_RocketBlank.GetComponent<MatchGridActor>().moveSpeed = 20;

        s_TileCollected = Build.Prefab("TileCollected", typeof(RectTransform), typeof(Image));
        // The collected-tile prefab carries a child spline named Path.
        Build.Go("Path", s_TileCollected.transform, typeof(BezierSpline));

        s_ScoreAdd = TextPrefab("ScoreAdd");
        s_ScoreCombo = TextPrefab("ScoreAddCombo");
        s_Locked = TextPrefab("BoardLocked", typeof(DestroyFuse));
        s_Locked.GetComponent<Text>().text = "No Moves! Shuffling";

        s_Warn = Build.Prefab("WarnMoves", typeof(RectTransform), typeof(CanvasGroup), typeof(MatchMoveWarningView));
        // Leaves creates the warning's three children and stores them in the view's fields of the
        // same names.
        Leaves(s_Warn.GetComponent<MatchMoveWarningView>(), "labelCount", "parentFinal", "parentMoves");
        s_Bonus = Build.Prefab("Bonus", typeof(RectTransform), typeof(CanvasGroup), typeof(MatchBonusView));
        MatchBonusView bonus = s_Bonus.GetComponent<MatchBonusView>();
        // The canvas group is the prefab's own and is assigned directly, while labelAmount comes
        // from Leaves.
        bonus.canvasGroup = s_Bonus.GetComponent<CanvasGroup>();
        Leaves(bonus, "labelAmount");
    }

    static void Game(Type controllerType)
    {
        // Must run first, since the spawner, timer view and goal view below copy the static
        // prefabs.
        Prefabs();
        // The camera is centred on half the screen's pixel size.
        Camera cam = Build.MainCamera(new Vector3(Screen.width / 2f, Screen.height / 2f, -10));

        GameObject audio = Build.Go("MatchAudio");
        MatchAudioModel audioModel = Sounds<MatchAudioModel>(audio);
        // Empty arrays mean no tile-specific sounds; Sounds fills only the AudioSource fields.
        audioModel.tileSpecificModels = new MatchShapeModel[0];
        audioModel.tileSpecificSounds = new AudioSource[0];

        // rendered by the camera: the screen's height is the camera's view, 2 x 5 world units
        Canvas canvas = Build.Canvas("Canvas");
        // The scale maps canvas pixels to world units. For example, with orthographicSize 5 and a
        // screen 1920 pixels high, the scale is 10 / 1920 ≈ 0.0052 units per pixel, so the canvas
        // spans the camera's view.
        canvas.transform.localScale = Vector3.one * (2 * cam.orthographicSize / Screen.height);
        Transform root = canvas.transform;

        // the board
        RectTransform board = (RectTransform)Build.Ui("Board", root).transform;
        // The board is 950 pixels square and serves as the grid's fit parent; the grid itself
        // starts at 1000 pixels square.
        board.sizeDelta = new Vector2(950, 950);
        GameObject gridGo = Build.Ui("Grid", board, typeof(Image), typeof(MatchGameGrid));
        ((RectTransform)gridGo.transform).sizeDelta = new Vector2(1000, 1000);
        MatchGameGrid grid = gridGo.GetComponent<MatchGameGrid>();
        grid.mCam = cam;
        grid.gridFitParent = board;
        grid.gapSz = 0;
        grid.landAnimWidthCurve = Bump(0, 1);
        grid.landAnimHeightCurve = Bump(0, 1);
        grid.background = Build.Ui("Background", gridGo.transform).transform;
        grid.backgroundSz = new Vector2(800, 800);
        // 120 background cell images are made up front under the background object.
        grid.backgroundCells = new Image[120];
        for (int i = 0; i < grid.backgroundCells.Length; i++)
        {
            grid.backgroundCells[i] = Build.Image("Cell" + i, grid.background);
        }
        grid.backgroundImages = new Sprite[] { Build.BlankSprite("cellOdd"), Build.BlankSprite("cellEven") };
        grid.borderImages = new Sprite[42];
        grid.overlayPareny = Build.Ui("Overlays", gridGo.transform).transform;

        GameObject spawnerGo = Build.Ui("Tiles", gridGo.transform, typeof(MatchTileSpawner));
        MatchTileSpawner spawner = spawnerGo.GetComponent<MatchTileSpawner>();
        // The six base shapes load from Resources/Match as MatchShape1 to MatchShape6.
        // Resources.Load returns null for a missing asset, which would throw when tilePrefab is
        // set below.
        MatchShapeModel[] shapes = new MatchShapeModel[6];
        for (int i = 0; i < shapes.Length; i++)
        {
            shapes[i] = Resources.Load<MatchShapeModel>("Match/MatchShape" + (i + 1));
        }
        spawner.shapesBase = shapes;
        spawner.shapeCommonRow = Resources.Load<MatchShapeModel>("Match/MatchShapeRocketX");
        spawner.shapeCommonCol = Resources.Load<MatchShapeModel>("Match/MatchShapeRocketY");
        spawner.shapeCommonBomb = Resources.Load<MatchShapeModel>("Match/MatchShapeBomb");
        spawner.shapeCommonSpinner = Resources.Load<MatchShapeModel>("Match/MatchShapeSpinner");
        // All ten loaded shapes, the base six plus these four, get the same tile prefab.
        foreach (MatchShapeModel shape in new[] { spawner.shapeCommonRow, spawner.shapeCommonCol, spawner.shapeCommonBomb, spawner.shapeCommonSpinner })
        {
            shape.tilePrefab = s_Tile;
        }
        foreach (MatchShapeModel shape in shapes)
        {
            shape.tilePrefab = s_Tile;
        }
        spawner.tileHintPrefab = s_Hint;
        // The indices follow the names array in Prefabs.
        spawner.powerupPrefabRocketX = s_Powerups[0];
        spawner.powerupPrefabRocketY = s_Powerups[1];
        spawner.powerupPrefabRocketDouble = s_Powerups[2];
        spawner.powerupPrefabRocketTriple = s_Powerups[3];
        spawner.powerupPrefabBomb = s_Powerups[4];
        spawner.powerupPrefabDoubleBomb = s_Powerups[5];
        spawner.powerupPrefabSpin = s_Powerups[6];
        spawner.powerupPrefabSpinRocket = s_Powerups[7];
        spawner.powerupPrefabSpinBomb = s_Powerups[8];
        spawner.powerupPrefabSpinSpin = s_Powerups[9];
        spawner.fxRocket = s_Rocket;
        // The triple rocket reuses the single rocket prefab.
        spawner.fxRocketTriple = s_Rocket;
        spawner.fxRocketBlank = s_RocketBlank;
        // Pooled tiles live on the spawner's own object.
        spawner.poolTransform = spawnerGo.transform;
        spawner.fxParent = Build.Ui("FX", gridGo.transform).transform;

        // the timer and score HUD
        GameObject timerGo = Build.Ui("Timer", root, typeof(MatchTimerView));
        ((RectTransform)timerGo.transform).anchoredPosition = new Vector2(0, 800);
        MatchTimerView timerView = timerGo.GetComponent<MatchTimerView>();
        Leaves(timerView, "score", "timer", "stage", "fxParent", "fxParentCombo", "fxParentBonus");
        timerView.matchAudioModel = audioModel;
        // The timer's sounds live on a child object, separate from the shared match audio model.
        timerView.audioModel = Sounds<TimerAudioModel>(Build.Go("TimerAudio", timerGo.transform));
        timerView.scoreAddPrefab = s_ScoreAdd;
        timerView.scoreAddComboPrefab = s_ScoreCombo;
        timerView.boardLockedPrefab = s_Locked;
        timerView.warnMovesPrefab = s_Warn;
        // All three bonus pop-ups use the same prefab.
        timerView.bonusPrefabAllGoalsComplete = s_Bonus;
        timerView.bonusPrefabSubgoalComplete = s_Bonus;
        timerView.bonusPrefabExtraMoves = s_Bonus;

        // the pregame goal cards, over the board
        GameObject pregameGo = Build.Ui("Pregame", root, typeof(CanvasGroup), typeof(MatchPregameGoalView));
        Build.Stretch(pregameGo.transform);
        MatchPregameGoalView pregame = pregameGo.GetComponent<MatchPregameGoalView>();
        pregame.animParent = pregameGo.transform;
        // Three card slots at x = -300, 0 and 300.
        pregame.cardParents = new GameObject[3];
        pregame.cardViews = new MatchSubgoalCardView[3];
        for (int i = 0; i < 3; i++)
        {
            pregame.cardParents[i] = Build.Ui("CardSlot" + i, pregameGo.transform);
            ((RectTransform)pregame.cardParents[i].transform).anchoredPosition = new Vector2(300 * (i - 1), 0);
            MatchSubgoalCardView card = Build.Ui("Card", pregame.cardParents[i].transform, typeof(CanvasGroup), typeof(MatchSubgoalCardView)).GetComponent<MatchSubgoalCardView>();
            Leaves(card, "parentBack", "parentFront", "image", "labelTitle", "labelBody", "labelCount", "labelType");
            pregame.cardViews[i] = card;
        }
        GameObject explainerGo = Build.Ui("Explainer", pregameGo.transform, typeof(CanvasGroup), typeof(MatchPregameMechanicExplainerView));
        explainerGo.GetComponent<CanvasGroup>().ignoreParentGroups = true;   // seen while the goal cards' group is faded out
        pregame.explainerView = explainerGo.GetComponent<MatchPregameMechanicExplainerView>();
        // Close is wired to the explainer's skip.
        pregame.explainerView.closeButton = Build.Button("Close", explainerGo.transform, pregame.explainerView.skip);
        // Every public GameObject field of the explainer view counts as a tip slot, taken in
        // reflection order.
        FieldInfo[] tips = Array.FindAll(typeof(MatchPregameMechanicExplainerView).GetFields(), f => f.FieldType == typeof(GameObject));
        for (int i = 0; i < tips.Length; i++)
        {
            // a tip view per mechanic (prefabMatch3 ... prefabAtomAtom), built once: it fades in, its button closes it
            if (s_Tips[i] == null)
            {
                // Substring(6) drops the field name's six-letter prefix: prefabMatch3 becomes
                // TipMatch3.
                s_Tips[i] = Build.Prefab("Tip" + tips[i].Name.Substring(6), typeof(RectTransform), typeof(CanvasGroup));
                Build.Button("Close", s_Tips[i].transform);
            }
            // The same cached prefab is assigned on every build, so later builds reuse the tips
            // made by the first.
            tips[i].SetValue(pregame.explainerView, s_Tips[i]);
        }
        Build.Button("Skip", pregameGo.transform, pregame.skip);

        // the goal HUD
        GameObject goalGo = Build.Ui("Goal", root, typeof(MatchGoalView));
        ((RectTransform)goalGo.transform).anchoredPosition = new Vector2(0, 650);
        MatchGoalView goalView = goalGo.GetComponent<MatchGoalView>();
        // The goal view and pregame view hold references to each other.
        goalView.pregameView = pregame;
        pregame.mainGoalView = goalView;
        Leaves(goalView, "parentMoves", "animParent");
        // Must follow Leaves, which creates parentMoves; before it, parentMoves would be null.
        goalView.labelMoves = Build.Tmp("Moves", goalView.parentMoves.transform);
        goalView.prefabTileCollected = s_TileCollected;
        goalView.subgoalViews = new MatchSubgoalView[3];
        for (int i = 0; i < 3; i++)
        {
            MatchSubgoalView sub = Build.Ui("Subgoal" + i, goalGo.transform, typeof(MatchSubgoalView)).GetComponent<MatchSubgoalView>();
            ((RectTransform)sub.transform).anchoredPosition = new Vector2(200 * (i - 1), 0);
            Leaves(sub, "icon1", "icon2", "icon3", "countLabel", "descLabel", "titleLabel", "doneParent");
            sub.bumpAnimCurve = Bump(1, 1.3f);
            goalView.subgoalViews[i] = sub;
        }
        // All three "view 1" fields point at the first subgoal view.
        goalView.subgoalView1Basic = goalView.subgoalViews[0];
        goalView.subgoalView1Combo = goalView.subgoalViews[0];
        goalView.subgoalView1Pupop = goalView.subgoalViews[0];
        Build.Button("Tip", goalGo.transform, "?").onClick.AddListener(goalView.showTip);

        // the round's callouts: a moment's text where it happened, fading (none for an empty text)
        MatchGameFlavorView flavor = Build.Ui("Flavor", root, typeof(CanvasGroup), typeof(MatchGameFlavorView)).GetComponent<MatchGameFlavorView>();
        flavor.CanvasGroup = flavor.GetComponent<CanvasGroup>();
        flavor.FlavorLabel = Build.Tmp("FlavorLabel", flavor.transform);
        flavor.EventTextStrings = new[] { "Time's Up!", "Goal Complete!", "", "Cascade!", "Nice!", "All Goals Complete!", "Out of Moves!",
            "Shuffle!", "Rocket!", "Bomb!", "Spinner!", "Spin Combo!", "", "" };
        flavor.EventTextColors = new[] { Colors.red(), Colors.green(), Colors.white(), Colors.yellowLt(), Colors.white(), Colors.green(),
            Colors.red(), Colors.orangeLt(), Colors.blue(), Colors.orange(), Colors.purple() };
        flavor.PowerupTextStrings = new[] { "", "Zap!", "Zap!", "Double Zap!", "Zap Bomb!", "Boom!", "Double Boom!", "Spin!", "Spin Bomb!",
            "Spin Zap!", "Double Spin!" };
        flavor.PowerupTextColors = new[] { Colors.white(), Colors.blue(), Colors.blue(), Colors.blue(), Colors.orange(), Colors.orange(),
            Colors.orange(), Colors.purple() };
        // Moving the pregame view to last sibling puts it over the board, HUDs and callouts built
        // so far. Objects added later (controller buttons, dialogs, summary, wipe) still draw
        // above it.
        pregameGo.transform.SetAsLastSibling();

        // the controller and its buttons
        GameObject controllerGo = Build.Ui("Game", root, controllerType);
        // dynamic lets one body serve both controller types. Members are bound at run time, so a
        // member a controller lacks throws only when its line runs.
        dynamic controller = controllerGo.GetComponent(controllerType);
        controller.audioModel = audioModel;
        controller.gameGrid = grid;
        controller.goalView = goalView;
        controller.pregameView = pregame;
        controller.matchTimerView = timerView;
        controller.timerView = timerView;
        controller.boardCatalog = Resources.Load<MatchGameBoardLayoutCatalog>("Match/MatchBoardCatalog");
        // The easy and tourney catalogs reuse the one board catalog.
        controller.easyCatalog = controller.boardCatalog;
        controller.tourneyCatalog = controller.boardCatalog;
        controller.inputStyleLabel = Build.Tmp("InputStyle", controllerGo.transform);
        // Lambdas are needed because a method group on a dynamic receiver cannot be turned into a
        // delegate.
        Build.Button("Pause", controllerGo.transform, () => controller.requestPauseGame());
        Build.Button("End", controllerGo.transform, () => controller.requestEndGame());
        Build.Button("Help", controllerGo.transform, () => controller.viewHelp(false));

        controller.helpView = Help(root);
        controller.pauseGameDialog = Dialog(root, "PauseDialog", "Resume", () => controller.requestUnpauseGame(), null, null);
        // The merge controller gets the Manual value of GameSession.EndGameReason and the match
        // controller the literal 2, both as int; the lambda captures it.
        int manual = controllerType == typeof(MergeGameController) ? (int)GameSession.EndGameReason.Manual : 2;
        controller.endGameDialog = Dialog(root, "EndDialog", "End Game", () => controller.confirmEndGame(manual),
            "Cancel", () => controller.cancelEndGame());
        // The sound panel shares the match audio model.
        controller.audioPanel = HomeScenes.SoundPanel(root, audioModel);
        controller.scoreSummaryView = Summary(root);

        // the wipe to and from the home scene, over everything
        Build.Wipe(root);
    }

    static InstructionsView Help(Transform root)
    {
        InstructionsView help = Build.Help(root, null, "How to Play", "Swap two tiles to make a row of three or more of a kind.", "Got It");
        Build.Stretch(help.transform);
        help.audioModel = Sounds<FTUEAudioModel>(Build.Go("HelpAudio", help.transform));
        // The help scroll view allows a single page.
        help.scrollView.maxPages = 1;
        return help;
    }

    static PauseAlertDialog Dialog(Transform root, string name, string ok, Action onOk, string cancel, Action onCancel)
    {
        PauseAlertDialog dialog = Build.Dialog(name, root, "Window");
        Build.Stretch(dialog.transform);
        // Only the name "EndDialog" gets "End the game?"; any other name gets "Game Paused".
        dialog.title = Build.Text("Title", dialog.dialogTransform, name == "EndDialog" ? "End the game?" : "Game Paused");
        // The button's name is its label with spaces removed: "End Game" becomes "EndGame". onOk
        // is called through a lambda, so it is read only on click.
        Build.Button(ok.Replace(" ", ""), dialog.dialogTransform, ok).onClick.AddListener(() => onOk());
        // The pause dialog passes a null cancel and so gets only its OK button.
        if (cancel != null)
        {
            Build.Button(cancel, dialog.dialogTransform, () => onCancel());
        }
        return dialog;
    }

    static MatchScoreSummaryView Summary(Transform root)
    {
        GameObject go = Build.Ui("Summary", root, typeof(MatchScoreSummaryView));
        Build.Stretch(go.transform);
        MatchScoreSummaryView summary = go.GetComponent<MatchScoreSummaryView>();
        summary.audioModel = Sounds<SummaryAudioModel>(Build.Go("SummaryAudio", go.transform));
        // The three fields must be GameObjects, since the loop below adds components to them.
        Leaves(summary, "background", "mainWindow", "windowTitleParent");
        summary.popupWindow = Build.Ui("Popup", summary.mainWindow.transform, typeof(CanvasGroup));
        summary.scoreWindow = Build.Ui("Scores", summary.popupWindow.transform, typeof(CanvasGroup));
        Leaves(summary, "baseScoreTitle", "baseScoreLabel", "bonusScoreTitle", "bonusScoreLabel", "finalScoreTitle", "finalScoreLabel",
            "todayScoreTitle", "todayScoreLabel", "highScoreTitle", "highScoreLabel", "finalSeparator", "todayNewParent", "highNewParent");
        // Each listed object gets a CanvasGroup; each field must already be set by Leaves above.
        foreach (GameObject faded in new[] { summary.background, summary.mainWindow, summary.windowTitleParent, summary.finalSeparator,
            summary.todayNewParent, summary.highNewParent })
        {
            faded.AddComponent<CanvasGroup>();
        }
        // Must follow Leaves, which creates windowTitleParent.
        summary.windowTitle = Build.Tmp("Title", summary.windowTitleParent.transform);

        GameObject bonusGo = Build.Ui("Bonus", summary.popupWindow.transform, typeof(MatchScoreSummaryBonusView));
        MatchScoreSummaryBonusView bonus = bonusGo.GetComponent<MatchScoreSummaryBonusView>();
        bonus.audioModel = summary.audioModel;
        Leaves(bonus, "statsWindow", "labelMoves", "labelMoveBonus", "labelGoalBonus", "parentGroupMoves", "parentMoveRemain",
            "parentGroupGoal", "parentGoal1", "parentGoal2", "parentGoal3");
        // Leaves gives these two plain objects, so their CanvasGroups are added here.
        bonus.statsWindow.AddComponent<CanvasGroup>();
        bonus.parentGroupGoal.AddComponent<CanvasGroup>();
        // 25 pip images go under the moves group.
        bonus.parentMovePips = new Image[25];
        for (int i = 0; i < bonus.parentMovePips.Length; i++)
        {
            bonus.parentMovePips[i] = Build.Image("Pip" + i, bonus.parentGroupMoves.transform);
        }
        summary.bonusView = bonus;

        summary.submitBtn = Build.Button("Submit", summary.popupWindow.transform, "Submit Score");
        summary.submitBtn.onClick.AddListener(summary.saveGame);
        summary.restartBtn = Build.Button("Restart", summary.popupWindow.transform, "Play Again");
        summary.restartBtn.onClick.AddListener(summary.newGame);
        summary.quitBtn = Build.Button("Quit", summary.popupWindow.transform, summary.exitGame);
        // Each summary button gets a CanvasGroup of its own.
        foreach (Button b in new[] { summary.submitBtn, summary.restartBtn, summary.quitBtn })
        {
            b.gameObject.AddComponent<CanvasGroup>();
        }
        summary.ratingView = Rating(summary);
        return summary;
    }

    // The rating form in the summary window, closed until its Rate button shows it: thumbs up and down,
    // then in the details the feel 1-5, the categories, the note field and Send, each button wired to its
    // method and its image as its graphic.
    static MatchScoreSummaryRatingView Rating(MatchScoreSummaryView summary)
    {
        // The rating form sits in the popup window, so it is built after the popup exists.
        GameObject go = Build.Ui("Rating", summary.popupWindow.transform, typeof(MatchScoreSummaryRatingView));
        MatchScoreSummaryRatingView rating = go.GetComponent<MatchScoreSummaryRatingView>();
        rating.summaryParent = summary;
        rating.windowTransform = (RectTransform)go.transform;
        rating.boardName = Build.Tmp("Board", go.transform);
        rating.goalName = Build.Tmp("Goal", go.transform);
        // Both thumbs call rateUpDown, true for up and false for down.
        rating.graphicThumbUp = Graphics(Build.Button("ThumbUp", go.transform, () => rating.rateUpDown(true)));
        rating.graphicThumbDown = Graphics(Build.Button("ThumbDown", go.transform, () => rating.rateUpDown(false)));

        rating.parentDetail = Build.Ui("Detail", go.transform);
        Transform detail = rating.parentDetail.transform;
        // Feel buttons pass 1 to 5; the five note toggles below pass 0 to 4.
        rating.graphicBtnRate1 = Graphics(Build.Button("Feel1", detail, () => rating.setFeelRating(1)));
        rating.graphicBtnRate2 = Graphics(Build.Button("Feel2", detail, () => rating.setFeelRating(2)));
        rating.graphicBtnRate3 = Graphics(Build.Button("Feel3", detail, () => rating.setFeelRating(3)));
        rating.graphicBtnRate4 = Graphics(Build.Button("Feel4", detail, () => rating.setFeelRating(4)));
        rating.graphicBtnRate5 = Graphics(Build.Button("Feel5", detail, () => rating.setFeelRating(5)));
        rating.graphicBtnBug = Graphics(Build.Button("Bug", detail, () => rating.toggleNoteBtn(0)));
        rating.graphicBtnHard = Graphics(Build.Button("TooHard", detail, () => rating.toggleNoteBtn(1)));
        rating.graphicBtnEasy = Graphics(Build.Button("TooEasy", detail, () => rating.toggleNoteBtn(2)));
        rating.graphicBtnNotFun = Graphics(Build.Button("NotFun", detail, () => rating.toggleNoteBtn(3)));
        rating.graphicBtnVeryFun = Graphics(Build.Button("VeryFun", detail, () => rating.toggleNoteBtn(4)));
        rating.noteField = Build.Ui("Note", detail, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        rating.noteField.onValueChanged.AddListener(rating.notesUpdated);
        Build.Button("Send", detail, rating.submitRatings);
        // Hidden once wired; show makes it visible.
        go.SetActive(false);

        // The Rate button is a sibling of the form, not its child, so it stays visible while the
        // form is inactive.
        Build.Button("Rate", summary.popupWindow.transform, rating.show);
        return rating;
    }

    static Graphic[] Graphics(Button button)
    {
        // A one-element array holding the button's target graphic.
        return new Graphic[] { button.targetGraphic };
    }
}
