// Sweeper scene builder (sweeperGameScene): camera, event system, GlobalContext, the wipe, the tile
// spawner and its tile prefab, and a canvas with the controller (its own SignalManager beside it), the
// grid (80 background cells, the long-press flag bar, the flag button), the timer view, the pause and
// end dialogs and the score summary. Art is blank. The board sits at the screen's centre with cells
// 100 px apart: column c, row r is at x = 190 + 100c, y = 510 + 100r; the flag button is at 540 150.
using System;
using LanveZo.WordGames;
using SimpleSignals;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Holds the static prefab cache shared by every build of this scene, plus the builders that Game
/// calls in turn to assemble the scene.
/// </summary>
public static class SweeperScenes
{
    public static void Register()
    {
        // Game is handed over as the builder and is not run here; the string must match the scene
        // name a title asks for.
        Build.Register("sweeperGameScene", Game);
    }

    /// <summary>
    /// Kept across builds so later builds reuse the prefabs; Prefabs only creates one while its
    /// field is null, and Unity's null check also treats a destroyed object as null, so a destroyed
    /// prefab is rebuilt.
    /// </summary>
    static GameObject s_Tile;
    static GameObject s_ScoreAdd;

    /// <summary>
    /// Steps depend on order: Prefabs must run before s_Tile goes to the spawner and before Hud
    /// reads s_ScoreAdd, and Grid must run before the spawner's poolTransform can point at the
    /// grid's tileParent.
    /// </summary>
    static void Game()
    {
        Build.MainCamera(Vector3.zero);
        Build.Go("GlobalContext", null, typeof(GlobalContext));
        Prefabs();
        SweeperTileSpawner spawner = Build.Go("TileSpawner", null, typeof(SweeperTileSpawner)).GetComponent<SweeperTileSpawner>();
        spawner.sweeperTilePrefab = s_Tile;

        Canvas canvas = Build.Canvas("Canvas");
        // The SignalManager sits on the same object as the controller, so both share one
        // GameObject under the canvas.
        GameObject game = Build.Ui("Game", canvas.transform, typeof(SignalManager), typeof(SweeperGameController));
        Build.Stretch(game.transform);
        SweeperGameController controller = game.GetComponent<SweeperGameController>();
        // The audio sources are added to the game object itself, the same owner as the controller.
        controller.audioModel = Audio(game);

        SweeperGameGrid grid = Grid(game.transform, controller);
        // Spawned tiles are parented under the grid's Tiles object, which Grid creates after the
        // background so tiles come later in sibling order.
        spawner.poolTransform = grid.tileParent;
        controller.gameGrid = grid;
        controller.timerView = Hud(game.transform);
        Build.Button("Pause", game.transform, controller.requestPauseGame);
        Build.Button("End", game.transform, controller.requestEndGame);

        controller.pauseGameDialog = Dialog("PauseDialog", canvas.transform, ("Resume", controller.requestUnpauseGame));
        // A lambda is needed because confirmEndGame takes an argument and a UnityAction takes
        // none.
        controller.endGameDialog = Dialog("EndDialog", canvas.transform, ("Confirm", () => controller.confirmEndGame(2)),
            ("Cancel", controller.cancelEndGame));
        controller.scoreSummaryView = Summary(canvas.transform);
        // Built last, after the dialogs and summary, so under the canvas it is the latest sibling,
        // and Unity UI draws later siblings over earlier ones.
        Build.Wipe(canvas.transform);
    }

