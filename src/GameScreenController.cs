/*
 * Sets up a simpler game screen. It sizes the drag panel's grid cells once in Awake and forwards
 * shape pickups and drops to the shape spawner.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GameScreenController : TimedGameController {
    public GameSession game;

    public static GameScreenController instance;

    public int gridRows = 10;
    public int gridCols = 10;

    public UnityEngine.UI.Text scoreLabel;
    public GameObject textPanel;

    private Vector2 touchPos;

    public GameObject dropPanel;
    public GameObject dragPanel;
    public UnityEngine.UI.GridLayoutGroup dragLayout;

    private void Awake() {
        GameScreenController.instance = this;

        this.prepareView();
    }

    private void prepareView() {
        RectTransform rt = (this.dragPanel.transform as RectTransform);

        // Cells are floored and shrunk by 4, and both dimensions use the panel width. For example,
        // a 400-wide panel with spacing 5 and 10 columns gives floor(390/10)-4 = 35.
        float cellWidth = Mathf.Floor((rt.rect.width - this.dragLayout.spacing.x * 2f) / this.gridCols) - 4;
        float cellHeight = Mathf.Floor((rt.rect.width - this.dragLayout.spacing.y * 2f) / this.gridRows) - 4;

        this.dragLayout.cellSize = new Vector2(cellWidth, cellHeight);

        // The new spacing is half the width left after three cells; with 35-wide cells that is
        // (400-105)/2 = 147.5.
        float cellsWidth = cellWidth * 3;
        float cellsSpacing = (rt.rect.width - cellsWidth) / 2;

        this.dragLayout.spacing = new Vector2(cellsSpacing, cellsSpacing);
    }

    /// <summary>
    /// Both handlers return null after the spawner takes the shape.
    /// </summary>
    public UnityEngine.Transform pickupItem(DraggableShape shape) {
        ShapeSpawnerView.instance.pickupShape(shape);
        return null;
    }

    public UnityEngine.Transform dropItem(DraggableShape shape) {
        ShapeSpawnerView.instance.dropShape(shape);

        return null;
    }

    private void saveGame() {
        GameSession.ActiveGame = this.game;
        TransitionView.LoadScene(true, "summaryScene", Colors.black(1f));
    }
}
