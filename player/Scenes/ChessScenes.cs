// Game scene builders of the two chess titles: chessyGameScene (Chessy.ChessyGameController on a 6x6
// board with the king's path) and chessBlitzGameScene (ChessBlitz.ChessBlitzGameController, 8x8 hot-seat
// chess with the turn indicator and the common signal dialogs). Both hold a board of 64 cells (the grids
// use 36 or 64 of them) under a scaled background, selection glows and counts, the piece spawner with
// its piece prefab, the clock and score, the summary, the dialogs and the transition wipe. Art is blank.
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The builders only assign fields and wire listeners; none of the created components has woken
/// yet. Build.Register stages each builder, so Awake and OnEnable of every object run after the
/// whole scene below is in place.
/// </summary>
public static class ChessScenes
{
    /// <summary>
    /// The side length of one board cell and one piece, in canvas units. The 8x8 background is 800
    /// x 800 because of it.
    /// </summary>
    const float CellSize = 100f;

    public static void Register()
    {
        // Both scene names are registered with Build.Register, which wraps each builder in
        // staging, so nothing here runs until that scene loads.
        Build.Register("chessyGameScene", ChessyScene);
        Build.Register("chessBlitzGameScene", ChessBlitzScene);
    }

    // ---- Chessy ----

    static void ChessyScene()
    {
        // Common makes the objects both titles share and returns the canvas transform. The empty
        // "Game" object it hands back is where the title's controller goes.
        Transform canvas = Common(out GameObject game, out BackgammonAudioModel audio, out ChessPieceSpawner spawner);
        Chessy.ChessyGameController controller = game.AddComponent<Chessy.ChessyGameController>();
        controller.audioModel = audio;

        Chessy.ChessyGameGrid grid = Build.Ui("Board", canvas, typeof(Chessy.ChessyGameGrid)).GetComponent<Chessy.ChessyGameGrid>();
        // Board returns the "Cells" parent, which is kept here so the path can sit in the same
        // space as the cells the grid measures touches in.
        Transform cellParent = Board(grid, controller, audio, spawner);
        grid.spline = Build.Ui("Path", cellParent, typeof(BezierSpline)).GetComponent<BezierSpline>();
        // Both path meshes are children of the spline object and share its space; they differ only
        // in name and in the grid field they fill.
        grid.emptyPathCanvasMesh = PathMesh("EmptyPath", grid.spline.transform);
        grid.filledPathCanvasMesh = PathMesh("FilledPath", grid.spline.transform);
        grid.pathLengthLabel = Build.Tmp("PathLength", canvas);
        grid.pathLengthSlider = Build.Ui("PathLengthSlider", canvas, typeof(Slider)).GetComponent<Slider>();
        grid.nextBoardButton = Build.Button("NextBoard", canvas, "Next Board");
        // The next-board button is wired straight to the controller, not through a signal as in
        // Chess Blitz.
        grid.nextBoardButton.onClick.AddListener(controller.NextBoard);
        controller.gameGrid = grid;

        Chessy.ChessTimerView timer = Build.Ui("Timer", canvas, typeof(Chessy.ChessTimerView)).GetComponent<Chessy.ChessTimerView>();
        // TimerView takes a GameTimerView, so ChessTimerView must derive from it. The shared
        // score, clock and delta prefabs are made there before the Chessy-only fields below.
        TimerView(timer);
        timer.movesValue = Build.Tmp("Moves", timer.transform);
        // The streak pop-up is a prefab under the inactive "Prefabs" root, so it never wakes
        // itself; only copies made from it do.
        timer.bonusPrefabText = Build.StreakPrefab("StreakBonus");
        // Four colours and four strings, listed in the same order: PERFECT green, GREAT light
        // yellow, GOOD light orange, OK white.
        timer.bonusTextColors = new[] { Colors.green(), Colors.yellowLt(1f), Colors.orangeLt(), Colors.white() };
        timer.bonusTextStrings = new[] { "PERFECT", "GREAT", "GOOD", "OK" };
        controller.timerView = timer;

        Chessy.MovesBarView movesBar = Build.Ui("MovesBar", canvas, typeof(Chessy.MovesBarView)).GetComponent<Chessy.MovesBarView>();
        // The fill image is a child of FillParent rather than of the bar itself.
        movesBar.moveBarFillParent = Build.Image("FillParent", movesBar.transform);
        movesBar.moveBarFill = Build.Image("Fill", movesBar.moveBarFillParent.transform);
        movesBar.moveBarMedal1 = Build.Tmp("Medal1", movesBar.transform);
        movesBar.moveBarMedal2 = Build.Tmp("Medal2", movesBar.transform);
        movesBar.moveBarMedal3 = Build.Tmp("Medal3", movesBar.transform);
        movesBar.moveBarMedal4 = Build.Tmp("Medal4", movesBar.transform);
        // Only three colour tiers sit beside four medal labels.
        movesBar.colorTiers = new[] { Colors.green(), Colors.yellowLt(1f), Colors.orangeLt() };
        movesBar.labelTotalMoves = Build.Tmp("TotalMoves", movesBar.transform);
        movesBar.labelNextBonusThreshold = Build.Tmp("NextBonus", movesBar.transform);
        movesBar.separatorNextBonusThreshold = Build.Image("Separator", movesBar.transform);
        controller.movesBarView = movesBar;

        Chessy.ChessPathBonusView pathBonus = Build.Ui("PathBonus", canvas, typeof(Chessy.ChessPathBonusView)).GetComponent<Chessy.ChessPathBonusView>();
        // The king needs CanvasGroup, Image and ChessPiece before PieceParts runs, because
        // PieceParts reads all three with GetComponent. Ui gives it the RectTransform that
        // PieceParts casts to.
        GameObject king = Build.Ui("King", pathBonus.transform, typeof(CanvasGroup), typeof(Image), typeof(ChessPiece));
        PieceParts(king);
        pathBonus.KingPiece = king.GetComponent<ChessPiece>();
        pathBonus.BonusValueLabel = Build.Tmp("BonusValue", pathBonus.transform);
        pathBonus.MoveCountValueLabel = Build.Tmp("MoveCountValue", pathBonus.transform);
        pathBonus.PenaltyLabel = Build.Tmp("Penalty", pathBonus.transform);
        pathBonus.PenaltyValueLabel = Build.Tmp("PenaltyValue", pathBonus.transform);
        pathBonus.MoveCountCircle = Build.Image("MoveCountCircle", pathBonus.transform);
        pathBonus.MoveCountCircleFill = Build.Image("MoveCountCircleFill", pathBonus.transform);
        pathBonus.ChessTimerView = timer;
        controller.pathBonusView = pathBonus;

        GameObject indicatorGo = Build.Ui("MoveCountIndicator", canvas, typeof(CanvasGroup), typeof(Chessy.MoveCountIndicatorView));
        Chessy.MoveCountIndicatorView indicator = indicatorGo.GetComponent<Chessy.MoveCountIndicatorView>();
        indicator.CanvasGroup = indicatorGo.GetComponent<CanvasGroup>();
        indicator.MoveCountCircleBG = Build.Image("CircleBG", indicator.transform);
        indicator.MoveCountCircle = Build.Image("Circle", indicator.transform);
        indicator.MoveCountCircleFillPrevious = Build.Image("FillPrevious", indicator.transform);
        // Two children are named "Fill": a CanvasGroup object, and the fill image inside it. That
        // lets the fill be faded as a group apart from the circles.
        indicator.CircleFillCanvasGroup = Build.Ui("Fill", indicator.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        indicator.MoveCountCircleFill = Build.Image("Fill", indicator.CircleFillCanvasGroup.transform);
        indicator.MoveColors = new[] { Colors.green(), Colors.yellowLt(1f), Colors.orangeLt() };
        indicator.PenaltyValueLabel = Build.Tmp("PenaltyValue", indicator.transform);

        GameObject penaltyGo = Build.Ui("PenaltyCallout", canvas, typeof(CanvasGroup), typeof(Chessy.PenaltyCalloutView));
        Chessy.PenaltyCalloutView penalty = penaltyGo.GetComponent<Chessy.PenaltyCalloutView>();
        penalty.CanvasGroup = penaltyGo.GetComponent<CanvasGroup>();
        penalty.FlavorLabel = Build.Tmp("Flavor", penalty.transform);
        // A single colour and a single string, so every penalty callout reads "PENALTY" in light
        // orange.
        penalty.PenaltyTextColors = new[] { Colors.orangeLt() };
        penalty.PenaltyTextStrings = new[] { "PENALTY" };

        // One string and colour per king-move bonus tier (six after InitializeMoveTiers).
        GameObject calloutGo = Build.Ui("MoveCallout", canvas, typeof(CanvasGroup), typeof(MoveCalloutView));
        MoveCalloutView callout = calloutGo.GetComponent<MoveCalloutView>();
        callout.CanvasGroup = calloutGo.GetComponent<CanvasGroup>();
        callout.MoveLabel = Build.Tmp("Move", callout.transform);
        callout.FlavorLabel = Build.Tmp("Flavor", callout.transform);
        // Two entries share each colour: green for the first two tiers, light yellow for the next
        // two, light orange for the last two.
        callout.MoveTextColors = new[] { Colors.green(), Colors.green(), Colors.yellowLt(1f), Colors.yellowLt(1f), Colors.orangeLt(), Colors.orangeLt() };
        callout.MoveTextStrings = new[] { "PERFECT", "AMAZING", "GREAT", "GOOD", "NICE", "OK" };

        // This overload captions the button with its name, so the captions read "Undo", "Pause"
        // and "End".
        controller.undoButton = Build.Button("Undo", canvas, controller.UndoLastMove);
        Build.Button("Pause", canvas, controller.requestPauseGame);
        Build.Button("End", canvas, controller.requestEndGame);

        controller.scoreSummaryView = Summary(canvas);
        // Dialog deactivates the dialog right after building it. When the staging holder is
        // dropped the dialog is not active in the hierarchy, so it stays asleep until shown.
        controller.pauseGameDialog = Dialog("PauseDialog", canvas);
        // Buttons go under dialogTransform, the "Dialog" window child, not under the dialog root.
        Build.Button("Resume", controller.pauseGameDialog.dialogTransform, controller.requestUnpauseGame);
        controller.endGameDialog = Dialog("EndDialog", canvas);
        // Confirm uses the label overload for its "End Game" caption, then gets a lambda because
        // confirmEndGame takes an argument.
        Build.Button("Confirm", controller.endGameDialog.dialogTransform, "End Game").onClick.AddListener(() => controller.confirmEndGame(2));
        Build.Button("Cancel", controller.endGameDialog.dialogTransform, controller.cancelEndGame);
    }

    // ---- Chess Blitz ----

    static void ChessBlitzScene()
    {
        Transform canvas = Common(out GameObject game, out BackgammonAudioModel audio, out ChessPieceSpawner spawner);
        ChessBlitz.ChessBlitzGameController controller = game.AddComponent<ChessBlitz.ChessBlitzGameController>();
        controller.audioModel = audio;

        ChessBlitz.ChessBlitzGameGrid grid = Build.Ui("Board", canvas, typeof(ChessBlitz.ChessBlitzGameGrid)).GetComponent<ChessBlitz.ChessBlitzGameGrid>();
        // Chess Blitz does not use the cells parent that Board returns, since it has no path
        // spline.
        Board(grid, controller, audio, spawner);
        controller.gameGrid = grid;

        GameTimerView timer = Build.Ui("Timer", canvas, typeof(GameTimerView)).GetComponent<GameTimerView>();
        TimerView(timer);
        controller.timerView = timer;

        ChessBlitz.TurnIndicator turn = Build.Ui("Turn", canvas, typeof(ChessBlitz.TurnIndicator)).GetComponent<ChessBlitz.TurnIndicator>();
        turn.TurnValueLabel = Build.Tmp("TurnValue", turn.transform);
        // The turn indicator gets white for the player, black for the computer, and three
        // action-point pips.
        turn.PlayerColor = Colors.white();
        turn.ComputerColor = Colors.black();
        turn.ActionPointPips = new[] { Build.Image("Pip1", turn.transform), Build.Image("Pip2", turn.transform), Build.Image("Pip3", turn.transform) };

        controller.undoButton = Build.Button("Undo", canvas, controller.UndoLastMove);
        Build.Button("Pause", canvas, controller.requestPauseGame);
        // From here on, end, resume and confirm go through SignalButton components with a signal
        // name, not through listeners on the controller.
        SignalButton("End", canvas, "RequestEndGameSignal");

        controller.scoreSummaryView = Summary(canvas);
        // CommonDialog returns the inner "Dialog" window, so the signal buttons land inside it.
        Transform pause = CommonDialog<CommonPauseGameDialog>("PauseDialog", canvas);
        SignalButton("Resume", pause, "ResumeGameSignal");
        Transform end = CommonDialog<CommonEndGameDialog>("EndDialog", canvas);
        SignalButton("Confirm", end, "EndGameSignal");
        // Cancel sends the same "ResumeGameSignal" as Resume.
        SignalButton("Cancel", end, "ResumeGameSignal");
    }

    // ---- parts both scenes hold ----

    // Camera, event system, GlobalContext, the game object with its audio model, the canvas with the
    // scene's transition wipe, and the piece spawner with the piece prefab.
    static Transform Common(out GameObject game, out BackgammonAudioModel audio, out ChessPieceSpawner spawner)
    {
        // The camera sits at z = -10 so it looks down +z at the scene.
        Build.MainCamera(new Vector3(0, 0, -10));
        Build.Go("GlobalContext", null, typeof(GlobalContext));

        game = Build.Go("Game");
        audio = Build.Go("Audio", null, typeof(BackgammonAudioModel)).GetComponent<BackgammonAudioModel>();
        Transform canvas = Build.Canvas("Canvas").transform;
        // stretch is false, so the wipe keeps Ui's default size rather than filling the canvas.
        Build.Wipe(canvas, false);

        spawner = Build.Go("PieceSpawner", null, typeof(ChessPieceSpawner)).GetComponent<ChessPieceSpawner>();
        // The piece prefab has the RectTransform type among its components, so Prefab makes it a
        // UI object. That is what lets PieceParts cast its transform.
        GameObject piece = Build.Prefab("ChessPiece", typeof(RectTransform), typeof(CanvasGroup), typeof(Image), typeof(ChessPiece));
        PieceParts(piece);
        spawner.chessPiecePrefab = piece;
        return canvas;
    }

    /// <summary>
    /// The object must already hold a RectTransform, Image, CanvasGroup and ChessPiece: the cast
    /// and the three GetComponent calls rely on them. This sizes it to one cell (100 x 100).
    /// </summary>
    static void PieceParts(GameObject go)
    {
        ((RectTransform)go.transform).sizeDelta = new Vector2(CellSize, CellSize);
        ChessPiece piece = go.GetComponent<ChessPiece>();
        piece.image = go.GetComponent<Image>();
        piece.canvasGroup = go.GetComponent<CanvasGroup>();
        // Each call builds a fresh sprite array, so the prefab and the Chessy king do not share
        // one.
        piece.sprites = Sprites("piece");
    }

    // One sprite per ChessPieceEnum member.
    static Sprite[] Sprites(string prefix)
    {
        // Enum.GetNames lists the members in order of their values, so sprites[i] belongs to the
        // i-th member in that order. A member named X yields a sprite named prefix + "X", such as
        // "pieceX".
        string[] names = Enum.GetNames(typeof(ChessPieceEnum));
        Sprite[] sprites = new Sprite[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            sprites[i] = Build.BlankSprite(prefix + names[i]);
        }
        return sprites;
    }

    // The board under the grid object (1000 x 1000 in the canvas centre): the frame, the background
    // (8 cells of 100 wide, as backgroundSz says) and under it the 64 cells, three glows and counts and
    // the pieces' parent, wired into either game's grid (both name these fields alike). Returns the
    // cells' parent, which the grid measures touches in.
    static Transform Board(dynamic grid, MonoBehaviour controller, BackgammonAudioModel audio, ChessPieceSpawner spawner)
    {
        // grid is dynamic, so the field assignments below bind at run time: a field missing from
        // either grid type fails only when the scene is built. The cast to MonoBehaviour reaches
        // its transform.
        RectTransform rt = (RectTransform)((MonoBehaviour)grid).transform;
        rt.sizeDelta = new Vector2(1000, 1000);
        // The grid object gets its own Image here, since Ui added only the grid component.
        Build.Add<Image>(rt.gameObject);
        grid.backgroundFrame = Build.Image("Frame", rt).transform;
        Transform background = Build.Ui("Background", rt).transform;
        ((RectTransform)background).sizeDelta = new Vector2(CellSize * 8, CellSize * 8);
        grid.background = background;
        Transform cellParent = Build.Ui("Cells", background).transform;
        Image[] cells = new Image[64];
        for (int i = 0; i < cells.Length; i++)
        {
            // Cells are named Cell0 to Cell63 and are each 100 x 100. Their positions are left to
            // the grid.
            cells[i] = Build.Image("Cell" + i, cellParent);
            cells[i].rectTransform.sizeDelta = new Vector2(CellSize, CellSize);
        }
        SelectionGlowView[] glows = new SelectionGlowView[3];
        SelectionCountView[] counts = new SelectionCountView[3];
        for (int i = 0; i < glows.Length; i++)
        {
            glows[i] = Build.Ui("Glow" + i, cellParent, typeof(SelectionGlowView)).GetComponent<SelectionGlowView>();
            glows[i].IconImage = Build.Image("Icon", glows[i].transform);
            glows[i].NoMoveImage = Build.Image("NoMove", glows[i].transform);
            // Each glow gets its own icon array keyed by ChessPieceEnum names, the same way the
            // piece sprites are.
            glows[i].Icons = Sprites("icon");
            counts[i] = Build.Ui("Count" + i, cellParent, typeof(SelectionCountView)).GetComponent<SelectionCountView>();
            counts[i].CountLabel = Build.Tmp("Label", counts[i].transform);
        }
        grid.backgroundCells = cells;
        grid.glows = glows;
        grid.glowCounts = counts;
        grid.backgroundSz = new Vector2(CellSize * 8, CellSize * 8);
        grid.gridFitParent = rt;
        // "Pieces" is made after the cells, glows and counts, so as the last child of the cells
        // parent it draws on top of them. The spawner pools into it and the grid uses it as tile
        // parent, so both point at one transform.
        Transform pieces = Build.Ui("Pieces", cellParent).transform;
        spawner.poolTransform = pieces;
        grid.tileParent = pieces;
        // The cast back to dynamic lets the runtime binder convert the controller to whichever
        // controller type the grid's field declares.
        grid.gameController = (dynamic)controller;
        grid.audioModel = audio;
        grid.cellImage = Build.BlankSprite("cell");
        grid.darkColor = Colors.black();
        grid.lightColor = Colors.white();
        return cellParent;
    }

    static CanvasMesh PathMesh(string name, Transform parent)
    {
        // CanvasRenderer is added before CanvasMesh and then wired in explicitly.
        CanvasMesh mesh = Build.Ui(name, parent, typeof(CanvasRenderer), typeof(CanvasMesh)).GetComponent<CanvasMesh>();
        mesh.CanvasRenderer = mesh.GetComponent<CanvasRenderer>();
        // Each path mesh gets its own new Material.
        mesh.Material = new Material();
        return mesh;
    }

    // Score, clock and the pooled score-delta labels of a GameTimerView.
    static void TimerView(GameTimerView timer)
    {
        // The score starts as "0" and the clock as "0:00".
        timer.score = Build.Text("Score", timer.transform, "0");
        timer.timer = Build.Text("Clock", timer.transform, "0:00");
        timer.fxParent = Build.Ui("FX", timer.transform).transform;
        // The score-add and bonus-add labels are inactive prefabs; fxParent is the in-scene object
        // that holds their live copies.
        timer.scoreAddPrefab = Build.Prefab("ScoreAdd", typeof(RectTransform), typeof(Text));
        timer.bonusAddPrefab = Build.Prefab("BonusAdd", typeof(RectTransform), typeof(Text));
    }

    static ChessScoreSummaryView Summary(Transform canvas)
    {
        GameObject go = Build.Ui("Summary", canvas, typeof(ChessScoreSummaryView));
        ChessScoreSummaryView view = go.GetComponent<ChessScoreSummaryView>();
        // The summary's audio model sits on a plain child object made with Go, not Ui.
        view.audioModel = Build.Go("SummaryAudio", go.transform, typeof(LanveZo.WordGames.SummaryAudioModel)).GetComponent<LanveZo.WordGames.SummaryAudioModel>();
        view.background = Build.Image("Background", go.transform).gameObject;
        view.popupWindow = Build.Ui("Window", go.transform, typeof(CanvasGroup), typeof(Image));
        Transform w = view.popupWindow.transform;
        view.windowTitle = Build.Text("Title", w);
        // SummaryRow names the pair, here "ScoreLabel" and "ScoreValue". It fills the label field
        // through out and returns the value text.
        view.scoreValue = Build.SummaryRow(w, "Score", "Score", out view.scoreLabel);
        view.timeValue = Build.SummaryRow(w, "Time", "Time Bonus", out view.timeLabel);
        view.timeSubtext = Build.Text("TimeSubtext", w);
        view.moveValue = Build.SummaryRow(w, "Move", "Moves Bonus", out view.moveLabel);
        view.finalSeparator = Build.Image("FinalSeparator", w);
        view.finalValue = Build.SummaryRow(w, "Final", "Final Score", out view.finalLabel);
        view.finalSubtext = Build.Text("FinalSubtext", w);
        view.dayScoreValue = Build.SummaryRow(w, "DayScore", "Today's Best", out view.dayScoreLabel);
        view.dayScoreNew = Build.Text("DayScoreNew", w, "New");
        view.highScoreValue = Build.SummaryRow(w, "HighScore", "High Score", out view.highScoreLabel);
        view.highScoreNew = Build.Text("HighScoreNew", w, "New");
        // Submit and Quit are captioned with their names. Restart needs the label overload for
        // "Play Again", then its listener is added separately.
        view.submitBtn = Build.Button("Submit", w, view.saveGame);
        view.restartBtn = Build.Button("Restart", w, "Play Again");
        view.restartBtn.onClick.AddListener(view.newGame);
        view.quitBtn = Build.Button("Quit", w, view.exitGame);
        return view;
    }

    static PauseAlertDialog Dialog(string name, Transform canvas)
    {
        PauseAlertDialog dialog = Build.Dialog(name, canvas, "Dialog");
        dialog.gameObject.SetActive(false);
        return dialog;
    }

    static Transform CommonDialog<T>(string name, Transform canvas) where T : MonoBehaviour
    {
        GameObject go = Build.Ui(name, canvas, typeof(CanvasGroup), typeof(T));
        Transform dialog = Build.Ui("Dialog", go.transform).transform;
        // T is one of the two dialog types, so exactly one of these lookups finds a component and
        // the other returns null. Either way the dialog gets the same CanvasGroup and window
        // wiring. Unlike Dialog, it is left active.
        CommonPauseGameDialog pause = go.GetComponent<CommonPauseGameDialog>();
        if (pause != null)
        {
            pause.CanvasGroup = go.GetComponent<CanvasGroup>();
            pause.DialogTransform = dialog;
        }
        CommonEndGameDialog end = go.GetComponent<CommonEndGameDialog>();
        if (end != null)
        {
            end.CanvasGroup = go.GetComponent<CanvasGroup>();
            end.DialogTransform = dialog;
        }
        return dialog;
    }

    static void SignalButton(string name, Transform parent, string signal)
    {
        // The button is captioned with its name, and its SignalButton holds the signal name to
        // send on click.
        Build.Button(name, parent, name).gameObject.AddComponent<SignalButton>().InvokeOnClick = signal;
    }
}