    // The tile (tile image, number, bomb and flag, all 96 px) and the score delta label.
    static void Prefabs()
    {
        if (s_Tile == null)
        {
            s_Tile = Build.Prefab("SweeperTile", typeof(RectTransform), typeof(SweeperTile));
            SweeperTile tile = s_Tile.GetComponent<SweeperTile>();
            tile.defaultImage = Build.BlankSprite("tile");
            tile.pressedImage = Build.BlankSprite("tilePressed");
            tile.tileImage = Build.Image("Tile", s_Tile.transform);
            tile.numberLabel = Build.Tmp("Number", s_Tile.transform);
            tile.bombImage = Build.Image("Bomb", s_Tile.transform);
            tile.flagImage = Build.Image("Flag", s_Tile.transform);
            // The loop sizes the prefab root and its tile image; the other children keep the size
            // Build gives them.
            foreach (RectTransform rt in new[] { (RectTransform)s_Tile.transform, tile.tileImage.rectTransform })
            {
                rt.sizeDelta = new Vector2(96, 96);
            }
            tile.bombTintColor = Colors.red();
            // Nine colours, indices 0 to 8, blended evenly: index 0 is pure blue, index 4 is
            // halfway (4/8 = 0.5) and index 8 is pure red.
            tile.hintColors = new Color[9];
            for (int i = 0; i < tile.hintColors.Length; i++)
            {
                tile.hintColors[i] = Color.Lerp(Colors.blue(), Colors.red(), i / 8f);
            }
        }
        if (s_ScoreAdd == null)
        {
            // A bare Text prefab; Hud hands it to the timer view as scoreAddPrefab.
            s_ScoreAdd = Build.Prefab("ScoreAdd", typeof(RectTransform), typeof(Text));
        }
    }

    /// <summary>
    /// Adds the audio model to owner and gives each of its six clip fields its own source built on
    /// the same owner.
    /// </summary>
    static CubeCubeAudioModel Audio(GameObject owner)
    {
        CubeCubeAudioModel audio = owner.AddComponent<CubeCubeAudioModel>();
        audio.buttonTapped = Build.Audio(owner, "buttonTapped");
        audio.timesUp = Build.Audio(owner, "timesUp");
        audio.gameDoneTimeout = Build.Audio(owner, "gameDoneTimeout");
        audio.gameDoneNoMoves = Build.Audio(owner, "gameDoneNoMoves");
        audio.gameDoneComplete = Build.Audio(owner, "gameDoneComplete");
        audio.gameDoneManual = Build.Audio(owner, "gameDoneManual");
        return audio;
    }

    // The grid's rect is sized so that computeGridSize gives a cell spacing of 100 px (97.5 + 2.5)
    // and the background, 8 x 10 cells of 100 px, keeps a scale of 1.
    static SweeperGameGrid Grid(Transform game, SweeperGameController controller)
    {
        GameObject go = Build.Ui("Grid", game, typeof(SweeperGameGrid));
        ((RectTransform)go.transform).sizeDelta = new Vector2(97.5f * 9 / 0.95f, 1300);
        SweeperGameGrid grid = go.GetComponent<SweeperGameGrid>();
        grid.gameController = controller;
        grid.cellImage = Build.BlankSprite("cell");
        grid.darkColor = Colors.grayVeryLight(1);
        grid.lightColor = Colors.white();
        grid.gridFitParent = Build.Stretch(Build.Ui("GridFit", go.transform).transform) as RectTransform;
        grid.backgroundSz = new Vector2(800, 1000);
        grid.background = Build.Image("Background", go.transform).transform;
        ((RectTransform)grid.background).sizeDelta = grid.backgroundSz;
        grid.backgroundFrame = Build.Image("Frame", go.transform).transform;
        // Sized from the grid component's own cols and rows as they stand when built, so the
        // number of Cell images follows those values; each cell goes under the background.
        grid.backgroundCells = new Image[grid.cols * grid.rows];
        for (int i = 0; i < grid.backgroundCells.Length; i++)
        {
            grid.backgroundCells[i] = Build.Image("Cell" + i, grid.background);
        }
        grid.tileParent = Build.Ui("Tiles", go.transform).transform;

        // The long-press bar: with these values the delay and the fill together take 0.25 + 0.5 =
        // 0.75 s.
        GameObject flag = Build.Ui("PlaceFlag", go.transform, typeof(PlaceFlagView));
        grid.placeFlagView = flag.GetComponent<PlaceFlagView>();
        grid.placeFlagView.barImage = Build.Image("Bar", flag.transform);
        grid.placeFlagView.fillDelaySeconds = 0.25f;
        grid.placeFlagView.fillDurationSeconds = 0.5f;

        // Parented to the game object, not the grid, so its y of -810 is measured in the game's
        // rect.
        grid.flagButton = Build.Image("FlagButton", game);
        ((RectTransform)grid.flagButton.transform).anchoredPosition = new Vector2(0, -810);
        grid.flagButtonGlow = Build.Image("Glow", grid.flagButton.transform);
        return grid;
    }

    static SweeperTimerView Hud(Transform game)
    {
        // Placed 860 px above the game's centre; score starts as "0" and the timer text is empty.
        GameObject go = Build.Ui("Hud", game, typeof(SweeperTimerView));
        ((RectTransform)go.transform).anchoredPosition = new Vector2(0, 860);
        SweeperTimerView view = go.GetComponent<SweeperTimerView>();
        view.score = Build.Text("Score", go.transform, "0");
        view.timer = Build.Text("Timer", go.transform);
        view.fxParent = Build.Ui("FX", go.transform).transform;
        view.scoreAddPrefab = s_ScoreAdd;
        view.bombsLabel = Build.Tmp("Bombs", go.transform);
        // Three strike images, Strike0 to Strike2, each a child of the Hud.
        view.strikeImages = new GameObject[3];
        for (int i = 0; i < view.strikeImages.Length; i++)
        {
            view.strikeImages[i] = Build.Image("Strike" + i, go.transform).gameObject;
        }
        return view;
    }

    // A closed dialog (CanvasGroup, "Dialog" window) with its buttons.
    static PauseAlertDialog Dialog(string name, Transform canvas, params (string name, UnityAction action)[] buttons)
    {
        PauseAlertDialog dialog = Build.Dialog(name, canvas, "Dialog");
        Build.Stretch(dialog.transform);
        dialog.canvasGroup.alpha = 0;
        dialog.title = Build.Text("Title", dialog.dialogTransform, name == "PauseDialog" ? "Paused" : "End game?");
        foreach (var button in buttons)
        {
            // Buttons are created in the order given, each under the dialog's window.
            Build.Button(button.name, dialog.dialogTransform, button.action);
        }
        dialog.gameObject.SetActive(false);
        return dialog;
    }

    static SweeperScoreSummaryView Summary(Transform canvas)
    {
        GameObject go = Build.Ui("Summary", canvas, typeof(SweeperScoreSummaryView), typeof(SummaryAudioModel));
        Build.Stretch(go.transform);
        SweeperScoreSummaryView view = go.GetComponent<SweeperScoreSummaryView>();
        view.audioModel = go.GetComponent<SummaryAudioModel>();
        view.background = Build.Image("Background", go.transform).gameObject;
        view.popupWindow = Build.Ui("Window", go.transform, typeof(CanvasGroup));
        Transform w = view.popupWindow.transform;
        view.windowTitle = Build.Text("Title", w);
        // Each SummaryRow returns the value text and hands back its label through the out field.
        view.scoreValue = Build.SummaryRow(w, "Score", "Tiles", out view.scoreLabel, "");
        view.timeValue = Build.SummaryRow(w, "Time", "Time bonus", out view.timeLabel, "");
        view.timeSubtext = Build.Text("TimeSubtext", w);
        view.finalSeparator = Build.Image("Separator", w);
        view.finalValue = Build.SummaryRow(w, "Final", "Final score", out view.finalLabel, "");
        view.finalSubtext = Build.Text("FinalSubtext", w);
        view.dayScoreValue = Build.SummaryRow(w, "Day", "Today's best", out view.dayScoreLabel, "");
        view.dayScoreNew = Build.Text("DayNew", w, "New");
        view.highScoreValue = Build.SummaryRow(w, "High", "High score", out view.highScoreLabel, "");
        view.highScoreNew = Build.Text("HighNew", w, "New");
        view.revealedTilesLabel = Build.Text("Revealed", w);
        view.bombedTilesLabel = Build.Text("Bombed", w);
        view.possibleTilesLabel = Build.Text("Possible", w);
        view.submitBtn = Build.Button("Submit", w, view.saveGame);
        // This Button overload takes a caption instead of an action, so the restart listener is
        // added on the next line.
        view.restartBtn = Build.Button("Restart", w, "Next board");
        view.restartBtn.onClick.AddListener(view.newGame);
        view.quitBtn = Build.Button("Quit", w, view.exitGame);
        // The summary stays inactive until something shows it.
        go.SetActive(false);
        return view;
    }
}
